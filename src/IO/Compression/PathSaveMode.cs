namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

/// <summary>
/// Specifies how the file or folder should be saved if it has a relative path
/// </summary>
public enum PathSaveMode
{
    /// <summary>
    /// Don't save folder or file path information.
    /// </summary>
    None = 0,

    /// <summary>
    /// Save the path as relative.
    /// </summary>
    Relative = 1,

    /// <summary>
    /// Store the path as absolute.
    /// </summary>
    Absolute = 2,
}

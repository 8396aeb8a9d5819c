namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

/// <summary>
/// Specifies whether sub folders are included in a folder operation
/// </summary>
public enum DeepMode
{
    /// <summary>
    /// Deep is 0, so the default value includes sub folders.
    /// </summary>
    Deep = 0,

    Shallow = 1,
}

namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

/// <summary>
/// Specifies whether Zip64 extensions are used when compressing
/// </summary>
public enum Zip64Usage
{
    Off = 0,

    On = 1,

    /// <summary>
    /// Explicit values keep each member's number fixed if the members are reordered.
    /// </summary>
    Dynamic = 2,
}

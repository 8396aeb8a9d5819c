namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

/// <summary>
/// One item of a <see cref="CompressHeterogeneousInfos"/> collection: a file, a string or bytes.
/// </summary>
public sealed class CompressHeterogeneousInfo
{
    /// <summary>
    /// Specifies what kind of content an item holds
    /// </summary>
    public enum InfoType
    {
        File,

        String,

        Bytes,
    }

    /// <summary>
    /// The kind of content this item holds.
    /// </summary>
    public InfoType Type { get; set; }

    /// <summary>
    /// The path of the file to add, or for string and bytes items the name of the entry.
    /// </summary>
    public string? FilePath { get; set; }

    /// <summary>
    /// The path the entry gets inside the archive, when set.
    /// </summary>
    public string? RelativeFilePath { get; set; }

    /// <summary>
    /// The content of a string item.
    /// </summary>
    public string? Content { get; set; }

    /// <summary>
    /// The content of a bytes item.
    /// </summary>
    public byte[]? Bytes { get; set; }
}

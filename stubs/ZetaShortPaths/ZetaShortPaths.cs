// Replacement for the ZetaShortPaths package, which the package registry does not serve. It holds
// only the members the library calls, built on System.IO.
namespace ZetaShortPaths;

public static class ZspPathHelper
{
    public static string Combine(string path1, string path2) => Path.Combine(path1, path2);

    public static string GetNameWithExtension(string path) => Path.GetFileName(path);

    public static string GetFileNameFromFilePath(string filePath) => Path.GetFileName(filePath);

    /// <summary>
    /// The path of <paramref name="path"/> relative to <paramref name="baseFolderPath"/>.
    /// </summary>
    public static string GetRelativePath(string baseFolderPath, string path) => Path.GetRelativePath(baseFolderPath, path);

    public static ZspSplittedPath SplitPath(string path) => new(path);
}

/// <summary>
/// A path taken apart into its drive and the rest.
/// </summary>
public sealed class ZspSplittedPath(string path)
{
    /// <summary>
    /// The path with its drive (or UNC share), if any, left off.
    /// </summary>
    public string DirectoryAndNameWithExtension { get; } =
        path[(Path.GetPathRoot(path) ?? string.Empty).TrimEnd('\\', '/').Length..];
}

public static class ZspIOHelper
{
    /// <summary>
    /// The files directly in the folder, not those of its sub folders.
    /// </summary>
    public static FileInfo[] GetFiles(string folderPath, string searchPattern) => new DirectoryInfo(folderPath).GetFiles(searchPattern);

    /// <summary>
    /// The folders directly in the folder, not those below them.
    /// </summary>
    public static DirectoryInfo[] GetDirectories(string folderPath, string searchPattern) => new DirectoryInfo(folderPath).GetDirectories(searchPattern);
}

public sealed class ZspSimpleFileAccessProtectorInformation
{
    /// <summary>
    /// Whether a failure to open or read a file is caught rather than thrown.
    /// </summary>
    public bool Use { get; set; }
}

public static class ZspSimpleFileAccessProtector
{
    /// <summary>
    /// Runs the action. When <see cref="ZspSimpleFileAccessProtectorInformation.Use"/> is true, a
    /// failure to open or read a file is caught and the caller goes on; otherwise it is thrown.
    /// </summary>
    public static void Protect(Action action, ZspSimpleFileAccessProtectorInformation info)
    {
        if (!info.Use)
        {
            action();
            return;
        }

        try
        {
            action();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The file is skipped.
        }
    }
}

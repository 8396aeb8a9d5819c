namespace Ralvenor.VoyagerLibrary.Core.Common.Tests;

/// <summary>
/// A folder of test files, deleted when disposed.
/// </summary>
internal sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("voyager-tests-").FullName;

    /// <summary>
    /// Writes a file at the relative path, creating its folders, and returns its full path.
    /// </summary>
    public string Write(string relativePath, string content)
    {
        var filePath = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath)!);
        File.WriteAllText(filePath, content);
        return filePath;
    }

    public void Dispose() => Directory.Delete(Path, recursive: true);
}

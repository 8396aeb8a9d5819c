/*
 * Checks the zip files that CompressHeterogeneous.Compress writes by reading them back with
 * SharpZipLib's ZipFile. It covers the entry names and contents for each item kind and the
 * password and ZIP64 settings. It also covers the skipping of File items that a sink refuses or
 * that are missing on disk.
 */
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

namespace Ralvenor.VoyagerLibrary.Core.Common.Tests;

public class CompressHeterogeneousTests
{
    /// <summary>
    /// Maps each entry name to its text. Reading an encrypted entry without the right password
    /// throws ZipException, which the password test relies on.
    /// </summary>
    private static Dictionary<string, string> readZip(string zipFilePath, string? password = null)
    {
        using var zip = new ZipFile(zipFilePath) { Password = password };
        return zip.Cast<ZipEntry>().ToDictionary(e => e.Name, e => new StreamReader(zip.GetInputStream(e)).ReadToEnd());
    }

    [Fact]
    public void Compress_WritesFolderFileStringAndBytesItems()
    {
        using var temp = new TempFolder();
        temp.Write("folder/a.txt", "A");
        temp.Write("folder/sub/b.txt", "B");
        var file = temp.Write("c.txt", "C");
        // Level 20 is above Deflater.BEST_COMPRESSION (9), and Compress clamps it with Math.Min,
        // so an out-of-range level must still produce a readable archive.
        var infos = new CompressHeterogeneousInfos { Level = 20 };
        infos.AddFolder(Path.Combine(temp.Path, "folder"));
        infos.AddFile(file);
        // The same file added twice, the second time under docs, gives the two entries c.txt and
        // docs/c.txt.
        infos.AddFile(file, "docs");
        infos.AddString("text", "s.txt");
        infos.AddBytes(Encoding.UTF8.GetBytes("bytes"), "b.bin", "bin");
        var zipFilePath = Path.Combine(temp.Path, "out.zip");

        CompressHeterogeneous.Compress(infos, zipFilePath);

        Assert.Equal(
            new Dictionary<string, string>
            {
                ["a.txt"] = "A", ["sub/b.txt"] = "B", ["c.txt"] = "C", ["docs/c.txt"] = "C", ["s.txt"] = "text", ["bin/b.bin"] = "bytes",
            },
            readZip(zipFilePath));
    }

    [Fact]
    public void Compress_AppliesPasswordAndZip64Settings()
    {
        using var temp = new TempFolder();
        // UseZip64 set on the collection takes precedence over the global CompressionParams
        // default of Dynamic.
        var infos = new CompressHeterogeneousInfos { IsPasswordProtected = true, Password = "secret", UseZip64 = Zip64Usage.On };
        infos.AddString("text", "s.txt");
        var zipFilePath = Path.Combine(temp.Path, "out.zip");

        CompressHeterogeneous.Compress(infos, zipFilePath);

        Assert.Equal("text", readZip(zipFilePath, "secret")["s.txt"]);
        Assert.Throws<ZipException>(() => readZip(zipFilePath));
        using var zip = new ZipFile(zipFilePath);
        // Because ZIP64 is forced on, the entry records the ZIP64 version even though its content
        // is tiny.
        Assert.Equal(ZipConstants.VersionZip64, zip[0].Version);
    }

    [Fact]
    public void Compress_SkipsFilesTheSinkRefusesAndUnreadableFilesWhenTolerant()
    {
        using var temp = new TempFolder();
        var kept = temp.Write("kept.txt", "K");
        var refused = temp.Write("refused.txt", "R");
        var infos = new CompressHeterogeneousInfos();
        // The three files are one to keep, one the sink refuses and one that does not exist.
        infos.AddFiles([kept, refused, Path.Combine(temp.Path, "missing.txt")]);
        var sink = new ZipEventSink { BeforeAddFile = (_, path) => path != refused };
        var zipFilePath = Path.Combine(temp.Path, "out.zip");

        CompressHeterogeneous.Compress(infos, zipFilePath, sink);

        // missing.txt adds no entry because the tolerant protector catches the open failure before
        // the entry is started.
        Assert.Equal(["kept.txt"], readZip(zipFilePath).Keys);
        infos.UseErrorTolerantFileAccess = false;
        // With tolerance off, opening missing.txt throws out of Compress, even though the sink
        // still refuses refused.txt.
        Assert.Throws<FileNotFoundException>(() => CompressHeterogeneous.Compress(infos, zipFilePath, sink));
    }
}

/*
 * Checks how CompressHeterogeneousInfos builds its item list. The Add methods set the item type,
 * FilePath and RelativeFilePath, and AddFolder walks a folder deep or shallow and names items by
 * path save mode. An event sink can skip files and folders, and error-tolerant access decides
 * whether a file that disappears before it is read is skipped or throws. Each test keeps its files
 * in a disposable TempFolder.
 */
using System.Text;
using Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;
using static Ralvenor.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfo;

namespace Ralvenor.VoyagerLibrary.Core.Common.Tests;

public class CompressHeterogeneousInfosTests
{
    /// <summary>
    /// Deletes each file in OnBeforeAddFile and still returns true, so the file is gone by the time
    /// the caller reads it, which forces a read failure on demand.
    /// </summary>
    private sealed class DeletingSink : IZipEventSink
    {
        public bool OnBeforeAddFile(CompressHeterogeneousInfos sender, string filePathToAdd)
        {
            File.Delete(filePathToAdd);
            return true;
        }

        public bool OnBeforeEnterFolder(CompressHeterogeneousInfos sender, string folderPathToEnter) => true;
    }

    /// <summary>
    /// Returns the FilePath values sorted, so the folder assertions don't depend on the order in
    /// which the file system lists entries.
    /// </summary>
    private static string[] names(CompressHeterogeneousInfos infos) => infos.GetItems().Select(i => i.FilePath!).Order().ToArray();

    [Fact]
    public void AddsFilesStringsAndBytes_WithAndWithoutRelativeBaseFolder()
    {
        using var temp = new TempFolder();
        var a = temp.Write("a.txt", "A");
        var b = temp.Write("b.txt", "B");
        var infos = new CompressHeterogeneousInfos();

        infos.AddFile(a);
        infos.AddFile(new FileInfo(b), "docs");
        infos.AddFiles([a, b], "more");
        infos.AddFiles([a], string.Empty);
        infos.AddString("text", "s.txt");
        infos.AddString("text", "s.txt", "strings");
        infos.AddBytes([1, 2], "b.bin");
        infos.AddBytes([1, 2], "b.bin", "bin");

        // A relative base folder is joined to the file name with a forward slash ("docs" plus
        // b.txt gives "docs/b.txt"). No base folder, or an empty one as in the AddFiles call with
        // string.Empty, leaves RelativeFilePath null.
        Assert.Equal(
            [
                (InfoType.File, a, null), (InfoType.File, b, "docs/b.txt"),
                (InfoType.File, a, "more/a.txt"), (InfoType.File, b, "more/b.txt"), (InfoType.File, a, null),
                (InfoType.String, "s.txt", null), (InfoType.String, "s.txt", "strings/s.txt"),
                (InfoType.Bytes, "b.bin", null), (InfoType.Bytes, "b.bin", "bin/b.bin"),
            ],
            infos.GetItems().Select(i => (i.Type, i.FilePath, i.RelativeFilePath)));
        // Counting from zero in the order of the Add calls, index 5 is the first AddString item
        // and index 8 is the second AddBytes item.
        Assert.Equal("text", infos[5].Content);
        Assert.Equal([1, 2], infos[8].Bytes);

        // Removing the four string and bytes items from nine leaves the five file items, and
        // RemoveAll returns the count removed.
        Assert.Equal(4, infos.RemoveAll(i => i.Type != InfoType.File));
        Assert.Equal(5, infos.Count);
    }

    [Fact]
    public void AddFolder_WalksDeepOrShallow_NamingEntriesByPathSaveMode()
    {
        using var temp = new TempFolder();
        var a = temp.Write("a.txt", "A");
        temp.Write("sub/b.txt", "B");
        temp.Write("sub/deep/c.txt", "C");

        var deep = new CompressHeterogeneousInfos();
        // With the defaults the walk goes deep, and each file becomes a Bytes item named by its
        // path relative to the folder with forward slashes, holding the content read when it was
        // added ("B").
        deep.AddFolder(temp.Path);
        Assert.Equal(["a.txt", "sub/b.txt", "sub/deep/c.txt"], names(deep));
        Assert.All(deep.GetItems(), i => Assert.Equal(InfoType.Bytes, i.Type));
        Assert.Equal("B", Encoding.UTF8.GetString(deep.GetItems().Single(i => i.FilePath == "sub/b.txt").Bytes!));

        var shallow = new CompressHeterogeneousInfos();
        // Shallow mode skips sub and everything under it, leaving only a.txt, named under the
        // relative base folder "x".
        shallow.AddFolder(temp.Path, null, DeepMode.Shallow, PathSaveMode.Relative, "x");
        Assert.Equal(["x/a.txt"], names(shallow));

        var absolute = new CompressHeterogeneousInfos();
        absolute.AddFolder(temp.Path, null, DeepMode.Shallow, PathSaveMode.Absolute);
        // Absolute mode keeps the full path that Write returned as the item name.
        Assert.Equal([a], names(absolute));

        var none = new CompressHeterogeneousInfos();
        none.AddFolder(temp.Path, pathSaveMode: PathSaveMode.None);
        // None keeps only the file names, so files from different folders lose their folder part.
        Assert.Equal(["a.txt", "b.txt", "c.txt"], names(none));
    }

    [Fact]
    public void AddFolder_LetsTheSinkSkipFilesAndFolders()
    {
        using var temp = new TempFolder();
        temp.Write("a.txt", "A");
        temp.Write("skip.txt", "S");
        temp.Write("sub/b.txt", "B");
        temp.Write("skipped/c.txt", "C");
        // The sink returns false for skip.txt and for the folder named skipped, so neither that
        // file nor anything under that folder is added.
        var sink = new ZipEventSink
        {
            BeforeAddFile = (_, path) => Path.GetFileName(path) != "skip.txt",
            BeforeEnterFolder = (_, path) => Path.GetFileName(path) != "skipped",
        };

        var infos = new CompressHeterogeneousInfos();
        infos.AddFolder(temp.Path, sink);

        Assert.Equal(["a.txt", "sub/b.txt"], names(infos));
    }

    [Fact]
    public void AddFolder_WithErrorTolerantAccess_SkipsAnUnreadableFile_OtherwiseThrows()
    {
        using var temp = new TempFolder();
        temp.Write("a.txt", "A");
        var tolerant = new CompressHeterogeneousInfos();

        // A new collection is error tolerant by default, so the file that the sink deleted is
        // skipped and the collection stays empty.
        tolerant.AddFolder(temp.Path, new DeletingSink());

        Assert.Empty(tolerant);
        // The file is written again because the sink deleted it. With tolerance off, the same
        // deletion surfaces as a FileNotFoundException.
        temp.Write("a.txt", "A");
        var strict = new CompressHeterogeneousInfos { UseErrorTolerantFileAccess = false };
        Assert.Throws<FileNotFoundException>(() => strict.AddFolder(temp.Path, new DeletingSink()));
    }
}

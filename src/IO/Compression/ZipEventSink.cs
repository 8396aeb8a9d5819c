/*
 * Lets a caller answer the two IZipEventSink callbacks by setting delegates. The interface methods
 * are implemented explicitly, so they can only be called through IZipEventSink, and each returns
 * true when its delegate is unset.
 */
namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

public class ZipEventSink : IZipEventSink
{
    #region Implementation of IZipEventSink
    /// <inheritdoc />
    bool IZipEventSink.OnBeforeAddFile(CompressHeterogeneousInfos sender, string filePathToAdd)
    {
        // When BeforeAddFile is null the result is true; otherwise the delegate's own result is
        // returned.
        return this.BeforeAddFile == null || this.BeforeAddFile(sender, filePathToAdd);
    }

    /// <inheritdoc />
    bool IZipEventSink.OnBeforeEnterFolder(CompressHeterogeneousInfos sender, string folderPathToEnter)
    {
        return this.BeforeEnterFolder == null || this.BeforeEnterFolder(sender, folderPathToEnter);
    }
    #endregion

    public delegate bool OnBeforeAddFileDelegate(CompressHeterogeneousInfos sender, string filePathToAdd);

    public delegate bool OnBeforeEnterFolderDelegate(CompressHeterogeneousInfos sender, string folderPathToEnter);

    public OnBeforeAddFileDelegate BeforeAddFile { get; set; }

    public OnBeforeEnterFolderDelegate BeforeEnterFolder { get; set; }
}

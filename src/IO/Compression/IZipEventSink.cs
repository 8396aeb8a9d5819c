namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

/// <summary>
/// Allow an implementation that wants to intervene in all file and folder zipping operations.
/// </summary>
public interface IZipEventSink
{
    /// <summary>
    /// Event before a file is about to be added.
    /// </summary>
    /// <param name="filePathToAdd">the filename about to be added</param>
    /// <returns>true if the file should be added. false if it should be skipped.</returns>
    bool OnBeforeAddFile(CompressHeterogeneousInfos sender, string filePathToAdd);

    /// <summary>
    /// Event before a folder (directory) is entered in the folder compressing operation.
    /// </summary>
    /// <returns>true if the folder is allowed to be entered, or false if it should be skipped.</returns>
    bool OnBeforeEnterFolder(CompressHeterogeneousInfos sender, string folderPathToEnter);
}

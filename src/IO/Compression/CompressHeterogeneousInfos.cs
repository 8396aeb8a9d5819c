using System.Collections;
using ZetaShortPaths;

namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

/// <summary>
/// A collection of CompressHeterogeneousInfo items.  
/// </summary>
public sealed class CompressHeterogeneousInfos : IList<CompressHeterogeneousInfo>
{
    /// <summary>
    /// The compression level.
    /// 0 means no compression and higher numbers mean better compression, but slower speed.
    /// Values higher than 9 will be treated the same as 9. Default is 9.
    /// </summary>
    public int Level { get; set; } = 9;
        
    /// <summary>
    /// Gets or sets a value indicating whether password protection is enabled for the zip file.
    /// </summary>
    public bool IsPasswordProtected { get; set; }
        
    /// <summary>
    /// Gets or sets the password used for encrypting or decrypting the zip file.
    /// </summary>
    public string? Password { get; set; }
        
    /// <summary>
    /// Gets or sets a value indicating whether error-tolerant file access is enabled. Defaults to true.
    /// When enabled, the zip operation will continue on errors like locked/inaccessible files.
    /// </summary>
    public bool UseErrorTolerantFileAccess { get; set; } = true;
        
    /// <summary>
    /// Gets or sets a value controlling ZIP64 usage for this archive. 
    /// If null, uses the global <see cref="CompressHeterogeneous.CompressionParams.UseZip64"/> setting.
    /// </summary>
    public Zip64Usage? UseZip64 { get; set; }

    /// <summary>
    /// Gets or sets the collection containing internal compression information.
    /// This property stores a list of CompressHeterogeneousInfo instances used for
    /// the internal processing and management of compressed data structures.
    /// </summary>
    /// <remarks>
    /// This property is intended for internal usage only and is not thread-safe.
    /// Care must be taken to ensure proper management and access to the collection.
    /// The list is always initialized and cannot be null.
    /// </remarks>
    internal List<CompressHeterogeneousInfo> InternalItems { get; } = new();

    public void Add(CompressHeterogeneousInfo info) { InternalItems.Add(info); }
    public void Clear() { InternalItems.Clear(); }
    public bool Contains(CompressHeterogeneousInfo item) { return InternalItems.Contains(item); }
    public void CopyTo(CompressHeterogeneousInfo[] array, int arrayIndex) { InternalItems.CopyTo(array, arrayIndex); }
    public bool Remove(CompressHeterogeneousInfo item) { return InternalItems.Remove(item); }
    public int RemoveAll(Predicate<CompressHeterogeneousInfo> match) { return InternalItems.RemoveAll(match); }
    public int Count => InternalItems.Count;
    /// <summary>
    /// This reports the read-only state of the underlying list, which is false for a List.
    /// </summary>
    public bool IsReadOnly => ((ICollection<CompressHeterogeneousInfo>)InternalItems).IsReadOnly;
    IEnumerator<CompressHeterogeneousInfo> IEnumerable<CompressHeterogeneousInfo>.GetEnumerator() { return InternalItems.GetEnumerator(); }
    public IEnumerator GetEnumerator() { return InternalItems.GetEnumerator(); }
    public int IndexOf(CompressHeterogeneousInfo item) { return InternalItems.IndexOf(item); }
    public void Insert(int index, CompressHeterogeneousInfo item) { InternalItems.Insert(index, item); }
    public void RemoveAt(int index) { InternalItems.RemoveAt(index); }
    /// <summary>
    /// The getter falls back to a fresh, default item when the stored slot is null, so this getter
    /// never returns null. The fallback is not stored in the list.
    /// </summary>
    public CompressHeterogeneousInfo this[int index] { get => InternalItems[index] ?? new CompressHeterogeneousInfo(); set => InternalItems[index] = value; }

    #region AddFile methods
        
    /// <summary>
    /// Adds a file to the collection of CompressHeterogeneousInfo items.
    /// The file is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="filePath">The FileInfo representing the path and properties of the file to add.</param>
    public void AddFile(FileInfo filePath)
    {
        AddFile(filePath.FullName);
    }

    /// <summary>
    /// Adds a file to the collection of CompressHeterogeneousInfo items.
    /// The file is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="filePath">The FileInfo representing the absolute path of the file to add.</param>
    /// <param name="relativeBaseFolder">The base folder path used to compute the file's relative path inside the archive.</param>
    public void AddFile(FileInfo filePath, string relativeBaseFolder)
    {
        AddFile(filePath.FullName, relativeBaseFolder);
    }

    /// <summary>
    /// Adds a file to the collection of CompressHeterogeneousInfo items.
    /// The file is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="filePath">The path of the file to add.</param>
    public void AddFile(string filePath)
    {
        CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
        {
            Type = CompressHeterogeneousInfo.InfoType.File,
            FilePath = filePath
        };
        InternalItems.Add(info);
    }

    /// <summary>
    /// Adds a file to the collection of CompressHeterogeneousInfo items.
    /// The file is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="filePath">The absolute path of the file to add.</param>
    /// <param name="relativeBaseFolder">The base folder path used to compute the file's relative path inside the archive.</param>
    public void AddFile(string filePath, string relativeBaseFolder)
    {
        CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
        {
            Type = CompressHeterogeneousInfo.InfoType.File,
            FilePath = filePath,
            RelativeFilePath = ZspPathHelper.Combine(relativeBaseFolder, ZspPathHelper.GetNameWithExtension(filePath))
        };
        InternalItems.Add(info);
    }

    /// <summary>
    /// Adds multiple files to the collection of CompressHeterogeneousInfo items.
    /// The files are included as arguments for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="filePaths">An array of file paths representing the files to be added.</param>
    public void AddFiles(string[] filePaths)
    {
        // A null or empty array adds nothing and does not throw.
        if (filePaths != null && filePaths.Length > 0)
        {
            foreach (string filePath in filePaths)
            {
                CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
                {
                    Type = CompressHeterogeneousInfo.InfoType.File,
                    FilePath = filePath
                };
                InternalItems.Add(info);
            }
        }
    }

    /// <summary>
    /// Adds multiple files to the collection of CompressHeterogeneousInfo items.
    /// The files are included as arguments for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="filePaths">An array of absolute file paths representing the files to be added.</param>
    /// <param name="relativeBaseFolder">The base folder path used to compute each file's relative path inside the archive.</param>
    public void AddFiles(string[] filePaths, string relativeBaseFolder)
    {
        // An empty or null base folder goes through the plain overload, so RelativeFilePath stays
        // unset rather than being combined with an empty string.
        if (string.IsNullOrEmpty(relativeBaseFolder))
        {
            AddFiles(filePaths);
            return;
        }

        if (filePaths != null && filePaths.Length > 0)
        {
            foreach (string filePath in filePaths)
            {
                CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
                {
                    Type = CompressHeterogeneousInfo.InfoType.File,
                    FilePath = filePath,
                    RelativeFilePath = ZspPathHelper.Combine(relativeBaseFolder, ZspPathHelper.GetNameWithExtension(filePath))
                };
                InternalItems.Add(info);
            }
        }
    }

    #endregion

    #region AddFolder method

    /// <summary>
    /// Adds a folder and its contents to the current collection of CompressHeterogeneousInfo items.
    /// The folder and its contents are includes as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="folderPath">The path of the folder to add.</param>
    /// <param name="eventSink">An optional event sink used to handle zip events, such as status updates or error handling during the process.</param>
    /// <param name="deep">Specifies whether to include subfolders. Uses DeepMode.Deep by default.</param>
    /// <param name="pathSaveMode">Specifies how the folder paths are stored in the resulting archive. Default is PathSaveMode.Relative.</param>
    public void AddFolder(string folderPath, IZipEventSink? eventSink = null, DeepMode deep = DeepMode.Deep, PathSaveMode pathSaveMode = PathSaveMode.Relative) 
    { 
        // The folder is both the base and the starting point, and the relative base is empty, so
        // relative paths start directly below the folder.
        doAddFolder(folderPath, folderPath, eventSink, deep, pathSaveMode, string.Empty);
    }

    /// <summary>
    /// Adds a folder and its contents to the current collection of CompressHeterogeneousInfo items.
    /// The folder and its contents are includes as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="folderPath">The absolute path of the folder to add.</param>
    /// <param name="eventSink">An event sink used to handle zip events. Can be null if not needed.</param>
    /// <param name="deep">Specifies whether to include subfolders.</param>
    /// <param name="pathSaveMode">Specifies how the folder paths are stored within the archive.</param>
    /// <param name="relativeBaseFolder">The base folder path to be used for calculating relative paths within the compressed file.</param>
    public void AddFolder(string folderPath, IZipEventSink? eventSink, DeepMode deep, PathSaveMode pathSaveMode, string relativeBaseFolder) 
    { 
        doAddFolder(folderPath, folderPath, eventSink, deep, pathSaveMode, relativeBaseFolder);
    }

    /// <summary>
    /// Processes the given folder and recursively adds its contents to the collection of CompressHeterogeneousInfo items.
    /// </summary>
    private void doAddFolder(string baseFolderPath, string currentFolderPath, IZipEventSink? eventSink, DeepMode deep, PathSaveMode pathSaveMode, string relativeBaseFolder)
    {
        if (eventSink != null)
        {
            // If the sink returns false, the folder is skipped along with all its files and
            // subfolders, because the recursion below never runs for it.
            if (!eventSink.OnBeforeEnterFolder(this, currentFolderPath))
            {
                return;
            }
        }

        FileInfo[] files = ZspIOHelper.GetFiles(currentFolderPath, "*");
        foreach (FileInfo file in files)
        {
            if (eventSink != null)
            {
                // If the sink returns false, only this file is skipped, and the rest of the folder
                // is still processed.
                if(!eventSink.OnBeforeAddFile(this, file.FullName))
                {
                    continue;
                }
            }
                
            // This value is the path the entry will have inside the archive. It is computed before
            // the file is opened, so a file the sink skipped is never read.
            string pathSaveValue;
            switch (pathSaveMode)
            {
                case PathSaveMode.Absolute:
                    pathSaveValue = ZspPathHelper.SplitPath(file.FullName).DirectoryAndNameWithExtension;
                    break;
                case PathSaveMode.Relative:
                    // The path is relative to the top folder given to AddFolder, not to the
                    // current subfolder. That keeps the nested structure, for example base C:\a
                    // with file C:\a\b\c.txt gives b\c.txt.
                    pathSaveValue = ZspPathHelper.GetRelativePath(baseFolderPath, file.FullName);
                    // An empty or null relativeBaseFolder leaves the relative path as it is.
                    // Otherwise it is put in front, so "x" with b\c.txt gives x\b\c.txt.
                    if (!string.IsNullOrEmpty(relativeBaseFolder))
                    {
                        pathSaveValue = ZspPathHelper.Combine(relativeBaseFolder, pathSaveValue);
                    }
                    break;
                case PathSaveMode.None:
                    // In this mode no folder information is stored, only the file name.
                    pathSaveValue = ZspPathHelper.GetFileNameFromFilePath(file.FullName);
                    break;
                default:
                    // Any other mode value keeps only the file name, so files with the same name
                    // in different subfolders get the same archive path.
                    pathSaveValue = ZspPathHelper.GetFileNameFromFilePath(file.FullName);
                    break;
            }

            // When UseErrorTolerantFileAccess is true, the protector handles a failure to open or
            // read this file, and the walk goes on to the next file. Because the item is added
            // inside the action, a file that fails adds nothing rather than a partial entry.
            ZspSimpleFileAccessProtector.Protect(
                () =>
                {
                    using FileStream fs = File.OpenRead(file.FullName);
                    // The whole file is loaded into memory before it becomes a Bytes item, so no
                    // file handle stays open until compression. Memory use grows with file size,
                    // and an array this size cannot go past the .NET single-array limit.
                    byte[] buffer = new byte[fs.Length];
                    // ReadExactly ensures the full file is read into the buffer (throws EndOfStreamException
                    // if the file cannot be fully read, e.g. on a network stream with short reads).
                    fs.ReadExactly(buffer, 0, buffer.Length);
                    // Files found in a folder are stored as Bytes items, not File items. The
                    // archive path computed above becomes the item's FilePath, and
                    // RelativeFilePath stays unset.
                    AddBytes(buffer, pathSaveValue);
                },
                new ZspSimpleFileAccessProtectorInformation
                {
                    Use = UseErrorTolerantFileAccess,
                });
        }

            
        // Subfolders are handled after all files in the current folder, so the items list a
        // folder's files before those of its subfolders.
        if (deep == DeepMode.Deep)
        {
            DirectoryInfo[] directories = ZspIOHelper.GetDirectories(currentFolderPath, "*");
            foreach (DirectoryInfo subFolder in directories)
            {
                // The original baseFolderPath is passed down unchanged so that relative paths stay
                // anchored at the top folder. Recursion depth follows the folder depth.
                this.doAddFolder(baseFolderPath, subFolder.FullName, eventSink, deep, pathSaveMode, relativeBaseFolder);
            }
        }
    }

    #endregion

    #region AddString methods

    /// <summary>
    /// Adds a string content to the collection of CompressHeterogeneousInfo items.
    /// The string is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="content">The string content to be added to the collection.</param>
    /// <param name="fileName">The name of the file to which the string content will be written. Default value is string.Empty.</param>
    public void AddString(string content, string? fileName = null)
    {
        // A null name becomes empty so FilePath is never null for String items. The two-argument
        // overload also allows a null name.
        fileName ??= string.Empty;
            
        CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
        {
            Type = CompressHeterogeneousInfo.InfoType.String,
            Content = content,
            FilePath = fileName
        };
        InternalItems.Add(info);
    }

    /// <summary>
    /// Adds a string content to the collection of CompressHeterogeneousInfo items.
    /// The string is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="content">The string content to be added to the collection.</param>
    /// <param name="fileName">The name of the file to which the string content will be written. Default value is string.Empty.</param>
    /// <param name="relativeBaseFolder">The base folder used to compute the file's relative path inside the archive.</param>
    public void AddString(string content, string fileName, string relativeBaseFolder)
    {
        CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
        {
            Type = CompressHeterogeneousInfo.InfoType.String,
            Content = content,
            FilePath = fileName,
            RelativeFilePath = ZspPathHelper.Combine(relativeBaseFolder, fileName)
        };
        InternalItems.Add(info);
    }

    #endregion

    #region AddBytes methods

    /// <summary>
    /// Adds a byte array content to the collection of CompressHeterogeneousInfo items.
    /// The byte array is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="content">The byte array content to be added to the collection.</param>
    /// <param name="fileName">The name of the file to which the byte array content will be written. Default value is string.Empty.</param>
    public void AddBytes(byte[] content, string? fileName = null)
    {
        // A null name becomes empty so FilePath is never null for Bytes items.
        fileName ??= string.Empty;
        CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
        {
            Type = CompressHeterogeneousInfo.InfoType.Bytes,
            Bytes = content,
            FilePath = fileName
        };
        InternalItems.Add(info);
    }

    /// <summary>
    /// Adds a byte array content to the collection of CompressHeterogeneousInfo items.
    /// The byte array is included as a argument for <see cref="CompressHeterogeneous.Compress(Zeta.VoyagerLibrary.Core.Common.IO.Compression.CompressHeterogeneousInfos,string,Zeta.VoyagerLibrary.Core.Common.IO.Compression.IZipEventSink?)"/>.
    /// </summary>
    /// <param name="content">The byte array content to be added to the collection.</param>
    /// <param name="fileName">The name of the file to which the byte array content will be written. Default value is string.Empty.</param>
    /// <param name="relativeBaseFolder">The base folder used to compute the file's relative path inside the archive.</param>
    public void AddBytes(byte[] content, string fileName, string relativeBaseFolder)
    {
        CompressHeterogeneousInfo info = new CompressHeterogeneousInfo()
        {
            Type = CompressHeterogeneousInfo.InfoType.Bytes,
            Bytes = content,
            FilePath = fileName,
            RelativeFilePath = ZspPathHelper.Combine(relativeBaseFolder, fileName)
        };
        InternalItems.Add(info);
    }

    /// <summary>
    /// Retrieves the items currently added to the collection as an array of CompressHeterogeneousInfo.
    /// </summary>
    /// <returns>An array containing all CompressHeterogeneousInfo items added to the current collection.</returns>
    public CompressHeterogeneousInfo[] GetItems()
    {
        // This returns a snapshot copy, so later adds or removes do not change an array that was
        // already returned.
        return this.InternalItems.ToArray();
    }
    #endregion
}

using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ZetaShortPaths;

namespace Ralvenor.VoyagerLibrary.Core.Common.IO.Compression;

/// <summary>
/// Writes the items of a <see cref="CompressHeterogeneousInfos"/> collection into a zip file.
/// </summary>
public static class CompressHeterogeneous
{
    /// <summary>
    /// Settings used for every archive that does not set its own.
    /// </summary>
    public static class CompressionParams
    {
        /// <summary>
        /// ZIP64 usage for a collection whose own UseZip64 is null. Default is Dynamic.
        /// </summary>
        public static Zip64Usage UseZip64 { get; set; } = Zip64Usage.Dynamic;
    }

    /// <summary>
    /// Writes every item of the collection, in order, into a new zip file.
    /// </summary>
    /// <param name="infos">The items to compress, with the archive's level, password and ZIP64 settings.</param>
    /// <param name="zipFilePath">The path of the zip file to create.</param>
    /// <param name="eventSink">An optional event sink that may skip File items.</param>
    public static void Compress(CompressHeterogeneousInfos infos, string zipFilePath, IZipEventSink? eventSink = null)
    {
        using var zipStream = new ZipOutputStream(File.Create(zipFilePath));
        zipStream.SetLevel(Math.Min(infos.Level, Deflater.BEST_COMPRESSION));
        if (infos.IsPasswordProtected)
        {
            zipStream.Password = infos.Password;
        }

        zipStream.UseZip64 = (infos.UseZip64 ?? CompressionParams.UseZip64) switch
        {
            Zip64Usage.Off => UseZip64.Off,
            Zip64Usage.On => UseZip64.On,
            _ => UseZip64.Dynamic
        };

        foreach (CompressHeterogeneousInfo info in infos.GetItems())
        {
            switch (info.Type)
            {
                case CompressHeterogeneousInfo.InfoType.File:
                    if (eventSink != null && !eventSink.OnBeforeAddFile(infos, info.FilePath!))
                    {
                        continue;
                    }

                    // The file is opened before its entry is started, so a file that can't be
                    // opened adds no entry when the protector catches the failure.
                    ZspSimpleFileAccessProtector.Protect(
                        () =>
                        {
                            using FileStream fs = File.OpenRead(info.FilePath!);
                            writeEntry(zipStream, info.RelativeFilePath ?? ZspPathHelper.GetNameWithExtension(info.FilePath!), fs);
                        },
                        new ZspSimpleFileAccessProtectorInformation
                        {
                            Use = infos.UseErrorTolerantFileAccess,
                        });
                    break;
                case CompressHeterogeneousInfo.InfoType.String:
                    writeEntry(zipStream, info.RelativeFilePath ?? info.FilePath!, new MemoryStream(Encoding.UTF8.GetBytes(info.Content ?? string.Empty)));
                    break;
                default:
                    writeEntry(zipStream, info.RelativeFilePath ?? info.FilePath!, new MemoryStream(info.Bytes ?? []));
                    break;
            }
        }
    }

    private static void writeEntry(ZipOutputStream zipStream, string name, Stream content)
    {
        // CleanName gives the zip form of the name: forward slashes, no drive or leading slash.
        zipStream.PutNextEntry(new ZipEntry(ZipEntry.CleanName(name)) { DateTime = DateTime.Now, Size = content.Length });
        content.CopyTo(zipStream);
        zipStream.CloseEntry();
    }
}

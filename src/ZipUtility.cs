/*
 * Builds a zip on disk with SharpZipLib, then reopens the file and returns the open stream; the
 * caller must dispose it. GetFolderAsZipStream writes folderPath.zip next to the folder from its
 * top-level files. GetFilesAsZipStream writes the given files to outputPath. Both store each entry
 * under its bare file name at compression level 9, the strongest.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Text.RegularExpressions;

public static class ZipUtility
{
    public static FileStream GetFolderAsZipStream(string folderPath) {
        // A trailing separator would put the archive inside the folder it packs.
        folderPath = Path.TrimEndingDirectorySeparator(folderPath);
        // FileMode.Create overwrites any existing zip with this name.
        using (FileStream zipToOpen = new FileStream(folderPath + ".zip", FileMode.Create, FileAccess.Write, FileShare.None))
        {
            using (ZipOutputStream zipStream = new ZipOutputStream(zipToOpen))
            {
                // Zip64 extensions are not written for any entry.
                zipStream.UseZip64 = UseZip64.Off;
                zipStream.SetLevel(9);
                int bufferSize = 4096;
                Regex commonPathRegex = new Regex(Regex.Escape(folderPath));
                // Directory.GetFiles without a search option lists only files directly in the
                // folder, so subfolders are not packed.
                foreach (string file in Directory.GetFiles(folderPath))
                {
                    FileInfo fInfo = new FileInfo(file);
                    // fInfo.Name has no directory part, so the entry goes at the archive root; the
                    // regex removes any occurrence of the folder path text inside that name.
                    ZipEntry entry = new ZipEntry(commonPathRegex.Replace(fInfo.Name, ""));
                    zipStream.PutNextEntry(entry);
                    using (FileStream inFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        inFileStream.CopyTo(zipStream, bufferSize);
                        inFileStream.Dispose();
                    }
                }
            }
        }
        // The using blocks above have closed the zip by this point, so reopening it here reads the
        // finished archive.
        return new FileStream(folderPath + ".zip", FileMode.Open);
    }

    public static FileStream GetFilesAsZipStream(string outputPath, params string[] filePaths) {
        using (FileStream zipToOpen = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            using (ZipOutputStream zipStream = new ZipOutputStream(zipToOpen))
            {
                zipStream.UseZip64 = UseZip64.Off;
                zipStream.SetLevel(9);
                int bufferSize = 4096;

                foreach (string file in filePaths)
                {
                    // Only the file name is kept, so files from different folders all land at the
                    // archive root, and files with the same name become separate entries under
                    // that name.
                    ZipEntry entry = new ZipEntry(new FileInfo(file).Name);
                    zipStream.PutNextEntry(entry);
                    using (FileStream inFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        inFileStream.CopyTo(zipStream, bufferSize);
                        inFileStream.Dispose();
                    }
                }
            }
        }
        // Unlike the folder version, this opens the file read-only and lets others read and write
        // it while it is open.
        return new FileStream(outputPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }
}

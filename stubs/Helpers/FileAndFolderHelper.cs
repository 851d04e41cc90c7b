// Stand-in for the maker's utility library Helpers: file and folder listing, lock test, resource
// file paths and zipping folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Helpers
{
    /// <summary>
    /// File and folder helpers.
    /// </summary>
    public static class FileAndFolderHelper
    {
        /// <summary>
        /// The files in a folder that match the pattern; empty if the folder does not exist.
        /// </summary>
        public static List<string> GetFilesWith(string folderPath, string searchPattern, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                return new List<string>();
            }

            return Directory.GetFiles(folderPath, searchPattern, searchOption).ToList();
        }

        /// <summary>
        /// The sub folders of a folder that match the pattern; empty if the folder does not exist.
        /// </summary>
        public static List<string> GetDirectories(string folderPath, string searchPattern, SearchOption searchOption)
        {
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                return new List<string>();
            }

            return Directory.GetDirectories(folderPath, searchPattern, searchOption).ToList();
        }

        /// <summary>
        /// True if the file exists and another program holds it open, so it cannot be written.
        /// </summary>
        public static bool IsFileLocked(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }

                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// The pack URI of a file built into the application as WPF resource, given by its path in
        /// the project or just its file name.
        /// </summary>
        public static string GetAssemblyResourceFilePath(string resourceFileName)
        {
            return AssemblyResources.FindPackUri(resourceFileName, null)
                ?? "pack://application:,,,/" + resourceFileName.Replace('\\', '/').TrimStart('/');
        }
    }

    /// <summary>
    /// Adding files and folders to ZIP archives.
    /// </summary>
    public static class ZipArchiveExtension
    {
        /// <summary>
        /// Adds a file, or a folder with everything in it, to the archive under the given entry
        /// folder; a folder keeps its name and inner layout.
        /// </summary>
        public static void CreateEntryFromAny(this ZipArchive archive, string sourcePath, CompressionLevel compressionLevel, string entryFolder = "")
        {
            string entryName = Path.Combine(entryFolder ?? string.Empty, Path.GetFileName(sourcePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));

            if (File.Exists(sourcePath))
            {
                archive.CreateEntryFromFile(sourcePath, entryName, compressionLevel);
            }
            else if (Directory.Exists(sourcePath))
            {
                foreach (string childPath in Directory.GetFileSystemEntries(sourcePath))
                {
                    CreateEntryFromAny(archive, childPath, compressionLevel, entryName);
                }
            }
        }
    }
}

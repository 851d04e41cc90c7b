using System.IO;
using System.IO.Compression;
using Helpers;
using Helpers.Extensions;

namespace VisuPress
{
    /// <summary>
    /// Writes the record data of a patient into an export package (.vpzip), as the pages' record
    /// export (VisuPressPageBase.ExportRecordDataAsync) builds it.
    /// </summary>
    public static class VisuPressExportPackage
    {
        /// <summary>
        /// Adds a record to the package, which is created when missing: below the folder named like
        /// the patient's data folder go the marker entry, the master data file and image, the record
        /// file and, when given, the child folder. Entries the package already holds (marker and
        /// master data of an earlier record of the same patient) are kept, so several records
        /// can be added one after the other.
        /// </summary>
        /// <param name="exportFilepathName">The package file.</param>
        /// <param name="exportType">Kind of the package, names the marker entry; None writes no marker.</param>
        /// <param name="dataFolderPath">The patient's data folder.</param>
        /// <param name="personalDataFilePath">The patient's master data file.</param>
        /// <param name="personalImageFilePath">The patient's image file.</param>
        /// <param name="recordDataFilePath">The record file.</param>
        /// <param name="childFolderPath">The folder of the record's child records, or null to leave them out.</param>
        public static void AddRecordData(string exportFilepathName, VisuPressExportType exportType, string dataFolderPath, string personalDataFilePath,
                                         string personalImageFilePath, string recordDataFilePath, string childFolderPath)
        {
            // The entries lie below the name of the patient folder, where the imports look for the
            // patient's id.
            string entryFolder = Path.GetFileName(dataFolderPath);

            using (FileStream zipToOpen = new FileStream(exportFilepathName, FileMode.OpenOrCreate))
            {
                // Now copy the data into the new Package
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                {
                    //Add a markerfile for VisuPress to identify the package as VisuPress Export
                    string markerEntryName = Path.Combine(entryFolder, EnumExt.Stringified(exportType));
                    if (exportType != VisuPressExportType.None && archive.GetEntry(markerEntryName) == null)
                    {
                        string typeDescription = "";
                        if (exportType == VisuPressExportType.RecordData)
                            typeDescription = "This is a VisuPress RecordDataExport";
                        else if (exportType == VisuPressExportType.MasterData)
                            typeDescription = "This is a VisuPress MasterData Export";

                        ZipArchiveEntry readme = archive.CreateEntry(markerEntryName);
                        using (StreamWriter writer = new StreamWriter(readme.Open()))
                        {
                            writer.WriteLine(typeDescription);
                        }
                    }

                    //Add the master data to be exportet
                    AddFileEntry(archive, personalDataFilePath, entryFolder);
                    AddFileEntry(archive, personalImageFilePath, entryFolder);

                    //Add record file to be exported
                    AddFileEntry(archive, recordDataFilePath, entryFolder);

                    // Add child files to be exported
                    if (childFolderPath != null)
                    {
                        ZipArchiveExtension.CreateEntryFromAny(archive, childFolderPath, CompressionLevel.Optimal, entryFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Adds an existing file under its name below the entry folder, unless the package holds it already.
        /// </summary>
        private static void AddFileEntry(ZipArchive archive, string filePath, string entryFolder)
        {
            string entryName = Path.Combine(entryFolder, Path.GetFileName(filePath));
            if (File.Exists(filePath) && archive.GetEntry(entryName) == null)
                archive.CreateEntryFromFile(filePath, entryName, CompressionLevel.Optimal);
        }
    }
}

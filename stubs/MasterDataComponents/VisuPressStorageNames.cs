// Stand-in for the maker's patient data library MasterDataComponents: the names of the program's
// storage (document folder, database folder, master data and record file names), read from the
// program's settings the way the program's GeneralSettings reads them: a name set for the current
// VisuPressMode replaces the default.
using System;
using System.Collections.Generic;
using System.IO;
using VisuPress.Authentication;

namespace MasterDataComponents
{
    /// <summary>
    /// Folder and file names of the database, after the settings' VisuPressMode.
    /// </summary>
    internal static class VisuPressStorageNames
    {
        /// <summary>The value set for the key in the current mode, or the default.</summary>
        private static string GetModeSpecificSetting(IVisuPressSettings settings, string key, string defaultValue)
        {
            string mode = settings?.VisuPressMode;
            Dictionary<string, string> dictModeSettings;
            string value;
            if (!string.IsNullOrEmpty(mode) && settings.VisuPressModeSpecificSettings != null &&
                settings.VisuPressModeSpecificSettings.TryGetValue(mode, out dictModeSettings) && dictModeSettings.TryGetValue(key, out value))
                return value;
            return defaultValue;
        }

        /// <summary>Database folder: Documents\&lt;document folder&gt;\&lt;database folder&gt; (created when missing).</summary>
        public static string GetDatabaseFolder(IVisuPressSettings settings)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                         GetModeSpecificSetting(settings, "VisuPressDocumentFolder", "VisuPress"),
                                         GetModeSpecificSetting(settings, "DatabaseFolder", "VisuPress - Common Database"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Name of the master data file of a patient folder.</summary>
        public static string GetMasterDataFilename(IVisuPressSettings settings)
        {
            return GetModeSpecificSetting(settings, "MasterDataFilename", "masterdata_info.vpdat");
        }

        /// <summary>Name (without extension) of the image file of a patient folder.</summary>
        public static string GetMasterDataImageFilename(IVisuPressSettings settings)
        {
            return GetModeSpecificSetting(settings, "MasterDataImageFilename", "masterdata_image");
        }

        /// <summary>Extension of record files.</summary>
        public static string GetRecordDataFileExtension(IVisuPressSettings settings)
        {
            return GetModeSpecificSetting(settings, "RecordDataFileExtension", ".vprec");
        }

        /// <summary>Extension of the info files beside record files.</summary>
        public static string GetRecordDataTmpInfoFileExtension(IVisuPressSettings settings)
        {
            return GetModeSpecificSetting(settings, "RecordDataTmpInfoFileExtension", ".vprec~");
        }

        /// <summary>Extension of archives.</summary>
        public static string GetArchivDataFileExtension(IVisuPressSettings settings)
        {
            return GetModeSpecificSetting(settings, "ArchivDataFileExtension", ".vpzip");
        }
    }
}

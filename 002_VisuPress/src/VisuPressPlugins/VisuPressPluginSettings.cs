using System;
using System.IO;
using System.Threading.Tasks;

namespace VisuPressPlugins
{
    /// <summary>
    /// Folders of the plug-ins' own data. They lie in "Plugins" in the program's document folder
    /// (Documents\VisuPress).
    /// </summary>
    public class VisuPressPluginSettings
    {
        private string m_strPluginBaseFolder = "";

        /// <summary>
        /// Finds and, if missing, creates the base folder of the plug-in data.
        /// </summary>
        public async Task InitializeSettings()
        {
            m_strPluginBaseFolder = await Task.Run(() =>
            {
                string baseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VisuPress", "Plugins");
                Directory.CreateDirectory(baseFolder);
                return baseFolder;
            });
        }

        /// <summary>
        /// Returns the folder with the given name below the plug-in base folder and creates it if
        /// missing. Call <see cref="InitializeSettings"/> first.
        /// </summary>
        public string GetVisuPressPluginFolder(string folderName)
        {
            string folder = Path.Combine(m_strPluginBaseFolder, folderName);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

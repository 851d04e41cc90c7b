// Stand-in for the device library FtdiCommunication: the base of the program's general settings.
// It declares the folder and file name settings the program provides and raises PropertyChanged.
using System.ComponentModel;
using VisuPress.Logging;

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// General settings: log level, the program's folders, file names and extensions.
    /// </summary>
    public abstract class GeneralSettingsBase : INotifyPropertyChanged
    {
        /// <summary>Raised when a setting changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Log level in use.</summary>
        public abstract LogLevel DefinedLogLevel { get; set; }

        /// <summary>Folder of the program's documents.</summary>
        public abstract string GetVisuPressDocumentFolder();

        /// <summary>Setting of the current program mode, or defaultValue.</summary>
        protected abstract string GetVisuPressModeSpecificSetting(string key, string defaultValue = "");

        /// <summary>File name of the database.</summary>
        public abstract string GetVisuPressDatabaseFilename();

        /// <summary>Folder of the database.</summary>
        public abstract string GetVisuPressDatabaseFolder();

        /// <summary>File name of master data.</summary>
        public abstract string GetVisuPressMasterDataFilename();

        /// <summary>Extension of master data files.</summary>
        public abstract string GetVisuPressMasterDataFileExtension();

        /// <summary>Extension of record files.</summary>
        public abstract string GetVisuPressRecordDataFileExtension();

        /// <summary>Extension of archive files.</summary>
        public abstract string GetVisuPressArchivDataFileExtension();

        /// <summary>Extension of record info cache files.</summary>
        public abstract string GetVisuPressRecordDataTmpInfoFileExtension();

        /// <summary>File name of a master data image.</summary>
        public abstract string GetVisuPressMasterDataImageFilename();

        /// <summary>Folder of live markers.</summary>
        public abstract string GetVisuPressLiveMarkerFolder();

        /// <summary>Raises PropertyChanged.</summary>
        protected void NotifyPropertyChanged(string strPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}

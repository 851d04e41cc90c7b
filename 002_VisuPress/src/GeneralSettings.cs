/*
 * Exposes the application's persisted settings to the rest of the program and builds the folder
 * paths, file names and extensions for its data files. Most properties wrap a value in
 * Settings.Default. Each setter writes the value, raises a change notification under the
 * property's own name and saves the whole settings store, usually only when the value differs. The
 * folder getters combine the user's Documents folder with names looked up for the current mode,
 * creating each directory on demand. The company logo goes from a file into a base64 setting and
 * back into a frozen bitmap. The constructor checks for a first start before any folder getter can
 * create the document folder, because that check depends on the folder still being absent.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using VisuPress.Logging;
using VisuPress.Serializing;
using VisuPress.Properties;

namespace VisuPress
{
    /// <summary>
    /// Keeps most of its state in Settings.Default, so every instance reads and writes the same
    /// stored values. Only the two logo file paths, the decoded logo image and the first-start flag
    /// are held per instance.
    /// </summary>
    public class GeneralSettings : GeneralSettingsBase, IVisuPressRecordSettings
    {
        /// <summary>
        /// Writes every value in Settings.Default, not just the one a setter changed. Any exception
        /// is discarded, so callers cannot tell whether the values reached storage.
        /// </summary>
        public void SaveGeneralSettings()
        {
            try { Settings.Default.Save(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Replaces the in-memory values with the last stored ones and discards any exception. No
        /// change notification is raised here, so bound views keep showing the old values until
        /// something else notifies them.
        /// </summary>
        public void LoadGeneralSettings()
        {
            try { Settings.Default.Reload(); }
            catch (Exception) { }
        }

        /// <summary>
        /// The level is stored as a uint and cast in both directions. Like most setters here, it
        /// acts only when the stored number differs: assigning the current level raises no event
        /// and causes no save.
        /// </summary>
        public override LogLevel DefinedLogLevel
        {
            get { return (LogLevel)Settings.Default.LogLevel; }
            set
            {
                if ((uint)value != Settings.Default.LogLevel)
                {
                    Settings.Default.LogLevel = (uint)value;
                    NotifyPropertyChanged("DefinedLogLevel");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Casts Application.Current on every access, so it throws if the running application
        /// object is not a VisuPressApp. GetVisuPressDatabaseFilename relies on this for its
        /// default value.
        /// </summary>
        public VisuPressApp VisuPressApp { get { return (VisuPressApp)Application.Current; } }

        /// <summary>
        /// Evaluated once when the instance is created. The name is passed to the resource lookup
        /// in LoadDefaultCompanyLogo.
        /// </summary>
        protected readonly String AssemblyName = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;

        /// <summary>
        /// Both logo paths start from the same default and live only in these fields.
        /// SaveGeneralSettings persists Settings.Default, so a new instance starts again from this
        /// default, while the base64 logo contents are kept in settings.
        /// </summary>
        private String m_CompanyLogoAFile = "Assets\\Export_PDF\\DefaultCompanyLogo.png";
        private String m_CompanyLogoBFile = "Assets\\Export_PDF\\DefaultCompanyLogo.png";

        /// <summary>
        /// Runs CheckFirstTimeStart first, while the document folder may still be missing. Any
        /// later folder getter creates that folder, after which the check would report false.
        /// </summary>
        public GeneralSettings()
        {
            CheckFirstTimeStart();
        }

        #region Folders. Filesnames and Extensions of VisuPress Files (metadata, visuals, etc.)

        /// <summary>
        /// Joins the Personal special folder with the mode-specific folder name (default
        /// "VisuPress") and creates the directory if it is missing. Every other folder getter calls
        /// this one, so each of them also creates this parent folder. If anything throws, the
        /// exception is logged and an empty string is returned, unlike the null returned by the
        /// other getters.
        /// </summary>
        public override string GetVisuPressDocumentFolder()
        {
            ///Note: This returns Folder where VisuPress stores files: Normally C:\Users\<User>\Documents\VisuPress**
            string VisuPressDocumentFolder = "";
            try
            {
                String documentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                String visuPressDocFolderName = GetVisuPressModeSpecificSetting("VisuPressDocumentFolder", "VisuPress");
                VisuPressDocumentFolder = Path.Combine(documentFolder, visuPressDocFolderName);
                if (!Directory.Exists(VisuPressDocumentFolder))
                {
                    Directory.CreateDirectory(VisuPressDocumentFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressDocumentFolder() failed!", ex);
            }

            return VisuPressDocumentFolder;
        }

        /// <summary>
        /// When a mode name is set, returns the value stored under that mode and key and ignores
        /// defaultValue. Only when the mode is null or empty does it log and return defaultValue.
        /// Any exception from the nested lookup reaches the caller; every getter in this class
        /// catches it, logs it and returns its own fallback.
        /// </summary>
        protected override string GetVisuPressModeSpecificSetting(string key, string defaultValue = "")
        {
            var returnValue = defaultValue;
            var currentVisuPressMode = Settings.Default.VisuPressMode;
            if (!String.IsNullOrEmpty(currentVisuPressMode))
            {
                // The first index selects the entry for the current mode and the second selects
                // the key inside it. Both must match the stored names exactly.
                returnValue = Settings.Default.VisuPressModeSpecificSettings[currentVisuPressMode][key];
            }
            else
            {
                Logger.LogError("Could not find VisuPressModeSpecificSetting: " + key + " ! Try to use default: " + defaultValue + " as fallback ...");
            }
            return returnValue;
        }

        /// <summary>
        /// The fallback is read from the build settings before the lookup runs, even when a mode is
        /// set and the fallback goes unused. So a failure in the VisuPressApp cast or in GetValue
        /// also ends in the catch, and the method returns null.
        /// </summary>
        public override string GetVisuPressDatabaseFilename()
        {
            ///Note: This returns VisuPress Database File: Normally vp.db
            string VisuPressDatabaseFilename = null;
            try
            {
                VisuPressDatabaseFilename = GetVisuPressModeSpecificSetting("DatabaseFile", VisuPressApp.BuildSettings.GetValue<string>("VisuPressDefaultDatabaseFilename"));
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressDatabaseFilename() failed!", ex);
            }
            return VisuPressDatabaseFilename;
        }

        /// <summary>
        /// Builds the database folder under the document folder, with "VisuPress - Common Database"
        /// as the fallback name. If the document folder lookup returned an empty string,
        /// Path.Combine yields only the subfolder name, and the directory is created relative to
        /// the process's current directory. On any exception the method logs and returns null.
        /// </summary>
        public override string GetVisuPressDatabaseFolder()
        {
            ///Note: This returns VisuPress Userfile Folder where VisuPress Masterdata files are stored. Normally C:\Users\<User>\Documents\VisuPress**\VisuPress - Common Database
            string VisuPressDatabaseFolder = null;
            try
            {
                String visuPressDocumentFolder = GetVisuPressDocumentFolder();
                String databaseFolder = GetVisuPressModeSpecificSetting("DatabaseFolder", "VisuPress - Common Database");
                VisuPressDatabaseFolder = Path.Combine(visuPressDocumentFolder, databaseFolder);
                if (!Directory.Exists(VisuPressDatabaseFolder))
                {
                    Directory.CreateDirectory(VisuPressDatabaseFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressDatabaseFolder() failed!", ex);
            }
            return VisuPressDatabaseFolder;
        }

        /// <summary>
        /// The local starts with the literal default. That same value is the lookup fallback and
        /// the return value when the lookup throws, so the caller always gets a non-null name
        /// unless the stored mode value itself is null.
        /// </summary>
        public override string GetVisuPressMasterDataFilename()
        {
            ///Note: This returns VisuPress Masterdatafile: Normally masterdata_info.vpdat
            var masterdataFilename = "masterdata_info.vpdat";
            try
            {
                masterdataFilename = GetVisuPressModeSpecificSetting("MasterDataFilename", masterdataFilename);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressMasterDataFilename() failed!", ex);
            }
            return masterdataFilename;
        }

        /// <summary>
        /// Same pattern as the master data file name: the literal extension is both the lookup
        /// fallback and the result after an exception. The leading dot is part of the value, so
        /// callers can append it directly to a file name.
        /// </summary>
        public override string GetVisuPressMasterDataFileExtension()
        {
            ///Note: This returns the file extension of VisuPress Masterdatafiles - Normally .vpdat
            var fileExtension = ".vpdat";
            try
            {
                fileExtension = GetVisuPressModeSpecificSetting("MasterDataFileExtension", fileExtension);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressMasterDataFileExtension() failed!", ex);
            }
            return fileExtension;
        }

        /// <summary>
        /// Record file extension, resolved with the same fallback rule as the other extension
        /// getters.
        /// </summary>
        public override string GetVisuPressRecordDataFileExtension()
        {
            ///Note: This returns the file extension of VisuPress Recorddatafiles - Normally .vprec
            var fileExtension = ".vprec";
            try
            {
                fileExtension = GetVisuPressModeSpecificSetting("RecordDataFileExtension", fileExtension);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressRecordDataFileExtension() failed!", ex);
            }
            return fileExtension;
        }

        /// <summary>
        /// Archive file extension, resolved with the same fallback rule as the other extension
        /// getters.
        /// </summary>
        public override string GetVisuPressArchivDataFileExtension()
        {
            ///Note: This returns the file extension of VisuPress Archived Datafiles - Normally .vpzip
            var fileExtension = ".vpzip";
            try
            {
                fileExtension = GetVisuPressModeSpecificSetting("ArchivDataFileExtension", fileExtension);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressArchivDataFileExtension() failed!", ex);
            }
            return fileExtension;
        }

        /// <summary>
        /// The default is the record extension plus a trailing "~". The two are looked up under
        /// separate keys, so a mode can set them independently.
        /// </summary>
        public override string GetVisuPressRecordDataTmpInfoFileExtension()
        {
            ///Note: This returns the file extension for temporary store files - Normally .vprec~
            var fileExtension = ".vprec~";
            try
            {
                fileExtension = GetVisuPressModeSpecificSetting("RecordDataTmpInfoFileExtension", fileExtension);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressRecordDataTmpInfoFileExtension() failed!", ex);
            }
            return fileExtension;
        }

        /// <summary>
        /// Resolves the image file name through the same fallback rule. The default carries no
        /// extension.
        /// </summary>
        public override string GetVisuPressMasterDataImageFilename()
        {
            ///Note: This returns the name of the VisuPress Masterdata (person) Image filename - Normally masterdata_image
            var imageFilename = "masterdata_image";
            try
            {
                imageFilename = GetVisuPressModeSpecificSetting("MasterDataImageFilename", imageFilename);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressMasterDataImageFilename() failed!", ex);
            }
            return imageFilename;
        }

        /// <summary>
        /// Creates the folder if missing, like the other folder getters. It returns null if any
        /// step throws, for example when the directory cannot be created.
        /// </summary>
        public string GetVisuPressPdfHeaderFolder()
        {
            ///Note: This returns VisuPress PDFHeader Folder: Normally C:\Users\<User>\Documents\VisuPress**\PdfHeader
            string VisuPressPdfHeaderFolder = null;
            try
            {
                string visuPressDocumentFolder = GetVisuPressDocumentFolder();
                string headerFolder = GetVisuPressModeSpecificSetting("PDFHeaderFolder", "PdfHeader");
                VisuPressPdfHeaderFolder = Path.Combine(visuPressDocumentFolder, headerFolder);
                if (!Directory.Exists(VisuPressPdfHeaderFolder))
                {
                    Directory.CreateDirectory(VisuPressPdfHeaderFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressPdfHeaderFolder() failed!", ex);
            }
            return VisuPressPdfHeaderFolder;
        }

        /// <summary>
        /// Same construction as the PDF header folder, with "LocalRecords" as the fallback
        /// subfolder name. It returns null if any step throws.
        /// </summary>
        public string GetVisuPressLocalRecordsFolder()
        {
            ///Note: This returns VisuPress LocalRecords Folder: Normally C:\Users\<User>\Documents\VisuPress**\LocalRecords
            string VisuPressLocalRecordsFolder = null;
            try
            {
                string visuPressDocumentFolder = GetVisuPressDocumentFolder();
                string exportFolder = GetVisuPressModeSpecificSetting("LocalRecordsFolder", "LocalRecords");
                VisuPressLocalRecordsFolder = Path.Combine(visuPressDocumentFolder, exportFolder);
                if (!Directory.Exists(VisuPressLocalRecordsFolder))
                {
                    Directory.CreateDirectory(VisuPressLocalRecordsFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressPdfHeaderFolder() failed!", ex);
            }
            return VisuPressLocalRecordsFolder;
        }

        #endregion Folders. Filesnames and Extensions of VisuPress Files (metadata, visuals, etc.)

        #region DefaultTaraValuesOffset

        /// <summary>
        /// Reads and writes a static member of MatrixBaseConstants instead of Settings.Default, so
        /// the value is shared process-wide by every instance. The setter still notifies and calls
        /// SaveGeneralSettings. The float comparison is exact, so any bit-level difference counts
        /// as a change.
        /// </summary>
        public float DefaultTaraValuesOffset
        {
            get
            {
                return MatrixBaseConstants.DefaultTaraValuesOffset;
            }
            set
            {
                if (value != MatrixBaseConstants.DefaultTaraValuesOffset)
                {
                    MatrixBaseConstants.DefaultTaraValuesOffset = value;
                    NotifyPropertyChanged("DefaultTaraValuesOffset");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion DefaultTaraValuesOffset

        #region FT4222 Settings. CBUS1 Port for initializing SPI Communication with connected device

        /// <summary>
        /// Builds a new device settings object on each call. Clock rate, SPI protocol, the three
        /// drive strengths and the suspend-out flag are fixed here. The four pin directions, the
        /// write port and the transaction index come from stored settings. Changes to stored values
        /// take effect only in objects built after the change.
        /// </summary>
        public FT4222Settings GetFT4222Settings()
        {
            FT4222Settings devSettings = new FT4222Settings();
            devSettings.ClockRate = TT_FTD2XX_NET.TT_FTDI.FT4222_ClockRate.SYS_CLK_80;
            devSettings.SPI_SlaveProtocol = TT_FTD2XX_NET.TT_FTDI.SPI_SlaveProtocol.CPOL1_CPHA0;
            devSettings.SPI_ClockStrength = TT_FTD2XX_NET.TT_FTDI.SPI_DrivingStrength.DRIVE_12MA;
            devSettings.SPI_IOStrength = TT_FTD2XX_NET.TT_FTDI.SPI_DrivingStrength.DRIVE_12MA;
            devSettings.SPI_SSOStrength = TT_FTD2XX_NET.TT_FTDI.SPI_DrivingStrength.DRIVE_12MA;
            devSettings.GPIO_Suspendout = false;
            // Array index i holds the direction of pin i, for pins 0 to 3. The stored numbers are
            // cast to the enum without a check, so a number outside the enum's members still
            // passes through as an unnamed value.
            devSettings.GPIO_PinDirections = new TT_FTD2XX_NET.TT_FTDI.GPIO_Dir[] { (TT_FTD2XX_NET.TT_FTDI.GPIO_Dir)Settings.Default.FT4222GPIOPin0Direction, (TT_FTD2XX_NET.TT_FTDI.GPIO_Dir)Settings.Default.FT4222GPIOPin1Direction, (TT_FTD2XX_NET.TT_FTDI.GPIO_Dir)Settings.Default.FT4222GPIOPin2Direction, (TT_FTD2XX_NET.TT_FTDI.GPIO_Dir)Settings.Default.FT4222GPIOPin3Direction };
            devSettings.GPIO_PortForWrite = (TT_FTD2XX_NET.TT_FTDI.GPIO_Port)Settings.Default.FT4222PortForWrite;
            devSettings.SPI_TransactionIndex = Settings.Default.FT4222SPITransactionIndex;
            return devSettings;
        }

        #endregion FT4222 Settings. CBUS1 Port for initializing SPI Communication with connected device

        /// <summary>
        /// Takes a snapshot of the current connection properties. The two access timeouts are
        /// stored as int and cast to uint, so a stored -1 becomes 4294967295. Later property
        /// changes do not alter an object already returned.
        /// </summary>
        public PortSettings GetPortsSettings()
        {
            return new PortSettings()
            {
                BaudRate = ConnectionBaudRate,
                Parity = ConnectionParity,
                StopBits = ConnectionStopBits,
                DataBits = ConnectionDataBits,
                HandshakeMode = ConnectionHandshakeMode,
                SerialPortWriteTimeoutInMS = ConnectionSerialWriteTimeoutInMS,
                SerialPortReadTimeoutInMS = ConnectionSerialReadTimeoutInMS,
                WriteAccessTimeoutInMs = (uint)WriteAccessTimeoutInMs,
                ReadAccessTimeoutInMs = (uint)ReadAccessTimeoutInMs
            };
        }

        #region VisuPress Connection-Settings

        /// <summary>
        /// These connection properties all use the compare, write, notify and save pattern. They
        /// feed GetPortsSettings, which reads them when it is called.
        /// </summary>
        public int ConnectionBaudRate
        {
            get { return Settings.Default.ConnectionBaudRate; }
            set
            {
                if (value != Settings.Default.ConnectionBaudRate)
                {
                    Settings.Default.ConnectionBaudRate = value;
                    NotifyPropertyChanged("ConnectionBaudRate");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// The enum is stored as a uint. The getter casts the stored number back without validating
        /// it.
        /// </summary>
        public FtdiCommunication.Parity ConnectionParity
        {
            get { return (FtdiCommunication.Parity)Settings.Default.ConnectionParity; }
            set
            {
                if ((uint)value != Settings.Default.ConnectionParity)
                {
                    Settings.Default.ConnectionParity = (uint)value;
                    NotifyPropertyChanged("ConnectionParity");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Stored and cast the same way as the parity.
        /// </summary>
        public FtdiCommunication.StopBits ConnectionStopBits
        {
            get { return (FtdiCommunication.StopBits)Settings.Default.ConnectionStopBits; }
            set
            {
                if ((uint)value != Settings.Default.ConnectionStopBits)
                {
                    Settings.Default.ConnectionStopBits = (uint)value;
                    NotifyPropertyChanged("ConnectionStopBits");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Stored and cast the same way as the parity.
        /// </summary>
        public FtdiCommunication.Handshake ConnectionHandshakeMode
        {
            get { return (FtdiCommunication.Handshake)Settings.Default.ConnectionHandshakeMode; }
            set
            {
                if ((uint)value != Settings.Default.ConnectionHandshakeMode)
                {
                    Settings.Default.ConnectionHandshakeMode = (uint)value;
                    NotifyPropertyChanged("ConnectionHandshakeMode");
                    SaveGeneralSettings();
                }
            }
        }

        public int ConnectionDataBits
        {
            get { return Settings.Default.ConnectionDataBits; }
            set
            {
                if (value != Settings.Default.ConnectionDataBits)
                {
                    Settings.Default.ConnectionDataBits = value;
                    NotifyPropertyChanged("ConnectionDataBits");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// The value is copied into PortSettings unchanged as an int, unlike the two access
        /// timeouts below, which are cast to uint.
        /// </summary>
        public int ConnectionSerialWriteTimeoutInMS
        {
            get { return Settings.Default.ConnectionSerialWriteTimeoutInMS; }
            set
            {
                if (value != Settings.Default.ConnectionSerialWriteTimeoutInMS)
                {
                    Settings.Default.ConnectionSerialWriteTimeoutInMS = value;
                    NotifyPropertyChanged("ConnectionSerialWriteTimeoutInMS");
                    SaveGeneralSettings();
                }
            }
        }

        public int ConnectionSerialReadTimeoutInMS
        {
            get { return Settings.Default.ConnectionSerialReadTimeoutInMS; }
            set
            {
                if (value != Settings.Default.ConnectionSerialReadTimeoutInMS)
                {
                    Settings.Default.ConnectionSerialReadTimeoutInMS = value;
                    NotifyPropertyChanged("ConnectionSerialReadTimeoutInMS");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// GetPortsSettings casts this value to uint, so it should stay non-negative.
        /// </summary>
        public int WriteAccessTimeoutInMs
        {
            get { return Settings.Default.WriteAccessTimeoutInMs; }
            set
            {
                if (value != Settings.Default.WriteAccessTimeoutInMs)
                {
                    Settings.Default.WriteAccessTimeoutInMs = value;
                    NotifyPropertyChanged("WriteAccessTimeoutInMs");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Cast to uint in GetPortsSettings in the same way as the write access timeout.
        /// </summary>
        public int ReadAccessTimeoutInMs
        {
            get { return Settings.Default.ReadAccessTimeoutInMs; }
            set
            {
                if (value != Settings.Default.ReadAccessTimeoutInMs)
                {
                    Settings.Default.ReadAccessTimeoutInMs = value;
                    NotifyPropertyChanged("ReadAccessTimeoutInMs");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion VisuPress Connection-Settings

        #region UseAutoSuggestionSearch

        /// <summary>
        /// This and the following boolean view options each map one to one onto a stored flag and
        /// save on every real change.
        /// </summary>
        public bool UseAutoSuggestionSearch
        {
            get
            {
                return Settings.Default.UseAutoSuggestionSearch;
            }
            set
            {
                if (value != Settings.Default.UseAutoSuggestionSearch)
                {
                    Settings.Default.UseAutoSuggestionSearch = value;
                    NotifyPropertyChanged("UseAutoSuggestionSearch");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion UseAutoSuggestionSearch

        #region IsCmdBarOpen

        public bool IsCmdBarOpen
        {
            get
            {
                return Settings.Default.IsCmdBarOpen;
            }
            set
            {
                if (value != Settings.Default.IsCmdBarOpen)
                {
                    Settings.Default.IsCmdBarOpen = value;
                    NotifyPropertyChanged("IsCmdBarOpen");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion IsCmdBarOpen

        #region IsNavBarOpen

        public bool IsNavBarOpen
        {
            get { return Settings.Default.IsNavBarOpen; }
            set
            {
                if (value != Settings.Default.IsNavBarOpen)
                {
                    Settings.Default.IsNavBarOpen = value;
                    NotifyPropertyChanged("IsNavBarOpen");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion IsNavBarOpen

        #region IsShowMasspointsSelected

        public bool IsShowMasspointsSelected
        {
            get
            {
                return Settings.Default.IsShowMasspointsSelected;
            }
            set
            {
                if (value != Settings.Default.IsShowMasspointsSelected)
                {
                    Settings.Default.IsShowMasspointsSelected = value;
                    NotifyPropertyChanged("IsShowMasspointsSelected");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion IsShowMasspointsSelected

        #region IsReferenceMarkerEditSelected

        public bool IsReferenceMarkerEditSelected
        {
            get
            {
                return Settings.Default.IsReferenceMarkerEditSelected;
            }
            set
            {
                if (value != Settings.Default.IsReferenceMarkerEditSelected)
                {
                    Settings.Default.IsReferenceMarkerEditSelected = value;
                    NotifyPropertyChanged("IsReferenceMarkerEditSelected");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion IsReferenceMarkerEditSelected

        #region IsShowLiveCopSelected

        public bool IsShowLiveCopSelected
        {
            get
            {
                return Settings.Default.IsShowLiveCopSelected;
            }
            set
            {
                if (value != Settings.Default.IsShowLiveCopSelected)
                {
                    Settings.Default.IsShowLiveCopSelected = value;
                    NotifyPropertyChanged("IsShowLiveCopSelected");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion IsShowLiveCopSelected

        #region IsShowCOPDiagramSelected

        public bool IsShowCOPDiagramSelected
        {
            get
            {
                return Settings.Default.IsShowCOPDiagramSelected;
            }
            set
            {
                if (value != Settings.Default.IsShowCOPDiagramSelected)
                {
                    Settings.Default.IsShowCOPDiagramSelected = value;
                    NotifyPropertyChanged("IsShowCOPDiagramSelected");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion IsShowCOPDiagramSelected

        #region IsShowRelativeTimeKeySelected

        /// <summary>
        /// The stored setting is named IsShowRelativeTimeKey, but the notification uses the
        /// property name, because bindings listen for the property name.
        /// </summary>
        public bool IsShowRelativeTimeKeySelected
        {
            get
            {
                return Settings.Default.IsShowRelativeTimeKey;
            }
            set
            {
                if (value != Settings.Default.IsShowRelativeTimeKey)
                {
                    Settings.Default.IsShowRelativeTimeKey = value;
                    NotifyPropertyChanged("IsShowRelativeTimeKeySelected");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion IsShowRelativeTimeKeySelected

        #region Supported VisuPress Devices List

        /// <summary>
        /// The list is compared by reference. Assigning the same instance, even after changing its
        /// contents, raises nothing and saves nothing. Any new instance counts as a change even
        /// when its items are equal.
        /// </summary>
        public List<string> SupportedVisuPressDevices
        {
            get { return Settings.Default.SupportedVisuPressDevices; }
            set
            {
                if (value != Settings.Default.SupportedVisuPressDevices)
                {
                    Settings.Default.SupportedVisuPressDevices = value;
                    NotifyPropertyChanged("SupportedVisuPressDevices");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion Supported VisuPress Devices List

        #region ShowDeveloperSettings

        public bool ShowDeveloperSettings
        {
            get
            {
                return Settings.Default.ShowDeveloperSettings;
            }
            set
            {
                if (value != Settings.Default.ShowDeveloperSettings)
                {
                    Settings.Default.ShowDeveloperSettings = value;
                    NotifyPropertyChanged("ShowDeveloperSettings");
                    SaveGeneralSettings();
                }
            }
        }
        #endregion ShowDeveloperSettings


        #region PDF Export Settings

        /// <summary>
        /// The compression mode is stored as a uint and cast back without validation, like the
        /// connection enums.
        /// </summary>
        public ImageCompressionModePDF ImageCompressionModePDF
        {
            get
            {
                return (ImageCompressionModePDF)Settings.Default.ImageCompressionModePDF;
            }
            set
            {
                if ((uint)value != Settings.Default.ImageCompressionModePDF)
                {
                    Settings.Default.ImageCompressionModePDF = (uint)value;
                    NotifyPropertyChanged("ImageCompressionModePDF");
                    SaveGeneralSettings();
                }
            }
        }

        #region CompanyLogo Setting and Handling
        /// <summary>
        /// Holds the whole logo file content as base64 in settings, so the logo survives even if
        /// the source file is later moved or deleted. LoadDefaultCompanyLogo treats an exactly
        /// empty value as "no custom logo".
        /// </summary>
        public string CompanyLogoAFileBase64
        {
            get
            {
                 return Settings.Default.CompanyLogoAFileBase64;
            }
            set
            {
                if (value != Settings.Default.CompanyLogoAFileBase64)
                {
                   Settings.Default.CompanyLogoAFileBase64 = value;
                   NotifyPropertyChanged("CompanyLogoAFileBase64");
                   SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Counterpart of logo A. SaveCompanyLogoB fills it in the same way.
        /// </summary>
        public string CompanyLogoBFileBase64
        {
            get
            {
                return Settings.Default.CompanyLogoBFileBase64;
            }
            set
            {
                if (value != Settings.Default.CompanyLogoBFileBase64)
                {
                    Settings.Default.CompanyLogoBFileBase64 = value;
                    NotifyPropertyChanged("CompanyLogoBFileBase64");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// The decoded image exists only in memory and is set only by the load methods. The private
        /// setter notifies on every assignment without comparing.
        /// </summary>
        private BitmapImage m_CompanyLogo;
        public BitmapImage CompanyLogo
        {
            get
            {
                 return m_CompanyLogo;
            }
            private set
            {
                 m_CompanyLogo = value;
                 NotifyPropertyChanged("CompanyLogo");
            }
        }

        /// <summary>
        /// Saving settings here does not persist this field. It only records the path of the last
        /// file read by SaveCompanyLogoA.
        /// </summary>
        public String CompanyLogoAFile
        {
            get
            {
                return m_CompanyLogoAFile;
            }
            set
            {
                if (value != m_CompanyLogoAFile)
                {
                    m_CompanyLogoAFile = value;
                    NotifyPropertyChanged("CompanyLogoAFile");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Reads the file first, so an unreadable or missing path is logged and returns false with
        /// nothing changed. Each property assignment then notifies and saves on its own. An empty
        /// file encodes to "", which is still stored and returns false. CompanyLogo is not
        /// refreshed here; LoadCompanyLogo must be called to show the new image.
        /// </summary>
        public bool SaveCompanyLogoA(String newCompanyLogoFilepath)
        {
            bool retVal = false;
            try
            {
                var companyLogoBase64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(newCompanyLogoFilepath));
                CompanyLogoAFileBase64 = companyLogoBase64;
                CompanyLogoAFile = newCompanyLogoFilepath;
                if(CompanyLogoAFileBase64 != null && CompanyLogoAFileBase64 != ""
                    && CompanyLogoAFile != null && CompanyLogoAFile != "")
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("SaveCompanyLogo(...) failed!", ex);
                return false;
            }
            return retVal;
        }

        /// <summary>
        /// Counterpart of CompanyLogoAFile. It is held only in memory as well.
        /// </summary>
        public String CompanyLogoBFile
        {
            get
            {
                return m_CompanyLogoBFile;
            }
            set
            {
                if (value != m_CompanyLogoBFile)
                {
                    m_CompanyLogoBFile = value;
                    NotifyPropertyChanged("CompanyLogoBFile");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Same steps and results as SaveCompanyLogoA, applied to the B properties.
        /// </summary>
        public bool SaveCompanyLogoB(String newCompanyLogoFilepath)
        {
            bool retVal = false;
            try
            {
                var companyLogoBase64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(newCompanyLogoFilepath));
                CompanyLogoBFileBase64 = companyLogoBase64;
                CompanyLogoBFile = newCompanyLogoFilepath;
                if (CompanyLogoBFileBase64 != null && CompanyLogoBFileBase64 != ""
                    && CompanyLogoBFile != null && CompanyLogoBFile != "")
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("SaveCompanyLogo(...) failed!", ex);
                return false;
            }
            return retVal;
        }

        /// <summary>
        /// Only when the stored logo A content is exactly "" does this load the embedded
        /// DefaultCompanyLogo.png and return true. Otherwise it returns false and leaves
        /// CompanyLogo as it is. The cast to BitmapImage throws if the resource yields another
        /// image type; that exception is caught and logged, and the method returns false.
        /// </summary>
        public bool LoadDefaultCompanyLogo()
        {
            bool retVal = false;
            try
            {
                if (CompanyLogoAFileBase64 == "")
                {
                    CompanyLogo = (BitmapImage)ImageUtil.GetImageSourceFromResource("DefaultCompanyLogo.png", AssemblyName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Could not load default compoany logo!", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Tries the default logo first. If logo A holds data, the default step returns false and
        /// the stored base64 is decoded instead. For example, after SaveCompanyLogoA has read a
        /// PNG, the content is non-empty, so the PNG bytes become the new CompanyLogo.
        /// </summary>
        public bool LoadCompanyLogo()
        {
            bool retVal = false;
            try
            {
                if (LoadDefaultCompanyLogo())
                {
                    return true;
                }
                retVal = LoadCompanyLogoFromBase64(CompanyLogoAFileBase64);
            }
            catch (Exception ex)
            {
                Logger.LogException("Could not load userimage from userfolder!", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Invalid base64, a null string or bytes that are not an image all throw inside the try.
        /// The error is logged, the method returns false, and the current CompanyLogo is kept.
        /// </summary>
        private bool LoadCompanyLogoFromBase64(string companyLogoBase64)
        {
            bool retVal = false;
            try
            {
                var binLogo = Convert.FromBase64String(companyLogoBase64);
                var tmpImageSrc = new BitmapImage();
                using (var ms = new System.IO.MemoryStream(binLogo))
                {
                    tmpImageSrc.BeginInit();
                    // OnLoad makes EndInit decode the whole stream at once, so the MemoryStream
                    // can be disposed when the using block ends without breaking the image.
                    tmpImageSrc.CacheOption = BitmapCacheOption.OnLoad;
                    tmpImageSrc.StreamSource = ms;
                    tmpImageSrc.EndInit();
                    // Freezing makes the bitmap immutable, so it can be used from threads other
                    // than the one that created it.
                    tmpImageSrc.Freeze();
                }
                CompanyLogo = tmpImageSrc;
                if (CompanyLogo != null)
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Could not load company image!", ex);
            }
            return retVal;
        }
        #endregion CompanyLogo Setting and Handling


        /// <summary>
        /// No equality check: every assignment, even of the same list, notifies and saves.
        /// </summary>
        public List<OptionItem> PersonalInfosOptionsForReport
        {
            get
            {
                return Settings.Default.PersonalInfosOptionsForReport;
            }
            set
            {
                Settings.Default.PersonalInfosOptionsForReport = value;
                NotifyPropertyChanged("PersonalInfosOptionsForReport");
                SaveGeneralSettings();
            }
        }
        #endregion PDF Export Settings

        #region Language Settings

        /// <summary>
        /// Changing the stored value here only notifies and saves; applying the language is left to
        /// whoever listens for the change.
        /// </summary>
        public string CurrentLanguage
        {
            get
            {
                return Settings.Default.CurrentLanguage;
            }
            set
            {
                if (value != Settings.Default.CurrentLanguage)
                {
                    Settings.Default.CurrentLanguage = value;
                    NotifyPropertyChanged("CurrentLanguage");
                    SaveGeneralSettings();
                }
            }
        }

        /// <summary>
        /// Stored as one comma-separated string and split into a new list on each read, so changing
        /// the returned list alters nothing in storage; assign a list to save. "de,en" reads back
        /// as ["de","en"], and an empty string reads back as a single empty item.
        /// </summary>
        public List<string> SupportedLanguages
        {
            get
            {
                var listOfLanguages = Settings.Default.ListOfSupportedLanguages.Split(',').ToList();
                if (listOfLanguages != null)
                {
                    return listOfLanguages;
                }
                return new List<string>() { "de" };
            }
            // Each non-null list is saved without comparison, and null is ignored. ["de","en"] is
            // joined as "de,en," and trimmed to "de,en". An item that itself contains a comma
            // comes back as two items.
            set
            {
                if (value != null)
                {
                    string listOfLanguages = "";
                    foreach (var configuredLanguage in value)
                    {
                        listOfLanguages = listOfLanguages + configuredLanguage + ",";
                    }
                    listOfLanguages = listOfLanguages.TrimEnd(',');

                    Settings.Default.ListOfSupportedLanguages = listOfLanguages;
                    NotifyPropertyChanged("SupportedLanguages");
                    SaveGeneralSettings();
                }
            }
        }

        #endregion Language Settings

        #region PDF Settings

        /// <summary>
        /// The PDF options are kept as a single string and compared by value. Its internal format
        /// is not handled in this class.
        /// </summary>
        public string PdfSettings
        {
            get
            {
                return Settings.Default.PdfSettings;
            }
            set
            {
                if (value != Settings.Default.PdfSettings)
                {
                    Settings.Default.PdfSettings = value;
                    NotifyPropertyChanged("PdfSettings");
                    SaveGeneralSettings();
                }
            }
        }
        #endregion PDF Settings

        #region CSV Settings 
        /// <summary>
        /// The CSV options are kept as a single string, compared by value, the same way as the PDF
        /// options.
        /// </summary>
        public string CsvSettings
        {
            get
            {
                return Settings.Default.CsvSettings;
            }
            set
            {
                if (value != Settings.Default.CsvSettings)
                {
                    Settings.Default.CsvSettings = value;
                    NotifyPropertyChanged("CsvSettings");
                    SaveGeneralSettings();
                }
            }
        }
        #endregion CSV Settings 


        #region LiveDetection Setting for current selected COP-Color Setting Idx - Used for LiveDetection-Threshold
        /// <summary>
        /// Stored as a plain index with no range check here, so users of this value must ensure it
        /// fits the list of color scale settings.
        /// </summary>
        public int CurrentColorScaleSettingIdx
        {
            get
            {
                return Settings.Default.CurrentColorScaleSettingIdx;
            }
            set
            {
                if (value != Settings.Default.CurrentColorScaleSettingIdx)
                {
                    Settings.Default.CurrentColorScaleSettingIdx = value;
                    NotifyPropertyChanged("CurrentColorScaleSettingIdx");
                    SaveGeneralSettings();
                }
            }
        }
        #endregion
        /// <summary>
        /// Set only by CheckFirstTimeStart. It has no setter, so nothing else can clear it.
        /// </summary>
        private bool m_bIsFirstTimeStarted;
        public bool IsFirstTimeStarted
        {
            get { return m_bIsFirstTimeStarted;  }
        }

        /// <summary>
        /// Once the flag is true it is returned without another check, so it stays true for this
        /// instance. While it is false, each call checks again; after a folder getter has created
        /// the document folder, the check gives false. This method never creates the folder. On an
        /// exception the flag keeps its previous value.
        /// </summary>
        public bool CheckFirstTimeStart()
        {
            if(IsFirstTimeStarted)
            {
                return IsFirstTimeStarted;
            }
            try
            {
                String documentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Builds the path the same way as GetVisuPressDocumentFolder. The two must stay
                // identical, or this check would test a different folder from the one the getters
                // create.
                String visuPressDocFolderName = GetVisuPressModeSpecificSetting("VisuPressDocumentFolder", "VisuPress");
                string VisuPressDocumentFolder = Path.Combine(documentFolder, visuPressDocFolderName);
                if (!Directory.Exists(VisuPressDocumentFolder))
                {
                    m_bIsFirstTimeStarted = true;
                }
                else
                {
                    m_bIsFirstTimeStarted = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CheckFirstTimeStart() failed!", ex);
            }
            return m_bIsFirstTimeStarted;
        }

        #region VisuPressLiveMarker Folder

        /// <summary>
        /// Builds the LiveMarker subfolder with the usual fallback name, creates it if it is
        /// missing and returns null if any step throws.
        /// </summary>
        public override string GetVisuPressLiveMarkerFolder()
        {
            ///Note: This returns VisuPressLiveMarker Folder: Normally C:\Users\<User>\Documents\VisuPress**\LiveMarker
            string VisuPressLiveMarkerFolder = null;
            try
            {
                string visuPressDocumentFolder = GetVisuPressDocumentFolder();
                string liveMarkerFolder = GetVisuPressModeSpecificSetting("LiveMarkerFolder", "LiveMarker");
                VisuPressLiveMarkerFolder = Path.Combine(visuPressDocumentFolder, liveMarkerFolder);
                if (!Directory.Exists(VisuPressLiveMarkerFolder))
                {
                    Directory.CreateDirectory(VisuPressLiveMarkerFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetVisuPressDatabaseFolder() failed!", ex);
            }
            return VisuPressLiveMarkerFolder;
        }

        #endregion VisuPressLiveMarker Folder
    }
}

/*
 * Describes a seat-mat record file by parsing its file name into a custom prefix, master-data id,
 * UTC timestamp, suffix and description. It also exposes bindable properties the UI uses to label
 * the record and to decide whether the record can be downloaded. Download state combines three
 * things: whether the record comes from a supported sensor, whether its master-data id equals the
 * active id of the current master-data collection, and whether the record already exists locally.
 * Change notifications are raised by the setters of the id, the description and the
 * supported-sensor flag. SeatMatSystemFile reuses the same surface for a plain system file, with
 * the name as description and most flags fixed.
 */
using FtdiCommunication;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VisuPress.Logging;

namespace VisuPress
{
    public class SeatMatDeviceFile : DeviceFileInfo
    {
        #region member declarations
        /// <summary>
        /// Backs IsFromSupportedSensor and stays false until a caller marks the record as coming
        /// from a supported sensor.
        /// </summary>
        private bool m_bIsFromSupportedSensor = false;
        private string m_strMasterDataId = "";
        private string m_strRecordDescription = "";
        #endregion member declarations

        #region ctor
        /// <summary>
        /// Constructor initialize Timestamp_UTC in case of timestamp is NOT null.
        /// If timestamp is null, the record file should be scanned for DataInfo chunk for ToE.
        /// </summary>
        /// <param name="filePathName"></param>
        /// <param name="timestamp"></param>
        /// <param name="fromClientIdx"></param>
        public SeatMatDeviceFile(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1) : base(filePathName, timestamp, fromClientIdx)
        {
        }
        #endregion ctor

        #region methods
        /// <summary>
        /// Parses the name without extension, split on the configured delimiter. Part positions
        /// follow from the number of delimiters in the internal seat-mat prefix, minus one. For
        /// example, one delimiter in that prefix gives 0, so the master-data id is part 1, the
        /// timestamp part 2 and the description part 3; a configured custom prefix sits at part 1
        /// and shifts the rest by one. Returns false only when an exception occurs.
        /// </summary>
        protected override bool InitFromFilePathName(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1)
        {
            try
            {
                string strFileName = Path.GetFileNameWithoutExtension(filePathName);
                // Convert.ToChar on the setting string throws unless the string holds exactly one
                // character, which ends in the catch and a false return.
                char cDelimeter = Convert.ToChar(Properties.Settings.Default.CustomPrefixAndSuffixDelimeter);
                int nNumDelimetersInFullFileName = strFileName.Count(c => (c == cDelimeter));
                // If the internal prefix contains no delimiter this becomes -1; without a custom
                // prefix the id index is then 0, which the bounds check below rejects.
                int nNumDelimetersInFilePrefix = Properties.Settings.Default.SeatMat_InternalRecordFileNamePrefix.Count(c => (c == cDelimeter)) - 1;
                int nIndexOfMasterDataId = nNumDelimetersInFilePrefix;

                string[] astrParts = strFileName.Split(cDelimeter);

                int nIndexOfPrefix;
                // A custom prefix counts only when its length setting is positive and its text is
                // non-empty.
                if (Properties.Settings.Default.CustomRecordFileNamePrefixLength > 0 && Properties.Settings.Default.CustomFileNamePrefix != "")
                {
                    nIndexOfPrefix = nNumDelimetersInFilePrefix + 1;
                    nIndexOfMasterDataId = nIndexOfPrefix + 1;
                    if (nIndexOfPrefix > 0 && nIndexOfPrefix < astrParts.Length)
                    {
                        FileNamePrefix = astrParts[nIndexOfPrefix];
                    }
                }
                else
                {
                    nIndexOfMasterDataId = nNumDelimetersInFilePrefix + 1;
                }

                // Every index is bounds-checked and index 0 is never read, so a name with too few
                // parts leaves the matching property at its previous value instead of throwing.
                if (nIndexOfMasterDataId > 0 && nIndexOfMasterDataId < astrParts.Length)
                {
                    MasterDataId = astrParts[nIndexOfMasterDataId];
                }

                if (Properties.Settings.Default.CustomRecordFileNameSuffixLength > 0 && Properties.Settings.Default.CustomFileNameSuffix != "")
                {
                    // There is one more part than there are delimiters, so this picks the
                    // second-to-last part, for example part 4 of a name with 5 delimiters.
                    int nIndexOfSuffix = nNumDelimetersInFullFileName - 1;
                    if (nIndexOfSuffix > 0 && nIndexOfSuffix < astrParts.Length)
                    {
                        FileNameSuffix = astrParts[nIndexOfSuffix];
                    }
                }

                int nIndexOfTimestampUTC = nIndexOfMasterDataId + 1;
                // The timestamp in the name is used only when the caller passed none; text that
                // does not parse leaves TimestampUTC unchanged.
                if (timestamp == null && nIndexOfTimestampUTC > 0 && nIndexOfTimestampUTC < astrParts.Length)
                {
                    DateTime? timestampUtc = astrParts[nIndexOfTimestampUTC].ToExactUtcDateTime();
                    if (timestampUtc != null) TimestampUTC = timestampUtc.Value;
                }

                int nIndexOfRecordDescription = nIndexOfTimestampUTC + 1;
                // Only this single part is taken, so a description that itself contains the
                // delimiter keeps only its first piece.
                if (nIndexOfRecordDescription > 0 && nIndexOfRecordDescription < astrParts.Length)
                {
                    RecordDescription = astrParts[nIndexOfRecordDescription];
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("InitFromFilePathName(...) failed!", ex);
                return false;
            }

            return true;
        }
        #endregion methods

        #region properties

        /// <summary>
        /// True here; SeatMatSystemFile overrides it to false.
        /// </summary>
        public virtual bool IsSingleSensorFile { get; set; } = true;

        /// <summary>
        /// The setter notifies only MasterDataId itself; properties derived from it, such as
        /// IsFromCurrentUser and MasterData, re-read it on each access.
        /// </summary>
        public string MasterDataId
        {
            get { return m_strMasterDataId; }
            set
            {
                m_strMasterDataId = value;
                NotifyPropertyChanged("MasterDataId");
            }
        }
        public string RecordDescription
        {
            get { return m_strRecordDescription; }
            set
            {
                m_strRecordDescription = value;
                NotifyPropertyChanged("RecordDescription");
            }
        }

        /// <summary>
        /// Joins the localized record label, the local time as dd.MM.yyyy HH:mm:ss, two spaces and
        /// the description in single quotes; a null or empty description adds nothing after the
        /// spaces.
        /// </summary>
        public virtual string RecordLabel
        {
            get
            {
                string strRecordDescriptionLabel = "";
                if (RecordDescription != null && RecordDescription != "")
                {
                    strRecordDescriptionLabel = "'" + RecordDescription + "'";
                }
                string strTimestamp = $"{TimestampLocalTime:dd.MM.yyyy HH:mm:ss}";

                return Properties.SelectionScreen.RecordLabel + strTimestamp + "  " + strRecordDescriptionLabel;
            }
        }

        /// <summary>
        /// Derived from the UTC timestamp converted to local time, not from the file's own name.
        /// </summary>
        public override string FileNameLocal
        {
            get
            {
                return MeasuringComponents.RecordInfo.CreateRecordFilename(TimestampUTC.AsLocalTime());
            }
        }

        /// <summary>
        /// Downloadable needs both a supported sensor and a record of the current user; the next
        /// two split that by whether a local copy exists, so at most one of them is true.
        /// </summary>
        public virtual bool IsDownloadable
        {
            get { return IsFromSupportedSensor && IsFromCurrentUser; }
        }
        public virtual bool IsNewDownloadable
        {
            get { return IsDownloadable && !RecordExistLocally; }
        }
        public virtual bool IsAllreadyDownloaded
        {
            get { return IsDownloadable && RecordExistLocally; }
        }

        /// <summary>
        /// Looks up the patient by parsing MasterDataId as a Guid; a malformed id, an entry that is
        /// not a HumanPatientData or any other exception yields null, because every exception is
        /// swallowed.
        /// </summary>
        private HumanPatientData MasterData
        {
            get
            {
                try
                {
                    if (Application.Current is VisuPressApp && MasterDataId != null && MasterDataId != "")
                    {
                        HumanPatientData patient = (HumanPatientData)((VisuPressApp)Application.Current).CurrentMasterDataCollection.GetDataById(new Guid(MasterDataId));
                        if (patient != null)
                        {
                            return patient;
                        }
                    }
                }
                catch (Exception) { }
                return null;
            }
        }

        /// <summary>
        /// True only inside a VisuPressApp when the id parses as a Guid equal to the collection's
        /// ActiveDataId; an empty id or a parse failure gives false.
        /// </summary>
        public virtual bool IsFromCurrentUser
        {
            get
            {
                try
                {
                    if (Application.Current is VisuPressApp && MasterDataId != null && MasterDataId != "")
                    {
                        Guid currentUserId = ((VisuPressApp)Application.Current).CurrentMasterDataCollection.ActiveDataId;
                        return currentUserId.Equals(new Guid(MasterDataId));
                    }
                }
                catch (Exception) { }

                return false;
            }
        }

        public virtual bool IsFromSupportedSensor
        {
            get { return m_bIsFromSupportedSensor; }
            // Also notifies IsDownloadable, which is derived from this flag.
            set
            {
                m_bIsFromSupportedSensor = value;
                NotifyPropertyChanged("IsFromSupportedSensor");
                NotifyPropertyChanged("IsDownloadable");
            }
        }

        /// <summary>
        /// False here; SeatMatSystemFile overrides it to true.
        /// </summary>
        public virtual bool IsDualSensorFile { get; set; } = false;

        /// <summary>
        /// Picks one of five texts: already downloaded or downloadable when downloadable; otherwise
        /// wrong sensor (current user, unsupported sensor), wrong patient (other user, supported
        /// sensor), or wrong patient and sensor.
        /// </summary>
        public virtual string DownloadableTooltipText
        {
            get
            {
                if (IsDownloadable)
                {
                    if (IsAllreadyDownloaded)
                    {
                        return Properties.VisuPressMainWindow.AllreadyDownloadedTooltipText;
                    }
                    return Properties.VisuPressMainWindow.DownloadableTooltipText;
                }
                else
                {
                    if (IsFromCurrentUser && !IsFromSupportedSensor)
                    {
                        return Properties.VisuPressMainWindow.NotDownloadable_WrongSensor_TooltipText;
                    }
                    if (!IsFromCurrentUser && IsFromSupportedSensor)
                    {
                        return Properties.VisuPressMainWindow.NotDownloadable_WrongPatient_TooltipText;
                    }
                    return Properties.VisuPressMainWindow.NotDownloadable_WrongPatientAndSensor_TooltipText;
                }
            }
        }

        public virtual string SensorImageTooltipText
        {
            get { return Properties.VisuPressMainWindow.SeatMat_SensorImageTooltipText; }
        }

        /// <summary>
        /// Each read of MasterData repeats the Guid parse and collection lookup; null comes back
        /// when no patient is found.
        /// </summary>
        public virtual ImageSource MasterDataImage
        {
            get
            {
                try
                {
                    if (MasterData != null)
                    {
                        return MasterData.PatientImage;
                    }
                }
                catch (Exception) { }
                return null;
            }
        }

        /// <summary>
        /// Falls back to the localized unknown-master-data text when no patient is found.
        /// </summary>
        public virtual string MasterDataShortString
        {
            get
            {
                try
                {
                    if (MasterData != null)
                    {
                        return MasterData.MasterDataFullDisplayString;
                    }
                }
                catch (Exception) { }
                return Properties.VisuPressMainWindow.UnkownMasterDataText;
            }
        }

        /// <summary>
        /// The resource name comes from a localized string; a failed load is swallowed and null is
        /// returned.
        /// </summary>
        public virtual ImageSource SensorImage
        {
            get
            {
                try
                {
                    return Helpers.ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.SeatMat_Measurement_MenuItem_Icon);
                }
                catch (Exception) { };
                return null;
            }
        }
        #endregion properties
    }

    /// <summary>
    /// Treats any file as a system file: no parsing of master data or timestamp from the name, and
    /// download flags that are constant apart from the supported-sensor flag.
    /// </summary>
    public class SeatMatSystemFile : SeatMatDeviceFile
    {
        /// <summary>
        /// A separate backing field, defaulting to true, distinct from the base class's private
        /// field, so the overriding property starts as supported.
        /// </summary>
        private bool m_bIsFromSupportedSensor = true;

        public override bool IsDualSensorFile { get; set; } = true;

        /// <summary>
        /// Constructor initialize Timestamp_UTC in case of timestamp is NOT null.
        /// If timestamp is null, the record file should be scanned for DataInfo chunk for ToE.
        /// </summary>
        /// <param name="filePathName"></param>
        /// <param name="timestamp"></param>
        /// <param name="fromClientIdx"></param>
        public SeatMatSystemFile(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1) : base(filePathName, timestamp, fromClientIdx)
        {
        }

        /// <summary>
        /// Takes the whole file name with extension as the description, stores DateTime.Now in
        /// TimestampUTC and clears the master-data id, so MasterData finds no patient.
        /// </summary>
        protected override bool InitFromFilePathName(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1)
        {
            try
            {
                string strFileName = Path.GetFileNameWithoutExtension(filePathName);
                FileExtension = Path.GetExtension(filePathName);

                RecordDescription = $"{strFileName}{FileExtension}";
                TimestampUTC = DateTime.Now;
                MasterDataId = "";
            }
            catch (Exception ex)
            {
                Logger.LogException("InitFromFilePathName(...) failed!", ex);
                return false;
            }
            return true;
        }

        #region properties
        /// <summary>
        /// The label and the local file name are both the description, that is the file name with
        /// its extension.
        /// </summary>
        public override string RecordLabel
        {
            get
            {
                return RecordDescription;
            }
        }

        /// <summary>
        /// Returns the fixed text System in place of master data.
        /// </summary>
        public override string MasterDataShortString
        {
            get
            {
                try
                {
                    return "System";
                }
                catch (Exception) { }
                return Properties.VisuPressMainWindow.UnkownMasterDataText;
            }
        }

        public override string FileNameLocal
        {
            get
            {
                return RecordDescription;
            }
        }

        /// <summary>
        /// Fixed flags: always downloadable and new, never already downloaded, whatever exists
        /// locally.
        /// </summary>
        public override bool IsDownloadable
        {
            get { return true; }
        }
        public override bool IsNewDownloadable
        {
            get { return true; }
        }
        public override bool IsAllreadyDownloaded
        {
            get { return false; }
        }

        /// <summary>
        /// Always true, so the base comparison of master-data ids is not used.
        /// </summary>
        public override bool IsFromCurrentUser
        {
            get { return true; }
        }

        /// <summary>
        /// Raises the same notifications as the base setter, although IsDownloadable stays true
        /// regardless.
        /// </summary>
        public override bool IsFromSupportedSensor
        {
            get { return m_bIsFromSupportedSensor; }
            set
            {
                m_bIsFromSupportedSensor = value;
                NotifyPropertyChanged("IsFromSupportedSensor");
                NotifyPropertyChanged("IsDownloadable");
            }
        }

        /// <summary>
        /// Reverses the base defaults: single-sensor false, dual-sensor true.
        /// </summary>
        public override bool IsSingleSensorFile { get; set; } = false;

        /// <summary>
        /// Both tooltips return the fixed text Systemfile.
        /// </summary>
        public override string DownloadableTooltipText
        {
            get
            {
                return "Systemfile";
            }
        }

        public override string SensorImageTooltipText
        {
            get { return "Systemfile"; }
        }

        /// <summary>
        /// Fixed resource images replace the patient and sensor images; a load failure returns
        /// null.
        /// </summary>
        public override ImageSource MasterDataImage
        {
            get
            {
                try
                {
                    return Helpers.ImageUtil.GetImageSourceFromResource("hardware.png");
                }
                catch (Exception) { }
                return null;
            }
        }

        public override ImageSource SensorImage
        {
            get
            {
                try
                {
                    return Helpers.ImageUtil.GetImageSourceFromResource("logfile.png");
                }
                catch (Exception) { }
                return null;
            }
        }
        #endregion properties
    }
}

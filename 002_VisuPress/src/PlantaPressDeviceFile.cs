/*
 * Describes a PlantaPress record file by splitting its file name at a configured delimiter into
 * prefix, master data id, timestamp and description segments. The master data id links the file to
 * the patient collection of the running VisuPressApp. From that link come the patient image and
 * display string, and the check whether the file belongs to the active patient. That check and the
 * supported-sensor flag decide whether the file is downloadable and which tooltip text is shown.
 * Settable values raise change notifications for bound views.
 */
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VisuPress.Logging;
using MeasuringComponents;
using MasterDataComponents;

namespace VisuPress
{
    public class PlantaPressDeviceFile : DeviceFileInfo
    {
        private bool m_bIsFromSupportedSensor = false;

        string m_strMasterDataId = "";
        string m_strRecordDescription = "";

        public PlantaPressDeviceFile(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1) : base(filePathName, timestamp, fromClientIdx)
        {
        }

        /// <summary>
        /// if true this file contains data from both sensors
        /// </summary>
        virtual public bool IsDualSensorFile { get; set; } = true;

        protected override bool InitFromFilePathName(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1)
        {
            try
            {
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePathName);
                // Convert.ToChar throws unless the setting is exactly one character; the catch
                // below turns that into a false result.
                char delimeter = Convert.ToChar(Properties.Settings.Default.CustomPrefixAndSuffixDelimeter);
                int nSuffixDelimeters = fileNameWithoutExt.Count(f => f == delimeter);
                // Gives the segment index that the internal prefix ends on; for example, a prefix
                // setting with two delimiters yields 1.
                int nPrefixDelimeters = Properties.Settings.Default.PlantaPress_InternalRecordFileNamePrefix.Count(f => f == delimeter) - 1;

                int iMasterdataIndex = nPrefixDelimeters;

                string[] split = fileNameWithoutExt.Split(delimeter);

                // Customerprefix
                if (Properties.Settings.Default.CustomRecordFileNamePrefixLength > 0 && Properties.Settings.Default.CustomFileNamePrefix != "")
                {
                    // A custom prefix takes the segment after the internal prefix, so both indices
                    // move on by one: with 1 from above, the custom prefix is read from segment 2
                    // and the master data id from segment 3.
                    nPrefixDelimeters += 1;
                    iMasterdataIndex = nPrefixDelimeters + 1;
                    if (nPrefixDelimeters > 0 && nPrefixDelimeters < split.Length)
                        FileNamePrefix = split[nPrefixDelimeters];
                }
                else
                {
                    // Without a custom prefix the master data id comes right after the internal
                    // prefix: a value of 1 above gives segment 2.
                    iMasterdataIndex = nPrefixDelimeters + 1;
                }

                // MasterdataID
                if (iMasterdataIndex > 0 && iMasterdataIndex < split.Length)
                    MasterDataId = split[iMasterdataIndex];

                // Customersuffix
                if (Properties.Settings.Default.CustomRecordFileNameSuffixLength > 0 && Properties.Settings.Default.CustomFileNameSuffix != "")
                {
                    // The file name holds split.Length - 1 delimiters, so this index points at the
                    // second-to-last segment; six segments give index 4.
                    int nCustomerSuffixIndex = nSuffixDelimeters - 1;
                    if (nCustomerSuffixIndex > 0 && nCustomerSuffixIndex < split.Length)
                        FileNameSuffix = split[nCustomerSuffixIndex];
                }

                // Timestamp
                int iTimestampIndex = iMasterdataIndex + 1;
                // A timestamp passed in by the caller takes precedence, and the segment is parsed
                // only when none was given. If the segment does not parse, TimestampUTC keeps its
                // previous value.
                if ((timestamp == null) && iTimestampIndex > 0 && iTimestampIndex < split.Length)
                {
                    DateTime? t = split[iTimestampIndex].ToExactUtcDateTime();
                    if (t != null)
                        TimestampUTC = (DateTime)t;
                }

                // RecordDescription
                int iRecordDescriptionIndex = iTimestampIndex + 1;
                // Only the single segment after the timestamp becomes the description; any later
                // segments are ignored.
                if (iRecordDescriptionIndex > 0 && iRecordDescriptionIndex < split.Length)
                    RecordDescription = split[iRecordDescriptionIndex];
            }
            catch (Exception ex)
            {
                // Properties assigned before the exception keep their values; the false result
                // tells the caller that parsing stopped early.
                Logger.LogException("InitFromFilePathName(...) failed!", ex);
                return false;
            }

            return true;
        }

        public string MasterDataId
        {
            get { return m_strMasterDataId; }
            // The setter raises a change notification so that bound views show the new id.
            set { m_strMasterDataId = value; NotifyPropertyChanged(nameof(MasterDataId)); }
        }

        public string RecordDescription
        {
            get { return m_strRecordDescription; }
            set { m_strRecordDescription = value; NotifyPropertyChanged(nameof(RecordDescription)); }
        }

        public virtual string RecordLabel
        {
            get
            {
                string strRecordDescription = "";
                // A null or empty description gives an empty string, and the label then ends in
                // two spaces.
                if (RecordDescription != null && RecordDescription != "")
                    strRecordDescription = "'" + RecordDescription + "'";
                
                string strTimeLocal = string.Format("{0:dd.MM.yyyy HH:mm:ss}", TimestampLocalTime);

                return Properties.SelectionScreen.RecordLabel + strTimeLocal + "  " + strRecordDescription;
            }
        }

        public override string FileNameLocal => RecordInfo.CreateRecordFilename(TimestampUTC.AsLocalTime());

        private HumanPatientData MasterData
        {
            get
            {
                try
                {
                    // new Guid throws FormatException for an id that is not a GUID, and the cast
                    // throws if the entry is not a HumanPatientData. Both cases are swallowed here
                    // and give null.
                    if (Application.Current is VisuPressApp && MasterDataId != null && MasterDataId != "")
                    {
                        HumanPatientData recordMasterData = (HumanPatientData)((VisuPressApp)Application.Current).CurrentMasterDataCollection.GetDataById(new Guid(MasterDataId));
                        if (recordMasterData != null)
                            return recordMasterData;
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// Both conditions must hold. The New and Already variants below then split downloadable
        /// files by whether the record already exists locally.
        /// </summary>
        virtual public bool IsDownloadable => IsFromSupportedSensor && IsFromCurrentUser;

        virtual public bool IsNewDownloadable => IsDownloadable && !RecordExistLocally;

        virtual public bool IsAllreadyDownloaded => IsDownloadable && RecordExistLocally;

        virtual public bool IsFromCurrentUser
        {
            get
            {
                try
                {
                    if (Application.Current is VisuPressApp && MasterDataId != null && MasterDataId != "")
                    {
                        Guid currentMasterDataId = ((VisuPressApp)Application.Current).CurrentMasterDataCollection.ActiveDataId;
                        // The file belongs to the current user only when its id equals the active
                        // id of the master data collection; an unparsable id throws and ends in
                        // false.
                        return currentMasterDataId.Equals(new Guid(MasterDataId));
                    }
                }
                catch (Exception)
                {
                }

                return false;
            }
        }

        virtual public bool IsFromSupportedSensor
        {
            get { return m_bIsFromSupportedSensor; }
            set
            {
                m_bIsFromSupportedSensor = value;
                NotifyPropertyChanged(nameof(IsFromSupportedSensor));
                // IsDownloadable is also announced as changed because its value is derived from
                // this flag.
                NotifyPropertyChanged(nameof(IsDownloadable));
            }
        }

        /// <summary>
        /// if true this file contains data from one one sensor (just read out from a device). if false it's a 'merged' file, combined from a left and right sensor file
        /// </summary>
        virtual public bool IsSingleSensorFile { get; set; } = false;

        virtual public string DownloadableTooltipText
        {
            get
            {
                // For example, a file of the current user from an unsupported sensor gets the
                // wrong-sensor text, and a supported file of another patient gets the
                // wrong-patient text. If both checks fail, the file gets the combined text.
                if(IsDownloadable)
                {
                    if (IsAllreadyDownloaded)
                        return Properties.VisuPressMainWindow.AllreadyDownloadedTooltipText;
                    else
                        return Properties.VisuPressMainWindow.DownloadableTooltipText;
                }
                else
                {
                    if (IsFromCurrentUser && !IsFromSupportedSensor)
                        return Properties.VisuPressMainWindow.NotDownloadable_WrongSensor_TooltipText;
                    else if (!IsFromCurrentUser && IsFromSupportedSensor)
                        return Properties.VisuPressMainWindow.NotDownloadable_WrongPatient_TooltipText;
                    else
                        return Properties.VisuPressMainWindow.NotDownloadable_WrongPatientAndSensor_TooltipText;
                }
            }
        }

        virtual public string SensorImageTooltipText => Properties.VisuPressMainWindow.PlantaPress_SensorImageTooltipText;

        virtual public ImageSource MasterDataImage
        {
            get
            {
                try
                {
                    if (MasterData != null)
                        return MasterData.PatientImage;
                }
                catch (Exception) { }

                return null;
            }
        }

        virtual public string MasterDataShortString
        {
            get
            {
                try
                {
                    if (MasterData != null)
                        return MasterData.MasterDataFullDisplayString;
                }
                catch (Exception) { }

                // This text is used when no patient record resolves for the id or reading it
                // throws.
                return Properties.VisuPressMainWindow.UnkownMasterDataText;
            }
        }

        virtual public ImageSource SensorImage
        {
            get
            {
                try
                {
                    // The resource name itself comes from the localized resources, and no assembly
                    // name is passed.
                    return ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.PlantaPress_Measurement_MenuItem_Icon, null);
                }
                catch (Exception) { }
                return null;
            }
        }
    }
}

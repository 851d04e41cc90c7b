/*
 * Presents a system file, such as a log, in the same lists as PlantaPress record files. It reuses
 * the record-file base but gives constant answers. The name with its extension becomes the
 * description, label and local file name. The file is always downloadable and counts as belonging
 * to the current user, and it shows fixed texts and hardware and log icons. It has no master data
 * id, so no patient data is looked up.
 */
using Helpers;
using System;
using System.IO;
using VisuPress.Logging;
using System.Windows.Media;

namespace VisuPress
{
    public class PlantaPressSystemFile : PlantaPressDeviceFile
    {
        /// <summary>
        /// This private field is separate from the base class field of the same name. It starts as
        /// true, and only the overriding IsFromSupportedSensor uses it.
        /// </summary>
        private bool m_bIsFromSupportedSensor = true;

        public PlantaPressSystemFile(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1) : base(filePathName, timestamp, fromClientIdx)
        {
        }

        /// <summary>
        /// if true this file contains data from both sensors
        /// </summary>
        override public bool IsDualSensorFile { get; set; } = true;

        protected override bool InitFromFilePathName(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1)
        {
            try
            {
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePathName);
                FileExtension = Path.GetExtension(filePathName);

                // RecordDescription
                RecordDescription = fileNameWithoutExt + FileExtension;

                // Timestamp
                TimestampUTC = DateTime.Now;

                // MasterdataID
                MasterDataId = "";
            }
            catch (Exception ex)
            {
                Logger.LogException("InitFromFilePathName(...) failed!", ex);
                return false;
            }

            return true;
        }

        override public string RecordLabel => RecordDescription;

        override public string MasterDataShortString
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

        /// <summary>
        /// The local file name is the original name with its extension, unlike the generated names
        /// of record files.
        /// </summary>
        override public string FileNameLocal => RecordDescription;

        /// <summary>
        /// These constants make system files appear as always newly downloadable and never as
        /// already downloaded.
        /// </summary>
        override public bool IsDownloadable => true;

        override public bool IsNewDownloadable => true;

        override public bool IsAllreadyDownloaded => false;

        override public bool IsFromCurrentUser => true;

        override public bool IsFromSupportedSensor
        {
            get { return m_bIsFromSupportedSensor; }
            set
            {
                m_bIsFromSupportedSensor = value;
                NotifyPropertyChanged(nameof(IsFromSupportedSensor));
                NotifyPropertyChanged(nameof(IsDownloadable));
            }
        }

        /// <summary>
        /// if true this file contains data from one one sensor (just read out from a device). if false it's a 'merged' file, combined from a left and right sensor file
        /// </summary>
        override public bool IsSingleSensorFile { get; set; } = false;

        override public string DownloadableTooltipText => "Systemfile";

        override public string SensorImageTooltipText => "Systemfile";

        override public ImageSource MasterDataImage
        {
            get
            {
                try
                {
                    return ImageUtil.GetImageSourceFromResource("hardware.png", null);
                }
                catch (Exception) { }

                return null;
            }
        }

        override public ImageSource SensorImage
        {
            get
            {
                try
                {
                    return ImageUtil.GetImageSourceFromResource("logfile.png", null);
                }
                catch (Exception) { }
                return null;
            }
        }
    }
}

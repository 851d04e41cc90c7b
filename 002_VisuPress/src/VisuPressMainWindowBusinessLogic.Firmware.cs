namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic
    {
        #region Firmware update progress

        private string m_strFirmwareLibLabel = "";
        private int m_nFirmwareLibPercent = 0;

        /// <summary>
        /// Progress of the running firmware update as text (two digits at least, e.g. "07").
        /// </summary>
        public string FirmwareLibLabel
        {
            get
            {
                return m_strFirmwareLibLabel;
            }
            set
            {
                m_strFirmwareLibLabel = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Progress of the running firmware update in percent.
        /// </summary>
        public int FirmwareLibPercent
        {
            get
            {
                return m_nFirmwareLibPercent;
            }
            set
            {
                m_nFirmwareLibPercent = value;
                NotifyPropertyChanged();
            }
        }

        #endregion // Firmware update progress
    }
}

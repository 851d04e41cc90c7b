namespace VisuPress.DataTransfer
{
    /// <summary>
    /// What the devices report about the record they hold, checked before it is downloaded.
    /// </summary>
    public class RecordInfoCheckResult
    {
        /// <summary>
        /// Whether the record can be downloaded.
        /// </summary>
        public bool CanDownload { get; set; }

        /// <summary>
        /// Id of the master data entry the record was taken for.
        /// </summary>
        public string PatientId { get; set; } = "";

        /// <summary>
        /// Name of the master data entry the record was taken for.
        /// </summary>
        public string PatientName { get; set; } = "";

        /// <summary>
        /// Date of the record as text ("?" if unknown).
        /// </summary>
        public string RecordDate { get; set; } = "?";
    }
}

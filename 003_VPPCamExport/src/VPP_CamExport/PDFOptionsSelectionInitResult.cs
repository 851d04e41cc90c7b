namespace VPP_CamExport
{
    /// <summary>
    /// Class for initial result of user selections of PDF-Export
    /// </summary>
    public struct PDFOptionsSelectionInitResult
    {
        /// <summary>
        /// Constructor for final result
        /// </summary>
        /// <param name="initResult"> Result of initialization</param>
        /// <param name="reportVersion"> Report Version</param>
        public PDFOptionsSelectionInitResult(bool initResult, double reportVersion) : this()
        {
            // The this() call zeroes the backing fields first, so these private-setter properties
            // can be assigned inside a struct constructor.
            this.Success       = initResult;
            // A default-constructed instance keeps Success false and Version 0, so callers cannot
            // tell it apart from a failed initialization.
            this.Version       = reportVersion;
        }

        /// <summary>
        /// Denotes if the initialization has worked
        /// </summary>
        public bool Success { get; private set; }

        /// <summary> 
        /// The selected report version
        /// </summary>
        public double Version { get; private set; }
    };
}

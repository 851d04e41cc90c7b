using System.ComponentModel;

namespace VPP_CamExport
{
    /// <summary>
    /// User selections for creation of PDF-Reports
    /// </summary>
    public enum PdfOptionsDialogResult
    {
        /// <summary>
        /// Default value as no selection
        /// </summary>
        [Description("None")]
        None = 0,
        /// <summary>
        /// Create-Button pressed
        /// </summary>
        [Description("Create")]
        Create = 1,
        /// <summary>
        /// Cancel-Button
        /// </summary>
        [Description("Cancel")]
        Cancel = 2,
        /// <summary>
        /// Send-Button pressed
        /// </summary>
        [Description("Send")]
        Send = 3,
        /// <summary>
        /// Store PDF-Report on DB
        /// </summary>
        [Description("Store")]
        Store = 4
    }
}

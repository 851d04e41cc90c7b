using System.Collections.Generic;

namespace VisuPress
{
    #region VisuPressFunctionType

    /// <summary>
    /// Function the database server calls on a subscribed program instance
    /// (see VisuPressMainWindowBusinessLogic.OnReceivedFunctionCall).
    /// </summary>
    public enum VisuPressFunctionType
    {
        /// <summary>A former request failed; parameters "OriginalRequestType" and "ErrorMessage".</summary>
        Error = 0,
        /// <summary>Subscription of the instance to the function calls.</summary>
        Subscribe,
        /// <summary>Opens the master data overview.</summary>
        OpenMasterDataOverview,
        /// <summary>Opens the details of a customer.</summary>
        OpenMasterDataDetails,
        /// <summary>Opens the measurement of a customer.</summary>
        OpenMasterDataDetailsMeasurement,
        /// <summary>Opens the measurement of a customer and starts the download from the device.</summary>
        OpenMasterDataDetailsMeasurementAtDeviceDownload,
        /// <summary>Opens the records overview of a customer's measurement.</summary>
        OpenMasterDataDetailsMeasurementRecordsOverview,
        /// <summary>Opens a record of a customer in the measurement.</summary>
        OpenRecordDetailsMeasurement
    }

    #endregion

    #region FunctionCallInfo

    /// <summary>
    /// One function call of the database server: the function and its named parameters
    /// ("CustomerId", "RecordId", "ChildRecordId", "SensorTypeId", "RefreshList", ...). Every
    /// parameter is optional.
    /// </summary>
    public class FunctionCallInfo
    {
        /// <summary>
        /// The function to run.
        /// </summary>
        public VisuPressFunctionType RequestType { get; set; }

        /// <summary>
        /// Parameters of the call by name, as text.
        /// </summary>
        public Dictionary<string, string> RequestParameter { get; set; } = new Dictionary<string, string>();
    }

    #endregion
}

namespace VisuPressPlugins
{
    /// <summary>
    /// Result a plug-in reports when its work is done.
    /// </summary>
    public class PluginFinishedResult
    {
        /// <summary>
        /// Creates the result.
        /// </summary>
        /// <param name="bSuccess">Whether the work succeeded.</param>
        /// <param name="strMessage">Message for the host; empty if there is none.</param>
        public PluginFinishedResult(bool bSuccess, string strMessage)
        {
            SuccessResult = bSuccess;
            Message = strMessage;
        }

        /// <summary>
        /// Whether the work succeeded.
        /// </summary>
        public bool SuccessResult { get; }

        /// <summary>
        /// Message for the host; empty if there is none.
        /// </summary>
        public string Message { get; }
    }
}

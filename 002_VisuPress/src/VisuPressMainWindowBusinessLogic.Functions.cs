using Newtonsoft.Json;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic
    {
        /// <summary>
        /// Handles a function the database server calls on this program instance; the server sends
        /// the call as JSON text.
        /// </summary>
        private async void VisuPressApp_OnNewFunctionCall(object sender, string functionCall)
        {
            await OnReceivedFunctionCall(JsonConvert.DeserializeObject<FunctionCallInfo>(functionCall));
        }
    }
}

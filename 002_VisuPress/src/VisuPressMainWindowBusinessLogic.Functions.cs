using Newtonsoft.Json;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic
    {
        /// <summary>
        /// Handles a function the database server calls on this program instance; the server sends
        /// the call as JSON text. The client may raise it on any thread; the call navigates, so it
        /// runs on the main window's thread.
        /// </summary>
        private async void VisuPressApp_OnNewFunctionCall(object sender, string functionCall)
        {
            await await TackMainWindow.Dispatcher.InvokeAsync(() => OnReceivedFunctionCall(JsonConvert.DeserializeObject<FunctionCallInfo>(functionCall)));
        }
    }
}

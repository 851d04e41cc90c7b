// Small local replacement for the program's database server (which can't be had here): the channel
// on which the server calls functions of a subscribed program instance. A local folder calls no
// functions, so the channel delivers nothing.
using System.Threading.Tasks;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Subscription of a program instance to the server's function calls.
    /// </summary>
    public class FunctionsWebAPIClient
    {
        #region Constructor

        /// <summary>
        /// Creates the client of the server at the given address and API prefix; the local server
        /// needs neither, as it has no functions to call.
        /// </summary>
        public FunctionsWebAPIClient(string serverHostAddress, string webApiPrefix)
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised for each function the server calls on the subscribed instance (the argument is the
        /// call as the server sends it: a FunctionCallInfo as JSON text). The local server calls none.
        /// </summary>
        public event System.EventHandler<string> OnNewFunctionCall;

        #endregion

        #region Methods

        /// <summary>
        /// Subscribes the program instance to the server's function calls; the local server has none.
        /// </summary>
        public Task SubscribeFunctionsAPI(string instanceId)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ends the subscription of the program instance.
        /// </summary>
        public Task UnsubscribeFunctionsAPI(string instanceId)
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}

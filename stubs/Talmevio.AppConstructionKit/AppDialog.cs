// Stand-in for the maker's app framework Talmevio.AppConstructionKit: access to the application's
// main window for dialogs, a plain message box and the outcome code of device operations.
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;

namespace Talmevio.AppConstructionKit.AppDialog
{
    /// <summary>
    /// Outcome of an operation.
    /// </summary>
    public enum OperationResult
    {
        OK,
        Error
    }

    /// <summary>
    /// Shows dialogs over the application's main window.
    /// </summary>
    public static class DialogCoordinator
    {
        /// <summary>
        /// The application's main window, or null.
        /// </summary>
        public static Window GetAppMainWindow()
        {
            return Application.Current?.MainWindow;
        }

        /// <summary>
        /// Shows a message with an OK button and waits until it is closed.
        /// </summary>
        public static void ShowMessageBox(string message)
        {
            new MessageDialog(message, GetAppMainWindow()?.Title ?? string.Empty).Show();
        }
    }
}

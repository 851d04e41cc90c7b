using System.Windows;

namespace VisuPress
{
    /// <summary>
    /// Interaction logic for DebuggerWindow.xaml: the hardware logging console that a measurement
    /// page opens after it subscribed the device events of the master and the clients.
    /// </summary>
    public partial class DebuggerWindow : Window
    {
        #region Fields

        private bool m_bIsLoggingPaused = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the console for the given measurement page and shows it, owned by the page's
        /// window, so it stays in front of it and closes with it.
        /// </summary>
        /// <param name="ownerPage">The measurement page that opens the console.</param>
        public DebuggerWindow(VisuPressPageBase ownerPage)
        {
            InitializeComponent();

            Window ownerWindow = (ownerPage != null) ? Window.GetWindow(ownerPage) : null;
            if (ownerWindow != null)
            {
                Owner = ownerWindow;
            }
            Show();
        }

        #endregion

        #region Logging state

        /// <summary>
        /// True while logging is paused (e.g. while the page shows a modal dialog).
        /// </summary>
        public bool IsLoggingPaused
        {
            get
            {
                return m_bIsLoggingPaused;
            }
        }

        /// <summary>
        /// Pauses the logging until <see cref="ContinueLogging"/> is called.
        /// </summary>
        public void PauseLogging()
        {
            m_bIsLoggingPaused = true;
        }

        /// <summary>
        /// Continues the logging after <see cref="PauseLogging"/>.
        /// </summary>
        public void ContinueLogging()
        {
            m_bIsLoggingPaused = false;
        }

        #endregion
    }
}

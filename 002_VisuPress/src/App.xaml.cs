using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// The VisuPress application: start, culture, master data, connection managers, plug-ins and
    /// the comparison of two records between two instances (see the partial files VisuPressApp.*.cs).
    /// </summary>
    public partial class VisuPressApp : Application, ISupportVisuPressPlugin
    {
        #region Fields

        /// <summary>
        /// File extensions the program accepts as "open with" argument (see
        /// VisuPressMainWindowBusinessLogic.TackMainWindow_OnTryOpenWithFile).
        /// </summary>
        private static readonly string[] m_arrOpenWithFileExtensions = { ".vpdat", ".vprec", ".vpzip" };

        private bool m_bGeneralModification = false;

        #endregion

        #region Start

        /// <summary>
        /// Sets the culture, reads the command line (comparison role, file to open), merges the style
        /// dictionary, creates the main window through the business logic, loads the plug-ins and
        /// shows the window.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            try
            {
                // Until here the logger writes errors and exceptions only
                Logger.GetInstance().UseLogLevel = new GeneralSettings().DefinedLogLevel;

                SetCurrentUICulture();

                // A file given on the command line ("open with") is opened once the main window is loaded
                string strFileArgument = e.Args.FirstOrDefault(arg => m_arrOpenWithFileExtensions.Contains(Path.GetExtension(arg).ToLower()));
                VisuPress.Properties.Settings.Default.OpenedWithFileArgument = strFileArgument ?? "";

                // The reference instance of a comparison learns its record from the current instance
                // before the window exists, so the window starts in comparison mode
                await InitComparisionFromArguments(e.Args);

                BuildVariant.AddResourceDictionaryToAppResources("VisuPressStyleDictionary.xaml");

                // The business logic subscribes to every connection manager in its constructor
                InitConnectionManagers();

                // The business logic subscribes to the database server's function calls in its constructor
                await InitDataBaseServerClients();

                MainWindowBusinessLogic = new VisuPressMainWindowBusinessLogic();
                MainWindow = MainWindowBusinessLogic.TackMainWindow;

                // Screen plug-ins register themselves at the main window, so it has to exist first
                LoadPlugins();

                MainWindowBusinessLogic.Show();
            }
            catch (Exception ex)
            {
                Logger.LogException("OnStartup() failed!", ex);
                Shutdown();
            }
        }

        #endregion

        #region Application properties

        /// <summary>
        /// Name of the program assembly; resources of the program are looked up in it.
        /// </summary>
        public string VisuPressAssemblyName
        {
            get { return typeof(VisuPressApp).Assembly.GetName().Name; }
        }

        /// <summary>
        /// Full path of the program's executable.
        /// </summary>
        public string ExecutablePath
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(VisuPressApp).Assembly).Location; }
        }

        /// <summary>
        /// Folder of the program's executable.
        /// </summary>
        public string ApplicationPath
        {
            get { return Path.GetDirectoryName(ExecutablePath); }
        }

        /// <summary>
        /// The host logic of the main window, created in OnStartup.
        /// </summary>
        public VisuPressMainWindowBusinessLogic MainWindowBusinessLogic { get; private set; }

        /// <summary>
        /// True while a firmware update runs.
        /// </summary>
        public bool bUpdating { get; set; }

        /// <summary>
        /// Marks that the device configuration was changed (e.g. by a firmware update).
        /// </summary>
        public void SetGeneralModificationFlag(bool bModified)
        {
            m_bGeneralModification = bModified;
        }

        /// <summary>
        /// True when only one monitor is attached; both comparison windows then share it.
        /// </summary>
        public bool IsSingleMonitorSystem
        {
            get { return System.Windows.Forms.Screen.AllScreens.Length < 2; }
        }

        /// <summary>
        /// Hides the navigation menu of the main window.
        /// </summary>
        public void HideNavigationMenu()
        {
            MainWindowBusinessLogic.TackMainWindow.NavigationMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The restart after a language change has been handled; the next start is a normal one.
        /// </summary>
        public void RestartApplicationFinished()
        {
            VisuPress.Properties.Settings.Default.AppRestartIndication = (int)AppRestartIndication.Nothing;
            VisuPress.Properties.Settings.Default.Save();
        }

        #endregion

        #region Culture

        /// <summary>
        /// The language chosen in the settings.
        /// </summary>
        public CultureInfo CurrentSelectedLanguage
        {
            get { return new CultureInfo(VisuPress.Properties.Settings.Default.CurrentLanguage); }
        }

        /// <summary>
        /// Date and time format of the chosen language.
        /// </summary>
        public DateTimeFormatInfo DateTimeFormatAppLanguage
        {
            get { return CurrentSelectedLanguage.DateTimeFormat; }
        }

        /// <summary>
        /// Applies the chosen language to the UI thread, so resources are read in that language.
        /// </summary>
        public void SetCurrentUICulture()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = CurrentSelectedLanguage;
        }

        #endregion

        #region Software update

        /// <summary>
        /// Knows the newer release found by CheckForUpdate. The update server can't be reached from
        /// this build, so the update manager never knows a newer release.
        /// </summary>
        public UpdateManagement.UpdateManager UpdateManager { get; } = new UpdateManagement.UpdateManager();

        /// <summary>
        /// True when a newer release than the running one is known.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get { return UpdateManager.IsUpdateAvailable; }
        }

        /// <summary>
        /// Asks the update manager for a newer release; IsUpdateAvailable and UpdateManager.NewRelease
        /// tell the answer. There is no update server for this build, so no newer release is ever found.
        /// </summary>
        public async Task CheckForUpdate()
        {
            if (!await UpdateManager.CheckForNewerRelease())
            {
                await Logger.LogInfoAsync("CheckForUpdate(): no newer release found.");
            }
        }

        /// <summary>
        /// Downloads the newer release through the update manager; without a known release there is
        /// nothing to download.
        /// </summary>
        public async Task DownloadNewerRelease()
        {
            if (!await UpdateManager.DownloadNewerRelease())
            {
                await Logger.LogInfoAsync("DownloadNewerRelease(): no newer release known.");
            }
        }

        /// <summary>
        /// Opens the changelog of the newer release through the update manager; without a known
        /// release there is none.
        /// </summary>
        public async Task OpenChangelog()
        {
            if (!await UpdateManager.OpenChangelog())
            {
                await Logger.LogInfoAsync("OpenChangelog(): no newer release known.");
            }
        }

        #endregion

        #region ISupportVisuPressPlugin

        /// <summary>
        /// A plug-in has finished its work; its result is logged.
        /// </summary>
        public void OnPluginFinished(IVisuPressPlugin sender, PluginFinishedResult vppResult)
        {
            Logger.LogInfo("Plugin " + sender?.PluginId + " finished.");
        }

        #endregion
    }
}

/*
 * Backs a WPF settings page: a row of TextBlock pivot headers switches sections, and bound
 * properties edit the serial link settings. Each port setting setter writes into
 * ConnectionManager.DeviceSetup.Master.DefaultPortSettings and then copies the value from there
 * into GeneralSettings, so both hold the same value. Page_Loading pushes the stored port and
 * FT4222 settings into the master before switching to the Setup connection manager. Page_Unloading
 * signals a ManualResetEvent that Page_Unloaded waits on before it unsubscribes from USB master
 * state changes and saves GeneralSettings. Choosing the device set configuration header reloads
 * that section and subscribes to those changes; any other header unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using MasterDataComponents;
using VisuPress.Logging;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using VisuPressPlugins;
using VisuPress.Properties;
using System.ServiceModel.Configuration;
using WebAPIClientCommunication;
using Newtonsoft.Json.Linq;

namespace VisuPress
{
    public partial class Settings : VisuPressPageBase, IVisuPressPage, ITranslation
    {
        #region strings

        #endregion

        #region members

        /// <summary>
        /// The application settings. Bare <c>Settings.Default</c> in namespace VisuPress binds to this page class,
        /// so it forwards to <see cref="Properties.Settings.Default"/>.
        /// </summary>
        public static Properties.Settings Default => Properties.Settings.Default;

        /// <summary>
        /// Set in the constructor to the configured WebAPI host address with the API prefix
        /// appended directly, with no separator added between them.
        /// </summary>
        private string m_strNewDataBaseServerAdressToCheck;
        private bool ResetLanguageSelection;

        #region Firmware update

        private bool m_bDev1Pairing = false;
        private bool m_bDev2Pairing = false;

        private bool m_bIsSingleSensor0 = false;
        private bool m_bIsSingleSensor1 = false;

        private bool m_bClient0Visible = false;
        private bool m_bClient1Visible = false;

        private bool m_bSensor0Visible = false;
        private bool m_bSensor1Visible = false;

        private ImageSource m_Sensor0Image = null;
        private ImageSource m_Sensor1Image = null;

        /// <summary>
        /// Volatile, so a read on any thread sees the latest write without caching.
        /// </summary>
        private volatile bool m_bUpdateRunning = false;

        private string m_strUpdateFilepathName;

        private UpdateState m_CurrentUpdateState;

        private int m_nFailedUpdateOperations = 0;

        #endregion // Firmware update

        private Color m_HostAddressInputColorBrushColor = Colors.Black;
        private object AsyncServerCheckBtnLock = new object();
        private bool IsAsyncDataBaseServerCheckButtoClickFinished = true;
        private bool m_bCheckDataBaseServerConnectionButton_Enabled = true;

        private List<System.Globalization.CultureInfo> m_lstTranslationLanguages = new List<System.Globalization.CultureInfo>();

        private List<DeviceSetConfigContainer> m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();
        /// <summary>
        /// Starts at -1, an index that points at no entry of the device set list.
        /// </summary>
        private int m_nCurrentDeviceSetConfigListIndex = -1;
        private string m_CurrentActiveDeviceSetConfigId = "0";

        private bool m_bMasterVisible = true;

        /// <summary>
        /// Every device info text below starts as m_strInfoDefault and keeps it until it is
        /// assigned elsewhere.
        /// </summary>
        private string m_strMasterProductVersion = m_strInfoDefault;
        private string m_strMasterHWVersion = m_strInfoDefault;
        private string m_strMasterFWVersion_Comm = m_strInfoDefault;
        private string m_strMasterSerialNumber = m_strInfoDefault;
        private string m_strMasterFWVersion_Comm_BuildHash = m_strInfoDefault;
        private string m_strMasterFWVersion_Comm_BuildDescription = m_strInfoDefault;

        private string m_strClient0ProductVersion = m_strInfoDefault;
        private string m_strClient0HWVersion = m_strInfoDefault;
        private string m_strClient0FWVersion_uC = m_strInfoDefault;
        private string m_strClient0FWVersion_Comm = m_strInfoDefault;
        private string m_strClient0SerialNumber = m_strInfoDefault;
        private string m_strClient0FWVersion_Comm_BuildHash = m_strInfoDefault;
        private string m_strClient0FWVersion_Comm_BuildDescription = m_strInfoDefault;
        private string m_strClient0FWVersion_uC_BuildHash = m_strInfoDefault;
        private string m_strClient0FWVersion_uC_BuildDescription = m_strInfoDefault;
        private string m_strClient0Battery = m_strInfoDefault;
        private string m_strClient0Signal = m_strInfoDefault;

        private string m_strClient1Label = m_strInfoDefault;
        private string m_strClient1ProductVersion = m_strInfoDefault;
        private string m_strClient1HWVersion = m_strInfoDefault;
        private string m_strClient1FWVersion_uC = m_strInfoDefault;
        private string m_strClient1FWVersion_Comm = m_strInfoDefault;
        private string m_strClient1SerialNumber = m_strInfoDefault;
        private string m_strClient1FWVersion_Comm_BuildHash = m_strInfoDefault;
        private string m_strClient1FWVersion_Comm_BuildDescription = m_strInfoDefault;
        private string m_strClient1FWVersion_uC_BuildHash = m_strInfoDefault;
        private string m_strClient1FWVersion_uC_BuildDescription = m_strInfoDefault;
        private string m_strClient1Battery = m_strInfoDefault;
        private string m_strClient1Signal = m_strInfoDefault;

        private string m_strSensor0Label = m_strInfoDefault;
        private string m_strSensor0ProductVersion = m_strInfoDefault;
        private string m_strSensor0HWVersion = m_strInfoDefault;
        private string m_strSensor0SerialNumber = m_strInfoDefault;
        private string m_strSensor0Size = m_strInfoDefault;
        private string m_strSensor0Pos = m_strInfoDefault;
        private string m_strSensor0LastCalibrated = m_strInfoDefault;

        private string m_strSensor1Label = m_strInfoDefault;
        private string m_strSensor1ProductVersion = m_strInfoDefault;
        private string m_strSensor1HWVersion = m_strInfoDefault;
        private string m_strSensor1SerialNumber = m_strInfoDefault;
        private string m_strSensor1Size = m_strInfoDefault;
        private string m_strSensor1Pos = m_strInfoDefault;
        private string m_strSensor1LastCalibrated = m_strInfoDefault;

        private object AsyncBtnLock = new object();
        private bool IsAsyncBtnClickFinished = true;

        #endregion

        #region constructors

        /// <summary>
        /// InitializeComponent has to run before the pivot header call, because that call walks
        /// PivotHeaderPanel and compares against named header elements. The call is blocked on with
        /// GetAwaiter().GetResult(), which is harmless here: for UpdatePivotHeaderText,
        /// OnPivotHeaderSelected reaches no await, so the task has already finished when GetResult
        /// returns. Blocking on DeviceSetConfigPivotHeaderText would instead wait for
        /// CheckDeviceSetConfigFeature and InitDeviceSetConfigurations.
        /// </summary>
        public Settings()
        {
            m_strNewDataBaseServerAdressToCheck = VisuPressApp.BuildSettings.GetValue<string>("WebAPIServerHostAddress") + Properties.Settings.Default.WebAPIServerApiPrefix;

            // This throws if ConnectionManager is null, which happens when VisuPressApp is null.
            // With version 2 or later, the baud list gains a third entry whose position, 2,
            // matches the 3000000 rate in CurrentBaudRateIndex. The field is assigned directly,
            // with no notification, which is enough because no binding exists yet.
            if (ConnectionManager.Version >= 2)
            {
                m_CurrentBaudRateIndex = 2;
                m_BaudRateList = new ObservableCollection<string>(new List<string>(new string[] { "115200", "921600", "3000000 (*)"}));
            }

            // Builds the XAML elements the rest of the constructor uses.
            this.InitializeComponent();

            // InitLanguageSelection runs before DataContext is set. Bindings therefore read
            // TranslationLanguages, a plain List without change notification, only after it has
            // been filled.
            InitLanguageSelection();

            // With the page as its own DataContext, the XAML binds directly to the properties
            // below, and they report changes through NotifyPropertyChanged.
            this.DataContext = this;

            // Set default pivot header synchron
            OnPivotHeaderSelected(UpdatePivotHeaderText).GetAwaiter().GetResult();
        }

        ~Settings()
        {
        }

        #endregion

        #region properties

        #region VisuPress interface items

        public override VisuPressPageType VisuPressPageType { get; protected set; } = VisuPressPageType.settingspage;

        /// <summary>
        /// Created unsignalled. Page_Unloading sets it in its finally block, and Page_Unloaded
        /// waits on it and then resets it, so the next unload waits again.
        /// </summary>
        private ManualResetEvent SignalEvent_PageUnloadingFinished = new ManualResetEvent(false);

        #endregion

        #region connection manager items
        /// <summary>
        /// Returns null when VisuPressApp is null. The port setting setters dereference it after
        /// checking only GeneralSettings.
        /// </summary>
        public virtual IMatrixConnectionManager ConnectionManager
        {
            get
            {
                if (VisuPressApp != null)
                {
                    return VisuPressApp.Setup_ConnectionManager;
                }
                return null;
            }
        }

        /// <summary>
        /// Copies the saved port and FT4222 settings into the master defaults first, so the setters
        /// below edit objects that start from the stored values. The bool returned by switching to
        /// the Setup connection manager is handed straight back to the caller.
        /// </summary>
        private async Task<bool> Page_Loading(AppPageBase sender, string Name)
        {
            if (ConnectionManager != null && this.GeneralSettings != null)
            {
                ConnectionManager.DeviceSetup.Master.DefaultPortSettings = this.GeneralSettings.GetPortsSettings();
                ConnectionManager.DeviceSetup.Master.DefaultFT4222Settings = this.GeneralSettings.GetFT4222Settings();
            }
            
            // Runs even when ConnectionManager or GeneralSettings is null; only the copy above is
            // skipped.
            return await VisuPressMainWindow.SetCurrentConnectionManagerIndex(ConnectionManagerType.Setup);
        }

        /// <summary>
        /// Being async void, it catches everything itself. A failure anywhere in the body is logged
        /// and shown as one error dialog, and the steps after the failing one are skipped.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.GeneralSettings.ShowDeveloperSettings)
                {
                    DeveloperPivotHeaderText.Visibility = Visibility.Visible;
                }
                else
                {
                    DeveloperPivotHeaderText.Visibility = Visibility.Collapsed;
                }   

                // A failed logo load only shows a dialog; loading goes on.
                if (!this.GeneralSettings.LoadCompanyLogo())
                {
                    MessageDialog dialogMessage = new ErrorMessageDialog(GetPageStringResource("LoadCompanyLogoFailedDialogText"), GetPageStringResource("LoadCompanyLogoFailedDialogTitle"));
                    dialogMessage.Show();
                }

                // Each load starts with only the master info section shown and every client and
                // sensor section hidden.
                MasterVisible = true;
                Client0Visible = false;
                Client1Visible = false;
                Sensor0Visible = false;
                Sensor1Visible = false;

                // These properties are computed elsewhere, so the bindings are told to read them
                // again.
                NotifyPropertyChanged("IMU_CheckBoxIsVisible");
                NotifyPropertyChanged("ResetDialogsButton_Enabled");
                NotifyPropertyChanged("ResetLiveMarkerButton_Enabled");
                NotifyPropertyChanged("ShowLocalizationSwitch");

                // Without a found database server, or on the one restart marked by indication 2,
                // the page opens on the basic setup section.
                if (!VisuPressApp.IsDataBaseServerFound
                    || (Properties.Settings.Default.AppRestartIndication == 2)) //Restart one time
                {
                    #region Go to pivot "Grundeinstellungen"

                    await OnPivotHeaderSelected(SetupPivotHeaderText);
                    
                    // RestartApplicationFinished is called only after the section switch, and only
                    // for indication 2.
                    if (Properties.Settings.Default.AppRestartIndication == 2)
                    {
                        VisuPressApp.RestartApplicationFinished();
                    }

                    #endregion
                }

                // Import Data
                if (ExistOldDatabaseFolder())
                {
                    // The import button is visible and enabled only while ExistOldDatabaseFolder
                    // reports an old data folder; otherwise it is collapsed and disabled.
                    ImportOldDataButton.Visibility = Visibility.Visible;
                    ImportOldDataButton.IsEnabled = true;
                }
                else
                {
                    ImportOldDataButton.Visibility = Visibility.Collapsed;
                    ImportOldDataButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("Loading Settings page failed! ", ex);
                MessageDialog dialogMessage = new ErrorMessageDialog(GetPageStringResource("LoadSettingsPageDialogText"), GetPageStringResource("LoadSettingsPageDialogTitle"));
                dialogMessage.Show();
            }
        }

        /// <summary>
        /// Always returns true, so leaving the page is never refused. The finally block resets the
        /// cursor and signals the event even if setting the wait cursor throws.
        /// </summary>
        private async Task<bool> Page_Unloading(AppPageBase sender, string newPageName)
        {
            bool ret = true;

            try
            {
                Cursor = Cursors.Wait;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Page_Unloading(...) failed!", ex);
            }
            finally
            {
                Cursor = Cursors.Arrow;

                SignalEvent_PageUnloadingFinished.Set();
            }

            // ret is never changed from true.
            return ret;
        }

        /// <summary>
        /// WaitForEvent is given the event from Page_Unloading and a 2000 ms limit. The event is
        /// then reset for the next visit before the USB subscription is dropped and the settings
        /// are saved.
        /// </summary>
        private async void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                VisuPressMainWindow.WaitForEvent(SignalEvent_PageUnloadingFinished, TimeSpan.FromMilliseconds(2000));
                SignalEvent_PageUnloadingFinished.Reset();

                UnsubscribeUSBMasterConnectionStateChangedEvent(MasterDataDetails_USBMasterConnectionStateChanged);
                this.GeneralSettings.SaveGeneralSettings();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Page_Unloaded(...) failed!", ex);
            }
        }
        #endregion

        #endregion

        #region methods

        #region Pivot headers

        /// <summary>
        /// Hover colouring for the headers. A header whose Tag is true is the selected one and
        /// keeps the selected brush. Of the rest, the one under the mouse gets the hovered brush
        /// and the others get the plain brush.
        /// </summary>
        private void PivotHeaderText_MouseEnter(object sender, MouseEventArgs e)
        {
            // The exact type is compared, so a subclass of TextBlock is ignored here. A null
            // sender would throw.
            if (sender.GetType() != typeof(TextBlock))
            {
                return;
            }

            TextBlock currPivotLabel = sender as TextBlock;

            foreach (var pivotHeaderTextBox in PivotHeaderPanel.Children)
            {
                if (pivotHeaderTextBox.GetType() != typeof(TextBlock))
                    continue;

                // A null Tag counts as not selected; a non-null Tag must hold a bool, or the cast
                // throws.
                if ((pivotHeaderTextBox as TextBlock).Tag != null && (bool)(pivotHeaderTextBox as TextBlock).Tag)
                {
                    (pivotHeaderTextBox as TextBlock).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                    continue;
                }

                if (currPivotLabel == pivotHeaderTextBox)
                {
                    (pivotHeaderTextBox as TextBlock).Foreground = FindResource("DefaultHoveredColor") as SolidColorBrush;
                }
                else
                {
                    (pivotHeaderTextBox as TextBlock).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Restores every header to either the selected or the plain brush, so no hover colour
        /// remains.
        /// </summary>
        private void PivotHeaderText_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender.GetType() != typeof(TextBlock))
            {
                return;
            }

            foreach (var pivotHeaderTextBox in PivotHeaderPanel.Children)
            {
                if (pivotHeaderTextBox.GetType() != typeof(TextBlock))
                    continue;

                if ((pivotHeaderTextBox as TextBlock).Tag != null && (bool)(pivotHeaderTextBox as TextBlock).Tag)
                {
                    (pivotHeaderTextBox as TextBlock).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                }
                else
                {
                    (pivotHeaderTextBox as TextBlock).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Marks the sender as the selected header (Tag true with the selected brush) and every
        /// other TextBlock in PivotHeaderPanel as unselected. The subscribe or unsubscribe step
        /// runs only for the matching child, so at most once per call. If the sender is not in the
        /// panel, every header ends up unselected and no subscription changes.
        /// </summary>
        private async Task OnPivotHeaderSelected(object sender)
        {
            // A null sender throws here, as in the hover handlers.
            if (sender.GetType() != typeof(TextBlock))
            {
                return;
            }

            TextBlock currPivotLabel = sender as TextBlock;

            foreach (var pivotHeaderTextBox in PivotHeaderPanel.Children)
            {
                if (pivotHeaderTextBox.GetType() != typeof(TextBlock))
                    continue;

                if (currPivotLabel == pivotHeaderTextBox)
                {
                    (pivotHeaderTextBox as TextBlock).Tag = true;
                    (pivotHeaderTextBox as TextBlock).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                    
                    // Only the device set configuration section reloads its data each time it is
                    // chosen.
                    if (sender == DeviceSetConfigPivotHeaderText)
                    {
                        // The list is replaced by an empty one and both bindings are notified, so
                        // the old entries disappear before the slower feature check and reload
                        // run.
                        m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();
                        NotifyPropertyChanged(nameof(DeviceSetConfigurationList));
                        NotifyPropertyChanged(nameof(CurrentDeviceSetConfigListIndex));
                        await CheckDeviceSetConfigFeature();

                        // Subscribed after the feature check and before the configurations are
                        // loaded.
                        SubscribeUSBMasterConnectionStateChangedEvent(MasterDataDetails_USBMasterConnectionStateChanged);
                        await InitDeviceSetConfigurations();
                    }
                    else
                    {
                        // Choosing any other section drops the USB master state subscription.
                        UnsubscribeUSBMasterConnectionStateChangedEvent(MasterDataDetails_USBMasterConnectionStateChanged);
                    }
                }
                else
                {
                    (pivotHeaderTextBox as TextBlock).Tag = false;
                    (pivotHeaderTextBox as TextBlock).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Selection happens on mouse down, and the preview event fires before child elements
        /// handle the press.
        /// </summary>
        private async void PivotHeaderText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            await OnPivotHeaderSelected(sender);
        }

        private async void PivotHeaderText_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key selects; all other keys are ignored.
            if (e.Key == Key.Return)
            {
                await OnPivotHeaderSelected(sender);
            }
        }

        #endregion // Pivot headers

        #region Settings content data
        #region CommandBar items
        #endregion // CommandBar items

        #region Software
        #endregion // Software

        #region Import/Export
        #endregion

        #region Setup

        #region FirmwareUpdate
        #endregion // FirmwareUpdate

        #region DataExchange
        #endregion // DataExchange

        #region Personalisation
        #endregion // Personalisation

        #region Personalisation/Language

        /// <summary>
        /// Fixed name given out through ITranslation.
        /// </summary>
        public string TranslationResourceName
        {

            get
            {
                return "SettingsPage";
            }


        }

        /// <summary>
        /// The languages the program can be shown in (see InitLanguageSelection).
        /// </summary>
        public List<System.Globalization.CultureInfo> TranslationLanguages
        {
            get
            {
                return m_lstTranslationLanguages;
            }
        }

        /// <summary>
        /// The chosen language. A change is stored at once; the start applies it (VisuPressApp.SetCurrentUICulture),
        /// and as a restart after a translation change it opens this page again.
        /// </summary>
        public System.Globalization.CultureInfo CurrentTranslationLanguage
        {
            get
            {
                // Matches on the culture name and yields null when the stored language is not in
                // the list.
                return m_lstTranslationLanguages.FirstOrDefault(language => language.Name == GeneralSettings.CurrentLanguage);
            }
            set
            {
                // The restart indication is set first, so the save of the language stores both.
                if ((this.GeneralSettings != null) && (value != null) && (value.Name != GeneralSettings.CurrentLanguage))
                {
                    Properties.Settings.Default.AppRestartIndication = (int)AppRestartIndication.TranslationChanged;
                    GeneralSettings.CurrentLanguage = value.Name;
                }
                NotifyPropertyChanged();
            }
        }
        #endregion // Personalisation/Language

        #region Device Setup/Configuration

        

        /// <summary>
        /// The position in this list is cast directly to LogLevel in CurrentLogLevel, so the order
        /// must follow the enum values 0 to 5.
        /// </summary>
        private ObservableCollection<string> m_LogLevelList = new ObservableCollection<string>(new List<string>(new string[] {
            "0 - Debugausgaben",
            "1 - Informationen", 
            "2 - Warnungen", 
            "3 - Fehler (*)",
            "4 - Ausnahmefehler",
            "5 - keine Ausgaben"}));

        public ObservableCollection<string> LogLevelList
        {
            get
            {
                return m_LogLevelList;
            }
        }

        /// <summary>
        /// The getter reads GeneralSettings.DefinedLogLevel and does not check for null.
        /// </summary>
        public int CurrentLogLevel
        {
            get
            {
                return (int)GeneralSettings.DefinedLogLevel;
            }

            set
            {
                int currentLogLevel = value;
                // Only positions 0 to 5 are accepted. Any other value changes nothing, but the
                // notification still makes the control read the stored level back.
                if ((this.GeneralSettings != null) && (currentLogLevel >= 0) && (currentLogLevel < m_LogLevelList.Count))
                {
                    // The logger takes the level first, and GeneralSettings then stores the
                    // logger's value, so both agree. For example, 3 becomes LogLevel 3.
                    VisuPress.Logging.Logger.GetInstance().UseLogLevel = (LogLevel)currentLogLevel;
                    GeneralSettings.DefinedLogLevel = VisuPress.Logging.Logger.GetInstance().UseLogLevel;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// BaudRate combobox connection
        /// </summary>
        private ObservableCollection<string> m_BaudRateList = new ObservableCollection<string>(new List<string>(new string[] { "115200 (*)", "921600" }));
        public ObservableCollection<string> BaudRateList
        {
            get
            {
                return m_BaudRateList;
            }
            protected set
            {
                m_BaudRateList = value;
                NotifyPropertyChanged();
            }
        }
        private uint m_CurrentBaudRateIndex = 2;
        /// <summary>
        /// Position 0 stands for 115200, 1 for 921600 and 2 for 3000000, the same order as the baud
        /// lists.
        /// </summary>
        public uint CurrentBaudRateIndex
        {
            get
            {
                // The stored rate overrides the cached position. A rate outside the three known
                // values leaves the previous position, 2 at first, unchanged.
                if (GeneralSettings.ConnectionBaudRate == 115200)
                {
                    m_CurrentBaudRateIndex = 0;
                }
                else if (GeneralSettings.ConnectionBaudRate == 921600)
                {
                    m_CurrentBaudRateIndex = 1;
                }
                else if (GeneralSettings.ConnectionBaudRate == 3000000)
                {
                    m_CurrentBaudRateIndex = 2;
                }
                // With the two-entry list used below connection manager version 2, position 2 has
                // no entry in the list.
                return m_CurrentBaudRateIndex;
            }
            // The position is cached even when GeneralSettings is null or the value is above 2. In
            // those cases no rate is written.
            set
            {
                m_CurrentBaudRateIndex = value;
                // For example, position 1 writes 921600 to the master defaults, and that value is
                // then copied into GeneralSettings.
                if (this.GeneralSettings != null)
                {
                    if (m_CurrentBaudRateIndex == 0)
                    {
                        ConnectionManager.DeviceSetup.Master.DefaultPortSettings.BaudRate = 115200;
                        GeneralSettings.ConnectionBaudRate = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.BaudRate;
                    }
                    else if (m_CurrentBaudRateIndex == 1)
                    {
                        ConnectionManager.DeviceSetup.Master.DefaultPortSettings.BaudRate = 921600;
                        GeneralSettings.ConnectionBaudRate = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.BaudRate;
                    }
                    else if (m_CurrentBaudRateIndex == 2)
                    {
                        ConnectionManager.DeviceSetup.Master.DefaultPortSettings.BaudRate = 3000000;
                        GeneralSettings.ConnectionBaudRate = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.BaudRate;
                    }
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Parity combobox connection
        /// </summary>
        private ObservableCollection<string> m_ParityList = new ObservableCollection<string>(new List<string>(new string[] { "None (*)", "Odd", "Even", "Mark", "Space" }));
        public ObservableCollection<string> ParityList
        {
            get
            {
                return m_ParityList;
            }
        }
        /// <summary>
        /// The list position is cast straight to FtdiCommunication.Parity, so None, Odd, Even, Mark
        /// and Space must follow the enum's order. Values of 5 and above are ignored.
        /// </summary>
        public uint CurrentParity
        {
            get
            {
                return (uint)this.GeneralSettings.ConnectionParity;
            }
            set
            {
                uint currentParity = value;
                if ((this.GeneralSettings != null) && (currentParity >= 0) && (currentParity < m_ParityList.Count))
                {
                    // The master default is written first, and GeneralSettings copies it back from
                    // there.
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.Parity = (FtdiCommunication.Parity)currentParity;
                    GeneralSettings.ConnectionParity = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.Parity;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// StopBits combobox connection
        /// </summary>
        private ObservableCollection<string> m_StopBitsList = new ObservableCollection<string>(new List<string>(new string[] { "One (*)", "OnePointFive", "Two" }));
        public ObservableCollection<string> StopBitsList
        {
            get
            {
                return m_StopBitsList;
            }
        }
        /// <summary>
        /// Same pattern as parity: positions 0 to 2 are cast to FtdiCommunication.StopBits in list
        /// order, and higher values are ignored.
        /// </summary>
        public uint CurrentStopBits
        {
            get
            {
                return (uint)this.GeneralSettings.ConnectionStopBits;
            }
            set
            {
                uint currentStopBits = value;
                if ((this.GeneralSettings != null) && (currentStopBits >= 0) && (currentStopBits < m_StopBitsList.Count))
                {
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.StopBits = (FtdiCommunication.StopBits)currentStopBits;
                    GeneralSettings.ConnectionStopBits = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.StopBits;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Any non-negative data bit count is accepted unchanged; a negative value is ignored but
        /// still triggers the notification.
        /// </summary>
        public int CurrentDataBits
        {
            get
            {
                return this.GeneralSettings.ConnectionDataBits;
            }
            set
            {
                int currentDataBits = value;
                if ((this.GeneralSettings != null) && (currentDataBits >= 0) && (currentDataBits <= int.MaxValue))
                {
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.DataBits = currentDataBits;
                    GeneralSettings.ConnectionDataBits = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.DataBits;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Values 0 to 7 are cast to FtdiCommunication.Handshake without checking against a list;
        /// larger values are ignored.
        /// </summary>
        public uint CurrentHandshakeMode
        {
            get
            {
                return (uint)this.GeneralSettings.ConnectionHandshakeMode;
            }
            set
            {
                uint currentHandshakeMode = value;
                if ((this.GeneralSettings != null) && (currentHandshakeMode >= 0) && (currentHandshakeMode <= 7))
                {
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.HandshakeMode = (FtdiCommunication.Handshake)currentHandshakeMode;
                    GeneralSettings.ConnectionHandshakeMode = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.HandshakeMode;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Timeouts are bound as text. The setter parses with Convert.ToUInt32, which throws before
        /// anything is stored on non-numeric, negative or overly large text, and turns a null
        /// string into 0.
        /// </summary>
        public string CurrentSerialReadTimeoutInMS
        {
            get
            {
                return Convert.ToString(GeneralSettings.ConnectionSerialReadTimeoutInMS);
            }
            set
            {
                // The range check cannot reject a parsed uint, so every value that parses is
                // stored.
                uint serialReadTimeoutInMS = Convert.ToUInt32(value);
                if ((this.GeneralSettings != null) && (serialReadTimeoutInMS >= 0) && (serialReadTimeoutInMS <= uint.MaxValue))
                {
                    // Stored as int, so any value above int.MaxValue becomes negative.
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.SerialPortReadTimeoutInMS = (int)serialReadTimeoutInMS;
                    GeneralSettings.ConnectionSerialReadTimeoutInMS = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.SerialPortReadTimeoutInMS;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Same parsing as the read timeout.
        /// </summary>
        public string CurrentSerialWriteTimeoutInMS
        {
            get
            {
                return Convert.ToString(GeneralSettings.ConnectionSerialWriteTimeoutInMS);
            }
            set
            {
                uint serialWriteTimeoutInMS = Convert.ToUInt32(value);
                if ((this.GeneralSettings != null) && (serialWriteTimeoutInMS >= 0) && (serialWriteTimeoutInMS <= uint.MaxValue))
                {
                    // For example, the text 3000000000 arrives here as -1294967296 after the int
                    // cast.
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.SerialPortWriteTimeoutInMS = (int)serialWriteTimeoutInMS;
                    GeneralSettings.ConnectionSerialWriteTimeoutInMS = ConnectionManager.DeviceSetup.Master.DefaultPortSettings.SerialPortWriteTimeoutInMS;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Read and write access timeouts use the same parsing. The port setting takes the uint
        /// directly, and only the copy into GeneralSettings is cast to int.
        /// </summary>
        public string CurrentReadAccessTimeoutInMS
        {
            get
            {
                return Convert.ToString(GeneralSettings.ReadAccessTimeoutInMs);
            }
            set
            {
                uint readAccessTimeoutInMS = Convert.ToUInt32(value);
                if ((this.GeneralSettings != null) && (readAccessTimeoutInMS >= 0) && (readAccessTimeoutInMS <= uint.MaxValue))
                {
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.ReadAccessTimeoutInMs = readAccessTimeoutInMS;
                    // A value above int.MaxValue is stored as a negative number in
                    // GeneralSettings, while the port setting keeps the uint.
                    GeneralSettings.ReadAccessTimeoutInMs = (int)ConnectionManager.DeviceSetup.Master.DefaultPortSettings.ReadAccessTimeoutInMs;
                }
                NotifyPropertyChanged();
            }
        }

        public string CurrentWriteAccessTimeoutInMS
        {
            get
            {
                return Convert.ToString(GeneralSettings.WriteAccessTimeoutInMs);
            }
            set
            {
                uint writeAccessTimeoutInMS = Convert.ToUInt32(value);
                if ((this.GeneralSettings != null) && (writeAccessTimeoutInMS >= 0) && (writeAccessTimeoutInMS <= uint.MaxValue))
                {
                    ConnectionManager.DeviceSetup.Master.DefaultPortSettings.WriteAccessTimeoutInMs = writeAccessTimeoutInMS;
                    GeneralSettings.WriteAccessTimeoutInMs = (int)ConnectionManager.DeviceSetup.Master.DefaultPortSettings.WriteAccessTimeoutInMs;
                }
                NotifyPropertyChanged();
            }
        }

        #endregion // Device Setup/Configuration

        #region Operator/Radiologist/Persional data
        #endregion // Operator/Radiologist/Persional data

        #region Skin template
        #endregion // Skin template
        #endregion // Setup
        #endregion // Settings content data
        #endregion

        #region event handlers

        #region Settings content data
        #region CommandBar items
        #endregion // CommandBar items

        #region Software
        #endregion // Software

        #region Import/Export
        /// <summary>
        /// Hover outline for a print rectangle: width 2 in dark grey (102, 102, 102). The exit
        /// handler keeps width 2 and switches to lighter grey (153, 153, 153). Only an exact
        /// Rectangle sender is handled.
        /// </summary>
        private void RectangleToPrint_PointerEntered(object sender, MouseEventArgs e)
        {
            if (sender.GetType().Equals(typeof(Rectangle)) == false)
                return;

            (sender as Rectangle).StrokeThickness = 2;
            (sender as Rectangle).Stroke = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
        }


        /// <summary>
        /// Only the colour differs from the enter handler, so the outline width stays at 2 and the
        /// layout does not shift.
        /// </summary>
        private void RectangleToPrint_PointerExited(object sender, MouseEventArgs e)
        {
            if (sender.GetType().Equals(typeof(Rectangle)) == false)
                return;

            (sender as Rectangle).StrokeThickness = 2;
            (sender as Rectangle).Stroke = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));
        }

        #endregion

        #region Setup

        #region FirmwareUpdate
        #endregion FirmwaregUpdate

        #region Data exchange

        /// <summary>
        /// Both buttons forward to the import and export routines; the async void handlers only
        /// await them.
        /// </summary>
        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            await ImportPatientData();
        }

        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            await ExportPatientData();
        }
        #endregion // Data exchange

        #region Personalisation
        #endregion Personalisation

        #region Personalisation/Language
        #endregion // Personalisation/Language

        #region Device setup/configuration
        #endregion // Device setup/configuration

        #region Operator/Radiologist/Persional data
        #endregion // Operator/Radiologist/Persional data

        #region MasterData
        #endregion // MasterData

        #region SkinTemplate
        #endregion // SkinTemplate
        #endregion // Setup
        #endregion // Settings content data
        #endregion
    }
}

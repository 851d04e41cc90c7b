/*
 * Builds the application's main window and connects every overlay screen, connection manager and
 * menu to handlers implemented in the other parts of this partial class. The constructor first
 * sets the UI culture, because every localised resource string read afterwards depends on it. It
 * then creates the framework main window and subscribes its events. Next it configures the
 * PlantaPress and SeatMat connection and download screens and the record, device, record-handling,
 * tara and CSV overlays, registering each overlay as a top-most element. Last, it hooks
 * connection-manager and web API events. Files passed to the open-with event are routed by
 * extension, and the navigation menu is rebuilt on demand from the update and news flags.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.Navigation;
using VisuPress.PlantaPress;
using VisuPress.SeatMat;
using MasterDataComponents;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WebAPIClientCommunication;
using Color = System.Windows.Media.Color;
using MessageDialog = Talmevio.AppConstructionKit.AppControls.MessageDialog;
using Action = System.Action;
using System.Security.Cryptography;
using VisuPress.Properties;
using System.Windows.Threading;
using System.Security;
using System.Windows.Forms;
using Application = System.Windows.Application;
using File = System.IO.File;
using Image = System.Drawing.Image;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        #region Common Code
        /// <summary>
        /// Cancellation source for PlantaPress handshake operations. It is created once with the
        /// instance, so any code that cancels it has to check whether a fresh source is needed
        /// before the next handshake.
        /// </summary>
        private CancellationTokenSource PlantaPress_CancellationHandshakeOperations = new CancellationTokenSource();
        /// <summary>
        /// Starts unsignalled (false), so a thread waiting on it blocks until PlantaPress
        /// connection operations call Set; a later wait needs a Reset in between.
        /// </summary>
        private ManualResetEvent PlantaPress_SignalEvent_DeviceConnectionOperationsFinished = new ManualResetEvent(false);

        /// <summary>
        /// SeatMat counterpart of the PlantaPress cancellation source, kept separate so one device
        /// family can be cancelled without touching the other.
        /// </summary>
        private CancellationTokenSource SeatMat_CancellationHandshakeOperations = new CancellationTokenSource();
        private ManualResetEvent SeatMat_SignalEvent_DeviceConnectionOperationsFinished = new ManualResetEvent(false);

        /// <summary>
        /// Assembly.GetCallingAssembly here yields the assembly of the code that invoked the
        /// constructor. The name is later passed to ImageUtil so embedded images such as the tara
        /// wizard picture are looked up in that assembly.
        /// </summary>
        protected readonly string AssemblyName = Assembly.GetCallingAssembly().GetName().Name;

        // PlantaPress
        public string PlantaPress_ConnectionScreenElementName = "PlantaPress_ConnectionScreenGrid";
        /// <summary>
        /// Each overlay screen is paired with a string key. The key is what the main window uses to
        /// identify the element, and the instance itself is created eagerly with a name of its own.
        /// </summary>
        public VisuPress.PlantaPress.ConnectionScreen PlantaPress_ConnectionScreen = new VisuPress.PlantaPress.ConnectionScreen("PlantaPress_ConnectionScreen");

        public string PlantaPress_FileDownloadSelectionScreenElementName = "FileDownloadSelectionScreenGrid";
        public VisuPress.PlantaPress.SelectionScreen PlantaPress_FileDownloadSelectionScreen = new VisuPress.PlantaPress.SelectionScreen("PlantaPress_FileDownloadSelectionScreen");

        // SeatMat
        public string SeatMat_ConnectionScreenElementName = "SeatMat_ConnectionScreenGrid";
        public VisuPress.SeatMat.ConnectionScreen SeatMat_ConnectionScreen = new VisuPress.SeatMat.ConnectionScreen("SeatMat_ConnectionScreen");

        public string SeatMat_FileDownloadSelectionScreenElementName = "SeatMat_FileDownloadSelectionScreenGrid";
        public VisuPress.SeatMat.SelectionScreen SeatMat_FileDownloadSelectionScreen = new VisuPress.SeatMat.SelectionScreen("SeatMat_FileDownloadSelectionScreen");


        public string PdfOptionsScreenElementName = "PdfOptionsScreenGrid";

        public string RecordSelectionScreenElementName = "RecordSelectionScreenGrid";
        public RecordSelectionScreen RecordSelectionScreen = new RecordSelectionScreen("RecordSelectionScreen");

        public string DeviceSelectionScreenElementName = "DeviceSelectionScreenGrid";
        public DeviceSelectionScreen DeviceSelectionScreen = new DeviceSelectionScreen("DeviceSelectionScreen");

        public string RecordHandlingScreenElementName = "RecordHandlingScreenGrid";
        public RecordHandlingScreen RecordHandlingScreen = new RecordHandlingScreen("RecordHandlingScreen");

        public string TaraScreenElementName = "TaraScreenGrid";
        public TaraScreen TaraScreen = new TaraScreen("TaraScreen");

        public string CsvOptionsScreenElementName = "CsvOptionsScreenGrid";
        public CSVOptionsScreen CsvOptionsScreen = new CSVOptionsScreen("CsvOptionsScreen");

        /// <summary>
        /// Fixed at 2 and read-only, unlike MaxConnectionCount, which the constructor derives from
        /// the connection managers at run time.
        /// </summary>
        public readonly int ConnectionCount = 2;
        /// <summary>
        /// Key prefixes taken from the FTDI connection manager base, so keys built here match those
        /// the connection layer uses for clients and sensors.
        /// </summary>
        private string CLIENT = ConnectionManagerFtdiBase.CLIENT_KEY_PREFIX;
        private string SENSOR = ConnectionManagerFtdiBase.SENSOR_KEY_PREFIX;
        /// <summary>
        /// Unsignalled at start, so a wait on it blocks until a device selection signals it.
        /// </summary>
        ManualResetEvent SignalEvent_DeviceSelected = new ManualResetEvent(false);
        /// <summary>
        /// Publicly readable but settable only inside this class, so outside code can wait on
        /// termination without replacing the event.
        /// </summary>
        public ManualResetEvent SignalEvent_Terminate { get; private set; } = new ManualResetEvent(false);

        /// <summary>
        /// Plain object used only as a lock target for connection-screen button handling. It is
        /// never exposed, so no outside code can take the same lock.
        /// </summary>
        private object AsyncConnectionScreenBtnLock = new object();

        // SOCI
        private string m_Disturbed_IconTooltip = VisuPressMainWindow.ViewModeFlag_LiveDisturbedToolTip_Content;
        private string m_ConnectionState_IconTooltip = VisuPressMainWindow.ViewModeFlag_LiveDisturbedToolTip_Content;

        // SOCI
        private Color m_SOCI_Color = Colors.White;
        /// <summary>
        /// Both the colour and a brush start white, so bindings show a neutral state until real
        /// state-of-charge information arrives.
        /// </summary>
        private SolidColorBrush m_SOCI_ColorBrush = new SolidColorBrush(Colors.White);

        // RSSI
        private Color m_RSSI_Color = Colors.White;
        private SolidColorBrush m_RSSI_ColorBrush = new SolidColorBrush(Colors.White);
        /// <summary>
        /// Initial RSSI glyph, paired with a "no information" tooltip until signal data is
        /// received.
        /// </summary>
        private string m_RSSI_Icon = "\ueb60";
        private string m_RSSI_IconTooltip = VisuPressMainWindow.NoInformationAvailable;

        // Converter colors
        protected Color WarnColor = Colors.DarkOrange;
        protected Color AlarmColor = Colors.Red;
        protected Color NormalColor = Colors.White;
        protected Color NormalColorToolTip = Colors.Black;

        // SOCI
        private byte m_Sensor0SOCI = 255;
        /// <summary>
        /// Starts at entry 11 of SOCI_ICONS together with a "no information" tooltip. SOCI_ICONS
        /// must therefore hold at least 12 entries, or the field initializer throws during
        /// construction.
        /// </summary>
        private string m_SOCI_Icon = SOCI_ICONS[11];
        private string m_SOCI_IconTooltip = VisuPressMainWindow.NoInformationAvailable;


        /// <summary>
        /// Read by InitMainMenu. When false, the news entry is not added to the main menu at all.
        /// </summary>
        public bool IsNewsPageReachable
        { get; set; }

        private ushort MasterBlockLimit = 3;
        private ushort MasterResetLimit = 3;
        /// <summary>
        /// Per-index readiness flags for clients and sensors. Both start empty, so a lookup for an
        /// index that was never set has to use TryGetValue or ContainsKey to avoid a
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<int, bool> ClientsReadyToMeasure = new Dictionary<int, bool>();
        private Dictionary<int, bool> SensorsReadyToMeasure = new Dictionary<int, bool>();

        /// <summary>
        /// The tara continue button starts with the "finish" label and tooltip, which matches the
        /// labels the constructor gives TaraScreen.
        /// </summary>
        private string m_strSetTaraPressureContinueButton_Text = VisuPressMainWindow.SetTaraPressureContinueButton_Content_Finish;
        private string m_strSetTaraPressureContinueButton_TooltipText = VisuPressMainWindow.SetTaraPressureContinueButtonToolTip_Content_Finish;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// 
        public VisuPressMainWindowBusinessLogic()
        {
            // Set the ui resource language
            ResetCurrentUICulture();

            #region Init GUI

            // create the main window
            TackMainWindow = new Talmevio.AppConstructionKit.MainWindow();

            // wire up the load event once the window is loaded
            TackMainWindow.OnMainWindowLoaded -= TackMainWindow_OnMainWindowLoaded;
            // Each subscription is removed before it is added. Removing a handler that is not
            // attached is a no-op in C#, so the pair leaves exactly one subscription and a handler
            // never fires twice.
            TackMainWindow.OnMainWindowLoaded += TackMainWindow_OnMainWindowLoaded;

            TackMainWindow.OnMainWindowClosing -= TackMainWindow_OnMainWindowClosing;
            TackMainWindow.OnMainWindowClosing += TackMainWindow_OnMainWindowClosing;

            TackMainWindow.OnTopMostScreenVisibilityChanged -= TackMainWindow_OnTopMostScreenVisibilityChanged;
            TackMainWindow.OnTopMostScreenVisibilityChanged += TackMainWindow_OnTopMostScreenVisibilityChanged;

            TackMainWindow.OnTryOpenWithFile -= TackMainWindow_OnTryOpenWithFile;
            TackMainWindow.OnTryOpenWithFile += TackMainWindow_OnTryOpenWithFile;

            TackMainWindow.OnMenuItemSelected -= TackMainWindow_OnMenuItemSelected;
            TackMainWindow.OnMenuItemSelected += TackMainWindow_OnMenuItemSelected;

            TackMainWindow.OnMenuItemClicked -= TackMainWindow_OnMenuItemClicked;
            TackMainWindow.OnMenuItemClicked += TackMainWindow_OnMenuItemClicked;

            // Adapt WaitScreen texts
            TackMainWindow.WaitScreen.CancelButtonLabel = VisuPressMainWindow.WaitScreenDefault_CancelButton_ContentText;
            // Sets the default cancel label and tooltip for the shared wait screen. Screens that
            // show the wait screen later inherit these texts unless they override them.
            TackMainWindow.WaitScreen.CancelButtonTooltip = VisuPressMainWindow.WaitScreenDefault_CancelButton_TooltipText;

            // The device-specific connection and download screens are set up by their own init
            // methods, which run before the shared overlays below are configured.
            PlantaPress_InitConnectionScreen();
            SeatMat_InitConnectionScreen();

            PlantaPress_InitFileDownloadSelectionScreen();
            SeatMat_InitFileDownloadSelectionScreen();

            // ##################
            RecordSelectionScreen.SelectionDescriptionText = VisuPressMainWindow.RecordSelectionDescription_Text;
            RecordSelectionScreen.CancelButtonLabel = VisuPressMainWindow.RecordSelectionCancelButton_Content;
            RecordSelectionScreen.CancelButtonTooltip = VisuPressMainWindow.RecordSelectionCancelButtonToolTip_Content;
            // marry an event handler in event
            RecordSelectionScreen.OnItemSelectedAction -= RecordSelectedAsync;
            // Selecting a record runs RecordSelectedAsync, and cancelling runs
            // RecordSelectionCancel_ClickAsync. The screen is then registered as a top-most
            // element under RecordSelectionScreenElementName, and that key is how it is found
            // again.
            RecordSelectionScreen.OnItemSelectedAction += RecordSelectedAsync;
            // marry an event handler in a cancel click event
            RecordSelectionScreen.OnCancelClick -= RecordSelectionCancel_ClickAsync;
            RecordSelectionScreen.OnCancelClick += RecordSelectionCancel_ClickAsync;
            // Add display element
            TackMainWindow.AddTopMostScreenElement(RecordSelectionScreenElementName, RecordSelectionScreen, new System.Windows.Size(), 199);

            // ##################
            DeviceSelectionScreen.SelectionDescriptionText = VisuPressMainWindow.DeviceSelectionDescription_Text;
            DeviceSelectionScreen.CancelButtonLabel = VisuPressMainWindow.RecordSelectionCancelButton_Content;
            DeviceSelectionScreen.CancelButtonTooltip = VisuPressMainWindow.RecordSelectionCancelButtonToolTip_Content;
            // marry an event handler in event
            DeviceSelectionScreen.OnItemSelected -= DeviceSelectedAsync;
            // Device selection reuses the record-selection cancel texts, so any change to those
            // resources affects both screens.
            DeviceSelectionScreen.OnItemSelected += DeviceSelectedAsync;
            // marry an event handler in a cancel click event
            DeviceSelectionScreen.OnCancelClick -= DeviceSelectionCancel_ClickAsync;
            DeviceSelectionScreen.OnCancelClick += DeviceSelectionCancel_ClickAsync;
            // Add display element
            TackMainWindow.AddTopMostScreenElement(DeviceSelectionScreenElementName, DeviceSelectionScreen, new System.Windows.Size(), 199);


            // ##################
            RecordHandlingScreen.ScreenHeaderText = VisuPressMainWindow.ChooseRecordHandlingHeadlineText;

            // The record-handling screen offers three exits: fast save, device save and cancel.
            // Each is wired to its own handler below, and the screen is registered with a
            // different size argument (202) from the other overlays (199).
            RecordHandlingScreen.FastSaveButtonLabel = VisuPressMainWindow.FastSaveButton_Content;
            RecordHandlingScreen.FastSaveButtonTooltip = VisuPressMainWindow.FastSaveButtonToolTip_Content;

            RecordHandlingScreen.DeviceSaveButtonLabel = VisuPressMainWindow.DeviceSaveButton_Content;
            RecordHandlingScreen.DeviceSaveButtonTooltip = VisuPressMainWindow.DeviceSaveButtonToolTip_Content;

            RecordHandlingScreen.CancelButtonLabel = VisuPressMainWindow.SaveRecordCancelButton_Content;
            RecordHandlingScreen.CancelButtonTooltip = VisuPressMainWindow.SaveRecordCancelButtonButtonToolTip_Content;

            // marry an event handler in a fast save click event
            RecordHandlingScreen.OnFastSaveClick -= FastSaveButton_Click;
            // The handlers for this screen are plain click handlers, unlike the Async handlers
            // used by the selection screens.
            RecordHandlingScreen.OnFastSaveClick += FastSaveButton_Click;
            // marry an event handler in a device save click event
            RecordHandlingScreen.OnDeviceSaveClick -= DeviceSaveButton_Click;
            RecordHandlingScreen.OnDeviceSaveClick += DeviceSaveButton_Click;
            // marry an event handler in a cancel click event
            RecordHandlingScreen.OnCancelClick -= SaveRecordCancelButton_Click;
            RecordHandlingScreen.OnCancelClick += SaveRecordCancelButton_Click;
            // Add display element
            TackMainWindow.AddTopMostScreenElement(RecordHandlingScreenElementName, RecordHandlingScreen, new System.Windows.Size(), 202);

            // ##################
            // Init TaraScreen
            TaraScreen.ScreenHeaderText = VisuPressMainWindow.CalibrationWizardHeadline_Text_TaraOnly;

            // The tara screen starts in its "tara only" form: the headline, the finish-labelled
            // continue button and the first wizard image are all set here.
            TaraScreen.ContinueButtonLabel = VisuPressMainWindow.SetTaraPressureContinueButton_Content_Finish;
            TaraScreen.ContinueButtonTooltip = VisuPressMainWindow.SetTaraPressureContinueButtonToolTip_Content_Finish;

            TaraScreen.ResetTaraButtonLabel = VisuPressMainWindow.SetTaraPressureResetButton_Content;
            TaraScreen.ResetTaraButtonTooltip = VisuPressMainWindow.SetTaraPressureResetButtonToolTip_Content;

            TaraScreen.CancelButtonLabel = VisuPressMainWindow.SetTaraPressureCancelButton_Content;
            TaraScreen.CancelButtonTooltip = VisuPressMainWindow.SetTaraPressureCancelButtonToolTip_Content;

            // Loads calib_step_0.png as an embedded resource from the assembly named in
            // AssemblyName. If that name does not match the assembly holding the image, the lookup
            // depends on how ImageUtil handles a missing resource.
            TaraScreen.WizardImageSource = ImageUtil.GetImageSourceFromResource("calib_step_0.png", AssemblyName);
            // The preparation text is a format string whose placeholder receives the current
            // SetTaraPressureContinueButton_Text value, so the description names the same label
            // the button shows.
            TaraScreen.DescriptionText = string.Format(VisuPressMainWindow.CalibrationWizardPreparationText_TaraOnly, SetTaraPressureContinueButton_Text);
            // marry an event handler in a continue click event
            TaraScreen.OnContinueClick -= SetTaraPressureContinue_Click;
            TaraScreen.OnContinueClick += SetTaraPressureContinue_Click;
            // marry an event handler in a reset click event
            TaraScreen.OnResetClick -= SetTaraPressureReset_Click;
            TaraScreen.OnResetClick += SetTaraPressureReset_Click;
            // marry an event handler in a cancel click event
            TaraScreen.OnCancelClick -= SetTaraPressureCancel_Click;
            TaraScreen.OnCancelClick += SetTaraPressureCancel_Click;
            // Add display element
            TackMainWindow.AddTopMostScreenElement(TaraScreenElementName, TaraScreen, new System.Windows.Size(), 199);

            // The CSV options screen gets no labels here; only its close event is hooked before it
            // is registered as a top-most element.
            CsvOptionsScreen.DialogClosed -= CSVOptionsDialog_DialogClosed;
            CsvOptionsScreen.DialogClosed += CSVOptionsDialog_DialogClosed;

            // Add display element
            TackMainWindow.AddTopMostScreenElement(CsvOptionsScreenElementName, CsvOptionsScreen, new System.Windows.Size(), 199);
            #endregion


            // One flag per connection manager slot, all starting true, so every device connection
            // counts as closed until it is opened. The array length follows
            // ArrayConnectionManager.Length, so the two arrays index the same devices.
            m_arrDeviceConnectionClosed = ArrayHelper.CreateAndInitArray<bool>(ArrayConnectionManager.Length, true);

            // Empty slots in the manager array are skipped. Only non-null managers contribute to
            // MaxConnectionCount and get event handlers.
            foreach (IMatrixConnectionManager currManager in ArrayConnectionManager)
            {
                if (currManager != null)
                {
                    // Keeps the largest client connection count across all managers. For example,
                    // managers reporting 1 and 4 connections leave MaxConnectionCount at 4,
                    // provided its starting value is not larger.
                    MaxConnectionCount = Math.Max(MaxConnectionCount, (int)currManager.Connection.Clients.ConnectionCount);
                    currManager.Connection.Clients.OnNewConnectionStateInfo -= ConnectionManager_OnNewConnectionStateInfo;
                    currManager.Connection.Clients.OnNewConnectionStateInfo += ConnectionManager_OnNewConnectionStateInfo;

                    currManager.Connection.OnDisturbedCommunication -= ConnectionManager_OnDisturbedCommunication;
                    currManager.Connection.OnDisturbedCommunication += ConnectionManager_OnDisturbedCommunication;
                }
            }

            // The web API function-call event is hooked only when a database server is in use and
            // the functions client exists, so in other setups no remote calls reach this window.
            if (this.VisuPressApp.UseDataBaseServer  && (this.VisuPressApp.FunctionsWebAPIClient != null))
            {
                this.VisuPressApp.FunctionsWebAPIClient.OnNewFunctionCall -= VisuPressApp_OnNewFunctionCall;
                this.VisuPressApp.FunctionsWebAPIClient.OnNewFunctionCall += VisuPressApp_OnNewFunctionCall;
            }

            // Runs last, after all managers are hooked, so the RSSI and state-of-charge display
            // starts from the initial white, "no information" values set above.
            SOCIInitRssiAndSociDisplay();
        }

        /// <summary>
        /// Finalizer runs on the garbage collector's finalizer thread. It stops streaming and
        /// listening and cancels pending connection operations for every non-null manager, and does
        /// nothing when the array itself is null.
        /// </summary>
        ~VisuPressMainWindowBusinessLogic()
        {
            if (ArrayConnectionManager != null)
            {
                foreach (IMatrixConnectionManager currManager in ArrayConnectionManager)
                {
                    if (currManager != null)
                    {
                        // Streaming is aborted before connection operations are cancelled, so
                        // measuring stops before the connection work beneath it is cancelled.
                        currManager.Measure.AbortStreamingAndListening();
                        currManager.Connection.CancelConnectionOperations();
                    }
                }
            }
        }

        /// <summary>
        /// Set the current ui culture for all resources defined in this project
        /// </summary>
        public virtual void ResetCurrentUICulture()
        {
            // Delegates to the application object; it is virtual so a derived window can apply the
            // culture differently. It runs first in the constructor, before any resource string is
            // read.
            VisuPressApp.SetCurrentUICulture();
        }

        /// <summary>
        /// Handles a file handed to the main window. It chooses an action by lower-cased extension,
        /// and any exception is logged instead of being thrown. Every path returns true, including
        /// the ones where the user declines, where the extension is unknown and where an error
        /// occurs. The finally block hides the wait screen on every path.
        /// </summary>
        async Task<bool> TackMainWindow_OnTryOpenWithFile(string filepath)
        {
            try
            {
                // A null or empty path skips all handling and falls through to the final return
                // true.
                if ((filepath != null) && (filepath != ""))
                {
                    // Lower-casing makes ".VPDAT" and ".vpdat" match the same case label.
                    string sExt = Path.GetExtension(filepath).ToLower();

                    switch (sExt)
                    {
                        // Master data file: its parent folder name must be the GUID of a master
                        // data set. For example, for ...\3f2a...\info.vpdat, dir.Name is the GUID
                        // folder.
                        case ".vpdat":
                            {
                                DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(filepath));
                                // The Guid constructor throws FormatException when the folder name
                                // is not a GUID. That exception lands in the catch block below,
                                // which only logs it.
                                Guid masterdataguid = new Guid(dir.Name);

                                // GetDataById's result is cast directly to HumanPatientData. A
                                // null result passes the cast and skips the block, while an object
                                // of another type throws InvalidCastException, which the catch
                                // block logs.
                                var importData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(masterdataguid);
                                if (importData != null)
                                {
                                    // select same master data part
                                    CurrentMasterDataCollection.ActiveDataId = masterdataguid;

                                    // show dialog for asking open werter master data or not
                                    MessageBoxResult dlgResult = await new MessageDialog(String.Format(VisuPressMainWindow.QueryShowDatasetDialogText
                                        , importData.MasterDataFullDisplayString)
                                        , VisuPressMainWindow.QueryShowDatasetDialogTitle
                                        , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync();

                                    // The dataset is made active before the user answers, so
                                    // choosing No still leaves it selected and only skips the
                                    // navigation.
                                    if (!dlgResult.Equals(MessageBoxResult.Yes))
                                    {
                                        return true;
                                    }

                                    // select translated master datta page
                                    var masterDataPage = NavigationMenu.SubMenu.GetMenuItem("MasterDataDetails_MenuItem");
                                    // Navigation happens only when the sub menu actually contains
                                    // the master data details item. Otherwise the file is consumed
                                    // silently.
                                    if (masterDataPage != null)
                                    {
                                        this.NavigationMenu.SubMenu.Activate(masterDataPage);
                                        TackMainWindow.PageFrame.Navigate(masterDataPage.LinkPage);
                                    }
                                }
                            }
                            break;
                        // Record file: it uses the same GUID-from-folder lookup as .vpdat, then
                        // tells the dataset which record to open and moves to a measurement page.
                        case ".vprec":
                            {
                                DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(filepath));
                                Guid masterdataguid = new Guid(dir.Name);

                                var importData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(masterdataguid);
                                if (importData != null)
                                {
                                    // select same master data part
                                    CurrentMasterDataCollection.ActiveDataId = masterdataguid;

                                    // tell master data set the record from opened file
                                    if (VisuPressApp.UseDataBaseServer)
                                    {
                                        // With a database server, only the bare file name is
                                        // stored (for ...\rec1.vprec this gives rec1). Without
                                        // one, the full path is kept, so the two setups resolve
                                        // records differently.
                                        importData.RecordFileToOpen = Path.GetFileNameWithoutExtension(filepath);
                                    }
                                    else
                                    {
                                        importData.RecordFileToOpen = filepath;
                                    }

                                    // show dialog for asking open werter master data or not
                                    if ((NavigationMenu.MainMenu.ActivatedMenuItem != null)
                                        && (NavigationMenu.MainMenu.ActivatedMenuItem.Name == "MasterDataOverview_MenuItem"))
                                    {
                                        // The confirmation dialog appears only while the master
                                        // data overview is the active main menu item. From any
                                        // other page, the record opens without asking.
                                        RecordInfoPlantaPress recinfo = new RecordInfoPlantaPress(filepath,
                                                                            importData.MasterDataFullDisplayString,
                                                                            importData.RemarksShortString);

                                        // show dialog for asking open werter master data or not
                                        MessageBoxResult dlgResult = await new MessageDialog(String.Format(VisuPressMainWindow.QueryShowRecordDialogText
                                            , recinfo.RecordDateTimeLabel
                                            , recinfo.MasterDataDisplayString)
                                            , VisuPressMainWindow.QueryShowRecordDialogTitle
                                            , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync();

                                        // Declining leaves the dataset active and RecordFileToOpen
                                        // already set, but skips navigation to the measurement
                                        // page.
                                        if (!dlgResult.Equals(MessageBoxResult.Yes))
                                        {
                                            return true;
                                        }
                                    }

                                    // take the less used external entry point
                                    string sTargetMenuItemName = "PlantaPress_Measurement_MenuItem";

                                    // determine the Visupress type of the external referenzrecord
                                    if ((this.VisuPressApp.IsComparisionModeRunning) && (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                                        && (this.VisuPressApp.ThisInstanceReferenceRecordingInfo != null) && (this.VisuPressApp.ThisInstanceReferenceRecordingInfo.RecordInfoTypeId != null))
                                    {
                                        // During a comparison in which this instance is the
                                        // reference recording, the target is built from the
                                        // reference record's type id, so an id X becomes
                                        // "X_Measurement_MenuItem". Otherwise the PlantaPress
                                        // measurement page is used.
                                        sTargetMenuItemName = this.VisuPressApp.ThisInstanceReferenceRecordingInfo.RecordInfoTypeId + "_Measurement_MenuItem";
                                    }

                                    // select external entry point
                                    var measurementPage = NavigationMenu.SubMenu.GetMenuItem(sTargetMenuItemName);
                                    // If no sub menu item has the computed name, nothing is
                                    // navigated and the earlier RecordFileToOpen assignment stays
                                    // in place.
                                    if (measurementPage != null)
                                    {
                                        this.NavigationMenu.SubMenu.Activate(measurementPage);
                                        TackMainWindow.PageFrame.Navigate(measurementPage.LinkPage);
                                    }
                                }
                            }
                            break;
                        // Database archive: after confirmation it imports the archive into the
                        // master data collection, then reloads the collection and shows the
                        // overview.
                        case ".vpzip":
                            {
                                if ((filepath != null) && (filepath != ""))
                                {
                                    // show dialog for asking import the database or not
                                    if (await new MessageDialog(String.Format(Properties.SettingsPage.QueryImportDialogText, filepath),
                                                              Properties.SettingsPage.QueryImportDialogTitle,
                                                              MessageBoxButton.OK)
                                                              {
                                                                  DialogButtons = MessageBoxButton.YesNo,
                                                                  DialogIcon = MessageBoxImage.Question,
                                                                  DefaultButton = MessageBoxResult.Yes
                                                              }.ShowAsync() == MessageBoxResult.Yes)
                                    {
                                        // show wait screen
                                        await CurrentAppDispatcher.InvokeAsync(() =>
                                        {
                                            // The wait screen is shown through the dispatcher
                                            // because the import can continue on a thread other
                                            // than the UI thread. It starts at 0 percent.
                                            TackMainWindow.WaitScreenGrid.Visibility = Visibility.Visible;
                                            TackMainWindow.ShowWaitScreen(String.Format(Properties.SettingsPage.WaitScreenMessageImportDatabase, 0), 0);
                                        });

                                        // Awaiting the delay yields before the long import begins,
                                        // giving the dispatcher a chance to process the
                                        // wait-screen update.
                                        await Task.Delay(200);

                                        // The overview menu item is fetched before the import so
                                        // it can be activated once the reload succeeds.
                                        Talmevio.AppConstructionKit.Navigation.NavigationMenuItem overviewMenuItem = NavigationMenu.MainMenu.GetMenuItem("MasterDataOverview_MenuItem");

                                        // ShowImportDatabasePercent receives progress updates. The
                                        // boolean result decides between reloading the collection
                                        // and showing the failure dialog.
                                        bool bResult = await CurrentMasterDataCollection.ImportCollectionAsync(filepath, ShowImportDatabasePercent);

                                        // The import wait screen is hidden on both outcomes,
                                        // before either the loading screen or the error dialog
                                        // appears.
                                        TackMainWindow.HideWaitScreen(false);

                                        if (bResult)
                                        {
                                            // A second wait screen covers the reload of the
                                            // collection from its json files. The finally block
                                            // hides it when the reload is done.
                                            TackMainWindow.ShowWaitScreen(VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0);
                                            // load the database from json files
                                            await this.VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(ShowLoadedDatabasePercent);

                                            // The overview is activated and the page content
                                            // refreshed only after loading, so the page shows the
                                            // imported data.
                                            NavigationMenu.MainMenu.Activate(overviewMenuItem);
                                            TackMainWindow.PageFrame.RefreshPageContent();
                                        }
                                        else
                                        {
                                            // A failed import shows an error dialog and leaves the
                                            // current page and collection unchanged.
                                            await new ErrorMessageDialog(Properties.SettingsPage.ImportDatabaseFailedText, Properties.SettingsPage.ImportDatabaseFailedTitle).ShowAsync();
                                        }
                                    }
                                }
                            }
                            break;

                        // Any other extension is ignored, and the method still reports true.
                        default:
                            {
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure in the branches above, such as an invalid GUID folder, a wrong
                // data type or an import exception, ends here and is only logged.
                await Logging.Logger.LogExceptionAsync("TackMainWindow_OnTryOpenWithFile(...) failed!", e);
            }
            finally
            {
                // Runs after success, decline or exception, so no wait screen stays visible after
                // this method returns.
                TackMainWindow.HideWaitScreen(false);
            }

            // The result is always true, so a caller cannot tell from it whether the file was
            // handled.
            return true;
        }

        /// <summary>
        /// Delegates the title to the framework main window and raises PropertyChanged on set, so
        /// bindings to WindowTitle refresh.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return TackMainWindow.WindowTitle;
            }

            set
            {
                TackMainWindow.WindowTitle = value;
                NotifyPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Show and Close forward directly to the framework main window created in the constructor.
        /// </summary>
        public void Show()
        {
            TackMainWindow.Show();
        }


        public void Close()
        {
            TackMainWindow.Close();
        }

        /// <summary>
        /// The setter switches the news menu icon between its update and normal forms. It does so
        /// only when news is not preloading and the navigation menu and main menu exist; otherwise
        /// it stores just the flag, and InitMainMenu picks it up later.
        /// </summary>
        public bool IsNewsPageUpdated
        {
            get
            {
                return m_bIsNewsPageUpdated;
            }

            set
            {
                m_bIsNewsPageUpdated = value;

                // True selects the update icon, and false restores the plain news icon, so the
                // icon always follows the latest value.
                if (m_bIsNewsPageUpdated)
                {
                    // change the menuitem if it is shown
                    if ((IsNewsPagePreloading == false) && (NavigationMenu != null) && (NavigationMenu.MainMenu != null))
                    {
                        Talmevio.AppConstructionKit.Navigation.NavigationMenuItem menuItem = NavigationMenu.MainMenu.GetMenuItem("NewsPage_MenuItem");
                        if (menuItem != null)
                        {
                            menuItem.ItemIcon = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.News_MenuItem_Update_Icon);
                        }
                    }
                }
                else
                {
                    // If the news item is missing, for instance because news was unreachable when
                    // the menu was built, the flag is stored and no icon changes.
                    if ((IsNewsPagePreloading == false) && (NavigationMenu != null) && (NavigationMenu.MainMenu != null))
                    {
                        Talmevio.AppConstructionKit.Navigation.NavigationMenuItem menuItem = NavigationMenu.MainMenu.GetMenuItem("NewsPage_MenuItem");
                        if (menuItem != null)
                        {
                            menuItem.ItemIcon = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.News_MenuItem_Icon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read by the IsNewsPageUpdated setter: while it is true, icon changes are deferred to the
        /// next menu build.
        /// </summary>
        public bool IsNewsPagePreloading
        {
            get;
            set;
        }


        /// <summary>
        /// Exposes the navigation menu owned by the framework main window rather than holding a
        /// separate copy.
        /// </summary>
        public Talmevio.AppConstructionKit.Navigation.NavigationMenu NavigationMenu
        {
            get
            {
                return TackMainWindow.NavigationMenu;
            }
        }

        /// <summary>
        /// Rebuilds each menu from scratch: it clears all existing items, then adds them again, and
        /// skips a menu that is null. Calling it again after the update or news flags change
        /// updates the icons. It always returns true.
        /// </summary>
        public bool InitVisuPressNavigationMenu()
        {
            if (NavigationMenu.MainMenu != null)
            {
                // The menu is cleared first, because InitMainMenu only adds items; without the
                // clear, every rebuild would duplicate the entries.
                NavigationMenu.MainMenu.MenuItemsSource.Clear();
                InitMainMenu();
            }

            if (NavigationMenu.SubMenu != null)
            {
                NavigationMenu.SubMenu.MenuItemsSource.Clear();
                InitSubMenu();
            }

            return true;
        }

        /// <summary>
        /// Adds main menu items in a fixed order: news (only if reachable), master data overview,
        /// settings, help and quickstart. Each rebuild creates new overview and settings page
        /// instances.
        /// </summary>
        private void InitMainMenu()
        {
            ImageSource newsIcon, overviewIcon, settingsIcon;

            newsIcon = ImageUtil.GetImageSourceFromResource(VisuPressMainWindow.News_MenuItem_Icon);
            overviewIcon = ImageUtil.GetImageSourceFromResource(VisuPressMainWindow.MasterDataOverview_MenuItem_Icon);
            settingsIcon = ImageUtil.GetImageSourceFromResource(VisuPressMainWindow.Settings_MenuItem_Icon);


            // An available update swaps in the settings update icon; otherwise the normal settings
            // icon chosen above is kept.
            if (VisuPressApp.IsUpdateAvailable)
            {
                settingsIcon = ImageUtil.GetImageSourceFromResource(VisuPressMainWindow.Settings_MenuItem_Update_Icon);
            }

            // News appears only when reachable, and gets the update icon when IsNewsPageUpdated is
            // set. Its page is the preloaded news page instead of a new instance.
            if (IsNewsPageReachable)
            {
                if (IsNewsPageUpdated)
                {
                    newsIcon = ImageUtil.GetImageSourceFromResource(VisuPressMainWindow.News_MenuItem_Update_Icon);
                }

                this.NavigationMenu.MainMenu.AddMenuItem(new Talmevio.AppConstructionKit.Navigation.NavigationMenuItem("NewsPage_MenuItem", VisuPressMainWindow.NewsMenuItemLabel_Text
                                                                               , VisuPressMainWindow.NewsMenuItemToolTip_Content
                                                                               , newsIcon
                                                                               , m_NewsPagePreloaded));
            }

            // Overview and settings each link to a newly created page, so state kept in a previous
            // page instance is not carried over.
            this.NavigationMenu.MainMenu.AddMenuItem(new Talmevio.AppConstructionKit.Navigation.NavigationMenuItem("MasterDataOverview_MenuItem", VisuPressMainWindow.MasterDataOverviewMenuItemLabel_Text
                                                                               , VisuPressMainWindow.MasterDataOverviewMenuItemToolTip_Content
                                                                               , overviewIcon, new MasterDataOverview()));


            this.NavigationMenu.MainMenu.AddMenuItem(new Talmevio.AppConstructionKit.Navigation.NavigationMenuItem("Settings_MenuItem", VisuPressMainWindow.SettingsMenuItemLabel_Text
                                                                               , VisuPressMainWindow.SettingsMenuItemToolTip_Content
                                                                               , settingsIcon, new Settings()));

            // Help and quickstart are added with a null page, so selecting them does not navigate
            // to a linked page and the menu event handlers decide what happens.
            this.NavigationMenu.MainMenu.AddMenuItem(new Talmevio.AppConstructionKit.Navigation.NavigationMenuItem("Help_MenuItem", VisuPressMainWindow.HelpMenuItemLabel_Text
                                                                               , VisuPressMainWindow.HelpMenuItemToolTip_Content
                                                                               , ImageUtil.GetImageSourceFromResource(VisuPressMainWindow.Help_MenuItem_Icon), null));

            this.NavigationMenu.MainMenu.AddMenuItem(new Talmevio.AppConstructionKit.Navigation.NavigationMenuItem("Quickstart_MenuItem", VisuPressMainWindow.QuickstartMenuItemLabel_Text
                                                                               , VisuPressMainWindow.QuickstartMenuItemToolTip_Content
                                                                               , ImageUtil.GetImageSourceFromResource(VisuPressMainWindow.Quickstart_MenuItem_Icon), null));

            // The quickstart item is always added and then hidden when the user setting turns it
            // off, so the item can still be found by its name later.
            if (Properties.Settings.Default.QuickStartMenueItemVisible == false)
            {
                HideMainMenuItem("Quickstart_MenuItem");
            }
        }
        #endregion

    }
}

/*
 * Holds the per-instance state of the seat-mat measurement page and builds it in the constructor.
 * The constructor turns the render-rate settings into millisecond intervals, sizes the statistic,
 * rendering and stream arrays through VizViewSingleton and ConnectionManager, and gives each
 * connection its own IMU record and visibility array. It then sets DataContext, loads the XAML,
 * and only after that runs the steps that need loaded elements or resources: animations, resource
 * lookups, ResetPage and the scale colour buttons. Lock objects, wait handles and the volatile
 * frame fields are shared between the UI thread and worker threads that take part in play,
 * download and rendering. The #define applies to this source file only, so only conditional code
 * in this file sees the symbol.
 */
#define VISU_VIEW_UPDATE_RATE_DEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Concurrent;
using Direct2D.Controls.Charts;
using System.IO.Ports;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Linq;
using MasterDataComponents;
using FtdiCommunication.MatrixSensor;
using System.Threading;
using WebAPIClientCommunication;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase,
                                        VisuPressPlugins.ISupportDataVisualization2Plugin,
                                        VisuPressPlugins.ISupportDataVisualizationPlugin,
                                        VisuPressPlugins.ISupportGeneralStatisticData2Plugin,
                                        VisuPressPlugins.ISupportGeneralStatisticDataPlugin,
                                        VisuPressPlugins.ISupportPageMenuIntegrationPlugin,
                                        VisuPressPlugins.ISupportMasterDataOperationPlugin,
                                        VisuPressPlugins.ISupportRecordDataOperationPlugin,
                                        VisuPressPlugins.ISupportRecordDataComparisionPlugin,
                                        IVisuPressPage,
                                        Talmevio.AppConstructionKit.AppPage.ITranslation,
                                        Talmevio.AppConstructionKit.AppPage.ILoadFiles
    {
        /// <summary>
        /// Starts true, so the live-values tab is shown until other code clears this flag.
        /// </summary>
        private bool m_bShowTabLiveValues = true;

        private bool m_bShowDifferencePercentStatisticValues = true;

        /// <summary>
        /// A width limit of 100 for the label column, kept as a double so it can be compared
        /// directly with WPF layout widths.
        /// </summary>
        private double LabelColumnWidthLimitForShorterLabels = 100;

        /// <summary>
        /// Starts on the live frame type, so the first statistics shown belong to the live view
        /// until another frame type is chosen.
        /// </summary>
        private VisuPressPlugins.StatisticFrameType m_CurrentShownVisualization = VisuPressPlugins.StatisticFrameType.Live;


        #region ShowElementWaitScreen


        /// <summary>
        /// Private monitor object, so only code in this class can take this lock while it shows the
        /// element wait screen.
        /// </summary>
        private object m_ElementWaitScreenLock = new object();

        /// <summary>
        /// Manual-reset and created signaled, so a wait on it returns at once until something calls
        /// Reset. Because the handle is named, the operating system hands every handle opened with
        /// this name the same event, across all instances and processes. The initial state given
        /// here applies only when the event is first created.
        /// </summary>
        private EventWaitHandle WaitforFinishShowingElementWaitScreen = new EventWaitHandle(true, EventResetMode.ManualReset, "WaitScreenShownLongEnough");

        #endregion ShowElementWaitScreen

        #region HideElementWaitScreen

        /// <summary>
        /// A separate lock from the show lock, so hiding the wait screen never waits on code that
        /// holds the show lock.
        /// </summary>
        private object m_HideElementWaitScreenLock = new object();

        #endregion

        #region OnStartViewButtonClick ASYNC

        /// <summary>
        /// Monitor object for the asynchronous start-view button handler, so two clicks cannot run
        /// that handler's guarded part at the same time.
        /// </summary>
        private object AsyncStartViewBtnLock = new object();

        #endregion

        #region m_StartView_LoadedRecordSelection

        /// <summary>
        /// Starts empty, and is a separate instance from the list on the next line, so changing one
        /// does not change the other.
        /// </summary>
        private List<MeasuringComponents.RecordInfo> m_lstSelectedDBRecordItems = new List<MeasuringComponents.RecordInfo>();

        private List<MeasuringComponents.RecordInfo> m_lstDBRecordSelection = new List<MeasuringComponents.RecordInfo>();

        #endregion

        #region RefreshConnectionBtn_Click ASYNC

        private object AsyncRefreshConnectionBtnLock = new object();

        private object AsyncOnConnectionStageChangedLock = new object();

        /// <summary>
        /// Starts true and is guarded by the lock above it.
        /// </summary>
        private bool IsAsyncOnConnectionStageChangedFinished = true;

        private object AsyncLoadDeviceRecordListLock = new object();

        /// <summary>
        /// Starts true like the connection-stage flag, and is guarded by
        /// AsyncLoadDeviceRecordListLock.
        /// </summary>
        private bool IsAsyncLoadDeviceRecordListFinished = true;

        #endregion

        #region m_StartView_DevLoadSelection

        /// <summary>
        /// Holds FtdiCommunication.DeviceFileInfo entries, so it describes files on the device,
        /// unlike the RecordInfo lists above it.
        /// </summary>
        private List<FtdiCommunication.DeviceFileInfo> m_lstSelectedDevRecordItems = new List<FtdiCommunication.DeviceFileInfo>();

        private List<FtdiCommunication.DeviceFileInfo> m_lstDevRecordsSelection = new List<FtdiCommunication.DeviceFileInfo>();

        #endregion

        #region Const

        /// <summary>
        /// The three scale limits are read from application settings once, when the field
        /// initialisers run, so a later change to the settings does not reach an existing page.
        /// </summary>
        private float m_MAXSCALE = Properties.Settings.Default.VisuPressMaxScale;
        private float m_MINSCALE = Properties.Settings.Default.VisuPressMinScale;
        private float m_MINSCALE_DISPLAY = Properties.Settings.Default.VisuPressMinScaleDisplay;
        #endregion

        #region Sensor Variants
        
        /// <summary>
        /// Starting value only: the constructor assigns CurrentSensorInterpolationVariant from
        /// VisuPressApp.SeatMat_CurrentSensorInterpolationVariant.
        /// </summary>
        private MeasuringComponents.SensorInterpolationVariant m_CurrentSensorInterpolationVariant = MeasuringComponents.SensorInterpolationVariant.BestPressureHigh;
        #endregion Sensor Variants
        
        #region PageUnload_WaitFinished
        /// <summary>
        /// Unsignaled at first, so any wait on it blocks until Set is called. Being manual-reset,
        /// it then stays signaled for every waiter until Reset.
        /// </summary>
        private ManualResetEvent SignalEvent_PageUnloadingFinished = new ManualResetEvent(false);
        #endregion PageUnload_WaitFinished

        #region FPS

        /// <summary>
        /// Ten FPS counters: one read counter per device, then one visualisation counter and one
        /// data counter for each device and side.
        /// </summary>
        private Helpers.CalculateFPS m_FPSDevice0Read = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1Read = new Helpers.CalculateFPS();

        private Helpers.CalculateFPS m_FPSDevice0LeftViz = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice0RightViz = new Helpers.CalculateFPS();

        private Helpers.CalculateFPS m_FPSDevice1LeftViz = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1RightViz = new Helpers.CalculateFPS();

        private Helpers.CalculateFPS m_FPSDevice0LeftData = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice0RightData = new Helpers.CalculateFPS();

        private Helpers.CalculateFPS m_FPSDevice1LeftData = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSDevice1RightData = new Helpers.CalculateFPS();

        #endregion

        #region Direct2D Controls Idle Refresh Timer fo smooth animation when idle

        /// <summary>
        /// The constructor calls Init_Direct2DCtrls_IdleRefreshTimer first thing. A DispatcherTimer
        /// raises Tick on the dispatcher of the thread that created it.
        /// </summary>
        DispatcherTimer Direct2DCtrls_IdleRefreshTimer = new DispatcherTimer();

        /// <summary>
        /// 100 ms between idle refreshes, so at most ten idle redraws per second.
        /// </summary>
        TimeSpan Direct2DCtrls_IdleRefreshTimerInterval = TimeSpan.FromMilliseconds(100);

        #endregion Direct2D Controls Idle Refresh Timer fo smooth animation when idle

        #region RenderingTimestampList

        private object AsyncLockCheckRenderRate = new object();

        private object AsyncLockCheckMustRender = new object();

        /// <summary>
        /// Both rate fields are overwritten in the constructor, so these initial values of -1 and
        /// 500 never reach rendering.
        /// </summary>
        protected int MaxRenderRateInMs = -1;

        protected int MinRenderRateInMs = 500;

        /// <summary>
        /// Two outer slots, one per device index, whose inner arrays stay null until they are
        /// assigned.
        /// </summary>
        private float[][] LiveCopValuesRaw = new float[2][];


        #endregion RenderingTimestampList

        #region AsyncLockRenderingVisualizer
        private object AsyncLockRenderingVisualizer = new object();

        #endregion AsyncLockRenderingVisualizer

        #region Benchmarks

        /// <summary>
        /// The string given here is the name this benchmark carries.
        /// </summary>
        private Helpers.Benchmark ProcessRecordData = new Helpers.Benchmark("ProcessRecordData");

        #endregion Benchmark

        #region DataProcessing BesideTheWine Events
        /// <summary>
        /// Handler for OnEndRecordTransferData which extract the description from record header
        /// to be able to load saved cutting frames and sensor markers
        /// </summary>
        private string m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
        #endregion

        #region Visualisation

        /// <summary>
        /// Absolute GridLength of 300 device-independent pixels, not a star or auto size.
        /// </summary>
        private GridLength m_VizBitmapHeight = new GridLength(300);

        /// <summary>
        /// The mode, play mode and calibration flag all start at None.
        /// </summary>
        private VisualizationMode m_CurrentVisualizationMode = VisualizationMode.None;
        #endregion

        #region Buttons Live & Record View Mode

        private PlayMode currentPlayMode = PlayMode.None;

        private CalibrationFlag currentCalibrationFlag = CalibrationFlag.None;

        #region Async Start

        private object AsyncCmdBarBtnLock = new object();

        /// <summary>
        /// Starts true and is guarded by AsyncCmdBarBtnLock.
        /// </summary>
        private bool IsAsyncCmdBarBtnClickFinished = true;

        #endregion

        #region HeatMap Button Tooltip Text

        /// <summary>
        /// Both tooltip texts are read from the resource class once, when the page is created, so
        /// they hold the culture that was current then until they are reassigned.
        /// </summary>
        private string m_strLiveViewButtonToolTipText = Properties.SeatMatMeasurementPage.LiveViewButtonToolTip_Content;

        private string m_strHistoryViewButtonToolTipText = Properties.SeatMatMeasurementPage.HistoryViewButtonToolTip_Content;
        #endregion
        #endregion

        #region Download Queue Handling

        /// <summary>
        /// The success states and the handle states are two independent lists, so code that keeps
        /// entries paired by index must add to and remove from both together.
        /// </summary>
        private List<DownloadFinishedState> DownloadingRecordsSuccessStates = new List<DownloadFinishedState>();

        private List<DownloadHandleState> DownloadingRecordsHandleStates = new List<DownloadHandleState>();

        #endregion

        #region SensorValueOnMousePoint

        /// <summary>
        /// Monitor object for the sensor-value-under-mouse handling. The element kind starts at
        /// None and the colour at white.
        /// </summary>
        private object AsyncLockSensorValueOnMousePoint = new object();

        private MouseOverDisplayElement m_MouseOnDisplayElement = MouseOverDisplayElement.None;

        private Color m_SensorValueDisplayColor = Colors.White;

        #endregion

        #region ColorMapAndValueHintBlendRectangle

        /// <summary>
        /// The storyboards come in In/Out pairs, one pair for the heat map and one per device side.
        /// Each is created empty, and InitializeColorHintAnimation in the constructor runs after
        /// InitializeComponent.
        /// </summary>
        Storyboard HeatMapColorHintBlendIn = new Storyboard();

        Storyboard HeatMapColorHintBlendOut = new Storyboard();

        Storyboard Device0ColorHintBlendIn = new Storyboard();

        Storyboard Device0ColorHintBlendOut = new Storyboard();

        Storyboard RightDevice0ColorHintBlendIn = new Storyboard();

        Storyboard RightDevice0ColorHintBlendOut = new Storyboard();


        Storyboard LeftDevice1ColorHintBlendIn = new Storyboard();

        Storyboard LeftDevice1ColorHintBlendOut = new Storyboard();

        Storyboard RightDevice1ColorHintBlendIn = new Storyboard();

        Storyboard RightDevice1ColorHintBlendOut = new Storyboard();

        #endregion
        #region RemarkList
        /// <summary>
        /// An auto-property with an initialiser, so the collection exists before the constructor
        /// body runs.
        /// </summary>
        Helpers.MTObservableCollection<Talmevio.AppConstructionKit.AppControls.RemarkItem> m_RemarkList { get; set; } = new Helpers.MTObservableCollection<Talmevio.AppConstructionKit.AppControls.RemarkItem>();

        /// <summary>
        /// A placeholder remark item built from two empty strings, so the active remark is never
        /// null at start.
        /// </summary>
        Talmevio.AppConstructionKit.AppControls.RemarkItem m_ActiveRemarkItem = new Talmevio.AppConstructionKit.AppControls.RemarkItem("", "");

        /// <summary>
        /// Limits of 5 lines and 350 characters for a marker remark.
        /// </summary>
        private int MarkeLineLimit = 5;

        private int MarkerCharacterLimit = 350;

        /// <summary>
        /// Private monitor objects for cleaning and resorting the remark list, and for opening a
        /// remark item.
        /// </summary>
        private object m_CleanAndResortLock = new object();

        private object LockOpenRemarkItem = new object();

        Storyboard OpenRemarkItemStoryboard = new Storyboard();
        Storyboard CloseRemarkItemStoryboard = new Storyboard();
        #endregion
        #region UI PROPERTIES

        #region VisibilityOfElements
        /// <summary>
        /// All four page-level visibility fields start Collapsed, which removes the element from
        /// layout rather than just hiding it.
        /// </summary>
        private Visibility m_VizInfoGrid_Visibility = Visibility.Collapsed;

        private Visibility m_LiveControlVisibility = Visibility.Collapsed;

        private Visibility m_VisualizationPage_Visibility = Visibility.Collapsed;

        private Visibility m_StartViewPage_Visibility = Visibility.Collapsed;
        #endregion VisibilityOfElements

        #region StatusBar

        #region ViewMode

        /// <summary>
        /// All view-mode and play-mode flags start Collapsed, so no status flag shows until other
        /// code sets one.
        /// </summary>
        private Visibility m_ViewModeFlag_Live_Visibility = Visibility.Collapsed;

        private Visibility m_ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed;

        /// <summary>
        /// Captured from resources at construction, like the other tooltip texts.
        /// </summary>
        private string m_ViewModeFlag_LiveDisturbed_TooltipText = Properties.SeatMatMeasurementPage.ViewModeFlag_LiveDisturbedToolTip_Content;

        private Visibility m_ViewModeFlag_Play_Visibility = Visibility.Collapsed;

        private Visibility m_ViewModeFlag_Record_Visibility = Visibility.Collapsed;

        private Visibility m_PlayModeFlag_Pause_Visibility = Visibility.Collapsed;

        private Visibility m_PlayModeFlag_Play_Visibility = Visibility.Collapsed;

        #endregion

        #region Calibration

        /// <summary>
        /// The four calibration flags start Collapsed, so no calibration state shows at first.
        /// </summary>
        private Visibility m_CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;

        private Visibility m_CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;

        private Visibility m_CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;

        private Visibility m_CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;

        #endregion

        #region RSSI
        /// <summary>
        /// Collapsed, not Hidden, so the indicator also gives up its layout space.
        /// </summary>
        private Visibility m_RSSIFlag_Visibility = Visibility.Collapsed; //HIDDEN

        #endregion RSSI

        #region SOCI

        private Visibility m_SOCIFlag_Visibility = Visibility.Collapsed; //HIDDEN
        #endregion

        #region Labels
        /// <summary>
        /// Patient and device-set label texts start empty. The pressure unit starts at the N/cm²
        /// resource text.
        /// </summary>
        private string m_PatientLabelText = "";

        private string m_DeviceSetLabelText = "";

        private string m_PressureUnitText = Properties.SeatMatMeasurementPage.PressureUnitText_NCM2;
        #endregion Labels

        #region SignalQuality

        /// <summary>
        /// Warn, alarm and normal colours for the signal-quality indicators. NormalColorToolTip is
        /// a separate field so tooltips can be coloured apart from the indicator.
        /// </summary>
        protected Color WarnColor = Colors.DarkOrange;

        protected Color AlarmColor = Colors.Red;

        protected Color NormalColor = Colors.Black;

        protected Color NormalColorToolTip = Colors.Black;

        /// <summary>
        /// Each indicator keeps a Color and its own SolidColorBrush. They start different, black
        /// for the colour and white for the brush, so code that changes one does not update the
        /// other by itself.
        /// </summary>
        private Color m_RSSI_Color = Colors.Black;

        private SolidColorBrush m_RSSI_ColorBrush = new SolidColorBrush(Colors.White);

        private Color m_SOCI_Color = Colors.Black;

        private SolidColorBrush m_SOCI_ColorBrush = new SolidColorBrush(Colors.White);
        #endregion SignalQuality

        #region RSSI_Indicator
        /// <summary>
        /// Starting icon glyph for the RSSI indicator, shown with a no-information tooltip.
        /// </summary>
        private string m_RSSI_Icon = "\uEB60";

        private string m_RSSI_IconTooltip = Properties.SeatMatMeasurementPage.NoInformationAvailable;
        #endregion RSSI_Indicator

        #region SOCI_Indicator

        /// <summary>
        /// Indexes the SOCI_ICONS array at position 11 while field initialisers run. That array
        /// must have at least twelve entries, or constructing the page throws
        /// IndexOutOfRangeException.
        /// </summary>
        private string m_SOCI_Icon = SOCI_ICONS[11];

        private string m_SOCI_IconTooltip = Properties.SeatMatMeasurementPage.NoInformationAvailable;
        #endregion

        #region FrequencyMeasurement
        /// <summary>
        /// A separate warn colour for the frequency display, with the same value as WarnColor.
        /// </summary>
        protected Color FreqWarnColor = System.Windows.Media.Colors.DarkOrange;

        private Visibility m_MeasureFreq_Visibility = Visibility.Collapsed;

        private Color m_MeasureFreq_Color = Colors.Black;

        private SolidColorBrush m_MeasureFreq_ColorBrush = new SolidColorBrush(Colors.White);

        /// <summary>
        /// "? Hz" is the text shown before any frequency has been measured.
        /// </summary>
        private string m_MeasureFreq_Text = "? Hz";

        private string m_MeasureFreq_Tooltip = Properties.SeatMatMeasurementPage.NoInformationAvailable;
        #endregion LoadTimeMeasurement
        #endregion StatusBar

        #region StatisticSettings

        #region StatisticScaleColorSettings

        /// <summary>
        /// Starts empty. The constructor calls InitializeScaleColorSettingButtons after
        /// InitializeComponent.
        /// </summary>
        private List<Button> m_lstScaleColorSettingButtons = new List<Button>();
        #endregion
        #endregion StatisticSettings

        #region LiveCover
        /// <summary>
        /// The live button starts enabled, and the interpolation switch visibility comes from
        /// application settings.
        /// </summary>
        private bool m_bLiveCopButtonIsEnabled = true;

        private object AsyncLockMasspointHandling = new object();

        private bool m_bShowInterpolationSwitch = Properties.Settings.Default.ShowInterpolationSwitch;

        /// <summary>
        /// Starts at 10.
        /// </summary>
        private int m_nSupport = 10;

        #endregion LiveCover

        #region CuttingChartMarkersAndLines
        /// <summary>
        /// Each marker family, here and below, keeps separate point and area dictionaries for the
        /// main chart and the preview chart, all keyed by string. Dictionary.Add throws on a
        /// duplicate key, while the indexer replaces the existing entry.
        /// </summary>
        Dictionary<string, MarkerPoint> m_dictCuttingChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictCuttingChartMarkerAreas = new Dictionary<string, MarkerArea>();

        Dictionary<string, MarkerPoint> m_dictCuttingPreviewChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictCuttingPreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region CuttingMarkerPos
        /// <summary>
        /// -1 in both cutting positions marks that no start or end frame has been set, since 0 is a
        /// valid frame index.
        /// </summary>
        int m_nCuttingStartFrame = -1;

        int m_nCuttingEndFrame = -1;

        #endregion

        #region FileDownloadQueueProcessing

        /// <summary>
        /// The file queue, the completion event and the queue lock belong together. The event
        /// starts unsignaled, so a wait on it blocks until a download-and-save sets it.
        /// </summary>
        private List<FtdiCommunication.DeviceFileInfo> m_lstDownloadFiles = new List<FtdiCommunication.DeviceFileInfo>();

        private ManualResetEvent SignalEvent_DownloadAndSaveRecordFinished = new ManualResetEvent(false);

        private object AsyncDownloadQueueLock = new object();

        #endregion FileDownloadQueueProcessing

        #region IMU ZAccOffsetPerDevice
        /// <summary>
        /// Two entries, one per device index 0 and 1, both starting Collapsed.
        /// </summary>
        protected Visibility[] m_IMUVisibility = new Visibility[]
        {
            Visibility.Collapsed,
            Visibility.Collapsed,
        };

        #endregion IMU ZAccOffsetPerDevice

        #region AccAndAcceleration MULTIPLIERS
        /// <summary>
        /// Per-axis factors -1, 1 and -1 for device 0 IMU acceleration.
        /// </summary>
        private Helpers.Space3D.Point3D<float> Device0IMUAccelerationMultipliers = new Helpers.Space3D.Point3D<float>(-1, 1, -1);
        #endregion AccAndAcceleration MULTIPLIERS

        #region LiveMarkerHint
        /// <summary>
        /// The live marker hint starts visible, the marker list starts empty, and the active marker
        /// is a placeholder built from two empty strings.
        /// </summary>
        private bool m_bIsLiveMarkerHintVisible = true;

        private List<Talmevio.AppConstructionKit.AppControls.LiveMarkerItem> m_LiveMarkerList = new List<Talmevio.AppConstructionKit.AppControls.LiveMarkerItem>();

        private Talmevio.AppConstructionKit.AppControls.LiveMarkerItem m_ActiveLiveMarkerItem = new Talmevio.AppConstructionKit.AppControls.LiveMarkerItem("", "");

        Storyboard OpenLiveMarkerItemStoryboard = new Storyboard();
        Storyboard CloseLiveMarkerItemStoryboard = new Storyboard();
        #endregion
        #region GlobalMarkersLinesAndAreas
        Dictionary<string, MarkerPoint> m_dictMaxChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictMaxChartMarkerAreas = new Dictionary<string, MarkerArea>();

        Dictionary<string, MarkerPoint> m_dictMaxPreviewChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictMaxPreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region LiveChartMarkersAndLines
        Dictionary<string, MarkerPoint> m_dictLiveChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictLiveChartMarkerAreas = new Dictionary<string, MarkerArea>();

        Dictionary<string, MarkerPoint> m_dictLivePreviewChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictLivePreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region AnalysisChartMarkersAndLines
        Dictionary<string, MarkerPoint> m_dictAnalysisChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictAnalysisChartMarkerAreas = new Dictionary<string, MarkerArea>();

        Dictionary<string, MarkerPoint> m_dictAnalysisPreviewChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictAnalysisPreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region ReferenceChartMarkersAndLines
        Dictionary<string, MarkerPoint> m_dictReferenceChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictReferenceChartMarkerAreas = new Dictionary<string, MarkerArea>();

        Dictionary<string, MarkerPoint> m_dictReferencePreviewChartMarkers = new Dictionary<string, MarkerPoint>();

        Dictionary<string, MarkerArea> m_dictReferencePreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        /// <summary>
        /// Public getters with private setters, so bindings against the page can read these
        /// collections while only this class can replace them. Adding or removing items raises
        /// change notifications.
        /// </summary>
        public ObservableCollection<Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem> CompareListA { get; private set; } = new ObservableCollection<Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem>();
        public ObservableCollection<Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem> CompareListB { get; private set; } = new ObservableCollection<Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem>();
        public ObservableCollection<Talmevio.AppConstructionKit.AppControls.CompareModel> CompareMarkerPairs { get; private set; } = new ObservableCollection<Talmevio.AppConstructionKit.AppControls.CompareModel>();
        #endregion

        #region FlagMarkerHandling
        /// <summary>
        /// Flag markers grouped under an int key, each key holding its own list.
        /// </summary>
        Dictionary<int, List<Talmevio.AppConstructionKit.AppControls.FlagMarker>> m_dictFlagMarker = new Dictionary<int, List<Talmevio.AppConstructionKit.AppControls.FlagMarker>>();
        #endregion

        #region ExportRecData
        private object ExportRecLock = new object();
        #endregion ExportRecData

        #region RecordLengthUsedInRecordTimeSliders   

        /// <summary>
        /// Public DoubleCollection holding the tick positions of the record time slider.
        /// </summary>
        public DoubleCollection RecordTimeSliderTickCollection = new DoubleCollection();

        /// <summary>
        /// Adds one minute to the configured maximum record time; for example a setting of 30 gives
        /// 31 minutes.
        /// </summary>
        double m_RecordTimeInMinutes = Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes + 1; //DEFAULT_RECORD_TIME_IN_MINUTES WITH ONE PLUS MINUTES BONUS

        #endregion RecordLengthUsedInRecordTimeSliders   

        #region CurrentTimeHandling

        /// <summary>
        /// The record timer is not started here. The elapsed record time starts at zero.
        /// </summary>
        DispatcherTimer CurrentRecordTimer = new DispatcherTimer();

        TimeSpan m_CurrentRecordTime = TimeSpan.FromMinutes(0);

        #endregion CurrentTimeHandling


        #region ScanRateUsedInScanRateSlider   

        public DoubleCollection ScanRateSliderTickCollection = new DoubleCollection();

        /// <summary>
        /// The scan rate slider starts at the configured scan frequency in hertz.
        /// </summary>
        double m_ScanRateInHz = Properties.Settings.Default.DefinedScanFrequencyInHz;

        #endregion ScanRateUsedInScanRateSlider   

        #region StatsExportCsv & Images

        private object ExportCsvLock = new object();

        /// <summary>
        /// Four progress slots, one per parallel export worker, each starting at 0.
        /// </summary>
        private int[] m_arrPercFinished_Parallel = new int[4];

        #endregion

        #region Recording
        private Brush m_RecordDataButtonColorBrush = new SolidColorBrush(Colors.DarkRed);
        #endregion Recording
        #region CmdBarAnimation

        /// <summary>
        /// Empty storyboards, filled by InitializeCmdBarAnimation after InitializeComponent.
        /// </summary>
        Storyboard OpenCmdBar = new Storyboard();
        Storyboard CloseCmdBar = new Storyboard();
        #endregion CmdBarAnimation
        #region InterpretationSwitch
        /// <summary>
        /// Starts as a default configuration with a localised label, so code reading the current
        /// set config finds an object, not null, before any device set is connected.
        /// </summary>
        private DeviceSetConfigContainer m_CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer() {
            IsDefaultConfig = true,
            Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text,
        };
        #endregion InterpretationSwitch

        #region Calibration

        /// <summary>
        /// -1 means no tare pressure has been set yet.
        /// </summary>
        public int TaraPressureForSensor = -1;

        /// <summary>
        /// Index of the last calibration step, here 4. The step buttons and the enabled and
        /// finished lists start empty, so any code indexing them by step needs them filled first.
        /// </summary>
        private int m_LastCalibrationStep = 4;

        private Visibility calibrationWizardVisibility = Visibility.Collapsed;

        /// <summary>
        /// The calibration state starts at Nothing, and the wizard starts Collapsed.
        /// </summary>
        private PressureCalibrationState m_eCalibrationState = PressureCalibrationState.Nothing;

        private List<TextBlock> m_NavStepButtons = new List<TextBlock>();

        private List<bool> m_StepEnabled = new List<bool>();

        private List<bool> m_StepFinished = new List<bool>();
        #endregion Calibration

        #region FileLoading

        /// <summary>
        /// filename of the currently loaded
        /// </summary>
        private string m_CurrentLoadedFilename = "";

        private Visibility m_FileDescriptionVisibility = Visibility.Collapsed;

        /// <summary>
        /// Backup copy of the record description, starting empty.
        /// </summary>
        string CurrentLoadedRecordDescription_BACKUP = "";

        /// <summary>
        /// INFO: Description is part of the record header, the Oberserver Name
        /// </summary>
        string m_CurrentLoadedRecordDescription = "";

        /// <summary>
        /// The backup scale values are read from the same settings as m_MAXSCALE and m_MINSCALE, so
        /// at construction the backups equal the current limits.
        /// </summary>
        float MAXSCALE_BACKUP = Properties.Settings.Default.VisuPressMaxScale;

        float MINSCALE_BACKUP = Properties.Settings.Default.VisuPressMinScale;

        #endregion FileLoading

        #region Playing
        
        /// <summary>
        /// Play time starts at zero, and the flag starts true so statistics are recalculated.
        /// </summary>
        private TimeSpan m_CurrentPlayTime = TimeSpan.FromMilliseconds(0);

        private bool m_ReCalculateStatistic = true;

        /// <summary>
        /// PlayRecordData Thread will wait on this event
        /// NOTE: NOT WAITING -> IN STOP STATE, OTHERWISE -> IN PLAY/PAUSE STATE
        /// ManualResetEvent since we need to signal the playing thre
        /// </summary>
        public ManualResetEvent SignalEvent_ShallPlayingData = new ManualResetEvent(false);
        
        //HANDLE FILE IN PARALLEL
        private TimeSpan m_MainTimeKey = TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// DateTime.MinValue marks that no frame has been played yet.
        /// </summary>
        private DateTime m_RecentPlayedTime = DateTime.MinValue;

        /// <summary>
        /// Play speed step 1 of 5 steps, shown with a 90-degree icon angle and a light grey brush.
        /// The constructor then replaces the brush with the Application_SekundaerDunkel resource.
        /// </summary>
        private short m_uiPlaySpeedFactorStep = 1;

        private short m_uiPlaySpeedFactorStepCount = 5;

        private string m_strPlaySpeedIconText = "\uEA79";

        private double m_dblPlaySpeedAngle = 90d;

        private SolidColorBrush m_PlaySpeedButtonColor = new SolidColorBrush(Colors.LightGray);

        #endregion Playing
        #region GetNextFrame

        /// <summary>
        /// NextTimeKey
        /// </summary>
        private TimeSpan m_NextTimeKey = TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// NextFrameIndex
        /// </summary>
        private volatile int m_nNextFrameIndex = 1;

        /// <summary>
        /// Lock for checking the play sync rate.
        /// </summary>
        private object AsyncLockCheckPlaySyncRate = new object();

        /// <summary>
        /// Seeded with Environment.TickCount at construction, so any first elapsed-time check
        /// measures from page creation. TickCount is a signed millisecond count that wraps around,
        /// so an elapsed value should be taken as a difference of two readings.
        /// </summary>
        private volatile int RecentTime_PlaySyncRateRateLimiter = Environment.TickCount;

        /// <summary>
        /// Lock for choosing the next frame, which reads and writes the next-frame index and time
        /// key.
        /// </summary>
        private object AsyncLockChooseNextFrame = new object();

        #endregion GetNextFrame

        #region ViewModeAndElementsToHandle

        /// <summary>
        /// Play controls and visualisation tools both start Collapsed.
        /// </summary>
        private Visibility m_PlayControlVisibility = Visibility.Collapsed;

        private Visibility m_VisualizationToolsVisibility = Visibility.Collapsed;

        /// <summary>
        /// Item width 605 for reference and analysis chart items.
        /// </summary>
        private int m_ChartItemsSize = 605; //ReferenceAndAnalysisItemWidth
        #endregion StartView

        #region ChooseRecord ASYNC

        /// <summary>
        /// Starts unsignaled, so a wait on it blocks until the choose-record handling sets it.
        /// </summary>
        private ManualResetEvent SignalEvent_ChooseRecordHandlingFinished = new ManualResetEvent(false);
        #endregion ChooseRecord Events

        #region StrWithSizeOfCurrentLoadedRecord

        /// <summary>
        /// Starts empty until a record is loaded.
        /// </summary>
        private string m_strCurrentLoadedRecordFile = "";
        #endregion StrWithSizeOfCurrentLoadedRecord

        #region Loaded Record Information
        /// <summary>
        /// contains the recorded data
        /// </summary>
        private List<MeasuringComponents.RecordInfo> m_recordList = new List<MeasuringComponents.RecordInfo>();


        /// <summary>
        /// Calculates the framerate of the current loaded record
        /// </summary>
        private double m_AvgCalcFrameRate = 33.0;

        #region AsyncReloadAnalysisFrame and ReGenerateCuttingCharts and ReDrawTrendLineCharts
        /// <summary>
        /// Lock for reloading the analysis frame and for regenerating the cutting and trend-line
        /// charts.
        /// </summary>
        private object AsyncLockRefreshVisForAnalyse = new object();
        #endregion AsyncReloadAnalysisFrame and ReGenerateCuttingCharts and ReDrawTrendLineCharts
        #endregion Loaded Record Information

        #region CurrentShownChartSensorIndicators
        /// <summary>
        /// Device 0 values start shown.
        /// </summary>
        private bool m_bShowDevice0Values = true;
        #endregion CurrentShownChartSensorIndicators

        #region GaitProfileChartDimension
        
        /// <summary>
        /// Chart margin of 15 left, 23 top, 70 right and 40 bottom.
        /// </summary>
        private Thickness m_GaitProfileChartMargin = new Thickness(15, 23, 70, 40);
        #endregion GaitProfileChartDimension

        #region LineChartUpperLimit
        /// <summary>
        /// Raw and tared upper limits of the gait profile chart both start at 100.
        /// </summary>
        private float m_MaxValueGaitProfile = 100.0f;

        private float m_MaxTaredValueGaitProfile = 100.0f;
        #endregion LineChartUpperLimit

        #region Device0StatisticCalculation
        /// <summary>
        /// The average list, its lock and the queue length of 300 belong together for the device 0
        /// statistics.
        /// </summary>
        private List<float> lstDevice0AvgValues = new List<float>();

        private object Device0StatsCalcLock = new object();

        public int Device0CueLength = 300;
        #endregion Device0StatisticCalculation

        #region VizViewSingleton
        /// <summary>
        /// GetInstance(1) runs during field initialisation, before the constructor body, so the
        /// constructor can already use VizViewSingleton for its VisualizationCount and to size its
        /// arrays.
        /// </summary>
        private MeasuringComponents.Pressure.MatrixSensor.MatrixVisualizationViewSingleton VizViewSingleton = SeatMatVisualizationView.GetInstance(1);

        /// <summary>
        /// Colour ramp size of 462 wide by 48 high.
        /// </summary>
        public uint ColorRampHeight = 48;

        public uint ColorRampWidth = 462;
        #endregion VizViewSingleton

        #region BorderColors

        /// <summary>
        /// The five border arrays share one index order: 0 top, 1 right, 2 bottom, 3 left. One side
        /// index therefore picks a matching angle, margin, alignment and origin. For example, index
        /// 1 gives 90 degrees, a right margin of -55, right and centre alignment, and origin (0.5,
        /// 1.0).
        /// </summary>
        private double[] _winkel = new double[4]
        {
            0.0, //TOP
            90.0, //RIGHT
            0.0, //BOTTOM
            270.0, //LEFT
        };

        /// <summary>
        /// Negative margins place each label outside its border, by 20 on top, 55 on the right, 25
        /// at the bottom and 70 on the left.
        /// </summary>
        private Thickness[] _margin = new Thickness[4]
        {
            new Thickness(0, -20, 0, 0), //TOP
            new Thickness(0, 0, -55, 0), //RIGHT
            new Thickness(0, 0, 0, -25), //BOTTOM
            new Thickness(-70, 0, 0, 0), //LEFT
        };

        private HorizontalAlignment[] _hAlign = new HorizontalAlignment[4]
        {
            HorizontalAlignment.Center, //TOP
            HorizontalAlignment.Right, //RIGHT
            HorizontalAlignment.Center, //BOTTOM
            HorizontalAlignment.Left, //LEFT
        };
            
        private VerticalAlignment[] _vAlign = new VerticalAlignment[4]
        {
            VerticalAlignment.Top, //TOP
            VerticalAlignment.Center, //RIGHT
            VerticalAlignment.Bottom, //BOTTOM
            VerticalAlignment.Center, //LEFT
        };

        /// <summary>
        /// Relative origins in the 0..1 range, where (0.5, 0.5) would be the centre of the element.
        /// </summary>
        private Point[] _origins = new Point[4]
        {
            new Point(1.0, 0.5), //TOP
            new Point(0.5, 1.0), //RIGHT
            new Point(0.0, 0.5), //BOTTOM
            new Point(0.5, 0.0), //LEFT
        };

        #endregion BorderColors

        /// <summary>
        /// Maps values into the range 0 to ColorUtil.MaxColor.
        /// </summary>
        public Helpers.Scaler ValueScaler = new Helpers.Scaler(0, Helpers.ColorUtil.MaxColor);

        #region Contour_ScaleSettings

        private bool m_bMaxValueIsValid = true;

        /// <summary>
        /// The displayed string "50" matches the float value 50 below it, and the minimum string
        /// "0" starts in the same valid state.
        /// </summary>
        private string m_DisplayedMaxNmScaleValue = "50";

        private float m_MaxNmScale = 50;
        #endregion Contour_ScaleSettings

        #region Contour_ScaleSettings

        private bool m_bMinValueIsValid = true;

        private string m_DisplayedMinNmScaleValue = "0";
        #endregion Contour_ScaleSettings
        #endregion

        public Measurement()
        {
            // The idle timer is set up before any other state, and before InitializeComponent.
            Init_Direct2DCtrls_IdleRefreshTimer();

            MaxMasspointsOnVisualizerDefinedByTime = Properties.Settings.Default.MaxMasspointsOnVisualizerDefinedByTime;
            CurrentSensorInterpolationVariant = VisuPressApp.SeatMat_CurrentSensorInterpolationVariant;
            DoOutputBenchmarkResults = Properties.Settings.Default.DoOutputBenchmarkResults;

            // Converts frames per second into milliseconds per frame with integer division. A
            // setting of 40 gives 25 ms, 30 gives 33 ms, and 0 skips the division and falls back
            // to 25 ms.
            MaxRenderRateInMs = Properties.Settings.Default.MaxRenderRateFPS != 0
                ? 1000 / Properties.Settings.Default.MaxRenderRateFPS
                : 25;
            // The same conversion for the lower bound: 2 FPS gives 500 ms, and 0 falls back to 500
            // ms.
            MinRenderRateInMs = Properties.Settings.Default.MinRenderRateFPS != 0
                ? 1000 / Properties.Settings.Default.MinRenderRateFPS
                : 500;

            #region Statistic arrays
            // Each statistic group gets average, area, area in cm², maximum and minimum arrays.
            // Maximums start at -1 and minimums at float.MaxValue, below and above any
            // non-negative pressure.
            m_CurrentAvgPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(0f);
            m_CurrentAvgPressureArea = VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            m_CurrentAvgPressureAreaCM2 = VizViewSingleton.ResetArrayForAllVisualizations<double>(0d);
            m_CurrentMaxPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(-1f);
            m_CurrentMinPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);

            // The comparison arrays use the same start values as the current arrays, so both sides
            // start from the same state.
            m_ComparisionCurrentAvgPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(0f);
            m_ComparisionCurrentAvgPressureArea = VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            m_ComparisionCurrentAvgPressureAreaCM2 = VizViewSingleton.ResetArrayForAllVisualizations<double>(0d);
            m_ComparisionCurrentMaxPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(-1f);
            m_ComparisionCurrentMinPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);

            m_ComparisionOverallAvgPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(0f);
            m_ComparisionOverallAvgPressureArea = VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            m_ComparisionOverallAvgPressureAreaCM2 = VizViewSingleton.ResetArrayForAllVisualizations<double>(0d);
            m_ComparisionOverallMaxPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(-1f);
            m_ComparisionOverallMinPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);

            // Overall statistics are kept twice, for raw values and for tared values, with the
            // same start values.
            m_RawOverallAvgPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(0f);
            m_RawOverallAvgPressureArea = VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            m_RawOverallAvgPressureAreaCM2 = VizViewSingleton.ResetArrayForAllVisualizations<double>(0d);
            m_RawOverallMaxPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(-1f);
            m_RawOverallMinPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);

            m_TaredOverallAvgPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(0f);
            m_TaredOverallAvgPressureArea = VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            m_TaredOverallAvgPressureAreaCM2 = VizViewSingleton.ResetArrayForAllVisualizations<double>(0d);
            m_TaredOverallMaxPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(-1f);
            m_TaredOverallMinPressure = VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);
            #endregion Statistic arrays

            #region IMU data and device visibility per connection
            // One IMU data record and one visibility array per connection. The outer visibility
            // array is created with null entries and filled in the loop below.
            m_lstCurrentIMUData = new List<FtdiCommunication.MatrixSensor.IMU.MatrixIMUData>();
            m_VisDevVisibility = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<Visibility[]>(null);

            uint connectionCount = ConnectionManager.Connection.Clients.ConnectionCount;
            // Unsigned integer division, so any remainder is dropped: 4 visualisations over 2
            // connections gives 2 each, and 5 over 2 also gives 2. A connection count of 0 would
            // throw DivideByZeroException here.
            int visualizationsPerConnection = (int)(VizViewSingleton.VisualizationCount / connectionCount);
            for (int device = 0; device < connectionCount; device++) {
                m_lstCurrentIMUData.Add(new FtdiCommunication.MatrixSensor.IMU.MatrixIMUData());
                // Every visualisation of every connection starts Visible.
                m_VisDevVisibility[device] = Helpers.ArrayHelper.CreateAndInitArray<Visibility>(visualizationsPerConnection, Visibility.Visible);
            }
            #endregion IMU data and device visibility per connection

            #region Rendering and record stream state
            // Sensor caches and image buffers start as null per visualisation. Rendering flags
            // start false, and the maximum masspoint count starts at 30 per visualisation.
            CachedLastSensorValues = VizViewSingleton.ResetArrayForAllVisualizations<float[]>(null);
            VisImageBuffer = VizViewSingleton.ResetArrayForAllVisualizations<byte[]>(null);
            RenderingSensor = VizViewSingleton.ResetArrayForAllVisualizations<bool>(false);
            MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations<int>(30);
            // Frame read counters and the stream end and result flags are sized per connection.
            // Dropped and played frame counters are sized per visualisation.
            m_arrReadCountRecordDataFramesSensor = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<long>(0L);
            DroppedFrames = VizViewSingleton.ResetArrayForAllVisualizations<long>(0L);
            PlayedFrames = VizViewSingleton.ResetArrayForAllVisualizations<long>(0L);
            RecordTimestampHexStringForLiveMarker = null;
            StreamRecordEnded = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);
            StreamRecordFinishResult = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);
            // Every connection starts with the N/cm² unit text.
            PressureUnitTextDevice = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<string>(Properties.SeatMatMeasurementPage.PressureUnitText_NCM2);
            #endregion Rendering and record stream state

            // Runs before InitializeComponent, so the RSSI and SOCI display state is already set
            // when bindings first read it.
            SOCIInitRssiAndSociDisplay();

            // DataContext is set to the page before the XAML loads, so bindings created by
            // InitializeComponent resolve against the page from the start.
            DataContext = this;
            InitializeComponent();

            InitializeCmdBarAnimation();
            InitializeColorHintAnimation();

            // Resource lookups come after InitializeComponent, when the page resources are
            // available. FindResource throws if the key is missing, and the cast throws if the
            // resource is not a SolidColorBrush.
            m_InitialStatisticBrush = (SolidColorBrush)FindResource("CardTextColor");
            PlaySpeedButtonColor = (SolidColorBrush)FindResource("Application_SekundaerDunkel");

            // Runs after animations and resources exist, so the reset can use the loaded elements
            // and resource brushes.
            ResetPage(false, false);
            InitializeScaleColorSettingButtons();

            // When the command bar starts open, the label opacity and heights are set to their
            // opened values. The (double) cast requires those resources to be stored as doubles.
            if (IsOpen) {
                MoreButtonLabel.Opacity = 1;
                MoreButtonOptionGrid.Height = (double)FindResource("CmdBarOptionHeightOpened");
                SplitViewPane.Height = (double)FindResource("CmdBarHeightOpened");
            }
        }
    }
}

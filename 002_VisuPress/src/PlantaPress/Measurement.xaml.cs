/*
 * Holds the state and construction logic of a WPF measurement page that shows pressure-matrix data
 * for a left and a right side, with fields for live view, recording, playback, cutting, markers,
 * calibration and statistics. Most fields are seeded from application settings or localized
 * resource classes. Lock objects, ManualResetEvent fields and a named EventWaitHandle coordinate
 * work that runs on more than one thread. The constructor reads render, interpolation and
 * benchmark settings. It sizes every per-visualization array through the shared visualization
 * singleton and every per-connection array through ConnectionManager.Connection.Clients. Only
 * after that does it bind the page to itself, build the XAML tree, set up animations and
 * resources, and reset the page, so these steps must stay in this order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input.StylusPointer;
using Talmevio.AppConstructionKit.AppControls;
using System.Windows.Media.Animation;
using VisuPress.Properties;
using Talmevio.AppConstructionKit.AppPage;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using Direct2D.Controls.Charts;
using System.Threading.Tasks;
using Helpers;
using System.IO;
using MeasuringComponents;
using Talmevio.AppConstructionKit;
using Helpers.Space3D;
using System.Drawing;
using Point = System.Windows.Point;
using Pen = System.Windows.Media.Pen;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Size = System.Windows.Size;
using Rectangle = System.Windows.Shapes.Rectangle;
using Microsoft.Win32;
using System.Diagnostics;
using FtdiCommunication;
using WebAPIClientCommunication;
using VisuPressPlugins;
using System.Runtime.CompilerServices;
using Process = System.Diagnostics.Process;
using FtdiCommunication.MatrixSensor.IMU;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase,
        ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Private Attributes

        /// <summary>
        /// Visibility switches for the live-values tab and the percent-difference statistic values;
        /// both start enabled.
        /// </summary>
        private bool m_bShowTabLiveValues = true;
        private bool m_bShowDifferencePercentStatisticValues = true; 
        
        //  Enables to turn of the Stretching of the different columns (Normal = MinWidth = Current width || Stretched = MinWidth = Data content width / Current width = MaxWidth (May be unlimited)
        private double LabelColumnWidthLimitForShorterLabels = 100d;

        #region Graphs

        /// <summary>
        /// Current color-scale bounds, read once from user settings when the page object is built.
        /// MAXSCALE_BACKUP and MINSCALE_BACKUP read the same two settings, so both pairs start
        /// equal.
        /// </summary>
        private float m_MAXSCALE = Properties.Settings.Default.VisuPressMaxScale;
        private float m_MINSCALE = Properties.Settings.Default.VisuPressMinScale;
        /// <summary>
        /// The display minimum is its own setting and is not derived from the scale minimum here.
        /// </summary>
        private float m_MINSCALE_DISPLAY = Properties.Settings.Default.VisuPressMinScaleDisplay;

        /// <summary>
        /// if no interpolation algorithm is selected, this variant is used
        /// </summary>
        private SensorInterpolationVariant m_CurrentSensorInterpolationVariant = SensorInterpolationVariant.Unknown;

        #endregion

        /// <summary>
        /// Starts unsignaled. A ManualResetEvent stays signaled after Set until Reset is called, so
        /// every thread waiting on it is released together.
        /// </summary>
        private ManualResetEvent SignalEvent_PageUnloadingFinished = new ManualResetEvent(false);

        #region FPS

        /// <summary>
        /// Frame-rate counters kept per side: the read, visualization and data stages each have a
        /// left and a right instance, six in all.
        /// </summary>
        private Helpers.CalculateFPS m_FPSLeftRead = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSRightRead = new Helpers.CalculateFPS();

        private Helpers.CalculateFPS m_FPSLeftViz = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSRightViz = new Helpers.CalculateFPS();

        private Helpers.CalculateFPS m_FPSLeftData = new Helpers.CalculateFPS();
        private Helpers.CalculateFPS m_FPSRightData = new Helpers.CalculateFPS();

        #endregion

        #region RenderIdleTimer

        // Timer for detecting inactive periods in rendering
        private DispatcherTimer Direct2DCtrls_IdleRefreshTimer = new DispatcherTimer();
        /// <summary>
        /// Interval for the idle refresh timer declared above; Init_Direct2DCtrls_IdleRefreshTimer
        /// is the first call in the constructor, and by then this initializer has already run.
        /// </summary>
        private TimeSpan Direct2DCtrls_IdleRefreshTimerInterval = TimeSpan.FromMilliseconds(100);

        #endregion

        #region LiveVisualization

        // Synchronisation primitive for thread save rendering check
        private object AsyncLockCheckRenderRate = new object();
        /// <summary>
        /// A separate lock from AsyncLockCheckRenderRate, so code holding one of them does not wait
        /// on code holding the other.
        /// </summary>
        private object AsyncLockCheckMustRender = new object();

        /// <summary>
        /// Default 25 --> 25 milliseconds, 40 FPS
        /// </summary>
        protected int MaxRenderRateInMs = -1;

        /// <summary>
        /// Default 500 --> 500 milliseconds, 2 FPS
        /// </summary>
        protected int MinRenderRateInMs = 500;

        /// <summary>
        /// Two slots, one per side, both null until values are assigned, so any read before live
        /// data arrives sees null.
        /// </summary>
        private float[][] LiveCopValuesRaw = new float[][] { null, null };

        // Synchronisation primitive to secure thread save trigger of rendering
        private object AsyncLockRenderingVisualizer = new object();

        #endregion

        // Benchmark Object for processing time measurement
        private Helpers.Benchmark ProcessRecordData = new Helpers.Benchmark("ProcessRecordData");

        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it work before any
        /// record header has been read.
        /// </summary>
        private string m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";

        #endregion

        /// <summary>
        /// GridLength(300) uses the Pixel unit, so the initial height is a fixed 300
        /// device-independent pixels.
        /// </summary>
        private GridLength m_VizBitmapHeight = new GridLength(300);

        /// <summary>
        /// The visualization, play and calibration modes all start at None.
        /// </summary>
        private VisualizationMode m_CurrentVisualizationMode = VisualizationMode.None;

        PlayMode currentPlayMode = PlayMode.None;

        CalibrationFlag currentCalibrationFlag = CalibrationFlag.None;

        #region Async Bar Buttons

        /// <summary>
        /// Lock object paired with the flag below; the flag starts true, so no command-bar click
        /// counts as in progress when the page is created.
        /// </summary>
        private object AsyncCmdBarBtnLock = new object();
        private bool IsAsyncCmdBarBtnClickFinished = true;

        #endregion

        /// <summary>
        /// Tooltip texts are read once from the PlantaPressMeasurementPage resource class at
        /// construction.
        /// </summary>
        private string m_strLiveViewButtonToolTipText = Properties.PlantaPressMeasurementPage.LiveViewButtonToolTip_Content;
        private string m_strHistoryViewButtonToolTipText = Properties.PlantaPressMeasurementPage.HistoryViewButtonToolTip_Content;

        /// <summary>
        /// Two separate lists for record downloads, one for finished states and one for handle
        /// states; both start empty.
        /// </summary>
        private List<DownloadFinishedState> DownloadingRecordsSuccessStates = new List<DownloadFinishedState>();

        private List<DownloadHandleState> DownloadingRecordsHandleStates = new List<DownloadHandleState>();

        #region Properties

        private object AsyncLockSensorValueOnMousePoint = new object();

        /// <summary>
        /// Starts at None, so no display element counts as under the mouse at first.
        /// </summary>
        private Measurement.MouseOverDisplayElement m_MouseOnDisplayElement = Measurement.MouseOverDisplayElement.None;

        private Color m_SensorValueDisplayColor = Colors.White;

        #endregion

        #region Animations

        /// <summary>
        /// Blend-in and blend-out storyboards for the heat-map hint and each device's color hint
        /// are created empty here; the constructor calls InitializeColorHintAnimation after
        /// InitializeComponent.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard HeatMapColorHintBlendIn = new System.Windows.Media.Animation.Storyboard();
        private System.Windows.Media.Animation.Storyboard HeatMapColorHintBlendOut = new System.Windows.Media.Animation.Storyboard();

        private System.Windows.Media.Animation.Storyboard LeftDeviceColorHintBlendIn = new System.Windows.Media.Animation.Storyboard();
        private System.Windows.Media.Animation.Storyboard LeftDeviceColorHintBlendOut = new System.Windows.Media.Animation.Storyboard();
        private System.Windows.Media.Animation.Storyboard RightDeviceColorHintBlendIn = new System.Windows.Media.Animation.Storyboard();
        private System.Windows.Media.Animation.Storyboard RightDeviceColorHintBlendOut = new System.Windows.Media.Animation.Storyboard();

        #endregion

        #region Marker

        //is used to work with the current mark and save changes to the item in the list
        private Talmevio.AppConstructionKit.AppControls.RemarkItem m_ActiveRemarkItem = new Talmevio.AppConstructionKit.AppControls.RemarkItem("", "");
        /// <summary>
        /// Declared as a private auto-property rather than a plain field; it holds the remark items
        /// and starts as an empty MTObservableCollection.
        /// </summary>
        private MTObservableCollection<Talmevio.AppConstructionKit.AppControls.RemarkItem> m_RemarkList { get; set; } = new MTObservableCollection<Talmevio.AppConstructionKit.AppControls.RemarkItem>();

        /// <summary>
        /// Text limits for markers: 5 lines and 350 characters.
        /// </summary>
        private int MarkeLineLimit = 5;
        private int MarkerCharacterLimit = 350;

        private object m_CleanAndResortLock = new object();

        /// <summary>
        /// sync access between closing animation until completion and directly following opening animation
        /// </summary>
        private object LockOpenRemarkItem = new object();
        /// <summary>
        /// Both storyboards start empty; access to the remark open and close animations is tied to
        /// LockOpenRemarkItem above.
        /// </summary>
        private Storyboard OpenRemarkItemStoryboard = new Storyboard();
        private Storyboard CloseRemarkItemStoryboard = new Storyboard();

        #endregion

        #region RecordInfo

        /// <summary>
        /// All page-level visibility values start Collapsed, so none of these areas show until code
        /// sets them.
        /// </summary>
        private Visibility m_VizInfoGrid_Visibility = Visibility.Collapsed;
        private Visibility m_LiveControlVisibility = Visibility.Collapsed;
        private Visibility m_VisualizationPage_Visibility = Visibility.Collapsed;
        private Visibility m_StartViewPage_Visibility = Visibility.Collapsed;


        /// <summary>
        /// View-mode flags for live, disturbed live, play and record each start hidden; only the
        /// disturbed flag has its own tooltip text.
        /// </summary>
        private Visibility m_ViewModeFlag_Live_Visibility = Visibility.Collapsed;
        private Visibility m_ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed;
        private string m_ViewModeFlag_LiveDisturbed_TooltipText = Properties.PlantaPressMeasurementPage.ViewModeFlag_LiveDisturbedToolTip_Content;
        private Visibility m_ViewModeFlag_Play_Visibility = Visibility.Collapsed;
        private Visibility m_ViewModeFlag_Record_Visibility = Visibility.Collapsed;

        /// <summary>
        /// Pause and play indicators, both hidden at start.
        /// </summary>
        private Visibility m_PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
        private Visibility m_PlayModeFlag_Play_Visibility = Visibility.Collapsed;

        /// <summary>
        /// Four calibration indicators for is, is not, was and was not calibrated, all hidden at
        /// start.
        /// </summary>
        private Visibility m_CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
        private Visibility m_CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
        private Visibility m_CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
        private Visibility m_CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;

        /// <summary>
        /// RSSI and SOCI indicators, both hidden at start.
        /// </summary>
        private Visibility m_RSSIFlag_Visibility = Visibility.Collapsed;
        private Visibility m_SOCIFlag_Visibility = Visibility.Collapsed;

        private string m_PatientLabelText = "";
        private string m_DeviceSetLabelText = "";

        /// <summary>
        /// The overall, left and right unit texts all start at the PressureUnitText_NCM2 resource
        /// text.
        /// </summary>
        private string m_PressureUnitText = Properties.PlantaPressMeasurementPage.PressureUnitText_NCM2;

        private string m_PressureUnitTextLeft = Properties.PlantaPressMeasurementPage.PressureUnitText_NCM2;

        private string m_PressureUnitTextRight = Properties.PlantaPressMeasurementPage.PressureUnitText_NCM2;

        /// <summary>
        /// Text colors for warning, alarm and normal states; they are protected, so derived pages
        /// can change them.
        /// </summary>
        protected System.Windows.Media.Color WarnColor = Colors.DarkOrange;
        protected System.Windows.Media.Color AlarmColor = Colors.Red;
        protected System.Windows.Media.Color NormalColor = Colors.Black;
        protected System.Windows.Media.Color NormalColorToolTip = Colors.Black;

        /// <summary>
        /// Each indicator pairs a Color that starts Black with a brush that starts White, so the
        /// two begin with different colors.
        /// </summary>
        private System.Windows.Media.Color m_RSSI_Color = Colors.Black;
        private System.Windows.Media.SolidColorBrush m_RSSI_ColorBrush = new SolidColorBrush(Colors.White);

        private System.Windows.Media.Color m_SOCI_Color = Colors.Black;
        private System.Windows.Media.SolidColorBrush m_SOCI_ColorBrush = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Icon glyph strings. The SOCI icon is taken from index 11 of the static SOCI_ICONS table,
        /// which therefore needs at least twelve entries or the field initializer throws.
        /// </summary>
        private string m_RSSI_Icon = "\uEB60";
        private string m_RSSI_IconTooltip = Properties.PlantaPressMeasurementPage.NoInformationAvailable;
        private string m_SOCI_Icon = SOCI_ICONS[11];
        private string m_SOCI_IconTooltip = Properties.PlantaPressMeasurementPage.NoInformationAvailable;

        /// <summary>
        /// The measuring-frequency display starts hidden, with the placeholder text "? Hz" and the
        /// no-information tooltip.
        /// </summary>
        protected System.Windows.Media.Color FreqWarnColor = Colors.DarkOrange;
        private Visibility m_MeasureFreq_Visibility = Visibility.Collapsed;
        private System.Windows.Media.Color m_MeasureFreq_Color = Colors.Black;
        private System.Windows.Media.SolidColorBrush m_MeasureFreq_ColorBrush = new SolidColorBrush(Colors.White);
        private string m_MeasureFreq_Text = "? Hz";
        private string m_MeasureFreq_Tooltip = Properties.PlantaPressMeasurementPage.NoInformationAvailable;


        #endregion

        #region ColorHint

        /// <summary>
        /// Starts empty; InitializeScaleColorSettingButtons is the last setup call in the
        /// constructor before the IsOpen check.
        /// </summary>
        private System.Collections.Generic.List<Button> m_lstScaleColorSettingButtons = new List<Button>();

        #endregion

        #region Nc/m²/NmRange

        /// <summary>
        /// The maximum scale value is kept twice, as the displayed text "50" and as the float 50;
        /// the validity flag starts true, in line with these matching defaults.
        /// </summary>
        private bool m_bMaxValueIsValid = true;
        private string m_DisplayedMaxNmScaleValue = "50";
        private float m_MaxNmScale = 50;

        /// <summary>
        /// The minimum counterpart starts valid with displayed text "0"; it has no float field next
        /// to it.
        /// </summary>
        private bool m_bMinValueIsValid = true;
        private string m_DisplayedMinNmScaleValue = "0";

        #endregion

        /// <summary>
        /// Activate/Deactivate Actualize of LiveCop Chart (Performance Chart)
        /// </summary>
        private bool m_bLiveCopButtonIsEnabled = true;

        #region Positions

        /// <summary>
        /// is used to call methods that insert new masspoints or change its values
        /// </summary>
        private object AsyncLockMasspointHandling = new object();

        #endregion

        #region ColorHint/TrendLine Settings Hint Flag

        /// <summary>
        /// A snapshot taken at construction; a later change to the setting does not update this
        /// bool by itself.
        /// </summary>
        private bool m_bShowInterpolationSwitch = Properties.Settings.Default.ShowInterpolationSwitch;

        #endregion
        
        #region ElementWaitScreen

        /// <summary>
        /// register until finished, if already registered  
        /// </summary>
        private object m_ElementWaitScreenLock = new object();

        /// <summary>
        /// A named, initially signaled, manual-reset event. Because it is named, every page
        /// instance and process that opens this name shares one system-wide event. If the event
        /// already exists, the initial-state argument is ignored, so a newly built page may find it
        /// unsignaled.
        /// </summary>
        private EventWaitHandle WaitforFinishShowingElementWaitScreen = new EventWaitHandle(true, EventResetMode.ManualReset, "WaitScreenShownLongEnough");

        /// <summary>
        /// register until finished, if already registered 
        /// </summary>
        private object m_HideElementWaitScreenLock = new object();

        #endregion

        //the amount of pressure sensors which is supported with this application type
        private int m_nSupport = 10;

        #region Async Bar Buttons

        private object AsyncStartViewBtnLock = new object();
 
        #endregion

        #region StartPage

        /// <summary>
        /// Two separate RecordInfo lists for the start page, both empty at start.
        /// </summary>
        private List<RecordInfo> m_lstSelectedDBRecordItems = new List<RecordInfo>();
        private List<RecordInfo> m_lstDBRecordSelection = new List<RecordInfo>();
        #endregion

        #region Async Bar Buttons

        /// <summary>
        /// The connection-stage and record-list locks each have a finished flag that starts true,
        /// so neither operation counts as running when the page is created.
        /// </summary>
        private object AsyncRefreshConnectionBtnLock = new object();

        private object AsyncOnConnectionStageChangedLock = new object();
        private bool IsAsyncOnConnectionStageChangedFinished = true;

        private object AsyncLoadDeviceRecordListLock = new object();
        private bool IsAsyncLoadDeviceRecordListFinished = true;

        #endregion

        /// <summary>
        /// Device-file lists paired in the same way as the RecordInfo lists above, both empty at
        /// start.
        /// </summary>
        private List<DeviceFileInfo> m_lstSelectedDevRecordItems = new List<DeviceFileInfo>();

        private List<DeviceFileInfo> m_lstDevRecordsSelection = new List<DeviceFileInfo>();

 
        #region Cutting

        /// <summary>
        /// indicates which StatisticFrame is shown and which is hidden
        /// </summary>
        private StatisticFrameType m_CurrentShownVisualization = StatisticFrameType.SpatialStatisticFrame;

        /// <summary>
        /// Each statistic frame type (cutting, max, live, analysis, reference) keeps four
        /// string-keyed dictionaries: marker points and marker areas for its main chart and for its
        /// preview chart.
        /// </summary>
        private Dictionary<string, MarkerPoint> m_dictCuttingChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictCuttingChartMarkerAreas = new Dictionary<string, MarkerArea>();

        private Dictionary<string, MarkerPoint> m_dictCuttingPreviewChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictCuttingPreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        /// <summary>
        /// frameindex of first frame which will be in cutted file
        /// </summary>
        private int m_nCuttingStartFrame = -1;

        /// <summary>
        /// frameindex of last frame which will be in cutted file
        /// </summary>
        private int m_nCuttingEndFrame = -1;

        #endregion

        #region Synchronise Selection

        private List<DeviceFileInfo> m_lstDownloadFiles = new List<DeviceFileInfo>();

        #endregion

        #region Async Task Callback Threading
        
        /// <summary>
        /// Starts unsignaled; the download queue uses the separate lock object below.
        /// </summary>
        private ManualResetEvent SignalEvent_DownloadAndSaveRecordFinished = new ManualResetEvent(false);

        private object AsyncDownloadQueueLock = new object();

        #endregion

        #region IMU

        /// <summary>
        /// One visibility entry per side, both Collapsed.
        /// </summary>
        protected System.Windows.Visibility[] m_IMUVisibility = new Visibility[] { Visibility.Collapsed, Visibility.Collapsed };

        /// <summary>
        /// Per-axis sign multipliers for IMU acceleration. Both sides invert X and Z and differ
        /// only in Y, which is +1 on the left and -1 on the right. Applied component-wise, a left
        /// reading (2, 3, 4) becomes (-2, 3, -4) and a right one becomes (-2, -3, -4).
        /// </summary>
        private Helpers.Space3D.Point3D<float> LeftIMUAccelerationMultipliers = new Helpers.Space3D.Point3D<float>(-1, 1, -1);
        private Helpers.Space3D.Point3D<float> RightIMUAccelerationMultipliers = new Helpers.Space3D.Point3D<float>(-1, -1, -1);

        #endregion

        #region LiveMarker

        /// <summary>
        /// The live-marker hint starts visible.
        /// </summary>
        private bool m_bIsLiveMarkerHintVisible = true;

        //is used to work with the current mark and save changes to the item in the list
        private Talmevio.AppConstructionKit.AppControls.LiveMarkerItem m_ActiveLiveMarkerItem = new Talmevio.AppConstructionKit.AppControls.LiveMarkerItem("", "");

        /// <summary>
        /// A plain List, unlike the remark collection, so adding or removing items raises no change
        /// notification for bound views.
        /// </summary>
        private List<Talmevio.AppConstructionKit.AppControls.LiveMarkerItem> m_LiveMarkerList = new List<Talmevio.AppConstructionKit.AppControls.LiveMarkerItem>();

        // Storyboards to show an hide a marker in the list above 
        Storyboard OpenLiveMarkerItemStoryboard = new Storyboard();
        Storyboard CloseLiveMarkerItemStoryboard = new Storyboard();

        #endregion

        #region TrendAnalysisEvaluation

        /// <summary>
        /// Public getters with private setters: bindings can read these collections and observe
        /// item changes, but only this class can replace a collection.
        /// </summary>
        public ObservableCollection<Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem> CompareListA { get; private set; } = new ObservableCollection<ReferenceMarkerItem>();
        public ObservableCollection<Talmevio.AppConstructionKit.AppControls.ReferenceMarkerItem> CompareListB { get; private set; } = new ObservableCollection<ReferenceMarkerItem>();
        public ObservableCollection<Talmevio.AppConstructionKit.AppControls.CompareModel> CompareMarkerPairs { get; private set; } = new ObservableCollection<CompareModel>();

        #endregion

        #region MaxStatisticFrame

        private Dictionary<string, MarkerPoint> m_dictMaxChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictMaxChartMarkerAreas = new Dictionary<string, MarkerArea>();

        private Dictionary<string, MarkerPoint> m_dictMaxPreviewChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictMaxPreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region LiveStatisticFrame

        private Dictionary<string, MarkerPoint> m_dictLiveChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictLiveChartMarkerAreas = new Dictionary<string, MarkerArea>();

        private Dictionary<string, MarkerPoint> m_dictLivePreviewChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictLivePreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region AnalysisStatisticFrame

        private Dictionary<string, MarkerPoint> m_dictAnalysisChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictAnalysisChartMarkerAreas = new Dictionary<string, MarkerArea>();

        private Dictionary<string, MarkerPoint> m_dictAnalysisPreviewChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictAnalysisPreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region ReferenceStatisticFrame

        private Dictionary<string, MarkerPoint> m_dictReferenceChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictReferenceChartMarkerAreas = new Dictionary<string, MarkerArea>();

        private Dictionary<string, MarkerPoint> m_dictReferencePreviewChartMarkers = new Dictionary<string, MarkerPoint>();
        private Dictionary<string, MarkerArea> m_dictReferencePreviewChartMarkerAreas = new Dictionary<string, MarkerArea>();

        #endregion

        #region FlagMarker

        /// <summary>
        /// Keyed by an int; each entry holds a list of flag markers.
        /// </summary>
        private Dictionary<int, List<FlagMarker>> m_dictFlagMarker = new Dictionary<int, List<FlagMarker>>();

        #endregion

        #region ExportRecord

        private object ExportRecLock = new object();
        #endregion

        #region Slider

        /// <summary>
        /// Tick positions for the record-time slider; starts empty.
        /// </summary>
        public DoubleCollection RecordTimeSliderTickCollection = new DoubleCollection();

        /// <summary>
        /// One minute above the configured maximum record time; with a setting of 10 this starts at
        /// 11.
        /// </summary>
        private double m_RecordTimeInMinutes = Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes + 1;

        #endregion 

        #region CurrentRecordTime

        /// <summary>
        /// Timer and elapsed time for the current recording; the time starts at zero.
        /// </summary>
        private DispatcherTimer CurrentRecordTimer = new DispatcherTimer();
        private TimeSpan m_CurrentRecordTime = TimeSpan.FromMinutes(0);

        #endregion

        #region Scanrate

        public DoubleCollection ScanRateSliderTickCollection = new DoubleCollection();

        /// <summary>
        /// The scan rate starts at the configured frequency.
        /// </summary>
        private double m_ScanRateInHz = Properties.Settings.Default.DefinedScanFrequencyInHz;

        #endregion

        #region ExportCsv

        private object ExportCsvLock = new object();

        /// <summary>
        /// Four integer slots, all zero at start.
        /// </summary>
        private int[] m_arrPercFinished_Parallel = new int[4];

        #endregion

        private System.Windows.Media.Brush m_RecordDataButtonColorBrush = new SolidColorBrush(Colors.DarkRed);

        #region Animations

        System.Windows.Media.Animation.Storyboard OpenCmdBar = new Storyboard();
        System.Windows.Media.Animation.Storyboard CloseCmdBar = new Storyboard();

        #endregion

        /// <summary>
        /// Placeholder device-set configuration marked IsDefaultConfig and labeled from the
        /// SettingsPage resources.
        /// </summary>
        private DeviceSetConfigContainer m_CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true , Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text};
        /// <summary>
        /// Public field that starts at -1.
        /// </summary>
        public int TaraPressureForSensor = -1;
                        

        #region Calibration

        private Visibility calibrationWizardVisibility = Visibility.Collapsed;

        /// <summary>
        /// The calibration state starts at Nothing, and the last calibration step is 4.
        /// </summary>
        private PressureCalibrationState m_eCalibrationState = PressureCalibrationState.Nothing;

        private int m_LastCalibrationStep = 4;

        /// <summary>
        /// Lists for the calibration step buttons and for the enabled and finished state of each
        /// step, all empty at start.
        /// </summary>
        private List<TextBlock> m_NavStepButtons = new List<TextBlock>();

        private List<bool> m_StepEnabled = new List<bool>();
        private List<bool> m_StepFinished = new List<bool>();

        #endregion

        #region File Description

        /// <summary>
        /// The filename and description start empty and the description area starts collapsed; a
        /// separate backup copy of the description also starts empty.
        /// </summary>
        private string m_CurrentLoadedFilename = "";
        private Visibility m_FileDescriptionVisibility = Visibility.Collapsed;

        private string CurrentLoadedRecordDescription_BACKUP = "";
        private string m_CurrentLoadedRecordDescription = "";
        #endregion

        #region MaxColorScale

        /// <summary>
        /// The same two settings as m_MAXSCALE and m_MINSCALE, read independently at construction.
        /// </summary>
        private float MAXSCALE_BACKUP = Properties.Settings.Default.VisuPressMaxScale;
        private float MINSCALE_BACKUP = Properties.Settings.Default.VisuPressMinScale;

        #endregion

        #region Play

        //playing record
        private TimeSpan m_CurrentPlayTime = TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// Starts true.
        /// </summary>
        private bool m_ReCalculateStatistic = true;

        /// <summary>
        /// SignalEvent for Playing MDC file
        /// </summary>
        public ManualResetEvent SignalEvent_ShallPlayingData = new ManualResetEvent(false);

        #region PlayTimeManager

        /// <summary>
        /// Both play time keys start at zero, and the recent played time starts at
        /// DateTime.MinValue.
        /// </summary>
        private TimeSpan m_MainTimeKey = TimeSpan.FromMilliseconds(0);
        private DateTime m_RecentPlayedTime = DateTime.MinValue;
        private TimeSpan m_NextTimeKey = TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// This is the frame index which we expect next. If player misses this index, it plays the next following index (next valid frame)
        /// This is to adapt a wrong record time stamp to the speed of the system
        /// The index is not increased, if the player wants to replay the frame
        /// </summary>
        volatile int m_nNextFrameIndex = 1;

        /// <summary>
        /// Environment.TickCount counts milliseconds since system start and wraps to negative after
        /// about 24.9 days. The field is seeded at construction and marked volatile, so reads on
        /// other threads see the latest write.
        /// </summary>
        private object AsyncLockCheckPlaySyncRate = new object();
        // Timestamp for internal frame rate limitation
        volatile private int RecentTime_PlaySyncRateRateLimiter = Environment.TickCount;

        private object AsyncLockChooseNextFrame = new object();

        #endregion

        #region Speed

        /// <summary>
        /// Play speed starts at step 1 of a step count of 5.
        /// </summary>
        private short m_uiPlaySpeedFactorStep = 1;

        private short m_uiPlaySpeedFactorStepCount = 5;

        /// <summary>
        /// Play-speed icon glyph shown at a 90 degree angle on a light gray button.
        /// </summary>
        private string m_strPlaySpeedIconText = "\uEA79";
        private double m_dblPlaySpeedAngle = 90;

        private System.Windows.Media.SolidColorBrush m_PlaySpeedButtonColor = new SolidColorBrush(Colors.LightGray);

        #endregion

        private Visibility m_PlayControlVisibility = Visibility.Collapsed;

        private Visibility m_VisualizationToolsVisibility = Visibility.Collapsed;

        #endregion

        /// <summary>
        /// Chart item size of 605, and a gait-profile margin of left 15, top 23, right 70 and
        /// bottom 40, in Thickness order.
        /// </summary>
        private int m_ChartItemsSize = 605;
        private Thickness m_GaitProfileChartMargin = new Thickness(15, 23, 70, 40);

        /// <summary>
        /// Starts unsignaled.
        /// </summary>
        private ManualResetEvent SignalEvent_ChooseRecordHandlingFinished = new ManualResetEvent(false);

        private string m_strCurrentLoadedRecordFile = "";

        List<RecordInfo> m_recordList = new List<RecordInfo>();

        /// <summary>
        /// The average calculation frame rate starts at 33.
        /// </summary>
        private double m_AvgCalcFrameRate = 33;

        private object AsyncLockRefreshVisForAnalyse = new object();

        #region MaximumAndMinimum

        /// <summary>
        /// Both sides are shown at start; the gait-profile maxima for raw and tared values both
        /// start at 100.
        /// </summary>
        private bool m_bShowLeftValues = true;
        private bool m_bShowRightValues = true;
        private float m_MaxValueGaitProfile = 100;
        private float m_MaxTaredValueGaitProfile = 100;

        /// <summary>
        /// Left and right lists for average values and for total front and back percentages, all
        /// empty at start.
        /// </summary>
        private List<float> m_lstLeftAvgValues = new List<float>();
        private List<float> m_lstRightAvgValues = new List<float>();

        private List<double> m_lstLeftTtlFrontPercentValues = new List<double>();
        private List<double> m_lstLeftTtlBackPercentValues = new List<double>();
        private List<double> m_lstRightTtlFrontPercentValues = new List<double>();
        private List<double> m_lstRightTtlBackPercentValues = new List<double>();

        /// <summary>
        /// Cue length per side, 300 each; each side has its own lock, so left and right statistics
        /// calculations do not contend for one lock.
        /// </summary>
        public int LeftCueLength = 300;
        private object DeviceLeftStatsCalcLock = new object();

        public int RightCueLength  = 300;
        private object DeviceRightStatsCalcLock = new object();

        #endregion

        /// <summary>
        /// The color ramp is 462 wide and 48 high.
        /// </summary>
        public uint ColorRampHeight = 48;
        public uint ColorRampWidth = 462;

        /// <summary>
        /// Scales between 0 and Helpers.ColorUtil.MaxColor.
        /// </summary>
        public Helpers.Scaler ValueScaler = new Helpers.Scaler(0, Helpers.ColorUtil.MaxColor);

        /// <summary>
        /// The original and current COP spacer widths both start at 130.
        /// </summary>
        private double m_OriginalCopSpacerWidth = 130;
        private double m_CopSpacerWidth = 130;

        /// <summary>
        /// Starts at -1.
        /// </summary>
        private double VisuOriginalWidth = -1;

        // The Singleton object for the pressure Sensor type matrix sensor
        private MeasuringComponents.Pressure.MatrixSensor.MatrixVisualizationViewSingleton VizViewSingleton = PlantaPressVisualizationView.GetInstance(2);

        /// <summary>
        /// Two entries each: border colors red then blue, and two empty observable bitmap sources.
        /// </summary>
        private ObservableCollection<System.Windows.Media.Color> m_VisualizationBorderColors = new ObservableCollection<Color>() { Colors.Red, Colors.Blue };
        private ObservableCollection<ObservableBitmapSource> m_BorderImages = new ObservableCollection<ObservableBitmapSource>() { new ObservableBitmapSource(), new ObservableBitmapSource() };

        /// <summary>
        /// Field initializers, including VizViewSingleton, run before this body and before the base
        /// constructor, so the singleton is ready for the array resets below.
        /// </summary>
        public Measurement() : base()
        {
            // Called first; the interval field it can use is already set by its initializer.
            this.Init_Direct2DCtrls_IdleRefreshTimer();

            // Copied once from settings.
            this.MaxMasspointsOnVisualizerDefinedByTime = Properties.Settings.Default.MaxMasspointsOnVisualizerDefinedByTime;


            #region ColorHint/TrendLine Settings
            // The interpolation variant comes from the application object, not from the settings
            // file.
            this.CurrentSensorInterpolationVariant = this.VisuPressApp.PlantaPress_CurrentSensorInterpolationVariant;
            #endregion

            #region Settings Sensor Data Interpolation Method

            // The benchmark output flag is copied once from settings.
            this.DoOutputBenchmarkResults = Properties.Settings.Default.DoOutputBenchmarkResults;

            #endregion

            #region Settings Rendering

            // Init Class Values wtims the content of the settings file
            if(Properties.Settings.Default.MaxRenderRateFPS != 0)
                this.MaxRenderRateInMs = 1000 / Properties.Settings.Default.MaxRenderRateFPS;
            else
                this.MaxRenderRateInMs = 1000 / 40; // Force 25 milliseconds as MaxRenderRate (40 Frames per Second)
            // Each render limit is 1000 divided by the configured FPS, using integer division: 60
            // FPS gives 16 ms (16.67 truncated) and 2 FPS gives 500 ms. A setting of 0 would throw
            // on division, so it falls back to 25 ms and 500 ms. Both branches assign, so the
            // field-initializer values never remain after construction.
            if (Properties.Settings.Default.MinRenderRateFPS != 0)
                this.MinRenderRateInMs = 1000 / Properties.Settings.Default.MinRenderRateFPS;
            else
                this.MinRenderRateInMs = 1000 / 2; // Force 500 milliseconds as MinRenderRate (2 Frames per Second)

            #endregion
            #region CurrentValues

            // Per-visualization arrays for current, comparison-current, comparison-overall,
            // raw-overall and tared-overall statistics. Totals, averages and areas start at 0,
            // maxima at -1 and minima at float.MaxValue, so any non-negative reading lies above
            // each max seed and below each min seed.
            this.m_CurrentTtlPressure              = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_CurrentTtlFrontPressure         = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_CurrentTtlBackPressure          = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_CurrentAvgPressure              = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(0);
            this.m_CurrentAvgPressureArea          = this.VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            this.m_CurrentAvgPressureAreaCM2       = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_CurrentMaxPressure              = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(-1);
            this.m_CurrentMinPressure              = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);

            this.m_ComparisionCurrentTtlPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionCurrentTtlFrontPressure   = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionCurrentTtlBackPressure    = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionCurrentAvgPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(0);
            this.m_ComparisionCurrentAvgPressureArea    = this.VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            this.m_ComparisionCurrentAvgPressureAreaCM2 = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionCurrentMaxPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(-1);
            this.m_ComparisionCurrentMinPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);

            this.m_ComparisionOverallTtlPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionOverallTtlFrontPressure   = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionOverallTtlBackPressure    = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionOverallAvgPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(0);
            this.m_ComparisionOverallAvgPressureArea    = this.VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            this.m_ComparisionOverallAvgPressureAreaCM2 = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_ComparisionOverallMaxPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(-1);
            this.m_ComparisionOverallMinPressure        = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);
            

            // The raw and tared sets use the same seeding; their totals are stored as percent
            // fields.
            this.m_RawOverallTtlPressurePercent         = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_RawOverallTtlFrontPressurePercent    = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_RawOverallTtlBackPressurePercent     = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_RawOverallAvgPressure                = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(0);
            this.m_RawOverallAvgPressureArea            = this.VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            this.m_RawOverallAvgPressureAreaCM2         = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_RawOverallMaxPressure                = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(-1);
            this.m_RawOverallMinPressure                = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);

            this.m_TaredOverallTtlPressurePercent       = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_TaredOverallTtlFrontPressurePercent  = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_TaredOverallTtlBackPressurePercent   = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_TaredOverallAvgPressure              = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(0);
            this.m_TaredOverallAvgPressureArea          = this.VizViewSingleton.ResetArrayForAllVisualizations<int>(0);
            this.m_TaredOverallAvgPressureAreaCM2       = this.VizViewSingleton.ResetArrayForAllVisualizations<double>(0);
            this.m_TaredOverallMaxPressure              = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(-1);
            this.m_TaredOverallMinPressure              = this.VizViewSingleton.ResetArrayForAllVisualizations<float>(float.MaxValue);
            #endregion

            #region IMU

            // One IMU data entry and one visibility array per connection; the visibility arrays
            // start null and are filled in the loop below.
            this.m_lstCurrentIMUData = new List<MatrixIMUData>();
            this.m_VisDevVisibility = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<Visibility[]>(null);

            // Visualizations are split evenly across connections and the quotient is truncated to
            // int: 2 visualizations over 2 connections give 1 per device, and 3 over 2 would also
            // give 1.
            int VisualizersPerDevice = (int)(this.VizViewSingleton.VisualizationCount / ConnectionManager.Connection.Clients.ConnectionCount);

            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                // The list starts empty and entries are added in loop order, so list index i
                // matches connection index i.
                this.m_lstCurrentIMUData.Add(new MatrixIMUData());
                // Every visualizer of each device starts Visible.
                this.m_VisDevVisibility[i] = Helpers.ArrayHelper.CreateAndInitArray(VisualizersPerDevice, Visibility.Visible);
            }

            #endregion

            #region FrameHandling

            // The cached sensor values and image buffers start null for each visualization.
            this.CachedLastSensorValues = this.VizViewSingleton.ResetArrayForAllVisualizations<float[]>(null);
            this.VisImageBuffer = this.VizViewSingleton.ResetArrayForAllVisualizations<byte[]>(null);

            // No visualization is rendering at start, and MaxMasspointsSensor starts at 30 for
            // each one.
            this.RenderingSensor = this.VizViewSingleton.ResetArrayForAllVisualizations<bool>(false);

            this.MaxMasspointsSensor = this.VizViewSingleton.ResetArrayForAllVisualizations<int>(30);

            // Read counts are sized per connection, while dropped and played frame counters are
            // sized per visualization.
            this.m_arrReadCountRecordDataFramesSensor               = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<long>(0);
            this.DroppedFrames      = this.VizViewSingleton.ResetArrayForAllVisualizations<long>(0);
            this.PlayedFrames       = this.VizViewSingleton.ResetArrayForAllVisualizations<long>(0);

            // Cleared to null at construction.
            this.RecordTimestampHexStringForLiveMarker = null;

            // The end and finish-result flags start false for each connection.
            this.StreamRecordEnded = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);

            this.StreamRecordFinishResult = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);
            #endregion

            #region PressureUnit ConnectionManager Unit 

            // Per-connection unit text, each starting at the same resource text as the page-wide
            // unit fields.
            this.PressureUnitTextDevice = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<string>(Properties.PlantaPressMeasurementPage.PressureUnitText_NCM2);
            #endregion

            // Runs before InitializeComponent, while named XAML elements are still null.
            SOCIInitRssiAndSociDisplay();

            // Setting DataContext before InitializeComponent means bindings created from the XAML
            // resolve against this page as soon as they exist.
            this.DataContext = this;
            InitializeComponent();

            // Animation setup follows InitializeComponent, when named elements from the XAML
            // exist.
            InitializeCmdBarAnimation();
            InitializeColorHintAnimation();

            // FindResource throws if a key is missing, and each cast throws if the resource is not
            // a SolidColorBrush.
            this.m_InitialStatisticBrush = (SolidColorBrush)FindResource("CardTextColor");
            this.PlaySpeedButtonColor = (SolidColorBrush)FindResource("Application_SekundaerDunkel");
            // Runs after both brushes are assigned.
            ResetPage();

            // Fills the scale color buttons after the page reset.
            InitializeScaleColorSettingButtons();

            // Read after InitializeComponent; when true, the label opacity and the heights are
            // taken from XAML resources so the command bar starts expanded.
            if (IsOpen == true)
            {
                // There is only one MoreButtonLabel if IsOpen == true
                this.MoreButtonLabel.Opacity = 1;
                // FindResource returns object, so these double casts unbox and throw if the
                // resources are not stored as doubles.
                this.MoreButtonOptionGrid.Height = (double)FindResource("CmdBarOptionHeightOpened");
                this.SplitViewPane.Height = (double)FindResource("CmdBarHeightOpened");
            }
        }
    }
}

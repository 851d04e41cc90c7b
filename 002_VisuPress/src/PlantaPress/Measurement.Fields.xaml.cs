using Direct2D;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;
using System.Runtime.InteropServices;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor;
using MeasuringComponents.Pressure.MatrixSensor;
using WebAPIClientCommunication;
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System.Windows.Interop;
using MeasuringComponents;
using FtdiCommunication.MatrixSensor.IMU;
using System.Windows.Media.Media3D;
using System.Security.Policy;
using System.Threading;
using System.Windows.Controls.Primitives;
using MeasuringComponents.Pressure.MatrixSensor;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using FtdiCommunication.MatrixSensor.IMU;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Threading;
using FormsColorDialog = System.Windows.Forms.ColorDialog;
using DrawingColor = System.Drawing.Color;
using FtdiCommunication;
using Direct2D.Controls.Charts;
using Direct2D.Controls.PressureVisualization;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase,
                                        IVisuPressPage,
                                        ITranslation,
                                        ILoadFiles, // Needed to get access to maindata via InitAll() see BaseData.cs because in constructor files will not be load yet.
                                        ISupportDataVisualization2Plugin,
                                        ISupportGeneralStatisticData2Plugin, // For the LoadRecordFileData method
                                        ISupportPageMenuIntegrationPlugin,
                                        ISupportMasterDataOperationPlugin,
                                        ISupportRecordDataOperationPlugin,
                                        ISupportRecordDataComparisionPlugin
    {


        #region sharp private members for framework property values
        /// <summary>
        /// Comparison statistics for the second recording shown beside the current one. Each array
        /// has two slots, one per sensor, like the other two-element arrays on this page. The float
        /// and double types here follow the matching non-comparison fields, so keep them in step if
        /// those change.
        /// </summary>
        float[] m_ComparisionCurrentAvgPressure = new float[2];
        /// <summary>
        /// Totals are doubles because summing many cells as floats would lose precision.
        /// </summary>
        double[] m_ComparisionCurrentTtlPressure = new double[2];
        double[] m_ComparisionCurrentTtlFrontPressure = new double[2];
        double[] m_ComparisionCurrentTtlBackPressure = new double[2];
        /// <summary>
        /// Area as a whole cell count. The CM2 field below holds the same area converted to square
        /// centimetres.
        /// </summary>
        int[] m_ComparisionCurrentAvgPressureArea = new int[2];
        double[] m_ComparisionCurrentAvgPressureAreaCM2 = new double[2];

        /// <summary>
        /// Max and min start at zero, so an untouched slot reads as zero rather than as an extreme
        /// sentinel.
        /// </summary>
        float[] m_ComparisionCurrentMaxPressure = new float[2];
        float[] m_ComparisionCurrentMinPressure = new float[2];

        /// <summary>
        /// The overall values cover the whole comparison recording, while the current values above
        /// cover the displayed frame.
        /// </summary>
        float[] m_ComparisionOverallAvgPressure = new float[2];
        double[] m_ComparisionOverallTtlPressure = new double[2];
        double[] m_ComparisionOverallTtlFrontPressure = new double[2];
        double[] m_ComparisionOverallTtlBackPressure = new double[2];
        int[] m_ComparisionOverallAvgPressureArea = new int[2];
        double[] m_ComparisionOverallAvgPressureAreaCM2 = new double[2];

        /// <summary>
        /// Two slots, one per sensor, matching the other overall comparison arrays.
        /// </summary>
        float[] m_ComparisionOverallMaxPressure = new float[2];
        float[] m_ComparisionOverallMinPressure = new float[2];
        #endregion

        #region cached mass points to prevent multiple flush operations for different text boxes
        /// <summary>
        /// The mass points on visualization elements.
        /// </summary>
        private Point2F[][] m_arrMassPointsOnVisCache;

        /// <summary>
        /// The arr vis masspoint timestamps.
        /// </summary>
        private List<DateTime>[] m_arrVisMasspointTimestamps;

        /// <summary>
        /// The vis controls canvas.
        /// </summary>
        private Direct2DControl[] m_arrVisCtrlsCanvas;

        /// <summary>
        /// The N matrix sensor visualization control, left.
        /// </summary>
        private D2DVisualizationCtrlSensor[] m_arrVisCtrls;

        #region LiveCOP
        /// <summary>
        /// Flag to detect wether live COP mode is first time ever activated or inactive again
        /// </summary>
        private bool m_bLiveCopWasActive = false;

        /// <summary>
        /// The live cop cache.
        /// </summary>
        private Point2F[][] m_arrLiveCopCache;

        /// <summary>
        /// The arr COP masspoint timestamps.
        /// </summary>
        private List<DateTime>[] m_arrCopMasspointTimestamps;

        /// <summary>
        /// The COP controls canvas.
        /// </summary>
        private Direct2DControl[] m_arrCopCtrlsCanvas;

        /// <summary>
        /// The COP control.
        /// </summary>
        private D2DVisualizationCtrlCop2Sensors[] m_arrCopCtrls;
        #endregion

        #region GaitProfile visualisation
        /// <summary>
        /// The gait profile chart control.
        /// </summary>
        private MatrixSensorChartControl m_GaitProfileChartCtrl;

        /// <summary>
        /// The chart preview control.
        /// </summary>
        private MatrixSensorPreviewChartControl m_ChartPreviewCtrl;

        #endregion
        #endregion
        #region sharp private members

        /// <summary>
        /// These two flags record whether the page was already reset on load and on unload. Both
        /// start false.
        /// </summary>
        bool m_PageResettedForLoad = false;
        bool m_PageResettedForUnload = false;
        /// <summary>
        /// While true, lost-connection notifications from the connected sensors are meant to be
        /// ignored during a connection manager swap.
        /// </summary>
        bool IsChangingConnectionManager = false;     //  Blocker for TheConnectedSensors.LostConnection


        #region Play Members ------------------------------------------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Set when rendering stopped without a requested stop. It starts false.
        /// </summary>
        bool m_bRenderingStoppedUnexpected = false;
        /// <summary>
        /// Starts at zero ticks.
        /// </summary>
        TimeSpan RealPlayTime = new TimeSpan(0);
        float m_OldYLegendWidth;
        /// <summary>
        /// Per-sensor frame counters, index 0 and 1. A long gives them headroom during long
        /// playback.
        /// </summary>
        long[] DroppedFrames = new long[] { 0, 0 };
        long[] PlayedFrames = new long[] { 0, 0 };
        /// <summary>
        /// volatile applies only to the array reference. Element reads and writes such as
        /// m_arrCheckRenderRateLastTicks[0] get no volatile semantics and no atomic increment from
        /// this keyword.
        /// </summary>
        private volatile int[] m_arrCheckRenderRateLastTicks = new int[] { 0, 0 };
        /// <summary>
        /// Same caveat as above: only the reference is volatile, not the per-sensor tick values.
        /// </summary>
        private volatile int[] m_arrCheckMustRenderRateLastTicks = new int[] { 0, 0 };

        /// <summary>
        /// The parallel options live.
        /// </summary>
        private ParallelOptions ParallelOptionsLive;

        /// <summary>
        /// Holding backups of the last drawn frame of a sensor. Required to hold a previous frame in case stream is stopped: 
        /// Visualisation will be a pause (hold latest image) rather a blank sensor matrix.
        /// </summary>
        private volatile float[][] CachedLastSensorValues;
        /// <summary>
        /// Public so other code can cancel visualization. A source that has been cancelled cannot
        /// be reset and must be replaced to start again.
        /// </summary>
        public CancellationTokenSource VizualizationCancellationTokenSource;
        /// <summary>
        /// Per-sensor rendering flags. As above, volatile covers the array reference, not each bool
        /// element.
        /// </summary>
        private volatile bool[] RenderingSensor = new bool[] { false, false };
        /// <summary>
        /// Per-sensor mass point limits, both zero at start. Only the reference is volatile.
        /// </summary>
        private volatile int[] MaxMasspointsSensor = new int[] { 0, 0 };

        #endregion

        #region RecordData Download Members ----------------------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Count of record frames read per sensor during download, index 0 and 1.
        /// </summary>
        private long[] m_arrReadCountRecordDataFramesSensor = new long[] { 0, 0 };

        /// <summary>
        /// The stream record ended.
        /// </summary>
        private bool[] StreamRecordEnded = new bool[] { false, false };

        /// <summary>
        /// The stream record finish result.
        /// </summary>
        private bool[] StreamRecordFinishResult = null;

        #endregion

        /// <summary>
        /// The progress messages.
        /// </summary>
        private string[] ProgressMessages;
        /// <summary>
        /// Null means no record transfer has ended yet. Check HasValue before using the value.
        /// </summary>
        DateTime? m_OnEndRecordTransferData_OriginalTimeStamp = null;
        /// <summary>
        /// Null until a record transfer end supplies a record id.
        /// </summary>
        Guid? m_OnEndRecordTransferData_RecordGuid = null;

        #region  ReConnect members  -----------------------------------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// The re connect dialog is open.
        /// </summary>
        private volatile bool ReConnectDialogIsOpen = false;

        #endregion

        /// <summary>
        /// The vismatrixsens visibility.
        /// </summary>
        private Visibility[][] m_VisDevVisibility = new Visibility[][] { new Visibility[] { Visibility.Visible, Visibility.Visible }, new Visibility[] { Visibility.Visible, Visibility.Visible } };

        /// <summary>
        /// Unsigned, so it can never be negative. Subtracting from zero wraps to ulong.MaxValue,
        /// which matters when deriving a last frame index from a zero-length stream.
        /// </summary>
        ulong streamLengthInFrames = 0;
        /// <summary>
        /// Mode switch guards. ChangingCurrentMode marks any switch in progress, and the three
        /// Starting flags name the target mode. All start false.
        /// </summary>
        bool ChangingCurrentMode = false;
        bool StartingLiveMode = false;
        bool StartingPlayMode = false;
        bool StartingNoneMode = false;

        #region FrameWork Plugin Message Recieving event methods
        /* 
         * Requires: Most Framework messages origin from command bar events. 
         * This is why this coding area looks like the ones of the framework event handlers. 
         * See information at FwMessageReceived_ 
         */

        /// <summary>
        /// The m_b mixed horizontal position.
        /// </summary>
        private bool m_bMixedHorizontalPosition = false;

        /// <summary>
        /// Defines if the sensor positions is switched for current and comparison measurement
        /// </summary>
        private bool m_bSwitchedHorizontalPosition = false;

        /// <summary>
        /// The downloading record.
        /// </summary>
        private bool DownloadingRecord = false;

        /// <summary>
        /// The user choice open just downloaded file.
        /// </summary>
        private bool UserChoiceOpenJustDownloadedFile = false;  // this bool states user choice
                                                                // on the question, if the just downloaded file 
                                                                // should be opened immidiately.
                                                                // Note :DownloadingRecord , changes immidiately             
                                                                // Note : FwMessage_EndRecordTransferData is forced by plugin 1 frame before download completition!

        /// <summary>
        /// The m_b record was running while connecting.
        /// </summary>
        private bool m_bRecordWasRunningWhileConnecting = false;

        #region FlagStatus (of record button)
        /// <summary>
        /// No initializer, so it starts false by the language default.
        /// </summary>
        bool m_IsRecordStopping;

        /// <summary>
        /// True while a just downloaded record is being saved.
        /// </summary>
        public bool IsRecordStopping
        {
            get { return m_IsRecordStopping; }
        }
        #endregion

        /// <summary>
        /// The m_ mouse pos.
        /// </summary>
        private Point2U m_MousePos = new Point2U() { X = (uint.MaxValue - 1), Y = (uint.MaxValue - 1) };

        /// <summary>
        /// The m_ active list view item.
        /// </summary>
        private System.Windows.Controls.ListViewItem m_ActiveListViewItem;

        /// <summary>
        /// The m_ remark item list scroll viewer.
        /// </summary>
        private System.Windows.Controls.ScrollViewer m_RemarkItemListScrollViewer;

        /// <summary>
        /// The is dragging.
        /// </summary>
        protected bool isDragging;

        /// <summary>
        /// The click position offset.
        /// </summary>
        private System.Windows.Point clickPositionOffset;

        /// <summary>
        /// The m_ new max scale.
        /// </summary>
        private double m_NewMaxNMScale = 70;

        /// <summary>
        /// The m_ max limit slider x value.
        /// </summary>
        private int m_MaxLimitSliderXValue = 704;

        /// <summary>
        /// The h heat map scale rect_ actual width.
        /// </summary>
        private double HeatMapScaleRect_ActualWidth;

        /// <summary>
        /// The pressure u nit _ texts.
        /// </summary>
        private string[] PressureUnitTextDevice = { Properties.PlantaPressMeasurementPage.PressureUnitText_NCM2, Properties.PlantaPressMeasurementPage.PressureUnitText_NCM2 };

       
        #region Connected Sensors info
        /// <summary>
        /// The m_ input buffer size.
        /// </summary>
        private uint m_InputBufferSize;

        /// <summary>
        /// The m_arr sensor rs si.
        /// </summary>
        private sbyte[] m_arrSensorRSSI = new sbyte[] { 0, 0 };

        /// <summary>
        /// The m_arr sensor so ci.
        /// </summary>
        private byte[] m_arrSensorSOCI = new byte[] { 0, 0 };

        /// <summary>
        /// The m_arr so ci_ tool tip label clients.
        /// </summary>
        private string[] m_arrSOCI_ToolTipLabelClients = { "Battery is OK", "Battery is OK" };

        /// <summary>
        /// The m_arr so ci_ tool tip icon clients.
        /// </summary>
        private string[] m_arrSOCI_ToolTipIconClients = { "", "" };

        /// <summary>
        /// The m_arr so ci_ tool tip icon color clients.
        /// </summary>
        private System.Windows.Media.Color[] m_arrSOCI_ToolTipIconColorClients = { Colors.Gray, Colors.Gray };

        /// <summary>
        /// The m_n color scale setting idx.
        /// </summary>
        private int m_nColorScaleSettingIdx = 0;

        /// <summary>
        /// The m_b show tara.
        /// </summary>
        protected bool m_bShowTara = false;

        /// <summary>
        /// When true, a reinitialization is to run even if the state looks unchanged. It starts
        /// false.
        /// </summary>
        private bool ForceReInit = false;

        /// <summary>
        /// The m_b show sensor positions.
        /// </summary>
        private bool m_bShowSensorPositions = true;




        #region Debugger / Logger visualisation
        /// <summary>
        /// The m_logger window.
        /// </summary>
        private DebuggerWindow m_loggerWindow;

        #region ToolView Logger screen methods
        #endregion
        #endregion

        #endregion

        #region Wait Screens and Connection actors
        /// <summary>
        /// The element wait screen whose hide is already in process, or null.
        /// </summary>
        private WaitScreenCtrl m_ElementWaitScreenCtrlBeingHidden = null;


        #region WaitScreen

        /// <summary>
        /// These flags start true, meaning no async click handler is running. Clear one while its
        /// handler runs so the same button cannot start a second run.
        /// </summary>
        bool PlantaPress_IsAsyncStartViewBtnClickFinished = true;
        /// <summary>
        /// Same rule as the start view flag, applied to the refresh connection button.
        /// </summary>
        bool PlantaPress_IsAsyncRefreshConnectionBtnClickFinished = true;

        /* The current connection stage */
        FtdiCommunication.MatrixSensor.ConnectionStages CurrentConnectionStage = FtdiCommunication.MatrixSensor.ConnectionStages.ConnectionStageStop;

        /// <summary>
        /// The current connected clients.
        /// </summary>
        private int CurrentConnectedClients = 0;

        /// <summary>
        /// The current connected sensors.
        /// </summary>
        private int CurrentConnectedSensors = 0;




        #region WaitScreen - code behind methods after connection state changes
        #endregion
        #endregion



        #region clients mouse events in StartViewPage

        #region "MouseDoubleClick" handler events

        #endregion
        #endregion
        #endregion

        /// <summary>
        /// The m_current download file index.
        /// </summary>
        private int m_CurrentDownloadFileIndex = 0;
        /// <summary>
        /// The file download is aborted.
        /// </summary>
        private volatile bool FileDownloadIsAborted = false;

        /// <summary>
        /// The m_lst current imu data.
        /// </summary>
        private List<MatrixIMUData> m_lstCurrentIMUData = new List<MatrixIMUData>();

        #region Live Marker Visibility Items
        /// <summary>
        /// The m_b is live marker list visible.
        /// </summary>
        private bool m_bIsLiveMarkerListVisible = false;

        /// <summary>
        /// The m_ active live marker list view item.
        /// </summary>
        private System.Windows.Controls.ListViewItem m_ActiveLiveMarkerListViewItem;
        #endregion

        #region Time the current record was recorded
        /// <summary>
        /// The m_ arr record timestamp hex string for live marker.
        /// </summary>
        private string[] m_arrRecordTimestampHexStringForLiveMarker = new string[] { DateTime.Now.Ticks.ToString("X16"), DateTime.Now.Ticks.ToString("X16") };

        /// <summary>
        /// The m_dt record timestamp for live marker utc.
        /// </summary>
        private DateTime? m_dtRecordTimestampForLiveMarkerUtc = null;
        #endregion

        /// <summary>
        /// The m_live marker item list scroll viewer.
        /// </summary>
        private System.Windows.Controls.ScrollViewer m_LiveMarkerItemListScrollViewer;

        #region Reference Measurement Marker
        /// <summary>
        /// The m_b is left reference marker set.
        /// </summary>
        private bool m_bIsLeftReferenceMarkerSet = false;

        /// <summary>
        /// The m_b is right reference marker set.
        /// </summary>
        private bool m_bIsRightReferenceMarkerSet = false;

        /// <summary>
        /// The m_b compare rm_ user change.
        /// </summary>
        private bool m_bCompareRM_UserChange = false;
        #endregion

        #region cmd bar visibility items

        /// <summary>
        /// The is set  flag   mode.
        /// </summary>
        private bool IsSetFlagMode = false;

        /// <summary>
        /// The m_visibility note items.
        /// </summary>
        private Visibility m_VisibilityNoteItems = Visibility.Collapsed;

        /// <summary>
        /// The m_visibility live marker items.
        /// </summary>
        private Visibility m_VisibilityLiveMarkerItems = Visibility.Collapsed;

        /// <summary>
        /// The m_visibility analyse marker items.
        /// </summary>
        private Visibility m_VisibilityAnalyseMarkerItems = Visibility.Collapsed;

        /// <summary>
        /// The m_visibility reference marker items.
        /// </summary>
        private Visibility m_VisibilityReferenceMarkerItems = Visibility.Collapsed;
        #endregion

        /// <summary>
        /// The is export rec lock started.
        /// </summary>
        private bool IsExportRecLockStarted = false;

        /// <summary>
        /// The is record button option clicked.
        /// </summary>
        private bool IsRecordButtonOptionClicked = false;

        /// <summary>
        /// The is export csv lock started.
        /// </summary>
        private bool IsExportCsvLockStarted = false;


        #region Record Timestamp display behaviours
        /// <summary>
        /// The m_b use absolute time stamps.
        /// </summary>
        private bool m_bUseAbsoluteTimeStamps;
        #endregion

        // (Must be set in property source code due to style setter restriction usage!)

        /// <summary>
        /// The m_cmd bar button labels opacity.
        /// </summary>
        private double m_CmdBarButtonLabelsOpacity;

        /// <summary>
        /// The is open.
        /// </summary>
        private bool IsOpen = false;

        #region Calibration
        /// <summary>
        /// The m_n current calibration step.
        /// </summary>
        private int m_CurrentCalibrationStep = 0;

        /// <summary>
        /// The m_initial statistic brush.
        /// </summary>
        private SolidColorBrush m_InitialStatisticBrush;

        /// <summary>
        /// The m_calibration wizard visible.
        /// </summary>
        private bool m_CalibrationWizardVisible = false;
        #endregion
        /// <summary>
        /// The m_arr current calibrated thresholds.
        /// </summary>
        private SensorThresholdParameters[] m_arrCurrentCalibratedThresholds = new SensorThresholdParameters[2] { new SensorThresholdParameters(), new SensorThresholdParameters() };

        #endregion

        #region First, Last, Current Position of Play Frame, and Animation boundaries
        #region Play Frames bottom slider behaviors

        /* Actual frame displayed by all sensor rendering tasks [0..max_play_frame] */
        private volatile int m_CurrentFrame = 0;

        #region Full Frame time key calculations
        /// <summary>
        /// The m_play frames time key line.
        /// </summary>
        private TimeSpan[] m_arrFramesTimeKeyLine;
        #endregion
        #endregion
        #endregion
        #region PlayFrames

        /// <summary>
        /// The m_arr clients frame sensor value line.
        /// </summary>
        private float[][][] m_arrClientsFrameSensorValueLine = new float[2][][] { new float[0][], new float[0][] };

        /// <summary>
        /// The m_arr clients frame i mu value line.
        /// </summary>
        private MatrixIMUData[][] m_arrClientsFrameIMUValueLine = new MatrixIMUData[2][] { new MatrixIMUData[0], new MatrixIMUData[0] };

        /// <summary>
        /// The m_ui play speed factor.
        /// </summary>
        private short m_uiPlaySpeedFactor = 1;

        /// <summary>
        /// Shared playing task
        /// Signals page events to playing thread and reads for user input into threads.
        /// </summary>
        public Task SharedPlayingTask;

        /// <summary>
        /// The playing data cancellation token source.
        /// </summary>
        public CancellationTokenSource PlayingDataCancellationTokenSource;


        /// <summary>
        /// The is playing data thread working.
        /// </summary>
        protected volatile bool IsPlayingDataThreadWorking = false;

        /// <summary>
        /// The is pause playing data.
        /// </summary>
        protected volatile bool IsPausePlayingData = false;

        /// <summary>
        /// The shall playing data.
        /// </summary>
        protected volatile bool ShallPlayingData = false;

        /// <summary>
        /// The shall stop playing data.
        /// </summary>
        protected volatile bool ShallStopPlayingData = false;

        /// <summary>
        /// Shared playback sync counters. A long avoids overflow on long sessions.
        /// </summary>
        long PlaySyncDroppedFrames = 0;

        /// <summary>
        /// The play sync played frames.
        /// </summary>
        long PlaySyncPlayedFrames = 0;

        #endregion

        #region Play stream membersa

        #region Play Stream manager members
        #endregion

        #region Play Control visibility handling
        /* Handled by frmw events only */
        bool m_IsPlayControlVisible = false;
        #endregion

        #region Visualization Tools visibility handling
        /// <summary>
        /// The m_visualization tools visible.
        /// </summary>
        private bool m_VisualizationToolsVisible;
        #endregion
        #endregion

        #region Any kind of live ticker behaviours
        #region current data preview

        #region GaitProfile animation step
        #region Graph with all sensor levels
        /// <summary>
        /// The m_e update mode.
        /// </summary>
        private ChartUpdateMode m_eUpdateMode = ChartUpdateMode.SmoothResize;

        #endregion

        #region ..prev page, next page indicator

        #region ..preview chart moves
        /// <summary>
        /// The m_last page item offset.
        /// </summary>
        private int m_LastPageItemOffset = 1;

        /// <summary>
        /// The m_chart item index.
        /// </summary>
        private int m_ChartItemIndex = 0;

        /// <summary>
        /// The m_chart page.
        /// </summary>
        private int m_ChartPage = 0;

        /// <summary>
        /// The m_b must update content.
        /// </summary>
        private bool m_bMustUpdateContent = false;

        /// <summary>
        /// The m_start chart index.
        /// </summary>
        private int m_StartChartIndex = 0;

        /// <summary>
        /// The m_end chart index.
        /// </summary>
        private int m_EndChartIndex = 0;
        #endregion
        #endregion 
        #endregion

        #region Play frames botton slider behaviours

        #region Update Live Display content
        /// <summary>
        /// Frame chosen as the next current frame, kept apart from the volatile m_CurrentFrame read
        /// by the rendering tasks.
        /// </summary>
        private int m_NewCurrentFrame;

        /// <summary>
        /// Defines the offset depending on the runtime status of the frame position slider
        /// </summary>
        private int m_FramePositionSliderXValue = 80;
        #endregion
        #endregion

        #endregion
        #endregion


        #region Record Selection Workflow Members (from measurement list) -----------------------------------------------------------------------------------

        /// <summary>
        /// Public volatile flags polled across threads during playback of the selected record.
        /// Unlike the arrays above, these are plain bools, so each read is fully volatile.
        /// </summary>
        public volatile bool PlayRecordFirstStreamIsFinished = false;
        public volatile bool PlayRecordFirstStreamIsStopped = false;

        /// <summary>
        /// Per-side finish flags for left and right playback. Playback counts as fully finished
        /// only when both are set.
        /// </summary>
        public volatile bool PlayRecordLeftFinished = false;
        public volatile bool PlayRecordRightFinished = false;

        /// <summary>
        /// The record selected.
        /// </summary>
        private bool m_RecordSelected;

        /// <summary>
        /// The record selection canceled.
        /// </summary>
        private bool m_RecordSelectionCanceled;

        /// <summary>
        /// The record list wait screen ctrl.
        /// </summary>
        private Talmevio.AppConstructionKit.AppControls.WaitScreenCtrl RecordListWaitScreenCtrl;

        #endregion

        #region another helper members
        /// <summary>
        /// The m_current fast data record.
        /// </summary>
        PlantaPressDataRecord m_CurrentFastDataRecord = null;

        // *******************************************************************************************************
        // the binded objects to make it easier and support to generate new reports if needed in the future

        /// <summary>
        /// The m_current data record.
        /// </summary>
        PlantaPressDataRecord m_CurrentDataRecord = null;

        #region GaitProfile animation step
        /// <summary>
        /// Jagged per-sensor, per-frame value lines, unset until filled. Only the outer reference
        /// is volatile. Replacing the whole array is seen by other threads, but writes into its
        /// inner arrays are not ordered.
        /// </summary>
        private volatile float[][][] m_arrClientFrameGaitProfileRawValuesLine;
        /// <summary>
        /// Tared counterpart of the raw line above, with the same volatility caveat.
        /// </summary>
        private volatile float[][][] m_arrClientFrameGaitProfileTaredValuesLine;
        #endregion
        #region Analysis Page contents

        #region general analysis handling
        #region current frame contents
        /// <summary>
        /// The m_ analyse_ currently selected frame raw.
        /// </summary>
        public MatrixSensorsAnalyseFrame[] m_Analyse_CurrentlySelectedFrameRaw = null; // full frame with all data sensor

        /// <summary>
        /// The m_ analyse_ currently selected frame tared.
        /// </summary>
        protected MatrixSensorsAnalyseFrame[] m_Analyse_CurrentlySelectedFrameTared = null; // full frame with all data sensor
                                                                                            #endregion
                                                                                            #region frame value statistics

        /// <summary>
        /// The m_ analyse_ max pressure frame raw.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_MaxPressureFrameRaw = null; // full frame with all data sensor

        /// <summary>
        /// The m_ analyse_ max pressure frame tared.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_MaxPressureFrameTared = null; // full frame with all data sensor

        /// <summary>
        /// The m_ analyse_ avg pressure frame raw.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_AvgPressureFrameRaw = null; // full frame with all data sensor

        /// <summary>
        /// The m_ analyse_ avg pressure frame tared.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_AvgPressureFrameTared = null; // full frame with all data sensor

        /// <summary>
        /// The m_ analyse_ diff pressure frame raw.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_DiffPressureFrameRaw = null; // full frame with all data sensor

        /// <summary>
        /// The m_ analyse_ diff pressure frame tared.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_DiffPressureFrameTared = null; // full frame with all data sensor

        /// <summary>
        /// The m_ frame index with max pressure sensor raw.
        /// </summary>
        private int[][] m_FrameIndexWithMaxPressureSensorRaw = new int[][] { new int[] { 0 }, new int[] { 0 } };

        /// <summary>
        /// The m_ frame index with max pressure sensor tared.
        /// </summary>
        private int[][] m_FrameIndexWithMaxPressureSensorTared = new int[][] { new int[] { 0 }, new int[] { 0 } };
        #endregion
        #region coloring cop lines by points
        /// <summary>
        /// The m_arr analyse sensor mass points raw.
        /// </summary>
        private volatile Point2F[][][] m_arrAnalyseSensorMassPointsRaw;

        /// <summary>
        /// The m_arr analyse sensor mass points tared.
        /// </summary>
        private volatile Point2F[][][] m_arrAnalyseSensorMassPointsTared;

        /// <summary>
        /// The m_arr analyse all sensors mass points raw.
        /// </summary>
        private volatile Point2F[] m_arrAnalyseAllSensorsMassPointsRaw;

        /// <summary>
        /// The m_arr analyse all sensors mass points tared.
        /// </summary>
        private volatile Point2F[] m_arrAnalyseAllSensorsMassPointsTared;
        #endregion
        #endregion

        #endregion

        #region Analyse toolbar buttons
        /// <summary>
        /// The m_ analyse tool bar buttons.
        /// </summary>
        private Dictionary<System.Windows.Controls.Button, bool> m_AnalyseToolBarButtons = new Dictionary<System.Windows.Controls.Button, bool>();
        #endregion
        #endregion

        #endregion


        #region Common Cop Members
        #region for statistics

        /// <summary>
        /// The m_ current avg pressure.
        /// </summary>
        private float[] m_CurrentAvgPressure;

        /// <summary>
        /// The m_ current ttl pressure.
        /// </summary>
        private double[] m_CurrentTtlPressure;

        /// <summary>
        /// The m_ current ttl front pressure.
        /// </summary>
        private double[] m_CurrentTtlFrontPressure; // Pressure of all front matrix sensor (0,2) front things in MHz^2   (in old source code interpreted as '%') 

        /// <summary>
        /// The m_ current ttl back pressure.
        /// </summary>
        private double[] m_CurrentTtlBackPressure; // Pressure of all front matrix sensor (0,2) back things in MHz^2   (in old source code interpreted as '%')

        /// <summary>
        /// The m_ current avg pressure area.
        /// </summary>
        private int[] m_CurrentAvgPressureArea;

        /// <summary>
        /// The m_ current avg pressure area cm 2.
        /// </summary>
        private double[] m_CurrentAvgPressureAreaCM2;

        /// <summary>
        /// The m_ current max pressure.
        /// </summary>
        private float[] m_CurrentMaxPressure;

        /// <summary>
        /// The m_ current min pressure.
        /// </summary>
        private float[] m_CurrentMinPressure;

        /// <summary>
        /// The m_ raw overall avg pressure.
        /// </summary>
        private float[] m_RawOverallAvgPressure = new float[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall avg pressure.
        /// </summary>
        private float[] m_TaredOverallAvgPressure = new float[] { 0, 0 };

        /*  Percentage (is based on the precision InputUnit_dm^2)! 
         *    These values are already calculated in old source code
         *    and will never be used maned here.
         *    They follow the naming convension.   
         */

        /// <summary>
        /// The m_ raw overall ttl pressure percent.
        /// </summary>
        private double[] m_RawOverallTtlPressurePercent = new double[] { 0, 0 };

        /// <summary>
        /// The m_ raw overall ttl front pressure percent.
        /// </summary>
        private double[] m_RawOverallTtlFrontPressurePercent = new double[] { 0, 0 };

        /// <summary>
        /// The m_ raw overall ttl back pressure percent.
        /// </summary>
        private double[] m_RawOverallTtlBackPressurePercent = new double[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall ttl pressure percent.
        /// </summary>
        private double[] m_TaredOverallTtlPressurePercent = new double[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall ttl front pressure percent.
        /// </summary>
        private double[] m_TaredOverallTtlFrontPressurePercent = new double[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall ttl back pressure percent.
        /// </summary>
        private double[] m_TaredOverallTtlBackPressurePercent = new double[] { 0, 0 };

        /// <summary>
        /// The m_ raw overall avg pressure area.
        /// </summary>
        private int[] m_RawOverallAvgPressureArea = new int[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall avg pressure area.
        /// </summary>
        private int[] m_TaredOverallAvgPressureArea = new int[] { 0, 0 };

        /// <summary>
        /// The m_ raw overall avg pressure area cm 2.
        /// </summary>
        private double[] m_RawOverallAvgPressureAreaCM2 = new double[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall avg pressure area cm 2.
        /// </summary>
        private double[] m_TaredOverallAvgPressureAreaCM2 = new double[] { 0, 0 };

        /*  Please do not change the data types of the follow members! 
            */

        /// <summary>
        /// The m_ raw overall max pressure.
        /// </summary>
        private volatile float[] m_RawOverallMaxPressure = new float[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall max pressure.
        /// </summary>
        private volatile float[] m_TaredOverallMaxPressure = new float[] { 0, 0 };

        /// <summary>
        /// The m_ raw overall min pressure.
        /// </summary>
        private volatile float[] m_RawOverallMinPressure = new float[] { 0, 0 };

        /// <summary>
        /// The m_ tared overall min pressure.
        /// </summary>
        private volatile float[] m_TaredOverallMinPressure = new float[] { 0, 0 };




        #endregion
        #region Postficial max data corrigations for visualization and color ramps

        /// <summary>
        /// The m_min nm scale.
        /// </summary>
        private float m_MinNmScale;

        #region Visualize Colorize using current values or auto max setting values
        #region AutoMax button

        /// <summary>
        /// The m_auto max scale.
        /// </summary>
        private bool m_AutoMaxScale = false;

        /// <summary>
        /// The m_auto min scale.
        /// </summary>
        private bool m_AutoMinScale = false;
        #endregion
        #endregion


        #endregion

        #endregion

        #region Thresholding
        #region Frame/File based

        #endregion
        #region Live mode fast thresholding

        #endregion
        #endregion

        #region Visualized matrix sensor viewbox sizes

        /// <summary>
        /// The m_ left border view box width.
        /// </summary>
        private double m_LeftBorderViewBoxWidth;

        /// <summary>
        /// The m_ left border view box height.
        /// </summary>
        private double m_LeftBorderViewBoxHeight;

        /// <summary>
        /// The m_ right border view box width.
        /// </summary>
        private double m_RightBorderViewBoxWidth;

        /// <summary>
        /// The m_ right border view box height.
        /// </summary>
        private double m_RightBorderViewBoxHeight;
        #endregion
    }
}

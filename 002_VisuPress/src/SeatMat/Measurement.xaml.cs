using Direct2D;
using Direct2D.Controls;
using Direct2D.Controls.Charts;
using Direct2D.Controls.PressureVisualization;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using TT_FTD2XX_NET;
using VisuPressPlugins;
using System.Runtime.CompilerServices;
using MeasuringComponents.Pressure.MatrixSensor;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// This class provides the data visualization of a MX device
    /// </summary>
    [Guid("75D01F17-36C5-47C4-889F-2F746D47291D")]
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, IVisuPressPage, ITranslation, ILoadFiles
    {
        #region Variables and Constants

        #region Analyse

        /// <summary>
        /// Storage for the average pressure values for each frame when Comparision mode.
        /// </summary>
        float[] m_ComparisionCurrentAvgPressure;

        /// <summary>
        /// Storage for the average area values for the currently selected frame when Comparision mode.
        /// </summary>
        int[] m_ComparisionCurrentAvgPressureArea;

        /// <summary>
        /// Storage for the average area values for the currently selected frame when Comparision mode, converted for the given mm scale.
        /// </summary>
        double[] m_ComparisionCurrentAvgPressureAreaCM2;

        /// <summary>
        /// Storage for the maximum pressure values for each frame when Comparision mode.
        /// </summary>
        float[] m_ComparisionCurrentMaxPressure;

        /// <summary>
        /// Storage for the minimum pressure values for each frame when Comparision mode.
        /// </summary>
        float[] m_ComparisionCurrentMinPressure;

        /// <summary>
        /// Storage for the overall average pressure values when Comparision mode.
        /// </summary>
        float[] m_ComparisionOverallAvgPressure;

        /// <summary>
        /// Storage for the overall average area values when Comparision mode.
        /// </summary>
        int[] m_ComparisionOverallAvgPressureArea;

        /// <summary>
        /// Storage for the overall average area values when Comparision mode, converted for the given mm scale.
        /// </summary>
        double[] m_ComparisionOverallAvgPressureAreaCM2;

        /// <summary>
        /// Storage for the overall maximum pressure values when Comparision mode.
        /// </summary>
        float[] m_ComparisionOverallMaxPressure;

        /// <summary>
        /// Storage for the overall minimum pressure values when Comparision mode.
        /// </summary>
        float[] m_ComparisionOverallMinPressure;
        #endregion

        private DebuggerWindow m_loggerWindow;

        /// <summary>
        /// Guard against starting the hide step for a wait screen twice while it is already
        /// running: the wait screen being hidden, or null.
        /// </summary>
        private WaitScreenCtrl m_ElementWaitScreenCtrlBeingHidden = null;

        /// <summary>
        /// True means no asynchronous start-view click is running. A handler that checks it can
        /// refuse a second click until the first one finishes.
        /// </summary>
        private bool SeatMat_IsAsyncStartViewBtnClickFinished = true;

        /// <summary>
        /// Same re-entry guard as the start-view flag, for the refresh-connection button.
        /// </summary>
        private bool SeatMat_IsAsyncRefreshConnectionBtnClickFinished = true;

        /// <summary>
        /// Starts in the retry stage, so the first connection attempt is treated as a retry from
        /// the UI.
        /// </summary>
        private FtdiCommunication.MatrixSensor.ConnectionStages CurrentConnectionStage = FtdiCommunication.MatrixSensor.ConnectionStages.ConnectUi_Retry;

        private int CurrentConnectedClients;
        private int CurrentConnectedSensors;

        #region Visualization controls

        private Point2F[][] m_arrMassPointsOnVisCache;
        private List<DateTime>[] m_arrVisMasspointTimestamps;
        private Direct2DControl[] m_arrVisCtrlsCanvas;
        private D2DVisualizationCtrlSensor[] m_arrVisCtrls;
        private bool m_bLiveCopWasActive;
        private Direct2DControl[] m_arrCopCtrlsCanvas;
        private D2DVisualizationCtrlCop2Sensors[] m_arrCopCtrls;
        private MatrixSensorChartControl m_GaitProfileChartCtrl;
        private MatrixSensorPreviewChartControl m_ChartPreviewCtrl;

        #endregion

        #region Page loading and reset

        /// <summary>
        /// Starts true, so the first load sees the page as already reset for loading.
        /// </summary>
        private bool m_PageResettedForLoad = true;
        /// <summary>
        /// Starts false; it is the counterpart of the load flag and is not set at construction.
        /// </summary>
        private bool m_PageResettedForUnload = false;
        bool IsChangingConnectionManager = false;

        #endregion

        #region View Elements

        private bool m_bRenderingStoppedUnexpected;
        System.TimeSpan RealPlayTime;

        private float m_OldYLegendWidth = 0;

        private long[] DroppedFrames;
        private long[] PlayedFrames;

        /// <summary>
        /// The volatile keyword covers only this array reference, not its elements, so element
        /// writes from other threads get no visibility guarantee from it. The array holds two
        /// slots, one per stream, both starting at zero ticks.
        /// </summary>
        private volatile int[] m_arrCheckRenderRateLastTicks = new int[] { 0, 0 };
        /// <summary>
        /// Same rule as the previous field: volatile protects the reference, not the two tick
        /// slots, which both start at zero.
        /// </summary>
        private volatile int[] m_arrCheckMustRenderRateLastTicks = new int[] { 0, 0 };

        #endregion

        #region SoloMode

        /// <summary>
        /// With TaskScheduler left null, Parallel calls driven by these options run on the
        /// scheduler Parallel picks by default rather than on a fixed one.
        /// </summary>
        private ParallelOptions ParallelOptionsLive = new ParallelOptions() { TaskScheduler = null };

        /// <summary>
        /// Only the reference is volatile, so a swap of the whole cache is seen at once, while
        /// single element updates inside it are not ordered by this keyword.
        /// </summary>
        private volatile float[][] CachedLastSensorValues;

        /// <summary>
        /// A CancellationTokenSource cannot be reset once cancelled, so restarting visualization
        /// needs a new instance here. It is public, so code outside this class can cancel it.
        /// </summary>
        public CancellationTokenSource VizualizationCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Volatile applies to the reference alone, so per-sensor flags set inside the array still
        /// need their own ordering if they are read across threads.
        /// </summary>
        private volatile bool[] RenderingSensor;
        /// <summary>
        /// Same as the rendering flags: volatile covers only the array reference, not the
        /// per-sensor counts.
        /// </summary>
        private volatile int[] MaxMasspointsSensor;

        private long[] m_arrReadCountRecordDataFramesSensor;

        #endregion

        #region Recorddata

        /// <summary>
        /// Two entries, one per record stream, both starting as not ended.
        /// </summary>
        private bool[] StreamRecordEnded = new bool[] { false, false };
        /// <summary>
        /// Paired with the end flags by index. A result is only meaningful once the matching entry
        /// there is true.
        /// </summary>
        private bool[] StreamRecordFinishResult = new bool[] { false, false };

        private string[] ProgressMessages = null;

        /// <summary>
        /// Null means no end-of-record transfer is pending. A value holds the timestamp captured
        /// when the transfer ended.
        /// </summary>
        private System.Nullable<System.DateTime> m_OnEndRecordTransferData_OriginalTimeStamp = null;
        /// <summary>
        /// Null together with the timestamp field means no transfer end is recorded.
        /// </summary>
        private System.Nullable<System.Guid> m_OnEndRecordTransferData_RecordGuid = null;

        #endregion

        #region Masterdata

        /// <summary>
        /// Volatile so a dialog opened on the UI thread is seen by connection code running
        /// elsewhere, keeping a second reconnect dialog from opening.
        /// </summary>
        private volatile bool ReConnectDialogIsOpen = false;

        #endregion

        /// <summary>
        /// Outer index is the row and inner index the device. Only one row of two entries exists,
        /// so an outer index above zero is out of range.
        /// </summary>
        private System.Windows.Visibility[][] m_VisDevVisibility = new System.Windows.Visibility[][]
        {
                new System.Windows.Visibility[] { System.Windows.Visibility.Visible, System.Windows.Visibility.Visible }
        };

        #region UI Operations

        /// <summary>
        /// Unsigned, so subtracting a larger frame count from it wraps around instead of going
        /// negative.
        /// </summary>
        private ulong streamLengthInFrames;

        /// <summary>
        /// Preset the current visu mode here to prevent UserInterfaceHandler() and document handler from fighting for the page.
        /// </summary>
        private bool ChangingCurrentMode = false;

        /// <summary>
        /// Preset StartingLiveMode here to prevent UserInterfaceHandler() and document handler from fighting for the page.
        /// </summary>
        private bool StartingLiveMode = false;

        /// <summary>
        /// Preset StartingPlayMode here to prevent UserInterfaceHandler() and document handler from fighting for the page.
        /// </summary>
        private bool StartingPlayMode = false;

        /// <summary>
        /// Preset StartingNoneMode here to prevent UserInterfaceHandler() and document handler from fighting for the page.
        /// </summary>
        private bool StartingNoneMode = false;

        private bool m_bMixedHorizontalPosition = false;
        private bool m_bSwitchedHorizontalPosition = false;

        #endregion

        #region RecordMode

        #region Playing instruments

        private bool DownloadingRecord = false;
        private bool UserChoiceOpenJustDownloadedFile = false;
        private bool m_bRecordWasRunningWhileConnecting = false;
        private bool m_IsRecordStopping;
        #endregion

        #endregion

        #region RemarkMode

        /// <summary>
        /// Unsigned coordinates, so a mouse position left of or above the origin cannot be stored
        /// without clamping.
        /// </summary>
        Point2U m_MousePos = new Point2U();

        /// <summary>
        /// Because the ListViewItem clicked at the Scrollview isn't the ListViewItem that is in proccessing of editting, we need this variable to know the right ListViewItem.
        /// </summary>
        private System.Windows.Controls.ListViewItem m_ActiveListViewItem;

        /// <summary>
        /// Helper to know after a ResetListItemControlRequest (this event is side effect of Who-the-fuck-ever Collection-data-model-thing in RemarkListView), 
        /// we have to rearrange the ScrollViewer for a more conveniently user handling 
        /// </summary>
        private ScrollViewer m_RemarkItemListScrollViewer = null;

        protected bool isDragging;
        private Point clickPositionOffset;

        #endregion

        private double m_NewMaxNMScale;
        private int m_MaxLimitSliderXValue;

        private double HeatMapScaleRect_ActualWidth = 0;

        private string[] PressureUnitTextDevice = new string[2];
        private uint m_InputBufferSize = 0;
        /// <summary>
        /// Sized to NumberOfInitiallyLoadedDevices and zero-filled, so a device that has reported
        /// nothing yet shows a signal value of zero.
        /// </summary>
        private sbyte[] m_arrSensorRSSI = Enumerable.Repeat((sbyte)0, NumberOfInitiallyLoadedDevices).ToArray();
        /// <summary>
        /// Same length and zero default as the signal array, indexed by device.
        /// </summary>
        private byte[] m_arrSensorSOCI = Enumerable.Repeat((byte)0, NumberOfInitiallyLoadedDevices).ToArray();
        private string[] m_arrSOCI_ToolTipLabelClients;
        private string[] m_arrSOCI_ToolTipIconClients;
        private System.Windows.Media.Color[] m_arrSOCI_ToolTipIconColorClients;

        #region Colorscale

        /// <summary>
        /// Index into the color scale settings. Zero selects the first entry.
        /// </summary>
        private int m_nColorScaleSettingIdx = 0;

        #endregion

        /// <summary>
        /// To save the tara-status, when pressing "Tara" button
        /// </summary>
        protected bool m_bShowTara = true;

        private bool ForceReInit = false;

        private bool m_bShowSensorPositions = false;

        /// <summary>
        /// -1 means no file download index is active. Valid indexes start at zero.
        /// </summary>
        private int m_CurrentDownloadFileIndex = -1;
        /// <summary>
        /// Volatile so an abort set on one thread is seen by the download loop on another.
        /// </summary>
        private volatile bool FileDownloadIsAborted = false;

        private List<FtdiCommunication.MatrixSensor.IMU.MatrixIMUData> m_lstCurrentIMUData = null;

        #region LiveMarker

        bool m_bIsLiveMarkerListVisible = false;

        /// <summary>
        /// Because the ListViewItem clicked at the Scrollview isn't the ListViewItem that is in proccessing of editting, we need this variable to know the right ListViewItem.
        /// </summary>
        private System.Windows.Controls.ListViewItem m_ActiveLiveMarkerListViewItem;

        /// <summary>
        /// One timestamp string per initially loaded device. Entries stay null until they are set.
        /// </summary>
        private string[] m_arrRecordTimestampHexStringForLiveMarker = new string[NumberOfInitiallyLoadedDevices];
        /// <summary>
        /// Null means no record timestamp is available for live markers.
        /// </summary>
        private System.Nullable<System.DateTime> m_dtRecordTimestampForLiveMarkerUtc = null;

        private System.Windows.Controls.ScrollViewer m_LiveMarkerItemListScrollViewer = null;

        #endregion

        private bool m_bCompareRM_UserChange = false;

        private bool IsSetFlagMode;

        #region ListView

        private Visibility m_VisibilityNoteItems = Visibility.Visible;
        private Visibility m_VisibilityLiveMarkerItems = Visibility.Visible;
        private Visibility m_VisibilityAnalyseMarkerItems = Visibility.Visible;
        private Visibility m_VisibilityReferenceMarkerItems = Visibility.Visible;
        #endregion

        #region Command Menu
        /// <summary>
        /// Set while a record export holds its lock, so a second export request can be refused.
        /// </summary>
        bool IsExportRecLockStarted = false;

        bool IsRecordButtonOptionClicked = false;

        /// <summary>
        /// Same role as the record export flag, for CSV export.
        /// </summary>
        bool IsExportCsvLockStarted = false;
        #endregion

        private bool m_bUseAbsoluteTimeStamps = false;

        double m_CmdBarButtonLabelsOpacity;

        bool IsOpen;

        #region CalibrationWizard

        int m_CurrentCalibrationStep;

        System.Windows.Media.SolidColorBrush m_InitialStatisticBrush;

        bool m_CalibrationWizardVisible = false;

        private SensorThresholdParameters[] m_arrCurrentCalibratedThresholds;

        #endregion

        #region Playlines

        private volatile int m_CurrentFrame = 0;
        /// <summary>
        /// Public and volatile because playback state is read and written across threads. Each flag
        /// is a plain bool, so a combined check of several flags is not atomic.
        /// </summary>
        public volatile bool PlayRecordFirstStreamIsFinished;
        public volatile bool PlayRecordFirstStreamIsStopped;
        public volatile bool PlayRecordLeftFinished;
        public volatile bool PlayRecordRightFinished;

        System.TimeSpan[] m_arrFramesTimeKeyLine;

        float[][][] m_arrClientsFrameSensorValueLine;
        FtdiCommunication.MatrixSensor.IMU.MatrixIMUData[][] m_arrClientsFrameIMUValueLine;

        #endregion

        #region Playing

        /// <summary>
        /// Starts at zero, the value before any speed is chosen.
        /// </summary>
        private short m_uiPlaySpeedFactor = 0;

        /// <summary>
        /// Null means no shared playback task has been started yet.
        /// </summary>
        public Task SharedPlayingTask = null;
        /// <summary>
        /// Same rule as the visualization source: once cancelled it stays cancelled and must be
        /// replaced before playback can be cancelled again.
        /// </summary>
        public CancellationTokenSource PlayingDataCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Volatile so the playback thread and the UI see the same working, pause and stop requests
        /// without locking.
        /// </summary>
        protected volatile bool IsPlayingDataThreadWorking = false;
        protected volatile bool IsPausePlayingData = false;
        protected volatile bool ShallPlayingData = false;
        protected volatile bool ShallStopPlayingData = false;

        private long PlaySyncDroppedFrames = 0;
        private long PlaySyncPlayedFrames = 0;

        #endregion

        private bool m_IsPlayControlVisible;

        private bool m_VisualizationToolsVisible;

        /// <summary>
        /// To save the current visualization mode (Update-Type: Fast or Detailled). Is also used when comparing live response maps.
        /// </summary>
        private ChartUpdateMode m_eUpdateMode = EnumNet.Get<ChartUpdateMode>(ChartUpdateMode.Detailled);

        #endregion

        #region Remarks

        #region Functions

#pragma warning disable 0414
        private int m_LastPageItemOffset = 0;
        private int m_ChartItemIndex = 0;
        private int m_ChartPage = 0;
        private bool m_bMustUpdateContent = true;

        /// <summary>
        /// -1 means no start chart index has been chosen.
        /// </summary>
        private int m_StartChartIndex = -1;
        /// <summary>
        /// -1 means no end chart index has been chosen. Together with the start index, it marks an
        /// empty range.
        /// </summary>
        private int m_EndChartIndex = -1;
        private int m_NewCurrentFrame;
        private int m_FramePositionSliderXValue;
#pragma warning restore 0414

        #endregion

        #region Compare

        private bool m_RecordSelected = false;
        private bool m_RecordSelectionCanceled = false;
        private WaitScreenCtrl RecordListWaitScreenCtrl;

        #region Accessed by VisuPress.Sport.Ski.Pages.SeatMat.MeasurementPage.MeasurementXAML_Helper.cs as well.
        /// <summary>
        /// Also read and written by the XAML helper file of this page, so changes to its null
        /// handling affect that file too.
        /// </summary>
        private SeatMatDataRecord m_CurrentFastDataRecord = null;
        /// <summary>
        /// Shared with the same helper file. Null means no data record is loaded.
        /// </summary>
        private SeatMatDataRecord m_CurrentDataRecord = null;
        #endregion

        #endregion

        #endregion

        #region Analyse

        #region Playing and functions

        /// <summary>
        /// Volatile covers only the outer reference. A new set of frame lines must be built fully
        /// before it is assigned here.
        /// </summary>
        private volatile float[][][] m_arrClientFrameGaitProfileRawValuesLine;
        /// <summary>
        /// Tared counterpart of the raw gait profile lines, under the same volatile rule.
        /// </summary>
        private volatile float[][][] m_arrClientFrameGaitProfileTaredValuesLine;

        /// <summary>
        /// Null until a frame is selected. It holds one entry per device.
        /// </summary>
        public MatrixSensorsAnalyseFrame[] m_Analyse_CurrentlySelectedFrameRaw = null;

        /// <summary>
        /// Tared counterpart of the raw selected frame, and null under the same condition.
        /// </summary>
        protected MatrixSensorsAnalyseFrame[] m_Analyse_CurrentlySelectedFrameTared = null;

        /// <summary>
        /// Saving the nearest frame to the currently selected frame which contains the maximum pressure for each sensor.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_MaxPressureFrameRaw;

        /// <summary>
        /// Saving the nearest frame to the currently selected frame which contains the maximum pressure for each sensor.
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_MaxPressureFrameTared;

        /// <summary>
        /// Saving the nearest frame to the currently selected frame which contains the average pressure for each sensor, wrapped
        /// by a logic object which contains also the new continuous frame space of the computed average pressure frame (that does
        /// not contain pixels of one frame but the averaged pixels of all frames).
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_AvgPressureFrameRaw;

        /// <summary>
        /// Saving the nearest frame to the currently selected frame which contains the average pressure for each sensor, wrapped
        /// by a logic object which contains also the new continuous frame space of the computed average pressure frame (that does
        /// not contain pixels of one frame but the averaged pixels of all frames).
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_AvgPressureFrameTared;

        /// <summary>
        /// Saving the nearest frame to the currently selected frame which contains the difference pressure for each sensor, wrapped
        /// by a logic object which contains also the new continuous frame space of the computed difference pressure frame (that does
        /// not contain pixels of one frame but the differed pixels of all frames).
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_DiffPressureFrameRaw;

        /// <summary>
        /// Saving the nearest frame to the currently selected frame which contains the difference pressure for each sensor, wrapped
        /// by a logic object which contains also the new continuous frame space of the computed difference pressure frame (that does
        /// not contain pixels of one frame but the differed pixels of all frames).
        /// </summary>
        private MatrixSensorsAnalyseFrame[] m_Analyse_DiffPressureFrameTared;

        /// <summary>
        /// Contains for each device for each sensor the frame index of the previous frame (latest one if allowing returning to start) from the currently selected frame when the given sensor had the maximum pressure value.
        /// The value of each pixel is returned, because on which sensor the maximum pressure applies is unknown. Contains only zeros if no frame is currently selected.
        /// </summary>
        private int[][] m_FrameIndexWithMaxPressureSensorRaw;

        /// <summary>
        /// Same as <see cref="m_FrameIndexWithMaxPressureSensorRaw"/> but for tared values.
        /// </summary>
        private int[][] m_FrameIndexWithMaxPressureSensorTared;

        /// <summary>
        /// Contain the massapoints coordinates directly computed inside a new visualizer structure for the multiple selected pressure distribution frames.
        /// </summary>
        private volatile Point2F[][][] m_arrAnalyseSensorMassPointsRaw = null;

        /// <summary>
        /// Same as <see cref="m_arrAnalyseSensorMassPointsRaw"/> but for tared values.
        /// </summary>
        private volatile Point2F[][][] m_arrAnalyseSensorMassPointsTared = null;

        /// <summary>
        /// A pointer to all implemented Analysis ToolBar elements for the adapted analyse tools
        /// Pair: Button is always on/off, bool for visibility after opening analyse mode
        /// </summary>
        private Dictionary<Button, bool> m_AnalyseToolBarButtons;

        #endregion

        #endregion

        #region Comparision

        #region Current

        private float[] m_CurrentAvgPressure;

        private int[] m_CurrentAvgPressureArea;

        private double[] m_CurrentAvgPressureAreaCM2;

        private float[] m_CurrentMaxPressure;

        private float[] m_CurrentMinPressure;

        #endregion

        #region Overall

        /// <summary>
        /// Raw and tared overall values are kept in separate parallel arrays, so both must be
        /// updated when a device is added.
        /// </summary>
        private float[] m_RawOverallAvgPressure;
        private float[] m_TaredOverallAvgPressure;

        private int[] m_RawOverallAvgPressureArea;
        private int[] m_TaredOverallAvgPressureArea;

        private double[] m_RawOverallAvgPressureAreaCM2;
        private double[] m_TaredOverallAvgPressureAreaCM2;

        /// <summary>
        /// Volatile applies to the reference. Replacing the whole array is seen at once, but single
        /// element writes are not ordered by it.
        /// </summary>
        private volatile float[] m_RawOverallMaxPressure;
        private volatile float[] m_TaredOverallMaxPressure;

        /// <summary>
        /// Same volatile rule as the overall maxima, for the raw and tared minima.
        /// </summary>
        private volatile float[] m_RawOverallMinPressure;
        private volatile float[] m_TaredOverallMinPressure;
        #endregion 

        #endregion

        #region Configuration

        private int SensorTitlePosition;

        private float m_MinNmScale;
        private bool m_AutoMaxScale;
        private bool m_AutoMinScale;

        #endregion
    }
}

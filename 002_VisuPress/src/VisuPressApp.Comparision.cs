using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Helpers;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.Navigation;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using Forms = System.Windows.Forms;

namespace VisuPress
{
    /// <summary>
    /// Comparison of two records: the instance of the current recording starts a second instance of
    /// the program for the reference recording. Each instance hosts a ComparisionServiceImpl on a
    /// named pipe of this machine (one address per role) and calls the other one's service through
    /// a client proxy (ProxySend_*). The service's events are the app's ...ForComparision events.
    /// </summary>
    public partial class VisuPressApp
    {
        #region Fields

        /// <summary>
        /// Command line of the reference instance: ComparisionArgument, the process id of the current
        /// instance, the reference record file.
        /// </summary>
        private const string ComparisionArgument = "-comparision";
        private const string ComparisionAddressFormat = "net.pipe://localhost/VisuPress/Comparision/{0}/{1}";

        private readonly ComparisionServiceImpl m_ComparisionService = new ComparisionServiceImpl(VisuPressComparisionInstanceType.None);
        private ServiceHost m_ComparisionServiceHost;
        private DuplexChannelFactory<IIpcComparisionService> m_ComparisionChannelFactory;
        private IIpcComparisionService m_ComparisionProxy;

        /// <summary>
        /// Process id of the current-recording instance; it names the addresses of both services.
        /// </summary>
        private int m_nComparisionProcessId;

        #endregion

        #region Comparision state

        /// <summary>
        /// Role of this instance in a comparison (None without comparison).
        /// </summary>
        public VisuPressComparisionInstanceType ThisInstanceComparisionType { get; private set; } = VisuPressComparisionInstanceType.None;

        /// <summary>
        /// True while this instance takes part in a comparison.
        /// </summary>
        public bool IsComparisionModeRunning { get; private set; }

        /// <summary>
        /// Set by the page while it prepares a comparison; StartComparision ends it.
        /// </summary>
        public bool IsComparisionModeStarting { get; set; }

        /// <summary>
        /// The record the reference instance shows.
        /// </summary>
        public RecordInfo ThisInstanceReferenceRecordingInfo { get; private set; }

        /// <summary>
        /// Window title part that tells the two instances apart.
        /// </summary>
        public string GetComparisionWindowsTitlePart()
        {
            string strRole = (ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                ? VisuPress.Properties.VisuPressMainWindow.ComparisionModeReference
                : VisuPress.Properties.VisuPressMainWindow.ComparisionModeCurrent;
            return VisuPress.Properties.VisuPressMainWindow.ComparisionModeWindowsTitlePart + " " + strRole;
        }

        #endregion

        #region Start and finish

        /// <summary>
        /// Starts the comparison of the current with the reference record: hosts this instance's
        /// service and starts the reference instance, which opens the reference record.
        /// </summary>
        public void StartComparision(Guid masterDataId, RecordInfoCore currentRecording, RecordInfoCore referenceRecording)
        {
            try
            {
                m_nComparisionProcessId = Process.GetCurrentProcess().Id;
                ThisInstanceComparisionType = VisuPressComparisionInstanceType.CurrentRecording;

                m_ComparisionService.IpcComparisionInstanceType = VisuPressComparisionInstanceType.CurrentRecording;
                m_ComparisionService.MasterDataId = masterDataId;
                m_ComparisionService.CurrentRecording = currentRecording;
                m_ComparisionService.ReferenceRecording = referenceRecording;
                m_ComparisionService.ReferenceScreenIndex = GetReferenceScreenIndex();
                m_ComparisionService.ComparisionFinished -= ComparisionService_ComparisionFinished;
                m_ComparisionService.ComparisionFinished += ComparisionService_ComparisionFinished;
                m_ComparisionService.ComparisionModeStarted = true;
                OpenComparisionServiceHost();

                // The reference instance opens its record as a record file given on the command line:
                // with the database server, a file named by the record id in the folder of the master data
                string strReferenceFile = UseDataBaseServer
                    ? System.IO.Path.Combine(masterDataId.ToString(), referenceRecording.Id + new GeneralSettings().GetVisuPressRecordDataFileExtension())
                    : referenceRecording.RecordFile;
                Process.Start(ExecutablePath, ComparisionArgument + " " + m_nComparisionProcessId + " \"" + strReferenceFile + "\"");
                IsComparisionModeRunning = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("StartComparision() failed!", ex);
                EndComparision();
            }
            finally
            {
                IsComparisionModeStarting = false;
            }
        }

        /// <summary>
        /// Reference instance: reads its role from the command line and learns the reference record
        /// from the current instance.
        /// </summary>
        private async Task InitComparisionFromArguments(string[] args)
        {
            int nArgIdx = Array.IndexOf(args, ComparisionArgument);
            if ((nArgIdx < 0) || (nArgIdx + 1 >= args.Length) || !int.TryParse(args[nArgIdx + 1], out m_nComparisionProcessId))
            {
                return;
            }

            try
            {
                ThisInstanceComparisionType = VisuPressComparisionInstanceType.ReferenceRecording;
                m_ComparisionService.IpcComparisionInstanceType = VisuPressComparisionInstanceType.ReferenceRecording;
                OpenComparisionServiceHost();

                IIpcComparisionService proxy = GetComparisionProxy();
                m_ComparisionService.MasterDataId = proxy.GetMasterDataId();
                m_ComparisionService.ReferenceRecording = proxy.GetReferenceRecording();
                m_ComparisionService.ComparisionModeStarted = true;
                ThisInstanceReferenceRecordingInfo = await RecordInfo.FromCore(m_ComparisionService.ReferenceRecording);
                IsComparisionModeRunning = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("InitComparisionFromArguments() failed!", ex);
                EndComparision();
            }
        }

        /// <summary>
        /// Current instance: the reference instance ends the comparison, so it ends here too.
        /// </summary>
        private Task<bool> ComparisionService_ComparisionFinished()
        {
            EndComparision();
            return Task.FromResult(true);
        }

        private void EndComparision()
        {
            bool bWasComparisionModeRunning = IsComparisionModeRunning;

            // The current instance hid its navigation menu for the side-by-side view (single
            // monitor): it is back once the comparison is over
            if (IsComparisionModeRunning && (ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording) && (MainWindowBusinessLogic != null))
            {
                MainWindowBusinessLogic.TackMainWindow.Dispatcher.Invoke(() => MainWindowBusinessLogic.TackMainWindow.NavigationMenu.Visibility = Visibility.Visible);
            }

            IsComparisionModeRunning = false;
            ThisInstanceComparisionType = VisuPressComparisionInstanceType.None;
            m_ComparisionService.ComparisionModeStarted = false;
            m_ComparisionService.IpcComparisionInstanceType = VisuPressComparisionInstanceType.None;
            DropComparisionProxy(null, null);
            m_ComparisionServiceHost?.Abort();
            m_ComparisionServiceHost = null;

            // The measurement page shown now leaves the ended comparison (either side ended it):
            // with the state reset above, its bindings drop the reference and difference columns
            // and the comparison label, and its statistic tabs and compare marker pairs are reset
            if (bWasComparisionModeRunning && (MainWindowBusinessLogic != null))
            {
                MainWindowBusinessLogic.TackMainWindow.Dispatcher.Invoke(() =>
                {
                    (MainWindowBusinessLogic.TackMainWindow.CurrentPage as PlantaPress.Measurement)?.OnComparisionModeStopped();
                    (MainWindowBusinessLogic.TackMainWindow.CurrentPage as SeatMat.Measurement)?.OnComparisionModeStopped();
                });
            }
        }

        #endregion

        #region Service host and proxy

        private string GetComparisionAddress(VisuPressComparisionInstanceType instanceType)
        {
            return string.Format(ComparisionAddressFormat, m_nComparisionProcessId, instanceType);
        }

        private void OpenComparisionServiceHost()
        {
            m_ComparisionServiceHost = new ServiceHost(m_ComparisionService);
            m_ComparisionServiceHost.AddServiceEndpoint(typeof(IIpcComparisionService), ComparisionServiceImpl.CreateBinding(), GetComparisionAddress(ThisInstanceComparisionType));
            m_ComparisionServiceHost.Open();
        }

        /// <summary>
        /// Client proxy to the other instance's service, created on first use; null outside a
        /// comparison.
        /// </summary>
        private IIpcComparisionService GetComparisionProxy()
        {
            if ((m_ComparisionProxy == null) && (ThisInstanceComparisionType != VisuPressComparisionInstanceType.None))
            {
                VisuPressComparisionInstanceType otherInstanceType = (ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                    ? VisuPressComparisionInstanceType.ReferenceRecording
                    : VisuPressComparisionInstanceType.CurrentRecording;

                m_ComparisionChannelFactory = new DuplexChannelFactory<IIpcComparisionService>(new InstanceContext(new ClientCallback()),
                                                                                               ComparisionServiceImpl.CreateBinding(),
                                                                                               new EndpointAddress(GetComparisionAddress(otherInstanceType)));
                m_ComparisionProxy = m_ComparisionChannelFactory.CreateChannel();
            }
            return m_ComparisionProxy;
        }

        /// <summary>
        /// Drops a failed proxy (a faulted channel can't be used again), so the next call connects anew.
        /// </summary>
        private void DropComparisionProxy(string strCaller, Exception ex)
        {
            if (ex != null)
            {
                Logger.LogException(strCaller + "() failed!", ex);
            }
            m_ComparisionChannelFactory?.Abort();
            m_ComparisionChannelFactory = null;
            m_ComparisionProxy = null;
        }

        #endregion

        #region Screens and GUI of the two instances

        /// <summary>
        /// Index of the screen the reference instance should use: another screen than the one of
        /// this window if there is one.
        /// </summary>
        private int GetReferenceScreenIndex()
        {
            Forms.Screen[] arrScreens = Forms.Screen.AllScreens;
            Forms.Screen ownScreen = Forms.Screen.FromHandle(new WindowInteropHelper(MainWindow).Handle);
            int nOwnIdx = Array.IndexOf(arrScreens, ownScreen);
            for (int i = 0; i < arrScreens.Length; i++)
            {
                if (i != nOwnIdx)
                {
                    return i;
                }
            }
            return Math.Max(nOwnIdx, 0);
        }

        /// <summary>
        /// Reference instance: moves the main window onto the screen the current instance chose.
        /// </summary>
        public void MoveToReferenceScreen()
        {
            try
            {
                int nScreenIdx = GetComparisionProxy().GetReferenceScreenIndex();
                Forms.Screen[] arrScreens = Forms.Screen.AllScreens;
                if ((nScreenIdx >= 0) && (nScreenIdx < arrScreens.Length))
                {
                    System.Drawing.Rectangle area = arrScreens[nScreenIdx].WorkingArea;
                    MainWindow.WindowState = WindowState.Normal;
                    MainWindow.Left = area.Left;
                    MainWindow.Top = area.Top;
                    MainWindow.Width = area.Width;
                    MainWindow.Height = area.Height;
                    MainWindow.WindowState = WindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                DropComparisionProxy(nameof(MoveToReferenceScreen), ex);
            }
        }

        /// <summary>
        /// Reference instance: the page commands (sub menu) are given by the current instance.
        /// </summary>
        public void HideReferenceMeasurementPageCmdBar()
        {
            foreach (NavigationMenuItem menuItem in MainWindowBusinessLogic.TackMainWindow.NavigationMenu.SubMenu.MenuItemsSource)
            {
                MainWindowBusinessLogic.HideSubMenuItem(menuItem.Name);
            }
        }

        /// <summary>
        /// Reference instance: no other page than the reference record can be started (main menu).
        /// </summary>
        public void HideReferenceMeasurementStartMenu()
        {
            foreach (NavigationMenuItem menuItem in MainWindowBusinessLogic.TackMainWindow.NavigationMenu.MainMenu.MenuItemsSource)
            {
                MainWindowBusinessLogic.HideMainMenuItem(menuItem.Name);
            }
        }

        /// <summary>
        /// Playback of the compared record started: the window title names the role of this instance.
        /// </summary>
        public async Task UpdateGuiForStartComparision()
        {
            await MainWindow.Dispatcher.InvokeAsync(() =>
            {
                MainWindowBusinessLogic.TackMainWindow.WindowTitle = GetComparisionWindowsTitlePart();
            });
        }

        /// <summary>
        /// The other instance is busy (e.g. shows a plug-in screen): this window is locked meanwhile.
        /// </summary>
        public async Task VisuPressApp_IsGuiEnabledStatusChangedForComparision(bool newIsEnabledStatus)
        {
            await MainWindow.Dispatcher.InvokeAsync(() => MainWindow.IsEnabled = newIsEnabledStatus);
        }

        #endregion

        #region Events of the other instance (ComparisionServiceImpl)

        /// <summary>
        /// The other instance pressed an analyse toolbar button; this instance presses the same.
        /// </summary>
        public event NotifyToolbarButtonPressed AnalyseToolbarButtonPressedForComparision
        {
            add => m_ComparisionService.AnalyseToolbarButtonPressed += value;
            remove => m_ComparisionService.AnalyseToolbarButtonPressed -= value;
        }

        /// <summary>
        /// The other instance switched a visualization command menu button; this instance switches the same.
        /// </summary>
        public event NotifyToolbarButtonSwitchPressed VisCmdMenuButtonPressedForComparision
        {
            add => m_ComparisionService.VisCmdMenuButtonPressed += value;
            remove => m_ComparisionService.VisCmdMenuButtonPressed -= value;
        }

        /// <summary>
        /// The other instance locks or unlocks its window.
        /// </summary>
        public event NotifyChangeGuiIsEnabledStatus IsGuiEnabledStatusChangedForComparision
        {
            add => m_ComparisionService.IsGuiEnabledStatusChangedRequest += value;
            remove => m_ComparisionService.IsGuiEnabledStatusChangedRequest -= value;
        }

        /// <summary>
        /// The other instance changed the limits of its pressure scale.
        /// </summary>
        public event NotifyNewScaleLimitsReceived NewScaleLimitsReceivedForComparision
        {
            add => m_ComparisionService.NewScaleLimitsReceived += value;
            remove => m_ComparisionService.NewScaleLimitsReceived -= value;
        }

        /// <summary>
        /// The other instance sent the statistic of its current frame.
        /// </summary>
        public event NotifyNewStatisticDataReceived NewCurrentStatisticDataReceivedForComparision
        {
            add => m_ComparisionService.NewCurrentStatisticDataReceived += value;
            remove => m_ComparisionService.NewCurrentStatisticDataReceived -= value;
        }

        /// <summary>
        /// The other instance sent the statistic of its whole record.
        /// </summary>
        public event NotifyNewStatisticDataReceived NewOverallStatisticDataReceivedForComparision
        {
            add => m_ComparisionService.NewOverallStatisticDataReceived += value;
            remove => m_ComparisionService.NewOverallStatisticDataReceived -= value;
        }

        /// <summary>
        /// The other instance sent its reference markers.
        /// </summary>
        public event NotifyReferenceMarkerItemsReceived NotifyReferenceMarkerItemsReceivedForComparision
        {
            add => m_ComparisionService.NewReferenceMarkerItemsReceived += value;
            remove => m_ComparisionService.NewReferenceMarkerItemsReceived -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for description and date of its record.
        /// </summary>
        public event NotifyReferenceRecordDescriptionAnDateRequest NotifyReferenceRecordDescriptionAndDateRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.ReferenceRecordDescriptionAndDateRequest += value;
            remove => m_ComparisionService.ReferenceRecordDescriptionAndDateRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for its number of sensors.
        /// </summary>
        public event NotifyReferenceSensorCountRequest NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.ReferenceSensorCountRequest += value;
            remove => m_ComparisionService.ReferenceSensorCountRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for its pressure unit texts.
        /// </summary>
        public event NotifyTextFromReference NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.PressureUnitsTextFromReferenceRequest += value;
            remove => m_ComparisionService.PressureUnitsTextFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for the serial numbers of its sensors.
        /// </summary>
        public event NotifyTextFromReference NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.SerialNumberTextFromReferenceRequest += value;
            remove => m_ComparisionService.SerialNumberTextFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for the sensor type texts.
        /// </summary>
        public event NotifyTextFromReference NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.SensorTypeTextFromReferenceRequest += value;
            remove => m_ComparisionService.SensorTypeTextFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for the sensor size texts.
        /// </summary>
        public event NotifyTextFromReference NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.SensorSizeTextFromReferenceRequest += value;
            remove => m_ComparisionService.SensorSizeTextFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for the minimum of its pressure scale.
        /// </summary>
        public event NotifyScaleLimitFromReference NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.ScaleMinimumFromReferenceRequest += value;
            remove => m_ComparisionService.ScaleMinimumFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for the maximum of its pressure scale.
        /// </summary>
        public event NotifyScaleLimitFromReference NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.ScaleMaximumFromReferenceRequest += value;
            remove => m_ComparisionService.ScaleMaximumFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance whether it shows tared values.
        /// </summary>
        public event NotifyIsTaraSelectedInReference NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.IsTaraSelectedInReferenceRequest += value;
            remove => m_ComparisionService.IsTaraSelectedInReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for its reference markers.
        /// </summary>
        public event NotifyReferenceMarkerFromReferenceRequest NotifyReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.ReferenceMarkerFromReferenceRequest += value;
            remove => m_ComparisionService.ReferenceMarkerFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for statistic frames.
        /// </summary>
        public event NotifyStatisticFramesFromReferenceRequest NotifyStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.StatisticFramesFromReferenceRequest += value;
            remove => m_ComparisionService.StatisticFramesFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for the statistic of a reference marker.
        /// </summary>
        public event NotifyStatisticFramesForReferenceMarkerFromReferenceRequest NotifyStatisticFramesForReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.StatisticFramesForReferenceMarkerFromReferenceRequest += value;
            remove => m_ComparisionService.StatisticFramesForReferenceMarkerFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for visualization images of sensor values.
        /// </summary>
        public event NotifyVisualizationImagesFromReference NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.VisualizationImagesFromReferenceRequest += value;
            remove => m_ComparisionService.VisualizationImagesFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for visualization images with reference markers.
        /// </summary>
        public event NotifyVisualizationImagesWithReferenceMarkerFromReference NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.VisualizationImagesWithReferenceMarkerFromReferenceRequest += value;
            remove => m_ComparisionService.VisualizationImagesWithReferenceMarkerFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for visualization images with the mass point history.
        /// </summary>
        public event NotifyVisualizationImagesWithMasspointHistory NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.VisualizationImagesWithMasspointHistoryFromReferenceRequest += value;
            remove => m_ComparisionService.VisualizationImagesWithMasspointHistoryFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for its center of pressure image.
        /// </summary>
        public event NotifyVisualizationCopImage NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.VisualizationCopImageFromReferenceRequest += value;
            remove => m_ComparisionService.VisualizationCopImageFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for an image of its pressure scale.
        /// </summary>
        public event NotifyVisualizationScaleImage NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.VisualizationScaleImageFromReferenceRequest += value;
            remove => m_ComparisionService.VisualizationScaleImageFromReferenceRequest -= value;
        }

        /// <summary>
        /// The current instance asks the reference instance for the border images of its sensors.
        /// </summary>
        public event NotifyVisualizationBorderImage NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin
        {
            add => m_ComparisionService.VisualizationBorderImageFromReferenceRequest += value;
            remove => m_ComparisionService.VisualizationBorderImageFromReferenceRequest -= value;
        }
        #endregion

        #region Calls to the other instance

        /// <summary>
        /// Calls the other instance's service. Outside a comparison, or when the call fails, the
        /// caller gets defaultValue (the failure is logged and the proxy dropped).
        /// </summary>
        private T CallOtherInstance<T>(Func<IIpcComparisionService, T> call, T defaultValue, string strCaller)
        {
            IIpcComparisionService proxy = GetComparisionProxy();
            if (proxy != null)
            {
                try
                {
                    return call(proxy);
                }
                catch (Exception ex)
                {
                    DropComparisionProxy(strCaller, ex);
                }
            }
            return defaultValue;
        }

        private async Task<T> CallOtherInstanceAsync<T>(Func<IIpcComparisionService, Task<T>> call, T defaultValue, string strCaller)
        {
            IIpcComparisionService proxy = GetComparisionProxy();
            if (proxy != null)
            {
                try
                {
                    return await call(proxy);
                }
                catch (Exception ex)
                {
                    DropComparisionProxy(strCaller, ex);
                }
            }
            return defaultValue;
        }

        private Task CallOtherInstanceAsync(Func<IIpcComparisionService, Task> call, string strCaller)
        {
            return CallOtherInstanceAsync(async proxy => { await call(proxy); return true; }, false, strCaller);
        }

        /// <summary>
        /// Switches the visualization command menu button of the other instance as here; false outside a comparison.
        /// </summary>
        public Task<bool> ProxySend_NotifyPressVisCmdMenuButtonForComparision(string btnName, bool newState)
            => CallOtherInstanceAsync(proxy => proxy.NotifyPressVisCmdMenuButtonForComparision(btnName, newState), false, nameof(ProxySend_NotifyPressVisCmdMenuButtonForComparision));

        /// <summary>
        /// Sends the new limits of the pressure scale to the other instance.
        /// </summary>
        public Task ProxySend_NewScaleLimits(float newMinScale, float newMaxScale)
            => CallOtherInstanceAsync(proxy => proxy.NotifyNewScaleLimits(newMinScale, newMaxScale), nameof(ProxySend_NewScaleLimits));

        /// <summary>
        /// Sends the statistic of the current frame of a visualization to the other instance; a
        /// caller that does not count frames sends 0 as frame counter.
        /// </summary>
        public Task ProxySend_NotifyNewCurrentStatisticData(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter = 0)
            => CallOtherInstanceAsync(proxy => proxy.NotifyNewCurrentStatisticData(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter), nameof(ProxySend_NotifyNewCurrentStatisticData));

        /// <summary>
        /// Sends the statistic of the whole record of a visualization to the other instance.
        /// </summary>
        public Task ProxySend_NotifyNewOverallStatisticData(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
            => CallOtherInstanceAsync(proxy => proxy.NotifyNewOverallStatisticData(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter), nameof(ProxySend_NotifyNewOverallStatisticData));

        /// <summary>
        /// Sends the reference markers (and the active one) to the other instance.
        /// </summary>
        public Task ProxySend_NotifyReferenceMarkerItems(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker = null, bool doWink = false)
            => CallOtherInstanceAsync(proxy => proxy.NotifyReferenceMarkerItems(arrReferenceMarker, activeReferenceMarker, doWink), nameof(ProxySend_NotifyReferenceMarkerItems));

        /// <summary>
        /// Locks or unlocks the window of the other instance.
        /// </summary>
        public Task ProxySend_ChangeIsGuiEnabledStatus(bool isEnabled)
            => CallOtherInstanceAsync(proxy => proxy.ChangeIsGuiEnabledStatus(isEnabled), nameof(ProxySend_ChangeIsGuiEnabledStatus));

        /// <summary>
        /// Tells the other instance that the comparison ends; false outside a comparison. The other
        /// instance ends its side on it (the reference instance closes); this instance ends its own
        /// side here and closes its service host, so a next comparison can host at its address.
        /// </summary>
        public async Task<bool> ProxySend_NotifyFinishComparision()
        {
            bool bRes = await CallOtherInstanceAsync(proxy => proxy.NotifyFinishComparision(), false, nameof(ProxySend_NotifyFinishComparision));
            EndComparision();
            return bRes;
        }

        /// <summary>
        /// Description and date of the reference record, or null.
        /// </summary>
        public string ProxySend_GetRecordDescriptionAndDateFromReference()
            => CallOtherInstance(proxy => proxy.GetRecordDescriptionAndDateFromReference(), null, nameof(ProxySend_GetRecordDescriptionAndDateFromReference));

        /// <summary>
        /// Number of sensors of the reference record, or -1.
        /// </summary>
        public int ProxySend_GetSensorCountFromReference()
            => CallOtherInstance(proxy => proxy.GetSensorCountFromReference(), -1, nameof(ProxySend_GetSensorCountFromReference));

        /// <summary>
        /// Pressure unit texts of the reference instance, or null.
        /// </summary>
        public string[] ProxySend_GetPressureUnitsTextFromReference()
            => CallOtherInstance(proxy => proxy.GetPressureUnitsTextFromReference(), null, nameof(ProxySend_GetPressureUnitsTextFromReference));

        /// <summary>
        /// Serial numbers of the reference sensors, or null.
        /// </summary>
        public string[] ProxySend_GetSerialNumberTextFromReference()
            => CallOtherInstance(proxy => proxy.GetSerialNumberTextFromReference(), null, nameof(ProxySend_GetSerialNumberTextFromReference));

        /// <summary>
        /// Sensor type texts of the reference record, or null.
        /// </summary>
        public string[] ProxySend_GetSensorTypeTextFromReference()
            => CallOtherInstance(proxy => proxy.GetSensorTypeTextFromReference(), null, nameof(ProxySend_GetSensorTypeTextFromReference));

        /// <summary>
        /// Sensor size texts of the reference record, or null.
        /// </summary>
        public string[] ProxySend_GetSensorSizeTextFromReference()
            => CallOtherInstance(proxy => proxy.GetSensorSizeTextFromReference(), null, nameof(ProxySend_GetSensorSizeTextFromReference));

        /// <summary>
        /// Minimum of the reference pressure scale, or null.
        /// </summary>
        public float? ProxySend_GetScaleMinimumFromReference()
            => CallOtherInstance(proxy => proxy.GetScaleMinimumFromReference(), null, nameof(ProxySend_GetScaleMinimumFromReference));

        /// <summary>
        /// Maximum of the reference pressure scale, or null.
        /// </summary>
        public float? ProxySend_GetScaleMaximumFromReference()
            => CallOtherInstance(proxy => proxy.GetScaleMaximumFromReference(), null, nameof(ProxySend_GetScaleMaximumFromReference));

        /// <summary>
        /// Whether the reference instance shows tared values, or null.
        /// </summary>
        public bool? ProxySend_GetIsTaraSelectedInReference()
            => CallOtherInstance(proxy => proxy.GetIsTaraSelectedInReference(), null, nameof(ProxySend_GetIsTaraSelectedInReference));

        /// <summary>
        /// Reference markers of the reference instance, or null.
        /// </summary>
        public Task<ReferenceMarkerItem[]> ProxySend_GetReferenceMarkerFromReference()
            => CallOtherInstanceAsync(proxy => proxy.GetReferenceMarkerFromReference(), null, nameof(ProxySend_GetReferenceMarkerFromReference));

        /// <summary>
        /// Statistic frames of the given kind from the reference record, or null.
        /// </summary>
        public Task<FrameStatistic[]> ProxySend_GetStatisticFramesFromReference(StatisticFrameType statisticFrameType, bool useTaredValues)
            => CallOtherInstanceAsync(proxy => proxy.GetStatisticFramesFromReference(statisticFrameType, useTaredValues), null, nameof(ProxySend_GetStatisticFramesFromReference));

        /// <summary>
        /// Statistic of a reference marker of the reference record, or null.
        /// </summary>
        public Task<FrameStatistic> ProxySend_GetStatisticFramesForReferenceMarkerFromReference(ReferenceMarkerItem referenceMarker, bool useTaredValues)
            => CallOtherInstanceAsync(proxy => proxy.GetStatisticFramesForReferenceMarkerFromReference(referenceMarker, useTaredValues), null, nameof(ProxySend_GetStatisticFramesForReferenceMarkerFromReference));

        /// <summary>
        /// Visualization images of the sensor values rendered by the reference instance, or null.
        /// </summary>
        public Task<ImgDataContainer[]> ProxySend_GetVisualizationImagesFromReference(float[][] sensorValues, bool withMaxMarker)
            => CallOtherInstanceAsync(proxy => proxy.GetVisualizationImagesFromReference(sensorValues, withMaxMarker), null, nameof(ProxySend_GetVisualizationImagesFromReference));

        /// <summary>
        /// Visualization images with reference markers rendered by the reference instance, or null.
        /// </summary>
        public Task<ImgDataContainer[]> ProxySend_GetVisualizationImagesWithReferenceMarkerFromReference(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
            => CallOtherInstanceAsync(proxy => proxy.GetVisualizationImagesWithReferenceMarkerFromReference(sensorValues, referenceMarkers), null, nameof(ProxySend_GetVisualizationImagesWithReferenceMarkerFromReference));

        /// <summary>
        /// Visualization images with the mass point history rendered by the reference instance, or null.
        /// </summary>
        public Task<ImgDataContainer[]> ProxySend_GetVisualizationImagesWithMasspointHistoryFromReference(float[][] sensorValues, bool useTaredValues)
            => CallOtherInstanceAsync(proxy => proxy.GetVisualizationImagesWithMasspointHistoryFromReference(sensorValues, useTaredValues), null, nameof(ProxySend_GetVisualizationImagesWithMasspointHistoryFromReference));

        /// <summary>
        /// Center of pressure image rendered by the reference instance, or null.
        /// </summary>
        public Task<ImgDataContainer> ProxySend_GetVisualizationCopImageFromReference(float[][] sensorValues, bool useTaredValues)
            => CallOtherInstanceAsync(proxy => proxy.GetVisualizationCopImageFromReference(sensorValues, useTaredValues), null, nameof(ProxySend_GetVisualizationCopImageFromReference));

        /// <summary>
        /// Image of the reference pressure scale, or null.
        /// </summary>
        public Task<ImgDataContainer> ProxySend_GetVisualizationScaleImageFromReference(uint width, uint height, uint labelCount = 4)
            => CallOtherInstanceAsync(proxy => proxy.GetVisualizationScaleImageFromReference(width, height, labelCount), null, nameof(ProxySend_GetVisualizationScaleImageFromReference));

        /// <summary>
        /// Border images of the reference sensors, or null.
        /// </summary>
        public Task<ImgDataContainer[]> ProxySend_GetVisualizationBorderImageFromReference()
            => CallOtherInstanceAsync(proxy => proxy.GetVisualizationBorderImageFromReference(), null, nameof(ProxySend_GetVisualizationBorderImageFromReference));
        #endregion
    }
}

/*
 * Runs the measurement page's command bar: it checks and colours the record, live view and history
 * view buttons, handles hover backgrounds, enables and disables the bar's controls, positions its
 * flyouts, animates the split view pane open and closed, and starts or restores a device
 * connection. InitializeCommandBar always runs DeinitializeCommandBar first, so every pass starts
 * from unchecked, disabled and unhighlighted buttons before it picks which buttons to highlight
 * and which hint flyout to open. Most visual changes go through Dispatcher.Invoke, which runs them
 * synchronously on the UI thread. A new connection selection first resets the visualization and
 * disconnects shared devices. It then shows the selection screen with init and finished callbacks
 * for either live view or record download.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers;
using MeasuringComponents;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.Runtime;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;
using VisuPressPlugins;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.Windows.Media.TextFormatting;
using FontWeight = System.Windows.FontWeight;




namespace VisuPress.PlantaPress {
    public partial class Measurement : PlantaPressPageBase {

        #region Method and Functions


        #region Toggle CmdBarButtons
        /// <summary>
        /// Matches the button by reference (Button does not override Equals) against the three
        /// toggle buttons. The record button has its own colouring and an OrangeRed highlight. Live
        /// and history view only switch the foreground of the button, icon and label between white
        /// (checked) and black (unchecked). Runs synchronously at Render priority, so the caller
        /// waits until the change is applied.
        /// </summary>
        private void SetToggleStateForBlinkingCmdBarButton(Button cmdBarButton, ToggleStatus toggleStatus) {
            Dispatcher.Invoke(() => {
                // The record button and its option grid get the same background in both states, so
                // they look like one control.
                if (cmdBarButton.Equals(RecordDataButton)) {
                    ToggleButton(RecordDataButton, toggleStatus);
                    if (toggleStatus == ToggleStatus.Checked) {
                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordDataButton.Foreground = new SolidColorBrush(Colors.Black);
                        HighlightingButton(RecordDataButton, null, 0, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.OrangeRed));
                        // Raised in both branches so the binding re-reads the tooltip text after
                        // the state changes.
                        NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                    } else {
                        // Guarded so DehighlightingButton runs only on a button that is
                        // highlighted.
                        if (IsButtonHighlighted(RecordDataButton)) {
                            DehighlightingButton(RecordDataButton);
                        }
                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                    }
                } else if (cmdBarButton.Equals(LiveViewButton)) {
                    ToggleButton(LiveViewButton, toggleStatus);
                    if (toggleStatus == ToggleStatus.Checked) {
                        LiveViewButton.Foreground = new SolidColorBrush(Colors.White);
                        LiveViewButtonIcon.Foreground = new SolidColorBrush(Colors.White);
                        LiveViewButtonLabel.Foreground = new SolidColorBrush(Colors.White);
                    } else {
                        LiveViewButton.Foreground = new SolidColorBrush(Colors.Black);
                        LiveViewButtonIcon.Foreground = new SolidColorBrush(Colors.Black);
                        LiveViewButtonLabel.Foreground = new SolidColorBrush(Colors.Black);
                    }

                } else if (cmdBarButton.Equals(HistoryViewButton)) {
                    ToggleButton(HistoryViewButton, toggleStatus);
                    if (toggleStatus == ToggleStatus.Checked) {
                        HistoryViewButton.Foreground = new SolidColorBrush(Colors.White);
                        HistoryViewButtonIcon.Foreground = new SolidColorBrush(Colors.White);
                        HistoryViewButtonLabel.Foreground = new SolidColorBrush(Colors.White);
                    } else {
                        HistoryViewButton.Foreground = new SolidColorBrush(Colors.Black);
                        HistoryViewButtonIcon.Foreground = new SolidColorBrush(Colors.Black);
                        HistoryViewButtonLabel.Foreground = new SolidColorBrush(Colors.Black);
                    }
                }

                // Runs for any button passed in, including one that matched none of the three
                // branches, so the toggle state never leaves the button disabled.
                cmdBarButton.IsEnabled = true;

                return;
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// The setter raises the change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public Brush RecordDataButtonColorBrush
        {
            get { return m_RecordDataButtonColorBrush; }
            set
            {
                m_RecordDataButtonColorBrush = value;

                NotifyPropertyChanged(nameof(RecordDataButtonColorBrush));
            }
        }

        /// <summary>
        /// Hover only affects enabled buttons. History view always gets the hover background; any
        /// other button gets it only when its Tag is null or false. The cast means a non-null Tag
        /// must be a bool.
        /// </summary>
        private void BlinkingCmdBarButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            Dispatcher.Invoke(() => {
                Button cmdBarButton = sender as Button;
                if (cmdBarButton.IsEnabled) {
                    if (cmdBarButton.Equals(HistoryViewButton))
                        cmdBarButton.Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
                    else if (cmdBarButton.Tag == null || (cmdBarButton.Tag != null && !((bool)cmdBarButton.Tag)))
                        cmdBarButton.Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
                }
                return;
            }, DispatcherPriority.Render);
        }
        /// <summary>
        /// Resets the background to transparent on leave. The record and scan rate buttons keep
        /// their background while their own flyout is open, so the button still shows as active.
        /// Other buttons follow the same Tag rule as on mouse enter.
        /// </summary>
        private void BlinkingCmdBarButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            Dispatcher.Invoke(() => {
                Button cmdBarButton = sender as Button;
                if (cmdBarButton.IsEnabled) {
                    if (cmdBarButton.Equals(HistoryViewButton))
                        cmdBarButton.Background = new SolidColorBrush(Colors.Transparent);
                    else if (cmdBarButton.Equals(RecordDataButton)) {
                        if (!RecordButtonOption_Flyout.IsOpen) {
                            cmdBarButton.Background = new SolidColorBrush(Colors.Transparent);
                        }
                    } else if (cmdBarButton.Equals(ScanRateOptionButton)) {
                        if (!ScanRateOption_Flyout.IsOpen) {
                            cmdBarButton.Background = new SolidColorBrush(Colors.Transparent);
                        }
                    } else if (cmdBarButton.Tag == null || (cmdBarButton.Tag != null && !((bool)cmdBarButton.Tag)))
                        cmdBarButton.Background = new SolidColorBrush(Colors.Transparent);
                }
                return;
            }, DispatcherPriority.Render);
        }




        #endregion

        #region Command bar initialization/deinitialization
        /// <summary>
        /// Unchecking the three toggle buttons goes through SetToggleStateForBlinkingCmdBarButton.
        /// That call sets IsEnabled to true directly on LiveView, HistoryView and RecordData, so
        /// the disabling below applies only through the bound properties and the other controls.
        /// The calibration flag and play mode are reset to None.
        /// </summary>
        public void DeinitializeCommandBar() {
            SetToggleStateForBlinkingCmdBarButton(LiveViewButton, ToggleStatus.Unchecked);
            SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, ToggleStatus.Unchecked);
            SetToggleStateForBlinkingCmdBarButton(RecordDataButton, ToggleStatus.Unchecked);

            CmdDeleteRecordButton_IsEnabled = false;
            CmdCloseRecordButton_IsEnabled = false;
            CmdCloseLiveViewButton_IsEnabled = false;

            ExportCsvDataButton_IsEnabled = false;
            ExportRecDataButton_IsEnabled = false;
            RecordDataButton_IsEnabled = false;
            RecordButtonOption_IsEnabled = false;
            ScanRateOptionButton_IsEnabled = false;
            // Set on the control itself, unlike the other buttons, which are disabled through
            // their properties.
            PlayPauseButton.IsEnabled = false;
            
            CalibrateButton_IsEnabled = false;
            DeviceSetLabelText = "";

            CurrentCalibrationFlag = CalibrationFlag.None;
            CurrentPlayMode = PlayMode.None;

            // Removes any highlight from the four main buttons. InitializeCommandBar can then
            // highlight them again from a clean state.
            DehighlightingButton(DownloadRecordDataButton);
            DehighlightingButton(LiveViewButton);
            DehighlightingButton(HistoryViewButton);
            DehighlightingButton(RecordDataButton);
        }
        /// <summary>
        /// The placement callbacks are wired before the early returns, so the flyouts are placed
        /// correctly whichever path is taken. Example: IsRecordModeRunning true with
        /// StartingNoneMode true returns early. IsNoneModeRunning false with StartingNoneMode false
        /// also returns. IsNoneModeRunning true with StartingNoneMode false goes on to the
        /// highlighting.
        /// </summary>
        public async Task InitializeCommandBar() {

            DeinitializeCommandBar();

            BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_BetweenDownloadAndLiveAndHistoryView_Hint_Flyout);
            BetweenDownloadAndLiveViewButton_Hint_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_BetweenDownloadAndLiveViewButton_Hint_Flyout);
            RecordButtonOption_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_RecordButtonOption_Flyout);
            ScanRateOption_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_ScanRateOption_Flyout);

            if(IsRecordModeRunning && StartingNoneMode) {
                return;
            }
            if(!IsNoneModeRunning && !StartingNoneMode) {
                return;
            }
            // Only without the start view are download and live view highlighted as entry points,
            // with a hint flyout pointing at them.
            if(!UseMeasurementStartView) {
                HighlightingButton(DownloadRecordDataButton, null, 0, FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));
                HighlightingButton(LiveViewButton, null, 0, FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));
                // Awaits the record check. If records exist, history view is enabled and
                // highlighted and the three-button hint opens. If not, history is disabled and the
                // two-button hint opens instead.
                if(await HasRecords()) {
                    HistoryViewButton_IsEnabled = true;
                    HighlightingButton(HistoryViewButton, null, 0, FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));
                    BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = true;
                } else {
                    HistoryViewButton_IsEnabled = false;
                    DehighlightingButton(HistoryViewButton);
                    BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = true;
                }
            }
        }



        /// <summary>
        /// Centres the popup under the target: hOffset = targetWidth/2 - popupWidth/2. With a popup
        /// 200 wide and a target 60 wide that gives -70. Vertically it starts 10 below the target
        /// and adds HeaderHeight when the first behavior is exactly ExtPopupBehavior; subclasses do
        /// not match the GetType check. Subtracting offset.Y cancels the offset WPF passes in.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_BetweenDownloadAndLiveAndHistoryView_Hint_Flyout(Size popupSize, Size targetSize, Point offset) {
            double vOffset = 10.0;
            double hOffset = popupSize.Width / 2 * -1 + targetSize.Width / 2;
            BehaviorCollection bCol = Interaction.GetBehaviors(BetweenDownloadAndLiveAndHistoryView_Hint_Flyout);
            if(bCol != null && bCol.Count > 0) {
                if(bCol[0].GetType() == typeof(ExtPopupBehavior)) {
                    ExtPopupBehavior popupBhv = (ExtPopupBehavior)bCol[0];
                    vOffset += popupBhv.HeaderHeight;
                }
            }
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(hOffset, vOffset + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }
        /// <summary>
        /// hOffset = targetWidth - popupWidth/2, which puts the popup's centre at the target's
        /// right edge. With a popup 200 wide and a target 60 wide, the left edge lands at -40 and
        /// the centre at 60. The vertical rule is the same as for the three-button hint.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_BetweenDownloadAndLiveViewButton_Hint_Flyout(Size popupSize, Size targetSize, Point offset) {
            double vOffset = 10.0;
            double hOffset = (popupSize.Width / 2 - targetSize.Width) * -1;
            BehaviorCollection bCol = Interaction.GetBehaviors(BetweenDownloadAndLiveViewButton_Hint_Flyout);
            if(bCol != null && bCol.Count > 0) {
                if(bCol[0].GetType() == typeof(ExtPopupBehavior)) {
                    ExtPopupBehavior popupBhv = (ExtPopupBehavior)bCol[0];
                    vOffset += popupBhv.HeaderHeight;
                }
            }
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(hOffset, vOffset + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }
        /// <summary>
        /// hOffset = targetWidth - popupWidth right-aligns the popup with the record button: popup
        /// 200 and target 60 give -140, so both right edges sit at 60. There is no 10 gap, only the
        /// optional header height.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_RecordButtonOption_Flyout(Size popupSize, Size targetSize, Point offset) {
            double vOffset = 0.0;
            double hOffset = (popupSize.Width - targetSize.Width) * -1;
            BehaviorCollection bCol = Interaction.GetBehaviors(RecordButtonOption_Flyout);
            if(bCol != null && bCol.Count > 0) {
                if(bCol[0].GetType() == typeof(ExtPopupBehavior)) {
                    ExtPopupBehavior popupBhv = (ExtPopupBehavior)bCol[0];
                    vOffset += popupBhv.HeaderHeight;
                }
            }
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(hOffset, vOffset + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };

        }


        /// <summary>
        /// Centres the popup under the scan rate button with no extra gap. For example, popup 150
        /// and target 50 give -(75 - 25) = -50.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_ScanRateOption_Flyout(Size popupSize, Size targetSize, Point offset) {
            double vOffset = 0.0;
            double hOffset = (popupSize.Width / 2 - targetSize.Width / 2) * -1;
            BehaviorCollection bCol = Interaction.GetBehaviors(ScanRateOption_Flyout);
            if(bCol != null && bCol.Count > 0) {
                if(bCol[0].GetType() == typeof(ExtPopupBehavior)) {
                    ExtPopupBehavior popupBhv = (ExtPopupBehavior)bCol[0];
                    vOffset += popupBhv.HeaderHeight;
                }
            }
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(hOffset, vOffset + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }
        #endregion

        #region SplitView
        /// <summary>
        /// Hidden keeps the grid's layout space, so the bar does not reflow while the flags are
        /// invisible.
        /// </summary>
        private void HideCmdBarStatusFlags() {
            Dispatcher.Invoke(() => {
                StatusFlagGrid.Visibility = Visibility.Hidden;
                return;
            });
        }

        /// <summary>
        /// Synchronous UI-thread call at default priority, the counterpart of
        /// HideCmdBarStatusFlags.
        /// </summary>
        private void ShowCmdBarStatusFlags() {
            Dispatcher.Invoke(() => {
                StatusFlagGrid.Visibility = Visibility.Visible;
                return;
            });
        }
        /// <summary>
        /// Defaults to 1, fully opaque labels.
        /// </summary>
        private static readonly DependencyProperty CmdBarBtnLabelsOpacityProperty =
            DependencyProperty.Register("CmdBarBtnLabelsOpacity", typeof(double), typeof(Measurement), new PropertyMetadata(1d));
        public double CmdBarBtnLabelsOpacity {
            get {
                return (double)GetValue(CmdBarBtnLabelsOpacityProperty);
            }
            // Only assignments through this wrapper also update m_CmdBarButtonLabelsOpacity and
            // raise PropertyChanged. Bindings or animations that set the dependency property
            // directly bypass this setter.
            set {
                SetValue(CmdBarBtnLabelsOpacityProperty, value);
                m_CmdBarButtonLabelsOpacity = value;
                NotifyPropertyChanged(nameof(CmdBarBtnLabelsOpacity));
            }
        }
        /// <summary>
        /// Flips IsOpen and begins the matching storyboard on SplitViewPane. The storyboards play
        /// the animations that InitializeCmdBarAnimation adds. The new state is copied into
        /// GeneralSettings.IsCmdBarOpen.
        /// </summary>
        private void MoreButton_Click(object sender, RoutedEventArgs e) {
            if(IsOpen) {
                CloseCmdBar.Begin(SplitViewPane);
                IsOpen = false;
            } else {
                OpenCmdBar.Begin(SplitViewPane);
                IsOpen = true;
            }
            GeneralSettings.IsCmdBarOpen = IsOpen;
        }
        /// <summary>
        /// Builds six 10 ms animations. Opening grows the option grid and the pane from their
        /// closed to their opened height resources and fades the more-label from 0 to 1. Closing
        /// does the reverse. Targets are set by element Name and resolved when the storyboard
        /// begins on SplitViewPane. Each call appends another set to both storyboards.
        /// </summary>
        private void InitializeCmdBarAnimation() {

            // Open Cmd
            DoubleAnimation cmdBarOptionAnimationOpen = new DoubleAnimation();
            // FindResource throws when a key is missing, so all four height resources must exist
            // before this runs.
            cmdBarOptionAnimationOpen.From = (double)FindResource("CmdBarOptionHeightClosed");
            cmdBarOptionAnimationOpen.To = (double)FindResource("CmdBarOptionHeightOpened");
            cmdBarOptionAnimationOpen.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(cmdBarOptionAnimationOpen, MoreButtonOptionGrid.Name);
            Storyboard.SetTargetProperty(cmdBarOptionAnimationOpen, new PropertyPath(HeightProperty));

            // Close Cmd
            DoubleAnimation cmdBarOptionAnimationClose = new DoubleAnimation();
            cmdBarOptionAnimationClose.From = (double)FindResource("CmdBarOptionHeightOpened");
            cmdBarOptionAnimationClose.To = (double)FindResource("CmdBarOptionHeightClosed");
            cmdBarOptionAnimationClose.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(cmdBarOptionAnimationClose, MoreButtonOptionGrid.Name);
            Storyboard.SetTargetProperty(cmdBarOptionAnimationClose, new PropertyPath(HeightProperty));

            // Open Cmd
            DoubleAnimation cmdBarAnimationOpen = new DoubleAnimation();
            cmdBarAnimationOpen.From = (double)FindResource("CmdBarHeightClosed");
            cmdBarAnimationOpen.To = (double)FindResource("CmdBarHeightOpened");
            cmdBarAnimationOpen.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(cmdBarAnimationOpen, SplitViewPane.Name);
            Storyboard.SetTargetProperty(cmdBarAnimationOpen, new PropertyPath(HeightProperty));


            DoubleAnimation moreBarLabelOpacityAnimationOpen = new DoubleAnimation();
            moreBarLabelOpacityAnimationOpen.From = 0;
            moreBarLabelOpacityAnimationOpen.To = 1;
            moreBarLabelOpacityAnimationOpen.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(moreBarLabelOpacityAnimationOpen, MoreButtonLabel.Name);
            Storyboard.SetTargetProperty(moreBarLabelOpacityAnimationOpen, new PropertyPath(OpacityProperty));


            // Close Cmd
            DoubleAnimation cmdBarAnimationClose = new DoubleAnimation();
            cmdBarAnimationClose.To = (double)FindResource("CmdBarHeightClosed");
            cmdBarAnimationClose.From = (double)FindResource("CmdBarHeightOpened");
            cmdBarAnimationClose.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(cmdBarAnimationClose, SplitViewPane.Name);
            Storyboard.SetTargetProperty(cmdBarAnimationClose, new PropertyPath(HeightProperty));


            DoubleAnimation moreBarLabelOpacityAnimationClose = new DoubleAnimation();
            moreBarLabelOpacityAnimationClose.To = 0;
            moreBarLabelOpacityAnimationClose.From = 1;
            moreBarLabelOpacityAnimationClose.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(moreBarLabelOpacityAnimationClose, MoreButtonLabel.Name);
            Storyboard.SetTargetProperty(moreBarLabelOpacityAnimationClose, new PropertyPath(OpacityProperty));

            // The option grid, pane height and label opacity animations go into each storyboard,
            // so all three play together.
            OpenCmdBar.Children.Add(cmdBarOptionAnimationOpen);
            CloseCmdBar.Children.Add(cmdBarOptionAnimationClose);
            OpenCmdBar.Children.Add(cmdBarAnimationOpen);
            OpenCmdBar.Children.Add(moreBarLabelOpacityAnimationOpen);
            CloseCmdBar.Children.Add(cmdBarAnimationClose);
            CloseCmdBar.Children.Add(moreBarLabelOpacityAnimationClose);

        }
        #endregion

        /// <summary>
        /// With the device set config feature off, the getter ignores the stored field and returns
        /// a new default container, labelled from the settings page resources, on every read. The
        /// setter still stores and notifies in that case.
        /// </summary>
        public virtual DeviceSetConfigContainer CurrentConnectedDeviceSetConfig {
            get {
                if(IsDeviceSetConfigFeature_Enabled) {
                    return m_CurrentConnectedDeviceSetConfig;
                } else {
                    return new DeviceSetConfigContainer() {
                        IsDefaultConfig = true,
                        Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text
                    };
                }
            }
            set {
                m_CurrentConnectedDeviceSetConfig = value;
                NotifyPropertyChanged(nameof(CurrentConnectedDeviceSetConfig));
            }
        }

        /// <summary>
        /// Returns false at once when connection sessions are disabled in settings. A restore is
        /// tried only when ActiveConnectionSessionIndex is not -1. The session itself is looked up
        /// by ActiveConnectionSessionId and its DeviceSetInfo is passed to the live view finish
        /// handler.
        /// </summary>
        private async Task<bool> TryRestoreConnectionSession(bool bForDownloadRecord = false) {

            if(!Properties.Settings.Default.ConnectionSessionEnabled) {
                return false;
            }

            bool bIsRestoredSession = false;
            try{
                if(VisuPressApp.ActiveConnectionSessionIndex != -1) {
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_RestoreConnection"));
                    // The cast requires ConnectionManager to implement the session interface. A
                    // failed cast or lookup lands in the catch, and the method returns false.
                    bIsRestoredSession = await ConnectionSelectionFinishedForLiveViewAsync(((IConnectionSession<DeviceSetInfo_PlantaPress>)ConnectionManager).GetSession(VisuPressApp.ActiveConnectionSessionId).DeviceSetInfo);
                    // After a successful restore the start-view cues are removed: three highlights
                    // and both hint flyouts.
                    if(bIsRestoredSession) {
                        DehighlightingButton(DownloadRecordDataButton);
                        DehighlightingButton(LiveViewButton);
                        DehighlightingButton(HistoryViewButton);
                        BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
                        BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;
                    }
                }
            } catch(Exception) {
                // Noop
            } finally {
                // Runs on every exit from the try, including when no restore was attempted and no
                // wait screen was shown.
                HideWaitScreen();
            }
            return bIsRestoredSession;

        }


        /// <summary>
        /// Resetting the visualization and IMU data is dispatched to the application dispatcher.
        /// Invoke&lt;Task&gt; returns the inner task, which is awaited, so the reset completes
        /// before connections are touched. If there is no current application, the null result is
        /// awaited, throws, and the method returns false.
        /// </summary>
        private async Task<bool> StartConnectionSelection(bool bForDownloadRecord = false) {
            try{
                await System.Windows.Application.Current?.Dispatcher?.Invoke<Task>(async () => {
                    await ResetCompleteVisualization(0);
                    ResetIMUData();
                });
                // Client connection state and the shared devices of the seat mat and setup
                // managers are cleared, so the selection starts without prior connections.
                ResetClientsConnectionInfos();
                ConnectionManager.Connection.Clients.ResetConnectionStateInfos();
                VisuPressApp.SeatMat_ConnectionManager.DisconnectSharedDevice();
                VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();
                // Picks the pair of init and finished callbacks: live view by default, record
                // download when the flag is set. The result of the selection screen is returned.
                if(!bForDownloadRecord) {
                    return await ShowConnectionSelection(
                        new InitSelection(ConnectionSelectionInitForLiveView),
                        new SelectionFinished(ConnectionSelectionFinishedForLiveViewAsync));
                } else {
                    return await ShowConnectionSelection(
                        new InitSelection(ConnectionSelectionInitForRecordDownload),
                        new SelectionFinished(ConnectionSelectionFinishedForRecordDownloadAsync));
                }
            } catch(Exception) {
                // Noop
            } finally {
                // Cleared on success, failure or exception, so a later reconnect dialog is not
                // blocked.
                ReConnectDialogIsOpen = false;
            }
            return false;
        }
        /// <summary>
        /// Init callback for the download path. It returns a parameter with the Download screen
        /// type and the main window's connection screen, typed as object to fit InitSelection.
        /// </summary>
        private object ConnectionSelectionInitForRecordDownload() {
            return new ConnectionSelectionParameter<ConnectionScreen>() { ScreenType = ConnectionScreenType.Download, Screen = ThisPage.MainWindowConnectionScreen };
        }


        #endregion
    }
}

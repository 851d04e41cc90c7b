/*
 * Drives the measurement page's command bar: the toggle look of the live view, history view and
 * record buttons, hover backgrounds, reset and start-up highlighting, placement of the hint and
 * option flyouts, the open/close animation, and how a device connection is restored or started.
 * InitializeCommandBar first resets everything through DeinitializeCommandBar, then registers the
 * flyout placement callbacks before any flyout is opened. Then, depending on mode flags and stored
 * settings, it highlights buttons and opens one of two hint flyouts. InitializeCmdBarAnimation
 * must fill the OpenCmdBar and CloseCmdBar storyboards before MoreButton_Click plays them. The
 * connection helpers clear visualization and connection state and hand the result back as a bool.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using FtdiCommunication;
using VisuPressPlugins;
using Microsoft.Xaml.Behaviors;
using Talmevio.AppConstructionKit.AppPage;
using System.Windows.Controls.Primitives;
using FtdiCommunication.MatrixSensor;
using System.Windows.Threading;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Media.Effects;

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region ctor


        /// <summary>
        /// Returns true while GeneralSettings is null; otherwise it returns the stored application
        /// setting. InitializeCommandBar highlights buttons and opens a hint only when this is
        /// false.
        /// </summary>
        public bool UseMeasurementStartView
        {
            get
            {
                if (GeneralSettings == null)
                {
                    return true;
                }
                return Properties.Settings.Default.UseMeasurementStartView;
            }
        }

        /// <summary>
        /// Ein/Ausblenden von Text der Labels in CmdBar Buttons u.A. Messen -, History View, Record Data
        /// </summary>
        private static readonly DependencyProperty CmdBarBtnLabelsOpacityProperty =
    DependencyProperty.Register("CmdBarBtnLabelsOpacity",
        typeof(double), typeof(Measurement), new PropertyMetadata(1d));

        /// <summary>
        /// The setter writes the dependency property, copies the value into
        /// m_CmdBarButtonLabelsOpacity and raises PropertyChanged. Only assignments through this
        /// CLR property do all three; WPF writing the dependency property directly does not run
        /// this setter.
        /// </summary>
        public double CmdBarBtnLabelsOpacity
        {
            get { return (double)GetValue(CmdBarBtnLabelsOpacityProperty); }
            set
            {
                SetValue(CmdBarBtnLabelsOpacityProperty, value);
                m_CmdBarButtonLabelsOpacity = value;
                NotifyPropertyChanged("CmdBarBtnLabelsOpacity");
            }
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher at Render priority, so the caller waits until
        /// the styling is applied. Only RecordDataButton, LiveViewButton and HistoryViewButton get
        /// state-specific styling; any other button passed in is just re-enabled at the end.
        /// </summary>
        private void SetToggleStateForBlinkingCmdBarButton(Button cmdBarButton, AppPageBase.ToggleStatus toggleStatus)
        { 
            Dispatcher.Invoke(() =>
            {
                if (cmdBarButton.Equals(RecordDataButton))
                {
                    ToggleButton(RecordDataButton, toggleStatus);
                   
                    if (toggleStatus == AppPageBase.ToggleStatus.On)
                    {
                        // Both the button and its option grid get the same background in both
                        // states, so the two halves of the record control always match.
                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                       
                        RecordDataButton.Foreground = new SolidColorBrush(Colors.Black);
                        // When on, the record button gets black text and a highlight with a
                        // transparent fill and an OrangeRed outline brush.
                        HighlightingButton(RecordDataButton, null, 0, new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.OrangeRed), 1);

                        // Raised in both branches so the bound tooltip text is read again after
                        // each state change.
                        NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                    }
                    else
                    {
                        // The check makes sure DehighlightingButton is called only on a button
                        // that currently carries a highlight.
                        if (IsButtonHighlighted(RecordDataButton))
                        {
                            DehighlightingButton(RecordDataButton);
                        }

                        RecordDataButton.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        RecordButtonGridWithOption.Background = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                    }
                }
                else if (cmdBarButton.Equals(LiveViewButton))
                {
                    ToggleButton(LiveViewButton, toggleStatus);

                    if (toggleStatus == AppPageBase.ToggleStatus.On)
                    {
                        // Live view and history view use white text when on and black when off,
                        // set on the button, its icon and its label.
                        LiveViewButton.Foreground = new SolidColorBrush(Colors.White);
                        LiveViewButtonIcon.Foreground = new SolidColorBrush(Colors.White);
                        LiveViewButtonLabel.Foreground = new SolidColorBrush(Colors.White);
                    }
                    else
                    {
                        LiveViewButton.Foreground = new SolidColorBrush(Colors.Black);
                        LiveViewButtonIcon.Foreground = new SolidColorBrush(Colors.Black);
                        LiveViewButtonLabel.Foreground = new SolidColorBrush(Colors.Black);
                    }
                }
                else if (cmdBarButton.Equals(HistoryViewButton))
                {
                    ToggleButton(HistoryViewButton, toggleStatus);

                    if (toggleStatus == AppPageBase.ToggleStatus.On)
                    {
                        HistoryViewButton.Foreground = new SolidColorBrush(Colors.White);
                        HistoryViewButtonIcon.Foreground = new SolidColorBrush(Colors.White);
                        HistoryViewButtonLabel.Foreground = new SolidColorBrush(Colors.White);
                    }
                    else
                    {
                        HistoryViewButton.Foreground = new SolidColorBrush(Colors.Black);
                        HistoryViewButtonIcon.Foreground = new SolidColorBrush(Colors.Black);
                        HistoryViewButtonLabel.Foreground = new SolidColorBrush(Colors.Black);
                    }
                }

                // Reached for every button, so any button passed here ends up enabled whatever its
                // toggle state.
                cmdBarButton.IsEnabled = true;
            }, DispatcherPriority.Render);
        }

        public Brush RecordDataButtonColorBrush
        {
            get { return m_RecordDataButtonColorBrush; }
            set
            {
                m_RecordDataButtonColorBrush = value;
                NotifyPropertyChanged("RecordDataButtonColorBrush");
            }
        }

        /// <summary>
        /// HistoryViewButton always gets the hover background when enabled; other buttons get it
        /// only when Tag is null or false. A non-null Tag must hold a bool, otherwise the cast
        /// throws.
        /// </summary>
        private void BlinkingCmdBarButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                Button myButton = sender as Button;

                if (myButton.IsEnabled)
                {
                    if (myButton.Equals(HistoryViewButton))
                    {
                        myButton.Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
                    }
                    else if (myButton.Tag == null || (bool)myButton.Tag == false)
                    {
                        myButton.Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
                    }
                }
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// Restores the transparent background when the mouse leaves an enabled button. Disabled
        /// buttons are never touched.
        /// </summary>
        private void BlinkingCmdBarButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                Button myButton = sender as Button;

                if (myButton.IsEnabled)
                {
                    if (myButton.Equals(HistoryViewButton))
                    {
                        // Background-Color wieder auf anfangfarbe zurücksetzen
                        myButton.Background = new SolidColorBrush(Colors.Transparent);
                    }
                    else if (myButton.Equals(RecordDataButton))
                    {
                        // Achtung!!! Record Daten Button enthält zwei Instanzen von Button
                        // Mausereigniss soll gestopppt werden, wenn ToolTip zu PopupOption RecordButton angezeigt ist 
                        if (!RecordButtonOption_Flyout.IsOpen)
                        {
                            // While the record option flyout is open the hover background stays,
                            // so the button still looks active while the popup is shown.
                            myButton.Background = new SolidColorBrush(Colors.Transparent);
                        }
                    }
                    else if (myButton.Equals(ScanRateOptionButton))
                    {
                        // Achtung!!! Scan Frequenz Button enthält zwei Instanzen von Button
                        // Mausereigniss soll gestopppt werden, wenn ToolTip zu PopupOption ScanRate angezeigt ist 
                        if (!ScanRateOption_Flyout.IsOpen)
                        {
                            // Same rule as the record button: the background stays while the scan
                            // rate flyout is open.
                            myButton.Background = new SolidColorBrush(Colors.Transparent);
                        }
                    }
                    else if (myButton.Tag == null || (bool)myButton.Tag == false) 
                    {
                        // Background-Color wieder auf anfangfarbe zurücksetzen
                        myButton.Background = new SolidColorBrush(Colors.Transparent);
                    }
                }
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// Puts the command bar into its idle state: the three toggle buttons are turned off, the
        /// action flags are cleared, the device set label is emptied, the calibration and play
        /// modes go to None, and four buttons lose their highlight.
        /// </summary>
        public void DeinitializeCommandBar()
        {
            // Because each of these calls waits for the dispatcher, all three toggle resets are
            // done before the flags below are cleared.
            SetToggleStateForBlinkingCmdBarButton(LiveViewButton, AppPageBase.ToggleStatus.Off);
            SetToggleStateForBlinkingCmdBarButton(HistoryViewButton, AppPageBase.ToggleStatus.Off);
            SetToggleStateForBlinkingCmdBarButton(RecordDataButton, AppPageBase.ToggleStatus.Off);

            CmdDeleteRecordButton_IsEnabled = false;
            CmdCloseRecordButton_IsEnabled = false;
            CmdCloseLiveViewButton_IsEnabled = false;
            ExportCsvDataButton_IsEnabled = false;
            ExportRecDataButton_IsEnabled = false;
            RecordDataButton_IsEnabled = false;
            RecordButtonOption_IsEnabled = false;
            ScanRateOptionButton_IsEnabled = false;
            PlayPauseButton.IsEnabled = false;
            CalibrateButton_IsEnabled = false;
            DeviceSetLabelText = "";
            CurrentCalibrationFlag = CalibrationFlag.None;
            CurrentPlayMode = PlayMode.None;

            DehighlightingButton(DownloadRecordDataButton);
            DehighlightingButton(LiveViewButton);
            DehighlightingButton(HistoryViewButton);
            DehighlightingButton(RecordDataButton);
        }

        /// <summary>
        /// Always resets first, then registers placement callbacks. Highlighting and hints follow
        /// only when the mode checks pass and the start view is turned off.
        /// </summary>
        public async Task InitializeCommandBar()
        {
            DeinitializeCommandBar();

            // The callbacks are assigned on every call, replacing earlier ones, and are in place
            // before any of these flyouts is opened below.
            BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_BetweenDownloadAndLiveAndHistoryView_Hint_Flyout);
            BetweenDownloadAndLiveViewButton_Hint_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_BetweenDownloadAndLiveViewButton_Hint_Flyout);
            RecordButtonOption_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_RecordButtonOption_Flyout);
            ScanRateOption_Flyout.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlaceToolTip_ScanRateOption_Flyout);

            // Im AufzeichnungModus bzw. im keinem View Modus muss CmdBar nicht neu initialisiert werden
            if (IsRecordModeRunning && StartingNoneMode)
            {
                // Returns when a recording is running while the no-view mode is starting, leaving
                // the bar as the reset above left it.
                return;
            }

            // Continues only if the no-view mode is running or starting; otherwise the bar stays
            // reset.
            if (IsNoneModeRunning == false && StartingNoneMode == false)
            {
                return;
            }

            if (UseMeasurementStartView == false)
            {
                // Aufzeichnungsdaten Laden, Liveview und Historyview Buttons heben

                HighlightingButton(DownloadRecordDataButton, null, 0, FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));
                HighlightingButton(LiveViewButton, null, 0, FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));

                // HasRecords decides which hint opens. With records, history view is enabled and
                // highlighted and the three-button hint opens; without records, history view is
                // disabled and the two-button hint opens.
                if (await HasRecords())
                {
                    // Historyview Button heben
                    HistoryViewButton_IsEnabled = true;
                    HighlightingButton(HistoryViewButton, null, 0, FindResource("Application_SekundaerDunkel") as SolidColorBrush, new SolidColorBrush(Colors.White));

                    // DownloadRecordData Hint anzeigen
                    BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = true;
                }
                else
                {
                    // Den Historyview Button deaktivieren
                    HistoryViewButton_IsEnabled = false;
                    DehighlightingButton(HistoryViewButton);

                    BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Centres the popup horizontally over its target: x equals half the target width minus
        /// half the popup width. For example, a 200 wide popup over an 80 wide target gives -100 +
        /// 40 = -60. Vertically it sits 10 plus any header height below the target's top, minus the
        /// offset argument.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_BetweenDownloadAndLiveAndHistoryView_Hint_Flyout(Size popupSize, Size targetSize, Point offset)
        {
            double dist = 10;
            double xCorrection = popupSize.Width / 2 * -1 + (targetSize.Width / 2);

            BehaviorCollection popupBehaviors = Interaction.GetBehaviors(BetweenDownloadAndLiveAndHistoryView_Hint_Flyout);
            // A header height is added only when the first attached behavior is exactly
            // ExtPopupBehavior; subclasses and behaviors in later positions are ignored.
            if (popupBehaviors != null && popupBehaviors.Count > 0 && popupBehaviors[0].GetType() == typeof(ExtPopupBehavior))
            {
                ExtPopupBehavior header = (ExtPopupBehavior)popupBehaviors[0];
                dist += header.HeaderHeight;
            }

            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xCorrection, dist + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }

        /// <summary>
        /// Aligns the popup's centre with the target's right edge: x equals target width minus half
        /// the popup width. For example, a popup of 200 and a target of 80 give -(100 - 80) = -20,
        /// so the popup's centre lands at -20 + 100 = 80.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_BetweenDownloadAndLiveViewButton_Hint_Flyout(Size popupSize, Size targetSize, Point offset)
        {
            double dist = 10;
            double xCorrection = (popupSize.Width / 2 - targetSize.Width) * -1;

            BehaviorCollection popupBehaviors = Interaction.GetBehaviors(BetweenDownloadAndLiveViewButton_Hint_Flyout);
            if (popupBehaviors != null && popupBehaviors.Count > 0 && popupBehaviors[0].GetType() == typeof(ExtPopupBehavior))
            {
                ExtPopupBehavior header = (ExtPopupBehavior)popupBehaviors[0];
                dist += header.HeaderHeight;
            }

            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xCorrection, dist + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }

        /// <summary>
        /// Aligns the popup's right edge with the target's right edge: x equals target width minus
        /// popup width. For example, 200 and 80 give -120, so the right edge lands at 80. There is
        /// no extra gap vertically, only the header height.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_RecordButtonOption_Flyout(Size popupSize, Size targetSize, Point offset)
        {
            double dist = 0;
            double xCorrection = (popupSize.Width - targetSize.Width) * -1;

            BehaviorCollection popupBehaviors = Interaction.GetBehaviors(RecordButtonOption_Flyout);
            if (popupBehaviors != null && popupBehaviors.Count > 0 && popupBehaviors[0].GetType() == typeof(ExtPopupBehavior))
            {
                ExtPopupBehavior header = (ExtPopupBehavior)popupBehaviors[0];
                dist += header.HeaderHeight;
            }

            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xCorrection, dist + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }

        /// <summary>
        /// Centres the popup over the target, the same as the three-button hint but with no extra
        /// vertical gap. For example, 200 and 80 give -(100 - 40) = -60.
        /// </summary>
        public CustomPopupPlacement[] PlaceToolTip_ScanRateOption_Flyout(Size popupSize, Size targetSize, Point offset)
        {
            double dist = 0;
            double xCorrection = (popupSize.Width / 2 - targetSize.Width / 2) * -1;

            BehaviorCollection popupBehaviors = Interaction.GetBehaviors(ScanRateOption_Flyout);
            if (popupBehaviors != null && popupBehaviors.Count > 0 && popupBehaviors[0].GetType() == typeof(ExtPopupBehavior))
            {
                ExtPopupBehavior header = (ExtPopupBehavior)popupBehaviors[0];
                dist += header.HeaderHeight;
            }

            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(xCorrection, dist + (0 - offset.Y)), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement1 };
        }


        /// <summary>
        /// Uses Hidden rather than Collapsed, so the status flag area keeps its layout space and
        /// the other bar elements do not move.
        /// </summary>
        private void HideCmdBarStatusFlags()
        {
            Dispatcher.Invoke(() =>
            {
                StatusFlagGrid.Visibility = Visibility.Hidden;
            });
        }


        private void ShowCmdBarStatusFlags()
        {
            Dispatcher.Invoke(() =>
            {
                StatusFlagGrid.Visibility = Visibility.Visible;
            });          
        }

        #region MoreButton-Click()
        /// <summary>
        /// Toggles between the two storyboards using IsOpen and stores the new state in
        /// GeneralSettings.IsCmdBarOpen. That call needs GeneralSettings to be set.
        /// </summary>
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsOpen == true)
            {
                // SplitViewPane is passed as the containing object, so the target names set in
                // InitializeCmdBarAnimation are resolved within its name scope.
                CloseCmdBar.Begin(SplitViewPane);
                IsOpen = false;
            }
            else
            {
                OpenCmdBar.Begin(SplitViewPane);
                IsOpen = true;
            }

            GeneralSettings.IsCmdBarOpen = IsOpen;
        }
        #endregion

        #region Storyboard begin code

        /// <summary>
        /// Builds three opening animations (option grid height, pane height, label opacity 0 to 1)
        /// and their reverse closing animations, each lasting 10 ms. The heights come from
        /// resources that must hold doubles.
        /// </summary>
        private void InitializeCmdBarAnimation()
        {
            DoubleAnimation openHeight = new DoubleAnimation();
            openHeight.From = (double)FindResource("CmdBarOptionHeightClosed");
            openHeight.To = (double)FindResource("CmdBarOptionHeightOpened");
            openHeight.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(openHeight, MoreButtonOptionGrid.Name);
            Storyboard.SetTargetProperty(openHeight, new PropertyPath(Grid.HeightProperty));

            DoubleAnimation closeHeight = new DoubleAnimation();
            closeHeight.From = (double)FindResource("CmdBarOptionHeightOpened");
            closeHeight.To = (double)FindResource("CmdBarOptionHeightClosed");
            closeHeight.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(closeHeight, MoreButtonOptionGrid.Name);
            Storyboard.SetTargetProperty(closeHeight, new PropertyPath(Grid.HeightProperty));

            DoubleAnimation openHeightSplitPane = new DoubleAnimation();
            openHeightSplitPane.From = (double)FindResource("CmdBarHeightClosed");
            openHeightSplitPane.To = (double)FindResource("CmdBarHeightOpened");
            openHeightSplitPane.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(openHeightSplitPane, SplitViewPane.Name);
            Storyboard.SetTargetProperty(openHeightSplitPane, new PropertyPath(Grid.HeightProperty));

            DoubleAnimation openOpacity = new DoubleAnimation();
            openOpacity.From = 0;
            openOpacity.To = 1;
            openOpacity.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(openOpacity, MoreButtonLabel.Name);
            Storyboard.SetTargetProperty(openOpacity, new PropertyPath(TextBlock.OpacityProperty));


            DoubleAnimation closeHeightSplitPane = new DoubleAnimation();
            closeHeightSplitPane.To = (double)FindResource("CmdBarHeightClosed");
            closeHeightSplitPane.From = (double)FindResource("CmdBarHeightOpened");
            closeHeightSplitPane.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(closeHeightSplitPane, SplitViewPane.Name);
            Storyboard.SetTargetProperty(closeHeightSplitPane, new PropertyPath(Grid.HeightProperty));

            DoubleAnimation closeOpacity = new DoubleAnimation();
            closeOpacity.To = 0;
            closeOpacity.From = 1;
            closeOpacity.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(closeOpacity, MoreButtonLabel.Name);
            Storyboard.SetTargetProperty(closeOpacity, new PropertyPath(TextBlock.OpacityProperty));


            // The animations are appended rather than replacing existing children, so each further
            // call adds another full set to both storyboards.
            OpenCmdBar.Children.Add(openHeight);
            CloseCmdBar.Children.Add(closeHeight);
            OpenCmdBar.Children.Add(openHeightSplitPane);
            OpenCmdBar.Children.Add(openOpacity);
            CloseCmdBar.Children.Add(closeHeightSplitPane);
            CloseCmdBar.Children.Add(closeOpacity);
        }
        #endregion 
        #endregion /ctor

        #region IDataVisualizationPlugin Members


        /// <summary>
        /// When the feature is off, every get returns a new default container with the default
        /// label. A value set while the feature is off is kept and returned once the feature is on.
        /// </summary>
        public virtual DeviceSetConfigContainer CurrentConnectedDeviceSetConfig
        {
            get
            {
                if (IsDeviceSetConfigFeature_Enabled)
                {
                    return m_CurrentConnectedDeviceSetConfig;
                }
                else
                {
                    return new DeviceSetConfigContainer { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
                }
            }
            set
            {
                m_CurrentConnectedDeviceSetConfig = value;
                NotifyPropertyChanged("CurrentConnectedDeviceSetConfig");
            }
        }

        /// <summary>
        /// Returns false right away when connection sessions are disabled in the settings.
        /// Otherwise it tries to reconnect the active session through the live view completion
        /// handler. Any exception is swallowed and the result stays whatever was set before the
        /// exception.
        /// </summary>
        private async Task<bool> TryRestoreConnectionSession(bool bForDownloadRecord = false)
        {
            if (Properties.Settings.Default.ConnectionSessionEnabled == false)
            {
                return false;
            }

            bool bIsRestoredSession = false;
            try
            {
                if (VisuPressApp.ActiveConnectionSessionIndex != -1)
                {
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_RestoreConnection"));

                    // The check uses the session index, but the lookup uses the session id.
                    bIsRestoredSession = await ConnectionSelectionFinishedForLiveViewAsync(ConnectionManager.GetSession(VisuPressApp.ActiveConnectionSessionId).DeviceSetInfo);
                    if (bIsRestoredSession == true)
                    {
                        // Deaktiviren von anderen Buttons
                        DehighlightingButton(DownloadRecordDataButton);
                        DehighlightingButton(LiveViewButton);
                        DehighlightingButton(HistoryViewButton);
                        BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
                        BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on every path, including when the index is -1 and no wait screen was shown
                // by this method.
                HideWaitScreen(false);
            }

            return bIsRestoredSession;
        }

        /// <summary>
        /// Wird zum Verbindungsaufbau aufgerufen, z.B. Navigation Liveview oder Neuverbindung auf ein anderes Gerätesatz.
        /// </summary>
        private async Task<bool> StartConnectionSelection(bool bForDownloadRecord = false)
        {
            try
            {
                // The async lambda makes Invoke return a Task, and awaiting it makes sure the
                // visualization and IMU reset finish on the UI thread before the connection state
                // is cleared.
                await Application.Current?.Dispatcher?.Invoke(async () =>
                {
                    await ResetCompleteVisualization(0);
                    ResetIMUData();

                });

                ResetClientsConnectionInfos();
                ConnectionManager.Connection.Clients.ResetConnectionStateInfos();
                // The shared device is released from both other connection managers before the
                // selection dialog opens.
                VisuPressApp.PlantaPress_ConnectionManager.DisconnectSharedDevice();
                VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();

                if (bForDownloadRecord == false)
                {
                    // The flag picks the pair of init and completion callbacks: live view or
                    // record download. The method returns the dialog's result, or false if an
                    // exception is caught.
                    return await ShowConnectionSelection(ConnectionSelectionInitForLiveView, ConnectionSelectionFinishedForLiveViewAsync);
                }
                else
                {
                    return await ShowConnectionSelection(ConnectionSelectionInitForRecordDownload, ConnectionSelectionFinishedForRecordDownloadAsync);
                }


            }
            catch (Exception)
            {

            }
            finally
            {
                // Cleared on every path, whether the selection succeeds, fails or throws.
                ReConnectDialogIsOpen = false;
            }

            return false;
        }

        /// <summary>
        /// Returned as object so it fits the init callback passed to ShowConnectionSelection. It
        /// selects the download screen type and the main window's connection screen.
        /// </summary>
        private object ConnectionSelectionInitForRecordDownload()
        {
            ConnectionSelectionParameter<ConnectionScreen> selectorParam = new ConnectionSelectionParameter<ConnectionScreen>
            {
                ScreenType = ConnectionScreenType.Download,
                Screen = ThisPage.MainWindowConnectionScreen
            };
            return selectorParam;
        }
        #endregion
    }
}

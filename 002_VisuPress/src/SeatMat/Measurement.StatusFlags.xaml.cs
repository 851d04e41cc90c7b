/*
 * Drives part of a seat-mat measurement page: height animations for opening and closing a remark
 * item, a draggable maximum marker on the heat-map color scale, render start-up for visualization
 * canvases, and bindable status, visibility, label and per-client signal properties. Dragging the
 * marker turns the pointer's x position into a scale value, moves the marker and, on release,
 * commits that value as text to MaxNmScale. Most properties store a backing field and raise
 * NotifyPropertyChanged for themselves and for the derived properties that read them, so bound
 * views re-query those too. Several visibility setters also change other panels, so their order of
 * assignment matters. Per-client RSSI and SOCI values live in arrays indexed by client;
 * out-of-range indices are ignored on set and give defaults on get.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading.Tasks;
using Helpers;
using VisuPress.Logging;
using Direct2D;
using Direct2D.Controls.PressureVisualization;
using MasterDataComponents;
using Microsoft.Win32;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPressPlugins;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using Point = System.Windows.Point;

namespace VisuPress.SeatMat
{
    #region ..attributes

    /// <summary>
    /// Plugin class inheriting from "PageBase" class.
    /// </summary>
    public partial class Measurement : SeatMatPageBase,
        // Markers:
        ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin,
        ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin,
        ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region ..animations
        /// <summary>
        /// Completed-Event-Handler for OpenRemarkItemStoryboard.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenRemarkItemStoryboard_Completed(object sender, EventArgs e)
        {
            // Runs after the open animation finishes. Both the dispatcher call and the code inside
            // it are wrapped so that a failure is logged and does not escape the event handler.
            try
            {
                // The async lambda is given to Invoke as an action, so Invoke returns at the first
                // await. Code after the delay then runs later on the UI thread, and only the inner
                // try/catch can log its exceptions.
                Application.Current?.Dispatcher?.Invoke(async() =>
                {
                    try
                    {
                        // animation work is done, so hide remarks listview and show editing grid.
                        RemarkListView.Visibility = Visibility.Collapsed;
                        // The editing view takes the place of the list, which the open animation
                        // has just grown the selected item over.
                        OpenRemarkItemView.Visibility = Visibility.Visible;
                        // Marks the remark as the one being edited before the text box gets focus.
                        ActiveRemarkItem.IsActive = true;
                        // Pauses 20 ms after the visibility change, so the dispatcher can handle
                        // it before focus moves to the text box.
                        await Task.Delay(20);
                        // remark and marker are all editable.
                        if (!ActiveRemarkItem.IsMarker)
                        {
                            // Remarks and markers both focus the same text box, because each kind
                            // can be edited.
                            ActiveRemarkTextBox.Focus();
                        }
                        else
                        {
                            ActiveRemarkTextBox.Focus();
                        }
                    }
                    catch (Exception anyEx)
                    {
                        // Catches failures after the await, which the outer catch cannot see.
                        Logger.LogException($"{nameof(OpenRemarkItemStoryboard_Completed)}(...) failed unexpected!", anyEx);
                    }
                });
            }
            catch (Exception anyEx)
            {
                // Catches failures raised while dispatching the call itself.
                Logger.LogException($"{nameof(OpenRemarkItemStoryboard_Completed)}(...) failed unexpected!", anyEx);
            }
        }

        /// <summary>
        /// Close Remark Item.
        /// </summary>
        /// <param name="selectedItem"></param>
        private void CloseRemarkItem(FrameworkElement selectedItem)
        {
            // Resets the editing controls first, then shrinks the item back to its list height.
            try
            {
                // Clears the editing state before the item animates closed, so no leftover values
                // show during the animation.
                SetRemarkControlElementsToDefaults();
                // Sets the item's base height to the default. The close animation still starts
                // from the list height (From) and ends at the default (To).
                selectedItem.Height = ActiveRemarkItem.ItemHeightDefault;
                // Begins the storyboard with the item as its containing object. The targets were
                // set once in InitializeRemarkAnimation.
                CloseRemarkItemStoryboard.Begin(selectedItem);
            }
            catch (Exception anyEx)
            {
                Logger.LogException($"{nameof(CloseRemarkItem)}(...) failed unexpected!", anyEx);
            }
        }

        /// <summary>
        /// Sets the height animations for opening and closing the selected remark item.
        /// </summary>
        /// <param name="selectedItem"></param>
        private void InitializeRemarkAnimation(FrameworkElement selectedItem)
        {
            // Builds each storyboard's single height animation only while the storyboard is still
            // empty. Later calls reuse the element, the start and end heights and the 60 ms
            // duration from the first call that built them.
            try
            {
                // The element's DataContext must be a RemarkItem. Any other type makes the cast
                // throw, and the catch below logs it.
                var remarkItem = (RemarkItem)selectedItem.DataContext;

                // Open animation: grows the item from its default row height to the current height
                // of the whole remark list, in 60 ms.
                if (this.OpenRemarkItemStoryboard.Children.Count == 0)
                {
                    var heightAnimationForOpen = new DoubleAnimation();
                    heightAnimationForOpen.From = remarkItem.ItemHeightDefault;
                    // ActualHeight is read at this moment. If the list is resized later, the open
                    // animation keeps the old height.
                    heightAnimationForOpen.To = RemarkListView.ActualHeight;
                    heightAnimationForOpen.Duration = new Duration(TimeSpan.FromMilliseconds(60));
                    Storyboard.SetTarget(heightAnimationForOpen, selectedItem);
                    Storyboard.SetTargetProperty(heightAnimationForOpen, new PropertyPath(FrameworkElement.HeightProperty));
                    this.OpenRemarkItemStoryboard.Children.Add(heightAnimationForOpen);
                }

                // Close animation: the reverse, from the list height back to the item's default
                // height.
                if (this.CloseRemarkItemStoryboard.Children.Count == 0)
                {
                    var heightAnimationForClose = new DoubleAnimation();
                    heightAnimationForClose.To = remarkItem.ItemHeightDefault;
                    heightAnimationForClose.From = RemarkListView.ActualHeight;
                    heightAnimationForClose.Duration = new Duration(TimeSpan.FromMilliseconds(60));
                    Storyboard.SetTarget(heightAnimationForClose, selectedItem);
                    Storyboard.SetTargetProperty(heightAnimationForClose, new PropertyPath(FrameworkElement.HeightProperty));
                    this.CloseRemarkItemStoryboard.Children.Add(heightAnimationForClose);
                }
            }
            catch (Exception anyEx)
            {
                Logger.LogException($"{nameof(InitializeRemarkAnimation)}(...) failed unexpected!", anyEx);
            }
        }
        #endregion ..animations

        #region ..heatmap
        /// <summary>
        /// Shows the pending maximum with one decimal, for example 37.25 is shown as "37.3". It is
        /// refreshed through the notification raised in MoveMaxLimiter.
        /// </summary>
        public string MaxLimiterMarkerValue
        {
            get
            {
                return m_NewMaxNMScale.ToString("F1");
            }
        }

        /// <summary>
        /// Hover handlers are always attached to the marker and to the scale. The press and release
        /// handlers, which start and end a drag, are attached only when UseColorScaleSlider is
        /// true. Move events alone do nothing while isDragging is false.
        /// </summary>
        private void MaxLimiterPosition_Loaded(object sender, RoutedEventArgs e)
        {
            MaxLimiterPosition.IsEnabled = true;
            // Mouse hover color changes
            MaxLimiterMarker.MouseEnter += MaxLimiter_MouseEntered;
            MaxLimiterMarker.MouseLeave += MaxLimiter_MouseLeave;
            if (UseColorScaleSlider)
            {
                // mouse down handling
                MaxLimiterMarker.PreviewMouseLeftButtonDown += MaxLimiter_MouseLeftButtonDown;
                MaxLimiterMarker.PreviewMouseLeftButtonUp += MaxLimiter_MouseLeftButtonUp;

            }
            // move handling
            MaxLimiterMarker.PreviewMouseMove += MaxLimiter_MouseMove;

            // Mouse hover color changes
            HeatMapScale.PreviewMouseMove += MaxLimiter_MouseMove;
            HeatMapScale.MouseEnter += MaxLimiter_MouseEntered;
            HeatMapScale.MouseLeave += MaxLimiter_MouseLeave;
            if (UseColorScaleSlider)
            {
                // mouse down handling
                HeatMapScale.PreviewMouseLeftButtonDown += MaxLimiter_MouseLeftButtonDown;
                HeatMapScale.PreviewMouseLeftButtonUp += MaxLimiter_MouseLeftButtonUp;
            }
            // Starts the pending value at the current maximum and places the marker to match,
            // before any drag happens.
            m_NewMaxNMScale = m_MaxNmScale;
            MoveMaxLimiter(m_NewMaxNMScale);
        }

        private void MaxLimiter_MouseEntered(object sender, MouseEventArgs e)
        {
            // Hover colouring is skipped while the limiter is disabled.
            if (!MaxLimiterPosition.IsEnabled)
                return;

            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.DarkRed);
        }

        private void MaxLimiter_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!MaxLimiterPosition.IsEnabled)
                return;

            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.Red);
        }

        /// <summary>
        /// Starts a drag. Capturing the mouse on the sender keeps move and release events coming to
        /// it even when the pointer leaves the control during the drag.
        /// </summary>
        private void MaxLimiter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragging = true;
            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.LightCoral);

            // The sender is expected to be a UserControl, the marker or the scale.
            var ucmd = sender as UserControl;
            // The offset is reset to the origin. ValueToScalePos takes its y coordinate from it,
            // so marker positions always have y 0 after a press.
            clickPositionOffset = new Point(0, 0);
            ucmd.CaptureMouse();
        }

        /// <summary>
        /// Ends a drag, releases the capture and commits the pending value to MaxNmScale as text
        /// with one decimal.
        /// </summary>
        private void MaxLimiter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;

            var ucmd = sender as UserControl;
            ucmd.ReleaseMouseCapture();

            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.DarkRed);
            // Only the release writes the new maximum. Moves during the drag change just the
            // marker and the pending value.
            MaxNmScale = m_NewMaxNMScale.ToString("F1");
        }

        /// <summary>
        /// Only acts while a drag is active and the sender is a UserControl. The position is taken
        /// relative to the scale rectangle, so x 0 is the scale's left edge.
        /// </summary>
        private void MaxLimiter_MouseMove(object sender, MouseEventArgs e)
        {
            var ucmd = sender as UserControl;
            if (isDragging && ucmd != null)
            {
                Point newPos = e.GetPosition(HeatMapScaleRect);
                m_NewMaxNMScale = ScalePosToValue(newPos);
                MoveMaxLimiter(m_NewMaxNMScale);
            }
        }

        private double ScalePosToValue(Point pos)
        {
            // Maps x linearly onto 0..MAXSCALE and then clamps to MINSCALE..MAXSCALE. For example,
            // with a width of 200, x 50 gives MAXSCALE/4. A pointer left of the scale (negative x)
            // gives MINSCALE, and one right of it gives MAXSCALE.
            double value = (MAXSCALE * pos.X) / HeatMapScaleRect.ActualWidth;
            if (value < MINSCALE)
                return MINSCALE;
            else if (value > MAXSCALE)
                return MAXSCALE;
            else
                return value;
        }

        /// <summary>
        /// Holds the marker's x position in whole pixels, because the setter truncates the value
        /// with (int). For example, 87.9 is stored as 87. A notification is raised only when the
        /// truncated value changes.
        /// </summary>
        public double MaxLimitSliderXValue
        {
            get
            {
                return m_MaxLimitSliderXValue;
            }
            set
            {
                if (m_MaxLimitSliderXValue == (int)value)
                    return;
                m_MaxLimitSliderXValue = (int)value;
                NotifyPropertyChanged("MaxLimitSliderXValue");
            }
        }

        /// <summary>
        /// Positions the marker for a scale value. If the mapped x falls outside 0..scale width,
        /// nothing changes, including the pending value.
        /// </summary>
        private void MoveMaxLimiter(double maxNmValue)
        {
            // Used fix to clamp the x position withing the Sliders min and max value
            // so that the value never goes outside the container
            Point newPos = ValueToScalePos(maxNmValue);
            if (newPos.X >= 0 && newPos.X <= HeatMapScaleRect.ActualWidth)
            {
                // Invoke at Send priority runs the update on the UI thread right away and returns
                // only after it is done. This lets the drag handler, already on that thread, see
                // the new values at once.
                Dispatcher.Invoke(() =>
                {
                    MaxLimitSliderXValue = newPos.X;
                    m_NewMaxNMScale = maxNmValue;
                    // The marker label reads m_NewMaxNMScale, so it is notified after that field
                    // is updated.
                    NotifyPropertyChanged("MaxLimiterMarkerValue");
                }, DispatcherPriority.Send);
            }
        }

        private Point ValueToScalePos(double val)
        {
            // Inverse of ScalePosToValue. It uses the HeatMapScaleRect_ActualWidth member, not the
            // element's ActualWidth read in the other methods. With a width of 200, the value
            // MAXSCALE/2 maps to x 100.
            double xValue = (HeatMapScaleRect_ActualWidth * val) / MAXSCALE;
            double yValue = clickPositionOffset.Y;

            return new Point(xValue, yValue);
        }
        #endregion ..heatmap

        #region ..pressure distribution visualization
        /// <summary>
        /// Starts rendering only for the control whose canvas raised Loaded. COP canvases are
        /// checked first, and only when CopCtrls exists. A match in one array returns before the
        /// other array is searched. A sender found in neither array starts nothing.
        /// </summary>
        private void VisCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            if (CopCtrls != null)
            {
                for (int i = 0; i < CopCtrlsCanvas.Length; i++)
                {
                    // Canvas and control arrays are matched by index, so CopCtrlsCanvas[i] belongs
                    // to CopCtrls[i].
                    if (sender.Equals(CopCtrlsCanvas[i]))
                    {
                        CopCtrls[i].StartRender();
                        return;
                    }
                }
            }
            for (int i = 0; i < VisCtrlsCanvas.Length; i++)
            {
                if (sender.Equals(VisCtrlsCanvas[i]))
                {
                    VisCtrls[i].StartRender();
                    return;
                }
            }
        }
        #endregion ..pressure distribution visualization

        #region ..colored visualizations

        /// <summary>
        /// Control the visibility of KPI grid.
        /// </summary>
        public Visibility VizInfoGrid_Visibility
        {
            get { return m_VizInfoGrid_Visibility; }
            set { m_VizInfoGrid_Visibility = value; NotifyPropertyChanged("VizInfoGrid_Visibility"); }
        }


        /// <summary>
        /// Making the live controls visible also collapses the start view. Dependent visibilities
        /// that read this state are then notified together.
        /// </summary>
        public Visibility LiveControlVisibility
        {
            get
            {
                return m_LiveControlVisibility;
            }
            set
            {
                m_LiveControlVisibility = value;

                //Close start view page if we are in visualization mode
                if (m_LiveControlVisibility == Visibility.Visible)
                    StartViewPage_Visibility = Visibility.Collapsed;

                // Update everything
                NotifyPropertyChanged("LiveControlVisibility");
                // Streaming_Visibility is computed from other values, so it has to be notified
                // whenever one of its inputs may change.
                NotifyPropertyChanged("Streaming_Visibility");
                NotifyPropertyChanged("CloseRecordButtonVisibility");
                NotifyPropertyChanged("CloseLiveViewButtonVisibility");
            }
        }

        public Visibility Streaming_Visibility
        {
            get
            {
                // Streaming state shows only while the visualization page is visible and the play
                // controls are not. Any other combination collapses it.
                if (VisualizationPage_Visibility == Visibility.Visible && PlayControlVisibility != Visibility.Visible)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility VisualizationPage_Visibility
        {
            get
            {
                return m_VisualizationPage_Visibility;
            }
            set
            {
                m_VisualizationPage_Visibility = value;
                NotifyPropertyChanged("VisualizationPage_Visibility");
                // Streaming_Visibility depends on this page's visibility, so it is re-raised here
                // too.
                NotifyPropertyChanged("Streaming_Visibility");
            }
        }

        public Visibility StartViewPage_Visibility
        {
            get
            {
                return m_StartViewPage_Visibility;
            }
            // Showing the start view collapses the visualization page first. That setter also
            // re-raises Streaming_Visibility. Collapsing the start view leaves the visualization
            // page as it is.
            set
            {
                //Close all other Panels
                if (value == Visibility.Visible)
                {
                    VisualizationPage_Visibility = Visibility.Collapsed;
                }

                m_StartViewPage_Visibility = value;

                // Update Everythong
                NotifyPropertyChanged("StartViewPage_Visibility");
                // MoreButtonVisibility is notified alongside, because it is evaluated from this
                // state.
                NotifyPropertyChanged("MoreButtonVisibility");
            }
        }

        public Visibility ViewModeFlag_Live_Visibility
        {
            get { return m_ViewModeFlag_Live_Visibility; }
            set
            {
                m_ViewModeFlag_Live_Visibility = value;
                NotifyPropertyChanged("ViewModeFlag_Live_Visibility");
            }
        }

        public Visibility ViewModeFlag_LiveDisturbed_Visibility
        {
            get { return m_ViewModeFlag_LiveDisturbed_Visibility; }
            set
            {
                // The record, record-option and scan-rate buttons follow this flag only in settled
                // live mode, when no switch to live, play or none is in progress. In other modes
                // the flag changes but the buttons keep their state.
                m_ViewModeFlag_LiveDisturbed_Visibility = value;
                // Disable the RecordData button and scan rate button in LiveDisturbed Mode.
                if (CurrentVisualizationMode == VisualizationMode.Live && !StartingLiveMode && !StartingPlayMode && !StartingNoneMode)
                {
                    // While the disturbed-live indicator shows, the record, record-option and
                    // scan-rate buttons are disabled. When it hides, they are enabled again.
                    if (m_ViewModeFlag_LiveDisturbed_Visibility == Visibility.Visible)
                    {
                        RecordDataButton_IsEnabled = false;
                        RecordButtonOption_IsEnabled = false;
                        ScanRateOptionButton_IsEnabled = false;
                    }
                    else
                    {
                        RecordDataButton_IsEnabled = true;
                        RecordButtonOption_IsEnabled = true;
                        ScanRateOptionButton_IsEnabled = true;
                    }
                }
                NotifyPropertyChanged("ViewModeFlag_LiveDisturbed_Visibility");
            }
        }

        public string ViewModeFlag_LiveDisturbed_TooltipText
        {
            get { return m_ViewModeFlag_LiveDisturbed_TooltipText; }
            set
            {
                m_ViewModeFlag_LiveDisturbed_TooltipText = value;
                NotifyPropertyChanged("ViewModeFlag_LiveDisturbed_TooltipText");
            }
        }

        public Visibility ViewModeFlag_Play_Visibility
        {
            get { return m_ViewModeFlag_Play_Visibility; }
            set
            {
                m_ViewModeFlag_Play_Visibility = value;
                NotifyPropertyChanged("ViewModeFlag_Play_Visibility");
            }
        }

        public Visibility ViewModeFlag_Record_Visibility
        {
            get { return m_ViewModeFlag_Record_Visibility; }
            set
            {
                m_ViewModeFlag_Record_Visibility = value;
                NotifyPropertyChanged("ViewModeFlag_Record_Visibility");
            }
        }

        public Visibility PlayModeFlag_Pause_Visibility
        {
            get { return m_PlayModeFlag_Pause_Visibility; }
            set
            {
                m_PlayModeFlag_Pause_Visibility = value;
                NotifyPropertyChanged("PlayModeFlag_Pause_Visibility");
            }
        }

        public Visibility PlayModeFlag_Play_Visibility
        {
            get { return m_PlayModeFlag_Play_Visibility; }
            set
            {
                m_PlayModeFlag_Play_Visibility = value;
                NotifyPropertyChanged("PlayModeFlag_Play_Visibility");
            }
        }

        public Visibility CalibrationFlag_IsCalibrated_Visibility
        {
            get { return m_CalibrationFlag_IsCalibrated_Visibility; }
            set
            {
                m_CalibrationFlag_IsCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_IsCalibrated_Visibility");
            }
        }

        public Visibility CalibrationFlag_IsNotCalibrated_Visibility
        {
            get { return m_CalibrationFlag_IsNotCalibrated_Visibility; }
            set
            {
                m_CalibrationFlag_IsNotCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_IsNotCalibrated_Visibility");
            }
        }

        public Visibility CalibrationFlag_WasCalibrated_Visibility
        {
            get { return m_CalibrationFlag_WasCalibrated_Visibility; }
            set
            {
                m_CalibrationFlag_WasCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_WasCalibrated_Visibility");
            }
        }

        public Visibility CalibrationFlag_WasNotCalibrated_Visibility
        {
            get { return m_CalibrationFlag_WasNotCalibrated_Visibility; }
            set
            {
                m_CalibrationFlag_WasNotCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_WasNotCalibrated_Visibility");
            }
        }


        /// <summary>
        /// Showing or hiding the RSSI flag also re-raises its icon and tooltip, so bound views
        /// re-query them.
        /// </summary>
        public Visibility RSSIFlag_Visibility
        {
            get { return m_RSSIFlag_Visibility; }
            set
            {
                m_RSSIFlag_Visibility = value;
                NotifyPropertyChanged("RSSIFlag_Visibility");
                NotifyPropertyChanged("RSSI_Icon");
                NotifyPropertyChanged("RSSI_IconTooltip");
            }
        }

        /// <summary>
        /// Same pattern as the RSSI flag: the SOCI icon and tooltip are re-raised with the
        /// visibility.
        /// </summary>
        public Visibility SOCIFlag_Visibility
        {
            get { return m_SOCIFlag_Visibility; }
            set
            {
                m_SOCIFlag_Visibility = value;
                NotifyPropertyChanged("SOCIFlag_Visibility");
                NotifyPropertyChanged("SOCI_Icon");
                NotifyPropertyChanged("SOCI_IconTooltip");
            }
        }

        /// <summary>
        /// Reads and writes the control directly instead of a backing field, so no change
        /// notification is raised.
        /// </summary>
        public bool CalibrateButton_IsEnabled
        {
            get {  return CalibrateButton.IsEnabled; }
            set { CalibrateButton.IsEnabled = value;}
        }

        public bool ExportCsvDataButton_IsEnabled
        {
            get { return ExportCsvDataButton.IsEnabled; }
            set { ExportCsvDataButton.IsEnabled = value; }
        }

        public bool ExportRecDataButton_IsEnabled
        {
            get { return ExportRecDataButton.IsEnabled; }
            set { ExportRecDataButton.IsEnabled = value; }
        }

        /// <summary>
        /// Besides enabling the button, sets its text colour: black when enabled, the
        /// DisabledLabelColor resource when disabled. The check reads the control's IsEnabled back
        /// after assignment, not the incoming value.
        /// </summary>
        public bool RecordDataButton_IsEnabled
        {
            get { return RecordDataButton.IsEnabled; }
            set
            {
                RecordDataButton.IsEnabled = value;

                if (RecordDataButton.IsEnabled)
                {
                    RecordDataButton.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    // Relies on the DisabledLabelColor resource being a SolidColorBrush. If it is
                    // another type, the 'as' cast yields null.
                    RecordDataButton.Foreground = this.FindResource("DisabledLabelColor") as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Applies the same enabled/disabled colouring to the button, its icon and its label, so
        /// all three stay consistent.
        /// </summary>
        public bool HistoryViewButton_IsEnabled
        {
            get { return HistoryViewButton.IsEnabled; }
            set
            {
                HistoryViewButton.IsEnabled = value;
                if (HistoryViewButton.IsEnabled)
                {
                    HistoryViewButton.Foreground = new SolidColorBrush(Colors.Black);
                    this.HistoryViewButtonIcon.Foreground = new SolidColorBrush(Colors.Black);
                    this.HistoryViewButtonLabel.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    // The resource is looked up once and shared by the three elements.
                    var grayBrush = this.FindResource("DisabledLabelColor") as SolidColorBrush;
                    HistoryViewButton.Foreground = grayBrush;
                    this.HistoryViewButtonIcon.Foreground = grayBrush;
                    this.HistoryViewButtonLabel.Foreground = grayBrush;
                }
            }
        }

        /// <summary>
        /// Same colouring rule as the record button.
        /// </summary>
        public bool LiveViewButton_IsEnabled
        {
            get { return LiveViewButton.IsEnabled; }
            set
            {
                LiveViewButton.IsEnabled = value;
                if (LiveViewButton.IsEnabled)
                {
                    LiveViewButton.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    LiveViewButton.Foreground = this.FindResource("DisabledLabelColor") as SolidColorBrush;
                }
            }
        }

        public bool CmdDeleteRecordButton_IsEnabled
        {
            get { return CmdDeleteRecordButton.IsEnabled; }
            set { CmdDeleteRecordButton.IsEnabled = value; }
        }

        public bool CmdCloseRecordButton_IsEnabled
        {
            get { return CmdCloseRecordButton.IsEnabled; }
            set { CmdCloseRecordButton.IsEnabled = value; }
        }

        public bool CmdCloseLiveViewButton_IsEnabled
        {
            get { return CmdCloseLiveViewButton.IsEnabled; }
            set { CmdCloseLiveViewButton.IsEnabled = value; }
        }

        public string PatientLabelText
        {
            get { return m_PatientLabelText; }
            set { m_PatientLabelText = value; NotifyPropertyChanged("PatientLabelText"); }
        }

        public string DeviceSetLabelText
        {
            get { return m_DeviceSetLabelText;  }
            set { m_DeviceSetLabelText = value; NotifyPropertyChanged("DeviceSetLabelText"); }
        }

        /// <summary>
        /// Computes a pressure unit text for each connected sensor and stores it in
        /// PressureUnitTextDevice. The shared PressureUnitText ends up as the unit of the last
        /// device in the loop. With no connections it stays N/cm².
        /// </summary>
        private void UpdatePressureUnit()
        {
            // The unit starts as N/cm² and is reset for each device inside the loop, so a
            // sensor with defined data switches only its own device to RAW.
            string tmpUnitText = Properties.SeatMatMeasurementPage.PressureUnitText_NCM2;

            // Create array for device pressure unit
            PressureUnitTextDevice = ArrayHelper.CreateAndInitArray((int)CurrentDeviceSetInfo.SensorConnectionCount, "");

            // Check every device whether there is imported calibration data
            for (int i = 0; i < CurrentDeviceSetInfo.SensorConnectionCount; i++)
            {
                // Reset for each device, so one device switching to RAW does not carry over to the
                // next.
                tmpUnitText = Properties.SeatMatMeasurementPage.PressureUnitText_NCM2;
                if (CurrentDeviceSetInfo.GetSensorDataByIndex(i) != null && CurrentDeviceSetInfo.GetSensorDataByIndex(i).SensorCalibrationParametersValidated)
                {
                    // calibrated, keep 'N/cm2'
                }
                
                // A device whose sensor data is defined gets the RAW unit. Otherwise it keeps
                // N/cm².
                if(CurrentDeviceSetInfo.IsSensorDataDefined(i))
                {
                    tmpUnitText = Properties.SeatMatMeasurementPage.PressureUnitText_RAW;
                }

                // Index i matches the sensor connection index used by GetSensorDataByIndex and
                // IsSensorDataDefined.
                PressureUnitTextDevice[i] = tmpUnitText;
            }

            // Assigning the property also refreshes every label and tooltip that embeds the unit.
            PressureUnitText = tmpUnitText;
        }

        /// <summary>
        /// Every label that formats the unit into its text is notified here, because those labels
        /// are computed on each read.
        /// </summary>
        public string PressureUnitText
        {
            get { return m_PressureUnitText; }
            set 
            { 
                m_PressureUnitText = value;
                NotifyPropertyChanged("PressureUnitText");
                NotifyPropertyChanged("ScaleLegendLabelText");
                NotifyPropertyChanged("MaxPressureLabelText");
                NotifyPropertyChanged("MaxScaleValueToolTipContent");
                NotifyPropertyChanged("MinPressureLabelText");
                NotifyPropertyChanged("MinScaleValueToolTipContent");
                NotifyPropertyChanged("AvgPressureLabelText");

                // we have to force an update here.
                this.MaxValueGaitProfile = m_MaxValueGaitProfile;
                this.MaxTaredValueGaitProfile = m_MaxTaredValueGaitProfile;
            }
        }

        /// <summary>
        /// Reads slot 0 of the per-device array, so UpdatePressureUnit must have created the array
        /// with at least one slot before this property is read.
        /// </summary>
        public string PressureUnitTextDevice0
        {
            get { return PressureUnitTextDevice[0]; }
            set
            {
                PressureUnitTextDevice[0] = value;
                NotifyPropertyChanged("PressureUnitTextDevice0");
            }
        }

        public string ScaleLegendLabelText
        {
            // The localized format string is expected to take the unit as placeholder {0}.
            get { return string.Format(GetPageStringResource("ScaleLegendLabel_Text"), PressureUnitText); }
        }

        public string MinScaleValueToolTipContent
        {
            get {return string.Format(GetPageStringResource("MinScaleValueToolTipContent"), PressureUnitText); }
        }

        public string MaxScaleValueToolTipContent
        {
            get { return string.Format(GetPageStringResource("MaxScaleValueToolTipContent"), PressureUnitText); }
        }

        public string MaxPressureLabelText
        {
            get
            {
                // Short texts are chosen only when comparison values are shown and the label
                // column is no wider than the limit. The width is read at access time, so the
                // label switches only when it is re-queried after a layout change.
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return string.Format(GetPageStringResource("MaxPressureLabel_ShortText"), PressureUnitText);
                }
                else
                {
                    return string.Format(GetPageStringResource("MaxPressureLabel_Text"), PressureUnitText);
                }
            }
        }

        public string MinPressureLabelText
        {
            get
            {
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return string.Format(GetPageStringResource("MinPressureLabel_ShortText"), PressureUnitText);
                }
                else
                {
                    return string.Format(GetPageStringResource("MinPressureLabel_Text"), PressureUnitText);
                }
            }
        }

        public string AvgPressureLabelText
        {
            get
            {
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return string.Format(GetPageStringResource("AvgPressureLabel_ShortText"), PressureUnitText);
                }
                else
                {
                    return string.Format(GetPageStringResource("AvgPressureLabel_Text"), PressureUnitText);
                }
            }
        }

        public string AvgPressureAreaLabelText
        {
            get
            {
                // Same short/long rule as the pressure labels, but without a unit placeholder.
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return GetPageStringResource("AvgPressureAreaLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("AvgPressureAreaLabel_Text");
                }
            }
        }

        public string AvgPressureAreaCM2LabelText
        {
            get
            {
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return GetPageStringResource("AvgPressureAreaCM2Label_ShortText");
                }
                else
                {
                    return GetPageStringResource("AvgPressureAreaCM2Label_Text");
                }
            }
        }

        public string TtlPressurePercentLabelText
        {
            get
            {
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return GetPageStringResource("TtlPressurePercentLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("TtlPressurePercentLabel_Text");
                }
            }
        }

        public string TtlFrontPressurePercentLabelText
        {
            get
            {
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return GetPageStringResource("TtlFrontPressurePercentLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("TtlFrontPressurePercentLabel_Text");
                }
            }
        }

        public string TtlBackPressurePercentLabelText
        {
            get
            {
                if (this.ShowComparisionStatisticValues && this.StatisticTableLabelPanel.ActualWidth <= this.LabelColumnWidthLimitForShorterLabels)
                {
                    return GetPageStringResource("TtlBackPressurePercentLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("TtlBackPressurePercentLabel_Text");
                }
            }
        }

        /// <summary>
        /// Raises a notification only when the size actually changes. Assigning the current value
        /// does nothing.
        /// </summary>
        public uint InputBufferSize
        {
            get { return m_InputBufferSize; }
            protected set
            {
                if (m_InputBufferSize != value)
                {
                    m_InputBufferSize = value;
                    NotifyPropertyChanged("InputBufferSize");
                }
            }
        }

        /// <summary>
        /// Reset the client connection informations.
        /// </summary>
        public void ResetClientsConnectionInfos()
        {
            // Returns all status colours to normal, then clears each client's signal and state
            // values and their tooltips, and finally shows the no-information icons and texts.
            MeasureFreq_Color = NormalColor;
            RSSI_Color = NormalColor;
            SOCI_Color = NormalColor;

            // Loops over the manager's connection count, which can differ from the array lengths
            // here. SetRSSI and SetSOCI skip indices outside their arrays, but the tooltip arrays
            // below are indexed directly.
            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
            {
                // SOCI is reset to 0 here, while ResetClientConnectionInfo resets a single
                // client's SOCI to 255.
                SetRSSI(clientIdx, 0); // No information available
                SetSOCI(clientIdx, 0);
                // Per-client tooltip properties are named with the client index as suffix, so each
                // notification string is built from clientIdx.
                NotifyPropertyChanged($"SOCI_ToolTipLabelClient{clientIdx}");
                m_arrSOCI_ToolTipIconClients[clientIdx] = SOCI_ICONS[11]; // No information available
                NotifyPropertyChanged($"SOCI_ToolTipIconClient{clientIdx}");
                this.SOCI_ToolTipIconColorClients[clientIdx] = this.NormalColorToolTip;
                NotifyPropertyChanged($"SOCI_ToolTipIconColorBrushClient{clientIdx}");
            }

            MeasureFreq_Text = "? Hz";
            MeasureFreq_Tooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            RSSI_Icon = "\uEB60"; // No information available
            RSSI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            SOCI_Icon = SOCI_ICONS[11]; // No information available
            SOCI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            // Refresh UI
            Application.Current?.Dispatcher?.Invoke(() => {
                RSSI_Icon = RSSI_Icon;
                RSSI_IconTooltip = RSSI_IconTooltip;
                RSSI_Color = NormalColor;
                SOCI_Color = NormalColor;
                SOCI_Icon = SOCI_Icon;
                SOCI_IconTooltip = SOCI_IconTooltip;
            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Reset the client connection informations.
        /// </summary>
        /// <param name="clientIdx">A location where the RSSI value is stored with clientIdx.</param>
        public void ResetClientConnectionInfo(int clientIdx)
        {
            // Resets one client: RSSI to 0 and SOCI to 255, the same default GetSOCI returns for
            // an unknown index.
            InputBufferSize = m_InputBufferSize;
            SetRSSI(clientIdx, 0);
            SetSOCI(clientIdx, 255);
        }

        /// <summary>
        /// Set received signal strength indication value.
        /// </summary>
        /// <param name="clientIdx">A location where the RSSI value is stored with clientIdx.</param>
        /// <param name="newRSSI">New RSSI value for SeatMat plugin.</param>
        public void SetRSSI(int clientIdx, sbyte newRSSI)
        {
            // Indices outside the array are ignored silently.
            if (clientIdx < 0 || clientIdx >= m_arrSensorRSSI.Length) return;

            if (m_arrSensorRSSI[clientIdx] != newRSSI)
            {
                m_arrSensorRSSI[clientIdx] = newRSSI;
            }
            // The GUI is refreshed even when the value did not change.
            RefreshRSSIStatusOnGUI();
        }

        /// <summary>
        /// Get received signal strength indication value.
        /// </summary>
        /// <param name="clientIdx">A location where the RSSI value is stored with clientIdx.</param>
        /// <returns>RSSI value for SeatMat plugin.</returns>
        public sbyte GetRSSI(int clientIdx)
        {
            // An unknown client reads as RSSI 0, the same value the reset methods store.
            if (clientIdx < 0 || clientIdx > m_arrSensorRSSI.Length - 1)
                return 0;

            return m_arrSensorRSSI[clientIdx];
        }

        /// <summary>
        /// Set ConnectionStatusAndIndication value.
        /// </summary>
        /// <param name="clientIdx">A location where the SOCI value is stored with clientIdx.</param>
        /// <param name="newSOCI">New SOCI value for SeatMat plugin.</param>
        public void SetSOCI(int clientIdx, byte newSOCI)
        {
            // Same bounds rule as SetRSSI. The GUI refresh also runs when the value is unchanged.
            if (clientIdx < 0 || clientIdx >= m_arrSensorSOCI.Length) return;

            if (m_arrSensorSOCI[clientIdx] != newSOCI)
            {
                m_arrSensorSOCI[clientIdx] = newSOCI;
            }
            RefreshSOCIStatusOnGUI();
        }

        /// <summary>
        /// Get ConnectionStatusAndIndication value.
        /// </summary>
        /// <param name="clientIdx">A location where the SOCI value is stored with clientIdx.</param>
        /// <returns>SOCI value for SeatMat plugin.</returns>
        public byte GetSOCI(int clientIdx)
        {
            // An unknown client reads as 255.
            if (clientIdx < 0 || clientIdx > m_arrSensorSOCI.Length - 1)
                return 255;

            return m_arrSensorSOCI[clientIdx];
        }

        /// <summary>
        /// Color of the received signal strength indication.
        /// </summary>
        public Color RSSI_Color
        {
            get { return m_RSSI_Color; }
            protected set
            {
                // Notifies only when the colour changes. The brush property reads this colour, so
                // it is notified with it.
                if(m_RSSI_Color!=value)
                {
                    m_RSSI_Color = value;
                    NotifyPropertyChanged("RSSI_Color");
                    NotifyPropertyChanged("RSSI_ColorBrush");
                }
            }
        }

        /// <summary>
        /// Brush of the received signal strength indication color.
        /// </summary>
        public SolidColorBrush RSSI_ColorBrush
        {
            // A new brush is built on each read. Bindings re-read it when RSSI_Color raises
            // RSSI_ColorBrush.
            get { return new SolidColorBrush(m_RSSI_Color); }
        }
        #endregion ..colored visualizations

    }
    #endregion ..attributes
}

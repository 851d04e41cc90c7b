/*
 * Keeps the measurement page's remark list, chart markers and flag markers in step, and drives the
 * remark editor, the heat-map max-scale slider and several page visibility flags.
 * CleanAndResortRemarkList rebuilds the list newest first and renumbers plain remarks and markers.
 * It fills the chart-marker dictionaries keyed by label, places or updates reference flag markers
 * on the left or right canvas, and always ends by refreshing the chart markers. OpenRemarkItem and
 * CloseRemarkItem grow and shrink one list entry with height storyboards built in
 * InitializeRemarkAnimation. The slider handlers convert between mouse x positions and scale
 * values through ScalePosToValue and ValueToScalePos, previewing while dragging and committing on
 * release.
 */
namespace VisuPress.PlantaPress
{
    //Standard
    using System;
    using System.Linq;
    using System.Security.Policy;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    // Utils
    using Helpers;
    using Helpers.Extensions;
    using Newtonsoft.Json;
    using System.Windows.Threading;
    using VisuPress;
    using VisuPress.Logging;
    using VisuPress.CoreTypes;

    // Components
    using Direct2D.Controls;
    using Direct2D.Controls.Charts;
    using Microsoft.Web.WebView2.Wpf;
    using Talmevio.AppConstructionKit.AppControls;
    using Talmevio.AppConstructionKit.AppPage;

    // Visup Press
    using VisuPressPlugins;


    public partial class Measurement: PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin,
        ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Remarks

        /// <summary>
        /// Rebuilds labels, numbering and chart markers from RemarkList, then leaves a fresh empty
        /// entry at the top that cannot be removed. Markers get a colour and label by type and,
        /// when they have a frame index, a chart marker and a preview marker. Plain remarks with
        /// text get "#n" labels, and empty plain remarks are dropped. Because the list is first
        /// sorted by CreationDateTime descending, every number is handed out from newest to oldest.
        /// </summary>
        private void CleanAndResortRemarkList()
        {
            try
            {
                // Serialises rebuilds, because each one replaces RemarkList and writes into the
                // shared marker dictionaries.
                lock (m_CleanAndResortLock)
                {
                    // Emptied on every call, including the branch that only relabels the
                    // placeholder.
                    m_dictFlagMarker.Clear();

                    // Cleanup list when only the editable element is active.
                    if (RemarkList.Count == 1 && RemarkList[0].Text.Length == 0)
                    {
                        // Only the empty placeholder exists, so it is relabelled and locked
                        // against removal without sorting or building markers; the finally block
                        // still refreshes the charts.
                        RemarkList[0].Label = GetPageStringResource("NewRemarkLabel");
                        RemarkList[0].IsRemoveable = false;
                    }
                    else
                    {
                        // Sort remarks by CreationDate to bring it into linear order by selection order.
                        RemarkList = new MTObservableCollection<RemarkItem>(
                            RemarkList.OrderByDescending(x => x.CreationDateTime).ToList());
                        // Counter for plain remarks with text; since the list is newest first, the
                        // newest text remark becomes "#1".
                        int dn = 1;

                        // Live and analysis numbers count down as markers are visited, so the
                        // newest gets the highest number. For example, three live markers with
                        // frames are labelled 3, 2, 1 from newest to oldest. The counter only
                        // decreases when a frame index exists, so a marker without one leaves its
                        // number for the next marker.
                        int liveMarkerNumber = RemarkList
                            .FindAll(it => it.IsMarker && it.MarkerType == MarkerType.LiveMarker)
                            .Count;
                        int analysisMarkerNumber = RemarkList
                            .FindAll(it => it.IsMarker && it.MarkerType == MarkerType.AnalysisMarker)
                            .Count;
                        // Reference markers count up instead, so the newest reference marker with
                        // a frame index is numbered 1.
                        int referenceMarkerNumber = 1;

                        // Declared outside the loop, so they keep the side picked by the most
                        // recent left or right reference marker in later iterations.
                        Image activeFlagMarkerBorder = null;
                        Canvas activeFlagMarkerCanvas = null;

                        for (int i = 0; i < RemarkList.Count; i++)
                        {
                            if (RemarkList[i].IsMarker)
                            {
                                // Live-marker colour and label are the default and are replaced
                                // for analysis and reference markers; any other marker type keeps
                                // the live styling.
                                Color markerColor = ((SolidColorBrush)FindResource("GaitProfileChart.LiveMarkerColor")).Color;
                                string markerLabel = string.Format(GetPageStringResource("LiveMarkerLabelFormat"), liveMarkerNumber.ToString());
                                // A negative frame index means the item still gets a label but no
                                // chart or preview marker (see the check further down).
                                int frameIndex = GetFrameIndexFromMarker(RemarkList[i]);

                                if (RemarkList[i].MarkerType == MarkerType.AnalysisMarker)
                                {
                                    markerColor = ((SolidColorBrush)FindResource("GaitProfileChart.AnalyseMarkerColor")).Color;
                                    markerLabel = string.Format(GetPageStringResource("AnalyseMarkerLabelFormat"), analysisMarkerNumber.ToString());
                                }
                                else if (RemarkList[i].MarkerType == MarkerType.ReferenceMarker)
                                {
                                    // red or blue, depending on left or right marker
                                    if (ReferenceMarkerItem.IsLeftReferenceMarker(RemarkList[i]) == true)
                                    {
                                        markerColor = ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color;
                                        // A left reference marker syncs its flag marker on the
                                        // left canvas; a right one uses the right canvas.
                                        activeFlagMarkerBorder = LeftBorder;
                                        activeFlagMarkerCanvas = FlagMarkerCanvasLeft;
                                    }
                                    else if (ReferenceMarkerItem.IsRightReferenceMarker(RemarkList[i]) == true)
                                    {
                                        markerColor = ((SolidColorBrush)FindResource("GaitProfileChart.RightDataColor")).Color;
                                        activeFlagMarkerBorder = RightBorder;
                                        activeFlagMarkerCanvas = FlagMarkerCanvasRight;
                                    }

                                    // Default numbered label; the wrapped item's own label
                                    // replaces it below when one is set.
                                    markerLabel = string.Format(GetPageStringResource("ReferenceMarkerLabelFormat"), referenceMarkerNumber.ToString());

                                    // Flag-marker syncing only happens once a side canvas has been
                                    // chosen.
                                    if (activeFlagMarkerBorder != null && activeFlagMarkerCanvas != null)
                                    {
                                        // Wraps the remark with its frame index so that a new or
                                        // existing flag marker can be tied to that frame.
                                        var rm = new ReferenceMarkerItem(RemarkList[i])
                                        {
                                            FrameIndex = frameIndex
                                        };

                                        // A null or empty stored label falls back to the numbered
                                        // default; any other label is kept as the user set it.
                                        if (rm.Label == null || rm.Label == "")
                                        {
                                            markerLabel = string.Format(GetPageStringResource("ReferenceMarkerLabelFormat"), referenceMarkerNumber.ToString());
                                        }
                                        else
                                        {
                                            markerLabel = rm.Label;
                                        }

                                        // Flag markers are looked up by a name built from the item
                                        // Id, so each reference remark matches at most one
                                        // FlagMarker per canvas.
                                        string fmName = FlagMarker.GetFlagMarkerNameFromGuid(rm.Id);

                                        var fm = activeFlagMarkerCanvas.Children.OfType<FlagMarker>().FirstOrDefault(flagMarker => flagMarker.Name == fmName);
                                        if (fm == null)
                                        {
                                            // The stored location is divided by the canvas's
                                            // current size to get a relative point. For example,
                                            // (200, 50) on a 400 x 100 canvas becomes (0.5, 0.5).
                                            var loc = rm.Location;
                                            var xRel = loc.X / activeFlagMarkerCanvas.ActualWidth;
                                            var yRel = loc.Y / activeFlagMarkerCanvas.ActualHeight;

                                            InsertFlagMarker(activeFlagMarkerCanvas, new Point(xRel, yRel), ref rm);
                                        }
                                        else
                                        {
                                            // An existing flag marker is not recreated; only its
                                            // mode and its frame are refreshed.
                                            fm.SetMode(IsSetFlagMode);
                                            AddFlagMarkerToFrame(ref fm, rm.FrameIndex);
                                        }
                                    }
                                }

                                // Captured for the chart marker's tooltip, which shows the label
                                // followed by the remark text.
                                string markerText = RemarkList[i].Text;

                                RemarkList[i].Label = markerLabel;

                                // Only markers with a frame index get chart entries; the rest keep
                                // just their list label.
                                if (frameIndex >= 0)
                                {
                                    // The chart marker and the preview marker share Id, index and
                                    // colour. They differ in tooltip (remark text versus a jump
                                    // hint) and in font size (14 versus 10).
                                    MarkerPoint liveMarker = new MarkerPoint()
                                    {
                                        Id = RemarkList[i].Id,
                                        DoRender = true,
                                        Label = markerLabel,
                                        ToolTip = $"{markerLabel}: {markerText}",
                                        Index = frameIndex,
                                        Color = markerColor,
                                        Thickness = 2,
                                        FontFamily = "Segoe UI",
                                        FontSize = 14
                                    };

                                    MarkerPoint previewMarker = new MarkerPoint()
                                    {
                                        Id = RemarkList[i].Id,
                                        DoRender = true,
                                        Label = markerLabel,
                                        ToolTip = $"{markerLabel}: {GetPageStringResource("MarkerToolTipJumpToPart")}",
                                        Index = frameIndex,
                                        Color = markerColor,
                                        Thickness = 2,
                                        FontFamily = "Segoe UI",
                                        FontSize = 10
                                    };
                                    previewMarker.FontSize = 10;

                                    if (RemarkList[i].MarkerType == MarkerType.LiveMarker)
                                    {
                                        // The dictionaries are keyed by label, so a second marker
                                        // with the same label overwrites the earlier entry.
                                        m_dictLiveChartMarkers[markerLabel] = liveMarker;
                                        m_dictLivePreviewChartMarkers[markerLabel] = previewMarker;
                                        liveMarkerNumber--;
                                    }
                                    else if (RemarkList[i].MarkerType == MarkerType.AnalysisMarker)
                                    {
                                        m_dictAnalysisChartMarkers[markerLabel] = liveMarker;
                                        m_dictAnalysisPreviewChartMarkers[markerLabel] = previewMarker;
                                        analysisMarkerNumber--;
                                    }
                                    else if (RemarkList[i].MarkerType == MarkerType.ReferenceMarker)
                                    {
                                        {
                                            // Reference markers are stored in the analysis
                                            // dictionaries, so they are drawn together with
                                            // analysis markers.
                                            m_dictAnalysisChartMarkers[markerLabel] = liveMarker;
                                            m_dictAnalysisPreviewChartMarkers[markerLabel] = previewMarker;
                                            referenceMarkerNumber++;
                                        }
                                    }

                                }
                            }
                            else if (RemarkList[i].Text.Length > 0)
                            {
                                // Only plain remarks with text get a "#n" label; empty ones are
                                // skipped here and removed after the loop.
                                RemarkList[i].Label = "#" + dn.ToString();
                                dn++;
                            }

                            // Every entry handled in the loop becomes removable; only the
                            // placeholder inserted below is not.
                            RemarkList[i].IsRemoveable = true;
                        }

                        // Remove remarks which don't contain anything
                        RemarkList.RemoveAll(item => item.Text.Length == 0 && !item.IsMarker);
                        // The new empty entry always sits at index 0; OpenRemarkItem relies on
                        // that position to disable the remove button.
                        RemarkList.Insert(0, new RemarkItem(GetPageStringResource("NewRemarkLabel"), ""));
                        RemarkList[0].IsRemoveable = false;
                    }
                }
            }
            catch(Exception ex)
            {
                // The failure is logged and swallowed; the finally block still updates the chart
                // markers with whatever state was reached.
                Logger.LogException("CleanAndResortRemarkList(...) failed!", ex);
            }
            finally
            {
                // Due to feedback Bug Id 17610, this needs to be invoked always just to be sure that it has been executed.
                UpdateGeneralMarkerInCharts();
            }
        }

        /// <summary>
        /// Resets UI remark editing elements to default settings.
        /// </summary>
        private void SetRemarkControlElementsToDefaults()
        {
            // Returns the remark panel to list mode, reversing the panel switches made by
            // OpenRemarkItem, and deactivates the active item; CloseRemarkItem calls it before
            // shrinking the entry.
            try
            {
                // Reset UndoStack
                ActiveRemarkTextBox.IsUndoEnabled = false;
                // In WPF, turning IsUndoEnabled off discards the TextBox undo stack, and turning
                // it back on starts an empty one. This stops undo and redo from reaching text of a
                // previously edited remark, and the notifications refresh both buttons.
                ActiveRemarkTextBox.IsUndoEnabled = true;
                NotifyPropertyChanged("IsUndoButtonEnabled");
                NotifyPropertyChanged("IsRedoButtonEnabled");

                RemarkCommandMenuPanel.Visibility = Visibility.Collapsed;
                RemarkListFilterPanel.Visibility = Visibility.Visible;
                OpenRemarkItemView.Visibility = Visibility.Collapsed;
                RemarkListView.Visibility = Visibility.Visible;

                if (ActiveRemarkItem != null)
                {
                    ActiveRemarkItem.IsActive = false;
                }

                RemarkListView.UnselectAll();
            }
            catch (Exception ex)
            {
                Logger.LogException("SetRemarkControlElementsToDefaults() failed unexpected!", ex);
            }
        }


        /// <summary>
        /// Depth-first search of the visual tree: returns o itself if it is a ScrollViewer,
        /// otherwise the first one found among its descendants. Returns null if none exists or if
        /// the walk throws.
        /// </summary>
        private static DependencyObject GetScrollViewer(DependencyObject o)
        {
            try
            {

                // Return the DependencyObject if it is a ScrollViewer
                if (o is ScrollViewer)
                { return o; }

                // Each child's whole subtree is searched before the next sibling, so the first
                // match in tree order wins.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
                {
                    var child = VisualTreeHelper.GetChild(o, i);

                    var result = GetScrollViewer(child);
                    if (result == null)
                    {
                        continue;
                    }
                    else
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetScrollViewer(...) failed unexpected!", ex);
            }    

            return null;
        }

        /// <summary>
        /// Finds and caches the list's ScrollViewer on first use. A null result is not cached, so
        /// the search runs again on the next access.
        /// </summary>
        public ScrollViewer RemarkItemListScrollViewer
        {
            get
            {
                try
                {
                    if (m_RemarkItemListScrollViewer != null)
                    {
                        return m_RemarkItemListScrollViewer;
                    }

                    m_RemarkItemListScrollViewer = GetScrollViewer(RemarkListView) as ScrollViewer;
                    if (m_RemarkItemListScrollViewer != null)
                    {
                        // Attached only once, because every later call returns the cached instance
                        // before reaching this point.
                        m_RemarkItemListScrollViewer.PreviewMouseWheel += HandlePreviewMouseWheel;
                    }

                    return m_RemarkItemListScrollViewer;
                }
                catch(Exception ex)
                {
                    Logger.LogException("RemarkItemListScrollViewer Getter failed unexpected!", ex);
                }

                return m_RemarkItemListScrollViewer;
            }
        }

        /// <summary>
        /// While the opened remark is active, the wheel event is marked handled so the list
        /// underneath does not scroll; with no active item, e.Handled is left as it was.
        /// </summary>
        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (ActiveRemarkItem != null)
                {
                    e.Handled = ActiveRemarkItem.IsActive;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("HandlePreviewMouseWheel(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Visualizes the remark entry animating enlarging.
        /// </summary>
        /// <param name="selectedItem">Item which was selected.</param>
        private async Task OpenRemarkItem(FrameworkElement selectedItem)
        {
            // Opens the selected entry: builds new storyboards, clears the undo stack, switches to
            // the editor panels and starts the grow animation. ActiveRemarkItem must already be
            // set, because it is used before the animation begins. CloseRemarkItem later plays the
            // close storyboard created here.
            lock (LockOpenRemarkItem)
            {
                try
                {
                    // New storyboards on every open mean the empty-children checks in
                    // InitializeRemarkAnimation always pass, so the animations target this item.
                    OpenRemarkItemStoryboard = new Storyboard();
                    CloseRemarkItemStoryboard = new Storyboard();
                    InitializeRemarkAnimation(selectedItem);

                    // Reset UndoStack
                    ActiveRemarkTextBox.IsUndoEnabled = false;
                    ActiveRemarkTextBox.IsUndoEnabled = true;
                    NotifyPropertyChanged("IsUndoButtonEnabled");
                    NotifyPropertyChanged("IsRedoButtonEnabled");

                    RemarkListFilterPanel.Visibility = Visibility.Collapsed;
                    RemarkCommandMenuPanel.Visibility = Visibility.Visible;

                    // Check if the first item was opened, prevent removal while it is the notice text box.
                    if (RemarkList.IndexOf((RemarkItem)selectedItem.DataContext) == 0)
                    {
                        // Index 0 is the placeholder inserted by CleanAndResortRemarkList, so it
                        // cannot be removed while open.
                        RemoveRemarkButton.IsEnabled = false;
                    }
                    else
                    {
                        RemoveRemarkButton.IsEnabled = true;
                    }

                    // Sets the height to the target value before the storyboard starts, so the
                    // entry already has its open height.
                    selectedItem.Height = RemarkListView.ActualHeight;
                    RemarkListView.Visibility = Visibility.Collapsed;
                    OpenRemarkItemView.Visibility = Visibility.Visible;
                    ActiveRemarkItem.IsActive = true;

                    // Removing before adding guarantees a single Completed subscription.
                    OpenRemarkItemStoryboard.Completed -= OpenRemarkItemStoryboard_Completed;
                    OpenRemarkItemStoryboard.Completed += OpenRemarkItemStoryboard_Completed;

                    OpenRemarkItemStoryboard.Begin(selectedItem);
                }
                catch(Exception ex)
                {
                    Logger.LogException("OpenRemarkItem(...) failed unexpected!", ex);
                }
            }
        }

        private void OpenRemarkItemStoryboard_Completed(object sender, EventArgs e)
        {
            try 
            { 
                // Runs on the application's UI dispatcher; when there is no current Application,
                // nothing happens. Invoke returns once the lambda reaches its await, so the focus
                // is set about 20 ms later.
                System.Windows.Application.Current?.Dispatcher?.Invoke(async () =>
                {
                    try
                    {
                        RemarkListView.Visibility = Visibility.Collapsed;
                        OpenRemarkItemView.Visibility = Visibility.Visible;
                        ActiveRemarkItem.IsActive = true;

                        // Delay of 20ms necessary to have properly focussed the TextBox, otherwise not done internal.
                        await Task.Delay(20);
                        {
                            if (ActiveRemarkItem.IsMarker)
                            {
                                // Marker items shall always be focussed to delete them every time.
                                ActiveRemarkTextBox.Focus();
                            }
                            else
                            {
                                ActiveRemarkTextBox.Focus();
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.LogException("OpenRemarkItemStoryboard_Completed(...) failed unexpected!", ex);
                    }
                });
            }
            catch(Exception ex)
            {
                Logger.LogException("OpenRemarkItemStoryboard_Completed(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Visualizes the remark entry animating shrinking.
        /// </summary>
        /// <param name="selectedItem">The item which was selected.</param>
        private void CloseRemarkItem(FrameworkElement selectedItem)
        {
            // Shrinks the entry with the close storyboard built by the most recent OpenRemarkItem,
            // after putting the panels back to list mode. It sets the height to the active item's
            // default height first.
            try
            {
                SetRemarkControlElementsToDefaults();
                selectedItem.Height = ActiveRemarkItem.ItemHeightDefault;
                CloseRemarkItemStoryboard.Begin(selectedItem);
            }
            catch(Exception ex)
            {
                Logger.LogException("CloseRemarkItem(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Apply the data to the remark animation.
        /// </summary>
        /// <param name="selectedItem">Item to animate scaling.</param>
        private void InitializeRemarkAnimation(FrameworkElement selectedItem)
        {
            // Adds a 60 ms height animation to each storyboard that is still empty: open runs from
            // the item's default height to the list's current height, and close runs back. Both
            // target the selected element.
            try
            {
                RemarkItem item = (RemarkItem)selectedItem.DataContext;

                if (OpenRemarkItemStoryboard.Children.Count == 0)
                {
                    DoubleAnimation openAnimation = new DoubleAnimation();
                    openAnimation.From = item.ItemHeightDefault;
                    // The list height is read now, so if the list is resized while an entry is
                    // open, the close animation still starts from the old height.
                    openAnimation.To = RemarkListView.ActualHeight;
                    openAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(60));
                    Storyboard.SetTarget(openAnimation, selectedItem);
                    Storyboard.SetTargetProperty(openAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                    OpenRemarkItemStoryboard.Children.Add(openAnimation);
                }

                if (CloseRemarkItemStoryboard.Children.Count == 0)
                {
                    DoubleAnimation closeAnimation = new DoubleAnimation();
                    closeAnimation.To = item.ItemHeightDefault;
                    closeAnimation.From = RemarkListView.ActualHeight;
                    closeAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(60));
                    Storyboard.SetTarget(closeAnimation, selectedItem);
                    Storyboard.SetTargetProperty(closeAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                    CloseRemarkItemStoryboard.Children.Add(closeAnimation);
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("InitializeRemarkAnimation(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// One decimal place, for example 37.46 shows as "37.5".
        /// </summary>
        public string MaxLimiterMarkerValue
        {
            get
            {
                return m_NewMaxNMScale.ToString("F1");
            }
        }

        /// <summary>
        /// Hover and move handlers are always attached to both the marker and the scale; button
        /// down and up only when UseColorScaleSlider is set. Without those, isDragging is never set
        /// here, so moving the mouse does not change the value.
        /// </summary>
        private void MaxLimiterPosition_Loaded(object sender, RoutedEventArgs e)
        {
            MaxLimiterPosition.IsEnabled = true;

            // need to include the MaxLimiterUserControl because max scale is overtaken from the MaxLimiterMarker
            MaxLimiterMarker.MouseEnter += MaxLimiter_MouseEntered;
            MaxLimiterMarker.MouseLeave += MaxLimiter_MouseLeave;
            if (UseColorScaleSlider)
            {
                MaxLimiterMarker.PreviewMouseLeftButtonDown += MaxLimiter_MouseLeftButtonDown;
                MaxLimiterMarker.PreviewMouseLeftButtonUp += MaxLimiter_MouseLeftButtonUp;
            }
            MaxLimiterMarker.PreviewMouseMove += MaxLimiter_MouseMove;

            HeatMapScale.PreviewMouseMove += MaxLimiter_MouseMove;
            HeatMapScale.MouseEnter += MaxLimiter_MouseEntered;
            HeatMapScale.MouseLeave += MaxLimiter_MouseLeave;
            if (UseColorScaleSlider)
            {
                HeatMapScale.PreviewMouseLeftButtonDown += MaxLimiter_MouseLeftButtonDown;
                HeatMapScale.PreviewMouseLeftButtonUp += MaxLimiter_MouseLeftButtonUp;
            }

            // Starts the preview value at the committed scale maximum and positions the marker for
            // it.
            m_NewMaxNMScale = m_MaxNmScale;
            MoveMaxLimiter(m_NewMaxNMScale);
        }

        private void MaxLimiter_MouseEntered(object sender, MouseEventArgs e)
        {
            // Hover colours change only while the limiter is enabled.
            if (!MaxLimiterPosition.IsEnabled) return;
            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.DarkRed);
        }

        private void MaxLimiter_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!MaxLimiterPosition.IsEnabled) return;
            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.Red);
        }

        private void MaxLimiter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse capture keeps move and button-up events coming to this control even when the
            // pointer leaves it during a drag.
            isDragging = true;
            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.LightCoral);
            var UserCtrl = sender as UserControl;
            // A zero offset makes ValueToScalePos always return y = 0.
            clickPositionOffset = new Point(0,0);
            UserCtrl.CaptureMouse();
        }

        private void MaxLimiter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
            var UserCtrl = sender as UserControl;
            UserCtrl.ReleaseMouseCapture();
            MaxLimiterMarkerSlider.Fill = new SolidColorBrush(Colors.DarkRed);
            // The new maximum is committed only on release; during the drag, only m_NewMaxNMScale
            // and the marker position change.
            MaxNmScale = m_NewMaxNMScale.ToString("F1");
        }

        private void MaxLimiter_MouseMove(object sender, MouseEventArgs e)
        {
            var UserCtrl = sender as UserControl;
            if (isDragging && UserCtrl != null)
            {
                // The position is measured relative to the scale rectangle, so x = 0 is its left
                // edge.
                var mousePos = e.GetPosition(HeatMapScaleRect);
                m_NewMaxNMScale = ScalePosToValue(mousePos);

                MoveMaxLimiter(m_NewMaxNMScale);
            }
        }


        double ScalePosToValue(Point pos)
        {
            // Linear mapping from pixels to value, clamped to MINSCALE..MAXSCALE. For example,
            // with a MAXSCALE of 100 and a 250 px wide rectangle, x = 125 gives 50, and x = 300
            // gives 120, which is clamped to 100.
            var val = MAXSCALE * pos.X / HeatMapScaleRect.ActualWidth;

            if (val < MINSCALE)
                return MINSCALE;
            else if (val > MAXSCALE)
                return MAXSCALE;
            else return val;
        }

        /// <summary>
        /// The stored value is truncated to a whole pixel; setting 37.8 stores 37, and a later 37.2
        /// raises no notification because it truncates to the same value.
        /// </summary>
        public double MaxLimitSliderXValue
        {
            get
            {
                return m_MaxLimitSliderXValue;
            }
            set
            {
                // Do not set new value
                if (m_MaxLimitSliderXValue == (int)value)
                {
                    // Nothing to do here
                    return;
                }

                m_MaxLimitSliderXValue = (int)value;
                NotifyPropertyChanged("MaxLimitSliderXValue");
            }
        }

        /// <summary>
        /// Applies a value only when its pixel position lies within the scale's width; otherwise
        /// neither the slider nor m_NewMaxNMScale changes.
        /// </summary>
        void MoveMaxLimiter(double maxNmValue)
        {
            var newPos = ValueToScalePos(maxNmValue);

            if (newPos.X >= 0 && newPos.X <= HeatMapScaleRect.ActualWidth)
            {
                // Send priority with Invoke runs the update synchronously on the UI thread before
                // this method returns.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MaxLimitSliderXValue = newPos.X;
                    m_NewMaxNMScale = maxNmValue;
                    NotifyPropertyChanged("MaxLimiterMarkerValue");

                }), DispatcherPriority.Send);
            }
        }

        private Point ValueToScalePos(double val)
        {
            // Inverse of ScalePosToValue without clamping; for example, a value of 50 with a
            // MAXSCALE of 100 on a 250 px width gives x = 125.
            var width = HeatMapScaleRect_ActualWidth * val / MAXSCALE;
            var height = clickPositionOffset.Y;
            return new Point(width, height);
        }
        #endregion

        void VisCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Canvas and control arrays are parallel, so the index of the loaded canvas picks the
            // control to start. The CoP canvases are checked first, and only when CopCtrls is set.
            // The first match starts just that control's rendering and returns.
            if (CopCtrls != null)
            {
                // Start CoP Rendering when control is loaded.
                for (int cnt = 0; cnt < CopCtrlsCanvas.Length; cnt++)
                {
                    if (sender.Equals(CopCtrlsCanvas[cnt]))
                    {
                        CopCtrls[cnt].StartRender();
                        return;
                    }
                }
            }

            // Start viz Ctrls...
            for (int cnt = 0; cnt < VisCtrlsCanvas.Length; cnt++)
            {
                if (sender.Equals(VisCtrlsCanvas[cnt]))
                {
                    VisCtrls[cnt].StartRender();
                    return;
                }
            }
        }


        public Visibility VizInfoGrid_Visibility
        {
            get
            {
                return m_VizInfoGrid_Visibility;
            }
            set
            {
                m_VizInfoGrid_Visibility = value;
                NotifyPropertyChanged("VizInfoGrid_Visibility");
            }
        }
        /// <summary>
        /// Making the live control visible also collapses the start view, but hiding it does not
        /// restore the start view. The extra notifications refresh the properties that depend on
        /// it.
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

                if ((m_LiveControlVisibility == Visibility.Visible))
                {
                    StartViewPage_Visibility = Visibility.Collapsed;
                }

                NotifyPropertyChanged("LiveControlVisibility");
                NotifyPropertyChanged("Streaming_Visibility");
                NotifyPropertyChanged("CloseRecordButtonVisibility");
                NotifyPropertyChanged("CloseLiveViewButtonVisibility");
            }
        }

        /// <summary>
        /// Derived value with no setter; it is visible only when the visualization page is shown
        /// and the play control is not. The VisualizationPage_Visibility and LiveControlVisibility
        /// setters raise its change notification.
        /// </summary>
        public Visibility Streaming_Visibility
        {
            get
            {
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
                NotifyPropertyChanged("Streaming_Visibility");
            }
        }
        public Visibility StartViewPage_Visibility
        {
            get
            {
                return m_StartViewPage_Visibility;
            }
            set
            {
                // Showing the start view collapses the visualization page, whose setter also
                // refreshes Streaming_Visibility; hiding the start view leaves the visualization
                // page unchanged.
                if ((value == Visibility.Visible))
                {
                    VisualizationPage_Visibility = Visibility.Collapsed;
                }

                m_StartViewPage_Visibility = value;
                NotifyPropertyChanged("StartViewPage_Visibility");
                NotifyPropertyChanged("MoreButtonVisibility");
            }
        }
        public Visibility ViewModeFlag_Live_Visibility
        {
            get
            {
                return m_ViewModeFlag_Live_Visibility;
            }
            set
            {
                m_ViewModeFlag_Live_Visibility = value;
                NotifyPropertyChanged("ViewModeFlag_Live_Visibility");
            }
        }
    }
}

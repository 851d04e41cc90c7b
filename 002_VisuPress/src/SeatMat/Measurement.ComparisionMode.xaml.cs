/*
 * Drives one side of a comparison between two instances, one showing a reference recording and one
 * showing a current recording. The mode start and stop hooks raise change notifications so bound
 * layout properties re-read the app's comparison flags. Header text handlers switch the statistic
 * tabs, and both tab properties share the single field m_bShowTabLiveValues. Methods named
 * VisuPressApp_Notify... answer requests from the other instance with this record's data, while
 * the ...FromReference members ask the reference instance through VisuPressApp proxy calls. Scale
 * limits and reference markers arriving from the partner are merged into local state, and marker
 * changes are saved to the record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppPage;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using MeasuringComponents.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Newtonsoft.Json;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPressPlugins;
using VisuPress.Logging;
using Talmevio.AppConstructionKit.AppControls;
using System.Runtime.Versioning;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using VisuPress.SeatMat;
using System.Windows.Media.TextFormatting;


namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin,
        ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin,
        ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region handling of total display (live based) and used frames (locked)

        /// <summary>
        /// Holds no state of its own; it reads the app-wide flag on every access.
        /// </summary>
        public bool IsComparisionModeRunning
        {
            get
            {
                return VisuPressApp.IsComparisionModeRunning;
            }
        }

        /// <summary>
        /// Only raises change notifications so that bindings re-read properties whose getters
        /// depend on the comparison flags; it does not touch the statistic tab layout or the marker
        /// pairs.
        /// </summary>
        public async Task OnComparisionModeStarted()
        {
            NotifyPropertyChanged("CompareRMDescriptionText");
            NotifyPropertyChanged("ShowComparisionStatisticValues");
            NotifyPropertyChanged("CurrentColumnWidth");
            NotifyPropertyChanged("ReferenceColumnMinWidth");
            NotifyPropertyChanged("DifferenceColumnMinWidth");
            NotifyPropertyChanged("CmdBarCuttingPanelVisibility");
            NotifyPropertyChanged("ComparisionRecordingLabel");
            NotifyPropertyChanged("StatisticTableLabelPanelGridRow");
        }

        /// <summary>
        /// Raises the same notifications as the start hook, then restores the side-by-side
        /// statistic layout and rebuilds the compare marker pairs.
        /// </summary>
        public async Task OnComparisionModeStopped()
        {
            NotifyPropertyChanged("CompareRMDescriptionText");
            NotifyPropertyChanged("ShowComparisionStatisticValues");
            NotifyPropertyChanged("CurrentColumnWidth");
            NotifyPropertyChanged("ReferenceColumnMinWidth");
            NotifyPropertyChanged("DifferenceColumnMinWidth");
            NotifyPropertyChanged("CmdBarCuttingPanelVisibility");
            NotifyPropertyChanged("ComparisionRecordingLabel");
            NotifyPropertyChanged("StatisticTableLabelPanelGridRow");

            // Runs after the notifications; ResetStatisticTabs raises its own set of notifications
            // once the grids are back in their default columns.
            ResetStatisticTabs();
            await UpdateCompareMarkerPairs();
        }

        #region MouseHovering ands other GUI-specific functions (not MainWindow related)

        /// <summary>
        /// Collapsed only on a single-monitor system when this instance is the reference recording
        /// and comparison is starting or running; in every other case the element stays visible.
        /// RightColumnWidth uses the same condition.
        /// </summary>
        public Visibility SingleMonitorComparingVisibility
        {
            get
            {
                if ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting) && VisuPressApp.IsSingleMonitorSystem &&
                    (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Always false, so the tab setters below only store the flag, and both tab visibility
        /// getters return Visible.
        /// </summary>
        public bool NeedTabedStatValues
        {
            get { return false; }
        }

        /// <summary>
        /// Recolors every TextBlock in StatTabHeader on hover. A Tag of true marks the selected
        /// tab, which keeps its selected color; the hovered block gets the hover color; all others
        /// get the not-hovered color.
        /// </summary>
        private void PivotHeaderText_MouseEnter(object sender, MouseEventArgs e)
        {
            // Exact type comparison, so a subclass of TextBlock is ignored as well.
            if (sender.GetType() != typeof(TextBlock))
            {
                return;
            }
            TextBlock selectedSender = sender as TextBlock;

            foreach (UIElement element in StatTabHeader.Children)
            {
                if (element.GetType() == typeof(TextBlock))
                {
                    // Tag is cast to bool, so any non-null Tag on a header block must hold a bool;
                    // OnPivotHeaderSelected is what writes these values.
                    if (((TextBlock)element).Tag != null && (bool)((TextBlock)element).Tag)
                    {
                        ((TextBlock)element).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                    }
                    else if (selectedSender == element)
                    {
                        ((TextBlock)element).Foreground = FindResource("DefaultHoveredColor") as SolidColorBrush;
                    }
                    else
                    {
                        ((TextBlock)element).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the hover coloring: the selected tab keeps its color and every other header block
        /// returns to the not-hovered color.
        /// </summary>
        private void PivotHeaderText_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender.GetType() != typeof(TextBlock))
            {
                return;
            }

            foreach (UIElement element in StatTabHeader.Children)
            {
                if (element.GetType() == typeof(TextBlock))
                {
                    if (((TextBlock)element).Tag != null && (bool)((TextBlock)element).Tag)
                    {
                        ((TextBlock)element).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                    }
                    else
                    {
                        ((TextBlock)element).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the chosen header block by setting its Tag to true and all other blocks to false,
        /// colors their backgrounds, then switches the tab flag through the property setters.
        /// </summary>
        private void OnPivotHeaderSelected(object sender)
        {
            if (sender.GetType() != typeof(TextBlock))
            {
                return;
            }
            TextBlock selectedSender = sender as TextBlock;

            foreach (UIElement element in StatTabHeader.Children)
            {
                if (element.GetType() == typeof(TextBlock))
                {
                    if (selectedSender == element)
                    {
                        ((TextBlock)element).Tag = true;
                        ((TextBlock)element).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                        ((TextBlock)element).Background = new SolidColorBrush(Colors.DarkGray);
                    }
                    else
                    {
                        ((TextBlock)element).Tag = false;
                        ((TextBlock)element).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                        ((TextBlock)element).Background = new SolidColorBrush(Colors.LightGray);
                    }
                }
            }

            // Only the live and overall labels change the flag; any other header block is restyled
            // as selected, but the shown tab stays the same.
            if (selectedSender == StatisticBoxLiveColumnLabel)
            {
                ShowTabLiveValues = true;
            }
            else if (selectedSender == StatisticBoxOverallColumnLabel)
            {
                ShowTabOverallValues = true;
            }
        }

        /// <summary>
        /// Mouse selection and the Return key in the handler below share OnPivotHeaderSelected, so
        /// both behave the same way.
        /// </summary>
        private void PivotHeaderText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnPivotHeaderSelected(sender);
        }

        private void PivotHeaderText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnPivotHeaderSelected(sender);
            }
        }

        /// <summary>
        /// Live and overall tabs share m_bShowTabLiveValues, and the overall property is its
        /// negation. Setting either one always stores the value, but the layout change and
        /// notifications run only when NeedTabedStatValues is true.
        /// </summary>
        public bool ShowTabLiveValues
        {
            get { return m_bShowTabLiveValues; }
            set
            {
                m_bShowTabLiveValues = value;

                if (NeedTabedStatValues)
                {
                    ChangeStatisticTabs();
                    NotifyPropertyChanged("ShowTabLiveValues");
                    NotifyPropertyChanged("ShowTabOverallValues");
                    NotifyPropertyChanged("NeedTabedStatValues");
                    NotifyPropertyChanged("StatsTabLiveValuesVisibility");
                    NotifyPropertyChanged("StatsTabOverallValuesVisibility");
                    NotifyPropertyChanged("StatisticTableLabelPanelGridRow");
                }
            }
        }

        /// <summary>
        /// Stores the inverse, so setting this to true selects the overall tab and makes
        /// ShowTabLiveValues false.
        /// </summary>
        public bool ShowTabOverallValues
        {
            get { return !m_bShowTabLiveValues; }
            set
            {
                m_bShowTabLiveValues = !value;

                if (NeedTabedStatValues)
                {
                    ChangeStatisticTabs();
                    NotifyPropertyChanged("ShowTabOverallValues");
                    NotifyPropertyChanged("ShowTabLiveValues");
                    NotifyPropertyChanged("NeedTabedStatValues");
                    NotifyPropertyChanged("StatsTabLiveValuesVisibility");
                    NotifyPropertyChanged("StatsTabOverallValuesVisibility");
                    NotifyPropertyChanged("StatisticTableLabelPanelGridRow");
                }
            }
        }

        /// <summary>
        /// Gives the selected statistic grid columns 1 and 2 at star width and shrinks the other
        /// column to Auto, then adds a bottom border under the header. With live selected,
        /// StatLiveGrid spans columns 1–2 while StatOverallGrid stays in column 2; with overall
        /// selected, the two grids swap these roles.
        /// </summary>
        private void ChangeStatisticTabs()
        {
            StatTabHeaderBorder.BorderThickness = new Thickness(0, 0, 0, 1);

            if (m_bShowTabLiveValues)
            {
                Grid.SetColumn(StatLiveGrid, 1);
                Grid.SetColumnSpan(StatLiveGrid, 2);
                Grid.SetColumn(StatOverallGrid, 2);
                Grid.SetColumnSpan(StatOverallGrid, 1);

                StatLiveGrid.HorizontalAlignment = HorizontalAlignment.Center;
                StatOverallGrid.HorizontalAlignment = HorizontalAlignment.Center;
                StatsLiveColumn.Width = new GridLength(1, GridUnitType.Star);
                StatsOverallColumn.Width = GridLength.Auto;
            }
            else
            {
                Grid.SetColumn(StatLiveGrid, 1);
                Grid.SetColumnSpan(StatLiveGrid, 1);
                Grid.SetColumn(StatOverallGrid, 1);
                Grid.SetColumnSpan(StatOverallGrid, 2);

                StatOverallGrid.HorizontalAlignment = HorizontalAlignment.Center;
                StatOverallGrid.HorizontalAlignment = HorizontalAlignment.Center;
                StatsLiveColumn.Width = GridLength.Auto;
                StatsOverallColumn.Width = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Restores the untabbed layout: each grid in its own column at equal 5* widths, label
        /// colors from CardTextColor on a transparent background, and no header border. The tab
        /// flag and the header Tag values are left as they are.
        /// </summary>
        private void ResetStatisticTabs()
        {
            Grid.SetColumn(StatLiveGrid, 1);
            Grid.SetColumnSpan(StatLiveGrid, 1);
            Grid.SetColumn(StatOverallGrid, 2);
            Grid.SetColumnSpan(StatOverallGrid, 1);

            StatLiveGrid.HorizontalAlignment = HorizontalAlignment.Center;
            StatOverallGrid.HorizontalAlignment = HorizontalAlignment.Center;
            StatsLiveColumn.Width = new GridLength(5, GridUnitType.Star);
            StatsOverallColumn.Width = new GridLength(5, GridUnitType.Star);

            StatisticBoxLiveColumnLabel.Foreground = FindResource("CardTextColor") as SolidColorBrush;
            StatisticBoxLiveColumnLabel.Background = new SolidColorBrush(Colors.Transparent);
            StatisticBoxOverallColumnLabel.Foreground = FindResource("CardTextColor") as SolidColorBrush;
            StatisticBoxOverallColumnLabel.Background = new SolidColorBrush(Colors.Transparent);
            StatTabHeaderBorder.BorderThickness = new Thickness(0, 0, 0, 0);

            NotifyPropertyChanged("ShowTabOverallValues");
            NotifyPropertyChanged("ShowTabLiveValues");
            NotifyPropertyChanged("NeedTabedStatValues");
            NotifyPropertyChanged("StatsTabLiveValuesVisibility");
            NotifyPropertyChanged("StatsTabOverallValuesVisibility");
            NotifyPropertyChanged("StatisticTableLabelPanelGridRow");
        }

        // Needed to show tabbing on startup
        public Visibility StatsTabLiveValuesVisibility
        {
            // Without tabbing both statistic blocks are shown; with tabbing only the selected one
            // is.
            get
            {
                if (!NeedTabedStatValues)
                {
                    return Visibility.Visible;
                }

                // NeedTabedStatValues is already known to be true at this point, so the result
                // depends only on the selected tab.
                if (ShowTabLiveValues && NeedTabedStatValues)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Mirrors the live visibility getter, using the negated flag.
        /// </summary>
        public Visibility StatsTabOverallValuesVisibility
        {
            get
            {
                if (!NeedTabedStatValues)
                {
                    return Visibility.Visible;
                }

                if (ShowTabOverallValues && NeedTabedStatValues)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public GridLength RightColumnWidth
        {
            get
            {
                // Same condition as SingleMonitorComparingVisibility: a single-monitor reference
                // instance hides the right column by giving it zero pixels.
                if ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting) && VisuPressApp.IsSingleMonitorSystem &&
                    (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording))
                {
                    return new GridLength(0, GridUnitType.Pixel);
                }

                return new GridLength(5, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Moves the label panel one row down only on the current-recording instance while
        /// comparison statistics are shown. The mode hooks and the tab code raise notifications for
        /// it.
        /// </summary>
        public int StatisticTableLabelPanelGridRow
        {
            get
            {
                // COMPARISON-SW:
                if (ShowComparisionStatisticValues && (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording))
                {
                    return 3;
                }

                return 2;
            }
        }

        #endregion MouseHovering ands other GUI-specific functions (not MainWindow related)

        #endregion handling of total display (live based) and used frames (locked)

        #region interface implementations of ISupportDataVisualization2Plugin

        #region VisuPress App event handling

        /// <summary>
        /// is called from WPF/VisuPress App BEFORE the comparision recording will be executed, so the other parts, who has to operate on the comparision, can start so the
        /// reference recording can executed.
        /// </summary>
        private async Task<bool> VisuPressApp_AnalyseToolbarButtonPressedForComparision(string btnName)
        {
            try
            {
                // Dispatcher.Invoke runs the async lambda on the UI thread and returns its
                // Task<bool>, which is then awaited. Only "TaraBtnLabel" triggers an action,
                // calling CalibrateButton_Click with null event args; every path returns false,
                // including the one where an exception is logged.
                return await this.Dispatcher.Invoke(async () =>
                {
                    switch (btnName)
                    {
                        case "TaraBtnLabel":
                            CalibrateButton_Click(this, null);
                            return false;

                        default:
                            return false;
                    }
                }, DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisuPressApp_AnalyseToolbarButtonPressedForComparision(...) failed unexpected!", ex);
            }
            return false;
        }

        /// <summary>
        /// is called from WPF/VisuPress App BEFORE the comparision recording will be executed, so the other parts, who has to operate on the comparision, can start so the
        /// reference recording can executed.
        /// </summary>
        private async Task<bool> VisuPressApp_VisCmdMenuButtonPressedForComparision(string btnName, bool newState)
        {
            try
            {
                // Every button name is passed to ButtonPressed with its new state and reported as
                // handled with true; false comes back only after a logged exception.
                return await this.Dispatcher.Invoke(async () =>
                {
                    switch (btnName)
                    {
                        default:
                            await ButtonPressed(btnName, newState);
                            return true;
                    }
                }, DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisuPressApp_VisCmdMenuButtonPressedForComparision(...) failed unexpected!", ex);
            }
            return false;
        }

        /// <summary>
        /// Will notify that the current comparison mode then has received new limits.
        /// </summary>
        /// <param name="newMinScale"></param>
        /// <param name="newMaxScale"></param>
        async public Task VisuPressApp_NewScaleLimitsReceivedForComparision(float newMinScale, float newMaxScale)
        {
            bool isLimitChanged = false;
            // Exact float comparison; when both limits match the current ones, the method returns
            // without updating anything or sending anything to the partner.
            if ((newMinScale == m_MinNmScale) && (newMaxScale == m_MaxNmScale))
            {
                return;
            }
            // Limits are only widened: a lower minimum or a higher maximum is taken over, while a
            // narrower value on either side is ignored.
            if (newMinScale < m_MinNmScale)
            {
                await this.Dispatcher.InvokeAsync(() =>
                {
                    // Keeps the float field, the one-decimal text and the m_ field in step, then
                    // notifies MINSCALE. The maximum branch below does the same for the upper
                    // limit.
                    m_MINSCALE = newMinScale;
                    MinNmScale = newMinScale.ToString("F1");
                    m_MinNmScale = newMinScale;
                    NotifyPropertyChanged("MINSCALE");
                    isLimitChanged = true;
                }, DispatcherPriority.Normal);
            }
            if (newMaxScale > m_MaxNmScale)
            {
                await this.Dispatcher.InvokeAsync(() =>
                {
                    m_MAXSCALE = newMaxScale;
                    MaxNmScale = newMaxScale.ToString("F1");
                    m_MaxNmScale = newMaxScale;
                    NotifyPropertyChanged("MAXSCALE");
                    isLimitChanged = true;
                }, DispatcherPriority.Normal);
            }
            // The flag is set inside the dispatched lambdas, and both are awaited before this
            // check. If neither limit widened, this instance sends its own wider limits back to
            // the partner. Example: local 0–100, received 5–90 means no change, so 0–100 is sent.
            // If received -2–90, the minimum becomes -2 and nothing is sent.
            if (!isLimitChanged)
            {
                await VisuPressApp.ProxySend_NewScaleLimits(m_MinNmScale, m_MaxNmScale);
            }
        }

        /// <summary>
        /// Is called when new reference marker items will be received!
        ///
        /// The marker items of the reference stream to display ALL available ones and make ONE selected primary OR update the current one
        /// in case the request came from the reference streamer itself.  
        /// </summary>
        /// <param name="arrReferenceMarker"></param>
        /// <param name="activeReferenceMarker"></param>
        /// <param name="doWink"></param>
        async public Task VisuPressApp_ReferenceMarkerItemsReceivedForComparision(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink)
        {
            try
            {
                // The role of this instance decides the work. The current-recording side rebuilds
                // its selectable list from all reference markers. The reference side syncs only
                // the active marker.
                if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording &&
                    (VisuPressApp.IsComparisionModeStarting || VisuPressApp.IsComparisionModeRunning))
                {
                    // The Current recording backside gets the reference record reference marker description
                    if (arrReferenceMarker is not null)
                    {
                        // Index 0 is a placeholder entry "-" with Guid.Empty, value 0 and a type
                        // one below ReferenceMarkerType.None. It is followed by the received
                        // markers in their original order.
                        List<ReferenceMarkerItem> compareListACopy = new List<ReferenceMarkerItem> { new ReferenceMarkerItem("-", "", ReferenceMarkerType.None - 1) { Id = Guid.Empty, SensorValue = 0.0f } };
                        compareListACopy.AddRange(arrReferenceMarker);
                        // Replaces the collection instead of changing it, so the notification
                        // makes bindings pick up the new instance.
                        CompareListA = new ObservableCollection<ReferenceMarkerItem>(compareListACopy);
                        NotifyPropertyChanged("CompareListA");

                        if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording &&
                             (VisuPressApp.IsComparisionModeStarting || VisuPressApp.IsComparisionModeRunning))
                        {
                            // Rebuilds the marker pairs against the refreshed CompareListA.
                            ReloadCompareMarkerPairs();
                        }
                    }
                }
                else if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording &&
                    (VisuPressApp.IsComparisionModeStarting || VisuPressApp.IsComparisionModeRunning))
                {
                    // The Reference recording gets its own current reference marker
                    if (activeReferenceMarker is not null)
                    {
                        // With doWink the matching flag marker only blinks and the frame stays.
                        // Otherwise the view jumps to the marker's frame, unless a computed
                        // analysis frame is currently shown.
                        if (doWink)
                        {
                            FlagMarker unknownFlagMarker = GetFlagMarkerById(activeReferenceMarker.Id);
                            WinkFlagMarker(unknownFlagMarker);
                        }
                        else if (!IsAnalyseComputedFrameShown)
                        {
                            await SetCurrentFrameAsync(activeReferenceMarker.FrameIndex);
                        }
                        GetAllReferencMarkerItems();
                        // Finds the stored remark with the same Id as the active marker; its Tag
                        // carries the ReferenceMarkerData whose CoMarkerIds get synced.
                        var correspondingRemarkItem = CurrentDataRecord.RemarkList.FirstOrDefault(it => it.Id == activeReferenceMarker.Id);
                        bool dataChanged = false;
                        // The first pass adds every received co-marker id that the stored data
                        // lacks.
                        foreach (var newCoMarkerIdToAdd in activeReferenceMarker.CoMarkerIds)
                        {
                            if (correspondingRemarkItem.Tag is not null && correspondingRemarkItem.Tag.GetType() == typeof(ReferenceMarkerData) &&
                                (!((ReferenceMarkerData)correspondingRemarkItem.Tag).CoMarkerIds.Exists(it => it.Equals(newCoMarkerIdToAdd))))
                            {
                                ((ReferenceMarkerData)correspondingRemarkItem.Tag).CoMarkerIds.Add(newCoMarkerIdToAdd);
                                dataChanged = true;
                            }
                        }
                        if (correspondingRemarkItem.Tag is not null && correspondingRemarkItem.Tag.GetType() == typeof(ReferenceMarkerData))
                        {
                            // The second pass collects stored ids that are missing from the
                            // received list, then removes them in a separate loop, because
                            // removing from a List while enumerating it throws. Example: stored
                            // {A,B} and received {B,C} gives {A,B,C} after the first pass and
                            // {B,C} after removal.
                            List<Guid> existingCoMarkerIds = new();
                            foreach (var existingCoMarkerIdToDelete in ((ReferenceMarkerData)correspondingRemarkItem.Tag).CoMarkerIds)
                            {
                                if (!activeReferenceMarker.CoMarkerIds.Exists(it => it.Equals(existingCoMarkerIdToDelete)))
                                {
                                    existingCoMarkerIds.Add(existingCoMarkerIdToDelete);
                                    dataChanged = true;
                                }
                            }
                            foreach (var existingCoMarkerIdToRemove in existingCoMarkerIds)
                            {
                                ((ReferenceMarkerData)correspondingRemarkItem.Tag).CoMarkerIds.Remove(existingCoMarkerIdToRemove);
                            }
                        }
                        // The record is saved only when a co-marker id was added or removed.
                        if (dataChanged)
                        {
                            await SaveCurrentRecordDataAsync(null, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in either branch is logged synchronously and not rethrown.
                Logger.LogException("GetReferenceRecordReferenceMarkerItems(...) failed!", ex);
            }
        }

        /// <summary>
        /// Will be called when comparision recording will start and gets its current settings & information from the reference!
        /// </summary>
        async private Task<ReferenceMarkerItem[]> VisuPressApp_GetReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin()
        {
            // On the reference side, this answers the partner's request with this instance's
            // markers from GetReferenceMarker(null).
            return await this.GetReferenceMarker(null);
        }

        /// <summary>
        /// Will request reference marker items from reference recording when its station id will be set.
        /// </summary>
        async public Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference(IVisuPressPlugin sender)
        {
            // Asks the reference instance for its markers through the app proxy.
            return await this.VisuPressApp.ProxySend_GetReferenceMarkerFromReference();
        }

        /// <summary>
        /// Will give back the record description and the original time stamp of the actual recording.
        /// </summary>
        private string VisuPressApp_NotifyReferenceRecordDescriptionRequestForRecordDataComparisionPlugin()
        {
            if (CurrentDataRecord != null)
            {
                try
                {
                    // Newtonsoft serializes the value tuple as an object with Item1 for the
                    // description and Item2 for the timestamp, so the receiver must read those
                    // names. Null is returned when no record is loaded or serialization fails.
                    return JsonConvert.SerializeObject((
                        CurrentDataRecord.RecordDescription,
                        CurrentDataRecord.OriginalTimeStamp));
                }
                catch (Exception ex)
                {
                    Logger.LogException("VisuPressApp_NotifyReferenceRecordDescriptionRequestForRecordDataComparisionPlugin(...) failed unexpected!", ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Will request the record description and date from the reference recording.
        /// </summary>
        public string RecordDescriptionAndDateFromReference
        {
            get
            {
                // Each read makes a fresh proxy call to the reference; the result is not cached.
                return this.VisuPressApp.ProxySend_GetRecordDescriptionAndDateFromReference();
            }
        }

        /// <summary>
        /// Will give back the sensor count info of the sensor count actually used for recording when a
        /// comparison mode is active!
        /// </summary>
        private int VisuPressApp_NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin()
        {
            if (CurrentDataRecord != null)
            {
                // StreamCount is cast to int; -1 is returned when no record is loaded.
                return (int)CurrentDataRecord.StreamCount;
            }
            return -1;    // The invalid value
        }

        /// <summary>
        /// Will request sensor count information from reference recording when its station id will be set.
        /// </summary>
        /// <returns>
        /// Returns an integer value or -1 which means the information could not be given back, for whatever reason.
        /// </returns>
        public int SensorCountFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetSensorCountFromReference();
            }
        }

        /// <summary>
        /// Will give back the pressure value unit in use at the actually recorded one when a
        /// comparison mode is active!
        /// </summary>
        private string[] VisuPressApp_NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            // Returns this instance's unit texts unchanged for the partner.
            return PressureUnitsText;
        }

        /// <summary>
        /// Will request a string representing the pressure value unit in use from reference recording when its station id will be set.
        /// </summary>
        public string[] PressureUnitsTextFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetPressureUnitsTextFromReference();
            }
        }

        /// <summary>
        /// Will give back the serial number of each sensor in use at the actually recorded one when a
        /// comparison mode is active!
        /// </summary>
        public string[] SerialNumberText
        {
            get
            {
                // Slots are indexed by the sensor's horizontal position value, not by its
                // connection index, and start as "unknown". A sensor on connection 0 mapped to
                // position value 1 fills slot 1, and slot 0 stays "unknown" unless another sensor
                // maps there. Each position value must therefore be below VisualizationCount.
                string[] textsToShow = ArrayHelper.CreateAndInitArray(this.VizViewSingleton.VisualizationCount, "unknown");
                int actualSensorConnectionCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] actualHpos = ArrayHelper.CreateAndInitArray(this.VizViewSingleton.VisualizationCount, HorizontalPosition.NONE);

                for (int k = 0; k < actualSensorConnectionCount; k++)
                {
                    if (CurrentDataRecord != null && CurrentDataRecord.DeviceSetInfo != null && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(k))
                    {
                        actualHpos[k] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(k);
                        textsToShow[(int)actualHpos[k]] = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(k).SensorSerialNumber;
                    }
                }
                return textsToShow;
            }
        }

        /// <summary>
        /// Will give back the serial number of each sensor in use.
        /// </summary>
        private string[] VisuPressApp_NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            // Computes the serial texts when the request arrives, so the partner gets the current
            // device set.
            return SerialNumberText;
        }

        /// <summary>
        /// Will request a string represnting the serial number of each sernsor in use from reference recording when its station id will be set.
        /// </summary>
        public string[] SerialNumberTextFromReference
        {
            get
            {
                // Returns the reference's serial texts as the proxy delivers them, one per
                // position slot.
                return this.VisuPressApp.ProxySend_GetSerialNumberTextFromReference();
            }
        }

        /// <summary>
        /// Will give back the senso type id of each sensor in use at the actually recorded one when a
        /// comparison mode is active!
        /// </summary>
        public string[] SensorTypeText
        {
            get
            {
                // Uses the same position-slot mapping as SerialNumberText, with the sensor type id
                // turned into text by EnumExt.Stringified.
                string[] textsToShow = ArrayHelper.CreateAndInitArray(this.VizViewSingleton.VisualizationCount, "unknown");
                int actualSensorConnectionCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] actualHpos = ArrayHelper.CreateAndInitArray(this.VizViewSingleton.VisualizationCount, HorizontalPosition.NONE);

                for (int k = 0; k < actualSensorConnectionCount; k++)
                {
                    if (CurrentDataRecord != null && CurrentDataRecord.DeviceSetInfo != null && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(k))
                    {
                        actualHpos[k] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(k);
                        textsToShow[(int)actualHpos[k]] = EnumExt.Stringified(CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(k).SensorTypeId);
                    }
                }
                return textsToShow;
            }
        }

        /// <summary>
        /// Will give back the sensor type of each sensor in use.
        /// </summary>
        private string[] VisuPressApp_NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            // Computed when the request arrives, like the serial number texts.
            return SensorTypeText;
        }

        /// <summary>
        /// Will request a string representing the type id of each sensor in use from reference recording when its station id will be set.
        /// </summary>
        public string[] SensorTypeTextFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetSensorTypeTextFromReference();
            }
        }
        /// <summary>
        /// Will give back the senso size id of each sensor in use at the actually recorded one when a
        /// comparison mode is active!
        /// </summary>
        public string[] SensorSizeText
        {
            get
            {
                string[] textsToShow = ArrayHelper.CreateAndInitArray(this.VizViewSingleton.VisualizationCount, "unknown");
                int actualSensorConnectionCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] actualHpos = ArrayHelper.CreateAndInitArray(this.VizViewSingleton.VisualizationCount, HorizontalPosition.NONE);

                for (int k = 0; k < actualSensorConnectionCount; k++)
                {
                    if (CurrentDataRecord != null && CurrentDataRecord.DeviceSetInfo != null && CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(k))
                    {
                        actualHpos[k] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(k);
                        // The variant id is converted to int and then to SeatMatVariants before
                        // stringifying, so the text is the SeatMatVariants member name for that
                        // value.
                        textsToShow[(int)actualHpos[k]] = EnumExt.Stringified((SeatMatVariants)(int)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(k).SensorVariantId);
                    }
                }
                return textsToShow;
            }
        }

        /// <summary>
        /// Will give back the size of each sensor in use.
        /// </summary>
        private string[] VisuPressApp_NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            // Computed when the request arrives from the partner.
            return SensorSizeText;
        }
        /// <summary>
        /// Will request a string representing the size of each sensor in use from reference recording when its station id will be set.
        /// </summary>
        public string[] SensorSizeTextFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetSensorSizeTextFromReference();
            }
        }

        /// <summary>
        /// Will give back the actual ScaleMinimum when a
        /// comparison mode is active!
        /// </summary>
        private float? VisuPressApp_NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin()
        {
            // Passed on as nullable; the requesting side decides which default to use for null.
            return ScaleMinimum;
        }

        /// <summary>
        /// Will request the current Minimum of Analyse Scale from the reference recording (station id must have been set before!).
        /// </summary>
        public float ScaleMinimumFromReference
        {
            get
            {
                // A missing answer from the reference becomes 0.0f.
                float? rv = this.VisuPressApp.ProxySend_GetScaleMinimumFromReference();
                return rv != null ? (float)rv : 0.0f;
            }
        }

        /// <summary>
        /// Will give back the actual ScaleMaximum when a
        /// comparison mode is active!
        /// </summary>
        private float? VisuPressApp_NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return ScaleMaximum;
        }

        /// <summary>
        /// Will request the current Maximum of Analyse Scale from the reference recording (station id must have been set before!).
        /// </summary>
        public float ScaleMaximumFromReference
        {
            get
            {
                float? rv = this.VisuPressApp.ProxySend_GetScaleMaximumFromReference();
                // A missing answer from the reference becomes 100.0f, so without data the range
                // falls back to 0–100.
                return rv != null ? (float)rv : 100.0f;
            }
        }

        /// <summary>
        /// Will give back if the Tara was taken or not.
        /// </summary>
        private bool? VisuPressApp_NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin()
        {
            // Nullable, so the partner can tell an unknown tara state apart from false.
            return IsTaraSelected;
        }
        #endregion
        #endregion
    }
}

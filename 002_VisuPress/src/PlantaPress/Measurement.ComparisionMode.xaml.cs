/*
 * Implements the comparison-mode half of the measurement page, where two instances of the page
 * exchange data through VisuPressApp: one holds the current recording and the other the reference
 * recording. Starting or stopping comparison only raises property-change notifications, so the
 * bound layout properties re-read the app's comparison state, single-monitor flag and instance
 * type. On a single-monitor system the current-recording instance shows live and overall
 * statistics as two tabs, switched through the header TextBlocks whose Tag marks the selected tab.
 * Private Notify and Get handlers answer requests with this instance's own data, while the
 * matching FromReference members fetch the same data from the other instance through ProxySend_
 * calls. Scale limits received from the other instance are only ever widened.
 */
using Helpers;
using MeasuringComponents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase,
        IVisuPressPage,
        ITranslation, ILoadFiles,
        VisuPressPlugins.ISupportDataVisualization2Plugin,
        VisuPressPlugins.ISupportDataVisualizationPlugin,
        VisuPressPlugins.ISupportGeneralStatisticData2Plugin,
        VisuPressPlugins.ISupportGeneralStatisticDataPlugin,
        VisuPressPlugins.ISupportPageMenuIntegrationPlugin,
        VisuPressPlugins.ISupportMasterDataOperationPlugin,
        VisuPressPlugins.ISupportRecordDataOperationPlugin,
        VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        #region Properties

        /// <summary>
        /// Has no backing field; it reads the app-wide flag on every access, so change notification
        /// has to come from whoever changes the mode.
        /// </summary>
        public bool IsComparisionModeRunning
        {
            get
            {
                return this.VisuPressApp.IsComparisionModeRunning;
            }
        }
        #endregion

        #region IComparisionPart Members
        /// <summary>
        /// Only raises notifications so bindings re-read the comparison-dependent properties;
        /// nothing is awaited, so the returned task is already complete when it comes back.
        /// </summary>
        public async Task OnComparisionModeStarted()
        {
            NotifyPropertyChanged(nameof(CompareRMDescriptionText));
            NotifyPropertyChanged(nameof(ShowComparisionStatisticValues));
            NotifyPropertyChanged(nameof(CurrentColumnWidth));
            NotifyPropertyChanged(nameof(ReferenceColumnMinWidth));
            NotifyPropertyChanged(nameof(DifferenceColumnMinWidth));
            NotifyPropertyChanged(nameof(CmdBarCuttingPanelVisibility));

            NotifyPropertyChanged(nameof(ComparisionRecordingLabel));
            NotifyPropertyChanged(nameof(StatisticTableLabelPanelGridRow));
        }

        /// <summary>
        /// Raises the same notifications as OnComparisionModeStarted, then undoes the tab layout
        /// and awaits the marker-pair refresh as its last step.
        /// </summary>
        public async Task OnComparisionModeStopped()
        {
            NotifyPropertyChanged(nameof(CompareRMDescriptionText));
            NotifyPropertyChanged(nameof(ShowComparisionStatisticValues));
            NotifyPropertyChanged(nameof(CurrentColumnWidth));
            NotifyPropertyChanged(nameof(ReferenceColumnMinWidth));
            NotifyPropertyChanged(nameof(DifferenceColumnMinWidth));
            NotifyPropertyChanged(nameof(CmdBarCuttingPanelVisibility));

            NotifyPropertyChanged(nameof(ComparisionRecordingLabel));
            NotifyPropertyChanged(nameof(StatisticTableLabelPanelGridRow));

            // Needed because once the mode stops NeedTabedStatValues turns false, and the ShowTab
            // setters no longer re-lay the grids, so a tabbed layout made by ChangeStatisticTabs
            // would otherwise stay in place.
            ResetStatisticTabs();

            await this.UpdateCompareMarkerPairs();
        }
        #endregion IComparisionPart Members
        /// <summary>
        /// Collapsed only in one case: comparison running or starting, single monitor, and this
        /// instance holds the reference recording. Every other combination, including comparison
        /// off, gives Visible.
        /// </summary>
        public Visibility SingleMonitorComparingVisibility
        {
            get
            {
                if (this.VisuPressApp.IsComparisionModeRunning ||
                    this.VisuPressApp.IsComparisionModeStarting)
                {
                    if (this.VisuPressApp.IsSingleMonitorSystem
                        && this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                        return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// True only for the current-recording instance on a single-monitor system while comparison
        /// runs or starts; it gates whether the ShowTab setters re-lay the grids and whether the
        /// tab visibilities can collapse.
        /// </summary>
        public bool NeedTabedStatValues
        {
            get
            {
                if (this.VisuPressApp.IsComparisionModeRunning ||
                    this.VisuPressApp.IsComparisionModeStarting)
                {
                    if (this.VisuPressApp.IsSingleMonitorSystem
                        && this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Recolours every TextBlock in StatTabHeader, not just the sender. The selected header
        /// (Tag true) keeps the selected colour even while hovered, the hovered one gets the hover
        /// colour, and the rest get the plain colour. The type comparison is exact, so subclasses
        /// of TextBlock are skipped.
        /// </summary>
        private void PivotHeaderText_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender.GetType() != typeof(TextBlock))
                return;

            TextBlock pressedtextBlock = sender as TextBlock;
            foreach (UIElement element in StatTabHeader.Children)
            {
                if (element.GetType() != typeof(TextBlock))
                    continue;

                // A null Tag counts as not selected; a non-null Tag is cast to bool, and
                // OnPivotHeaderSelected only ever stores bools there.
                if (((TextBlock)element).Tag != null && (Boolean)((TextBlock)element).Tag)
                    ((TextBlock)element).Foreground = (SolidColorBrush)FindResource("Application_SekundaerDunkel");
                else if (pressedtextBlock == (TextBlock)element)
                    ((TextBlock)element).Foreground = (SolidColorBrush)FindResource("DefaultHoveredColor");
                else
                    ((TextBlock)element).Foreground = (SolidColorBrush)FindResource("DefaultNotHoveredColor");
            }
        }

        /// <summary>
        /// Same pass as MouseEnter without the hover case, so after leaving, only the selected
        /// header keeps a distinct colour.
        /// </summary>
        private void PivotHeaderText_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender.GetType() != typeof(TextBlock))
                return;

            foreach (UIElement element in StatTabHeader.Children)
            {
                if (element.GetType() != typeof(TextBlock))
                    continue;

                if (((TextBlock)element).Tag != null && (Boolean)((TextBlock)element).Tag)
                    ((TextBlock)element).Foreground = (SolidColorBrush)FindResource("Application_SekundaerDunkel");
                else
                    ((TextBlock)element).Foreground = (SolidColorBrush)FindResource("DefaultNotHoveredColor");
            }
        }

        /// <summary>
        /// Shared by click and Return. Marks the pressed header selected by setting its Tag to true
        /// and clearing the Tag on every other header, since the hover handlers rely on this, then
        /// switches the tab. A TextBlock that is neither of the two column labels gets the selected
        /// colours but changes no tab.
        /// </summary>
        private void OnPivotHeaderSelected(object sender)
        {
            if (sender.GetType() != typeof(TextBlock))
                return;

            TextBlock pressedTextBlock = sender as TextBlock;
            foreach (UIElement element in StatTabHeader.Children)
            {
                if (element.GetType() != typeof(TextBlock))
                    continue;

                if (pressedTextBlock == (TextBlock)element)
                {
                    ((TextBlock)element).Tag = true;
                    ((TextBlock)element).Foreground = (SolidColorBrush)FindResource("Application_SekundaerDunkel");
                    ((TextBlock)element).Background = new SolidColorBrush(Colors.DarkGray);
                }
                else
                {
                    ((TextBlock)element).Tag = false;
                    ((TextBlock)element).Foreground = (SolidColorBrush)FindResource("DefaultNotHoveredColor");
                    ((TextBlock)element).Background = new SolidColorBrush(Colors.LightGray);
                }
            }

            // Setting one tab property true implicitly sets the other false, because both share
            // m_bShowTabLiveValues.
            if (pressedTextBlock == StatisticBoxLiveColumnLabel)
                ShowTabLiveValues = true;
            else if (pressedTextBlock == StatisticBoxOverallColumnLabel)
                ShowTabOverallValues = true;
        }

        private void PivotHeaderText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnPivotHeaderSelected(sender);
        }

        /// <summary>
        /// Gives the keyboard the same selection as a left click; any key other than Return is
        /// ignored.
        /// </summary>
        private void PivotHeaderText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;
            ;
            OnPivotHeaderSelected(sender);
        }

        /// <summary>
        /// Live and overall share the single field m_bShowTabLiveValues, with overall being its
        /// negation. The value is always stored, but re-layout and notifications happen only while
        /// NeedTabedStatValues is true. A value set outside tabbed mode is therefore kept silently
        /// and used by the next ChangeStatisticTabs.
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
                    NotifyPropertyChanged(nameof(ShowTabLiveValues));
                    NotifyPropertyChanged(nameof(ShowTabOverallValues));
                    NotifyPropertyChanged(nameof(NeedTabedStatValues));
                    NotifyPropertyChanged(nameof(StatsTabLiveValuesVisibility));
                    NotifyPropertyChanged(nameof(StatsTabOverallValuesVisibility));
                    NotifyPropertyChanged(nameof(StatisticTableLabelPanelGridRow));
                }
            }
        }

        /// <summary>
        /// The mirror of ShowTabLiveValues: setting true stores false in m_bShowTabLiveValues, and
        /// the getter returns its negation.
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
                    NotifyPropertyChanged(nameof(ShowTabOverallValues));
                    NotifyPropertyChanged(nameof(ShowTabLiveValues));
                    NotifyPropertyChanged(nameof(NeedTabedStatValues));
                    NotifyPropertyChanged(nameof(StatsTabLiveValuesVisibility));
                    NotifyPropertyChanged(nameof(StatsTabOverallValuesVisibility));
                    NotifyPropertyChanged(nameof(StatisticTableLabelPanelGridRow));
                }
            }
        }

        /// <summary>
        /// Both grids sit in column 1. The active one spans two columns and its column gets star
        /// width, while the other column shrinks to Auto. The Stats...Visibility properties
        /// collapse the inactive grid. Example for the live tab: StatLiveGrid at column 1 span 2,
        /// StatOverallGrid at column 2 span 1, live column 1*, overall column Auto. The one-pixel
        /// bottom border draws the tab line under the header.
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
        /// Restores the side-by-side layout: live grid in column 1, overall in column 2, equal 5*
        /// widths, header labels in card text colour on a transparent background, and no header
        /// border. It leaves m_bShowTabLiveValues and the header Tags unchanged, and notifies last
        /// so bindings see the restored layout.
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

            StatisticBoxLiveColumnLabel.Foreground = (SolidColorBrush)FindResource("CardTextColor");
            StatisticBoxLiveColumnLabel.Background = new SolidColorBrush(Colors.Transparent);
            StatisticBoxOverallColumnLabel.Foreground = (SolidColorBrush)FindResource("CardTextColor");
            StatisticBoxOverallColumnLabel.Background = new SolidColorBrush(Colors.Transparent);
            StatTabHeaderBorder.BorderThickness = new Thickness(0, 0, 0, 0);

            NotifyPropertyChanged(nameof(ShowTabOverallValues));
            NotifyPropertyChanged(nameof(ShowTabLiveValues));
            NotifyPropertyChanged(nameof(NeedTabedStatValues));
            NotifyPropertyChanged(nameof(StatsTabLiveValuesVisibility));
            NotifyPropertyChanged(nameof(StatsTabOverallValuesVisibility));
            NotifyPropertyChanged(nameof(StatisticTableLabelPanelGridRow));
        }

        /// <summary>
        /// Outside tabbed mode both statistic grids are shown; in tabbed mode only the grid of the
        /// selected tab is visible.
        /// </summary>
        public Visibility StatsTabLiveValuesVisibility
        {
            get
            {
                if (!NeedTabedStatValues)
                    return Visibility.Visible;
                if (ShowTabLiveValues && NeedTabedStatValues)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility StatsTabOverallValuesVisibility
        {
            get
            {
                if (!NeedTabedStatValues)
                    return Visibility.Visible;
                if (ShowTabOverallValues && NeedTabedStatValues)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses the same condition as SingleMonitorComparingVisibility: a zero-pixel width hides
        /// the column on a single-monitor reference instance, and every other case gets 5*.
        /// </summary>
        public GridLength RightColumnWidth
        {
            get
            {
                if (this.VisuPressApp.IsComparisionModeRunning ||
                    this.VisuPressApp.IsComparisionModeStarting)
                {
                    if (this.VisuPressApp.IsSingleMonitorSystem
                        && this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                        return new GridLength(0, GridUnitType.Pixel);
                }
                return new GridLength(5, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Moves the label panel down one row, from 2 to 3, only when comparison statistics are
        /// shown on the current-recording instance. It is re-notified on mode start and stop and on
        /// every tab change.
        /// </summary>
        public int StatisticTableLabelPanelGridRow
        {
            get
            {
                if (ShowComparisionStatisticValues && this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                    return 3;
                return 2;
            }
        }

        #region DataVisualization2Plugin
        /// <summary>
        /// Runs ButtonPressed on the UI thread with state true. Dispatcher.Invoke returns the
        /// lambda's Task&lt;bool&gt; as soon as the lambda first yields, and the outer await then
        /// waits for the rest. Exceptions from ButtonPressed therefore arrive here, get logged, and
        /// give false.
        /// </summary>
        private async Task<bool> VisuPressApp_AnalyseToolbarButtonPressedForComparision(string btnName)
        {
            try
            {
                return await this.Dispatcher.Invoke(async () =>
                {
                    await this.ButtonPressed(btnName, true);
                    return true;

                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisuPressApp_AnalyseToolbarButtonPressedForComparision(...) failed unexpected!", ex);
            }
            return false;
        }

        /// <summary>
        /// Works like the toolbar handler but passes the received newState on, so the other
        /// instance's toggle state is mirrored.
        /// </summary>
        private async Task<bool> VisuPressApp_VisCmdMenuButtonPressedForComparision(string btnName, bool newState)
        {
            try
            {
                return await this.Dispatcher.Invoke(async () =>
                {

                    await this.ButtonPressed(btnName, newState);
                    return true;

                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisuPressApp_VisCmdMenuButtonPressedForComparision(...) failed unexpected!", ex);
            }
            return false;
        }

        /// <summary>
        /// Limits can only widen. Example with 0..100: receiving -5..90 sets the minimum to -5 and
        /// keeps 100. Receiving 10..90 differs but widens nothing, so this instance's 0..100 is
        /// sent back and the other side can widen. Equal limits do nothing. Awaiting InvokeAsync
        /// makes sure bLimitChanged is written before it is read.
        /// </summary>
        public async Task VisuPressApp_NewScaleLimitsReceivedForComparision(float newMinScale, float newMaxScale)
        {
            bool bLimitChanged = false;

            if (newMinScale != m_MinNmScale || newMaxScale != m_MaxNmScale)
            {
                if (newMinScale < m_MinNmScale)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                        // Keeps three forms in step: the numeric scale, its one-decimal text, and
                        // m_MinNmScale, which the next comparison uses.
                        m_MINSCALE = newMinScale;
                        this.MinNmScale = newMinScale.ToString("F1");
                        m_MinNmScale = newMinScale;
                        NotifyPropertyChanged(nameof(MINSCALE));
                        bLimitChanged = true;
                    }, DispatcherPriority.Normal);
                }

                if (newMaxScale > m_MaxNmScale)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                        // Mirror of the minimum branch: the numeric scale, the one-decimal text
                        // and the comparison field m_MaxNmScale are updated together.
                        m_MAXSCALE = newMaxScale;
                        this.MaxNmScale = newMaxScale.ToString("F1");
                        m_MaxNmScale = newMaxScale;
                        NotifyPropertyChanged(nameof(MAXSCALE));
                        bLimitChanged = true;
                    }, DispatcherPriority.Normal);
                }

                if (!bLimitChanged)
                    await this.VisuPressApp.ProxySend_NewScaleLimits(m_MinNmScale, m_MaxNmScale);
            }
        }
        #endregion DataVisualization2Plugin

        /// <summary>
        /// Handles marker lists sent by the other instance, depending on this instance's role;
        /// outside comparison it does nothing. The current-recording side rebuilds its selectable
        /// list and reloads the pairs. The reference side focuses the active marker and adopts its
        /// co-marker ids.
        /// </summary>
        public async Task VisuPressApp_ReferenceMarkerItemsReceivedForComparision(ReferenceMarkerItem[] arrReferenceMarker, ReferenceMarkerItem activeReferenceMarker, bool doWink)
        {
            try
            {
                if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording &&
                    (this.VisuPressApp.IsComparisionModeStarting || this.VisuPressApp.IsComparisionModeRunning))
                {
                    if (arrReferenceMarker != null)
                    {
                        var localList = new List<ReferenceMarkerItem>();
                        // Puts an entry with text "-" and Id Guid.Empty ahead of the received
                        // markers, so index 0 of CompareListA is never a received marker. A null
                        // array leaves the list unchanged.
                        localList.Add(new ReferenceMarkerItem("-", "", (ReferenceMarkerType)(-1)) { Id = Guid.Empty, SensorValue = 0.0f });
                        localList.AddRange(arrReferenceMarker);

                        this.CompareListA = new System.Collections.ObjectModel.ObservableCollection<ReferenceMarkerItem>(localList);
                        NotifyPropertyChanged(nameof(CompareListA));

                        if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording &&
                            (this.VisuPressApp.IsComparisionModeStarting || this.VisuPressApp.IsComparisionModeRunning))
                            ReloadCompareMarkerPairs();
                    }
                }
                else if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording &&
                    (this.VisuPressApp.IsComparisionModeStarting || this.VisuPressApp.IsComparisionModeRunning))
                {
                    if (activeReferenceMarker != null)
                    {
                        // With doWink the marker is flashed instead of jumping to its frame; the
                        // jump is also skipped while the analysis computed frame is shown.
                        if (doWink)
                        {
                            var flagMarker = GetFlagMarkerById(activeReferenceMarker.Id);
                            WinkFlagMarker(flagMarker);
                        }
                        else if (!IsAnalyseComputedFrameShown)
                            await SetCurrentFrameAsync(activeReferenceMarker.FrameIndex, false);

                        GetAllReferencMarkerItems();

                        // Makes the stored CoMarkerIds match the active marker's list, but only
                        // for remarks whose Tag is exactly ReferenceMarkerData. Example: stored
                        // {A,B} and incoming {B,C} add C, remove A and save. Matching sets change
                        // nothing and skip the save.
                        var correspARM = CurrentDataRecord.RemarkList.FirstOrDefault(it => it.Id == activeReferenceMarker.Id);
                        var doSave = false;
                        foreach (var newCoMarkerIdToAdd in activeReferenceMarker.CoMarkerIds)
                        {
                            if (correspARM.Tag != null && correspARM.Tag.GetType() == typeof(ReferenceMarkerData) &&
                                !((ReferenceMarkerData)correspARM.Tag).CoMarkerIds.Exists(it => it.Equals(newCoMarkerIdToAdd)))
                            {
                                ((ReferenceMarkerData)correspARM.Tag).CoMarkerIds.Add(newCoMarkerIdToAdd);
                                doSave = true;
                            }
                        }
                        if (correspARM.Tag != null && correspARM.Tag.GetType() == typeof(ReferenceMarkerData))
                        {
                            // Ids to remove are collected first because removing from the list
                            // being enumerated would throw.
                            var existingCoMarkerIdsToDelete = new List<Guid>();
                            foreach (var existingCoMarkerIdToDelete in ((ReferenceMarkerData)correspARM.Tag).CoMarkerIds)
                            {
                                if (!activeReferenceMarker.CoMarkerIds.Exists(it => it.Equals(existingCoMarkerIdToDelete)))
                                {
                                    existingCoMarkerIdsToDelete.Add(existingCoMarkerIdToDelete);
                                    doSave = true;
                                }
                            }
                            foreach (var existingCoMarkerIdToDelete in existingCoMarkerIdsToDelete)
                            {
                                ((ReferenceMarkerData)correspARM.Tag).CoMarkerIds.Remove(existingCoMarkerIdToDelete);
                            }
                        }
                        // Saves only when an id was added or removed, so repeated identical
                        // messages cause no writes.
                        if (doSave)
                            await SaveCurrentRecordDataAsync(null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetReferenceRecordReferenceMarkerItems(...) failed!", ex);
            }
        }

        /// <summary>
        /// Reference-side answer to a marker request from the other instance;
        /// GetReferenceMarkerFromReference is the current-side caller that reaches this through the
        /// proxy.
        /// </summary>
        private async Task<ReferenceMarkerItem[]> VisuPressApp_GetReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return await GetReferenceMarker(null);
        }

        public async Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference(VisuPressPlugins.IVisuPressPlugin sender)
        {
            return await this.VisuPressApp.ProxySend_GetReferenceMarkerFromReference();
        }

        /// <summary>
        /// Newtonsoft serializes the value tuple by its element fields, Item1 and Item2, not by the
        /// names used here. Null is returned when no record is loaded or serialization throws.
        /// </summary>
        private String VisuPressApp_NotifyReferenceRecordDescriptionRequestForRecordDataComparisionPlugin()
        {
            if (CurrentDataRecord != null)
            {
                try
                {
                    return JsonConvert.SerializeObject((CurrentDataRecord.RecordDescription, CurrentDataRecord.OriginalTimeStamp));
                }
                catch (Exception ex)
                {
                    Logger.LogException("VisuPressApp_NotifyReferenceRecordDescriptionRequestForRecordDataComparisionPlugin(...) failed unexpected!", ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Goes through the proxy to the other instance on every read, with no caching, so bindings
        /// that re-read it repeat the round trip.
        /// </summary>
        public string RecordDescriptionAndDateFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetRecordDescriptionAndDateFromReference();
            }
        }

        /// <summary>
        /// Gives -1 as the count when no record is loaded, so the caller can tell this apart from a
        /// real count.
        /// </summary>
        private int VisuPressApp_NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin()
        {
            if (CurrentDataRecord != null)
                return (int)CurrentDataRecord.StreamCount;
            return -1;
        }

        public int SensorCountFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetSensorCountFromReference();
            }
        }

        /// <summary>
        /// Pairs like this recur below: the private handler returns this instance's own value when
        /// the other side asks, and the public FromReference property asks the other side for the
        /// same value.
        /// </summary>
        private string[] VisuPressApp_NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return PressureUnitsText;
        }

        public string[] PressureUnitsTextFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetPressureUnitsTextFromReference();
            }
        }

        private string[] VisuPressApp_NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return SerialNumberText;
        }

        public string[] SerialNumberTextFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetSerialNumberTextFromReference();
            }
        }

        private string[] VisuPressApp_NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return SensorTypeText;
        }

        public string[] SensorTypeTextFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetSensorTypeTextFromReference();
            }
        }

        private string[] VisuPressApp_NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return SensorSizeText;
        }

        public string[] SensorSizeTextFromReference
        {
            get
            {
                return this.VisuPressApp.ProxySend_GetSensorSizeTextFromReference();
            }
        }

        private float? VisuPressApp_NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return ScaleMinimum;
        }

        /// <summary>
        /// A missing value from the reference becomes 0.
        /// </summary>
        public float ScaleMinimumFromReference
        {
            get
            {
                var value = this.VisuPressApp.ProxySend_GetScaleMinimumFromReference();
                return (value.HasValue)? value.Value : 0f;
            }
        }

        private float? VisuPressApp_NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin()
        {
            return ScaleMaximum;
        }

        /// <summary>
        /// A missing value becomes 100, so with the minimum's fallback an empty answer gives a
        /// 0..100 range.
        /// </summary>
        public float ScaleMaximumFromReference
        {
            get
            {
                var value = this.VisuPressApp.ProxySend_GetScaleMaximumFromReference();
                return (value.HasValue) ? value.Value : 100f;
            }
        }

        private bool? VisuPressApp_NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin()
        {
            return IsTaraSelected;
        }

        /// <summary>
        /// Null and false both give false; only an explicit true passes through.
        /// </summary>
        public bool IsTaraSelectedInReference
        {
            get
            {
                var value = this.VisuPressApp.ProxySend_GetIsTaraSelectedInReference();
                return (value.HasValue && value.Value) ? value.Value : false;
            }
        }

        /// <summary>
        /// Passes a null sender, as the other reference-side handlers do, because the request comes
        /// from the peer instance and not from a plugin.
        /// </summary>
        private async Task<FrameStatistic[]> VisuPressApp_GetStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin(VisuPressPlugins.StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            return await GetStatisticFrames(null, statisticFrameType, useTaredValues);
        }

        public async Task<FrameStatistic[]> GetStatisticFramesFromReference(VisuPressPlugins.IVisuPressPlugin sender, VisuPressPlugins.StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            return await this.VisuPressApp.ProxySend_GetStatisticFramesFromReference(statisticFrameType, useTaredValues);
        }

        private async Task<FrameStatistic> VisuPressApp_GetStatisticFramesForReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin(ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            return await GetStatisticFramesForReferenceMarker(null, referenceMarker, useTaredValues);
        }

        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(VisuPressPlugins.IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            return await this.VisuPressApp.ProxySend_GetStatisticFramesForReferenceMarkerFromReference(referenceMarker, useTaredValues);
        }

        /// <summary>
        /// Returns null when no pairs exist, otherwise an array of each pair's TypedClone result in
        /// list order. Nothing is awaited, so it completes synchronously.
        /// </summary>
        public async Task<CompareModel[]> GetCompareModels(VisuPressPlugins.IVisuPressPlugin sender)
        {
            if (CompareMarkerPairs == null)
                return null;

            CompareModel[] arrRes = new CompareModel[CompareMarkerPairs.Count];
            for (int i = 0; i < CompareMarkerPairs.Count; i++)
            {
                arrRes[i] = CompareMarkerPairs[i].TypedClone();
            }
            return arrRes;
        }

        /// <summary>
        /// Null input gives null. Otherwise the output has the same length, and null entries stay
        /// null at their index. Example: [bmp, null, bmp] becomes [container, null, container].
        /// </summary>
        private ImgDataContainer[] BitmapSources2ImgContainers(System.Windows.Media.Imaging.BitmapSource[] arrBmpSrc)
        {
            ImgDataContainer[] arrImgContainers = null;

            if (arrBmpSrc != null)
            {
                arrImgContainers = ArrayHelper.CreateAndInitArray(arrBmpSrc.Length, (ImgDataContainer)null);
                for (int i = 0; i < arrBmpSrc.Length; i++)
                {
                    if (arrBmpSrc[i] != null)
                        arrImgContainers[i] = new ImgDataContainer(arrBmpSrc[i]);
                }
            }
            return arrImgContainers;
        }
    }
}

/*
 * Handles the marker side of the seat-mat measurement page: opening and closing a live-marker
 * entry in its list, restoring saved live markers into the loaded record, and pushing marker
 * points and areas to the main and preview charts. Live, analysis, reference and cutting markers
 * are kept in separate dictionaries, one set for the main gait chart and one for the preview
 * chart. The update methods merge these dictionaries before handing them to the charts, and the
 * clear methods empty them by category. New analysis markers and restored live markers go into the
 * current record's remark list as marker remarks, and a remark whose creation time is already in
 * the list is skipped. Button handlers for compare-marker pairs pass the clicked row's data to the
 * pair methods, and the reference-marker list that is offered always starts with a placeholder
 * entry.
 */
using Direct2D.Controls.Charts;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;
using VisuPressPlugins;
using WebAPIClientCommunication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Helpers;
using TT_FTD2XX_NET;
using UserControl = System.Windows.Controls.UserControl;

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualizationPlugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin,
        IVisuPressPage, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin
    {

        #region LiveMarker methods

        /// <summary>
        /// Returns the live-marker panel to list mode. It clears the text box's undo history,
        /// refreshes the undo and redo button bindings, shows the list, deactivates the open item
        /// if there is one, and removes the list selection.
        /// </summary>
        private void SetLiveMarkerControlElementsToDefaults()
        {
            // In WPF, setting IsUndoEnabled to false clears the undo stack, and setting it back to
            // true lets new edits be recorded. Without this pair of lines, undo could bring back
            // text typed into the previously opened marker.
            ActiveLiveMarkerTextBox.IsUndoEnabled = false;
            ActiveLiveMarkerTextBox.IsUndoEnabled = true;
            this.NotifyPropertyChanged("IsLiveMarkerUndoButtonEnabled");
            this.NotifyPropertyChanged("IsLiveMarkerRedoButtonEnabled");
            this.IsLiveMarkerListVisible = true;
            if (this.ActiveLiveMarkerItem != null)
            {
                ActiveLiveMarkerItem.IsActive = false;
            }
            LiveMarkerListView.UnselectAll();
        }


        /// <summary>
        /// Looks up the list's ScrollViewer on first access and caches it. The wheel handler is
        /// attached only when the viewer is first found, so it is attached once. If no viewer is
        /// found yet, the result is null and the lookup is retried on the next access.
        /// </summary>
        public ScrollViewer LiveMarkerItemListScrollViewer
        {
            get
            {
                if (m_LiveMarkerItemListScrollViewer == null)
                {
                    m_LiveMarkerItemListScrollViewer = GetScrollViewer(LiveMarkerListView) as ScrollViewer;
                    if (m_LiveMarkerItemListScrollViewer != null)
                        m_LiveMarkerItemListScrollViewer.PreviewMouseWheel += HandleLiveMarkerPreviewMouseWheel;
                }
                return m_LiveMarkerItemListScrollViewer;
            }
        }


        /// <summary>
        /// Caption for the remark area. When a record is loaded it adds the record's info string.
        /// The loaded-record description is shown only when it differs from that string, for
        /// example "Label 'Base' Rec2" instead of "Label Rec2".
        /// </summary>
        public string RemarkLabelText
        {
            get
            {
                if (CurrentDataRecord != null)
                {
                    // add also the actual loaded record name to make more clear that we display remarks for a comparision and do not confuse 
                    string strRes = this.GetPageStringResource($@"RemarkLabelExt_Text");

                    if (CurrentLoadedRecordDescription == CurrentDataRecord.GetRecordInfoString())
                        return string.Format("{0} {1}", strRes, CurrentDataRecord.GetRecordInfoString());
                    else
                        return string.Format("{0} '{1}' {2}", strRes, CurrentLoadedRecordDescription, CurrentDataRecord.GetRecordInfoString());
                }
                else
                {
                    return this.GetPageStringResource($@"RemarkLabel_Text");
                }
            }
        }

        /// <summary>
        /// Sets the wheel event as handled while a live-marker item is open, so the list does not
        /// scroll away from the expanded item. With no active item the event is left alone.
        /// </summary>
        private void HandleLiveMarkerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.ActiveLiveMarkerItem != null)
                e.Handled = this.ActiveLiveMarkerItem.IsActive;
        }

        /// <summary>
        /// Expands a live-marker row into its editing view. Fresh storyboards are built on each
        /// call, so InitializeLiveMarkerAnimation always fills both of them with animations
        /// targeting this row. CloseLiveMarkerItem later reuses the close storyboard that is built
        /// here.
        /// </summary>
        private void OpenLiveMarkerItem(FrameworkElement selectedItem)
        {
            this.OpenLiveMarkerItemStoryboard = new Storyboard();
            this.CloseLiveMarkerItemStoryboard = new Storyboard();
            this.InitializeLiveMarkerAnimation(selectedItem);
            ActiveLiveMarkerTextBox.IsUndoEnabled = false;
            ActiveLiveMarkerTextBox.IsUndoEnabled = true;
            this.NotifyPropertyChanged("IsLiveMarkerUndoButtonEnabled");
            this.NotifyPropertyChanged("IsLiveMarkerRedoButtonEnabled");
            // The remove button is enabled only while an item is open. The completion handler then
            // hides the list and activates the item once the height animation ends.
            RemoveLiveMarkerButton.IsEnabled = true;
            this.OpenLiveMarkerItemStoryboard.Completed -= OpenLiveMarkerItemStoryboard_Completed;
            this.OpenLiveMarkerItemStoryboard.Completed += OpenLiveMarkerItemStoryboard_Completed;
            this.OpenLiveMarkerItemStoryboard.Begin(selectedItem);
        }

        /// <summary>
        /// Runs after the open animation. It hides the list and marks the active item as open,
        /// which also makes the wheel handler block list scrolling. Through Dispatcher.Invoke it
        /// then moves focus to the text box.
        /// </summary>
        private void OpenLiveMarkerItemStoryboard_Completed(object sender, EventArgs e)
        {
            Application.Current?.Dispatcher?.Invoke(async () =>
            {
                IsLiveMarkerListVisible = false;
                ActiveLiveMarkerItem.IsActive = true;
                // The async lambda returns to Invoke at this await. Focus is set about 20 ms
                // later, after the visibility and active-state changes above have been applied.
                await Task.Delay(20);
                ActiveLiveMarkerTextBox.Focus();
            });
        }

        /// <summary>
        /// Collapses an open item. The controls are reset before the close animation starts, so the
        /// list is visible again while the row shrinks back to its default height.
        /// </summary>
        private void CloseLiveMarkerItem(FrameworkElement selectedItem)
        {

            SetLiveMarkerControlElementsToDefaults();

            // Scrolls to the bottom first and then brings the active item into view, so the item
            // that was just edited ends up visible in the restored list.
            this.LiveMarkerItemListScrollViewer.ScrollToBottom();
            this.LiveMarkerListView.ScrollIntoView(this.ActiveLiveMarkerItem);
            this.CloseLiveMarkerItemStoryboard.Begin(selectedItem);
        }

        /// <summary>
        /// Builds the open and close height animations for one row. The cast throws if the row's
        /// DataContext is not a LiveMarkerItem. Both heights are read once, at build time: with a
        /// default height of 40 and a remark list 300 high, opening animates the height from 40 to
        /// 300 in 60 ms and closing animates it from 300 back to 40.
        /// </summary>
        private void InitializeLiveMarkerAnimation(FrameworkElement selectedItem)
        {
            LiveMarkerItem lm = (LiveMarkerItem)selectedItem.DataContext;


            // Animations are added only to empty storyboards. On a storyboard that already has
            // children, the row and heights from its first build are kept.
            if (this.OpenLiveMarkerItemStoryboard.Children.Count == 0)
            {
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.From = lm.ItemHeightDefault;
                doubleAnimation.To = this.RemarkListView.ActualHeight;
                doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(60.0));
                Storyboard.SetTarget(doubleAnimation, selectedItem);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                this.OpenLiveMarkerItemStoryboard.Children.Add(doubleAnimation);
            }
            if (this.CloseLiveMarkerItemStoryboard.Children.Count == 0)
            {
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.To = lm.ItemHeightDefault;
                doubleAnimation.From = this.RemarkListView.ActualHeight;
                doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(60.0));
                Storyboard.SetTarget(doubleAnimation, selectedItem);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                this.CloseLiveMarkerItemStoryboard.Children.Add(doubleAnimation);
            }

        }


        /// <summary>
        /// Merges live markers saved per device into the current record's remark list. It looks for
        /// one file per stream that has sensor data, found by serial number and the record's
        /// original timestamp. A missing file is only logged. The result is true when the loop
        /// finishes, even if no file was found, and false only when an exception occurs, including
        /// a null CurrentDataRecord.
        /// </summary>
        private async Task<bool> RestoreLiveMarker()
        {
            bool bRes = false;
            try
            {
                for (int clientIdx = 0; clientIdx < CurrentDataRecord.StreamCount; clientIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(clientIdx))
                    {
                        string strDeviceSerialNumber = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(clientIdx).DeviceSerialNumber;

                        if (strDeviceSerialNumber == null)
                            await Logger.LogErrorAsync($@"{nameof(RestoreLiveMarker)}(): DeviceSerialNumber is null for client {clientIdx}!");
                        else if (strDeviceSerialNumber == String.Empty)
                            await Logger.LogErrorAsync($@"{nameof(RestoreLiveMarker)}(): DeviceSerialNumber is empty for client {clientIdx}!");
                        else
                        {
                            string strLMFilepath = GetLiveMarkerFilepath(strDeviceSerialNumber, CurrentDataRecord.OriginalTimeStamp);
                            if (File.Exists(strLMFilepath))
                            {
                                // Maximum allowed distance, in seconds, between the file's
                                // timestamp and the record's timestamp.
                                int validTimeWindowInSec = Properties.Settings.Default.MaxTimeOffsetForLiveMarkerInSeconds;
                                LiveMarkerListContainer lmLoaded = await CustomSerializer.LoadFromFile<LiveMarkerListContainer>(strLMFilepath, false, false, true);
                                if (lmLoaded != null && lmLoaded.LiveMarkerList.Count > 0)
                                {
                                    // check timestamps
                                    bool bLMListIsValid = false;
                                    // Three cases for the file's timestamp, with the record at T
                                    // and a window of 10 s. A timestamp later than T+10 is set to
                                    // null on the loaded container and accepted. A null timestamp,
                                    // or one from T-10 to T+10, is accepted. Only a timestamp
                                    // earlier than T-10 rejects the file.
                                    if (lmLoaded.TimeStamp != null)
                                    {
                                        if (lmLoaded.TimeStamp > this.CurrentDataRecord.TimeStamp + TimeSpan.FromSeconds(validTimeWindowInSec))
                                        {
                                            lmLoaded.TimeStamp = null;
                                            bLMListIsValid = true;
                                        }
                                    }
                                    if (lmLoaded.TimeStamp == null ||
                                        (this.CurrentDataRecord.TimeStamp - TimeSpan.FromSeconds(validTimeWindowInSec) <= lmLoaded.TimeStamp &&
                                         lmLoaded.TimeStamp <= this.CurrentDataRecord.TimeStamp + TimeSpan.FromSeconds(validTimeWindowInSec)))
                                    {
                                        bLMListIsValid = true;
                                    }

                                    if (bLMListIsValid)
                                    {
                                        // Each live marker is turned into a marker remark of type
                                        // MarkerType_LiveMarker. Markers whose creation time
                                        // already exists in the remark list are skipped, so
                                        // running the restore again adds no duplicates.
                                        foreach (LiveMarkerItem liveMarkerItem in lmLoaded.LiveMarkerList)
                                        {
                                            Talmevio.AppConstructionKit.AppControls.RemarkItem rm = new Talmevio.AppConstructionKit.AppControls.RemarkItem( liveMarkerItem.Label, liveMarkerItem.Text);
                                            rm.SymbolText = liveMarkerItem.SymbolText;
                                            rm.CreationDateTime = liveMarkerItem.CreationDateTime;
                                            rm.IsMarker = true;
                                            rm.MarkerType = MarkerType.MarkerType_LiveMarker;

                                            if (!this.CurrentDataRecord.RemarkList.Exists(it => it.CreationDateTime == rm.CreationDateTime))
                                                this.CurrentDataRecord.RemarkList.Add(rm);
                                        }
                                    }
                                    else
                                    {
                                        await Logger.LogErrorAsync($@"{nameof(RestoreLiveMarker)}(): restored LiveMarkerListContainer from: '{strLMFilepath}' was not created at the beginning of this record: {this.CurrentDataRecord.TimeStamp} +/- {validTimeWindowInSec} seconds!");
                                    }
                                }
                                else
                                   await Logger.LogErrorAsync($@"{nameof(RestoreLiveMarker)}(): Could not load LiveMarker file: '{strLMFilepath}' for client {clientIdx} with DeviceSerialNumber: {strDeviceSerialNumber}!");
                            }
                            else
                            {
                                // This is just an info, because on old system this fil will not exist, so it is not a problem here
                                await Logger.LogInfoAsync($@"{nameof(RestoreLiveMarker)}(): Could not find LiveMarker path: '{strLMFilepath}' for client {clientIdx} with DeviceSerialNumber: {strDeviceSerialNumber}!");
                            }
                        }
                    }
                }

                bRes = true;

            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($@"{nameof(RestoreLiveMarker)}() failed unexpected!", ex);
            }

            return bRes;
        }

        #endregion

        #region ANALYSE MARKER

        /// <summary>
        /// Empties the point dictionaries of all four general marker categories. The max-marker
        /// dictionaries are not touched.
        /// </summary>
        private void ClearGeneralMarkerDictionary()
        {
            this.ClearLiveMarkerDictionary();
            this.ClearAnalysisMarkerDictionary();
            this.ClearReferenceMarkerDictionary();
            this.ClearCuttingMarkerDictionary();
        }

        /// <summary>
        /// Empties the area dictionaries of the same four categories. The point dictionaries are
        /// left unchanged.
        /// </summary>
        private void ClearGeneralMarkerAreasDictionary()
        {
            this.ClearLiveMarkerAreasDictionary();
            this.ClearAnalysisMarkerAreasDictionary();
            this.ClearReferenceMarkerAreasDictionary();
            this.ClearCuttingMarkerAreasDictionary();
        }



        /// <summary>
        /// Concatenates the live, analysis, reference and cutting marker points, in that order,
        /// into one list for the gait chart and one for the preview chart, then hands each list to
        /// its chart. Every dictionary is read here, so none of them may be null when this runs.
        /// </summary>
        private void UpdateGeneralMarkerInCharts()
        {
            List<MarkerPoint> lstGaitMarkers = new List<MarkerPoint>();
            List<MarkerPoint> lstPreviewMarkers = new List<MarkerPoint>();
            lstGaitMarkers.AddRange(m_dictLiveChartMarkers.Values.ToList());
            lstPreviewMarkers.AddRange(m_dictLivePreviewChartMarkers.Values.ToList());

            lstGaitMarkers.AddRange(m_dictAnalysisChartMarkers.Values.ToList());
            lstPreviewMarkers.AddRange(m_dictAnalysisPreviewChartMarkers.Values.ToList());

            lstGaitMarkers.AddRange(m_dictReferenceChartMarkers.Values.ToList());
            lstPreviewMarkers.AddRange(m_dictReferencePreviewChartMarkers.Values.ToList());

            lstGaitMarkers.AddRange(m_dictCuttingChartMarkers.Values.ToList());
            lstPreviewMarkers.AddRange(m_dictCuttingPreviewChartMarkers.Values.ToList());

            GaitProfileChartCtrl.SetMarkerPoints(lstGaitMarkers);
            ChartPreviewCtrl.SetMarkerPoints(lstPreviewMarkers);
        }

        /// <summary>
        /// Same merge as UpdateGeneralMarkerInCharts, but for marker areas. Each chart receives one
        /// combined list of areas.
        /// </summary>
        private void UpdateGeneralMarkerAreasInCharts()
        {
            List<MarkerArea> lstGaitMarkerAreas = new List<MarkerArea>();
            List<MarkerArea> lstPreviewMarkerAreas = new List<MarkerArea>();
            lstGaitMarkerAreas.AddRange(m_dictLiveChartMarkerAreas.Values.ToList());
            lstPreviewMarkerAreas.AddRange(m_dictLivePreviewChartMarkerAreas.Values.ToList());

            lstGaitMarkerAreas.AddRange(m_dictAnalysisChartMarkerAreas.Values.ToList());
            lstPreviewMarkerAreas.AddRange(m_dictAnalysisPreviewChartMarkerAreas.Values.ToList());

            lstGaitMarkerAreas.AddRange(m_dictReferenceChartMarkerAreas.Values.ToList());
            lstPreviewMarkerAreas.AddRange(m_dictReferencePreviewChartMarkerAreas.Values.ToList());

            lstGaitMarkerAreas.AddRange(m_dictCuttingChartMarkerAreas.Values.ToList());
            lstPreviewMarkerAreas.AddRange(m_dictCuttingPreviewChartMarkerAreas.Values.ToList());


            GaitProfileChartCtrl.SetMarkerAreas(lstGaitMarkerAreas);
            ChartPreviewCtrl.SetMarkerAreas(lstPreviewMarkerAreas);
        }


        /// <summary>
        /// Clears the max-marker points and also the max-marker areas.
        /// ClearMaxMarkerAreasDictionary clears only the areas.
        /// </summary>
        private void ClearMaxMarkerDictionary()
        {
            if (m_dictMaxChartMarkers != null)
                m_dictMaxChartMarkers.Clear();
            if (m_dictMaxChartMarkerAreas != null)
                m_dictMaxChartMarkerAreas.Clear();
            if (m_dictMaxPreviewChartMarkers != null)
                m_dictMaxPreviewChartMarkers.Clear();
            if (m_dictMaxPreviewChartMarkerAreas != null)
                m_dictMaxPreviewChartMarkerAreas.Clear();
        }

        private void ClearMaxMarkerAreasDictionary()
        {
            if (m_dictMaxChartMarkerAreas != null)
                m_dictMaxChartMarkerAreas.Clear();
            if (m_dictMaxPreviewChartMarkerAreas != null)
                m_dictMaxPreviewChartMarkerAreas.Clear();
        }


        /// <summary>
        /// Hands only the max-marker points to the two charts. It returns without doing anything if
        /// either chart or either dictionary is null, and a chart exception is logged rather than
        /// passed on.
        /// </summary>
        private void UpdateMaxMarkerInCharts()
        {
            if (this.GaitProfileChartCtrl == null)
                return;
            if (this.ChartPreviewCtrl == null)
                return;
            if (m_dictMaxChartMarkers == null)
                return;
            if (m_dictMaxPreviewChartMarkers == null)
                return;

            try
            {
                this.GaitProfileChartCtrl.SetMarkerPoints(m_dictMaxChartMarkers.Values.ToList());
                this.ChartPreviewCtrl.SetMarkerPoints(m_dictMaxPreviewChartMarkers.Values.ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException($@"{nameof(UpdateMaxMarkerInCharts)}() failed!", ex);
            }
        }

        /// <summary>
        /// Area counterpart of UpdateMaxMarkerInCharts, with the same null checks and the same
        /// logging of exceptions.
        /// </summary>
        private void UpdateMaxMarkerAreasInCharts()
        {
            if (this.GaitProfileChartCtrl == null)
                return;
            if (this.ChartPreviewCtrl == null)
                return;
            if (m_dictMaxChartMarkerAreas == null)
                return;
            if (m_dictMaxPreviewChartMarkerAreas == null)
                return;

            try
            {
                this.GaitProfileChartCtrl.SetMarkerAreas(m_dictMaxChartMarkerAreas.Values.ToList());
                this.ChartPreviewCtrl.SetMarkerAreas(m_dictMaxPreviewChartMarkerAreas.Values.ToList());
            }
            catch (Exception ex)
            {
                Logger.LogException($@"{nameof(UpdateMaxMarkerAreasInCharts)}() failed!", ex);
            }
        }


        private void ClearLiveMarkerDictionary()
        {
            if (m_dictLiveChartMarkers != null)
                m_dictLiveChartMarkers.Clear();
            if (m_dictLivePreviewChartMarkers != null)
                m_dictLivePreviewChartMarkers.Clear();
        }

        private void ClearLiveMarkerAreasDictionary()
        {
            if (m_dictLiveChartMarkerAreas != null)
                m_dictLiveChartMarkerAreas.Clear();
            if (m_dictLivePreviewChartMarkerAreas != null)
                m_dictLivePreviewChartMarkerAreas.Clear();
        }

        private void ClearAnalysisMarkerDictionary()
        {
            if (m_dictAnalysisChartMarkers != null)
                m_dictAnalysisChartMarkers.Clear();
            if (m_dictAnalysisPreviewChartMarkers != null)
                m_dictAnalysisPreviewChartMarkers.Clear();
        }

        private void ClearAnalysisMarkerAreasDictionary()
        {
            if (m_dictAnalysisChartMarkerAreas != null)
                m_dictAnalysisChartMarkerAreas.Clear();
            if (m_dictAnalysisPreviewChartMarkerAreas != null)
                m_dictAnalysisPreviewChartMarkerAreas.Clear();
        }

        /// <summary>
        /// Adds an analysis marker at the current main time key. The marker's creation time is the
        /// record's timestamp plus m_MainTimeKey, and that time also serves as its identity in the
        /// duplicate check.
        /// </summary>
        private async void SetAnalyseMarkerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.CurrentDataRecord != null && this.CurrentDataRecord.RemarkList != null)
                {
                    AnalyseMarkerItem newLiveMarkerItem = new AnalyseMarkerItem("AM", "");
                    Talmevio.AppConstructionKit.AppControls.RemarkItem rm = new Talmevio.AppConstructionKit.AppControls.RemarkItem(newLiveMarkerItem.Label, newLiveMarkerItem.Text);
                    rm.SymbolText = newLiveMarkerItem.SymbolText;
                    rm.CreationDateTime = CurrentDataRecord.TimeStamp + m_MainTimeKey;
                    rm.IsMarker = true;
                    rm.MarkerType = newLiveMarkerItem.MarkerType;
                    // A second click at the same time key adds nothing, but the record is still
                    // saved and the markers are reloaded.
                    if (!this.CurrentDataRecord.RemarkList.Exists(it => it.CreationDateTime == rm.CreationDateTime))
                        this.CurrentDataRecord.RemarkList.Add(rm);

                    // The record is saved before the dictionaries are cleared and the remark list
                    // is reloaded from the record, so the markers are rebuilt from the data that
                    // now includes the new remark.
                    await this.SaveCurrentRecordDataAsync(null, true);

                    this.ClearGeneralMarkerDictionary();
                    this.LoadRemarkListFromCurrentDataRecord();
                }
            }
            catch (Exception ex)
            {
                // As an async void event handler, it logs exceptions here because the caller
                // cannot observe them.
                await Logger.LogExceptionAsync("Adding Analysemarker item to record failed!", ex);
            }
        }


        #endregion

        #region CompareMarkerPair

        private void ClearReferenceMarkerDictionary()
        {
            if (m_dictReferenceChartMarkers != null)
                m_dictReferenceChartMarkers.Clear();
            if (m_dictReferencePreviewChartMarkers != null)
                m_dictReferencePreviewChartMarkers.Clear();
        }

        private void ClearReferenceMarkerAreasDictionary()
        {
            if (m_dictReferenceChartMarkerAreas != null)
                m_dictReferenceChartMarkerAreas.Clear();
            if (m_dictReferencePreviewChartMarkerAreas != null)
                m_dictReferencePreviewChartMarkerAreas.Clear();
        }


        public string EditReferenceMarkerButton_Symbol
        {
            get
            {
                return "\uE840";
            }
        }

        /// <summary>
        /// The tooltip describes the action that the next click performs. It reads "switch off"
        /// while IsSetFlagMode is on and "switch on" while it is off.
        /// </summary>
        public string EditReferenceMarkerButton_Tooltip
        {
            get
            {
                if (this.IsSetFlagMode)
                    return Properties.SeatMatMeasurementPage.EditReferenceMarkerButton_SwitchOff_TooltipContent;
                else
                    return Properties.SeatMatMeasurementPage.EditReferenceMarkerButton_SwitchOn_TooltipContent;
            }
        }

        /// <summary>
        /// Uses the comparison-mode description both while comparison mode is running and while it
        /// is starting.
        /// </summary>
        public string CompareRMDescriptionText
        {
            get
            {
                if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting)
                {
                    return this.GetPageStringResource($@"CompareRMDescription_ComparisionMode");
                }
                else
                {
                    return this.GetPageStringResource($@"CompareRMDescription");
                }
            }
        }


        private void ReassignAllCompareMarkerPairsButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The clicked button's DataContext is the CompareModel row. Clicks from any other sender
        /// or context are ignored.
        /// </summary>
        private void ReassignCompareMarkerPairButton_Click(object sender, RoutedEventArgs e)
        {
            CompareModel newComparePair = (sender as System.Windows.Controls.Button)?.DataContext as CompareModel;
            if (newComparePair != null)
                AssignCompareMarkerPair(newComparePair);
        }

        private void AddCompareMarkerPairButton_Click(object sender, RoutedEventArgs e)
        {
            AddNewComparePair();
        }

        private void RemoveCompareMarkerPairsButton_Click(object sender, RoutedEventArgs e)
        {
            CompareModel removeCompare = (sender as System.Windows.Controls.Button)?.DataContext as CompareModel;
            if (removeCompare != null)
                RemoveComparePair(removeCompare);
        }

        /// <summary>
        /// Returns the reference markers of the reference record for selection. The list always
        /// starts with a placeholder of type RMT_None named "-". If the proxy returns null or
        /// throws, the placeholder is the only entry, so callers always receive a non-empty list.
        /// </summary>
        private async Task<List<ReferenceMarkerItem>> GetReferenceRecordReferenceMarkerItems()
        {
            List<ReferenceMarkerItem> resList = new List<ReferenceMarkerItem>();
            try
            {
                resList.Add(new ReferenceMarkerItem($"-", "", ReferenceMarkerType.RMT_None) { Id = Guid.Empty, SensorValue = 0 });
                ReferenceMarkerItem[] referenceMarkerItem = await VisuPressApp.ProxySend_GetReferenceMarkerFromReference();
                if (referenceMarkerItem != null)
                    resList.AddRange(referenceMarkerItem);
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetReferenceRecordReferenceMarkerItems)}(...) failed!", ex);
            }

            return resList;
        }

        #endregion
   }
}

/*
 * Keeps the measurement page's chart markers and marker areas in sync with per-kind dictionaries,
 * and manages the pairing of reference markers for comparison. The live, analysis, reference and
 * cutting dictionaries are merged into one list per chart, one for the main gait profile chart and
 * one for the preview chart. Max markers are pushed on their own. The reference-marker part
 * creates analysis markers as remarks on the current record and exposes bindable flags, symbols
 * and tooltips. It builds the two compare lists and the visible marker pairs from the remarks'
 * co-marker links, and saves pair edits back into the record, sending them to the other instance
 * when comparison mode is active.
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
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, VisuPressPlugins.ISupportDataVisualizationPlugin, VisuPressPlugins.ISupportDataVisualization2Plugin,
                                    VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin,
                                    VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin,
                                    VisuPressPlugins.ISupportRecordDataComparisionPlugin,
                                    VisuPressPlugins.ISupportPageMenuIntegrationPlugin
    {
        #region Live-, Analyse-, Reference- and Cuttingmarker

        /// <summary>
        /// Updates all general markers in the charts.
        /// </summary>
        private void UpdateGeneralMarkerInCharts()
        {


            // The main chart and the preview chart each keep their own dictionaries, so two
            // separate lists are built and handed to the matching control.
            List<Direct2D.Controls.Charts.MarkerPoint> markerPoints = new List<Direct2D.Controls.Charts.MarkerPoint>();
            List<Direct2D.Controls.Charts.MarkerPoint> markerPointsPreview = new List<Direct2D.Controls.Charts.MarkerPoint>();




            // The kinds are appended in a fixed order: live, analysis, reference, then cutting.
            // Max markers are not part of this merge and are pushed only by
            // UpdateMaxMarkerInCharts.
            markerPoints.AddRange(m_dictLiveChartMarkers.Values.ToList());
            markerPointsPreview.AddRange(m_dictLivePreviewChartMarkers.Values.ToList());

            markerPoints.AddRange(m_dictAnalysisChartMarkers.Values.ToList());
            markerPointsPreview.AddRange(m_dictAnalysisPreviewChartMarkers.Values.ToList());

            markerPoints.AddRange(m_dictReferenceChartMarkers.Values.ToList());
            markerPointsPreview.AddRange(m_dictReferencePreviewChartMarkers.Values.ToList());

            markerPoints.AddRange(m_dictCuttingChartMarkers.Values.ToList());
            markerPointsPreview.AddRange(m_dictCuttingPreviewChartMarkers.Values.ToList());

            // The chart controls receive the merged lists, so every kind shows at once. A
            // dictionary that is empty simply adds nothing.
            GaitProfileChartCtrl.SetMarkerPoints(markerPoints);
            ChartPreviewCtrl.SetMarkerPoints(markerPointsPreview);


        }

        /// <summary>
        /// Updates all general marker areas in the charts.
        /// </summary>
        private void UpdateGeneralMarkerAreasInCharts()
        {

            // Mirrors UpdateGeneralMarkerInCharts but for marker areas, using the same four kinds
            // in the same order and the same main/preview split.
            List<Direct2D.Controls.Charts.MarkerArea> markerAreas = new List<Direct2D.Controls.Charts.MarkerArea>();
            List<Direct2D.Controls.Charts.MarkerArea> markerAreasPreview = new List<Direct2D.Controls.Charts.MarkerArea>();
            markerAreas.AddRange(m_dictLiveChartMarkerAreas.Values.ToList());
            markerAreasPreview.AddRange(m_dictLivePreviewChartMarkerAreas.Values.ToList());

            markerAreas.AddRange(m_dictAnalysisChartMarkerAreas.Values.ToList());
            markerAreasPreview.AddRange(m_dictAnalysisPreviewChartMarkerAreas.Values.ToList());

            markerAreas.AddRange(m_dictReferenceChartMarkerAreas.Values.ToList());
            markerAreasPreview.AddRange(m_dictReferencePreviewChartMarkerAreas.Values.ToList());

            markerAreas.AddRange(m_dictCuttingChartMarkerAreas.Values.ToList());
            markerAreasPreview.AddRange(m_dictCuttingPreviewChartMarkerAreas.Values.ToList());

            GaitProfileChartCtrl.SetMarkerAreas(markerAreas);
            ChartPreviewCtrl.SetMarkerAreas(markerAreasPreview);
        }

        #endregion

        #region Max marker handling

        /// <summary>
        /// Clears the marker lists.
        /// </summary>
        private void ClearMaxMarkerDictionary()
        {
            // Clears the max marker-area dictionaries as well as the point dictionaries, so
            // calling ClearMaxMarkerAreasDictionary afterwards is not needed for a full reset.
            // Null dictionaries are skipped.
            if (m_dictMaxChartMarkers != null)
            {
                m_dictMaxChartMarkers.Clear();
            }

            if (m_dictMaxChartMarkerAreas != null)
            {
                m_dictMaxChartMarkerAreas.Clear();
            }

            if (m_dictMaxPreviewChartMarkers != null)
            {
                m_dictMaxPreviewChartMarkers.Clear();
            }

            if (m_dictMaxPreviewChartMarkerAreas != null)
            {
                m_dictMaxPreviewChartMarkerAreas.Clear();
            }
        }

        /// <summary>
        /// Clears the marker area lists.
        /// </summary>
        private void ClearMaxMarkerAreasDictionary()
        {
            // Empties only the two max marker-area dictionaries and leaves the max marker points
            // untouched.
            if (m_dictMaxChartMarkerAreas != null)
            {
                m_dictMaxChartMarkerAreas.Clear();
            }

            if (m_dictMaxPreviewChartMarkerAreas != null)
            {
                m_dictMaxPreviewChartMarkerAreas.Clear();
            }
        }

        /// <summary>
        /// Update for max.
        /// </summary>
        private void UpdateMaxMarkerInCharts()
        {

            // Each guard returns silently, so nothing is pushed to either chart unless both
            // controls and both max dictionaries exist. A half update with only one chart changed
            // cannot come from these checks.
            if (GaitProfileChartCtrl == null)
            {
                return;
            }

            if (ChartPreviewCtrl == null)
            {
                return;
            }

            if (m_dictMaxChartMarkers == null)
            {
                return;
            }

            if (m_dictMaxPreviewChartMarkers == null)
            {
                return;
            }

            try
            {
                // Unlike UpdateGeneralMarkerInCharts, only max markers are passed here. A chart
                // updated through this path shows max markers instead of the merged general kinds.
                GaitProfileChartCtrl.SetMarkerPoints(m_dictMaxChartMarkers.Values.ToList());
                ChartPreviewCtrl.SetMarkerPoints(m_dictMaxPreviewChartMarkers.Values.ToList());
            }
            catch (Exception ex)
            {
                // An exception from either chart control is logged and swallowed. If the main
                // chart succeeded before the preview failed, the two charts can end up showing
                // different sets.
                VisuPress.Logging.Logger.LogException("UpdateMaxMarkerInCharts() failed!", ex);
            }
        }

        /// <summary>
        /// Update for max.
        /// </summary>
        private void UpdateMaxMarkerAreasInCharts()
        {

            // Same guard pattern as UpdateMaxMarkerInCharts, applied to the marker-area
            // dictionaries.
            if (GaitProfileChartCtrl == null)
            {
                return;
            }

            if (ChartPreviewCtrl == null)
            {
                return;
            }

            if (m_dictMaxChartMarkerAreas == null)
            {
                return;
            }

            if (m_dictMaxPreviewChartMarkerAreas == null)
            {
                return;
            }

            try
            {
                GaitProfileChartCtrl.SetMarkerAreas(m_dictMaxChartMarkerAreas.Values.ToList());
                ChartPreviewCtrl.SetMarkerAreas(m_dictMaxPreviewChartMarkerAreas.Values.ToList());
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("UpdateMaxMarkerAreasInCharts() failed!", ex);
            }
        }
        #endregion Max marker handling

        #region Live marker handling

        /// <summary>
        /// Clears the marker lists.
        /// </summary>
        private void ClearLiveMarkerDictionary()
        {
            // Only the live point dictionaries are cleared here; live marker areas have their own
            // method, ClearLiveMarkerAreasDictionary.
            if (m_dictLiveChartMarkers != null)
            {
                m_dictLiveChartMarkers.Clear();
            }

            if (m_dictLivePreviewChartMarkers != null)
            {
                m_dictLivePreviewChartMarkers.Clear();
            }
        }

        /// <summary>
        /// Clears the marker area lists.
        /// </summary>
        private void ClearLiveMarkerAreasDictionary()
        {
            if (m_dictLiveChartMarkerAreas != null)
            {
                m_dictLiveChartMarkerAreas.Clear();
            }

            if (m_dictLivePreviewChartMarkerAreas != null)
            {
                m_dictLivePreviewChartMarkerAreas.Clear();
            }
        }

        #endregion

        #region Analyse marker handling

        /// <summary>
        /// Clears the analyse marker lists.
        /// </summary>
        private void ClearAnalysisMarkerDictionary()
        {
            // Null dictionaries are skipped, so this is safe to call before the dictionaries are
            // created.
            if (m_dictAnalysisChartMarkers != null)
            {
                m_dictAnalysisChartMarkers.Clear();
            }

            if (m_dictAnalysisPreviewChartMarkers != null)
            {
                m_dictAnalysisPreviewChartMarkers.Clear();
            }
        }

        /// <summary>
        /// Clears the analyse marker area lists.
        /// </summary>
        private void ClearAnalysisMarkerAreasDictionary()
        {
            if (m_dictAnalysisChartMarkerAreas != null)
            {
                m_dictAnalysisChartMarkerAreas.Clear();
            }

            if (m_dictAnalysisPreviewChartMarkerAreas != null)
            {
                m_dictAnalysisPreviewChartMarkerAreas.Clear();
            }
        }

                /// <summary>
        /// Creates an marker item
        /// </summary>
        private async void SetAnalyseMarkerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {



                // Without a current record or a remark list, the click does nothing, and neither a
                // save nor a reload happens.
                if (CurrentDataRecord != null && CurrentDataRecord.RemarkList != null)
                {
                    // The analysis marker item only supplies label, text, symbol and marker type
                    // for the remark. The remark is what gets stored in the record.
                    AnalyseMarkerItem analyseMarkerItem = new AnalyseMarkerItem("AM", "");


                    // The creation time is the record's start timestamp plus the current time key.
                    // For example, a record stamped at T with m_MainTimeKey at 2.5 s gets a marker
                    // at T + 2.5 s.
                    RemarkItem newMarkerItem = new RemarkItem(analyseMarkerItem.Label, analyseMarkerItem.Text)
                    {
                        SymbolText = analyseMarkerItem.SymbolText,
                        CreationDateTime = CurrentDataRecord.TimeStamp + m_MainTimeKey,
                        IsMarker = true,
                        MarkerType = analyseMarkerItem.MarkerType,
                    };


                    // Only one remark per creation time is allowed. A second click at the same
                    // time key adds nothing, but the record is still saved and the remarks are
                    // still reloaded below.
                    if (!CurrentDataRecord.RemarkList.Exists(it => it.CreationDateTime == newMarkerItem.CreationDateTime))
                    {
                        CurrentDataRecord.RemarkList.Add(newMarkerItem);
                    }


                    // Saving before the reload means the reloaded remark list reflects what was
                    // persisted.
                    await SaveCurrentRecordDataAsync();

                    // The general marker dictionaries are emptied before
                    // LoadRemarkListFromCurrentDataRecord runs, which is expected to rebuild them
                    // from the remarks without keeping stale entries.
                    ClearGeneralMarkerDictionary();

                    await LoadRemarkListFromCurrentDataRecord();
                }
            }
            catch (Exception ex)
            {
                // Because this is an async void event handler, exceptions must be caught here; the
                // failure is logged asynchronously and the UI is left as it was.
                await VisuPress.Logging.Logger.LogExceptionAsync("Adding Analysemarker item to record failed!", ex);
            }
        }
     
        #endregion

        #region Reference marker handling

        /// <summary>
        /// Clears the Reference marker lists.
        /// </summary>
        private void ClearReferenceMarkerDictionary()
        {
            if (m_dictReferenceChartMarkers != null)
            {
                m_dictReferenceChartMarkers.Clear();
            }

            if (m_dictReferencePreviewChartMarkers != null)
            {
                m_dictReferencePreviewChartMarkers.Clear();
            }
        }

        /// <summary>
        /// Clears the Reference marker area lists.
        /// </summary>
        private void ClearReferenceMarkerAreasDictionary()
        {
            if (m_dictReferenceChartMarkerAreas != null)
            {
                m_dictReferenceChartMarkerAreas.Clear();
            }

            if (m_dictReferencePreviewChartMarkerAreas != null)
            {
                m_dictReferencePreviewChartMarkerAreas.Clear();
            }
        }

        #region Reference marker handling

        /// <summary>
        /// Setting this flag also raises change notifications for the dependent status symbol and
        /// tooltip, so bound buttons refresh together.
        /// </summary>
        public bool IsLeftReferenceMarkerSet
        {
            get { return m_bIsLeftReferenceMarkerSet; }
            set
            {
                m_bIsLeftReferenceMarkerSet = value;
                // The status symbol and tooltip depend on this flag, so they are notified as well.
                NotifyPropertyChanged(nameof(IsLeftReferenceMarkerSet));
                NotifyPropertyChanged(nameof(LeftReferenceMarkerButton_MarkerStatusSymbol));
                NotifyPropertyChanged(nameof(LeftReferenceMarkerButton_Tooltip));
            }
        }

        /// <summary>
        /// Data binding to Left Reference marker status button symbol
        /// </summary>
        public string LeftReferenceMarkerButton_MarkerStatusSymbol
        {
            // The glyph is chosen purely from IsLeftReferenceMarkerSet and is refreshed through
            // that property's setter.
            get
            {
                // Circle contains check                
                return IsLeftReferenceMarkerSet ? "\ue77a" : "\ue840";
            }
        }

        /// <summary>
        /// Databindig to left reference marker tooltip.
        /// </summary>
        public string LeftReferenceMarkerButton_Tooltip
        {
            get
            {

                // A set marker shows the "unset" tooltip and an unset marker shows the "set"
                // tooltip, so the text always describes what a click would do next.
                if (this.IsLeftReferenceMarkerSet)
                {
                    return Properties.PlantaPressMeasurementPage.UnsetLeftReferenceButtonToolTip_Content;
                }
                else
                {
                    return Properties.PlantaPressMeasurementPage.SetLeftReferenceButtonToolTip_Content;
                }
            }
        }


        /// <summary>
        /// Behaves like IsLeftReferenceMarkerSet for the right side: storing the flag also notifies
        /// the right-side symbol and tooltip.
        /// </summary>
        public bool IsRightReferenceMarkerSet
        {
            get { return m_bIsRightReferenceMarkerSet; }
            set
            {
                m_bIsRightReferenceMarkerSet = value;
                NotifyPropertyChanged(nameof(IsRightReferenceMarkerSet));
                NotifyPropertyChanged(nameof(RightReferenceMarkerButton_MarkerStatusSymbol));
                NotifyPropertyChanged(nameof(RightReferenceMarkerButton_Tooltip));
            }
        }

        /// <summary>
        /// Data binding to Right Reference marker status button symbol
        /// </summary>
        public string RightReferenceMarkerButton_MarkerStatusSymbol
        {
            get
            {
                // Circle contains check                
                return IsRightReferenceMarkerSet ? "\ue77a" : "\ue840";
            }
        }

        /// <summary>
        /// Databindig to right reference marker tooltip.
        /// </summary>
        public string RightReferenceMarkerButton_Tooltip
        {
            get
            {
                // Same inversion as the left tooltip: the text names the action opposite to the
                // current state.
                if (this.IsRightReferenceMarkerSet)
                {
                    return Properties.PlantaPressMeasurementPage.UnsetRightReferenceButtonToolTip_Content;
                }
                else
                {
                    return Properties.PlantaPressMeasurementPage.SetRightReferenceButtonToolTip_Content;
                }
            }
        }

        #endregion

        #region Editmode Reference marker set tool

        /// <summary>
        /// Data binding to Edit reference marker status button symbol
        /// </summary>
        public string EditReferenceMarkerButton_Symbol
        {
            get
            {
                // The symbol is constant, so there is no state to watch for this binding.
                return "\ue7b7";
            }
        }

        /// <summary>
        /// Data binding to set reference marker tooltip.
        /// </summary>
        public string EditReferenceMarkerButton_Tooltip
        {
            get
            {
                // IsSetFlagMode selects the switch-off tooltip while the mode is on and the
                // switch-on tooltip while it is off.
                return this.IsSetFlagMode ? Properties.PlantaPressMeasurementPage.EditReferenceMarkerButton_SwitchOff_TooltipContent : Properties.PlantaPressMeasurementPage.EditReferenceMarkerButton_SwitchOn_TooltipContent;
            }
        }
        #endregion

        #endregion

        #region Compare reference markers

        public string CompareRMDescriptionText
        {
            get
            {
                // The comparison description is used while comparison mode is starting as well as
                // while it is running; otherwise the plain description resource is returned.
                if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting)
                {
                    return GetPageStringResource("CompareRMDescription_ComparisionMode");
                }
                else
                {
                    return GetPageStringResource("CompareRMDescription");
                }
            }
        }

        private void ReassignAllCompareMarkerPairsButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ReassignCompareMarkerPairButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler works only for Button senders, whose DataContext is taken as the
            // CompareModel row the button belongs to.
            if (sender is not Button button)
            {
                return;
            }

            CompareModel compareModel = button.DataContext as CompareModel;
            if (compareModel != null)
            {
                // The row's B side is replaced with the reference marker nearest to its A side.
                AssignCompareMarkerPair(compareModel);
            }
        }

        private void AddCompareMarkerPairButton_Click(object sender, RoutedEventArgs e)
        {
            // The new row starts with no selections; see AddNewComparePair.
            AddNewComparePair();
        }

        private void RemoveCompareMarkerPairsButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            // A button whose DataContext is not a CompareModel is ignored.
            CompareModel compareModel = button.DataContext as CompareModel;
            if (compareModel != null)
            {
                RemoveComparePair(compareModel);
            }
        }

        /// <summary>
        /// Retrieves all reference records in sorted order by timekey descending, starting with latest recorded value.
        /// </summary>
        /// <returns></returns>
        private async Task<List<ReferenceMarkerItem>> GetReferenceRecordReferenceMarkerItems()
        {
            // The list always starts with a "-" placeholder whose Id is Guid.Empty and whose
            // marker type is cast from -1. This lets the compare combo boxes offer an empty
            // choice.
            List<ReferenceMarkerItem> resList = new List<ReferenceMarkerItem>();
            try
            {
                // dummy item
                resList.Add(new ReferenceMarkerItem("-", "", (VisuPress.CoreTypes.ReferenceMarkerType)(-1)) { Id = Guid.Empty, SensorValue = 0 });

                // References are fetched from the other instance through the app proxy. A null
                // reply leaves only the placeholder.
                ReferenceMarkerItem[]? references = await this.VisuPressApp.ProxySend_GetReferenceMarkerFromReference();
                if (references != null)
                {
                    resList.AddRange(references);
                }
            }
            catch (Exception ex)
            {
                // On failure, the partially filled list is still returned, so callers get at least
                // the placeholder.
                Logger.LogException($"GetReferenceRecordReferenceMarkerItems(...) failed!", ex);
            }
            return resList;
        }

        private List<ReferenceMarkerItem> GetCurrentRecordReferenceMarkerItems()
        {
            List<ReferenceMarkerItem> resList = new List<ReferenceMarkerItem>();

            try
            {
                // Same "-" placeholder as in GetReferenceRecordReferenceMarkerItems, so both
                // compare lists begin with an entry whose Id is Guid.Empty.
                resList.Add(new ReferenceMarkerItem("-", "", (VisuPress.CoreTypes.ReferenceMarkerType)(-1)) { Id = Guid.Empty, SensorValue = 0 });

                // Only remarks flagged as markers and typed as reference markers are taken from
                // the page's RemarkList.
                IEnumerable<RemarkItem> referenceMarkers = RemarkList.FindAll(it => it.IsMarker && it.MarkerType == VisuPress.CoreTypes.MarkerType.Reference);
                foreach (RemarkItem remark in referenceMarkers)
                {
                    // Each item gets the frame index resolved from its remark, so the item can be
                    // tied to a position in the recording.
                    int iFrameIndex = GetFrameIndexFromMarker(remark);
                    ReferenceMarkerItem item = new ReferenceMarkerItem(remark) { FrameIndex = iFrameIndex };
                    resList.Add(item);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"GetCurrentRecordReferenceMarkerItems(...) failed!", ex);
            }


            return resList;
        }


        /// <summary>
        /// Updates compare lists and Adds pair to UI
        /// </summary>
        private async Task UpdateCompareMarkerPairs()
        {
            // The lists must be refreshed first, because ReloadCompareMarkerPairs matches ids
            // against the current CompareListA and CompareListB.
            await RefreshCompareMarkerLists();

            ReloadCompareMarkerPairs();
        }

        private async Task RefreshCompareMarkerLists()
        {
            // comparisionmode? load references
            if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording && 
                (this.VisuPressApp.IsComparisionModeStarting || this.VisuPressApp.IsComparisionModeRunning))
            {
                // In this case A holds the reference record's markers and B holds the current
                // record's markers, so pairs link markers across the two recordings.
                List<ReferenceMarkerItem> referenceMarkerList = await GetReferenceRecordReferenceMarkerItems();
                CompareListA = new ObservableCollection<ReferenceMarkerItem>(referenceMarkerList);
                CompareListB = new ObservableCollection<ReferenceMarkerItem>(GetCurrentRecordReferenceMarkerItems());
            }
            else
            {
                // Each list is built by its own call, so A and B hold separate item objects even
                // though they describe the same remarks.
                CompareListA = new ObservableCollection<ReferenceMarkerItem>(GetCurrentRecordReferenceMarkerItems());
                CompareListB = new ObservableCollection<ReferenceMarkerItem>(GetCurrentRecordReferenceMarkerItems());
            }

            // New collection instances are assigned above, so bindings only notice them through
            // these notifications.
            NotifyPropertyChanged(nameof(CompareListA));
            NotifyPropertyChanged(nameof(CompareListB));
        }

        private void ReloadCompareMarkerPairs()
        {
            // Pair Reload
            CompareMarkerPairs.Clear();

            for (int iCmpMarkerIndex = 0; iCmpMarkerIndex < CompareListA.Count; iCmpMarkerIndex++)
            {
                ReferenceMarkerItem selectedA = CompareListA[iCmpMarkerIndex];

                // Iterating over a copy keeps the loop independent of changes to CoMarkerIds.
                foreach (Guid coMarkerId in selectedA.CoMarkerIds.ToList())
                {
                    // Empty ids stand for the "-" placeholder and never form a pair.
                    if (coMarkerId.Equals(Guid.Empty))
                    {
                        continue;
                    }

                    // A link whose target is not in list B is dropped silently.
                    ReferenceMarkerItem? selectedB = CompareListB.FirstOrDefault(it => it.Id == coMarkerId);
                    
                    if (selectedB == null)
                    {
                        continue;
                    }


                    CompareModel compareModel = new CompareModel()
                    {
                        SelectedA = selectedA,
                        SelectedB = selectedB
                    };

                    // Pairs are deduplicated by the (A id, B id) combination. For example,
                    // CoMarkerIds {g1, g1} on one item yields a single row.
                    if (CompareMarkerPairs.FirstOrDefault(item => item.SelectedA.Id.Equals(selectedA.Id) && item.SelectedB.Id.Equals(selectedB.Id)) == null)
                    {
                        CompareMarkerPairs.Add(compareModel);
                    }
                }
            }
        }

        private void AddNewComparePair()
        {
            // The pair starts empty and gets its A and B values from the user's combo box
            // selections.
            CompareMarkerPairs.Add(new CompareModel());
        }

        private async void RemoveComparePair(CompareModel comparePair)
        {
            // Links are cleared and saved before the row leaves the UI, so the record no longer
            // carries the pair even though the row object is discarded.
            if (comparePair == null) { return; }

            comparePair.ClearCompareLinks();

            // record changes
            await SaveCompareMarkerPair(comparePair);

            // GUI
            CompareMarkerPairs.Remove(comparePair);
        }

        private async Task<bool> SaveCompareMarkerPair(CompareModel comparePair)
        {
            // comparison mode? update reference
            if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting)
            {
                if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                {
                    if (comparePair.SelectedA != null)
                    {
                        ReferenceMarkerItem copyReferenceMarkerItem = new ReferenceMarkerItem(comparePair.SelectedA);

                        await this.VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, copyReferenceMarkerItem);
                    }
                }
            }

            // Marker pair
            foreach (RemarkItem remark in CurrentDataRecord.RemarkList)
            {
                if (remark.MarkerType == VisuPress.CoreTypes.MarkerType.Reference)
                {
                    if (comparePair.SelectedA != null && remark.Id.Equals(comparePair.SelectedA.Id))
                    {
                        remark.Tag = comparePair.SelectedA.Tag;
                    }

                    if (comparePair.SelectedB != null && remark.Id.Equals(comparePair.SelectedB.Id))
                    {
                        remark.Tag = comparePair.SelectedB.Tag;
                    }
                }
            }



            // Record
            return await SaveCurrentRecordDataAsync();
        }

        private void AssignCompareMarkerPair(CompareModel compPair)
        {
            if (compPair == null) { return; }

            // Without an A selection there is nothing to search from, and B is left unchanged.
            if (compPair.SelectedA == null) { return; }

            // FindNearestReferenceMarker supplies the B candidate closest to A.
            ReferenceMarkerItem? candidateB = FindNearestReferenceMarker(compPair.SelectedA);
            if (candidateB == null)
            {
                 // If no candidate is found, B falls back to the first entry of list B. When the
                 // lists come from RefreshCompareMarkerLists, that entry is the "-" placeholder.
                 compPair.SelectedB = this.CompareListB[0];
                return;
            }

            compPair.SelectedB = candidateB;
        }
        #endregion

        #region Reference marker handling - CompareList UI stuff

        /// <summary>
        /// Preview events tunnel before the combo box handles the input, so the flag is set before
        /// any selection change caused by this mouse press.
        /// </summary>
        private void CompareRM_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_bCompareRM_UserChange = true;
        }

        private void CompareRM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard input sets the same flag as a mouse press.
            m_bCompareRM_UserChange = true;
        }

        private void CompareRM_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox combobox = sender as ComboBox;
            // The popup part is looked up by the template name "Popup". If the template has no
            // such part, the width is left unchanged.
            Popup popup = combobox.Template.FindName("Popup", combobox) as Popup;
            if (popup != null)
            {
                // The dropdown is widened to a fixed 280 so entries are not squeezed into the
                // combo box's own width.
                popup.Width = 280;
            }
        }
        #endregion
    }
}

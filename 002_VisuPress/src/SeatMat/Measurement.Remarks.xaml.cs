/*
 * Runs the remarks panel of the measurement page: a list of remark and marker items copied from
 * the current data record, an edit view for one opened item, saving edits back into the record,
 * removal after a yes/no dialog, and jumping to the frame a marker points at. Selection handlers
 * set the shared ActiveListViewItem and ActiveRemarkItem, and the other handlers act on them. Its
 * IsActive flag marks an item as open for editing. Every change to the record's list is followed
 * by CleanAndResortRemarkList, which relabels and sorts the displayed RemarkList and refills the
 * chart marker dictionaries, and then by a save of the record.
 */
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.AppControls;
using Direct2D.Controls;
using Direct2D.Controls.Charts;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using ChartMetricType = Direct2D.Controls.Charts.ChartMetricType;
using ChartValueUnit = Direct2D.Controls.Charts.ChartValueUnit;
using Image = System.Windows.Controls.Image;
using Keys = System.Windows.Forms.Keys;
using Size = System.Windows.Size;
using VisuPress.Logging;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;
using RadioButton = System.Windows.Controls.RadioButton;
using Rectangle = System.Windows.Shapes.Rectangle;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using TabControl = System.Windows.Controls.TabControl;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Xaml.Behaviors;
using VisuPress.CoreTypes;
using VisuPressPlugins;
using Helpers;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Media.TextFormatting;

namespace VisuPress.SeatMat
{
    #region [CLASS - Measurement]

    public partial class Measurement : SeatMatPageBase
    {
        #region INTERN VARIABLES

        /// <summary>
        /// Finds the ScrollViewer inside RemarkListView on first use and caches it. The wheel
        /// handler is attached only when the search succeeds, so it is hooked once. If the template
        /// has not produced a ScrollViewer yet, null is returned and the search runs again on the
        /// next access.
        /// </summary>
        public ScrollViewer RemarkItemListScrollViewer
        {
            get
            {
                try
                {
                    if (m_RemarkItemListScrollViewer != null) { return m_RemarkItemListScrollViewer; }
                    m_RemarkItemListScrollViewer = GetScrollViewer(RemarkListView) as ScrollViewer;
                    if (m_RemarkItemListScrollViewer != null)
                    {
                        m_RemarkItemListScrollViewer.PreviewMouseWheel += HandlePreviewMouseWheel;
                    }
                    return m_RemarkItemListScrollViewer;
                }
                catch (Exception ce)
                {
                    Logger.LogException("RemarkItemListScrollViewer Getter failed unexpected!", ce);
                }
                return m_RemarkItemListScrollViewer;
            }
        }

        #endregion



        #region COMMAND HANDLING BLOCK

        #region NOTES


        private async void RecordRemarks_LostFocus(object sender, RoutedEventArgs e)
        {
            // The exact-type comparison means only a plain TextBox passes; a control derived from
            // TextBox is ignored here.
            if (sender.GetType().Equals(typeof(TextBox)) == false) { return; }

            try
            {
                if (this.ActiveRemarkItem != null && ActiveRemarkItem.IsActive == true)
                {
                    // Leaving the text box saves only while an item is open for editing; a
                    // selected but closed item is not written back.
                    if (await UpdateRemarkItem(ActiveRemarkItem) == false) { Logger.LogError("UpdateRemarkItem(...) failed!"); }
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("RecordRemarks_LostFocus(...) failed unexpected!", ce);
            }
        }
        private async void RemarkItemClose_Clicked(object sender, RoutedEventArgs e)
        {
           await OnRemarkItemClose();
        }
        /// <summary>
        /// Saves the open item, then closes the edit view. Returns true only when an item was open
        /// and its save succeeded. It returns false when nothing was open, when the save failed, or
        /// on an exception.
        /// </summary>
        private async Task<bool> OnRemarkItemClose()
        {
            try
            {
                bool bUpdateSuccess = false;
                if (this.ActiveRemarkItem != null && ActiveRemarkItem.IsActive == true)
                {
                    bUpdateSuccess = await UpdateRemarkItem(ActiveRemarkItem);
                    if (bUpdateSuccess == false) { Logger.LogError("UpdateRemarkItem(...) failed!"); }
                }

                // The view is closed even when the save failed; the failure is only logged.
                CloseRemarkItem(ActiveListViewItem);
                return bUpdateSuccess;
            }
            catch (Exception ce)
            {
                Logger.LogException("RemarkItemClose_Clicked(...) failed unexpected!", ce);
            }
            return false;
        }
        
        private async void ActiveRemarkTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the editor only while the edit view is visible; otherwise the key is
            // left alone.
            if (e.Key == Key.Escape)
            {
                if (OpenRemarkItemView.Visibility == Visibility.Visible)
                {
                    await OnRemarkItemClose();
                }
            }
        }
        private async void RemarkListView_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // Unlike the remove button, the Delete key does not require the item to be
                    // open. RemoveRemarkItemFromList still asks for confirmation before anything
                    // is deleted.
                    await RemoveRemarkItemFromList(ActiveListViewItem);
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("RemarkListView_KeyUp(...) failed unexpected!", ce);
            }
        }
        private async void RemarkItemRemove_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The remove button acts only on an open item, and the edit view is closed after
                // the removal attempt whatever the dialog answer was.
                if (this.ActiveRemarkItem != null && ActiveRemarkItem.IsActive == true)
                {
                    await RemoveRemarkItemFromList(ActiveListViewItem);
                    CloseRemarkItem(ActiveListViewItem);
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("RemarkItemRemove_Clicked(...) failed unexpected!", ce);
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the remark from both the record list and the
        /// displayed list, rebuilds labels and chart markers, and saves. It returns false for a
        /// null item or a container whose DataContext is not exactly a RemarkItem. The final result
        /// is the outcome of the save; it stays false when the user answers No or when a flag
        /// marker exists for the item.
        /// </summary>
        private async Task<bool> RemoveRemarkItemFromList(ListViewItem activeListViewItem)
        {
            if (activeListViewItem == null) { return false; }
            bool bRes = false;

            if (activeListViewItem.DataContext.GetType() != typeof(RemarkItem))
            { return false; }

            try
            {
                RemarkItem activeRemarkItem = (RemarkItem)activeListViewItem.DataContext;
                if (activeRemarkItem != null)
                {
                    // The dialog text receives the item's creation and last-change strings as its
                    // two format arguments.
                    var dlg = new MessageDialog(
                        String.Format(GetPageStringResource("QueryRemoveRemarkItemDialogText"), activeRemarkItem.CreationDateTimeString, activeRemarkItem.LastChangedDateTimeString),
                        GetPageStringResource("QueryRemoveRemarkItemDialogTitle"),
                        MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);

                    // Markers get their own title and text resources; the button, icon and default
                    // settings below apply to both dialogs.
                    if (activeRemarkItem.IsMarker == true)
                    {
                        dlg = new MessageDialog(
                        String.Format(GetPageStringResource("QueryRemoveMarkerItemDialogText"), activeRemarkItem.CreationDateTimeString, activeRemarkItem.LastChangedDateTimeString),
                        GetPageStringResource("QueryRemoveMarkerItemDialogTitle"),
                        MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                    }

                    // Whatever the constructor was given, the dialog is switched to Yes/No with
                    // Yes as the default, so only an explicit Yes deletes.
                    dlg.DialogButtons = MessageBoxButton.YesNo;
                    dlg.DialogIcon = MessageBoxImage.Question;
                    dlg.DefaultButton = MessageBoxResult.Yes;
                    var res = await dlg.ShowAsync(false, null);
                    if (res == MessageBoxResult.Yes)
                    {

                        // The record entry is found by Id, because the displayed item is a copy
                        // and not the same object as the one in the record.
                        RemarkItem _rem = CurrentDataRecord.RemarkList.Find(x => x.Id.Equals(activeRemarkItem.Id));

                        // An item that has a flag marker on the canvas is handed to
                        // RemoveReferenceMarker after its flag is taken off the canvas. The list
                        // and dictionary steps in the else branch are not run here.
                        FlagMarker fm = GetFlagMarkerById(_rem.Id);
                        if (fm != null)
                        {
                            fm.RemoveFromCanvas();
                            await RemoveReferenceMarker(_rem.Id);
                        }
                        else
                        {
                            // The value of bRes from the two removals is replaced by the save
                            // result further down.
                            bRes =                                     CurrentDataRecord.RemarkList.Remove(_rem);
                            bRes = RemarkList.Remove(activeRemarkItem);

                            // The marker dictionaries are emptied so the following
                            // rebuild drops the deleted marker's chart point.
                            m_dictAnalysisChartMarkers.Clear();
                            m_dictAnalysisPreviewChartMarkers.Clear();
                            m_dictLiveChartMarkers.Clear();
                            m_dictLivePreviewChartMarkers.Clear();

                            // Rebuilding after the dictionaries were cleared refills them only
                            // from the remaining markers.
                            CleanAndResortRemarkList();

                            bRes = await SaveCurrentRecordDataAsync(null, true);
                                    
                           
                        }

                    }
                }
            }
            catch (Exception ce)
            {
                await Logger.LogExceptionAsync("RemoveRemarkItemFromList(...) failed unexpected!", ce);
            }
            return bRes;
        }
        /// <summary>
        /// Writes the edited item into the record's remark list as a copy. It returns true when
        /// nothing needed saving, including a null record or list, and returns the save result
        /// after a change. It returns false on an exception.
        /// </summary>
        private async Task<bool> UpdateRemarkItem(RemarkItem remarkItemToUpdate)
        {
            bool res = true;
            try
            {
                if (CurrentDataRecord != null && CurrentDataRecord.RemarkList != null)
                {
                    bool bUpdated = false;

                    RemarkItem currentRecordRemarkItem = CurrentDataRecord.RemarkList.Find(x => x.Id.Equals(remarkItemToUpdate.Id));
                    // An Id not yet in the record is a new remark, for example text typed into the
                    // blank "new remark" entry. It is stored at the front, but only if it has
                    // text, so empty new remarks never reach the record.
                    if (currentRecordRemarkItem == null)
                    {
                        if (remarkItemToUpdate.Text.Length > 0)
                        {
                            CurrentDataRecord.RemarkList.Insert(0, new RemarkItem(remarkItemToUpdate));
                            bUpdated = true;
                        }
                    }
                    else
                    { 
                        // An existing entry is replaced only when its text or marker type changed;
                        // identical content causes no save and no timestamp change.
                        if (currentRecordRemarkItem.Text.Equals(remarkItemToUpdate.Text) == false || 
                            currentRecordRemarkItem.MarkerType.Equals(remarkItemToUpdate.MarkerType) == false)
                        {
                            // The timestamp is set on the edited item before copying, so both the
                            // displayed item and the stored copy carry the same UTC change time.
                            remarkItemToUpdate.LastChangedDateTime = DateTime.UtcNow;
                            CurrentDataRecord.RemarkList[CurrentDataRecord.RemarkList.IndexOf(currentRecordRemarkItem)] = new RemarkItem(remarkItemToUpdate);
                            bUpdated = true;
                        }
                    }

                    if (bUpdated == true)
                    {
                        // Relabelling and sorting run before the save, matching the order used
                        // when an item is removed.
                        CleanAndResortRemarkList();
                        res = await SaveCurrentRecordDataAsync(null, true);
                    }
                    
                }
            }
            catch (Exception ce)
            {
                await Logger.LogExceptionAsync("Updating remark item text in record failed!", ce);
                return false;
            }
            return res;
        }

        #endregion



        /// <summary>
        /// A click opens a marker only when it lands on the already selected item (a second click).
        /// Selecting a marker only jumps to its frame, so this is the way to edit a marker's text.
        /// </summary>
        private async void RemarkListView_OnClicked(object sender, MouseButtonEventArgs e)
        { 
            try
            {
                if (ActiveListViewItem == (ListViewItem)sender)
                {
                    if (ActiveRemarkItem.IsMarker == true && OpenRemarkItemView.Visibility == Visibility.Collapsed)
                    {
                        await OpenRemarkItem(ActiveListViewItem);
                    }
                }

            }
            catch (Exception ce)
            {
                Logger.LogException("RemarkListView_OnClicked(...) failed unexpected!", ce);
            }
        }
        /// <summary>
        /// Converts a marker's creation time into a frame index. It takes the offset from the
        /// record's start time and asks each stream in turn. Example: record at 10:00:00 and marker
        /// at 10:00:05 give an offset of five seconds, and the first stream returning an index of 0
        /// or more wins. It returns -1 for null, for non-markers, when no stream matches, or on an
        /// exception.
        /// </summary>
        private int GetFrameIndexFromMarker(RemarkItem remarkItem)
        {
            try
            {
                if (remarkItem == null) { return -1; }

                if (remarkItem.IsMarker == true)
                {
                    TimeSpan deltaTime = remarkItem.CreationDateTime.ToLocalTime() - CurrentDataRecord.TimeStamp.ToLocalTime();
                    for (int i = 0; i < CurrentDataRecord.StreamCount; i++)
                    {
                        int streamFrameIndex = CurrentDataRecord.GetFrameIndexByTimeKey(i, deltaTime);
                        if (streamFrameIndex >= 0)
                        {
                            return streamFrameIndex;
                        }
                    }
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("GetFrameIndexFromMarker(...) failed unexpected!", ce);
            }
            return -1;
        }

        /// <summary>
        /// Returns true only when a frame was found and the page was moved to it. Non-markers and
        /// markers without a matching frame return false without changing the frame.
        /// </summary>
        private async Task<bool> JumpToMarker(RemarkItem remarkItem)
        {
            try
            {
                if (remarkItem == null) { return false; }
                if (remarkItem.IsMarker == true)
                {
                    int iFrameIndex = GetFrameIndexFromMarker(remarkItem);
                    if (iFrameIndex >= 0)
                    {
                        await SetCurrentFrameAsync(iFrameIndex, false);
                        return true;
                    }
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("JumpToMarker(...) failed unexpected!", ce);
            }
            return false;
        }

        /// <summary>
        /// Selection is the single place where ActiveListViewItem and ActiveRemarkItem are set.
        /// Every other handler here relies on these values.
        /// </summary>
        private async void RemarkListView_OnSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                ActiveListViewItem = (ListViewItem)e.Source;
                ActiveRemarkItem = (RemarkItem)(ActiveListViewItem.DataContext);

                if (ActiveRemarkItem == null) { return; }

                // Markers jump to their frame and stay closed. Plain remarks open straight into
                // the edit view unless it is already shown.
                if (ActiveRemarkItem.IsMarker == true)
                {
                    await JumpToMarker(ActiveRemarkItem);
                }

                if (ActiveRemarkItem.IsMarker == false && 
                    OpenRemarkItemView.Visibility == Visibility.Collapsed)
                {
                    await OpenRemarkItem(ActiveListViewItem);
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("RemarkListView_OnSelected(...) failed unexpected!", ce);
            }
        }
        /// <summary>
        /// Rebuilds the displayed list from the current data record. It reports reference markers
        /// to the comparison partner, refreshes marker pairs, relabels the list and resets the
        /// panel.
        /// </summary>
        private async Task LoadRemarkListFromCurrentDataRecord()
        {
            try
            {
                // Removing the handler before adding it keeps repeated loads from attaching
                // StatusChanged more than once.
                RemarkListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                RemarkListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

                // Each record item is copied, so edits in the displayed list do not touch the
                // record until UpdateRemarkItem writes a new copy back.
                List<RemarkItem> _rll = CurrentDataRecord.RemarkList.ConvertAll(item => new RemarkItem(item));
                RemarkList = new MTObservableCollection<RemarkItem>(_rll);

                if (VisuPressApp.IsComparisionModeRunning == true || VisuPressApp.IsComparisionModeStarting == true)
                {
                    // Only the instance holding the reference recording sends its reference
                    // markers, and only while comparison mode is starting or running.
                    if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                    {
                        List<ReferenceMarkerItem> _refList = GetAllReferencMarkerItems();
                        await this.VisuPressApp.ProxySend_NotifyReferenceMarkerItems(_refList.ToArray());
                    }
                }
                await UpdateCompareMarkerPairs();
                // Sorting and labelling happen after the marker pairs are updated and before the
                // controls are reset to the closed list view.
                CleanAndResortRemarkList();
                SetRemarkControlElementsToDefaults();
            }
            catch (Exception ce)
            {
                Logger.LogException("LoadRemarkListFromCurrentDataRecord() failed unexpected!", ce);
            }
        }
        /// <summary>
        /// Runs on every status change of the container generator; the filter is applied only once
        /// containers exist.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (RemarkListView.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Call the Filter when the ListViewItem containers were generated
                FilterRemarkListView();
            }
        }


        /// <summary>
        /// Sorts the displayed list newest first, assigns labels, rebuilds the chart marker
        /// dictionaries and flag markers, and puts a fresh blank "new remark" entry at index 0. The
        /// body runs under a lock, and the charts are refreshed in the finally block even if the
        /// rebuild throws.
        /// </summary>
        private void CleanAndResortRemarkList()
        {
            try
            {
                lock (m_CleanAndResortLock)
                {
                    // A list holding only one empty item is just the placeholder, so it is
                    // relabelled and kept non-removable without sorting.
                    if (RemarkList.Count == 1 && RemarkList[0].Text.Length == 0)
                    {
                        RemarkList[0].Label = GetPageStringResource("NewRemarkLabel");
                        RemarkList[0].IsRemoveable = false;
                    }
                    else
                    {
                        // A new collection replaces RemarkList, so any binding to the old
                        // collection object no longer sees later changes.
                        RemarkList = new MTObservableCollection<RemarkItem>(RemarkList.OrderByDescending(x => x.CreationDateTime).ToList());
                        int iUnmarkedCount = 1;
                        // Live and analysis counters start at their totals and count down while
                        // walking newest first, so the oldest marker gets number 1. For example,
                        // three live markers are labelled 3, 2, 1. A counter moves on only for
                        // markers whose frame index was found.
                        int iLiveMarkerCount = RemarkList.FindAll(it => it.IsMarker == true && it.MarkerType == MarkerType.LiveRecording).Count;
                        int iAnalyseMarkerCount = RemarkList.FindAll(it => it.IsMarker == true && it.MarkerType == MarkerType.AnalyseRecording).Count;
                        // Reference markers count up from 1 instead, so the newest reference
                        // marker gets number 1.
                        int iReferenceMarkerCount = 1;

                        Canvas flagCanvas = null;

                        for (int i = 0; i < RemarkList.Count; i++)
                        {
                            if (RemarkList[i].IsMarker == true)
                            {
                                // Live-marker colour and label are the defaults; analysis and
                                // reference markers override them below.
                                Color _color = ((SolidColorBrush)FindResource("GaitProfileChart.LiveMarkerColor")).Color;
                                string _label = String.Format(GetPageStringResource("LiveMarkerLabelFormat"), iLiveMarkerCount.ToString());
                                int _frameIndex = GetFrameIndexFromMarker(RemarkList[i]);
                                if (RemarkList[i].MarkerType == MarkerType.AnalyseRecording)
                                {
                                    _color = ((SolidColorBrush)FindResource("GaitProfileChart.AnalyseMarkerColor")).Color;
                                    _label = String.Format(GetPageStringResource("AnalyseMarkerLabelFormat"), iAnalyseMarkerCount.ToString());
                                }
                                else if (RemarkList[i].MarkerType == MarkerType.ReferenceRecording)
                                {
                                    _color = ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color;

                                    // Reference markers are handled on the flag canvas only when
                                    // both the image and FlagMarkerCanvas exist. Without them they
                                    // still get a label and chart points.
                                    Image _img = BorderDevice0; ;
                                    flagCanvas = FlagMarkerCanvas;


                                    _label = String.Format(GetPageStringResource("ReferenceMarkerLabelFormat"), iReferenceMarkerCount.ToString());


                                   if (_img != null && flagCanvas != null)
                                    {

                                        ReferenceMarkerItem refMarker = new ReferenceMarkerItem(RemarkList[i]);
                                        refMarker.FrameIndex = _frameIndex;

                                       
                                        // A label stored on the reference marker takes priority;
                                        // the numbered format is used only when that label is null
                                        // or empty.
                                        if (refMarker.Label == null || refMarker.Label == "")
                                            _label = String.Format(GetPageStringResource("ReferenceMarkerLabelFormat"), iReferenceMarkerCount.ToString());
                                        else
                                          _label = refMarker.Label;
                                        
                                        // Flag markers are matched to remarks by a name derived
                                        // from the remark Id, so each remark maps to at most one
                                        // flag on the canvas.
                                        string fmName = FlagMarker.GetFlagMarkerNameFromGuid(refMarker.Id);
                                        FlagMarker loadedFlagMarker = 
                                            (from fc in
                                             flagCanvas.Children.OfType<FlagMarker>()
                                             where fc.Name == fmName select fc).FirstOrDefault<FlagMarker>();


                                        if (loadedFlagMarker == null)
                                        {
                                            

                                           // The stored location is in canvas pixels and is turned
                                           // into fractions of the canvas size before insertion.
                                           // For example, a point at (200, 100) on a 400 by 200
                                           // canvas becomes (0.5, 0.5).
                                           var marketPoint = refMarker.Location;

                                           // Normalize location
                                           double rMarkerX = marketPoint.X / flagCanvas.ActualWidth;
                                           double rMarkerY = marketPoint.Y / flagCanvas.ActualHeight;

                                            InsertFlagMarker(flagCanvas, new Point(rMarkerX, rMarkerY), ref refMarker);
                                        }
                                        else
                                        {
                                            // A flag already on the canvas is reused: its mode is
                                            // updated and it is attached to the marker's frame
                                            // instead of being inserted again.
                                            loadedFlagMarker.SetMode(IsSetFlagMode);
                                            AddFlagMarkerToFrame(ref loadedFlagMarker, refMarker.FrameIndex);
                                        }
                                    }
                                }

                                string _toolTip = RemarkList[i].Text;

                                RemarkList[i].Label = _label;
                                // Only markers that map to a frame get chart points; markers
                                // without a frame keep their label but do not appear in the
                                // charts.
                                if (_frameIndex >= 0)
                                {
                                    // The main chart point shows the remark text in its tooltip at
                                    // font size 14.
                                    MarkerPoint _mp = new MarkerPoint()
                                    {
                                        Id = RemarkList[i].Id,
                                        DoRender = true,
                                        Label = _label,
                                        ToolTip = _label + ": " + _toolTip,
                                        Index = _frameIndex,
                                        Color = _color,
                                        Thickness = 2f,
                                        FontFamily = "Segoe UI",
                                        FontSize = 14,
                                    };
                                    // The preview chart point uses size 10 and a tooltip telling
                                    // the user they can jump to the marker.
                                    MarkerPoint _mp2 = new MarkerPoint()
                                    {
                                        Id = RemarkList[i].Id,
                                        DoRender = true,
                                        Label = _label,
                                        ToolTip = _label + ": " + GetPageStringResource("MarkerToolTipJumpToPart"),
                                        Index = _frameIndex,
                                        Color = _color,
                                        Thickness = 2f,
                                        FontFamily = "Segoe UI",
                                        FontSize = 10,
                                    };

                                    _mp2.FontSize = 10;

                                    // The dictionaries are keyed by label, so a point with a label
                                    // already present replaces the earlier entry. Reference
                                    // markers share the analysis dictionaries.
                                    if (RemarkList[i].MarkerType == MarkerType.LiveRecording)
                                    {
                                        m_dictLiveChartMarkers[_label] = _mp;
                                        m_dictLivePreviewChartMarkers[_label] = _mp2;
                                        iLiveMarkerCount--;
                                    }
                                    else if (RemarkList[i].MarkerType == MarkerType.AnalyseRecording)
                                    {
                                        m_dictAnalysisChartMarkers[_label] = _mp;
                                        m_dictAnalysisPreviewChartMarkers[_label] = _mp2;
                                        iAnalyseMarkerCount--;
                                    }
                                    else if (RemarkList[i].MarkerType == MarkerType.ReferenceRecording)
                                    {
                                        m_dictAnalysisChartMarkers[_label] = _mp;
                                        m_dictAnalysisPreviewChartMarkers[_label] = _mp2;
                                        iReferenceMarkerCount++;

                                    }
                                }
                            }
                            else if (RemarkList[i].Text.Length > 0)
                            {
                                // Plain remarks with text are numbered "#1", "#2" and so on,
                                // newest first; empty plain remarks get no number.
                                RemarkList[i].Label = "#" + iUnmarkedCount.ToString();
                                iUnmarkedCount++;
                            }
                            RemarkList[i].IsRemoveable = true;
                        }

                        // Empty plain remarks, including the previous placeholder, are dropped, so
                        // exactly one new blank placeholder is present after the insert below.
                        RemarkList.RemoveAll(item => item.Text.Length == 0 && (item.IsMarker == false));
                        RemarkList.Insert(0, new RemarkItem(GetPageStringResource("NewRemarkLabel"), ""));
                        RemarkList[0].IsRemoveable = false;
                    }
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("CleanAndResortRemarkList(...) failed!", ce);
            }
            finally
            {
                UpdateGeneralMarkerInCharts();
            }

        }
        /// <summary>
        /// Returns the panel to the closed list view: the undo history is cleared, the list and
        /// filter are shown, the editor and command menu are hidden, and the active item is marked
        /// closed and deselected.
        /// </summary>
        private void SetRemarkControlElementsToDefaults()
        {
            try
            {
                // Setting IsUndoEnabled to false clears the text box's undo stack. Setting it back
                // to true starts an empty history, so undo cannot cross into another item's text.
                this.ActiveRemarkTextBox.IsUndoEnabled = false;
                this.ActiveRemarkTextBox.IsUndoEnabled = true;
                NotifyPropertyChanged("IsUndoButtonEnabled");
                NotifyPropertyChanged("IsRedoButtonEnabled");

                this.RemarkCommandMenuPanel.Visibility = Visibility.Hidden;
                this.RemarkListFilterPanel.Visibility = Visibility.Visible;
                this.OpenRemarkItemView.Visibility = Visibility.Collapsed;
                this.RemarkListView.Visibility = Visibility.Visible;

                if (ActiveRemarkItem != null)
                    ActiveRemarkItem.IsActive = false;
                this.RemarkListView.UnselectAll();

            }
            catch (Exception ce)
            {
                Logger.LogException("SetRemarkControlElementsToDefaults() failed unexpected!", ce);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree that returns the node itself if it is a
        /// ScrollViewer, otherwise the first one found in child order. It returns null if none is
        /// found or on an exception.
        /// </summary>
        private static DependencyObject GetScrollViewer(DependencyObject o)
        {
            try
            {
                if (o is ScrollViewer)
                {
                    return o;
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
                {
                    var child = VisualTreeHelper.GetChild(o, i);
                    var result = GetScrollViewer(child);
                    if (result != null)
                        return result;
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("GetScrollViewer(...) failed unexpected!", ce);
            }
            return null;
        }
        
        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (this.ActiveRemarkItem != null)
                {
                    // While an item is open, wheel events are marked handled, so the list
                    // underneath does not scroll. When no item is open, the flag is set back to
                    // false.
                    e.Handled = ActiveRemarkItem.IsActive;
                }
            }
            catch (Exception ce)
            {
                Logger.LogException("HandlePreviewMouseWheel(...) failed unexpected!", ce);
            }
        }

        /// <summary>
        /// Switches the panel from the list to the edit view for the selected container and starts
        /// the open animation. The body holds no await, so it runs synchronously inside the lock.
        /// </summary>
        private async Task OpenRemarkItem(FrameworkElement selectedItem)
        {
            lock (LockOpenRemarkItem)
            {
                try
                {
                    // New storyboards are created on each call, so animations from an earlier
                    // opening are not reused.
                    OpenRemarkItemStoryboard = new Storyboard();
                    CloseRemarkItemStoryboard = new Storyboard();
                    InitializeRemarkAnimation(selectedItem);

                    this.ActiveRemarkTextBox.IsUndoEnabled = false;
                    this.ActiveRemarkTextBox.IsUndoEnabled = true;
                    NotifyPropertyChanged("IsUndoButtonEnabled");
                    NotifyPropertyChanged("IsRedoButtonEnabled");

                    this.RemarkListFilterPanel.Visibility = Visibility.Collapsed;
                    this.RemarkCommandMenuPanel.Visibility = Visibility.Visible;

                    // Index 0 is the blank "new remark" placeholder, which cannot be removed, so
                    // the remove button is disabled for it.
                    if (RemarkList.IndexOf((RemarkItem)selectedItem.DataContext) == 0)
                    {
                        RemoveRemarkButton.IsEnabled = false;
                    }
                    else
                    {
                        RemoveRemarkButton.IsEnabled = true;
                    }

                    // The container is stretched to the list's current height before the list is
                    // hidden and the edit view shown.
                    selectedItem.Height = RemarkListView.ActualHeight;
                    RemarkListView.Visibility = Visibility.Collapsed;
                    OpenRemarkItemView.Visibility = Visibility.Visible;
                    // Both callers pass ActiveListViewItem, so the item marked active here matches
                    // the container being opened.
                    ActiveRemarkItem.IsActive = true;

                    // Removing the handler before adding it keeps Completed from firing the
                    // handler twice for this storyboard.
                    OpenRemarkItemStoryboard.Completed -= OpenRemarkItemStoryboard_Completed;
                    OpenRemarkItemStoryboard.Completed += OpenRemarkItemStoryboard_Completed;
                    OpenRemarkItemStoryboard.Begin(selectedItem);
                }
                catch (Exception ce)
                {
                    Logger.LogException("OpenRemarkItem(...) failed unexpected!", ce);
                }
            }
        }
        #endregion
    }

    #endregion
}

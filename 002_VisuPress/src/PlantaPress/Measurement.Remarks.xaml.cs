/*
 * Runs the remark and marker list of the measurement page, along with the fade-in and fade-out of
 * three color-hint tooltips, the heat-map color ramp and a collapsible second grid row.
 * LoadRemarkListFromCurrentDataRecord copies each RemarkItem of CurrentDataRecord into the bound
 * RemarkList, so edits in the UI touch only these copies until UpdateRemarkItem writes them back
 * by Id, resorts, saves and refreshes the compare marker pairs. Selecting a list entry sets
 * ActiveListViewItem and ActiveRemarkItem, and the close, remove, lost-focus and key handlers act
 * on that shared pair, so a selection has to happen before they do anything. ActiveRemarkTextBox
 * is set by the TextChanged handler and feeds the undo/redo button state and the character
 * counter.
 */
using Direct2D.Controls.Charts;
using Helpers;
using MasterDataComponents;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles
    {
        #region HeatMap Methode

        /// <summary>
        /// Adds one opacity animation to each of six storyboards and hooks their Completed events.
        /// Fade-in takes 200 ms for the heat-map and left tooltips and 300 ms for the right one,
        /// and every fade-out takes 100 ms. A second call would add another child and another
        /// Completed handler to each storyboard, so this must run once.
        /// </summary>
        private void InitializeColorHintAnimation()
        {
            DoubleAnimation heatMapColorHintBlendIn = new DoubleAnimation();
            heatMapColorHintBlendIn.From = 0.0;
            heatMapColorHintBlendIn.To = 1.0;
            heatMapColorHintBlendIn.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            // The target is set by name, so the storyboard looks the border up in its name scope
            // when it begins; the border therefore needs a Name.
            Storyboard.SetTargetName(heatMapColorHintBlendIn, CostumToolTipBorderHeatMapRamp.Name);
            // Button.OpacityProperty is the inherited UIElement.OpacityProperty, so it animates
            // the Border as well.
            Storyboard.SetTargetProperty(heatMapColorHintBlendIn, new PropertyPath(Button.OpacityProperty));

            DoubleAnimation heatMapColorHintBlendOut = new DoubleAnimation();
            heatMapColorHintBlendOut.From = 1.0;
            heatMapColorHintBlendOut.To = 0.0;
            heatMapColorHintBlendOut.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTargetName(heatMapColorHintBlendOut, CostumToolTipBorderHeatMapRamp.Name);
            Storyboard.SetTargetProperty(heatMapColorHintBlendOut, new PropertyPath(Button.OpacityProperty));

            HeatMapColorHintBlendIn.Children.Add(heatMapColorHintBlendIn);
            HeatMapColorHintBlendOut.Children.Add(heatMapColorHintBlendOut);

            DoubleAnimation leftDeviceColorHintBlendIn = new DoubleAnimation();
            leftDeviceColorHintBlendIn.From = 0.0;
            leftDeviceColorHintBlendIn.To = 1.0;
            leftDeviceColorHintBlendIn.Duration = new Duration(TimeSpan.FromMilliseconds(200));
            Storyboard.SetTargetName(leftDeviceColorHintBlendIn, CostumToolTipBorderLeft.Name);
            Storyboard.SetTargetProperty(leftDeviceColorHintBlendIn, new PropertyPath(Button.OpacityProperty));

            DoubleAnimation leftDeviceColorHintBlendOut = new DoubleAnimation();
            leftDeviceColorHintBlendOut.From = 1.0;
            leftDeviceColorHintBlendOut.To = 0.0;
            leftDeviceColorHintBlendOut.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTargetName(leftDeviceColorHintBlendOut, CostumToolTipBorderLeft.Name);
            Storyboard.SetTargetProperty(leftDeviceColorHintBlendOut, new PropertyPath(Button.OpacityProperty));

            LeftDeviceColorHintBlendIn.Children.Add(leftDeviceColorHintBlendIn);
            LeftDeviceColorHintBlendOut.Children.Add(leftDeviceColorHintBlendOut);

            DoubleAnimation rightDeviceColorHintBlendIn = new DoubleAnimation();
            rightDeviceColorHintBlendIn.From = 0.0;
            rightDeviceColorHintBlendIn.To = 1.0;
            rightDeviceColorHintBlendIn.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            Storyboard.SetTargetName(rightDeviceColorHintBlendIn, CostumToolTipBorderRight.Name);
            Storyboard.SetTargetProperty(rightDeviceColorHintBlendIn, new PropertyPath(Button.OpacityProperty));

            DoubleAnimation rightDeviceColorHintBlendOut = new DoubleAnimation();
            rightDeviceColorHintBlendOut.From = 1.0;
            rightDeviceColorHintBlendOut.To = 0.0;
            rightDeviceColorHintBlendOut.Duration = new Duration(TimeSpan.FromMilliseconds(100));
            Storyboard.SetTargetName(rightDeviceColorHintBlendOut, CostumToolTipBorderRight.Name);
            Storyboard.SetTargetProperty(rightDeviceColorHintBlendOut, new PropertyPath(Button.OpacityProperty));

            RightDeviceColorHintBlendIn.Children.Add(rightDeviceColorHintBlendIn);
            RightDeviceColorHintBlendOut.Children.Add(rightDeviceColorHintBlendOut);

            // Each lambda captures its own storyboard and border, so two shared completion
            // handlers serve all three tooltips.
            LeftDeviceColorHintBlendIn.Completed += (s, e) => ColorHintBlendIn_Completed(LeftDeviceColorHintBlendIn, CostumToolTipBorderLeft);
            LeftDeviceColorHintBlendOut.Completed += (s, e) => ColorHintBlendOut_Completed(LeftDeviceColorHintBlendOut, CostumToolTipBorderLeft);
            RightDeviceColorHintBlendIn.Completed += (s, e) => ColorHintBlendIn_Completed(RightDeviceColorHintBlendIn, CostumToolTipBorderRight);
            RightDeviceColorHintBlendOut.Completed += (s, e) => ColorHintBlendOut_Completed(RightDeviceColorHintBlendOut, CostumToolTipBorderRight);
            HeatMapColorHintBlendIn.Completed += (s, e) => ColorHintBlendIn_Completed(HeatMapColorHintBlendIn, CostumToolTipBorderHeatMapRamp);
            HeatMapColorHintBlendOut.Completed += (s, e) => ColorHintBlendOut_Completed(HeatMapColorHintBlendOut, CostumToolTipBorderHeatMapRamp);
        }

        /// <summary>
        /// The width is kept in HeatMapScaleRect_ActualWidth for later use, and the ramp bitmap is
        /// redrawn at the new size.
        /// </summary>
        private void HeatMapRampImg_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Update HeatMap Color-Ramp according to the new size
            HeatMapScaleRect_ActualWidth = e.NewSize.Width;
            // The casts to uint drop fractions, so a width of 250.7 gives a bitmap 250 pixels
            // wide.
            DrawColorScaleBitmapAndSetBuffer((uint)HeatMapScaleRect_ActualWidth, (uint)e.NewSize.Height);
        }

        /// <summary>
        /// Toggles the second row of the grid that sits three Parent levels above the button,
        /// switching the button glyph to match. An optional RowDefinition in the button's Tag is
        /// resized at the same time.
        /// </summary>
        private void DisplaySwitch_Tapped(object sender, RoutedEventArgs e)
        {
            // The exact type is compared, so a subclass of Button is ignored here.
            if (sender.GetType() != typeof(Button))
            {
                return;
            }

            Button ButtonSender = (Button)sender;

            RowDefinition GridCollumRowDefinition = null;

            // Find extra tag Gridrow if provided.
            if (ButtonSender.Tag != null)
            {
                // Any Tag that is not exactly a RowDefinition is ignored, and the row toggle still
                // runs.
                if (ButtonSender.Tag.GetType() == typeof(RowDefinition))
                {
                    GridCollumRowDefinition = (RowDefinition)ButtonSender.Tag;
                }
            }

            // The Grid
            DependencyObject GridRowOne = ((FrameworkElement)((FrameworkElement)ButtonSender.Parent).Parent).Parent;

            // Only an exact Grid with exactly two rows is toggled; any other layout leaves
            // everything unchanged.
            if (GridRowOne.GetType() != typeof(Grid))
            {
                return;
            }
            if (((Grid)GridRowOne).RowDefinitions.Count != 2)
            {
                return;
            }

            // The star state of this row serves as the expanded flag: a star height counts as
            // shown, and any pixel or Auto height counts as hidden, so the next click sets it to
            // 1*.
            RowDefinition GridRowTwo = ((Grid)GridRowOne).RowDefinitions[1];

            // Hide or show the second grid row
            if (GridRowTwo.Height.IsStar)
            {
                // Hide ...
                ((Button)sender).Content = "\uE019";
                // A height of 0 collapses the row while keeping its RowDefinition, so the else
                // branch can restore it.
                GridRowTwo.Height = new GridLength(0);

                if (GridCollumRowDefinition != null)
                {
                    // While the second row is hidden, the tagged row shrinks to fit its content.
                    GridCollumRowDefinition.Height = GridLength.Auto;
                }
            }

            else
            {
                ((Button)sender).Content = "\uE018";
                GridRowTwo.Height = new GridLength(1, GridUnitType.Star);

                if (GridCollumRowDefinition != null)
                {
                    // 10* weights the tagged row against the other star rows of its own grid when
                    // the panel is shown again.
                    GridCollumRowDefinition.Height = new GridLength(10, GridUnitType.Star);
                }
            }

            // Runs after both branches so that dependent info-box heights follow the new row
            // layout.
            UpdateInfoBoxHeights();
        }

        #endregion HeatMap Methode

        #region DependencyProperties
        /// <summary>
        /// The setter raises change notification because LoadRemarkListFromCurrentDataRecord
        /// replaces the whole collection instead of editing it, and bindings must switch to the new
        /// instance.
        /// </summary>
        public MTObservableCollection<RemarkItem> RemarkList
        {
            get { return m_RemarkList; }
            set
            {
                m_RemarkList = value;
                NotifyPropertyChanged(nameof(RemarkList));
            }
        }

        /// <summary>
        /// Set together with ActiveRemarkItem in RemarkListView_OnSelected; the close and remove
        /// paths read it to find the list entry to act on.
        /// </summary>
        public ListViewItem ActiveListViewItem
        {
            get { return m_ActiveListViewItem; }
            set
            {
                m_ActiveListViewItem = value;
                NotifyPropertyChanged(nameof(ActiveListViewItem));
            }
        }

        /// <summary>
        /// The DataContext of ActiveListViewItem. Its IsActive flag decides whether the lost-focus,
        /// close and remove handlers act at all.
        /// </summary>
        public RemarkItem ActiveRemarkItem
        {
            get { return m_ActiveRemarkItem; }
            set
            {
                m_ActiveRemarkItem = value;
                NotifyPropertyChanged(nameof(ActiveRemarkItem));
            }
        }
        #endregion DependencyProperties

        #region Marker-Liste

        /// <summary>
        /// Undo runs against the last text box that raised TextChanged. It does nothing before the
        /// first edit, because ActiveRemarkTextBox is still null then.
        /// </summary>
        private void UndoRemarkChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox == null)
            {
                return;
            }
            // Focus goes back to the text box so typing can continue after the button click.
            ApplicationCommands.Undo.Execute(null, ActiveRemarkTextBox);
            ActiveRemarkTextBox.Focus();
        }
        private void RedoRemarkChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox == null)
            {
                return;
            }
            // Redo works the same way as undo and is likewise skipped while no text box has been
            // edited yet.
            ApplicationCommands.Redo.Execute(null, ActiveRemarkTextBox);
            ActiveRemarkTextBox.Focus();
        }

        // Button state properties for Remark Textbox
        public bool IsUndoButtonEnabled
        {
            // Evaluated on every read. RemarkTextBox_TextChanged raises notification for this
            // property and IsRedoButtonEnabled, so the buttons refresh after each edit.
            get => (ActiveRemarkTextBox != null && ApplicationCommands.Undo.CanExecute(null, ActiveRemarkTextBox));
        }

        public bool IsRedoButtonEnabled
        {
            get => (ActiveRemarkTextBox != null && ApplicationCommands.Redo.CanExecute(null, ActiveRemarkTextBox));
        }

        public string MarkerCharacterLimitText
        {
            get
            {
                // The resource string gets the character limit and the line limit as its first and
                // second arguments.
                return string.Format(Properties.PlantaPressMeasurementPage.MarkerCharacterLimitText, MarkerCharacterLimit.ToString(), MarkeLineLimit.ToString());
            }
        }

        public int MarkerCharacterCounter
        {
            get
            {
                // Remaining characters: a limit of 200 with 35 typed gives 165, no text box yet
                // gives the full limit, and text longer than the limit gives a negative number.
                int iCharCount = MarkerCharacterLimit;

                if (ActiveRemarkTextBox != null)
                {
                    iCharCount -= ActiveRemarkTextBox.Text.Length;
                }

                return iCharCount;
            }
        }

        private void RemarkTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A sender that is not a TextBox makes the cast throw, and the exception is logged
                // below.
                ActiveRemarkTextBox = (TextBox)sender;
                NotifyPropertyChanged(nameof(MarkerCharacterCounter));
                NotifyPropertyChanged(nameof(IsUndoButtonEnabled));
                NotifyPropertyChanged(nameof(IsRedoButtonEnabled));
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RemarkTextBox_TextChanged)}(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Saves the active remark when its text box loses focus. The handler is async void, so
        /// every exception has to be caught inside it.
        /// </summary>
        private async void RecordRemarks_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!sender.GetType().Equals(typeof(TextBox)))
            {
                return;
            }

            try
            {
                if (ActiveRemarkItem != null)
                {
                    if (ActiveRemarkItem.IsActive) // save only if this was the focused item
                    {
                        // UpdateRemarkItem returns true when nothing changed or there is no
                        // record, so false here means an exception or a failed save.
                        bool bItemAvailable = await UpdateRemarkItem(ActiveRemarkItem);
                        if (!bItemAvailable)
                        {
                            Logger.LogError($"{nameof(UpdateRemarkItem)}(...) failed!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RecordRemarks_LostFocus)}(...) failed unexpected!", ex);
            }
        }

        private async void RemarkItemClose_Clicked(object sender, RoutedEventArgs e)
        {
            await OnRemarkItemClose();
        }

        /// <summary>
        /// Saves the active item if it is active, then closes the open view whatever the save
        /// result. It returns false when nothing was saved, when saving failed, or when an
        /// exception skipped the close.
        /// </summary>
        private async Task<bool> OnRemarkItemClose()
        {
            try
            {
                bool bUpdatedInRecord = false;

                if (ActiveRemarkItem != null)
                {
                    if (ActiveRemarkItem.IsActive) // save only if this was the focused item
                    {
                        bUpdatedInRecord = await UpdateRemarkItem(ActiveRemarkItem);
                        if (!bUpdatedInRecord)
                        {
                            Logger.LogError($"{nameof(UpdateRemarkItem)}(...) failed!");
                        }
                    }
                }
                // Runs even when ActiveRemarkItem is null or inactive, so the view is always
                // closed on this path.
                CloseRemarkItem(ActiveListViewItem);
                return bUpdatedInRecord;
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RemarkItemClose_Clicked)}(...) failed unexpected!", ex);
            }
            return false;
        }

        private async void ActiveRemarkTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes and saves only while the open remark view is visible; otherwise the
            // key passes through.
            if (e.Key == Key.Escape && OpenRemarkItemView.Visibility == Visibility.Visible)
            {
                await OnRemarkItemClose();
            }
        }

        private async void RemarkListView_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // Delete removes the selected entry after the confirmation dialog inside
                    // RemoveRemarkItemFromList.
                    await RemoveRemarkItemFromList(ActiveListViewItem);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RemarkListView_KeyUp)}(...) failed unexpected!", ex);
            }
        }

        private async void RemarkItemRemove_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ActiveRemarkItem != null)
                {
                    if (ActiveRemarkItem.IsActive) // remove only if this was the focused item
                    {
                        // The removal asks for confirmation first; the view below is closed
                        // whether or not the user confirmed.
                        await RemoveRemarkItemFromList(ActiveListViewItem);
                        CloseRemarkItem(ActiveListViewItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RemarkItemRemove_Clicked)}(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Asks for confirmation and removes the entry. An entry with a flag marker on the chart is
        /// taken off the canvas and handed to RemoveReferenceMarker. Any other entry is removed
        /// from the record list and the view list, the marker caches are cleared, the list is
        /// resorted and the record is saved. The result is the save result, and it stays false on
        /// the flag-marker path, on No, and on an exception.
        /// </summary>
        private async Task<bool> RemoveRemarkItemFromList(ListViewItem activeListViewItem)
        {
            if (activeListViewItem is null)
            {
                return false;
            }

            bool bRes = false;

            // Only an exact RemarkItem DataContext is handled, so other list content returns false
            // without a dialog.
            if (!activeListViewItem.DataContext.GetType().Equals(typeof(RemarkItem)))
            {
                return false;
            }

            try
            {
                RemarkItem activeRemarkItem = (RemarkItem)activeListViewItem.DataContext;

                if (activeRemarkItem != null)
                {
                    // The remark wording is the default; markers get their own text and title, and
                    // both show creation and last-change times.
                    MessageDialog messageDialog = new MessageDialog(string.Format(GetPageStringResource("QueryRemoveRemarkItemDialogText"),
                                                                                  activeRemarkItem.CreationDateTimeString,
                                                                                  activeRemarkItem.LastChangedDateTimeString),
                            GetPageStringResource("QueryRemoveRemarkItemDialogTitle"), MessageBoxButton.OK);

                    if (activeRemarkItem.IsMarker)
                    {
                        messageDialog = new MessageDialog(string.Format(GetPageStringResource("QueryRemoveMarkerItemDialogText"),
                                                                        activeRemarkItem.CreationDateTimeString,
                                                                        activeRemarkItem.LastChangedDateTimeString),
                                        GetPageStringResource("QueryRemoveMarkerItemDialogTitle"), MessageBoxButton.OK);
                    }

                    // The dialog is built with OK and switched here to Yes/No with Yes as the
                    // default.
                    messageDialog.DialogButtons = MessageBoxButton.YesNo;
                    messageDialog.DialogIcon = MessageBoxImage.Question;
                    messageDialog.DefaultButton = MessageBoxResult.Yes;

                    if (await messageDialog.ShowAsync() == MessageBoxResult.Yes)
                    {
                        // The view holds copies of the record items, so the record's own instance
                        // is found by Id; removing by reference would not match.
                        RemarkItem tmpRemarkItem = CurrentDataRecord.RemarkList.Find(x => x.Id.Equals(activeRemarkItem.Id));
                        // The record's Id is used to look up a chart flag marker for this entry.
                        FlagMarker tmpMarker = GetFlagMarkerById(tmpRemarkItem.Id);

                        if (tmpMarker != null)
                        {
                            tmpMarker.RemoveFromCanvas();
                            await RemoveReferenceMarker(tmpRemarkItem.Id);
                        }
                        else
                        {
                            // bRes is overwritten by the following steps, so only the save result
                            // is returned.
                            bRes = CurrentDataRecord.RemarkList.Remove(tmpRemarkItem);
                            bRes = m_RemarkList.Remove(activeRemarkItem);

                            // The chart-marker caches are emptied so they are filled again from
                            // the resorted list.
                            m_dictAnalysisChartMarkers.Clear();
                            m_dictAnalysisPreviewChartMarkers.Clear();
                            m_dictLiveChartMarkers.Clear();
                            m_dictLivePreviewChartMarkers.Clear();

                            // Resorting happens after the caches are emptied, so they are rebuilt
                            // from the new order.
                            CleanAndResortRemarkList();

                            bRes = await SaveCurrentRecordDataAsync(null, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{nameof(RemoveRemarkItemFromList)}(...) failed unexpected!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Writes a view copy back into CurrentDataRecord by Id. A new entry is inserted at the
        /// front only when its text is non-empty. An existing entry is replaced only when its text
        /// or marker type differ. A change triggers a resort, a save and a refresh of the compare
        /// marker pairs. It returns true when nothing needed writing, the save result after a
        /// change, and false on an exception.
        /// </summary>
        private async Task<bool> UpdateRemarkItem(RemarkItem remarkItemToUpdate)
        {
            bool res = true;

            try
            {
                if (CurrentDataRecord != null && CurrentDataRecord.RemarkList != null)
                {
                    bool bRecordUpdated = false;
                    RemarkItem tmpRemarkItem = CurrentDataRecord.RemarkList.Find(x => x.Id.Equals(remarkItemToUpdate.Id));

                    if (tmpRemarkItem == null)
                    {
                        if (remarkItemToUpdate.Text.Length > 0) // an empty remark will be ignored
                        {
                            // A fresh copy is stored so the record and the list view never share
                            // an instance.
                            CurrentDataRecord.RemarkList.Insert(0, new RemarkItem(remarkItemToUpdate));
                            bRecordUpdated = true;
                        }
                    }
                    else
                    {
                        if (!tmpRemarkItem.Text.Equals(remarkItemToUpdate.Text)
                         || !tmpRemarkItem.MarkerType.Equals(remarkItemToUpdate.MarkerType))
                        {
                            // The timestamp goes on the view item before it is copied, so the
                            // displayed entry and the stored copy carry the same change time.
                            remarkItemToUpdate.LastChangedDateTime = DateTime.UtcNow;
                            // The copy takes the old entry's index, so the list keeps its order
                            // until the resort below.
                            CurrentDataRecord.RemarkList[CurrentDataRecord.RemarkList.IndexOf(tmpRemarkItem)] = new RemarkItem(remarkItemToUpdate);
                            bRecordUpdated = true;
                        }
                    }

                    if (bRecordUpdated)
                    {
                        CleanAndResortRemarkList();
                        res = await SaveCurrentRecordDataAsync(null, true);

                        // Compare pairs are refreshed after the save, even when the save returned
                        // false.
                        await UpdateCompareMarkerPairs();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Updating remark item text in record failed!", ex);
                return false;
            }

            return res;
        }

        /// <summary>
        /// A click on the entry that is already selected opens a marker's editor. The first click
        /// only selects it, and for markers that just jumps to the frame.
        /// </summary>
        private async void RemarkListView_OnClicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ActiveListViewItem == (ListViewItem)sender)
                {
                    if (ActiveRemarkItem.IsMarker)
                    {
                        if (OpenRemarkItemView.Visibility == Visibility.Collapsed)
                        {
                            await OpenRemarkItem(ActiveListViewItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RemarkListView_OnClicked)}(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Maps a marker's creation time to a frame index. The offset from the record start is
        /// looked up in each stream in turn, and the first index of at least 0 is returned. Null
        /// input, no record, a non-marker, no match or an exception all give -1.
        /// </summary>
        private int GetFrameIndexFromMarker(RemarkItem remarkItem)
        {
            try
            {
                if (remarkItem is null)
                {
                    return -1;
                }

                if (CurrentDataRecord is null)
                {
                    return -1;
                }

                if (remarkItem.IsMarker)
                {
                    // DateTime subtraction ignores Kind, so both values are brought to local time
                    // first. A record started at 10:00:00 with a marker at 10:00:12.5 gives an
                    // offset of 12.5 s.
                    TimeSpan tsOffset = remarkItem.CreationDateTime.ToLocalTime() - CurrentDataRecord.TimeStamp.ToLocalTime();

                    for (int i = 0; i < CurrentDataRecord.StreamCount; i++)
                    {
                        int iFrameIndex = CurrentDataRecord.GetFrameIndexByTimeKey(i, tsOffset);
                        if (iFrameIndex >= 0)
                        {
                            return iFrameIndex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GetFrameIndexFromMarker)}(...) failed unexpected!", ex);
            }
            return -1;
        }

        private async Task<bool> JumpToMarker(RemarkItem remarkItem)
        {
            try
            {
                if (remarkItem is null)
                {
                    return false;
                }

                if (remarkItem.IsMarker)
                {
                    // A negative index means no stream holds the marker time, and no frame change
                    // happens.
                    int iNewFrameIndex = GetFrameIndexFromMarker(remarkItem);

                    if (iNewFrameIndex >= 0)
                    {
                        await SetCurrentFrameAsync(iNewFrameIndex, false);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(JumpToMarker)}(...) failed unexpected!", ex);
            }

            return false;
        }

        /// <summary>
        /// Selection sets the shared active pair from the event source. A marker then jumps to its
        /// frame, and a plain remark opens in the editor unless it is already open. A DataContext
        /// that is not a RemarkItem makes the cast throw, and the exception is logged below.
        /// </summary>
        private async void RemarkListView_OnSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                ActiveListViewItem = (ListViewItem)e.Source;
                ActiveRemarkItem = (RemarkItem)ActiveListViewItem.DataContext;

                if (ActiveRemarkItem == null)
                {
                    return;
                }

                if (ActiveRemarkItem.IsMarker)
                {
                    await JumpToMarker(ActiveRemarkItem);
                }

                // Markers are not opened on selection; RemarkListView_OnClicked opens them on a
                // second click.
                if (!ActiveRemarkItem.IsMarker)
                {
                    if (OpenRemarkItemView.Visibility == Visibility.Collapsed)
                    {
                        await OpenRemarkItem(ActiveListViewItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RemarkListView_OnSelected)}(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// This Method tries to Set the data from the Current Data Record in the Remark items.
        /// </summary>
        private async Task LoadRemarkListFromCurrentDataRecord()
        {
            try
            {
                // Removing the handler before adding it keeps a single subscription across
                // repeated loads.
                RemarkListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                RemarkListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

                // Each item is copied, so edits in the list stay apart from the record until
                // UpdateRemarkItem writes them back.
                List<RemarkItem> tmpRemarkItems = CurrentDataRecord.RemarkList.ConvertAll(item => new RemarkItem(item));

                // Replacing the collection goes through the property setter, so bindings see the
                // new list.
                RemarkList = new MTObservableCollection<RemarkItem>(tmpRemarkItems);

                // Only the reference-recording instance sends its markers during a comparison,
                // whether the comparison is running or still starting.
                if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting)
                {
                    if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                    {
                        List<ReferenceMarkerItem> refMarkers = GetAllReferencMarkerItems();

                        await this.VisuPressApp.ProxySend_NotifyReferenceMarkerItems(refMarkers.ToArray());
                    }
                }

                // The order matters: compare pairs are built first, then the list is resorted,
                // then the remark controls are reset.
                await UpdateCompareMarkerPairs();

                CleanAndResortRemarkList();

                SetRemarkControlElementsToDefaults();
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(LoadRemarkListFromCurrentDataRecord)}() failed unexpected!", ex);
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Filtering runs each time the generator reports that containers exist, for example
            // after RemarkList has been replaced.
            if (RemarkListView.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                FilterRemarkListView();
            }
        }
        #endregion Marker-Liste
    }
}

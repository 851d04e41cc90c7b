/*
 * Implements the comparison, reference-marker, remark-filter, record-time and scan-rate parts of
 * the seat-mat measurement page. Hovering a comparison row can send a reference marker to the
 * comparison proxy, and it makes the matching flag markers on the canvas wiggle. Reference markers
 * are added to or removed from the current record's remark list, and each change saves the record
 * and rebuilds the marker display. Per-category visibility fields drive both the filter button
 * colours and the remark list rows. The record-time and scan-rate flyouts use slider values backed
 * by application settings, and a one-second timer stops a recording once the chosen duration is
 * reached.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Windows.Controls.Primitives;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;
using VisuPress.CoreTypes;

namespace VisuPress.SeatMat
{ 
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region Comparision - Mode: CurrentRecording

        /// <summary>
        /// Runs when the pointer enters a comparison row. During a comparison in which this
        /// instance shows the current recording, it first sends marker A to the proxy; if A is
        /// null, it returns before any wink. In every other mode it only winks the pair's flag
        /// markers.
        /// </summary>
        async void CompareRMListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            var item = (sender as ListViewItem)?.DataContext;
            if (item is CompareModel compPair)
            {
                if ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting) &&
                    VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                {
                    if (compPair.SelectedA == null)
                    {
                        return;
                    }

                    var refMarkerItem = new ReferenceMarkerItem(compPair.SelectedA);
                    await VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, refMarkerItem, true);
                }

                WinkFlagMarker(compPair);
            }
        }

        /// <summary>
        /// Finds a flag marker on the canvas by matching the element name built from the GUID. Only
        /// elements whose runtime type is exactly FlagMarker are checked, and the first match wins.
        /// Guid.Empty and no match both give null.
        /// </summary>
        private FlagMarker GetFlagMarkerById(Guid markerId)
        {
            if (markerId.Equals(Guid.Empty))
            {
                return null;
            }

            FlagMarker flagMarker = null;
            foreach (var item in FlagMarkerCanvas.Children)
            {
                if (item.GetType() == typeof(FlagMarker) &&
                    ((FlagMarker)item).Name == FlagMarker.GetFlagMarkerNameFromGuid(markerId))
                {
                    flagMarker = (FlagMarker)item;
                    break;
                }
            }

            return flagMarker;
        }

        /// <summary>
        /// Winks both markers of a pair, but only when the pair and both of its selections are set.
        /// A marker missing from the canvas is skipped silently by the overload below.
        /// </summary>
        private void WinkFlagMarker(CompareModel compPair)
        {
            if (compPair == null)
            {
                return;
            }

            if (compPair.SelectedA == null)
            {
                return;
            }

            if (compPair.SelectedB == null)
            {
                return;
            }

            var flagMarkerA = GetFlagMarkerById(compPair.SelectedA.Id);
            var flagMarkerB = GetFlagMarkerById(compPair.SelectedB.Id);

            WinkFlagMarker(flagMarkerA);
            WinkFlagMarker(flagMarkerB);
        }

        /// <summary>
        /// Rocks a flag marker around a pivot near its lower left corner, then eases it back
        /// upright.
        /// </summary>
        private void WinkFlagMarker(FlagMarker flagMarker)
        {
            if (flagMarker == null)
            {
                return;
            }

            var xParam = 0.15;
            var yParam = 0.8;

            // The pivot is a fraction of the element's size. With (0.15, 0.8), a marker 20 wide
            // and 40 high turns around the point (3, 32).
            flagMarker.RenderTransformOrigin = new Point(xParam, yParam); // The (0, 0) is the top left corner and (1, 1) is the bottom right corner
            // The animation targets RenderTransform.Angle, so a RotateTransform must be present.
            // Any other transform already set here is replaced by it.
            if (flagMarker.RenderTransform is not RotateTransform)
            {
                flagMarker.RenderTransform = new RotateTransform(0);
            }

            // Each pass swings from -20 to 20 degrees and back in 300 ms. With three repeats the
            // wink lasts 900 ms and ends held at -20 degrees.
            var winkAnimation = new DoubleAnimation()
            {
                From = -20, To = 20,
                Duration = TimeSpan.FromMilliseconds(150),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(3),
            };
            // There is no From value, so this starts at the angle the wink held (-20) and returns
            // to 0 over 150 ms.
            var backAnimation = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(150),
            };

            Storyboard sbWink = new Storyboard();
            Storyboard.SetTarget(winkAnimation, flagMarker);
            Storyboard.SetTargetProperty(winkAnimation, new PropertyPath("RenderTransform.Angle"));
            sbWink.Children.Add(winkAnimation);

            // The return animation starts only after the wink completes, so the two never fight
            // over the same property.
            sbWink.Completed += (s, e) =>
            {
                var sbBack = new Storyboard();
                Storyboard.SetTarget(backAnimation, flagMarker);
                Storyboard.SetTargetProperty(backAnimation, new PropertyPath("RenderTransform.Angle"));
                sbBack.Children.Add(backAnimation);

                sbBack.Begin();
            };

            sbWink.Begin();
        }

        #endregion

        #region Compare - ReferenceMarker

        /// <summary>
        /// Clicking a flag marker deletes it. The element leaves the canvas, then the matching
        /// reference marker leaves the record's remark list and the record is saved.
        /// </summary>
        private async void NewFlag_OnClickFlagmarker(object sender, MouseButtonEventArgs e)
        {
            // Only exact FlagMarker senders are handled; any other sender, derived types included,
            // is ignored.
            if (typeof(FlagMarker) != sender.GetType())
            {
                return;
            }

            FlagMarker clickedFlagmarker = (FlagMarker)sender;
            if (clickedFlagmarker != null)
            {
                clickedFlagmarker.RemoveFromCanvas();
            }

            await RemoveReferenceMarker(clickedFlagmarker.Id);
        }

        /// <summary>
        /// Builds a ReferenceMarkerItem, with its frame index, for each remark that is a reference
        /// marker. If an exception occurs, it is logged and the items collected so far are
        /// returned.
        /// </summary>
        private List<ReferenceMarkerItem> GetAllReferencMarkerItems()
        {
            var referencMarkerItems = new List<ReferenceMarkerItem>();
            try
            {
                var rms = CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker);
                foreach (var rm in rms)
                {
                    int frameIndex = GetFrameIndexFromMarker(rm);
                    var refMarkerItem = new ReferenceMarkerItem(rm) { FrameIndex = frameIndex };
                    referencMarkerItems.Add(refMarkerItem);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("GetAllReferencMarkerItems(...) failed!", e);
            }

            return referencMarkerItems;
        }

        /// <summary>
        /// Turns a ReferenceMarkerItem into a marker remark whose Tag holds the reference data, and
        /// adds it to the current record. It returns true only when the remark was added, saved and
        /// the display reloaded. A duplicate Id or any exception gives false.
        /// </summary>
        private async Task<bool> AddReferenceMarker(ReferenceMarkerItem refM)
        {
            try
            {
                // The creation time is the record's start timestamp plus m_MainTimeKey, which
                // places the marker at that offset within the recording.
                var rm = new RemarkItem(refM.Label, refM.Text)
                {
                    Id = refM.Id,
                    SymbolText = refM.SymbolText,
                    CreationDateTime = CurrentDataRecord.TimeStamp + m_MainTimeKey,
                    IsMarker = true,
                    MarkerType = refM.MarkerType,
                    Tag = new ReferenceMarkerData()
                    {
                        ReferenceMarkerType = refM.ReferenceMarkerType,
                        Location = refM.Location,
                        SensorValue = refM.SensorValue,
                        SensorValueUnit = refM.SensorValueUnit,
                        UniqueLabel = refM.Label,
                        CoMarkerIds = refM.CoMarkerIds
                    }
                };
                // A remark with the same Id leaves the list unchanged, so adding the same marker
                // twice is a no-op that returns false.
                if (!CurrentDataRecord.RemarkList.Exists(it => it.Id.Equals(rm.Id)))
                {
                    CurrentDataRecord.RemarkList.Add(rm);

                    // The record is saved before the marker dictionary is cleared and refilled
                    // from the remark list, so the display is rebuilt from the list as stored.
                    await SaveCurrentRecordDataAsync();

                    ClearGeneralMarkerDictionary();
                    await LoadRemarkListFromCurrentDataRecord();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("AddReferenceMarker(...) failed!", e);
            }

            return false;
        }

        /// <summary>
        /// Removes a remark only if it is a reference marker with the given Id; an ordinary remark
        /// with that Id is left alone. On success it saves and reloads as AddReferenceMarker does.
        /// It returns false when nothing matched or an exception was logged.
        /// </summary>
        private async Task<bool> RemoveReferenceMarker(Guid rmId)
        {
            try
            {
                var rm = CurrentDataRecord.RemarkList.FirstOrDefault(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker && it.Id == rmId);
                if (rm != null)
                {
                    CurrentDataRecord.RemarkList.Remove(rm);

                    await SaveCurrentRecordDataAsync();

                    ClearGeneralMarkerDictionary();
                    await LoadRemarkListFromCurrentDataRecord();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogException("RemoveReferenceMarker(...) failed!", e);
            }

            return false;
        }

        #endregion

        #region Remark Filter

        /// <summary>
        /// Toggles the visibility field of the category whose filter button was clicked and
        /// restyles that button. The filter is then reapplied to the list; this also happens for an
        /// unknown sender, where nothing was toggled.
        /// </summary>
        private void ItemFilter_Click(object sender, RoutedEventArgs e)
        {
            if (sender == NoteItemFilter)
            {
                if (m_VisibilityNoteItems == Visibility.Visible)
                {
                    m_VisibilityNoteItems = Visibility.Collapsed;
                    SwitchFilterButton(NoteItemFilter);
                }
                else
                {
                    m_VisibilityNoteItems = Visibility.Visible;
                    SwitchFilterButton(NoteItemFilter);
                }
            }
            else if (sender == LMItemFilter)
            {
                if (m_VisibilityLiveMarkerItems == Visibility.Visible)
                {
                    m_VisibilityLiveMarkerItems = Visibility.Collapsed;
                    SwitchFilterButton(LMItemFilter);
                }
                else
                {
                    m_VisibilityLiveMarkerItems = Visibility.Visible;
                    SwitchFilterButton(LMItemFilter);
                }
            }
            else if (sender == AMItemFilter)
            {
                if (m_VisibilityAnalyseMarkerItems == Visibility.Visible)
                {
                    m_VisibilityAnalyseMarkerItems = Visibility.Collapsed;
                    SwitchFilterButton(AMItemFilter);
                }
                else
                {
                    m_VisibilityAnalyseMarkerItems = Visibility.Visible;
                    SwitchFilterButton(AMItemFilter);
                }
            }
            else if (sender == RMItemFilter)
            {
                if (m_VisibilityReferenceMarkerItems == Visibility.Visible)
                {
                    m_VisibilityReferenceMarkerItems = Visibility.Collapsed;
                    SwitchFilterButton(RMItemFilter);
                }
                else
                {
                    m_VisibilityReferenceMarkerItems = Visibility.Visible;
                    SwitchFilterButton(RMItemFilter);
                }
            }

            FilterRemarkListView();
        }

        /// <summary>
        /// Sets the colours of a filter button from its category's current visibility. A visible
        /// category gets a dark gray background with white text; a collapsed one gets a transparent
        /// background with black text.
        /// </summary>
        private void SwitchFilterButton(Button btn)
        {
            var visibleForegroundColor = Colors.Black;
            var hiddenForegroundColor = Colors.White;

            var visibleBackgroundColor = Colors.Transparent;
            var hiddenBackgroundColor = Colors.DarkGray;

            var backgroundColor = visibleBackgroundColor;
            var foregroundColor = visibleForegroundColor;

            if (btn == NoteItemFilter)
            {
                if (m_VisibilityNoteItems == Visibility.Visible)
                {
                    backgroundColor = hiddenBackgroundColor;
                    foregroundColor = hiddenForegroundColor;
                }
            }
            else if (btn == LMItemFilter)
            {
                if (m_VisibilityLiveMarkerItems == Visibility.Visible)
                {
                    backgroundColor = hiddenBackgroundColor;
                    foregroundColor = hiddenForegroundColor;
                }
            }
            else if (btn == AMItemFilter)
            {
                if (m_VisibilityAnalyseMarkerItems == Visibility.Visible)
                {
                    backgroundColor = hiddenBackgroundColor;
                    foregroundColor = hiddenForegroundColor;
                }
            }
            else if (btn == RMItemFilter)
            {
                if (m_VisibilityReferenceMarkerItems == Visibility.Visible)
                {
                    backgroundColor = hiddenBackgroundColor;
                    foregroundColor = hiddenForegroundColor;
                }
            }

            btn.Background = new SolidColorBrush(backgroundColor);
            btn.Foreground = new SolidColorBrush(foregroundColor);
        }

        /// <summary>
        /// Applies the four visibility fields to the remark list rows according to each remark's
        /// marker type. MasterData and Unknown remarks both follow the note filter.
        /// </summary>
        private void FilterRemarkListView()
        {
            foreach (var item in RemarkListView.Items)
            {
                // ContainerFromItem returns null for items without a generated row, so those items
                // are skipped here and get no visibility set.
                var listViewItem = RemarkListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                if (listViewItem != null)
                {
                    var remarkItem = listViewItem.DataContext as RemarkItem;
                    if (remarkItem.MarkerType == MarkerType.MasterData || remarkItem.MarkerType == MarkerType.Unknown)
                    {
                        listViewItem.Visibility = m_VisibilityNoteItems;
                    }
                    else if (remarkItem.MarkerType == MarkerType.LiveMarker)
                    {
                        listViewItem.Visibility = m_VisibilityLiveMarkerItems;
                    }
                    else if (remarkItem.MarkerType == MarkerType.AnalyseMarker)
                    {
                        listViewItem.Visibility = m_VisibilityAnalyseMarkerItems;
                    }
                    else if (remarkItem.MarkerType == MarkerType.ReferenceMarker)
                    {
                        listViewItem.Visibility = m_VisibilityReferenceMarkerItems;
                    }

                    listViewItem.UpdateLayout();
                }
            }
        }

        #endregion

        #region Compare Reference Markers

        /// <summary>
        /// Hides the reference-marker comparison box in the instance that shows the reference
        /// recording during a comparison. In all other cases it follows
        /// VisualizationToolsVisibility.
        /// </summary>
        public Visibility CompareRMBoxVisibility
        {
            get
            {
                if ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting) &&
                    VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                {
                    return Visibility.Collapsed;
                }

                return VisualizationToolsVisibility;
            }
        }

        /// <summary>
        /// Fills the localized header pattern with the current pressure unit, so the header follows
        /// unit changes when it is re-read.
        /// </summary>
        public string CompareRMTableHeader_Pressure
        {
            get
            {
                return string.Format(GetPageStringResource("CompareRMTableHeader_Pressure"), PressureUnitText);
            }
        }

        public string CompareRMTableHeader_Difference
        {
            get
            {
                return string.Format(GetPageStringResource("CompareRMTableHeader_Difference"), PressureUnitText);
            }
        }

        /// <summary>
        /// Reuses the Difference header pattern with "%" as its unit, giving the percentage column
        /// the same wording.
        /// </summary>
        public string CompareRMTableHeader_DifferencePercent
        {
            get
            {
                return string.Format(GetPageStringResource("CompareRMTableHeader_Difference"), "%");
            }
        }

        #endregion

        #region Record and record export

        /// <summary>
        /// Exports the current record as Rec files, with at most one export at a time. A call made
        /// while another export runs returns true at once and exports nothing. The flag and the
        /// export button are restored in the finally block on every path after the lock.
        /// </summary>
        async Task<bool> StartRecExport()
        {
            // Checking and setting the started flag under the lock keeps two quick calls from both
            // starting an export.
            lock (ExportRecLock)
            {
                if (IsExportRecLockStarted)
                {
                    return true;
                }

                IsExportRecLockStarted = true;
                ExportRecDataButton_IsEnabled = false;
            }

            try
            {
                // Playback is paused on the UI thread before export reads the record.
                await Dispatcher.InvokeAsync(async () =>
                {
                    if (IsPlaying)
                    {
                        Pause_PlayView();
                        await Task.Delay(500);
                    }
                });

                if (CurrentDataRecord == null)
                {
                    return false;
                }

                var res = await ExportRecRecordData();

                return res;
            }
            catch (Exception e)
            {
                Logger.LogException($"Exporting record as Rec files failed!", e);
                string infoMsg = GetPageStringResource("ExportRecFailedDialogText");
                string infoTitle = GetPageStringResource("ExportRecFailedDialogTitle");
                var errorDialog = new ErrorMessageDialog(infoMsg, infoTitle);
                errorDialog.Show();
                return false;
            }
            finally
            {
                IsExportRecLockStarted = false;
                ExportRecDataButton_IsEnabled = true;
            }
        }

        #endregion

        #region Extensions: RecordTime settings

        /// <summary>
        /// Fills the record-time slider ticks with the configured minimum and then each whole
        /// minute from 1 to the slider maximum. For example, a minimum of 0.5 and a configured
        /// maximum of 10 give the ticks 0.5, 1, 2, … 11. It also restores the saved duration and
        /// resets the recording timer.
        /// </summary>
        private void InitRecordTimeSettings()
        {
            RecordTimeSliderTickCollection.Clear();
            RecordTimeSliderTickCollection.Add(Properties.Settings.Default.VisuPressMinRecordTimeInMinutes);
            for (int i = 1; i <= (int)MaxRecordTimeInMinutes; i++)
            {
                RecordTimeSliderTickCollection.Add(i);
            }

            // A stored default of 0 is treated as unset, so the current value of
            // RecordTimeInMinutes is kept.
            if (Properties.Settings.Default.RecordTimeInMinutesDefault != 0.0)
            {
                RecordTimeInMinutes = Properties.Settings.Default.RecordTimeInMinutesDefault;
            }

            RecordTimerSlider.Ticks = RecordTimeSliderTickCollection;
            CurrentRecordTimer.Interval = TimeSpan.FromSeconds(1);
            // Removing the handler before adding it keeps repeated initialisation from attaching
            // CurrentRecordTimer_Tick more than once.
            CurrentRecordTimer.Tick -= CurrentRecordTimer_Tick;
            CurrentRecordTimer.Tick += CurrentRecordTimer_Tick;
            CurrentRecordTimer.Stop();
            CurrentRecordTime = TimeSpan.FromMinutes(0);
#pragma warning disable CS4014
            NotifyPropertyChanged(nameof(TimerRecordingAllowed));
#pragma warning restore CS4014
        }

        public bool TimerRecordingAllowed => ThisPage.TimerRecordingAllowed;

        private void RecordButtonOption_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RecordButtonOptionClicked();
        }
        private void RecordButtonOption_KeyDown(object sender, KeyEventArgs e)
        {
            RecordButtonOptionClicked();
        }

        /// <summary>
        /// Ignored when timer recording is not allowed or another command-bar click is still being
        /// handled. Otherwise it marks the record option as clicked, using the shared command-bar
        /// lock and flag.
        /// </summary>
        private void RecordButtonOptionClicked()
        {
            if (!TimerRecordingAllowed)
            {
                return;
            }

            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }

                IsRecordButtonOptionClicked = true;
                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        public double MinRecordTimeInMinutes => Properties.Settings.Default.VisuPressMinRecordTimeInMinutes;

        public string MinRecordTimeText => "Min";

        /// <summary>
        /// One minute above the configured maximum. That top slider value means "Max":
        /// RecordTimeText and RecordTimeSliderLabel show it as Max, and UpdateCurrentRecordTime
        /// never stops a recording automatically when it is chosen.
        /// </summary>
        public double MaxRecordTimeInMinutes => Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes + 1;

        public string MaxRecordTimeText => "Max";

        /// <summary>
        /// Short text for the chosen duration. Under one minute it is shown in seconds, so 0.5
        /// gives "30" plus the seconds unit. Above the configured maximum it shows "Max"; otherwise
        /// it shows the rounded minutes plus the minutes unit.
        /// </summary>
        public string RecordTimeText
        {
            get
            {
                var recordTimeText = RecordTimeInMinutes.ToString("F0");
                var recordTimeUnit = GetPageStringResource("RecordDataOptionUnitMinutesShortText");
                if (RecordTimeInMinutes < 1.0)
                {
                    recordTimeUnit = GetPageStringResource("RecordDataOptionUnitSecondsShortText");
                    recordTimeText = (60 * RecordTimeInMinutes).ToString("F0");
                }
                else if (RecordTimeInMinutes > Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes)
                {
                    return "Max";
                }

                var result = recordTimeText + recordTimeUnit;
                return result;
            }
        }

        /// <summary>
        /// Each real change raises notifications for the dependent texts and is saved at once as
        /// the new default duration. InitRecordTimeSettings restores that value on the next start.
        /// </summary>
        public double RecordTimeInMinutes
        {
            get => m_RecordTimeInMinutes;
            set
            {
                if (m_RecordTimeInMinutes != value)
                {
                    m_RecordTimeInMinutes = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(RecordTimeSliderLabel));
                    NotifyPropertyChanged(nameof(RecordTimeText));
                    Properties.Settings.Default.RecordTimeInMinutesDefault = RecordTimeInMinutes;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Called every second. The update is skipped while no ConnectionManager exists.
        /// </summary>
        private async void CurrentRecordTimer_Tick(object sender, EventArgs e)
        {
            if (ConnectionManager == null)
            {
                return;
            }

            await UpdateCurrentRecordTime();
        }

        /// <summary>
        /// Works out the elapsed recording time from the UTC start timestamp. When a finite
        /// duration is chosen and has passed, it stops the recording. With a duration of 5, the
        /// first tick at 5:00 or later resets the time, stops the timer and calls
        /// DoStopRunningRecord.
        /// </summary>
        async Task UpdateCurrentRecordTime()
        {
            if (RecordTimestampForLiveMarkerUtc != null)
            {
                var providedRefTimeStampUtc = RecordTimestampForLiveMarkerUtc.Value;
                CurrentRecordTime = DateTime.UtcNow - providedRefTimeStampUtc;
                if (RecordTimeInMinutes < MaxRecordTimeInMinutes)
                {
                    if (CurrentRecordTime.TotalMinutes >= RecordTimeInMinutes)
                    {
                        CurrentRecordTime = TimeSpan.FromMinutes(0);
                        // The timer is stopped before the await so that ticks during the stop do
                        // not start it again.
                        CurrentRecordTimer.Stop();
                        IsRecordButtonOptionClicked = false;
                        await DoStopRunningRecord();
                    }
                }
            }
            else
            {
                // With no start timestamp and the timer stopped, the shown time falls back to
                // zero.
                if (!CurrentRecordTimer.IsEnabled)
                {
                    CurrentRecordTime = TimeSpan.FromMinutes(0);
                }
            }

            NotifyPropertyChanged(nameof(IsRecordModeRunning));
            NotifyPropertyChanged(nameof(CurrentRecordTime));
            NotifyPropertyChanged(nameof(CurrentRecordTimeText));
        }

        /// <summary>
        /// Formats the elapsed time as three-digit minutes and two-digit seconds; seconds are
        /// truncated, not rounded. For example, 2.5 minutes gives "002:30" and 12.99 minutes gives
        /// "012:59".
        /// </summary>
        public string CurrentRecordTimeText
        {
            get
            {
                double totalMinutes = CurrentRecordTime.TotalMinutes;
                int minutes = (int)totalMinutes;
                int seconds = (int)((totalMinutes - minutes) * 60);
                return string.Format("{0}:{1}", minutes.ToString("D3"), seconds.ToString("D2"));
            }
        }

        /// <summary>
        /// Notifies on every assignment, including an unchanged value, so the labels refresh on
        /// each timer tick.
        /// </summary>
        public TimeSpan CurrentRecordTime
        {
            get => m_CurrentRecordTime;
            set
            {
                m_CurrentRecordTime = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(RecordTimeSliderLabel));
                NotifyPropertyChanged(nameof(CurrentRecordTimeText));
            }
        }

        /// <summary>
        /// Long slider label built from the RecordDataOptionLabel pattern. Under one minute it uses
        /// seconds, as RecordTimeText does. At exactly one minute the last character of the minutes
        /// unit text is dropped. Above the configured maximum the label reads "Maximum" with an
        /// empty unit.
        /// </summary>
        public string RecordTimeSliderLabel
        {
            get
            {
                var recordTimeText = RecordTimeInMinutes.ToString("F0");
                var recordTimeUnit = GetPageStringResource("RecordDataOptionUnitMinutesText");

                if (RecordTimeInMinutes < 1.0)
                {
                    recordTimeUnit = GetPageStringResource("RecordDataOptionUnitSecondsText");
                    recordTimeText = (60 * RecordTimeInMinutes).ToString("F0");
                }
                else if (RecordTimeInMinutes == 1.0)
                {
                    recordTimeUnit = recordTimeUnit.Remove(recordTimeUnit.Length - 1);
                }
                else if (RecordTimeInMinutes > Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes)
                {
                    return string.Format(GetPageStringResource("RecordDataOptionLabel"), "Maximum", "");
                }

                var result = string.Format(GetPageStringResource("RecordDataOptionLabel"), recordTimeText, recordTimeUnit);
                return result;
            }
        }

        private void MaxRecordTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // Selects the "Max" value, one above the configured maximum, which turns off the
            // automatic stop.
            RecordTimeInMinutes = MaxRecordTimeInMinutes;
        }

        private void MinRecordTimeButton_Click(object sender, RoutedEventArgs e)
        {
            RecordTimeInMinutes = MinRecordTimeInMinutes;
        }

        /// <summary>
        /// Chooses the tooltip by priority: recording in progress, then record flyout open, then
        /// pointer over the option button, then the default text.
        /// </summary>
        public string RecordButtonOptionTooltip_Text
        {
            get
            {
                if (IsRecordModeRunning)
                {
                    return GetPageStringResource("RecordDataToolTipIfRecording");
                }

                if (RecordButtonOption_Flyout.IsOpen)
                {
                    return GetPageStringResource("RecordDataOptionButtonToolTip_Content_CloseOption");
                }

                if (RecordButtonOption.IsMouseOver)
                {
                    return GetPageStringResource("RecordDataOptionButtonToolTip_Content_OpenOption");
                }

                return GetPageStringResource("RecordDataToolTipIfNotRecording");
            }
        }

        public bool RecordButtonOption_IsEnabled
        {
            get => RecordButtonOption.IsEnabled;
            set => RecordButtonOption.IsEnabled = value;
        }

        /// <summary>
        /// The tooltip text depends on IsMouseOver, which raises no notification of its own, so it
        /// is re-announced when the pointer state changes.
        /// </summary>
        private void RecordButtonOptionTooltip_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
        }

        #endregion

        #region Extensions: ScanRate settings

        /// <summary>
        /// Fills the scan-rate slider ticks with the configured minimum and each whole hertz from 1
        /// to the configured maximum. Unlike the record time, this maximum has no extra step.
        /// </summary>
        private void InitScanRateSettings()
        {
            ScanRateSliderTickCollection.Clear();
            ScanRateSliderTickCollection.Add(Properties.Settings.Default.VisuPressMinScanRateInHz);
            for (int i = 1; i <= (int)MaxScanRateInHz; i++)
            {
                ScanRateSliderTickCollection.Add(i);
            }

            ScanRateSlider.Ticks = ScanRateSliderTickCollection;
        }

        /// <summary>
        /// The first click opens the scan-rate flyout and disables both record buttons. The next
        /// click closes it and applies the slider value if it differs from the saved rate. The
        /// shared command-bar lock and flag keep a second click from running while an earlier one
        /// is still awaiting.
        /// </summary>
        private async void ScanRateOption_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }

                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                if (ScanRateOption_Flyout.IsOpen)
                {
                    ScanRateOption_Flyout.IsOpen = false; // close option button

                    try
                    {
                        int nOldvalue = Properties.Settings.Default.DefinedScanFrequencyInHz;
                        // Only a changed rate is applied. For example, a saved 10 Hz and a slider
                        // at 20 Hz causes a reconfiguration, while 10 Hz against 10 Hz only
                        // re-enables the record buttons.
                        if (nOldvalue != (int)ScanRateInHz)
                        {
                            RecordDataButton_IsEnabled = true;
                            RecordButtonOption_IsEnabled = true;

                            bool bLiveStreamStopped = true;
                            bool bResScanRate = false;
                            await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ChangeScanRate"));
                            // Live reading is stopped only when a USB master is set; without one,
                            // the stop counts as done and the new rate is applied.
                            if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                            {
                                bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                            }

                            if (bLiveStreamStopped)
                            {
                                // The setting is written before SetScanRate is called, and it is
                                // set back to the old value if the change fails or reading could
                                // not be stopped.
                                Properties.Settings.Default.DefinedScanFrequencyInHz = (int)ScanRateInHz;

                                bResScanRate = await VisuPressMainWindow.SetScanRate();
                            }

                            if (bResScanRate)
                            {
                                RefreshMeasureFreqencyStatusOnGUI();
                            }
                            else
                            {
                                Properties.Settings.Default.DefinedScanFrequencyInHz = nOldvalue;
                            }

                            // Data reading is restarted whether or not the new rate was accepted.
                            StartDataReading();
                        }
                        else
                        {
                            RecordDataButton_IsEnabled = true;
                            RecordButtonOption_IsEnabled = true;
                        }
                    }
                    catch (Exception scRateEx)
                    {
                        await Logger.LogExceptionAsync("ScanRateOption_Click(): Changing ScanRate failed! ", scRateEx);
                    }
                    finally
                    {
                        // The wait screen is always removed, even after a failure.
                        HideWaitScreen();
                        NotifyPropertyChanged(nameof(ScanRateOptionTooltip_Text));
                    }
                }
                else
                {
                    ScanRateOption_Flyout.IsOpen = true;
                    if (RecordButtonOption_Flyout.IsOpen)
                    {
                        RecordButtonOption_Flyout.IsOpen = false; //close other option button
                    }

                    RecordDataButton_IsEnabled = false;
                    RecordButtonOption_IsEnabled = false;
                }

                NotifyPropertyChanged(nameof(ScanRateOptionTooltip_Text));
            }
            catch (Exception ex)
            {
                // Any failure outside the inner block also removes the wait screen and is logged;
                // the busy flag is cleared in the finally block.
                HideWaitScreen();
                Logger.LogException("ScanRateOptionClicked() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        public string MinScanRateText => "Min";

        public double MinScanRateInHz => Properties.Settings.Default.VisuPressMinScanRateInHz;

        public string MaxScanRateText => "Max";

        public double MaxScanRateInHz => Properties.Settings.Default.VisuPressMaxScanRateInHz;

        /// <summary>
        /// Rounds the rate to a whole number and appends the short hertz unit, so 12.6 gives "13"
        /// plus that unit.
        /// </summary>
        public string ScanRateText
        {
            get
            {
                var scanRateText = ScanRateInHz.ToString("F0");
                var scanRateUnit = GetPageStringResource("ScanRateOptionUnitHertzShortText");
                var result = scanRateText + scanRateUnit;
                return result;
            }
        }

        /// <summary>
        /// Changing the slider only updates the shown values. The rate is saved and sent to the
        /// device when the scan-rate flyout is closed.
        /// </summary>
        public double ScanRateInHz
        {
            get => m_ScanRateInHz;
            set
            {
                m_ScanRateInHz = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ScanRateSliderLabel));
                NotifyPropertyChanged(nameof(ScanRateText));
            }
        }
        #endregion
    }
}

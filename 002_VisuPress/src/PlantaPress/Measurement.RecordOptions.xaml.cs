/*
 * Page logic for a pressure-measurement view: reference markers on the loaded record, the
 * remark-list filters, the comparison-table headers, the recording-duration and scan-rate option
 * flyouts, and the start of Rec and CSV exports with their progress messages. Marker changes all
 * follow the same order: edit CurrentDataRecord.RemarkList, save the record, clear the marker
 * cache, then reload the list. Command-bar handlers share AsyncCmdBarBtnLock and
 * IsAsyncCmdBarBtnClickFinished, so only one such click is handled at a time. Each export type has
 * its own lock and "started" flag. Recording time and scan rate are read from, and written back
 * to, Properties.Settings.Default.
 */
using Direct2D;
using Helpers;
using Microsoft.Web.WebView2.Core;
using System;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using TT_FTD2XX_NET;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.PlantaPress;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for PlantaPressMeasurementPage.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        #region RemarkList

        /// <summary>
        /// add or update Reference Marker on current Data then save this Data!
        /// </summary>
        /// <param name="refM"></param>
        /// <returns></returns>
        async Task<bool> AddReferenceMarker(ReferenceMarkerItem refM)
        {
            try
            {
                // Maps the incoming reference marker onto a RemarkItem flagged as a marker. Its
                // timestamp is the record's TimeStamp shifted by m_MainTimeKey. The
                // reference-specific fields go into a ReferenceMarkerData object held in Tag.
                RemarkItem rm = new RemarkItem(refM.Label, refM.Text)
                {
                    Id = refM.Id,
                    SymbolText = refM.SymbolText,
                    CreationDateTime = CurrentDataRecord.TimeStamp + this.m_MainTimeKey,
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

                // Despite the summary, an existing item with the same Id is not updated: nothing
                // changes and the method returns false.
                if (!CurrentDataRecord.RemarkList.Exists(it => (it.Id.Equals(rm.Id))))
                {
                    CurrentDataRecord.RemarkList.Add(rm);
                    // Saving comes before the reload, so the list is rebuilt from the record as it
                    // was just stored.
                    await SaveCurrentRecordDataAsync(null, true);

                    // The marker cache is emptied before the reload; otherwise the removed or
                    // added marker could still be drawn from stale dictionary entries.
                    ClearGeneralMarkerDictionary();
                    await this.LoadRemarkListFromCurrentDataRecord();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed save or reload is only logged, and the caller gets false.
                VisuPress.Logging.Logger.LogException($"{nameof(AddReferenceMarker)}(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Removes one reference marker by Id, saves the record and rebuilds the remark list in the
        /// same order as AddReferenceMarker. It returns false when no match is found or when an
        /// exception is logged.
        /// </summary>
        async Task<bool> RemoveReferenceMarker(Guid rmId)
        {
            try
            {
                // All three conditions must match, so a note, a live marker or an analysed marker
                // with this Id is never removed here.
                RemarkItem rm = CurrentDataRecord.RemarkList.FirstOrDefault(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker && it.Id == rmId);
                if (rm != null)
                {
                    CurrentDataRecord.RemarkList.Remove(rm);
                    await SaveCurrentRecordDataAsync(null, true);

                    ClearGeneralMarkerDictionary();
                    await this.LoadRemarkListFromCurrentDataRecord();
                    return true;
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException($"{nameof(RemoveReferenceMarker)}(...) failed!", ex);
            }
            return false;
        }


        /// <summary>
        /// Each of the four filter buttons toggles one category between Visible and Collapsed and
        /// then restyles itself. An unknown sender toggles nothing, but the list filter is still
        /// reapplied.
        /// </summary>
        void ItemFilter_Click(object sender, RoutedEventArgs e)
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
            // Reapplying runs after every toggle, so the list always matches all four visibility
            // fields and not just the one that changed.
            this.FilterRemarkListView();
        }

        /// <summary>
        /// Sets the look of a filter button from its category's current visibility. A shown
        /// category gets a dark gray background with white text; a hidden one gets a transparent
        /// background with black text. The local variable names do not match the colors they end up
        /// holding, so go by the assignments.
        /// </summary>
        void SwitchFilterButton(Button btn)
        {
            Color foregroundColorOn = Colors.Black;
            Color foregroundColorOff = Colors.Transparent;
            Color backgroundColorOn = Colors.White;
            Color backgroundColorOff = Colors.DarkGray;

            Color backgroundColor = foregroundColorOff;
            Color foregroundColor = foregroundColorOn;
            if (btn == NoteItemFilter)
            {
                if (this.m_VisibilityNoteItems == Visibility.Visible)
                {
                    backgroundColor = backgroundColorOff;
                    foregroundColor = backgroundColorOn;
                }
            }
            else if (btn == LMItemFilter)
            {
                if (this.m_VisibilityLiveMarkerItems == Visibility.Visible)
                {
                    backgroundColor = backgroundColorOff;
                    foregroundColor = backgroundColorOn;
                }
            }
            else if (btn == AMItemFilter)
            {
                if (this.m_VisibilityAnalyseMarkerItems == Visibility.Visible)
                {
                    backgroundColor = backgroundColorOff;
                    foregroundColor = backgroundColorOn;
                }
            }
            else if (btn == RMItemFilter)
            {
                if (this.m_VisibilityReferenceMarkerItems == Visibility.Visible)
                {
                    backgroundColor = backgroundColorOff;
                    foregroundColor = backgroundColorOn;
                }
            }

            btn.Background = new SolidColorBrush(backgroundColor);
            btn.Foreground = new SolidColorBrush(foregroundColor);

        }

        /// <summary>
        /// Applies the four visibility fields to the list rows according to each remark's
        /// MarkerType.
        /// </summary>
        void FilterRemarkListView()
        {
            foreach (var item in RemarkListView.Items)
            {
                // ContainerFromItem returns null for items whose row has not been generated, such
                // as rows removed by virtualization. Those are skipped here and keep their
                // previous visibility.
                ListViewItem lvItem = RemarkListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                if (lvItem != null)
                {
                    RemarkItem rm = lvItem.DataContext as RemarkItem;
                    // Plain notes and items marked NotAValidMarker are both governed by the note
                    // filter.
                    if (rm.MarkerType == MarkerType.NoMarker || rm.MarkerType == MarkerType.NotAValidMarker)
                    {
                        lvItem.Visibility = this.m_VisibilityNoteItems;
                    }
                    else if (rm.MarkerType == MarkerType.LiveMarker)
                    {
                        lvItem.Visibility = this.m_VisibilityLiveMarkerItems;
                    }
                    else if (rm.MarkerType == MarkerType.AnalysedMarker)
                    {
                        lvItem.Visibility = this.m_VisibilityAnalyseMarkerItems;
                    }
                    else if (rm.MarkerType == MarkerType.ReferenceMarker)
                    {
                        lvItem.Visibility = this.m_VisibilityReferenceMarkerItems;
                    }
                    // Layout is updated per row so the collapsed or restored height takes effect
                    // right away.
                    lvItem.UpdateLayout();
                }
            }
        }


        #endregion

        #region CompareRMTable

        /// <summary>
        /// The comparison box is hidden when a comparison is running or starting and this instance
        /// plays the ReferenceRecording role. In every other case it follows the general
        /// visualization tools visibility.
        /// </summary>
        public Visibility CompareRMBoxVisibility
        {
            get
            {
                if (VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting)
                {
                    if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                    {
                        // destroy height if not visibly...
                        return Visibility.Collapsed;
                    }
                }

                return this.VisualizationToolsVisibility;
            }
        }


        public string CompareRMTableHeader_Pressure
        {
            get
            {
                // The page resource is a format string whose first placeholder receives the
                // current pressure unit text.
                return string.Format(this.GetPageStringResource("CompareRMTableHeader_Pressure"), PressureUnitText);
            }
        }

        public string CompareRMTableHeader_Difference
        {
            get
            {
                return string.Format(this.GetPageStringResource("CompareRMTableHeader_Difference"), PressureUnitText);
            }
        }

        public string CompareRMTableHeader_DifferencePercent
        {
            get
            {
                // Reuses the Difference header resource with "%" in place of the pressure unit, so
                // both difference columns share one translated text.
                return string.Format(this.GetPageStringResource("CompareRMTableHeader_Difference"), "%");
            }
        }

        #endregion

        #region Record Data Commandos

        /// <summary>
        /// Creates an RecRecord from a CurrentDataRecord exists as <see cref="VisuPress.CoreTypes.PlantaPress.ClampPressDataRecord"/>. This data can be opened with VisuPress.
        /// </summary>
        /// <returns>
        /// Returns <see cref="System.Threading.Tasks.Task{TResult}"/> with true for successful!
        /// </returns>
        async Task<bool> StartRecExport()
        {
            // The flag is checked and set under ExportRecLock, so a second click during an export
            // returns true at once without starting another export. The button is disabled inside
            // the same lock.
            lock (ExportRecLock)
            {
                if (IsExportRecLockStarted) return true; // started allready!
                IsExportRecLockStarted = true;

                ExportRecDataButton_IsEnabled = false;
            }
            try
            {
                // Playback is paused on the UI thread before exporting, so the export does not run
                // while the view is still playing.
                await Dispatcher.InvokeAsync(async () =>
                {
                    if (IsPlaying)
                    {
                        Pause_PlayView();
                        await Task.Delay(500);
                    }
                });

                // Returning early here still runs the finally block, so the flag and the button
                // are reset.
                if (CurrentDataRecord == null) return false;
                return await this.ExportRecRecordData();
            }
            catch (Exception ex)
            {
                Logger.LogException($"Exporting record as Rec files failed!", ex);
                // The error dialog is shown only for exceptions; a false result from
                // ExportRecRecordData produces no dialog here.
                MessageDialog md;
                md = new ErrorMessageDialog(
                    this.GetPageStringResource("ExportRecFailedDialogText")
                    , this.GetPageStringResource("ExportRecFailedDialogTitle")
                    );
                md.Show(false);

                return false;
            }
            finally
            {
                // These resets happen on every exit path: success, failure, a missing record or an
                // exception.
                IsExportRecLockStarted = false;
                ExportRecDataButton_IsEnabled = true;
            }
        }

        #endregion



        #region Options


        #region RecordTimer

        /// <summary>
        /// Builds the slider ticks, restores the last chosen duration and resets the countdown
        /// timer. Ticks start with the configured minimum, followed by every whole minute from 1 up
        /// to MaxRecordTimeInMinutes. For example, a minimum of 0.5 and a configured maximum of 30
        /// give ticks 0.5, 1, 2, … 31, where 31 stands for "Max".
        /// </summary>
        void InitRecordTimeSettings()
        {
            RecordTimeSliderTickCollection.Clear();
            RecordTimeSliderTickCollection.Add(Properties.Settings.Default.VisuPressMinRecordTimeInMinutes);

            var TimerSize = (int)MaxRecordTimeInMinutes;
            for (int i = 1; i <= TimerSize; i++)
            {
                RecordTimeSliderTickCollection.Add(i);
            }

            // A stored value of 0 means no default was saved, so the current RecordTimeInMinutes
            // is kept.
            if (Properties.Settings.Default.RecordTimeInMinutesDefault != 0)
            {
                this.RecordTimeInMinutes = Properties.Settings.Default.RecordTimeInMinutesDefault;
            }

            RecordTimerSlider.Ticks = this.RecordTimeSliderTickCollection;

            this.CurrentRecordTimer.Interval = TimeSpan.FromSeconds(1);
            // The handler is removed before it is added, so calling this method again never
            // attaches CurrentRecordTimer_Tick twice.
            this.CurrentRecordTimer.Tick -= CurrentRecordTimer_Tick;
            this.CurrentRecordTimer.Tick += CurrentRecordTimer_Tick;
            CurrentRecordTimer.Stop();
            this.CurrentRecordTime = TimeSpan.FromMinutes(0);
            this.NotifyPropertyChanged("TimerRecordingAllowed");
        }

        public bool TimerRecordingAllowed
        {
            get
            {
                return ThisPage.TimerRecordingAllowed;
            }
        }

        private void RecordButtonOption_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.RecordButtonOptionClicked();
        }

        private void RecordButtonOption_KeyDown(object sender, KeyEventArgs e)
        {
            this.RecordButtonOptionClicked();
        }

        /// <summary>
        /// Runs only when timer recording is allowed and no other command-bar click is in progress.
        /// The busy flag is released again in the finally block, so the lasting effect is that
        /// IsRecordButtonOptionClicked is set.
        /// </summary>
        void RecordButtonOptionClicked()
        {
            if (!this.TimerRecordingAllowed)
            {
                return;
            }

            lock (this.AsyncCmdBarBtnLock)
            {
                if (!this.IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }

                this.IsRecordButtonOptionClicked = true;
                this.IsAsyncCmdBarBtnClickFinished = false;
            }
            try
            {
            }
            finally
            {
                this.IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Specifies the minimum recording Time in Minutes
        /// </summary>
        public double MinRecordTimeInMinutes
        {
            get { return Properties.Settings.Default.VisuPressMinRecordTimeInMinutes; }
        }

        /// <summary>
        /// Specifies the minimum recording Time in Minutes value
        /// </summary>
        public string MinRecordTimeText
        {
            get { return "Min"; }
        }

        /// <summary>
        /// Specifies the maximum Recording Time in Minutes
        /// </summary>
        public double MaxRecordTimeInMinutes
        {
            // Deliberately one minute above the configured maximum. UpdateCurrentRecordTime only
            // enforces a limit while RecordTimeInMinutes is below this value, so selecting it
            // means recording has no time limit.
            get { return Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes + 1; }
        }

        public string MaxRecordTimeText
        {
            get { return "Max"; }
        }

        /// <summary>
        /// Specifies the currently desired Recording Time in Minutes
        /// </summary>
        public string RecordTimeText
        {
            // Durations under one minute are shown in seconds; 0.5 gives "30" plus the short
            // seconds unit. Values above the configured maximum, which is the Max position, show
            // "Max". F0 rounds to whole units.
            get
            {
                string minutes = this.RecordTimeInMinutes.ToString("F0");
                string unit = this.GetPageStringResource("RecordDataOptionUnitMinutesShortText");
                if (this.RecordTimeInMinutes < 1)
                {
                    unit = this.GetPageStringResource("RecordDataOptionUnitSecondsShortText");
                    minutes = (60 * this.RecordTimeInMinutes).ToString("F0");
                }
                else if (this.RecordTimeInMinutes > Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes)
                {
                    return MaxRecordTimeText;
                }

                return minutes + unit;
            }
        }


        /// <summary>
        /// Specifies the currently desired recording Time in Minutes
        /// </summary>
        public double RecordTimeInMinutes
        {
            get
            {
                return this.m_RecordTimeInMinutes;
            }
            set
            {
                // Notifications and the settings write happen only on a real change. The chosen
                // duration is saved at once, so it survives a restart and is restored by
                // InitRecordTimeSettings.
                if (this.m_RecordTimeInMinutes != value)
                {
                    m_RecordTimeInMinutes = value;
                    this.NotifyPropertyChanged("RecordTimeInMinutes");

                    this.NotifyPropertyChanged("RecordTimeSliderLabel");
                    this.NotifyPropertyChanged("RecordTimeText");

                    Properties.Settings.Default.RecordTimeInMinutesDefault = RecordTimeInMinutes;
                    Properties.Settings.Default.Save();
                }
            }
        }


        /// <summary>
        /// Fires once per second while CurrentRecordTimer runs. Nothing happens if
        /// ConnectionManager is not set.
        /// </summary>
        private async void CurrentRecordTimer_Tick(object sender, System.EventArgs e)
        {
            if (this.ConnectionManager != null)
            {
                await this.UpdateCurrentRecordTime();
            }
        }

        /// <summary>
        /// Updates the elapsed recording time and ends the recording when the chosen duration is
        /// reached. Callers that have already stopped the recording pass recordIsStopped = true so
        /// that DoStopRunningRecord is not called a second time.
        /// </summary>
        async Task UpdateCurrentRecordTime(bool recordIsStopped = false)
        {
            if (this.RecordTimestampForLiveMarkerUtc.HasValue)
            {
                // Elapsed time is measured against the UTC start stamp. If
                // RecordTimestampForLiveMarkerUtc has no value, nothing is being timed.
                this.CurrentRecordTime = DateTime.UtcNow - this.RecordTimestampForLiveMarkerUtc.Value;

                if (this.RecordTimeInMinutes < MaxRecordTimeInMinutes)
                {
                    // Example: with a 5-minute limit, the first tick at or after 300 s elapsed
                    // resets the display, stops the timer, clears the option flag and stops the
                    // record.
                    if (this.CurrentRecordTime.TotalMinutes >= this.RecordTimeInMinutes)
                    {
                        this.CurrentRecordTime = TimeSpan.FromMinutes(0);
                        CurrentRecordTimer.Stop();
                        IsRecordButtonOptionClicked = false;
                        if (!recordIsStopped)
                        {
                            //the physical stop recording has to be done here for clean integrity:
                            await this.DoStopRunningRecord();
                        }
                    }
                }
            }
            else
            {
                // No start stamp and a stopped timer means no recording, so the display is forced
                // back to zero.
                if (!this.CurrentRecordTimer.IsEnabled)
                {
                    this.CurrentRecordTime = TimeSpan.FromMinutes(0);
                }
            }

            // Raised on every call so bound controls refresh even when CurrentRecordTime was not
            // reassigned.
            this.NotifyPropertyChanged("IsRecordModeRunning");
            this.NotifyPropertyChanged("CurrentRecordTime");
            this.NotifyPropertyChanged("CurrentRecordTimeText");


        }

        /// <summary>
        /// Specifies the currently desired recording Time in Minutes
        /// </summary>
        public string CurrentRecordTimeText
        {
            get
            {
                // Formats elapsed minutes as "MMM:SS". The fractional minute is turned into
                // truncated seconds, so 2.75 minutes gives "002:45". D3 is only a minimum width,
                // so 1000 minutes or more prints more digits.
                double dCurRecTime = this.CurrentRecordTime.TotalMinutes;
                int intPartCurRecTime = (int)dCurRecTime;
                int floatPartCurRecTime = (int)((dCurRecTime - intPartCurRecTime) * 60.0d);

                return string.Format("{0}:{1}", intPartCurRecTime.ToString("D3"), floatPartCurRecTime.ToString("D2"));
            }

        }
        /// <summary>
        /// Specifies the currently desired recording Time in Minutes
        /// </summary>
        public TimeSpan CurrentRecordTime
        {
            get
            {
                return this.m_CurrentRecordTime;
            }
            // No equality check: every assignment, including a reset to zero, raises all three
            // notifications.
            set
            {
                this.m_CurrentRecordTime = value;
                this.NotifyPropertyChanged("CurrentRecordTime");
                this.NotifyPropertyChanged("RecordTimeSliderLabel");
                this.NotifyPropertyChanged("CurrentRecordTimeText");
            }
        }

        /// <summary>
        /// Specifies the RecordTimeSlider Label 
        /// </summary>
        public string RecordTimeSliderLabel
        {
            // Like RecordTimeText, but uses the long unit texts and the RecordDataOptionLabel
            // format.
            get
            {
                string minutes = this.RecordTimeInMinutes.ToString("F0");

                string unit = this.GetPageStringResource("RecordDataOptionUnitMinutesText");
                if (this.RecordTimeInMinutes < 1)
                {
                    unit = this.GetPageStringResource("RecordDataOptionUnitSecondsText");
                    minutes = (60 * this.RecordTimeInMinutes).ToString("F0");
                }
                else if (RecordTimeInMinutes == 1)
                {
                    // For exactly one minute, the last character of the long minutes unit is cut
                    // off to get the singular form.
                    unit = unit.Remove(unit.Length - 1);
                }
                else if (this.RecordTimeInMinutes > Properties.Settings.Default.VisuPressMaxRecordTimeInMinutes)
                {
                    // At the Max position the label shows "Maximum" with an empty unit.
                    return string.Format(this.GetPageStringResource("RecordDataOptionLabel"), "Maximum", "");
                }

                return string.Format(this.GetPageStringResource("RecordDataOptionLabel"), minutes, unit);
            }
        }



        /// <summary>
        /// Shifts <see cref="RecordTimeInMinutes"/> to <see cref="MaxRecordTimeInMinutes"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxRecordTimeButton_Click(object sender, RoutedEventArgs e)
        {
            this.RecordTimeInMinutes = this.MaxRecordTimeInMinutes;
        }


        /// <summary>
        /// Shifts <see cref="RecordTimeInMinutes"/> to <see cref="MinRecordTimeInMinutes"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinRecordTimeButton_Click(object sender, RoutedEventArgs e)
        {
            this.RecordTimeInMinutes = this.MinRecordTimeInMinutes;
        }

        #endregion

        #region RecordButtonOption

        public string RecordButtonOptionTooltip_Text
        {
            get
            {
                // Checks run in order: an active recording wins, then an open flyout, then
                // hovering. The plain not-recording text comes last.
                if (IsRecordModeRunning)
                {
                    return this.GetPageStringResource("RecordDataToolTipIfRecording");
                }

                if (this.RecordButtonOption_Flyout.IsOpen)
                {
                    return this.GetPageStringResource("RecordDataOptionButtonToolTip_Content_CloseOption");
                }

                if (this.RecordButtonOption.IsMouseOver)
                {
                    return this.GetPageStringResource("RecordDataOptionButtonToolTip_Content_OpenOption");
                }

                return this.GetPageStringResource("RecordDataToolTipIfNotRecording");
            }
        }

        /// <summary>
        /// Passes straight through to the control without raising a change notification.
        /// </summary>
        public bool RecordButtonOption_IsEnabled
        {
            get
            {
                return RecordButtonOption.IsEnabled;
            }
            set
            {
                RecordButtonOption.IsEnabled = value;
            }
        }

        private void RecordButtonOptionTooltip_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
        }



        #endregion

        #region ScanRateOption

        /// <summary>
        /// Same tick layout as the record-time slider: the configured minimum, then every whole
        /// hertz from 1 to MaxScanRateInHz. Unlike the record time, the maximum has no extra slot
        /// added.
        /// </summary>
        void InitScanRateSettings()
        {
            ScanRateSliderTickCollection.Clear();
            ScanRateSliderTickCollection.Add(Properties.Settings.Default.VisuPressMinScanRateInHz);
            var TimerSize = (int)MaxScanRateInHz;
            for (int i = 1; i <= TimerSize; i++)
            {
                ScanRateSliderTickCollection.Add(i);
            }
            ScanRateSlider.Ticks = this.ScanRateSliderTickCollection;
        }

        /// <summary>
        /// The first click opens the scan-rate flyout and locks the record controls. The second
        /// click closes it and applies the slider value if it differs from the stored frequency.
        /// The shared busy flag drops clicks that arrive while a change is still being applied.
        /// </summary>
        async void ScanRateOption_Click(object sender, RoutedEventArgs e)
        {
            lock (this.AsyncCmdBarBtnLock)
            {
                if (!this.IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }

                this.IsAsyncCmdBarBtnClickFinished = false;
            }

            try
            {
                if (ScanRateOption_Flyout.IsOpen == false)
                {
                    ScanRateOption_Flyout.IsOpen = true;
                    if (RecordButtonOption_Flyout.IsOpen)
                    {
                        RecordButtonOption_Flyout.IsOpen = false;
                    }

                    // The record buttons stay disabled while the flyout is open, so a recording
                    // cannot start during scan-rate selection.
                    RecordDataButton_IsEnabled = false;
                    RecordButtonOption_IsEnabled = false;
                }
                else
                {
                    ScanRateOption_Flyout.IsOpen = false;

                    try
                    {
                        int nOldvalue = Properties.Settings.Default.DefinedScanFrequencyInHz;
                        // The slider value is truncated to an integer before the comparison, so a
                        // value that truncates to the stored frequency counts as unchanged.
                        if (nOldvalue != (int)ScanRateInHz)
                        {
                            RecordDataButton_IsEnabled = true;
                            RecordButtonOption_IsEnabled = true;

                            bool bLiveStreamStopped = true;
                            bool bResScanRate = false;
                            await ShowWaitScreen(this.GetPageStringResource("WaitScreenMsg_ChangeScanRate"), 0);
                            // Live data is stopped only when a USB master is set. Without one,
                            // bLiveStreamStopped stays true and the rate is applied directly.
                            if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                            {
                                bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                            }
                            if (bLiveStreamStopped)
                            {
                                // The new frequency is written to the settings before SetScanRate
                                // is awaited. It is rolled back below when applying fails or when
                                // the stream could not be stopped.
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
                            // Data reading is restarted after every change attempt, whether or not
                            // it succeeded.
                            StartDataReading();
                        }
                        else
                        {
                            RecordDataButton_IsEnabled = true;
                            RecordButtonOption_IsEnabled = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        await Logger.LogExceptionAsync("ScanRateOption_Click(): Changing ScanRate failed! ", ex);
                    }
                    finally
                    {
                        // Runs even when the value was unchanged and no wait screen was shown.
                        HideWaitScreen(false);
                        this.NotifyPropertyChanged("ScanRateOptionTooltip_Text");
                    }
                }
                this.NotifyPropertyChanged("ScanRateOptionTooltip_Text");
            }
            catch (Exception ex)
            {
                // The outer handler also hides the wait screen, in case the failure happened after
                // it was shown.
                HideWaitScreen(false);

                VisuPress.Logging.Logger.LogException("ScanRateOptionClicked() failed!", ex);
            }
            finally
            {
                // Releasing the busy flag in finally means a failure never blocks later
                // command-bar clicks.
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Specifies the minimum recording Time in Hertz
        /// </summary>
        public string MinScanRateText
        {
            get { return "Min"; }
        }

        /// <summary>
        /// Specifies the minimum recording Time in Hertz
        /// </summary>
        public double MinScanRateInHz
        {
            get { return Properties.Settings.Default.VisuPressMinScanRateInHz; }
        }

        /// <summary>
        /// Specifies the maximum Recording Time in Hertz
        /// </summary>
        public string MaxScanRateText
        {
            get { return "Max"; }
        }

        /// <summary>
        /// Specifies the maximum Recording Time in Hertz
        /// </summary>
        public double MaxScanRateInHz
        {
            get { return Properties.Settings.Default.VisuPressMaxScanRateInHz; }
        }

        /// <summary>
        /// Specifies the currently desired Recording Time in Hertz
        /// </summary>
        public string ScanRateText
        {
            get
            {
                string hertz = this.ScanRateInHz.ToString("F0");
                string unit = this.GetPageStringResource("ScanRateOptionUnitHertzShortText");

                return hertz + unit;
            }
        }

        /// <summary>
        /// Specifies the currently desired recording Time in Hertz
        /// </summary>
        public double ScanRateInHz
        {
            get
            {
                return this.m_ScanRateInHz;
            }
            set
            {
                // Unlike RecordTimeInMinutes, this neither checks for a change nor persists the
                // value. It reaches the settings only when the flyout closes and the new rate is
                // applied.
                this.m_ScanRateInHz = value;
                this.NotifyPropertyChanged("ScanRateInHz");

                this.NotifyPropertyChanged("ScanRateSliderLabel");
                this.NotifyPropertyChanged("ScanRateText");
            }
        }



        /// <summary>
        /// Specifies the ScanRateSlider Label 
        /// </summary>
        public string ScanRateSliderLabel
        {
            get
            {
                string hertz = this.ScanRateInHz.ToString("F0");

                string unit = this.GetPageStringResource("ScanRateOptionUnitHertzText");

                return $"{this.GetPageStringResource("MeasuringFrequency")} {hertz}{unit}";
            }
        }



        /// <summary>
        /// Shifts <see cref="ScanRateInHz"/> to <see cref="MaxScanRateInHz"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxScanRateButton_Click(object sender, RoutedEventArgs e)
        {
            this.ScanRateInHz = this.MaxScanRateInHz;
        }


        /// <summary>
        /// Shifts <see cref="ScanRateInHz"/> to <see cref="MinScanRateInHz"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinScanRateButton_Click(object sender, RoutedEventArgs e)
        {
            this.ScanRateInHz = this.MinScanRateInHz;
        }

        public string ScanRateOptionTooltip_Text
        {
            get
            {
                if (this.ScanRateOption_Flyout.IsOpen)
                {
                    return this.GetPageStringResource("ScanRateOptionButtonToolTip_Content_CloseOption");
                }
                else
                {
                    string text = this.MeasureFreq_Tooltip;

                    // While live mode, recording or live start-up is active (and play mode is not
                    // starting), a hint line is added under the frequency tooltip.
                    if (this.IsLiveModeRunning || this.IsRecordModeRunning || this.StartingLiveMode)
                    {
                        if (!this.StartingPlayMode) //PlayMode
                        {
                            text += Environment.NewLine;
                            text += Properties.PlantaPressMeasurementPage.MeasuringFrequencyButtonHint;
                        }
                    }

                    return text;
                }
            }
        }

        public bool ScanRateOptionButton_IsEnabled
        {
            get
            {
                return ScanRateOptionButton.IsEnabled;
            }
            set
            {
                ScanRateOptionButton.IsEnabled = value;
            }
        }

        #endregion

        #endregion

        #region Reporting Data 

        void StartCsvOptionsScreen()
        {
            this.ShowCSVOptionsScreen(new InitSelection(this.CsvOptionsScreenInit), new SelectionFinished(this.CsvOptionsScreenFinishedAsync));
        }

        /// <summary>
        /// The initial value handed to the CSV options screen is the boxed IsTaraSet flag.
        /// </summary>
        private object CsvOptionsScreenInit()
        {
            bool isTaraSet=this.IsTaraSet;

            return isTaraSet;
        }

        /// <summary>
        /// Handles the CSV options screen result. OK runs the export; Cancel and any other
        /// MessageBoxResult do nothing. Every MessageBoxResult returns true, even when the export
        /// itself failed and was only logged. A null or non-MessageBoxResult value returns false.
        /// </summary>
        private async Task<bool> CsvOptionsScreenFinishedAsync(object screenResult)
        {
            try
            {
                if (screenResult != null && screenResult.GetType() == typeof(MessageBoxResult))
                {
                    switch ((MessageBoxResult)screenResult)
                    {
                        case MessageBoxResult.OK:// export csv:
                            if (await this.ExportCsvRecordData() == false)
                            {
                                VisuPress.Logging.Logger.LogError($"ExportCsvRecordData() failed!");
                            }
                            break;
                        case MessageBoxResult.Cancel: // do nothing
                            break;
                        default:
                            break;
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"CsvOptionsScreenFinishedAsync(...) failed!", ex);
            }
            finally
            {
                // The screen is closed and the wait screen hidden on every exit path, including
                // exceptions.
                this.CloseCSVOptionsScreen();
                base.HideWaitScreen(false);

            }

            return false;
        }
        /// <summary>
        /// Start "csv-Export"-Routine (PlantaPresWPF) and writes Exportfiles in the ProgramData_Folder
        /// </summary>
        /// <returns></returns>
        async Task<bool> StartCsvExport()
        {
            // Guards against double clicks in the same way as StartRecExport, using its own lock
            // and flag.
            lock (ExportCsvLock)
            {
                if (IsExportCsvLockStarted) return true; // started allready!
                IsExportCsvLockStarted = true;

                ExportCsvDataButton_IsEnabled = false;
            }
            try
            {
                await Dispatcher.InvokeAsync(async () =>
                {
                    if (IsPlaying)
                    {
                        Pause_PlayView();
                        await Task.Delay(500);
                    }
                });

                if (CurrentDataRecord != null)
                {
                    // Only opens the options screen; the export runs later in
                    // CsvOptionsScreenFinishedAsync. The finally block therefore frees the lock
                    // and re-enables the button as soon as the screen is shown, not when the
                    // export finishes.
                    this.ShowCSVOptionsScreen(new InitSelection(this.CsvOptionsScreenInit), new SelectionFinished(this.CsvOptionsScreenFinishedAsync));

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Only failures while pausing playback or opening the screen land here; export
                // errors are handled in the completion callback.
                Logger.LogException($"Exporting record as CSV files failed!", ex);
                MessageDialog md;
                md = new ErrorMessageDialog(
                    this.GetPageStringResource("ExportCsvFailedDialogText")
                    , this.GetPageStringResource("ExportCsvFailedDialogTitle")
                    );
                md.Show(false);

                return false;
            }
            finally
            {
                IsExportCsvLockStarted = false;
                ExportCsvDataButton_IsEnabled = true;
            }
        }

        /// <summary>
        /// msg carries a device index as text, and Convert.ToInt32 throws if it is not numeric. The
        /// percentage is stored per device, so both devices' last values appear in one message.
        /// Example: msg "1" with 40 shows device 0 at its previous value and device 1 at 40%.
        /// </summary>
        public async Task ShowCsvExportPercentParallel(string msg, int percentLoaded)
        {
            int nDevice = Convert.ToInt32(msg);
            this.m_arrPercFinished_Parallel[nDevice] = percentLoaded;
            string resF = this.GetPageStringResource("WaitScreenMsg_CreatingExport") + " {0} ({1}%), {2} ({3}%)";

            await ChangeWaitScreenMessage(string.Format(resF,
                this.GetPageStringResource("Device0_Text"), this.m_arrPercFinished_Parallel[0], 
                this.GetPageStringResource("Device1_Text"), this.m_arrPercFinished_Parallel[1]), 0);//Create ExportFile 0%

            // The 1 ms delay yields after each progress update before the caller continues.
            await Task.Delay(1);
        }
        public async Task ShowCsvExportPercent(string msg, int percentLoaded)
        {
            // Single-device variant. Indexes 0 and 1 map to their device names; any other index
            // keeps the default device 0 name. The message is sent through TackMainWindow rather
            // than the page's own wait screen method.
            int nDevice = Convert.ToInt32(msg);
            string sDevName = this.GetPageStringResource("Device0_Text");
            if (nDevice == 0)
            { 
                sDevName = this.GetPageStringResource("Device0_Text");
            }
            else if (nDevice == 1)
            { 
                sDevName = this.GetPageStringResource("Device1_Text");
            }
            string resF = this.GetPageStringResource("WaitScreenMsg_CreatingExport") + " {0} ({1}%)";
            await TackMainWindow.ChangeWaitScreenMessage(string.Format(resF, sDevName, percentLoaded), 0);//Create ExportFile 0%

            await Task.Delay(1);
        }

        #endregion Reporting Data 
    }
}

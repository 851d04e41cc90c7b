/*
 * Handles the tare toggle and several display switches of the measurement page, and keeps the mass
 * point trails trimmed. SetShowTaraAsync is the entry point for a tare change. It writes
 * m_bShowTara, swaps in the matching maximum for the gait profile, refreshes play-mode views and
 * analyse data, and then assigns ShowTara. That setter restyles the button, raises the bound
 * property notifications and recomputes statistics. SwitchTaraButton_Click then forwards the new
 * overall statistics to the comparison proxy. Two mass point helpers share
 * AsyncLockMasspointHandling and keep a timestamp list and a point list in step, trimming them by
 * count or by age. Further handlers cycle the sensor interpolation variant, toggle sensor
 * positions, and subscribe hardware events before opening a debugger window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using MeasuringComponents;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX;
using MasterDataComponents;
using Helpers;
using Helpers.Extensions;
using System.Windows.Controls;
using VisuPress.Logging;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Colors = System.Windows.Media.Colors;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase
    {


        /// <summary>
        /// if tara is changing, have to change the referential data also
        /// </summary>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public async Task SetShowTaraAsync(bool newValue)
        {
            // Only a real change of the value runs the maximum swap and the play-mode refresh. The
            // final ShowTara assignment runs on every call.
            if (m_bShowTara != newValue)
            {
                m_bShowTara = newValue;
                //set taredMax on true - MaxTaredValueGaitprofile
                if (m_bShowTara)
                {
                    // Each branch writes only its own maximum property: enabling tare applies the
                    // tared maximum, disabling it applies the untared one.
                    MaxTaredValueGaitProfile = m_MaxTaredValueGaitProfile;
                }
                //set taredMax on false - MaxValueGaitprofile
                else
                {
                    MaxValueGaitProfile = m_MaxValueGaitProfile;
                }
                //Update viewdata only if we are currently in play mode  
                if (IsPlayModeRunning)
                {
                    //Remove massPoints first
                    if (ShowMasspointsOnVisualizer)
                        ClearVisCtrlsMassPoints();

                    // The gait profile preview is rebuilt with the current chart item size, so it
                    // uses the maximum chosen just above.
                    SetGaitProfilePreview(m_ChartItemsSize);

                    //Need to get latest analyse data  too
                    if (IsAnalyseComputedFrameShown)
                    {
                        Button visCmdAnalyseToolbarButton = null;
                        // The active analyse toolbar button is the first entry whose dictionary
                        // value is true. If no entry is true, no analyse refresh happens.
                        foreach (var keyValuePair in m_AnalyseToolBarButtons)
                        {
                            if (keyValuePair.Value == true)
                            {
                                visCmdAnalyseToolbarButton = keyValuePair.Key;
                                break;
                            }
                        }

                        if (visCmdAnalyseToolbarButton != null)
                        {
                            //!Note: prevent the infinity recursive loop of ToggleButton_Checked(..) and ToggleButton_Unchecked(..), consider the following:
                            //1) switch to "Aktuell Zoom" or "Statistik" and switch tara -> ToggleButton_Checked() event is fired of button VisualizationCommandBar.VisCmdAnalyseShowCurrentComputationFrame! 
                            visCmdAnalyseToolbarButton.Tag = "called by tara change";
                            // The Tag is set before the call, so the marker is already in place
                            // when the toggle events fire during it.
                            await DoAnalyseToolbarButtonPressed(visCmdAnalyseToolbarButton);
                        }
                    }
                    //or do this
                    else
                    {
                        // Without an analyse frame the scale is recomputed instead, and live COP
                        // mass points and the blended-in COP diagram are cleared.
                        await ScaleChanged(true);
                        if (ShowLiveCop)
                            ClearCopCtrlsMassPoints();
                        if (BlendInCOPDiagram)
                            BlendInCOPDiagram = false;
                    }
                }
            }
            // This always goes through the setter, even when the value did not change. So button
            // styling, notifications and both statistic refreshes happen on every call.
            ShowTara = newValue;
        }

        /// <summary>
        /// toggling the tara boolean and update the tara button - references are by property this.StatisticData !
        /// </summary>
        /// <param name="value"></param>
        public bool ShowTara
        {
            get { return m_bShowTara; }
            set
            {
                // The field is written without comparing it to the old value. Every assignment
                // restyles the button, raises all five notifications and refreshes both
                // statistics.
                m_bShowTara = value;
                ToggleSwitchTaraButton();
                NotifyPropertyChanged();
                NotifyPropertyChanged("SwitchTaraButtonIcon");
                NotifyPropertyChanged("SwitchTaraButtonLabel_Text");
                NotifyPropertyChanged("SwitchTaraButtonToolTip_Text");
                NotifyPropertyChanged("IsTaraSet");

                // The statistics are recomputed after m_bShowTara holds the new value. The overall
                // values that the click handler sends afterwards depend on this refresh.
                RefreshOverallStatistic();
                RefreshCurrentStatistic();
            }
        }

        /// <summary>
        /// toggle the button 
        /// </summary>
        private void ToggleSwitchTaraButton()
        {
            // The restyle is queued at DataBind priority and not awaited. It reads ShowTara when
            // it runs, so it shows the value current at that moment.
            Dispatcher.InvokeAsync(delegate
            {
                if (ShowTara)
                {
                    this.SwitchTaraButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                    this.SwitchTaraButton.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    this.SwitchTaraButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                    // The pressed state uses the down brushes from the resources; the released
                    // state keeps the up foreground and clears the background to transparent.
                    this.SwitchTaraButton.Background = new SolidColorBrush(Colors.Transparent);
                }
            }, DispatcherPriority.DataBind);
        }

        public System.Windows.Media.ImageSource SwitchTaraButtonIcon
        {
            get
            {
                if (ShowTara)
                {
                    // The icon image is picked from the assembly resources by ShowTara alone; it
                    // does not depend on IsTaraSet.
                    return ImageUtil.GetImageSourceFromResource("kalibrierung2.png", this.AssemblyName);
                }
                else
                {
                    return ImageUtil.GetImageSourceFromResource("kalibrierung.png", this.AssemblyName);
                }
            }
        }

        /// <summary>
        /// returns state if tara calbiration is applied
        /// </summary>
        public bool IsTaraSet
        {
            get
            {
                // Live, record and starting-live modes count as tared only with
                // IsCalibrated; play and starting-play modes count only with
                // WasCalibrated. Any other mix returns false.
                if (((IsLiveModeRunning || IsRecordModeRunning || StartingLiveMode) && CurrentCalibrationFlag == CalibrationFlag.IsCalibrated) ||
                    ((IsPlayModeRunning || StartingPlayMode) && CurrentCalibrationFlag == CalibrationFlag.WasCalibrated)
                    )
                {
                    return true;
                }
                return false;
            }
        }

        public string SwitchTaraButtonLabel_Text
        {
            get
            {
                if (ShowTara)
                {
                    return Properties.PlantaPressMeasurementPage.SwitchTaraButton_Label_Tara;
                }
                else
                {
                    return Properties.PlantaPressMeasurementPage.SwitchTaraButton_Label_NoTara;
                }
            }
        }

        public string SwitchTaraButtonToolTip_Text
        {
            get
            {
                // The tooltip takes the opposite resource from the label: with ShowTara true it
                // returns the NoTara content, which matches the state a click switches to.
                if (ShowTara)
                {
                    return Properties.PlantaPressMeasurementPage.SwitchTaraButtonToolTip_Content_NoTara;
                }
                else
                {
                    return Properties.PlantaPressMeasurementPage.SwitchTaraButtonToolTip_Content_Tara;
                }
            }
        }

        /// <summary>
        /// There are two entry paths. A real click (sender not null) inverts ShowTara. An external
        /// call passes a null sender and carries the wanted state in e.Handled. Only the click path
        /// tells the comparison proxy which button was pressed.
        /// </summary>
        private async void SwitchTaraButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (ShowTara)
                    await SetShowTaraAsync(false);
                else
                    await SetShowTaraAsync(true);

                //Notify overal tara data
                if (CurrentDataRecord != null)
                {
                    // Index 0 carries the left-side values and index 1 the right-side values. The
                    // cm² area is multiplied by 100 and the frame count is cast to ulong. The
                    // values are sent only after SetShowTaraAsync, so they already reflect the new
                    // tare state.
                    await VisuPressApp.ProxySend_NotifyNewOverallStatisticData(
                        0,
                        LeftOverallMaxPressure,
                        LeftOverallMinPressure,
                        LeftOverallAvgPressure,
                        LeftOverallTtlFrontPressurePercent,
                        LeftOverallTtlBackPressurePercent,
                        LeftOverallAvgPressureArea,
                        LeftOverallAvgPressureAreaCM2 * 100,
                        (ulong)CurrentDataRecord.FrameCount);

                    await VisuPressApp.ProxySend_NotifyNewOverallStatisticData(
                        1,
                        RightOverallMaxPressure,
                        RightOverallMinPressure,
                        RightOverallAvgPressure,
                        RightOverallTtlFrontPressurePercent,
                        RightOverallTtlBackPressurePercent,
                        RightOverallAvgPressureArea,
                        RightOverallAvgPressureAreaCM2 * 100,
                        (ulong)CurrentDataRecord.FrameCount);
                }

                // The sender is cast to Button for its Name. This path is only reached with a
                // non-null sender.
                await VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision(((Button)(sender)).Name, ShowTara);

            }
            //!HINT: sender is null in case of external executed event -> ToggleTaraFunction()!
            //!-> the event args object in the command bar contains the "hidden command" command bar button information for the specific
            //!-> interface function of the UI ..!VisuPress.UIVisualization.MeasuringModeCtrl.ToggleTara()!!!!!! 
            else if ((sender == null) && (e != null))
            {
                // Handled is read here as the requested tare state, not as a routed event flag.
                // True switches tare on, false switches it off.
                bool bIsTaraUISWitched = e.Handled;

                //1) Toggle Tara UI switch
                await SetShowTaraAsync(bIsTaraUISWitched);

                //Notify overal tara data
                if (CurrentDataRecord != null)
                {
                    await VisuPressApp.ProxySend_NotifyNewOverallStatisticData(
                        0,
                        LeftOverallMaxPressure,
                        LeftOverallMinPressure,
                        LeftOverallAvgPressure,
                        LeftOverallTtlFrontPressurePercent,
                        LeftOverallTtlBackPressurePercent,
                        LeftOverallAvgPressureArea,
                        LeftOverallAvgPressureAreaCM2 * 100,
                        (ulong)CurrentDataRecord.FrameCount);

                    await VisuPressApp.ProxySend_NotifyNewOverallStatisticData(
                        1,
                        RightOverallMaxPressure,
                        RightOverallMinPressure,
                        RightOverallAvgPressure,
                        RightOverallTtlFrontPressurePercent,
                        RightOverallTtlBackPressurePercent,
                        RightOverallAvgPressureArea,
                        RightOverallAvgPressureAreaCM2 * 100,
                        (ulong)CurrentDataRecord.FrameCount);
                }
            }
        }

        private void VisualizationCommandBarButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Button)(sender)).Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }

        /// <summary>
        /// On leaving, each of the four toggle buttons gets the down background if its feature is
        /// active, otherwise a transparent one. Any other sender keeps the mouse-over background
        /// set on enter.
        /// </summary>
        private void VisualizationCommandBarButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender == this.MasspointsButton)
            {
                if (ShowMasspointsOnVisualizer)
                {
                    ((Button)(sender)).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    ((Button)(sender)).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
            else if (sender == this.LiveCopButton)
            {
                if (ShowLiveCop)
                {
                    ((Button)(sender)).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    ((Button)(sender)).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
            else if (sender == this.SwitchTaraButton)
            {
                if (ShowTara)
                {
                    ((Button)(sender)).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    ((Button)(sender)).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
            else if (sender == this.SetReferenceMarkerModeButton)
            {
                if (IsSetFlagMode)
                {
                    ((Button)(sender)).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    ((Button)(sender)).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// keep the masspoints list limited by count.
        /// if the number of masspoints exceeds the threshold, the oldest one will be removed.
        /// </summary>
        /// <param name="lstTimestamps"></param>
        /// <param name="lstMasspoints"></param>
        /// <param name="currTimestamp"></param>
        /// <param name="currMassPoint"></param>
        /// <returns></returns>
        private List<Point2F> HandleMasspointsByCount(ref List<DateTime> lstTimestamps, List<Point2F> lstMasspoints, DateTime currTimestamp, Point2F currMassPoint, int thresholdShowMasspointCount)
        {
            // This keeps a rolling window of at most thresholdShowMasspointCount entries. Example
            // with threshold 3 and lists of 3: adding a fourth makes the count 4 > 3, so index 0
            // is removed and 3 remain. At most one entry is dropped per call, so a list already
            // longer than the threshold keeps its length.
            try
            {
                // The lock is shared with HandleMasspointsByTime, so the two lists are never
                // changed by both helpers at once.
                lock (AsyncLockMasspointHandling)
                {
                    //Do not add masspoint in case it has been added for this timestamp before and no new masspoint exists since then
                    if ((lstTimestamps.Count > 0) && (lstTimestamps.Last() == currTimestamp) && (lstMasspoints.Count > 0) && (lstMasspoints.Last() == currMassPoint))
                    {
                        // If the newest timestamp and point both equal the incoming pair, nothing
                        // is added. The same list instance is returned.
                        return lstMasspoints;
                    }

                    //Add new masspoint
                    lstTimestamps.Add(currTimestamp);
                    lstMasspoints.Add(currMassPoint);

                    // The trim is decided by the point list's count, and the timestamp list is
                    // trimmed alongside it so both stay the same length.
                    if (lstMasspoints.Count > thresholdShowMasspointCount)
                    {
                        if (lstTimestamps.Count > 0)
                        {
                            lstTimestamps.RemoveAt(0);
                        }
                        if (lstMasspoints.Count > 0)
                        {
                            lstMasspoints.RemoveAt(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("HandleMasspointsByTime(...) failed!", ex);
            }
            // Both lists are changed in place. The returned value is the same instance that was
            // passed as lstMasspoints, even after an exception.
            return lstMasspoints;
        }

        /// <summary>
        /// convert the count based masspoints list into time based.
        /// if number of masspoints is reached and masspoints time exceed the threshold, they will be removed.
        /// </summary>
        /// <param name="lstTimestamps"></param>
        /// <param name="lstMasspoints"></param>
        /// <param name="currTimestamp"></param>
        /// <param name="currMassPoint"></param>
        /// <returns></returns>
        private List<Point2F> HandleMasspointsByTime(ref List<DateTime> lstTimestamps, List<Point2F> lstMasspoints, DateTime currTimestamp, Point2F currMassPoint, int thresholdShowMasspointsTimesInMs)
        {
            // Unlike the count variant, this one trims by age. After adding the new pair, it drops
            // the oldest entries until the oldest is within thresholdShowMasspointsTimesInMs of
            // the new timestamp. If the new timestamp is earlier than the previous one, it resets
            // the lists to just the new pair.
            try
            {
                lock (AsyncLockMasspointHandling)
                {
                    //7.0 Log if not in sync in some cases
                    if (lstTimestamps.Count != lstMasspoints.Count)
                    {
                        // A count mismatch is only logged; processing continues with the lists as
                        // they are.
                        Logger.LogWarn("Listen sind asynchron! Timestamps: " + lstTimestamps.Count.ToString() + ", Masspoints: " + lstMasspoints.Count.ToString());
                    }

                    //9.0 Log error
                    if ((lstTimestamps.Count > 0) && (lstTimestamps.Last() == currTimestamp) && (lstMasspoints.Count > 0) && (lstMasspoints.Last() == currMassPoint))
                    {
                        // The duplicate case is logged as an error first, and the check that
                        // follows then returns without adding.
                        Logger.LogError("HandleMasspointsByTime(...): (lstTimestamps.Count > 0) && (lstTimestamps.Last() == currTimestamp) && (lstMasspoints.Count > 0) && (lstMasspoints.Last() == currMassPoint)!");
                    }

                    //10.0 Do not add masspoint in case it has been added for this timestamp before and no new masspoint exists since then in release mode - this case  must not occur, however, don't remove it at the moment!
                    if ((lstTimestamps.Count > 0) && (lstMasspoints.Count > 0) && (lstTimestamps.Last() == currTimestamp) && (lstMasspoints.Last() == currMassPoint))
                    {
                        return lstMasspoints;
                    }

                    //Add new masspoint
                    lstTimestamps.Add(currTimestamp);
                    lstMasspoints.Add(currMassPoint);

                    //6.0 Remove outdated masspoints?
                    int iCount = lstTimestamps.Count;
                    // After the add the count is at least 1, so this branch is always entered. The
                    // age trimming only runs when there are two or more entries.
                    if (iCount > 0)
                    {
                        //7.0 Handle asynchronized state / inverted time events -> reinitialize the lists in case of inverted currTimestamp to lastTimeStamp - execute only if count of lists is greater 1
                        if (iCount > 1)
                        {
                            // The new timestamp is compared with the entry added just before it. A
                            // jump backwards in time clears both lists and restarts them with the
                            // new pair alone.
                            if (currTimestamp < lstTimestamps[iCount - 2])
                            {
                                lstTimestamps.Clear();
                                lstMasspoints.Clear();
                                lstTimestamps.Add(currTimestamp);
                                lstMasspoints.Add(currMassPoint);
                            }
                            else
                            {
                                //Remove all outdated items
                                while (iCount > 1)
                                {
                                    // Example with a threshold of 500 ms and stamps 0, 300, 600 ms
                                    // plus a new 900 ms: 0 is removed (900 > 500), then 300 (600 >
                                    // 500), and 600 stays (300 ≤ 500). The Count > 1 test keeps
                                    // the newest entry even though iCount is not updated inside
                                    // the loop.
                                    if ((lstTimestamps.Count > 1) && (Math.Abs((currTimestamp - lstTimestamps[0]).TotalMilliseconds) > thresholdShowMasspointsTimesInMs))
                                    {
                                        if (lstTimestamps.Count >= 1)
                                        {
                                            lstTimestamps.RemoveAt(0);
                                        }
                                        if (lstMasspoints.Count >= 1)
                                        {
                                            lstMasspoints.RemoveAt(0);
                                        }
                                    }
                                    else
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("HandleMasspointsByTime(...) failed!", ex);
            }
            // The list returned is the same instance that was passed in, changed in place.
            return lstMasspoints;
        }


        public bool ShowInterpolationSwitch
        {
            get { return m_bShowInterpolationSwitch; }
            set
            {
                m_bShowInterpolationSwitch = value;
                NotifyPropertyChanged();
            }
        }

        public string InterpolationModeButtonLabel
        {
            get
            {
                return CurrentSensorInterpolationVariant.Stringified();
            }
        }

        private async void InterpolationModeButton_Click(object sender, RoutedEventArgs e)
        {
            //Toggle through the variants
            int iVal = (int)CurrentSensorInterpolationVariant;
            // The variant steps to the next integer value of the enum; after NearestNeighbour it
            // wraps back to Interpolated.
            if ((iVal + 1) <= (int)SensorInterpolationVariant.NearestNeighbour)
                iVal++;
            else
                iVal = (int)SensorInterpolationVariant.Interpolated;
            CurrentSensorInterpolationVariant = (SensorInterpolationVariant)iVal;

            // ForceReInit stays true only while ReInitVisualisation runs. The chosen variant is
            // written to the settings before the re-initialisation.
            ForceReInit = true;
            MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant = (int)CurrentSensorInterpolationVariant;
            await ReInitVisualisation();
            ForceReInit = false;

            // After a 200 ms pause on the thread pool, ScaleChanged(false) is run on the
            // dispatcher at Render priority and its task is awaited. Only then is the button label
            // notified.
            await Task.Run(async () =>
            {
                await Task.Delay(200);
                await Dispatcher.Invoke<Task>(async () =>
                    {
                        await ScaleChanged(false);
                    }, DispatcherPriority.Render);
            });
            NotifyPropertyChanged("InterpolationModeButtonLabel");
        }

        /// <summary>
        /// The value is exposed as a string for binding. Input that does not parse as Int32 is
        /// ignored, leaving the field unchanged and raising no notification.
        /// </summary>
        public string NSupport
        {
            get
            {
                return m_nSupport.ToString();
            }
            set
            {
                if (Int32.TryParse(value, out var h))
                {
                    m_nSupport = h;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool ShowSensorPositions
        {
            get
            {
                return m_bShowSensorPositions;
            }
            set
            {
                m_bShowSensorPositions = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// This handler toggles the sensor position display, not the NSupport value. It writes the
        /// button caption directly and then re-initialises and rescales in the same way as the
        /// interpolation handler.
        /// </summary>
        private async void SetNSupportButton_Click(object sender, RoutedEventArgs e)
        {
            ForceReInit = true;

            ShowSensorPositions = !m_bShowSensorPositions;
            if (ShowSensorPositions)
                ((Button)sender).Content = "POS an";
            else
                ((Button)sender).Content = "POS aus";

            await ReInitVisualisation();
            ForceReInit = false;

            await Task.Run(async () =>
            {
                await Task.Delay(200);
                await Dispatcher.Invoke<Task>(async () =>
                {
                    await ScaleChanged(false);
                }, DispatcherPriority.Render);
            });
        }

        /// <summary>
        /// Each unit first has its full event list read with filter All, and then that list is
        /// subscribed: the master and clients 1 and 2, in that order. An exception at any step
        /// skips the remaining subscriptions and the window creation, and is logged.
        /// </summary>
        private async void HardwareLoggingConsoleButton_Click(object sender, RoutedEventArgs e)
        {
            //Listen Events subscription
            try
            {
                //master events subscription            
                UInt16[] masterEventsToSubscribe = await CurrentConnectionManager.Connection.Master.GetEvents(FtdiCommunication.EGetEventsFilter.All);
                await CurrentConnectionManager.Connection.Master.SubscribeEvents(masterEventsToSubscribe);

                //clients events subscription
                //Clients[0].Eventsubscription
                UInt16[] clientEventsToSubsrciptionCliets1 = await CurrentConnectionManager.Connection.Clients.GetEvents(1, FtdiCommunication.EGetEventsFilter.All);
                await CurrentConnectionManager.Connection.Clients.SubscribeEvents(1, clientEventsToSubsrciptionCliets1);

                //Clients[1].Eventsubscription
                UInt16[] clientEventsToSubsrciptionCliets2 = await CurrentConnectionManager.Connection.Clients.GetEvents(2, FtdiCommunication.EGetEventsFilter.All);
                await CurrentConnectionManager.Connection.Clients.SubscribeEvents(2, clientEventsToSubsrciptionCliets2);


                // A new window is created only when none is stored or the stored one reports
                // IsActive as false. Otherwise the existing instance is kept.
                if (m_loggerWindow == null || !m_loggerWindow.IsActive)
                {
                    m_loggerWindow = new DebuggerWindow(this);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("HardwareLoggingConsoleButton_Click() failed!", ex);
            }
        }
    }
}

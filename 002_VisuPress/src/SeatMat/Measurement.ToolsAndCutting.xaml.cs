/*
 * Handles the seat-mat measurement page's visualization command bar (rotation, masspoint overlay,
 * tara switch, interpolation variant, sensor positions) and the cutting of a loaded record into a
 * child record. Commands change backing fields, announce them through NotifyPropertyChanged and
 * then redraw through ReInitVisualisation, ScaleChanged or the chart marker updates. Masspoint
 * trails are kept in parallel timestamp/point lists trimmed by count or by age under a shared
 * lock. Cutting keeps a start and an end frame with -1 meaning unset, rebuilds the marker
 * dictionaries whenever either changes, and needs both frames before a child record can be
 * extracted, saved to the database server or local disk, and the cut state reset.
 */
using Direct2D.Controls.Charts;
using Direct2D.Controls.PressureVisualization;
using MeasuringComponents;
using MeasuringComponents.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPress.Logging;
using VisuPressPlugins;
using Talmevio.AppConstructionKit;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System.Windows.Threading;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin
    {
        /// <summary>
        /// Turns visualizer 0 by a quarter turn. The angle is read from and written back to the
        /// VizViewSingleton visualizer, so that stored value drives the sequence, while VisCtrls[0]
        /// gets the drawn angle.
        /// </summary>
        private void RotateButton_Click(object sender, RoutedEventArgs e)
        {
            if (VisCtrls != null && VisCtrls[0] != null)
            {
                // Stored 0 gives 90, then 180, 270 and 360; 360 plus 90 is 450, which is above 360
                // and wraps to 90. An angle of 360 is kept as 360, not turned into 0.
                double currAngle = VizViewSingleton.GetVisualizer(0).RotationAngle + 90;
                if (currAngle > 360)
                {
                    currAngle = 90;
                }
                // currAngle is only 0 when the stored angle was -90. Setting 0.5 first and then 0,
                // with an invalidate and content update after each, makes the control go through a
                // real change before it settles on 0.
                if (currAngle == 0)
                {
                    VisCtrls[0].RotationAngle = 0.5f; // workaround for rotate layout glitch
                    VisCtrlsCanvas[0].InvalidateVisual();
                    VisCtrls[0].UpdateContent();
                    VisCtrls[0].RotationAngle = 0; // workaround for rotate layout glitch
                    VisCtrlsCanvas[0].InvalidateVisual();
                    VisCtrls[0].UpdateContent();
                }
                else
                {
                    VisCtrls[0].RotationAngle = (float)currAngle;
                }

                // The sensor title is rotated before the new angle is stored back in the singleton
                // visualizer.
                RotateSensorTitle();
                VizViewSingleton.GetVisualizer(0).RotationAngle = currAngle;
                _ = Dispatcher.InvokeAsync(async () =>
                  {
                  }, System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Toggles the masspoint overlay. A call with a null sender and non-null args acts as a
        /// command: e.Handled carries the value to set, and nothing is sent to the proxy on that
        /// path.
        /// </summary>
        private async void MasspointsButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (ShowMasspointsOnVisualizer)
                {
                    ShowMasspointsOnVisualizer = false;
                }
                else
                {
                    ShowMasspointsOnVisualizer = true;
                }

                // Passes the button name and the new state on, so the comparison view can mirror
                // the same command button.
                await VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision((sender as Button).Name, ShowMasspointsOnVisualizer);
            }
            else if (sender == null && e != null)
            {
                //Trigger command with no real sender
                ShowMasspointsOnVisualizer = e.Handled;
            }
        }

        /// <summary>
        /// Switches between tared and untared display. The refresh work inside only runs when the
        /// value really changes, but ShowTara is assigned at the end in every case, so button
        /// colours, bindings and statistics are refreshed even when the value was already set.
        /// </summary>
        public async Task SetShowTaraAsync(bool newValue)
        {
            // The field is set first so the chart and scale refreshes below already see the new
            // tara state.
            if (m_bShowTara != newValue)
            {
                m_bShowTara = newValue;

                // Only the maximum that belongs to the new mode is pushed to its property; the
                // other one is left as it was.
                if (m_bShowTara)
                {
                    MaxTaredValueGaitProfile = m_MaxTaredValueGaitProfile;
                }
                else
                {
                    MaxValueGaitProfile = m_MaxValueGaitProfile;
                }

                // In play mode the shown frame data has to be rebuilt: masspoints are cleared, the
                // gait profile preview is redrawn at m_ChartItemsSize, and then either the
                // analysis result or the scale is recomputed.
                if (IsPlayModeRunning)
                {
                    if (ShowMasspointsOnVisualizer)
                    {
                        ClearVisCtrlsMassPoints();
                    }

                    SetGaitProfilePreview(m_ChartItemsSize);
                    if (IsAnalyseComputedFrameShown)
                    {
                        // Picks the first toolbar button whose flag is true and runs its analysis
                        // again with the new tara state; if no flag is set, nothing is recomputed.
                        Button activeButton = null;
                        foreach (var button in m_AnalyseToolBarButtons)
                        {
                            if (button.Value)
                            {
                                activeButton = button.Key;
                                break;
                            }
                        }

                        if (activeButton != null)
                        {
                            await DoAnalyseToolbarButtonPressed(activeButton);
                        }
                    }
                    else
                    {
                        // Outside analysis view the scale is recomputed, the live COP masspoints
                        // are cleared and the COP diagram blend-in is switched off.
                        await ScaleChanged(true);

                        if (ShowLiveCop)
                        {
                            ClearCopCtrlsMassPoints();
                        }

                        if (BlendInCOPDiagram)
                        {
                            BlendInCOPDiagram = false;
                        }
                    }
                }
            }

            // Runs through the property setter so the button look, bound texts and statistics are
            // updated after every call.
            ShowTara = newValue;
        }

        /// <summary>
        /// Setting this stores the value without a change check, queues the button colour update,
        /// raises change notifications for all tara-dependent bindings and refreshes both overall
        /// and current statistics. It does not redraw charts; SetShowTaraAsync does that.
        /// </summary>
        public bool ShowTara
        {
            get
            {
                return m_bShowTara;
            }
            set
            {
                m_bShowTara = value;

                // Toggle buttons on visualization commandbar
                ToggleSwitchTaraButton();
                NotifyPropertyChanged("ShowTara");
                NotifyPropertyChanged("SwitchTaraButtonIcon");
                NotifyPropertyChanged("SwitchTaraButtonLabel_Text");
                NotifyPropertyChanged("SwitchTaraButtonToolTip_Text");
                NotifyPropertyChanged("IsTaraSet");

                // Refresh statistic values
                RefreshOverallStatistic();
                RefreshCurrentStatistic();
            }
        }

        /// <summary>
        /// Queued on the dispatcher at DataBind priority, so it reads ShowTara when it runs, not
        /// when it was queued, and can be called from any thread.
        /// </summary>
        private void ToggleSwitchTaraButton()
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (ShowTara)
                {
                    SwitchTaraButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                    SwitchTaraButton.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    SwitchTaraButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                    SwitchTaraButton.Background = new SolidColorBrush(Colors.Transparent);
                }
            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Picks the image resource for the tara button from the current ShowTara value; callers
        /// get a fresh lookup on each notification.
        /// </summary>
        public ImageSource SwitchTaraButtonIcon
        {
            get
            {
                if (ShowTara)
                {
                    return Helpers.ImageUtil.GetImageSourceFromResource("kalibrierung2.png", AssemblyName);
                }
                else
                {
                    return Helpers.ImageUtil.GetImageSourceFromResource("kalibrierung.png", AssemblyName);
                }
            }
        }

        public bool IsTaraSet
        {
            get
            {
                // True in live, record or live-starting mode only when the sensor IsCalibrated.
                // In play mode or play-starting mode it is true only when the record
                // WasCalibrated. The && binds tighter than ||, which groups the live and play
                // halves.
                return ((IsLiveModeRunning || IsRecordModeRunning || StartingLiveMode)
                    && CurrentCalibrationFlag == CalibrationFlag.IsCalibrated
                    || ((IsPlayModeRunning || StartingPlayMode)
                    && CurrentCalibrationFlag == CalibrationFlag.WasCalibrated));
            }
        }

        public string SwitchTaraButtonLabel_Text
        {
            get
            {
                if (ShowTara)
                {
                    return Properties.SeatMatMeasurementPage.SwitchTaraButton_Label_Tara;
                }
                else
                {
                    return Properties.SeatMatMeasurementPage.SwitchTaraButton_Label_NoTara;
                }
            }
        }

        /// <summary>
        /// The tooltip takes the resource of the opposite state to the label: with tara shown it
        /// uses the NoTara content, and the reverse.
        /// </summary>
        public string SwitchTaraButtonToolTip_Text
        {
            get
            {
                if (ShowTara)
                {
                    return Properties.SeatMatMeasurementPage.SwitchTaraButtonToolTip_Content_NoTara;
                }
                else
                {
                    return Properties.SeatMatMeasurementPage.SwitchTaraButtonToolTip_Content_Tara;
                }
            }
        }

        /// <summary>
        /// Flips tara with a real sender; a null sender with args sets tara to e.Handled instead.
        /// In both cases the device 0 overall statistics are sent again when a record is loaded.
        /// </summary>
        private async void SwitchTaraButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (ShowTara)
                {
                    await SetShowTaraAsync(false);
                }
                else
                {
                    await SetShowTaraAsync(true);
                }

                if (CurrentDataRecord != null)
                {
                    // Sends device 0 overall max, min and average pressure, two zero values, the
                    // average area, the area in cm² multiplied by 100 and the record's frame count
                    // cast to ulong.
                    await VisuPressApp.ProxySend_NotifyNewOverallStatisticData(0,
                        Device0OverallMaxPressure,
                        Device0OverallMinPressure,
                        Device0OverallAvgPressure,
                        0,
                        0,
                        Device0OverallAvgPressureArea, Device0OverallAvgPressureAreaCM2 * 100,
                        (ulong)CurrentDataRecord.FrameCount);
                }

                // Only the real-sender path forwards the button name and new state to the
                // comparison view.
                await VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision((sender as Button).Name, ShowTara);
            }
            else if (sender == null && e != null)
            {
                //Trigger command with no real sender
                await SetShowTaraAsync(e.Handled);
                // On the command path the value came from e.Handled; the statistics are sent
                // again, but no comparison notification follows.
                if (CurrentDataRecord != null)
                {
                    await VisuPressApp.ProxySend_NotifyNewOverallStatisticData(0,
                        Device0OverallMaxPressure,
                        Device0OverallMinPressure,
                        Device0OverallAvgPressure,
                        0,
                        0,
                        Device0OverallAvgPressureArea, Device0OverallAvgPressureAreaCM2 * 100,
                        (ulong)CurrentDataRecord.FrameCount);
                }
            }
        }

        /// <summary>
        /// Gives every command bar button except RotateButton the hover background. The leave
        /// handler below restores it from each button's state.
        /// </summary>
        private void VisualizationCommandBarButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == RotateButton)
            {
                return;
            }

            (sender as Button).Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }

        /// <summary>
        /// Restores the background from the toggle state: the pressed background while masspoints,
        /// tara or flag mode is active, transparent otherwise. RotateButton is left untouched, and
        /// buttons not listed here keep whatever background they have.
        /// </summary>
        private void VisualizationCommandBarButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender == MasspointsButton)
            {
                if (ShowMasspointsOnVisualizer)
                {
                    (sender as Button).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    (sender as Button).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
            else if (sender == RotateButton)
            {
            }
            else if (sender == SwitchTaraButton)
            {
                if (ShowTara)
                {
                    (sender as Button).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    (sender as Button).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
            else if (sender == SetReferenceMarkerModeButton)
            {
                if (IsSetFlagMode)
                {
                    (sender as Button).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    (sender as Button).Background = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Appends a masspoint and its timestamp to parallel lists that must stay index-aligned,
        /// and keeps at most thresholdShowMasspointCount entries. It takes the same lock as
        /// HandleMasspointsByTime, so both can be used on one pair of lists from several threads.
        /// The caller's point list is changed in place and also returned.
        /// </summary>
        private List<Point2F> HandleMasspointsByCount(ref List<DateTime> lstTimestamps, List<Point2F> lstMasspoints, DateTime currTimestamp, Point2F currMassPoint, int thresholdShowMasspointCount)
        {
            try
            {
                lock (AsyncLockMasspointHandling)
                {
                    // A call that repeats both the last timestamp and the last point is ignored,
                    // so the same frame delivered twice does not add a duplicate.
                    if (lstTimestamps.Count > 0
                        && lstTimestamps.Last() == currTimestamp
                        && lstMasspoints.Count > 0
                        && lstMasspoints.Last() == currMassPoint)
                    {
                        return lstMasspoints;
                    }

                    // Add new points
                    lstTimestamps.Add(currTimestamp);
                    lstMasspoints.Add(currMassPoint);

                    // Clean up the list. We don't want to store masspoints indefinitely.
                    if (lstMasspoints.Count > thresholdShowMasspointCount)
                    {
                        // Only one entry is dropped per call, which is enough because each call
                        // adds one. With threshold 3 the fourth add gives 4 > 3 and the oldest
                        // entry goes, leaving 3. With threshold 0 the single new point is removed
                        // at once and the list stays empty.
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
            return lstMasspoints;
        }

        /// <summary>
        /// Appends a masspoint and its timestamp, then keeps only points no older than
        /// thresholdShowMasspointsTimesInMs compared with the newest timestamp. Exceptions are
        /// logged and the lists are returned as they are at that point.
        /// </summary>
        private List<Point2F> HandleMasspointsByTime(ref List<DateTime> lstTimestamps, List<Point2F> lstMasspoints, DateTime currTimestamp, Point2F currMassPoint, int thresholdShowMasspointsTimesInMs)
        {
            try
            {
                lock (AsyncLockMasspointHandling)
                {

                    if (lstTimestamps.Count > 0
                        && lstTimestamps.Last() == currTimestamp
                        && lstMasspoints.Count > 0
                        && lstMasspoints.Last() == currMassPoint)
                    {
                        return lstMasspoints;
                    }

                    // Add new points
                    lstTimestamps.Add(currTimestamp);
                    lstMasspoints.Add(currMassPoint);

                    // Clean up the rendering list depending on time difference of first and last item. We want to store masspoints from last x milliseconds only.
                    var zsz = lstTimestamps.Count;
                    if (zsz > 0)
                    {
                        // A timestamp earlier than the previous one, for example after playback
                        // jumps back, makes the old trail meaningless, so both lists restart with
                        // only the new point.
                        if (zsz > 1
                            && currTimestamp < lstTimestamps[zsz - 2])
                        {
                            // New masspoints are older than last ones
                            lstTimestamps.Clear();
                            lstMasspoints.Clear();

                            lstTimestamps.Add(currTimestamp);
                            lstMasspoints.Add(currMassPoint);
                        }
                        else
                        {
                            bool cleanupDone = (zsz <= 1); // no cleanup needed if list contains 1 or less items
                            // The loop always keeps at least the newest entry, even when the
                            // threshold is 0 or negative.
                            while (!cleanupDone)
                            {
                                if (lstTimestamps.Count <= 1)
                                {
                                    break;
                                }

                                // With threshold 500 and timestamps at 0, 200, 600 and 900 ms
                                // (current 900): 900 > 500 removes 0, 700 > 500 removes 200, and
                                // 300 ≤ 500 stops, leaving 600 and 900.
                                if (Math.Abs((currTimestamp - lstTimestamps[0]).TotalMilliseconds) > thresholdShowMasspointsTimesInMs)
                                {
                                    // time difference of first and last item is greater than threshold. Remove first item.
                                    if (lstTimestamps.Count > 0)
                                    {
                                        lstTimestamps.RemoveAt(0);
                                    }
                                    if (lstMasspoints.Count > 0)
                                    {
                                        lstMasspoints.RemoveAt(0);
                                    }
                                }
                                else
                                {
                                    // cleanup done
                                    cleanupDone = true;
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
            return lstMasspoints;
        }

        public bool ShowInterpolationSwitch
        {
            get { return m_bShowInterpolationSwitch; }
            set
            {
                m_bShowInterpolationSwitch = value;
                NotifyPropertyChanged("ShowInterpolationSwitch");
            }
        }

        public string InterpolationModeButtonLabel
        {
            get
            {
                return CurrentSensorInterpolationVariant.Stringified();
            }
        }

        /// <summary>
        /// Steps the interpolation variant by its integer value and stores it in the
        /// MeasuringComponents settings, then rebuilds the visualization with ForceReInit on.
        /// </summary>
        private async void InterpolationModeButton_Click(object sender, RoutedEventArgs e)
        {
            int switchTo = (int)CurrentSensorInterpolationVariant;
            // 0 goes to 1, 1 to 2, 2 to 3, and 3 would be 4 > 3 so it goes back to 2. Once the
            // value reaches 2, the button switches only between 2 and 3.
            if ((switchTo + 1) > 3)
            {
                switchTo = 2;
            }
            else
            {
                switchTo = switchTo + 1;
            }

            CurrentSensorInterpolationVariant = (MeasuringComponents.SensorInterpolationVariant)switchTo;
            // ForceReInit is held true only for the ReInitVisualisation call and reset right after
            // it.
            ForceReInit = true;
            MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant = (int)CurrentSensorInterpolationVariant;

            await ReInitVisualisation();
            ForceReInit = false;

            // After a 200 ms wait on a worker thread, ScaleChanged runs on the dispatcher at
            // Render priority. Dispatcher.Invoke returns the Task of the async lambda, and that
            // Task is awaited.
            await Task.Run(async () =>
            {
                await Task.Delay(200);
                await Dispatcher.Invoke(async () =>
                {
                    await ScaleChanged(false);
                }, DispatcherPriority.Render);
            });

            NotifyPropertyChanged("InterpolationModeButtonLabel");
        }

        /// <summary>
        /// Exposes m_nSupport as text for binding. Input that does not parse as an int is dropped:
        /// the field keeps its old value and no notification is raised.
        /// </summary>
        public string NSupport
        {
            get
            {
                return m_nSupport.ToString();
            }
            set
            {
                int nParseResult = m_nSupport;
                if (int.TryParse(value, out nParseResult))
                {
                    m_nSupport = nParseResult;
                    NotifyPropertyChanged("NSupport");
                }
            }
        }

        public bool ShowSensorPositions
        {
            get { return m_bShowSensorPositions; }
            set
            {
                m_bShowSensorPositions = value;
                NotifyPropertyChanged("ShowSensorPositions");
            }
        }

        /// <summary>
        /// Toggles the sensor position overlay, sets the sender's text to match, then reinitialises
        /// and rescales the visualization the same way the interpolation button does. The sender
        /// must be a Button.
        /// </summary>
        private async void SetNSupportButton_Click(object sender, RoutedEventArgs e)
        {
            ForceReInit = true;
            ShowSensorPositions = !m_bShowSensorPositions;

            if (ShowSensorPositions)
            {
                (sender as Button).Content = "POS an";
            }
            else
            {
                (sender as Button).Content = "POS aus";
            }

            await ReInitVisualisation();
            ForceReInit = false;

            await Task.Run(async () =>
            {
                await Task.Delay(200);
                await Dispatcher.Invoke(async () =>
                {
                    await ScaleChanged(false);
                }, DispatcherPriority.Render);
            });
        }

        private void ClearCuttingMarkerDictionary()
        {
            m_dictCuttingChartMarkers.Clear();
            m_dictCuttingPreviewChartMarkers.Clear();
        }

        private void ClearCuttingMarkerAreasDictionary()
        {
            m_dictCuttingChartMarkerAreas.Clear();
            m_dictCuttingPreviewChartMarkerAreas.Clear();
        }

        /// <summary>
        /// Clears all four cutting dictionaries, then sets both frames to -1 through the setters,
        /// which rebuild markers and raise notifications, and finally pushes the empty marker sets
        /// to the charts.
        /// </summary>
        private void ResetCutting()
        {
            ClearCuttingMarkerDictionary();
            ClearCuttingMarkerAreasDictionary();
            CuttingStartFrame = -1;
            CuttingEndFrame = -1;
            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();

            NotifyPropertyChanged("CmdBarCuttingPanelVisibility");
        }

        /// <summary>
        /// Rebuilds the cutting markers from the two frame fields: key C0 is the start, C1 the end
        /// and C0-C1 the area between them. Each marker goes into two dictionaries, with font size
        /// 16 for the main chart and 10 for the preview chart. The general chart marker updates run
        /// at the end, so changes show at once.
        /// </summary>
        private void UpdateCuttingMarkers()
        {
            // A negative start frame means unset. The start marker and any area are removed then,
            // because an area needs both ends.
            if (m_nCuttingStartFrame >= 0)
            {
                var marker = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDDA",
                    ToolTip = Properties.SeatMatMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };

                m_dictCuttingChartMarkers["C0"] = marker;

                var previewMarker = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDDA",
                    ToolTip = Properties.SeatMatMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };

                m_dictCuttingPreviewChartMarkers["C0"] = previewMarker;
            }
            else
            {
                if (m_dictCuttingChartMarkers.ContainsKey("C0"))
                {
                    m_dictCuttingChartMarkers.Remove("C0");
                }

                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C0"))
                {
                    m_dictCuttingPreviewChartMarkers.Remove("C0");
                }

                // Remove marker area, if available
                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }
                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }

            if (m_nCuttingEndFrame >= 0)
            {
                var marker = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDD9",
                    ToolTip = Properties.SeatMatMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };

                m_dictCuttingChartMarkers["C1"] = marker;

                var previewMarker = new MarkerPoint()
                {
                    DoRender = true,
                    Label = "\uEDD9",
                    ToolTip = Properties.SeatMatMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };

                m_dictCuttingPreviewChartMarkers["C1"] = previewMarker;

                // Show marker area, if available
                if (CanCut)
                {
                    // The area is only built in the end-frame branch, after the start branch, and
                    // only when both frames are set. One MarkerArea object is shared by the main
                    // and preview dictionaries.
                    var markerArea = new MarkerArea()
                    {
                        DoRender = true,
                        Label = Properties.PlantaPressMeasurementPage.ChartCuttingAreaLabel,
                        ToolTip = Properties.PlantaPressMeasurementPage.ChartCuttingAreaTooltip,
                        StartIndex = m_nCuttingStartFrame,
                        EndIndex = m_nCuttingEndFrame,
                        Color = ((SolidColorBrush)FindResource("GaitProfileChart.CuttingAreaColor")).Color,
                        FontFamily = "Arial",
                        FontSize = 16
                    };

                    m_dictCuttingChartMarkerAreas["C0-C1"] = markerArea;
                    m_dictCuttingPreviewChartMarkerAreas["C0-C1"] = markerArea;
                }
            }
            else
            {
                if (m_dictCuttingChartMarkers.ContainsKey("C1"))
                {
                    m_dictCuttingChartMarkers.Remove("C1");
                }

                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C1"))
                {
                    m_dictCuttingPreviewChartMarkers.Remove("C1");
                }

                // Remove marker area, if available
                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }
                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }

            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();
        }

        /// <summary>
        /// True only when neither frame is -1. The frames themselves are kept in order by the
        /// marker click handlers.
        /// </summary>
        public bool CanCut
        {
            get
            {
                return IsCuttingStartFrameSet && IsCuttingEndFrameSet;
            }
        }

        public bool IsCuttingStartFrameSet
        {
            get
            {
                return CuttingStartFrame != -1;
            }
        }

        public bool IsCuttingEndFrameSet
        {
            get
            {
                return CuttingEndFrame != -1;
            }
        }

        public string CuttingButton_StartMarkerStatusSymbol
        {
            get
            {
                if (IsCuttingStartFrameSet)
                {
                    return "\uE77A";
                }
                else
                {
                    return "\uE840";
                }
            }
        }

        public string CuttingButton_EndMarkerStatusSymbol
        {
            get
            {
                if (IsCuttingEndFrameSet)
                {
                    return "\uE77A";
                }
                else
                {
                    return "\uE840";
                }
            }
        }

        /// <summary>
        /// The field is assigned before UpdateCuttingMarkers because the marker code and CanCut
        /// read the new value.
        /// </summary>
        public int CuttingStartFrame
        {
            get { return m_nCuttingStartFrame; }
            set
            {
                m_nCuttingStartFrame = value;
                UpdateCuttingMarkers();
                NotifyPropertyChanged("CuttingStartFrame");
                NotifyPropertyChanged("CuttingButton_StartMarkerStatusSymbol");
                NotifyPropertyChanged("CanCut");
            }
        }

        public int CuttingEndFrame
        {
            get { return m_nCuttingEndFrame; }
            set
            {
                m_nCuttingEndFrame = value;
                UpdateCuttingMarkers();
                NotifyPropertyChanged("CuttingEndFrame");
                NotifyPropertyChanged("CuttingButton_EndMarkerStatusSymbol");
                NotifyPropertyChanged("CanCut");
            }
        }

        /// <summary>
        /// Works as a toggle: a set start marker is cleared, otherwise the current frame becomes
        /// the start.
        /// </summary>
        private void CuttingButton_SetStartMarker_Click(object sender, RoutedEventArgs e)
        {
            if (IsCuttingStartFrameSet)
            {
                CuttingStartFrame = -1;
                return;
            }

            CuttingStartFrame = CurrentFrame;

            // If the new start is after the end, the two are swapped. With the end at 40 and the
            // current frame at 70, start becomes 70, then start = 40 and end = 70. Each assignment
            // rebuilds the markers, and in between both frames are 40.
            if (CuttingEndFrame >= 0 && CuttingStartFrame > CuttingEndFrame)
            {
                int nTmpII = CuttingStartFrame;
                CuttingStartFrame = CuttingEndFrame;
                CuttingEndFrame = nTmpII;
            }
        }

        /// <summary>
        /// Mirror of the start handler: clears a set end marker, or sets it to the current frame.
        /// </summary>
        private void CuttingButton_SetEndMarker_Click(object sender, RoutedEventArgs e)
        {
            if (IsCuttingEndFrameSet)
            {
                CuttingEndFrame = -1;
                return;
            }

            CuttingEndFrame = CurrentFrame;

            // With the start at 50 and the current frame at 20, end becomes 20, then start = 20
            // and end = 50, so start ≤ end after every click.
            if (CuttingStartFrame >= 0 && CuttingStartFrame > CuttingEndFrame)
            {
                int nTmpII = CuttingStartFrame;
                CuttingStartFrame = CuttingEndFrame;
                CuttingEndFrame = nTmpII;
            }
        }

        /// <summary>
        /// Progress callback for the child record extraction; it writes the percentage into the
        /// wait screen text.
        /// </summary>
        public async Task ShowCreateChildRecordDataPercent(int percentLoaded)
        {
            await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), percentLoaded));
        }

        /// <summary>
        /// Only runs when both cut frames are set. It extracts frames CuttingStartFrame to
        /// CuttingEndFrame from the current record into a new child record, saves it and then asks
        /// whether to open it.
        /// </summary>
        private async void CuttingButton_CreateNewChild_Click(object sender, RoutedEventArgs e)
        {
            bool bRes = false;
            if (CanCut)
            {
                try
                {
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), 0));


                    // The wait screen starts at 0 % and is updated through
                    // ShowCreateChildRecordDataPercent while the frames are extracted.
                    SeatMatDataRecord childRecordData = await MatrixSensorDataRecordBase.ExtractChildRecordData<SeatMatDataRecord>(CurrentDataRecord, CuttingStartFrame, CuttingEndFrame, ShowCreateChildRecordDataPercent);

                    if (childRecordData != null)
                    {
                        // Overwrite description
                        if (childRecordData.RecordDescription == null || childRecordData.RecordDescription == "")
                        {
                            childRecordData.RecordDescription = childRecordData.GetRecordInfoString();
                        }

                        // Save extracted data set.
                        bRes = await SaveChildRecordDataAsync(childRecordData);
                    }

                    // The cut markers are cleared whether the extraction or the save succeeded, as
                    // long as no exception was thrown before this point.
                    ResetCutting();

                    if (bRes)
                    {
                        // The question is skipped when the user chose not to see it again; the
                        // record list and remarks are still refreshed.
                        if (!Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord)
                        {
                            MessageDialogEx SwitchToNewChildRecordDialog = new MessageDialogEx(GetPageStringResource("SwitchToNewChildRecordDialogText"), GetPageStringResource("SwitchToNewChildRecordDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, GetPageStringResource("DontShowAgain_SwitchToNewChildRecordText"), false);

                            var msgBxRes = await SwitchToNewChildRecordDialog.ShowAsync();

                            // Refresh record list
                            await InitRecordList();

                            // The record list is refreshed before loading, so the new child can be
                            // selected there. A child with an empty LastSavedAsPath is not loaded.
                            if (msgBxRes == MessageBoxResult.Yes)
                            {
                                // Load newly created record and select it in record list
                                if (childRecordData.LastSavedAsPath != "")
                                {
                                    bRes = await LoadRecordFileAsync(childRecordData.LastSavedAsPath);

                                    Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord = false;
                                }
                            }
                            else
                            {
                                // The don't-show-again choice is only stored when the user answers
                                // No; answering Yes always resets it to false.
                                Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord = SwitchToNewChildRecordDialog.CheckboxChecked;
                                LoadRemarkListFromCurrentDataRecord();
                            }
                        }
                        else
                        {
                            // Refresh record list
                            await InitRecordList();
                            // Reload remark list
                            LoadRemarkListFromCurrentDataRecord();
                        }
                    }
                }
                catch (Exception _ex)
                {
                    await Logger.LogExceptionAsync("CuttingButton_CreateNewChild_Click(...) failed!", _ex);
                }
                finally
                {
                    // The wait screen is hidden on success, on failure and after a logged
                    // exception.
                    HideWaitScreen();
                }
            }
        }

        /// <summary>
        /// Returns false with no master data or no child record, and also in database mode when no
        /// server was found. Otherwise the result of SaveRecordFileAsync is returned.
        /// </summary>
        private async Task<bool> SaveChildRecordDataAsync(SeatMatDataRecord childRecordData)
        {
            bool bRes = false;
            if (CurrentMasterData == null)
            {
                return false;
            }
            if (childRecordData == null)
            {
                return false;
            }

            if (VisuPressApp.UseDataBaseServer)
            {
                if (VisuPressApp.IsDataBaseServerFound)
                {
                    // In database mode the record is stored under a key built from account number,
                    // parent record id and child record id, joined with slashes.
                    string currentMasterDataId = CurrentMasterData.AccountNumber;
                    string parentRecordDataId = childRecordData.ParentRecordId;
                    string childRecordDataId = childRecordData.RecordId;

                    // Save seat mat record to database server
                    bRes = await SaveRecordFileAsync(childRecordData, currentMasterDataId + @"/" + parentRecordDataId + @"/" + childRecordDataId, true);
                }
            }
            else
            {
                // In local mode the file name comes from the child's original timestamp converted
                // to local time.
                string nFile = MeasuringComponents.RecordInfo.CreateRecordFilename(childRecordData.OriginalTimeStamp.Value.AsLocalTime());

                // Save seat mat record to local filesystem
                bRes = await SaveRecordFileAsync(childRecordData, nFile, false);
            }

            return bRes;
        }

        /// <summary>
        /// Cutting is hidden for a child record and while comparison mode is running or starting.
        /// It is visible in all other cases, including when no record is loaded.
        /// </summary>
        public Visibility CmdBarCuttingPanelVisibility
        {
            get
            {
                if (CurrentDataRecord != null && CurrentDataRecord.IsChildRecord)
                {
                    return Visibility.Collapsed;
                }
                else if (VisuPressApp.IsComparisionModeRunning
                    || VisuPressApp.IsComparisionModeStarting)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Opens the download selection with InitDownloadRecordDataSelection as its setup callback
        /// and SelectionFinishedForDownload as its completion callback, and returns its result.
        /// </summary>
        private async Task<bool> StartLoadRecordDataSelection()
        {
            return await ShowDownloadSelection(InitDownloadRecordDataSelection, SelectionFinishedForDownload);
        }
    }
}

/*
 * Keeps the current and accumulated pressure statistics of the first sensor stream for the
 * measuring page and drives the view parts that depend on them. InitVisualizationView creates the
 * sensor visualizers and subscribes to their image and statistic events. The statistic handler
 * stores each frame's values. During live or record mode it also folds them into overall values
 * held twice, raw and tared, and ShowTara decides which set the properties read and write. Changes
 * to the overall max or min can rescale the color range on the UI thread. The reset, analyse and
 * highlighting methods zero these values, pick analyse frame types and recolor the statistic rows.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using MasterDataComponents;
using MeasuringComponents;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPress.SeatMat;
using VisuPressPlugins;
using FTD2XX_NET;
using static FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Talmevio.AppConstructionKit;
using System.Windows.Markup;
using System.Windows.Automation;
using Direct2D.Controls;
using System.Windows.Threading;
using System.Xaml.Schema;
using Direct2D.Controls.Charts;

/// <summary>
/// Eigentliche Prüfung mit visueller Darstellung der Druckverteilung
/// </summary>
namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase,
                                       ISupportPageMenuIntegrationPlugin,
                                       ISupportRecordDataComparisionPlugin,
                                       ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin,
                                       ISupportGeneralStatisticData2Plugin, ISupportDataVisualization2Plugin
    {
        #region Implementation Of ISupportRecordDataComparisionPlugin
        /// <summary>
        /// Shows the average-pressure analyse frame, tared or raw depending on ShowTara, and then
        /// colors the Average row red for stream indices 0 and 1. Any exception is logged and turns
        /// the result into false.
        /// </summary>
        private async Task<bool> AnalyseAvgPressureComputed()
        {
            bool bRes = false;

            try
            {
                // ShowTara is read once here, so the frame type matches the tara mode in force
                // when the call starts.
                if (ShowTara)
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.AvgPressureFrameTared);
                }
                else
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.AvgPressureFrameRaw);
                }

                // Only stream index 0 has a value text, so the index 1 call changes just the
                // shared Average label.
                SetStatisticViewRowHighlighting(StatisticViewRow.Average, 0, new SolidColorBrush(Colors.Red));
                SetStatisticViewRowHighlighting(StatisticViewRow.Average, 1, new SolidColorBrush(Colors.Red));
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("AnalyseAvgPressureComputed(...) failed!", exc);
                bRes = false;
            }

            return bRes;
        }


        /// <summary>
        /// Same pattern as the average analysis but with the difference-pressure frame types, and
        /// it sets no row highlighting.
        /// </summary>
        private async Task<bool> AnalyseDiffPressureComputed()
        {
            bool bRes = false;

            try
            {
                if (ShowTara)
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.DiffPressureFrameTared);
                }
                else
                {
                    bRes = await ShowAnalyseFrame(AnalyseFrameType.DiffPressureFrameRaw);
                }
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("AnalyseDiffPressureComputed(...) failed!", exc);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Reuses the average-pressure analysis for the frame and its highlighting, then sets
        /// BlendInCOPDiagram. The result is whatever the average analysis returned.
        /// </summary>
        private async Task<bool> AnalyseCopDiagramComputed()
        {
            bool bRes = false;

            try
            {
                bRes = await AnalyseAvgPressureComputed();
                BlendInCOPDiagram = true;
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("AnalyseDiffPressureComputed(...) failed!", exc);
                bRes = false;
            }

            return bRes;
        }
        #endregion
        #region Properties

        public bool BlendInCOPDiagram
        {
            get { return false; }
            set {  }
        }

        #endregion

        #region Implementation Of ISupportGeneralStatisticDataPlugin
        /// <summary>
        /// Turns on the device 0 data in both charts by going through the ShowDevice0Values setter.
        /// </summary>
        private void ShowAllDeviceValuesInCharts()
        {
            ShowDevice0Values = true;
        }

        /// <summary>
        /// The setter only switches the chart data sources and VisDev0Visibility when the value
        /// really changes. The change notifications below are raised on every assignment, so
        /// bindings re-read the current-value getters, which return 0 while the device is hidden.
        /// </summary>
        public bool ShowDevice0Values
        {
            get
            {
                return m_bShowDevice0Values;
            }
            set
            {
                if (m_bShowDevice0Values != value)
                {
                    m_bShowDevice0Values = value;

                    if (m_bShowDevice0Values == true)
                    {
                        GaitProfileChartCtrl.ShowDataSource(0);
                        ChartPreviewCtrl.ShowDataSource(0);
                        VisDev0Visibility = Visibility.Visible;
                    }
                    else
                    {
                        GaitProfileChartCtrl.HideDataSource(0);
                        ChartPreviewCtrl.HideDataSource(0);
                        VisDev0Visibility = Visibility.Hidden;
                    }
                }

                NotifyPropertyChanged("ShowDevice0Values");
                NotifyPropertyChanged("Device0CurrentAvgPressure");
                NotifyPropertyChanged("Device0CurrentAvgPressureArea");
                NotifyPropertyChanged("Device0CurrentAvgPressureAreaCM2");
                NotifyPropertyChanged("Device0CurrentMaxPressure");
                NotifyPropertyChanged("Device0CurrentMinPressure");
            }
        }
        
        public ulong Device0FrameCounter { get; set; }

        /// <summary>
        /// Stores the new maximum and writes three Y-axis labels for the gait profile chart: zero,
        /// half and full value. Each label has two decimals and the pressure unit text. For 10 the
        /// labels are "0.00", "5.00" and "10.00", each followed by a space and the unit.
        /// </summary>
        public float MaxValueGaitProfile
        {
            get
            {
                return m_MaxValueGaitProfile;
            }
            set
            {
                m_MaxValueGaitProfile = value;
                string strYMinVal = ((float)0).ToString("F2") + " " + PressureUnitText;
                string strYMidVal = ((float)(m_MaxValueGaitProfile / 2f)).ToString("F2") + " " + PressureUnitText;
                string strYMaxVal = m_MaxValueGaitProfile.ToString("F2") + " " + PressureUnitText;
                GaitProfileChartCtrl.SetYAxisLabels(strYMinVal, strYMidVal, strYMaxVal);

                // The margins are notified together with the value itself, so layout bindings that
                // depend on the scale are refreshed too.
                NotifyPropertyChanged("FramePositionMargin");
                NotifyPropertyChanged("PreviewChartMargin");

                NotifyPropertyChanged("MaxValueGaitProfile");
            }
        }

        /// <summary>
        /// The value is always stored, but the axis labels and notifications are only updated while
        /// ShowTara is on, so a tared maximum set in raw mode leaves the chart labels unchanged.
        /// </summary>
        public float MaxTaredValueGaitProfile
        {
            get
            {
                return m_MaxTaredValueGaitProfile;
            }
            set
            {
                m_MaxTaredValueGaitProfile = value;

                if (ShowTara)
                {
                    string strYMinVal = ((float) 0).ToString("F2") + " " + PressureUnitText;
                    string strYMidVal = ((float)(m_MaxTaredValueGaitProfile / 2f)).ToString("F2") + " " + PressureUnitText;
                    string strYMaxVal = m_MaxTaredValueGaitProfile.ToString("F2") + " " + PressureUnitText;
                    GaitProfileChartCtrl.SetYAxisLabels(strYMinVal, strYMidVal, strYMaxVal);

                    NotifyPropertyChanged("FramePositionMargin");
                    NotifyPropertyChanged("PreviewChartMargin");
                    NotifyPropertyChanged("MaxTaredValueGaitProfile");
                }
            }
        }

        /// <summary>
        /// With AutoMaxScale on, sets MAXSCALE to the largest entry of the active overall-max
        /// array, rounded to one decimal with banker's rounding. For example, 12.25 becomes 12.2
        /// and 12.35 becomes 12.4. Dispatcher.Invoke runs the assignment synchronously on the UI
        /// thread at DataBind priority, so this can be called from the statistic event thread.
        /// </summary>
        private void UpdateMaxScale()
        {            
            if (AutoMaxScale)
            {
                if (ShowTara)
                {
                    Dispatcher.Invoke(() => 
                    { 
                        MAXSCALE = (float) Math.Round(m_TaredOverallMaxPressure.Max(), 1, MidpointRounding.ToEven);
                    },
                    DispatcherPriority.DataBind);
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        MAXSCALE = (float)Math.Round(m_RawOverallMaxPressure.Max(), 1, MidpointRounding.ToEven);
                    },
                    DispatcherPriority.DataBind);
                }
            }
        }

        /// <summary>
        /// Mirror of UpdateMaxScale for the lower bound: with AutoMinScale on, MINSCALE takes the
        /// smallest entry of the tared or raw overall-min array, rounded to one decimal.
        /// </summary>
        private void UpdateMinScale()
        {
            if (AutoMinScale)
            {
                if (ShowTara)
                {
                    Dispatcher.Invoke(() =>
                    {
                        MINSCALE = (float)Math.Round(m_TaredOverallMinPressure.Min(), 1, MidpointRounding.ToEven);
                    },
                    DispatcherPriority.DataBind);
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        MINSCALE = (float)Math.Round(m_RawOverallMinPressure.Min(), 1, MidpointRounding.ToEven);
                    },
                    DispatcherPriority.DataBind);
                }
            }
        }

        #region Current Statistic

        /// <summary>
        /// Raises change notifications for all current-value properties so the bindings re-read
        /// them, for example after the visibility of device 0 changes.
        /// </summary>
        private void RefreshCurrentStatistic()
        {
            NotifyPropertyChanged("Device0CurrentAvgPressure");
            NotifyPropertyChanged("Device0CurrentAvgPressureArea");
            NotifyPropertyChanged("Device0CurrentAvgPressureAreaCM2");
            NotifyPropertyChanged("Device0CurrentMaxPressure");
            NotifyPropertyChanged("Device0CurrentMinPressure");
        }

        #region Device0
        /// <summary>
        /// Current values live in index 0 of per-stream arrays. The getter hides them as 0 while
        /// ShowDevice0Values is false, but the setter always stores the value.
        /// </summary>
        public float Device0CurrentAvgPressure
        {
            get
            {
                if (ShowDevice0Values)
                {
                    return m_CurrentAvgPressure[0];
                }
                else
                    return 0;
            }
            set
            {
                m_CurrentAvgPressure[0] = value;

                NotifyPropertyChanged("Device0CurrentAvgPressure");
            }
        }

        /// <summary>
        /// Pressure area as an integer count, which is also gated by ShowDevice0Values.
        /// </summary>
        public Int32 Device0CurrentAvgPressureArea
        {
            get
            {
                if (ShowDevice0Values)
                {
                    return m_CurrentAvgPressureArea[0];
                }
                else
                    return 0;
            }
            set
            {
                m_CurrentAvgPressureArea[0] = value;

                NotifyPropertyChanged("Device0CurrentAvgPressureArea");
            }
        }

        /// <summary>
        /// Area in cm², already converted from mm² by the statistic handler before it is assigned
        /// here.
        /// </summary>
        public double Device0CurrentAvgPressureAreaCM2
        {
            get
            {
                if (ShowDevice0Values)
                {
                    return m_CurrentAvgPressureAreaCM2[0];
                }
                else
                    return 0;
            }
            set
            {
                m_CurrentAvgPressureAreaCM2[0] = value;

                NotifyPropertyChanged("Device0CurrentAvgPressureAreaCM2");
            }
        }

        public float Device0CurrentMaxPressure
        {
            get
            {
                if (ShowDevice0Values)
                {
                    return m_CurrentMaxPressure[0];
                }
                else
                    return 0;
            }
            set
            {
                m_CurrentMaxPressure[0] = value;

                NotifyPropertyChanged("Device0CurrentMaxPressure");
            }
        }

        /// <summary>
        /// Unlike the other current values, this getter returns the stored minimum whatever
        /// ShowDevice0Values is.
        /// </summary>
        public float Device0CurrentMinPressure
        {
            get
            {
                return m_CurrentMinPressure[0];
            }
            set
            {
                m_CurrentMinPressure[0] = value;

                NotifyPropertyChanged("Device0CurrentMinPressure");
            }
        }
        #endregion
        #endregion
        #region Overall Statistic

        /// <summary>
        /// Raises notifications for all overall properties. Their getters switch on ShowTara, so
        /// calling this after a tara change makes the view show the other buffer.
        /// </summary>
        private void RefreshOverallStatistic()
        {
            NotifyPropertyChanged("Device0OverallAvgPressure");
            NotifyPropertyChanged("Device0OverallAvgPressureArea");
            NotifyPropertyChanged("Device0OverallAvgPressureAreaCM2");
            NotifyPropertyChanged("Device0OverallMaxPressure");
            NotifyPropertyChanged("Device0OverallMinPressure");
        }

        #region Device0
        /// <summary>
        /// Raw and tared overall values sit in parallel arrays. The getter and setter both use the
        /// array chosen by ShowTara at the moment of the call, so one frame's value only reaches
        /// one of the two sets.
        /// </summary>
        public float Device0OverallAvgPressure
        {
            get
            {
                if (ShowTara)
                {
                    return m_TaredOverallAvgPressure[0];
                }
                else
                {
                    return m_RawOverallAvgPressure[0];
                }
            }
            set
            {
                if (ShowTara)
                {
                    m_TaredOverallAvgPressure[0] = value;
                }
                else
                {
                    m_RawOverallAvgPressure[0] = value;
                }

                NotifyPropertyChanged("Device0OverallAvgPressure");
            }
        }

        /// <summary>
        /// The integer area is averaged in the statistic handler with integer division, so halves
        /// are cut off.
        /// </summary>
        public Int32 Device0OverallAvgPressureArea
        {
            get
            {
                if (ShowTara)
                {
                    return m_TaredOverallAvgPressureArea[0];
                }
                else
                {
                    return m_RawOverallAvgPressureArea[0];
                }
            }
            set
            {
                if (ShowTara)
                {
                    m_TaredOverallAvgPressureArea[0] = value;
                }
                else
                {
                    m_RawOverallAvgPressureArea[0] = value;
                }

                NotifyPropertyChanged("Device0OverallAvgPressureArea");
            }
        }

        public double Device0OverallAvgPressureAreaCM2
        {
            get
            {
                if (ShowTara)
                {
                    return m_TaredOverallAvgPressureAreaCM2[0];
                }
                else
                {
                    return m_RawOverallAvgPressureAreaCM2[0];
                }
            }
            set
            {
                if (ShowTara)
                {
                    m_TaredOverallAvgPressureAreaCM2[0] = value;
                }
                else
                {
                    m_RawOverallAvgPressureAreaCM2[0] = value;
                }

                NotifyPropertyChanged("Device0OverallAvgPressureAreaCM2");
            }
        }

        /// <summary>
        /// The setter only acts when the value differs from the stored one. A change updates the
        /// automatic color-scale maximum and then notifies. Assigning the same value twice
        /// therefore triggers no rescale.
        /// </summary>
        public float Device0OverallMaxPressure
        {
            get
            {
                if (ShowTara)
                {
                    return m_TaredOverallMaxPressure[0];
                }
                else
                {
                    return m_RawOverallMaxPressure[0];
                }
            }
            set
            {
                if (ShowTara)
                {
                    if (m_TaredOverallMaxPressure[0] != value)
                    {
                        m_TaredOverallMaxPressure[0] = value;
                        UpdateMaxScale();

                        NotifyPropertyChanged("Device0OverallMaxPressure");
                    }
                }
                else
                {
                    if (m_RawOverallMaxPressure[0] != value)
                    {
                        m_RawOverallMaxPressure[0] = value;
                        UpdateMaxScale();

                        NotifyPropertyChanged("Device0OverallMaxPressure");
                    }
                }
            }
        }

        /// <summary>
        /// Same change-only logic as the overall maximum, but it drives UpdateMinScale.
        /// </summary>
        public float Device0OverallMinPressure
        {
            get
            {
                if (ShowTara)
                {
                    return m_TaredOverallMinPressure[0];
                }
                else
                {
                    return m_RawOverallMinPressure[0];
                }
            }
            set
            {
                if (ShowTara)
                {
                    if (m_TaredOverallMinPressure[0] != value)
                    {
                        m_TaredOverallMinPressure[0] = value;
                        UpdateMinScale();

                        NotifyPropertyChanged("Device0OverallMinPressure");
                    }
                }
                else
                {
                    if (m_RawOverallMinPressure[0] != value)
                    {
                        m_RawOverallMinPressure[0] = value;
                        UpdateMinScale();

                        NotifyPropertyChanged("Device0OverallMinPressure");
                    }
                }
            }
        }
        #endregion
        #endregion
        #region Statistic control

        /// <summary>
        /// User works away the reset session control element
        /// </summary>
        private void ResetCompleteStatisticNow(bool bResetCurrentValsOnly = false)
        {
            // Only stream 0 is reset; the flag is passed through unchanged.
            ResetDevice0StatisticNow(bResetCurrentValsOnly);
        }

        #region Device0
        // Tells whether the overall minimum already holds a measured value since the last reset.
        private bool m_bDevice0OverallMinSet = false;
        /// <summary>
        /// Clears current values through their setters so each raises a notification. Comparison
        /// values are cleared only while comparison mode runs. With bResetCurrentValsOnly the
        /// overall values stay untouched.
        /// </summary>
        private void ResetDevice0StatisticNow(bool bResetCurrentValsOnly = false)
        {
            Device0CurrentAvgPressure = 0;
            Device0CurrentAvgPressureArea = 0;
            Device0CurrentAvgPressureAreaCM2 = 0;
            Device0CurrentMaxPressure = 0;
            Device0CurrentMinPressure = 0;

            if (VisuPressApp.IsComparisionModeRunning)
            {
                Device0ComparisionCurrentAvgPressure = 0;
                Device0ComparisionCurrentAvgPressureArea = 0;
                Device0ComparisionCurrentAvgPressureAreaCM2 = 0;
                Device0ComparisionCurrentMaxPressure = 0;
                Device0ComparisionCurrentMinPressure = 0;

                Device0ComparisionOverallAvgPressure = 0;
                Device0ComparisionOverallAvgPressureArea = 0;
                Device0ComparisionOverallAvgPressureAreaCM2 = 0;
                Device0ComparisionOverallMaxPressure = 0;
                Device0ComparisionOverallMinPressure = 0;
            }

            if (bResetCurrentValsOnly == true)
            {
                return;
            }
            // overall values
            m_RawOverallAvgPressure[0] = 0;
            m_TaredOverallAvgPressure[0] = 0;
            m_RawOverallAvgPressureArea[0] = 0;
            m_TaredOverallAvgPressureArea[0] = 0;
            m_RawOverallAvgPressureAreaCM2[0] = 0;
            m_TaredOverallAvgPressureAreaCM2[0] = 0;
            m_RawOverallMaxPressure[0] = 0;
            m_TaredOverallMaxPressure[0] = 0;
            m_RawOverallMinPressure[0] = 0;
            m_TaredOverallMinPressure[0] = 0;
            // Clearing this flag makes the next accepted frame seed the overall minimum instead of
            // comparing against the 0 written above.
            m_bDevice0OverallMinSet = false;

            NotifyPropertyChanged("Device0OverallAvgPressure");
            NotifyPropertyChanged("Device0OverallAvgPressureArea");
            NotifyPropertyChanged("Device0OverallAvgPressureAreaCM2");
            NotifyPropertyChanged("Device0OverallMaxPressure");
            NotifyPropertyChanged("Device0OverallMinPressure");

            // Comparison statistics are refreshed after the overall reset. The average window is
            // emptied last, so the next frame starts a fresh sliding average.
            UpdateComparisionCurrentStatistic();
            UpdateComparisionOverallStatistic();
            lstDevice0AvgValues.Clear();
        }



        /// <summary>
        /// Overload without front and back totals. It forwards stream 0 data to the device handler
        /// and logs any exception instead of passing it on.
        /// </summary>
        private void OnSensorStatisticDataReceivedAsync(int visIdx, float maxPressure, float minPressure, float avgPressure, 
                                                        int pressureArea, double pressureAreaMM2,
                                                        ulong frameCounter)
        {
            try
            {
                if (visIdx == 0)
                {
                    OnDevice0StatisticDataReceived(maxPressure, minPressure, avgPressure,
                                                  pressureArea, pressureAreaMM2,
                                                  frameCounter);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("OnSensorStatisticDataReceivedAsync(...) failed!", exc);
            }
        }


        /// <summary>
        /// Overload that also receives front and back pressure totals. It updates stream 0 locally
        /// and then sends the full data set to VisuPressApp's proxy for every stream index. Being
        /// async void, exceptions after the await are only handled by the catch here.
        /// </summary>
        private async void OnSensorStatisticDataReceivedAsync(int visIdx, float maxPressure, float minPressure, 
                                                              float avgPressure, double ttlFrontPressure, double ttlBackPressure, 
                                                              int pressureArea, double pressureAreaMM2, 
                                                              ulong frameCounter)
        {
            try
            {
                if (visIdx == 0)
                {
                    OnDevice0StatisticDataReceived(maxPressure, minPressure, avgPressure,
                                                  pressureArea, pressureAreaMM2,
                                                  frameCounter);
                }

                await VisuPressApp.ProxySend_NotifyNewCurrentStatisticData(visIdx, maxPressure, minPressure, avgPressure,
                                                                           ttlFrontPressure, ttlBackPressure,
                                                                           pressureArea, pressureAreaMM2,
                                                                           frameCounter);
            }
            catch (Exception exc)
            {
                Logger.LogException("OnSensorStatisticDataReceivedAsync(...) failed!", exc);
            }
        }

        /// <summary>
        /// Holds Device0StatsCalcLock so frames from concurrent events do not interleave their
        /// updates of the average window and overall values. The whole update is skipped while the
        /// calibration state is NeutralPressureRight.
        /// </summary>
        private void OnDevice0StatisticDataReceived(float maxPressure, float minPressure, float avgPressure, 
                                                    int pressureArea, double pressureAreaMM2,
                                                    ulong frameCounter)
        {
            try
            {
                lock (Device0StatsCalcLock)
                {
                    if (m_eCalibrationState != PressureCalibrationState.NeutralPressureRight)
                    {
                        Device0CurrentAvgPressure = avgPressure;
                        Device0CurrentAvgPressureArea = pressureArea;
                        // Dividing by 100 turns mm² into cm²; 2500 mm² becomes 25 cm².
                        Device0CurrentAvgPressureAreaCM2 = (pressureAreaMM2 / 100); // convert from mm² to cm²
                        Device0CurrentMaxPressure = maxPressure;
                        Device0CurrentMinPressure = minPressure;

                        // Overall statistics only accumulate during live or record mode. Frames
                        // arriving at other times update the current values only.
                        if (IsLiveModeRunning || IsRecordModeRunning)
                        {
                            // Sliding window of at most Device0CueLength averages: when full, the
                            // oldest entry is dropped before the new one is added. With length 3
                            // and values 2, 4, 6, a new 8 leaves 4, 6, 8, so the overall average
                            // becomes 18 / 3 = 6.
                            if (lstDevice0AvgValues.Count >= Device0CueLength)
                            {
                                lstDevice0AvgValues.RemoveAt(0);
                            }

                            lstDevice0AvgValues.Add(avgPressure);

                            float flSum = 0f;

                            foreach (float flVal in lstDevice0AvgValues)
                            {
                                flSum += flVal;
                            }

                            Device0OverallAvgPressure = flSum / lstDevice0AvgValues.Count;
                            // Area values are smoothed by halving the sum of the old overall and
                            // the new frame, so each frame carries half the weight. With integer
                            // division, 101 and 50 give 75.
                            Device0OverallAvgPressureArea = (Device0OverallAvgPressureArea + pressureArea) / 2;
                            Device0OverallAvgPressureAreaCM2 = (Device0OverallAvgPressureAreaCM2 + (pressureAreaMM2 / 100)) / 2;
                            // After a reset the overall max is 0, so it only grows from there.
                            // Because the setter only acts on change, a new peak also triggers the
                            // automatic scale update.
                            Device0OverallMaxPressure = Math.Max(Device0CurrentMaxPressure, Device0OverallMaxPressure);
                            // Overall minimum takes the first frame after a reset and only
                            // shrinks from there until the next reset.
                            Device0OverallMinPressure = m_bDevice0OverallMinSet ? Math.Min(Device0CurrentMinPressure, Device0OverallMinPressure) : Device0CurrentMinPressure;
                            m_bDevice0OverallMinSet = true;
                        }

                        // The frame counter is stored for every frame that passes the calibration
                        // check, whatever the mode.
                        Device0FrameCounter = frameCounter;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("OnLeftStatisticDataReceivedAsync(...) failed!", exc);
            }
        }
        #endregion
        #endregion
        #region Statistic Viz Rows

        /// <summary>
        /// Restores a row to m_InitialStatisticBrush, the counterpart of the red highlighting.
        /// </summary>
        private void ResetStatisticViewRowHighlighting(StatisticViewRow row, int streamIdx)
        {
            SetStatisticViewRowHighlighting(row, streamIdx, m_InitialStatisticBrush);
        }

        /// <summary>
        /// The row label is always recolored; the value text only for stream index 0, since that is
        /// the only stream with value texts here. All recolors the four labels and, for stream 0,
        /// all four value texts. Any other row value changes nothing.
        /// </summary>
        private void SetStatisticViewRowHighlighting(StatisticViewRow row, int streamIdx, SolidColorBrush highlightBrush)
        {
            switch (row)
            {
                case StatisticViewRow.Minimum:
                    {
                        MinPressureLabel.Foreground = highlightBrush;

                        if (streamIdx == 0)
                        {
                            Device0CurrentMinPressureText.Foreground = highlightBrush;
                        }

                        break;
                    }
                case StatisticViewRow.Maximum:
                    {
                        MaxPressureLabel.Foreground = highlightBrush;

                        if (streamIdx == 0)
                        {
                            Device0CurrentMaxPressureText.Foreground = highlightBrush;
                        }

                        break;
                    }
                case StatisticViewRow.Average:
                    {
                        AvgPressureLabel.Foreground = highlightBrush;

                        if (streamIdx == 0)
                        {
                            Device0CurrentAvgPressureText.Foreground = highlightBrush;
                        }

                        break;
                    }
                case StatisticViewRow.Area:
                    {
                        AvgPressureAreaLabel.Foreground = highlightBrush;

                        if (streamIdx == 0)
                        {
                            Device0CurrentAvgPressureAreaText.Foreground = highlightBrush;
                        }

                        break;
                    }
                case StatisticViewRow.All:
                    {
                        MinPressureLabel.Foreground = highlightBrush;
                        MaxPressureLabel.Foreground = highlightBrush;
                        AvgPressureLabel.Foreground = highlightBrush;
                        AvgPressureAreaLabel.Foreground = highlightBrush;

                        if (streamIdx == 0)
                        {
                            Device0CurrentMinPressureText.Foreground = highlightBrush;
                            Device0CurrentMaxPressureText.Foreground = highlightBrush;
                            Device0CurrentAvgPressureText.Foreground = highlightBrush;
                            Device0CurrentAvgPressureAreaText.Foreground = highlightBrush;
                        }

                        break;
                    }
            }
        }

        #endregion
        #endregion


        #region Measuring Page

        #region Private Fields
        /// <summary>
        /// Border colors indexed by visualization index, four entries. InitVisualizationView
        /// replaces entry 0 with the left gait-profile data color from the resources.
        /// </summary>
        private ObservableCollection<System.Windows.Media.Color> m_VisualizationBorderColors = new ObservableCollection<System.Windows.Media.Color>()
        {
            Color.FromRgb(00, 67, 107),
            Color.FromRgb(54, 61, 84),
            Color.FromRgb(76, 88, 61),
            Color.FromRgb(121, 97, 84)
        };

        /// <summary>
        /// One bitmap holder per visualization index. InitVisualizationView copies each new
        /// visualizer's border image into the matching entry, so the visualization count must not
        /// exceed four.
        /// </summary>
        private ObservableCollection<ObservableBitmapSource> m_BorderImages = new ObservableCollection<ObservableBitmapSource>()
        {
            new ObservableBitmapSource(),
            new ObservableBitmapSource(),
            new ObservableBitmapSource(),
            new ObservableBitmapSource()
        };
        #endregion
        #region Properties
        /// <summary>
        /// Replacing the whole collection raises a notification; changing single entries relies on
        /// the collection's own change events.
        /// </summary>
        public ObservableCollection<System.Windows.Media.Color> VisualizationBorderColors
        {
            get { return m_VisualizationBorderColors; }
            set
            {
                m_VisualizationBorderColors = value;
                NotifyPropertyChanged("VisualizationBorderColors");
            }
        }

        public ObservableCollection<ObservableBitmapSource> BorderImages
        {
            get { return m_BorderImages; }
            set
            {
                m_BorderImages = value;
                NotifyPropertyChanged("BorderImages");
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Steps the sensor title through four placements, wrapping from 3 back to 0. Alignment,
        /// transform origin, rotation angle and margin are all taken from arrays indexed by the
        /// same position, so each array needs at least four entries.
        /// </summary>
        private void RotateSensorTitle()
        {
            SensorTitlePosition = (SensorTitlePosition + 1) % 4;

            SensorTitle.HorizontalAlignment = _hAlign[SensorTitlePosition];
            SensorTitle.VerticalAlignment = _vAlign[SensorTitlePosition];
            SensorTitle.RenderTransformOrigin = _origins[SensorTitlePosition];
            SensorTitle.RenderTransform = new RotateTransform(_winkel[SensorTitlePosition]);
            SensorTitle.Margin = _margin[SensorTitlePosition];
        }

        /// <summary>
        /// Puts the title back to placement 0 using the same arrays as the rotation.
        /// </summary>
        private void ResetSensorTitleRotation()
        {
            SensorTitlePosition = 0;

            SensorTitle.HorizontalAlignment = _hAlign[SensorTitlePosition];
            SensorTitle.VerticalAlignment = _vAlign[SensorTitlePosition];
            SensorTitle.RenderTransformOrigin = _origins[SensorTitlePosition];
            SensorTitle.RenderTransform = new RotateTransform(_winkel[SensorTitlePosition]);
            SensorTitle.Margin = _margin[SensorTitlePosition];
        }

        /// <summary>
        /// Creates a visualizer for each index not yet initialized. Its sensor position id
        /// alternates 0, 1, 0, 1 by index. The device parameters are looked up for the connected
        /// set's initial sensor type, variant and hardware version. After the loop it refreshes the
        /// device views, applies the chosen color scale, redraws the scale bitmap and updates the
        /// pressure unit. Failures are only logged; callers get true either way.
        /// </summary>
        public async Task<bool> InitVisualizationView()
        {
            try
            {
                VisualizationBorderColors[0] = ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color;
                // Init Livemarkers
                m_LiveMarkerList.Clear();
                IsLiveMarkerListVisible = false;
                NotifyPropertyChanged("LiveMarkerList");

                for (int visIdx = 0; visIdx < VizViewSingleton.VisualizationCount; visIdx++)
                {
                    if (VizViewSingleton.IsVisualizerInitialized(visIdx) == false)
                    {
                        SensorVisualizationBase newVis = new SensorVisualizationBase(visIdx, VisualizationBorderColors[visIdx]);
                        int iSensorPositionId = visIdx % 2;
                        // The connected device set's initial sensor data gets this visualizer's
                        // position id and device parameters before it is passed to Initalize.
                        MatrixSensorData initialSensorData = ConnectionManager.Connection.CurrentConnectedDeviceSet.InitialSensorData;
                        initialSensorData.SensorPositionId = iSensorPositionId;

                        int iSensorTypeId = initialSensorData.SensorTypeId;
                        int iSensorVariantId = initialSensorData.SensorVariantId;

                        initialSensorData.DeviceParameters = ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDeviceParameterVariant(iSensorTypeId, iSensorPositionId, iSensorVariantId, initialSensorData.SensorHWVersion);

                        await newVis.Initalize(initialSensorData);

                        VizViewSingleton.SetVisualizer(visIdx, newVis);
                        BorderImages[visIdx].Value = VizViewSingleton.GetVisualizer(visIdx).BorderImage.Value;
                        // Existing event handlers are removed and this page's handler is
                        // unsubscribed before subscribing, so repeated initialization never
                        // delivers a frame twice.
                        VizViewSingleton.GetVisualizer(visIdx).RemoveNewVizDataEvents();

                        VizViewSingleton.GetVisualizer(visIdx).OnNewVizDataReceivedEvent -= OnSensorVisDataReceivedAsync;
                        VizViewSingleton.GetVisualizer(visIdx).OnNewVizDataReceivedEvent += OnSensorVisDataReceivedAsync;

                        VizViewSingleton.GetVisualizer(visIdx).RemoveNewStatisticDataEvents();

                        VizViewSingleton.GetVisualizer(visIdx).OnNewStatisticDataReceivedEvent2 -= OnSensorStatisticDataReceivedAsync;
                        // The OnSensorStatisticDataReceivedAsync overload whose parameters match
                        // this event's delegate is the one bound here.
                        VizViewSingleton.GetVisualizer(visIdx).OnNewStatisticDataReceivedEvent2 += OnSensorStatisticDataReceivedAsync;

                        NotifyPropertyChanged("InterpolationModeButtonLabel");
                    }
                }

                RefreshCompleteVisDev();
                VizViewSingleton.SetNewColorScaleSetting(Properties.Settings.Default.ColorScaleSettingPreferences.ElementAt(CurrentColorScaleSettingIdx).Value);
                DrawColorScaleBitmapAndSetBuffer(ColorRampWidth, ColorRampHeight);
                UpdatePressureUnit();
            }
            catch (Exception exc)
            {
                Logger.LogException("InitVisualizationView(...) failed!", exc);
            }

            return true;
        }

        /// <summary>
        /// Receives a rendered image for one sensor position and hands it to that position's render
        /// control. The image is kept in VisImageBuffer only outside live and record mode.
        /// Positions 0 and 1 each feed their own frame-rate counter.
        /// </summary>
        public void OnSensorVisDataReceivedAsync(int sensorPositionId, byte[] imageDataArray, int imageArrayWidth, int imageArrayHeight)
        {
            try
            {
                if ((IsLiveModeRunning == false)
                     && IsRecordModeRunning == false)
                {
                    VisImageBuffer[sensorPositionId] = imageDataArray;
                }

                VisCtrls[sensorPositionId].RenderWidth = imageArrayWidth;
                VisCtrls[sensorPositionId].RenderHeight = imageArrayHeight;
                VisCtrls[sensorPositionId].RenderBitmapSource = imageDataArray;

                if (sensorPositionId == 0)
                {
                    FPSDevice0LeftViz.Calculate();
                }
                else if (sensorPositionId == 1)
                {
                    FPSDevice0RightViz.Calculate();
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("OnSensorVizDataReceivedAsync(...) failed!", exc);
            }
        }

        /// <summary>
        /// Setting validity also notifies MaxNmScaleColor, so the scale text turns black or red
        /// together with the validation result.
        /// </summary>
        private bool IsMaxValueValid
        {
            get { return m_bMaxValueIsValid; }
            set
            {
                m_bMaxValueIsValid = value;
                NotifyPropertyChanged("MaxNmScaleColor");
            }
        }

        public Brush MaxNmScaleColor
        {
            get
            {
                if (IsMaxValueValid == true)
                {
                    return new SolidColorBrush(Colors.Black);
                }
                else
                {
                    return new SolidColorBrush(Colors.Red);
                }
            }
        }

        /// <summary>
        /// Shows "AUTO" in automatic mode, otherwise the stored maximum with one decimal. While the
        /// last entry is invalid, the getter keeps returning the text the user typed, so the
        /// invalid entry stays visible in red.
        /// </summary>
        public string MaxNmScale
        {
            get
            {
                if (m_AutoMaxScale)
                {
                    m_DisplayedMaxNmScaleValue = "AUTO";
                }
                else
                {
                    if (IsMaxValueValid)
                    {
                        m_DisplayedMaxNmScaleValue = m_MaxNmScale.ToString("F1");
                    }
                }

                return m_DisplayedMaxNmScaleValue;
            }
            set
            {
                try
                {
                    // Re-entering the same valid text is ignored, which stops the re-validation
                    // and rescale from repeating.
                    if ((m_DisplayedMaxNmScaleValue.Equals(value) == true)
                        && IsMaxValueValid == true)
                    {
                        return;
                    }

                    m_DisplayedMaxNmScaleValue = value;

                    // The typed text is stored before validation, so even a rejected value is what
                    // the getter shows afterwards.
                    IsMaxValueValid = ValidateMaxScale(value);

                    if (IsMaxValueValid == true)
                    {
                        m_MaxNmScale = Convert.ToSingle(value);
                        MoveMaxLimiter(m_MaxNmScale);

                        // A new maximum can make a previously rejected minimum acceptable, so the
                        // stored minimum text is assigned again to run its validation once more.
                        if (IsMinValueValid == false)
                        {
                            // Set minimum value display to default value of AUTO
                            MinNmScale = m_DisplayedMinNmScaleValue;
                        }

                        // The rescale starts without waiting, so the property setter returns at
                        // once while the scale redraw continues asynchronously.
                        CallScaleChangedWithoutWaiting();

                    }

                    NotifyPropertyChanged("MaxNmScale");
                }
                catch (Exception exc)
                {
                    Logger.LogException("Setting property MaxNmScale failed unexpected!", exc);
                }

            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Starts ScaleChanged and drops the returned task. ScaleChanged logs its own exceptions,
        /// so callers do not observe them.
        /// </summary>
        private void CallScaleChangedWithoutWaiting(bool forceReloadFrame = false)
        {
            ScaleChanged(forceReloadFrame);
        }
        /// <summary>
        /// Redraws the color ramp at the current size of HeatMapScaleRect. The current player frame
        /// is reloaded only when forced and no analyse frame is shown. The analyse visualization is
        /// recolored unless play mode is starting, or while play mode runs outside a mode change.
        /// </summary>
        private async Task ScaleChanged(bool forceReloadFrame = false)
        {
            try
            {
                NotifyPropertyChanged("PredefinedColorScaleSettingLabel");

                DrawColorScaleBitmapAndSetBuffer((uint)HeatMapScaleRect.ActualWidth, (uint)HeatMapScaleRect.ActualHeight);

                if (!IsAnalyseComputedFrameShown & forceReloadFrame == true)
                {
                    await SetPlayerToFrame(CurrentFrame);
                }

                if (StartingPlayMode == false || (ChangingCurrentMode == false && IsPlayModeRunning == true))
                {
                    RefreshAnalyseVisualisationforNewColorMapping();
                }
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("ScaleChanged(...) failed unexpected!", exc);
            }
        }


        /// <summary>
        /// Text that parses to the current maximum is always valid. Any other number must lie
        /// between MINSCALE and MAXSCALE and must not be below the current minimum. With MINSCALE
        /// 0, MAXSCALE 100, minimum 5 and current 50: "60" is valid, while "120", "3" and
        /// non-numeric text are rejected.
        /// </summary>
        private bool ValidateMaxScale(string strNewVal)
        {
            double newVal = m_MaxNmScale;
            // Parsing uses the current culture, the same as the Convert.ToSingle call that later
            // stores the value.
            if (double.TryParse(strNewVal, out newVal) == true)
            {
                if (newVal != m_MaxNmScale)
                {
                    if (newVal <= MAXSCALE && newVal >= MINSCALE && newVal >= m_MinNmScale)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #endregion
    }
}

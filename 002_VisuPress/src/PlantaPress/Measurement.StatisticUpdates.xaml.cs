/*
 * Keeps the per-side pressure statistics of the measurement page, turns incoming statistic frames
 * into current and overall values, and sets up the sensor visualizers that deliver those frames.
 * InitVisualizationView creates each visualizer not yet initialized and subscribes
 * OnSensorVisDataReceivedAsync for images and OnSensorStatisticDataReceivedAsync for statistics.
 * Each statistic frame goes by its index to the left or right handler, which under that side's
 * lock writes the current values and, in live or record mode, updates rolling averages and overall
 * extremes, after which the frame is forwarded through the proxy. Overall values live in paired
 * raw and tared arrays, element 0 read by the Left properties and element 1 by the Right ones, and
 * ShowTara picks which array the properties read and write. A full reset zeroes both arrays of a
 * side and clears its minimum flag and average window, so the next frame starts the statistics
 * fresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VisuPressPlugins;
using Talmevio.AppConstructionKit.AppPage;
using System.Windows.Resources;
using VisuPress.Logging;
using System.IO;
using Microsoft.Web.WebView2.Wpf;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using System.Windows.Media;
using System.Linq;
using Path = System.IO.Path;
using System.Collections.ObjectModel;
using MeasuringComponents;
using FtdiCommunication.MatrixSensor.Pressure;
using static FtdiCommunication.MatrixSensor.Pressure.MatrixDeviceSetInfo;
using Helpers;
using System.Windows.Media.Animation;

using WAPIImage = WebAPIClientCommunication.Image;
using WAPIUploadImage = WebAPIClientCommunication.UploadImage;
using System.Windows.Media.Effects;
using System.Drawing;
using System.Security.Cryptography;
using WinColor = System.Windows.Media.Color;
using FtdiCommunication.MatrixSensor;
using MeasuringComponents.Extensions;
using System.Windows.Media.Media3D;
using WebAPIClientCommunication;
using VisuPress.Properties;
using System.Windows.Controls.Primitives;

namespace VisuPress.PlantaPress {
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin,
                                       ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin{
        #region public properties
        #region Background Worker Properties
        #region Statistic Values
        /// <summary>
        /// The getter and setter both go through ShowTara: with it set the tared array is used,
        /// otherwise the raw one, so a write reaches only the array selected at that moment and
        /// switching ShowTara afterwards shows the other array's value. Unlike the max and min
        /// properties, the setter notifies on every write, even when the value is unchanged.
        /// </summary>
        public double RightOverallTtlBackPressurePercent {
            get => (ShowTara) ? m_TaredOverallTtlBackPressurePercent[1] : m_RawOverallTtlBackPressurePercent[1];
            set {
                if (ShowTara)
                    m_TaredOverallTtlBackPressurePercent[1] = value;
                else
                    m_RawOverallTtlBackPressurePercent[1] = value;
                NotifyPropertyChanged(nameof(RightOverallTtlBackPressurePercent));
            }
        }
        /// <summary>
        /// Written by OnLeftStatisticDataReceived as the mean of its old value and the new frame
        /// area; being an int, that mean truncates, so old 10 and new 15 give 12.
        /// </summary>
        public int LeftOverallAvgPressureArea {
            get => (ShowTara) ? m_TaredOverallAvgPressureArea[0] : m_RawOverallAvgPressureArea[0];
            set {
                if (ShowTara)
                    m_TaredOverallAvgPressureArea[0] = value;
                else
                    m_RawOverallAvgPressureArea[0] = value;
                NotifyPropertyChanged(nameof(LeftOverallAvgPressureArea));
            }
        }
        /// <summary>
        /// Right-side counterpart of LeftOverallAvgPressureArea, read from element 1 of the raw or
        /// tared area array and updated with the same truncating half-and-half mean.
        /// </summary>
        public int RightOverallAvgPressureArea {
            get => (ShowTara) ? m_TaredOverallAvgPressureArea[1] : m_RawOverallAvgPressureArea[1];
            set {
                if (ShowTara)
                    m_TaredOverallAvgPressureArea[1] = value;
                else
                    m_RawOverallAvgPressureArea[1] = value;
                NotifyPropertyChanged(nameof(RightOverallAvgPressureArea));
            }
        }
        /// <summary>
        /// Same halving update as the integer area but in double, so old 2.0 and new 3.5 give 2.75
        /// with no truncation.
        /// </summary>
        public double LeftOverallAvgPressureAreaCM2 {
            get => (ShowTara) ? m_TaredOverallAvgPressureAreaCM2[0] : m_RawOverallAvgPressureAreaCM2[0];
            set {
                if (ShowTara)
                    m_TaredOverallAvgPressureAreaCM2[0] = value;
                else
                    m_RawOverallAvgPressureAreaCM2[0] = value;
                NotifyPropertyChanged(nameof(LeftOverallAvgPressureAreaCM2));
            }
        }
        /// <summary>
        /// Right-side counterpart kept in element 1 of the cm² arrays; it notifies on every write.
        /// </summary>
        public double RightOverallAvgPressureAreaCM2 {
            get => (ShowTara) ? m_TaredOverallAvgPressureAreaCM2[1] : m_RawOverallAvgPressureAreaCM2[1];
            set {
                if (ShowTara)
                    m_TaredOverallAvgPressureAreaCM2[1] = value;
                else
                    m_RawOverallAvgPressureAreaCM2[1] = value;
                NotifyPropertyChanged(nameof(RightOverallAvgPressureAreaCM2));
            }
        }

        /// <summary>
        /// A write equal to the stored value of the selected array does nothing; only a real change
        /// updates the array, calls UpdateMaxScale and then notifies, so repeated equal frames
        /// cause no scale work. The statistic handler writes Math.Max of the current and overall
        /// maximum, so between resets this value only grows.
        /// </summary>
        public float LeftOverallMaxPressure {
            get => (ShowTara) ? m_TaredOverallMaxPressure[0] : m_RawOverallMaxPressure[0];
            set {
                if (ShowTara) {
                    // Exact float comparison: any difference, however small, counts as a change
                    // and triggers the scale update.
                    if(m_TaredOverallMaxPressure[(int) ViewLocation.Left] != value) {
                        m_TaredOverallMaxPressure[(int) ViewLocation.Left] = value;
                        UpdateMaxScale();
                        NotifyPropertyChanged(nameof(LeftOverallMaxPressure));
                        return;
                    }
                } else {
                    if(m_RawOverallMaxPressure[(int)ViewLocation.Left] != value) {
                        m_RawOverallMaxPressure[(int)ViewLocation.Left] = value;
                        UpdateMaxScale();
                        NotifyPropertyChanged(nameof(LeftOverallMaxPressure));
                    }
                }
            }
        }

        /// <summary>
        /// Right-side counterpart of LeftOverallMaxPressure with the same change check, scale
        /// update and notification.
        /// </summary>
        public float RightOverallMaxPressure {
            get => (ShowTara) ? m_TaredOverallMaxPressure[1] : m_RawOverallMaxPressure[1];
            set {
                if (ShowTara) {
                    if (m_TaredOverallMaxPressure[(int)ViewLocation.Right] != value) {
                        m_TaredOverallMaxPressure[(int)ViewLocation.Right] = value;
                        UpdateMaxScale();
                        NotifyPropertyChanged(nameof(RightOverallMaxPressure));
                        return;
                    }
                } else {
                    if (m_RawOverallMaxPressure[(int)ViewLocation.Right] != value) {
                        m_RawOverallMaxPressure[(int)ViewLocation.Right] = value;
                        UpdateMaxScale();
                        NotifyPropertyChanged(nameof(RightOverallMaxPressure));
                    }
                }
            }
        }
        /// <summary>
        /// Like the maximum properties, this writes and calls UpdateMinScale only when the value
        /// changes, and then notifies.
        /// </summary>
        public float LeftOverallMinPressure {
            get => (ShowTara) ? m_TaredOverallMinPressure[0] : m_RawOverallMinPressure[0];
            set {
                if (ShowTara) {
                    if (m_TaredOverallMinPressure[(int)ViewLocation.Left] != value) {
                        m_TaredOverallMinPressure[(int)ViewLocation.Left] = value;
                        UpdateMinScale();
                        NotifyPropertyChanged(nameof(LeftOverallMinPressure));
                        return;
                    }
                } else {
                    if(m_RawOverallMinPressure[(int)ViewLocation.Left] != value) {
                        m_RawOverallMinPressure[(int)ViewLocation.Left] = value;
                        UpdateMinScale();
                        NotifyPropertyChanged(nameof(LeftOverallMinPressure));
                    }
                }
            }
        }
        /// <summary>
        /// Right-side counterpart of LeftOverallMinPressure, with the same change check before
        /// UpdateMinScale.
        /// </summary>
        public float RightOverallMinPressure {
            get => (ShowTara) ? m_TaredOverallMinPressure[1] : m_RawOverallMinPressure[1];
            set {
                if (ShowTara) {
                    if (m_TaredOverallMinPressure[(int)ViewLocation.Right] != value) {
                        m_TaredOverallMinPressure[(int)ViewLocation.Right] = value;
                        UpdateMinScale();
                        NotifyPropertyChanged(nameof(RightOverallMinPressure));
                        return;
                    }
                } else {
                    if (m_RawOverallMinPressure[(int)ViewLocation.Right] != value) {
                        m_RawOverallMinPressure[(int)ViewLocation.Right] = value;
                        UpdateMinScale();
                        NotifyPropertyChanged(nameof(RightOverallMinPressure));
                    }
                }
            }
        }
        #endregion Statistic Values
        // Tells whether the overall minimum of a side already holds a measured value since the
        // last reset.
        private bool m_bLeftOverallMinSet = false;
        private bool m_bRightOverallMinSet = false;
        /// <summary>
        /// Resets the left side first and then the right, passing the same flag to both, so with
        /// true only current and comparison values are cleared on both sides.
        /// </summary>
        private void ResetCompleteStatisticNow(bool bResetCurrentValsOnly = false) {
            ResetLeftStatisticNow(bResetCurrentValsOnly);
            ResetRightStatisticNow(bResetCurrentValsOnly);
        }

        /// <summary>
        /// Current values are cleared through their property setters. Unless bResetCurrentValsOnly
        /// is true, the overall values of the left side are then cleared as well, together with the
        /// minimum flag and the average window.
        /// </summary>
        private void ResetLeftStatisticNow(bool bResetCurrentValsOnly = false) {
            LeftCurrentAvgPressure = 0;
            LeftCurrentTtlFrontPressure = 0d;
            LeftCurrentTtlBackPressure = 0d;
            LeftCurrentAvgPressureArea = 0;
            LeftCurrentAvgPressureAreaCM2 = 0d;
            LeftCurrentMaxPressure = 0;
            LeftCurrentMinPressure = 0;
            // Comparison fields, current and overall alike, are cleared only while comparison mode
            // runs, and this happens whatever bResetCurrentValsOnly says.
            if(VisuPressApp.IsComparisionModeRunning) {
                LeftComparisionCurrentAvgPressure = 0;
                LeftComparisionCurrentTtlFrontPressure = 0d;
                LeftComparisionCurrentTtlBackPressure = 0d;
                LeftComparisionCurrentAvgPressureArea = 0;
                LeftComparisionCurrentAvgPressureAreaCM2 = 0d;
                LeftComparisionCurrentMaxPressure = 0f;
                LeftComparisionCurrentMinPressure = 0f;
                LeftComparisionOverallAvgPressure = 0f;
                LeftComparisionOverallTtlFrontPressure = 0d;
                LeftComparisionOverallTtlBackPressure = 0d;
                LeftComparisionOverallAvgPressureArea = 0;
                LeftComparisionOverallAvgPressureAreaCM2 = 0d;
                LeftComparisionOverallMaxPressure = 0f;
                LeftComparisionOverallMinPressure = 0f;
            }

            // With bResetCurrentValsOnly the overall arrays, the minimum flag and the average
            // window stay as they are, so the running overall statistics continue with the next
            // frame.
            if (bResetCurrentValsOnly) return;

            // Both raw and tared arrays are zeroed directly because a property setter would write
            // only the array ShowTara currently selects; writing the fields also skips the change
            // check and the UpdateMaxScale and UpdateMinScale calls of the max and min setters.
            m_RawOverallTtlPressurePercent[(int)ViewLocation.Left] = 0d;
            m_RawOverallTtlFrontPressurePercent[(int)ViewLocation.Left] = 0d;
            m_RawOverallTtlBackPressurePercent[(int)ViewLocation.Left] = 0d;
            m_TaredOverallTtlPressurePercent[(int)ViewLocation.Left] = 0d;
            m_TaredOverallTtlFrontPressurePercent[(int)ViewLocation.Left] = 0d;
            m_TaredOverallTtlBackPressurePercent[(int)ViewLocation.Left] = 0d;

            m_RawOverallAvgPressure[(int)ViewLocation.Left] = 0;
            m_TaredOverallAvgPressure[(int)ViewLocation.Left] = 0;
            m_RawOverallAvgPressureArea[(int)ViewLocation.Left] = 0;
            m_TaredOverallAvgPressureArea[(int)ViewLocation.Left] = 0;
            m_RawOverallAvgPressureAreaCM2[(int)ViewLocation.Left] = 0d;
            m_TaredOverallAvgPressureAreaCM2[(int)ViewLocation.Left] = 0d;
            m_RawOverallMaxPressure[(int)ViewLocation.Left] = 0;
            m_TaredOverallMaxPressure[(int)ViewLocation.Left] = 0;
            m_RawOverallMinPressure[(int)ViewLocation.Left] = 0;
            m_TaredOverallMinPressure[(int)ViewLocation.Left] = 0;
            // Clearing the flag makes the next frame seed the minimum with its own value; if the
            // stored 0 were kept, Math.Min(5, 0) would pin the minimum at 0 for every positive
            // reading.
            m_bLeftOverallMinSet = false;

            // The fields were written directly, so each overall property is announced by hand to
            // make bindings read the zeros.
            NotifyPropertyChanged(nameof(LeftOverallAvgPressure));
            NotifyPropertyChanged(nameof(LeftOverallTtlPressurePercent));
            NotifyPropertyChanged(nameof(LeftOverallTtlFrontPressurePercent));
            NotifyPropertyChanged(nameof(LeftOverallTtlBackPressurePercent));
            NotifyPropertyChanged(nameof(LeftOverallAvgPressureArea));
            NotifyPropertyChanged(nameof(LeftOverallAvgPressureAreaCM2));
            NotifyPropertyChanged(nameof(LeftOverallMaxPressure));
            NotifyPropertyChanged(nameof(LeftOverallMinPressure));
            UpdateLeftComparisionCurrentStatistic();
            UpdateLeftComparisionOverallStatistic();

            // Empties the rolling average window, so the first frame after the reset sets the
            // overall average alone: with a window of [10, 20] cleared, a next frame of 30 gives
            // an average of 30.
            m_lstLeftAvgValues.Clear();
        }

        /// <summary>
        /// Mirrors ResetLeftStatisticNow for the right side, using element 1 of the arrays,
        /// m_bRightOverallMinSet and m_lstRightAvgValues.
        /// </summary>
        private void ResetRightStatisticNow(bool bResetCurrentValsOnly = false) {
            RightCurrentAvgPressure = 0;
            RightCurrentTtlFrontPressure = 0d;
            RightCurrentTtlBackPressure = 0d;
            RightCurrentAvgPressureArea = 0;
            RightCurrentAvgPressureAreaCM2 = 0d;
            RightCurrentMaxPressure = 0;
            RightCurrentMinPressure = 0;
            if (VisuPressApp.IsComparisionModeRunning) {
                RightComparisionCurrentAvgPressure = 0;
                RightComparisionCurrentTtlFrontPressure = 0d;
                RightComparisionCurrentTtlBackPressure = 0d;
                RightComparisionCurrentAvgPressureArea = 0;
                RightComparisionCurrentAvgPressureAreaCM2 = 0d;
                RightComparisionCurrentMaxPressure = 0f;
                RightComparisionCurrentMinPressure = 0f;
                RightComparisionOverallAvgPressure = 0f;
                RightComparisionOverallTtlFrontPressure = 0d;
                RightComparisionOverallTtlBackPressure = 0d;
                RightComparisionOverallAvgPressureArea = 0;
                RightComparisionOverallAvgPressureAreaCM2 = 0d;
                RightComparisionOverallMaxPressure = 0f;
                RightComparisionOverallMinPressure = 0f;
            }

            // Same early exit as on the left: the overall right values and the right average
            // window survive a current-only reset.
            if (bResetCurrentValsOnly) return;

            m_RawOverallTtlPressurePercent[(int)ViewLocation.Right] = 0d;
            m_RawOverallTtlFrontPressurePercent[(int)ViewLocation.Right] = 0d;
            m_RawOverallTtlBackPressurePercent[(int)ViewLocation.Right] = 0d;
            m_TaredOverallTtlPressurePercent[(int)ViewLocation.Right] = 0d;
            m_TaredOverallTtlFrontPressurePercent[(int)ViewLocation.Right] = 0d;
            m_TaredOverallTtlBackPressurePercent[(int)ViewLocation.Right] = 0d;

            m_RawOverallAvgPressure[(int)ViewLocation.Right] = 0;
            m_TaredOverallAvgPressure[(int)ViewLocation.Right] = 0;
            m_RawOverallAvgPressureArea[(int)ViewLocation.Right] = 0;
            m_TaredOverallAvgPressureArea[(int)ViewLocation.Right] = 0;
            m_RawOverallAvgPressureAreaCM2[(int)ViewLocation.Right] = 0d;
            m_TaredOverallAvgPressureAreaCM2[(int)ViewLocation.Right] = 0d;
            m_RawOverallMaxPressure[(int)ViewLocation.Right] = 0;
            m_TaredOverallMaxPressure[(int)ViewLocation.Right] = 0;
            m_RawOverallMinPressure[(int)ViewLocation.Right] = 0;
            m_TaredOverallMinPressure[(int)ViewLocation.Right] = 0;
            // Lets the next right frame seed the right minimum instead of comparing against the
            // zero just written.
            m_bRightOverallMinSet = false;
            NotifyPropertyChanged(nameof(RightOverallAvgPressure));
            NotifyPropertyChanged(nameof(RightOverallTtlPressurePercent));
            NotifyPropertyChanged(nameof(RightOverallTtlFrontPressurePercent));
            NotifyPropertyChanged(nameof(RightOverallTtlBackPressurePercent));
            NotifyPropertyChanged(nameof(RightOverallAvgPressureArea));
            NotifyPropertyChanged(nameof(RightOverallAvgPressureAreaCM2));
            NotifyPropertyChanged(nameof(RightOverallMaxPressure));
            NotifyPropertyChanged(nameof(RightOverallMinPressure));
            UpdateRightComparisionCurrentStatistic();
            UpdateRightComparisionOverallStatistic();

            m_lstRightAvgValues.Clear();
        }



        /// <summary>
        /// Receives statistics from every visualizer and routes them by index: 0 goes to the left
        /// handler and any other index to the right handler. As an async void event handler it must
        /// not let exceptions escape, so the whole body, including the awaited proxy send, sits in
        /// a try block that only logs.
        /// </summary>
        private async void OnSensorStatisticDataReceivedAsync(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure,
                                                                    double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter) {
            try {
                if (visIdx == 0) {
                    OnLeftStatisticDataReceived(maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                } else {
                    OnRightStatisticDataReceived(maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
                // Runs after the side handler, which catches its own exceptions, so the frame is
                // forwarded even when local processing failed or was skipped for calibration; the
                // forwarded values are the incoming ones, not tared or averaged ones.
                await VisuPressApp.ProxySend_NotifyNewCurrentStatisticData(visIdx, maxPressure, minPressure, avgPressure, ttlFrontPressure,
                                                                                ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
            } catch (Exception ex) {
                Logger.LogException("OnLeftStatisticDataReceivedAsync(...) failed!", ex);
            }
        }

        /// <summary>
        /// Updates the left statistics from one frame while holding DeviceLeftStatsCalcLock, so the
        /// window and overall updates do not interleave with other code holding that lock. Frames
        /// are ignored entirely while the calibration state is NeutralPressureRight, and then even
        /// the frame counter is not advanced.
        /// </summary>
        private void OnLeftStatisticDataReceived(float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure,
                                                                    double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter) {
            try {
                lock (DeviceLeftStatsCalcLock) {
                    if (m_eCalibrationState != PressureCalibrationState.NeutralPressureRight) {
                        LeftCurrentAvgPressure = avgPressure;
                        // The current total is front plus back, e.g. 40.5 + 59.5 gives 100.0.
                        LeftCurrentTtlPressure = ttlFrontPressure + ttlBackPressure;
                        LeftCurrentTtlFrontPressure = ttlFrontPressure;
                        LeftCurrentTtlBackPressure = ttlBackPressure;
                        LeftCurrentAvgPressureArea = pressureArea;
                        // The area arrives in mm² and is divided by 100 to give cm², so 2350 mm²
                        // shows as 23.5 cm².
                        LeftCurrentAvgPressureAreaCM2 = pressureAreaMM2 / 100d;
                        LeftCurrentMaxPressure = maxPressure;
                        LeftCurrentMinPressure = minPressure;

                        // Current values are set in every mode, but the rolling averages and
                        // overall extremes only advance during live or record mode.
                        if (IsLiveModeRunning || IsRecordModeRunning) {
                            double ttlLeftAvgPressures = 0;
                            // The average window is a FIFO of at most LeftCueLength entries: when
                            // full, the oldest is dropped before the new one is added. With a
                            // length of 3 holding 10, 20, 30, a new 40 leaves 20, 30, 40 and an
                            // average of 30. LeftCueLength must be at least 1, since a length of 0
                            // would call RemoveAt(0) on an empty list and throw, which the catch
                            // below only logs.
                            if (m_lstLeftAvgValues.Count >= LeftCueLength) {
                                m_lstLeftAvgValues.RemoveAt(0);
                            }
                            m_lstLeftAvgValues.Add(avgPressure);

                            for (int i = 0; i < m_lstLeftAvgValues.Count; i++)
                                ttlLeftAvgPressures += m_lstLeftAvgValues[i];

                            double ttlLeftTtlFrontPercent = 0;
                            if (m_lstLeftTtlFrontPercentValues.Count >= LeftCueLength) {
                                m_lstLeftTtlFrontPercentValues.RemoveAt(0);
                            }
                            // The front percent window takes the value of the
                            // LeftCurrentTtlFrontPressurePercent property, not a handler
                            // parameter, and follows the same drop-oldest rule as the average
                            // window.
                            m_lstLeftTtlFrontPercentValues.Add(LeftCurrentTtlFrontPressurePercent);
                            for (int i = 0; i < m_lstLeftTtlFrontPercentValues.Count; i++)
                                ttlLeftTtlFrontPercent += m_lstLeftTtlFrontPercentValues[i];

                            double ttlLeftTtlBackPercent = 0;
                            if (m_lstLeftTtlBackPercentValues.Count >= LeftCueLength) {
                                m_lstLeftTtlBackPercentValues.RemoveAt(0);
                            }
                            // The back percent window works the same way with
                            // LeftCurrentTtlBackPressurePercent.
                            m_lstLeftTtlBackPercentValues.Add(LeftCurrentTtlBackPressurePercent);
                            for (int i = 0; i < m_lstLeftTtlBackPercentValues.Count; i++)
                                ttlLeftTtlBackPercent += m_lstLeftTtlBackPercentValues[i];

                            // Each list got an element just above, so every division here has a
                            // count of at least 1.
                            LeftOverallAvgPressure = (float)(ttlLeftAvgPressures / m_lstLeftAvgValues.Count);
                            LeftOverallTtlFrontPressurePercent = ttlLeftTtlFrontPercent / m_lstLeftTtlFrontPercentValues.Count;
                            LeftOverallTtlBackPressurePercent = ttlLeftTtlBackPercent / m_lstLeftTtlBackPercentValues.Count;
                            // The overall total percent is the plain mean of the two window
                            // averages, so 60 and 40 give 50.
                            LeftOverallTtlPressurePercent = (LeftOverallTtlFrontPressurePercent + LeftOverallTtlBackPressurePercent) / 2;
                            // The area is not windowed: each frame is averaged with the stored
                            // overall value, so the newest frame weighs one half and older frames
                            // fade by halves. After a reset the stored value is 0, so a first area
                            // of 120 reads as 60, and a second 120 gives 90.
                            LeftOverallAvgPressureArea = (LeftOverallAvgPressureArea + pressureArea) / 2;
                            LeftOverallAvgPressureAreaCM2 = (LeftOverallAvgPressureAreaCM2 + (pressureAreaMM2 / 100d)) / 2;
                            // These getters and setters go through ShowTara, so the running
                            // extremes accumulate in whichever of the raw or tared arrays is
                            // selected while the frame is processed.
                            LeftOverallMaxPressure = Math.Max(LeftCurrentMaxPressure, LeftOverallMaxPressure);
                            // The overall minimum takes the first frame after a reset and only
                            // shrinks from there until the next reset.
                            LeftOverallMinPressure = m_bLeftOverallMinSet ? Math.Min(LeftCurrentMinPressure, LeftOverallMinPressure) : LeftCurrentMinPressure;
                            m_bLeftOverallMinSet = true;
                        }
                        // Set for every accepted frame, also outside live and record mode.
                        LeftFrameCounter = frameCounter;
                    }
                }
            } catch (Exception ex) {
                Logger.LogException("OnLeftStatisticDataReceivedAsync(...) failed!", ex);
            }
        }

        /// <summary>
        /// Right-side counterpart of OnLeftStatisticDataReceived, serialized by
        /// DeviceRightStatsCalcLock; here frames are ignored while the calibration state is
        /// NeutralPressureLeft.
        /// </summary>
        private void OnRightStatisticDataReceived(float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure,
                                                                    double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter) {
            try {
                lock (DeviceRightStatsCalcLock) {
                    if (m_eCalibrationState != PressureCalibrationState.NeutralPressureLeft) {
                        RightCurrentAvgPressure = avgPressure;
                        RightCurrentTtlPressure = ttlFrontPressure + ttlBackPressure;
                        RightCurrentTtlFrontPressure = ttlFrontPressure;
                        RightCurrentTtlBackPressure = ttlBackPressure;
                        RightCurrentAvgPressureArea = pressureArea;
                        RightCurrentAvgPressureAreaCM2 = pressureAreaMM2 / 100d;
                        RightCurrentMaxPressure = maxPressure;
                        RightCurrentMinPressure = minPressure;

                        // Same rule as on the left: current values are always set, windows and
                        // overall values only advance in live or record mode.
                        if (IsLiveModeRunning || IsRecordModeRunning) {
                            double ttlRightAvgPressures = 0;
                            // Drop-oldest window bounded by RightCueLength, which likewise needs
                            // to be at least 1 to avoid RemoveAt(0) on an empty list.
                            if (m_lstRightAvgValues.Count >= RightCueLength) {
                                m_lstRightAvgValues.RemoveAt(0);
                            }
                            m_lstRightAvgValues.Add(avgPressure);

                            for (int i = 0; i < m_lstRightAvgValues.Count; i++)
                                ttlRightAvgPressures += m_lstRightAvgValues[i];

                            double ttlRightTtlFrontPercent = 0;
                            if (m_lstRightTtlFrontPercentValues.Count >= RightCueLength) {
                                m_lstRightTtlFrontPercentValues.RemoveAt(0);
                            }
                            m_lstRightTtlFrontPercentValues.Add(RightCurrentTtlFrontPressurePercent);
                            for (int i = 0; i < m_lstRightTtlFrontPercentValues.Count; i++)
                                ttlRightTtlFrontPercent += m_lstRightTtlFrontPercentValues[i];

                            double ttlRightTtlBackPercent = 0;
                            if (m_lstRightTtlBackPercentValues.Count >= RightCueLength) {
                                m_lstRightTtlBackPercentValues.RemoveAt(0);
                            }
                            m_lstRightTtlBackPercentValues.Add(RightCurrentTtlBackPressurePercent);
                            for (int i = 0; i < m_lstRightTtlBackPercentValues.Count; i++)
                                ttlRightTtlBackPercent += m_lstRightTtlBackPercentValues[i];

                            // Each right list was just given an element, so none of these
                            // divisions has a count of zero.
                            RightOverallAvgPressure = (float)(ttlRightAvgPressures / m_lstRightAvgValues.Count);
                            RightOverallTtlFrontPressurePercent = ttlRightTtlFrontPercent / m_lstRightTtlFrontPercentValues.Count;
                            RightOverallTtlBackPressurePercent = ttlRightTtlBackPercent / m_lstRightTtlBackPercentValues.Count;
                            RightOverallTtlPressurePercent = (RightOverallTtlFrontPressurePercent + RightOverallTtlBackPressurePercent) / 2;
                            // Same halving update as on the left, with integer truncation for the
                            // pixel area: old 10 and new 15 give 12.
                            RightOverallAvgPressureArea = (RightOverallAvgPressureArea + pressureArea) / 2;
                            RightOverallAvgPressureAreaCM2 = (RightOverallAvgPressureAreaCM2 + (pressureAreaMM2 / 100d)) / 2;
                            // Max only grows and Min takes the first frame after a reset, as on
                            // the left side.
                            RightOverallMaxPressure = Math.Max(RightCurrentMaxPressure, RightOverallMaxPressure);
                            // The first frame after a reset seeds the right minimum, later frames
                            // can only lower it.
                            RightOverallMinPressure = m_bRightOverallMinSet ? Math.Min(RightCurrentMinPressure, RightOverallMinPressure) : RightCurrentMinPressure;
                            m_bRightOverallMinSet = true;
                        }
                        // Advanced for each accepted right frame regardless of mode.
                        RightFrameCounter = frameCounter;
                    }
                }
            } catch (Exception ex) {
                Logger.LogException("OnLeftStatisticDataReceivedAsync(...) failed!", ex);
            }
        }

        /// <summary>
        /// Restores a row to m_InitialStatisticBrush by delegating to
        /// SetStatisticViewRowHighlighting with that brush.
        /// </summary>
        private void ResetStatisticViewRowHighlighting(StatisticViewRow row, int streamIdx) {
            SetStatisticViewRowHighlighting(row, streamIdx, m_InitialStatisticBrush);
        }

        /// <summary>
        /// For a single row the row label always takes the brush, while the left or right current
        /// value text is recolored only outside comparison mode and only for stream 0 or 1; any
        /// other stream index changes just the label. Rows not listed fall to the default branch
        /// and change nothing.
        /// </summary>
        private void SetStatisticViewRowHighlighting(StatisticViewRow row, int streamIdx, SolidColorBrush highlightBrush) {
            switch (row) {
                case StatisticViewRow.Minimum:
                    MinPressureLabel.Foreground = highlightBrush;
                    if (!VisuPressApp.IsComparisionModeRunning) {
                        if (streamIdx == 0) {
                            LeftCurrentMinPressureText.Foreground = highlightBrush;
                        } else if (streamIdx == 1) {
                            RightCurrentMinPressureText.Foreground = highlightBrush;
                        }
                    }
                    break;
                case StatisticViewRow.Maximum:
                    MaxPressureLabel.Foreground = highlightBrush;
                    if (!VisuPressApp.IsComparisionModeRunning) {
                        if (streamIdx == 0) {
                            LeftCurrentMaxPressureText.Foreground = highlightBrush;
                        } else if (streamIdx == 1) {
                            RightCurrentMaxPressureText.Foreground = highlightBrush;
                        }
                    }
                    break;
                case StatisticViewRow.Average:
                    AvgPressureLabel.Foreground = highlightBrush;
                    if (!VisuPressApp.IsComparisionModeRunning) {
                        if (streamIdx == 0) {
                            LeftCurrentAvgPressureText.Foreground = highlightBrush;
                        } else if (streamIdx == 1) {
                            RightCurrentAvgPressureText.Foreground = highlightBrush;
                        }
                    }
                    break;
                case StatisticViewRow.Area:
                    AvgPressureAreaLabel.Foreground = highlightBrush;
                    if (!VisuPressApp.IsComparisionModeRunning) {
                        if (streamIdx == 0) {
                            LeftCurrentAvgPressureAreaText.Foreground = highlightBrush;
                        } else if (streamIdx == 1) {
                            RightCurrentAvgPressureAreaText.Foreground = highlightBrush;
                        }
                    }
                    break;
                // All recolors the four labels and the selected stream's four value texts without
                // checking comparison mode, unlike the single-row cases.
                case StatisticViewRow.All:
                    MinPressureLabel.Foreground = highlightBrush;
                    MaxPressureLabel.Foreground = highlightBrush;
                    AvgPressureLabel.Foreground = highlightBrush;
                    AvgPressureAreaLabel.Foreground = highlightBrush;
                    if (streamIdx == 0) {
                        LeftCurrentMinPressureText.Foreground = highlightBrush;
                        LeftCurrentMaxPressureText.Foreground = highlightBrush;
                        LeftCurrentAvgPressureText.Foreground = highlightBrush;
                        LeftCurrentAvgPressureAreaText.Foreground = highlightBrush;
                    } else if (streamIdx == 1) {
                        RightCurrentMinPressureText.Foreground = highlightBrush;
                        RightCurrentMaxPressureText.Foreground = highlightBrush;
                        RightCurrentAvgPressureText.Foreground = highlightBrush;
                        RightCurrentAvgPressureAreaText.Foreground = highlightBrush;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The setter replaces the whole collection and notifies; InitVisualizationView writes
        /// elements 0 and 1 and reads one element per visualizer index, so the collection needs an
        /// entry for each of them.
        /// </summary>
        public ObservableCollection<System.Windows.Media.Color> VisualizationBorderColors {
            get => m_VisualizationBorderColors;
            set {
                m_VisualizationBorderColors = value;
                NotifyPropertyChanged(nameof(VisualizationBorderColors));
            }
        }

        /// <summary>
        /// InitVisualizationView writes the Value of the element at each new visualizer's index, so
        /// the collection must already hold one element per index.
        /// </summary>
        public ObservableCollection<ObservableBitmapSource> BorderImages {
            get => m_BorderImages;
            set {
                m_BorderImages = value;
                NotifyPropertyChanged(nameof(BorderImages));
            }
        }
        #endregion Background Worker Properties
        #region Initialization Methods
        #region Visualization Methods
        /// <summary>
        /// Sets up the visualizers and the view that depends on them: colors from resources, a new
        /// visualizer for each index not yet initialized, then the color scale, the horizontal
        /// position check, the COP mapping and the pressure unit. Any exception ends the remaining
        /// steps and is only logged, and the method returns true whether or not a step failed.
        /// </summary>
        public async Task<bool> InitVisualizationView() {
            try {
                // FindResource throws if a key is missing, which skips all later steps through the
                // catch.
                VisualizationBorderColors[0] = ((System.Windows.Media.SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color;
                VisualizationBorderColors[1] = ((System.Windows.Media.SolidColorBrush)FindResource("GaitProfileChart.RightDataColor")).Color;
                // The live marker list is emptied and hidden, and the change is announced by hand
                // because the list is modified in place.
                m_LiveMarkerList.Clear();
                IsLiveMarkerListVisible = false;
                NotifyPropertyChanged(nameof(LiveMarkerList));

                BlurEffect blurEffect = new BlurEffect();
                blurEffect.KernelType = KernelType.Gaussian;
                blurEffect.RenderingBias = RenderingBias.Quality;
                blurEffect.Radius = 2;

                // Indices that already have an initialized visualizer are left untouched,
                // including their event subscriptions.
                for (int visIdx = 0; visIdx < VizViewSingleton.VisualizationCount; ++visIdx) {
                    if (!VizViewSingleton.IsVisualizerInitialized(visIdx)) {
                        SensorVisualizationBase newVis = new SensorVisualizationBase(visIdx, VisualizationBorderColors[visIdx], -1);

                        // Position ids alternate by index parity, so index 3 gets 1 and index 4
                        // gets 0.
                        int newSensorPositionId = visIdx % 2;
                        // The device set's initial sensor data gets the new position id and the
                        // device parameters for its sensor type, that position, its variant and
                        // its hardware version before the visualizer is initialized with it.
                        MatrixSensorData sensorData = ConnectionManager.Connection.CurrentConnectedDeviceSet.InitialSensorData;
                        sensorData.SensorPositionId = newSensorPositionId;
                        sensorData.DeviceParameters = ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDeviceParameterVariant(sensorData.SensorTypeId,
                                                                                                                                      newSensorPositionId,
                                                                                                                                      sensorData.SensorVariantId,
                                                                                                                                      sensorData.SensorHWVersion);
                        await newVis.Initalize(sensorData);

                        // The visualizer is registered under its index only after its asynchronous
                        // initialization has been awaited, and its border image is then copied
                        // into BorderImages.
                        VizViewSingleton.SetVisualizer(visIdx, newVis);
                        BorderImages[visIdx].Value = VizViewSingleton.GetVisualizer(visIdx).BorderImage.Value;
                        // Detaching with -= before attaching with += keeps this page's handler
                        // from being subscribed twice to the same visualizer.
                        VizViewSingleton.GetVisualizer(visIdx).RemoveNewVizDataEvents();
                        VizViewSingleton.GetVisualizer(visIdx).OnNewVizDataReceivedEvent -= OnSensorVisDataReceivedAsync;
                        VizViewSingleton.GetVisualizer(visIdx).OnNewVizDataReceivedEvent += OnSensorVisDataReceivedAsync;

                        VizViewSingleton.GetVisualizer(visIdx).RemoveNewStatisticDataEvents();
                        VizViewSingleton.GetVisualizer(visIdx).OnNewStatisticDataReceivedEvent2 -= OnSensorStatisticDataReceivedAsync;
                        VizViewSingleton.GetVisualizer(visIdx).OnNewStatisticDataReceivedEvent2 += OnSensorStatisticDataReceivedAsync;
                        NotifyPropertyChanged(nameof(InterpolationModeButtonLabel));
                    }
                }

                RefreshCompleteVisDev();

                // ElementAt throws when CurrentColorScaleSettingIdx is outside the saved
                // preferences, which the catch logs.
                VizViewSingleton.SetNewColorScaleSetting(Properties.Settings.Default.ColorScaleSettingPreferences.ElementAt(CurrentColorScaleSettingIdx).Value);

                DrawColorScaleBitmapAndSetBuffer(ColorRampWidth, ColorRampHeight);

                // Only an even number of visualizers on a horizontally symmetric device set is
                // checked. Indices form pairs (0,1), (2,3) and so on, and a pair counts as
                // switched when the right index reports the Left position and the left index the
                // Right position. No switched pair sets SwitchedHorizontalPosition to false, all
                // switched sets it to true, and anything between sets MixedHorizontalPosition;
                // with four visualizers and one switched pair the result is mixed.
                if (VizViewSingleton.VisualizationCount % 2 == 0 && CurrentDeviceSetInfo.IsHorizontalSymmetric) {
                    int visPairCount = VizViewSingleton.VisualizationCount / 2;
                    int matchingSwitchCounter = 0;
                    for (int visPairIdx = 0; visPairIdx < visPairCount; ++visPairIdx) {
                        int leftViewIdx = visPairIdx * 2;
                        int rightViewIdx = (visPairIdx * 2) + 1;
                        if (VizViewSingleton.IsVisualizerInitialized(leftViewIdx) && VizViewSingleton.IsVisualizerInitialized(rightViewIdx) &&
                            VizViewSingleton.GetVisualizer(rightViewIdx).SensorDataInfos.SensorPositionId == (int)ViewLocation.Left &&
                            VizViewSingleton.GetVisualizer(leftViewIdx).SensorDataInfos.SensorPositionId == (int)ViewLocation.Right) {
                            ++matchingSwitchCounter;
                        }
                    }

                    if (matchingSwitchCounter == 0) {
                        SwitchedHorizontalPosition = false;
                    } else if (matchingSwitchCounter == visPairCount) {
                        SwitchedHorizontalPosition = true;
                    } else {
                        MixedHorizontalPosition = true;
                    }
                }

                // The COP coordinate mapping is generated only for a uniform layout, using the
                // switched flag found above.
                if (!MixedHorizontalPosition) {
                    GenerateCOPSensorCoordinateMapping(SwitchedHorizontalPosition);
                }

                UpdatePressureUnit();
            } catch (Exception ex) {
                Logger.LogException("InitVisualizationView(...) failed!", ex);
            }
            return true;
        }

        /// <summary>
        /// Despite the name this runs synchronously. The first argument indexes both VisImageBuffer
        /// and VisCtrls, so it must be valid for each; an invalid one throws and is logged. The
        /// image array is kept in VisImageBuffer only while neither live nor record mode runs, but
        /// the control is updated in every mode.
        /// </summary>
        public void OnSensorVisDataReceivedAsync(int sensorPositionId, byte[] imageDataArray, int imageArrayWidth, int imageArrayHeight) {
            try {
                if (!IsLiveModeRunning && !IsRecordModeRunning) {
                    VisImageBuffer[sensorPositionId] = imageDataArray;
                }

                // update the control
                VisCtrls[sensorPositionId].RenderWidth = imageArrayWidth;
                VisCtrls[sensorPositionId].RenderHeight = imageArrayHeight;
                // The bitmap is assigned after width and height, so the control already holds the
                // matching dimensions when the new data is set.
                VisCtrls[sensorPositionId].RenderBitmapSource = imageDataArray;
                // Only indices 0 and 1 have frame rate counters; frames for higher indices are
                // drawn but not counted.
                if (sensorPositionId == 0) {
                    FPSLeftViz.Calculate();
                } else if (sensorPositionId == 1) {
                    FPSRightViz.Calculate();
                }
            } catch (Exception ex) {
                Logger.LogException("OnSensorVizDataReceivedAsync(...) failed!", ex);
            }
        }
        #endregion Visualization Methods
        #endregion Initialization Methods
        #endregion public properties
    }
}

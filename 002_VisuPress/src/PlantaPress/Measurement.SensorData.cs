using FtdiCommunication;
using FtdiCommunication.MatrixSensor.IMU;
using Helpers;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Live sensor data rendering, record download end and disturbed live view of the PlantaPress page.
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        #region ConnectionManager_OnNewDataFromSensor

        /// <summary>
        /// Renders one visualization's values if the render-rate throttle and the change check both
        /// allow it.
        /// </summary>
        private async Task<bool> ConnectionManager_OnNewDataFromSensor(int sensorIdx, int streamVisIndex, float[] arrNewSensorValues, int sensorDataLength, DateTime timeStamp)
        {
            int visPerStream = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;
            // Same index mapping as in CheckMustRender. An index outside the connection count or
            // the visualization count is logged and rejected.
            int visIdx = sensorIdx * visPerStream + streamVisIndex;

            if (sensorIdx < 0 ||
                    sensorIdx >= ConnectionManager.Connection.Clients.ConnectionCount ||
                    visIdx < 0 ||
                    visIdx >= VizViewSingleton.VisualizationCount
                )
            {
                Logger.LogWarning("ConnectionManager_OnNewDataFromSensor called with invalid index, sensorIdx =  {0} and visIdx {1}", sensorIdx, visIdx);
                return false;
            }

            var myTimer = new System.Diagnostics.Stopwatch();

            if (VizViewSingleton.IsVisualizationRunning(visIdx))
            {
                // With -1 passed as the waiting time, the debug timing around the wait is skipped.
                int waitingTimeInMs = -1;
                if (waitingTimeInMs > 0)
                {
                    Logger.LogDebug("Duration mesurement:: ConnectionManager_OnNewDataFromSensor Wait for Rendering {0}ms (blocking) at time {1} at {2}", waitingTimeInMs, timeStamp.ToString("HH:mm:ss.ff"), DateTime.Now.ToString("HH:mm.ss.ff"));
                    myTimer.Start();
                }
                await VizViewSingleton.GetVisualizer(visIdx).WaitForCompleteRenderingAsync(waitingTimeInMs);
                if (waitingTimeInMs > 0)
                {
                    myTimer.Stop();
                    Logger.LogDebug("Duration mesurement:: ConnectionManager_OnNewDataFromSensor ready after {0}ms (blocking) at time {1} at {2}", myTimer.ElapsedMilliseconds, timeStamp.ToString("HH:mm:ss.ff"), DateTime.Now.ToString("HH:mm.ss.ff"));
                }
                
            }

            // CheckMustRender is evaluated only after CheckRenderRate has passed, so unchanged
            // data still uses up the render slot and is counted as played.
            if (CheckRenderRate(sensorIdx, visIdx) && CheckMustRender(sensorIdx, streamVisIndex, arrNewSensorValues))
            {
                var currentVisSettings = VizViewSingleton.GetVisualizer(visIdx);

                int maxMasspointsOnVisualizer = currentVisSettings.MaxMasspointsRealizedOnVisualization;
                MaxMasspointsOnVisualizerDefinedByTime = false;

                Logger.LogDebug("ConnectionManager_OnNewDataFromSensor called to Sensor {0} for vis {1}, with {2}/{3}/{4}", sensorIdx, visIdx, ((maxMasspointsOnVisualizer == 1) ? "TAWL" : ((maxMasspointsOnVisualizer == 4) ? "TAVL" : ((maxMasspointsOnVisualizer == 9) ? "GREY" : (maxMasspointsOnVisualizer + " masspoints")))), ((MaxMasspointsOnVisualizerDefinedByTime) ? "auto" : "manual"), CurrentVisualizationMode);

                bool bSkipFrame = false;
                if (MaxMasspointsOnVisualizerDefinedByTime) // => Auto mode => masspoint from 16 to 196 for anti aliasing (256 maybe to performance heavy)
                {
                    bool bNumValuesAreInWrongRange = false;
                    int newMaxMasspointCount = FunctionHelper.GetMaxMasspointsValueOnVisualizer(arrNewSensorValues, currentVisSettings.RenderParameter, 16, 196);
                    float uniqueSensorValues = arrNewSensorValues.Distinct().Where(x => x > 0).Count();

                    if (newMaxMasspointCount < uniqueSensorValues)   // not every value is shown => use best value
                    {
                        newMaxMasspointCount = FunctionHelper.GetNumBestBilinearResults((int)uniqueSensorValues);
                        Logger.LogDebug("Use best value for !@!= " + newMaxMasspointCount + " for defined value => " + uniqueSensorValues);
                    }
                    else
                    {
                        Logger.LogDebug("Uses2 == " + uniqueSensorValues);
                        newMaxMasspointCount = (int)uniqueSensorValues;
                    }

                    if (MaxMasspointsSensor == null || MaxMasspointsSensor.Length != newMaxMasspointCount)
                    {
                        if (bNumValuesAreInWrongRange)
                        {
                            if (MaxMasspointsSensor == null || MaxMasspointsSensor.Length != 16)
                            {
                                newMaxMasspointCount = 16;
                            }
                            else
                            {
                                bSkipFrame = true;
                            }
                        }
                        if (newMaxMasspointCount == 9)   // special checking for greyscale rendering
                        {
                            if (MinRenderRateInMs > 30)   // enough timegap to update to grey mode
                            {
                                MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);

                                currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                                Logger.LogDebug("Skips bilinear interpolation and switch to only GREYSCALE values", newMaxMasspointCount);
                                // After switching to greyscale, this frame is not rendered. The
                                // next accepted frame uses the new mode.
                                return true;
                            }
                            else
                            {
                                Logger.LogDebug("NOT UPDATED to grey rendering bacause MinRenderRateInMs <= {0}", MinRenderRateInMs);
                            }
                        }
                        else if (newMaxMasspointCount == 1)   // special checking for touch area white cross rendering
                        {
                            // Switching to the touch-area mode needs a MinRenderRateInMs above 16
                            // ms. The greyscale switch needs more than 30 ms.
                            if (MinRenderRateInMs > 16)   // enough timegap to update to taw/cgrey mode
                            {
                                MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);

                                currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                                Logger.LogDebug("Skips bilinear interpolation and switch to only TAW values", newMaxMasspointCount);
                                return true;
                            }
                            else
                            {
                                Logger.LogDebug("NOT UPDATED to TACwhite rendering bacause MinRenderRateInMs <= {0}", MinRenderRateInMs);
                            }
                        }

                        if (bNumValuesAreInWrongRange)
                        {
                            if (MaxMasspointsSensor == null || MaxMasspointsSensor.Length != 16)
                            {
                                MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);
                                currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                                Logger.LogDebug("Skips each value because of non matching masspoints => LIMIT to 16 masspoints", newMaxMasspointCount);
                            }
                            else
                            {
                                Logger.LogDebug("Skips each value because of non matching masspoints => KEEP THE OLD Masspoints", newMaxMasspointCount);
                            }
                        }
                        else
                        {
                            MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);
                            currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                            Logger.LogDebug("Change render values for MaxMasspointsSensor limitation to " + newMaxMasspointCount);
                        }
                    }
                }

                if (!bSkipFrame)
                {
                    myTimer.Restart();
                    // render all visualization
                    myTimer.Start();
                    myTimer.Restart();
                    // Render returns false while the previous render of this control is still
                    // running. The frame is then counted as dropped and still reported as handled.
                    // No hook runs on the raw values before rendering.
                    bool bRendered = VisCtrls[visIdx].Render(arrNewSensorValues, null);
                    myTimer.Stop();
                    Logger.LogDebug("Rendering needs {0}ms", myTimer.ElapsedMilliseconds);
                    if (!bRendered)
                    {
                        DroppedFrames[visIdx]++;
                        return true;   // can not be rendered because last render iteration is not over, is skipped
                    }

                    // The mouse-over buffer and the FPS info are updated only after a successful
                    // render.
                    SetPositionSpecific_MouseOverBuffer(visIdx, VisCtrls[visIdx].LastRenderedBitmap);
                    SetPositionSpecific_VisFPSInfo(visIdx);
                    SetPositionSpecific_DataFPSInfo(visIdx);
                }
            }
            return true;
        }

        #endregion ConnectionManager_OnNewDataFromSensor

        #region Record download

        /// <summary>
        /// Called by the connection manager when the record download of one sensor connection ended;
        /// hands the downloaded data to <see cref="ConnectionManager_OnEndRecordTransferData"/>.
        /// </summary>
        private Task OnDownloadRecordFinished(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex,
            SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData,
            SortedDictionary<DateTime, MatrixIMUData> newDownloadedRecordIMUData,
            Dictionary<string, string> newDownloadedRecordInfo,
            Dictionary<ushort, byte[]> newDownloadedSensorInfo,
            float[] newDownloadedSensorTara,
            bool finishedSuccessful)
        {
            ConnectionManager_OnEndRecordTransferData(sender, nSensorConnectionIndex, newDownloadedRecordPressureData, newDownloadedRecordIMUData, finishedSuccessful, newDownloadedSensorInfo, newDownloadedSensorTara, newDownloadedRecordInfo);
            return Task.CompletedTask;
        }

        #endregion Record download

        #region Disturbed live view

        /// <summary>
        /// Shows the live view as disturbed while a sensor is charging, or as undisturbed when it is not.
        /// </summary>
        private void ShowIsChargingInDisturbedMode(bool bIsCharging)
        {
            ViewModeFlag_LiveDisturbed_Visibility = bIsCharging ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the live view as disturbed because the device reports that it is stationary.
        /// </summary>
        private void ShowIsStationaryInDisturbedMode()
        {
            ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;
        }

        #endregion Disturbed live view
    }
}

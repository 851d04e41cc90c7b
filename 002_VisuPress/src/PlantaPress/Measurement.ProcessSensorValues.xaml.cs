/*
 * Routes externally named button presses to the page's toolbar, colour-scale and mode handlers. It
 * also turns one frame of raw sensor values into a rendered pressure image, with statistics and a
 * masspoint trail. ButtonPressed resolves a button by name and reports whether a handler took it.
 * ProcessSensorValues works per display position, guarded by the shared RenderingSensor flag
 * array. A frame that arrives while its position is still rendering is dropped and only counted
 * for the FPS readout. Accepted frames pass CheckMustRender and CheckRenderRate before the buffer
 * is computed and handed to the Direct2D control under AsyncLockRenderingVisualizer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppPage;
using VisuPressPlugins;

namespace VisuPress.PlantaPress {
    public partial class Measurement : PlantaPressPageBase,
                                       IVisuPressPage, ITranslation, ILoadFiles,
                                       ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin,
                                       ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin,
                                       ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin,
                                       ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin {
        /// <summary>
        /// Returns the handler's result when a button of that name is found, and false for a name
        /// that matches nothing. SingleOrDefault throws if two buttons in one collection share the
        /// name.
        /// </summary>
        public async Task<bool> ButtonPressed(string btnName, bool newState) {
            var btn = this.m_AnalyseToolBarButtons.Keys.SingleOrDefault(it => it.Name == btnName);
            if (btn != null) {
                btn.Tag = "called by proxy";
                // The Tag is overwritten before delegating, so the button's previous Tag value is
                // lost.
                return await this.AnalyseToolbarButtonPressed(btn);
            } else {
                btn = this.m_lstScaleColorSettingButtons.SingleOrDefault(it => it.Name == btnName);
                if (btn != null) {
                    // The button's position in the list is the colour-scale setting index, so the
                    // third button in the list selects setting 2.
                    int nIdx = this.m_lstScaleColorSettingButtons.IndexOf(btn);
                    return await this.SetCurrentColorScaleSettingIdxAsync(nIdx);
                } else if (btnName == "SetReferenceMarkerModeButton") {
                    // No sender is passed, and the requested state reaches the click handler
                    // through the Handled flag of a synthetic Click event args object.
                    this.SetMarkerMode_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
                    return true;
                } else if (btnName == "SwitchTaraButton") {
                    this.SwitchTaraButton_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
                    return true;
                } else if (btnName == "MasspointsButton") {
                    this.MasspointsButton_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
                    return true;
                } else if (btnName == "LiveCopButton") {
                    this.LiveCopButton_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when a frame was drawn or when CheckMustRender decided nothing needed
        /// drawing. Returns false when the frame was rejected, dropped as busy, throttled by the
        /// render rate or failed. Exceptions, including cancellation, are swallowed and end in
        /// false.
        /// </summary>
        private async Task<bool> ProcessSensorValues(int sensorIdx, float[] arrNewSensorValues, int streamVisIndex, DateTime timeStamp) {
            if (!this.CurrentDeviceSetInfo.IsSensorDataDefined(sensorIdx))
                return false;

            // The sensor's horizontal position selects the display slot, 0 or 1 in the reset logic
            // below, and indexes the per-position arrays.
            int nSensorPosition = (int)this.CurrentDeviceSetInfo.GetHorizontalPosition(sensorIdx);
            if (nSensorPosition < 0)
                return false;

            try {
                if (sensorIdx < 0 || sensorIdx > this.ConnectionManager.Connection.Clients.ConnectionCount)
                    return true;

                if (nSensorPosition < 0 || nSensorPosition > this.VizViewSingleton.VisualizationCount)
                    return true;

                // While a live, record or play mode runs, the code clears a display whose partner
                // client is not streaming and drops frames for a position that is still rendering.
                if (this.IsLiveModeRunning || this.IsRecordModeRunning || this.IsPlayModeRunning) {
                    bool bMustReset = false;
                    if (!this.IsPlayModeRunning) {
                        // Each other client that is not both compatibly connected and streaming
                        // triggers a reset to plain white of the display opposite this sensor's
                        // position.
                        for (int n = 0; n < this.ConnectionManager.Connection.Clients.ConnectionCount; ++n) {
                            if (n == sensorIdx)
                                continue;

                            if (this.ConnectionManager.Connection.IsCompatibleClientAndSensorConnected(n) &&
                                this.ConnectionManager.Measure.IsDataStreamingStarted(n))
                                continue;


                            if (n < 0 && n >= this.VisCtrls.Length)
                                continue;

                            if (nSensorPosition == 0) {
                                this.VisCtrls[1].ResetVisualization(Colors.White);
                            } else if (nSensorPosition == 1) {
                                this.VisCtrls[0].ResetVisualization(Colors.White);
                            }
                        }
                    } else {
                        // In play mode, a paused player forces this frame through even if the
                        // position is flagged busy.
                        if (!this.IsPlaying)
                            bMustReset = true;
                    }

                    // When the position is already rendering, the frame is discarded. Only the
                    // left or right read-rate counter is advanced on the UI thread, chosen by
                    // sensor index 0 versus any other.
                    if (this.RenderingSensor[nSensorPosition] && !bMustReset) {
                        if (sensorIdx == 0) {
                            await this.Dispatcher.InvokeAsync(() => {
                                this.FPSLeftRead.Calculate();
                            });
                        } else {
                            await this.Dispatcher.InvokeAsync(() => {
                                this.FPSRightRead.Calculate();
                            });
                        }
                        await Task.Delay(1); // notwendig!!!!


                        return false;
                    }
                }

                var Vis = this.VizViewSingleton.GetVisualizer(nSensorPosition);
                // Marks the position busy. Every exit path after this point clears the flag again;
                // otherwise all later frames for this position would be dropped at the busy check
                // above.
                this.RenderingSensor[nSensorPosition] = true;
                if (this.CurrentDeviceSetInfo != null && this.CheckInputSizeForVisualization(nSensorPosition, arrNewSensorValues.Length) && Vis != null && Vis.IsInitialized) {
                    var ct = this.VizualizationCancellationTokenSource.Token;
                    // A cancelled token throws here, and the catch below clears the busy flag, so
                    // the method returns false.
                    ct.ThrowIfCancellationRequested();

                    await this.SetPositionSpecific_DataFPSInfo(nSensorPosition);
                    if (this.CheckMustRender(sensorIdx, streamVisIndex, arrNewSensorValues)) {
                        var pressureSensorThresholdParameters = this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorThresholdParameters;
                        bool bOnlyBody = false;
                        // Statistics are computed for every frame accepted by CheckMustRender,
                        // even when the render-rate check then skips drawing it.
                        Vis.CalculateStatisticData(nSensorPosition, arrNewSensorValues, pressureSensorThresholdParameters, bOnlyBody, Vis.FrontCellsStartIndex);
                        if (this.CheckRenderRate(sensorIdx, nSensorPosition)) {
                            // The lock serialises buffer computation and control updates across
                            // concurrent calls. The FPS update that needs await stays outside the
                            // lock, because C# forbids await inside a lock.
                            lock (this.AsyncLockRenderingVisualizer) {
                                byte[] arrVisualizationBuffer = Vis.ComputeVizualizationDirect(arrNewSensorValues, this.MINSCALE, this.MAXSCALE);
                                if (arrVisualizationBuffer == null) {
                                    this.RenderingSensor[nSensorPosition] = false;
                                    return false;
                                } else {
                                    Direct2D.Controls.PressureVisualization.D2DVisualizationCtrlSensor VizCtrl = null;
                                    if (!this.GetPositionSpecific_VisCtrl(nSensorPosition, out VizCtrl)) {
                                        this.RenderingSensor[nSensorPosition] = false;
                                        return false;
                                    }

                                    // The mouse-over buffer is refreshed only when neither live
                                    // nor record mode runs.
                                    if (!this.IsLiveModeRunning && !this.IsRecordModeRunning)
                                        this.SetPositionSpecific_MouseOverBuffer(nSensorPosition, arrVisualizationBuffer);

                                    VizCtrl.RenderWidth = (int)Vis.VisualizationImageSize.Width;
                                    VizCtrl.RenderHeight = (int)Vis.VisualizationImageSize.Height;

                                    var ptCurrentMasspoint = Vis.FastCalculateCurrentMasspoint(arrNewSensorValues, pressureSensorThresholdParameters, false);
                                    // Without a masspoint, the point (-1, -1) is used, so the
                                    // history still gets one entry for this frame.
                                    if (!ptCurrentMasspoint.HasValue)
                                        ptCurrentMasspoint = new Point(-1.0, -1.0);

                                    // The history is trimmed either by a time window or by a count
                                    // taken from settings. The per-position timestamp is passed by
                                    // ref so that the helper can update it.
                                    if (this.MaxMasspointsOnVisualizerDefinedByTime)
                                        VizCtrl.MasspointHistory = this.HandleMasspointsByTime(ref this.VisMasspointTimestamps[nSensorPosition], VizCtrl.MasspointHistory, timeStamp,
                                            new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F((float)ptCurrentMasspoint.Value.X, (float)ptCurrentMasspoint.Value.Y), Properties.Settings.Default.MaxMasspointsOnVisualizerTimeInMs);
                                    else
                                        VizCtrl.MasspointHistory = this.HandleMasspointsByCount(ref this.VisMasspointTimestamps[nSensorPosition], VizCtrl.MasspointHistory, timeStamp,
                                            new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F((float)ptCurrentMasspoint.Value.X, (float)ptCurrentMasspoint.Value.Y), Properties.Settings.Default.MaxMasspointsOnVisualizerCount);

                                    // ToArray snapshots the history into the cache. The record
                                    // buffer keeps the caller's array itself, so later changes to
                                    // that array show there.
                                    this.MassPointsOnVisCache[nSensorPosition] = VizCtrl.MasspointHistory.ToArray();
                                    this.SensorValueRecordBuffer[nSensorPosition] = arrNewSensorValues;
                                    VizCtrl.RenderBitmapSource = arrVisualizationBuffer;
                                }
                            }

                            await this.SetPositionSpecific_VisFPSInfo(nSensorPosition);

                            this.RenderingSensor[nSensorPosition] = false;

                            return true;
                        } else {
                            await Task.Delay(1); // notwendig!!!!

                            this.RenderingSensor[nSensorPosition] = false;
                            return false;
                        }
                    } else {
                        await this.SetPositionSpecific_VisFPSInfo(nSensorPosition);

                        await Task.Delay(1); // notwendig!!!!

                        this.RenderingSensor[nSensorPosition] = false;
                        return true;
                    }
                } else {
                    this.RenderingSensor[nSensorPosition] = false;
                    return false;
                }
            } catch (Exception) {
                this.RenderingSensor[nSensorPosition] = false;
            } finally {
                // Runs on every exit, including returns from inside the try, and adds a 1 ms yield
                // after each call.
                await Task.Delay(1);
            }

            this.RenderingSensor[nSensorPosition] = false;
            return false;
        }
    }
}

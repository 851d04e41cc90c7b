/*
 * Renders one incoming frame of sensor values into a pressure visualization control on the seat
 * mat measurement page. A sensor index and a stream position are mapped to a flat visualizer slot,
 * and the frame is dropped if that slot is still busy. Otherwise statistics are computed and, when
 * the render rate allows, an image buffer is built, the masspoint history is updated and the
 * bitmap is handed to the control. RenderingSensor serves as a per-slot busy flag shared between
 * overlapping calls. Drawing runs under AsyncLockRenderingVisualizer, so a slot's bitmap,
 * masspoint history and caches are written together.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Direct2D.Controls.PressureVisualization;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using MeasuringComponents;
using VisuPressPlugins;
using VisuPress.Properties;
using Point = System.Windows.Point;
using Colors = System.Windows.Media.Colors;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Render Frame in Separate Task

        /// <summary>
        /// Renders a frame in separate task.
        /// </summary>
        /// <param name="sensorIdx">Idx of Sensor.</param>
        /// <param name="streamVisIndex">Corresponds to Design of Visualiation Grid. (Render into left, right or whole visualizer/d2d visualization control)</param>
        /// <param name="arrNewSensorValues">Array containing new sensor values.</param>
        /// <param name="timeStamp">Timestamp of arrNewSensorValues.</param>
        private async Task<bool> RenderFrameInSeparateTask(int sensorIdx, int streamVisIndex, float[] arrNewSensorValues, DateTime timeStamp)
        {
            // Frames for a sensor index without defined sensor data are rejected before any slot
            // is computed.
            if (!CurrentDeviceSetInfo.IsSensorDataDefined(sensorIdx))
                return false;

            // Integer division gives the number of visualizers per sensor connection. For example,
            // 4 visualizations over 2 connections gives 2, so sensorIdx 1 with streamVisIndex 0
            // maps to slot 2.
            var streamVisCount = this.VizViewSingleton.VisualizationCount / (int)this.CurrentDeviceSetInfo.SensorConnectionCount;
            var sensorVisIndex = sensorIdx * streamVisCount + streamVisIndex;
            // A negative slot is rejected here, before any per-slot array is indexed.
            if (sensorVisIndex < 0)
                return false;

            try
            {
                // The inner catch swallows any exception, including a cancellation, and clears the
                // slot's busy flag. The outer finally adds a 1 ms delay on every exit.
                try
                {
                    // Do Some Testing and skip if necessary.
                    if (sensorIdx < 0 || sensorIdx > this.ConnectionManager.Connection.Clients.ConnectionCount)
                        return true;
                    // Out-of-range sensor or slot indices return true, so the caller treats the
                    // frame as handled although nothing is drawn.
                    if (sensorVisIndex < 0 || sensorVisIndex > this.VizViewSingleton.VisualizationCount)
                        return true;
                    // The busy-slot check only applies while live, record or play mode runs. In
                    // any other state the frame goes straight to rendering.
                    if (this.IsLiveModeRunning || this.IsRecordModeRunning || this.IsPlayModeRunning)
                    {
                        // This flag is set only when play mode is running but not playing. It
                        // bypasses the busy check, so a paused frame is drawn even if the slot is
                        // flagged.
                        bool bIsInputForClientInvalidated = false;

                        if (!this.IsPlayModeRunning)
                        {
                            // check if client connection is still streaming data?
                            for (int n = 0; n < this.ConnectionManager.Connection.Clients.ConnectionCount; n++)
                            {
                                if (n != sensorIdx)
                                {
                                    // Outside play mode, each other connection that lost its
                                    // compatible sensor or stopped streaming has its two controls
                                    // cleared to white.
                                    if (!this.ConnectionManager.Connection.IsCompatibleClientAndSensorConnected(n) || !this.ConnectionManager.Measure.IsDataStreamingStarted(n))
                                    {
                                        int visPos = this.CurrentDeviceSetInfo.GetVisualizationPos(n);
                                        // Each connection owns two adjacent controls. For example,
                                        // n = 1 maps to controls 2 (top) and 3 (bottom).
                                        var nTopIndex = n * 2;
                                        var nBottomIndex = n * 2 + 1;
                                        if (nTopIndex >= 0 && nTopIndex < this.VisCtrls.Length)
                                            this.VisCtrls[nTopIndex].ResetVisualization(Colors.White);
                                        if (nBottomIndex >= 0 && nBottomIndex < this.VisCtrls.Length)
                                            this.VisCtrls[nBottomIndex].ResetVisualization(Colors.White);
                                    }
                                }
                            }
                        }
                        else if (this.IsPlaying)
                        {
                        }
                        else
                            bIsInputForClientInvalidated = true;

                        // While an earlier frame for this slot is still rendering, the new frame
                        // is dropped. It still counts toward the read FPS of device 0, or of
                        // device 1 for any other sensor index.
                        if (this.RenderingSensor[sensorVisIndex] && !bIsInputForClientInvalidated)
                        {
                            // Increase FPS-Counter (Measurement FPS)
                            if (sensorIdx == 0)
                            {
                                // The FPS counters are updated through the dispatcher, so the
                                // calculation runs on the UI thread.
                                await this.Dispatcher.InvokeAsync(() => this.FPSDevice0Read.Calculate());
                            }
                            else
                            {
                                await this.Dispatcher.InvokeAsync(() => this.FPSDevice1Read.Calculate());
                            }
                            await Task.Delay(1);
                            return false;
                        }
                    }

                    SensorVisualizationBase visualizer = this.VizViewSingleton.GetVisualizer(sensorVisIndex);
                    // The slot is marked busy here. Every exit after this point clears the flag
                    // again.
                    this.RenderingSensor[sensorVisIndex] = true;
                    // Rendering requires the input length to match the slot and an initialized
                    // visualizer. Otherwise the frame is discarded with false.
                    if (this.CurrentDeviceSetInfo != null && this.CheckInputSizeForVisualization(sensorVisIndex, arrNewSensorValues.Length) && visualizer != null && visualizer.IsInitialized)
                    {
                        var taskCancel = this.VizualizationCancellationTokenSource.Token;
                        // Cancellation throws here and is caught below, which frees the slot.
                        taskCancel.ThrowIfCancellationRequested();

                        // The data FPS info is updated for every accepted frame, whether or not it
                        // is drawn.
                        await this.SetPositionSpecific_DataFPSInfo(sensorVisIndex);
                        // If this frame need not be rendered, the else branch only refreshes the
                        // visualization FPS and returns true.
                        if (this.CheckMustRender(sensorIdx, streamVisIndex, arrNewSensorValues))
                        {
                            var td = this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorIdx);
                            var thrshPara = td.SensorThresholdParameters;
                            bool useFrontSensor = false;
                            // Statistics are computed for every frame that must render, even one
                            // that the render rate later skips. Front-sensor handling is off.
                            visualizer.CalculateStatisticData(sensorVisIndex, 
                                arrNewSensorValues, 
                                thrshPara, 
                                useFrontSensor, 
                                visualizer.FrontCellsStartIndex);
                            // When the render rate rejects this frame, it returns false after a
                            // short delay without drawing.
                            if (CheckRenderRate(sensorIdx, sensorVisIndex))
                            {
                                lock (this.AsyncLockRenderingVisualizer)
                                {
                                    // The image is built from the raw values, scaled between
                                    // MINSCALE and MAXSCALE.
                                    byte[] imageBuffer = visualizer.ComputeVizualizationDirect(arrNewSensorValues, this.MINSCALE, this.MAXSCALE);
                                    if (imageBuffer == null)
                                    {
                                        // No needed but easier to read
                                        this.RenderingSensor[sensorVisIndex] = false;
                                        return false;
                                    }

                                    D2DVisualizationCtrlSensor visCtrl;
                                    // Without a control for this slot there is nothing to draw
                                    // into, so the frame is abandoned.
                                    if (!this.GetPositionSpecific_VisCtrl(sensorVisIndex, out visCtrl))
                                    {
                                        this.RenderingSensor[sensorVisIndex] = false;
                                        return false;
                                    }

                                    // Mouseover Memory
                                    if (!this.IsLiveModeRunning && !this.IsRecordModeRunning)
                                        this.SetPositionSpecific_MouseOverBuffer(sensorVisIndex, imageBuffer);

                                    // Before this, the buffer is kept for mouse-over lookups only
                                    // when neither live nor record mode runs. The control's render
                                    // size comes from the visualizer image size, truncated to
                                    // integers.
                                    visCtrl.RenderWidth = (int)visualizer.VisualizationImageSize.Width;
                                    visCtrl.RenderHeight = (int)visualizer.VisualizationImageSize.Height;

                                    // When no masspoint is found, (-1, -1) is used instead and
                                    // still enters the history.
                                    var positionOpt = visualizer.FastCalculateCurrentMasspoint(arrNewSensorValues, thrshPara, false);
                                    if (!positionOpt.HasValue)
                                        positionOpt = new Point(-1, -1);

                                    // Masspoint history handling ...
                                    if (this.MaxMasspointsOnVisualizerDefinedByTime)
                                    {
                                        // The history is pruned by age in milliseconds. The slot's
                                        // timestamp entry is passed by reference so the helper can
                                        // replace it.
                                        visCtrl.MasspointHistory = this.HandleMasspointsByTime(
                                            ref this.VisMasspointTimestamps[sensorVisIndex],
                                            visCtrl.MasspointHistory,
                                            timeStamp,
                                            new Point2F((float)positionOpt.Value.X, (float)positionOpt.Value.Y),
                                            Settings.Default.MaxMasspointsOnVisualizerTimeInMs);
                                    }
                                    else
                                    {
                                        // Otherwise the history is limited to a maximum number of
                                        // points.
                                        visCtrl.MasspointHistory = this.HandleMasspointsByCount(
                                            ref this.VisMasspointTimestamps[sensorVisIndex],
                                            visCtrl.MasspointHistory,
                                            timeStamp,
                                            new Point2F((float)positionOpt.Value.X, (float)positionOpt.Value.Y),
                                            Settings.Default.MaxMasspointsOnVisualizerCount);
                                    }
                                    // A separate array snapshot of the history is cached per slot.
                                    this.MassPointsOnVisCache[sensorVisIndex] = visCtrl.MasspointHistory.ToArray();

                                    // This stores a reference to the caller's array, not a copy.
                                    this.SensorValueRecordBuffer[sensorVisIndex] = arrNewSensorValues;

                                    // Render based on merged bitmap in visualizationcontrol...
                                    visCtrl.RenderBitmapSource = imageBuffer;
                                }
                                // The visualization FPS is updated outside the lock, after the
                                // bitmap has been handed over.
                                await this.SetPositionSpecific_VisFPSInfo(sensorVisIndex);
                                this.RenderingSensor[sensorVisIndex] = false;
                                return true;
                            }
                            else
                            {
                                await Task.Delay(1);
                                this.RenderingSensor[sensorVisIndex] = false;
                                return false;
                            }
                        }
                        else
                        {
                            await this.SetPositionSpecific_VisFPSInfo(sensorVisIndex);
                            await Task.Delay(1);
                            
                            this.RenderingSensor[sensorVisIndex] = false;
                            return true;
                        }
                    }
                    else
                    {
                        // Wrong seize or comm error.
                        this.RenderingSensor[sensorVisIndex] = false;
                        return false;
                    }
                }
                catch (Exception)
                {
                    this.RenderingSensor[sensorVisIndex] = false;
                }
            }
            finally
            {
                // This delay runs on every exit, including the early returns that happen before
                // the slot is marked busy.
                await Task.Delay(1);
            }

            // This is reached only after the catch has handled an exception, so the frame reports
            // failure.
            this.RenderingSensor[sensorVisIndex] = false;
            return false;
        }

        #endregion
    }
}

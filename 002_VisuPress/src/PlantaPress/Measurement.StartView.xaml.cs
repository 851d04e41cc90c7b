/*
 * Handles part of the Measurement page: it reacts to device connection-stage events, runs the
 * download and remove buttons, and renders sensor pressure images. The connection handler drops
 * repeated events by comparing them with CurrentConnectionStage, CurrentConnectedClients and
 * CurrentConnectedSensors, which it updates only in its finally block. A lock plus a finished flag
 * stops that handler from being entered again while it is still running. Both button handlers
 * share one lock and flag, stop device connection operations, do their work behind a wait screen,
 * then restart the connection view. The two image methods build a MatrixSensorsAnalyseFrame from
 * per-sensor value arrays and store one bitmap per Left/Right side.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MasterDataComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPressPlugins;
using FtdiCommunication;
using MatrixSensor = FtdiCommunication.MatrixSensor;
using Helpers;
using MeasuringComponents;
using System.Runtime.CompilerServices;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin, VisuPressPlugins.ISupportPageMenuIntegrationPlugin, VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Handles relevant configurations when connection status changes.
        /// </summary>
        private async void StartViewConnectionScreen_OnConnectionStageChanged(MatrixSensor.ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            // Events for any other connection manager type are ignored completely, so the stored
            // stage and counters are not updated for them.
            if(VisuPressApp.CurrentConnectionManagerType != ConnectionManagerType.PlantaPress) return;

            // Check if there was/is a connection change.
            bool bUsbDeviceReconnect = false;
            // On an Error stage a repeated Error event returns at once, and the reconnect flag set
            // here is only acted on in the finally block, after the new state has been saved.
            if(eConnectionStage == MatrixSensor.ConnectionStages.Error)
            {
                // Check if info has gone missing first (consecutive error stage events).
                if(CurrentConnectionStage == MatrixSensor.ConnectionStages.Error) return;

                // Reload/reinit operations on USB hub physical reconnect if connections were
                // initially loaded from last cached connection.
                if(VisuPressMainWindow.ReconnectWithCachedDevices) bUsbDeviceReconnect = true;
            }
            else if(MatrixSensor.ConnectionStages.WaitingForSensor == eConnectionStage)
            {
                // WaitingForSensor and Established return without taking the lock or updating the
                // stored state, so CurrentConnectionStage keeps its earlier value; e.g. after
                // WaitingForClient then Established it still reads WaitingForClient.
                StartLiveViewButton.IsEnabled = false;
                LoadDevRecordList();
                RefreshDevRecordListButton.IsEnabled = true;
                return;
            }
            else if(MatrixSensor.ConnectionStages.Established == eConnectionStage)
            {
                StartLiveViewButton.IsEnabled = true;
                LoadDevRecordList();
                RefreshDevRecordListButton.IsEnabled = true;
                return;
            }
            else if(MatrixSensor.ConnectionStages.WaitingForHub == eConnectionStage)
            {
                // Consecutive same connection stage call?
                if(CurrentConnectionStage == MatrixSensor.ConnectionStages.WaitingForHub &&
                   nConnectedClients == CurrentConnectedClients)
                    return; // Event has been handled already.
            }
            else if(MatrixSensor.ConnectionStages.WaitingForClient == eConnectionStage)
            {
                // Consecutive same connection stage call?
                if(CurrentConnectionStage == MatrixSensor.ConnectionStages.WaitingForClient &&
                   nConnectedClients == CurrentConnectedClients &&
                   nConnectedSensors == CurrentConnectedSensors)
                    return; // Event has been handled already.
            }

            // Setup operations for this event call?
            lock(AsyncOnConnectionStageChangedLock)
            {
                // The check and the set happen together inside the lock, so an overlapping call
                // drops out instead of running alongside the first one; a dropped event also
                // leaves the stored stage and counters unchanged.
                if(!IsAsyncOnConnectionStageChangedFinished) return;
                IsAsyncOnConnectionStageChangedFinished = false;
            }
            try
            {
                // Check if there is no error and have to init the ftdi client and sensors.
                if(eConnectionStage == MatrixSensor.ConnectionStages.WaitingForHub)
                {
                    StartLiveViewButton.IsEnabled = false;
                    // Reload list on new connection event.
                    if(CurrentConnectedClients != nConnectedClients)
                    {
                        // CurrentConnectedClients still holds the previous count here because it
                        // is only updated in finally; e.g. going from 1 to 2 clients reloads the
                        // list, while a repeat event with 2 clients does not.
                        LoadDevRecordList();
                        RefreshDevRecordListButton.IsEnabled = true;
                    }
                }
                else if(eConnectionStage == MatrixSensor.ConnectionStages.WaitingForClient)
                {
                    // Live view is enabled while waiting for a client, unlike the WaitingForHub
                    // branch above.
                    StartLiveViewButton.IsEnabled = true;
                    // Reload list on new connection event.
                    if(CurrentConnectedClients != nConnectedClients)
                    {
                        LoadDevRecordList();
                        RefreshDevRecordListButton.IsEnabled = true;
                    }
                }
                else
                {
                    // Error reaches this branch. Live view is disabled and the device record
                    // selection is replaced with an empty list, marked as not loaded.
                    StartLiveViewButton.IsEnabled = false;
                    DevRecordSelectionList = new List<DeviceFileInfo>();
                    DeviceRecordsLoaded = false;
                }
            }
            catch(Exception ex)
            {
                await Logging.Logger.LogExceptionAsync( "StartViewConnectionScreen_OnConnectionStageChanged(...) failed! ", ex );
            }
            finally
            {
                // The state is saved even when the try block threw, so the next event's duplicate
                // checks compare against this call.
                CurrentConnectionStage = eConnectionStage;
                CurrentConnectedClients = nConnectedClients;
                CurrentConnectedSensors = nConnectedSensors;
                // The finished flag is cleared before the reconnect awaits below, so events raised
                // during StartConnectionView are not dropped by the guard.
                IsAsyncOnConnectionStageChangedFinished = true;

                if(bUsbDeviceReconnect)
                {
                    await Logging.Logger.LogInfoAsync("USB Device disconnected! Starting complete reconnect...");
                    // The full reconnect first stops the running device operations and then starts
                    // the connection view again with true.
                    VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                    await StartConnectionView(true);
                }
            }
        }

        /// <summary>
        /// Observer for start view button operations based on connection type.
        /// </summary>
        private async void StartViewBtn_ClickAsync(object sender, RoutedEventArgs e)
        {
            // This uses the same lock and flag as RemoveRecordButton_ClickAsync, so a download and
            // a remove never overlap; a click while either one is busy returns at once.
            lock(AsyncStartViewBtnLock)
            {
                if(!PlantaPress_IsAsyncStartViewBtnClickFinished) return;
                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_HandleDownload);
                // Device connection operations are stopped before the download and restarted in
                // finally through StartConnectionView(true), whether or not the download
                // succeeded.
                VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                // The download only runs when PrepareForRecordDownloadAsync returns true;
                // otherwise the finally block still reconnects and reloads.
                if(await PrepareForRecordDownloadAsync())
                    await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.Load);
            }
            catch(Exception ex)
            {
                Logging.Logger.LogException( "RemoveRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                HideWaitScreen();
                // Device communication reinits needed?
                await StartConnectionView(true);
                // The database record list is reloaded after reconnecting so downloaded records
                // show up.
                await LoadDBRecordList();
                // The flag is cleared last, after every await, so further clicks are rejected
                // until the reconnect and reload have finished.
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Observer for removing downlaoded record data.
        /// </summary>
        private async void RemoveRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock(AsyncStartViewBtnLock)
            {
                if(!PlantaPress_IsAsyncStartViewBtnClickFinished) return;
                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                // The remove wait message is formatted with 0 as its argument.
                await ShowWaitScreen(string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, 0));
                VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                // This passes the same selection as the download but with the Remove result type,
                // and it has no preparation step before it.
                await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.Remove);
            }
            catch(Exception ex)
            {
                Logging.Logger.LogException( "RemoveRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                HideWaitScreen();
                // Device communication reinits needed?
                await StartConnectionView(true);
                // As with the download, the click guard is released only after the connection view
                // has been restarted.
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Creates visualization images for corresponding sensors based on the passed set up map.<br/>
        /// </summary>
        /// <param name="sensorValues">Array containing all sensor value data for which images should be created.</param>
        /// <param name="bWithMaxMarker">If the visualization image should contain a maximum pressure center marker.</param>
        private async Task<BitmapSource[]> VisuPressApp_GetVisualizationImages(float[][] sensorValues, bool bWithMaxMarker = false)
        {
            // The method returns null when there is no current record or visualization view, and
            // also when an exception is caught below.
            if(CurrentDataRecord == null) return null;
            if(VizViewSingleton == null) return null;

            // There is one result slot per sensor value array, but slots are filled by side value
            // rather than by loop index.
            int nIdx = sensorValues.Length;
            MatrixSensorsAnalyseFrame sensorFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
            MatrixSensor.Pressure.HorizontalPosition[] sideIndexer = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, MatrixSensor.Pressure.HorizontalPosition.Undefined);
            BitmapSource[] sensorImages = ArrayHelper.CreateAndInitArray(nIdx, (BitmapSource)null);
            {
                // Sensor index 0 maps to Left and index 1 to Right; this fixed mapping decides
                // which image slot and which visualizer each sensor uses.
                sideIndexer = new MatrixSensor.Pressure.HorizontalPosition[] { MatrixSensor.Pressure.HorizontalPosition.Left, MatrixSensor.Pressure.HorizontalPosition.Right };
                // The image type is chosen once for all sensors: with a maximum-pressure marker or
                // plain frames.
                VisualizationImageType imgType = bWithMaxMarker ? VisualizationImageType.WithMaxPressureMarker : VisualizationImageType.AllSensorFrames;
                try
                {
                    for(var i=0; i<nIdx; i++)
                    {
                        // Sensors without data are skipped, so their image slot stays null.
                        if(sensorFrame == null) continue;
                        if(sensorFrame.SensorValues == null) continue;
                        if(sensorFrame.SensorValues[i] == null) continue;

                        // The integer value of the side enum serves as both the image array index
                        // and the visualizer index.
                        int nSide = (int)sideIndexer[i];
                        switch(imgType)
                        {
                            case VisualizationImageType.AllSensorFrames:
                                sensorImages[nSide] = sensorFrame.GetSensorBitmapImage(i, nSide, ref VizViewSingleton, MINSCALE, MAXSCALE);
                                break;
                            case VisualizationImageType.WithMaxPressureMarker:
                                // The marker variant draws the maximum-pressure point in black,
                                // using the same MINSCALE/MAXSCALE colour range as the plain
                                // image.
                                sensorImages[nSide] = sensorFrame.GetSensorBitmapImageWithMaxPressureMarkerPoint(i, nSide, ref VizViewSingleton, 15, 3, Colors.Black, MINSCALE, MAXSCALE);
                                break;
                        }

                        // Rotation is applied only when the record carries device set info. The
                        // angle comes from that side's visualizer, and the image is replaced by a
                        // TransformedBitmap wrapping it.
                        if(CurrentDataRecord.DeviceSetInfo != null)
                        {
                            var rotate = new RotateTransform(VizViewSingleton.GetVisualizer(nSide).RotationAngle);
                            sensorImages[nSide] = new TransformedBitmap(sensorImages[nSide], rotate);
                        }
                    }
                }
                catch(Exception ex)
                {
                    await Logging.Logger.LogExceptionAsync("VisuPressApp_GetVisualizationImages() failed!", ex);
                    return null;
                }
            }
            return sensorImages;
        }

        /// <summary>
        /// Gets visualization images by considering grid marker flag information.<br/>
        /// </summary>
        /// <param name="sensorValues">Array containing all sensor value data for which images should be created.</param>
        /// <param name="referenceMarkers">List of grid marker flags containing information about which file is selected.</param>
        private async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarker(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            // The same null rules apply as in VisuPress_GetVisualizationImages, and the
            // sensor-to-side mapping is the same as well.
            if(CurrentDataRecord == null) return null;
            if(VizViewSingleton == null) return null;

            int nIdx = sensorValues.Length;
            MatrixSensorsAnalyseFrame sensorFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
            MatrixSensor.Pressure.HorizontalPosition[] sideIndexer = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, MatrixSensor.Pressure.HorizontalPosition.Undefined);
            BitmapSource[] sensorImages = ArrayHelper.CreateAndInitArray(nIdx, (BitmapSource)null);
            
            // Background border images are fetched once per call and indexed by side; their pixel
            // sizes turn marker locations into pixel positions.
            BitmapSource[] bgImgs = await GetVisualizationBorderImage(null);
            {
                sideIndexer = new MatrixSensor.Pressure.HorizontalPosition[] { MatrixSensor.Pressure.HorizontalPosition.Left, MatrixSensor.Pressure.HorizontalPosition.Right };
                try
                {
                    for(var i=0; i<nIdx; i++)
                    {
                        if(sensorFrame == null) continue;
                        if(sensorFrame.SensorValues == null) continue;
                        if(sensorFrame.SensorValues[i] == null) continue;

                        var nSide = (int)sideIndexer[i];
                        // Each side uses the reference marker at the same side index, resolved
                        // through its Id.
                        var grid = new FlagMarker(GetFlagMarkerById(referenceMarkers[nSide].Id));
                        // The marker location is scaled by the background size; e.g. Location
                        // (0.5, 0.25) on a 200×400 image gives (100, 100).
                        var imgPos = new Point(grid.Location.X * bgImgs[nSide].PixelWidth, grid.Location.Y * bgImgs[nSide].PixelHeight);
                        // Subtracting the pin-tip offsets shifts the flag image so that its tip,
                        // not its top-left corner, lands on the computed point.
                        imgPos.Offset(-grid.PinTipXOffset, -grid.PinTipYOffset);
                        var img = sensorFrame.GetFlagMarkerImage(grid, 90, 85);
                        // The sensor frame, background image and flag image are combined into one
                        // bitmap for that side.
                        sensorImages[nSide] = sensorFrame.GetSensorBitmapImageWithReferenceMarkerFlag(i, nSide, ref VizViewSingleton, bgImgs[nSide], img, imgPos, MINSCALE, MAXSCALE);
                    }
                }
                catch(Exception ex)
                {
                    // Any failure in the loop discards all images built so far and returns null.
                    await Logging.Logger.LogExceptionAsync("GetVisualizationImagesWithReferenceMarker() failed!", ex);
                    return null;
                }
            }
            return sensorImages;
        }
    }
}

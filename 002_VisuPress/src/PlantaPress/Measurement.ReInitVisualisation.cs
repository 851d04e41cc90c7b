/*
 * Handles sensor-connection interruptions and rebuilds the pressure visualizations for the
 * measurement page. The interruption handler uses the connection screen's visibility, the
 * connection index and the interruption type to choose its action. That action is raising the
 * reconnect dialog, showing a charging or stationary notice, or stopping data reading, with
 * UI-bound changes pushed through the application dispatcher. ReInitVisualisation first normalizes
 * the device set's visualization positions, then walks every visualization slot and maps it to a
 * sensor. For each defined sensor it resolves device parameters, creates a new visualizer when
 * interpolation settings differ or a re-init is forced, and rewires its data and statistic events.
 * Afterwards it works out whether left/right pairs are swapped, redraws the color scale and COP
 * mapping when a visualizer changed, and resets the IMU view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    #region | Base class definition |
    public partial class Measurement : PlantaPressPageBase
    #endregion
    {
#region ConnectionStageInterruptedEvent handler
        /// <summary>
        /// Reacts to an interruption on one sensor connection index. The first branch runs only
        /// when the connection screen's visibility could be read, that screen is not visible and
        /// the index is -1; any other combination falls to the disturbed-connection branch.
        /// </summary>
        private async Task ConnectionStageInterruptedEvent_Block(int nSensorConnectionIndex, FtdiCommunication.CommunicationInterruptionType eInterruptionType)
        {
            // local variables
            Visibility eConnectionScreenVisibility = Visibility.Visible;

            // GetTopMostScreenVisibility fills eConnectionScreenVisibility by reference; if the
            // lookup returns false, the && short-circuits and control goes to the else branch.
            if (this.TackMainWindow.GetTopMostScreenVisibility(ThisPage.MainWindowConnectionScreen.Name + "Grid", ref eConnectionScreenVisibility)
                && eConnectionScreenVisibility != Visibility.Visible
                && nSensorConnectionIndex == -1)
            {
                // The three interruption types handled here all open the reconnect dialog the same
                // way; any other type reaching this branch does nothing.
                if (eInterruptionType == FtdiCommunication.CommunicationInterruptionType.CHECK_MEDUSA_FAILED)
                {
                    if (!this.ReConnectDialogIsOpen)
                    {
                         // The flag is set through the application dispatcher at DataBind priority
                         // so the change runs on the dispatcher's thread; the check above avoids
                         // queuing another open while the dialog is already open.
                         await Helpers.CurrentAppDispatcher.InvokeAsync(() => this.ReConnectDialogIsOpen = true, DispatcherPriority.DataBind);
                    }
                } else if (eInterruptionType == FtdiCommunication.CommunicationInterruptionType.ACCESS_NOT_ALLOWED)
                {
                    if (!this.ReConnectDialogIsOpen)
                    {
                         await Helpers.CurrentAppDispatcher.InvokeAsync(() => this.ReConnectDialogIsOpen = true, DispatcherPriority.DataBind);
                    }
                } else if (eInterruptionType == FtdiCommunication.CommunicationInterruptionType.CONNECTION_LOST)
                {
                    if (!this.ReConnectDialogIsOpen)
                    {
                         await Helpers.CurrentAppDispatcher.InvokeAsync(() => this.ReConnectDialogIsOpen = true, DispatcherPriority.DataBind);
                    }
                }
            } 
            else
            {
                // Only disturbed connections are acted on, and then only for a sensor whose data
                // is defined or when the type is NONE.
                if (this.ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed)
                {
                    if (this.CurrentDeviceSetInfo.IsSensorDataDefined(nSensorConnectionIndex) || eInterruptionType == FtdiCommunication.CommunicationInterruptionType.NONE)
                    {
                        // Charging and stationary notices are shown only while the live-disturbed
                        // flag is collapsed, so an already visible disturbed state is left as it
                        // is.
                        if (eInterruptionType == FtdiCommunication.CommunicationInterruptionType.IS_CHARGING)
                        {
                            if (this.ViewModeFlag_LiveDisturbed_Visibility == Visibility.Collapsed)
                            {
                                   await Helpers.CurrentAppDispatcher.InvokeAsync(() => this.ShowIsChargingInDisturbedMode(true), DispatcherPriority.DataBind);
                            }
                        }
                        else if (eInterruptionType == FtdiCommunication.CommunicationInterruptionType.IS_STATIONARY)
                        {
                            if (this.ViewModeFlag_LiveDisturbed_Visibility == Visibility.Collapsed)
                            {
                                   await Helpers.CurrentAppDispatcher.InvokeAsync(() => this.ShowIsStationaryInDisturbedMode(), DispatcherPriority.DataBind);
                            }
                        }
                        else if (eInterruptionType == FtdiCommunication.CommunicationInterruptionType.MEASURING_NOT_ALLOWED)
                        {
                               // Data reading is stopped and awaited before the reconnect dialog
                               // is raised, so the dialog opens only after the stop has completed.
                               await this.ConnectionManager.Measure.StopDataReading();

                            if (!this.ReConnectDialogIsOpen)
                            {
                                   await Helpers.CurrentAppDispatcher.InvokeAsync(() => this.ReConnectDialogIsOpen = true, DispatcherPriority.DataBind);
                            }
                        }
                    }
                }
            }
        }
#endregion


#region Visualization re-initialization
        /// <summary>
        /// Returns true once every step completes; any exception, including a divide by zero from a
        /// zero sensor connection count, is logged and yields false.
        /// </summary>
        private async Task<bool> ReInitVisualisation()
        {
            bool bReInitDone = false;
            try
            {
                bool bVisualizerChanged = false;

                // Normalizes visualization positions: a sensor without defined data gets position
                // -1.
                if (this.CurrentDeviceSetInfo != null)
                {
                    if (!this.CurrentDeviceSetInfo.IsSensorDataDefined(0))
                    {
                        this.CurrentDeviceSetInfo.SetVisualizationPosition(0, -1);
                    }
                    if (!this.CurrentDeviceSetInfo.IsSensorDataDefined(1))
                    {
                        this.CurrentDeviceSetInfo.SetVisualizationPosition(1, -1);
                    }
                    // With horizontal symmetry two sensors must not share a position. Both at 0
                    // moves sensor 1 to 1, and both at 1 moves sensor 0 to 0. Both at -1 matches
                    // neither case and stays unchanged.
                    if (this.CurrentDeviceSetInfo.IsHorizontalSymmetric && this.CurrentDeviceSetInfo.GetVisualizationPos(0) == this.CurrentDeviceSetInfo.GetVisualizationPos(1))
                    {
                        if (this.CurrentDeviceSetInfo.GetVisualizationPos(0) == 0)
                        {
                            this.CurrentDeviceSetInfo.SetVisualizationPosition(1, 1);
                        }
                        else if (this.CurrentDeviceSetInfo.GetVisualizationPos(1) == 1)
                        {
                            this.CurrentDeviceSetInfo.SetVisualizationPosition(0, 0);
                        }
                    }
                }

                // Slots are split evenly over sensors. With 4 visualizations and 2 connections
                // this is 2, so the division at the loop start maps slots 0 and 1 to sensor 0 and
                // slots 2 and 3 to sensor 1.
                int nVisualizationsPerSensor = this.VizViewSingleton.VisualizationCount / (int)this.CurrentDeviceSetInfo.SensorConnectionCount;

                for (int nVisIndex = 0; nVisIndex < this.VizViewSingleton.VisualizationCount; nVisIndex++)
                {
                    int nSensorIndex = nVisIndex / nVisualizationsPerSensor;
                    // InitialSensorData is only a starting value; both branches below replace it.
                    MatrixDeviceSetInfo.MatrixSensorData sensorData = this.CurrentDeviceSetInfo.InitialSensorData;

                    if (this.CurrentDeviceSetInfo.IsSensorDataDefined(nSensorIndex))
                    {
                        MatrixDeviceSetInfo.MatrixSensorData connectedSensorData = this.CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorIndex);
                        // A copy of the property dictionary is passed by reference to the
                        // generic-parameter calls, so the stored sensor's own dictionary is not
                        // handed to them.
                        Dictionary<ushort, byte[]> sensorProperties = new Dictionary<ushort, byte[]>(connectedSensorData.SensorProperties);
                        MatrixSensorDeviceParametersBase deviceParameters = null;

                        // A sensor with generic render parameter support gets a parameter variant
                        // registered under its type, subtype, variant and hardware version. The
                        // variant is then looked up again, and its GenericRenderParameter is built
                        // from the property copy.
                        if (this.CurrentDeviceSetInfo.HasGenericRenderParameterSupport(ref sensorProperties))
                        {
                            this.CurrentDeviceSetInfo.AddSensorRenderParameterVariant(
                                this.CurrentDeviceSetInfo.GetGenericDeviceParameter(nSensorIndex, ref sensorProperties),
                                connectedSensorData.SensorTypeId, connectedSensorData.SensorSubTypeId, connectedSensorData.SensorVariantId, connectedSensorData.SensorHWVersion);
                            this.CurrentDeviceSetInfo.SetGenericSensorRenderParametersForConnectedSensor(nSensorIndex, ref sensorProperties);
                            deviceParameters = this.CurrentDeviceSetInfo.GetSensorDeviceParameterVariant(
                                connectedSensorData.SensorTypeId, connectedSensorData.SensorSubTypeId, connectedSensorData.SensorVariantId, connectedSensorData.SensorHWVersion);
                            deviceParameters.Sensor.GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(sensorProperties);
                        }
                        else
                        {
                            // Without generic support, the hardware version used for the lookup
                            // can be overridden. A matrix size of 75 not already tagged v20 is
                            // looked up as v20. Otherwise an empty version with matrix size 50 is
                            // looked up as Unknown, and because && binds tighter than ||, so is
                            // any PlantaPressBT sensor type regardless of matrix size.
                            string sHWVersion = connectedSensorData.SensorHWVersion;
                            if (connectedSensorData.MatrixSize == 75u && connectedSensorData.SensorHWVersion != Helpers.Extensions.EnumExt.Stringified<PlantaPressHWVersion>(PlantaPressHWVersion.v20))
                            {
                                sHWVersion = Helpers.Extensions.EnumExt.Stringified<PlantaPressHWVersion>(PlantaPressHWVersion.v20);
                            }
                            else if (connectedSensorData.MatrixSize == 50u && connectedSensorData.SensorHWVersion == "" || connectedSensorData.SensorTypeId == DownwardCompatibility.VisuPressSensorType_PlantaPressBT)
                            {
                                sHWVersion = Helpers.Extensions.EnumExt.Stringified<PlantaPressHWVersion>(PlantaPressHWVersion.Unknown);
                            }
                            deviceParameters = this.CurrentDeviceSetInfo.GetSensorDeviceParameterVariant(
                                connectedSensorData.SensorTypeId, connectedSensorData.SensorSubTypeId, connectedSensorData.SensorVariantId, sHWVersion);
                        }

                        // A fresh MatrixSensorData is built for the visualizer. Its cell count
                        // comes from the connected sensor's current DeviceParameters, and it keeps
                        // the reported hardware version rather than the overridden lookup version.
                        // Its DeviceParameters is then set to the variant resolved above.
                        sensorData = new MatrixDeviceSetInfo.MatrixSensorData(connectedSensorData.SensorTypeId, connectedSensorData.SensorSubTypeId, connectedSensorData.SensorVariantId,
                            connectedSensorData.SensorSubTypeId, (ushort)connectedSensorData.DeviceParameters.Sensor.RenderParameter.SensorCellCount, connectedSensorData.SensorHWVersion);
                        sensorData.DeviceParameters = deviceParameters;
                        // The property dictionaries are copied so later changes to the
                        // visualizer's sensor data do not alter the connected sensor's
                        // dictionaries; the byte arrays inside them are shared.
                        sensorData.ClientProperties = new Dictionary<ushort, byte[]>(connectedSensorData.ClientProperties);
                        sensorData.SensorProperties = new Dictionary<ushort, byte[]>(connectedSensorData.SensorProperties);
                    }
                    else
                    {
                        // For a sensor without defined data, the stored sensor data gets its
                        // DeviceParameters resolved from its own identifiers; the continue below
                        // then skips all visualizer setup for this slot.
                        MatrixDeviceSetInfo.MatrixSensorData undefinedSensorData = this.CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorIndex);
                        MatrixSensorDeviceParametersBase undefinedDeviceParameters = this.CurrentDeviceSetInfo.GetSensorDeviceParameterVariant(
                            undefinedSensorData.SensorTypeId, undefinedSensorData.SensorSubTypeId, undefinedSensorData.SensorVariantId, undefinedSensorData.SensorHWVersion);
                        undefinedSensorData.DeviceParameters = this.CurrentDeviceSetInfo.GetSensorDeviceParameterVariant(
                            undefinedSensorData.SensorTypeId, undefinedSensorData.SensorSubTypeId, undefinedSensorData.SensorVariantId, undefinedSensorData.SensorHWVersion);
                        sensorData = new MatrixDeviceSetInfo.MatrixSensorData(undefinedSensorData.SensorTypeId, undefinedSensorData.SensorSubTypeId, undefinedSensorData.SensorVariantId,
                            undefinedSensorData.SensorSubTypeId, (ushort)undefinedDeviceParameters.Sensor.RenderParameter.SensorCellCount, undefinedSensorData.SensorHWVersion);
                        sensorData.DeviceParameters = undefinedDeviceParameters;
                        sensorData.ClientProperties = new Dictionary<ushort, byte[]>(undefinedSensorData.ClientProperties);
                        sensorData.SensorProperties = new Dictionary<ushort, byte[]>(undefinedSensorData.SensorProperties);
                        continue;
                    }

                    // Visualizers, border colors, controls and border images are all indexed by
                    // the sensor's position id, not by the loop's slot index.
                    int nPositionId = sensorData.SensorPositionId;
                    // A new visualizer is created only when the current one's interpolation
                    // parameters differ from this sensor data or ForceReInit is set. It is
                    // installed only after Initalize completes, and the change flag triggers the
                    // color scale redraw after the loop.
                    if (!this.VizViewSingleton.GetVisualizer(nPositionId).UseSameInterpolationParameters(sensorData) || this.ForceReInit)
                    {
                        SensorVisualizationBase newVisualizer = new SensorVisualizationBase(nPositionId, this.VisualizationBorderColors[nPositionId], this.m_nSupport);
                        await newVisualizer.Initalize(sensorData);
                        this.VizViewSingleton.SetVisualizer(nPositionId, newVisualizer);
                        bVisualizerChanged = true;
                    }

                    this.NotifyPropertyChanged("InterpolationModeButtonLabel");

                    uint nSurfaceAreaInMM2 = sensorData.SensorSurfaceAreaInMM2;
                    // Surface areas outside 1000 to 60000 are replaced by 0; for example 500
                    // becomes 0, while 30000 is kept.
                    if (nSurfaceAreaInMM2 < 1000u || nSurfaceAreaInMM2 > 60000u)
                    {
                        nSurfaceAreaInMM2 = 0u;
                    }

                    if (this.VisCtrls != null && this.VisCtrls[nPositionId] != null)
                    {
                        this.VisCtrls[nPositionId].MasspointRadius = 8f;
                        // The rotation angle is read from the visualizer now installed at this
                        // position, which is the existing one when no new visualizer was created.
                        if (sensorData.DeviceParameters.Sensor.GenericRenderParameter != null)
                        {
                            this.VisCtrls[nPositionId].RotationAngle = this.VizViewSingleton.GetVisualizer(nPositionId).SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.RotationAngle;
                        }
                    }

                    // A FrontCellsStartIndex of 0, or no generic parameters at all, falls back to
                    // the application setting.
                    if (sensorData.DeviceParameters.Sensor.GenericRenderParameter != null && sensorData.DeviceParameters.Sensor.GenericRenderParameter.FrontCellsStartIndex > 0)
                    {
                        this.VizViewSingleton.GetVisualizer(nPositionId).FrontCellsStartIndex = sensorData.DeviceParameters.Sensor.GenericRenderParameter.FrontCellsStartIndex;
                    }
                    else
                    {
                        this.VizViewSingleton.GetVisualizer(nPositionId).FrontCellsStartIndex = Properties.Settings.Default.FrontCellsStartIndex;
                    }

                    this.VizViewSingleton.GetVisualizer(nPositionId).VisualizationSurfaceAreaInMM2 = nSurfaceAreaInMM2;
                    this.VizViewSingleton.GetVisualizer(nPositionId).ShowCellPositions = this.ShowSensorPositions;
                    // The page's border image for this position mirrors the visualizer's current
                    // one.
                    this.BorderImages[nPositionId].Value = this.VizViewSingleton.GetVisualizer(nPositionId).BorderImage.Value;

                    // Handlers are removed before they are added, so the page stays subscribed
                    // once per visualizer even when re-init runs repeatedly on a kept visualizer.
                    this.VizViewSingleton.GetVisualizer(nPositionId).RemoveNewVizDataEvents();
                    this.VizViewSingleton.GetVisualizer(nPositionId).OnNewVizDataReceivedEvent -= this.OnSensorVisDataReceivedAsync;
                    this.VizViewSingleton.GetVisualizer(nPositionId).OnNewVizDataReceivedEvent += this.OnSensorVisDataReceivedAsync;
                    this.VizViewSingleton.GetVisualizer(nPositionId).RemoveNewStatisticDataEvents();
                    this.VizViewSingleton.GetVisualizer(nPositionId).OnNewStatisticDataReceivedEvent2 -= this.OnSensorStatisticDataReceivedAsync;
                    this.VizViewSingleton.GetVisualizer(nPositionId).OnNewStatisticDataReceivedEvent2 += this.OnSensorStatisticDataReceivedAsync;
                }

                this.RefreshCompleteVisDev();

                // Left/right pairing is only evaluated for an even slot count with horizontal
                // symmetry; slots are paired as (0,1), (2,3) and so on.
                if (this.VizViewSingleton.VisualizationCount % 2 == 0 && this.CurrentDeviceSetInfo.IsHorizontalSymmetric)
                {
                    int nPairCount = this.VizViewSingleton.VisualizationCount / 2;
                    int nSwitchedPairCount = 0;
                    for (int nPair = 0; nPair < nPairCount; nPair++)
                    {
                        int nLeftIndex = nPair * 2;
                        int nRightIndex = nPair * 2 + 1;
                        // A pair counts as switched when both slots are initialized and the left
                        // slot shows position 1 while the right shows position 0; a pair with an
                        // uninitialized slot counts as not switched.
                        if (this.VizViewSingleton.IsVisualizerInitialized(nLeftIndex) && this.VizViewSingleton.IsVisualizerInitialized(nRightIndex)
                            && this.VizViewSingleton.GetVisualizer(nRightIndex).SensorDataInfos.SensorPositionId == 0
                            && this.VizViewSingleton.GetVisualizer(nLeftIndex).SensorDataInfos.SensorPositionId == 1)
                        {
                            nSwitchedPairCount++;
                        }
                    }

                    // No switched pair clears SwitchedHorizontalPosition, and all pairs switched
                    // sets it. A partial result, such as one of two pairs, leaves
                    // SwitchedHorizontalPosition unchanged and sets MixedHorizontalPosition, which
                    // this method only ever sets to true.
                    if (nSwitchedPairCount == 0)
                    {
                        this.SwitchedHorizontalPosition = false;
                    }
                    else if (nSwitchedPairCount == nPairCount)
                    {
                        this.SwitchedHorizontalPosition = true;
                    }
                    else
                    {
                        this.MixedHorizontalPosition = true;
                    }
                }

                // The color scale and COP mapping are regenerated only when at least one
                // visualizer was replaced. The mapping is skipped while the pair layout is mixed,
                // since it takes a single switched flag.
                if (bVisualizerChanged)
                {
                    this.DrawColorScaleBitmapAndSetBuffer(this.ColorRampWidth, this.ColorRampHeight);
                    if (!this.MixedHorizontalPosition)
                    {
                        this.GenerateCOPSensorCoordinateMapping(this.SwitchedHorizontalPosition);
                    }
                }

                // IMU data is reset and its view reinitialized on every successful pass, whether
                // or not a visualizer changed.
                this.ResetIMUData();
                this.InitializeIMUDataView();
                bReInitDone = true;
            }
            catch (Exception exc)
            {
                // Failures are logged rather than rethrown and leave bReInitDone false.
                await Logger.LogExceptionAsync("ReInitVisualisation(...) failed unexpected while reinitialize visualization!", exc);
            }
            return bReInitDone;
        }
#endregion
    }
}

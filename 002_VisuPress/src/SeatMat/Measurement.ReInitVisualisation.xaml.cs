namespace VisuPress.SeatMat
{
    using Direct2D.Controls.PressureVisualization;
    using FtdiCommunication;
    using FtdiCommunication.MatrixSensor;
    using FtdiCommunication.MatrixSensor.Pressure;
    using Helpers;
    using Logging;
    using MeasuringComponents;
    using Talmevio.AppConstructionKit.AppControls;
    using Talmevio.AppConstructionKit.AppPage;

    using Microsoft.Web.WebView2.Core;
    using Microsoft.Win32;

    using System;
    using System.Collections.Generic;
    using System.Drawing.Printing;
    using System.IO.Ports;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Interop;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement :
        SeatMatPageBase
    {
        #region Methods

        // --------------------------------------------------------------------
        #region Methods in class SeatMat.Measurement

        // --------------------------------------------------------------------
        #region public async Task<bool> ReInitVisualisation()
        public async Task<bool> ReInitVisualisation()
        {
            // ----------------------------------------------------------------
            bool retValue = false;

            try
            {
                bool mustWaitForRefreshDisplay = false;
                // Connection 0 without sensor data gets position -1. This check allows a null
                // device set, but the next line dereferences it unchecked, so a null set throws
                // there and the method returns false.
                if(CurrentDeviceSetInfo != null && !CurrentDeviceSetInfo.IsSensorDataDefined(0))
                {
                    CurrentDeviceSetInfo.SetVisualizationPosition(0, -1);
                }

                // Example: 4 visualizations over 2 connections give 2 per sensor, so
                // visualizations 0 and 1 map to connection 0 and visualizations 2 and 3 to
                // connection 1. A zero connection count throws DivideByZeroException here. Fewer
                // visualizations than connections gives 0, and the first division by it throws.
                // Both cases are caught below.
                int devicesPerSensor = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;

                for(int visualiztionIndex = 0; visualiztionIndex < VizViewSingleton.VisualizationCount; ++visualiztionIndex)
                {
                    int connectionIndex = visualiztionIndex / devicesPerSensor;

                    // Both branches below replace this value, so the initial one never reaches the
                    // visualizer code.
                    MatrixDeviceSetInfo.MatrixSensorData sensorData = CurrentDeviceSetInfo.InitialSensorData;

                    int subDevicePart = visualiztionIndex % devicesPerSensor;
                    // Only connections with defined sensor data reach the visualizer setup after
                    // this if, because the else branch ends with continue.
                    if(CurrentDeviceSetInfo.IsSensorDataDefined(connectionIndex))
                    {
                        MatrixDeviceSetInfo.MatrixSensorData sensorDataParameter = CurrentDeviceSetInfo.GetSensorDataByIndex(connectionIndex);

                        // This is a shallow copy, so the ref calls below can change it without
                        // touching sensorDataParameter.SensorProperties. The byte arrays inside
                        // are still shared.
                        var properties = new Dictionary<ushort, byte[]>(sensorDataParameter.SensorProperties);

                        MatrixSensorDeviceParametersBase deviceParameters = null;
                        if(CurrentDeviceSetInfo.HasGenericRenderParameterSupport(ref properties))
                        {
                            // The variant is registered first so that the lookup below, with the
                            // same four ids, finds it. It then receives generic render parameters
                            // built from the properties as the ref calls left them.
                            CurrentDeviceSetInfo.AddSensorRenderParameterVariant
                            (
                                CurrentDeviceSetInfo.GetGenericDeviceParameter(connectionIndex, ref properties),
                                sensorDataParameter.SensorTypeId,
                                sensorDataParameter.SensorSubTypeId,
                                sensorDataParameter.SensorVariantId,
                                sensorDataParameter.SensorHWVersion
                            );

                            CurrentDeviceSetInfo.SetGenericSensorRenderParametersForConnectedSensor(connectionIndex, ref properties);

                            deviceParameters = CurrentDeviceSetInfo.GetSensorDeviceParameterVariant
                            (
                                sensorDataParameter.SensorTypeId,
                                sensorDataParameter.SensorSubTypeId,
                                sensorDataParameter.SensorVariantId,
                                sensorDataParameter.SensorHWVersion
                            );

                            deviceParameters.Sensor.GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(properties);
                        }
                        else
                        {
                            var SensorHWVersion = sensorDataParameter.SensorHWVersion;
                            deviceParameters = CurrentDeviceSetInfo.GetSensorDeviceParameterVariant
                            (
                                sensorDataParameter.SensorTypeId,
                                sensorDataParameter.SensorSubTypeId,
                                sensorDataParameter.SensorVariantId,
                                SensorHWVersion
                            );
                        }

                        // The cell count comes from the parameters already on sensorDataParameter,
                        // not from the deviceParameters chosen above.
                        sensorData = new MatrixDeviceSetInfo.MatrixSensorData
                        (
                            sensorDataParameter.SensorTypeId,
                            sensorDataParameter.SensorSubTypeId,
                            sensorDataParameter.SensorVariantId,
                            sensorDataParameter.SensorSubTypeId,
                            (ushort)sensorDataParameter.DeviceParameters.Sensor.RenderParameter.SensorCellCount,
                            sensorDataParameter.SensorHWVersion
                        );
                        // The new data gets its own dictionary copies, so later edits to it leave
                        // the stored sensor data's dictionaries unchanged.
                        sensorData.DeviceParameters = deviceParameters;
                        sensorData.ClientProperties = new Dictionary<ushort, byte[]>(sensorDataParameter.ClientProperties);
                        sensorData.SensorProperties = new Dictionary<ushort, byte[]>(sensorDataParameter.SensorProperties);
                    }
                    else
                    {
                        MatrixDeviceSetInfo.MatrixSensorData sensorDataParameter = CurrentDeviceSetInfo.GetSensorDataByIndex(connectionIndex);

                        MatrixSensorDeviceParametersBase deviceParameter = CurrentDeviceSetInfo.GetSensorDeviceParameterVariant
                        (
                            sensorDataParameter.SensorTypeId,
                            sensorDataParameter.SensorSubTypeId,
                            sensorDataParameter.SensorVariantId,
                            sensorDataParameter.SensorHWVersion
                        );

                        sensorDataParameter.DeviceParameters = CurrentDeviceSetInfo.GetSensorDeviceParameterVariant
                        (
                            sensorDataParameter.SensorTypeId,
                            sensorDataParameter.SensorSubTypeId,
                            sensorDataParameter.SensorVariantId,
                            sensorDataParameter.SensorHWVersion
                        );

                        sensorData = new MatrixDeviceSetInfo.MatrixSensorData
                        (
                            sensorDataParameter.SensorTypeId,
                            sensorDataParameter.SensorSubTypeId,
                            sensorDataParameter.SensorVariantId,
                            sensorDataParameter.SensorSubTypeId,
                            (ushort)deviceParameter.Sensor.RenderParameter.SensorCellCount,
                            sensorDataParameter.SensorHWVersion
                        );
                        sensorData.DeviceParameters = deviceParameter;
                        sensorData.ClientProperties = new Dictionary<ushort, byte[]>(sensorDataParameter.ClientProperties);
                        sensorData.SensorProperties = new Dictionary<ushort, byte[]>(sensorDataParameter.SensorProperties);
                        continue;
                    }

                    // This is fixed at 0, so every pass reconfigures visualizer 0, VisCtrls[0] and
                    // BorderImages[0], whatever visualiztionIndex is.
                    int visualiztionSensorIndex = 0;
                    // A new visualizer is built only when the interpolation parameters differ or
                    // ForceReInit is set. Otherwise the existing one is kept and only the settings
                    // below are refreshed on it.
                    if(!VizViewSingleton.GetVisualizer(visualiztionSensorIndex).UseSameInterpolationParameters(sensorData) || ForceReInit)
                    {
                        var currVis = new SensorVisualizationBase(visualiztionSensorIndex, VisualizationBorderColors[visualiztionSensorIndex], m_nSupport);
                        await currVis.Initalize(sensorData);
                        VizViewSingleton.SetVisualizer(visualiztionSensorIndex, currVis);
                        mustWaitForRefreshDisplay = true;

                        //---
                        currVis = null;
                        //---
                    }
                    // This is raised on every pass, since the visualizer may have just been
                    // replaced.
                    NotifyPropertyChanged(nameof(InterpolationModeButtonLabel));

                    uint sensorSurfaceAreaInMM2 = sensorData.SensorSurfaceAreaInMM2;

                    if(VisCtrls != null)
                    {
                        if(VisCtrls[visualiztionSensorIndex] != null)
                        {
                            VisCtrls[visualiztionSensorIndex].MasspointRadius = 8;

                            // ------------------------------------------------------------
                            ResetSensorTitleRotation();
                            // ------------------------------------------------------------
                            if(sensorData.DeviceParameters.Sensor.GenericRenderParameter != null)
                            {
                                // The angle is read from the installed visualizer, not from
                                // sensorData. That visualizer is still the earlier one when no
                                // re-init happened above.
                                VisCtrls[visualiztionSensorIndex].RotationAngle = VizViewSingleton.GetVisualizer(visualiztionSensorIndex).SensorDataInfos.DeviceParameters.Sensor.GenericRenderParameter.RotationAngle;
                                VisCtrlsCanvas[0].InvalidateVisual();
                                VisCtrls[0].UpdateContent();
                            }
                        }
                    }

                    //---
                    if(sensorData.DeviceParameters.Sensor.GenericRenderParameter != null && sensorData.DeviceParameters.Sensor.GenericRenderParameter.FrontCellsStartIndex > 0)
                    {
                        VizViewSingleton.GetVisualizer(visualiztionSensorIndex).FrontCellsStartIndex = sensorData.DeviceParameters.Sensor.GenericRenderParameter.FrontCellsStartIndex;
                    }
                    else
                    {
                        // This applies when there are no generic render parameters or their
                        // FrontCellsStartIndex is 0 or less; the app setting is used instead.
                        VizViewSingleton.GetVisualizer(visualiztionSensorIndex).FrontCellsStartIndex = Properties.Settings.Default.FrontCellsStartIndex;
                    }
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).VisualizationSurfaceAreaInMM2 = sensorSurfaceAreaInMM2;

                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).ShowCellPositions = ShowSensorPositions;

                    BorderImages[visualiztionSensorIndex].Value = VizViewSingleton.GetVisualizer(visualiztionSensorIndex).BorderImage.Value;

                    //---
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).RemoveNewVizDataEvents();
                    // Removing before adding keeps exactly one subscription when a visualizer
                    // survives from an earlier call.
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewVizDataReceivedEvent -= OnSensorVisDataReceivedAsync;
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewVizDataReceivedEvent += OnSensorVisDataReceivedAsync;

                    //---
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).RemoveNewStatisticDataEvents();
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewStatisticDataReceivedEvent2 -= OnSensorStatisticDataReceivedAsync;
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewStatisticDataReceivedEvent2 += OnSensorStatisticDataReceivedAsync;
                }
                RefreshCompleteVisDev();
                // The color scale is redrawn only if at least one visualizer was replaced in the
                // loop.
                if(mustWaitForRefreshDisplay)
                {
                    DrawColorScaleBitmapAndSetBuffer(ColorRampWidth, ColorRampHeight);
                }

                ResetIMUData();
                InitializeIMUDataView();

                retValue = true;
            }
            catch(Exception ex)
            {
                // Any exception from the loop or the IMU setup is logged and reported as false,
                // not rethrown.
                await Logger.LogExceptionAsync("ReInitVisualisation(...) failed unexpected while reinitialize visualization!", ex);
            }
            // ----------------------------------------------------------------
            return retValue;
        }
        #endregion // public async Task<bool> ReInitVisualisation()

        #endregion // Methods in class SeatMat.Measurement
        // --------------------------------------------------------------------

        #endregion // Methods
    }
}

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
                if(CurrentDeviceSetInfo != null && !CurrentDeviceSetInfo.IsSensorDataDefined(0))
                {
                    CurrentDeviceSetInfo.SetVisualizationPosition(0, -1);
                }

                int devicesPerSensor = VizViewSingleton.VisualizationCount / CurrentDeviceSetInfo.SensorConnectionCount;

                for(int visualiztionIndex = 0; visualiztionIndex < VizViewSingleton.VisualizationCount; ++visualiztionIndex)
                {
                    int connectionIndex = visualiztionIndex / devicesPerSensor;

                    MatrixDeviceSetInfo.MatrixSensorData sensorData = CurrentDeviceSetInfo.InitialSensorData;

                    int subDevicePart = visualiztionIndex % devicesPerSensor;
                    if(CurrentDeviceSetInfo.IsSensorDataDefined(connectionIndex))
                    {
                        MatrixDeviceSetInfo.MatrixSensorData sensorDataParameter = CurrentDeviceSetInfo.GetSensorDataByIndex(connectionIndex);

                        var properties = new Dictionary<ushort, byte[]>(sensorDataParameter.SensorProperties);

                        MatrixSensorDeviceParametersBase deviceParameters = null;
                        if(CurrentDeviceSetInfo.HasGenericRenderParameterSupport(ref properties))
                        {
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

                        sensorData = new MatrixDeviceSetInfo.MatrixSensorData
                        (
                            sensorDataParameter.SensorTypeId,
                            sensorDataParameter.SensorSubTypeId,
                            sensorDataParameter.SensorVariantId,
                            sensorDataParameter.SensorSubTypeId,
                            (ushort)sensorDataParameter.DeviceParameters.Sensor.RenderParameter.SensorCellCount,
                            sensorDataParameter.SensorHWVersion
                        );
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

                    int visualiztionSensorIndex = 0;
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
                        VizViewSingleton.GetVisualizer(visualiztionSensorIndex).FrontCellsStartIndex = TorbeVan.Settings.Default.FrontCellsStartIndex;
                    }
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).VisualizationSurfaceAreaInMM2 = sensorSurfaceAreaInMM2;

                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).ShowCellPositions = ShowSensorPositions;

                    BorderImages[visualiztionSensorIndex].Value = VizViewSingleton.GetVisualizer(visualiztionSensorIndex).BorderImage.Value;

                    //---
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).RemoveNewVizDataEvents();
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewVizDataReceivedEvent -= OnSensorVisDataReceivedAsync;
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewVizDataReceivedEvent += OnSensorVisDataReceivedAsync;

                    //---
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).RemoveNewStatisticDataEvents();
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewStatisticDataReceivedEvent2 -= OnSensorStatisticDataReceivedAsync;
                    VizViewSingleton.GetVisualizer(visualiztionSensorIndex).OnNewStatisticDataReceivedEvent2 += OnSensorStatisticDataReceivedAsync;
                }
                RefreshCompleteVisDev();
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
                await Logger.LogExceptionAsync("ReInitVisualisation(...) failed unexpected while reinitialize visualization!", ex);
            }
            // ----------------------------------------------------------------
            return retValue;
        }
        #endregion // public async Task<bool> ReInitVisualisation()
        // --------------------------------------------------------------------
                
        // --------------------------------------------------------------------
        #region private async Task<bool> RemoveFileInformationsFromService(List<DeviceFileInfo> filesToRemove, bool doReloadListAfterRemoved = true)
        private async Task<bool> RemoveFileInformationsFromService(List<DeviceFileInfo> filesToRemove, bool doReloadListAfterRemoved = true)
        {
            // ----------------------------------------------------------------
            bool retValue = false;

            try
            {
                // ------------------------------------------------------------
#if CALVIREN
                IEnumerable<string> filesString = filesToRemove.Select(file => file.CurrentFileInfo.FileName);
                string filesToRemoveString = String.Join("\n", filesString);

                MessageBoxResult messageBoxResult = await Talmevio.Aop4Fun.Configuration.Messages.Message.QuestionAsync
                (
                    Lang.ResStrings.Resources.Rec_DeleteDialog_Title,
                    $"{filesToRemove.Count} {Lang.ResStrings.Resources.Rec_DeleteDialog_Description}"
                    + "\n" + filesToRemoveString
                );
#else
                MessageBoxResult messageBoxResult = MessageBoxResult.Yes;
#endif
                // ------------------------------------------------------------
                if(messageBoxResult != MessageBoxResult.Yes)
                {
                    // --------------------------------------------------------
                    return true;
                    // --------------------------------------------------------
                }
                // ------------------------------------------------------------
                bool hasStopMeasureReading = true;
                if(ConnectionManager.Measure != null && ConnectionManager.Measure.IsReadingData)
                {
                    hasStopMeasureReading = await ConnectionManager.Measure.StopDataReading();
                    if(!hasStopMeasureReading)
                    {
                        // --------------------------------------------------------
                        return retValue;
                        // --------------------------------------------------------
                    }
                }
                // ------------------------------------------------------------
                ushort serveceId = 0;
                bool isRecordSuccessfulRemoved = false;
                bool nextFile = false;
                do
                {
                    // --------------------------------------------------------
                    nextFile = false;
                    var retRemoveRecordInfo = await WebApi.Get().RemoveRecordFileInfoRequest(filesToRemove[(int)serveceId].CurrentFileInfo.PvdId);
#if DEBUG
                    await Logger.AddLogMessageAsync("[Measurement][CopyKasseAsyn]: retRemoveRecordInfo Status: " + retRemoveRecordInfo.Status.ToString(), MasterData.DataContext.Enums.LogEventTypes.Remote, MasterData.DataContext.Enums.LogEventLevels.Trace);
#endif
                    if(retRemoveRecordInfo.Status != MasterDataCommunication.ResultStatus.Ok)
                    {
                        if(retRemoveRecordInfo.Status == MasterDataCommunication.ResultStatus.ErrorItemNotExistent)
                        {
                            // ----------------------------------------------------
                            var retQuestionResult = await Talmevio.Aop4Fun.Configuration.Messages.Message.QuestionAsync
                            (
                                Lang.ResStrings.Resources.Kasse_WarningHead,
                                $"{Lang.ResStrings.Resources.Kasse_WarningRecordNotFound}\n{Lang.ResStrings.Resources.Kasse_WarningContinueRemove}"
                            );
                            // ----------------------------------------------------
                            if(retQuestionResult != MessageBoxResult.Yes)
                            {
                                // ------------------------------------------------
                                break;
                                // ------------------------------------------------
                            }
                            else
                            {
                                retRemoveRecordInfo.Status = MasterDataCommunication.ResultStatus.Ok;
                                isRecordSuccessfulRemoved = true;
                            }
                            // ----------------------------------------------------
                        }
                        else
                        {
                            // ----------------------------------------------------
                            await Logger.LogMessageAsync(retRemoveRecordInfo.Message);
                            // ----------------------------------------------------
                            // ----------------------------------------------------
                            var retQuestionResult = await Talmevio.Aop4Fun.Configuration.Messages.Message.QuestionAsync
                            (
                                Lang.ResStrings.Resources.Kasse_WarningHead,
                                $"{Lang.ResStrings.Resources.Kasse_WarningRecordNotRemoved}\n{Lang.ResStrings.Resources.Kasse_WarningContinueRemove}"
                            );
                            // ----------------------------------------------------
                            if(retQuestionResult != MessageBoxResult.Yes)
                            {
                                // ------------------------------------------------
                                break;
                                // ------------------------------------------------
                            }
                            else
                            {
                                retRemoveRecordInfo.Status = MasterDataCommunication.ResultStatus.Ok;
                            }
                            // ----------------------------------------------------
                        }
                    }

                    if(retRemoveRecordInfo.Status == MasterDataCommunication.ResultStatus.Ok)
                    {
                        // ----------------------------------------------------
                        for(int retryCount = 0; retryCount < 3; ++retryCount)
                        {
                            // ------------------------------------------------
                            HttpStatusCode removeFileStatus = deviceWebService.DeleteFile(filesToRemove[(int)serveceId].CurrentFileInfo.FileName);
#if DEBUG
                            await Logger.AddLogMessageAsync("[Measurement][CopyKasseAsyn]: Remove file status: " + removeFileStatus.ToString(), MasterData.DataContext.Enums.LogEventTypes.Remote, MasterData.DataContext.Enums.LogEventLevels.Trace);
#endif
                            if(removeFileStatus == HttpStatusCode.OK || removeFileStatus == HttpStatusCode.NotFound)
                            {
                                // ------------------------------------------------
                                nextFile = true;
                                retValue = true;
                                break;
                                // ------------------------------------------------
                            }
                            else if(removeFileStatus == HttpStatusCode.Unauthorized)
                            {
                                var logInResult = await deviceWebService.LoginAsync();
                                if(logInResult != HttpStatusCode.OK)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // ------------------------------------------------
                                MessageBoxResult messageBoxResult1
                                    = await Talmevio.Aop4Fun.Configuration.Messages.Message.ErrorAsync
                                    (
                                        Lang.ResStrings.Resources.Rec_WarningDeleteFile,
                                        $"curl: (22) The requested URL returned error: {removeFileStatus}\n\n Retry = {retryCount}"
                                    );

                                // ------------------------------------------------
                                if(messageBoxResult1 != MessageBoxResult.Yes)
                                {
                                    // --------------------------------------------
                                    await Logger.LogMessageAsync($"curl: (22) The requested URL returned error: {removeFileStatus}");
                                    break;
                                    // --------------------------------------------
                                }                                
                                // ------------------------------------------------
                            }
                        }
                    }

                    if(nextFile)
                    {
                        // ----------------------------------------------------
                        isRecordSuccessfulRemoved = true;
                        ++serveceId;
                        if(filesToRemove.Count > (int)serveceId)
                        {
                            // ------------------------------------------------
                            nextFile = false;
                            // ------------------------------------------------
                        }
                        // ----------------------------------------------------
                    }
                    // --------------------------------------------------------
                } while (!nextFile);

                if(doReloadListAfterRemoved && isRecordSuccessfulRemoved)
                {
                    BD3BD9A5_11_btnDelCurr.IsEnabled = false;
                    await ReloadService(WaterMarks.Common.OnDemand, WaterMarks.Common.Continuous, true);
                }
            }
            catch(Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveFileInformationsFromService(...) failed unexpected!", ex);
            }
            // ----------------------------------------------------------------
            return retValue;
        }
        #endregion // private async Task<bool> RemoveFileInformationsFromService(List<DeviceFileInfo> filesToRemove, bool doReloadListAfterRemoved = true)
        // --------------------------------------------------------------------

        #endregion // Methods in class SeatMat.Measurement
        // --------------------------------------------------------------------

        #endregion // Methods
    }
}

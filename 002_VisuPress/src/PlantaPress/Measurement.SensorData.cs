using FtdiCommunication;
using FtdiCommunication.MatrixSensor.IMU;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Live sensor data rendering, record download end and disturbed live view of the PlantaPress page.
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        #region ConnectionManager_OnNewDataFromSensor

        /// <summary>
        /// Hands one sensor's frame to <see cref="ProcessSensorValues"/>, which calculates its
        /// statistics and renders it into the visualization at the sensor's horizontal position.
        /// </summary>
        private Task<bool> ConnectionManager_OnNewDataFromSensor(int sensorIdx, int streamVisIndex, float[] arrNewSensorValues, int sensorDataLength, DateTime timeStamp)
        {
            return ProcessSensorValues(sensorIdx, arrNewSensorValues, streamVisIndex, timeStamp);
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

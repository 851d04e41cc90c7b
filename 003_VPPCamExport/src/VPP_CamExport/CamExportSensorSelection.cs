using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MeasuringComponents.Pressure.MatrixSensor;

namespace VPP_CamExport
{
    /// <summary>
    /// Which sensors of a record the CAM export can use. A CAM export needs the sensor sizes, so a
    /// sensor only counts when its properties carry PROP_SENSOR_HEIGHT_IN_MM.
    /// </summary>
    public static class CamExportSensorSelection
    {
        #region Rules

        /// <summary>
        /// True when every defined sensor of the record carries the height property. Undefined
        /// slots count as supported. False without a record or device set.
        /// </summary>
        /// <param name="record">The record to export.</param>
        public static bool AreSensorsSupported(MatrixSensorDataRecordBase record)
        {
            // CAM export generation only supported for sensors which sensorHeightInMM property is defined
            // otherwise sensors sizes cannot be determined
            if (record == null)
            {
                return false;
            }

            if (record.DeviceSetInfo == null)
            {
                return false;
            }

            // Every defined sensor must carry the height property. Undefined slots count as
            // supported.
            bool[] areSensorsSupportedArr = ArrayHelper.CreateAndInitArray((int)record.DeviceSetInfo.SensorConnectionCount, false);
            for (int c = 0; c < record.DeviceSetInfo.SensorConnectionCount; ++c)
            {
                if (record.DeviceSetInfo.IsSensorDataDefined(c))
                {
                    if (record.DeviceSetInfo.GetSensorDataByIndex(c).SensorProperties != null &&
                        record.DeviceSetInfo.GetSensorDataByIndex(c).SensorProperties.ContainsKey(VisuPress.CoreTypes.BaseConstants.PROP_SENSOR_HEIGHT_IN_MM))
                    {
                        areSensorsSupportedArr[c] = true;
                    }
                }
                else
                {
                    areSensorsSupportedArr[c] = true;  // irrelevant
                }
            }

            return ArrayHelper.IfAll(areSensorsSupportedArr, true);
        }

        /// <summary>
        /// True when the record has a defined left sensor (in the first or second stream) that
        /// carries the height property. A single centered sensor is neither left nor right.
        /// </summary>
        /// <param name="record">The record to export.</param>
        public static bool IsLeftSensorDefined(MatrixSensorDataRecordBase record)
        {
            if (record == null)
            {
                return false;
            }

            if (record.DeviceSetInfo == null)
            {
                return false;
            }

            bool isDefined = false;

            int defSensorIdx = -1;
            bool hasSensorProps = false;

            // is left sensor defined
            if (record.StreamCount >= 1 && HorizontalPosition.Left == record.DeviceSetInfo.GetHorizontalPosition(0))
            {
                defSensorIdx = 0;
            }
            else if (record.StreamCount >= 2 && HorizontalPosition.Left == record.DeviceSetInfo.GetHorizontalPosition(1))
            {
                defSensorIdx = 1;
            }
            else if (record.StreamCount == 1 && HorizontalPosition.Center == (record.DeviceSetInfo.GetHorizontalPosition(0)))
            {
                // single sensor selected
                defSensorIdx = -1;
            }

            // Defined means sensor data exists and its properties hold the height, matching
            // AreSensorsSupported.
            if (defSensorIdx >= 0 &&
                defSensorIdx <= 1)
            {
                isDefined = record.DeviceSetInfo.IsSensorDataDefined(defSensorIdx);
                if (isDefined &&
                    record.DeviceSetInfo.GetSensorDataByIndex(defSensorIdx).SensorProperties != null)
                {
                    hasSensorProps = record.DeviceSetInfo.GetSensorDataByIndex(defSensorIdx).SensorProperties.ContainsKey(VisuPress.CoreTypes.BaseConstants.PROP_SENSOR_HEIGHT_IN_MM);
                }
            }
            else
            {
                isDefined = false;
            }

            return isDefined && hasSensorProps;
        }

        /// <summary>
        /// True when the record has a defined right sensor (in the first or second stream) that
        /// carries the height property. A single centered sensor is neither left nor right.
        /// </summary>
        /// <param name="record">The record to export.</param>
        public static bool IsRightSensorDefined(MatrixSensorDataRecordBase record)
        {
            if (record == null)
            {
                return false;
            }

            if (record.DeviceSetInfo == null)
            {
                return false;
            }

            bool isDefined = false;

            int defSensorIdx = -1;
            bool hasSensorProps = false;

            // is right sensor defined
            if (record.StreamCount >= 1 && HorizontalPosition.Right == record.DeviceSetInfo.GetHorizontalPosition(0))
            {
                defSensorIdx = 0;
            }
            else if (record.StreamCount >= 2 && HorizontalPosition.Right == record.DeviceSetInfo.GetHorizontalPosition(1))
            {
                defSensorIdx = 1;
            }
            else if (record.StreamCount == 1 && HorizontalPosition.Center == (record.DeviceSetInfo.GetHorizontalPosition(0)))
            {
                // single sensor selected
                defSensorIdx = -1;
            }

            if (defSensorIdx >= 0 &&
                defSensorIdx <= 1)
            {
                isDefined = record.DeviceSetInfo.IsSensorDataDefined(defSensorIdx);
                if (isDefined &&
                    record.DeviceSetInfo.GetSensorDataByIndex(defSensorIdx).SensorProperties != null)
                {
                    hasSensorProps = record.DeviceSetInfo.GetSensorDataByIndex(defSensorIdx).SensorProperties.ContainsKey(VisuPress.CoreTypes.BaseConstants.PROP_SENSOR_HEIGHT_IN_MM);
                }
            }
            else
            {
                isDefined = false;
            }

            return isDefined && hasSensorProps;
        }

        #endregion Rules
    }
}

using System.Runtime.Serialization;
using VPP_CamExport;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;
using VisuPress.Serializing;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The CAM export plug-in: which sensors of a record it offers and accepts.
    /// </summary>
    public class CamExportTests
    {
        private const string Left = "0";
        private const string Right = "1";
        private const string NoSensor = "null";

        // Stored sensor data: the side is the position id; only sensors with a height can be
        // exported.
        private static string Sensor(string side, bool bWithHeight)
        {
            string height = bWithHeight ? "{\"Key\":" + BaseConstants.PROP_SENSOR_HEIGHT_IN_MM + ",\"Value\":[0,0,140,67]}" : "";
            return "{\"IsInitialized\":true,\"SensorPositionId\":" + side + ",\"SensorProperties\":[" + height + "]}";
        }

        // Records and device sets are read as the program reads stored ones: under Mono neither can
        // be made with new (the device set registers device parameters with WPF icons). A sensor
        // counts as defined once it has device parameters, so each stored sensor gets the
        // program's own parameter type, made without its constructor (which loads the icons).
        private static T Read<T>(string json)
        {
            return CustomSerializer.DeserializeJson<T>(json, true).Result;
        }

        private static T WithDeviceParameters<T>(T record, params string[] sensors) where T : MeasuringComponents.Pressure.MatrixSensor.MatrixSensorDataRecordBase
        {
            string json = "{\"m_SensorDataArray\":[" + string.Join(",", sensors) + "]}";
            record.DeviceSetInfo = (record is SeatMatDataRecord) ? Read<DeviceSetInfo_SeatMat>(json) : Read<DeviceSetInfo_PlantaPress>(json);
            foreach (MatrixDeviceSetInfo.MatrixSensorData sensor in record.DeviceSetInfo.SensorInfos)
            {
                sensor.DeviceParameters = (MatrixSensorDeviceParametersBase)FormatterServices.GetUninitializedObject(typeof(DeviceParameter_PlantaPress_NormalShapeV21_Left));
            }
            return record;
        }

        private static PlantaPressDataRecord FootRecord(string sensor0, string sensor1)
        {
            return WithDeviceParameters(Read<PlantaPressDataRecord>("{\"SensorDeviceCount\":2}"), sensor0, sensor1);
        }

        [Fact]
        public void BothFootSensorsWithSizesAreOffered()
        {
            PlantaPressDataRecord record = FootRecord(Sensor(Left, true), Sensor(Right, true));

            Assert.True(CamExportSensorSelection.IsLeftSensorDefined(record));
            Assert.True(CamExportSensorSelection.IsRightSensorDefined(record));
            Assert.True(CamExportSensorSelection.AreSensorsSupported(record));
        }

        [Fact]
        public void OneSideIsFoundInEitherStreamAndAnEmptySlotDoesNotBlock()
        {
            PlantaPressDataRecord leftOnly = FootRecord(Sensor(Left, true), NoSensor);
            Assert.True(CamExportSensorSelection.IsLeftSensorDefined(leftOnly));
            Assert.False(CamExportSensorSelection.IsRightSensorDefined(leftOnly));
            Assert.True(CamExportSensorSelection.AreSensorsSupported(leftOnly));

            PlantaPressDataRecord rightOnly = FootRecord(NoSensor, Sensor(Right, true));
            Assert.False(CamExportSensorSelection.IsLeftSensorDefined(rightOnly));
            Assert.True(CamExportSensorSelection.IsRightSensorDefined(rightOnly));
            Assert.True(CamExportSensorSelection.AreSensorsSupported(rightOnly));

            PlantaPressDataRecord swapped = FootRecord(Sensor(Right, true), Sensor(Left, true));
            Assert.True(CamExportSensorSelection.IsLeftSensorDefined(swapped));
            Assert.True(CamExportSensorSelection.IsRightSensorDefined(swapped));
        }

        [Fact]
        public void SensorWithoutHeightIsNeitherOfferedNorSupported()
        {
            PlantaPressDataRecord record = FootRecord(Sensor(Left, true), Sensor(Right, false));

            Assert.True(CamExportSensorSelection.IsLeftSensorDefined(record));
            Assert.False(CamExportSensorSelection.IsRightSensorDefined(record));
            Assert.False(CamExportSensorSelection.AreSensorsSupported(record));
        }

        [Fact]
        public void SingleSeatSensorIsOfferedOnTheLeftAndNoDeviceSetOffersNothing()
        {
            // A seat mat's single sensor sits at position 0, shown in the page's one visualization
            // (the left place); the dialog's left check box is labelled as the seat mat sensor.
            SeatMatDataRecord seat = WithDeviceParameters(Read<SeatMatDataRecord>("{\"SensorDeviceCount\":1}"), Sensor(Left, true));
            Assert.True(CamExportSensorSelection.IsLeftSensorDefined(seat));
            Assert.False(CamExportSensorSelection.IsRightSensorDefined(seat));
            Assert.True(CamExportSensorSelection.AreSensorsSupported(seat));

            PlantaPressDataRecord noDeviceSet = Read<PlantaPressDataRecord>("{\"SensorDeviceCount\":2}");
            Assert.Null(noDeviceSet.DeviceSetInfo);
            Assert.False(CamExportSensorSelection.IsLeftSensorDefined(noDeviceSet));
            Assert.False(CamExportSensorSelection.IsRightSensorDefined(noDeviceSet));
            Assert.False(CamExportSensorSelection.AreSensorsSupported(noDeviceSet));
        }
    }
}

/*
 * Checks record files and the record's binary converter table, whose named items turn single
 * record members into bytes and back. Each test gets a fresh record from NewRecord, picks an item
 * by name through Item and calls ToBytes or FromBytes on it. The byte order follows the record's
 * DataRecordEndianess and the width follows the version set with ResetVersion, so both must be set
 * before converting. Files go into a folder of the test instance, created in the constructor and
 * deleted with all its contents in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Serializing;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// Record files (.vprec) and the record's binary converter table. Under Mono a record can only
    /// be made the way the JSON record loader makes it (without constructor): the record's
    /// constructor creates a DeviceSetInfo_PlantaPress, whose DeviceParameter_* classes read
    /// Application.Current, so saving, binary loading, cutting and frame harmonizing do not run
    /// here.
    /// </summary>
    [Collection("Global program settings")]
    public class RecordTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes into its own folder, and
        /// the GUID keeps it apart from other runs.
        /// </summary>
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "VisuPressRecordTests_" + Guid.NewGuid().ToString("N"));

        public RecordTests()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_strFolder, true);
        }

        /// <summary>An empty two-sensor record, created as the JSON record loader creates it.</summary>
        private static Task<PlantaPressDataRecord> NewRecord()
        {
            return CustomSerializer.DeserializeJson<PlantaPressDataRecord>("{\"SensorDeviceCount\":2}", true);
        }

        [Fact]
        public async Task BrokenOrMissingRecordFileLoadsAsNothing()
        {
            string brokenJson = Path.Combine(m_strFolder, "broken.vprec");
            // The JSON stops after a property name, so parsing it fails.
            File.WriteAllText(brokenJson, "{ \"SensorDeviceCount\": ");

            // A file that fails to parse and a file that doesn't exist both load as null instead
            // of throwing.
            Assert.Null(await MatrixSensorDataRecordBase.LoadRecordDataAsync<PlantaPressDataRecord>(brokenJson));
            Assert.Null(await MatrixSensorDataRecordBase.LoadRecordDataAsync<PlantaPressDataRecord>(Path.Combine(m_strFolder, "missing.vprec")));
        }

        [Fact]
        public async Task ConverterTableWritesVersionAndScaleInTheRecordByteOrder()
        {
            PlantaPressDataRecord record = await NewRecord();
            record.MaxNmScale = 1200f;
            record.ResetVersion(4.3);
            Endianess previous = record.DataRecordEndianess;
            try
            {
                record.DataRecordEndianess = Endianess.BigEndian;
                byte[] versionBig = Item(record, "Version").ToBytes();
                byte[] scaleBig = Item(record, "MaxNmScale").ToBytes();
                record.DataRecordEndianess = Endianess.LittleEndian;
                byte[] versionLittle = Item(record, "Version").ToBytes();

                // GetBytes uses the machine's order, so it is reversed on big-endian machines to
                // get the little-endian bytes of 4.3 on any host; the big-endian item must give
                // the same bytes backwards.
                byte[] expectedLittle = BitConverter.GetBytes(4.3);
                if (!BitConverter.IsLittleEndian)
                    Array.Reverse(expectedLittle);
                Assert.Equal(expectedLittle, versionLittle);
                Assert.Equal(Enumerable.Reverse(expectedLittle).ToArray(), versionBig);
                Assert.Equal(4, scaleBig.Length);

                // Bytes written big-endian read back only when read big-endian.
                record.DataRecordEndianess = Endianess.BigEndian;
                Item(record, "MaxNmScale").FromBytes(new byte[] { 0x44, 0x96, 0x00, 0x00 });
                Assert.Equal(1200f, record.MaxNmScale);
                record.DataRecordEndianess = Endianess.LittleEndian;
                // Big-endian bytes read as little-endian give a different double; the
                // little-endian bytes then give 4.3 back.
                Item(record, "Version").FromBytes(versionBig);
                Assert.NotEqual(4.3, record.Version);
                Item(record, "Version").FromBytes(versionLittle);
                Assert.Equal(4.3, record.Version);
            }
            finally
            {
                // Restored even when an assertion throws, so the record keeps the byte order it
                // had before.
                record.DataRecordEndianess = previous;
            }
        }

        [Fact]
        public async Task ScaleValuesAreDoublesBeforeTheFloatVersionUnlessFourBytesAreStored()
        {
            PlantaPressDataRecord record = await NewRecord();
            record.MaxNmScale = 1200f;
            record.MinNmScale = 2f;
            // At version 3, before the float version, both scale items write eight-byte doubles.
            record.ResetVersion(3);
            Endianess endianess = record.DataRecordEndianess;

            Assert.Equal(8, Item(record, "MaxNmScale").ToBytes().Length);
            Assert.Equal(8, Item(record, "MinNmScale").ToBytes().Length);

            Item(record, "MaxNmScale").FromBytes(TransferData.ConvertToBytesFrom(900.0, endianess));
            // Both widths are read at version 3: 900.0 as an eight-byte double and 5f as a
            // four-byte float.
            Item(record, "MinNmScale").FromBytes(TransferData.ConvertToBytesFrom(5f, endianess));
            Assert.Equal(900f, record.MaxNmScale);
            Assert.Equal(5f, record.MinNmScale);

            // From the float version on, the item writes four bytes.
            record.ResetVersion(BaseConstants.RECORDFORMATVERSION_USESFLOAT_SENSORVALUES);
            Assert.Equal(4, Item(record, "MinNmScale").ToBytes().Length);
        }

        [Fact]
        public async Task RemarkListIsReadFromUnicodeAndFromSingleByteText()
        {
            PlantaPressDataRecord record = await NewRecord();
            record.RemarkList.Add(new RemarkItem("#2", "Forefoot"));
            byte[] unicode = Item(record, "RemarkList").ToBytes();
            // The item's bytes are the remark list's JSON as Unicode text in the record's byte
            // order; the string is kept to build single-byte input below.
            string json = TransferData.ByteArrayToUnicodeString(unicode, false, record.DataRecordEndianess);

            PlantaPressDataRecord reader = await NewRecord();
            Item(reader, "RemarkList").FromBytes(unicode);
            Assert.Contains(reader.RemarkList, r => r.Text == "Forefoot");

            reader = await NewRecord();
            // The same JSON as ASCII bytes must also load, so remarks stored in either encoding
            // are read.
            Item(reader, "RemarkList").FromBytes(Encoding.ASCII.GetBytes(json));
            Assert.Contains(reader.RemarkList, r => r.Text == "Forefoot");
        }

        [Fact]
        public async Task SeatMatThresholdsOfASensorMissingFromTheDeviceSetAreSkipped()
        {
            SeatMatDataRecord record = await CustomSerializer.DeserializeJson<SeatMatDataRecord>("{\"SensorDeviceCount\":1}", true);
            record.DeviceSetInfo = await CustomSerializer.DeserializeJson<DeviceSetInfo_SeatMat>("{\"m_SensorDataArray\":[]}", true);
            // Thresholds for one sensor, while the device set holds no sensor.
            string json = await CustomSerializer.SerializeJson(new[] { new SensorThresholdParameters(4) }, true);

            // The test passes when this call returns without throwing.
            record.DataMemberConverterTable.Single(i => i.Name == "SensorThresholdParameters").FromBytes(TransferData.StringToByteArray(json, record.DataRecordEndianess));
        }

        private static ConverterTableItem Item(PlantaPressDataRecord record, string name)
        {
            // Single throws if no item or more than one item has the name, so a renamed table
            // entry fails the test at once.
            return record.DataMemberConverterTable.Single(i => i.Name == name);
        }
    }
}

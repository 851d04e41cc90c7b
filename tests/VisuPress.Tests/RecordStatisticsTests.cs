using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers.Extensions;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Serializing;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// Records of two sensors (stream 0 the right one, stream 1 the left one, 6 cells each on
    /// 30 x 20 mm, tara 1 on every cell): sensors through their stored properties, statistics of
    /// the CSV export, child records and delete.
    /// </summary>
    [Collection("Global program settings")]
    public class RecordStatisticsTests : IDisposable
    {
        private static readonly float[] m_arrFrame = { 1, 3, 5, 7, 9, 11 };
        private static readonly DateTime m_Start = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "VisuPressRecordStatisticsTests_" + Guid.NewGuid().ToString("N"));

        static RecordStatisticsTests()
        {
            // Under Mono the device parameters' sensor part (WPF icons) can't be loaded, so the
            // first method compiled that names it (the time-aligned frames) fails once with
            // TypeLoadException; later it compiles, and that part is never reached here.
            try
            {
                EmptyRecord().CalculateComplementedRecordFramesets();
            }
            catch (TypeLoadException)
            {
            }
        }

        public RecordStatisticsTests()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_strFolder, true);
        }

        private static T Read<T>(string json)
        {
            return CustomSerializer.DeserializeJson<T>(json, true).Result;
        }

        /// <summary>
        /// A record as the loaders make one (under Mono neither record nor device set can be made
        /// with new: the device set registers device parameters with WPF icons), with a device set
        /// read as a stored one.
        /// </summary>
        private static PlantaPressDataRecord EmptyRecord()
        {
            PlantaPressDataRecord record = Read<PlantaPressDataRecord>("{\"SensorDeviceCount\":2}");
            record.DeviceSetInfo = Read<DeviceSetInfo_PlantaPress>("{\"m_SensorDataArray\":[null,null]}");
            return record;
        }

        /// <summary>
        /// The two-sensor record with <paramref name="frameCount"/> frames a second apart. A sensor
        /// counts as defined once it has device parameters: the program's own type, made without
        /// its constructor (which loads the icons).
        /// </summary>
        private static PlantaPressDataRecord TwoSensorRecord(int frameCount)
        {
            PlantaPressDataRecord record = EmptyRecord();
            for (int stream = 0; stream < 2; stream++)
            {
                MatrixDeviceSetInfo.MatrixSensorData sensor = new MatrixDeviceSetInfo.MatrixSensorData(2, (ushort)(1 - stream), 245, 1 - stream, 6, "v30");
                sensor.SensorProperties[BaseConstants.PROP_SENSOR_WIDTH_IN_MM] = TransferData.ConvertToBytesFrom(30f, false);
                sensor.SensorProperties[BaseConstants.PROP_SENSOR_HEIGHT_IN_MM] = TransferData.ConvertToBytesFrom(20f, false);
                record.DeviceSetInfo.SetSensorDataByIndex(null, stream, sensor);
                sensor.DeviceParameters = (MatrixSensorDeviceParametersBase)FormatterServices.GetUninitializedObject(typeof(DeviceParameter_PlantaPress_NormalShapeV21_Left));
                record.SensorThresholdParameters[stream] = new SensorThresholdParameters(6);
                record.SensorThresholdParameters[stream].SetTaraThresholds(Enumerable.Repeat(1f, 6).ToArray());
                for (int frame = 0; frame < frameCount; frame++)
                    record.AddFrameValues(stream, m_arrFrame, m_Start.AddSeconds(frame));
            }
            record.CalculateComplementedRecordFramesets();
            return record;
        }

        [Fact]
        public void BothSensorsComeBackFromTheirStoredPropertiesWithTypeSideAndSize()
        {
            ISensorValuesFrames saved = TwoSensorRecord(1);
            PlantaPressDataRecord loaded = EmptyRecord();

            // What the record file keeps of each sensor, handed on as the file loader does.
            for (int stream = 0; stream < 2; stream++)
                Assert.True(((ISensorValuesFrames)loaded).SetCompleteSensorProperties(stream, saved.GetCompleteSensorProperties(stream), true));

            Assert.Equal(HorizontalPosition.Right, loaded.DeviceSetInfo.GetHorizontalPosition(0));
            Assert.Equal(HorizontalPosition.Left, loaded.DeviceSetInfo.GetHorizontalPosition(1));
            // The pages build resource keys ("GaitProfileChart.LeftDataColor") from this text.
            Assert.Equal("Left", loaded.DeviceSetInfo.GetHorizontalPosition(1).Stringified());
            Assert.All(loaded.DeviceSetInfo.SensorInfos, sensor =>
            {
                Assert.Equal(2, sensor.SensorTypeId);
                Assert.Equal(6u, sensor.MatrixSize);
            });
        }

        [Fact]
        public async Task CsvStatisticsTareTheValuesAndGivePressureAreaAndCentreOfPressure()
        {
            PlantaPressDataRecord record = TwoSensorRecord(1);
            Assert.True(await record.ExportDataCSVExt(Path.Combine(m_strFolder, "export.csv"), false, false, true, true, false, false, null, false));

            // Time; Min; Max; Avg; Ttl; Area mm2; Area %; COP X; COP Y (mm; cells 10 x 10 mm, 3 per row)
            Assert.Equal(new double[] { 1, 11, 6, 36, 600, 100, 17.22, 12.5 }, StatisticsLine("StatisticsRaw"));
            Assert.Equal(new double[] { 2, 10, 6, 30, 500, 83, 17.67, 13 }, StatisticsLine("StatisticsTared"));
        }

        private double[] StatisticsLine(string kind)
        {
            string file = Directory.GetFiles(m_strFolder, "export Sensor0*_" + kind + ".csv").Single();
            return File.ReadAllLines(file)[2].Split(';').Skip(1).Select(v => double.Parse(v, CultureInfo.CurrentCulture)).ToArray();
        }

        [Fact]
        public async Task TwoChildrenCutFromOneOpenedParentAreBothSavedInItsFolder()
        {
            PlantaPressDataRecord parent = TwoSensorRecord(4);
            Assert.True(await MatrixSensorDataRecordBase.SaveRecordDataAsync<PlantaPressDataRecord>(parent, Path.Combine(m_strFolder, "Record parent.vprec"), false));
            // Opening the record on a page starts its statistics anew.
            parent.SensorStatisticsFramesetsRaw = new SortedDictionary<DateTime, FrameStatistic>[2];
            parent.AddStatisticForFrame(0, new FrameStatistic(m_arrFrame, null, 600), m_Start);

            foreach (int firstFrame in new[] { 0, 2 })
            {
                PlantaPressDataRecord child = await MatrixSensorDataRecordBase.ExtractChildRecordData(parent, firstFrame, firstFrame + 1, null);
                Assert.Equal(m_Start.AddSeconds(firstFrame), child.OriginalTimeStamp);
                // Saved as the pages save a child: named after its start, not overwriting.
                Assert.True(await MatrixSensorDataRecordBase.SaveRecordDataAsync<PlantaPressDataRecord>(child, RecordInfo.CreateRecordFilename(child.OriginalTimeStamp.Value.AsLocalTime()), false));
            }

            Assert.Equal(2, Directory.GetFiles(Path.Combine(m_strFolder, "Record parent"), "*.vprec").Length);
        }

        [Fact]
        public async Task DeleteAsThePagesPassItRemovesRecordAndInfoFile()
        {
            PlantaPressDataRecord record = TwoSensorRecord(1);
            string recordFile = Path.Combine(m_strFolder, "Record 2024-01-02 04-04-05.vprec");
            Assert.True(await MatrixSensorDataRecordBase.SaveRecordDataAsync<PlantaPressDataRecord>(record, recordFile, false));
            RecordInfo info = new RecordInfo(recordFile) { Id = record.RecordId, AccountNumber = "A-7", RecordStart = record.TimeStamp.ToString("O") };
            string infoFile = Path.Combine(m_strFolder, RecordInfo.GetTmpInfoFilenameForStorageFile(recordFile));
            Assert.True(await RecordInfo.SaveRecordDataTmpInfoAsync(info, infoFile));

            // The SeatMat command bar finds the info file by the record id and reads it as core info.
            RecordInfoCore core = await RecordInfoCore.LoadRecordInfoCoreAsync(Path.Combine(m_strFolder, RecordInfo.GetTmpInfoFilenameForStorageFile(record.RecordId)));
            Assert.Equal(m_Start, core.RecordStart);

            // Both delete views pass "<account number>/<record path>" and derive the info file from it.
            string toDelete = core.AccountNumber + "/" + Path.Combine(m_strFolder, core.RecordFile);
            Assert.True(await MatrixSensorDataRecordBase.DeleteRecordDataAsync(toDelete));
            Assert.True(await RecordInfo.DeleteRecordDataTmpInfoFileAsync(Path.Combine(Path.GetDirectoryName(toDelete), RecordInfo.GetTmpInfoFilenameForStorageFile(toDelete))));
            Assert.False(File.Exists(recordFile));
            Assert.False(File.Exists(infoFile));
        }
    }
}

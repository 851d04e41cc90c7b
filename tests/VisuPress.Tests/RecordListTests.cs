using System;
using System.IO;
using System.Threading.Tasks;
using MeasuringComponents;
using VisuPress.Serializing;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The text a record list row shows for a record in the patient's folder.
    /// </summary>
    [Collection("Global program settings")]
    public class RecordListTests : IDisposable
    {
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "VisuPressRecordListTests_" + Guid.NewGuid().ToString("N"));

        public RecordListTests()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_strFolder, true);
        }

        [Fact]
        public async Task ListedRecordShowsItsStartLengthAndDescriptionAlsoFromItsInfoFile()
        {
            string recordFile = Path.Combine(m_strFolder, "Record 1.vprec");
            // Made as the JSON record loader makes it (see RecordTests).
            PlantaPressDataRecord record = await CustomSerializer.DeserializeJson<PlantaPressDataRecord>(
                "{\"SensorDeviceCount\":2,\"TimeStamp\":\"\\/Date(1715947389000)\\/\",\"RecordEnd\":\"\\/Date(1715947479000)\\/\",\"RecordDescription\":\"Walk\"}", true);

            // Filled as the pages' InitRecordList fills a record listed for the first time.
            RecordInfo info = new RecordInfoPlantaPress(recordFile)
            {
                RecordStart = record.TimeStamp.ToString("O"),
                RecordEnd = (record.TimeStamp + record.RecordLength).ToString("O"),
                RecordDescription = record.RecordDescription
            };
            string expected = new DateTime(2024, 5, 17, 12, 3, 9, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "  (00:01:30)  'Walk'";
            Assert.Equal(expected, info.ToString());

            // Later listings read the info file beside the record instead.
            string infoFile = recordFile + "~";
            Assert.True(await RecordInfo.SaveRecordDataTmpInfoAsync(info, infoFile));
            Assert.Equal(expected, (await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(infoFile)).ToString());
        }
    }
}

/*
 * Checks that settings and calibration objects keep the names they are stored under when passed
 * through CustomSerializer's JSON form, as the program stores them. ToJson and FromJson wrap the
 * async serializer and block on its result. One test round-trips the CSV export settings and their
 * dirty flag; the other reads a calibration result stored with old Left and Right names and writes
 * it back with new ones.
 */
using VisuPress.Serializing;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The persisted settings and calibration objects: their stored names must stay readable.
    /// </summary>
    public class SettingsSerializationTests
    {
        // As the program stores them: CustomSerializer with the data contract serializer.
        private static string ToJson<T>(T value)
        {
            // Result blocks until the serializer's task is done and rethrows a failure wrapped in
            // an AggregateException.
            return CustomSerializer.SerializeJson<T>(value, true).Result;
        }

        private static T FromJson<T>(string json)
        {
            return CustomSerializer.DeserializeJson<T>(json, true).Result;
        }

        [Fact]
        public void CsvSettingsRoundTripKeepsStoredKeysAndStartsClean()
        {
            var settings = new CSVSettings();
            bool changed = false;
            settings.PropertyChanged += (s, e) => changed = true;
            settings.CopPoints_Tared_CheckBoxIsChecked = true;
            settings.ZoneStatisticValues_Raw_CheckBoxIsChecked = true;
            Assert.True(changed);
            Assert.True(settings.IsDirty);
            // Saved: the flag is cleared while the options screen still listens.
            settings.IsDirty = false;
            Assert.False(settings.IsDirty);

            string json = ToJson(settings);
            // The stored keys differ from the property names, so both properties must be written
            // under these keys, or files already saved lose their choices.
            Assert.Contains("\"CopPointss_Tared_CheckBoxIsChecked\":true", json);
            Assert.Contains("\"ZoneZoneStatisticValues_Raw_CheckBoxIsChecked\":true", json);
            Assert.DoesNotContain("IsDirty", json);

            CSVSettings loaded = FromJson<CSVSettings>(json);
            Assert.True(loaded.CopPoints_Tared_CheckBoxIsChecked);
            Assert.True(loaded.ZoneStatisticValues_Raw_CheckBoxIsChecked);
            Assert.False(loaded.SensorValues_Raw_CheckBoxIsChecked);
            // A freshly read object is not dirty, and an empty string, which is what a first start
            // finds, gives null instead of an object.
            Assert.False(loaded.IsDirty);
            // Nothing stored yet (first start): no settings object.
            Assert.Null(FromJson<CSVSettings>(""));
        }

        [Fact]
        public void CalibResultReadsOldLeftRightNamesAndWritesOnlyNewOnes()
        {
            string oldJson = "{\"WasCalibrated\":true,\"MaxValueOverallLeft\":40,\"MaxValueOverallRight\":60,"
                + "\"TaraValuesOffset\":0,\"TaraValuesLeft\":[1,2],\"TaraValuesRight\":[3,4],"
                + "\"NeutralValuesLeft\":[5,2],\"NeutralValuesRight\":[7,8]}";
            var result = FromJson<PlantaPressDeviceSetCalibResult>(oldJson);

            // Values stored under Left land in Sensor0 and those under Right land in Sensor1.
            Assert.Equal(40f, result.MaxValueOverallSensor0);
            Assert.Equal(60f, result.MaxValueOverallSensor1);
            Assert.Equal(new float[] { 3, 4 }, result.TaraValuesSensor1);
            Assert.Equal(60f, result.CalibratedMaxScaleValue);
            Assert.Equal(2f, result.CalibratedMinScaleValue);
            // MaxValuesSensor0 is absent from the old JSON; it comes back as two entries of the
            // Sensor0 overall maximum, 40.
            Assert.Equal(new float[] { 40, 40 }, result.MaxValuesSensor0);

            string json = ToJson(result);
            // When written back, no key keeps an old Left name.
            Assert.DoesNotContain("Left", json);
            Assert.Contains("\"MaxValueOverallSensor1\":60", json);
        }
    }
}

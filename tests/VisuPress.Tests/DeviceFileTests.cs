/*
 * Parses device record file names and checks the field each part fills: the device tag, "REC", an
 * optional prefix, the master data id, an exact UTC timestamp and the description. It also checks
 * the contour and taxel file names that render parameters build from their sensor variant and
 * side. All name tests share one fixed id and record start. The timestamp text is made from that
 * start with AsExactUtcTimestampString, so a correct parse returns the same DateTime. The prefix
 * test changes global program settings and restores them in finally, which is why the class joins
 * the shared settings collection.
 */
using System;
using Helpers.Extensions;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// Device record file names as the download lists parse them (new PlantaPressDeviceFile /
    /// SeatMatDeviceFile(name, null, clientIdx), PlantaPress/Measurement.IMUAndDeviceFiles.cs:499,544), and the
    /// contour and taxel file names of the render parameters.
    /// </summary>
    [Collection("Global program settings")]
    public class DeviceFileTests
    {
        private static readonly Guid m_MasterDataId = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
        /// <summary>
        /// The start carries 250 milliseconds, so the round trip through the file name also checks
        /// that sub-second precision is kept.
        /// </summary>
        private static readonly DateTime m_dtRecordStart = new DateTime(2024, 5, 17, 10, 30, 15, 250, DateTimeKind.Utc);
        private static readonly string m_strTimestamp = m_dtRecordStart.AsExactUtcTimestampString(true);

        [Fact]
        public void PlantaPressFileNameGivesPatientTimestampAndDescription()
        {
            // The leading "/REC/" folder is not expected in any field. Passing null as the
            // timestamp leaves it to the name, and client index 1 sets RecordExistOnClient1.
            var file = new PlantaPressDeviceFile("/REC/PP_REC_" + m_MasterDataId + "_" + m_strTimestamp + "_Walking.dat", null, 1);

            Assert.True(file.IsInitialized);
            Assert.Equal(m_MasterDataId.ToString(), file.MasterDataId);
            Assert.Equal(m_dtRecordStart, file.TimestampUTC);
            Assert.Equal("Walking", file.RecordDescription);
            // With the default settings and no prefix in the name, FileNamePrefix is the empty
            // string, not null.
            Assert.Equal("", file.FileNamePrefix);
            Assert.True(file.RecordExistOnClient1);
        }

        [Fact]
        public void CustomerPrefixShiftsTheFieldsOfBothDeviceFiles()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // The old values are kept as object so the finally block puts them back exactly, even
            // when an assert fails.
            object prefixLength = settings["CustomRecordFileNamePrefixLength"];
            object prefix = settings["CustomFileNamePrefix"];
            try
            {
                // The length 4 equals the length of the prefix string set next. The parser takes
                // that many characters after "PP_REC_" or "SM_REC_" before the id.
                settings["CustomRecordFileNamePrefixLength"] = 4;
                settings["CustomFileNamePrefix"] = "ACME";

                var plantaPress = new PlantaPressDeviceFile("PP_REC_ACME_" + m_MasterDataId + "_" + m_strTimestamp + "_Walking.dat");
                var seatMat = new SeatMatDeviceFile("SM_REC_ACME_" + m_MasterDataId + "_" + m_strTimestamp + "_Sitting.dat");

                Assert.Equal("ACME", plantaPress.FileNamePrefix);
                Assert.Equal(m_MasterDataId.ToString(), plantaPress.MasterDataId);
                Assert.Equal(m_dtRecordStart, plantaPress.TimestampUTC);
                Assert.Equal("Walking", plantaPress.RecordDescription);
                Assert.Equal("ACME", seatMat.FileNamePrefix);
                Assert.Equal(m_MasterDataId.ToString(), seatMat.MasterDataId);
                Assert.Equal(m_dtRecordStart, seatMat.TimestampUTC);
                Assert.Equal("Sitting", seatMat.RecordDescription);
            }
            finally
            {
                settings["CustomRecordFileNamePrefixLength"] = prefixLength;
                settings["CustomFileNamePrefix"] = prefix;
            }
        }

        [Fact]
        public void MissingOrUnreadableTimestampLeavesTheGivenOrNoTime()
        {
            // A name with only the id still initializes: TimestampUTC stays default(DateTime) and
            // RecordDescription is empty.
            var withoutTimestamp = new SeatMatDeviceFile("SM_REC_" + m_MasterDataId + ".dat");
            // "yesterday" does not parse as a timestamp, so the time stays default. The
            // description after it is still read as "Walking".
            var badTimestamp = new PlantaPressDeviceFile("PP_REC_" + m_MasterDataId + "_yesterday_Walking.dat");
            DateTime given = new DateTime(2023, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // The given time differs from the timestamp in the name, and the test expects the
            // given one, so a passed timestamp takes precedence.
            var givenTimestamp = new PlantaPressDeviceFile("PP_REC_" + m_MasterDataId + "_" + m_strTimestamp + ".dat", given);

            Assert.True(withoutTimestamp.IsInitialized);
            Assert.Equal(m_MasterDataId.ToString(), withoutTimestamp.MasterDataId);
            Assert.Equal(default(DateTime), withoutTimestamp.TimestampUTC);
            Assert.Equal("", withoutTimestamp.RecordDescription);
            Assert.Equal(default(DateTime), badTimestamp.TimestampUTC);
            Assert.Equal("Walking", badTimestamp.RecordDescription);
            Assert.Equal(given, givenTimestamp.TimestampUTC);
        }

        [Fact]
        public void RenderParametersNameContourAndTaxelFilesBySensor()
        {
            // The right-side type writes "_R_" into both names, and the variant string set here is
            // inserted after "INSOLE_HV3v0_".
            var right = new RenderParameter_PlantaPress_NormalShapeV30_Right { SensorVariantString = "40-41" };
            var generic = new RenderParameter_PlantaPress_NormalShapeV30();

            Assert.Equal("INSOLE_HV3v0_40-41_R_Kontur.json", right.ContourFile);
            Assert.Equal("INSOLE_HV3v0_40-41_R_Taxel.json", right.TaxelPositionsFile);
            // A clone cast to the base type still gives the right-side name with the same variant,
            // so Clone keeps both.
            Assert.Equal("INSOLE_HV3v0_40-41_R_Kontur.json", ((RenderParameter_PlantaPress_NormalShapeV30)right.Clone()).ContourFile);
            var stump = new RenderParameter_PlantaPressCC_StumpShapeV10_Right { SensorVariantString = "43-44" };
            // The stump type adds "_Stumpf" before the side letter: the variant "43-44" gives
            // "INSOLE_HV3v0_43-44_Stumpf_R_Kontur.json".
            Assert.Equal("INSOLE_HV3v0_43-44_Stumpf_R_Kontur.json", ((RenderParameter_PlantaPress_StumpShapeV30)stump.Clone()).ContourFile);
            // With no variant set, the generic parameter names "45-46" and the left side "L".
            Assert.Equal("INSOLE_HV3v0_45-46_L_Kontur.json", generic.GetContourFileFile());
            // The method and the property give the same taxel file name.
            Assert.Equal(generic.TaxelPositionsFile, generic.GetTaxelPositionFile());
        }
    }
}

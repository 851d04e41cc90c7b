using System;
using System.Collections.Generic;
using Helpers;
using VPP_PdfReport;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Serializing;
using Xunit;

namespace VisuPress.Tests
{
    /// <summary>
    /// The PDF report plug-in: its stored settings and the order of the marker pages.
    /// </summary>
    public class PdfReportTests
    {
        // SavePDFSettings / LoadPDFSettings (PdfOptionsScreen.Plugin.cs) are this call with true.
        private static string Save(HumanPDFSettings settings)
        {
            return CustomSerializer.SerializeJson<HumanPDFSettings>(settings, true).Result;
        }

        private static HumanPDFSettings Load(string json)
        {
            return CustomSerializer.DeserializeJson<HumanPDFSettings>(json, true).Result;
        }

        // A PlantaPressDataRecord can not be made with new under Mono (its device set registers
        // device parameters with WPF icons); it is read as the program reads stored records.
        private static PlantaPressDataRecord Record()
        {
            return CustomSerializer.DeserializeJson<PlantaPressDataRecord>("{\"SensorDeviceCount\":2}", true).Result;
        }

        private static RemarkItem Marker(RemarkItem item, int minute)
        {
            item.CreationDateTime = new DateTime(2024, 5, 1, 10, minute, 0, DateTimeKind.Utc);
            return item;
        }

        // HumanPDFSettings can not be made with new under Mono (its List<OptionItem> initializer
        // loads OptionItem's WPF Visibility), so the tests start, as LoadPDFSettings does, from
        // stored JSON, without PersonalInfosOptionsForReport.
        [Fact]
        public void PdfSettingsRoundTripKeepsStoredNamesAndLoadsClean()
        {
            HumanPDFSettings settings = Load("{}");
            settings.PropertyChanged += (s, e) => { };
            settings.PdfHeaderItemAImageFile = "logo.png";
            settings.MaxFrameCheckBoxIsChecked = true;
            settings.ImageCompressionModePDF = (ImageCompressionModePDF)1;
            Assert.True(settings.IsDirty);

            string json = Save(settings);
            Assert.Contains("\"PdfHeaderItemAImage\":\"logo.png\"", json);
            Assert.Contains("\"MaxFrameCheckBoxIsChecked\":true", json);
            Assert.Contains("\"ImageCompressionModePDF\":1", json);
            Assert.Contains("\"PersonalInfosOptionsForReport\":null,", json);
            Assert.DoesNotContain("IsDirty", json);
            // Cleared after saving, with the listener still attached.
            settings.IsDirty = false;
            Assert.False(settings.IsDirty);

            // Reading that member, even as null, loads OptionItem: left out under Mono.
            HumanPDFSettings loaded = Load(json.Replace("\"PersonalInfosOptionsForReport\":null,", ""));
            Assert.Equal("logo.png", loaded.PdfHeaderItemAImageFile);
            Assert.True(loaded.MaxFrameCheckBoxIsChecked);
            Assert.Equal((ImageCompressionModePDF)1, loaded.ImageCompressionModePDF);
            Assert.False(loaded.IsDirty);
        }

        [Fact]
        public void OldSingleHeaderIdFillsOnlyMissingHeaderSlotsAndIsNotWrittenBack()
        {
            HumanPDFSettings loaded = Load("{\"PdfHeaderItemBImage\":\"\",\"PdfHeaderItemId\":\"old.png\"}");

            Assert.Equal("old.png", loaded.PdfHeaderItemAImageFile);
            Assert.Equal("", loaded.PdfHeaderItemBImageFile);
            Assert.False(loaded.IsDirty);
            Assert.DoesNotContain("PdfHeaderItemId", Save(loaded));
        }

        [Fact]
        public void ReferenceMarkerTextNeedsTheMarker()
        {
            HumanPDFSettings settings = Load("{}");
            settings.ReferenceMarkerTextCheckBoxIsChecked = true;
            Assert.True(settings.ReferenceMarkerCheckBoxIsChecked);
            settings.ReferenceMarkerCheckBoxIsChecked = false;
            Assert.False(settings.ReferenceMarkerTextCheckBoxIsChecked);

            settings.CompareReferenceMarkerTextCheckBoxIsChecked = true;
            Assert.True(settings.CompareReferenceMarkerCheckBoxIsChecked);
            settings.CompareReferenceMarkerCheckBoxIsChecked = false;
            Assert.False(settings.CompareReferenceMarkerTextCheckBoxIsChecked);
        }

        [Fact]
        public void MarkerPagesListOnlyTheirTypeOldestFirst()
        {
            PlantaPressDataRecord record = Record();
            RemarkItem remark = Marker(new RemarkItem("#1", "remark"), 0);
            RemarkItem analyseLate = Marker(new AnalyseMarkerItem("AM2", "late"), 30);
            RemarkItem analyseEarly = Marker(new AnalyseMarkerItem("AM1", "early"), 10);
            RemarkItem live = Marker(new LiveMarkerItem("LM1", "live"), 20);
            record.RemarkList.AddRange(new[] { analyseLate, remark, live, analyseEarly });

            Assert.Equal(new[] { analyseEarly, analyseLate }, record.GetOrderedAnalyseMarkerItems());
            Assert.Equal(new[] { live }, record.GetOrderedLiveMarkerItems());
        }

        [Fact]
        public void MarkerPagesGetAnEmptyListWithoutRemarks()
        {
            PlantaPressDataRecord record = Record();
            record.RemarkList = null;
            Assert.Empty(record.GetOrderedAnalyseMarkerItems());
            Assert.Empty(record.GetOrderedLiveMarkerItems());

            record.RemarkList = new List<RemarkItem>();
            Assert.Empty(record.GetOrderedAnalyseMarkerItems());
        }
    }
}

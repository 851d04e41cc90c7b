/*
 * Builds the data for the report's analysis pages and drives PDF creation. Each page is a string
 * dictionary of fixed keys such as "headline", "img_0", "min_1" or "label_scale", which
 * SetPageInfos flattens and hands to the "SetPageInfos" script in ReportWebView.
 * CreateAnalyseMarkerPages makes one page per usable analyse marker: it reads each stream's frame
 * at the marker, maps it to a left or right slot, renders images and adds labels and statistics
 * through the shared helpers, then reports the page count to the script.
 * CreateReferenceMarkerComparisionPage fills a single page that compares a reference statistic
 * with a current one. GeneratePdfReport runs the user-facing flow: it shows the wait screen, picks
 * a file name by dialog or by a free name, then writes the PDF and opens or sends it.
 */
using Microsoft.Win32;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using VPP_CamExport;
using Helpers.Extensions;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using FtdiCommunication.MatrixSensor.Pressure;
using System.IO;
using System.Windows.Documents;
using Helpers;
using System.Windows.Documents.DocumentStructures;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Resources;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Security.Cryptography;

namespace VPP_PdfReport
{
    /// <summary>
    /// Interaction logic for PdfOptionsScreen.xaml
    /// </summary>
    public partial class PdfOptionsScreen : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, IVisuPressPlugin, IGeneralStatisticData2Plugin, IGeneralStatisticDataPlugin, IDataVisualizationPlugin, IVisuPressPluginMenuIntegration, IScreenPlugin, IRecordDataOperationPlugin, IMasterDataOperationPlugin, IRecordDataComparisionPlugin
    {
        //ReportGeneration pdf, charts and analytics values preparing
        #region PDF Report and Analyse Pages
        private async Task<int> CreateAnalyseMarkerPages()
        {
            // Without a record or its device set info, the method returns 0 before SetAMPageCount
            // is called, so the script's page count is left unchanged in this case.
            if (this.CurrentRecordData == null || this.CurrentRecordData.DeviceSetInfo == null)
                return 0;

            // Page id prefix; each produced page gets this prefix plus its 1-based number, e.g.
            // "AM-Page1" and "AM-Page2" for two pages.
            string AnalyseMarkerFramesPageId = "AM-Page";
            int markerCount = 0;
            // Number of streams walked per marker; it also bounds the slot loop that emits the
            // image and statistic keys.
            int streamCount = this.SensorCount;
            string analyseremarksHeadline = GetPluginStringResource("PDFReportHeadlineText_AnalyseMarker");

            // An empty remarks text, or a single remark whose text is empty, clears the headline
            // and skips page building, so markerCount stays 0 and the script is told there are 0
            // pages.
            if ((this.CurrentRecordData.Remarks == "" ||
                (this.CurrentRecordData.RemarkList.Count == 1 && this.CurrentRecordData.RemarkList[0].Text == "")))
            {
                analyseremarksHeadline = "";
            }
            else
            {
                // Markers are used in the order GetOrderedAnalyseMarkerItems returns; a null list
                // builds no pages.
                List<RemarkItem> markerList = this.CurrentRecordData.GetOrderedAnalyseMarkerItems();

                if (markerList != null)
                {
                    for (int markerIdx = 0; markerIdx < markerList.Count; markerIdx++)
                    {
                        RemarkItem marker = markerList[markerIdx];
                        // Null markers and markers without a frame (negative index) are skipped
                        // without using up a page number.
                        if (marker == null) continue;

                        int frameIdx = this.GetFrameIndexFromMarker(marker);
                        if (frameIdx < 0) continue;

                        Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();
                        dictPageInfos.Add("headline", analyseremarksHeadline);
                        dictPageInfos.Add("marker_text", marker.Text);
                        // A missing label falls back to "AM" plus the number this page will get.
                        // Because markerCount counts only produced pages, the third page produced
                        // is labelled "AM3" even if earlier markers were skipped.
                        dictPageInfos.Add("marker_label", marker.Label ?? "AM" + (markerCount + 1));
                        // The creation time is shown as an offset from the record start, with both
                        // converted to local time. A record starting at 10:00:00 and a marker
                        // created at 10:00:12.5 give a 12.5 s offset, formatted by
                        // AsExactTimestampString.
                        TimeSpan creationDateOffset = marker.CreationDateTime.ToLocalTime() - this.CurrentRecordData.TimeStamp.ToLocalTime();
                        dictPageInfos.Add("marker_creationdate", creationDateOffset.AsExactTimestampString());
                        string lastChangedDateString = GetPluginStringResource("PDFReportLastChanged") + ": " + marker.LastChangedDateTimeString;
                        dictPageInfos.Add("marker_lastchangeddate", lastChangedDateString);
                        // Default labels go in first. Dictionary.Add throws on a duplicate key, so
                        // each key may be added only once per page dictionary.
                        this.SetAnalysePageDefaultLabels(ref dictPageInfos);

                        // One slot per sensor, all null at first. Slot 0 holds the left side and
                        // slot 1 the right; slots that stay null become "-" placeholders below.
                        float[][] sensorValues = ArrayHelper.CreateAndInitArray<float[]>(this.SensorCount, null);
                        FrameStatistic[] sensorStatistic = ArrayHelper.CreateAndInitArray<FrameStatistic>(this.SensorCount, null);

                        for (int streamIdx = 0; streamIdx < streamCount; streamIdx++)
                        {
                            // Streams without defined sensor data leave their slot empty.
                            if (!this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(streamIdx))
                                continue;

                            // Maps the stream to a slot by foot side: Left goes to 0, Right goes
                            // to 1 (clamped to SensorCount - 1, so with one sensor it also writes
                            // slot 0), and Undefined is skipped. Any other position keeps slot 0.
                            int visIdx = 0;
                            HorizontalPosition horzPos = this.CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(streamIdx);
                            if (horzPos == HorizontalPosition.Left)
                            {
                                visIdx = 0;
                            }
                            else if (horzPos == HorizontalPosition.Right)
                            {
                                visIdx = Math.Min(1, this.SensorCount - 1);
                            }
                            else if (horzPos == HorizontalPosition.Undefined)
                                continue;

                            // With tara selected, the frame is rebuilt from raw values: negative
                            // samples and negative thresholds are filtered out, a new
                            // SensorThresholdParameters is built from the stream's tara
                            // thresholds, and both the image values and the statistic come from
                            // this tared data, not from precomputed statistics.
                            if (this.IsTaraSelected)
                            {
                                // The marker's frame index is turned into this stream's own time
                                // key, so each stream reads the frame that matches its own timing.
                                float[] sensorFrameVals = this.CurrentRecordData.GetFrame(streamIdx, this.CurrentRecordData.GetTimeKeyByFrameIndex(streamIdx, frameIdx));
                                sensorFrameVals = ArrayHelper.FilterNegativeValues(sensorFrameVals);
                                float[] taraThreshold = ArrayHelper.FilterNegativeValues(CurrentRecordData.SensorThresholdParameters[streamIdx].TaraThresholds);
                                SensorThresholdParameters taraThresholdParameters = new SensorThresholdParameters((uint)taraThreshold.Length);
                                taraThresholdParameters.SetTaraThresholds(taraThreshold, false);
                                // The sensor surface area in mm² goes into the FrameStatistic,
                                // which uses it for the area values shown later as cm².
                                uint sensorSurfaceArea = CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(streamIdx).SensorSurfaceAreaInMM2;
                                sensorValues[visIdx] = taraThresholdParameters.TaraSensorValues(sensorFrameVals);
                                // The statistic is flagged to calculate with thresholds, so the
                                // tara thresholds built above take part in its values.
                                sensorStatistic[visIdx] = new FrameStatistic(sensorFrameVals, taraThresholdParameters, sensorSurfaceArea, null, -1) { CalculateWithThresholds = true };
                            }
                            else
                            {
                                // Without tara, the raw frame is shown and the statistic is the
                                // precomputed raw one at the same position. ElementAt walks the
                                // frameset sequence up to frameIdx.
                                sensorValues[visIdx] = this.CurrentRecordData.GetFrame(streamIdx, this.CurrentRecordData.GetTimeKeyByFrameIndex(streamIdx, frameIdx));
                                sensorStatistic[visIdx] = this.CurrentRecordData.SensorStatisticsFramesetsRaw[streamIdx].ElementAt(frameIdx).Value;
                            }
                        }

                        // All slots are rendered in one call. The returned array may be null or
                        // hold null entries, which is checked per slot.
                        BitmapSource[] visImageSrcs = await GetVisualizationImages(this, sensorValues, false);
                        // Every slot from 0 to streamCount - 1 gets its keys, either real values
                        // or placeholders, so the page script finds a full set of keys for each
                        // slot.
                        for (int visIdx = 0; visIdx < streamCount; visIdx++)
                        {
                            string width = "0";
                            string height = "0";
                            string base64Img = "";

                            // Slot without a statistic: empty image of size 0x0 and "-" for the
                            // statistic fields, then the next slot.
                            if (visIdx >= sensorStatistic.Length || sensorStatistic[visIdx] == null)
                            {
                                dictPageInfos.Add("img_" + visIdx, base64Img);
                                dictPageInfos.Add("img_" + visIdx + "_width", width);
                                dictPageInfos.Add("img_" + visIdx + "_height", height);
                                dictPageInfos.Add("min_" + visIdx, "-"); ;
                                dictPageInfos.Add("max_" + visIdx, "-");
                                dictPageInfos.Add("avg_" + visIdx, "-");
                                dictPageInfos.Add("avgarea_" + visIdx, "-");
                                continue;
                            }

                            // Image keys keep "0"/"0"/"" when no image was rendered for a slot
                            // that does have a statistic.
                            if (visImageSrcs != null && visImageSrcs[visIdx] != null)
                            {
                                width = visImageSrcs[visIdx].PixelWidth.ToString();
                                height = visImageSrcs[visIdx].PixelHeight.ToString();
                                // Transparent pixels are flattened onto white before PNG encoding
                                // at quality 1, and the base64 text is embedded directly in the
                                // page data.
                                base64Img = ImageUtil.GetBase64FromImage(ImageUtil.AlphaToColor(visImageSrcs[visIdx], Colors.White),
                                                                         ImageUtil.PngEncoderId, 1d);
                            }

                            // Adds the min, max, avg and area values for this slot.
                            // PressureUnitsText is indexed by slot, so it needs an entry for every
                            // populated slot.
                            this.SetAnalysePageValues(ref dictPageInfos, visIdx, sensorStatistic[visIdx], this.PressureUnitsText[visIdx]);

                            if (base64Img != null)
                            {
                                dictPageInfos.Add("img_" + visIdx, base64Img);
                                dictPageInfos.Add("img_" + visIdx + "_width", width);
                                dictPageInfos.Add("img_" + visIdx + "_height", height);
                            }
                        }
                        // Incremented before the page is sent, so page ids and the count reported
                        // to the script are 1-based.
                        markerCount++;

                        //set js page
                        this.SetPageInfos(AnalyseMarkerFramesPageId + markerCount, dictPageInfos);
                    }
                }
            }

            //Set the PageCount
            this.ReportWebView.InvokeScript("SetAMPageCount", new object[] { markerCount });

            // Same number as the one passed to SetAMPageCount.
            return markerCount;
        }

        /// <summary>
        /// Builds one comparison page: headline, default labels for comparison mode, the two marker
        /// values and their difference, per-slot images, and reference-versus-current statistics
        /// with slot 0 as reference and slot 1 as current. Returns the result of the "SetPageInfos"
        /// script call.
        /// </summary>
        private bool CreateReferenceMarkerComparisionPage(string pageId, string headlineText,
                                                          ref ReferenceMarkerItem[] refMarkerItems,
                                                          ref FrameStatistic[] frameStatistics,
                                                          ref BitmapSource[] visImageSrcs)
        {
            // When the first sensor type is Podiatrie, the slot count is forced to 2 whatever
            // SensorCount is.
            int streamCount = this.SensorCount; 

            ///sensor 0 = PF, sensor 1 = pedar
            if (this.VisuPressSensorTypes != null &&
                this.VisuPressSensorTypes.Length > 0 &&
                this.VisuPressSensorTypes[0] == VisuPressSensorType.Podiatrie) //second sensor (pedar) has no values which could be compared
                streamCount = 2;


            // Both comparison flags are set, so the defaults give left and right comparison column
            // headers plus a diff column, and label_scale carries only the prefix text unless the
            // units were resolved earlier in SetAnalysePageDefaultLabels.
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();
            dictPageInfos.Add("headline", headlineText);
            this.SetAnalysePageDefaultLabels(ref dictPageInfos, true, true);

            //remark: start
            double[][] refMPressureVals = ArrayHelper.CreateAndInitArray<double[]>(streamCount, null);

            //validate at least that the values are not null
            if (frameStatistics != null)
            {
                // Copies each available slot's sensor values into a double array; null statistics
                // leave their slot null.
                for (int visIdx = 0; visIdx < streamCount; visIdx++)
                {
                    if (frameStatistics[visIdx] == null)
                        continue;

                    refMPressureVals[visIdx] = new double[frameStatistics[visIdx].SensorValues.Length];
                    frameStatistics[visIdx].SensorValues.CopyTo(refMPressureVals[visIdx], 0);
                }
            }
            //remark: end

            if (refMarkerItems.Length == 2)
            {
                // With exactly two markers, val_diff is the second marker's value minus the
                // first's, plus PercDiff(first, second) as a percentage. For 20.0 and 23.5 the
                // difference is 3.5, formatted with two decimals by ToSignedString; the unit is
                // taken from the first marker only.
                float valueDiff = refMarkerItems[1].SensorValue - refMarkerItems[0].SensorValue;
                float valueDiffPrc = MathExtension.PercDiff(refMarkerItems[0].SensorValue, refMarkerItems[1].SensorValue);
                //it is was already checked that if the units are from left and right, so it is generic
                string unit = refMarkerItems[0].SensorValueUnit;
                dictPageInfos.Add("val_diff", valueDiff.ToSignedString(2) + " " + unit + "(" + valueDiffPrc.ToSignedString(2) + "%)");
            }

            // Two units, filled from the markers per slot and later passed as the reference and
            // current units.
            string[] marker_unit = new string[2];
            for (int visIdx = 0; visIdx < streamCount; visIdx++)
            {
                string width = "0";
                string height = "0";
                string base64Img = "";
                string typeText = "";

                // Slot without a statistic: the marker fields get "-", the type gets "-1", and the
                // image is empty with size 0x0.
                if (visIdx >= frameStatistics.Length || frameStatistics[visIdx] == null)
                {
                    dictPageInfos.Add("unt_" + visIdx, "-");
                    dictPageInfos.Add("txt_" + visIdx, typeText);
                    dictPageInfos.Add("lbl_" + visIdx, "-");
                    dictPageInfos.Add("val_" + visIdx, "-");
                    dictPageInfos.Add("typ_" + visIdx, "-1");

                    dictPageInfos.Add("img_" + visIdx, base64Img);
                    dictPageInfos.Add("img_" + visIdx + "_width", width);
                    dictPageInfos.Add("img_" + visIdx + "_height", height);
                    dictPageInfos.Add("min_" + visIdx, "-"); ;
                    dictPageInfos.Add("max_" + visIdx, "-");
                    dictPageInfos.Add("avg_" + visIdx, "-");
                    dictPageInfos.Add("avgarea_" + visIdx, "-");

                    continue;
                }

                // Marker fields for the slot: unit, text, label, value with two decimals, and typ
                // as the integer enum value, a space and the unit, e.g. an enum value of 2 with
                // "kPa" gives "2 kPa".
                if (refMarkerItems != null && refMarkerItems[visIdx] != null)
                {
                    marker_unit[visIdx] = refMarkerItems[visIdx].SensorValueUnit;
                    dictPageInfos.Add("unt_" + visIdx, marker_unit[visIdx]);
                    dictPageInfos.Add("txt_" + visIdx, refMarkerItems[visIdx].Text);
                    dictPageInfos.Add("lbl_" + visIdx, refMarkerItems[visIdx].Label);
                    dictPageInfos.Add("val_" + visIdx, string.Format("{0:F2}", refMarkerItems[visIdx].SensorValue));
                    dictPageInfos.Add("typ_" + visIdx, (int)refMarkerItems[visIdx].ReferenceMarkerType + " " + marker_unit[visIdx]);
                }
                // Image handling is the same as on the marker pages: transparency becomes white
                // and the result is base64 PNG.
                if (visImageSrcs != null && visImageSrcs[visIdx] != null)
                {
                    width = visImageSrcs[visIdx].PixelWidth.ToString();
                    height = visImageSrcs[visIdx].PixelHeight.ToString();
                    base64Img = ImageUtil.GetBase64FromImage(ImageUtil.AlphaToColor(visImageSrcs[visIdx], Colors.White),
                                                                ImageUtil.PngEncoderId, 1d);
                }
                if (base64Img != null)
                {
                    dictPageInfos.Add("img_" + visIdx, base64Img);
                    dictPageInfos.Add("img_" + visIdx + "_width", width);
                    dictPageInfos.Add("img_" + visIdx + "_height", height);
                }

            }
            //we assume, that the stats cannot be null
            this.SetAnalyseComparisionPageValues(ref dictPageInfos, frameStatistics[0], frameStatistics[1], marker_unit[0], marker_unit[1]);

            return this.SetPageInfos(pageId, dictPageInfos);
        }

        /// <summary>
        /// Flattens the page into one argument array: page id first, then key and value pairs in
        /// dictionary enumeration order. Page 3 with {headline: "X"} becomes ["3", "headline",
        /// "X"]. The script's return value is cast to bool.
        /// </summary>
        private bool SetPageInfos(int pageId, Dictionary<string, string> dictPageInfos)
        {
            List<string> lstPageInfos = new List<string>();
            lstPageInfos.Add(pageId.ToString());
            foreach (KeyValuePair<string, string> kvp in dictPageInfos)
            {
                lstPageInfos.Add(kvp.Key);
                lstPageInfos.Add(kvp.Value);
            }
            return (bool)this.ReportWebView.InvokeScript("SetPageInfos", lstPageInfos.ToArray());
        }
        /// <summary>
        /// String-id overload used by both page builders with composite ids such as "AM-Page2"; it
        /// builds the same flattened array.
        /// </summary>
        private bool SetPageInfos(string pageId, Dictionary<string, string> dictPageInfos)
        {
            List<string> lstPageInfos = new List<string>();
            lstPageInfos.Add(pageId);
            foreach (KeyValuePair<string, string> kvp in dictPageInfos)
            {
                lstPageInfos.Add(kvp.Key);
                lstPageInfos.Add(kvp.Value);
            }
            return (bool)this.ReportWebView.InvokeScript("SetPageInfos", lstPageInfos.ToArray());
        }

        /// <summary>
        /// Adds the shared page keys: label_scale, table column headers, left and right colors as
        /// separate RGB components, and fixed table labels. The two flags choose plain mode, left
        /// or right comparison mode, or full comparison mode when both are set.
        /// </summary>
        private void SetAnalysePageDefaultLabels(ref Dictionary<string, string> dictPageInfos, bool forComparisionLeftPage = false, bool forComparisionRightPage = false)
        {
            string scaleInText = GetPluginStringResource("PDFReportScaleInText") + " ";
            string scaleUnit = GetPluginStringResource("PDFReportScaleUnitDefaultText");
            bool forComparision = forComparisionLeftPage || forComparisionRightPage;
            //Set Unit for left and right Pressure
            
            if (this.PressureUnitsText == null)
            {
                // No units are known, so the scale label uses the default unit resource text.
                dictPageInfos.Add("label_scale", scaleInText + scaleUnit);
            }
            else if (this.PressureUnitsText != null && this.PressureUnitsText.Length == 1) //we have sensor selection and only one sensors was selected
            {
                // A single unit (one sensor selected) is used as is, even on comparison pages.
                dictPageInfos.Add("label_scale", scaleInText + this.PressureUnitsText[0]);
            }
            else if (ArrayHelper.IfAll(this.PressureUnitsText, this.PressureUnitsText[0]) && !forComparision) //we have multichannel sensors and the units are all the same
            {
                // All units are equal and this isn't a comparison page, so one unit is enough.
                dictPageInfos.Add("label_scale", scaleInText + this.PressureUnitsText[0]);
            }
            else //the units are not all the same ore we have a comparision
            {
                // The remaining cases build the unit text. Both flags give an empty unit. Left
                // comparison gives reference unit 0, "/", current unit 0, e.g. "kPa/N/cm²". Right
                // comparison does the same with index 1. A reference unit that is absent leaves
                // the text starting with "/".
                string unitText = "";
                if (forComparisionLeftPage && forComparisionRightPage) 
                { }
                else if (forComparisionLeftPage)
                {
                    if ((this.PressureUnitsTextFromReference != null && this.PressureUnitsTextFromReference.Length >= 1))
                    {
                        unitText += this.PressureUnitsTextFromReference[0];
                    }
                    if (this.PressureUnitsText != null && this.PressureUnitsText.Length >= 1)
                    {
                        unitText += "/" + this.PressureUnitsText[0];
                    }
                }
                else if (forComparisionRightPage)
                {
                    if ((this.PressureUnitsTextFromReference != null && this.PressureUnitsTextFromReference.Length >= 2))
                    {
                        unitText += this.PressureUnitsTextFromReference[1];
                    }
                    if (this.PressureUnitsText != null && this.PressureUnitsText.Length >= 2)
                    {
                        unitText += "/" + this.PressureUnitsText[1];
                    }
                }
                else
                {
                    //we have the full left right pressure measure page - multichannel sensors with the same units?
                    if (ArrayHelper.IfAll(this.PressureUnitsText, this.PressureUnitsText[0]))
                    {
                        unitText += this.PressureUnitsText[0];
                    }
                    else
                    {
                        // Joins all units with "/", e.g. ["kPa", "N/cm²", "kPa"] gives
                        // "kPa/N/cm²/kPa"; no separator follows the last entry.
                        for (int idx=0; idx< this.PressureUnitsText.Length; idx++)
                        {

                            unitText += this.PressureUnitsText[idx];
                            if (idx < this.PressureUnitsText.Length -1)
                            {
                                unitText += "/";
                            }
                        }
                    }
                }
                dictPageInfos.Add("label_scale", scaleInText + unitText);
            }

            // Set left and right color from current selection and not from plugin resources
            Color colorLeft = ((SolidColorBrush)this.FindResource("GaitProfileChart.LeftDataColor")).Color;
            // Colors start from the theme resources (which must be SolidColorBrush, or the cast
            // throws) and are replaced by DataVisualizationColor entries 0 and 1 when those exist,
            // so the table matches the current visualization.
            Color colorRight = ((SolidColorBrush)this.FindResource("GaitProfileChart.RightDataColor")).Color;
            if (this.DataVisualizationColor != null && this.DataVisualizationColor.Length >= 1)
            {
                colorLeft = this.DataVisualizationColor[0];
            }
            if (this.DataVisualizationColor != null && this.DataVisualizationColor.Length >= 2)
            {
                colorRight = this.DataVisualizationColor[1];
            }
            //set default values
            if (forComparisionLeftPage && forComparisionRightPage)
            {
                // Column headers per mode. Only the comparison modes add the diff column header.
                dictPageInfos.Add("table_col_left", this.TableHeaderLeftForComparision);
                dictPageInfos.Add("table_col_right", this.TableHeaderRightForComparision);
                dictPageInfos.Add("table_col_diff", GetPluginStringResource("PDFReportTableHeaderDiff"));
            }
            else if (forComparisionLeftPage)
            {
                dictPageInfos.Add("table_col_left", this.TableHeaderLeftForComparision);
                dictPageInfos.Add("table_col_right", this.TableHeaderLeft);
                dictPageInfos.Add("table_col_diff", GetPluginStringResource("PDFReportTableHeaderDiff"));
            }
            else if (forComparisionRightPage)
            {
                dictPageInfos.Add("table_col_left", this.TableHeaderRightForComparision);
                dictPageInfos.Add("table_col_right", this.TableHeaderRight);
                dictPageInfos.Add("table_col_diff", GetPluginStringResource("PDFReportTableHeaderDiff"));
            }
            else
            {
                // Plain mode: left and right headers only, with no diff column.
                dictPageInfos.Add("table_col_left", this.TableHeaderLeft);
                dictPageInfos.Add("table_col_right", this.TableHeaderRight);
            }
            // Colors are sent as decimal byte strings per channel, e.g. pure red gives R "255", G
            // "0", B "0".
            dictPageInfos.Add("table_color_left_R", colorLeft.R.ToString());
            dictPageInfos.Add("table_color_left_G", colorLeft.G.ToString());
            dictPageInfos.Add("table_color_left_B", colorLeft.B.ToString());
            dictPageInfos.Add("table_color_right_R", colorRight.R.ToString());
            dictPageInfos.Add("table_color_right_G", colorRight.G.ToString());
            dictPageInfos.Add("table_color_right_B", colorRight.B.ToString());
            // These fixed labels are added on every page, whatever the mode.
            dictPageInfos.Add("labelRML", GetPluginStringResource("PDFReportTableLabelRefMarkerLabel"));
            dictPageInfos.Add("labelRMV", GetPluginStringResource("PDFReportTableLabelRefMarkerValue"));
            dictPageInfos.Add("label_min", GetPluginStringResource("PDFReportTableLabelMinPressure"));
            dictPageInfos.Add("label_max", GetPluginStringResource("PDFReportTableLabelMaxPressure"));
            dictPageInfos.Add("label_avg", GetPluginStringResource("PDFReportTableLabelAvgPressure"));
            dictPageInfos.Add("label_avgarea", GetPluginStringResource("PDFReportTableLabelPressureAreaPrc"));
            dictPageInfos.Add("label_avgareacm2", GetPluginStringResource("PDFReportTableLabelPressureArea"));
        }

        /// <summary>
        /// Adds the keys min_, max_, avg_, avgarea_ and avgareacm2_ with the slot index appended.
        /// Values have two decimals in the current culture, or "0" when the statistic is null.
        /// PressureAreaMM2 / 100 turns mm² into cm², e.g. 1250 mm² gives "12.50 cm²".
        /// </summary>
        private void SetAnalysePageValues(ref Dictionary<string, string> dictPageInfos, int visIdx, FrameStatistic statistic, string sensorUnit)
        {
            string id = visIdx.ToString();
            string unitPressure = " " + sensorUnit;
            string unitAreaPrc = " %";
            string unitAreaCm2 = " cm²";

            string minPressure = "0";
            string maxPressure = "0";
            string avgPressure = "0";
            string percPressureArea = "0";
            string pressureAreaMm2 = "0";

            if (statistic != null)
            {
                minPressure = string.Format("{0:F2}", statistic.MinPressure);
                maxPressure = string.Format("{0:F2}", statistic.MaxPressure);
                avgPressure = string.Format("{0:F2}", statistic.AvgPressure);
                percPressureArea = string.Format("{0:F2}", statistic.PercPressureArea);
                pressureAreaMm2 = string.Format("{0:F2}", statistic.PressureAreaMM2 / 100d);
            }

            dictPageInfos.Add("min_" + id, minPressure + unitPressure);
            dictPageInfos.Add("max_" + id, maxPressure + unitPressure);
            dictPageInfos.Add("avg_" + id, avgPressure + unitPressure);
            dictPageInfos.Add("avgarea_" + id, percPressureArea + unitAreaPrc);
            dictPageInfos.Add("avgareacm2_" + id, pressureAreaMm2 + unitAreaCm2);
        }

        /// <summary>
        /// Writes reference values under the _0 keys, current values under _1, and differences
        /// under _diff. Differences are current minus reference, with percentages from
        /// PercDiff(reference, current). When statisticRef is null, every value stays "0" and
        /// statisticCur is not read.
        /// </summary>
        private void SetAnalyseComparisionPageValues(ref Dictionary<string, string> dictPageInfos, FrameStatistic statisticRef, FrameStatistic statisticCur, string sensorUnitRef, string sensorUnitCur)
        {
            string unitPressureRef = " " + sensorUnitRef;
            string unitPressureCur = " " + sensorUnitCur;
            string unitAreaPrc = " %";
            string unitAreaCm2 = " cm²";

            string minPressureRef = "0";
            string maxPressureRef = "0";
            string avgPressureRef = "0";
            string percPressureAreaRef = "0";
            string pressureAreaMm2Ref = "0";

            string minPressureCur = "0";
            string maxPressureCur = "0";
            string avgPressureCur = "0";
            string percPressureAreaCur = "0";
            string pressureAreaMm2Cur = "0";

            string minPressureDiff = "0";
            string maxPressureDiff = "0";
            string avgPressureDiff = "0";
            string percPressureAreaDiff = "0";
            string pressureAreaMm2Diff = "0";

            if (statisticRef != null)
            {
                minPressureRef = string.Format("{0:F2}", statisticRef.MinPressure);
                maxPressureRef = string.Format("{0:F2}", statisticRef.MaxPressure);
                avgPressureRef = string.Format("{0:F2}", statisticRef.AvgPressure);
                percPressureAreaRef = string.Format("{0:F2}", statisticRef.PercPressureArea);
                pressureAreaMm2Ref = string.Format("{0:F2}", statisticRef.PressureAreaMM2 / 100d);

                minPressureCur = string.Format("{0:F2}", statisticCur.MinPressure);
                maxPressureCur = string.Format("{0:F2}", statisticCur.MaxPressure);
                avgPressureCur = string.Format("{0:F2}", statisticCur.AvgPressure);
                percPressureAreaCur = string.Format("{0:F2}", statisticCur.PercPressureArea);
                pressureAreaMm2Cur = string.Format("{0:F2}", statisticCur.PressureAreaMM2 / 100d);

                // Pressure differences stay float; area values are computed in double below.
                float minPressureDiff_ = statisticCur.MinPressure - statisticRef.MinPressure;
                float maxPressureDiff_ = statisticCur.MaxPressure - statisticRef.MaxPressure;
                float avgPressureDiff_ = statisticCur.AvgPressure - statisticRef.AvgPressure;
                double percPressureAreaDiff_ = statisticCur.PercPressureArea - statisticRef.PercPressureArea;
                // The cast makes the subtraction happen in double, so a smaller current area gives
                // a negative value, e.g. current 1250 and reference 1500 mm² give -2.50 cm².
                double pressureAreaMm2Diff_ = ((double)statisticCur.PressureAreaMM2 - statisticRef.PressureAreaMM2) / 100d;

                float minPressureDiffPerc_ = MathExtension.PercDiff(statisticRef.MinPressure, statisticCur.MinPressure);
                float maxPressureDiffPerc_ = MathExtension.PercDiff(statisticRef.MaxPressure, statisticCur.MaxPressure);
                float avgPressureDiffPerc_ = MathExtension.PercDiff(statisticRef.AvgPressure, statisticCur.AvgPressure);
                double percPressureAreaDiffPerc_ = MathExtension.PercDiff(statisticRef.PercPressureArea, (double)statisticCur.PercPressureArea);
                double pressureAreaMm2DiffPerc_ = MathExtension.PercDiff(statisticRef.PressureAreaMM2 / 100d, statisticCur.PressureAreaMM2 / 100d);

                // Diff strings use the current unit, which already has a leading space, so the
                // formatted text has two spaces before the unit. The area-percentage diff has no
                // relative percentage.
                minPressureDiff = string.Format("{0} {1} ({2}%)", minPressureDiff_.ToSignedString(2), unitPressureCur, minPressureDiffPerc_.ToSignedString(2));
                maxPressureDiff = string.Format("{0} {1} ({2}%)", maxPressureDiff_.ToSignedString(2), unitPressureCur, maxPressureDiffPerc_.ToSignedString(2));
                avgPressureDiff = string.Format("{0} {1} ({2}%)", avgPressureDiff_.ToSignedString(2), unitPressureCur, avgPressureDiffPerc_.ToSignedString(2));
                percPressureAreaDiff = string.Format("{0} {1}", percPressureAreaDiff_.ToSignedString(2), unitAreaPrc);
                pressureAreaMm2Diff = string.Format("{0} {1} ({2}%)", pressureAreaMm2Diff_.ToSignedString(2), unitAreaCm2, pressureAreaMm2DiffPerc_.ToSignedString(2));
            }


            //Reference Values
            dictPageInfos.Add("min_0", minPressureRef + unitPressureRef);
            dictPageInfos.Add("max_0", maxPressureRef + unitPressureRef);
            dictPageInfos.Add("avg_0", avgPressureRef + unitPressureRef);
            dictPageInfos.Add("avgarea_0", percPressureAreaRef + unitAreaPrc);
            dictPageInfos.Add("avgareacm2_0", pressureAreaMm2Ref + unitAreaCm2);

            //Current values
            dictPageInfos.Add("min_1", minPressureCur + unitPressureCur);
            dictPageInfos.Add("max_1", maxPressureCur + unitPressureCur);
            dictPageInfos.Add("avg_1", avgPressureCur + unitPressureCur);
            dictPageInfos.Add("avgarea_1", percPressureAreaCur + unitAreaPrc);
            dictPageInfos.Add("avgareacm2_1", pressureAreaMm2Cur + unitAreaCm2);

            //DiffValues
            dictPageInfos.Add("min_diff", minPressureDiff);
            dictPageInfos.Add("max_diff", maxPressureDiff);
            dictPageInfos.Add("avg_diff", avgPressureDiff);
            dictPageInfos.Add("avgarea_diff", percPressureAreaDiff);
            dictPageInfos.Add("avgareacm2_diff", pressureAreaMm2Diff);

        }

        /// <summary>
        /// Left and right variant with keys suffixed _left and _right; each unit defaults to
        /// "N/cm²". A null statistic leaves its side at "0" while the other side is still filled.
        /// </summary>
        private void SetCopAnalysePageValues(ref Dictionary<string, string> dictPageInfos, FrameStatistic leftStatistic, FrameStatistic rightStatistic, string sensorUnitLeft = "N/cm²", string sensorUnitRight = "N/cm²")
        {
            string unitPressureLeft = " " + sensorUnitLeft;
            string unitPressureRight = " " + sensorUnitRight;
            string unitAreaPrc = " %";
            string unitAreaCm2 = " cm²";


            string minPressureLeft = "0";
            string maxPressureLeft = "0";
            string avgPressureLeft = "0";
            string percPressureAreaLeft = "0";
            string pressureAreaMm2Left = "0";

            string minPressureRight = "0";
            string maxPressureRight = "0";
            string avgPressureRight = "0";
            string percPressureAreaRight = "0";
            string pressureAreaMm2Right = "0";

            if (leftStatistic != null)
            {
                minPressureLeft = string.Format("{0:F2}", leftStatistic.MinPressure);
                maxPressureLeft = string.Format("{0:F2}", leftStatistic.MaxPressure);
                avgPressureLeft = string.Format("{0:F2}", leftStatistic.AvgPressure);
                percPressureAreaLeft = string.Format("{0:F2}", leftStatistic.PercPressureArea);
                pressureAreaMm2Left = string.Format("{0:F2}", leftStatistic.PressureAreaMM2 / 100d);
            }

            if (rightStatistic != null)
            {
                minPressureRight = string.Format("{0:F2}", rightStatistic.MinPressure);
                maxPressureRight = string.Format("{0:F2}", rightStatistic.MaxPressure);
                avgPressureRight = string.Format("{0:F2}", rightStatistic.AvgPressure);
                percPressureAreaRight = string.Format("{0:F2}", rightStatistic.PercPressureArea);
                pressureAreaMm2Right = string.Format("{0:F2}", rightStatistic.PressureAreaMM2 / 100d);
            }

            dictPageInfos.Add("min_left", minPressureLeft + unitPressureLeft);
            dictPageInfos.Add("max_left", maxPressureLeft + unitPressureLeft);
            dictPageInfos.Add("avg_left", avgPressureLeft + unitPressureLeft);
            dictPageInfos.Add("avgarea_left", percPressureAreaLeft + unitAreaPrc);
            dictPageInfos.Add("avgareacm2_left", pressureAreaMm2Left + unitAreaCm2);

            dictPageInfos.Add("min_right", minPressureRight + unitPressureRight);
            dictPageInfos.Add("max_right", maxPressureRight + unitPressureRight);
            dictPageInfos.Add("avg_right", avgPressureRight + unitPressureRight);
            dictPageInfos.Add("avgarea_right", percPressureAreaRight + unitAreaPrc);
            dictPageInfos.Add("avgareacm2_right", pressureAreaMm2Right + unitAreaCm2);
        }
        #endregion

        //Generate PDF Report
        #region Generating Pdf report Calculation
        //first generate the pdf reports which can be printed together with saving data
        private async Task<bool> GeneratePdfReport(PdfOptionsDialogResult userChoice = PdfOptionsDialogResult.Create)
        {
            // With no record loaded, it returns false without showing a dialog or the wait screen.
            if (this.CurrentRecordData == null)
                return false;

            SaveFileDialog SavePdfReportDialog = new SaveFileDialog();

            // Both modes start in the user's Documents folder; Send mode writes there directly.
            string docFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            SavePdfReportDialog.InitialDirectory = docFolder;

            SavePdfReportDialog.Title = GetPluginStringResource("SavePdfReportDialogTitle");
            SavePdfReportDialog.Filter = GetPluginStringResource("SavePdfReportDialogFilter");
            // The date uses the current culture's short date pattern ("d"); it appears in the file
            // name and is also passed when sending.
            string reportTimeStampString = DateTime.Now.ToString("d", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
            //e.g. "Behandlungsreport"
            string reportFilename = this.ReportFilenameFirstPartText;
            // The file name is the prefix text, given name, family name and date, separated by
            // spaces. Anything RgxFilterInvalidFileName matches is then removed so the text can
            // serve as a file name.
            reportFilename += " " + this.CurrentMasterData.GivenName + " " + this.CurrentMasterData.FamilyName;
            reportFilename += " " + reportTimeStampString;
            reportFilename = RegexUtil.RgxFilterInvalidFileName.Replace(reportFilename, "");


            SavePdfReportDialog.FileName = reportFilename;

            try
            {
                // The wait screen is shown before any dialog appears and is hidden in finally on
                // every path, including exceptions.
                await this.PluginShowWaitScreen(this, GetPluginStringResource("WaitScreenMsg_CreatingReport"), 0);

                bool bRes = false;

                if (userChoice == PdfOptionsDialogResult.Create)
                {
                    // Create mode shows the dialog again until an attempt succeeds. Cancelling
                    // sets bRes to true and leaves the loop, while a failed write or open leaves
                    // it false and shows the dialog again.
                    bool bContinueDialog = false;
                    while (!bContinueDialog)
                    {
                        bool? dialogResult = SavePdfReportDialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            string reportFilenameToSave = SavePdfReportDialog.FileName;
                            // A locked target file can't be replaced. A warning is shown and the
                            // loop continues with bRes unchanged, so the dialog appears again for
                            // another name.
                            if (Helpers.FileAndFolderHelper.IsFileLocked(reportFilenameToSave))
                            {
                                //file is used by the screen
                                new MessageDialog(string.Format(GetPluginStringResource("SavePDFReportWarningFileInUseDialogText"), Path.GetFileName(reportFilenameToSave)),
                                    GetPluginStringResource("SavePDFReportWarningFileInUseDialogTitle"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning).Show(false);
                                continue;
                            }
                            
                            // The report is opened only after a successful write, and a failed
                            // open counts as a failure of the whole attempt.
                            bRes = await this.CreateAndWritePdfReport(reportFilenameToSave);
                            if (bRes)
                            {
                                bRes = await this.OpenPdfReport(reportFilenameToSave);
                            }
                        }
                        else
                        {
                            // Cancelling counts as success, so the loop ends and the method
                            // returns true.
                            bRes = true; //only user cancellation
                            await Logger.LogDebugAsync("GeneratePdfReport(): Operation cancelled.");
                        }
                        bContinueDialog = bRes;
                    }
                }
                else if (userChoice == PdfOptionsDialogResult.Send)
                {
                    // Send mode shows no dialog. It tries "name.pdf" in Documents, then
                    // "name_2.pdf", "name_3.pdf" and so on while the candidate is locked.
                    // Path.GetFileName keeps only the last path segment of the generated name.
                    int filecountFromDup = 1;
                    string filecNameSuffix = "";
                    string reportFilenameToSave = "";
                    bool bFileSaveNameChoosen = false;
                    while (!bFileSaveNameChoosen)
                    {
                        reportFilenameToSave = System.IO.Path.Combine(docFolder, System.IO.Path.GetFileName(reportFilename) + filecNameSuffix + ".pdf");
                        if (Helpers.FileAndFolderHelper.IsFileLocked(reportFilenameToSave))
                        {
                            filecountFromDup++;
                            filecNameSuffix = "_" + filecountFromDup;
                        }
                        else
                        {
                            bFileSaveNameChoosen = true;
                        }
                    }
                    // The report is sent only after a successful write, with the master data and
                    // the date string.
                    bRes = await this.CreateAndWritePdfReport(reportFilenameToSave);
                    if (bRes)
                    {
                        bRes = await this.SendPdfReport(this.CurrentMasterData, reportFilenameToSave, reportTimeStampString);
                    }
                }

                // A userChoice other than Create or Send does nothing and returns false.
                return bRes;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false; the finally block still hides the
                // wait screen.
                await Logger.LogExceptionAsync("GeneratePdfReport() failed! Could not create pdf file!", ex);
                return false;
            }
            finally
            {
                // The null-conditional call hides the wait screen only when the delegate is set.
                this.PluginHideWaitScreen?.Invoke(this, false);
            }

        }

        #endregion
    }
}

using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Pressure = FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Automation;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VPP_PdfReport
{
    /// <summary>
    /// Interaction logic for PdfOptionsScreen.xaml
    /// </summary>
    public partial class PdfOptionsScreen : UserControl, INotifyPropertyChanged, IVisuPressPlugin, IGeneralStatisticData2Plugin, IGeneralStatisticDataPlugin, IDataVisualizationPlugin, IVisuPressPluginMenuIntegration, IScreenPlugin, IRecordDataOperationPlugin, IMasterDataOperationPlugin, IRecordDataComparisionPlugin
    {
        /// <summary>
        /// Returns true once every step has run and false if any step throws. Nothing is rolled
        /// back on failure, so the page may keep the content pushed before the exception. It awaits
        /// each data delegate one after another, so the total time grows with every page that is
        /// switched on.
        /// </summary>
        private async Task<bool> SetHtmlContent()
        {
            // One try block covers all steps, so a failure in any single page stops every later
            // page from being built.
            try
            {
                // Shows the wait screen with a progress value of 0 before the long work begins;
                // the matching hide call sits in the finally block, so the screen closes on
                // success and on failure alike.
                await PluginShowWaitScreen?.Invoke(this, GetPluginStringResource("WaitScreenMsg_ProvidingReport"), 0);

                // Holds the footer logo as Base64 text; it is filled from an embedded resource
                // further down.
                string imageFooterLogoBase64Png = "";
                // Default size of the footer logo; it is replaced by the real size of the resource
                // bitmap before it is sent to the page.
                Size footerLogoSrcImageSize = new Size(40, 20);
                // Header image strings start empty and stay empty when no file is set, the file
                // cannot be loaded, or its extension matches none of the encoders tried below.
                string imageHeaderABase64Png = "";
                string imageHeaderBBase64Png = "";

                // Default sizes for the two header images, used only until a bitmap loads; when no
                // image loads, these values are never sent because the script call sits inside the
                // load branch.
                Size headerASrcImageSize = new Size(50, 25);
                Size headerBSrcImageSize = new Size(50, 25);

                // Receives the Base64 text of the colour scale image that is rendered further
                // down.
                string imageHeatmapBase64Png = "";
                // One Base64 slot per visualization, each starting as an empty string; a slot
                // stays empty when its border image comes back null.
                string[] borderImageBase64PngSensor = ArrayHelper.CreateAndInitArray(VisualizationCount, "");

                // Rebuilds the sensor type table on every call, with one entry per visualization
                // set to the undefined value first. Later steps read it by index to pick headline
                // texts.
                VisuPressSensorTypes = ArrayHelper.CreateAndInitArray(VisualizationCount, VisuPressSensorType.UndefinedOrInvalid);

                // Each index up to VisualizationCount reads its sensor type id from the record's
                // device set. This loop does not check IsSensorDataDefined first, unlike the table
                // header loop further down.
                for (int i = 0; i < VisualizationCount; i++)
                {
                    // The numeric id is cast straight to the enum, so the id values and the enum
                    // members must use the same numbering.
                    VisuPressSensorTypes[i] = (VisuPressSensorType)CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(i).SensorTypeId;
                    // Gives the page one script variable per index, named by appending the index;
                    // with two visualizations this sets SensorType_0 and SensorType_1.
                    SetDynJsVariable("SensorType_" + i.ToString(), VisuPressSensorTypes[i]);
                }

                // set date field in own control
                string datum = DateTime.Now.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
                // The date uses the short date pattern ("d") of the current culture; the label in
                // front of it is a fixed text and is not loaded from the string resources as other
                // texts in this method are.
                SetInnerHtmlById("datum", "Erstellt am " + datum);

                // set configurations of initial options or loaded pdf report file
                if (CurrentRecordData.Version < 1.0)
                {
                    // Records below version 1.0 pass only the personal remarks, current frame and
                    // analysis remarks flags from the settings, and every other page option is
                    // forced off in the page. Only the page-side options are cleared here;
                    // PDFSettings keeps its values, and the page-building steps further down read
                    // PDFSettings. Header items, diagnosis remarks and the comparison variables
                    // are not pushed in this branch.
                    SetPDFOption("PersonalDataRemarksIsChecked", PDFSettings.PersonalDataRemarksIsChecked);
                    SetPDFOption("ActualFrameCheckBoxIsChecked", PDFSettings.ActualFrameCheckBoxIsChecked);
                    SetPDFOption("AnalyseRemarksIsChecked", PDFSettings.AnalyseRemarksIsChecked);
                    SetPDFOption("LiveMarkerFramesIsChecked", false);
                    SetPDFOption("AnalyseMarkerFramesIsChecked", false);
                    SetPDFOption("MaxFrameCheckBoxIsChecked", false);
                    SetPDFOption("AvgFrameCheckBoxIsChecked", false);
                    SetPDFOption("DiffFrameCheckBoxIsChecked", false);
                    SetPDFOption("MasspointCheckBoxIsChecked", false);
                    SetPDFOption("ButterflyCheckBoxIsChecked", false);
                }
                else
                {
                    // Records of version 1.0 or later pass almost every option straight from
                    // PDFSettings.
                    SetPDFOption("PersonalDataRemarksIsChecked", PDFSettings.PersonalDataRemarksIsChecked);
                    // The settings flag is cleared before it is pushed, so both the page and the
                    // later check that builds the current-selection page see false. In this branch
                    // that page is therefore never built.
                    PDFSettings.ActualFrameCheckBoxIsChecked = false;                  // deactivate interpolated pdf page
                    SetPDFOption("ActualFrameCheckBoxIsChecked", PDFSettings.ActualFrameCheckBoxIsChecked);
                    SetPDFOption("AnalyseRemarksIsChecked", PDFSettings.AnalyseRemarksIsChecked);
                    // Diagnosis remarks are pushed only in this branch; the remark page step
                    // further down reads the same settings flag.
                    SetPDFOption("DiagnosisRemarksIsChecked", PDFSettings.DiagnosisRemarkIsChecked);
                    SetPDFOption("LiveMarkerFramesIsChecked", PDFSettings.LiveMarkerFramesCheckBoxIsChecked);
                    SetPDFOption("AnalyseMarkerFramesIsChecked", PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked);
                    SetPDFOption("MaxFrameCheckBoxIsChecked", PDFSettings.MaxFrameCheckBoxIsChecked);
                    SetPDFOption("AvgFrameCheckBoxIsChecked", PDFSettings.AvgFrameCheckBoxIsChecked);
                    // Cleared the same way as the current frame flag, so the difference page
                    // further down is skipped for these records.
                    PDFSettings.DiffFrameCheckBoxIsChecked = false;                  // deactivate diff pdf page
                    SetPDFOption("DiffFrameCheckBoxIsChecked", PDFSettings.DiffFrameCheckBoxIsChecked);
                    SetPDFOption("MasspointCheckBoxIsChecked", PDFSettings.MasspointCheckBoxIsChecked);
                    SetPDFOption("ButterflyCheckBoxIsChecked", PDFSettings.ButterflyCheckBoxIsChecked);
                    // The four header options match the header image and signature processing
                    // further down. That processing still runs whenever a file path is set; these
                    // flags only tell the page what to show.
                    SetPDFOption("PdfHeaderItemAImageIsChecked", PDFSettings.PdfHeaderItemAImageIsChecked);
                    SetPDFOption("PdfHeaderItemBImageIsChecked", PDFSettings.PdfHeaderItemBImageIsChecked);
                    SetPDFOption("PdfHeaderItemASignatureIsChecked", PDFSettings.PdfHeaderItemASignatureIsChecked);
                    SetPDFOption("PdfHeaderItemBSignatureIsChecked", PDFSettings.PdfHeaderItemBSignatureIsChecked);

                    // The comparison settings are pushed as plain script variables rather than as
                    // PDF options. The comparison blocks near the end may later set the foot flags
                    // to false again when their data is incomplete.
                    SetDynJsVariable("IsComparisionModeRunning", IsComparisionModeRunning);
                    SetDynJsVariable("CompareLeftFootCheckboxIsChecked", PDFSettings.CompareLeftFootCheckboxIsChecked);
                    SetDynJsVariable("CompareRightFootCheckboxIsChecked", PDFSettings.CompareRightFootCheckboxIsChecked);
                    SetDynJsVariable("CompareMaxFrameCheckBoxIsChecked", PDFSettings.CompareMaxFrameCheckBoxIsChecked);
                    SetDynJsVariable("CompareAvgFrameCheckBoxIsChecked", PDFSettings.CompareAvgFrameCheckBoxIsChecked);
                    SetDynJsVariable("CompareReferenceMarkerCheckBoxIsChecked", PDFSettings.CompareReferenceMarkerCheckBoxIsChecked);
                    SetDynJsVariable("CompareReferenceMarkerTextCheckBoxIsChecked", PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked);
                    SetDynJsVariable("ReferenceMarkerCheckBoxIsChecked", PDFSettings.ReferenceMarkerCheckBoxIsChecked);
                    SetDynJsVariable("ReferenceMarkerTextCheckBoxIsChecked", PDFSettings.ReferenceMarkerTextCheckBoxIsChecked);
                }

                // Each personal info option becomes a page option named by appending "IsChecked"
                // to its id; for example an id of "PatientImage" becomes "PatientImageIsChecked".
                foreach (OptionItem ois in PDFSettings.PersonalInfosOptionsForReport)
                {
                    // The patient image state is also copied into
                    // PDFSettings.PersonalDataImageIsChecked; this happens before
                    // CreatePatientDetailsPage is awaited further down.
                    if (ois.OptionId == "PatientImage")
                    {
                        PDFSettings.PersonalDataImageIsChecked = ois.OptionState;
                    }

                    // Every option is pushed, including the patient image one that was just
                    // copied.
                    SetPDFOption(ois.OptionId + "IsChecked", ois.OptionState);
                };

                // Puts a fixed product label in front of the version read from the executing
                // assembly.
                string visuPressVersion = "VisuPress v" + GetVisuPressVersionFromExecutingAssembly();
                // Most values reach the page through "eval" with a script call built as a string,
                // and each text argument is wrapped in single quotes inside that string.
                ReportWebView.InvokeScript("eval", new string[] { "setVisuPressVersion('" + visuPressVersion + "')" });

                // The page counter label is a localized string resource that is passed to the page
                // unchanged.
                string PageCounterText = GetPluginStringResource("PageCounterText");
                ReportWebView.InvokeScript("eval", new string[] { "setPageCounterText('" + PageCounterText + "')" });

                // The count is sent as a quoted string, so the page receives text such as '2'
                // rather than a number.
                ReportWebView.InvokeScript("eval", new string[] { "setVisualizationCount('" + VisualizationCount + "')" });

                // The left-to-right offset comes from the application settings, not from
                // PDFSettings.
                ReportWebView.InvokeScript("eval", new string[] { "setVisualizationOffset('" + Properties.Settings.Default.LeftToRightOffset + "')" });

                // The compression mode enum is cast to uint and written as decimal text; that same
                // text is passed with the footer image and both header images so they all share
                // one mode.
                string imageCompressionTxt = Convert.ToString((uint)PDFSettings.ImageCompressionModePDF);
                ReportWebView.InvokeScript("eval", new string[] { "setImageCompression('" + imageCompressionTxt + "')" });

                // footer logo image from resource
                BitmapImage bitmapImage = (BitmapImage)Helpers.ImageUtil.GetImageSourceFromResource("logoA.png");
                // The default 40 by 20 is replaced with the resource bitmap's Width and Height.
                // These are WPF device-independent units, and the script call later truncates them
                // to int, so for example 120.7 becomes 120.
                footerLogoSrcImageSize.Width = bitmapImage.Width;
                footerLogoSrcImageSize.Height = bitmapImage.Height;
                // The footer logo is always encoded with the PNG encoder.
                imageFooterLogoBase64Png = Helpers.ImageUtil.GetBase64FromImage(bitmapImage, Helpers.ImageUtil.PngEncoderId, 1.0);
                // Builds a call of the form setFooterImage('<base64>', width, height,
                // '<compression>'), with the two sizes as bare numbers and the two texts quoted.
                ReportWebView.InvokeScript("eval", new string[] { "setFooterImage('" + imageFooterLogoBase64Png + "'," + (int)footerLogoSrcImageSize.Width + "," + (int)footerLogoSrcImageSize.Height + ",'" + imageCompressionTxt + "')" });


                // header a logo image from config
                string pdfHeaderItemAImageFile = PDFSettings.PdfHeaderItemAImageFile;
                // Splits the signature at Environment.NewLine with StringSplitOptions.None, so
                // empty lines stay in place; "A" + NewLine + NewLine + "B" gives three lines: "A",
                // "", "B". The split happens whether or not an image is set, but the lines are
                // only sent when the image loads.
                string[] arrayOfLinesA = PDFSettings.PdfHeaderItemASignature.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                // A null or empty path skips header A completely, including its signature text.
                if (pdfHeaderItemAImageFile != null && 0 < pdfHeaderItemAImageFile.Length)
                {
                    // The pattern match fails both when loading returns null and when it returns a
                    // source that is not a BitmapImage; either case leads to the error dialog.
                    if (Helpers.ImageUtil.GetImageSourceFromLocalFile(pdfHeaderItemAImageFile) is BitmapImage bitmapA)
                    {
                        // The real image size replaces the 50 by 25 default.
                        headerASrcImageSize.Width = bitmapA.Width;
                        headerASrcImageSize.Height = bitmapA.Height;

                        // Path.GetExtension returns the extension with its dot, and it is
                        // lowercased first, so ".JPG" and ".jpeg" both pick the JPEG encoder. Any
                        // other extension leaves the Base64 string empty, yet the script call
                        // below is still made with that empty string.
                        if (".jpg" == (Path.GetExtension(pdfHeaderItemAImageFile)).ToLower() ||
                            ".jpeg" == (Path.GetExtension(pdfHeaderItemAImageFile)).ToLower())
                        {
                            imageHeaderABase64Png = Helpers.ImageUtil.GetBase64FromImage(bitmapA, Helpers.ImageUtil.JpegEncoderId, 1.0);
                        }
                        else if (".png" == (Path.GetExtension(pdfHeaderItemAImageFile)).ToLower())
                        {
                            // PNG files are encoded with the PNG encoder. The variable name says
                            // PNG, but the encoder always follows the file extension.
                            imageHeaderABase64Png = Helpers.ImageUtil.GetBase64FromImage(bitmapA, Helpers.ImageUtil.PngEncoderId, 1.0);
                        }
                        else if (".bmp" == (Path.GetExtension(pdfHeaderItemAImageFile)).ToLower())
                        {
                            // BMP files are re-encoded as BMP.
                            imageHeaderABase64Png = Helpers.ImageUtil.GetBase64FromImage(bitmapA, Helpers.ImageUtil.BmpEncoderId, 1.0);
                        }

                        // Same call shape as the footer image, sent to the header A function.
                        ReportWebView.InvokeScript("eval", new string[] { "setHeaderImageA('" + imageHeaderABase64Png + "'," + (int)headerASrcImageSize.Width + "," + (int)headerASrcImageSize.Height + ",'" + imageCompressionTxt + "')" });

                        // Unlike the eval calls, this one calls the page function directly and
                        // passes each signature line as its own argument, so a three-line
                        // signature gives a call with three arguments.
                        ReportWebView.InvokeScript("SetSignatureTextA", arrayOfLinesA);
                    }
                    else
                    {
                        // A file path that cannot be loaded as a bitmap produces an error dialog
                        // with the path filled into the localized text; afterwards the report is
                        // built without header A.
                        new ErrorMessageDialog(string.Format(GetPluginStringResource("LoadImageFailedDialog_Text"), pdfHeaderItemAImageFile), GetPluginStringResource("LoadImageFailedDialog_Title")).Show();
                    }
                }

                // header b logo image from config
                string pdfHeaderItemBImageFile = PDFSettings.PdfHeaderItemBImageFile;
                // Header B follows the same steps as header A, with its own path, signature and
                // size defaults.
                string[] arrayOfLinesB = PDFSettings.PdfHeaderItemBSignature.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                // A null or empty path skips header B completely, including its signature.
                if (pdfHeaderItemBImageFile != null && 0 < pdfHeaderItemBImageFile.Length)
                {
                    // A failed or non-BitmapImage load leads to the error dialog below.
                    if (Helpers.ImageUtil.GetImageSourceFromLocalFile(pdfHeaderItemBImageFile) is BitmapImage bitmapB)
                    {
                        headerBSrcImageSize.Width = bitmapB.Width;
                        headerBSrcImageSize.Height = bitmapB.Height;

                        // The encoder follows the lowercased extension, the same way as for header
                        // A.
                        if (".jpg" == (Path.GetExtension(pdfHeaderItemBImageFile)).ToLower() ||
                            ".jpeg" == (Path.GetExtension(pdfHeaderItemBImageFile)).ToLower())
                        {
                            imageHeaderBBase64Png = Helpers.ImageUtil.GetBase64FromImage(bitmapB, Helpers.ImageUtil.JpegEncoderId, 1.0);
                        }
                        else if (".png" == (Path.GetExtension(pdfHeaderItemBImageFile)).ToLower())
                        {
                            imageHeaderBBase64Png = Helpers.ImageUtil.GetBase64FromImage(bitmapB, Helpers.ImageUtil.PngEncoderId, 1.0);
                        }
                        else if (".bmp" == (Path.GetExtension(pdfHeaderItemBImageFile)).ToLower())
                        {
                            imageHeaderBBase64Png = Helpers.ImageUtil.GetBase64FromImage(bitmapB, Helpers.ImageUtil.BmpEncoderId, 1.0);
                        }

                        // Sends header B's image and size with the shared compression text.
                        ReportWebView.InvokeScript("eval", new string[] { "setHeaderImageB('" + imageHeaderBBase64Png + "'," + (int)headerBSrcImageSize.Width + "," + (int)headerBSrcImageSize.Height + ",'" + imageCompressionTxt + "')" });

                        // The signature lines of header B are passed as separate arguments.
                        ReportWebView.InvokeScript("SetSignatureTextB", arrayOfLinesB);
                    }
                    else
                    {
                        // Shows the same localized error text as for header A, with header B's
                        // path filled in.
                        new ErrorMessageDialog(string.Format(GetPluginStringResource("LoadImageFailedDialog_Text"), pdfHeaderItemBImageFile), GetPluginStringResource("LoadImageFailedDialog_Title")).Show();
                    }
                }


                // device info headline            
                if (null != CurrentRecordData && null != CurrentRecordData.DeviceSetInfo)
                {
                    // Formats the record's time stamp as local time, in its full (not shortened)
                    // form.
                    string ts = CurrentRecordData.TimeStamp.AsLocalTime().AsTimestampString(shortened: false);

                    // Builds the per-side table headers. Left or right is chosen by each sensor's
                    // reported horizontal position, not by its index, so sensor 0 placed on the
                    // right fills TableHeaderRight. If two sensors report the same side, the later
                    // index overwrites the earlier one.
                    for (int i = 0; i < VisualizationCount; i++)
                    {
                        // Here "left" and "right" mean the loaded record and the compared record,
                        // not the foot side. The left pair always describes the loaded record
                        // (flag false), while the right pair describes the reference record only
                        // while comparison mode runs; otherwise both pairs are the same.
                        string leftSensorInfoTypeSize = GetSensorTypeText(i, false) + " " + GetSensorSizeText(i, false);
                        string rightSensorInfoTypeSize = GetSensorTypeText(i, IsComparisionModeRunning) + " " + GetSensorSizeText(i, IsComparisionModeRunning);
                        string leftSensorSerialNumber = GetSensorSerialNumberText(i, false);
                        string rightSensorSerialNumber = GetSensorSerialNumberText(i, IsComparisionModeRunning);

                        // Indexes without defined sensor data leave the header fields as they
                        // were.
                        if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(i))
                        {
                            var horizontalPosition = CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(i);

                            if (Pressure.HorizontalPosition.Left == horizontalPosition)
                            {
                                // This one sensor type gets no side letter in its left header,
                                // only type, size and serial number on two lines.
                                if (VisuPressSensorTypes[i] == VisuPressSensorType.HallixHealthCheck4_5)
                                {
                                    TableHeaderLeft = leftSensorInfoTypeSize + " " + Environment.NewLine + leftSensorSerialNumber;

                                    TableHeaderLeftForComparision = rightSensorInfoTypeSize + " " + Environment.NewLine + rightSensorSerialNumber;
                                }
                                else
                                {
                                    // The side letter is the first character of the localized
                                    // "LeftText" resource, so a resource of "Left" gives "L" and a
                                    // header like "<type> <size> L" followed by a new line and the
                                    // serial number. Substring(0, 1) needs the resource text to
                                    // have at least one character.
                                    TableHeaderLeft = leftSensorInfoTypeSize + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + leftSensorSerialNumber;

                                    TableHeaderLeftForComparision = rightSensorInfoTypeSize + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + rightSensorSerialNumber;
                                }
                            }
                            else if (Pressure.HorizontalPosition.Right == horizontalPosition)
                            {
                                // The right side has no special case for sensor type and always
                                // gets the first character of "RightText".
                                TableHeaderRight = leftSensorInfoTypeSize + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + leftSensorSerialNumber;

                                TableHeaderRightForComparision = rightSensorInfoTypeSize + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + rightSensorSerialNumber;
                            }
                        }
                    }
                }

                // Renders the colour scale through the delegate at 800 by 120 with a further
                // argument of 4, then encodes it as PNG Base64.
                imageHeatmapBase64Png = Helpers.ImageUtil.GetBase64FromImage(await GetVisualizationScaleImage?.Invoke(this, 800, 120, 4), Helpers.ImageUtil.PngEncoderId, 1.0);
                // The scale image is sent without sizes or a compression text, unlike the logos.
                ReportWebView.InvokeScript("eval", new string[] { "setHeatmapImage('" + imageHeatmapBase64Png + "')" });

                // The two numbers are formatted with two decimals in the current culture and
                // followed by the unit, so 12.5 gives "12.50 N/cm²", or "12,50 N/cm²" in cultures
                // that use a decimal comma.
                string strScaleMinimum = String.Format("{0:F2}", ScaleMinimum) + " N/cm²";
                string strScaleMaximum = String.Format("{0:F2}", ScaleMaximum) + " N/cm²";
                ReportWebView.InvokeScript("eval", new string[] { "SetScaleValues('" + strScaleMinimum + "','" + strScaleMaximum + "')" });

                // sensor boxes were defined from left to right in the display view
                BitmapSource[] arrayOfBorderImage = await GetVisualizationBorderImage?.Invoke(this);
                // Each index up to VisualizationCount reads one entry of the returned array, so
                // the delegate must return at least that many entries.
                for (int i = 0; i < VisualizationCount; i++)
                {
                    // A null border image is skipped, so nothing is sent to the page for that
                    // index and its Base64 slot stays empty.
                    if (null != arrayOfBorderImage[i])
                    {
                        // Each border image is encoded as PNG and kept in its slot.
                        borderImageBase64PngSensor[i] = Helpers.ImageUtil.GetBase64FromImage(arrayOfBorderImage[i], Helpers.ImageUtil.PngEncoderId, 1.0);
                        // The index is passed as a quoted string, for example
                        // setBorderImage('<base64>','1').
                        ReportWebView.InvokeScript("eval", new string[] { "setBorderImage('" + borderImageBase64PngSensor[i] + "'," + "'" + i.ToString() + "')" });
                    }
                }

                // patient details to create                
                await CreatePatientDetailsPage();




                // Average and maximum statistics are fetched once, ahead of the optional pages,
                // because several of them reuse these arrays: the max and average pages, the
                // masspoint and butterfly pages, and the comparison blocks.
                FrameStatistic[] frameAvgStatistics = await GetStatisticFrames?.Invoke(this, StatisticFrameType.Avg, IsTaraSelected);

                // Both fetches pass IsTaraSelected; the reference record's own tara flag is used
                // only inside the comparison branch.
                FrameStatistic[] frameMaxStatistics = await GetStatisticFrames?.Invoke(this, StatisticFrameType.Max, IsTaraSelected);

                // create on demand analysis pages
                if (PDFSettings.ActualFrameCheckBoxIsChecked)
                {
                    // Interpolated statistics are fetched only for this page. For records of
                    // version 1.0 or later the flag was cleared above, so this block runs only for
                    // older records.
                    FrameStatistic[] frameActualStatistics = await GetStatisticFrames?.Invoke(this, StatisticFrameType.Interpolated, IsTaraSelected);
                    // The third argument of GetVisualizationImages is false here; only the max
                    // page and the comparison blocks pass true, and the comparison blocks name
                    // that argument bWithMaxPressureMarker.
                    BitmapSource[] arrayOfActualVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameActualStatistics), false);
                    // Each analysis page gets its own fixed number (2 to 7 across these blocks)
                    // together with a localized headline, the statistics and the rendered images.
                    CreateAnalysePage(2, GetPluginStringResource("PDFReportHeadlineText_CurrentSelection"), ref frameActualStatistics, ref arrayOfActualVisImageSrcs);
                }

                if (PDFSettings.MaxFrameCheckBoxIsChecked)
                {
                    // The max page is the only analysis page rendered with the third argument set
                    // to true.
                    BitmapSource[] arrayOfMaxVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameMaxStatistics), true);
                    CreateAnalysePage(3, GetPluginStringResource("PDFReportHeadlineText_TopValues"), ref frameMaxStatistics, ref arrayOfMaxVisImageSrcs);
                }

                if (PDFSettings.AvgFrameCheckBoxIsChecked)
                {
                    // The average page reuses the average statistics fetched before these blocks.
                    BitmapSource[] arrayOfAvgVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), false);
                    CreateAnalysePage(4, GetPluginStringResource("PDFReportHeadlineText_AvgValues"), ref frameAvgStatistics, ref arrayOfAvgVisImageSrcs);
                }

                if (PDFSettings.DiffFrameCheckBoxIsChecked)
                {
                    // Difference statistics are fetched only when needed; for records of version
                    // 1.0 or later the flag was cleared above, so the block is skipped there.
                    FrameStatistic[] frameDiffStatistics = await GetStatisticFrames?.Invoke(this, StatisticFrameType.Difference, IsTaraSelected);
                    BitmapSource[] arrayOfDiffVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameDiffStatistics), false);
                    CreateAnalysePage(5, GetPluginStringResource("PDFReportHeadlineText_DiffImage"), ref frameDiffStatistics, ref arrayOfDiffVisImageSrcs);
                }

                if (PDFSettings.MasspointCheckBoxIsChecked)
                {
                    // The masspoint page renders from the average statistics, passing the tara
                    // flag to the history renderer.
                    BitmapSource[] arrayOfCpmpVisImageSrcs = await GetVisualizationImagesWithMasspointHistory(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), IsTaraSelected);
                    CreateAnalysePage(6, GetPluginStringResource("PDFReportHeadlineText_CPImage"), ref frameAvgStatistics, ref arrayOfCpmpVisImageSrcs);
                }

                // The butterfly page needs exactly two non-null average frames. A record with one
                // frame, or with a null entry, falls to the else branch instead.
                if (PDFSettings.ButterflyCheckBoxIsChecked && null != frameAvgStatistics && 2 == frameAvgStatistics.Length && null != frameAvgStatistics[0] && null != frameAvgStatistics[1])
                {
                    // Unlike the other pages, this one renders a single image, not an array.
                    BitmapSource arrayOfCpm3VisImageSrc = await GetVisualizationCopImage(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), IsTaraSelected);

                    CreateCOPAnalysePage(7, GetPluginStringResource("PDFReportHeadlineText_COPImage"), ref frameAvgStatistics, ref arrayOfCpm3VisImageSrc);
                }
                else
                {
                    // When the butterfly page is not built, the page-side option is cleared so the
                    // page does not expect it; PDFSettings itself is left unchanged.
                    SetPDFOption("ButterflyCheckBoxIsChecked", false);
                }


                // One call builds the remark pages when either remark flag is set; the diagnosis
                // flag is passed so that call can tell which kind was requested.
                if (PDFSettings.AnalyseRemarksIsChecked || PDFSettings.DiagnosisRemarkIsChecked)
                {
                    CreateAnalyseRemarkPages(PDFSettings.DiagnosisRemarkIsChecked);
                }


                // The marker pages are awaited one after another, live markers before analysis
                // markers.
                if (PDFSettings.LiveMarkerFramesCheckBoxIsChecked)
                {
                    await CreateLiveMarkerPages();
                }

                if (PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked)
                {
                    await CreateAnalyseMarkerPages();
                }

                // With comparison mode running, the comparison pages are built against the
                // reference record; otherwise the else branch builds marker-pair pages from the
                // loaded record alone.
                if (IsComparisionModeRunning)
                {
                    // The reference scale image is rendered with the same 800, 120 and 4 arguments
                    // as the loaded record's scale.
                    string strBase64HeatmapImageReference = Helpers.ImageUtil.GetBase64FromImage(await GetVisualizationScaleImageFromReference?.Invoke(this, 800, 120, 4), Helpers.ImageUtil.PngEncoderId, 1.0);
                    ReportWebView.InvokeScript("eval", new string[] { "setHeatmapImageReference('" + strBase64HeatmapImageReference + "')" });

                    // Reference fetches use the reference record's own tara flag, while the loaded
                    // record's images keep IsTaraSelected.
                    bool bIsTaraSelectedInReferenceRecord = IsTaraSelectedInReference;

                    // compare image with max button checked
                    if (PDFSettings.CompareMaxFrameCheckBoxIsChecked)
                    {
                        // Both the reference images and the loaded images in this block are
                        // rendered with the third argument set to true.
                        bool bWithMaxPressureMarker = true;

                        BitmapSource[] arrayOfRefRecVisImageSrcs = null;
                        FrameStatistic[] frameRefRecMaxStatistics = null;
                        // Each delegate is checked for null before it is called. If one is
                        // missing, its array stays null and the check below skips every max
                        // comparison page without clearing the page's foot variables.
                        if (null != GetStatisticFramesFromReference)
                        {
                            frameRefRecMaxStatistics = await GetStatisticFramesFromReference(this, StatisticFrameType.Max, bIsTaraSelectedInReferenceRecord);

                            if (null != GetVisualizationImagesFromReference && null != frameRefRecMaxStatistics)
                            {
                                arrayOfRefRecVisImageSrcs = await GetVisualizationImagesFromReference(this, GetValuesFromFrameStatistics(ref frameRefRecMaxStatistics), bWithMaxPressureMarker);
                            }
                        }

                        BitmapSource[] arrayOfMaxVisImageSrcs = null;
                        // The loaded record's max images are rendered again here, because this
                        // call uses the marker flag and its own result array.
                        if (null != GetVisualizationImages && null != frameMaxStatistics)
                        {
                            arrayOfMaxVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameMaxStatistics), bWithMaxPressureMarker);
                        }

                        // All four arrays must be present before any foot page is attempted.
                        if (null != frameMaxStatistics && null != arrayOfMaxVisImageSrcs && null != frameRefRecMaxStatistics && null != arrayOfRefRecVisImageSrcs)
                        {
                            if (PDFSettings.CompareLeftFootCheckboxIsChecked)
                            {
                                // Each pair holds the reference record at index 0 and the loaded
                                // record at index 1; the foot entry within each source array is
                                // picked by casting HorizontalPosition.Left to an index.
                                FrameStatistic[] arrayOfMaxLeft = new FrameStatistic[2];
                                BitmapSource[] arrayOfMaxVisImageSrc = new BitmapSource[2];

                                // reference record
                                if (null != frameRefRecMaxStatistics && 1 <= frameRefRecMaxStatistics.Length)
                                {
                                    arrayOfMaxLeft[0] = frameRefRecMaxStatistics[(int)Pressure.HorizontalPosition.Left];
                                }

                                // loaded record
                                if (null != frameMaxStatistics && 1 <= frameMaxStatistics.Length)
                                {
                                    arrayOfMaxLeft[1] = frameMaxStatistics[(int)Pressure.HorizontalPosition.Left];
                                }

                                // reference record
                                if (null != arrayOfRefRecVisImageSrcs && 1 <= arrayOfRefRecVisImageSrcs.Length)
                                {
                                    arrayOfMaxVisImageSrc[0] = arrayOfRefRecVisImageSrcs[(int)Pressure.HorizontalPosition.Left];
                                }

                                // loaded record
                                if (null != arrayOfMaxVisImageSrcs && 1 <= arrayOfMaxVisImageSrcs.Length)
                                {
                                    arrayOfMaxVisImageSrc[1] = arrayOfMaxVisImageSrcs[(int)Pressure.HorizontalPosition.Left];
                                }

                                // All four slots must be filled. Otherwise the page-side left foot
                                // variable is set to false, so the page knows there is no left max
                                // comparison page.
                                if (null != arrayOfMaxLeft && null != arrayOfMaxVisImageSrc
                                && 2 == arrayOfMaxLeft.Length && 2 == arrayOfMaxVisImageSrc.Length
                                    && null != arrayOfMaxLeft[0] && null != arrayOfMaxVisImageSrc[0]
                                    && null != arrayOfMaxLeft[1] && null != arrayOfMaxVisImageSrc[1])
                                {
                                    // When the first sensor is this special type, a headline
                                    // without a side is used; any other type gets the
                                    // left-specific headline.
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length != 0 && VisuPressSensorTypes[0] == VisuPressSensorType.HallixHealthCheck4_5)
                                    {
                                        CreateComparisionPage("ComparisionLeftMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionMax"), ref arrayOfMaxLeft, ref arrayOfMaxVisImageSrc);
                                    }
                                    else
                                    {
                                        CreateComparisionPage("ComparisionLeftMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionLeftMax"), ref arrayOfMaxLeft, ref arrayOfMaxVisImageSrc);
                                    }
                                }
                                else
                                {
                                    SetDynJsVariable("CompareLeftFootCheckboxIsChecked", false);
                                }
                            }

                            // The right foot follows the same steps, but the length checks need at
                            // least two entries before reading the Right position.
                            if (PDFSettings.CompareRightFootCheckboxIsChecked)
                            {
                                // Index 0 holds the reference record and index 1 the loaded
                                // record, as for the left foot.
                                FrameStatistic[] arrayOfMaxRight = new FrameStatistic[2];
                                BitmapSource[] arrayOfMaxVisImageSrc = new BitmapSource[2];

                                // reference record
                                if (null != frameRefRecMaxStatistics && 2 <= frameRefRecMaxStatistics.Length)
                                {
                                    arrayOfMaxRight[0] = frameRefRecMaxStatistics[(int)Pressure.HorizontalPosition.Right];
                                }

                                // loaded record
                                if (null != frameMaxStatistics && 2 <= frameMaxStatistics.Length)
                                {
                                    arrayOfMaxRight[1] = frameMaxStatistics[(int)Pressure.HorizontalPosition.Right];
                                }

                                // reference record
                                if (null != arrayOfRefRecVisImageSrcs && 2 <= arrayOfRefRecVisImageSrcs.Length)
                                {
                                    arrayOfMaxVisImageSrc[0] = arrayOfRefRecVisImageSrcs[(int)Pressure.HorizontalPosition.Right];
                                }

                                // loaded record
                                if (null != arrayOfMaxVisImageSrcs && 2 <= arrayOfMaxVisImageSrcs.Length)
                                {
                                    arrayOfMaxVisImageSrc[1] = arrayOfMaxVisImageSrcs[(int)Pressure.HorizontalPosition.Right];
                                }

                                // A missing slot clears the page-side right foot variable instead
                                // of building the page.
                                if (null != arrayOfMaxRight && null != arrayOfMaxVisImageSrc
                                && 2 == arrayOfMaxRight.Length && 2 == arrayOfMaxVisImageSrc.Length
                                    && null != arrayOfMaxRight[0] && null != arrayOfMaxVisImageSrc[0]
                                    && null != arrayOfMaxRight[1] && null != arrayOfMaxVisImageSrc[1])
                                {
                                    // The sensor type is read at index 1 here, guarded by a length
                                    // check of more than one entry.
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length > 1 && VisuPressSensorTypes[1] == VisuPressSensorType.HallixHealthCheck4_5)
                                    {
                                        CreateComparisionPage("ComparisionRightMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionMax"), ref arrayOfMaxRight, ref arrayOfMaxVisImageSrc);
                                    }
                                    else
                                    {
                                        CreateComparisionPage("ComparisionRightMax", GetPluginStringResource("PDFReportHeadlineText_ComparisionRightMax"), ref arrayOfMaxRight, ref arrayOfMaxVisImageSrc);
                                    }
                                }
                                else
                                {
                                    SetDynJsVariable("CompareRightFootCheckboxIsChecked", false);
                                }
                            }
                        }


                        // free memory
                        arrayOfRefRecVisImageSrcs = null;
                        // Drops the references to the max comparison data before the average block
                        // runs.
                        frameRefRecMaxStatistics = null;
                    }

                    // compare image with average button checked
                    if (PDFSettings.CompareAvgFrameCheckBoxIsChecked)
                    {
                        // The average comparison also renders both records with the third argument
                        // set to true.
                        bool bWithMaxPressureMarker = true;

                        BitmapSource[] arrayOfRefRecVisImageSrcs = null;
                        FrameStatistic[] frameRefRecAvgStatistics = null;
                        // Reference average statistics use the reference record's own tara flag.
                        if (null != GetStatisticFramesFromReference)
                        {
                            frameRefRecAvgStatistics = await GetStatisticFramesFromReference(this, StatisticFrameType.Avg, bIsTaraSelectedInReferenceRecord);

                            if (null != GetVisualizationImagesFromReference && null != frameRefRecAvgStatistics)
                            {
                                arrayOfRefRecVisImageSrcs = await GetVisualizationImagesFromReference(this, GetValuesFromFrameStatistics(ref frameRefRecAvgStatistics), bWithMaxPressureMarker);
                            }
                        }

                        BitmapSource[] arrayOfAvgVisImageSrcs = null;
                        // The loaded record's average images are rendered again with the marker
                        // flag, separately from the average page above.
                        if (null != GetVisualizationImages && null != frameAvgStatistics)
                        {
                            arrayOfAvgVisImageSrcs = await GetVisualizationImages(this, GetValuesFromFrameStatistics(ref frameAvgStatistics), bWithMaxPressureMarker);
                        }

                        // All four arrays must be present; otherwise no average comparison page is
                        // built and the page's foot variables are left as they are.
                        if (null != frameAvgStatistics && null != arrayOfAvgVisImageSrcs && null != frameRefRecAvgStatistics && null != arrayOfRefRecVisImageSrcs)
                        {
                            if (PDFSettings.CompareLeftFootCheckboxIsChecked)
                            {
                                // Same pairing as the max block: reference record at index 0,
                                // loaded record at index 1.
                                FrameStatistic[] arrayOfAvgLeft = new FrameStatistic[2];
                                BitmapSource[] arrayOfAvgVisImageSrc = new BitmapSource[2];

                                // reference record
                                if (null != frameRefRecAvgStatistics && 1 <= frameRefRecAvgStatistics.Length)
                                {
                                    arrayOfAvgLeft[0] = frameRefRecAvgStatistics[(int)Pressure.HorizontalPosition.Left];
                                }

                                // loaded record
                                if (null != frameAvgStatistics && 1 <= frameAvgStatistics.Length)
                                {
                                    arrayOfAvgLeft[1] = frameAvgStatistics[(int)Pressure.HorizontalPosition.Left];
                                }

                                // reference record
                                if (null != arrayOfRefRecVisImageSrcs && 1 <= arrayOfRefRecVisImageSrcs.Length)
                                {
                                    arrayOfAvgVisImageSrc[0] = arrayOfRefRecVisImageSrcs[(int)Pressure.HorizontalPosition.Left];
                                }

                                // loaded record
                                if (null != arrayOfAvgVisImageSrcs && 1 <= arrayOfAvgVisImageSrcs.Length)
                                {
                                    arrayOfAvgVisImageSrc[1] = arrayOfAvgVisImageSrcs[(int)Pressure.HorizontalPosition.Left];
                                }

                                // A missing slot clears the page-side left foot variable.
                                if (null != arrayOfAvgLeft && null != arrayOfAvgVisImageSrc
                                && 2 == arrayOfAvgLeft.Length && 2 == arrayOfAvgVisImageSrc.Length
                                    && null != arrayOfAvgLeft[0] && null != arrayOfAvgVisImageSrc[0]
                                    && null != arrayOfAvgLeft[1] && null != arrayOfAvgVisImageSrc[1])
                                {
                                    // The same sensor type check as in the max block picks a
                                    // side-neutral or a left-specific average headline.
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length != 0 && VisuPressSensorTypes[0] == VisuPressSensorType.HallixHealthCheck4_5)
                                    {
                                        CreateComparisionPage("ComparisionLeftAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionAvg"), ref arrayOfAvgLeft, ref arrayOfAvgVisImageSrc);
                                    }
                                    else
                                    {
                                        CreateComparisionPage("ComparisionLeftAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionLeftAvg"), ref arrayOfAvgLeft, ref arrayOfAvgVisImageSrc);
                                    }
                                }
                                else
                                {
                                    SetDynJsVariable("CompareLeftFootCheckboxIsChecked", false);
                                }
                            }

                            if (PDFSettings.CompareRightFootCheckboxIsChecked)
                            {
                                // The right foot pairs are built from the Right position of each
                                // source array.
                                FrameStatistic[] arrayOfAvgRight = new FrameStatistic[2];
                                BitmapSource[] arrayOfAvgVisImageSrc = new BitmapSource[2];

                                // reference record
                                if (null != frameRefRecAvgStatistics && 2 <= frameRefRecAvgStatistics.Length)
                                {
                                    arrayOfAvgRight[0] = frameRefRecAvgStatistics[(int)Pressure.HorizontalPosition.Right];
                                }

                                // loaded record
                                if (null != frameAvgStatistics && 2 <= frameAvgStatistics.Length)
                                {
                                    arrayOfAvgRight[1] = frameAvgStatistics[(int)Pressure.HorizontalPosition.Right];
                                }

                                // reference record
                                if (null != arrayOfRefRecVisImageSrcs && 2 <= arrayOfRefRecVisImageSrcs.Length)
                                {
                                    arrayOfAvgVisImageSrc[0] = arrayOfRefRecVisImageSrcs[(int)Pressure.HorizontalPosition.Right];
                                }

                                // loaded record
                                if (null != arrayOfAvgVisImageSrcs && 2 <= arrayOfAvgVisImageSrcs.Length)
                                {
                                    arrayOfAvgVisImageSrc[1] = arrayOfAvgVisImageSrcs[(int)Pressure.HorizontalPosition.Right];
                                }

                                // A missing slot clears the page-side right foot variable.
                                if (null != arrayOfAvgRight && null != arrayOfAvgVisImageSrc
                                    && 2 == arrayOfAvgRight.Length && 2 == arrayOfAvgVisImageSrc.Length
                                    && null != arrayOfAvgRight[0] && null != arrayOfAvgVisImageSrc[0]
                                    && null != arrayOfAvgRight[1] && null != arrayOfAvgVisImageSrc[1])
                                {
                                    // The sensor type at index 1 decides the right foot headline.
                                    if (VisuPressSensorTypes != null && VisuPressSensorTypes.Length > 1 && VisuPressSensorTypes[1] == VisuPressSensorType.HallixHealthCheck4_5)
                                    {
                                        CreateComparisionPage("ComparisionRightAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionAvg"), ref arrayOfAvgRight, ref arrayOfAvgVisImageSrc);
                                    }
                                    else
                                    {
                                        CreateComparisionPage("ComparisionRightAvg", GetPluginStringResource("PDFReportHeadlineText_ComparisionRightAvg"), ref arrayOfAvgRight, ref arrayOfAvgVisImageSrc);
                                    }
                                }
                                else
                                {
                                    SetDynJsVariable("CompareRightFootCheckboxIsChecked", false);
                                }
                            }
                        }
                    }

                    // compare image with reference marker button checked
                    if (PDFSettings.CompareReferenceMarkerCheckBoxIsChecked)
                    {
                        // Each compare model holds a pair of reference markers: SelectedA is
                        // looked up in the reference record and SelectedB in the loaded record.
                        // One page is built for each pair.
                        CompareModel[] arrCompareModels = null;
                        if (null != GetCompareModels)
                        {
                            // If the delegate is missing, the array stays null and no marker
                            // comparison page is built.
                            arrCompareModels = await GetCompareModels(this);
                        }

                        if (null != arrCompareModels)
                        {
                            // Zero pairs gives empty arrays, and no pages are built.
                            int numOfComparePairs = arrCompareModels.Length;

                            // Table Header texts for comparison page
                            ValueTuple<string, string>[] arrayTableHeaderForComparision = new ValueTuple<string, string>[numOfComparePairs];

                            // The tuple arrays start with null items; an item stays null when its
                            // marker type is neither Left nor Right or its delegate group is
                            // missing.
                            ValueTuple<FrameStatistic, FrameStatistic>[] arrayCompareFrameStatistics = new ValueTuple<FrameStatistic, FrameStatistic>[numOfComparePairs];
                            ValueTuple<BitmapSource, BitmapSource>[] arrayCompareImageSrcs = new ValueTuple<BitmapSource, BitmapSource>[numOfComparePairs];

                            // reference record
                            if (null != GetStatisticFramesForReferenceMarkerFromReference && null != GetVisualizationImagesFromReference)
                            {
                                // In each reference iteration the marker's side picks which of the
                                // two slots is filled; the other slot is set to null, so the
                                // renderer draws only that side.
                                for (int idx = 0; idx < numOfComparePairs; ++idx)
                                {
                                    FrameStatistic[] arrayOfRefMarkerLeftRight = new FrameStatistic[2];
                                    ReferenceMarkerItem[] arrayOfRefMarkerItemsLeftRightTmp = new ReferenceMarkerItem[] { null, null };
                                    // A Left marker uses sensor index 0 for its header text, with
                                    // the comparison flag true so the text describes the reference
                                    // record.
                                    if (ReferenceMarkerType.Left == arrCompareModels[idx].SelectedA.ReferenceMarkerType)
                                    {
                                        arrayTableHeaderForComparision[idx].Item1 = GetSensorTypeText(0, true) + " " + GetSensorSizeText(0, true) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(0, true);

                                        // Statistics for the marker frame are read from the
                                        // reference record using its own tara flag.
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = await GetStatisticFramesForReferenceMarkerFromReference(this, arrCompareModels[idx].SelectedA, bIsTaraSelectedInReferenceRecord);
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = null;

                                        // A cloned copy of the marker item is handed to the
                                        // renderer, not the model's own instance.
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = arrCompareModels[idx].SelectedA.TypedClone();
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = null;

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        // This renderer delegate is checked separately; when it is
                                        // missing the image array stays null, and the Clone call
                                        // below then dereferences that null.
                                        if (null != GetVisualizationImagesWithReferenceMarkerFromReference)
                                        {
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarkerFromReference(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // The statistics are copied through the FrameStatistic
                                        // constructor and the image through BitmapSource.Clone, so
                                        // the tuple holds its own copies.
                                        arrayCompareFrameStatistics[idx].Item1 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left]);
                                        arrayCompareImageSrcs[idx].Item1 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Left].Clone();
                                    }
                                    else if (ReferenceMarkerType.Right == arrCompareModels[idx].SelectedA.ReferenceMarkerType)
                                    {
                                        // A Right marker uses sensor index 1, fixed here rather
                                        // than looked up by position as in the non-comparison
                                        // branch.
                                        arrayTableHeaderForComparision[idx].Item1 = GetSensorTypeText(1, true) + " " + GetSensorSizeText(1, true) + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(1, true);

                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = null;
                                        // Only the Right slot is filled, for the same single-side
                                        // rendering.
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = await GetStatisticFramesForReferenceMarkerFromReference(this, arrCompareModels[idx].SelectedA, bIsTaraSelectedInReferenceRecord);

                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = null;
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = arrCompareModels[idx].SelectedA.TypedClone();

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        if (null != GetVisualizationImagesWithReferenceMarkerFromReference)
                                        {
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarkerFromReference(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // The Right slot's results are copied into the first tuple
                                        // item, which stands for the reference record.
                                        arrayCompareFrameStatistics[idx].Item1 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right]);
                                        arrayCompareImageSrcs[idx].Item1 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Right].Clone();
                                    }
                                }
                            }

                            // loaded record
                            if (null != GetStatisticFramesForReferenceMarker && null != GetVisualizationImages)
                            {
                                // The loaded record's markers (SelectedB) fill the second item of
                                // each tuple.
                                for (int idx = 0; idx < numOfComparePairs; ++idx)
                                {
                                    // The loaded record's tara flag is passed to the statistics
                                    // fetch, held in a local named bWithMaxPressureMarker.
                                    bool bWithMaxPressureMarker = IsTaraSelected;
                                    FrameStatistic[] arrayOfRefMarkerLeftRight = new FrameStatistic[2];
                                    ReferenceMarkerItem[] arrayOfRefMarkerItemsLeftRightTmp = new ReferenceMarkerItem[] { null, null };
                                    // A Left marker uses sensor index 0 with the comparison flag
                                    // false, so the header text describes the loaded record.
                                    if (ReferenceMarkerType.Left == arrCompareModels[idx].SelectedB.ReferenceMarkerType)
                                    {
                                        arrayTableHeaderForComparision[idx].Item2 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(0, false);

                                        // The loaded record's statistics for this marker fill the
                                        // Left slot.
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = await GetStatisticFramesForReferenceMarker(this, arrCompareModels[idx].SelectedB, bWithMaxPressureMarker);

                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = null;
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = arrCompareModels[idx].SelectedB.TypedClone();
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = null;

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        if (null != GetVisualizationImagesWithReferenceMarker)
                                        {
                                            // Rendering uses the loaded record's marker renderer,
                                            // not the reference one.
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // The copies go into the second tuple item.
                                        arrayCompareFrameStatistics[idx].Item2 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left]);
                                        arrayCompareImageSrcs[idx].Item2 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Left].Clone();
                                    }
                                    else if (ReferenceMarkerType.Right == arrCompareModels[idx].SelectedB.ReferenceMarkerType)
                                    {
                                        // A Right marker uses sensor index 1 for the loaded
                                        // record's header.
                                        arrayTableHeaderForComparision[idx].Item2 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(1, false);

                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = null;
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = await GetStatisticFramesForReferenceMarker(this, arrCompareModels[idx].SelectedB, bWithMaxPressureMarker);

                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = null;
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = arrCompareModels[idx].SelectedB.TypedClone();

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        if (null != GetVisualizationImagesWithReferenceMarker)
                                        {
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // The Right slot results are copied into the second tuple
                                        // item.
                                        arrayCompareFrameStatistics[idx].Item2 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right]);
                                        arrayCompareImageSrcs[idx].Item2 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Right].Clone();
                                    }
                                }
                            }

                            // set js variable count for number of comparison pairs
                            SetDynJsVariable("NumOfComparePairs", numOfComparePairs);

                            // Puts each pair back into two-slot arrays for the page builder:
                            // SelectedA and its results in the Left slot, SelectedB in the Right
                            // slot, whatever sides the markers are on.
                            for (int idx = 0; idx < numOfComparePairs; ++idx)
                            {
                                ReferenceMarkerItem[] arrayOfRefMarkerItems = new ReferenceMarkerItem[] { null, null };
                                FrameStatistic[] arrayOfRefMarkerStatisticFrame = new FrameStatistic[2];
                                BitmapSource[] arrayOfRefMarkerImageSrcs = new BitmapSource[] { null, null };

                                arrayOfRefMarkerItems[(int)Pressure.HorizontalPosition.Left] = arrCompareModels[idx].SelectedA;
                                arrayOfRefMarkerItems[(int)Pressure.HorizontalPosition.Right] = arrCompareModels[idx].SelectedB;

                                arrayOfRefMarkerStatisticFrame[(int)Pressure.HorizontalPosition.Left] = arrayCompareFrameStatistics[idx].Item1;
                                arrayOfRefMarkerStatisticFrame[(int)Pressure.HorizontalPosition.Right] = arrayCompareFrameStatistics[idx].Item2;

                                arrayOfRefMarkerImageSrcs[(int)Pressure.HorizontalPosition.Left] = arrayCompareImageSrcs[idx].Item1;
                                arrayOfRefMarkerImageSrcs[(int)Pressure.HorizontalPosition.Right] = arrayCompareImageSrcs[idx].Item2;

                                // The shared comparison header fields are overwritten before each
                                // page call, so each page reads its own pair's headers. After the
                                // loop they hold the last pair's texts, replacing the values set
                                // in the table header loop.
                                TableHeaderLeftForComparision = arrayTableHeaderForComparision[idx].Item1;
                                TableHeaderRightForComparision = arrayTableHeaderForComparision[idx].Item2;

                                // Page ids get the pair index appended, so three pairs give
                                // ComparisionRefMarker#0, #1 and #2.
                                CreateReferenceMarkerComparisionPage("ComparisionRefMarker#" + idx.ToString(), GetPluginStringResource("PDFReportHeadlineText_ComparisionRefMarker"), ref arrayOfRefMarkerItems, ref arrayOfRefMarkerStatisticFrame, ref arrayOfRefMarkerImageSrcs);
                            }
                        }
                    }
                }
                else
                {
                    // both from current loaded record => 2 * pages with same content
                    // compare image with reference marker button checked
                    if (PDFSettings.ReferenceMarkerCheckBoxIsChecked)
                    {
                        // Without comparison mode, both markers of each pair come from the loaded
                        // record.
                        CompareModel[] arrCompareModels = null;
                        if (null != GetCompareModels)
                        {
                            // No delegate, or a null result, means no marker pages are built.
                            arrCompareModels = await GetCompareModels(this);
                        }

                        if (null != arrCompareModels)
                        {
                            // The page count equals the number of compare models returned.
                            int numOfComparePairs = arrCompareModels.Length;

                            // Table Header texts for comparison page text
                            ValueTuple<string, string>[] arrayTableHeaderForComparision = new ValueTuple<string, string>[numOfComparePairs];

                            // As in the comparison branch, a tuple item stays null when its marker
                            // type is neither Left nor Right.
                            ValueTuple<FrameStatistic, FrameStatistic>[] arrayCompareFrameStatistics = new ValueTuple<FrameStatistic, FrameStatistic>[numOfComparePairs];
                            ValueTuple<BitmapSource, BitmapSource>[] arrayCompareImageSrcs = new ValueTuple<BitmapSource, BitmapSource>[numOfComparePairs];

                            // loaded record
                            if (null != GetStatisticFramesForReferenceMarker && null != GetVisualizationImages)
                            {
                                // Here the local named for the reference record holds the loaded
                                // record's tara flag, because both sides come from the loaded
                                // record.
                                bool bIsTaraSelectedInReferenceRecord = IsTaraSelected;

                                for (int idx = 0; idx < numOfComparePairs; ++idx)
                                {
                                    FrameStatistic[] arrayOfRefMarkerLeftRight = new FrameStatistic[2];
                                    ReferenceMarkerItem[] arrayOfRefMarkerItemsLeftRightTmp = new ReferenceMarkerItem[] { null, null };
                                    // SelectedA fills the first tuple item of each pair.
                                    if (ReferenceMarkerType.Left == arrCompareModels[idx].SelectedA.ReferenceMarkerType)
                                    {
                                        if (null != CurrentRecordData && null != CurrentRecordData.DeviceSetInfo)
                                        {
                                            // The header sensor is found by position, not by a
                                            // fixed index: sensor 0 is tried first, then sensor 1.
                                            // If sensor 0 is on the right and sensor 1 on the
                                            // left, a Left marker uses index 1. When neither
                                            // matches, the header text stays null.
                                            if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && Pressure.HorizontalPosition.Left == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0))
                                            {
                                                arrayTableHeaderForComparision[idx].Item1 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(0, false);
                                            }
                                            else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && Pressure.HorizontalPosition.Left == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1))
                                            {
                                                arrayTableHeaderForComparision[idx].Item1 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(1, false);
                                            }
                                        }

                                        // The Left slot gets the loaded record's statistics for
                                        // marker A.
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = await GetStatisticFramesForReferenceMarker(this, arrCompareModels[idx].SelectedA, bIsTaraSelectedInReferenceRecord);

                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = null;

                                        // A cloned marker item goes to the renderer; the other
                                        // slot stays null so only one side is drawn.
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = arrCompareModels[idx].SelectedA.TypedClone();
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = null;

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        if (null != GetVisualizationImagesWithReferenceMarker)
                                        {
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // Copies of the statistics and the image are stored in the
                                        // first tuple item.
                                        arrayCompareFrameStatistics[idx].Item1 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left]);
                                        arrayCompareImageSrcs[idx].Item1 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Left].Clone();
                                    }
                                    else if (ReferenceMarkerType.Right == arrCompareModels[idx].SelectedA.ReferenceMarkerType)
                                    {
                                        if (null != CurrentRecordData && null != CurrentRecordData.DeviceSetInfo)
                                        {
                                            // For a Right marker, the sensor whose position is
                                            // Right is searched for in the same order, index 0
                                            // before index 1.
                                            if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && Pressure.HorizontalPosition.Right == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0))
                                            {
                                                arrayTableHeaderForComparision[idx].Item1 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(0, false);
                                            }
                                            else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && Pressure.HorizontalPosition.Right == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1))
                                            {
                                                arrayTableHeaderForComparision[idx].Item1 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(1, false);
                                            }
                                        }

                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = null;
                                        // The Right slot gets marker A's statistics.
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = await GetStatisticFramesForReferenceMarker(this, arrCompareModels[idx].SelectedA, bIsTaraSelectedInReferenceRecord);

                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = null;
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = arrCompareModels[idx].SelectedA.TypedClone();

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        if (null != GetVisualizationImagesWithReferenceMarker)
                                        {
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // The Right slot's copies go into the first tuple item.
                                        arrayCompareFrameStatistics[idx].Item1 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right]);
                                        arrayCompareImageSrcs[idx].Item1 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Right].Clone();
                                    }
                                }
                            }

                            // The second pass repeats the same steps for SelectedB and fills the
                            // second tuple item.
                            if (null != GetStatisticFramesForReferenceMarker && null != GetVisualizationImages)
                            {
                                // This flag again holds the loaded record's tara state.
                                bool bIsTaraSelectedInReferenceRecord = IsTaraSelected;

                                for (int idx = 0; idx < numOfComparePairs; ++idx)
                                {
                                    FrameStatistic[] arrayOfRefMarkerLeftRight = new FrameStatistic[2];
                                    ReferenceMarkerItem[] arrayOfRefMarkerItemsLeftRightTmp = new ReferenceMarkerItem[] { null, null };
                                    if (ReferenceMarkerType.Left == arrCompareModels[idx].SelectedB.ReferenceMarkerType)
                                    {
                                        if (null != CurrentRecordData && null != CurrentRecordData.DeviceSetInfo)
                                        {
                                            // SelectedB's header also uses the first sensor whose
                                            // position matches the marker's side.
                                            if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && Pressure.HorizontalPosition.Left == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0))
                                            {
                                                arrayTableHeaderForComparision[idx].Item2 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(0, false);
                                            }
                                            else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && Pressure.HorizontalPosition.Left == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1))
                                            {
                                                arrayTableHeaderForComparision[idx].Item2 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("LeftText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(1, false);
                                            }
                                        }

                                        // Marker B's statistics for a Left marker come from the
                                        // loaded record.
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = await GetStatisticFramesForReferenceMarker(this, arrCompareModels[idx].SelectedB, bIsTaraSelectedInReferenceRecord);

                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = null;

                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = arrCompareModels[idx].SelectedB.TypedClone();
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = null;

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        if (null != GetVisualizationImagesWithReferenceMarker)
                                        {
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // The copies go into the second tuple item.
                                        arrayCompareFrameStatistics[idx].Item2 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left]);
                                        arrayCompareImageSrcs[idx].Item2 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Left].Clone();
                                    }
                                    else if (ReferenceMarkerType.Right == arrCompareModels[idx].SelectedB.ReferenceMarkerType)
                                    {
                                        if (null != CurrentRecordData && null != CurrentRecordData.DeviceSetInfo)
                                        {
                                            // For a Right SelectedB, index 0 is again tried before
                                            // index 1.
                                            if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(0) && Pressure.HorizontalPosition.Right == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(0))
                                            {
                                                arrayTableHeaderForComparision[idx].Item2 = GetSensorTypeText(0, false) + " " + GetSensorSizeText(0, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(0, false);
                                            }
                                            else if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(1) && Pressure.HorizontalPosition.Right == CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(1))
                                            {
                                                arrayTableHeaderForComparision[idx].Item2 = GetSensorTypeText(1, false) + " " + GetSensorSizeText(1, false) + " " + GetPluginStringResource("RightText").Substring(0, 1) + Environment.NewLine + GetSensorSerialNumberText(1, false);
                                            }
                                        }

                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Left] = null;
                                        // The Right slot gets marker B's statistics.
                                        arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right] = await GetStatisticFramesForReferenceMarker(this, arrCompareModels[idx].SelectedB, bIsTaraSelectedInReferenceRecord);

                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Left] = null;
                                        arrayOfRefMarkerItemsLeftRightTmp[(int)Pressure.HorizontalPosition.Right] = arrCompareModels[idx].SelectedB.TypedClone();

                                        BitmapSource[] arrayOfRefVisImageSrcs = null;
                                        if (null != GetVisualizationImagesWithReferenceMarker)
                                        {
                                            arrayOfRefVisImageSrcs = await GetVisualizationImagesWithReferenceMarker(this, GetValuesFromFrameStatistics(ref arrayOfRefMarkerLeftRight), arrayOfRefMarkerItemsLeftRightTmp);
                                        }

                                        // The Right slot's copies go into the second tuple item.
                                        arrayCompareFrameStatistics[idx].Item2 = new FrameStatistic(arrayOfRefMarkerLeftRight[(int)Pressure.HorizontalPosition.Right]);
                                        arrayCompareImageSrcs[idx].Item2 = arrayOfRefVisImageSrcs[(int)Pressure.HorizontalPosition.Right].Clone();
                                    }
                                }
                            }
                            // set js variable count for number of comparison pairs
                            SetDynJsVariable("NumOfComparePairs", numOfComparePairs);

                            // Assembles and builds one page per pair, exactly as in the comparison
                            // branch.
                            for (int idx = 0; idx < numOfComparePairs; ++idx)
                            {
                                ReferenceMarkerItem[] arrayOfRefMarkerItems = new ReferenceMarkerItem[] { null, null };
                                FrameStatistic[] arrayOfRefMarkerStatisticFrame = new FrameStatistic[2];
                                BitmapSource[] arrayOfRefMarkerImageSrcs = new BitmapSource[] { null, null };

                                arrayOfRefMarkerItems[(int)Pressure.HorizontalPosition.Left] = arrCompareModels[idx].SelectedA;
                                arrayOfRefMarkerItems[(int)Pressure.HorizontalPosition.Right] = arrCompareModels[idx].SelectedB;

                                arrayOfRefMarkerStatisticFrame[(int)Pressure.HorizontalPosition.Left] = arrayCompareFrameStatistics[idx].Item1;
                                arrayOfRefMarkerStatisticFrame[(int)Pressure.HorizontalPosition.Right] = arrayCompareFrameStatistics[idx].Item2;

                                arrayOfRefMarkerImageSrcs[(int)Pressure.HorizontalPosition.Left] = arrayCompareImageSrcs[idx].Item1;
                                arrayOfRefMarkerImageSrcs[(int)Pressure.HorizontalPosition.Right] = arrayCompareImageSrcs[idx].Item2;

                                // The shared header fields are set per pair before each page call,
                                // so each call reads the headers of its own pair.
                                TableHeaderLeftForComparision = arrayTableHeaderForComparision[idx].Item1;
                                TableHeaderRightForComparision = arrayTableHeaderForComparision[idx].Item2;

                                // Page ids follow the same ComparisionRefMarker#<index> scheme as
                                // in the comparison branch.
                                CreateReferenceMarkerComparisionPage("ComparisionRefMarker#" + idx.ToString(), GetPluginStringResource("PDFReportHeadlineText_ComparisionRefMarker"), ref arrayOfRefMarkerItems, ref arrayOfRefMarkerStatisticFrame, ref arrayOfRefMarkerImageSrcs);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged with a fixed message before the method reports failure.
                await Logger.LogExceptionAsync("SetHtmlContent() failed!", exc);
                // Returning false tells the caller the page may be only partly filled.
                return false;
            }
            finally
            {
                // Hides the wait screen with a false argument on every path; on success this runs
                // before the true result below is returned.
                PluginHideWaitScreen?.Invoke(this, false);
            }

            // Reached only when no step threw; pages switched off or skipped for missing data
            // still count as success.
            return true;
        }
    }
}

/*
 * Fills the pages of a report that is built as an HTML document in a web view and later turned
 * into a PDF. The small helpers at the top call named script functions in that document to set
 * options, attributes and inner HTML. Each Create method collects values into a string dictionary
 * keyed by placeholder names and passes it with a page id to SetPageInfos. The values come from
 * the patient master data, the record data, frame statistics and visualization images, and images
 * are embedded as Base64 PNG text with their pixel width and height. Sensor slots without data
 * still get "-" values and an empty image, so the page receives the same key set for every slot.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Helpers.Extensions;
using VisuPressPlugins;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using System;
using System.Reflection;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using System.Threading.Tasks;
using MeasuringComponents.Pressure.MatrixSensor;
using MeasuringComponents;
using Helpers;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using MasterDataComponents;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Color = System.Windows.Media.Color;
using System.Windows.Media.Media3D;

namespace VPP_PdfReport
{

    public partial class PdfOptionsScreen : UserControl,
        INotifyPropertyChanged,
        IVisuPressPlugin,
        IGeneralStatisticData2Plugin,
        IDataVisualizationPlugin,
        IMasterDataOperationPlugin,
        IRecordDataOperationPlugin,
        IRecordDataComparisionPlugin
    {
        /// <summary>
        /// Calls the script function whose name is "Set" plus optionName, passing the flag as
        /// bool.ToString() text, so SetPDFOption("Header", true) invokes SetHeader("True"). It
        /// returns true whatever the script does, so a caller cannot tell whether the option was
        /// applied.
        /// </summary>
        private bool SetPDFOption(string optionName, bool optionValue)
        {
            this.ReportWebView.InvokeScript("Set" + optionName, optionValue.ToString());
            return true;
        }
        private bool SetNodeAttributeById(string elemId, string attribName, string newAttribValue)
        {
            // The script's return value is cast to string and parsed with Convert.ToBoolean, which
            // accepts "true" or "false" in any letter case. A null result gives false, and any
            // other text throws FormatException.
            return Convert.ToBoolean((string)this.ReportWebView.InvokeScript("SetNodeAttributeById", elemId, attribName, newAttribValue));
        }
        private string GetNodeAttributeById(string elemId, string attribName)
        {
            // Returns whatever the script returns, cast to string, so a non-string result from the
            // page throws InvalidCastException instead of being converted.
            return (string)this.ReportWebView.InvokeScript("GetNodeAttributeById", elemId, attribName);
        }
        private bool SetInnerHtmlById(string elemId, string newValue)
        {
            return Convert.ToBoolean((string)this.ReportWebView.InvokeScript("SetInnerHtmlById", elemId, newValue));
        }
        private string GetInnerHtmlById(string elemId, string newValue)
        {
            // Only elemId is passed to the script, and its result is cast to string in the same
            // way as GetNodeAttributeById.
            return (string)this.ReportWebView.InvokeScript("GetInnerHtmlById", elemId);
        }
        /// <summary>
        /// Builds page 1, which holds the personal details, record description and date, optional
        /// patient image and optional remarks. It returns false only when the patient image cannot
        /// be converted; otherwise it returns what SetPageInfos reports.
        /// </summary>
        private async Task<bool> CreatePatientDetailsPage()
        {
            string bitmapSource = "";

            // These sizes are sent when the patient has no image of their own, so a gender default
            // image is declared as 100 by 100 pixels.
            int user_img_width = 100;
            int user_img_height = 100;
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();

            int PersonalInfosStartIndex = 1;
            {
                // Person details
                string countryNameForReport = this.CurrentMasterData.Country;
                // A free-text country takes priority. When it is empty, the name is looked up by
                // CountryIndex in the plugin's "CountryList" resource, and that name is used only
                // in the Address entry below.
                if (countryNameForReport.Length == 0)
                {
                    countryNameForReport = GetPluginStringRessourceListValue(this.CurrentMasterData.CountryIndex, "CountryList");
                }

                dictPageInfos.Add("PersonalInfosStartIndex", PersonalInfosStartIndex.ToString());

                int piInfoItemCount = 0;
                // Each checked option adds two keys, "label_<OptionId>" holding the label and
                // "<OptionId>" holding the value, in the order of the settings list.
                // Dictionary.Add throws on a duplicate key, so OptionIds must be unique. An
                // OptionId not matched below still gets its label and the value "-".
                foreach (OptionItem opItem in PDFSettings.PersonalInfosOptionsForReport)
                {
                    // only handle the marked person infos that are to show in the pdf report
                    if (!opItem.OptionState) continue;

                    string valueOfOption = "-";

                    // The image does not count as a personal info item. It is added after this
                    // loop as patient_image and its size keys, and only if
                    // PersonalDataImageIsChecked.
                    if (opItem.OptionId == "PatientImage")
                    {
                        // this is separately handled for the image data
                        continue;
                    }
                    else if (opItem.OptionId == "FormOfAddress")
                    {
                        valueOfOption = GetPluginStringRessourceListValue(this.CurrentMasterData.FormOfAddress, "FormOfAddressList");
                    }
                    else if (opItem.OptionId == "PersonTitle")
                    {
                        valueOfOption = GetPluginStringRessourceListValue(this.CurrentMasterData.Title, "TitleList");
                    }
                    else if (opItem.OptionId == "Name")
                    {
                        // Written as "FamilyName, GivenName", the same form used for the
                        // PatientName key below.
                        valueOfOption = this.CurrentMasterData.FamilyName + ", " + this.CurrentMasterData.GivenName;
                    }
                    else if (opItem.OptionId == "DateOfBirth")
                    {
                        // An empty birthday keeps the value "-" instead of printing a placeholder
                        // date.
                        if (!DateTimeExt.IsEmptyDate(this.CurrentMasterData.Birthday))
                        {
                            valueOfOption = this.CurrentMasterData.Birthday.ToString("dd.MM.yyyy");
                        }
                    }
                    else if (opItem.OptionId == "Gender")
                    {
                        valueOfOption = GetPluginStringRessourceListValue(this.CurrentMasterData.Gender, "GenderList");
                    }

                    else if (opItem.OptionId == "Address")
                    {
                        // Produces three lines: street and house number, then postal code and
                        // city, then the country name chosen above.
                        valueOfOption = this.CurrentMasterData.Street + " " + this.CurrentMasterData.HouseNumber + Environment.NewLine +
                                        this.CurrentMasterData.PostalCode + " " + this.CurrentMasterData.City + Environment.NewLine +
                                        countryNameForReport;

                    }
                    else if (opItem.OptionId == "TelephoneNumber")
                    {
                        valueOfOption = this.CurrentMasterData.TelephoneNumber;
                    }
                    else if (opItem.OptionId == "MobileNumber")
                    {
                        valueOfOption = this.CurrentMasterData.MobileNumber;
                    }
                    else if (opItem.OptionId == "EmailAddress")
                    {
                        valueOfOption = this.CurrentMasterData.EmailAddress;
                    }
                    else if (opItem.OptionId == "BodyHeight")
                    {
                        // The unit is appended to the text form, so the page shows for example
                        // "180 cm". An empty BodyHeightText would still show " cm".
                        valueOfOption = this.CurrentMasterData.BodyHeightText + " cm";
                    }
                    else if (opItem.OptionId == "BodyWeight")
                    {
                        valueOfOption = this.CurrentMasterData.BodyWeightText + " kg";
                    }

                    else if (opItem.OptionId == "ShoeSize")
                    {
                        valueOfOption = this.CurrentMasterData.ShoeSize;
                    }
                    else if (opItem.OptionId == "Insoles")
                    {
                        valueOfOption = this.CurrentMasterData.Insoles;
                    }
                    else if (opItem.OptionId == "HealthInsurance")
                    {
                        valueOfOption = this.CurrentMasterData.HealthInsurance;
                    }
                    else if (opItem.OptionId == "HealthInsuranceId")
                    {
                        valueOfOption = this.CurrentMasterData.HealthInsuranceId;
                    }
                    else if (opItem.OptionId == "InsuredClassification")
                    {
                        valueOfOption = this.CurrentMasterData.InsuredClassificationString;
                    }
                    else if (opItem.OptionId == "ExtendedInsuredClassification")
                    {
                        valueOfOption = this.CurrentMasterData.ExtendedInsuredClassification;
                    }
                    else if (opItem.OptionId == "ExtendedInsuranceCardId")
                    {
                        valueOfOption = this.CurrentMasterData.ExtendedInsuranceCardId;
                    }
                    else if (opItem.OptionId == "DateOfExpiryInsuranceCard")
                    {
                        // Handled like DateOfBirth: an empty date leaves "-", otherwise the day,
                        // month and four-digit year are joined by dots.
                        if (!DateTimeExt.IsEmptyDate(this.CurrentMasterData.DateOfExpireInsuranceCard))
                        {
                            valueOfOption = this.CurrentMasterData.DateOfExpireInsuranceCard.ToString("dd.MM.yyyy");
                        }
                    }
                    else if (opItem.OptionId == "RecordId")
                    {
                        valueOfOption = this.CurrentRecordData.RecordId;
                    }


                    dictPageInfos.Add("label_" + opItem.OptionId, opItem.OptionLabel);
                    dictPageInfos.Add(opItem.OptionId, valueOfOption);

                    piInfoItemCount++;
                }
                // Tells the page script how many label and value pairs were added, so it can lay
                // out that many rows from PersonalInfosStartIndex onward.
                dictPageInfos.Add("PersonalInfosCount", piInfoItemCount.ToString());
            }

            dictPageInfos.Add("headline", GetPluginStringResource("PDFReportHeadlineText_PersonalInfo"));

            // Reads OriginalTimeStamp.Value, so a record without an original timestamp throws here
            // before any page data is set.
            string recordInfoData = this.CurrentRecordData.OriginalTimeStamp.Value.ToString(new CultureInfo("de-DE")).Replace(":", "").Replace(".", "").Replace(" ", "_");
            dictPageInfos.Add("PatientName", CurrentMasterData.FamilyName + ", " + CurrentMasterData.GivenName);
            dictPageInfos.Add("recordid", this.CurrentRecordData.RecordId);
            string recDescr = this.CurrentRecordData.RecordDescription;
            dictPageInfos.Add("recorddescr", recDescr);
           
            var recDateTimStamp = this.CurrentRecordData.OriginalTimeStamp.AsLocalTime().AsTimestampString();
            dictPageInfos.Add("recorddate", recDateTimStamp);

            // Outside comparison mode, or when no reference data is present, these hold the
            // current record's own description and date.
            string comparedRecordDescr = this.CurrentRecordData.RecordDescription;
            string comparedRecordDate= this.CurrentRecordData.OriginalTimeStamp.AsLocalTime().AsTimestampString();
            // In comparison mode the reference recording's description and date arrive as a JSON
            // string. It is deserialized into a tuple of a string and a nullable DateTime. A parse
            // failure is logged and the current record's values are kept.
            if (IsComparisionModeRunning && (this.RecordDescriptionAndDateFromReference != null))
            {
                try
                {
                    (string recDescrRef, DateTime? recDateTimeRef) = JsonConvert.DeserializeObject<(string, DateTime?)>(this.RecordDescriptionAndDateFromReference);
                    // The two descriptions are joined only when both exist, giving for example
                    // "Walk A + Walk B". If either is null, only the current description is shown.
                    if ((recDescrRef != null)&&(this.CurrentRecordData.RecordDescription != null))
                    {
                        comparedRecordDescr = recDescrRef+" + "+ this.CurrentRecordData.RecordDescription;
                    }
                    if (recDateTimeRef != null) 
                    {
                        if (this.CurrentRecordData.OriginalTimeStamp != null)
                        {
                            // Joins both timestamps in local time as "reference + current". If
                            // either one is missing, the current record's date alone is kept.
                            comparedRecordDate = recDateTimeRef.AsLocalTime().AsTimestampString() + " + " + this.CurrentRecordData.OriginalTimeStamp.AsLocalTime().AsTimestampString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Converting json string to tuple with RecordDescription and OriginalTimeStamp of reference recording failed!", ex);
                }
            }
            dictPageInfos.Add("recorddescrcomparision", comparedRecordDescr);
            dictPageInfos.Add("recordtimestampcomparision", comparedRecordDate);
            // The image keys are added only when the option is checked, so the page must allow
            // patient_image and its size keys to be absent.
            if (PDFSettings.PersonalDataImageIsChecked)
            {
                try
                {
                    bool customPicturLoaded = false;
                    if (this.CurrentMasterData.PatientImage != null)
                    {
                        // A stored patient image is sent at its own pixel size and encoded as
                        // Base64 PNG. The cast assumes PatientImage is a BitmapSource.
                        user_img_width = ((BitmapSource)this.CurrentMasterData.PatientImage).PixelWidth;
                        user_img_height = ((BitmapSource)this.CurrentMasterData.PatientImage).PixelHeight;

                        bitmapSource = ImageUtil.GetBase64FromImage((BitmapSource)this.CurrentMasterData.PatientImage,
                                                                               ImageUtil.PngEncoderId,
                                                                               1);
                        customPicturLoaded = true;
                    }

                    if (!customPicturLoaded)
                    {
                        string defaultResourceName = "";
                        // Without a stored image, a default picture is picked by gender. A gender
                        // outside these three cases leaves the name empty, so no resource is
                        // loaded and patient_image is sent as an empty string.
                        switch (this.CurrentMasterData.Gender)
                        {
                            case (int)PatientsGender.Male:
                                defaultResourceName = "MaleDefaultImage.png";
                                break;
                            case (int)PatientsGender.Female:
                                defaultResourceName = "FemaleDefaultImage.png";
                                break;
                            case (int)PatientsGender.Other:
                                defaultResourceName = "OtherDefaultImage.png";
                                break;
                        }
                        if (defaultResourceName.Length > 0)
                        {
                            bitmapSource = await ImageUtil.GetBase64SourceFromImageResource(defaultResourceName, this.AssemblyName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Converting patient image to Base64 format failed!", ex);
                    // Returning here skips SetPageInfos, so none of page 1's data is sent to the
                    // document, not even the fields collected above.
                    return false;
                }

                dictPageInfos.Add("patient_image", bitmapSource);
                dictPageInfos.Add("patient_image_width", user_img_width.ToString());
                dictPageInfos.Add("patient_image_height", user_img_height.ToString());
            }
            if (PDFSettings.PersonalDataRemarksIsChecked)
            {
                string remarksText = "-";
                // A record with no remarks shows "-" instead of an empty cell.
                if (this.CurrentMasterData.Remarks != "")
                {
                    remarksText = this.CurrentMasterData.Remarks;
                }
                dictPageInfos.Add("label_remarkstext", GetPluginStringResource("PdfReport_Label_RemarksText"));
                dictPageInfos.Add("remarkstext", remarksText);
            }

            return SetPageInfos(1, dictPageInfos);
        }
        /// <summary>
        /// Builds one analysis page with a column per sensor, holding statistics from
        /// SetAnalysePageValues and a visualization image. pageId selects the target page, and both
        /// arrays are indexed by sensor position.
        /// </summary>
        private bool CreateAnalysePage(int pageId, string headlineText, ref FrameStatistic[] frameStatistics, ref BitmapSource[] visImageSrcs)
        {
            int sensorCount = this.SensorCount;

            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();

            dictPageInfos.Add("headline", headlineText);

            // Adds the column labels that the analysis page template expects, before any
            // per-sensor keys are added.
            SetAnalysePageDefaultLabels(ref dictPageInfos);

            double[][] frameSource = ArrayHelper.CreateAndInitArray<double[]>(this.SensorCount, null);
            if (frameStatistics != null)
            {
                // Copies each sensor's values into frameSource, stopping at whichever is shorter,
                // the sensor count or the statistics array.
                for (int frameIdx = 0; frameIdx < sensorCount && frameIdx < frameStatistics.Length; frameIdx++)
                {
                    if (frameStatistics[frameIdx] != null)
                    {
                        // if any value is NAN, then no calculation will be possible and has to be catched in the called methods
                        frameSource[frameIdx] = new double[frameStatistics[frameIdx].SensorValues.Length];
                        frameStatistics[frameIdx].SensorValues.CopyTo(frameSource[frameIdx], 0);
                    }
                }
            }

            for (int sensorIdx = 0; sensorIdx < sensorCount; sensorIdx++)
            {
                string imgWidthString = "0";
                string imgHeightString = "0";
                string imgSrcString = "";

                bool noGraphDefined = false;
                // A sensor has no graph when the statistics array is missing, too short, or holds
                // null at that index. For example, with SensorCount 2 and one statistic, sensor 1
                // takes this path.
                if ((frameStatistics == null) || (sensorIdx >= frameStatistics.Length))
                {
                    noGraphDefined = true;
                }
                else
                {
                    if (frameStatistics[sensorIdx] == null)
                    {
                        noGraphDefined = true;
                    }
                }

                // Sends the same keys as a filled column but with "-" values and a 0 by 0 empty
                // image. This keeps the key set the same for every sensor slot.
                if (noGraphDefined)
                {
                    dictPageInfos.Add("img_" + sensorIdx.ToString(), imgSrcString);
                    dictPageInfos.Add("img_" + sensorIdx.ToString() + "_width", imgWidthString);
                    dictPageInfos.Add("img_" + sensorIdx.ToString() + "_height", imgHeightString);

                    dictPageInfos.Add("min_" + sensorIdx.ToString(), "-");
                    dictPageInfos.Add("max_" + sensorIdx.ToString(), "-");
                    dictPageInfos.Add("avg_" + sensorIdx.ToString(), "-");
                    dictPageInfos.Add("avgarea_" + sensorIdx.ToString(), "-");
                }
                else
                {
                    // If a statistic exists but its image is null, the statistics are still
                    // written and the image is sent as an empty string with width and height "0".
                    if ((visImageSrcs != null) && (visImageSrcs[sensorIdx] != null))
                    {
                        imgWidthString = visImageSrcs[sensorIdx].PixelWidth.ToString();
                        imgHeightString = visImageSrcs[sensorIdx].PixelHeight.ToString();

                        // for imaging reason, the png can have a transparent background, bu displaying it will show black as background in some cases
                        // therefore the aplha color in the image must be converted to white and then generated
                        imgSrcString = ImageUtil.GetBase64FromImage(ImageUtil.AlphaToColor(visImageSrcs[sensorIdx], System.Windows.Media.Colors.White),
                                                                                       ImageUtil.PngEncoderId,
                                                                                       1);
                    }

                    SetAnalysePageValues(ref dictPageInfos, sensorIdx, frameStatistics[sensorIdx], this.PressureUnitsText[sensorIdx]);

                    // The image keys are added only when the Base64 encoding returned a string.
                    if (imgSrcString != null)
                    {
                        dictPageInfos.Add("img_" + sensorIdx.ToString(), imgSrcString);
                        dictPageInfos.Add("img_" + sensorIdx.ToString() + "_width", imgWidthString);
                        dictPageInfos.Add("img_" + sensorIdx.ToString() + "_height", imgHeightString);
                    }
                }
            }

            return SetPageInfos(pageId, dictPageInfos);
        }

        /// <summary>
        /// Builds a comparison page for the left or right side. The page id's prefix,
        /// "ComparisionLeft" or "ComparisionRight", chooses both the labels and which pressure unit
        /// index is used. frameStatistics[0] and [1] are compared against each other.
        /// </summary>
        private bool CreateComparisionPage(string pageId, string headlineText, ref FrameStatistic[] frameStatistics, ref BitmapSource[] visImageSrcs)
        {

            int sensorCount = this.SensorCount;
            // A single-insole setup is shown with two columns here regardless of SensorCount. The
            // two columns are filled from frameStatistics[0] and [1].
            if (VisuPressSensorTypes != null && (VisuPressSensorTypes.Length != 0) && (VisuPressSensorTypes[0] == VisuPressSensorType.SingleInsole))
            {
                sensorCount = 2;
            }


            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();

            dictPageInfos.Add("headline", headlineText);
            // Only the label set for the named side is enabled. A page id with neither prefix gets
            // no default labels and no comparison values.
            if (pageId.StartsWith("ComparisionLeft"))
            {
                SetAnalysePageDefaultLabels(ref dictPageInfos, true, false);
            }
            else if (pageId.StartsWith("ComparisionRight"))
            {
                SetAnalysePageDefaultLabels(ref dictPageInfos, false, true);
            }
            double[][] frameSource = ArrayHelper.CreateAndInitArray<double[]>(sensorCount, null);
            if (frameStatistics != null)
            {
                for (int frameIdx = 0; frameIdx < sensorCount; frameIdx++)
                {
                    if (frameStatistics[frameIdx] != null)
                    {
                        // if any value is NAN, then no calculation will be possible and has to be catched in the called methods
                        frameSource[frameIdx] = new double[frameStatistics[frameIdx].SensorValues.Length];
                        frameStatistics[frameIdx].SensorValues.CopyTo(frameSource[frameIdx], 0);
                    }
                }
            }

            for (int sensorIdx = 0; sensorIdx < sensorCount; sensorIdx++)
            {
                string imgWidthString = "0";
                string imgHeightString = "0";
                string imgSrcString     = "";

                // Unlike CreateAnalysePage, this check reads frameStatistics.Length directly, so
                // the array must be present when this method is called.
                if (sensorIdx >= frameStatistics.Length || (frameStatistics[sensorIdx] == null))
                {
 
                    dictPageInfos.Add("img_" + sensorIdx.ToString(), imgSrcString);
                    dictPageInfos.Add("img_" + sensorIdx.ToString() + "_width", imgWidthString);
                    dictPageInfos.Add("img_" + sensorIdx.ToString() + "_height", imgHeightString);

                    dictPageInfos.Add("min_" + sensorIdx.ToString(), "-");
                    dictPageInfos.Add("max_" + sensorIdx.ToString(), "-");
                    dictPageInfos.Add("avg_" + sensorIdx.ToString(), "-");
                    dictPageInfos.Add("avgarea_" + sensorIdx.ToString(), "-");
                }
                else
                {
                    if ((visImageSrcs != null) && (visImageSrcs[sensorIdx] != null))
                    {
                        imgWidthString = visImageSrcs[sensorIdx].PixelWidth.ToString();
                        imgHeightString = visImageSrcs[sensorIdx].PixelHeight.ToString();

                        // for imaging reason, the png can have a transparent background, bu displaying it will show black as background in some cases
                        // therefore the aplha color in the image must be converted to white and then generated
                        imgSrcString = ImageUtil.GetBase64FromImage(ImageUtil.AlphaToColor(visImageSrcs[sensorIdx], System.Windows.Media.Colors.White),
                                                                                       ImageUtil.PngEncoderId,
                                                                                       1);
                    }

                    if (imgSrcString != null)
                    {
                        dictPageInfos.Add("img_" + sensorIdx.ToString(), imgSrcString);
                        dictPageInfos.Add("img_" + sensorIdx.ToString() + "_width", imgWidthString);
                        dictPageInfos.Add("img_" + sensorIdx.ToString() + "_height", imgHeightString);
                    }
                }
            }

            //Compare comparison
            if (pageId.StartsWith("ComparisionLeft"))
            {
                // The comparison values take the pressure unit text at index 0 from both the
                // reference and the current recording. The right page uses index 1 instead.
                SetAnalyseComparisionPageValues(ref dictPageInfos, frameStatistics[0], frameStatistics[1], this.PressureUnitsTextFromReference[0], PressureUnitsText[0]);
            }
            else if (pageId.StartsWith("ComparisionRight"))
            {
                SetAnalyseComparisionPageValues(ref dictPageInfos, frameStatistics[0], frameStatistics[1], this.PressureUnitsTextFromReference[1], PressureUnitsText[1]);

            }

            return SetPageInfos(pageId, dictPageInfos);
        }
        /// <summary>
        /// Builds the centre-of-pressure page, which needs exactly two statistics and both must be
        /// non-null. If either condition fails it returns false without sending anything to the
        /// document.
        /// </summary>
        private bool CreateCOPAnalysePage(int pageId, string headlineText, ref FrameStatistic[] frameStatistics, ref BitmapSource imageCopDiagram)
        {
            if (frameStatistics == null)
            {
                return false;
            }
            else if (frameStatistics.Length != 2)
            {
                return false;
            }
            else if (frameStatistics[0] == null)
            {
                return false;
            }
            else if (frameStatistics[1] == null)
            {
                return false;
            }

            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();

            dictPageInfos.Add("headline", headlineText);

            SetAnalysePageDefaultLabels(ref dictPageInfos);
            // Both sides' statistics go into one call together with their own pressure unit texts
            // at indices 0 and 1.
            SetCopAnalysePageValues(ref dictPageInfos, frameStatistics[0], frameStatistics[1], this.PressureUnitsText[0], this.PressureUnitsText[1]);

            string imgWidthString = "0";
            string imgHeightString = "0";
            string imgSrcString   = "";

            if (imageCopDiagram != null)
            {
                imgWidthString = imageCopDiagram.PixelWidth.ToString();
                imgHeightString = imageCopDiagram.PixelHeight.ToString();

                // for imaging reason, the png can have a transparent background, bu displaying it will show black as background in some cases
                // therefore the aplha color in the image must be converted to white and then generated
                imgSrcString = ImageUtil.GetBase64FromImage(ImageUtil.AlphaToColor(imageCopDiagram, System.Windows.Media.Colors.White),
                                                                                      ImageUtil.PngEncoderId,
                                                                                      1);
            }

            // The diagram keys are always added. Without a diagram they hold an empty string and a
            // size of "0" by "0".
            dictPageInfos.Add("img_cop_diagram", imgSrcString);
            dictPageInfos.Add("img_cop_diagram_width", imgWidthString);
            dictPageInfos.Add("img_cop_diagram_height", imgHeightString);

            return SetPageInfos(pageId, dictPageInfos);
        }
        /// <summary>
        /// Fills the analysis remarks page. The diagnosis keys are added only when diagnosisRemarks
        /// is true, while the analysis remark keys are always added.
        /// </summary>
        private bool CreateAnalyseRemarkPages(bool diagnosisRemarks)
        {
            Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();
            if (diagnosisRemarks)
            {
                string remarkHeadline = GetPluginStringResource("PDFReportHeadlineText_DiagnosisRemarks");
                string remarkText = "";
                // Text counts as absent when the ordered diagnosis text is empty, or when the list
                // holds exactly one remark with empty text. In that case the headline is also sent
                // blank, so the page shows no heading without content.
                if(CurrentRecordData.OrderedDiagnosisRemarkText() == "" || (CurrentRecordData.RemarkList.Count == 1 && CurrentRecordData.RemarkList[0].Text == ""))
                {
                    remarkHeadline = "";
                    remarkText = "";
                }
                else
                {
                    remarkText = CurrentRecordData.OrderedDiagnosisRemarkText();
                }
                dictPageInfos.Add("diagnosisremarks_headline", remarkHeadline);
                dictPageInfos.Add("diagnosisremarks_text", remarkText);
            }

            string analyseRemarkHeadline = GetPluginStringResource("PDFReportHeadlineText_Remarks");
            string analyseRemarkText = "";
            // The emptiness test reads Remarks and the same single-empty-remark case, but the text
            // shown comes from OrderedNoneMarkerText.
            if (CurrentRecordData.Remarks == "" || (CurrentRecordData.RemarkList.Count == 1 && CurrentRecordData.RemarkList[0].Text == ""))
            {
                analyseRemarkHeadline = "";
                analyseRemarkText = "";
            }
            else
            {
                analyseRemarkText = CurrentRecordData.OrderedNoneMarkerText();
            }

            dictPageInfos.Add("analyseremarks_headline", analyseRemarkHeadline);
            dictPageInfos.Add("analyseremarks_text", analyseRemarkText);
            
            return SetPageInfos((int)PDFPageId.PageAnalyseRemarks, dictPageInfos);
        }
        /// <summary>
        /// Creates one page for each live marker that can be mapped to a frame. Each page shows
        /// that frame's statistics and images, with the left sensor in slot 0 and the right in slot
        /// 1. Returns the number of pages made, after telling the page script that count.
        /// </summary>
        private async Task<int> CreateLiveMarkerPages()
        {
            if (null == CurrentRecordData || null == CurrentRecordData.DeviceSetInfo)
            {
                // Returns before SetLMPageCount is called, so in this case the document's live
                // marker page count is not set by this method.
                return 0;
            }

            // Pages are addressed as "LM-Page1", "LM-Page2" and so on. markerCount is incremented
            // just before each SetPageInfos call, which keeps the ids consecutive even when some
            // markers are skipped.
            string LiveMarkerFramesPageId = "LM-Page";
            int markerCount = 0;
            int streamCount = this.SensorCount;

            string liveMarkerRemarksHeadline = GetPluginStringResource("PDFReportHeadlineText_LiveMarker");
            
            // Uses the same "no remarks" test as the analysis remarks page. When it holds, no
            // marker is processed and the count stays 0.
            if (CurrentRecordData.Remarks == "" || (CurrentRecordData.RemarkList.Count == 1 && CurrentRecordData.RemarkList[0].Text == ""))
            {
                liveMarkerRemarksHeadline = "";
            }
            else
            {
                List<RemarkItem> markerList = CurrentRecordData.GetOrderedLiveMarkerItems();
                if (markerList != null)
                {
                    for (int markerIdx = 0; markerIdx < markerList.Count; markerIdx++)
                    {
                        RemarkItem marker = markerList[markerIdx];

                        if (marker != null)
                        {
                            int currentFrameIdx = GetFrameIndexFromMarker(marker);
                            // Markers whose frame index is negative are skipped without using up a
                            // page number.
                            if (currentFrameIdx >= 0)
                            {
                                Dictionary<string, string> dictPageInfos = new Dictionary<string, string>();
                                dictPageInfos.Add("headline", liveMarkerRemarksHeadline);
                                dictPageInfos.Add("marker_text", marker.Text);
                                // Without its own label, a marker is named after its page number.
                                // The second page made, for example, is labelled "LM2".
                                dictPageInfos.Add("marker_label", (marker.Label != null) ? marker.Label : "LM" + (markerCount + 1).ToString());
                                // Shows how long after the recording started the marker was set,
                                // as the difference between the two times in local time.
                                TimeSpan markerTakenTime = marker.CreationDateTime.ToLocalTime() - CurrentRecordData.TimeStamp.ToLocalTime();
                                dictPageInfos.Add("marker_creationdate", markerTakenTime.AsExactTimestampString());
                                string markerLastChangedTime = GetPluginStringResource("PDFReportLastChanged") + ": " + marker.LastChangedDateTimeString;
                                dictPageInfos.Add("marker_lastchangeddate", markerLastChangedTime);

                                SetAnalysePageDefaultLabels(ref dictPageInfos);
                                // Both arrays are indexed by side, not by stream: slot 0 is left
                                // and slot 1 is right. A slot stays null when no sensor on that
                                // side has data.
                                float[][] frameSource = ArrayHelper.CreateAndInitArray<float[]>(this.SensorCount, null);
                                FrameStatistic[] sensorStatistic = ArrayHelper.CreateAndInitArray<FrameStatistic>(this.SensorCount, null);

                                for (int sensorIdx = 0; sensorIdx < streamCount; sensorIdx++)
                                {
                                    if (CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
                                    {
                                        int dataItemIdx = 0;
                                        // Maps each stream to its side. With SensorCount 1, a
                                        // right-side sensor falls into slot 0, because Math.Min(1,
                                        // 0) is 0. With 2 or more sensors it goes to slot 1.
                                        switch (CurrentRecordData.DeviceSetInfo.GetHorizontalPosition(sensorIdx))
                                        {
                                            case FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Left:
                                                dataItemIdx = 0;
                                                break;
                                            case FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Right:
                                                dataItemIdx = Math.Min(1, this.SensorCount - 1);
                                                break;
                                            case FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Undefined:
                                                // This continue applies to the enclosing for loop,
                                                // so a sensor with an undefined side is skipped
                                                // completely.
                                                continue;
                                        }

                                        // With tare selected, the raw frame is cleared of negative
                                        // values and tare thresholds are built from the recorded
                                        // ones. The image then uses the tared values, while the
                                        // statistic is computed from the raw values together with
                                        // the thresholds.
                                        if (IsTaraSelected)
                                        {
                                            float[] noneTaraValues = CurrentRecordData.GetFrame(sensorIdx, CurrentRecordData.GetTimeKeyByFrameIndex(sensorIdx, currentFrameIdx));
                                            noneTaraValues = ArrayHelper.FilterNegativeValues<float>(noneTaraValues);
                                            float[] taraSet = ArrayHelper.FilterNegativeValues<float>(CurrentRecordData.SensorThresholdParameters[sensorIdx].TaraThresholds);
                                            FtdiCommunication.MatrixSensor.Pressure.SensorThresholdParameters taraMatrix = new FtdiCommunication.MatrixSensor.Pressure.SensorThresholdParameters((uint)taraSet.Length);
                                            taraMatrix.SetTaraThresholds(taraSet);
                                            uint sensorSurfaceAreaInMM2 = CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorSurfaceAreaInMM2;
                                            frameSource[dataItemIdx] = taraMatrix.TaraSensorValues(noneTaraValues);
                                            sensorStatistic[dataItemIdx] = new FrameStatistic(noneTaraValues, taraMatrix, sensorSurfaceAreaInMM2) { CalculateWithThresholds = true };
                                        }
                                        else
                                        {
                                            frameSource[dataItemIdx] = CurrentRecordData.GetFrame(sensorIdx, CurrentRecordData.GetTimeKeyByFrameIndex(sensorIdx, currentFrameIdx));
                                            // Without tare, the frame and its precomputed raw
                                            // statistic are taken from the same frame index of
                                            // that stream.
                                            sensorStatistic[dataItemIdx] = CurrentRecordData.SensorStatisticsFramesetsRaw[sensorIdx].ElementAt(currentFrameIdx).Value;
                                        }
                                    }
                                }

                                // The images are rendered from the side-indexed frames, so
                                // visImageSrcs lines up with the slots in sensorStatistic.
                                BitmapSource[] visImageSrcs = await GetVisualizationImages(this, frameSource, false);

                                for (int sensorSideIdx = 0; sensorSideIdx < streamCount; sensorSideIdx++)
                                {
                                    string imgWidthString = "0";
                                    string imgHeightString = "0";
                                    string imgSrcString = "";

                                    // An empty side gets the same placeholder keys as on the
                                    // analysis page, so both columns have complete data.
                                    if ((sensorSideIdx >= sensorStatistic.Length) || (sensorStatistic[sensorSideIdx] == null))
                                    {
                                        dictPageInfos.Add("img_" + sensorSideIdx.ToString(), imgSrcString);
                                        dictPageInfos.Add("img_" + sensorSideIdx.ToString() + "_width", imgWidthString);
                                        dictPageInfos.Add("img_" + sensorSideIdx.ToString() + "_height", imgHeightString);

                                        dictPageInfos.Add("min_" + sensorSideIdx.ToString(), "-");
                                        dictPageInfos.Add("max_" + sensorSideIdx.ToString(), "-");
                                        dictPageInfos.Add("avg_" + sensorSideIdx.ToString(), "-");
                                        dictPageInfos.Add("avgarea_" + sensorSideIdx.ToString(), "-");
                                    }
                                    else
                                    {
                                        if ((visImageSrcs != null) && (visImageSrcs[sensorSideIdx] != null))
                                        {
                                            imgWidthString = visImageSrcs[sensorSideIdx].PixelWidth.ToString();
                                            imgHeightString = visImageSrcs[sensorSideIdx].PixelHeight.ToString();

                                            // for imaging reason, the png can have a transparent background, bu displaying it will show black as background in some cases
                                            // therefore the aplha color in the image must be converted to white and then generated
                                            imgSrcString = ImageUtil.GetBase64FromImage(ImageUtil.AlphaToColor(visImageSrcs[sensorSideIdx], System.Windows.Media.Colors.White),
                                                                                                           ImageUtil.PngEncoderId,
                                                                                                           1);
                                        }

                                        SetAnalysePageValues(ref dictPageInfos, sensorSideIdx, sensorStatistic[sensorSideIdx], this.PressureUnitsText[sensorSideIdx]);

                                        if (imgSrcString != null)
                                        {
                                            dictPageInfos.Add("img_" + sensorSideIdx.ToString(), imgSrcString);
                                            dictPageInfos.Add("img_" + sensorSideIdx.ToString() + "_width", imgWidthString);
                                            dictPageInfos.Add("img_" + sensorSideIdx.ToString() + "_height", imgHeightString);
                                        }
                                    }
                                }

                                markerCount++;
                                // The result of SetPageInfos is not checked, so a page that fails
                                // to fill is still counted.
                                SetPageInfos(LiveMarkerFramesPageId + markerCount.ToString(), dictPageInfos);
                            }
                        }
                    }
                }
            }

            // Tells the document script how many marker pages were filled. This call is made even
            // when the count is 0.
            this.ReportWebView.InvokeScript("SetLMPageCount", markerCount);

            return markerCount;
        }
    }
}

namespace VPP_PdfReport.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class PDFOptionsScreen {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PDFOptionsScreen() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VPP_PdfReport.VisuPressResX.OSV_Build.PDFOptionsScreen", typeof(PDFOptionsScreen).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AccountIdROToolTip_Content {
            get {
                return ResourceManager.GetString("AccountIdROToolTip_Content", resourceCulture);
            }
        }

        public static string ActualFrameCheckBox_Content {
            get {
                return ResourceManager.GetString("ActualFrameCheckBox_Content", resourceCulture);
            }
        }

        public static string ActualFrameCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("ActualFrameCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string AddPdfHeaderItemToolTip_Content {
            get {
                return ResourceManager.GetString("AddPdfHeaderItemToolTip_Content", resourceCulture);
            }
        }

        public static string Address_PreviewValue {
            get {
                return ResourceManager.GetString("Address_PreviewValue", resourceCulture);
            }
        }

        public static string Address_Text {
            get {
                return ResourceManager.GetString("Address_Text", resourceCulture);
            }
        }
        public static string AllCheckBox_Content {
            get {
                return ResourceManager.GetString("AllCheckBox_Content", resourceCulture);
            }
        }

        public static string AllCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("AllCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string AnalyseMarkerCheckBox_Content {
            get {
                return ResourceManager.GetString("AnalyseMarkerCheckBox_Content", resourceCulture);
            }
        }

        public static string AnalyseMarkerCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("AnalyseMarkerCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string AnalyseMarkerText {
            get {
                return ResourceManager.GetString("AnalyseMarkerText", resourceCulture);
            }
        }

        public static string AnalyseRemarks_Content {
            get {
                return ResourceManager.GetString("AnalyseRemarks_Content", resourceCulture);
            }
        }

        public static string AnalyseRemarks_Tooltip {
            get {
                return ResourceManager.GetString("AnalyseRemarks_Tooltip", resourceCulture);
            }
        }

        public static string AnalyseResultsLabel_Text {
            get {
                return ResourceManager.GetString("AnalyseResultsLabel_Text", resourceCulture);
            }
        }
        
        public static string AvgFrameCheckBox_Content {
            get {
                return ResourceManager.GetString("AvgFrameCheckBox_Content", resourceCulture);
            }
        }

        public static string AvgFrameCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("AvgFrameCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string BackFromPersonalInfosButton_Content {
            get {
                return ResourceManager.GetString("BackFromPersonalInfosButton_Content", resourceCulture);
            }
        }

        public static string BackFromPersonalInfosButton_Tooltip {
            get {
                return ResourceManager.GetString("BackFromPersonalInfosButton_Tooltip", resourceCulture);
            }
        }

        public static string BodyHeight_PreviewValue {
            get {
                return ResourceManager.GetString("BodyHeight_PreviewValue", resourceCulture);
            }
        }

        public static string BodyHeight_Text {
            get {
                return ResourceManager.GetString("BodyHeight_Text", resourceCulture);
            }
        }

        public static string BodyWeight_PreviewValue {
            get {
                return ResourceManager.GetString("BodyWeight_PreviewValue", resourceCulture);
            }
        }

        public static string BodyWeight_Text {
            get {
                return ResourceManager.GetString("BodyWeight_Text", resourceCulture);
            }
        }

        public static string ButterflyCheckBox_Content {
            get {
                return ResourceManager.GetString("ButterflyCheckBox_Content", resourceCulture);
            }
        }

        public static string ButterflyCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("ButterflyCheckBox_Tooltip", resourceCulture);
            }
        }
        
        public static string CancelButton_Content {
            get {
                return ResourceManager.GetString("CancelButton_Content", resourceCulture);
            }
        }

        public static string CancelButton_Tooltip {
            get {
                return ResourceManager.GetString("CancelButton_Tooltip", resourceCulture);
            }
        }

        public static string CareInsurance_PreviewValue {
            get {
                return ResourceManager.GetString("CareInsurance_PreviewValue", resourceCulture);
            }
        }

        public static string CareInsurance_Text {
            get {
                return ResourceManager.GetString("CareInsurance_Text", resourceCulture);
            }
        }

        public static string CareInsuranceCheckBox_Content {
            get {
                return ResourceManager.GetString("CareInsuranceCheckBox_Content", resourceCulture);
            }
        }
        public static string CareInsuranceId_PreviewValue {
            get {
                return ResourceManager.GetString("CareInsuranceId_PreviewValue", resourceCulture);
            }
        }

        public static string CareInsuranceId_Text {
            get {
                return ResourceManager.GetString("CareInsuranceId_Text", resourceCulture);
            }
        }

        public static string CareLevel_PreviewValue {
            get {
                return ResourceManager.GetString("CareLevel_PreviewValue", resourceCulture);
            }
        }

        public static string CareLevel_Text {
            get {
                return ResourceManager.GetString("CareLevel_Text", resourceCulture);
            }
        }

        public static string ChoicePersonalInfosButton_Content {
            get {
                return ResourceManager.GetString("ChoicePersonalInfosButton_Content", resourceCulture);
            }
        }

        public static string ChoicePersonalInfosButton_Tooltip {
            get {
                return ResourceManager.GetString("ChoicePersonalInfosButton_Tooltip", resourceCulture);
            }
        }

        public static string ChooseAsLeftHeaderElementButtonLabel {
            get {
                return ResourceManager.GetString("ChooseAsLeftHeaderElementButtonLabel", resourceCulture);
            }
        }

        public static string ChooseAsLeftHeaderElementButtonTooltip {
            get {
                return ResourceManager.GetString("ChooseAsLeftHeaderElementButtonTooltip", resourceCulture);
            }
        }

        public static string ChooseAsRightHeaderElementButtonLabel {
            get {
                return ResourceManager.GetString("ChooseAsRightHeaderElementButtonLabel", resourceCulture);
            }
        }

        public static string ChooseAsRightHeaderElementButtonTooltip {
            get {
                return ResourceManager.GetString("ChooseAsRightHeaderElementButtonTooltip", resourceCulture);
            }
        }

        public static string CompareAvgFrameCheckBox_Content {
            get {
                return ResourceManager.GetString("CompareAvgFrameCheckBox_Content", resourceCulture);
            }
        }

        public static string CompareAvgFrameCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("CompareAvgFrameCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string CompareLeftFootCheckbox_Content {
            get {
                return ResourceManager.GetString("CompareLeftFootCheckbox_Content", resourceCulture);
            }
        }

        public static string CompareLeftFootCheckbox_Tooltip {
            get {
                return ResourceManager.GetString("CompareLeftFootCheckbox_Tooltip", resourceCulture);
            }
        }

        public static string CompareMaxFrameCheckBox_Content {
            get {
                return ResourceManager.GetString("CompareMaxFrameCheckBox_Content", resourceCulture);
            }
        }

        public static string CompareMaxFrameCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("CompareMaxFrameCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string CompareReferenceMarkerCheckBox_Content {
            get {
                return ResourceManager.GetString("CompareReferenceMarkerCheckBox_Content", resourceCulture);
            }
        }

        public static string CompareReferenceMarkerCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("CompareReferenceMarkerCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string CompareReferenceMarkerTextCheckBox_Content {
            get {
                return ResourceManager.GetString("CompareReferenceMarkerTextCheckBox_Content", resourceCulture);
            }
        }

        public static string CompareReferenceMarkerTextCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("CompareReferenceMarkerTextCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string CompareRightFootCheckbox_Content {
            get {
                return ResourceManager.GetString("CompareRightFootCheckbox_Content", resourceCulture);
            }
        }

        public static string CompareRightFootCheckbox_Tooltip {
            get {
                return ResourceManager.GetString("CompareRightFootCheckbox_Tooltip", resourceCulture);
            }
        }

        public static string ComparisionOptionsLabel {
            get {
                return ResourceManager.GetString("ComparisionOptionsLabel", resourceCulture);
            }
        }

        public static string ComparisionOptionsTooltip {
            get {
                return ResourceManager.GetString("ComparisionOptionsTooltip", resourceCulture);
            }
        }

        public static string ComparisionResultsLabel_Text {
            get {
                return ResourceManager.GetString("ComparisionResultsLabel_Text", resourceCulture);
            }
        }

        public static string CountryLabel_Text {
            get {
                return ResourceManager.GetString("CountryLabel_Text", resourceCulture);
            }
        }

        public static string CountryList {
            get {
                return ResourceManager.GetString("CountryList", resourceCulture);
            }
        }

        public static string CountryToolTip_Content {
            get {
                return ResourceManager.GetString("CountryToolTip_Content", resourceCulture);
            }
        }
        
        public static string CreateReportButton_Content {
            get {
                return ResourceManager.GetString("CreateReportButton_Content", resourceCulture);
            }
        }

        public static string CreateReportButton_Tooltip {
            get {
                return ResourceManager.GetString("CreateReportButton_Tooltip", resourceCulture);
            }
        }

        public static string DateOfBirth_PreviewValue {
            get {
                return ResourceManager.GetString("DateOfBirth_PreviewValue", resourceCulture);
            }
        }

        public static string DateOfBirth_Text {
            get {
                return ResourceManager.GetString("DateOfBirth_Text", resourceCulture);
            }
        }

        public static string DateOfBirthLabel_Text {
            get {
                return ResourceManager.GetString("DateOfBirthLabel_Text", resourceCulture);
            }
        }

        public static string DateOfBirthROLabel_Text {
            get {
                return ResourceManager.GetString("DateOfBirthROLabel_Text", resourceCulture);
            }
        }

        public static string DateOfBirthROToolTip_Content {
            get {
                return ResourceManager.GetString("DateOfBirthROToolTip_Content", resourceCulture);
            }
        }

        public static string DateOfExpiryInsuranceCard_PreviewValue {
            get {
                return ResourceManager.GetString("DateOfExpiryInsuranceCard_PreviewValue", resourceCulture);
            }
        }

        public static string DateOfExpiryInsuranceCard_Text {
            get {
                return ResourceManager.GetString("DateOfExpiryInsuranceCard_Text", resourceCulture);
            }
        }

        public static string DateOfExpiryInsuranceCardLabel_Text {
            get {
                return ResourceManager.GetString("DateOfExpiryInsuranceCardLabel_Text", resourceCulture);
            }
        }

        public static string DayOfBirthToolTip_Content {
            get {
                return ResourceManager.GetString("DayOfBirthToolTip_Content", resourceCulture);
            }
        }

        public static string DayOfExpiryInsuranceCardToolTip_Content {
            get {
                return ResourceManager.GetString("DayOfExpiryInsuranceCardToolTip_Content", resourceCulture);
            }
        }

        public static string DiabetisAnalysisCheckBox_Content {
            get {
                return ResourceManager.GetString("DiabetisAnalysisCheckBox_Content", resourceCulture);
            }
        }

        public static string DiabetisAnalysisCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("DiabetisAnalysisCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string DiagnosisRemarks_Content {
            get {
                return ResourceManager.GetString("DiagnosisRemarks_Content", resourceCulture);
            }
        }

        public static string DiagnosisRemarks_Tooltip {
            get {
                return ResourceManager.GetString("DiagnosisRemarks_Tooltip", resourceCulture);
            }
        }

        public static string DiagnosisRemarkText {
            get {
                return ResourceManager.GetString("DiagnosisRemarkText", resourceCulture);
            }
        }

        public static string DialogDescription_Text {
            get {
                return ResourceManager.GetString("DialogDescription_Text", resourceCulture);
            }
        }

        public static string DialogHeadline_Text {
            get {
                return ResourceManager.GetString("DialogHeadline_Text", resourceCulture);
            }
        }

        public static string DiffFrameCheckBox_Content {
            get {
                return ResourceManager.GetString("DiffFrameCheckBox_Content", resourceCulture);
            }
        }

        public static string DiffFrameCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("DiffFrameCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string EmailAddress_Header {
            get {
                return ResourceManager.GetString("EmailAddress_Header", resourceCulture);
            }
        }

        public static string EmailAddress_PreviewValue {
            get {
                return ResourceManager.GetString("EmailAddress_PreviewValue", resourceCulture);
            }
        }

        public static string EmailAddress_Text {
            get {
                return ResourceManager.GetString("EmailAddress_Text", resourceCulture);
            }
        }

        public static string EmailAddressToolTip_Content {
            get {
                return ResourceManager.GetString("EmailAddressToolTip_Content", resourceCulture);
            }
        }

        public static string ExtendedInsuranceCardId_Header {
            get {
                return ResourceManager.GetString("ExtendedInsuranceCardId_Header", resourceCulture);
            }
        }

        public static string ExtendedInsuranceCardId_PreviewValue {
            get {
                return ResourceManager.GetString("ExtendedInsuranceCardId_PreviewValue", resourceCulture);
            }
        }

        public static string ExtendedInsuranceCardId_Text {
            get {
                return ResourceManager.GetString("ExtendedInsuranceCardId_Text", resourceCulture);
            }
        }

        public static string ExtendedInsuranceCardIdToolTip_Content {
            get {
                return ResourceManager.GetString("ExtendedInsuranceCardIdToolTip_Content", resourceCulture);
            }
        }

        public static string ExtendedInsuredClassification_Header {
            get {
                return ResourceManager.GetString("ExtendedInsuredClassification_Header", resourceCulture);
            }
        }

        public static string ExtendedInsuredClassification_PreviewValue {
            get {
                return ResourceManager.GetString("ExtendedInsuredClassification_PreviewValue", resourceCulture);
            }
        }

        public static string ExtendedInsuredClassification_Text {
            get {
                return ResourceManager.GetString("ExtendedInsuredClassification_Text", resourceCulture);
            }
        }

        public static string ExtendedInsuredClassificationToolTip_Content {
            get {
                return ResourceManager.GetString("ExtendedInsuredClassificationToolTip_Content", resourceCulture);
            }
        }

        public static string FamilyName_Header {
            get {
                return ResourceManager.GetString("FamilyName_Header", resourceCulture);
            }
        }

        public static string FamilyNameROToolTip_Content {
            get {
                return ResourceManager.GetString("FamilyNameROToolTip_Content", resourceCulture);
            }
        }

        public static string FamilyNameToolTip_Content {
            get {
                return ResourceManager.GetString("FamilyNameToolTip_Content", resourceCulture);
            }
        }

        public static string FormOfAddress_PreviewValue {
            get {
                return ResourceManager.GetString("FormOfAddress_PreviewValue", resourceCulture);
            }
        }

        public static string FormOfAddress_Text {
            get {
                return ResourceManager.GetString("FormOfAddress_Text", resourceCulture);
            }
        }

        public static string FormOfAddressLabel_Text {
            get {
                return ResourceManager.GetString("FormOfAddressLabel_Text", resourceCulture);
            }
        }

        public static string FormOfAddressList {
            get {
                return ResourceManager.GetString("FormOfAddressList", resourceCulture);
            }
        }

        public static string FormOfAddressROToolTip_Content {
            get {
                return ResourceManager.GetString("FormOfAddressROToolTip_Content", resourceCulture);
            }
        }

        public static string FormOfAddressToolTip_Content {
            get {
                return ResourceManager.GetString("FormOfAddressToolTip_Content", resourceCulture);
            }
        }

        public static string GaitAnalysisCheckBox_Content {
            get {
                return ResourceManager.GetString("GaitAnalysisCheckBox_Content", resourceCulture);
            }
        }

        public static string GaitAnalysisCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("GaitAnalysisCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string Gender_PreviewValue {
            get {
                return ResourceManager.GetString("Gender_PreviewValue", resourceCulture);
            }
        }

        public static string Gender_Text {
            get {
                return ResourceManager.GetString("Gender_Text", resourceCulture);
            }
        }

        public static string GenderLabel_Text {
            get {
                return ResourceManager.GetString("GenderLabel_Text", resourceCulture);
            }
        }

        public static string GenderList {
            get {
                return ResourceManager.GetString("GenderList", resourceCulture);
            }
        }

        public static string GenderROToolTip_Content {
            get {
                return ResourceManager.GetString("GenderROToolTip_Content", resourceCulture);
            }
        }

        public static string GenderToolTip_Content {
            get {
                return ResourceManager.GetString("GenderToolTip_Content", resourceCulture);
            }
        }

        public static string GeneralOptionsLabel {
            get {
                return ResourceManager.GetString("GeneralOptionsLabel", resourceCulture);
            }
        }

        public static string GeneralOptionsTooltip {
            get {
                return ResourceManager.GetString("GeneralOptionsTooltip", resourceCulture);
            }
        }

        public static string GeneralPivotLabel_Text {
            get {
                return ResourceManager.GetString("GeneralPivotLabel_Text", resourceCulture);
            }
        }

        public static string GenerateReportButtonLabel_Text {
            get {
                return ResourceManager.GetString("GenerateReportButtonLabel_Text", resourceCulture);
            }
        }

        public static string GenerateReportButtonToolTip_Content {
            get {
                return ResourceManager.GetString("GenerateReportButtonToolTip_Content", resourceCulture);
            }
        }

        public static string GivenName_Header {
            get {
                return ResourceManager.GetString("GivenName_Header", resourceCulture);
            }
        }

        public static string GivenNameROToolTip_Content {
            get {
                return ResourceManager.GetString("GivenNameROToolTip_Content", resourceCulture);
            }
        }

        public static string GivenNameToolTip_Content {
            get {
                return ResourceManager.GetString("GivenNameToolTip_Content", resourceCulture);
            }
        }

        public static string HeaderAreaLabel_Text {
            get {
                return ResourceManager.GetString("HeaderAreaLabel_Text", resourceCulture);
            }
        }

        public static string HeaderImageACheckBox_Content {
            get {
                return ResourceManager.GetString("HeaderImageACheckBox_Content", resourceCulture);
            }
        }

        public static string HeaderImageACheckBoxToolTip_Content {
            get {
                return ResourceManager.GetString("HeaderImageACheckBoxToolTip_Content", resourceCulture);
            }
        }

        public static string HeaderImageBCheckBox_Content {
            get {
                return ResourceManager.GetString("HeaderImageBCheckBox_Content", resourceCulture);
            }
        }

        public static string HeaderImageBCheckBoxToolTip_Content {
            get {
                return ResourceManager.GetString("HeaderImageBCheckBoxToolTip_Content", resourceCulture);
            }
        }

        public static string HeaderSignatureACheckBox_Content {
            get {
                return ResourceManager.GetString("HeaderSignatureACheckBox_Content", resourceCulture);
            }
        }

        public static string HeaderSignatureACheckBoxToolTip_Content {
            get {
                return ResourceManager.GetString("HeaderSignatureACheckBoxToolTip_Content", resourceCulture);
            }
        }

        public static string HeaderSignatureBCheckBox_Content {
            get {
                return ResourceManager.GetString("HeaderSignatureBCheckBox_Content", resourceCulture);
            }
        }

        public static string HeaderSignatureBCheckBoxToolTip_Content {
            get {
                return ResourceManager.GetString("HeaderSignatureBCheckBoxToolTip_Content", resourceCulture);
            }
        }

        public static string HealthInsurance_Header {
            get {
                return ResourceManager.GetString("HealthInsurance_Header", resourceCulture);
            }
        }

        public static string HealthInsurance_PreviewValue {
            get {
                return ResourceManager.GetString("HealthInsurance_PreviewValue", resourceCulture);
            }
        }

        public static string HealthInsurance_Text {
            get {
                return ResourceManager.GetString("HealthInsurance_Text", resourceCulture);
            }
        }

        public static string HealthInsuranceCheckBox_Content {
            get {
                return ResourceManager.GetString("HealthInsuranceCheckBox_Content", resourceCulture);
            }
        }

        public static string HealthInsuranceId_Header {
            get {
                return ResourceManager.GetString("HealthInsuranceId_Header", resourceCulture);
            }
        }

        public static string HealthInsuranceId_PreviewValue {
            get {
                return ResourceManager.GetString("HealthInsuranceId_PreviewValue", resourceCulture);
            }
        }

        public static string HealthInsuranceId_Text {
            get {
                return ResourceManager.GetString("HealthInsuranceId_Text", resourceCulture);
            }
        }

        public static string HealthInsuranceIdToolTip_Content {
            get {
                return ResourceManager.GetString("HealthInsuranceIdToolTip_Content", resourceCulture);
            }
        }

        public static string HealthInsuranceToolTip_Content {
            get {
                return ResourceManager.GetString("HealthInsuranceToolTip_Content", resourceCulture);
            }
        }

        public static string Height_Header {
            get {
                return ResourceManager.GetString("Height_Header", resourceCulture);
            }
        }

        public static string HeightToolTip_Content {
            get {
                return ResourceManager.GetString("HeightToolTip_Content", resourceCulture);
            }
        }

        public static string HouseNumber_Header {
            get {
                return ResourceManager.GetString("HouseNumber_Header", resourceCulture);
            }
        }

        public static string HouseNumberToolTip_Content {
            get {
                return ResourceManager.GetString("HouseNumberToolTip_Content", resourceCulture);
            }
        }

        public static string ImageBrushCompanyLogoALabel_Text {
            get {
                return ResourceManager.GetString("ImageBrushCompanyLogoALabel_Text", resourceCulture);
            }
        }

        public static string ImageBrushCompanyLogoBLabel_Text {
            get {
                return ResourceManager.GetString("ImageBrushCompanyLogoBLabel_Text", resourceCulture);
            }
        }

        public static string IndexDisplayElementToolTip {
            get {
                return ResourceManager.GetString("IndexDisplayElementToolTip", resourceCulture);
            }
        }

        public static string Insoles_Header {
            get {
                return ResourceManager.GetString("Insoles_Header", resourceCulture);
            }
        }

        public static string Insoles_PreviewValue {
            get {
                return ResourceManager.GetString("Insoles_PreviewValue", resourceCulture);
            }
        }

        public static string Insoles_Text {
            get {
                return ResourceManager.GetString("Insoles_Text", resourceCulture);
            }
        }

        public static string InsolesToolTip_Content {
            get {
                return ResourceManager.GetString("InsolesToolTip_Content", resourceCulture);
            }
        }

        public static string InsurancePivotLabel_Text {
            get {
                return ResourceManager.GetString("InsurancePivotLabel_Text", resourceCulture);
            }
        }

        public static string InsuredClassification_PreviewValue {
            get {
                return ResourceManager.GetString("InsuredClassification_PreviewValue", resourceCulture);
            }
        }

        public static string InsuredClassification_Text {
            get {
                return ResourceManager.GetString("InsuredClassification_Text", resourceCulture);
            }
        }

        public static string InsuredClassificationDictionary_Deutschland {
            get {
                return ResourceManager.GetString("InsuredClassificationDictionary_Deutschland", resourceCulture);
            }
        }

        public static string InsuredClassificationDictionary_UK {
            get {
                return ResourceManager.GetString("InsuredClassificationDictionary_UK", resourceCulture);
            }
        }

        public static string InsuredClassificationLabel_Text {
            get {
                return ResourceManager.GetString("InsuredClassificationLabel_Text", resourceCulture);
            }
        }

        public static string InsuredClassificationToolTip_Content {
            get {
                return ResourceManager.GetString("InsuredClassificationToolTip_Content", resourceCulture);
            }
        }

        public static string LeftText {
            get {
                return ResourceManager.GetString("LeftText", resourceCulture);
            }
        }

        public static string LiveMarkerCheckBox_Content {
            get {
                return ResourceManager.GetString("LiveMarkerCheckBox_Content", resourceCulture);
            }
        }

        public static string LiveMarkerCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("LiveMarkerCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string LiveMarkerText {
            get {
                return ResourceManager.GetString("LiveMarkerText", resourceCulture);
            }
        }

        public static string LoadImageFailedDialog_Text {
            get {
                return ResourceManager.GetString("LoadImageFailedDialog_Text", resourceCulture);
            }
        }

        public static string LoadImageFailedDialog_Title {
            get {
                return ResourceManager.GetString("LoadImageFailedDialog_Title", resourceCulture);
            }
        }

        public static string MasspointsCheckBox_Content {
            get {
                return ResourceManager.GetString("MasspointsCheckBox_Content", resourceCulture);
            }
        }

        public static string MasspointsCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("MasspointsCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string MaxFrameCheckBox_Content {
            get {
                return ResourceManager.GetString("MaxFrameCheckBox_Content", resourceCulture);
            }
        }

        public static string MaxFrameCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("MaxFrameCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string MobileNumber_Header {
            get {
                return ResourceManager.GetString("MobileNumber_Header", resourceCulture);
            }
        }

        public static string MobileNumber_PreviewValue {
            get {
                return ResourceManager.GetString("MobileNumber_PreviewValue", resourceCulture);
            }
        }

        public static string MobileNumber_Text {
            get {
                return ResourceManager.GetString("MobileNumber_Text", resourceCulture);
            }
        }

        public static string MobileNumberToolTip_Content {
            get {
                return ResourceManager.GetString("MobileNumberToolTip_Content", resourceCulture);
            }
        }

        public static string MonthOfBirthROToolTip_Content {
            get {
                return ResourceManager.GetString("MonthOfBirthROToolTip_Content", resourceCulture);
            }
        }

        public static string MonthOfBirthToolTip_Content {
            get {
                return ResourceManager.GetString("MonthOfBirthToolTip_Content", resourceCulture);
            }
        }

        public static string MonthOfExpiryInsuranceCardToolTip_Content {
            get {
                return ResourceManager.GetString("MonthOfExpiryInsuranceCardToolTip_Content", resourceCulture);
            }
        }

        public static string Name_PreviewValue {
            get {
                return ResourceManager.GetString("Name_PreviewValue", resourceCulture);
            }
        }

        public static string Name_Text {
            get {
                return ResourceManager.GetString("Name_Text", resourceCulture);
            }
        }

        public static string NextPdfHeaderItemToolTip_Content {
            get {
                return ResourceManager.GetString("NextPdfHeaderItemToolTip_Content", resourceCulture);
            }
        }

        public static string NoComparisionInformationText {
            get {
                return ResourceManager.GetString("NoComparisionInformationText", resourceCulture);
            }
        }

        public static string NoneCheckBox_Content {
            get {
                return ResourceManager.GetString("NoneCheckBox_Content", resourceCulture);
            }
        }

        public static string NoSelectionFileName {
            get {
                return ResourceManager.GetString("NoSelectionFileName", resourceCulture);
            }
        }

        public static string NoSelectionPNG {
            get {
                return ResourceManager.GetString("NoSelectionPNG", resourceCulture);
            }
        }

        public static string OnlyComparisonCheckBox_Content {
            get {
                return ResourceManager.GetString("OnlyComparisonCheckBox_Content", resourceCulture);
            }
        }

        public static string OnlyComparisonCheckBox_Tooltip {
            get {
                return ResourceManager.GetString("OnlyComparisonCheckBox_Tooltip", resourceCulture);
            }
        }

        public static string OtherInsurance_Header {
            get {
                return ResourceManager.GetString("OtherInsurance_Header", resourceCulture);
            }
        }

        public static string OtherInsuranceCheckBox_Content {
            get {
                return ResourceManager.GetString("OtherInsuranceCheckBox_Content", resourceCulture);
            }
        }

        public static string OtherInsuranceId_Header {
            get {
                return ResourceManager.GetString("OtherInsuranceId_Header", resourceCulture);
            }
        }

        public static string OtherInsuranceIdToolTip_Content {
            get {
                return ResourceManager.GetString("OtherInsuranceIdToolTip_Content", resourceCulture);
            }
        }

        public static string OtherInsuranceToolTip_Content {
            get {
                return ResourceManager.GetString("OtherInsuranceToolTip_Content", resourceCulture);
            }
        }

        public static string PageCounterText {
            get {
                return ResourceManager.GetString("PageCounterText", resourceCulture);
            }
        }

        public static string PatientDetailsLabel_Text {
            get {
                return ResourceManager.GetString("PatientDetailsLabel_Text", resourceCulture);
            }
        }

        public static string PatientImage_PreviewValue {
            get {
                return ResourceManager.GetString("PatientImage_PreviewValue", resourceCulture);
            }
        }

        public static string PatientImage_Text {
            get {
                return ResourceManager.GetString("PatientImage_Text", resourceCulture);
            }
        }

        public static string PDFCreationFailedDialogText {
            get {
                return ResourceManager.GetString("PDFCreationFailedDialogText", resourceCulture);
            }
        }

        public static string PDFCreationFailedDialogTitle {
            get {
                return ResourceManager.GetString("PDFCreationFailedDialogTitle", resourceCulture);
            }
        }

        public static string PdfHeaderItemImageToolTip_Content {
            get {
                return ResourceManager.GetString("PdfHeaderItemImageToolTip_Content", resourceCulture);
            }
        }

        public static string PdfHeaderItemSignaturToolTip_Content {
            get {
                return ResourceManager.GetString("PdfHeaderItemSignaturToolTip_Content", resourceCulture);
            }
        }

        public static string PdfPreviewBirthday_Text {
            get {
                return ResourceManager.GetString("PdfPreviewBirthday_Text", resourceCulture);
            }
        }

        public static string PdfPreviewBirthdayValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewBirthdayValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewCreationDate_Text {
            get {
                return ResourceManager.GetString("PdfPreviewCreationDate_Text", resourceCulture);
            }
        }

        public static string PdfPreviewFamilyName_Text {
            get {
                return ResourceManager.GetString("PdfPreviewFamilyName_Text", resourceCulture);
            }
        }

        public static string PdfPreviewFamilyNameValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewFamilyNameValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewFormOfAddress_Text {
            get {
                return ResourceManager.GetString("PdfPreviewFormOfAddress_Text", resourceCulture);
            }
        }

        public static string PdfPreviewFormOfAddressValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewFormOfAddressValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewHealthInsuranceId_Text {
            get {
                return ResourceManager.GetString("PdfPreviewHealthInsuranceId_Text", resourceCulture);
            }
        }

        public static string PdfPreviewHealthInsuranceIdValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewHealthInsuranceIdValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewHealthInsuranceName_Text {
            get {
                return ResourceManager.GetString("PdfPreviewHealthInsuranceName_Text", resourceCulture);
            }
        }

        public static string PdfPreviewHealthInsuranceNameValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewHealthInsuranceNameValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewIdentification_Text {
            get {
                return ResourceManager.GetString("PdfPreviewIdentification_Text", resourceCulture);
            }
        }

        public static string PdfPreviewLabel_Text {
            get {
                return ResourceManager.GetString("PdfPreviewLabel_Text", resourceCulture);
            }
        }

        public static string PdfPreviewName_Text {
            get {
                return ResourceManager.GetString("PdfPreviewName_Text", resourceCulture);
            }
        }

        public static string PdfPreviewNameValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewNameValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewPageNumber_Text {
            get {
                return ResourceManager.GetString("PdfPreviewPageNumber_Text", resourceCulture);
            }
        }

        public static string PdfPreviewPatientData_Text {
            get {
                return ResourceManager.GetString("PdfPreviewPatientData_Text", resourceCulture);
            }
        }

        public static string PdfPreviewReportId_Text {
            get {
                return ResourceManager.GetString("PdfPreviewReportId_Text", resourceCulture);
            }
        }

        public static string PdfPreviewReportIdValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewReportIdValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewShoesize_Text {
            get {
                return ResourceManager.GetString("PdfPreviewShoesize_Text", resourceCulture);
            }
        }

        public static string PdfPreviewShoesizeValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewShoesizeValue_Text", resourceCulture);
            }
        }

        public static string PdfPreviewTitle_Text {
            get {
                return ResourceManager.GetString("PdfPreviewTitle_Text", resourceCulture);
            }
        }

        public static string PdfPreviewTitleValue_Text {
            get {
                return ResourceManager.GetString("PdfPreviewTitleValue_Text", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_AnalyseMarker {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_AnalyseMarker", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_AnalyseRemarks {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_AnalyseRemarks", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_AvgValues {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_AvgValues", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionAvg {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionAvg", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionLeftAvg {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionLeftAvg", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionLeftMax {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionLeftMax", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionLeftRefMarker {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionLeftRefMarker", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionMax {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionMax", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionRefMarker {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionRefMarker", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionRightAvg {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionRightAvg", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionRightMax {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionRightMax", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_ComparisionRightRefMarker {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_ComparisionRightRefMarker", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_COPImage {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_COPImage", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_CPImage {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_CPImage", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_CurrentSelection {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_CurrentSelection", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_DiagnosisRemarks {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_DiagnosisRemarks", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_DiffImage {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_DiffImage", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_LiveMarker {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_LiveMarker", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_PersonalInfo {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_PersonalInfo", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_Remarks {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_Remarks", resourceCulture);
            }
        }

        public static string PDFReportHeadlineText_TopValues {
            get {
                return ResourceManager.GetString("PDFReportHeadlineText_TopValues", resourceCulture);
            }
        }

        public static string PDFReportLastChanged {
            get {
                return ResourceManager.GetString("PDFReportLastChanged", resourceCulture);
            }
        }

        public static string PDFReportScaleInText {
            get {
                return ResourceManager.GetString("PDFReportScaleInText", resourceCulture);
            }
        }

        public static string PDFReportScaleUnitDefaultText {
            get {
                return ResourceManager.GetString("PDFReportScaleUnitDefaultText", resourceCulture);
            }
        }

        public static string PDFReportTableHeaderDiff {
            get {
                return ResourceManager.GetString("PDFReportTableHeaderDiff", resourceCulture);
            }
        }

        public static string PDFReportTableHeaderLeft {
            get {
                return ResourceManager.GetString("PDFReportTableHeaderLeft", resourceCulture);
            }
        }

        public static string PDFReportTableHeaderRight {
            get {
                return ResourceManager.GetString("PDFReportTableHeaderRight", resourceCulture);
            }
        }

        public static string PDFReportTableLabelAvgPressure {
            get {
                return ResourceManager.GetString("PDFReportTableLabelAvgPressure", resourceCulture);
            }
        }

        public static string PDFReportTableLabelMaxPressure {
            get {
                return ResourceManager.GetString("PDFReportTableLabelMaxPressure", resourceCulture);
            }
        }

        public static string PDFReportTableLabelMinPressure {
            get {
                return ResourceManager.GetString("PDFReportTableLabelMinPressure", resourceCulture);
            }
        }

        public static string PDFReportTableLabelPressureArea {
            get {
                return ResourceManager.GetString("PDFReportTableLabelPressureArea", resourceCulture);
            }
        }

        public static string PDFReportTableLabelPressureAreaPrc {
            get {
                return ResourceManager.GetString("PDFReportTableLabelPressureAreaPrc", resourceCulture);
            }
        }

        public static string PDFReportTableLabelRefMarkerLabel {
            get {
                return ResourceManager.GetString("PDFReportTableLabelRefMarkerLabel", resourceCulture);
            }
        }

        public static string PDFReportTableLabelRefMarkerValue {
            get {
                return ResourceManager.GetString("PDFReportTableLabelRefMarkerValue", resourceCulture);
            }
        }

        public static string PDFStoreFailedDialogText {
            get {
                return ResourceManager.GetString("PDFStoreFailedDialogText", resourceCulture);
            }
        }

        public static string PDFStoreFailedDialogTitle {
            get {
                return ResourceManager.GetString("PDFStoreFailedDialogTitle", resourceCulture);
            }
        }

        public static string PersonalDataImage_Content {
            get {
                return ResourceManager.GetString("PersonalDataImage_Content", resourceCulture);
            }
        }

        public static string PersonalDataRemarks_Content {
            get {
                return ResourceManager.GetString("PersonalDataRemarks_Content", resourceCulture);
            }
        }

        public static string PersonalInfoOption_TooltipPart {
            get {
                return ResourceManager.GetString("PersonalInfoOption_TooltipPart", resourceCulture);
            }
        }

        public static string PersonalInfosOptionsForReport_Tooltip {
            get {
                return ResourceManager.GetString("PersonalInfosOptionsForReport_Tooltip", resourceCulture);
            }
        }

        public static string PersonalInfosOptionsForReportLabel_Text {
            get {
                return ResourceManager.GetString("PersonalInfosOptionsForReportLabel_Text", resourceCulture);
            }
        }

        public static string PersonTitle_PreviewValue {
            get {
                return ResourceManager.GetString("PersonTitle_PreviewValue", resourceCulture);
            }
        }

        public static string PersonTitle_Text {
            get {
                return ResourceManager.GetString("PersonTitle_Text", resourceCulture);
            }
        }

        public static string PersonTitleLabel_Text {
            get {
                return ResourceManager.GetString("PersonTitleLabel_Text", resourceCulture);
            }
        }

        public static string PersonTitleROToolTip_Content {
            get {
                return ResourceManager.GetString("PersonTitleROToolTip_Content", resourceCulture);
            }
        }

        public static string PersonTitleToolTip_Content {
            get {
                return ResourceManager.GetString("PersonTitleToolTip_Content", resourceCulture);
            }
        }

        public static string PostalCode_Header {
            get {
                return ResourceManager.GetString("PostalCode_Header", resourceCulture);
            }
        }

        public static string PostalCodeToolTip_Content {
            get {
                return ResourceManager.GetString("PostalCodeToolTip_Content", resourceCulture);
            }
        }

        public static string PrevPdfHeaderItemToolTip_Content {
            get {
                return ResourceManager.GetString("PrevPdfHeaderItemToolTip_Content", resourceCulture);
            }
        }

        public static string RecordId_Text {
            get {
                return ResourceManager.GetString("RecordId_Text", resourceCulture);
            }
        }

        public static string RemarksLabel_Text {
            get {
                return ResourceManager.GetString("RemarksLabel_Text", resourceCulture);
            }
        }

        public static string RemarksToolTip_Content {
            get {
                return ResourceManager.GetString("RemarksToolTip_Content", resourceCulture);
            }
        }

        public static string RemarkText {
            get {
                return ResourceManager.GetString("RemarkText", resourceCulture);
            }
        }

        public static string RemovePdfHeaderItemDialogText {
            get {
                return ResourceManager.GetString("RemovePdfHeaderItemDialogText", resourceCulture);
            }
        }

        public static string RemovePdfHeaderItemDialogTitle {
            get {
                return ResourceManager.GetString("RemovePdfHeaderItemDialogTitle", resourceCulture);
            }
        }

        public static string RemovePdfHeaderItemToolTip_Content {
            get {
                return ResourceManager.GetString("RemovePdfHeaderItemToolTip_Content", resourceCulture);
            }
        }

        public static string RemovingFailedDialogText {
            get {
                return ResourceManager.GetString("RemovingFailedDialogText", resourceCulture);
            }
        }

        public static string RemovingFailedDialogTitle {
            get {
                return ResourceManager.GetString("RemovingFailedDialogTitle", resourceCulture);
            }
        }

        public static string ReportFilenameFirstPartText {
            get {
                return ResourceManager.GetString("ReportFilenameFirstPartText", resourceCulture);
            }
        }

        public static string ResetPdfHeaderItemImageDialogText {
            get {
                return ResourceManager.GetString("ResetPdfHeaderItemImageDialogText", resourceCulture);
            }
        }

        public static string ResetPdfHeaderItemImageDialogTitel {
            get {
                return ResourceManager.GetString("ResetPdfHeaderItemImageDialogTitel", resourceCulture);
            }
        }

        public static string ResetSignaturImageButtonToolTip_Content {
            get {
                return ResourceManager.GetString("ResetSignaturImageButtonToolTip_Content", resourceCulture);
            }
        }

        public static string RightText {
            get {
                return ResourceManager.GetString("RightText", resourceCulture);
            }
        }

        public static string SaveCompanyLogoFailedDialogText {
            get {
                return ResourceManager.GetString("SaveCompanyLogoFailedDialogText", resourceCulture);
            }
        }

        public static string SaveCompanyLogoFailedDialogTitle {
            get {
                return ResourceManager.GetString("SaveCompanyLogoFailedDialogTitle", resourceCulture);
            }
        }

        public static string SavePdfReportDialogFilter {
            get {
                return ResourceManager.GetString("SavePdfReportDialogFilter", resourceCulture);
            }
        }

        public static string SavePdfReportDialogTitle {
            get {
                return ResourceManager.GetString("SavePdfReportDialogTitle", resourceCulture);
            }
        }

        public static string SavePDFReportWarningFileInUseDialogText {
            get {
                return ResourceManager.GetString("SavePDFReportWarningFileInUseDialogText", resourceCulture);
            }
        }

        public static string SavePDFReportWarningFileInUseDialogTitle {
            get {
                return ResourceManager.GetString("SavePDFReportWarningFileInUseDialogTitle", resourceCulture);
            }
        }

        public static string SeatMat_ReportFilenameFirstPartText {
            get {
                return ResourceManager.GetString("SeatMat_ReportFilenameFirstPartText", resourceCulture);
            }
        }

        public static string SelectCompanyLogoADialogTitle {
            get {
                return ResourceManager.GetString("SelectCompanyLogoADialogTitle", resourceCulture);
            }
        }

        public static string SelectCompanyLogoDialogFilter {
            get {
                return ResourceManager.GetString("SelectCompanyLogoDialogFilter", resourceCulture);
            }
        }

        public static string SendReportButton_Content {
            get {
                return ResourceManager.GetString("SendReportButton_Content", resourceCulture);
            }
        }

        public static string SendReportButton_Tooltip {
            get {
                return ResourceManager.GetString("SendReportButton_Tooltip", resourceCulture);
            }
        }

        public static string ShoeSize_Header {
            get {
                return ResourceManager.GetString("ShoeSize_Header", resourceCulture);
            }
        }

        public static string ShoeSize_PreviewValue {
            get {
                return ResourceManager.GetString("ShoeSize_PreviewValue", resourceCulture);
            }
        }

        public static string ShoeSize_Text {
            get {
                return ResourceManager.GetString("ShoeSize_Text", resourceCulture);
            }
        }

        public static string ShoeSizeToolTip_Content {
            get {
                return ResourceManager.GetString("ShoeSizeToolTip_Content", resourceCulture);
            }
        }

        public static string SignatureImageHint {
            get {
                return ResourceManager.GetString("SignatureImageHint", resourceCulture);
            }
        }

        public static string SignatureImageLabel {
            get {
                return ResourceManager.GetString("SignatureImageLabel", resourceCulture);
            }
        }

        public static string SignatureTextLabel {
            get {
                return ResourceManager.GetString("SignatureTextLabel", resourceCulture);
            }
        }

        public static string SizeText {
            get {
                return ResourceManager.GetString("SizeText", resourceCulture);
            }
        }

        public static string StateLabel_Text {
            get {
                return ResourceManager.GetString("StateLabel_Text", resourceCulture);
            }
        }

        public static string StatesList_Deutschland {
            get {
                return ResourceManager.GetString("StatesList_Deutschland", resourceCulture);
            }
        }

        public static string StatesList_UK {
            get {
                return ResourceManager.GetString("StatesList_UK", resourceCulture);
            }
        }

        public static string StateToolTip_Content {
            get {
                return ResourceManager.GetString("StateToolTip_Content", resourceCulture);
            }
        }

        public static string StoreReportButton_Content {
            get {
                return ResourceManager.GetString("StoreReportButton_Content", resourceCulture);
            }
        }

        public static string StoreReportButton_Tooltip {
            get {
                return ResourceManager.GetString("StoreReportButton_Tooltip", resourceCulture);
            }
        }

        public static string Street_Header {
            get {
                return ResourceManager.GetString("Street_Header", resourceCulture);
            }
        }

        public static string StreetToolTip_Content {
            get {
                return ResourceManager.GetString("StreetToolTip_Content", resourceCulture);
            }
        }

        public static string TelephoneNumber_Header {
            get {
                return ResourceManager.GetString("TelephoneNumber_Header", resourceCulture);
            }
        }

        public static string TelephoneNumber_PreviewValue {
            get {
                return ResourceManager.GetString("TelephoneNumber_PreviewValue", resourceCulture);
            }
        }

        public static string TelephoneNumber_Text {
            get {
                return ResourceManager.GetString("TelephoneNumber_Text", resourceCulture);
            }
        }

        public static string TelephoneNumberToolTip_Content {
            get {
                return ResourceManager.GetString("TelephoneNumberToolTip_Content", resourceCulture);
            }
        }

        public static string TitleList {
            get {
                return ResourceManager.GetString("TitleList", resourceCulture);
            }
        }

        public static string UserImgToolTip_Content {
            get {
                return ResourceManager.GetString("UserImgToolTip_Content", resourceCulture);
            }
        }

        public static string WaitScreenMsg_CreatingReport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_CreatingReport", resourceCulture);
            }
        }

        public static string WaitScreenMsg_OpeningReport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_OpeningReport", resourceCulture);
            }
        }

        public static string WaitScreenMsg_ProvidingReport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_ProvidingReport", resourceCulture);
            }
        }

        public static string WaitScreenMsg_StoringReport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_StoringReport", resourceCulture);
            }
        }

        public static string Weight_Header {
            get {
                return ResourceManager.GetString("Weight_Header", resourceCulture);
            }
        }

        public static string WeightToolTip_Content {
            get {
                return ResourceManager.GetString("WeightToolTip_Content", resourceCulture);
            }
        }

        public static string YearOfBirthROToolTip_Content {
            get {
                return ResourceManager.GetString("YearOfBirthROToolTip_Content", resourceCulture);
            }
        }

        public static string YearOfBirthToolTip_Content {
            get {
                return ResourceManager.GetString("YearOfBirthToolTip_Content", resourceCulture);
            }
        }

        public static string YearOfExpiryInsuranceCardToolTip_Content {
            get {
                return ResourceManager.GetString("YearOfExpiryInsuranceCardToolTip_Content", resourceCulture);
            }
        }
    }
}

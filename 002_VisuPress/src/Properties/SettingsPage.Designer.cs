namespace VisuPress.Properties {
    /// <summary>
    ///  Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SettingsPage {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SettingsPage() {
        }
        
        /// <summary>
        ///  Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VisuPress.VisuPressResX.OSV_Build.SettingsPage", typeof(SettingsPage).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///  Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AddNewDevSetConfigButton_Text {
            get {
                return ResourceManager.GetString("AddNewDevSetConfigButton_Text", resourceCulture);
            }
        }
        
        public static string AddNewDevSetConfigButtonTooltip_Text {
            get {
                return ResourceManager.GetString("AddNewDevSetConfigButtonTooltip_Text", resourceCulture);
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
        
        public static string AutoSuggestionCheckbox_Content {
            get {
                return ResourceManager.GetString("AutoSuggestionCheckbox_Content", resourceCulture);
            }
        }
        
        public static string AutoSuggestionCheckboxToolTip_Content {
            get {
                return ResourceManager.GetString("AutoSuggestionCheckboxToolTip_Content", resourceCulture);
            }
        }
        
        public static string BaudRateComboBox_Header {
            get {
                return ResourceManager.GetString("BaudRateComboBox_Header", resourceCulture);
            }
        }
        
        public static string BaudRateComboBoxToolTip_Content {
            get {
                return ResourceManager.GetString("BaudRateComboBoxToolTip_Content", resourceCulture);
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
        
        public static string ChannelComboBoxLabel_Content {
            get {
                return ResourceManager.GetString("ChannelComboBoxLabel_Content", resourceCulture);
            }
        }
        
        public static string ChannelComboBoxToolTip_Content {
            get {
                return ResourceManager.GetString("ChannelComboBoxToolTip_Content", resourceCulture);
            }
        }
        
        public static string CheckSWVersionButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CheckSWVersionButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string ChooseDevicePopupLabel_Text {
            get {
                return ResourceManager.GetString("ChooseDevicePopupLabel_Text", resourceCulture);
            }
        }

        public static string ClientSyncParameterLabel_Text {
            get {
                return ResourceManager.GetString("ClientSyncParameterLabel_Text", resourceCulture);
            }
        }
        
        public static string ClientSyncRetriesLabel_Text {
            get {
                return ResourceManager.GetString("ClientSyncRetriesLabel_Text", resourceCulture);
            }
        }
        
        public static string ClientSyncRetriesToolTip_Content {
            get {
                return ResourceManager.GetString("ClientSyncRetriesToolTip_Content", resourceCulture);
            }
        }
        
        public static string ClientSyncToleranceLabel_Text {
            get {
                return ResourceManager.GetString("ClientSyncToleranceLabel_Text", resourceCulture);
            }
        }

        public static string ClientSyncToleranceToolTip_Content {
            get {
                return ResourceManager.GetString("ClientSyncToleranceToolTip_Content", resourceCulture);
            }
        }
        
        public static string CmdAddDevSetButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdAddDevSetButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string CmdCancelActionButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdCancelActionButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string CmdDeleteDevSetButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdDeleteDevSetButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string CmdEditDevSetButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdEditDevSetButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string CmdSaveChangesButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdSaveChangesButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string ConnectionSettingsLabel_Text {
            get {
                return ResourceManager.GetString("ConnectionSettingsLabel_Text", resourceCulture);
            }
        }
        
        public static string ConnectMissingClientFirmwareUpdateDialogText {
            get {
                return ResourceManager.GetString("ConnectMissingClientFirmwareUpdateDialogText", resourceCulture);
            }
        }
        
        public static string ConnectMissingClientFirmwareUpdateDialogTitle {
            get {
                return ResourceManager.GetString("ConnectMissingClientFirmwareUpdateDialogTitle", resourceCulture);
            }
        }
        
        public static string ConnectMissingClientsFirmwareUpdateDialogText {
            get {
                return ResourceManager.GetString("ConnectMissingClientsFirmwareUpdateDialogText", resourceCulture);
            }
        }
        
        public static string ConnectMissingClientsFirmwareUpdateDialogTitle {
            get {
                return ResourceManager.GetString("ConnectMissingClientsFirmwareUpdateDialogTitle", resourceCulture);
            }
        }
        
        public static string ConnectOnlyOneMasterFirmwareUpdateDialogText {
            get {
                return ResourceManager.GetString("ConnectOnlyOneMasterFirmwareUpdateDialogText", resourceCulture);
            }
        }
        
        public static string ConnectOnlyOneMasterFirmwareUpdateDialogTitle {
            get {
                return ResourceManager.GetString("ConnectOnlyOneMasterFirmwareUpdateDialogTitle", resourceCulture);
            }
        }
        
        public static string ConnectToManyClientsFirmwareUpdateDialogText {
            get {
                return ResourceManager.GetString("ConnectToManyClientsFirmwareUpdateDialogText", resourceCulture);
            }
        }
        
        public static string ConnectToManyClientsFirmwareUpdateDialogTitle {
            get {
                return ResourceManager.GetString("ConnectToManyClientsFirmwareUpdateDialogTitle", resourceCulture);
            }
        }
        
        public static string CurrentDevSetConfigColorLabel_Text {
            get {
                return ResourceManager.GetString("CurrentDevSetConfigColorLabel_Text", resourceCulture);
            }
        }
        
        public static string CurrentDevSetConfigColorTooltip_Text {
            get {
                return ResourceManager.GetString("CurrentDevSetConfigColorTooltip_Text", resourceCulture);
            }
        }
        
        public static string CurrentDevSetConfigDevicesLabel_Text {
            get {
                return ResourceManager.GetString("CurrentDevSetConfigDevicesLabel_Text", resourceCulture);
            }
        }
        
        public static string CurrentDevSetConfigLabelLabel_Text {
            get {
                return ResourceManager.GetString("CurrentDevSetConfigLabelLabel_Text", resourceCulture);
            }
        }
        
        public static string CurrentDevSetConfigLabelTooltip_Text {
            get {
                return ResourceManager.GetString("CurrentDevSetConfigLabelTooltip_Text", resourceCulture);
            }
        }
        
        public static string DataBaseServerAdressLabel_Text {
            get {
                return ResourceManager.GetString("DataBaseServerAdressLabel_Text", resourceCulture);
            }
        }
        
        public static string DataBaseServerCheck_ResultDialogText_Failed {
            get {
                return ResourceManager.GetString("DataBaseServerCheck_ResultDialogText_Failed", resourceCulture);
            }
        }
        
        public static string DataBaseServerCheck_ResultDialogText_OK {
            get {
                return ResourceManager.GetString("DataBaseServerCheck_ResultDialogText_OK", resourceCulture);
            }
        }
        
        public static string DataBaseServerCheck_ResultDialogTitle {
            get {
                return ResourceManager.GetString("DataBaseServerCheck_ResultDialogTitle", resourceCulture);
            }
        }
        
        public static string DataBaseServerCheckButtonLabel_Text {
            get {
                return ResourceManager.GetString("DataBaseServerCheckButtonLabel_Text", resourceCulture);
            }
        }
        
        public static string DataBaseServerCheckButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DataBaseServerCheckButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string DataBaseServerLabel_Text {
            get {
                return ResourceManager.GetString("DataBaseServerLabel_Text", resourceCulture);
            }
        }
        
        public static string DataBaseServerNotFoundDialogText {
            get {
                return ResourceManager.GetString("DataBaseServerNotFoundDialogText", resourceCulture);
            }
        }
        
        public static string DataBaseServerNotFoundDialogTitle {
            get {
                return ResourceManager.GetString("DataBaseServerNotFoundDialogTitle", resourceCulture);
            }
        }
        
        public static string DataBaseServerToolTip_Content {
            get {
                return ResourceManager.GetString("DataBaseServerToolTip_Content", resourceCulture);
            }
        }
        
        public static string DataBitsTextBox_Header {
            get {
                return ResourceManager.GetString("DataBitsTextBox_Header", resourceCulture);
            }
        }
        
        public static string DataBitsTextBoxToolTip_Content {
            get {
                return ResourceManager.GetString("DataBitsTextBoxToolTip_Content", resourceCulture);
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
        
        public static string DeveloperPivotHeader_Text {
            get {
                return ResourceManager.GetString("DeveloperPivotHeader_Text", resourceCulture);
            }
        }
        
        public static string DeviceSetChannelNewCreated {
            get {
                return ResourceManager.GetString("DeviceSetChannelNewCreated", resourceCulture);
            }
        }

        public static string DeviceSetColorConfigSettings_Text {
            get {
                return ResourceManager.GetString("DeviceSetColorConfigSettings_Text", resourceCulture);
            }
        }
        
        public static string DeviceSetConfigContainerInitDefaultLabel_Text {
            get {
                return ResourceManager.GetString("DeviceSetConfigContainerInitDefaultLabel_Text", resourceCulture);
            }
        }
        
        public static string DeviceSetConfigContainerNewDefaultLabel_Text {
            get {
                return ResourceManager.GetString("DeviceSetConfigContainerNewDefaultLabel_Text", resourceCulture);
            }
        }
        
        public static string DeviceSetConfigDescription_Text {
            get {
                return ResourceManager.GetString("DeviceSetConfigDescription_Text", resourceCulture);
            }
        }
        
        public static string DeviceSetConfigListLabel_Text {
            get {
                return ResourceManager.GetString("DeviceSetConfigListLabel_Text", resourceCulture);
            }
        }
        
        public static string DeviceSetName_Header {
            get {
                return ResourceManager.GetString("DeviceSetName_Header", resourceCulture);
            }
        }
        
        public static string DeviceSetNameNewCreated {
            get {
                return ResourceManager.GetString("DeviceSetNameNewCreated", resourceCulture);
            }
        }
        
        public static string DeviceSetNameToolTip_Content {
            get {
                return ResourceManager.GetString("DeviceSetNameToolTip_Content", resourceCulture);
            }
        }
        
        public static string DeviceSetPivotHeader_Text {
            get {
                return ResourceManager.GetString("DeviceSetPivotHeader_Text", resourceCulture);
            }
        }
        
        public static string DeviceSetPnPDeviceIdUnselected {
            get {
                return ResourceManager.GetString("DeviceSetPnPDeviceIdUnselected", resourceCulture);
            }
        }
        
        public static string DeviceSetRemoveMarkerText {
            get {
                return ResourceManager.GetString("DeviceSetRemoveMarkerText", resourceCulture);
            }
        }
        
        public static string DeviceSetSelectionCancelButton_Content {
            get {
                return ResourceManager.GetString("DeviceSetSelectionCancelButton_Content", resourceCulture);
            }
        }
        
        public static string DoRemoveDeviceSetToolTip {
            get {
                return ResourceManager.GetString("DoRemoveDeviceSetToolTip", resourceCulture);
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
        
        public static string ErrorBatteryStateToLowDialogText {
            get {
                return ResourceManager.GetString("ErrorBatteryStateToLowDialogText", resourceCulture);
            }
        }
        
        public static string ErrorBatteryStateToLowDialogTitle {
            get {
                return ResourceManager.GetString("ErrorBatteryStateToLowDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorWhileCheckBatteryStateDialogText {
            get {
                return ResourceManager.GetString("ErrorWhileCheckBatteryStateDialogText", resourceCulture);
            }
        }
        
        public static string ErrorWhileCheckBatteryStateDialogTitle {
            get {
                return ResourceManager.GetString("ErrorWhileCheckBatteryStateDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorWhileClientCheckDialogText {
            get {
                return ResourceManager.GetString("ErrorWhileClientCheckDialogText", resourceCulture);
            }
        }
        
        public static string ErrorWhileClientCheckDialogTitle {
            get {
                return ResourceManager.GetString("ErrorWhileClientCheckDialogTitle", resourceCulture);
            }
        }
        
        public static string ExistingDeviceListLabel_Text {
            get {
                return ResourceManager.GetString("ExistingDeviceListLabel_Text", resourceCulture);
            }
        }
        
        public static string ExportButton_Content {
            get {
                return ResourceManager.GetString("ExportButton_Content", resourceCulture);
            }
        }
        
        public static string ExportButtonToolTip_Content {
            get {
                return ResourceManager.GetString("ExportButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string ExportDatabaseFailedText {
            get {
                return ResourceManager.GetString("ExportDatabaseFailedText", resourceCulture);
            }
        }
        
        public static string ExportDatabaseFailedTitle {
            get {
                return ResourceManager.GetString("ExportDatabaseFailedTitle", resourceCulture);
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
        
        public static string FirmwareUpdateButton_Content {
            get {
                return ResourceManager.GetString("FirmwareUpdateButton_Content", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateButtonToolTip_Content {
            get {
                return ResourceManager.GetString("FirmwareUpdateButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateCanceledByUser {
            get {
                return ResourceManager.GetString("FirmwareUpdateCanceledByUser", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateFinishedDialogTitle {
            get {
                return ResourceManager.GetString("FirmwareUpdateFinishedDialogTitle", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateFinishedSuccessfulDialogText {
            get {
                return ResourceManager.GetString("FirmwareUpdateFinishedSuccessfulDialogText", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateFinishedWithErrors {
            get {
                return ResourceManager.GetString("FirmwareUpdateFinishedWithErrors", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateLabel_Text {
            get {
                return ResourceManager.GetString("FirmwareUpdateLabel_Text", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateReadFileFailedDialogText {
            get {
                return ResourceManager.GetString("FirmwareUpdateReadFileFailedDialogText", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateReadFileFailedDialogTitle {
            get {
                return ResourceManager.GetString("FirmwareUpdateReadFileFailedDialogTitle", resourceCulture);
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
        
        public static string GetChannelFailedDialogText {
            get {
                return ResourceManager.GetString("GetChannelFailedDialogText", resourceCulture);
            }
        }
        
        public static string GetChannelFailedDialogTitle {
            get {
                return ResourceManager.GetString("GetChannelFailedDialogTitle", resourceCulture);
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
        
        public static string ImageBrushCompanyLogoToolTip_Content {
            get {
                return ResourceManager.GetString("ImageBrushCompanyLogoToolTip_Content", resourceCulture);
            }
        }
        
        public static string ImportButton_Content {
            get {
                return ResourceManager.GetString("ImportButton_Content", resourceCulture);
            }
        }
        
        public static string ImportButtonToolTip_Content {
            get {
                return ResourceManager.GetString("ImportButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string ImportDatabaseFailedText {
            get {
                return ResourceManager.GetString("ImportDatabaseFailedText", resourceCulture);
            }
        }
        
        public static string ImportDatabaseFailedTitle {
            get {
                return ResourceManager.GetString("ImportDatabaseFailedTitle", resourceCulture);
            }
        }
        
        public static string ImportExportDialogFilter {
            get {
                return ResourceManager.GetString("ImportExportDialogFilter", resourceCulture);
            }
        }
        
        public static string ImportExportLabel_Text {
            get {
                return ResourceManager.GetString("ImportExportLabel_Text", resourceCulture);
            }
        }
        
        public static string ImportExportPivotHeader_Text {
            get {
                return ResourceManager.GetString("ImportExportPivotHeader_Text", resourceCulture);
            }
        }
        
        public static string ImportOldDataButton_Content {
            get {
                return ResourceManager.GetString("ImportOldDataButton_Content", resourceCulture);
            }
        }
        
        public static string ImportOldDataButtonToolTip_Content {
            get {
                return ResourceManager.GetString("ImportOldDataButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string ImportWebAPI_Extract {
            get {
                return ResourceManager.GetString("ImportWebAPI_Extract", resourceCulture);
            }
        }
        
        public static string ImportWebAPI_RecordTransfer {
            get {
                return ResourceManager.GetString("ImportWebAPI_RecordTransfer", resourceCulture);
            }
        }
        
        public static string IMUSupportLabel_Text {
            get {
                return ResourceManager.GetString("IMUSupportLabel_Text", resourceCulture);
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
        
        public static string LanguageSelection_Tooltip {
            get {
                return ResourceManager.GetString("LanguageSelection_Tooltip", resourceCulture);
            }
        }
        
        public static string LanguageSettingsLabel {
            get {
                return ResourceManager.GetString("LanguageSettingsLabel", resourceCulture);
            }
        }
        
        public static string LastHintsFirmwareUpdateDialogText {
            get {
                return ResourceManager.GetString("LastHintsFirmwareUpdateDialogText", resourceCulture);
            }
        }
        
        public static string LastHintsFirmwareUpdateDialogTitle {
            get {
                return ResourceManager.GetString("LastHintsFirmwareUpdateDialogTitle", resourceCulture);
            }
        }
        
        public static string LastHintString_General {
            get {
                return ResourceManager.GetString("LastHintString_General", resourceCulture);
            }
        }
        
        public static string LastHintString_WirelessClient {
            get {
                return ResourceManager.GetString("LastHintString_WirelessClient", resourceCulture);
            }
        }
        
        public static string LeftDeviceId_Header {
            get {
                return ResourceManager.GetString("LeftDeviceId_Header", resourceCulture);
            }
        }
        
        public static string LeftDeviceIdToolTip_Content {
            get {
                return ResourceManager.GetString("LeftDeviceIdToolTip_Content", resourceCulture);
            }
        }
        
        public static string LeftDeviceIdUnselected {
            get {
                return ResourceManager.GetString("LeftDeviceIdUnselected", resourceCulture);
            }
        }
        
        public static string LeftDeviceName_Header {
            get {
                return ResourceManager.GetString("LeftDeviceName_Header", resourceCulture);
            }
        }
        
        public static string LeftDeviceNameToolTip_Content {
            get {
                return ResourceManager.GetString("LeftDeviceNameToolTip_Content", resourceCulture);
            }
        }
        
        public static string LeftDeviceNameUnselected {
            get {
                return ResourceManager.GetString("LeftDeviceNameUnselected", resourceCulture);
            }
        }
        
        public static string LoadCompanyLogoFailedDialogText {
            get {
                return ResourceManager.GetString("LoadCompanyLogoFailedDialogText", resourceCulture);
            }
        }
        
        public static string LoadCompanyLogoFailedDialogTitle {
            get {
                return ResourceManager.GetString("LoadCompanyLogoFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string LoadSettingsPageDialogText {
            get {
                return ResourceManager.GetString("LoadSettingsPageDialogText", resourceCulture);
            }
        }
        
        public static string LoadSettingsPageDialogTitle {
            get {
                return ResourceManager.GetString("LoadSettingsPageDialogTitle", resourceCulture);
            }
        }
        
        public static string LoggingLevelComboBoxLabel_Text {
            get {
                return ResourceManager.GetString("LoggingLevelComboBoxLabel_Text", resourceCulture);
            }
        }
        
        public static string LoggingLevelComboBoxToolTip_Content {
            get {
                return ResourceManager.GetString("LoggingLevelComboBoxToolTip_Content", resourceCulture);
            }
        }
        
        public static string LoggingSettingsLabel_Text {
            get {
                return ResourceManager.GetString("LoggingSettingsLabel_Text", resourceCulture);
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
        
        public static string NeutralValueForPressureAreaCalculationLabel_Text {
            get {
                return ResourceManager.GetString("NeutralValueForPressureAreaCalculationLabel_Text", resourceCulture);
            }
        }
        
        public static string NeutralValueForPressureAreaCalculationToolTip_Content {
            get {
                return ResourceManager.GetString("NeutralValueForPressureAreaCalculationToolTip_Content", resourceCulture);
            }
        }
        
        public static string NextPdfHeaderItemToolTip_Content {
            get {
                return ResourceManager.GetString("NextPdfHeaderItemToolTip_Content", resourceCulture);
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
        
        public static string OpenImportDialogTitle {
            get {
                return ResourceManager.GetString("OpenImportDialogTitle", resourceCulture);
            }
        }
        
        public static string PageTitle {
            get {
                return ResourceManager.GetString("PageTitle", resourceCulture);
            }
        }
        
        public static string PairDevice1ButtonLabel_Content_Paired {
            get {
                return ResourceManager.GetString("PairDevice1ButtonLabel_Content_Paired", resourceCulture);
            }
        }
        
        public static string PairDevice1ButtonLabel_Content_Pairing {
            get {
                return ResourceManager.GetString("PairDevice1ButtonLabel_Content_Pairing", resourceCulture);
            }
        }
        
        public static string PairDevice1ButtonLabel_Content_RePairable {
            get {
                return ResourceManager.GetString("PairDevice1ButtonLabel_Content_RePairable", resourceCulture);
            }
        }
        
        public static string PairDevice1ButtonLabel_Content_Unpaired {
            get {
                return ResourceManager.GetString("PairDevice1ButtonLabel_Content_Unpaired", resourceCulture);
            }
        }

        public static string PairDevice1ButtonTooltip_Content_Paired {
            get {
                return ResourceManager.GetString("PairDevice1ButtonTooltip_Content_Paired", resourceCulture);
            }
        }
        
        public static string PairDevice1ButtonTooltip_Content_Pairing {
            get {
                return ResourceManager.GetString("PairDevice1ButtonTooltip_Content_Pairing", resourceCulture);
            }
        }
        
        public static string PairDevice1ButtonTooltip_Content_RePairable {
            get {
                return ResourceManager.GetString("PairDevice1ButtonTooltip_Content_RePairable", resourceCulture);
            }
        }
        
        public static string PairDevice1ButtonTooltip_Content_Unpaired {
            get {
                return ResourceManager.GetString("PairDevice1ButtonTooltip_Content_Unpaired", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonLabel_Content_Paired {
            get {
                return ResourceManager.GetString("PairDevice2ButtonLabel_Content_Paired", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonLabel_Content_Pairing {
            get {
                return ResourceManager.GetString("PairDevice2ButtonLabel_Content_Pairing", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonLabel_Content_RePairable {
            get {
                return ResourceManager.GetString("PairDevice2ButtonLabel_Content_RePairable", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonLabel_Content_Unpaired {
            get {
                return ResourceManager.GetString("PairDevice2ButtonLabel_Content_Unpaired", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonTooltip_Content_Paired {
            get {
                return ResourceManager.GetString("PairDevice2ButtonTooltip_Content_Paired", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonTooltip_Content_Pairing {
            get {
                return ResourceManager.GetString("PairDevice2ButtonTooltip_Content_Pairing", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonTooltip_Content_RePairable {
            get {
                return ResourceManager.GetString("PairDevice2ButtonTooltip_Content_RePairable", resourceCulture);
            }
        }
        
        public static string PairDevice2ButtonTooltip_Content_Unpaired {
            get {
                return ResourceManager.GetString("PairDevice2ButtonTooltip_Content_Unpaired", resourceCulture);
            }
        }
        
        public static string PairingFailedDialogText {
            get {
                return ResourceManager.GetString("PairingFailedDialogText", resourceCulture);
            }
        }
        
        public static string PairingFailedDialogTitle {
            get {
                return ResourceManager.GetString("PairingFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string ParityComboBoxLabel_Text {
            get {
                return ResourceManager.GetString("ParityComboBoxLabel_Text", resourceCulture);
            }
        }
        
        public static string ParityComboBoxToolTip_Content {
            get {
                return ResourceManager.GetString("ParityComboBoxToolTip_Content", resourceCulture);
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
        
        public static string PdfHeaderAItemSignaturToolTip_Content {
            get {
                return ResourceManager.GetString("PdfHeaderAItemSignaturToolTip_Content", resourceCulture);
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
        
        public static string PersonalisationPivotHeader_Text {
            get {
                return ResourceManager.GetString("PersonalisationPivotHeader_Text", resourceCulture);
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
        
        public static string PNPDeviceId_Header {
            get {
                return ResourceManager.GetString("PNPDeviceId_Header", resourceCulture);
            }
        }
        
        public static string PNPDeviceIdToolTip_Content {
            get {
                return ResourceManager.GetString("PNPDeviceIdToolTip_Content", resourceCulture);
            }
        }
        
        public static string PrevPdfHeaderItemToolTip_Content {
            get {
                return ResourceManager.GetString("PrevPdfHeaderItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string QueryFirmwareUpdateStartDialogText {
            get {
                return ResourceManager.GetString("QueryFirmwareUpdateStartDialogText", resourceCulture);
            }
        }
        
        public static string QueryFirmwareUpdateStartDialogTitle {
            get {
                return ResourceManager.GetString("QueryFirmwareUpdateStartDialogTitle", resourceCulture);
            }
        }
        
        public static string QueryImportDialogText {
            get {
                return ResourceManager.GetString("QueryImportDialogText", resourceCulture);
            }
        }
        
        public static string QueryImportDialogTitle {
            get {
                return ResourceManager.GetString("QueryImportDialogTitle", resourceCulture);
            }
        }
        
        public static string QueryImportOldDatabaseDialogText {
            get {
                return ResourceManager.GetString("QueryImportOldDatabaseDialogText", resourceCulture);
            }
        }
        
        public static string QueryUpdateFirmwareDialogTitle {
            get {
                return ResourceManager.GetString("QueryUpdateFirmwareDialogTitle", resourceCulture);
            }
        }
        
        public static string ReadAccessTimeout_Header {
            get {
                return ResourceManager.GetString("ReadAccessTimeout_Header", resourceCulture);
            }
        }
        
        public static string ReadAccessTimeoutToolTip_Content {
            get {
                return ResourceManager.GetString("ReadAccessTimeoutToolTip_Content", resourceCulture);
            }
        }
        
        public static string RecordImportFailedDialogTextFormat {
            get {
                return ResourceManager.GetString("RecordImportFailedDialogTextFormat", resourceCulture);
            }
        }
        
        public static string RecordImportFailedDialogTitle {
            get {
                return ResourceManager.GetString("RecordImportFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string RecordImportSucceededDialogText {
            get {
                return ResourceManager.GetString("RecordImportSucceededDialogText", resourceCulture);
            }
        }
        
        public static string RecordImportSucceededDialogTitle {
            get {
                return ResourceManager.GetString("RecordImportSucceededDialogTitle", resourceCulture);
            }
        }
        
        public static string RefreshVersionButtonToolTip_Content {
            get {
                return ResourceManager.GetString("RefreshVersionButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string RemoveDevSetConfigButtonToolTip_Content {
            get {
                return ResourceManager.GetString("RemoveDevSetConfigButtonToolTip_Content", resourceCulture);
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
        
        public static string ResetLeftDeviceButton_Content {
            get {
                return ResourceManager.GetString("ResetLeftDeviceButton_Content", resourceCulture);
            }
        }
        
        public static string ResetLeftDeviceButtonToolTip_Content {
            get {
                return ResourceManager.GetString("ResetLeftDeviceButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string ResetRightDeviceButton_Content {
            get {
                return ResourceManager.GetString("ResetRightDeviceButton_Content", resourceCulture);
            }
        }
        
        public static string ResetRightDeviceButtonToolTip_Content {
            get {
                return ResourceManager.GetString("ResetRightDeviceButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string ResetUSBDeviceButton_Content {
            get {
                return ResourceManager.GetString("ResetUSBDeviceButton_Content", resourceCulture);
            }
        }
        
        public static string ResetUSBDeviceButtonToolTip_Content {
            get {
                return ResourceManager.GetString("ResetUSBDeviceButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string RightDeviceId_Header {
            get {
                return ResourceManager.GetString("RightDeviceId_Header", resourceCulture);
            }
        }
        
        public static string RightDeviceIdToolTip_Content {
            get {
                return ResourceManager.GetString("RightDeviceIdToolTip_Content", resourceCulture);
            }
        }
        
        public static string RightDeviceIdUnselected {
            get {
                return ResourceManager.GetString("RightDeviceIdUnselected", resourceCulture);
            }
        }
        
        public static string RightDeviceName_Header {
            get {
                return ResourceManager.GetString("RightDeviceName_Header", resourceCulture);
            }
        }
        
        public static string RightDeviceNameToolTip_Content {
            get {
                return ResourceManager.GetString("RightDeviceNameToolTip_Content", resourceCulture);
            }
        }
        
        public static string RightDeviceNameUnselected {
            get {
                return ResourceManager.GetString("RightDeviceNameUnselected", resourceCulture);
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
        
        public static string SaveDevSetConfigButtonLabel_Text {
            get {
                return ResourceManager.GetString("SaveDevSetConfigButtonLabel_Text", resourceCulture);
            }
        }
        
        public static string SaveDevSetConfigButtonTooltip_Content {
            get {
                return ResourceManager.GetString("SaveDevSetConfigButtonTooltip_Content", resourceCulture);
            }
        }
        
        public static string SaveExportDialogTitle {
            get {
                return ResourceManager.GetString("SaveExportDialogTitle", resourceCulture);
            }
        }
        
        public static string SaveExportWarningFileInUseDialogText {
            get {
                return ResourceManager.GetString("SaveExportWarningFileInUseDialogText", resourceCulture);
            }
        }
        
        public static string SaveExportWarningFileInUseDialogTitle {
            get {
                return ResourceManager.GetString("SaveExportWarningFileInUseDialogTitle", resourceCulture);
            }
        }
        
        public static string ScanCycleInMsLabel_Text {
            get {
                return ResourceManager.GetString("ScanCycleInMsLabel_Text", resourceCulture);
            }
        }
        
        public static string ScanCycleInMsToolTip_Content {
            get {
                return ResourceManager.GetString("ScanCycleInMsToolTip_Content", resourceCulture);
            }
        }
        
        public static string ScanCycleSettingLabel_Text {
            get {
                return ResourceManager.GetString("ScanCycleSettingLabel_Text", resourceCulture);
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
        
        public static string SelectLeftDeviceButton_Content {
            get {
                return ResourceManager.GetString("SelectLeftDeviceButton_Content", resourceCulture);
            }
        }
        
        public static string SelectLeftDeviceButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SelectLeftDeviceButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string SelectRightDeviceButton_Content {
            get {
                return ResourceManager.GetString("SelectRightDeviceButton_Content", resourceCulture);
            }
        }
        
        public static string SelectRightDeviceButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SelectRightDeviceButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string SelectUSBDeviceButton_Content {
            get {
                return ResourceManager.GetString("SelectUSBDeviceButton_Content", resourceCulture);
            }
        }
        
        public static string SelectUSBDeviceButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SelectUSBDeviceButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string SensorInfoLabel {
            get {
                return ResourceManager.GetString("SensorInfoLabel", resourceCulture);
            }
        }
        
        public static string SensorPosLeft {
            get {
                return ResourceManager.GetString("SensorPosLeft", resourceCulture);
            }
        }
        
        public static string SensorPosRight {
            get {
                return ResourceManager.GetString("SensorPosRight", resourceCulture);
            }
        }
        
        public static string SerialPortReadTimeout_Header {
            get {
                return ResourceManager.GetString("SerialPortReadTimeout_Header", resourceCulture);
            }
        }
        
        public static string SerialPortReadTimeoutToolTip_Content {
            get {
                return ResourceManager.GetString("SerialPortReadTimeoutToolTip_Content", resourceCulture);
            }
        }
        
        public static string SerialPortWriteTimeoutHeader {
            get {
                return ResourceManager.GetString("SerialPortWriteTimeoutHeader", resourceCulture);
            }
        }
        
        public static string SerialPortWriteTimeoutToolTip_Content {
            get {
                return ResourceManager.GetString("SerialPortWriteTimeoutToolTip_Content", resourceCulture);
            }
        }
        
        public static string SetChannelFailedDialogText {
            get {
                return ResourceManager.GetString("SetChannelFailedDialogText", resourceCulture);
            }
        }
        
        public static string SetChannelFailedDialogTitle {
            get {
                return ResourceManager.GetString("SetChannelFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string SetupPivotHeader_Text {
            get {
                return ResourceManager.GetString("SetupPivotHeader_Text", resourceCulture);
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
        
        public static string SoftwareUpdateButton_Content1 {
            get {
                return ResourceManager.GetString("SoftwareUpdateButton_Content1", resourceCulture);
            }
        }
        
        public static string SoftwareUpdateButton_Content2 {
            get {
                return ResourceManager.GetString("SoftwareUpdateButton_Content2", resourceCulture);
            }
        }
        
        public static string SoftwareUpdateButton_ToolTip {
            get {
                return ResourceManager.GetString("SoftwareUpdateButton_ToolTip", resourceCulture);
            }
        }
        
        public static string SoftwareUpdateInfoButton_Content {
            get {
                return ResourceManager.GetString("SoftwareUpdateInfoButton_Content", resourceCulture);
            }
        }
        
        public static string SoftwareUpdateInfoButton_ToolTip {
            get {
                return ResourceManager.GetString("SoftwareUpdateInfoButton_ToolTip", resourceCulture);
            }
        }
        
        public static string SoftwareUpdateMarker_ToolTip {
            get {
                return ResourceManager.GetString("SoftwareUpdateMarker_ToolTip", resourceCulture);
            }
        }
        
        public static string StopBitsComboBoxLabel_Text {
            get {
                return ResourceManager.GetString("StopBitsComboBoxLabel_Text", resourceCulture);
            }
        }
        
        public static string StopBitsComboBoxToolTip_Content {
            get {
                return ResourceManager.GetString("StopBitsComboBoxToolTip_Content", resourceCulture);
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
        
        public static string UndoRemoveDeviceSetToolTip {
            get {
                return ResourceManager.GetString("UndoRemoveDeviceSetToolTip", resourceCulture);
            }
        }
        
        public static string UpdateFirmwaretDialogFilter {
            get {
                return ResourceManager.GetString("UpdateFirmwaretDialogFilter", resourceCulture);
            }
        }
        
        public static string UpdateInfoString_ADDRESS_0 {
            get {
                return ResourceManager.GetString("UpdateInfoString_ADDRESS_0", resourceCulture);
            }
        }
        
        public static string UpdateInfoString_ADDRESS_1 {
            get {
                return ResourceManager.GetString("UpdateInfoString_ADDRESS_1", resourceCulture);
            }
        }
        
        public static string UpdateInfoString_ADDRESS_2 {
            get {
                return ResourceManager.GetString("UpdateInfoString_ADDRESS_2", resourceCulture);
            }
        }
        
        public static string UpdateInfoString_SINGLE {
            get {
                return ResourceManager.GetString("UpdateInfoString_SINGLE", resourceCulture);
            }
        }
        
        public static string UpdateInfoString_TARGET_Comm {
            get {
                return ResourceManager.GetString("UpdateInfoString_TARGET_Comm", resourceCulture);
            }
        }
        
        public static string UpdateInfoString_TARGET_uC {
            get {
                return ResourceManager.GetString("UpdateInfoString_TARGET_uC", resourceCulture);
            }
        }
        
        public static string UpdatePivotHeader_Text {
            get {
                return ResourceManager.GetString("UpdatePivotHeader_Text", resourceCulture);
            }
        }
        
        public static string UpdateResultAvoided {
            get {
                return ResourceManager.GetString("UpdateResultAvoided", resourceCulture);
            }
        }
        
        public static string UpdateResultCanceled {
            get {
                return ResourceManager.GetString("UpdateResultCanceled", resourceCulture);
            }
        }
        
        public static string UpdateResultFailed {
            get {
                return ResourceManager.GetString("UpdateResultFailed", resourceCulture);
            }
        }
        
        public static string UpdateResultSucceeded {
            get {
                return ResourceManager.GetString("UpdateResultSucceeded", resourceCulture);
            }
        }
        
        public static string UpdateResultUnknown {
            get {
                return ResourceManager.GetString("UpdateResultUnknown", resourceCulture);
            }
        }
        
        public static string UseIMUDataLabel_Text {
            get {
                return ResourceManager.GetString("UseIMUDataLabel_Text", resourceCulture);
            }
        }
        
        public static string UseIMUDataToolTip_Content {
            get {
                return ResourceManager.GetString("UseIMUDataToolTip_Content", resourceCulture);
            }
        }
        
        public static string UserFilterSettingsLabel_Text {
            get {
                return ResourceManager.GetString("UserFilterSettingsLabel_Text", resourceCulture);
            }
        }
        
        public static string UserResetDialogsButton_Text {
            get {
                return ResourceManager.GetString("UserResetDialogsButton_Text", resourceCulture);
            }
        }
        
        public static string UserResetDialogsButton_Tooltip {
            get {
                return ResourceManager.GetString("UserResetDialogsButton_Tooltip", resourceCulture);
            }
        }
        
        public static string UserResetLabel_Text {
            get {
                return ResourceManager.GetString("UserResetLabel_Text", resourceCulture);
            }
        }
        
        public static string UserResetLiveMarkerButton_Text {
            get {
                return ResourceManager.GetString("UserResetLiveMarkerButton_Text", resourceCulture);
            }
        }
        
        public static string UserResetLiveMarkerButton_Tooltip {
            get {
                return ResourceManager.GetString("UserResetLiveMarkerButton_Tooltip", resourceCulture);
            }
        }
        
        public static string VersionClientInfoLabel_Text {
            get {
                return ResourceManager.GetString("VersionClientInfoLabel_Text", resourceCulture);
            }
        }
        
        public static string VersionInfoFWTargetLabel {
            get {
                return ResourceManager.GetString("VersionInfoFWTargetLabel", resourceCulture);
            }
        }
        
        public static string VersionMasterInfoLabel_Text {
            get {
                return ResourceManager.GetString("VersionMasterInfoLabel_Text", resourceCulture);
            }
        }
        
        public static string VersionSensorInfoLabel_Text {
            get {
                return ResourceManager.GetString("VersionSensorInfoLabel_Text", resourceCulture);
            }
        }
        
        public static string VersionSWInfoLabel_Text {
            get {
                return ResourceManager.GetString("VersionSWInfoLabel_Text", resourceCulture);
            }
        }

        public static string VisualizationThresholdsLabel_Text {
            get {
                return ResourceManager.GetString("VisualizationThresholdsLabel_Text", resourceCulture);
            }
        }
        
        public static string VisuPressInstanceIdLabel_Text {
            get {
                return ResourceManager.GetString("VisuPressInstanceIdLabel_Text", resourceCulture);
            }
        }
        
        public static string VisuPressInstanceIdToolTip_Content {
            get {
                return ResourceManager.GetString("VisuPressInstanceIdToolTip_Content", resourceCulture);
            }
        }
        
        public static string VisuPressName {
            get {
                return ResourceManager.GetString("VisuPressName", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageDeviceVersionCheck {
            get {
                return ResourceManager.GetString("WaitScreenMessageDeviceVersionCheck", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageExportDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMessageExportDatabase", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageExportOldDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMessageExportOldDatabase", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageExtractUpdateFile {
            get {
                return ResourceManager.GetString("WaitScreenMessageExtractUpdateFile", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageImportDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMessageImportDatabase", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageImportOldDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMessageImportOldDatabase", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageLoadingClientSetCfgs {
            get {
                return ResourceManager.GetString("WaitScreenMessageLoadingClientSetCfgs", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageReadUpdateFile {
            get {
                return ResourceManager.GetString("WaitScreenMessageReadUpdateFile", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageUpdateFinishedWaitForRestart {
            get {
                return ResourceManager.GetString("WaitScreenMessageUpdateFinishedWaitForRestart", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageUpdateRunning {
            get {
                return ResourceManager.GetString("WaitScreenMessageUpdateRunning", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageUpdateSearchDevices_Clients {
            get {
                return ResourceManager.GetString("WaitScreenMessageUpdateSearchDevices_Clients", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageUpdateSearchDevices_Master {
            get {
                return ResourceManager.GetString("WaitScreenMessageUpdateSearchDevices_Master", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_DataBaseServerCheck {
            get {
                return ResourceManager.GetString("WaitScreenMsg_DataBaseServerCheck", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_PairingInProgress {
            get {
                return ResourceManager.GetString("WaitScreenMsg_PairingInProgress", resourceCulture);
            }
        }
        
        public static string WifiChannelList {
            get {
                return ResourceManager.GetString("WifiChannelList", resourceCulture);
            }
        }
        
        public static string WriteAccessTimeout_Header {
            get {
                return ResourceManager.GetString("WriteAccessTimeout_Header", resourceCulture);
            }
        }
        
        public static string WriteAccessTimeoutToolTip_Content {
            get {
                return ResourceManager.GetString("WriteAccessTimeoutToolTip_Content", resourceCulture);
            }
        }
    }
}

namespace VisuPress.Properties {
    /// <summary>
    /// This class is generated from a .resx file by StronglyTypedResourceBuilder, and hand edits
    /// are lost when it is regenerated. Add, rename or remove texts in the .resx instead. Every
    /// member is static, so one culture setting covers the whole application.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class VisuPressMainWindow {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal VisuPressMainWindow() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created lazily and without a lock. Concurrent first calls can
                // each build one, and the later assignment wins. Both instances read the same
                // embedded data, so callers see the same texts.
                if ((resourceMan == null)) {
                    // The base name here must exactly equal the manifest name of the embedded
                    // .resources file in this assembly. It is looked up by this string, not by the
                    // namespace of the class. If the resource is moved or renamed without
                    // updating this string, the first GetString call throws
                    // MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VisuPress.VisuPressResX.OSV_Build.VisuPressMainWindow", typeof(VisuPressMainWindow).Assembly);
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
        
        /// <summary>
        /// Icon entries are stored as ordinary strings and fetched through the same culture-aware
        /// lookup as visible texts. A culture-specific .resx can therefore override them too.
        /// </summary>
        public static string AddMasterData_MenuItem_Icon {
            get {
                // GetString walks the culture fallback chain down to the neutral resources. It
                // returns null, rather than throwing, when the key is absent everywhere, and
                // callers must tolerate that. The key is matched as written, so the spelling in
                // the .resx and here must stay identical.
                return ResourceManager.GetString("AddMasterData_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string AddMasterDataMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("AddMasterDataMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string AddMasterDataMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("AddMasterDataMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling "Allready" because lookup is by exact name. Correcting it in
        /// only one place would make this property return null.
        /// </summary>
        public static string AllreadyDownloadedTooltipText {
            get {
                return ResourceManager.GetString("AllreadyDownloadedTooltipText", resourceCulture);
            }
        }
        
        public static string BadSignal {
            get {
                return ResourceManager.GetString("BadSignal", resourceCulture);
            }
        }
        
        public static string CalibrationWizardFinishText_TaraOnly {
            get {
                return ResourceManager.GetString("CalibrationWizardFinishText_TaraOnly", resourceCulture);
            }
        }
        
        public static string CalibrationWizardHeadline_Text_TaraOnly {
            get {
                return ResourceManager.GetString("CalibrationWizardHeadline_Text_TaraOnly", resourceCulture);
            }
        }
        
        public static string CalibrationWizardPleaseWaitText_TaraOnly {
            get {
                return ResourceManager.GetString("CalibrationWizardPleaseWaitText_TaraOnly", resourceCulture);
            }
        }
        
        public static string CalibrationWizardPreparationText_TaraOnly {
            get {
                return ResourceManager.GetString("CalibrationWizardPreparationText_TaraOnly", resourceCulture);
            }
        }
        
        public static string CalibrationWizardResetText_TaraOnly {
            get {
                return ResourceManager.GetString("CalibrationWizardResetText_TaraOnly", resourceCulture);
            }
        }
        
        public static string ChooseRecordHandlingHeadlineText {
            get {
                return ResourceManager.GetString("ChooseRecordHandlingHeadlineText", resourceCulture);
            }
        }
        
        public static string CloseHelpButton_Content {
            get {
                return ResourceManager.GetString("CloseHelpButton_Content", resourceCulture);
            }
        }
        
        public static string CloseHelpButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CloseHelpButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string CloseQuickstartButton_Content {
            get {
                return ResourceManager.GetString("CloseQuickstartButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling "Comparision" because lookup is by exact name. The .resx
        /// entry must carry the same spelling.
        /// </summary>
        public static string ComparisionModeCurrent {
            get {
                return ResourceManager.GetString("ComparisionModeCurrent", resourceCulture);
            }
        }
        
        public static string ComparisionModeReference {
            get {
                return ResourceManager.GetString("ComparisionModeReference", resourceCulture);
            }
        }
        
        public static string ComparisionModeWindowsTitlePart {
            get {
                return ResourceManager.GetString("ComparisionModeWindowsTitlePart", resourceCulture);
            }
        }
        
        public static string ConnectionScreen_InitUsbDeviceFailedText {
            get {
                return ResourceManager.GetString("ConnectionScreen_InitUsbDeviceFailedText", resourceCulture);
            }
        }
        
        public static string ConnectionScreen_InitUsbDeviceFailedTitle {
            get {
                return ResourceManager.GetString("ConnectionScreen_InitUsbDeviceFailedTitle", resourceCulture);
            }
        }
        
        public static string ConnectionScreenClientTooltip_Found_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenClientTooltip_Found_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenClientTooltip_NotFound_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenClientTooltip_NotFound_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenClientTooltip_UnknownFound_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenClientTooltip_UnknownFound_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenHeader_ConnectionStateFlagToolTip_Content {
            get {
                return ResourceManager.GetString("ConnectionScreenHeader_ConnectionStateFlagToolTip_Content", resourceCulture);
            }
        }
        
        public static string ConnectionScreenHeader_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenHeader_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenHeader_Text_WithDevSetCfg {
            get {
                return ResourceManager.GetString("ConnectionScreenHeader_Text_WithDevSetCfg", resourceCulture);
            }
        }
        
        public static string ConnectionScreenHeaderMultiRecordDownload_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenHeaderMultiRecordDownload_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenHeaderRecordDownload_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenHeaderRecordDownload_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMasterTooltip_Found_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenMasterTooltip_Found_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMasterTooltip_NotFound_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenMasterTooltip_NotFound_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMasterTooltip_UnknownFound_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenMasterTooltip_UnknownFound_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_CheckClients {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_CheckClients", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_CheckMasters {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_CheckMasters", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_ClientNotCompatible {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_ClientNotCompatible", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_Initializing {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_Initializing", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_InitializingUsbDevice {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_InitializingUsbDevice", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_LoadCurrentSetup {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_LoadCurrentSetup", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_MasterNotCompatible {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_MasterNotCompatible", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_MeasuringPossible {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_MeasuringPossible", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_MeasuringPossibleButBadSignal {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_MeasuringPossibleButBadSignal", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_MeasuringPossibleButMissingClient {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_MeasuringPossibleButMissingClient", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_NoMasterSelected {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_NoMasterSelected", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_NoUsbDeviceFound {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_NoUsbDeviceFound", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_PairingFail {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_PairingFail", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_PairingStarted {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_PairingStarted", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_PairingSuccess {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_PairingSuccess", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_PlsConnectSensors {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_PlsConnectSensors", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_PowerOnOrStartPairing {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_PowerOnOrStartPairing", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_SensorNotCompatible {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_SensorNotCompatible", resourceCulture);
            }
        }
        
        public static string ConnectionScreenMsg_StartMaster {
            get {
                return ResourceManager.GetString("ConnectionScreenMsg_StartMaster", resourceCulture);
            }
        }
        
        public static string ConnectionScreenSensorTooltip_Found_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenSensorTooltip_Found_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenSensorTooltip_NotFound_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenSensorTooltip_NotFound_Text", resourceCulture);
            }
        }
        
        public static string ConnectionScreenSensorTooltip_UnknownFound_Text {
            get {
                return ResourceManager.GetString("ConnectionScreenSensorTooltip_UnknownFound_Text", resourceCulture);
            }
        }
        
        public static string DeviceConnectionCancelButton_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionCancelButton_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionCancelButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionCancelButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionCloseButton_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionCloseButton_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionMultiRecordDownloadOkayButton_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionMultiRecordDownloadOkayButton_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionOkayButton_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionOkayButton_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionOkayButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionOkayButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionOkayRecordDownloadButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionOkayRecordDownloadButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string DeviceConnectionRecordDownloadOkayButton_Content {
            get {
                return ResourceManager.GetString("DeviceConnectionRecordDownloadOkayButton_Content", resourceCulture);
            }
        }
        
        public static string DeviceSaveButton_Content {
            get {
                return ResourceManager.GetString("DeviceSaveButton_Content", resourceCulture);
            }
        }
        
        public static string DeviceSaveButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DeviceSaveButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string DeviceSelectionCancelButton_Content {
            get {
                return ResourceManager.GetString("DeviceSelectionCancelButton_Content", resourceCulture);
            }
        }
        
        public static string DeviceSelectionCancelButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DeviceSelectionCancelButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string DeviceSelectionDescription_Text {
            get {
                return ResourceManager.GetString("DeviceSelectionDescription_Text", resourceCulture);
            }
        }
        
        public static string DeviceSelectionScreenHeader_Text {
            get {
                return ResourceManager.GetString("DeviceSelectionScreenHeader_Text", resourceCulture);
            }
        }
        
        public static string DownloadableTooltipText {
            get {
                return ResourceManager.GetString("DownloadableTooltipText", resourceCulture);
            }
        }
        
        public static string DownloadFilesAbortedDialogText {
            get {
                return ResourceManager.GetString("DownloadFilesAbortedDialogText", resourceCulture);
            }
        }
        
        public static string DownloadFilesAbortedDialogTitle {
            get {
                return ResourceManager.GetString("DownloadFilesAbortedDialogTitle", resourceCulture);
            }
        }
        
        public static string DownloadFilesFailedDialogText {
            get {
                return ResourceManager.GetString("DownloadFilesFailedDialogText", resourceCulture);
            }
        }
        
        public static string DownloadFilesFailedDialogTitle {
            get {
                return ResourceManager.GetString("DownloadFilesFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string DownloadFilesFailedSpecificDialogText {
            get {
                return ResourceManager.GetString("DownloadFilesFailedSpecificDialogText", resourceCulture);
            }
        }
        
        public static string DownloadFilesSuccessDialogText {
            get {
                return ResourceManager.GetString("DownloadFilesSuccessDialogText", resourceCulture);
            }
        }
        
        public static string DownloadFilesSuccessDialogTitle {
            get {
                return ResourceManager.GetString("DownloadFilesSuccessDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorMasterDataNotFoundDialogText {
            get {
                return ResourceManager.GetString("ErrorMasterDataNotFoundDialogText", resourceCulture);
            }
        }
        
        public static string ErrorMasterDataNotFoundDialogTitle {
            get {
                return ResourceManager.GetString("ErrorMasterDataNotFoundDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorReadFilesDialogText {
            get {
                return ResourceManager.GetString("ErrorReadFilesDialogText", resourceCulture);
            }
        }
        
        public static string ErrorReadFilesDialogTitle {
            get {
                return ResourceManager.GetString("ErrorReadFilesDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorRecordDataNotFoundDialogText {
            get {
                return ResourceManager.GetString("ErrorRecordDataNotFoundDialogText", resourceCulture);
            }
        }
        
        public static string ErrorRecordDataNotFoundDialogTitle {
            get {
                return ResourceManager.GetString("ErrorRecordDataNotFoundDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorRecordListEmptyDialogText {
            get {
                return ResourceManager.GetString("ErrorRecordListEmptyDialogText", resourceCulture);
            }
        }
        
        public static string ErrorRecordListEmptyDialogTitle {
            get {
                return ResourceManager.GetString("ErrorRecordListEmptyDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorRejectFunctionCallDialogText {
            get {
                return ResourceManager.GetString("ErrorRejectFunctionCallDialogText", resourceCulture);
            }
        }
        
        public static string ErrorRejectFunctionCallDialogTitle {
            get {
                return ResourceManager.GetString("ErrorRejectFunctionCallDialogTitle", resourceCulture);
            }
        }
        
        public static string ErrorRemoveFilesDialogText {
            get {
                return ResourceManager.GetString("ErrorRemoveFilesDialogText", resourceCulture);
            }
        }
        
        public static string ErrorRemoveFilesDialogTitle {
            get {
                return ResourceManager.GetString("ErrorRemoveFilesDialogTitle", resourceCulture);
            }
        }
        
        public static string FastSaveButton_Content {
            get {
                return ResourceManager.GetString("FastSaveButton_Content", resourceCulture);
            }
        }
        
        public static string FastSaveButtonToolTip_Content {
            get {
                return ResourceManager.GetString("FastSaveButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string FileDownloadSelectionCancelButton_Content {
            get {
                return ResourceManager.GetString("FileDownloadSelectionCancelButton_Content", resourceCulture);
            }
        }
        
        public static string FileDownloadSelectionCancelButtonToolTip_Content {
            get {
                return ResourceManager.GetString("FileDownloadSelectionCancelButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        /// The name marks this entry as a format string. Any placeholders in the translated texts
        /// must stay consistent with the arguments the caller passes to string.Format. A mismatch
        /// throws FormatException at run time, not at build time.
        /// </summary>
        public static string FileDownloadSelectionDescription_Format {
            get {
                return ResourceManager.GetString("FileDownloadSelectionDescription_Format", resourceCulture);
            }
        }
        
        public static string FileDownloadSelectionDownloadButton_Content {
            get {
                return ResourceManager.GetString("FileDownloadSelectionDownloadButton_Content", resourceCulture);
            }
        }
        
        public static string FileDownloadSelectionDownloadButtonToolTip_Content {
            get {
                return ResourceManager.GetString("FileDownloadSelectionDownloadButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string FileDownloadSelectionRemoveButton_Content {
            get {
                return ResourceManager.GetString("FileDownloadSelectionRemoveButton_Content", resourceCulture);
            }
        }
        
        public static string FileDownloadSelectionRemoveButtonToolTip_Content {
            get {
                return ResourceManager.GetString("FileDownloadSelectionRemoveButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string FileDownloadSelectionScreenHeaderText {
            get {
                return ResourceManager.GetString("FileDownloadSelectionScreenHeaderText", resourceCulture);
            }
        }
        
        public static string GoodSignal {
            get {
                return ResourceManager.GetString("GoodSignal", resourceCulture);
            }
        }
        
        public static string GrantAccessRightsFailedDialogExtTitle {
            get {
                return ResourceManager.GetString("GrantAccessRightsFailedDialogExtTitle", resourceCulture);
            }
        }
        
        public static string GrantAccessRightsFailedDialogText {
            get {
                return ResourceManager.GetString("GrantAccessRightsFailedDialogText", resourceCulture);
            }
        }
        
        public static string GrantAccessRightsFailedDialogTitle {
            get {
                return ResourceManager.GetString("GrantAccessRightsFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string GrantAccessRightsFailedExtDialogText {
            get {
                return ResourceManager.GetString("GrantAccessRightsFailedExtDialogText", resourceCulture);
            }
        }
        
        public static string GrantAccessRightsSuccessDialogText {
            get {
                return ResourceManager.GetString("GrantAccessRightsSuccessDialogText", resourceCulture);
            }
        }
        
        public static string GrantAccessRightsSuccessDialogTitle {
            get {
                return ResourceManager.GetString("GrantAccessRightsSuccessDialogTitle", resourceCulture);
            }
        }
        
        public static string HamburgerButtonToolTip_Content {
            get {
                return ResourceManager.GetString("HamburgerButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string Help_MenuItem_Icon {
            get {
                return ResourceManager.GetString("Help_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string HelpMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("HelpMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string HelpMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("HelpMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string LanguageChangedDialog_ButtonCancelText {
            get {
                return ResourceManager.GetString("LanguageChangedDialog_ButtonCancelText", resourceCulture);
            }
        }
        
        public static string LanguageChangedDialog_ButtonOkText {
            get {
                return ResourceManager.GetString("LanguageChangedDialog_ButtonOkText", resourceCulture);
            }
        }
        
        public static string LanguageChangedDialogText {
            get {
                return ResourceManager.GetString("LanguageChangedDialogText", resourceCulture);
            }
        }
        
        public static string LanguageChangedDialogTitle {
            get {
                return ResourceManager.GetString("LanguageChangedDialogTitle", resourceCulture);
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
        
        public static string MasterDataDetails_MenuItem_Icon {
            get {
                return ResourceManager.GetString("MasterDataDetails_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string MasterDataDetailsMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("MasterDataDetailsMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string MasterDataDetailsMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("MasterDataDetailsMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string MasterDataOverview_MenuItem_Icon {
            get {
                return ResourceManager.GetString("MasterDataOverview_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string MasterDataOverviewMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("MasterDataOverviewMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string MasterDataOverviewMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("MasterDataOverviewMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string News_MenuItem_Icon {
            get {
                return ResourceManager.GetString("News_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string News_MenuItem_Update_Icon {
            get {
                return ResourceManager.GetString("News_MenuItem_Update_Icon", resourceCulture);
            }
        }
        
        public static string NewsMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("NewsMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string NewsMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("NewsMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string NoInformationAvailable {
            get {
                return ResourceManager.GetString("NoInformationAvailable", resourceCulture);
            }
        }
        
        public static string NotDownloadable_WrongPatient_TooltipText {
            get {
                return ResourceManager.GetString("NotDownloadable_WrongPatient_TooltipText", resourceCulture);
            }
        }
        
        public static string NotDownloadable_WrongPatientAndSensor_TooltipText {
            get {
                return ResourceManager.GetString("NotDownloadable_WrongPatientAndSensor_TooltipText", resourceCulture);
            }
        }
        
        public static string NotDownloadable_WrongSensor_TooltipText {
            get {
                return ResourceManager.GetString("NotDownloadable_WrongSensor_TooltipText", resourceCulture);
            }
        }
        
        public static string NotGoodSignal {
            get {
                return ResourceManager.GetString("NotGoodSignal", resourceCulture);
            }
        }
        
        public static string OkayRemoveFilesDialogText {
            get {
                return ResourceManager.GetString("OkayRemoveFilesDialogText", resourceCulture);
            }
        }
        
        public static string PageTitleTextLoading {
            get {
                return ResourceManager.GetString("PageTitleTextLoading", resourceCulture);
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
        
        public static string PDFOpenFailedDialogText {
            get {
                return ResourceManager.GetString("PDFOpenFailedDialogText", resourceCulture);
            }
        }
        
        public static string PDFOpenFailedDialogTitle {
            get {
                return ResourceManager.GetString("PDFOpenFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string PerfectSignal {
            get {
                return ResourceManager.GetString("PerfectSignal", resourceCulture);
            }
        }
        
        public static string PleaseConnect_Text {
            get {
                return ResourceManager.GetString("PleaseConnect_Text", resourceCulture);
            }
        }
        
        public static string PlantaPress_Measurement_MenuItem_Icon {
            get {
                return ResourceManager.GetString("PlantaPress_Measurement_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string PlantaPress_MeasurementMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("PlantaPress_MeasurementMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string PlantaPress_MeasurementMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("PlantaPress_MeasurementMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string PlantaPress_SensorImageTooltipText {
            get {
                return ResourceManager.GetString("PlantaPress_SensorImageTooltipText", resourceCulture);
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
        
        public static string QueryRestartAsAdminDialog_ButtonCancelText {
            get {
                return ResourceManager.GetString("QueryRestartAsAdminDialog_ButtonCancelText", resourceCulture);
            }
        }
        
        public static string QueryRestartAsAdminDialog_ButtonOkText {
            get {
                return ResourceManager.GetString("QueryRestartAsAdminDialog_ButtonOkText", resourceCulture);
            }
        }
        
        public static string QueryRestartAsAdminDialogText {
            get {
                return ResourceManager.GetString("QueryRestartAsAdminDialogText", resourceCulture);
            }
        }
        
        public static string QueryRestartAsAdminDialogTitle {
            get {
                return ResourceManager.GetString("QueryRestartAsAdminDialogTitle", resourceCulture);
            }
        }
        
        public static string QueryShowDatasetDialogText {
            get {
                return ResourceManager.GetString("QueryShowDatasetDialogText", resourceCulture);
            }
        }
        
        public static string QueryShowDatasetDialogTitle {
            get {
                return ResourceManager.GetString("QueryShowDatasetDialogTitle", resourceCulture);
            }
        }
        
        public static string QueryShowRecordDialogText {
            get {
                return ResourceManager.GetString("QueryShowRecordDialogText", resourceCulture);
            }
        }
        
        public static string QueryShowRecordDialogTitle {
            get {
                return ResourceManager.GetString("QueryShowRecordDialogTitle", resourceCulture);
            }
        }
        
        public static string Quickstart_MenuItem_Icon {
            get {
                return ResourceManager.GetString("Quickstart_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string QuickstartMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("QuickstartMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string QuickstartMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("QuickstartMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        /// Client0 and Client1 are separate keys, not one indexed text. Supporting another client
        /// index needs a new .resx entry and a regenerated property.
        /// </summary>
        public static string RecordFoundOnClient0Tooltip {
            get {
                return ResourceManager.GetString("RecordFoundOnClient0Tooltip", resourceCulture);
            }
        }
        
        public static string RecordFoundOnClient1Tooltip {
            get {
                return ResourceManager.GetString("RecordFoundOnClient1Tooltip", resourceCulture);
            }
        }
        
        public static string RecordNotFoundOnClient0Tooltip {
            get {
                return ResourceManager.GetString("RecordNotFoundOnClient0Tooltip", resourceCulture);
            }
        }
        
        public static string RecordNotFoundOnClient1Tooltip {
            get {
                return ResourceManager.GetString("RecordNotFoundOnClient1Tooltip", resourceCulture);
            }
        }
        
        public static string RecordSelectionCancelButton_Content {
            get {
                return ResourceManager.GetString("RecordSelectionCancelButton_Content", resourceCulture);
            }
        }
        
        public static string RecordSelectionCancelButtonToolTip_Content {
            get {
                return ResourceManager.GetString("RecordSelectionCancelButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string RecordSelectionDescription_Text {
            get {
                return ResourceManager.GetString("RecordSelectionDescription_Text", resourceCulture);
            }
        }
        
        public static string RecordSelectionScreen_DateTimeLabel_TooltipText {
            get {
                return ResourceManager.GetString("RecordSelectionScreen_DateTimeLabel_TooltipText", resourceCulture);
            }
        }
        
        public static string RecordSelectionScreen_LastRemark_TooltipText {
            get {
                return ResourceManager.GetString("RecordSelectionScreen_LastRemark_TooltipText", resourceCulture);
            }
        }
        
        public static string RecordSelectionScreen_MenuItemDelete_Text {
            get {
                return ResourceManager.GetString("RecordSelectionScreen_MenuItemDelete_Text", resourceCulture);
            }
        }
        
        public static string RecordSelectionScreen_MenuItemDelete_TooltipText {
            get {
                return ResourceManager.GetString("RecordSelectionScreen_MenuItemDelete_TooltipText", resourceCulture);
            }
        }
        
        public static string RecordSelectionScreen_MenuItemOpen_Text {
            get {
                return ResourceManager.GetString("RecordSelectionScreen_MenuItemOpen_Text", resourceCulture);
            }
        }
        
        public static string RecordSelectionScreen_MenuItemOpen_TooltipText {
            get {
                return ResourceManager.GetString("RecordSelectionScreen_MenuItemOpen_TooltipText", resourceCulture);
            }
        }
        
        public static string RecordSelectionScreen_RecordDescription_TooltipText {
            get {
                return ResourceManager.GetString("RecordSelectionScreen_RecordDescription_TooltipText", resourceCulture);
            }
        }
        
        public static string RemoveAllFileDialogText {
            get {
                return ResourceManager.GetString("RemoveAllFileDialogText", resourceCulture);
            }
        }
        
        public static string RemoveDownloadedFileDialogText {
            get {
                return ResourceManager.GetString("RemoveDownloadedFileDialogText", resourceCulture);
            }
        }
        
        public static string RemoveFileDialogTitle {
            get {
                return ResourceManager.GetString("RemoveFileDialogTitle", resourceCulture);
            }
        }
        
        public static string RunAsAdminFailedDialogText {
            get {
                return ResourceManager.GetString("RunAsAdminFailedDialogText", resourceCulture);
            }
        }
        
        public static string RunAsAdminFailedDialogTitle {
            get {
                return ResourceManager.GetString("RunAsAdminFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string SaveFileDialogText {
            get {
                return ResourceManager.GetString("SaveFileDialogText", resourceCulture);
            }
        }
        
        public static string SaveFileDialogTitle {
            get {
                return ResourceManager.GetString("SaveFileDialogTitle", resourceCulture);
            }
        }
        
        public static string SaveFileWarningFileInUseDialogText {
            get {
                return ResourceManager.GetString("SaveFileWarningFileInUseDialogText", resourceCulture);
            }
        }
        
        public static string SaveFileWarningFileInUseDialogTitle {
            get {
                return ResourceManager.GetString("SaveFileWarningFileInUseDialogTitle", resourceCulture);
            }
        }
        
        public static string SaveRecordCancelButton_Content {
            get {
                return ResourceManager.GetString("SaveRecordCancelButton_Content", resourceCulture);
            }
        }
        
        public static string SaveRecordCancelButtonButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SaveRecordCancelButtonButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string SeatMat_Measurement_MenuItem_Icon {
            get {
                return ResourceManager.GetString("SeatMat_Measurement_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string SeatMat_MeasurementMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("SeatMat_MeasurementMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string SeatMat_MeasurementMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("SeatMat_MeasurementMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string SeatMat_SensorImageTooltipText {
            get {
                return ResourceManager.GetString("SeatMat_SensorImageTooltipText", resourceCulture);
            }
        }
        
        public static string SensorDeviceDescription {
            get {
                return ResourceManager.GetString("SensorDeviceDescription", resourceCulture);
            }
        }
        
        public static string SetScanCycleFailedDialogText {
            get {
                return ResourceManager.GetString("SetScanCycleFailedDialogText", resourceCulture);
            }
        }
        
        public static string SetScanCycleFailedDialogTitle {
            get {
                return ResourceManager.GetString("SetScanCycleFailedDialogTitle", resourceCulture);
            }
        }
        
        public static string SetTaraPressureCancelButton_Content {
            get {
                return ResourceManager.GetString("SetTaraPressureCancelButton_Content", resourceCulture);
            }
        }
        
        public static string SetTaraPressureCancelButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SetTaraPressureCancelButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string SetTaraPressureContinueButton_Content {
            get {
                return ResourceManager.GetString("SetTaraPressureContinueButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        /// The _Finish variants sit beside the plain continue texts. This lets the same button show
        /// a different label and tooltip on the wizard's last step without sharing one key.
        /// </summary>
        public static string SetTaraPressureContinueButton_Content_Finish {
            get {
                return ResourceManager.GetString("SetTaraPressureContinueButton_Content_Finish", resourceCulture);
            }
        }
        
        public static string SetTaraPressureContinueButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SetTaraPressureContinueButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string SetTaraPressureContinueButtonToolTip_Content_Finish {
            get {
                return ResourceManager.GetString("SetTaraPressureContinueButtonToolTip_Content_Finish", resourceCulture);
            }
        }
        
        public static string SetTaraPressureResetButton_Content {
            get {
                return ResourceManager.GetString("SetTaraPressureResetButton_Content", resourceCulture);
            }
        }
        
        public static string SetTaraPressureResetButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SetTaraPressureResetButtonToolTip_Content", resourceCulture);
            }
        }
        
        public static string Settings_MenuItem_Icon {
            get {
                return ResourceManager.GetString("Settings_MenuItem_Icon", resourceCulture);
            }
        }
        
        public static string Settings_MenuItem_Update_Icon {
            get {
                return ResourceManager.GetString("Settings_MenuItem_Update_Icon", resourceCulture);
            }
        }
        
        public static string SettingsMenuItemLabel_Text {
            get {
                return ResourceManager.GetString("SettingsMenuItemLabel_Text", resourceCulture);
            }
        }
        
        public static string SettingsMenuItemToolTip_Content {
            get {
                return ResourceManager.GetString("SettingsMenuItemToolTip_Content", resourceCulture);
            }
        }
        
        public static string SoftwareUpdateInfoDialog_Text {
            get {
                return ResourceManager.GetString("SoftwareUpdateInfoDialog_Text", resourceCulture);
            }
        }
        
        public static string SoftwareUpdateInfoDialog_Title {
            get {
                return ResourceManager.GetString("SoftwareUpdateInfoDialog_Title", resourceCulture);
            }
        }
        
        public static string StartingMainWindowPageTitle {
            get {
                return ResourceManager.GetString("StartingMainWindowPageTitle", resourceCulture);
            }
        }
        
        public static string StateOfCharge {
            get {
                return ResourceManager.GetString("StateOfCharge", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling "Unkown" because lookup is by exact name. Renaming it here
        /// without renaming it in the .resx yields null.
        /// </summary>
        public static string UnkownMasterDataText {
            get {
                return ResourceManager.GetString("UnkownMasterDataText", resourceCulture);
            }
        }
        
        public static string USBBlockedErrorDialogText {
            get {
                return ResourceManager.GetString("USBBlockedErrorDialogText", resourceCulture);
            }
        }
        
        public static string USBBlockedErrorDialogTitle {
            get {
                return ResourceManager.GetString("USBBlockedErrorDialogTitle", resourceCulture);
            }
        }
        
        public static string USBResetErrorDialogText {
            get {
                return ResourceManager.GetString("USBResetErrorDialogText", resourceCulture);
            }
        }
        
        public static string USBResetErrorDialogTitle {
            get {
                return ResourceManager.GetString("USBResetErrorDialogTitle", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_LiveDisturbed_Client {
            get {
                return ResourceManager.GetString("ViewModeFlag_LiveDisturbed_Client", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_LiveDisturbed_Master {
            get {
                return ResourceManager.GetString("ViewModeFlag_LiveDisturbed_Master", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_LiveDisturbed_Sensor {
            get {
                return ResourceManager.GetString("ViewModeFlag_LiveDisturbed_Sensor", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_LiveDisturbed_SensorInvalid {
            get {
                return ResourceManager.GetString("ViewModeFlag_LiveDisturbed_SensorInvalid", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_LiveDisturbed_Timeout {
            get {
                return ResourceManager.GetString("ViewModeFlag_LiveDisturbed_Timeout", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_LiveDisturbedToolTip_Content {
            get {
                return ResourceManager.GetString("ViewModeFlag_LiveDisturbedToolTip_Content", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_LiveToolTip_Content {
            get {
                return ResourceManager.GetString("ViewModeFlag_LiveToolTip_Content", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_PlayToolTip_Content {
            get {
                return ResourceManager.GetString("ViewModeFlag_PlayToolTip_Content", resourceCulture);
            }
        }
        
        public static string ViewModeFlag_RecordToolTip_Content {
            get {
                return ResourceManager.GetString("ViewModeFlag_RecordToolTip_Content", resourceCulture);
            }
        }
        
        public static string WaitScreenDefault_CancelButton_ContentText {
            get {
                return ResourceManager.GetString("WaitScreenDefault_CancelButton_ContentText", resourceCulture);
            }
        }
        
        public static string WaitScreenDefault_CancelButton_TooltipText {
            get {
                return ResourceManager.GetString("WaitScreenDefault_CancelButton_TooltipText", resourceCulture);
            }
        }
        
        public static string WaitScreenMessageImportDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMessageImportDatabase", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_CleaningDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMsg_CleaningDatabase", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_ConnectingDevices {
            get {
                return ResourceManager.GetString("WaitScreenMsg_ConnectingDevices", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_DeleteData {
            get {
                return ResourceManager.GetString("WaitScreenMsg_DeleteData", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_DiscardChanges {
            get {
                return ResourceManager.GetString("WaitScreenMsg_DiscardChanges", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_HandleDeleteDownload {
            get {
                return ResourceManager.GetString("WaitScreenMsg_HandleDeleteDownload", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_HandleDownload {
            get {
                return ResourceManager.GetString("WaitScreenMsg_HandleDownload", resourceCulture);
            }
        }
        
        /// <summary>
        /// The name marks this text as carrying a percentage. Translations must keep whatever
        /// placeholder the calling code fills in, or formatting fails or drops the value.
        /// </summary>
        public static string WaitScreenMsg_LoadedDatabasePercent {
            get {
                return ResourceManager.GetString("WaitScreenMsg_LoadedDatabasePercent", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_LoadingDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMsg_LoadingDatabase", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_PairingInProgress {
            get {
                return ResourceManager.GetString("WaitScreenMsg_PairingInProgress", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_ReadFileData {
            get {
                return ResourceManager.GetString("WaitScreenMsg_ReadFileData", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_RemoveFileData {
            get {
                return ResourceManager.GetString("WaitScreenMsg_RemoveFileData", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_SaveChanges {
            get {
                return ResourceManager.GetString("WaitScreenMsg_SaveChanges", resourceCulture);
            }
        }
        
        public static string WaitScreenMsg_SearchConnectedDevices {
            get {
                return ResourceManager.GetString("WaitScreenMsg_SearchConnectedDevices", resourceCulture);
            }
        }
    }
}

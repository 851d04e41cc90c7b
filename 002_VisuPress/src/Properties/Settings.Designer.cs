namespace VisuPress.Properties {
    
    
    /// <summary>
    /// The program's settings. Settings the program changes are user-scoped and saved to the
    /// user's user.config by Save(); the others are application-scoped and keep the defaults given
    /// here unless the program's .config file overrides them.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase, global::VisuPress.Authentication.IVisuPressSettings {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// The one settings instance of the program.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The same instance as Default, seen through the interface the master data classes take.
        /// It is a field because they receive it by ref.
        /// </summary>
        public static global::VisuPress.Authentication.IVisuPressSettings VisuPressSettings = defaultInstance;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AppRestartIndication {
            get {
                return ((int)(this["AppRestartIndication"]));
            }
            set {
                this["AppRestartIndication"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CompanyLogoAFileBase64 {
            get {
                return ((string)(this["CompanyLogoAFileBase64"]));
            }
            set {
                this["CompanyLogoAFileBase64"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CompanyLogoBFileBase64 {
            get {
                return ((string)(this["CompanyLogoBFileBase64"]));
            }
            set {
                this["CompanyLogoBFileBase64"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("921600")]
        public int ConnectionBaudRate {
            get {
                return ((int)(this["ConnectionBaudRate"]));
            }
            set {
                this["ConnectionBaudRate"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int ConnectionDataBits {
            get {
                return ((int)(this["ConnectionDataBits"]));
            }
            set {
                this["ConnectionDataBits"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint ConnectionHandshakeMode {
            get {
                return ((uint)(this["ConnectionHandshakeMode"]));
            }
            set {
                this["ConnectionHandshakeMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint ConnectionParity {
            get {
                return ((uint)(this["ConnectionParity"]));
            }
            set {
                this["ConnectionParity"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ConnectionSerialReadTimeoutInMS {
            get {
                return ((int)(this["ConnectionSerialReadTimeoutInMS"]));
            }
            set {
                this["ConnectionSerialReadTimeoutInMS"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ConnectionSerialWriteTimeoutInMS {
            get {
                return ((int)(this["ConnectionSerialWriteTimeoutInMS"]));
            }
            set {
                this["ConnectionSerialWriteTimeoutInMS"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ConnectionSessionEnabled {
            get {
                return ((bool)(this["ConnectionSessionEnabled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint ConnectionStopBits {
            get {
                return ((uint)(this["ConnectionStopBits"]));
            }
            set {
                this["ConnectionStopBits"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CsvSettings {
            get {
                return ((string)(this["CsvSettings"]));
            }
            set {
                this["CsvSettings"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CurrentColorScaleSettingIdx {
            get {
                return ((int)(this["CurrentColorScaleSettingIdx"]));
            }
            set {
                this["CurrentColorScaleSettingIdx"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("de")]
        public string CurrentLanguage {
            get {
                return ((string)(this["CurrentLanguage"]));
            }
            set {
                this["CurrentLanguage"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomFileNamePrefix {
            get {
                return ((string)(this["CustomFileNamePrefix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomFileNameSuffix {
            get {
                return ((string)(this["CustomFileNameSuffix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("_")]
        public string CustomPrefixAndSuffixDelimeter {
            get {
                return ((string)(this["CustomPrefixAndSuffixDelimeter"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CustomRecordFileNamePrefixLength {
            get {
                return ((int)(this["CustomRecordFileNamePrefixLength"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CustomRecordFileNameSuffixLength {
            get {
                return ((int)(this["CustomRecordFileNameSuffixLength"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int DefinedScanFrequencyInHz {
            get {
                return ((int)(this["DefinedScanFrequencyInHz"]));
            }
            set {
                this["DefinedScanFrequencyInHz"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DoOutputBenchmarkResults {
            get {
                return ((bool)(this["DoOutputBenchmarkResults"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_CloseLiveView {
            get {
                return ((bool)(this["DontShowAgain_CloseLiveView"]));
            }
            set {
                this["DontShowAgain_CloseLiveView"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_CloseRecord {
            get {
                return ((bool)(this["DontShowAgain_CloseRecord"]));
            }
            set {
                this["DontShowAgain_CloseRecord"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_DownloadRecord {
            get {
                return ((bool)(this["DontShowAgain_DownloadRecord"]));
            }
            set {
                this["DontShowAgain_DownloadRecord"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_LoadedTaraQuestion {
            get {
                return ((bool)(this["DontShowAgain_LoadedTaraQuestion"]));
            }
            set {
                this["DontShowAgain_LoadedTaraQuestion"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_SaveRecordOverwrite {
            get {
                return ((bool)(this["DontShowAgain_SaveRecordOverwrite"]));
            }
            set {
                this["DontShowAgain_SaveRecordOverwrite"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint DontShowAgain_SaveRecordOverwrite_MessageBoxResult {
            get {
                return ((uint)(this["DontShowAgain_SaveRecordOverwrite_MessageBoxResult"]));
            }
            set {
                this["DontShowAgain_SaveRecordOverwrite_MessageBoxResult"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_StartRecord_OverwriteData {
            get {
                return ((bool)(this["DontShowAgain_StartRecord_OverwriteData"]));
            }
            set {
                this["DontShowAgain_StartRecord_OverwriteData"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowAgain_SwitchToNewChildRecord {
            get {
                return ((bool)(this["DontShowAgain_SwitchToNewChildRecord"]));
            }
            set {
                this["DontShowAgain_SwitchToNewChildRecord"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint FT4222GPIOPin0Direction {
            get {
                return ((uint)(this["FT4222GPIOPin0Direction"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint FT4222GPIOPin1Direction {
            get {
                return ((uint)(this["FT4222GPIOPin1Direction"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint FT4222GPIOPin2Direction {
            get {
                return ((uint)(this["FT4222GPIOPin2Direction"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint FT4222GPIOPin3Direction {
            get {
                return ((uint)(this["FT4222GPIOPin3Direction"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint FT4222PortForWrite {
            get {
                return ((uint)(this["FT4222PortForWrite"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FT4222SPITransactionIndex {
            get {
                return ((int)(this["FT4222SPITransactionIndex"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForceCleanUpDatabase {
            get {
                return ((bool)(this["ForceCleanUpDatabase"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FrontCellsStartIndex {
            get {
                return ((int)(this["FrontCellsStartIndex"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".log")]
        public string HardwareLogFilesExtension {
            get {
                return ((string)(this["HardwareLogFilesExtension"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Log")]
        public string HardwareLogFilesFolder {
            get {
                return ((string)(this["HardwareLogFilesFolder"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IMU_Support_Enabled {
            get {
                return ((bool)(this["IMU_Support_Enabled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint ImageCompressionModePDF {
            get {
                return ((uint)(this["ImageCompressionModePDF"]));
            }
            set {
                this["ImageCompressionModePDF"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/")]
        public string InternalPagesUrl {
            get {
                return ((string)(this["InternalPagesUrl"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsCmdBarOpen {
            get {
                return ((bool)(this["IsCmdBarOpen"]));
            }
            set {
                this["IsCmdBarOpen"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsNavBarOpen {
            get {
                return ((bool)(this["IsNavBarOpen"]));
            }
            set {
                this["IsNavBarOpen"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsReferenceMarkerEditSelected {
            get {
                return ((bool)(this["IsReferenceMarkerEditSelected"]));
            }
            set {
                this["IsReferenceMarkerEditSelected"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowCOPDiagramSelected {
            get {
                return ((bool)(this["IsShowCOPDiagramSelected"]));
            }
            set {
                this["IsShowCOPDiagramSelected"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowLiveCopSelected {
            get {
                return ((bool)(this["IsShowLiveCopSelected"]));
            }
            set {
                this["IsShowLiveCopSelected"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowMasspointsSelected {
            get {
                return ((bool)(this["IsShowMasspointsSelected"]));
            }
            set {
                this["IsShowMasspointsSelected"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowRelativeTimeKey {
            get {
                return ((bool)(this["IsShowRelativeTimeKey"]));
            }
            set {
                this["IsShowRelativeTimeKey"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("365")]
        public double LastCalibratedThresholdInDays {
            get {
                return ((double)(this["LastCalibratedThresholdInDays"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("de,en")]
        public string ListOfSupportedLanguages {
            get {
                return ((string)(this["ListOfSupportedLanguages"]));
            }
            set {
                this["ListOfSupportedLanguages"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public uint LogLevel {
            get {
                return ((uint)(this["LogLevel"]));
            }
            set {
                this["LogLevel"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MaxMasspointsLiveCopCount {
            get {
                return ((int)(this["MaxMasspointsLiveCopCount"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int MaxMasspointsLiveCopTimeInMs {
            get {
                return ((int)(this["MaxMasspointsLiveCopTimeInMs"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MaxMasspointsOnVisualizerCount {
            get {
                return ((int)(this["MaxMasspointsOnVisualizerCount"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MaxMasspointsOnVisualizerDefinedByTime {
            get {
                return ((bool)(this["MaxMasspointsOnVisualizerDefinedByTime"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int MaxMasspointsOnVisualizerTimeInMs {
            get {
                return ((int)(this["MaxMasspointsOnVisualizerTimeInMs"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxReferenceMarkerCount {
            get {
                return ((int)(this["MaxReferenceMarkerCount"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int MaxRenderRateFPS {
            get {
                return ((int)(this["MaxRenderRateFPS"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxTimeOffsetForLiveMarkerInSeconds {
            get {
                return ((int)(this["MaxTimeOffsetForLiveMarkerInSeconds"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int MinRenderRateFPS {
            get {
                return ((int)(this["MinRenderRateFPS"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NewsPageLastModifiedDate {
            get {
                return ((string)(this["NewsPageLastModifiedDate"]));
            }
            set {
                this["NewsPageLastModifiedDate"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/")]
        public string NewsPageUrl {
            get {
                return ((string)(this["NewsPageUrl"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Settings_MenuItem")]
        public string OpenPageAfterRestartApplication {
            get {
                return ((string)(this["OpenPageAfterRestartApplication"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OpenedWithFileArgument {
            get {
                return ((string)(this["OpenedWithFileArgument"]));
            }
            set {
                this["OpenedWithFileArgument"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PdfSettings {
            get {
                return ((string)(this["PdfSettings"]));
            }
            set {
                this["PdfSettings"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::Helpers.OptionItem> PersonalInfosOptionsForReport {
            get {
                return ((global::System.Collections.Generic.List<global::Helpers.OptionItem>)(this["PersonalInfosOptionsForReport"]));
            }
            set {
                this["PersonalInfosOptionsForReport"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlantaPressMeasuring_Enabled {
            get {
                return ((bool)(this["PlantaPressMeasuring_Enabled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlantaPress_IgnoreDisturbedCommunication {
            get {
                return ((bool)(this["PlantaPress_IgnoreDisturbedCommunication"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlantaPress_IgnoreDownloadRestrictions {
            get {
                return ((bool)(this["PlantaPress_IgnoreDownloadRestrictions"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PP_REC_")]
        public string PlantaPress_InternalRecordFileNamePrefix {
            get {
                return ((string)(this["PlantaPress_InternalRecordFileNamePrefix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlantaPress_UseTmpFilesForRecord {
            get {
                return ((bool)(this["PlantaPress_UseTmpFilesForRecord"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QuickStartMenueItemVisible {
            get {
                return ((bool)(this["QuickStartMenueItemVisible"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-90")]
        public sbyte RSSIThresholdStreamingAlarm {
            get {
                return ((sbyte)(this["RSSIThresholdStreamingAlarm"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-80")]
        public sbyte RSSIThresholdStreamingWarn {
            get {
                return ((sbyte)(this["RSSIThresholdStreamingWarn"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int ReadAccessTimeoutInMs {
            get {
                return ((int)(this["ReadAccessTimeoutInMs"]));
            }
            set {
                this["ReadAccessTimeoutInMs"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RecordTimeInMinutesDefault {
            get {
                return ((double)(this["RecordTimeInMinutesDefault"]));
            }
            set {
                this["RecordTimeInMinutesDefault"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4.3")]
        public double RecordVersion {
            get {
                return ((double)(this["RecordVersion"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public byte SOCIThresholdStreamingAlarm {
            get {
                return ((byte)(this["SOCIThresholdStreamingAlarm"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public byte SOCIThresholdStreamingWarn {
            get {
                return ((byte)(this["SOCIThresholdStreamingWarn"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SearchBoxTextDefault {
            get {
                return ((string)(this["SearchBoxTextDefault"]));
            }
            set {
                this["SearchBoxTextDefault"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SearchFilterButtonDefault {
            get {
                return ((string)(this["SearchFilterButtonDefault"]));
            }
            set {
                this["SearchFilterButtonDefault"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SearchModeDefault {
            get {
                return ((int)(this["SearchModeDefault"]));
            }
            set {
                this["SearchModeDefault"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SeatMat_IgnoreDisturbedCommunication {
            get {
                return ((bool)(this["SeatMat_IgnoreDisturbedCommunication"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SeatMat_IgnoreDownloadRestrictions {
            get {
                return ((bool)(this["SeatMat_IgnoreDownloadRestrictions"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SM_REC_")]
        public string SeatMat_InternalRecordFileNamePrefix {
            get {
                return ((string)(this["SeatMat_InternalRecordFileNamePrefix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SeatMat_UseTmpFilesForRecord {
            get {
                return ((bool)(this["SeatMat_UseTmpFilesForRecord"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowDeveloperSettings {
            get {
                return ((bool)(this["ShowDeveloperSettings"]));
            }
            set {
                this["ShowDeveloperSettings"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowHardwareLogFiles {
            get {
                return ((bool)(this["ShowHardwareLogFiles"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowInterpolationSwitch {
            get {
                return ((bool)(this["ShowInterpolationSwitch"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>PlantaPress</string>\r\n  <string>SeatMat</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Generic.List<string> SupportedVisuPressDevices {
            get {
                return ((global::System.Collections.Generic.List<string>)(this["SupportedVisuPressDevices"]));
            }
            set {
                this["SupportedVisuPressDevices"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseAutoSuggestionSearch {
            get {
                return ((bool)(this["UseAutoSuggestionSearch"]));
            }
            set {
                this["UseAutoSuggestionSearch"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseColorScaleSlider {
            get {
                return ((bool)(this["UseColorScaleSlider"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseDataBaseServer {
            get {
                return ((bool)(this["UseDataBaseServer"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseHorizontalBatteryIcons {
            get {
                return ((bool)(this["UseHorizontalBatteryIcons"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseMeasurementStartView {
            get {
                return ((bool)(this["UseMeasurementStartView"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UsedSupportedIMUVersion {
            get {
                return ((string)(this["UsedSupportedIMUVersion"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VisuPressInstanceId {
            get {
                return ((string)(this["VisuPressInstanceId"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public float VisuPressMaxInitScale {
            get {
                return ((float)(this["VisuPressMaxInitScale"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int VisuPressMaxRecordTimeInMinutes {
            get {
                return ((int)(this["VisuPressMaxRecordTimeInMinutes"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("400")]
        public float VisuPressMaxScale {
            get {
                return ((float)(this["VisuPressMaxScale"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double VisuPressMaxScanRateInHz {
            get {
                return ((double)(this["VisuPressMaxScanRateInHz"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double VisuPressMinRecordTimeInMinutes {
            get {
                return ((double)(this["VisuPressMinRecordTimeInMinutes"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float VisuPressMinScale {
            get {
                return ((float)(this["VisuPressMinScale"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public float VisuPressMinScaleDisplay {
            get {
                return ((float)(this["VisuPressMinScaleDisplay"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double VisuPressMinScanRateInHz {
            get {
                return ((double)(this["VisuPressMinScanRateInHz"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VisuPressMode {
            get {
                return ((string)(this["VisuPressMode"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("api/")]
        public string WebAPIServerApiPrefix {
            get {
                return ((string)(this["WebAPIServerApiPrefix"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int WriteAccessTimeoutInMs {
            get {
                return ((int)(this["WriteAccessTimeoutInMs"]));
            }
            set {
                this["WriteAccessTimeoutInMs"] = value;
            }
        }
                /// <summary>
        /// The colour scale presets, by name, in the order of the measurement pages'
        /// PredefinedColorScaleSettingLabelList; CurrentColorScaleSettingIdx selects one and its
        /// value is handed to the visualization. A dictionary has no text form in a settings file,
        /// so the presets are fixed here.
        /// </summary>
        public global::System.Collections.Generic.Dictionary<string, string> ColorScaleSettingPreferences {
            get {
                return m_dictColorScaleSettingPreferences;
            }
        }
        
        private readonly global::System.Collections.Generic.Dictionary<string, string> m_dictColorScaleSettingPreferences = new global::System.Collections.Generic.Dictionary<string, string>() {
            { "Default", "Default" },
            { "Preset 2", "Preset 2" },
            { "Preset 3", "Preset 3" }
        };
        
        /// <summary>
        /// Per VisuPressMode the file and folder names that replace the defaults (mode -> key ->
        /// value). Only read when VisuPressMode is set; no mode is defined, so it is empty.
        /// </summary>
        public global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, string>> VisuPressModeSpecificSettings {
            get {
                return m_dictVisuPressModeSpecificSettings;
            }
        }
        
        private readonly global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, string>> m_dictVisuPressModeSpecificSettings = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, string>>();
    }
}

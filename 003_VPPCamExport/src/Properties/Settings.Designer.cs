namespace VPP_CamExport.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseDataBaseServer {
            get {
                return ((bool)(this["UseDataBaseServer"]));
            }
            set {
                this["UseDataBaseServer"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StoreReportButtonVisible {
            get {
                return ((bool)(this["StoreReportButtonVisible"]));
            }
            set {
                this["StoreReportButtonVisible"] = value;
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
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsUsePrivateMasterDataCheckboxChecked {
            get {
                return ((bool)(this["IsUsePrivateMasterDataCheckboxChecked"]));
            }
            set {
                this["IsUsePrivateMasterDataCheckboxChecked"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectedCamType {
            get {
                return ((int)(this["SelectedCamType"]));
            }
            set {
                this["SelectedCamType"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsLeftSensorCheckboxChecked {
            get {
                return ((bool)(this["IsLeftSensorCheckboxChecked"]));
            }
            set {
                this["IsLeftSensorCheckboxChecked"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsRightSensorCheckboxChecked {
            get {
                return ((bool)(this["IsRightSensorCheckboxChecked"]));
            }
            set {
                this["IsRightSensorCheckboxChecked"] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BuildConfigSettings {
            get {
                return ((string)(this["BuildConfigSettings"]));
            }
            set {
                this["BuildConfigSettings"] = value;
            }
        }
    }
}

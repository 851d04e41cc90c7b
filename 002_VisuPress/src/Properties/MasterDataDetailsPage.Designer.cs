namespace VisuPress.Properties {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class MasterDataDetailsPage {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MasterDataDetailsPage() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VisuPress.VisuPressResX.RENNEVIA_Build.MasterDataDetailsPage", typeof(MasterDataDetailsPage).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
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
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string AccountIdROToolTip_Content {
            get {
                return ResourceManager.GetString("AccountIdROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string AccountIdToolTip_Content {
            get {
                return ResourceManager.GetString("AccountIdToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string AccountNumber_Header {
            get {
                return ResourceManager.GetString("AccountNumber_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string AccountNumberNotEditableToolTip_Content {
            get {
                return ResourceManager.GetString("AccountNumberNotEditableToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string AccountNumberROToolTip_Content {
            get {
                return ResourceManager.GetString("AccountNumberROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string AccountNumberToolTip_Content {
            get {
                return ResourceManager.GetString("AccountNumberToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string AddTagButtonToolTip_Content {
            get {
                return ResourceManager.GetString("AddTagButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareInsurance_Header {
            get {
                return ResourceManager.GetString("CareInsurance_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareInsuranceId_Header {
            get {
                return ResourceManager.GetString("CareInsuranceId_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareInsuranceIdToolTip_Content {
            get {
                return ResourceManager.GetString("CareInsuranceIdToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareInsuranceToolTip_Content {
            get {
                return ResourceManager.GetString("CareInsuranceToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareLevelLabel_Text {
            get {
                return ResourceManager.GetString("CareLevelLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareLevelList_Deutschland {
            get {
                return ResourceManager.GetString("CareLevelList_Deutschland", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareLevelList_UK {
            get {
                return ResourceManager.GetString("CareLevelList_UK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CareLevelToolTip_Content {
            get {
                return ResourceManager.GetString("CareLevelToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string City_Header {
            get {
                return ResourceManager.GetString("City_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CityToolTip_Content {
            get {
                return ResourceManager.GetString("CityToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CloseRemarkItemToolTip_Content {
            get {
                return ResourceManager.GetString("CloseRemarkItemToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CmdCancelActionButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdCancelActionButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CmdDeleteUserButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdDeleteUserButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CmdEditUserButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdEditUserButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CmdSaveChangesButtonToolTip_Content {
            get {
                return ResourceManager.GetString("CmdSaveChangesButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CountryLabel_Text {
            get {
                return ResourceManager.GetString("CountryLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CountryList {
            get {
                return ResourceManager.GetString("CountryList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CountryToolTip_Content {
            get {
                return ResourceManager.GetString("CountryToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string CreateNewMasterDataPageTitle {
            get {
                return ResourceManager.GetString("CreateNewMasterDataPageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DateOfBirthLabel_Text {
            get {
                return ResourceManager.GetString("DateOfBirthLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DateOfBirthROLabel_Text {
            get {
                return ResourceManager.GetString("DateOfBirthROLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DateOfBirthROToolTip_Content {
            get {
                return ResourceManager.GetString("DateOfBirthROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DateOfExpiryInsuranceCardLabel_Text {
            get {
                return ResourceManager.GetString("DateOfExpiryInsuranceCardLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DayOfBirthToolTip_Content {
            get {
                return ResourceManager.GetString("DayOfBirthToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DayOfExpiryInsuranceCardToolTip_Content {
            get {
                return ResourceManager.GetString("DayOfExpiryInsuranceCardToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DeleteUserDataFailedDialogText {
            get {
                return ResourceManager.GetString("DeleteUserDataFailedDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DeleteUserDataFailedDialogTitle {
            get {
                return ResourceManager.GetString("DeleteUserDataFailedDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string DeleteUserImageButtonToolTip_Content {
            get {
                return ResourceManager.GetString("DeleteUserImageButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string EmailAddress_Header {
            get {
                return ResourceManager.GetString("EmailAddress_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string EmailAddressToolTip_Content {
            get {
                return ResourceManager.GetString("EmailAddressToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string EmptyTextValidationErrorMessage {
            get {
                return ResourceManager.GetString("EmptyTextValidationErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string ExtendedInsuranceCardId_Header {
            get {
                return ResourceManager.GetString("ExtendedInsuranceCardId_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string ExtendedInsuranceCardIdToolTip_Content {
            get {
                return ResourceManager.GetString("ExtendedInsuranceCardIdToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string ExtendedInsuredClassification_Header {
            get {
                return ResourceManager.GetString("ExtendedInsuredClassification_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string ExtendedInsuredClassificationToolTip_Content {
            get {
                return ResourceManager.GetString("ExtendedInsuredClassificationToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string FamilyName_Header {
            get {
                return ResourceManager.GetString("FamilyName_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string FamilyNameROToolTip_Content {
            get {
                return ResourceManager.GetString("FamilyNameROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string FamilyNameToolTip_Content {
            get {
                return ResourceManager.GetString("FamilyNameToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string FormOfAddressLabel_Text {
            get {
                return ResourceManager.GetString("FormOfAddressLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string FormOfAddressList {
            get {
                return ResourceManager.GetString("FormOfAddressList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string FormOfAddressROToolTip_Content {
            get {
                return ResourceManager.GetString("FormOfAddressROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string FormOfAddressToolTip_Content {
            get {
                return ResourceManager.GetString("FormOfAddressToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GenderLabel_Text {
            get {
                return ResourceManager.GetString("GenderLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GenderList {
            get {
                return ResourceManager.GetString("GenderList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GenderROToolTip_Content {
            get {
                return ResourceManager.GetString("GenderROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GenderToolTip_Content {
            get {
                return ResourceManager.GetString("GenderToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GeneralPivotLabel_Text {
            get {
                return ResourceManager.GetString("GeneralPivotLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GivenName_Header {
            get {
                return ResourceManager.GetString("GivenName_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GivenNameROToolTip_Content {
            get {
                return ResourceManager.GetString("GivenNameROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string GivenNameToolTip_Content {
            get {
                return ResourceManager.GetString("GivenNameToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string HealthInsurance_Header {
            get {
                return ResourceManager.GetString("HealthInsurance_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string HealthInsuranceId_Header {
            get {
                return ResourceManager.GetString("HealthInsuranceId_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string HealthInsuranceIdToolTip_Content {
            get {
                return ResourceManager.GetString("HealthInsuranceIdToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string HealthInsuranceToolTip_Content {
            get {
                return ResourceManager.GetString("HealthInsuranceToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string Height_Header {
            get {
                return ResourceManager.GetString("Height_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string HeightToolTip_Content {
            get {
                return ResourceManager.GetString("HeightToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string HouseNumber_Header {
            get {
                return ResourceManager.GetString("HouseNumber_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string HouseNumberToolTip_Content {
            get {
                return ResourceManager.GetString("HouseNumberToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string IdNotUniqueValidationErrorMessage {
            get {
                return ResourceManager.GetString("IdNotUniqueValidationErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string Insoles_Header {
            get {
                return ResourceManager.GetString("Insoles_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string InsolesToolTip_Content {
            get {
                return ResourceManager.GetString("InsolesToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string InsurancePivotLabel_Text {
            get {
                return ResourceManager.GetString("InsurancePivotLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string InsuredClassificationDictionary_Deutschland {
            get {
                return ResourceManager.GetString("InsuredClassificationDictionary_Deutschland", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string InsuredClassificationDictionary_UK {
            get {
                return ResourceManager.GetString("InsuredClassificationDictionary_UK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string InsuredClassificationLabel_Text {
            get {
                return ResourceManager.GetString("InsuredClassificationLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string InsuredClassificationToolTip_Content {
            get {
                return ResourceManager.GetString("InsuredClassificationToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string LastUsedDeviceSetConfigLabel_Text_Disabled {
            get {
                return ResourceManager.GetString("LastUsedDeviceSetConfigLabel_Text_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string LastUsedDeviceSetConfigLabel_Text_Enabled {
            get {
                return ResourceManager.GetString("LastUsedDeviceSetConfigLabel_Text_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string LastUsedDeviceSetConfigTooltip_Text_Disabled {
            get {
                return ResourceManager.GetString("LastUsedDeviceSetConfigTooltip_Text_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string LastUsedDeviceSetConfigTooltip_Text_Enabled {
            get {
                return ResourceManager.GetString("LastUsedDeviceSetConfigTooltip_Text_Enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string LoadUserImageFailedDialogText {
            get {
                return ResourceManager.GetString("LoadUserImageFailedDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string LoadUserImageFailedDialogTitle {
            get {
                return ResourceManager.GetString("LoadUserImageFailedDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string MobileNumber_Header {
            get {
                return ResourceManager.GetString("MobileNumber_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string MobileNumberToolTip_Content {
            get {
                return ResourceManager.GetString("MobileNumberToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string MonthOfBirthROToolTip_Content {
            get {
                return ResourceManager.GetString("MonthOfBirthROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string MonthOfBirthToolTip_Content {
            get {
                return ResourceManager.GetString("MonthOfBirthToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string MonthOfExpiryInsuranceCardToolTip_Content {
            get {
                return ResourceManager.GetString("MonthOfExpiryInsuranceCardToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string NewRemarkLabel {
            get {
                return ResourceManager.GetString("NewRemarkLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string NoSelectionValidationErrorMessage {
            get {
                return ResourceManager.GetString("NoSelectionValidationErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string OtherInsurance_Header {
            get {
                return ResourceManager.GetString("OtherInsurance_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string OtherInsuranceId_Header {
            get {
                return ResourceManager.GetString("OtherInsuranceId_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string OtherInsuranceIdToolTip_Content {
            get {
                return ResourceManager.GetString("OtherInsuranceIdToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string OtherInsuranceToolTip_Content {
            get {
                return ResourceManager.GetString("OtherInsuranceToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string PageTitle {
            get {
                return ResourceManager.GetString("PageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string PersonTitleLabel_Text {
            get {
                return ResourceManager.GetString("PersonTitleLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string PersonTitleROToolTip_Content {
            get {
                return ResourceManager.GetString("PersonTitleROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string PersonTitleToolTip_Content {
            get {
                return ResourceManager.GetString("PersonTitleToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string PostalCode_Header {
            get {
                return ResourceManager.GetString("PostalCode_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string PostalCodeToolTip_Content {
            get {
                return ResourceManager.GetString("PostalCodeToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string QueryDeleteUserDataDialogText {
            get {
                return ResourceManager.GetString("QueryDeleteUserDataDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string QueryDeleteUserDataDialogTitle {
            get {
                return ResourceManager.GetString("QueryDeleteUserDataDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string QueryRemoveRemarkItemDialogText {
            get {
                return ResourceManager.GetString("QueryRemoveRemarkItemDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string QueryRemoveRemarkItemDialogTitle {
            get {
                return ResourceManager.GetString("QueryRemoveRemarkItemDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string RedoRemarkChangeButtonToolTip_Content {
            get {
                return ResourceManager.GetString("RedoRemarkChangeButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string RemarksLabel_Text {
            get {
                return ResourceManager.GetString("RemarksLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string RemarksToolTip_Content {
            get {
                return ResourceManager.GetString("RemarksToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string RemoveRemarkItemToolTip_Content {
            get {
                return ResourceManager.GetString("RemoveRemarkItemToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string RemoveTagButtonToolTip_Content {
            get {
                return ResourceManager.GetString("RemoveTagButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string SaveUserImageFailedDialogText {
            get {
                return ResourceManager.GetString("SaveUserImageFailedDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string SaveUserImageFailedDialogTitle {
            get {
                return ResourceManager.GetString("SaveUserImageFailedDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string SaveUserInvalidDataDialogText {
            get {
                return ResourceManager.GetString("SaveUserInvalidDataDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string SaveUserInvalidDataDialogTitle {
            get {
                return ResourceManager.GetString("SaveUserInvalidDataDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string SelectUserImageDialogFilter {
            get {
                return ResourceManager.GetString("SelectUserImageDialogFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string SelectUserImageDialogTitle {
            get {
                return ResourceManager.GetString("SelectUserImageDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string ShoeSize_Header {
            get {
                return ResourceManager.GetString("ShoeSize_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string ShoeSizeToolTip_Content {
            get {
                return ResourceManager.GetString("ShoeSizeToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string StateLabel_Text {
            get {
                return ResourceManager.GetString("StateLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string StatesList_Deutschland {
            get {
                return ResourceManager.GetString("StatesList_Deutschland", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string StatesList_UK {
            get {
                return ResourceManager.GetString("StatesList_UK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string StateToolTip_Content {
            get {
                return ResourceManager.GetString("StateToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string Street_Header {
            get {
                return ResourceManager.GetString("Street_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string StreetToolTip_Content {
            get {
                return ResourceManager.GetString("StreetToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TagListBoxLabel_Text {
            get {
                return ResourceManager.GetString("TagListBoxLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TagsLabel_Text {
            get {
                return ResourceManager.GetString("TagsLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TagTextBox_Text {
            get {
                return ResourceManager.GetString("TagTextBox_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TagTextBoxSuggestMatches_Format {
            get {
                return ResourceManager.GetString("TagTextBoxSuggestMatches_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TagTextBoxToolTip_Content {
            get {
                return ResourceManager.GetString("TagTextBoxToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TelephoneNumber_Header {
            get {
                return ResourceManager.GetString("TelephoneNumber_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TelephoneNumberToolTip_Content {
            get {
                return ResourceManager.GetString("TelephoneNumberToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string TitleList {
            get {
                return ResourceManager.GetString("TitleList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string UndoRemarkChangeButtonToolTip_Content {
            get {
                return ResourceManager.GetString("UndoRemarkChangeButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string UserImgToolTip_Content {
            get {
                return ResourceManager.GetString("UserImgToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string Weight_Header {
            get {
                return ResourceManager.GetString("Weight_Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string WeightToolTip_Content {
            get {
                return ResourceManager.GetString("WeightToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string YearOfBirthROToolTip_Content {
            get {
                return ResourceManager.GetString("YearOfBirthROToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string YearOfBirthToolTip_Content {
            get {
                return ResourceManager.GetString("YearOfBirthToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge ähnlich der unten stehenden.
        /// </summary>
        public static string YearOfExpiryInsuranceCardToolTip_Content {
            get {
                return ResourceManager.GetString("YearOfExpiryInsuranceCardToolTip_Content", resourceCulture);
            }
        }
    }
}

namespace VPP_CamExport.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CamExportScreen {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CamExportScreen() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VPP_CamExport.VisuPressResX.OSV_Build.CamExportScreen", typeof(CamExportScreen).Assembly);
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
        ///   Sucht eine lokalisierte Zeichenfolge, die Durchschnittlicher Druck ähnelt.
        /// </summary>
        public static string AveragePressureText {
            get {
                return ResourceManager.GetString("AveragePressureText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CAM-Download fehlgeschlagen ähnelt.
        /// </summary>
        public static string CAMCreationFailedDialogText {
            get {
                return ResourceManager.GetString("CAMCreationFailedDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Meldung ähnelt.
        /// </summary>
        public static string CAMCreationFailedDialogTitle {
            get {
                return ResourceManager.GetString("CAMCreationFailedDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das ausgewählte Aufnahme-Archiv kann als PDF-Datei exportiert werden. Wählen Sie gegebenenfalls ein Aufnahmedatum aus, von dem aus mit dem Export gestartet werden soll. Durch Anklicken der Erstellen-Schaltfläche wird die Erstellung der entsprechenden Exportdatei gestartet ähnelt.
        /// </summary>
        public static string CamDialogDescription_PDF_Text {
            get {
                return ResourceManager.GetString("CamDialogDescription_PDF_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das ausgewählte Aufnahme-Archiv kann als .stl-Datei exportiert werden. Wählen Sie gegebenenfalls ein Aufnahmedatum aus, von dem aus mit dem Export gestartet werden soll. Durch Anklicken der Erstellen-Schaltfläche wird die Erstellung der entsprechenden Exportdatei gestartet ähnelt.
        /// </summary>
        public static string CamDialogDescription_STL_Text {
            get {
                return ResourceManager.GetString("CamDialogDescription_STL_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das ausgewählte Aufnahme-Archiv kann nicht als .stl oder PDF-Datei exportiert werden. Durch Anklicken der Erstellen-Schaltfläche wird die Erstellung der entsprechenden Exportdatei gestartet ähnelt.
        /// </summary>
        public static string CamDialogDescription_Unsupported_Text {
            get {
                return ResourceManager.GetString("CamDialogDescription_Unsupported_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export in Datei ähnelt.
        /// </summary>
        public static string CamDialogHeadline_Text {
            get {
                return ResourceManager.GetString("CamDialogHeadline_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die CAM-Archivierung fehlgeschlagen ähnelt.
        /// </summary>
        public static string CAMStoreFailedDialogText {
            get {
                return ResourceManager.GetString("CAMStoreFailedDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Archivierung ist fehlgeschlagen. ähnelt.
        /// </summary>
        public static string CAMStoreFailedDialogTitle {
            get {
                return ResourceManager.GetString("CAMStoreFailedDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Exportformat: ähnelt.
        /// </summary>
        public static string CamTypeComboBox_Label {
            get {
                return ResourceManager.GetString("CamTypeComboBox_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Auswahl der Export-Datei, als PDF- oder .stl-Datei. ähnelt.
        /// </summary>
        public static string CamTypeComboBox_Tooltip {
            get {
                return ResourceManager.GetString("CamTypeComboBox_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abbrechen ähnelt.
        /// </summary>
        public static string CancelButton_Content {
            get {
                return ResourceManager.GetString("CancelButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dialog abbrechen. ähnelt.
        /// </summary>
        public static string CancelButton_Tooltip {
            get {
                return ResourceManager.GetString("CancelButton_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export erstellen ähnelt.
        /// </summary>
        public static string CreateExportButton_Content {
            get {
                return ResourceManager.GetString("CreateExportButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Exportdatei erstellen und einen Bericht generieren. ähnelt.
        /// </summary>
        public static string CreateExportButton_Tooltip {
            get {
                return ResourceManager.GetString("CreateExportButton_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Aktuelle Auswahl ähnelt.
        /// </summary>
        public static string CurrentSelectedText {
            get {
                return ResourceManager.GetString("CurrentSelectedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Differenzdruck ähnelt.
        /// </summary>
        public static string DifferencePressureText {
            get {
                return ResourceManager.GetString("DifferencePressureText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Erstellen ähnelt.
        /// </summary>
        public static string GenerateExportButtonLabel_Text {
            get {
                return ResourceManager.GetString("GenerateExportButtonLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export-Datei aus den blau markierten Daten generieren ähnelt.
        /// </summary>
        public static string GenerateExportButtonToolTip_Content {
            get {
                return ResourceManager.GetString("GenerateExportButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Daten linker Sensor ähnelt.
        /// </summary>
        public static string IsLeftPlantaPressSensorCheckbox_Label {
            get {
                return ResourceManager.GetString("IsLeftPlantaPressSensorCheckbox_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Linker Sensor soll in der Berichtsdatei berücksichtigt werden ähnelt.
        /// </summary>
        public static string IsLeftPlantaPressSensorCheckbox_Tooltip {
            get {
                return ResourceManager.GetString("IsLeftPlantaPressSensorCheckbox_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Daten rechter Sensor ähnelt.
        /// </summary>
        public static string IsRightPlantaPressSensorCheckbox_Label {
            get {
                return ResourceManager.GetString("IsRightPlantaPressSensorCheckbox_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rechter Sensor soll in der Berichtsdatei berücksichtigt werden ähnelt.
        /// </summary>
        public static string IsRightPlantaPressSensorCheckbox_Tooltip {
            get {
                return ResourceManager.GetString("IsRightPlantaPressSensorCheckbox_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Daten der Sitzmatte ähnelt.
        /// </summary>
        public static string IsSeatMatSensorCheckbox_Label {
            get {
                return ResourceManager.GetString("IsSeatMatSensorCheckbox_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sensor der Sitzmatte soll in der Berichtsdatei berücksichtigt werden ähnelt.
        /// </summary>
        public static string IsSeatMatSensorCheckbox_Tooltip {
            get {
                return ResourceManager.GetString("IsSeatMatSensorCheckbox_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Projektstammdaten berücksichtigen ähnelt.
        /// </summary>
        public static string IsUsePrivateMasterDataCheckbox_Label {
            get {
                return ResourceManager.GetString("IsUsePrivateMasterDataCheckbox_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ja = beinhaltet die ausgewählten Projektstammdaten; Nein = beinhaltet nur die von der Datenbank bereitgestellten Projektstammdaten ähnelt.
        /// </summary>
        public static string IsUsePrivateMasterDataCheckbox_Tooltip {
            get {
                return ResourceManager.GetString("IsUsePrivateMasterDataCheckbox_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Links ähnelt.
        /// </summary>
        public static string LeftText {
            get {
                return ResourceManager.GetString("LeftText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abbildung fehlgeschlagen ähnelt.
        /// </summary>
        public static string LoadImageFailedDialog_Text {
            get {
                return ResourceManager.GetString("LoadImageFailedDialog_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Meldung ähnelt.
        /// </summary>
        public static string LoadImageFailedDialog_Title {
            get {
                return ResourceManager.GetString("LoadImageFailedDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Maximaler Druck ähnelt.
        /// </summary>
        public static string MaxPressureText {
            get {
                return ResourceManager.GetString("MaxPressureText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Seite ähnelt.
        /// </summary>
        public static string PageText {
            get {
                return ResourceManager.GetString("PageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Datum und Uhrzeit der Aufnahme ähnelt.
        /// </summary>
        public static string RecordDateTimeText {
            get {
                return ResourceManager.GetString("RecordDateTimeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Position der Aufnahme ähnelt.
        /// </summary>
        public static string RecordPositionText {
            get {
                return ResourceManager.GetString("RecordPositionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die VWT_Report_des_Aufnahmearchivs_ ähnelt.
        /// </summary>
        public static string ReportFilenameFirstPartText {
            get {
                return ResourceManager.GetString("ReportFilenameFirstPartText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Rechts ähnelt.
        /// </summary>
        public static string RightText {
            get {
                return ResourceManager.GetString("RightText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export-Datei speichern ähnelt.
        /// </summary>
        public static string SaveCamExportDialogTitle {
            get {
                return ResourceManager.GetString("SaveCamExportDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Datei wird bereits verwendet. Bitte wählen Sie einen anderen Dateinamen aus. ähnelt.
        /// </summary>
        public static string SaveCamExportWarningFileInUseDialogText {
            get {
                return ResourceManager.GetString("SaveCamExportWarningFileInUseDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Datei wird bereits verwendet ähnelt.
        /// </summary>
        public static string SaveCAMExportWarningFileInUseDialogTitle {
            get {
                return ResourceManager.GetString("SaveCAMExportWarningFileInUseDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dateien im PDF-Format (*.pdf)|*.pdf ähnelt.
        /// </summary>
        public static string SavePdfExportDialogFilter {
            get {
                return ResourceManager.GetString("SavePdfExportDialogFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die VABD_Report_der_Sitzmatte_ ähnelt.
        /// </summary>
        public static string SeatMat_ReportFilenameFirstPartText {
            get {
                return ResourceManager.GetString("SeatMat_ReportFilenameFirstPartText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Senden ähnelt.
        /// </summary>
        public static string SendExportButton_Content {
            get {
                return ResourceManager.GetString("SendExportButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export über E-mail versenden ähnelt.
        /// </summary>
        public static string SendExportButton_Tooltip {
            get {
                return ResourceManager.GetString("SendExportButton_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Größe ähnelt.
        /// </summary>
        public static string SizeText {
            get {
                return ResourceManager.GetString("SizeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Archivieren ähnelt.
        /// </summary>
        public static string StoreExportButton_Content {
            get {
                return ResourceManager.GetString("StoreExportButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Export-Datei archivieren ähnelt.
        /// </summary>
        public static string StoreExportButton_Tooltip {
            get {
                return ResourceManager.GetString("StoreExportButton_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte warten, CAM-Export wird erstellt... ähnelt.
        /// </summary>
        public static string WaitScreenMsg_CreatingExport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_CreatingExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte warten, der CAM-Export wird geöffnet... ähnelt.
        /// </summary>
        public static string WaitScreenMsg_OpeningExport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_OpeningExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte warten, der CAM-Export wird gesendet... ähnelt.
        /// </summary>
        public static string WaitScreenMsg_ProvidingExport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_ProvidingExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte warten, der CAM-Export wird auf dem Server gespeichert... ähnelt.
        /// </summary>
        public static string WaitScreenMsg_StoringExport {
            get {
                return ResourceManager.GetString("WaitScreenMsg_StoringExport", resourceCulture);
            }
        }
    }
}

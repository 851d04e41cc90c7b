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
    public class MasterDataOverviewPage {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:Avoid uncalled private code")]
        internal MasterDataOverviewPage() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VisuPress.VisuPressResX.OSV_Build.MasterDataOverviewPage", typeof(MasterDataOverviewPage).Assembly);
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
        ///   Sucht eine lokalisierte Zeichenfolge, die Fügt das eingegebene oder ausgewählte Tag zu dem Master-Data-Datensatz hinzu ähnelt.
        /// </summary>
        public static string AddTagButtonToolTip_Content_MasterData {
            get {
                return ResourceManager.GetString("AddTagButtonToolTip_Content_MasterData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fügt das eingegebene oder ausgewählte Tag zu dem Tag-Datensatz hinzu ähnelt.
        /// </summary>
        public static string AddTagButtonToolTip_Content_Tag {
            get {
                return ResourceManager.GetString("AddTagButtonToolTip_Content_Tag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tipp: Drücken sie die Eingabe-Taste, um Tags einzugeben. Klicken sie die markierten Tags, um nachzuschlagen ähnelt.
        /// </summary>
        public static string AskForInputHintDialogText {
            get {
                return ResourceManager.GetString("AskForInputHintDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eingabetipp ähnelt.
        /// </summary>
        public static string AskForInputHintDialogTitle {
            get {
                return ResourceManager.GetString("AskForInputHintDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Löscht den Master-Data-Datensatz ähnelt.
        /// </summary>
        public static string DeleteButtonToolTip_Content_MasterData {
            get {
                return ResourceManager.GetString("DeleteButtonToolTip_Content_MasterData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Löscht das Tag von den ausgewählten Datensätzen ähnelt.
        /// </summary>
        public static string DeleteButtonToolTip_Content_Tag {
            get {
                return ResourceManager.GetString("DeleteButtonToolTip_Content_Tag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: DeleteRecordFailed ähnelt.
        /// </summary>
        public static string DeleteRecordFailedDialogText {
            get {
                return ResourceManager.GetString("DeleteRecordFailedDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: DeleteRecordFailed ähnelt.
        /// </summary>
        public static string DeleteRecordFailedDialogTitle {
            get {
                return ResourceManager.GetString("DeleteRecordFailedDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kann nicht lesen oder schreiben im gewählte Master Data / Tag ähnelt.
        /// </summary>
        public static string DeleteUserDataFailedDialogText {
            get {
                return ResourceManager.GetString("DeleteUserDataFailedDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: DeleteUserDataFailed ähnelt.
        /// </summary>
        public static string DeleteUserDataFailedDialogTitle {
            get {
                return ResourceManager.GetString("DeleteUserDataFailedDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hebt die Auswahl aller Master-Data-Datensätze in der Liste auf ähnelt.
        /// </summary>
        public static string DeselectAllButtonToolTip_Content_MasterData {
            get {
                return ResourceManager.GetString("DeselectAllButtonToolTip_Content_MasterData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hebt die Auswahl aller Tags ähnelt.
        /// </summary>
        public static string DeselectAllButtonToolTip_Content_Tag {
            get {
                return ResourceManager.GetString("DeselectAllButtonToolTip_Content_Tag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Exportiert alle Master-Data-Datensätze in eine .xls-Datei ähnelt.
        /// </summary>
        public static string ExportButtonToolTip_Content_MasterData {
            get {
                return ResourceManager.GetString("ExportButtonToolTip_Content_MasterData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Exportiert die aktuell angezeigte Tag-Liste ähnelt.
        /// </summary>
        public static string ExportButtonToolTip_Content_Tag {
            get {
                return ResourceManager.GetString("ExportButtonToolTip_Content_Tag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Exportieren Sie Datenbank fehlgeschlagen. ähnelt.
        /// </summary>
        public static string ExportDatabaseFailedText {
            get {
                return ResourceManager.GetString("ExportDatabaseFailedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: DeleteRecordFailed ähnelt.
        /// </summary>
        public static string ExportDatabaseFailedTitle {
            get {
                return ResourceManager.GetString("ExportDatabaseFailedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Inhalt: ähnelt.
        /// </summary>
        public static string GroupLabel_Text {
            get {
                return ResourceManager.GetString("GroupLabel_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Microsoft Excel-Dateien|*.xls ähnelt.
        /// </summary>
        public static string ImportExportDialogFilter {
            get {
                return ResourceManager.GetString("ImportExportDialogFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Filtert die Suchergebnisse nach dem Anfangsbuchstaben des ausgewählten Tags ähnelt.
        /// </summary>
        public static string LetterButtonsToolTip_Content {
            get {
                return ResourceManager.GetString("LetterButtonsToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Schlägt nach Master Data oder Tags anhand von Namensteilen nach. ähnelt.
        /// </summary>
        public static string LetterWildcardButtonToolTip_Content {
            get {
                return ResourceManager.GetString("LetterWildcardButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: pageCustomerServicesProducts.Title ähnelt.
        /// </summary>
        public static string PageTitle {
            get {
                return ResourceManager.GetString("PageTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent ähnelt.
        /// </summary>
        public static string QueryAddTagsDialogCancelText {
            get {
                return ResourceManager.GetString("QueryAddTagsDialogCancelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: QueryRecordDelete ähnelt.
        /// </summary>
        public static string QueryAddTagsDialogOKText {
            get {
                return ResourceManager.GetString("QueryAddTagsDialogOKText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.QueryAddTagsDialog.Text ähnelt.
        /// </summary>
        public static string QueryAddTagsDialogText {
            get {
                return ResourceManager.GetString("QueryAddTagsDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.QueryAddTagsDialog.Title ähnelt.
        /// </summary>
        public static string QueryAddTagsDialogTitle {
            get {
                return ResourceManager.GetString("QueryAddTagsDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: DeleteRecordFailed ähnelt.
        /// </summary>
        public static string QueryDeleteDataItemsDialogText {
            get {
                return ResourceManager.GetString("QueryDeleteDataItemsDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: DeleteItems ähnelt.
        /// </summary>
        public static string QueryDeleteDataItemsDialogTitle {
            get {
                return ResourceManager.GetString("QueryDeleteDataItemsDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.QueryDeleteTagsDialog.Text ähnelt.
        /// </summary>
        public static string QueryDeleteTagsDialogText {
            get {
                return ResourceManager.GetString("QueryDeleteTagsDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.QueryDeleteTagsDialog.Title ähnelt.
        /// </summary>
        public static string QueryDeleteTagsDialogTitle {
            get {
                return ResourceManager.GetString("QueryDeleteTagsDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: SaveImportExportDialog.Title ähnelt.
        /// </summary>
        public static string SaveExportDialogTitle {
            get {
                return ResourceManager.GetString("SaveExportDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.SaveImportExportDialog.Title ähnelt.
        /// </summary>
        public static string SaveExportWarningFileInUseDialogText {
            get {
                return ResourceManager.GetString("SaveExportWarningFileInUseDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: Common.Warning ähnelt.
        /// </summary>
        public static string SaveExportWarningFileInUseDialogTitle {
            get {
                return ResourceManager.GetString("SaveExportWarningFileInUseDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent ähnelt.
        /// </summary>
        public static string SearchBoxPlaceholderText {
            get {
                return ResourceManager.GetString("SearchBoxPlaceholderText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Geben sie das Suchkriterium ein. Sie können mit einem *-Platzhalter suchen. ähnelt.
        /// </summary>
        public static string SearchFilterBoxToolTip_Content {
            get {
                return ResourceManager.GetString("SearchFilterBoxToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: buttonSearchMasterData.Content ähnelt.
        /// </summary>
        public static string SearchModeMasterDataButton_Content {
            get {
                return ResourceManager.GetString("SearchModeMasterDataButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nach Master Data suchen ähnelt.
        /// </summary>
        public static string SearchModeMasterDataButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SearchModeMasterDataButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: buttonSearchTags.Content ähnelt.
        /// </summary>
        public static string SearchModeTagButton_Content {
            get {
                return ResourceManager.GetString("SearchModeTagButton_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Suche nach Tag ähnelt.
        /// </summary>
        public static string SearchModeTagButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SearchModeTagButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: SearchResultsLabel_Standard.Content ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllMasterData {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllMasterData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: SearchResultsLabel_MasterDatOfTag.Content ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllMasterDataOfTag {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllMasterDataOfTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: SearchResultsLabel_MasterDataStart.Content ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllMasterDataOfTagsStartingWith {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllMasterDataOfTagsStartingWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: SearchResultsLabel_MasterDataWith.Content ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllMasterDataStartingWith {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllMasterDataStartingWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: Ergebnisse enthalten Master-Data-Datensätze mit &quot;{0}&quot; in: {1} ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllMasterDataWith {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllMasterDataWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: Ergebnisse enthalten alle Tags ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllTags {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllTags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: Ergebnisse enthalten alle Tags, die mit &quot;{0}&quot; beginnen ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllTagsStartingWith {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllTagsStartingWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: Ergebnisse enthalten alle Tags mit &quot;{0}&quot; in: {1} ähnelt.
        /// </summary>
        public static string SearchResultsLabel_AllTagsWith {
            get {
                return ResourceManager.GetString("SearchResultsLabel_AllTagsWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ergebnisse enthalten Master-Data-Datensatz mit Namen &quot;{0}&quot; ähnelt.
        /// </summary>
        public static string SearchResultsLabel_MasterDataExact {
            get {
                return ResourceManager.GetString("SearchResultsLabel_MasterDataExact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wählt alle Master-Data-Datensätze in der Liste zum Hinzufügen eines Tags aus ähnelt.
        /// </summary>
        public static string SelectAllButtonToolTip_Content_MasterData {
            get {
                return ResourceManager.GetString("SelectAllButtonToolTip_Content_MasterData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wählt alle Tags aus ähnelt.
        /// </summary>
        public static string SelectAllButtonToolTip_Content_Tag {
            get {
                return ResourceManager.GetString("SelectAllButtonToolTip_Content_Tag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die _Auswählen ähnelt.
        /// </summary>
        public static string SelectModeButton_Text {
            get {
                return ResourceManager.GetString("SelectModeButton_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Startet den Auswahlmodus, der das Hinzufügen von Tags ermöglicht ähnelt.
        /// </summary>
        public static string SelectModeButtonToolTip_Content {
            get {
                return ResourceManager.GetString("SelectModeButtonToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das Tag &quot;{0}&quot; entfernen ähnelt.
        /// </summary>
        public static string TagItemToolTip_Content {
            get {
                return ResourceManager.GetString("TagItemToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Master-Data-Datensatz &quot;{0}&quot; ähnelt.
        /// </summary>
        public static string UserItemToolTip_Content {
            get {
                return ResourceManager.GetString("UserItemToolTip_Content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.WaitScreenMessage.AddTags ähnelt.
        /// </summary>
        public static string WaitScreenMessageAddTags {
            get {
                return ResourceManager.GetString("WaitScreenMessageAddTags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.WaitScreenMessage.DeleteFromDatabase ähnelt.
        /// </summary>
        public static string WaitScreenMessageDeleteFromDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMessageDeleteFromDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.WaitScreenMessage.DeleteTags ähnelt.
        /// </summary>
        public static string WaitScreenMessageDeleteTags {
            get {
                return ResourceManager.GetString("WaitScreenMessageDeleteTags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokalisierung in VisuPresBaseComponent: MasterDataOverview.WaitScreenMessage.ExportFromDatabase ähnelt.
        /// </summary>
        public static string WaitScreenMessageExportFromDatabase {
            get {
                return ResourceManager.GetString("WaitScreenMessageExportFromDatabase", resourceCulture);
            }
        }
    }
}

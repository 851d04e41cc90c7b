using Helpers;
using Microsoft.Win32;
using MasterDataComponents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPressPlugins;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using FtdiCommunication;

namespace VisuPress
{
    /// <summary>
    /// Interaction logic for MasterDataDetails.xaml
    /// </summary>
    public partial class MasterDataDetails : VisuPressPageBase, Talmevio.AppConstructionKit.AppPage.ITranslation
    {

        /// <summary>
        /// Most mode changes come from the IsEditing setter, which sets EditData or BrowseData.
        /// Page_LoadedAsync sets AddData only after StartEditMode has run, so the new-record mode
        /// is not overwritten by that setter.
        /// </summary>
        public override MasterDataMode CurrentMasterDataMode
        {
            get => m_CurrentMasterDataMode;
            set
            {
                m_CurrentMasterDataMode = value;
                NotifyPropertyChanged("CurrentMasterDataMode");
            }
        }
        MasterDataMode m_CurrentMasterDataMode;

        public string TranslationResourceName { get => "MasterDataDetailsPage"; }
        public override VisuPressPageType VisuPressPageType { get; protected set; } = VisuPressPageType.MasterDataDetailsView;

        /// <summary>
        /// Page-side copy of the record's remarks. After loading it is led by an empty,
        /// non-removable placeholder item and relabelled by CleanAndResortRemarkList. The record's
        /// own RemarkList changes only through UpdateRemarkItem, RemarkItemRemove_Clicked and the
        /// placeholder removal in the save handler.
        /// </summary>
        private List<RemarkItem> m_RemarkList = new List<RemarkItem>();
        /// <summary>
        /// Starts as an empty item rather than null, so handlers that read IsActive before any
        /// remark has been selected have an object to read.
        /// </summary>
        private RemarkItem m_ActiveRemarkItem = new RemarkItem("", "");
        /// <summary>
        /// Both storyboards start empty and are filled once by InitializeRemarkAnimation on the
        /// first open; every later open and close reuses the same animations.
        /// </summary>
        private Storyboard OpenRemarkItemStoryboard = new Storyboard();
        private Storyboard CloseRemarkItemStoryboard = new Storyboard();

        /// <summary>
        /// Set by ScrollViewer_ScrollChanged; CardWidth subtracts 20 more pixels while it is true.
        /// </summary>
        private bool VScrollBarVisible;

        public MasterDataDetails()
        {
            this.DataContext = this;
            InitializeComponent();
            this.DataContext = this;

            // GeneralPivotLabel exists only after InitializeComponent; selecting it here sets its
            // Tag to true and gives it the selected colour, so the general tab starts as the
            // active header.
            OnPivotHeaderSelected(GeneralPivotLabel);

            // Only these three controls are pushed through their bindings by
            // CheckControlsForValidationErrors before a save. Other controls can still raise
            // Validation_Error, but they are not forced to update their source and are never
            // returned as the control to focus.
            ControlsToValidate = new List<FrameworkElement>()
            {
                AccountNumber, GivenName, FamilyName
            };

        }

        private async Task<bool> Page_Loading(AppPageBase sender, string newName)
        {
            // The setup master's default port and FT4222 settings are copied from the general
            // settings only when both objects exist; otherwise the switch below still runs with
            // the defaults the master already holds.
            if (CurrentConnectionManager != null && GeneralSettings != null)
            {
                CurrentConnectionManager.DeviceSetup.Master.DefaultPortSettings = GeneralSettings.GetPortsSettings();
                CurrentConnectionManager.DeviceSetup.Master.DefaultFT4222Settings = GeneralSettings.GetFT4222Settings();
            }

            // Returns the result of switching the active connection manager to Setup.
            // Page_LoadedAsync later polls VisuPressApp.CurrentConnectionManagerType until this
            // switch shows up.
            return await VisuPressMainWindow.SetCurrentConnectionManagerIndex(ConnectionManagerType.Setup);
        }

        private async void Page_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // Aktionen-Buttons am unteren Bildschirmrand von disabled auf enabled setzen
            CmdEditUserButton.IsEnabled = true;
            CmdDeleteUserButton.IsEnabled = true;

            // Clearing IsEditing also sets CurrentMasterDataMode to BrowseData, so the AddData
            // checks further down only hold when the new-record branch below has run.
            IsEditing = false;

            // Neuen User anlegen falls von Startseite aus nur der Menü-Button 'Benutzer anlegen' gewählt wurde
            if (CurrentMasterDataCollection.ActiveDataId.Equals(Guid.Empty)
             && (!PageFrameExt.IsRefreshingPageContent(TackMainWindow.PageFrame))
             && (VisuPressApp.IsDataBaseServerFound))
            {
                // Seitenaufruf explizit für die Anlage eines neuen Datensatzes
                string sNewAccountNumber = CurrentMasterDataCollection.GenerateAccountNumber("AN", "-");
                // The branch is taken when no record is active (ActiveDataId is Guid.Empty), the
                // frame is not refreshing and the database server was found. The generated account
                // number, built with the "AN" prefix and "-" separator, is placed on the record
                // before edit mode starts, so the field is already filled when it becomes
                // editable.
                CurrentMasterData.AccountNumber = sNewAccountNumber;
                StartEditMode();

                // Must follow StartEditMode, because StartEditMode sets IsEditing to true, which
                // switches the mode to EditData.
                CurrentMasterDataMode = MasterDataMode.AddData;
            }

            // Pending image changes from an earlier visit are dropped, so a later save neither
            // writes nor deletes an image the user did not pick in this session.
            m_NewUserImageFile = null;
            m_UserImageFileWasRemoved = false;

            // Gespeichertes Bild des geöffneten Datensatzes anzeigen
            if (CurrentMasterDataMode != MasterDataMode.AddData)
                await CurrentMasterData.InitMasterDataImageAsync();

            // Tags laden
            LoadRemarkListFromCurrentMasterData();
            // The tag list is copied; the add and remove handlers change m_TagList first and then
            // copy it back into the record.
            m_TagList = CurrentMasterData.TagList.ToList();
            NotifyPropertyChanged("TagList");
            // Suggestions start in "#Tag" form, which matches the initial value of
            // SuggestionsStartsWithHashTagPrefix, and are ordered with TagSortComparer.
            SuggestedTags = new ObservableCollection<string>(CurrentMasterDataCollection.MasterDataTagList.OrderBy(x => x, new TagSortComparer()).ToList());

            // Device Configuration
            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
            // Skipped while the frame reports a refresh, so a refresh does not repeat the wait,
            // the USB subscription or the configuration list rebuild.
            if (!PageFrameExt.IsRefreshingPageContent(TackMainWindow.PageFrame))
            {
                // Warten bis per Background-Task ermittelt worden ist, ob der VP-Master gerade angeschlossen ist
                while (VisuPressApp.CurrentConnectionManagerType != ConnectionManagerType.Setup)
                    await Task.Delay(100);
                // One extra 100 ms pause after the type has switched. The loop above has no time
                // limit and keeps polling every 100 ms until the switch requested in Page_Loading
                // becomes visible.
                await Task.Delay(100);

                // The list is emptied and the bindings are notified before
                // InitDeviceSetConfigurations runs. Its comparison step needs a non-empty previous
                // list, so this call rebuilds the list instead of returning early.
                m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();
                NotifyPropertyChanged("DeviceSetConfigurationList");
                NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                // Paired with the unsubscribe in Page_Unloaded; the handler logs each connect or
                // disconnect and rebuilds the configuration list.
                SubscribeUSBMasterConnectionStateChangedEvent(MasterDataDetails_USBMasterConnectionStateChanged);
                await InitDeviceSetConfigurations();
            }

            // Index-basierte Angaben (Bundesland, Versichertenstatus, Land) in die entsprechenden Textfelder umkopieren
            bool bSaveRequired = false;
            // Conversion runs only for records that already exist and only outside a refresh. Each
            // step moves a stored index into its text field and then resets the index to mark it
            // as converted. The country step must come last: the state and insurance lookups call
            // GetCurrentSelectedCountry, which reads CountryIndex, and once the country step sets
            // CountryIndex to -1 that method falls back to the first country.
            if (CurrentMasterDataMode != MasterDataMode.AddData)
                if (!PageFrameExt.IsRefreshingPageContent(TackMainWindow.PageFrame))
                {
                    if (null == CurrentMasterData.StateString || "" == CurrentMasterData.StateString)
                        if (0 < CurrentMasterData.State)
                        {
                            // Example: State 3 with a country whose StatesList_ resource has 16
                            // entries stores entry 3 in StateString and sets State to 0. The
                            // branch needs State > 0, so it is not taken again for that record.
                            List<string> StatesList_Country = GetPageStringListResource("StatesList_" + GetCurrentSelectedCountry());
                            if (null != StatesList_Country && 0 <= CurrentMasterData.State && CurrentMasterData.State < StatesList_Country.Count)
                            {
                                CurrentMasterData.StateString = StatesList_Country[CurrentMasterData.State];
                                if (null != CurrentMasterData.StateString && "" != CurrentMasterData.StateString)
                                {
                                    CurrentMasterData.State = 0;
                                    bSaveRequired = true;
                                }
                            }
                        }
                    if (null == CurrentMasterData.InsuredClassificationString || "" == CurrentMasterData.InsuredClassificationString)
                        if (0 <= CurrentMasterData.InsuredClassification)
                        {
                            // Unlike State, index 0 is a valid insurance class here, so the test
                            // is 0 <= and the converted marker is -1 instead of 0.
                            Dictionary<string, int> InsuredClassificationDictionary_Country = GetPageStringIntDictResource("InsuredClassificationDictionary_" + GetCurrentSelectedCountry());
                            if (null != InsuredClassificationDictionary_Country && 0 <= CurrentMasterData.InsuredClassification && CurrentMasterData.InsuredClassification < InsuredClassificationDictionary_Country.Count)
                            {
                                // The position is counted in the dictionary's enumeration order,
                                // the same order InsuredClassificationIndex uses. Example: the
                                // entry at position 2 with key "X" and value 7 is stored as "X
                                // (7)".
                                KeyValuePair<string, int> kvp = InsuredClassificationDictionary_Country.ElementAt(CurrentMasterData.InsuredClassification);
                                CurrentMasterData.InsuredClassificationString = kvp.Key + " (" + kvp.Value.ToString() + ")";
                                if (null != CurrentMasterData.InsuredClassificationString && "" != CurrentMasterData.InsuredClassificationString)
                                {
                                    CurrentMasterData.InsuredClassification = -1;
                                    bSaveRequired = true;
                                }
                            }
                        }
                    if (null == CurrentMasterData.Country || "" == CurrentMasterData.Country)
                        if (0 <= CurrentMasterData.CountryIndex)
                        {
                            // Stores the country name for the current CountryIndex, or the first
                            // country when the index is out of range, and then sets CountryIndex
                            // to -1.
                            CurrentMasterData.Country = GetCurrentSelectedCountry();
                            if (null != CurrentMasterData.Country && "" != CurrentMasterData.Country)
                            {
                                CurrentMasterData.CountryIndex = -1;
                                bSaveRequired = true;
                            }
                        }
                    if (bSaveRequired)
                    {
                        // All conversions are saved together in one call, and the page is
                        // refreshed so its bindings show the new text fields. The
                        // IsRefreshingPageContent checks above skip this block while the frame
                        // reports that refresh.
                        await CurrentMasterData.SaveMasterDataAsync();
                        PageFrameExt.RefreshPageContent(TackMainWindow.PageFrame);
                        bSaveRequired = false;
                    }
                }

            this.DataContext = this;
        }

        /// <summary>
        /// Leaving the page during an edit discards the changes. CancelChangesButton_ClickAsync is
        /// async void and is not awaited, so the discard keeps running after the unload; the null
        /// sender stops it from refreshing the page. The four sub-menu items that edit mode may
        /// have disabled or hidden are enabled again.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stelle sicher, dass softwareseitig für diese Seite der Edit-Modus unterbrochen wird
            if (IsEditing)
                CancelChangesButton_ClickAsync(null, null);

            // when the pages is unloaded, all submenu points will be enabled.
            VisuPressMainWindow.EnableSubMenuItem("PlantaPress_Measurement_MenuItem");
            VisuPressMainWindow.EnableSubMenuItem("SeatMat_Measurement_MenuItem");
            VisuPressMainWindow.EnableSubMenuItem("BedMat_Measurement_MenuItem");
            VisuPressMainWindow.EnableSubMenuItem("MasterDataDetails_MenuItem");

            // Matches the subscription made in Page_LoadedAsync.
            UnsubscribeUSBMasterConnectionStateChangedEvent(MasterDataDetails_USBMasterConnectionStateChanged);
        }

        private void ContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // CardWidth has no backing field; raising its change makes the bindings call the
            // getter again with the new ActualWidth.
            NotifyPropertyChanged("CardWidth");
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only stores the flag. CardWidth is not notified here, so the new margin takes effect
            // at the next size change.
            if (((ScrollViewer)sender).ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                VScrollBarVisible = true;
            }
            else
            {
                VScrollBarVisible = false;
            }
        }

        public GridLength CardWidth
        {
            get
            {
                // Three equal columns from the general tab's width, minus 20 pixels of gaps and
                // another 20 while the vertical scroll bar shows. Example: ActualWidth 680 gives
                // (680 - 20) / 3 = 220, or (680 - 40) / 3 ≈ 213.3 with the scroll bar. Before
                // layout ActualWidth is 0, the result is negative and the default GridLength is
                // returned instead.
                double GridMargins = 20; // seperation between 3 pivot items plus voertical sliders.
                double ScrollMargin = 0;
                if (VScrollBarVisible)
                {
                    ScrollMargin = 20;
                }
                double width = ((GeneralPivotItemGrid.ActualWidth - GridMargins - ScrollMargin) / 3);                
                if (width <= 0)
                {
                    return new GridLength();
                }

                return new GridLength(width);
            }
        }

        /// <summary>
        /// Set by StartEditMode: true for a record that is not yet in the collection. The getter
        /// also requires IsEditing, so the account number locks again when editing ends, even
        /// though the flag itself is not cleared.
        /// </summary>
        private bool m_bIsCreatingNewUser;

        public bool CanEditAccountNumber
        {
            get => IsEditing && m_bIsCreatingNewUser;
            set
            {
                m_bIsCreatingNewUser = value;
                NotifyPropertyChanged("CanEditAccountNumber");
            }
        }

        public string AccountNumberToolTip_Content
        {
            get
            {
                // Chooses between the editable and non-editable tooltip texts from the page
                // resources, using the same test as the account number field.
                if (CanEditAccountNumber)
                {
                    return GetPageStringResource("AccountNumberToolTip_Content");
                }
                else
                {
                    return GetPageStringResource("AccountNumberNotEditableToolTip_Content");
                }
            }
        }

        private bool m_bIsEditing;
        public bool IsEditing
        {
            get => m_bIsEditing;
            // Every assignment copies the flag into the record and moves CurrentMasterDataMode to
            // EditData or BrowseData. A caller that wants AddData must set it after this setter
            // has run. The three notifications at the end refresh the properties whose getters
            // read IsEditing.
            set
            {
                m_bIsEditing = value;
                CurrentMasterData.IsEditing = m_bIsEditing;

                if (m_bIsEditing)
                {
                    if (CurrentMasterDataMode != MasterDataMode.EditData)
                    {
                        CurrentMasterDataMode = MasterDataMode.EditData;
                    }
                }
                else
                {
                    if (CurrentMasterDataMode != MasterDataMode.BrowseData)
                    {
                        CurrentMasterDataMode = MasterDataMode.BrowseData;
                    }
                }

                NotifyPropertyChanged("IsEditing");
                NotifyPropertyChanged("CanEditAccountNumber");
                NotifyPropertyChanged("IsDeviceSetConfigComboboxEditable");
            }
        }

        public List<string> FormOfAddressList
        {
            // This list and the other resource lists are read again from the page resources on
            // every access, so a raised change always yields the current language's text.
            get
            {
                return GetPageStringListResource("FormOfAddressList");
            }
        }

        public List<string> TitleList
        {
            get
            {
                return GetPageStringListResource("TitleList");
            }
        }

        private void CountryChanged(object sender, RoutedEventArgs e)
        {
            // Acts only while editing, so a country value shown when a record is loaded does not
            // reset the record's state, care level or insurance class.
            if (IsEditing)
            {
                // Raised first so the country-dependent combo boxes read their lists again; the
                // resource keys end with the name returned by GetCurrentSelectedCountry.
                NotifyPropertyChanged("CareLevelList");
                NotifyPropertyChanged("StatesList");
                NotifyPropertyChanged("InsuredClassificationDictionary");

                // Falls Zustands- oder Versicherungsklassifikationsvermerk auf anderes Land umgeschaltet worden ist, werden die
                // entsprechenden Merker auch zurueckgesetzt ...
                // Zurueckgreifen auf CurrentMasterData scheint mir unkritisch zu sein, da im Ggs zu MasterDataDetails.Gender die
                // Eigenschaft hier nicht neu gesetzt wird und damit keine Endlosschleife 'droht'
                if (null != CurrentMasterData)
                {
                    CurrentMasterData.State = 0;
                    CurrentMasterData.CareLevel = 0;
                    CurrentMasterData.InsuredClassification = 0;
                    CurrentMasterData.Country = GetCurrentSelectedCountry();
                }
            }
        }

        private string GetCurrentSelectedCountry()
        {
            // Maps CountryIndex onto the CountryList resource. A null record, or an index out of
            // range (including the -1 left after the string conversion), falls back to index 0,
            // and an empty list returns an empty string. Example: CountryIndex 5 with three
            // countries returns the first country.
            List<string> CountryList = GetPageStringListResource("CountryList");
            int ndx = 0;
            if (null != CurrentMasterData)
            {
                ndx = CurrentMasterData.CountryIndex;
                if (ndx < 0 || ndx >= CountryList.Count)
                    ndx = 0;
            }
            string sCurrentCountry = "";
            if (CountryList.Count > 0)
                sCurrentCountry = CountryList[ndx];
            return sCurrentCountry;
        }

        public List<string> StatesList
        {
            get
            {
                // Resource key is "StatesList_" plus the current country name; CareLevelList and
                // InsuredClassificationDictionary use the same pattern, so all three change
                // together when the country changes.
                return GetPageStringListResource("StatesList_" + GetCurrentSelectedCountry());
            }
        }

        public List<string> CountryList
        {
            get
            {
                return GetPageStringListResource("CountryList");
            }
        }

        public List<string> CareLevelList
        {
            get
            {
                return GetPageStringListResource("CareLevelList_" + GetCurrentSelectedCountry());
            }
        }

        public List<string> GenderList
        {
            get
            {
                return GetPageStringListResource("GenderList");
            }
        }

        public int InsuredClassificationIndex
        {
            // Converts between the record's stored integer class and a position in the
            // dictionary's key order. Example: with entries {"A": 10, "B": 20} and
            // InsuredClassification 20 the getter returns 1; a class not in the dictionary, or a
            // null record, gives -1.
            get
            {
                if (null != CurrentMasterData)
                {
                    foreach (var kvp in InsuredClassificationDictionary)
                    {
                        if (kvp.Value == CurrentMasterData.InsuredClassification)
                            return InsuredClassificationDictionary.Keys.ToList().IndexOf(kvp.Key);
                    }
                }
                return -1;
            }
            set
            {
                // Stores the integer of the key found at position value. A value outside the key
                // range leaves the record unchanged, but the notification is still raised.
                foreach (var kvp in InsuredClassificationDictionary)
                {
                    if (InsuredClassificationDictionary.Keys.ToList().IndexOf(kvp.Key) == value && null != CurrentMasterData)
                        CurrentMasterData.InsuredClassification = kvp.Value;
                }
                NotifyPropertyChanged("InsuredClassificationIndex");
            }
        }

        public Dictionary<string, int> InsuredClassificationDictionary
        {
            get
            {
                return GetPageStringIntDictResource("InsuredClassificationDictionary_" + GetCurrentSelectedCountry());
            }
        }

        #region Bild

        /// <summary>
        /// Pending image state for the current session. m_NewUserImageFile holds a picked image
        /// until save, and m_UserImageFileWasRemoved marks that the stored image is to be deleted
        /// at save. The pick and delete handlers always clear the other field, so at most one of
        /// them is active.
        /// </summary>
        private bool m_UserImageFileWasRemoved;
        private BitmapImage m_NewUserImageFile;

        private void StartEditMode()
        {
            // Navigation and the back button stay locked until EndEditMode. A record that the
            // lookup by ActiveDataId does not find is treated as new: only the add item is shown,
            // the details and measurement items are hidden, and the account number becomes
            // editable. In both branches the three measurement items are disabled for the session.
            VisuPressMainWindow.NavigationMenu.IsEnabled = false;
            TackMainWindow.BackButton.IsEnabled = false;
            if (null == CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId))
            {
                VisuPressMainWindow.ShowSubMenuItem("AddMasterData_MenuItem");

                VisuPressMainWindow.HideSubMenuItem("MasterDataDetails_MenuItem");
                VisuPressMainWindow.HideSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.HideSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.HideSubMenuItem("BedMat_Measurement_MenuItem");

                VisuPressMainWindow.DisableSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.DisableSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.DisableSubMenuItem("BedMat_Measurement_MenuItem");

                CanEditAccountNumber = true;
            }
            else
            {
                VisuPressMainWindow.HideSubMenuItem("AddMasterData_MenuItem");

                VisuPressMainWindow.ShowSubMenuItem("MasterDataDetails_MenuItem");
                VisuPressMainWindow.ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.ShowSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.ShowSubMenuItem("BedMat_Measurement_MenuItem");

                VisuPressMainWindow.DisableSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.DisableSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.DisableSubMenuItem("BedMat_Measurement_MenuItem");

                CanEditAccountNumber = false;
            }

            // Raised here as well, although CanEditAccountNumber only turns true once IsEditing is
            // set below; the IsEditing setter raises it again at that point.
            NotifyPropertyChanged("CanEditAccountNumber");

            CmdEditUserButton.IsEnabled = false;
            CmdDeleteUserButton.IsEnabled = false;
            CmdCancelActionButton.IsEnabled = true;
            CmdSaveChangesButton.IsEnabled = true;

            // Each session starts with no pending image change, so a cancelled earlier session
            // leaves nothing for this save to write.
            m_NewUserImageFile = null;
            m_UserImageFileWasRemoved = false;
            IsEditing = true;
        }

        private void EndEditMode()
        {
            // Reverses StartEditMode. A record that is still not in the collection keeps its
            // measurement items disabled and the Delete button off; a stored record gets them
            // enabled again.
            VisuPressMainWindow.NavigationMenu.IsEnabled = true;
            TackMainWindow.BackButton.IsEnabled = true;
            if (null == CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId))
            {
                VisuPressMainWindow.ShowSubMenuItem("AddMasterData_MenuItem");

                VisuPressMainWindow.HideSubMenuItem("MasterDataDetails_MenuItem");
                VisuPressMainWindow.HideSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.HideSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.HideSubMenuItem("BedMat_Measurement_MenuItem");

                VisuPressMainWindow.DisableSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.DisableSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.DisableSubMenuItem("BedMat_Measurement_MenuItem");
                CmdDeleteUserButton.IsEnabled = false;

            }
            else
            {
                VisuPressMainWindow.HideSubMenuItem("AddMasterData_MenuItem");

                VisuPressMainWindow.ShowSubMenuItem("MasterDataDetails_MenuItem");
                VisuPressMainWindow.ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.ShowSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.ShowSubMenuItem("BedMat_Measurement_MenuItem");

                VisuPressMainWindow.EnableSubMenuItem("PlantaPress_Measurement_MenuItem");
                VisuPressMainWindow.EnableSubMenuItem("SeatMat_Measurement_MenuItem");
                VisuPressMainWindow.EnableSubMenuItem("BedMat_Measurement_MenuItem");
                CmdDeleteUserButton.IsEnabled = true;
            }

            CmdEditUserButton.IsEnabled = true;
            CmdCancelActionButton.IsEnabled = false;
            CmdSaveChangesButton.IsEnabled = false;

            // Closes an open remark, resets the remark view and undo history, and clears the tag
            // input.
            SetRemarkControlElementsToDefaults();
            NewTagAutoCompleteBox.Text = "";

            // Only the picked image is dropped here. m_UserImageFileWasRemoved is reset by
            // Page_LoadedAsync, StartEditMode, the image picker and the delete dialog handler.
            m_NewUserImageFile = null;
            IsEditing = false;

        }

        private void Ellipse_PointerExited(object sender, MouseEventArgs e)
        {
            // The hover outline on the image ellipse only appears while editing, which matches
            // NewUserImageSelection ignoring clicks outside edit mode.
            if (IsEditing)
            {
                UserImageElipse.StrokeThickness = 2;
                UserImageElipse.Stroke = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
            }
        }

        private void Ellipse_PointerEntered(object sender, MouseEventArgs e)
        {
            if (IsEditing)
            {
                UserImageElipse.StrokeThickness = 2;
                UserImageElipse.Stroke = FindResource("DefaultHoveredColor") as SolidColorBrush;
            }
        }

        private void UserImageElipse_KeyDown(object sender, KeyEventArgs e)
        {
            // Return on the focused ellipse opens the same image picker as a click.
            if (e.Key == Key.Return)
            {
                NewUserImageSelection();
            }
        }

        private void UserImageElipse_Tapped(object sender, MouseButtonEventArgs e)
        {
            NewUserImageSelection();
        }

        private void NewUserImageSelection()
        {
            if (!IsEditing)
            {
                return;
            }

            try
            {
                // Uses a file dialog whose title and filter come from the page resources, and
                // loads the chosen file as a BitmapImage.
                BitmapImage image = null;

                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = GetPageStringResource("SelectUserImageDialogTitle");
                openFileDialog.Filter = GetPageStringResource("SelectUserImageDialogFilter");

                if (openFileDialog.ShowDialog() == true)
                {
                    image = ImageUtil.GetImageSourceFromLocalFile(openFileDialog.FileName) as BitmapImage;
                }

                // image is null both when the dialog is cancelled and when the file could not be
                // loaded as a BitmapImage. In both cases the load-failed dialog is shown and the
                // pending image state stays as it was.
                if (image == null)
                {
                    new ErrorMessageDialog(String.Format(Properties.VisuPressMainWindow.LoadImageFailedDialog_Text, openFileDialog.FileName), Properties.VisuPressMainWindow.LoadImageFailedDialog_Title).Show();
                    return;
                }

                // Two clones are made: one is kept for SaveNewMasterDataImageAsync at save time,
                // and the other is shown through the record, so the two are separate objects.
                m_NewUserImageFile = image.Clone();

                // finally set the new image in the master data
                CurrentMasterData.PatientImage = image.Clone();
                m_UserImageFileWasRemoved = false;

            }
            catch (Exception exc)
            {
                Logger.LogException("Could not save choosen userimage in userfolder!", exc);
            }
        }
        #endregion

        private void DeleteUserImageButton_Click(object sender, RoutedEventArgs e)
        {
            // The record shows the default image at once. The stored image is deleted only when
            // the save handler calls DeleteImageDataAsync.
            CurrentMasterData.MasterDataImageFile = null;
            CurrentMasterData.LoadDefaultMasterDataImage();

            m_UserImageFileWasRemoved = true;
            m_NewUserImageFile = null;
        }

        private void OnGenderChanged(object sender, SelectionChangedEventArgs e)
        {
            // A picked image is kept when the gender changes; only the default image follows the
            // selected gender.
            if (null == m_NewUserImageFile)
            {
                // wenn das Bild unter IsEditing = true noch nicht geändert wurde, das default-Bild für das ausgewählte Geschlecht laden
                CurrentMasterData.LoadDefaultMasterDataImage();
            }
        }

        private void PivotHeaderText_MouseEnter(object sender, MouseEventArgs e)
        {
            // Tag holds true on the selected header, set by OnPivotHeaderSelected. The selected
            // header keeps its selected colour, the hovered one gets the hover colour and the rest
            // get the plain colour. Children of PivotHeaderPanel that are not TextBlocks are
            // skipped.
            if (!sender.GetType().Equals(typeof(TextBlock)))
            {
                return;
            }

            TextBlock hoveredPivotHeader = sender as TextBlock;

            foreach (UIElement child in PivotHeaderPanel.Children)
            {
                if (!child.GetType().Equals(typeof(TextBlock)))
                {
                    continue;
                }

                if (((TextBlock)child).Tag != null && (bool)((TextBlock)child).Tag)
                {
                    ((TextBlock)child).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                }
                else if (hoveredPivotHeader == ((TextBlock)child))
                {                    
                    ((TextBlock)child).Foreground = FindResource("DefaultHoveredColor") as SolidColorBrush;
                }
                else
                {                    
                    ((TextBlock)child).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                }
            }
        }

        private void PivotHeaderText_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the colours without any hover: the selected header keeps its colour and all
            // others return to the plain colour.
            if (!sender.GetType().Equals(typeof(TextBlock)))
            {
                return;
            }

            foreach (UIElement child in PivotHeaderPanel.Children)
            {
                if (!child.GetType().Equals(typeof(TextBlock)))
                {
                    continue;
                }

                if (((TextBlock)child).Tag != null && (bool)((TextBlock)child).Tag)
                {
                    ((TextBlock)child).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                }
                else
                {
                    ((TextBlock)child).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                }
            }
        }

        private void OnPivotHeaderSelected(object sender)
        {
            // Marks the sender as the selected header through Tag and colours it; every other
            // TextBlock in PivotHeaderPanel is unmarked. A sender that is not in the panel leaves
            // no header selected.
            if (!sender.GetType().Equals(typeof(TextBlock)))
            {
                return;
            }

            TextBlock selectedTextBlock = sender as TextBlock;

            foreach (UIElement child in PivotHeaderPanel.Children)
            {
                if (!child.GetType().Equals(typeof(TextBlock)))
                {
                    continue;
                }

                if (selectedTextBlock == child)
                {
                    ((TextBlock)child).Tag = true;
                    ((TextBlock)child).Foreground = FindResource("Application_SekundaerDunkel") as SolidColorBrush;
                }
                else
                {
                    ((TextBlock)child).Tag = false;
                    ((TextBlock)child).Foreground = FindResource("DefaultNotHoveredColor") as SolidColorBrush;
                }
            }
        }

        private void PivotHeaderText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnPivotHeaderSelected(sender);
        }

        private void PivotHeaderText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnPivotHeaderSelected(sender);
            }
        }

        #region UserButtonMethods

        private void EditUserButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard stops a repeated click during an edit from restarting the session, which
            // would clear a pending image choice.
            if (!IsEditing)
            {
                StartEditMode();
            }
        }

        private async void RemoveUserButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            // On Yes the record is deleted and the main menu moves to its start item; this happens
            // whether or not the delete succeeded. On No the buttons return to the browse state.
            if ((await new MessageDialog(GetPageStringResource("QueryDeleteUserDataDialogText"), GetPageStringResource("QueryDeleteUserDataDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync()).Equals(MessageBoxResult.Yes))
            {
                await Choosen_DoDeleteUser();
                VisuPressMainWindow.NavigationMenu.MainMenu.Activate(VisuPressMainWindow.NavigationMenu.MenuStartItem);
            }
            else
            {
                Choosen_NotDeleteUser();
            }

            m_NewUserImageFile = null;
            m_UserImageFileWasRemoved = false;
        }

        private void Choosen_NotDeleteUser()
        {
            CmdEditUserButton.IsEnabled = true;
            CmdDeleteUserButton.IsEnabled = true;
            CmdCancelActionButton.IsEnabled = false;
            CmdSaveChangesButton.IsEnabled = false;

            IsEditing = false;
        }

        private async Task<bool> Choosen_DoDeleteUser()
        {
            bool bRes = false;

            try
            {
                // The wait screen is hidden in finally on every path. A failed delete shows an
                // error dialog, and a successful one runs CleanUpDataBase when the database server
                // is in use. Exceptions are logged and give false.
                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_DeleteData);

                CmdEditUserButton.IsEnabled = true;
                CmdDeleteUserButton.IsEnabled = true;
                CmdCancelActionButton.IsEnabled = false;
                CmdSaveChangesButton.IsEnabled = false;

                // Captured once so the null check and the delete use the same record object.
                var activeMasterData = CurrentMasterData;
                if (CurrentMasterDataCollection != null && activeMasterData != null)
                {
                    bRes = await CurrentMasterDataCollection.DeleteDataAsync(activeMasterData);
                    if (!bRes)
                    {
                        new ErrorMessageDialog(GetPageStringResource("DeleteUserDataFailedDialogText"), GetPageStringResource("DeleteUserDataFailedDialogTitle")).Show();
                    }
                    else
                    {
                        if (VisuPressApp.UseDataBaseServer)
                        {
                            await CleanUpDataBase();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("Choosen_DoDeleteUser() failed!", exc);
            }
            finally
            {
                HideWaitScreen();
            }

            return bRes;
        }

        private async void CancelChangesButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                // Discards the edits by re-caching the record and reloading its remarks and image
                // before edit mode ends. Ending edit mode last means the IsEditing setter writes
                // false into the reloaded state. A null sender, as from Page_Unloaded, skips the
                // page refresh.
                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_DiscardChanges);

                await CurrentMasterDataCollection.RecacheDataAsync(CurrentMasterData);
                LoadRemarkListFromCurrentMasterData();
                await CurrentMasterData.InitMasterDataImageAsync();
                EndEditMode();
                if (null != sender)
                    PageFrameExt.RefreshPageContent(TackMainWindow.PageFrame);
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("CancelChangesButton_ClickAsync() failed!", exc);
            }
            finally
            {
                HideWaitScreen();
            }
        }

        private async void SaveChangesButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                // A record without a collection gets the current one attached before it is
                // validated and saved.
                if (null == CurrentMasterData.MasterDataBaseCollection)
                {
                    CurrentMasterData.MasterDataBaseCollection = CurrentMasterDataCollection;
                }

                // Forces the listed bindings to push their values, which raises Validation_Error
                // and updates the record's valid flags. IsUserDataValid is therefore read
                // afterwards, and the first invalid control gets the focus.
                FrameworkElement ctrl = CheckControlsForValidationErrors();
                if (!CurrentMasterData.IsUserDataValid)
                {
                    await new ErrorMessageDialog(GetPageStringResource("SaveUserInvalidDataDialogText"), GetPageStringResource("SaveUserInvalidDataDialogTitle")).ShowAsync();
                    if (null != ctrl)
                        ctrl.Focus();
                    return;
                }


                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_SaveChanges);

                // bRes starts true so that the image checks below pass when there is no pending
                // image change.
                bool bRes = true;
                // New record: it is saved and re-cached first, so it has a stored Id and becomes
                // the active record before its image is written or deleted under that Id.
                if (CurrentMasterDataMode == MasterDataMode.AddData)
                {
                    await CurrentMasterData.SaveMasterDataAsync();

                    bRes = await CurrentMasterDataCollection.RecacheDataAsync(CurrentMasterData);
                    if (!bRes)
                    {
                        await Logger.LogErrorAsync("Could not load MasterDataCollection!");
                        // Each early return leaves edit mode on so the user can try again; the
                        // finally block still hides the wait screen.
                        return;
                    }

                    CurrentMasterDataCollection.ActiveDataId = CurrentMasterData.Id;

                    if (m_UserImageFileWasRemoved)
                    {
                        bRes = await CurrentMasterDataCollection.DeleteImageDataAsync(CurrentMasterData.Id);
                    }
                    else if (null != m_NewUserImageFile)
                    {
                        bRes = await CurrentMasterData.SaveNewMasterDataImageAsync(m_NewUserImageFile);
                    }
                    if (!bRes)
                    {
                        await new ErrorMessageDialog(GetPageStringResource("SaveUserImageFailedDialogText"), GetPageStringResource("SaveUserImageFailedDialogTitle")).ShowAsync();
                        return;
                    }

                    // Reloads the displayed image from storage. A failure here is reported but
                    // does not stop the save.
                    bRes = await CurrentMasterData.InitMasterDataImageAsync();
                    if (!bRes)
                    {
                        await new ErrorMessageDialog(GetPageStringResource("SaveUserImageFailedDialogText"), GetPageStringResource("SaveUserImageFailedDialogTitle")).ShowAsync();
                    }

                    // Leeren Platzhalter-Eintrag am Anfang der RemarkList entfernen
                    if (null != CurrentMasterData.RemarkList)
                    {
                        if (0 < CurrentMasterData.RemarkList.Count)
                        {
                            if (CurrentMasterData.RemarkList[0].Text.Length == 0)
                            {
                                CurrentMasterData.RemarkList.RemoveAt(0);
                            }
                        }
                    }
                }
                else
                {
                    // Existing record: the image change comes first, then the leading empty remark
                    // is removed, and then the record is saved and re-cached.
                    if (m_UserImageFileWasRemoved)
                    {
                        bRes = await CurrentMasterDataCollection.DeleteImageDataAsync(CurrentMasterData.Id);
                    }
                    else if (null != m_NewUserImageFile)
                    {
                        bRes = await CurrentMasterData.SaveNewMasterDataImageAsync(m_NewUserImageFile);
                    }
                    if (!bRes)
                    {
                        await new ErrorMessageDialog(GetPageStringResource("SaveUserImageFailedDialogText"), GetPageStringResource("SaveUserImageFailedDialogTitle")).ShowAsync();
                        return;
                    }

                    bRes = await CurrentMasterData.InitMasterDataImageAsync();
                    if (!bRes)
                    {
                        await new ErrorMessageDialog(GetPageStringResource("SaveUserImageFailedDialogText"), GetPageStringResource("SaveUserImageFailedDialogTitle")).ShowAsync();
                    }

                    // Leeren Platzhalter-Eintrag am Anfang der RemarkList entfernen
                    if (null != CurrentMasterData.RemarkList)
                    {
                        if (0 < CurrentMasterData.RemarkList.Count)
                        {
                            if (CurrentMasterData.RemarkList[0].Text.Length == 0)
                            {
                                CurrentMasterData.RemarkList.RemoveAt(0);
                            }
                        }
                    }

                    await CurrentMasterData.SaveMasterDataAsync();

                    bRes = await CurrentMasterDataCollection.RecacheDataAsync(CurrentMasterData);
                    if (!bRes)
                    {
                        await Logger.LogErrorAsync("Could not load MasterDataCollection!");
                        return;
                    }

                    CurrentMasterDataCollection.ActiveDataId = CurrentMasterData.Id;
                }

                // Edit mode ends only when every step above succeeded. A null sender skips the
                // refresh, as in CancelChangesButton_ClickAsync.
                EndEditMode();
                if (null != sender)
                    PageFrameExt.RefreshPageContent(TackMainWindow.PageFrame);
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("SaveChangesButton_ClickAsync() failed!", exc);
            }
            finally
            {
                HideWaitScreen();
            }
        }

        #endregion



        #region RemarkItemList

        public ObservableCollection<RemarkItem> RemarkList
        {
            // Each read builds a new collection from m_RemarkList, so raising RemarkList makes the
            // ListView rebind to fresh contents; the items inside are the same objects, which
            // keeps IndexOf lookups on a copy valid.
            get => new ObservableCollection<RemarkItem>(m_RemarkList);
        }
        private ListViewItem m_ActiveListViewItem;
        public ListViewItem ActiveListViewItem
        {
            get => m_ActiveListViewItem;
            set
            {
                m_ActiveListViewItem = value;
                NotifyPropertyChanged("ActiveListViewItem");
            }
        }
        public RemarkItem ActiveRemarkItem
        {
            get => m_ActiveRemarkItem;
            set
            {
                m_ActiveRemarkItem = value;
                NotifyPropertyChanged("ActiveRemarkItem");
            }
        }

        private void UndoRemarkChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox == null)
            {
                return;
            }

            // Uses WPF's built-in Undo and Redo commands on the active remark text box and then
            // returns focus to it.
            ApplicationCommands.Undo.Execute(null, ActiveRemarkTextBox);
            ActiveRemarkTextBox.Focus();
        }

        private void RedoRemarkChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox == null)
            {
                return;
            }

            ApplicationCommands.Redo.Execute(null, ActiveRemarkTextBox);
            ActiveRemarkTextBox.Focus();
        }

        public bool IsUndoButtonEnabled
        {
            get
            {
                // Re-evaluated when RemarkTextBox_TextChanged or the two reset methods raise the
                // change.
                return ActiveRemarkTextBox != null && ApplicationCommands.Undo.CanExecute(null, ActiveRemarkTextBox);
            }
        }

        public bool IsRedoButtonEnabled
        {
            get
            {
                return ActiveRemarkTextBox != null && ApplicationCommands.Redo.CanExecute(null, ActiveRemarkTextBox);
            }
        }

        private void RemarkTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change also records the sending box as ActiveRemarkTextBox, the target of
            // the undo and redo buttons.
            ActiveRemarkTextBox = (TextBox)sender;
            NotifyPropertyChanged("IsUndoButtonEnabled");
            NotifyPropertyChanged("IsRedoButtonEnabled");
        }

        private async void MasterDataRemarks_LostFocus(object sender, RoutedEventArgs e)
        {
            // Writes the open remark into the record when its text box loses focus; a remark that
            // is not open (IsActive false) is not written.
            if (!sender.GetType().Equals(typeof(TextBox)))
            {
                return;
            }

            if (ActiveRemarkItem != null && ActiveRemarkItem.IsActive)
            {
                if (!await UpdateRemarkItem(ActiveRemarkItem))
                {
                    Logger.LogError("UpdateRemarkItem(...) failed!");
                }
            }
        }

        private async void RemarkItemClose_Clicked(object sender, RoutedEventArgs e)
        {
            // Writes the active remark back and then closes it, even when the write failed.
            if (!await UpdateRemarkItem(ActiveRemarkItem))
            {
                Logger.LogError("UpdateRemarkItem(...) failed!");
            }
            CloseRemarkItem(ActiveListViewItem);
        }

        private async void RemarkItemRemove_Clicked(object sender, RoutedEventArgs e)
        {
            // Only an open remark can be removed. The confirmation shows its creation and
            // last-change times. On Yes the remark is removed from the record by Id and from the
            // page list, and the rest is renumbered; the item closes on either answer.
            if (ActiveRemarkItem != null && ActiveRemarkItem.IsActive)
            {
                if ((await new MessageDialog(
                    string.Format(GetPageStringResource("QueryRemoveRemarkItemDialogText"), ActiveRemarkItem.CreationDateTimeString, ActiveRemarkItem.LastChangedDateTimeString),
                    GetPageStringResource("QueryRemoveRemarkItemDialogTitle"),
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                    { DialogButtons = MessageBoxButton.YesNo, DialogIcon = MessageBoxImage.Question, DefaultButton = MessageBoxResult.Yes }.ShowAsync()).
                    Equals(MessageBoxResult.Yes))
                {

                    var currentElement = CurrentMasterData.RemarkList.Find(x => x.Id.Equals(ActiveRemarkItem.Id));
                    CurrentMasterData.RemarkList.Remove(currentElement);
                    m_RemarkList.Remove(ActiveRemarkItem);
                    // Example: removing #2 of #1, #2 and #3 leaves the labels #1 and #2.
                    CleanAndResortRemarkList(ref m_RemarkList); // Bemerkung:  Eintraege entfernen, Rest nummering ordnen 
                    NotifyPropertyChanged("RemarkList");
                }

                CloseRemarkItem(ActiveListViewItem);
            }
        }

        private async Task<bool> UpdateRemarkItem(RemarkItem remarkItemToUpdate)
        {
            bool bRes = true;

            try
            {
                if (CurrentMasterData != null && CurrentMasterData.RemarkList != null)
                {
                    bool hasModification = false;
                    // Remarks are matched by Id, not by their position in either list.
                    var currentElement = CurrentMasterData.RemarkList.Find(x => x.Id.Equals(remarkItemToUpdate.Id));
                    if (currentElement == null)
                    {
                        // Unknown Id: a new remark, such as text typed into the placeholder. It
                        // goes to the front of the record's list, and only if it has text.
                        if (remarkItemToUpdate.Text.Length > 0)
                        {
                            CurrentMasterData.RemarkList.Insert(0, new RemarkItem(remarkItemToUpdate));
                            hasModification = true;
                        }
                    }
                    else if (!currentElement.Text.Equals(remarkItemToUpdate.Text))
                    {
                        // Changed text gets a UTC change time on the page item before a copy of it
                        // replaces the record's entry at the same index.
                        remarkItemToUpdate.LastChangedDateTime = DateTime.UtcNow;
                        CurrentMasterData.RemarkList[CurrentMasterData.RemarkList.IndexOf(currentElement)] = new RemarkItem(remarkItemToUpdate);
                        hasModification = true;
                    }

                    if (hasModification)
                    {
                        // Renumbers the page list: the placeholder that now has text becomes a
                        // numbered remark and a new empty placeholder is put in front. Example:
                        // ["", "a", "b"] with "c" typed into the first item becomes placeholder,
                        // #1 c, #2 a, #3 b.
                        CleanAndResortRemarkList(ref m_RemarkList);
                        NotifyPropertyChanged("RemarkList");
                    }
                }
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("Updating remark item text in record failed!", exc);
                return false;
            }
            
            // bRes keeps its initial value, so only an exception makes this method return false.
            return bRes;            
        }

        private void RemarkListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolls to the bottom and then back to the active remark, so that remark ends up in
            // view after the selection changes.
            RemarkItemListScrollViewer.ScrollToBottom();
            RemarkListView.ScrollIntoView(ActiveRemarkItem);
        }

        private void RemarkListView_OnSelected(object sender, RoutedEventArgs e)
        {
            // e.Source is taken as the ListViewItem whose DataContext is the remark. A selection
            // made while a remark is already open does not open a second one.
            ActiveListViewItem = (ListViewItem)e.Source;
            ActiveRemarkItem = (RemarkItem)ActiveListViewItem.DataContext;

            if (ActiveRemarkItem == null)
            {
                return;
            }

            if (OpenRemarkItemView.Visibility == Visibility.Collapsed)
            {
                OpenRemarkItem(ActiveListViewItem);
            }
        }

        private void LoadRemarkListFromCurrentMasterData()
        {
            // A cloning operation is needed because the ListView is not able to add additional items when the given list source already contains a 0 lenght element.
            List<RemarkItem> remarkList = CurrentMasterData.RemarkList.ConvertAll(item => new RemarkItem(item));
            // Labels are set on the copies and the placeholder is added. Example: a record with no
            // remarks ends up with a single placeholder item.
            CleanAndResortRemarkList(ref remarkList);
            m_RemarkList = remarkList;

            SetRemarkControlElementsToDefaults();
        }

        private void CleanAndResortRemarkList(ref List<RemarkItem> remarkListToClean)
        {
            // Brings a remark list to one empty, non-removable placeholder at index 0, followed by
            // the non-empty remarks numbered #1, #2 and so on in their current order. A list that
            // is exactly one empty item only gets its label. Example: ["x", "", "y"] becomes
            // [placeholder, #1 x, #2 y], and an empty list becomes [placeholder].
            if (remarkListToClean.Count == 1 && remarkListToClean[0].Text.Length == 0)
            {
                remarkListToClean[0].Label = GetPageStringResource("NewRemarkLabel");
                remarkListToClean[0].IsRemoveable = false;
                return;
            }

            var remarkItemNumber = 1;
            for (int i = 0; i < remarkListToClean.Count; i++)
            {
                if (remarkListToClean[i].Text.Length > 0)
                {
                    remarkListToClean[i].Label = "#" + remarkItemNumber;
                    remarkListToClean[i].IsRemoveable = true;
                    remarkItemNumber++;
                }
            }

            // Numbering runs before this removal but counts only items with text, so the numbers
            // have no gaps.
            remarkListToClean.RemoveAll(item => item.Text.Length == 0);
            remarkListToClean.Insert(0, new RemarkItem(GetPageStringResource("NewRemarkLabel"), string.Empty));
            remarkListToClean[0].IsRemoveable = false;
        }

        private void SetRemarkControlElementsToDefaults()
        {
            NotifyPropertyChanged("RemarkList");

            // In WPF, setting IsUndoEnabled to false clears the text box's undo stack; turning it
            // back on starts a fresh history, so undo cannot bring back text from another remark.
            ActiveRemarkTextBox.IsUndoEnabled = false;
            ActiveRemarkTextBox.IsUndoEnabled = true;
            NotifyPropertyChanged("IsUndoButtonEnabled");
            NotifyPropertyChanged("IsRedoButtonEnabled");

            // Back to the list view: the command panel is hidden, the detail view collapsed and
            // the list shown. The list is also unselected, so the same remark raises a selection
            // again when clicked.
            RemarkCommandMenuPanel.Visibility = Visibility.Hidden;
            OpenRemarkItemView.Visibility = Visibility.Collapsed;
            RemarkListView.Visibility = Visibility.Visible;

            if (ActiveRemarkItem != null)
            {
                ActiveRemarkItem.IsActive = false;
            }

            RemarkListView.UnselectAll();
        }

        private static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Depth-first search through the visual tree. It returns the object itself if that is
            // a ScrollViewer, otherwise the first one found among its descendants, and null if
            // there is none, as before the ListView's template has been applied.
            if (o is ScrollViewer)
            {
                return o;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        private ScrollViewer m_RemarkItemListScrollViewer;
        public ScrollViewer RemarkItemListScrollViewer
        {
            get
            {
                // Found on first use and cached, with the wheel handler attached once when the
                // viewer is found. As long as no viewer is found, each read searches again.
                if (m_RemarkItemListScrollViewer != null)
                {
                    return m_RemarkItemListScrollViewer;
                }

                m_RemarkItemListScrollViewer = GetScrollViewer(RemarkListView) as ScrollViewer;

                if (m_RemarkItemListScrollViewer != null)
                {
                    m_RemarkItemListScrollViewer.PreviewMouseWheel += HandlePreviewMouseWheel;
                }

                return m_RemarkItemListScrollViewer;
            }
        }

        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While a remark is open, wheel events are marked handled so the list does not scroll
            // away from it; otherwise they pass through.
            if (ActiveRemarkItem != null)
            {
                e.Handled = ActiveRemarkItem.IsActive;
            }
        }

        private void OpenRemarkItem(FrameworkElement selectedItem)
        {
            InitializeRemarkAnimation(selectedItem);

            // Same undo reset as in SetRemarkControlElementsToDefaults, so the opened remark
            // starts with an empty undo history.
            ActiveRemarkTextBox.IsUndoEnabled = false;
            ActiveRemarkTextBox.IsUndoEnabled = true;
            NotifyPropertyChanged("IsUndoButtonEnabled");
            NotifyPropertyChanged("IsRedoButtonEnabled");

            RemarkCommandMenuPanel.Visibility = Visibility.Visible;

            // Index 0 of the list is the placeholder, which cannot be removed.
            if (RemarkList.IndexOf((RemarkItem)selectedItem.DataContext) == 0)
            {
                RemoveRemarkButton.IsEnabled = false;
            }
            else
            {
                RemoveRemarkButton.IsEnabled = true;
            }

            // Removing the handler before adding it keeps exactly one Completed subscription,
            // however many times a remark is opened.
            OpenRemarkItemStoryboard.Completed -= OpenRemarkItemStoryboard_Completed;
            OpenRemarkItemStoryboard.Completed += OpenRemarkItemStoryboard_Completed;
            OpenRemarkItemStoryboard.Begin(selectedItem);
        }

        private void OpenRemarkItemStoryboard_Completed(object sender, EventArgs e)
        {
            // Once the item has grown, the list is swapped for the detail view and the remark is
            // marked active, which the focus-loss and wheel handlers check. The text box then gets
            // the focus.
            RemarkListView.Visibility = Visibility.Collapsed;
            OpenRemarkItemView.Visibility = Visibility.Visible;
            ActiveRemarkItem.IsActive = true;
            ActiveRemarkTextBox.Focus();
        }

        private void CloseRemarkItem(FrameworkElement selectedItem)
        {
            // Resets the views first, scrolls the closed remark back into view and shrinks it with
            // the close storyboard.
            SetRemarkControlElementsToDefaults();
            RemarkItemListScrollViewer.ScrollToBottom();
            RemarkListView.ScrollIntoView(ActiveRemarkItem);
            CloseRemarkItemStoryboard.Begin(selectedItem);
        }

        private void InitializeRemarkAnimation(FrameworkElement selectedItem)
        {
            var item = (RemarkItem)selectedItem.DataContext;

            // Each storyboard gets its height animation only while it is still empty, that is on
            // the first open. The target, From and To come from that first item and the ListView's
            // height at that moment, and they are reused for later opens and closes. Each
            // animation lasts 60 ms.
            if (OpenRemarkItemStoryboard.Children.Count == 0)
            {
                DoubleAnimation toDetailedHeight = new DoubleAnimation();

                toDetailedHeight.From = item.ItemHeightDefault;
                toDetailedHeight.To = RemarkListView.ActualHeight;
                toDetailedHeight.Duration = new Duration(TimeSpan.FromMilliseconds(60));

                Storyboard.SetTarget(toDetailedHeight, selectedItem);
                Storyboard.SetTargetProperty(toDetailedHeight, new PropertyPath(HeightProperty));
                OpenRemarkItemStoryboard.Children.Add(toDetailedHeight);
            }

            if (CloseRemarkItemStoryboard.Children.Count == 0)
            {
                DoubleAnimation toUnfocusedHeight = new DoubleAnimation();

                toUnfocusedHeight.To = item.ItemHeightDefault;
                toUnfocusedHeight.From = RemarkListView.ActualHeight;
                toUnfocusedHeight.Duration = new Duration(TimeSpan.FromMilliseconds(60));

                Storyboard.SetTarget(toUnfocusedHeight, selectedItem);
                Storyboard.SetTargetProperty(toUnfocusedHeight, new PropertyPath(HeightProperty));
                CloseRemarkItemStoryboard.Children.Add(toUnfocusedHeight);
            }
        }

        #endregion

        #region ValidationMethods
        /// <summary>Auflistung der für den Datensatz zuständigen GUI-Controls die validiert werden sollen.</summary>
        protected List<FrameworkElement> ControlsToValidate = new List<FrameworkElement>();

        /// <summary>Wird vor dem Speichern der Benutzer MasterData ausgeführt.
        /// für jedes validierbare Control, für das die Bindings eine Fehlermeldung aufweisen,
        /// wird der Fehlerstring im Tooltip des Controls angezeigt.</summary>
        /// <returns>Control mit dem ersten nicht vorgesehenen Eingabewert</returns>
        private FrameworkElement CheckControlsForValidationErrors()
        {
            FrameworkElement FirstInvalidCtrl = null;

            foreach (FrameworkElement control in ControlsToValidate)
            {
                BindingExpression be = null;

                // The type tests are exact, so a subclass of these controls gets no binding
                // update, although its current error state is still read below.
                if (control.GetType() == typeof(ExtTextBox))
                {
                    be = control.GetBindingExpression(ExtTextBox.TextProperty);
                }
                else if (control.GetType() == typeof(TextBox))
                {
                    be = control.GetBindingExpression(TextBox.TextProperty);
                }
                else if (control.GetType() == typeof(ComboBox))
                {
                    be = control.GetBindingExpression(Selector.SelectedIndexProperty);
                }

                if (be != null)
                {
                    // Pushes the control's current value through the binding now, so its
                    // validation rules run before the save decides.
                    be.UpdateSource();
                }

                // Every control is updated; only the first one with an error is kept to receive
                // the focus.
                if (Validation.GetHasError(control) && FirstInvalidCtrl == null)
                    FirstInvalidCtrl = control;
            }

            return FirstInvalidCtrl;
        }

        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            var control = (FrameworkElement)sender;
            bool hadError = Validation.GetHasError(control);

            // On the first error the control's original tooltip is kept in Tag. Each added error
            // rebuilds the tooltip from that original plus the newest message, so messages do not
            // pile up. Example: an original tooltip "Account number" with error "Required" shows
            // both on two lines.
            if (e.Action == ValidationErrorEventAction.Added)
            {
                // save current tooltip
                if (control.Tag == null)
                    control.Tag = (ToolTip)control.ToolTip;

                // add error to tooltip
                string tt = "";
                if (control.Tag != null)
                    tt = (string)((ToolTip)control.Tag).Content + Environment.NewLine;
                tt += e.Error.ErrorContent?.ToString();

                control.ToolTip = new ToolTip { Content = tt };

                // update save button
                string invalidSourcePropertyName = ((BindingExpression)e.Error.BindingInError).ResolvedSourcePropertyName;
                CurrentMasterData.NotifyInvalid(invalidSourcePropertyName);
            }
            else
            {
                // On removal the original tooltip and the record's valid state come back only when
                // the control has no errors left.
                if (!hadError)
                {
                    if (control.Tag != null && control.Tag.GetType() == typeof(ToolTip))
                        control.ToolTip = control.Tag as ToolTip;

                    string sValidSourcePropertyName = ((BindingExpression)e.Error.BindingInError).ResolvedSourcePropertyName;
                    CurrentMasterData.NotifyValid(sValidSourcePropertyName);
                }
            }
        }

        #endregion

        #region HashTag Member/Methods

        /// <summary>
        /// m_TagList is the page's copy of the record's tags, with the newest first.
        /// SuggestionsStartsWithHashTagPrefix records whether SuggestedTags currently holds the
        /// "#Tag" or the "Tag" form.
        /// </summary>
        private List<string> m_TagList = new List<string>();
        private bool SuggestionsStartsWithHashTagPrefix = true;
        private ObservableCollection<string> m_SuggestedTags = new ObservableCollection<string>();

        public ObservableCollection<string> TagList
        {
            // A new collection on each read, so raising TagList rebinds the tag display to the
            // current contents.
            get => new ObservableCollection<string>(m_TagList);
        }

        private void RemoveTagButton_Clicked(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag carries the tag text. After the record gets a copy of the
            // list, the collection's global tag list is refreshed and the suggestions are rebuilt
            // from it.
            if (sender != null && ((Button)sender).Tag != null)
            {
                m_TagList.Remove(((Button)sender).Tag.ToString());
                NotifyPropertyChanged("TagList");
                if (CurrentMasterData != null) CurrentMasterData.TagList = m_TagList.ToList();
                if (CurrentMasterDataCollection != null)
                {
                    CurrentMasterDataCollection.RefreshMasterDataTagList();
                    SuggestedTags = new ObservableCollection<string>(CurrentMasterDataCollection.MasterDataTagList.OrderBy(x => x, new TagSortComparer()).ToList());
                }
            }
        }

        private void AddTagButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Normalises the input: it is trimmed, every '#' is removed and one is put in front.
            // Example: " ##Foo " becomes "#Foo". The duplicate check is case-sensitive; a tag
            // already present is ignored and the input stays as typed.
            string newTag = "#" + NewTagAutoCompleteBox.Text.Trim().Replace("#", "");
            if (!m_TagList.Contains(newTag))
            {
                m_TagList.Insert(0, newTag);
                NotifyPropertyChanged("TagList");
                if (CurrentMasterData != null) CurrentMasterData.TagList = m_TagList.ToList();
                // The global tag list is extended only here, and the suggestions are rebuilt from
                // it when a new tag is added.
                if (CurrentMasterDataCollection != null && !CurrentMasterDataCollection.MasterDataTagList.Contains(newTag))
                {
                    CurrentMasterDataCollection.MasterDataTagList.Add(newTag);
                    SuggestedTags = new ObservableCollection<string>(CurrentMasterDataCollection.MasterDataTagList.OrderBy(x => x, new TagSortComparer()).ToList());
                }
                NewTagAutoCompleteBox.Text = "";
            }
        }

        private bool SearchTags(string filter, object value)
        {
            // Exact, case-insensitive match after the same normalisation as AddTagButton_Clicked.
            // Example: the filter "foo" matches "#Foo" but not "#Football".
            if (value is string)
            {
                var tagValue = value as string;
                string filterTag = "#" + filter.Trim().Replace("#", "");
                if (tagValue.ToLower().Equals(filterTag.ToLower()))
                    return true;
            }

            return false;
        }

        private void NewTagAutoCompleteBox_TextChanged(object sender, RoutedEventArgs e)
        {
            // Switches the suggestion list between the "#Tag" and "Tag" form when the typed text
            // gains or loses its leading '#'; the flag means the list is rebuilt only at that
            // switch, not on every keystroke. TrimStart removes all leading '#' characters.
            var bStartsWithHashTagPrefix = NewTagAutoCompleteBox.Text.ToLower().StartsWith("#");
            if (SuggestionsStartsWithHashTagPrefix)
            {
                if (!bStartsWithHashTagPrefix)
                {
                    // Vorschlagsliste hat Form "#Tag" aber Anwender sucht nach "Tag" --> Wechsel auf "Tag"-Form
                    List<string> sugList = new List<string>();
                    foreach (string t in CurrentMasterDataCollection.MasterDataTagList)
                        sugList.Add(t.TrimStart(new char[] { '#' }));
                    SuggestedTags = new ObservableCollection<string>(sugList.OrderBy(x => x, new TagSortComparer()).ToList());
                    SuggestionsStartsWithHashTagPrefix = false;
                }
            }
            else
            {
                if (bStartsWithHashTagPrefix)
                {
                    // Vorschlagsliste hat Form "Tag" aber Anwender sucht nach "#Tag" --> Wechsel auf "#Tag"-Form
                    List<string> sugList = new List<string>();
                    foreach (string t in CurrentMasterDataCollection.MasterDataTagList)
                        sugList.Add(t);
                    SuggestedTags = new ObservableCollection<string>(sugList.OrderBy(x => x, new TagSortComparer()).ToList());
                    SuggestionsStartsWithHashTagPrefix = true;
                }
            }
        }

        public ObservableCollection<string> SuggestedTags
        {
            get { return m_SuggestedTags; }
            set
            {
                m_SuggestedTags = value;
                NotifyPropertyChanged("SuggestedTags");
            }
        }
        #endregion

        /// <summary>
        /// The configuration combo box is editable only while a USB master is connected, the page
        /// is editing and the feature is enabled.
        /// </summary>
        public bool IsDeviceSetConfigComboboxEditable => IsUSBMasterConnected && IsEditing && IsDeviceSetConfigFeature_Enabled;

        #region  Device Set/Logger Config  Member/Methods
        #region - Methods to handle the USBMaster connection state switching

        private async Task MasterDataDetails_USBMasterConnectionStateChanged(FTDI_USBDeviceInfo usbDevice, USBMasterConnectionState oldState, USBMasterConnectionState newState)
        {
            // Logs the transition with the device's PnP id, or "?" without a device, then checks
            // the feature again and rebuilds the configuration list for the new connection state.
            string str = "?";
            if (usbDevice != null)
            {
                str = usbDevice.PnPDeviceId;
            }
            if (oldState == USBMasterConnectionState.Connected && newState == USBMasterConnectionState.Disconnected)
            {
                await Logger.LogInfoAsync($"USBMaster {str} abgezogen!");
            }
            else if (oldState == USBMasterConnectionState.Disconnected && newState == USBMasterConnectionState.Connected)
            {
                await Logger.LogInfoAsync($"USBMaster {str} angesteckt!");
            }
            else
            {
                await Logger.LogInfoAsync($"USBMaster {str}: alter Zustand: {oldState} neuer zustand {newState}");
            }

            await CheckDeviceSetConfigFeature();

            await InitDeviceSetConfigurations();
        }
        #endregion


        #region DeviceConfigurationHandling

        /// <summary>
        /// Entries shown in CurrentDevSetConfigComboBox; InitDeviceSetConfigurations replaces the
        /// whole list instead of changing its entries.
        /// </summary>
        private List<DeviceSetConfigContainer> m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();

        public List<DeviceSetConfigContainer> DeviceSetConfigurationList
        {
            get => m_lstDeviceSetConfigList;
        }

        public bool IsLastUsedDevSetConfig => LastUsedDevSetConfig != null;

        private int m_nCurrentDeviceSetConfigListIndex = -1;
        public int CurrentDeviceSetConfigListIndex
        {
            get => m_nCurrentDeviceSetConfigListIndex;
            // Accepts values from 0 up to and including the list's count; other values are ignored
            // without a notification. For an index inside the list, LastUsedDevSetConfig follows
            // the selected entry when their string dictionaries compare unequal, which also writes
            // it into the record. Example: with three entries, 2 selects the third and 5 is
            // ignored.
            set
            {
                if (value >= 0 && value <= m_lstDeviceSetConfigList.Count)
                {
                    if (m_nCurrentDeviceSetConfigListIndex != value)
                        m_nCurrentDeviceSetConfigListIndex = value;

                    if (null != LastUsedDevSetConfig && null != m_lstDeviceSetConfigList && m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count)
                        if (LastUsedDevSetConfig.GetAsStringDictionary() != m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex].GetAsStringDictionary())
                            LastUsedDevSetConfig = m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex];

                    NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                    NotifyPropertyChanged("LastUsedDevSetConfig");
                }
            }
        }

        private DeviceSetConfigContainer m_LastUsedDevSetConfig;
        public DeviceSetConfigContainer LastUsedDevSetConfig
        {
            get => m_LastUsedDevSetConfig;
            // On a change, a non-null configuration is written into the record as a string
            // dictionary and its Id becomes LastUsedDevSetConfigId. The notification is raised
            // even when nothing changed.
            set
            {
                // Prueft, ob noetig, LastUsedDevSetConfig neu gesetzt werden muss
                if (m_LastUsedDevSetConfig != value)
                {
                    m_LastUsedDevSetConfig = value;
                    if (null != CurrentMasterData && null != m_LastUsedDevSetConfig)
                    {
                        CurrentMasterData.LastUsedDeviceSetConfiguration = m_LastUsedDevSetConfig.GetAsStringDictionary();
                        LastUsedDevSetConfigId = m_LastUsedDevSetConfig.Id.ToString();
                    }
                }
                NotifyPropertyChanged("LastUsedDevSetConfig");
            }
        }

        private void CurrentDevSetConfigComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCurrentSelectedDeviceSetConfig();
        }

        /// <summary>
        /// String form of the last-used configuration's Id; InitDeviceSetConfigurations parses it
        /// as a byte to find the entry to select.
        /// </summary>
        private string m_LastUsedDevSetConfigId = "0";
        public string LastUsedDevSetConfigId
        {
            get => m_LastUsedDevSetConfigId;
            set
            {
                if (m_LastUsedDevSetConfigId != value)
                    m_LastUsedDevSetConfigId = value;
                NotifyPropertyChanged("LastUsedDevSetConfigId");
            }
        }

        public bool LoadLastUsedDeviceSetConfiguration()
        {
            // LastUsedDevSetConfig aus dem Datensatz laden
            try
            {
                // Returns true only when the record holds a stored configuration that parses into
                // an initialized container. Without a stored configuration a default container is
                // set and false is returned; a stored string that does not initialize leaves
                // LastUsedDevSetConfig as it was.
                if (null != CurrentMasterData && null != CurrentMasterData.LastUsedDeviceSetConfiguration && "" != CurrentMasterData.LastUsedDeviceSetConfiguration)
                {
                    DeviceSetConfigContainer dscLastUsedDevSetConfig = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
                    if (null != dscLastUsedDevSetConfig && dscLastUsedDevSetConfig.IsInitialized)
                    {
                        LastUsedDevSetConfig = new DeviceSetConfigContainer(dscLastUsedDevSetConfig);
                        return true;
                    }
                }
                else
                {
                    LastUsedDevSetConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("LoadLastUsedDeviceSetConfiguration() failed!", exc);
            }

            return false;
        }

        public async Task<bool> InitDeviceSetConfigurations()
        {
            // Device Set Configuraiton Handling
            bool bRes = false;
            try
            {
                // Also resets LastUsedDevSetConfig from the record, and with it
                // LastUsedDevSetConfigId, before the list is built.
                bool loadedLastUsedDevSetConfig = LoadLastUsedDeviceSetConfiguration();
                List<DeviceSetConfigContainer> tmpListDeviceSetConfigList = new List<DeviceSetConfigContainer>();

                if (IsUSBMasterConnected == false)
                {
                    // Without a connected master only stored data is available. A loaded
                    // configuration with Id 0 becomes the single entry; otherwise a default entry
                    // comes first, followed by the loaded configuration when one was loaded with
                    // another Id.
                    if (loadedLastUsedDevSetConfig == true && LastUsedDevSetConfig.Id == 0)
                    {
                        tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(LastUsedDevSetConfig));
                    }
                    else
                    {
                        tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text });
                        if (loadedLastUsedDevSetConfig == true && LastUsedDevSetConfig.Id != 0)
                        {
                            tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(LastUsedDevSetConfig));
                        }
                    }
                }
                else
                {
                    // With the master connected, the list comes from the device. A missing device
                    // id or id list ends early, and the finally block still runs.
                    if (!await AddDeviceSetConfigsOfUSBMaster(CurrentConnectionManager, tmpListDeviceSetConfigList))
                    {
                        return false;
                    }
                }

                // The list is replaced only when it differs, so an unchanged device state keeps
                // the current selection. An empty current list always counts as different.
                bool rebuildTmpDevSetConfigs = true;

                // compare entrys and skip further process if they are identical
                if (m_lstDeviceSetConfigList != null && m_lstDeviceSetConfigList.Count > 0 && m_lstDeviceSetConfigList.Count == tmpListDeviceSetConfigList.Count)
                {
                    rebuildTmpDevSetConfigs = false;
                    for (int i = 0; i < m_lstDeviceSetConfigList.Count; i++)
                    {
                        DeviceSetConfigContainer item1 = m_lstDeviceSetConfigList[i];
                        DeviceSetConfigContainer item2 = tmpListDeviceSetConfigList[i];

                        if (item1.GetAsStringDictionary() != item2.GetAsStringDictionary())
                        {
                            rebuildTmpDevSetConfigs = true;
                            break;
                        }
                    }
                }

                // This early return still runs the finally block, which refreshes the bindings and
                // re-selects the combo box item.
                if (!rebuildTmpDevSetConfigs)
                {
                    return true;
                }

                m_lstDeviceSetConfigList = tmpListDeviceSetConfigList.ToList();
                if (m_lstDeviceSetConfigList.Count >= 0)
                {
                    if (null != LastUsedDevSetConfig && "" != LastUsedDevSetConfigId)
                    {
                        int count = -1;
                        byte byActiveDevSetCfgId = 0;
                        // Example: entries with Ids 0, 3 and 5 and LastUsedDevSetConfigId "5"
                        // select index 2. A value that does not parse as a byte, or an Id not in
                        // the list, selects index 0.
                        if (byte.TryParse(LastUsedDevSetConfigId, out byActiveDevSetCfgId))
                        {
                            count = m_lstDeviceSetConfigList.IndexOf(m_lstDeviceSetConfigList.Where(it => it.Id == byActiveDevSetCfgId).FirstOrDefault());
                        }
                        if (count >= 0 && count < m_lstDeviceSetConfigList.Count)
                        {
                            // Setting the index may copy the selected entry into
                            // LastUsedDevSetConfig and from there into the record.
                            CurrentDeviceSetConfigListIndex = count;
                        }
                        else
                        {
                            CurrentDeviceSetConfigListIndex = 0;
                        }
                    }
                    else
                    {
                        CurrentDeviceSetConfigListIndex = 0;
                    }
                    bRes = true;
                }
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("InitDeviceSetConfigurations() failed!", exc);
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions.
                UpdateCurrentSelectedDeviceSetConfig();

                // The combo box selection is set directly from its Items at the current index, and
                // only when that index lies inside the list.
                if (m_nCurrentDeviceSetConfigListIndex >= 0 && m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count)
                {
                    NotifyPropertyChanged("DeviceSetConfigurationList");
                    NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                    CurrentDevSetConfigComboBox.SelectedItem = CurrentDevSetConfigComboBox.Items[CurrentDeviceSetConfigListIndex];
                }
            }
            return bRes;
        }

        /// <summary>
        /// Raises the change for every device-configuration property the bindings read, because
        /// their getters compute from state set elsewhere.
        /// </summary>
        private void UpdateCurrentSelectedDeviceSetConfig()
        {
            // we need to inform bindings to be updated if something has been changed !
            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
            NotifyPropertyChanged("IsDeviceSetConfigComboboxEditable");
            NotifyPropertyChanged("IsUSBMasterConnected");
            NotifyPropertyChanged("IsDevSetConfigSelected");

            NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
            NotifyPropertyChanged("IsLastUsedDevSetConfig");
            NotifyPropertyChanged("LastUsedDevSetConfig");
            NotifyPropertyChanged("USBMasterConnected");
            NotifyPropertyChanged("LastUsedDeviceSetConfigLabel");
            NotifyPropertyChanged("LastUsedDeviceSetConfigTooltip");
        }

        public string LastUsedDeviceSetConfigLabel
        {
            // Text and tooltip depend only on whether the USB master is connected.
            get => IsUSBMasterConnected ? GetPageStringResource("LastUsedDeviceSetConfigLabel_Text_Enabled") :
                                                                GetPageStringResource("LastUsedDeviceSetConfigLabel_Text_Disabled");
        }
        public string LastUsedDeviceSetConfigTooltip
        {
            get => IsUSBMasterConnected ? GetPageStringResource("LastUsedDeviceSetConfigTooltip_Text_Enabled") :
                                                                GetPageStringResource("LastUsedDeviceSetConfigTooltip_Text_Disabled");
        }
        #endregion

        #region CurrentDevSetConfigComboBox

        /// <summary>
        /// Both methods have empty bodies, and the four focus handlers below call them, so focus
        /// changes on the combo box have no further effect.
        /// </summary>
        private void StartCurrentDevSetConfigChange()
        {
        }

        private void StopCurrentDevSetConfigChange()
        {
        }

        private void CurrentDevSetConfigComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            StartCurrentDevSetConfigChange();
        }

        private void CurrentDevSetConfigComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            StopCurrentDevSetConfigChange();
        }

        private void CurrentDevSetConfigComboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            StartCurrentDevSetConfigChange();
        }

        private void CurrentDevSetConfigComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            StopCurrentDevSetConfigChange();
        }
        #endregion

        #endregion
    }
}

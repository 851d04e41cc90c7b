/*
 * Runs a WPF page that lists patient master data records, or their tags, and narrows the list by a
 * letter button, by typed search text or by a pick from an auto-suggest popup. Selected entries
 * can then be exported, deleted or tagged in bulk. For the current search mode the page builds one
 * sorted source collection. Copies of it feed the result cards and the suggestion popup, and a
 * property-change notification follows each time one of those fields is replaced. The search mode,
 * the letter button and the search text are stored in application settings, and InitSearch
 * restores them on load and after each bulk change. Export, delete and add-tag share one busy
 * flag, so only one of them runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Helpers;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;


namespace VisuPress
{
    public partial class MasterDataOverview : VisuPressPageBase, IVisuPressPage, ITranslation
    {
        /// <summary>
        /// Source list for the current mode, rebuilt by InitSearchResultItems. It holds either one
        /// wrapper per record (data set, tag null) or one wrapper per tag (data null, tag set). It
        /// never holds both kinds, because it is cleared before it is refilled.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> m_MasterDataSearchItems;
        private SearchMode m_CurrentSearchMode = SearchMode.SearchMasterDataItems;
        /// <summary>
        /// Collection shown by the result cards. The filter methods replace this field with a new
        /// instance, so each replacement must be followed by
        /// NotifyPropertyChanged("FilteredDataItems"), or the view keeps showing the old
        /// collection.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> m_FilteredDataItems;
        /// <summary>
        /// Entries for the auto-suggest popup. In master-data mode, a search text starting with '#'
        /// fills it with tag wrappers instead of records.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> m_SuggestedDataItems;

        /// <summary>
        /// Resolved from the card list's template in Page_Loaded. It stays null until then, and
        /// ResizeContent checks for null before reading its scroll bar state.
        /// </summary>
        private ScrollViewer RightContentScrollViewer = null;

        /// <summary>
        /// Letter button currently drawn as selected. LetterButtonClicked restyles it to the plain
        /// look before switching, and SelectedButton_MouseLeave compares the sender with it to pick
        /// which look to restore.
        /// </summary>
        private Button m_SelectedButton;

        /// <summary>
        /// The alphabet filter and the search-string filter exclude each other: each filter method
        /// clears the other field when it applies its own.
        /// </summary>
        private string CurrentAlphabetFilter = "";
        private string CurrentSearchStringFilter = "";

        /// <summary>
        /// DataContext is set before InitializeComponent so that XAML bindings resolve against this
        /// page from the start. The action bar animation is built after InitializeComponent because
        /// it reads the Name of elements that exist only once the XAML is loaded.
        /// </summary>
        public MasterDataOverview()
        {
            // clean up things from the previous session
            CurrentMasterDataCollection.DeselectAllData();

            // set the data context of the overview page to this page
            this.DataContext = this;

            InitializeComponent();

            InitializeActionBarAnimation();

            m_MasterDataSearchItems = new ObservableCollection<SearchResults<HumanPatientData, string>>();

            m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>();

            m_SuggestedDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>();
        }
        public string TranslationResourceName
        {
            get
            {
                return "MasterDataOverviewPage";
            }
        }

        public override VisuPressPlugins.VisuPressPageType VisuPressPageType
        {
            get;
            protected set;
        } = VisuPressPlugins.VisuPressPageType.MasterDataOverview;

        /// <summary>
        /// Returns a fresh copy on every read, so callers can enumerate or keep it while the source
        /// is cleared and refilled. The wrapper objects are reference types and are shared between
        /// copies, so an IsSelected flag set through one collection is seen through all of them.
        /// </summary>
        public ObservableCollection<SearchResults<HumanPatientData, string>> MasterDataItems
        {
            get { return new ObservableCollection<SearchResults<HumanPatientData, string>>(m_MasterDataSearchItems); }
        }

        public SearchMode CurrentSearchMode
        {
            get => m_CurrentSearchMode;
            set
            {
                // This is done to notify the search results label about the changed search mode
                // in case a new mode is chosen which results in an empty search list. If the label
                // is not notified, it displays always the previous search results message
                m_CurrentSearchMode = value;
                // Apart from the mode label, the five tooltip properties below read
                // CurrentSearchMode, so each of them is re-raised here.
                NotifyPropertyChanged("CurrentSearchMode");
                NotifyPropertyChanged("SelectAllButtonToolTip");
                NotifyPropertyChanged("DeselectAllButtonToolTip");
                NotifyPropertyChanged("ExportButtonToolTip");
                NotifyPropertyChanged("DeleteButtonToolTip");
                NotifyPropertyChanged("AddTagButtonToolTip");
            }
        }

        /// <summary>
        /// Switching mode clears the search-string filter, stores the mode as an int setting, saves
        /// the settings and rebuilds everything through InitSearch. A sender that is not a Button
        /// is ignored. A Button that is neither of the two mode buttons keeps the current mode but
        /// still re-saves it and re-runs the search.
        /// </summary>
        private void SearchModeButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(Button))
            {
                Button clickedButton = (Button)sender;

                if (clickedButton == SearchModeMasterDataButton)
                {
                    CurrentSearchMode = SearchMode.SearchMasterDataItems;
                    CurrentSearchStringFilter = "";
                }
                else if (clickedButton == SearchModeTagButton)
                {
                    CurrentSearchMode = SearchMode.SearchTagItems;
                    CurrentSearchStringFilter = "";
                }

                SetSearchModeButtons(CurrentSearchMode);
                Properties.Settings.Default.SearchModeDefault = (int)CurrentSearchMode;
                Properties.Settings.Default.Save();

                InitSearch();
            }
        }

        /// <summary>
        /// Disables the button of the active mode, so it cannot be clicked again, and enables the
        /// other one. A mode that matches neither button leaves both buttons unchanged.
        /// </summary>
        private void SetSearchModeButtons(SearchMode searchMode)
        {
            Button selectedButton = null;
            if (searchMode == SearchMode.SearchMasterDataItems)
            {
                selectedButton = SearchModeMasterDataButton;
            }
            else if (searchMode == SearchMode.SearchTagItems)
            {
                selectedButton = SearchModeTagButton;
            }

            if (selectedButton != null)
            {
                selectedButton.IsEnabled = false;

                if (selectedButton == SearchModeMasterDataButton)
                {
                    SearchModeTagButton.IsEnabled = true;
                }
                else if (selectedButton == SearchModeTagButton)
                {
                    SearchModeMasterDataButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the source list for the current mode and then reapplies the stored filter.
        /// InitSearchResultItems must run first, because every branch below reads MasterDataItems.
        /// </summary>
        public void InitSearch()
        {
            InitSearchResultItems();

            // The filteredResultItemsView is empty at the beginning before the view is filtered 
            // by the search. A filteredResultItemsView entry is a copy of one data objects in the search collection
            // -> m_MasterDataSearchItems 
            m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(this.MasterDataItems);

            // Starts from All, so that LetterButtonClicked always has a previous button to restyle
            // even if no letter is restored.
            m_SelectedButton = All;

            // The two settings together pick the branch. A stored letter with no stored text
            // reapplies that letter. Stored text with no letter runs the text search. If both are
            // empty, or both are set, the page falls back to All.
            if (Properties.Settings.Default.SearchFilterButtonDefault != "" && Properties.Settings.Default.SearchBoxTextDefault == "")
            {
                // The setting holds the button's Name, as stored by LetterButtonClicked, while the
                // filter uses the button's Content. An unknown name yields the All button.
                Button setLetterButton = SetLetterButton(Properties.Settings.Default.SearchFilterButtonDefault);
                FilterSearchResultsByAlphabet(setLetterButton.Content.ToString());
            }
            else if (Properties.Settings.Default.SearchFilterButtonDefault == "" && Properties.Settings.Default.SearchBoxTextDefault != "")
            {
                ResetLetterButtons();                
                SearchBoxText.Text = Properties.Settings.Default.SearchBoxTextDefault;
                // Assigning Text raises TextChanged, which may open the suggestion popup. The
                // popup is closed here because the full search runs straight after.
                AutoSuggestPopUp.IsOpen = false;
                StartNewSearch();
            }
            else
            {
                Button setLetterButton = SetLetterButton("All");
                FilterSearchResultsByAlphabet(setLetterButton.Content.ToString());
            }

            NotifyPropertyChanged("MasterDataItems");
            NotifyPropertyChanged("FilteredDataItems");
        }
        /// <summary>
        /// In master-data mode, records are sorted by family name plus a space plus given name. For
        /// example, "Meier Anna" comes before "Meier Bernd", which comes before "Meyer Anna". In
        /// tag mode, each entry of MasterDataTagList is wrapped in list order. The selected-state
        /// brush is looked up from resources for every item.
        /// </summary>
        public void InitSearchResultItems()
        {
            if(CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                var orderedItems = from item in this.CurrentMasterDataCollection.Collection orderby item.FamilyName + " " + item.GivenName select item;
                m_MasterDataSearchItems.Clear();
                foreach (var item in orderedItems)
                {
                    m_MasterDataSearchItems.Add(new SearchResults<HumanPatientData, string>(item, null) { DefaultSelectedColorBrush = (SolidColorBrush)this.FindResource("ElementIsSelectedBrush") });
                }
            }
            else if (CurrentSearchMode == SearchMode.SearchTagItems)
            {
                List<string> tagMasterDataList = this.CurrentMasterDataCollection.MasterDataTagList;
                m_MasterDataSearchItems.Clear();
                foreach (var item in tagMasterDataList)
                {
                    m_MasterDataSearchItems.Add(new SearchResults<HumanPatientData, string>(null, item) { DefaultSelectedColorBrush = (SolidColorBrush)this.FindResource("ElementIsSelectedBrush"), }); 
                }
            }
        }
        public ObservableCollection<SearchResults<HumanPatientData, string>> FilteredDataItems
        {
            get { return m_FilteredDataItems; }
        }
        public ObservableCollection<SearchResults<HumanPatientData, string>> SuggestedDataItems
        {
            get { return m_SuggestedDataItems; }
        }

        /// <summary>
        /// Selection mode is forced on and then toggled by the click handler, so the page always
        /// starts with selection mode off and the action bar closed. The huge SpeedRatio makes that
        /// first close finish at once. InitializeActionBarAnimation then replaces both storyboards,
        /// so later toggles run at normal speed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CloseActionBar.SpeedRatio = double.MaxValue;
            IsSelectionModeActive = true;
            SelectionModeButton_Click(null, new RoutedEventArgs());
            InitializeActionBarAnimation();

            // Clear filters before init
            CurrentSearchStringFilter = "";
            CurrentAlphabetFilter = "";

            this.CurrentMasterDataCollection.DeselectAllData();
            this.CurrentSearchMode = (SearchMode)(Properties.Settings.Default.SearchModeDefault);
            SetSearchModeButtons(CurrentSearchMode);
            InitSearch();

            // ResizeContent uses this scroll viewer to detect a visible vertical scroll bar on the
            // right, so it is resolved before the first resize.
            RightContentScrollViewer = FindScrollViewer(SearchResultCardListView);
            ResizeContent();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // clean up things from the overview session
            CurrentMasterDataCollection.DeselectAllData();
        }

        /// <summary>
        /// Walks the ListView template: its first visual child is cast to Border, and that Border's
        /// first child is cast to ScrollViewer. A template shaped differently makes a cast throw.
        /// VisualTreeHelper.GetChild also throws when the element has no visual children yet.
        /// </summary>
        private ScrollViewer FindScrollViewer( ListView listView)
        {
            if (listView == null)
                return null;

            var border = (Border)VisualTreeHelper.GetChild(listView, 0);

            if (border == null)
                return null;

            var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);

            return scrollViewer;
        }

        /// <summary>
        /// Hover look for letter buttons. It is applied to any button, whether or not that button
        /// is the selected one.
        /// </summary>
        private void SelectedButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Button)sender).Background = new SolidColorBrush(Colors.LightGray);
            ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
            ((Button)sender).BorderBrush = new SolidColorBrush(Colors.DimGray);
            ((Button)sender).BorderThickness = new Thickness(2);
        }

        /// <summary>
        /// When the pointer leaves, the selected letter button gets its highlighted look back with
        /// a black border, and any other button returns to transparent with no border.
        /// </summary>
        private void SelectedButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if(!sender.Equals(m_SelectedButton))
            {
                ((Button)sender).Background = new SolidColorBrush(Colors.Transparent);
                ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
                ((Button)sender).BorderBrush = new SolidColorBrush(Colors.DimGray);
                ((Button)sender).BorderThickness = new Thickness(0);
            }
            else
            {
                ((Button)sender).Background = (FindResource("Application_SekundaerDunkel") as SolidColorBrush);
                ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
                ((Button)sender).BorderBrush = new SolidColorBrush(Colors.Black);
                ((Button)sender).BorderThickness = new Thickness(2);
            }
        }

        #region Letter Buttons

        /// <summary>
        /// The previous selection is restyled as plain before the clicked button is styled as
        /// selected. So clicking the already selected button simply restyles it plain and then
        /// selected again, and only one button ever looks selected.
        /// </summary>
        private void LetterButtonClicked(object sender, RoutedEventArgs e)
        {
            m_SelectedButton.Background = new SolidColorBrush(Colors.Transparent);
            m_SelectedButton.Foreground = new SolidColorBrush(Colors.Black);
            m_SelectedButton.BorderBrush = new SolidColorBrush(Colors.Gray);
            m_SelectedButton.BorderThickness = new Thickness(0);

            ((Button)sender).Background = (FindResource("Application_SekundaerDunkel") as SolidColorBrush);
            ((Button)sender).Foreground = (FindResource("Application_Weiss") as SolidColorBrush);
            ((Button)sender).BorderBrush = new SolidColorBrush(Colors.Black);
            ((Button)sender).BorderThickness = new Thickness(2);

            m_SelectedButton = ((Button)sender);

            // The filter text is the button's Content. FilterSearchResultsByAlphabet treats
            // anything that is not a single character as "show all".
            string filter = ((Button)sender).Content.ToString();

            FilterSearchResultsByAlphabet(filter);

            // Clearing the text raises TextChanged, which hides the popup and empties the
            // suggestions.
            SearchBoxText.Text = ""; // reset the search string filter 
            // Settings are saved only when the letter actually changes. The stored search text is
            // cleared so that InitSearch later restores the letter rather than a text search.
            if (Properties.Settings.Default.SearchFilterButtonDefault != m_SelectedButton.Name)
            {
                Properties.Settings.Default.SearchBoxTextDefault = "";
                Properties.Settings.Default.SearchFilterButtonDefault = m_SelectedButton.Name;
                Properties.Settings.Default.Save();
            }
        }
        /// <summary>
        /// Any filter that is not exactly one character long, such as the All button's content,
        /// becomes "*" and shows everything. A letter in master-data mode keeps records whose
        /// family name starts with it, ignoring case: "m" keeps both "Müller" and "meier". All data
        /// is deselected first because the visible set changes.
        /// </summary>
        private void FilterSearchResultsByAlphabet(string filter)
        {
            CurrentSearchStringFilter = "";
            this.CurrentMasterDataCollection.DeselectAllData();

            if (filter.Length != 1)
            {
                filter = "*";
            }
            m_FilteredDataItems.Clear();

            if (filter == "*")
            {
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllMasterData");
                }
                else if(this.CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllTags");
                }

                m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(this.MasterDataItems);
            }
            else if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataStartingWith"), filter);
                foreach (SearchResults<HumanPatientData, string> item in this.MasterDataItems)
                {
                    if (item.MasterData.FamilyName.ToLower().StartsWith(filter.ToLower()))
                    {
                        m_FilteredDataItems.Add(item);
                    }
                }
            }
            else if(this.CurrentSearchMode == SearchMode.SearchTagItems)
            {
                SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllTagsStartingWith"), filter);
                // Tags are compared including a leading '#'. The letter "B" becomes "#B", which is
                // compared lowercased as "#b", so a tag "#Blue" matches.
                string searchItem = '#' + filter.Trim().TrimStart('#');
                foreach (SearchResults<HumanPatientData, string> item in this.MasterDataItems)
                {
                    if (item.MasterDataTag.ToLower().StartsWith(searchItem.ToLower()))
                    {
                        m_FilteredDataItems.Add(item);
                    }
                }
            }

            // Stored after the conversion to "*", so the All button is recorded as "*".
            CurrentAlphabetFilter = filter;
            NotifyPropertyChanged("FilteredDataItems");
        }
        /// <summary>
        /// An empty text restores the full list. Any other text uses the full-search matching,
        /// which for text starting with '#' also matches records by tag.
        /// </summary>
        private void FilterSearchResultsBySearchStringFilter(string filter)
        {
            CurrentAlphabetFilter = "";
            
            if (filter.Length == 0)
            {
                m_FilteredDataItems.Clear();
                m_FilteredDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(this.MasterDataItems);
            }
            else
            {
                m_FilteredDataItems.Clear();
                m_FilteredDataItems = FilterAndGetSearchItemsBySearchStringFilter(filter);
            }

            CurrentSearchStringFilter = filter;
            NotifyPropertyChanged("FilteredDataItems");
        }
        /// <summary>
        /// Feeds the popup using the suggestion rules. For text starting with '#' in master-data
        /// mode, those rules list tags instead of records.
        /// </summary>
        private void SuggestSearchItemsBySearchStringFilter(string filter)
        {
            CurrentAlphabetFilter = "";

            if (filter.Length == 0)
            {
                m_SuggestedDataItems.Clear();
                m_SuggestedDataItems = new ObservableCollection<SearchResults<HumanPatientData, string>>(this.MasterDataItems);
            }
            else
            {
                m_SuggestedDataItems.Clear();
                m_SuggestedDataItems = FilterAndGetSearchItemsBySearchStringFilter(filter, true);
            }
            NotifyPropertyChanged("SuggestedDataItems");
        }
        /// <summary>
        /// Record matching checks AccountNumber, FamilyName, GivenName and DateOfBirthShortString,
        /// case-sensitively. The names are also compared lowercased against the text exactly as
        /// typed, so lowercase input matches names of any case ("mü" finds "Müller"), while "MÜ"
        /// finds only names that contain "MÜ" verbatim.
        /// </summary>
        private ObservableCollection<SearchResults<HumanPatientData, string>> FilterAndGetSearchItemsBySearchStringFilter(string filter, bool forSuggestion = false)
        {
            ObservableCollection<SearchResults<HumanPatientData, string>> filteredItems = new ObservableCollection<SearchResults<HumanPatientData, string>>();

            // In master-data mode, a suggestion text starting with '#' lists the collection's tags
            // whose text contains the remainder, ignoring case. For example, "#blu" searches for
            // "blu" and offers "#Blue" as a tag entry, which the popup handlers then treat as a
            // tag pick.
            if (forSuggestion && this.CurrentSearchMode == SearchMode.SearchMasterDataItems && filter.StartsWith("#"))
            {
                // special case to display only there matcthing tags
                if (filter.StartsWith("#"))
                {
                    string searchItem = filter.TrimStart('#');
                    foreach (string tag in this.CurrentMasterDataCollection.MasterDataTagList)
                    {
                        if (tag.ToLower().Contains(searchItem.ToLower()))
                        {
                            filteredItems.Add(new SearchResults<HumanPatientData, string>(null, tag) { DefaultSelectedColorBrush = (SolidColorBrush)this.FindResource("ElementIsSelectedBrush"), }); 
                        }
                    }
                }
            }
            else if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                foreach (SearchResults<HumanPatientData, string> item in this.MasterDataItems)
                {
                    if(forSuggestion)
                    {
                        if (item.MasterData.AccountNumber.Contains(filter)
                            || item.MasterData.FamilyName.Contains(filter)
                            || item.MasterData.GivenName.Contains(filter)
                            || item.MasterData.FamilyName.ToLower().Contains(filter)
                            || item.MasterData.GivenName.ToLower().Contains(filter)
                            || item.MasterData.DateOfBirthShortString.Contains(filter)
                            )
                        {
                            filteredItems.Add(item);
                        }
                    }
                    else
                    {
                        // The full search adds one more rule for text beginning with '#': a record
                        // also matches when its TagList contains the text under
                        // TagSearchEqualityComparer(true).
                        if (item.MasterData.AccountNumber.Contains(filter)
                           || item.MasterData.FamilyName.Contains(filter)
                           || item.MasterData.GivenName.Contains(filter)
                           || item.MasterData.FamilyName.ToLower().Contains(filter)
                           || item.MasterData.GivenName.ToLower().Contains(filter)
                           || item.MasterData.DateOfBirthShortString.Contains(filter)
                           || ( filter.StartsWith("#") && item.MasterData.TagList.Contains(filter, new Helpers.TagSearchEqualityComparer(true))) 
                           )
                        {
                            filteredItems.Add(item);
                        }
                    }
                }
            }
            else if (this.CurrentSearchMode == SearchMode.SearchTagItems)
            {
                // Tag mode uses a case-insensitive contains on the tag text. Only the suggestion
                // path strips leading '#' characters; the full search keeps them, so "#bl" must
                // appear, hash included, inside the tag.
                string searchItem = filter;
                if(forSuggestion && filter.StartsWith("#"))
                {
                    searchItem = filter.TrimStart('#');
                }
                foreach (SearchResults<HumanPatientData, string> item in this.MasterDataItems)
                {
                    if (item.MasterDataTag.ToLower().Contains(searchItem.ToLower()))
                    {
                        filteredItems.Add(item);
                    }
                }
            }

            return filteredItems;
        }
        
        /// <summary>
        /// Styles the Button child whose Name equals buttonName as selected, focuses it and records
        /// it in m_SelectedButton. Every other Button child is styled plain, and children that are
        /// not Buttons are skipped. When no name matches, All is returned and m_SelectedButton is
        /// left unchanged.
        /// </summary>
        private Button SetLetterButton(string buttonName)
        {
            Button selectedButton = All;

            foreach (var item in LetterGrid.Children)
            {
                if (item.GetType() == typeof(Button))
                {
                    Button button = (Button)item;

                    if(button.Name == buttonName)
                    {
                        m_SelectedButton = button;

                        button.Background = (FindResource("Application_SekundaerDunkel") as SolidColorBrush);
                        button.Foreground = (FindResource("Application_Weiss") as SolidColorBrush);
                        button.BorderBrush = new SolidColorBrush(Colors.Black);
                        button.BorderThickness = new Thickness(2);
                        button.Focus();
                        selectedButton = button;
                    }
                    else
                    {
                        button.Background = new SolidColorBrush(Colors.Transparent);
                        button.Foreground = new SolidColorBrush(Colors.Black);
                        button.BorderBrush = new SolidColorBrush(Colors.Gray);
                        button.BorderThickness = new Thickness(0);                        
                    }                   
                }
            }
            return selectedButton;
        }
        /// <summary>
        /// Styles every letter button plain without changing m_SelectedButton. It is used when a
        /// text or tag search replaces the letter filter. Unlike SetLetterButton, it casts every
        /// child to Button, so LetterGrid must contain only buttons.
        /// </summary>
        private void ResetLetterButtons()
        {
            foreach (var item in LetterGrid.Children)
            {
                Button button = (Button)item;

                button.Background = new SolidColorBrush(Colors.Transparent);
                button.Foreground = new SolidColorBrush(Colors.Black);
                button.BorderBrush = new SolidColorBrush(Colors.Gray);
                button.BorderThickness = new Thickness(0);
            }
        }
        #endregion


        #region Search Box
        /// <summary>
        /// Handles a mouse pick from the popup. A tag pick writes the tag into the search box and
        /// filters by it with isSelected true, so the choice is stored. A record pick writes the
        /// record's display string into the box and focuses the first card; the result list itself
        /// is not refiltered here.
        /// </summary>
        private void SuggestListView_SelectedByMouse(object sender, MouseButtonEventArgs e)
        {
            this.CurrentMasterDataCollection.DeselectAllData();
            SearchResults<HumanPatientData, string> item = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (item != null)
            {
                AutoSuggestPopUp.IsOpen = false;
                m_SuggestedDataItems.Clear();
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    if (item.IsMasterDataTag)
                    {
                        SearchBoxText.Text = item.MasterDataTag; // this triggers the SearchBoxText_TextChanged(...)
                        SuggestViewSelectionChanged(item, true);
                    }
                    else
                    {
                        if (SearchResultCardListView.Items.Count > 0)
                        {
                            SearchBoxText.Text = item.MasterData.MasterDataFullDisplayString; // this triggers the SearchBoxText_TextChanged(...)
                            ((ListViewItem)SearchResultCardListView.ItemContainerGenerator.ContainerFromIndex(0)).Focus();
                        }
                    }
                }
                else if (this.CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    SearchBoxText.Text = item.MasterDataTag;
                    SuggestViewSelectionChanged(item, true);
                }
            }
        }
        /// <summary>
        /// Return commits the focused suggestion like a mouse pick but leaves the search box text
        /// as it is. Up and Down preview the entry that received the key by filtering the results
        /// without storing anything.
        /// </summary>
        private void ListViewItem_KeyDown(object sender, KeyEventArgs e)
        {
            this.CurrentMasterDataCollection.DeselectAllData();
            SearchResults<HumanPatientData, string> item = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (item != null)
            {
                if (e.Key == Key.Return)
                {
                    AutoSuggestPopUp.IsOpen = false;
                    m_SuggestedDataItems.Clear();
                    if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                    {
                        if (item.IsMasterDataTag)
                        {
                            SuggestViewSelectionChanged(item, true);
                        }
                        else
                        {
                            if (SearchResultCardListView.Items.Count > 0)
                            {
                                ((ListViewItem)SearchResultCardListView.ItemContainerGenerator.ContainerFromIndex(0)).Focus();
                            }
                        }
                    }
                    else if (this.CurrentSearchMode == SearchMode.SearchTagItems)
                    {
                        SuggestViewSelectionChanged(item, true);
                    }
                }
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    SuggestViewSelectionChanged(item, false);
                }                
            }            
        }
        /// <summary>
        /// In master-data mode, a tag entry shows every record carrying that tag, and a record
        /// entry shows only itself. In tag mode, the tag list is filtered by the tag text. If
        /// isSelected is also true, the tag is stored as search text, the page switches to
        /// master-data mode, and InitSearch then takes its stored-text branch to show the tag's
        /// records.
        /// </summary>
        private void SuggestViewSelectionChanged(SearchResults<HumanPatientData, string> selectedSearchResultItem, bool isSelected = false)
        {
            if (selectedSearchResultItem != null)
            {
                m_FilteredDataItems.Clear();

                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    if (selectedSearchResultItem.IsMasterDataTag)
                    {
                        SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTag"), selectedSearchResultItem.MasterDataTag);
                        m_FilteredDataItems = FilterAndGetSearchItemsBySearchStringFilter(selectedSearchResultItem.MasterDataTag);

                        // These settings change only in memory here; they are written out by the
                        // next Settings.Save call.
                        if (isSelected == true)
                        {
                            Properties.Settings.Default.SearchFilterButtonDefault = "";
                            Properties.Settings.Default.SearchBoxTextDefault = selectedSearchResultItem.MasterDataTag;
                        }
                    }
                    else
                    {
                        m_FilteredDataItems.Add(selectedSearchResultItem);
                        SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_MasterDataExact"), selectedSearchResultItem.MasterData.MasterDataFullDisplayString);
                    }
                }
                else if (this.CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTag"), selectedSearchResultItem.MasterDataTag);
                    m_FilteredDataItems = FilterAndGetSearchItemsBySearchStringFilter(selectedSearchResultItem.MasterDataTag);
                    if (isSelected == true)
                    {
                        Properties.Settings.Default.SearchFilterButtonDefault = "";
                        Properties.Settings.Default.SearchBoxTextDefault = selectedSearchResultItem.MasterDataTag;
                        CurrentSearchMode = SearchMode.SearchMasterDataItems;
                        SetSearchModeButtons(CurrentSearchMode);
                        Properties.Settings.Default.SearchModeDefault = (int)CurrentSearchMode;
                        Properties.Settings.Default.Save();

                        // InitSearch must run after the settings and mode change above, because it
                        // reads both of them to decide which search to run.
                        InitSearch();
                        AutoSuggestPopUp.IsOpen = false;
                    }
                }

                // The letter buttons are reset because the results no longer reflect a letter
                // filter.
                ResetLetterButtons();
                NotifyPropertyChanged("FilteredDataItems");
            }
        }
        #endregion

        #region Search Result Items
        /// <summary>
        /// Runs on the preview event, ahead of the ListView's own click handling. In selection
        /// mode, the card's IsSelected is toggled, and the action bar buttons are enabled when at
        /// least one item in FilteredDataItems is selected. Outside selection mode, the entry is
        /// opened.
        /// </summary>
        private void SearchResultCardListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SearchResults<HumanPatientData, string> dataItem = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (dataItem != null)
            {
                if (IsSelectionModeActive)
                {
                    if (dataItem.IsSelected)
                    {
                        dataItem.IsSelected = false;
                    }
                    else
                    {
                        dataItem.IsSelected = true;
                    }

                    bool actionBarButtonsEnabled = false;

                    foreach (var item in FilteredDataItems)
                    {
                        if (item.IsSelected)
                        {
                            actionBarButtonsEnabled = true;
                        }
                    }
                    ActionBarButtonsEnabled = actionBarButtonsEnabled;
                }
                else
                {
                    OnSearchResultItemClick(dataItem);
                }
            }
        }
        /// <summary>
        /// Return mirrors the mouse: it toggles selection in selection mode and opens the entry
        /// otherwise.
        /// </summary>
        private void SearchResultCardListView_KeyDown(object sender, KeyEventArgs e)
        {
            SearchResults<HumanPatientData, string> dataItem = ((ListViewItem)sender).Content as SearchResults<HumanPatientData, string>;
            if (dataItem != null)
            {
                if (e.Key == Key.Return)
                {
                    if (IsSelectionModeActive)
                    {
                        if (dataItem.IsSelected)
                        {
                            dataItem.IsSelected = false;
                        }
                        else
                        {
                            dataItem.IsSelected = true;
                        }
                    }
                    else
                    {
                        OnSearchResultItemClick(dataItem);
                    }
                }
            }
        }
        /// <summary>
        /// A record opens the details page. A tag switches to master-data mode, stores the tag as
        /// search text and lets InitSearch run that text search, which lists all records carrying
        /// the tag. The search inside InitSearch sets the results label again.
        /// </summary>
        private void OnSearchResultItemClick(SearchResults<HumanPatientData, string> searchResultItem)
        {
            if (searchResultItem == null)
                return;

            if (searchResultItem.IsMasterData)
            {
                NavigateToDetailsPage(searchResultItem.MasterData);
            }
            else if (searchResultItem.IsMasterDataTag)
            {
                Properties.Settings.Default.SearchFilterButtonDefault = "";
                Properties.Settings.Default.SearchBoxTextDefault = searchResultItem.MasterDataTag;
                CurrentSearchMode = SearchMode.SearchMasterDataItems;
                SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTag"), searchResultItem.MasterDataTag);
                SetSearchModeButtons(CurrentSearchMode);
                Properties.Settings.Default.SearchModeDefault = (int)CurrentSearchMode;

                Properties.Settings.Default.Save();
                this.InitSearch();
            }
        }
        /// <summary>
        /// The active record id is set on the shared collection before the details menu entry is
        /// activated, so it is in place when that page is shown.
        /// </summary>
        private void NavigateToDetailsPage(HumanPatientData dataItem)
        {
            // this is why this Page is derived from VisuPressPageBase
            this.CurrentMasterDataCollection.ActiveDataId = dataItem.Id;

            VisuPressMainWindow.NavigationMenu.SubMenu.Activate("MasterDataDetails_MenuItem");
        }
        #endregion

        #region Dynamic row/col handling
        /// <summary>
        /// Number of card columns used by the layout. It is 6 until ResizeContent first runs, and
        /// it raises a change notification so bindings re-read it.
        /// </summary>
        private int m_DynamicColumnCount = 6;
        public int DynamicColumnCount
        {
            get
            {
                return m_DynamicColumnCount;
            }
            set
            {
                m_DynamicColumnCount = value;
                this.NotifyPropertyChanged(nameof(DynamicColumnCount));
            }
        }
        private int m_DynamicRowCount = 1;
        public int DynamicRowCount
        {
            get
            {
                return m_DynamicRowCount;
            }
            set
            {
                m_DynamicRowCount = value;
                this.NotifyPropertyChanged(nameof(DynamicRowCount));
            }
        }

        private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeContent();
        }

        /// <summary>
        /// Fits as many whole card columns as the list width allows, then derives the row count
        /// from the item count. The card width is taken from the first generated container, which
        /// already includes the card margin and padding.
        /// </summary>
        private void ResizeContent()
        {
            // Margin is included in the ListViewItem width
            var margin = (Thickness)FindResource("UserCardMargin");
            // Padding is included in the ListViewItem width
            var tempPadding = (Thickness)FindResource("UserCardPadding");
            // Used when the list is empty, when the first container has not been generated yet, or
            // when its width is 0.
            double suggestedWidth = 212; // hardcoded fallback
            
            if (SearchResultCardListView != null && SearchResultCardListView.Items != null && SearchResultCardListView.Items.Count > 0)
            {
                ListViewItem firstContainer = SearchResultCardListView.ItemContainerGenerator.ContainerFromItem(SearchResultCardListView.Items[0]) as ListViewItem;
                double actualWidth = firstContainer != null ? firstContainer.ActualWidth : 0;
                if (actualWidth != Double.NaN && actualWidth != 0)
                {
                    suggestedWidth = actualWidth;
                }
            }

            double verticalScrollBarWidthLeft = 0;
            double verticalScrollBarWidthRight = 0;
            if (LeftMenueScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                verticalScrollBarWidthLeft = SystemParameters.VerticalScrollBarWidth;
            if (RightContentScrollViewer != null && RightContentScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                verticalScrollBarWidthRight = SystemParameters.VerticalScrollBarWidth;


            // Math.Floor(...) only if there is room for a complete column
            int columnCount = (int)Math.Floor((SearchResultCardListView.ActualWidth - (SearchResultCardListView.Margin.Left + SearchResultCardListView.Margin.Right + verticalScrollBarWidthLeft + verticalScrollBarWidthRight) - 10) / suggestedWidth);
            // A narrow or zero-width list gives 0 or a negative count. It is raised to 1, so the
            // row calculation below never divides by zero.
            if (columnCount <= 0)
            {
                columnCount = 1;
            }
            DynamicColumnCount = columnCount;

            double actualHeight = SearchResultCardListView.ActualHeight;
            double marginTop = SearchResultCardListView.Margin.Top;
            double marginBottom = SearchResultCardListView.Margin.Bottom;

            int itemsCount = SearchResultCardListView.Items.Count;
            // Example: 12 items in 5 columns give Ceiling(2.4) = 3 rows. An empty list gives 0
            // rows.
            DynamicRowCount = (int)Math.Ceiling((itemsCount / (double)columnCount));
        }
        #endregion

        #region NavigationPanel

        /// <summary>
        /// Return runs the full search. Down moves focus into the popup list only when the popup is
        /// open and has entries, so the arrow keys can walk through the suggestions.
        /// </summary>
        private void SearchBoxText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.StartNewSearch();
            }
            else if (e.Key == Key.Down)
            {
                if (AutoSuggestPopUp.IsOpen && SuggestedDataItems.Count > 0)
                {
                    SuggestListView.Focus();
                }
            }
        }
        private void SearchBoxButton_Click(object sender, RoutedEventArgs e)
        {
            this.StartNewSearch();
        }
        /// <summary>
        /// Chooses the results label from the mode and the text; in master-data mode, text starting
        /// with '#' gets the tag label. It then clears the selection, filters, resets the letter
        /// buttons and stores the text when it changed. Storing clears the letter setting, so
        /// InitSearch restores the text search.
        /// </summary>
        private void StartNewSearch()
        {
            if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
            {
                if (SearchBoxText.Text.Length == 0)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllMasterData");
                }
                else if (SearchBoxText.Text.StartsWith("#"))
                {
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataOfTagsStartingWith"), SearchBoxText.Text);
                }
                else
                {
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllMasterDataWith"), SearchBoxText.Text);
                }
            }
            else if (this.CurrentSearchMode == SearchMode.SearchTagItems)
            {
                if (SearchBoxText.Text.Length == 0)
                {
                    SearchResultsLabel.Text = GetPageStringResource("SearchResultsLabel_AllTags");
                }
                else
                {
                    SearchResultsLabel.Text = string.Format(GetPageStringResource("SearchResultsLabel_AllTagsWith"), SearchBoxText.Text);
                }
            }

            this.CurrentMasterDataCollection.DeselectAllData();
            FilterSearchResultsBySearchStringFilter(SearchBoxText.Text);
            ResetLetterButtons();
            if (Properties.Settings.Default.SearchBoxTextDefault != SearchBoxText.Text)
            {
                Properties.Settings.Default.SearchFilterButtonDefault = "";
                Properties.Settings.Default.SearchBoxTextDefault = SearchBoxText.Text;
                Properties.Settings.Default.Save();
            }
        }
        /// <summary>
        /// Non-empty text recomputes the suggestions and hides the placeholder. The popup is opened
        /// only when there is at least one suggestion. Empty text shows the placeholder and closes
        /// and empties the popup.
        /// </summary>
        private void SearchBoxText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchBoxText.Text.Length > 0)
            {
                SuggestSearchItemsBySearchStringFilter(SearchBoxText.Text);
                SearchBoxPlaceholderText.Visibility = Visibility.Hidden;
                if (SuggestedDataItems.Count > 0)
                {
                    AutoSuggestPopUp.IsOpen = true;
                }
            }
            else
            {
                SearchBoxPlaceholderText.Visibility = Visibility.Visible;
                AutoSuggestPopUp.IsOpen = false;
                m_SuggestedDataItems.Clear();
            }
        }
        /// <summary>
        /// SelectAll is queued on the dispatcher so that it runs after the current focus event has
        /// been processed, rather than inside it.
        /// </summary>
        private void SearchBoxText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (SearchBoxText.Text.Length > 0)
            {
                TextBox tb = sender as TextBox;
                this.Dispatcher.BeginInvoke(new SelectAllDelegate(SelectAll), tb);
            }
        }

        private delegate void SelectAllDelegate(TextBox tb);
        private void SelectAll(TextBox tb)
        {
            tb.SelectAll();
        }
        #endregion

        #region Action Bar
        /// <summary>
        /// The lock guards IsAsyncBtnClickFinished. Export, delete and add-tag each check and clear
        /// the flag inside the lock and set it back in their finally block, so a click arriving
        /// while any of them runs returns at once.
        /// </summary>
        private object AsyncBtnLock = new Object();
        private bool IsAsyncBtnClickFinished = true;
        /// <summary>
        /// Closed and opened heights of the action bar; the storyboards use them as their From and
        /// To values.
        /// </summary>
        public double ActionBarHeightClosed
        {
            get => 40.0;
        }
        public double ActionBarHeightOpened
        {
            get => 80.0;
        }
        private bool m_bActionBarButtonsEnabled = false;
        public bool ActionBarButtonsEnabled
        {
            get { return m_bActionBarButtonsEnabled; }
            set { m_bActionBarButtonsEnabled = value; this.NotifyPropertyChanged("ActionBarButtonsEnabled"); }
        }
        /// <summary>
        /// Background of the card list, chosen by selection mode. The IsSelectionModeActive setter
        /// re-raises it.
        /// </summary>
        public SolidColorBrush UserItemsBackgroundBrush
        {
            get
            {
                if(IsSelectionModeActive)
                {
                    return (SolidColorBrush)this.FindResource("SelectionModeListBackgroundBrush"); 
                }
                else
                {
                    return (SolidColorBrush)this.FindResource("ContentBackgroundColor"); 
                }
            }
        }

        private bool m_bIsSelectionModeActive= false;
        /// <summary>
        /// Every change deselects all data, so toggling selection mode always starts with nothing
        /// selected.
        /// </summary>
        public Boolean IsSelectionModeActive
        {
            get { return m_bIsSelectionModeActive; }
            set
            {
                m_bIsSelectionModeActive = value;
                this.CurrentMasterDataCollection.DeselectAllData();
                this.NotifyPropertyChanged("IsSelectionModeActive");
                this.NotifyPropertyChanged("UserItemsBackgroundBrush");
            }
        }
        /// <summary>
        /// The storyboard starts before the flag changes. The action bar buttons are disabled in
        /// both directions because the setter has just cleared all selections.
        /// </summary>
        private void SelectionModeButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsSelectionModeActive)
            {
                CloseActionBar.Begin(SelectionModeActionBar);
                IsSelectionModeActive = false;
                SelectModeButton.Background = new SolidColorBrush(Colors.Transparent);
                SelectModeButton.Foreground = new SolidColorBrush(Colors.Black);
                ActionBarButtonsEnabled = false;
            }
            else
            {
                OpenActionBar.Begin(SelectionModeActionBar);
                IsSelectionModeActive = true;
                SelectModeButton.Background = (SolidColorBrush)this.FindResource("Application_SekundaerDunkel");
                SelectModeButton.Foreground = (SolidColorBrush)this.FindResource("Application_Weiss");
                ActionBarButtonsEnabled = false;
            }
        }

        Storyboard OpenActionBar = new Storyboard();
        Storyboard CloseActionBar = new Storyboard();

        /// <summary>
        /// Builds an open storyboard (height 40 to 80, export button fading in) and a close
        /// storyboard (height 80 to 40, export button fading out), each lasting 10 ms. Targets are
        /// set by Name and are resolved when Begin is called with SelectionModeActionBar. Each call
        /// replaces both storyboards, dropping any SpeedRatio set on the earlier ones.
        /// </summary>
        private void InitializeActionBarAnimation()
        {
            OpenActionBar = new Storyboard();
            CloseActionBar = new Storyboard();

            DoubleAnimation growHeight = new DoubleAnimation();
            growHeight.From = ActionBarHeightClosed;
            growHeight.To = ActionBarHeightOpened;
            growHeight.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            Storyboard.SetTargetName(growHeight, SelectionModeActionBar.Name);
            Storyboard.SetTargetProperty(growHeight, new PropertyPath(Border.HeightProperty));

            DoubleAnimation fadeIn = new DoubleAnimation();
            fadeIn.From = 0.0;
            fadeIn.To = 1.0;
            fadeIn.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(fadeIn, ExportButton.Name);
            Storyboard.SetTargetProperty(fadeIn, new PropertyPath(Border.OpacityProperty));

            DoubleAnimation shrinkHeight = new DoubleAnimation();
            shrinkHeight.To = ActionBarHeightClosed;
            shrinkHeight.From = ActionBarHeightOpened;
            shrinkHeight.Duration = new Duration(TimeSpan.FromMilliseconds(10));

            Storyboard.SetTargetName(shrinkHeight, SelectionModeActionBar.Name);
            Storyboard.SetTargetProperty(shrinkHeight, new PropertyPath(Border.HeightProperty));

            DoubleAnimation fadeOut = new DoubleAnimation();
            fadeOut.To = 0.0;
            fadeOut.From = 1.0;
            fadeOut.Duration = new Duration(TimeSpan.FromMilliseconds(10));
            Storyboard.SetTargetName(fadeOut, ExportButton.Name);
            Storyboard.SetTargetProperty(fadeOut, new PropertyPath(Border.OpacityProperty));

            OpenActionBar.Children.Add(growHeight);
            OpenActionBar.Children.Add(fadeIn);
            CloseActionBar.Children.Add(shrinkHeight);
            CloseActionBar.Children.Add(fadeOut);
        }

        /// <summary>
        /// Hover background for the action bar buttons.
        /// </summary>
        private void Button_ScaleColorSetting_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Button)sender).Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }

        /// <summary>
        /// The select-mode button keeps its highlighted colours while selection mode is active.
        /// Every other case returns to transparent with black text.
        /// </summary>
        private void Button_ScaleColorSetting_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender == SelectModeButton && IsSelectionModeActive)
            {
                SelectModeButton.Background = (SolidColorBrush)FindResource("Application_SekundaerDunkel");
                SelectModeButton.Foreground = (SolidColorBrush)FindResource("Application_Weiss");
            }
            else
            {
                ((Button)sender).Background = new SolidColorBrush(Colors.Transparent);
                ((Button)sender).Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Only the currently filtered entries are selected; entries hidden by a letter or text
        /// filter keep their state.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in FilteredDataItems)
            {
                item.IsSelected = true;
            }
            ActionBarButtonsEnabled = true;
        }
        private void DeselectAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in FilteredDataItems)
            {
                item.IsSelected = false;
            }
            ActionBarButtonsEnabled = false;
        }
        /// <summary>
        /// Progress callback passed to ExportDataAsync. It formats the percentage into the wait
        /// screen message.
        /// </summary>
        protected override async Task ShowExportDatabasePercent(int percentLoaded)
        {
            await this.TackMainWindow.ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageExportFromDatabase"), percentLoaded), 0, null);
        }
        /// <summary>
        /// Runs the export behind the shared busy flag. Any exception is logged, and the wait
        /// screen is hidden on every path.
        /// </summary>
        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            lock (this.AsyncBtnLock)
            {
                if (!this.IsAsyncBtnClickFinished)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }

            try
            {
                await ExportSelectedData();              
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportSelectedData(...) failed! ", ex);
            }

            finally
            {
                this.IsAsyncBtnClickFinished = true;
                this.HideWaitScreen();
            }
        }
        /// <summary>
        /// In master-data mode, the ids of selected filtered records are collected. In tag mode,
        /// every record in the whole collection that carries a selected tag is collected, once per
        /// matching tag, so a record with two selected tags is listed twice. The collection then
        /// exports the ids to a file, and the save dialog copies that file to the path the user
        /// picks.
        /// </summary>
        public async Task<bool> ExportSelectedData()
        {
            bool bRet = false;
            string exportedFilePath = "";
            try
            {
                // create list of master data ids to export
                List<Guid> listSelectedDataIDs = new List<Guid>();
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    foreach (var item in this.FilteredDataItems)
                    {
                        if (item.IsSelected == true)
                        {
                            listSelectedDataIDs.Add(item.MasterData.Id);
                        }
                    }
                }
                else if (CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    foreach (var item in this.FilteredDataItems)
                    {
                        if (item.IsSelected == true && item.IsMasterDataTag == true)
                        {
                            foreach (var itemMasterData in this.CurrentMasterDataCollection.Collection)
                            {
                                if (itemMasterData.TagList.Contains(item.MasterDataTag))
                                {
                                    listSelectedDataIDs.Add(itemMasterData.Id);
                                }
                            }
                        }
                    }
                }                
                // export patient data
                if (VisuPressApp.UseDataBaseServer == true && VisuPressApp.IsDataBaseServerFound == true)
                {
                    await this.TackMainWindow.ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageExportFromDatabase"), 0), 0, null);
                    exportedFilePath = await this.CurrentMasterDataCollection.ExportDataAsync(listSelectedDataIDs, this.ShowExportDatabasePercent);
                    if (exportedFilePath != null)
                    {
                        // Record data from the web API is exported only when a database server is
                        // used and found, and only when the data export returned a path.
                        await this.ExportRecordDataFromWebAPIAsync(exportedFilePath, listSelectedDataIDs, ShowImportDatabasePercentExtended);
                    }
                    HideWaitScreen();
                    if (exportedFilePath == null)
                    {
                        await (new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"))).ShowAsync(false);
                        return false;
                    }
                }
                else
                {
                    await this.TackMainWindow.ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageExportFromDatabase"), 0), 0, null);
                    exportedFilePath = await this.CurrentMasterDataCollection.ExportDataAsync(listSelectedDataIDs, this.ShowExportDatabasePercent);
                    HideWaitScreen();
                    if (exportedFilePath == null)
                    {
                        await (new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"))).ShowAsync(false);
                        return false;
                    }
                }
                // SpecialFolder.Personal maps to the user's documents folder, which is where the
                // dialog opens.
                string initialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = initialDirectory;
                saveFileDialog.Title = GetPageStringResource("SaveExportDialogTitle");
                saveFileDialog.Filter = GetPageStringResource("ImportExportDialogFilter");
                // The suggested file name is the name of the exported file.
                saveFileDialog.FileName = System.IO.Path.GetFileName(exportedFilePath);
                bool retry = false;
                // A locked target file shows a warning and reopens the dialog. The copy overwrites
                // an existing file. Cancelling logs the event and ends the loop, and the method
                // still returns true.
                do
                {
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        string fileName = saveFileDialog.FileName;
                        if (FileAndFolderHelper.IsFileLocked(fileName))
                        {
                            new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), System.IO.Path.GetFileName(fileName)), GetPageStringResource("SaveExportWarningFileInUseDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Warning).Show();
                            retry = true;
                        }
                        else
                        {
                            System.IO.File.Copy(exportedFilePath, fileName, true);
                            if (System.IO.File.Exists(fileName) == false)
                            {
                                await (new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"))).ShowAsync(false);
                                return false;
                            }
                            retry = false;
                        }
                    }
                    else
                    {
                        retry = false;
                        await Logger.LogDebugAsync("ExportPatientData(): Operation cancelled.");
                    }
                } while (retry);

                bRet = true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportSelectedData(...) failed! ", ex);
                HideWaitScreen();
                await (new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"), GetPageStringResource("ExportDatabaseFailedTitle"))).ShowAsync(false);
            }
            finally
            {
                // Deletes the "VisuPress Export Tmp" folder under the system temp path,
                // recursively, whatever the outcome. If the folder does not exist or cannot be
                // deleted, the exception is only logged.
                string tmpFolder = "";
                try
                {
                    string folder = "VisuPress Export Tmp";
                    tmpFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), folder);
                    System.IO.Directory.Delete(tmpFolder, true); 
                }
                catch(Exception ex)
                {
                    await Logger.LogExceptionAsync($"ExportRecRecordData() failed! Could not delete temporary folder '{tmpFolder}'.", ex);
                }

                this.HideWaitScreen();
            }
            return bRet;
        }
        /// <summary>
        /// When deletion reports a change, the whole collection is reloaded from the database,
        /// selections are cleared, and InitSearch rebuilds the lists so that removed entries
        /// disappear.
        /// </summary>
        private async void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            lock (this.AsyncBtnLock)
            {
                if (!this.IsAsyncBtnClickFinished)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                if (await DeleteSelectedData() == true)
                {
                    // Load master data from the DataBase to this client
                    await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase); // sync info to user
                    await this.VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(VisuPressMainWindow.ShowLoadedDatabasePercent);
                    CurrentMasterDataCollection.DeselectAllData();
                    InitSearch();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("DeleteSelectedData(...) failed! ", ex);
            }
            finally
            {
                this.IsAsyncBtnClickFinished = true;
                this.HideWaitScreen();
            }
        }
        /// <summary>
        /// In master-data mode, the selected records are deleted after confirmation. In tag mode,
        /// the selected tags are removed from every record carrying them. With nothing selected, it
        /// returns false without asking. The wait screen appears before the confirmation dialog and
        /// is hidden in finally on every path.
        /// </summary>
        public async Task<bool> DeleteSelectedData()
        {
            try
            {
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    // create list of master data ids to delete
                    List<Guid> listSelectedDataIDs = new List<Guid>();
                    foreach (var item in this.FilteredDataItems)
                    {
                        if (item.IsSelected == true)
                        {
                            listSelectedDataIDs.Add(item.MasterData.Id);
                        }
                    }

                    // check if there is something to delete
                    if (listSelectedDataIDs.Count == 0)
                    {
                        return false;
                    }

                    // show wait screen
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageDeleteFromDatabase"), 0)); // sync info to user

                    // querying user if he wants to delete the selected data item(s)
                    MessageDialog deleteDialog = new MessageDialog(string.Format(GetPageStringResource("QueryDeleteDataItemsDialogText"), listSelectedDataIDs.Count), GetPageStringResource("QueryDeleteDataItemsDialogTitle"),
                        MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                    {
                        DialogButtons = MessageBoxButton.YesNo,
                        DialogIcon = MessageBoxImage.Question,
                        DefaultButton = MessageBoxResult.Yes
                    };
                    
                    if (await deleteDialog.ShowAsync() == MessageBoxResult.Yes)
                    {
                        bool bRet = await this.CurrentMasterDataCollection.DeleteDataAsync(listSelectedDataIDs, this.ShowDeleteDatabasePercent);
                        if (bRet == false)
                        {
                            await (new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle"))).ShowAsync(false);
                        }
                        else if (this.VisuPressApp.UseDataBaseServer == true)
                        {
                            await this.CleanUpDataBase(true, true);
                        }
                        return bRet;
                    }
                    else
                    {
                        HideWaitScreen();
                        listSelectedDataIDs = null;
                    }
                }
                else if (this.CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    // create list of all master data which contain a tag search result (alphabetically filtered items only)
                    List<HumanPatientData> lstMasterData = new List<HumanPatientData>();
                    List<string> lstSelecteTags = new List<string>();
                    foreach (var itemFiltered in this.FilteredDataItems)
                    {
                        if (itemFiltered.IsSelected == true && itemFiltered.IsMasterDataTag == true)
                        {
                            lstSelecteTags.Add(itemFiltered.MasterDataTag);
                            foreach (var itemAll in this.CurrentMasterDataCollection.Collection)
                            {
                                if (itemAll.TagList.Contains(itemFiltered.MasterDataTag))
                                {
                                    lstMasterData.Add(itemAll);
                                }
                            }
                        }
                    }

                    // check if there is something to change
                    if (lstMasterData.Count == 0)
                    {
                        return false;
                    }

                    // show wait screen
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageDeleteTags"), 0)); // sync info to user

                    // querying user if he wants to delete the selected data item(s)
                    MessageDialog deleteDialog = new MessageDialog(string.Format(GetPageStringResource("QueryDeleteTagsDialogText"), lstSelecteTags.Count, lstMasterData.Count), GetPageStringResource("QueryDeleteTagsDialogTitle"),
                        MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                    {
                        DialogButtons = MessageBoxButton.YesNo,
                        DialogIcon = MessageBoxImage.Question,
                        DefaultButton = MessageBoxResult.Yes
                    };

                    if (await deleteDialog.ShowAsync() == MessageBoxResult.Yes)
                    {
                        int perc = 0;
                        // Progress is counted in steps of records × tags. For example, 3 entries ×
                        // 2 tags = 6 steps give 16, 33, 50, 66, 83 and 100 with integer division.
                        // The wait screen is updated only when the percentage rises.
                        int completeCount = lstMasterData.Count * lstSelecteTags.Count;
                        int readyCount = 0;
                        foreach (var item in lstMasterData)
                        {
                            // remove all selected tags
                            bool changed = false;
                            foreach (var itemTag in lstSelecteTags)
                            {
                                readyCount++;
                                // Remove returns true only when the tag was present, so a record
                                // is saved only if it changed. A repeated entry of the same record
                                // finds nothing left to remove and is not saved again.
                                if (item.TagList.Remove(itemTag))
                                {
                                    if (changed == false) { changed = true; }
                                }
                                int percNew = (readyCount * 100) / completeCount;
                                if (percNew > perc)
                                {
                                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageDeleteTags"), percNew)); // sync info to user
                                }
                                perc = percNew;
                            }
                            // store changes if any
                            if (changed == true)
                            {
                                await item.SaveMasterDataAsync();
                            }
                        }
                        // The collection's tag list is refreshed once, after all saves have
                        // finished.
                        this.CurrentMasterDataCollection.RefreshMasterDataTagList();
                        return true;
                    }
                    else
                    {
                        HideWaitScreen();
                        lstMasterData = null;
                        lstSelecteTags = null;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("DeleteSelectedData(...) failed! ", ex);
                HideWaitScreen();
                await (new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle"))).ShowAsync(false);
                return true;
            }
            finally
            {
                HideWaitScreen();
            }
            return false;
        }
        /// <summary>
        /// When tags were added, the collection is reloaded from the database, selections are
        /// cleared and the lists are rebuilt, as after a delete.
        /// </summary>
        private async void AddTagButton_Click(object sender, RoutedEventArgs e)
        {
            lock (this.AsyncBtnLock)
            {
                if (!this.IsAsyncBtnClickFinished)
                {
                    return;
                }
                IsAsyncBtnClickFinished = false;
            }
            try
            {
                if (await AddTagToSelectedData() == true)
                {
                    // Load master data from the DataBase to this client
                    await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase); // sync info to user
                    await this.VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(VisuPressMainWindow.ShowLoadedDatabasePercent);
                    this.CurrentMasterDataCollection.DeselectAllData();
                    InitSearch();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("AddTagToSelectedData(...) failed! ", ex);
            }
            finally
            {
                this.IsAsyncBtnClickFinished = true;
                this.HideWaitScreen();
            }
        }
        /// <summary>
        /// Gathers the target records the same way as export: selected records in master-data mode,
        /// or all records carrying a selected tag in tag mode. It then asks for a tag text, and
        /// adds the normalized tag to each record and saves it.
        /// </summary>
        public async Task<bool> AddTagToSelectedData()
        {
            // create list of all master data which contain a master data search result (alphabetically filtered items only)
            try
            {
                List<HumanPatientData> lstSelectedMasterData = new List<HumanPatientData>();

                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    // create list of all master data which shall be changed
                    foreach (var item in this.FilteredDataItems)
                    {
                        if (item.IsSelected == true)
                        {
                            lstSelectedMasterData.Add(item.MasterData);
                        }
                    }
                }
                else if (CurrentSearchMode == SearchMode.SearchTagItems)
                {
                    // create list of all master data which shall be changed
                    foreach (var item in this.FilteredDataItems)
                    {
                        if (item.IsSelected == true && item.IsMasterDataTag == true)
                        {
                            foreach (var itemMasterData in this.CurrentMasterDataCollection.Collection)
                            {
                                if (itemMasterData.TagList.Contains(item.MasterDataTag))
                                {
                                    lstSelectedMasterData.Add(itemMasterData);
                                }
                            }
                        }
                    }
                }
                // check if there is something to change
                if (lstSelectedMasterData.Count == 0)
                {
                    return false;
                }

                // show wait screen
                await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageAddTags"), 0)); // sync info to user

                // querying user if he wants to change the tags of the selected data item(s)
                MessageDialogEx QueryAddTagsDialog = new MessageDialogEx(string.Format(GetPageStringResource("QueryAddTagsDialogText"), lstSelectedMasterData.Count), GetPageStringResource("QueryAddTagsDialogTitle"),
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                {
                    TextBoxText = "",
                    ShowTextBox = true,
                    DialogButtons = MessageBoxButton.OKCancel,
                    ButtonOkText = GetPageStringResource("QueryAddTagsDialogOKText"),
                    ButtonCancelText = GetPageStringResource("QueryAddTagsDialogCancelText"),
                    DialogIcon = MessageBoxImage.Question,
                    DefaultButton = MessageBoxResult.Yes
                };
                // OK with an empty text box shows a hint and reopens the same dialog. Cancel hides
                // the wait screen and returns false.
                while (true)
                {
                    if (await QueryAddTagsDialog.ShowAsync() == MessageBoxResult.OK)
                    {
                        if (QueryAddTagsDialog.TextBoxText != "")
                        {
                            break;
                        }
                
                        await (new MessageDialog(GetPageStringResource("AskForInputHintDialogText"), GetPageStringResource("AskForInputHintDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None)).ShowAsync();
                    }
                    else
                    {
                        HideWaitScreen();
                        return false;
                    }
                }
                // Every '#' is removed and exactly one is put in front: "  #urgent " becomes
                // "#urgent", and "a#b" becomes "#ab".
                string newTag = '#' + QueryAddTagsDialog.TextBoxText.Trim().Replace("#", "");

                int perc = 0;
                int completeCount = lstSelectedMasterData.Count;
                int readyCount = 0;
                foreach (var item in lstSelectedMasterData)
                {
                    readyCount++;
                    item.TagList.Add(newTag);
                    await item.SaveMasterDataAsync();

                    // Example: 3 records give 33, 66 and 100 percent.
                    int percNew = (readyCount * 100) / completeCount;
                    if (percNew > perc)
                    {
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageAddTags"), percNew)); // sync info to user
                    }
                    perc = percNew;
                }
                this.CurrentMasterDataCollection.RefreshMasterDataTagList();
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("AddTagToSelectedData(...) failed! ", ex);
                return true;
            }
            finally
            {
                HideWaitScreen();
            }
            return false;
        }

        /// <summary>
        /// Each tooltip property returns the master-data resource in that mode and the tag resource
        /// in any other mode. The CurrentSearchMode setter re-raises all five.
        /// </summary>
        public string SelectAllButtonToolTip
        {
            get
            {
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("SelectAllButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("SelectAllButtonToolTip_Content_Tag");
                }
            }
        }
        public string DeselectAllButtonToolTip
        {
            get
            {
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("DeselectAllButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("DeselectAllButtonToolTip_Content_Tag");
                }
            }
        }
        public string ExportButtonToolTip
        {
            get
            {
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("ExportButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("ExportButtonToolTip_Content_Tag");
                }
            }
        }
        public string DeleteButtonToolTip
        {
            get
            {
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("DeleteButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("DeleteButtonToolTip_Content_Tag");
                }
            }
        }
        public string AddTagButtonToolTip
        {
            get
            {
                if (this.CurrentSearchMode == SearchMode.SearchMasterDataItems)
                {
                    return GetPageStringResource("AddTagButtonToolTip_Content_MasterData");
                }
                else
                {
                    return GetPageStringResource("AddTagButtonToolTip_Content_Tag");
                }
            }
        }
        #endregion
    }
}

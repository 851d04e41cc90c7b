/*
 * A WPF user control that lists device files for loading or saving and passes user actions to
 * subscribers through events. Its texts and labels are dependency properties whose CLR setters
 * also raise PropertyChanged, and DialogType switches the control between its load and save
 * layouts. Each selection change in SelectionListView rebuilds SelectedItemList and re-evaluates
 * the remove and download buttons, checking the selected files against the application's active
 * master data id. Clicks and Enter presses run on the Dispatcher and reach the matching save,
 * item-selected, cancel, remove or download event.
 */
using FtdiCommunication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for SelectionScreen.xaml
    /// </summary>
    public partial class SelectionScreen : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the calling member when no name is given, while the setters
        /// below pass nameof explicitly; it does nothing when no handler is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


        /// <summary>
        /// Starts as "." (the process's current directory) until SetDataFolderPath accepts an
        /// existing directory.
        /// </summary>
        private string m_DataFolderPath = ".";
        /// <summary>
        /// Backs SaveFileNameVisibility; Collapsed matches the LoadScreen default of DialogType, so
        /// the save name field starts hidden.
        /// </summary>
        private Visibility m_SaveFileNameVisibility = Visibility.Collapsed;
        /// <summary>
        /// All listed files; the SelectionItemList setter keeps this non-null by replacing null
        /// with an empty list.
        /// </summary>
        private List<FtdiCommunication.DeviceFileInfo> m_lstSelectionItems = new List<FtdiCommunication.DeviceFileInfo>();
        /// <summary>
        /// Files picked in the list view; UpdateSelection clears and refills this same instance
        /// rather than replacing it.
        /// </summary>
        private List<FtdiCommunication.DeviceFileInfo> m_lstSelectedItems = new List<FtdiCommunication.DeviceFileInfo>();
        public SelectionScreen(string name)
        {
            InitializeComponent();

            // Setting DataContext to itself lets the XAML bindings resolve directly against this
            // control's own properties.
            DataContext = this;
            Name = name;
        }

        /// <summary>
        /// Each text property below pairs a registered DependencyProperty, whose default comes from
        /// the resource strings, with a CLR wrapper that also raises PropertyChanged; that extra
        /// notification fires only when the wrapper is used, not when a binding writes the
        /// dependency property directly.
        /// </summary>
        public static readonly DependencyProperty ScreenHeaderTextProperty =
            DependencyProperty.Register(nameof(ScreenHeaderText),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_LoadScreen_HeaderText));
        public String ScreenHeaderText
        {
            get { return (String)GetValue(ScreenHeaderTextProperty); }
            set { SetValue(ScreenHeaderTextProperty, value); NotifyPropertyChanged(nameof(ScreenHeaderText)); }
        }
        public static readonly DependencyProperty SelectionDescriptionTextProperty =
            DependencyProperty.Register(nameof(SelectionDescriptionText),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_LoadScreen_SelectionDescriptionText));
        public String SelectionDescriptionText
        {
            get { return (String)GetValue(SelectionDescriptionTextProperty); }
            set { SetValue(SelectionDescriptionTextProperty, value); NotifyPropertyChanged(nameof(SelectionDescriptionText)); }
        }

        /// <summary>
        /// Defaults to "*.*", the pattern for any file name with any extension.
        /// </summary>
        public static readonly DependencyProperty FileExtFilterProperty =
            DependencyProperty.Register(nameof(FileExtFilter),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata("*.*"));
        public String FileExtFilter
        {
            get { return (String)GetValue(FileExtFilterProperty); }
            set { SetValue(FileExtFilterProperty, value); NotifyPropertyChanged(nameof(FileExtFilter)); }
        }

        /// <summary>
        /// Protected, so code outside the class changes it only through SetDataFolderPath, which
        /// checks the directory first.
        /// </summary>
        protected String DataFolderPath
        {
            get { return m_DataFolderPath; }
            set { m_DataFolderPath = value; NotifyPropertyChanged(nameof(DataFolderPath)); }
        }
        /// <summary>
        /// Stores the path and returns true only when the directory exists after the optional
        /// create step; any exception, such as an invalid path or denied access, is swallowed and
        /// gives false with DataFolderPath unchanged. Example: a missing folder with
        /// createIfNotExist false returns false, and with true it is created first and the call
        /// returns true.
        /// </summary>
        public Boolean SetDataFolderPath(string dataFolderPath, Boolean createIfNotExist = false)
        {
            try
            {
                if (createIfNotExist)
                {
                    if (!System.IO.Directory.Exists(dataFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(dataFolderPath);
                    }
                }
                if (System.IO.Directory.Exists(dataFolderPath))
                {
                    DataFolderPath = dataFolderPath;
                    return true;
                }
            }
            catch (System.Exception) { }

            return false;
        }

        /// <summary>
        /// SaveAsFilename and SaveAsFileExt default to "NewFile" and ".dat" and are kept as
        /// separate values; nothing here joins them.
        /// </summary>
        public static readonly DependencyProperty SaveAsFilenameProperty =
            DependencyProperty.Register(nameof(SaveAsFilename),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata("NewFile"));
        public String SaveAsFilename
        {
            get { return (String)GetValue(SaveAsFilenameProperty); }
            set { SetValue(SaveAsFilenameProperty, value); NotifyPropertyChanged(nameof(SaveAsFilename)); }
        }

        public static readonly DependencyProperty SaveAsFileExtProperty =
            DependencyProperty.Register(nameof(SaveAsFileExt),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(".dat"));
        public String SaveAsFileExt
        {
            get { return (String)GetValue(SaveAsFileExtProperty); }
            set { SetValue(SaveAsFileExtProperty, value); NotifyPropertyChanged(nameof(SaveAsFileExt)); }
        }


        public static readonly DependencyProperty OrSelectExistingFileTextProperty =
            DependencyProperty.Register(nameof(OrSelectExistingFileText),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_OrSelectExistingFileText));
        public String OrSelectExistingFileText
        {
            get { return (String)GetValue(OrSelectExistingFileTextProperty); }
            set { SetValue(OrSelectExistingFileTextProperty, value); NotifyPropertyChanged(nameof(OrSelectExistingFileText)); }
        }


        /// <summary>
        /// Defaults to LoadScreen, which matches the collapsed save name field and the load screen
        /// default texts.
        /// </summary>
        public static readonly DependencyProperty DialogTypeProperty =
            DependencyProperty.Register(nameof(DialogType),
                                        typeof(SelectionScreenType),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(SelectionScreenType.LoadScreen));
        public SelectionScreenType DialogType
        {
            get { return (SelectionScreenType)GetValue(DialogTypeProperty); }
            // The header and description are swapped only while they still hold the other mode's
            // default, so text a caller set stays. Example: switching to a save screen with the
            // load default header replaces it with the save default, but a custom header is kept.
            // A binding that writes DialogTypeProperty skips this setter and so skips the
            // visibility change and the swap.
            set
            {
                SetValue(DialogTypeProperty, value);
                if (value == SelectionScreenType.LoadScreen)
                {
                    SaveFileNameVisibility = Visibility.Collapsed;
                    if (ScreenHeaderText == Properties.SelectionScreen.Default_SaveScreen_HeaderText)
                    {
                        ScreenHeaderText = Properties.SelectionScreen.Default_LoadScreen_HeaderText;
                    }
                    if (SelectionDescriptionText == Properties.SelectionScreen.Default_SaveScreen_SelectionDescriptionText)
                    {
                        SelectionDescriptionText = Properties.SelectionScreen.Default_LoadScreen_SelectionDescriptionText;
                    }
                }
                else
                {
                    SaveFileNameVisibility = Visibility.Visible;
                    if (ScreenHeaderText == Properties.SelectionScreen.Default_LoadScreen_HeaderText)
                    {
                        ScreenHeaderText = Properties.SelectionScreen.Default_SaveScreen_HeaderText;
                    }
                    if (SelectionDescriptionText == Properties.SelectionScreen.Default_LoadScreen_SelectionDescriptionText)
                    {
                        SelectionDescriptionText = Properties.SelectionScreen.Default_SaveScreen_SelectionDescriptionText;
                    }
                }
                NotifyPropertyChanged(nameof(DialogType));
            }
        }
        public Visibility SaveFileNameVisibility
        {
            get { return m_SaveFileNameVisibility; }
            set
            {
                m_SaveFileNameVisibility = value;
                NotifyPropertyChanged(nameof(SaveFileNameVisibility));
            }
        }


        /// <summary>
        /// SaveAsOkayButtonLabel
        /// </summary>
        public static readonly DependencyProperty SaveAsOkayButtonLabelProperty =
            DependencyProperty.Register(nameof(SaveAsOkayButtonLabel),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_SaveAsOkayButton_ContentText));
        public String SaveAsOkayButtonLabel
        {
            get { return (String)GetValue(SaveAsOkayButtonLabelProperty); }
            set { SetValue(SaveAsOkayButtonLabelProperty, value); NotifyPropertyChanged(nameof(SaveAsOkayButtonLabel)); }
        }


        /// <summary>
        /// SaveAsOkayButtonTooltip
        /// </summary>
        public static readonly DependencyProperty SaveAsOkayButtonTooltipProperty =
            DependencyProperty.Register(nameof(SaveAsOkayButtonTooltip),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_SaveAsOkayButton_TooltipText));
        public String SaveAsOkayButtonTooltip
        {
            get { return (String)GetValue(SaveAsOkayButtonTooltipProperty); }
            set { SetValue(SaveAsOkayButtonTooltipProperty, value); NotifyPropertyChanged(nameof(SaveAsOkayButtonTooltip)); }
        }


        /// <summary>
        /// Receives the full SelectionItemList, not only the items selected in the list view.
        /// </summary>
        public event SaveAsHandler OnSaveAsClick;
        public delegate Task SaveAsHandler(object sender, List<FtdiCommunication.DeviceFileInfo> saveAsFileInfo);
        /// <summary>
        /// Runs the subscriber synchronously on the UI dispatcher with this control as sender; the
        /// returned Task is discarded, so the click returns once the handler reaches its first
        /// await and its later outcome is not observed here.
        /// </summary>
        private void SaveAsOkay_ClickAsync(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (OnSaveAsClick != null)
                {
                    _ = OnSaveAsClick.Invoke(this, SelectionItemList);
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }


        /// <summary>
        /// Assigning null stores a fresh empty list so readers never see null. Both this property
        /// and ObservableSelectionList are notified, because the latter is built from the same
        /// list, and the button states are then re-evaluated.
        /// </summary>
        public List<FtdiCommunication.DeviceFileInfo> SelectionItemList
        {
            get { return m_lstSelectionItems; }
            set
            {
                if (value != null)
                {
                    m_lstSelectionItems = value;
                }
                else
                {
                    m_lstSelectionItems = new List<FtdiCommunication.DeviceFileInfo>();
                }
                NotifyPropertyChanged(nameof(SelectionItemList));
                NotifyPropertyChanged(nameof(ObservableSelectionList));
                UpdateButtonEnabledState();
            }
        }

        /// <summary>
        /// Unlike SelectionItemList, this setter stores the value as given, with no null
        /// substitution and no button update.
        /// </summary>
        public List<FtdiCommunication.DeviceFileInfo> SelectedItemList
        {
            get { return m_lstSelectedItems; }
            set
            {
                m_lstSelectedItems = value;
                NotifyPropertyChanged(nameof(SelectedItemList));
            }
        }

        /// <summary>
        /// Builds a new ObservableCollection copy on every read, so the view sees list changes only
        /// after a PropertyChanged for this property causes a fresh read; edits to the returned
        /// collection do not reach m_lstSelectionItems.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FtdiCommunication.DeviceFileInfo> ObservableSelectionList
        {
            get { return new System.Collections.ObjectModel.ObservableCollection<FtdiCommunication.DeviceFileInfo>(m_lstSelectionItems); }
        }


        public event FileSelectedHandler OnItemSelected;
        public delegate Task FileSelectedHandler(object sender, FtdiCommunication.DeviceFileInfo selectedItem);
        /// <summary>
        /// Expects the sender to be a ListViewItem; items whose content is not a DeviceFileInfo are
        /// ignored. InvokeAsync with an async lambda returns an operation wrapping a Task, so the
        /// first await yields that Task and the second waits for the subscriber to finish, letting
        /// its exceptions surface in this async void handler.
        /// </summary>
        private async void ItemSelection_ClickAsync(object sender, MouseButtonEventArgs e)
        {
            if (((ListViewItem)sender).Content is DeviceFileInfo selectedItem)
            {
                await await this.Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelected != null)
                    {
                        await OnItemSelected.Invoke(this, selectedItem);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
        private async void ItemSelection_KeyDownAsync(object sender, KeyEventArgs e)
        {
            // Only Return triggers a selection (Key.Return and Key.Enter are the same value);
            // every other key is ignored and the event is left unhandled.
            if(e.Key != Key.Return)
            { return; }

            if (((ListViewItem)sender).Content is DeviceFileInfo selectedItem)
            {
                await await this.Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelected != null)
                    {
                        await OnItemSelected.Invoke(this, selectedItem);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }


        public static readonly DependencyProperty CancelButtonLabelProperty =
            DependencyProperty.Register(nameof(CancelButtonLabel),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_CancelButton_ContentText));
        public String CancelButtonLabel
        {
            get { return (String)GetValue(CancelButtonLabelProperty); }
            set { SetValue(CancelButtonLabelProperty, value); NotifyPropertyChanged(nameof(CancelButtonLabel)); }
        }
        public static readonly DependencyProperty CancelButtonTooltipProperty =
            DependencyProperty.Register(nameof(CancelButtonTooltip),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_CancelButton_TooltipText));
        public String CancelButtonTooltip
        {
            get { return (String)GetValue(CancelButtonTooltipProperty); }
            set { SetValue(CancelButtonTooltipProperty, value); NotifyPropertyChanged(nameof(CancelButtonTooltip)); }
        }


        public event RoutedEventHandler OnCancelClick;
        /// <summary>
        /// Forwards the original button sender and event args unchanged, where the other events
        /// pass this control or the clicked button together with a file list.
        /// </summary>
        private void SelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                OnCancelClick?.Invoke(sender, e);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }


        public static readonly DependencyProperty RemoveButtonLabelProperty =
            DependencyProperty.Register(nameof(RemoveButtonLabel),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_RemoveButton_ContentText));
        public String RemoveButtonLabel
        {
            get { return (String)GetValue(RemoveButtonLabelProperty); }
            set { SetValue(RemoveButtonLabelProperty, value); NotifyPropertyChanged(nameof(RemoveButtonLabel)); }
        }
        public static readonly DependencyProperty RemoveButtonTooltipProperty =
            DependencyProperty.Register(nameof(RemoveButtonTooltip),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_RemoveButton_TooltipText));
        public String RemoveButtonTooltip
        {
            get { return (String)GetValue(RemoveButtonTooltipProperty); }
            set { SetValue(RemoveButtonTooltipProperty, value); NotifyPropertyChanged(nameof(RemoveButtonTooltip)); }
        }


        public event FilesSelectedHandler OnRemoveClick;
        public delegate Task FilesSelectedHandler(object sender, List<FtdiCommunication.DeviceFileInfo> selectedItems);
        /// <summary>
        /// Passes a copy of SelectedItemList, so a later selection change does not alter the list
        /// the handler receives.
        /// </summary>
        private void SelectionRemove_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Runs the subscriber synchronously on the dispatcher; its Task is discarded, so
            // failures after its first await are not seen here.
            this.Dispatcher.Invoke(() =>
            {
                if (OnRemoveClick != null)
                {
                    // The sender passed on is the clicked button, not this control as with
                    // OnSaveAsClick.
                    _ = OnRemoveClick.Invoke(sender, new List<FtdiCommunication.DeviceFileInfo>(SelectedItemList));
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }


        public static readonly DependencyProperty DownloadButtonLabelProperty =
            DependencyProperty.Register(nameof(DownloadButtonLabel),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_DownloadButton_ContentText));
        public String DownloadButtonLabel
        {
            get { return (String)GetValue(DownloadButtonLabelProperty); }
            set { SetValue(DownloadButtonLabelProperty, value); NotifyPropertyChanged(nameof(DownloadButtonLabel)); }
        }
        public static readonly DependencyProperty DownloadButtonTooltipProperty =
            DependencyProperty.Register(nameof(DownloadButtonTooltip),
                                        typeof(String),
                                        typeof(SelectionScreen),
                                        new UIPropertyMetadata(Properties.SelectionScreen.Default_DownloadButton_TooltipText));
        public String DownloadButtonTooltip
        {
            get { return (String)GetValue(DownloadButtonTooltipProperty); }
            set { SetValue(DownloadButtonTooltipProperty, value); NotifyPropertyChanged(nameof(DownloadButtonTooltip)); }
        }


        public event FilesSelectedHandler OnDownloadClick;
        /// <summary>
        /// Follows the same pattern as remove: a copy of the selection goes to the subscriber with
        /// the button as sender, and its Task is not awaited.
        /// </summary>
        private void SelectionDownload_ClickAsync(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (OnDownloadClick != null)
                {
                    _ = OnDownloadClick.Invoke(sender, new List<FtdiCommunication.DeviceFileInfo>(SelectedItemList));
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }


        /// <summary>
        /// Acts only when the list becomes visible. Re-notifying SelectionItemList refreshes its
        /// bindings, and SelectedIndex -1 clears a selection left from the last showing; the
        /// buttons are then disabled directly when nothing is selected.
        /// </summary>
        private void SelectionListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((Boolean)e.NewValue)
            {
                NotifyPropertyChanged(nameof(SelectionItemList));

                if (SelectionListView.SelectedItem != null)
                {
                    SelectionListView.SelectedIndex = -1;
                }
                if (SelectionListView.SelectedItems.Count == 0)
                {
                    SelectionRemoveButton.IsEnabled = false;
                    SelectionDownloadButton.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Rebuilds SelectedItemList before re-evaluating the buttons; both read the list view's
        /// current selection, so their order does not change the button result.
        /// </summary>
        private void SelectionListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelection();
            UpdateButtonEnabledState();
        }

        /// <summary>
        /// Reads the active master data id from the running application, so Application.Current
        /// must be a VisuPressApp. Remove is enabled whenever anything is selected. Download is
        /// enabled only when no selected item is a seat mat file and every selected PlantaPress
        /// file matches the active id, and items of other types affect neither button. Example: two
        /// PlantaPress files, one with another master data id, enable remove but disable download.
        /// </summary>
        public void UpdateButtonEnabledState()
        {
            string activeID = ((VisuPressApp)Application.Current).CurrentMasterDataCollection.ActiveDataId.ToString();
            if (SelectionListView.SelectedItems.Count == 0)
            {
                SelectionRemoveButton.IsEnabled = false;
                SelectionDownloadButton.IsEnabled = false;
                return;
            }
            else
            {
                bool differentMasterData = false;
                // A single mismatch is enough to disable download; the loop still visits the
                // remaining items without changing that outcome.
                foreach (object selection in SelectionListView.SelectedItems)
                {
                    if (selection is PlantaPressDeviceFile)
                    {
                        var selectedItem = (PlantaPressDeviceFile)selection;
                        // A substring match, but the active id is a whole Guid string and the file
                        // name field holds one Guid, so only the same id (or it in braces) matches.
                        if (!(selectedItem.MasterDataId.Contains(activeID)))
                        {
                            differentMasterData = true;
                        }
                    }
                    else if (selection is SeatMatDeviceFile)
                    {
                        // A selected seat mat file always blocks download, whatever its master
                        // data.
                        differentMasterData = true;
                    }
                }


                SelectionRemoveButton.IsEnabled = true;
                if (differentMasterData)
                {
                    SelectionDownloadButton.IsEnabled = false;
                }
                else
                {
                    SelectionDownloadButton.IsEnabled = true;
                }
                return;
            }
        }


        /// <summary>
        /// Rebuilds the list in place, keeping the same instance. Only PlantaPress and seat mat
        /// files are copied; other item types are dropped.
        /// </summary>
        public void UpdateSelection()
        {
            // Clearing first means items deselected since the last call drop out, so the list
            // always mirrors SelectionListView.SelectedItems at this moment.
            SelectedItemList.Clear();
            foreach (object obj in SelectionListView.SelectedItems)
            {
                if (obj is PlantaPressDeviceFile)
                {
                    SelectedItemList.Add((PlantaPressDeviceFile)obj);
                }
                else if (obj is SeatMatDeviceFile)
                {
                    SelectedItemList.Add((SeatMatDeviceFile)obj);
                }
            }
        }
    }
}

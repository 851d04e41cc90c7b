/*
 * A WPF user control that lists device files for loading or saving and lets the user open one,
 * remove or download several, or cancel. The control is its own DataContext, so its XAML binds
 * directly to the text properties, the visibility flag and the file lists below. A caller fills
 * SelectionItemList and subscribes to the events. ListView selection changes are copied into
 * SelectedItemList, and the Remove and Download buttons are re-evaluated after each change. Each
 * click or Return key press is raised as an event through the Dispatcher. Handlers receive either
 * the single item, a copy of the current selection, or the full SelectionItemList.
 */
using FtdiCommunication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisuPress.SeatMat
{
    public partial class SelectionScreen : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each text property's default comes from the control's resources, so a screen shows
        /// localized labels until a caller overrides them. DialogType defaults to LoadScreen, which
        /// matches the collapsed save-name field.
        /// </summary>
        public static readonly DependencyProperty ScreenHeaderTextProperty = DependencyProperty.Register(
          "ScreenHeaderText", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_LoadScreen_HeaderText));
        public static readonly DependencyProperty SelectionDescriptionTextProperty = DependencyProperty.Register(
          "SelectionDescriptionText", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_LoadScreen_SelectionDescriptionText));
        public static readonly DependencyProperty FileExtFilterProperty = DependencyProperty.Register(
          "FileExtFilter", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata("*.*"));
        public static readonly DependencyProperty SaveAsFilenameProperty = DependencyProperty.Register(
          "SaveAsFilename", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata("NewFile"));
        public static readonly DependencyProperty SaveAsFileExtProperty = DependencyProperty.Register(
          "SaveAsFileExt", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(".dat"));
        public static readonly DependencyProperty OrSelectExistingFileTextProperty = DependencyProperty.Register(
          "OrSelectExistingFileText", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_OrSelectExistingFileText));
        public static readonly DependencyProperty DialogTypeProperty = DependencyProperty.Register(
          "DialogType", typeof(SelectionScreenType), typeof(SelectionScreen),
          new UIPropertyMetadata(SelectionScreenType.LoadScreen));
        public static readonly DependencyProperty SaveAsOkayButtonLabelProperty = DependencyProperty.Register(
          "SaveAsOkayButtonLabel", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_SaveAsOkayButton_ContentText));
        public static readonly DependencyProperty SaveAsOkayButtonTooltipProperty = DependencyProperty.Register(
          "SaveAsOkayButtonTooltip", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_SaveAsOkayButton_TooltipText));
        public static readonly DependencyProperty CancelButtonLabelProperty = DependencyProperty.Register(
          "CancelButtonLabel", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_CancelButton_ContentText));
        public static readonly DependencyProperty CancelButtonTooltipProperty = DependencyProperty.Register(
          "CancelButtonTooltip", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_CancelButton_TooltipText));
        public static readonly DependencyProperty RemoveButtonLabelProperty = DependencyProperty.Register(
          "RemoveButtonLabel", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_RemoveButton_ContentText));
        public static readonly DependencyProperty RemoveButtonTooltipProperty = DependencyProperty.Register(
          "RemoveButtonTooltip", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_RemoveButton_TooltipText));
        public static readonly DependencyProperty DownloadButtonLabelProperty = DependencyProperty.Register(
          "DownloadButtonLabel", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_DownloadButton_ContentText));
        public static readonly DependencyProperty DownloadButtonTooltipProperty = DependencyProperty.Register(
          "DownloadButtonTooltip", typeof(string), typeof(SelectionScreen),
          new UIPropertyMetadata(Properties.SelectionScreen.Default_DownloadButton_TooltipText));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter can call this
        /// without arguments. The null-conditional invoke skips the call when nothing is
        /// subscribed.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SelectionScreen(String name)
        {
            InitializeComponent();

            // Setting the DataContext to the control itself makes both the dependency properties
            // and the plain CLR properties bindable from the XAML without a view model.
            this.DataContext = this;
            this.Name = name;
        }

        #region Dependency Values

        public String ScreenHeaderText
        {
            get { return (String)GetValue(ScreenHeaderTextProperty); }
            // WPF calls SetValue directly when a value comes from XAML or a binding, so the extra
            // PropertyChanged raise only happens when code assigns through this wrapper. The same
            // applies to every dependency-backed property here.
            set
            {
                SetValue(ScreenHeaderTextProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String SelectionDescriptionText
        {
            get { return (String)GetValue(SelectionDescriptionTextProperty); }
            set
            {
                SetValue(SelectionDescriptionTextProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String FileExtFilter
        {
            get { return (String)GetValue(FileExtFilterProperty); }
            set
            {
                SetValue(FileExtFilterProperty, value);
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as the current directory ".". It changes only through SetDataFolderPath, which
        /// checks that the directory exists first.
        /// </summary>
        private String m_DataFolderPath = ".";
        protected String DataFolderPath
        {
            get => m_DataFolderPath;
            set
            {
                m_DataFolderPath = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Returns true only when the directory exists after the optional creation step, and only
        /// then replaces DataFolderPath. Any exception, such as CreateDirectory failing on an
        /// invalid or null path, is swallowed and leaves the old path in place with a false result.
        /// For example, ("Data", false) on a missing folder returns false, while ("Data", true)
        /// creates the folder and returns true.
        /// </summary>
        public bool SetDataFolderPath(String dataFolderPath, bool createIfNotExist = false)
        {
            try
            {
                if (createIfNotExist && !System.IO.Directory.Exists(dataFolderPath))
                {
                    System.IO.Directory.CreateDirectory(dataFolderPath);
                }

                if (System.IO.Directory.Exists(dataFolderPath))
                {
                    DataFolderPath = dataFolderPath;
                    return true;
                }
            }
            catch (Exception)
            { }

            return false;
        }

        public String SaveAsFilename
        {
            get { return (String)GetValue(SaveAsFilenameProperty); }
            set
            {
                SetValue(SaveAsFilenameProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String SaveAsFileExt
        {
            get { return (String)GetValue(SaveAsFileExtProperty); }
            set
            {
                SetValue(SaveAsFileExtProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String OrSelectExistingFileText
        {
            get { return (String)GetValue(OrSelectExistingFileTextProperty); }
            set
            {
                SetValue(OrSelectExistingFileTextProperty, value);
                NotifyPropertyChanged();
            }
        }

        public SelectionScreenType DialogType
        {
            get { return (SelectionScreenType)GetValue(DialogTypeProperty); }
            // Switching modes shows or hides the save-name field. It replaces the header and
            // description only if they still hold the other mode's default text. So a caller-set
            // custom header survives the switch, while the load default "becomes" the save default
            // and back. This logic runs only when code sets DialogType through this property, not
            // when XAML sets it.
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

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Backed by a plain field rather than a dependency property. Bindings learn of changes
        /// only through the PropertyChanged raise in its setter.
        /// </summary>
        private Visibility m_SaveFileNameVisibility = Visibility.Collapsed;
        public Visibility SaveFileNameVisibility
        {
            get => m_SaveFileNameVisibility;
            set
            {
                m_SaveFileNameVisibility = value;
                NotifyPropertyChanged();
            }
        }

        public String SaveAsOkayButtonLabel
        {
            get { return (String)GetValue(SaveAsOkayButtonLabelProperty); }
            set
            {
                SetValue(SaveAsOkayButtonLabelProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String SaveAsOkayButtonTooltip
        {
            get { return (String)GetValue(SaveAsOkayButtonTooltipProperty); }
            set
            {
                SetValue(SaveAsOkayButtonTooltipProperty, value);
                NotifyPropertyChanged();
            }
        }

        #endregion Dependency Values

        #region Save As Event

        /// <summary>
        /// Handlers return a Task, but the click handler below does not await it. The click returns
        /// once the handler reaches its first incomplete await.
        /// </summary>
        public delegate Task SaveAsHandler(Object sender, List<DeviceFileInfo> saveAsFileInfo);
        public event SaveAsHandler OnSaveAsClick;

        private void SaveAsOkay_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Unlike Remove and Download, this passes the SelectionItemList instance itself, not a
            // copy and not the user's selection.
            Dispatcher.Invoke(() =>
            {
                if (OnSaveAsClick != null) OnSaveAsClick?.Invoke(this, SelectionItemList);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion Save As Event

        #region Dependency Selection Values

        private List<DeviceFileInfo> m_lstSelectionItems = new List<DeviceFileInfo>();
        /// <summary>
        /// A null assignment is replaced by an empty list, so readers never see null. Each
        /// assignment also notifies ObservableSelectionList, whose getter builds a fresh
        /// collection. That makes bound views rebuild from the new items, and the button states are
        /// then recomputed against the ListView's current selection.
        /// </summary>
        public List<DeviceFileInfo> SelectionItemList
        {
            get => m_lstSelectionItems;
            set
            {
                if (value != null)
                {
                    m_lstSelectionItems = value;
                }
                else
                {
                    m_lstSelectionItems = new List<DeviceFileInfo>();
                }

                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ObservableSelectionList));
                UpdateButtonEnabledState();
            }
        }

        /// <summary>
        /// UpdateSelection clears and refills this same list instance in place. Anyone holding a
        /// reference to it sees each change, but no PropertyChanged is raised for those in-place
        /// edits.
        /// </summary>
        private List<DeviceFileInfo> m_lstSelectedItems = new List<DeviceFileInfo>();
        public List<DeviceFileInfo> SelectedItemList
        {
            get => m_lstSelectedItems;
            set
            {
                m_lstSelectedItems = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Returns a new snapshot of the selection items on every read, so changes to the
        /// underlying list appear only after PropertyChanged is raised for this property.
        /// </summary>
        public ObservableCollection<DeviceFileInfo> ObservableSelectionList
        {
            get => new ObservableCollection<DeviceFileInfo>(m_lstSelectionItems);
        }

        #endregion Dependency Selection Values

        #region File Selection Event

        public delegate Task FileSelectedHandler(Object sender, DeviceFileInfo selectedItem);
        public event FileSelectedHandler OnItemSelected;

        /// <summary>
        /// Expects to be wired to ListViewItem events; the cast throws for any other sender. Items
        /// whose content is not a DeviceFileInfo are ignored. InvokeAsync with an async lambda
        /// yields an operation whose result is the lambda's Task. The first await unwraps that
        /// Task, and the second waits for the handler to finish. With several subscribers, only the
        /// Task returned by the last one is awaited.
        /// </summary>
        private async void ItemSelection_ClickAsync(Object sender, MouseButtonEventArgs e)
        {
            DeviceFileInfo selectedItem = ((ListViewItem)sender).Content as DeviceFileInfo;
            if (null != selectedItem)
            {
                await await Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelected != null) await OnItemSelected?.Invoke(this, selectedItem);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private async void ItemSelection_KeyDownAsync(Object sender, KeyEventArgs e)
        {
            // Only the Return key opens the focused item; every other key falls through untouched.
            if (e.Key != Key.Return) return;

            DeviceFileInfo selectedItem = ((ListViewItem)sender).Content as DeviceFileInfo;
            if (null != selectedItem)
            {
                await await Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelected != null) await OnItemSelected?.Invoke(this, selectedItem);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
        #endregion File Selection Event

        #region Cancel Selection Event

        public String CancelButtonLabel
        {
            get { return (String)GetValue(CancelButtonLabelProperty); }
            set
            {
                SetValue(CancelButtonLabelProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String CancelButtonTooltip
        {
            get { return (String)GetValue(CancelButtonTooltipProperty); }
            set
            {
                SetValue(CancelButtonTooltipProperty, value);
                NotifyPropertyChanged();
            }
        }

        public event RoutedEventHandler OnCancelClick;

        /// <summary>
        /// Passes on the original button sender and routed arguments unchanged, so subscribers see
        /// the click exactly as WPF raised it.
        /// </summary>
        private void SelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnCancelClick != null) OnCancelClick?.Invoke(sender, e);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion Cancel Selection Event

        #region Remove Selection Event

        public String RemoveButtonLabel
        {
            get { return (String)GetValue(RemoveButtonLabelProperty); }
            set
            {
                SetValue(RemoveButtonLabelProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String RemoveButtonTooltip
        {
            get { return (String)GetValue(RemoveButtonTooltipProperty); }
            set
            {
                SetValue(RemoveButtonTooltipProperty, value);
                NotifyPropertyChanged();
            }
        }

        public delegate Task FilesSelectedHandler(Object sender, List<DeviceFileInfo> selectedItems);
        public event FilesSelectedHandler OnRemoveClick;

        /// <summary>
        /// Hands over a copy of SelectedItemList, so the next selection change, which clears and
        /// refills it, does not alter the list a handler is still working on.
        /// </summary>
        private void SelectionRemove_ClickAsync(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnRemoveClick != null) OnRemoveClick?.Invoke(sender, new List<DeviceFileInfo>(SelectedItemList));
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion Remove Selection Event

        #region Download Selection Event

        public String DownloadButtonLabel
        {
            get { return (String)GetValue(DownloadButtonLabelProperty); }
            set
            {
                SetValue(DownloadButtonLabelProperty, value);
                NotifyPropertyChanged();
            }
        }

        public String DownloadButtonTooltip
        {
            get { return (String)GetValue(DownloadButtonTooltipProperty); }
            set
            {
                SetValue(DownloadButtonTooltipProperty, value);
                NotifyPropertyChanged();
            }
        }

        public event FilesSelectedHandler OnDownloadClick;

        /// <summary>
        /// Copies SelectedItemList for the same reason as Remove, so a later selection change
        /// cannot alter the list the handler receives.
        /// </summary>
        private void SelectionDownload_ClickAsync(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnDownloadClick != null) OnDownloadClick?.Invoke(sender, new List<DeviceFileInfo>(SelectedItemList));
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #endregion Download Selection Event

        #region Helper

        private void SelectionListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the list becomes visible. It re-announces SelectionItemList so
            // bindings refresh. Resetting SelectedIndex to -1 clears any leftover selection and
            // fires SelectionChanged, which updates the selection and the buttons. When nothing
            // was selected, no SelectionChanged fires, so the buttons are disabled directly.
            if ((Boolean)e.NewValue)
            {
                NotifyPropertyChanged(nameof(SelectionItemList));
                if (SelectionListView.SelectedItem != null) SelectionListView.SelectedIndex = -1;
                if (SelectionListView.SelectedItems.Count == 0)
                {
                    SelectionRemoveButton.IsEnabled = false;
                    SelectionDownloadButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// UpdateSelection must run before UpdateButtonEnabledState so that SelectedItemList
        /// matches the ListView. However, the button check itself reads the ListView's
        /// SelectedItems directly.
        /// </summary>
        private void SelectionListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelection();
            UpdateButtonEnabledState();

        }

        /// <summary>
        /// Remove is allowed for any non-empty selection; Download only when every selected item is
        /// a SeatMatDeviceFile whose MasterDataId equals the active person's id.
        /// </summary>
        public void UpdateButtonEnabledState()
        {
            // The active id is turned into a string once per call and compared with each selected
            // seat-mat file's MasterDataId.
            String activeDataId = ((VisuPressApp)System.Windows.Application.Current).CurrentMasterDataCollection.ActiveDataId.ToString();

            if (SelectionListView.SelectedItems.Count == 0)
            {
                SelectionRemoveButton.IsEnabled = false;
                SelectionDownloadButton.IsEnabled = false;
            }
            else
            {
                bool haveUnMatchingPlantaPressFile = false;

                // A single disqualifying item disables Download for the whole selection. For
                // example, selecting one matching SeatMat file and one PlantaPress file leaves
                // Remove enabled but Download disabled. Items of any other type neither block nor
                // allow Download.
                foreach (var selectedItem in SelectionListView.SelectedItems)
                {
                    if (selectedItem is PlantaPressDeviceFile)
                    {
                        haveUnMatchingPlantaPressFile = true;
                    }
                    else
                    if (selectedItem is SeatMatDeviceFile selectedSeatMatDeviceFile)
                    {
                        // Exact match: an active id of "12" does not match a MasterDataId of
                        // "112".
                        if (!String.Equals(selectedSeatMatDeviceFile.MasterDataId, activeDataId))
                        {
                            haveUnMatchingPlantaPressFile = true;
                        }
                    }
                }

                SelectionRemoveButton.IsEnabled = true;

                if (haveUnMatchingPlantaPressFile)
                {
                    SelectionDownloadButton.IsEnabled = false;
                }
                else
                {
                    SelectionDownloadButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds SelectedItemList from the ListView's current selection, in the ListView's
        /// order. Only PlantaPressDeviceFile and SeatMatDeviceFile items are kept, and any other
        /// selected object is dropped. Because the list is cleared first, a previous selection
        /// never lingers after the user deselects everything.
        /// </summary>
        public void UpdateSelection()
        {
            SelectedItemList.Clear();

            foreach (var selectedItem in SelectionListView.SelectedItems)
            {
                if (selectedItem is PlantaPressDeviceFile ppFileItem)
                {
                    SelectedItemList.Add(ppFileItem);
                }
                else
                if (selectedItem is SeatMatDeviceFile spFileItem)
                {
                    SelectedItemList.Add(spFileItem);
                }
            }
        }

        #endregion Helper
    }
}

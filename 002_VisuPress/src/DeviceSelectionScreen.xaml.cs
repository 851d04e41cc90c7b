using FtdiCommunication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisuPress
{
    /// <summary>
    /// UserControl for selecting USB devices from a list of connected USB devices.
    /// The usercontrol is designed to be displayed as a modal dialog, but the close function have to
    /// be called from main window by dialog parent showing method.
    /// </summary>
    public partial class DeviceSelectionScreen : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region member variables

        // The list of elements shown to the user
        private List<FTDI_USBDeviceInfo> m_lstSelectionItems = new List<FTDI_USBDeviceInfo>();

        #endregion member variables

        /// <summary>
        /// DataContext is the control itself, so the XAML bindings resolve against these properties
        /// directly.
        /// </summary>
        public DeviceSelectionScreen(string name)
        {
            InitializeComponent();
            this.DataContext = this;
            this.Name = name;
        }

        #region Dependency Properties

        public static readonly DependencyProperty ScreenHeaderTextProperty =
           DependencyProperty.Register("ScreenHeaderText", typeof(string), typeof(DeviceSelectionScreen));

        public string ScreenHeaderText
        {
            get
            {
                return (string)GetValue(ScreenHeaderTextProperty);
            }
            set
            {
                this.SetValue(ScreenHeaderTextProperty, value);
                // SetValue already notifies dependency property bindings; this extra event also
                // serves INotifyPropertyChanged listeners.
                NotifyPropertyChanged("ScreenHeaderText");
            }
        }

        public static readonly DependencyProperty SelectionDescriptionTextProperty =
           DependencyProperty.Register("SelectionDescriptionText", typeof(string), typeof(DeviceSelectionScreen));

        public string SelectionDescriptionText
        {
            get
            {
                return (string)GetValue(SelectionDescriptionTextProperty);
            }
            set
            {
                this.SetValue(SelectionDescriptionTextProperty, value);
                NotifyPropertyChanged("SelectionDescriptionText");
            }
        }

        #endregion Dependency Properties

        #region Properties

        /// <summary>
        /// This is the collection the listview is bound to.
        /// </summary>
        public List<FTDI_USBDeviceInfo> SelectionItemList
        {
            get
            {
                return m_lstSelectionItems;
            }

            set
            {
                // A null assignment becomes an empty list, so ObservableSelectionList never wraps
                // null.
                if (value != null)
                {
                    m_lstSelectionItems = value;
                }
                else
                {
                    m_lstSelectionItems = new List<FTDI_USBDeviceInfo>();
                }

                NotifyPropertyChanged("SelectionItemList");
                // The list view binds to ObservableSelectionList, which is rebuilt from the list
                // on every read; only replacing the whole list, not changing it in place,
                // refreshes the view.
                NotifyPropertyChanged("ObservableSelectionList");
            }
        }

        public ObservableCollection<FTDI_USBDeviceInfo> ObservableSelectionList
        {
            get
            {
                // A new snapshot on every get: later edits to the list do not reach the view until
                // SelectionItemList is assigned again.
                return new ObservableCollection<FTDI_USBDeviceInfo>(m_lstSelectionItems);
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Returns a Task so the handler can be awaited; with several subscribers, only the Task of
        /// the last one is awaited.
        /// </summary>
        public delegate Task NotifyItemSelectedHandler(Object selectedItem);

        public event NotifyItemSelectedHandler OnItemSelected;

        /// <summary>
        /// Callback for a left mouse button press on an item. Forwards the clicked
        /// device to the subscribers of the item selected event.
        /// </summary>
        /// <param name="sender">The list view item which was clicked.</param>
        /// <param name="e">Event arguments.</param>
        private async void ItemSelection_ClickAsync(object sender, MouseButtonEventArgs e)
        {
            // Get selected item
            FTDI_USBDeviceInfo item = ((ListViewItem)sender).Content as FTDI_USBDeviceInfo;

            if (item != null)
            {
                // Queued on the dispatcher at Normal priority so the subscriber runs after the
                // current input event has been handled.
                await await Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelected != null)
                    {
                        await OnItemSelected?.Invoke(item);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Callback to handle the keyboard input for the device list.
        /// </summary>
        /// <param name="sender">The list view item which has the focus.</param>
        /// <param name="e">Event arguments - used to get the pressed key.</param>
        private async void ItemSelection_KeyDownAsync(object sender, KeyEventArgs e)
        {
            // Do not handle it - here we process only return commands
            if (e.Key != Key.Return)
            {
                // Only Return confirms a choice; every other key is left to the list view for
                // navigation.
                return;
            }

            // Get selected item
            FTDI_USBDeviceInfo item = ((ListViewItem)sender).Content as FTDI_USBDeviceInfo;

            if (item != null)
            {
                await await Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelected != null)
                    {
                        await OnItemSelected?.Invoke(item);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Callback for cancel button to close screen.
        /// </summary>
        /// <param name="sender">Calling object.</param>
        /// <param name="e">Arguments.</param>
        private void SelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Ensure that this is called in the given context
            this.Dispatcher.Invoke(() =>
            {
                // Notify external of close
                if (OnCancelClick != null)
                {
                    // Raised synchronously through Dispatcher.Invoke, so the host's close logic
                    // has finished before this click handler returns.
                    OnCancelClick(sender, e);
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        #region CancelButton

        /// <summary>
        /// Label for the cancel button.
        /// </summary>
        public string CancelButtonLabel
        {
            get
            {
                return (string)GetValue(CancelButtonLabelProperty);
            }
            set
            {
                this.SetValue(CancelButtonLabelProperty, value);
                NotifyPropertyChanged("CancelButtonLabel");
            }
        }
        /// <summary>
        /// Dependency property which encapsulates the label for the cancel button.
        /// </summary>
        public static readonly DependencyProperty CancelButtonLabelProperty =
           DependencyProperty.Register("CancelButtonLabel", typeof(string), typeof(DeviceSelectionScreen));

        /// <summary>
        /// Tooltip for the cancel button.
        /// </summary>
        public string CancelButtonTooltip
        {
            get
            {
                return (string)GetValue(CancelButtonTooltipProperty);
            }
            set
            {
                this.SetValue(CancelButtonTooltipProperty, value);
                NotifyPropertyChanged("CancelButtonTooltip");
            }
        }
        /// <summary>
        /// Dependency property which encapsulates the tooltip for the cancel button.
        /// </summary>
        public static readonly DependencyProperty CancelButtonTooltipProperty =
           DependencyProperty.Register("CancelButtonTooltip", typeof(string), typeof(DeviceSelectionScreen));

        /// <summary>
        /// Event will be fired when the user clicks on cancel button.
        /// </summary>
        public event RoutedEventHandler OnCancelClick;

        #endregion CancelButton

        #endregion Events

        /// <summary>
        /// Callback for visibility changed to clear the current selection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectionListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reset the chosen item
            if (this.SelectionListView.SelectedItem != null)
            {
                // Clears the selection whenever visibility changes, so the previous device is not
                // shown highlighted when the dialog opens again.
                this.SelectionListView.SelectedIndex = -1;
            }
        }
    }
}

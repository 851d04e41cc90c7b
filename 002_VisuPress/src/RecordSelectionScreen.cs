/*
 * Provides a WPF panel that lists RecordInfo items for the user to pick, with header, description
 * and cancel texts set by the host. The list is held in a private field exposed as
 * SelectionItemList, while ObservableSelectionList is a fresh copy built from that field on each
 * read, so bindings to it refresh only when the list is reassigned. A mouse event or the Return
 * key on an item, or the Open context menu entry, raises OnItemSelectedAction with Open; the
 * Delete entry raises it with Delete. These handlers await the subscriber's Task on the
 * dispatcher, and cancel is forwarded to OnCancelClick; the screen itself never opens or deletes
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MeasuringComponents;

namespace VisuPress
{

    /// <summary>
    /// Represents the dialog for selection of a Visupress plugin record.
    /// </summary>
    public partial class RecordSelectionScreen : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the screen header text dependency property.
        /// </summary>
        public static readonly DependencyProperty ScreenHeaderTextProperty = 
            DependencyProperty.Register("ScreenHeaderText", typeof(string), typeof(RecordSelectionScreen));

        /// <summary>
        /// Identifies the selection description text dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionDescriptionTextProperty = 
            DependencyProperty.Register("SelectionDescriptionText", typeof(string), typeof(RecordSelectionScreen));

        /// <summary>
        /// Identifies the cancel button label dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelButtonLabelProperty = 
            DependencyProperty.Register("CancelButtonLabel", typeof(string), typeof(RecordSelectionScreen));

        /// <summary>
        /// Identifies the cancel button tooltip dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelButtonTooltipProperty = 
            DependencyProperty.Register("CancelButtonTooltip", typeof(string), typeof(RecordSelectionScreen));

        #endregion
        #region Other Private Variables

        /// <summary>
        /// Never null: starts empty and the SelectionItemList setter replaces null with a new empty
        /// list, so readers of either list property need no null check.
        /// </summary>
        private List<RecordInfo> m_lstSelectionItems = new List<RecordInfo>();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the explicit name the setters pass, or the caller's member
        /// name when called without one; nothing happens with no subscribers.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Handler for an action on a selected item.
        /// </summary>
        /// <param name="selectedItem">The selected item.</param>
        /// <param name="action">The action to perform.</param>
        public delegate Task NotifyItemSelectedActionHandler(object selectedItem, RecordSelectionScreenAction action);

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="RecordSelectionScreen"/> class.
        /// </summary>
        /// <param name="name">The name of the screen.</param>
        public RecordSelectionScreen(string name)
        {
            InitializeComponent();

            // DataContext is set to the control itself after InitializeComponent, so markup
            // bindings without an explicit source resolve to this control's properties.
            DataContext = this;
            Name = name;
        }
        #endregion
        #region Properties
        #region Headline

        /// <summary>
        /// Gets or sets the screen headline text.
        /// </summary>
        public string ScreenHeaderText
        {
            get { return (string)GetValue(ScreenHeaderTextProperty); }
            set
            {
                // Assigning through this setter raises PropertyChanged; a value written to the
                // dependency property directly skips it.
                SetValue(ScreenHeaderTextProperty, value);
                NotifyPropertyChanged("ScreenHeaderText");
            }
        }
        #endregion
        #region Selection description

        /// <summary>
        /// Gets or sets the selection description text.
        /// </summary>
        public string SelectionDescriptionText
        {
            get { return (string)GetValue(SelectionDescriptionTextProperty); }
            set
            {
                SetValue(SelectionDescriptionTextProperty, value);
                NotifyPropertyChanged("SelectionDescriptionText");
            }
        }
        #endregion
        #region Selection list

        /// <summary>
        /// Gets or sets the selection item list.
        /// </summary>
        public List<RecordInfo> SelectionItemList
        {
            get
            {
                // Returns the stored list itself, not a copy: adding or removing items through it
                // raises no notification, and a copy already read from ObservableSelectionList
                // stays stale until this property is reassigned.
                return m_lstSelectionItems;
            }

            set
            {
                // For example, assigning null stores a new empty list, and the two notifications
                // below make a bound view show zero items instead of keeping the old ones.
                if (value != null)
                {
                    m_lstSelectionItems = value;
                }
                else
                {
                    m_lstSelectionItems = new List<RecordInfo>();
                }

                // Both names are raised because ObservableSelectionList is computed from the same
                // field and its bindings would otherwise not re-read it.
                NotifyPropertyChanged("SelectionItemList");
                NotifyPropertyChanged("ObservableSelectionList");
            }
        }

        public ObservableCollection<RecordInfo> ObservableSelectionList
        {
            get
            {
                // Builds a new collection on every read; the ObservableCollection copies the
                // list's items at that moment, so later changes to the list do not reach an
                // instance already handed out.
                return new ObservableCollection<RecordInfo>(this.m_lstSelectionItems);
            }
        }
        #endregion
        #region Selection item

        /// <summary>
        /// Notification for selecting an item from the selection list, to open or delete it.
        /// </summary>
        public event NotifyItemSelectedActionHandler OnItemSelectedAction;
        /// <summary>
        /// Expects the sender to be a ListViewItem, since the direct cast throws for any other
        /// sender; content that is not a RecordInfo is ignored. This path only ever requests Open.
        /// </summary>
        private async void ItemSelection_ClickAsync(object sender, MouseButtonEventArgs e)
        {
            RecordInfo selectedItem = ((ListViewItem)sender).Content as RecordInfo;
            if (selectedItem != null)
            {
                // InvokeAsync with an async lambda yields an operation whose result is the
                // lambda's Task: the first await gets that Task once the lambda has run to its
                // first pending await, the second waits until the subscriber's Task completes. As
                // the event is a multicast delegate returning Task, several subscribers are all
                // called but only the last one's Task is awaited.
                await await Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelectedAction != null)
                    {
                        await OnItemSelectedAction(selectedItem, RecordSelectionScreenAction.Open);
                    }
                }, DispatcherPriority.Normal);
            }
        }

        private async void ItemSelection_KeyDownAsync(object sender, KeyEventArgs e)
        {
            // Only Return opens the item; any other key returns at once, and e.Handled is never
            // set on either path.
            if (e.Key != Key.Return)
                return;

            RecordInfo selectedItem = ((ListViewItem)sender).Content as RecordInfo;
            if (selectedItem != null)
            {
                // Same double await as the mouse path, so the handler finishes only after the
                // subscriber's Task does.
                await await Dispatcher.InvokeAsync(async () =>
                {
                    if (OnItemSelectedAction != null)
                    {
                        await OnItemSelectedAction(selectedItem, RecordSelectionScreenAction.Open);
                    }
                }, DispatcherPriority.Normal);
            }
        }
        #endregion
        #region Cancel button

        /// <summary>
        /// Gets or sets the label of the cancel button.
        /// </summary>
        public string CancelButtonLabel
        {
            get { return (string)GetValue(CancelButtonLabelProperty); }
            set
            {
                SetValue(CancelButtonLabelProperty, value);
                NotifyPropertyChanged("CancelButtonLabel");
            }
        }

        /// <summary>
        /// Gets or sets the tooltip of the cancel button.
        /// </summary>
        public string CancelButtonTooltip
        {
            get { return (string)GetValue(CancelButtonTooltipProperty); }
            set
            {
                SetValue(CancelButtonTooltipProperty, value);
                NotifyPropertyChanged("CancelButtonTooltip");
            }
        }

        /// <summary>
        /// Notification for clicking on the cancel button.
        /// </summary>
        public event RoutedEventHandler OnCancelClick;
        private void SelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Forwards the cancel click unchanged and synchronously on the dispatcher at Normal
            // priority; hiding the screen is left to OnCancelClick subscribers, and without one
            // the click does nothing.
            Dispatcher.Invoke(() =>
            {
                if (OnCancelClick != null)
                {
                    OnCancelClick(sender, e);
                }
            }, DispatcherPriority.Normal);
        }
        #endregion
        #region Visibility

        private void SelectionListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged fires on both hiding and showing, so the highlighted item is
            // cleared each time and SelectedIndex -1 means no selection. For example, a record
            // selected before the screen was hidden is no longer selected when it is shown again.
            if (SelectionListView.SelectedItem != null)
                SelectionListView.SelectedIndex = -1;
        }
        #endregion
        #endregion
        #region Context menu event handler

        private async void Open_Click(object sender, RoutedEventArgs e)
        {
            // The chain of checks expects the menu item's CommandParameter to hold its ContextMenu
            // and that menu's PlacementTarget to be exactly a ListView, compared with GetType so a
            // subclass fails; if any check fails the click does nothing.
            if (sender is MenuItem menuItem)
            {
                if (menuItem.CommandParameter is ContextMenu contextMenu)
                {
                    if (contextMenu != null)
                    {
                        if (contextMenu.PlacementTarget != null)
                        {
                            if (contextMenu.PlacementTarget.GetType() == typeof(ListView))
                            {
                                // Takes the list's current SelectedItem, not the row under the
                                // pointer; the direct cast throws if a non-null item is not a
                                // RecordInfo, and with nothing selected the click is ignored.
                                RecordInfo selectedItem = (RecordInfo)((ListView)contextMenu.PlacementTarget).SelectedItem;
                                if (selectedItem != null)
                                {
                                    // Awaited twice, as in the item click path, so the
                                    // subscriber's Task completes before the handler returns.
                                    await await Dispatcher.InvokeAsync(async () =>
                                    {
                                        if (OnItemSelectedAction != null)
                                        {
                                            await OnItemSelectedAction(selectedItem, RecordSelectionScreenAction.Open);
                                        }
                                    }, DispatcherPriority.Normal);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as Open_Click but reports Delete; nothing is removed here, and an
        /// ObservableSelectionList copy already read keeps the record until the SelectionItemList
        /// setter raises the notification that makes bindings re-read it.
        /// </summary>
        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                if (menuItem.CommandParameter is ContextMenu contextMenu)
                {
                    if (contextMenu != null)
                    {
                        if (contextMenu.PlacementTarget != null)
                        {
                            if (contextMenu.PlacementTarget.GetType() == typeof(ListView))
                            {
                                RecordInfo selectedItem = (RecordInfo)((ListView)contextMenu.PlacementTarget).SelectedItem;
                                if (selectedItem != null)
                                {
                                    await await Dispatcher.InvokeAsync(async () =>
                                    {
                                        if (OnItemSelectedAction != null)
                                        {
                                            await OnItemSelectedAction(selectedItem, RecordSelectionScreenAction.Delete);
                                        }
                                    }, DispatcherPriority.Normal);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}

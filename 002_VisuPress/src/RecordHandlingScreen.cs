/*
 * Provides a reusable WPF panel with a header and three click handlers (fast save, device save,
 * cancel) whose texts and tooltips the host supplies through string dependency properties. The
 * control is its own DataContext, so its markup binds directly to these properties, and each
 * setter both stores the value and raises PropertyChanged. Button clicks do no work themselves:
 * each is forwarded unchanged to a public event on the control's dispatcher, leaving saving and
 * closing to whoever subscribes. Texts not assigned after construction stay null.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VisuPress
{
    /// <summary>
    /// Represents the record handling dialog menu.
    /// </summary>
    public partial class RecordHandlingScreen : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with no metadata, so each of these string properties defaults to null and has
        /// no change callback; the only change notification is the one the CLR setters raise.
        /// </summary>
        public static readonly DependencyProperty ScreenHeaderTextProperty = 
            DependencyProperty.Register("ScreenHeaderText", typeof(string), typeof(RecordHandlingScreen));

        public static readonly DependencyProperty FastSaveButtonLabelProperty = 
            DependencyProperty.Register("FastSaveButtonLabel", typeof(string), typeof(RecordHandlingScreen));

        public static readonly DependencyProperty FastSaveButtonTooltipProperty = 
            DependencyProperty.Register("FastSaveButtonTooltip", typeof(string), typeof(RecordHandlingScreen));

        public static readonly DependencyProperty DeviceSaveButtonLabelProperty = 
            DependencyProperty.Register("DeviceSaveButtonLabel", typeof(string), typeof(RecordHandlingScreen));

        public static readonly DependencyProperty DeviceSaveButtonTooltipProperty = 
            DependencyProperty.Register("DeviceSaveButtonTooltip", typeof(string), typeof(RecordHandlingScreen));

        public static readonly DependencyProperty CancelButtonLabelProperty = 
            DependencyProperty.Register("CancelButtonLabel", typeof(string), typeof(RecordHandlingScreen));

        public static readonly DependencyProperty CancelButtonTooltipProperty = 
            DependencyProperty.Register("CancelButtonTooltip", typeof(string), typeof(RecordHandlingScreen));

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; the setters below pass their names
        /// explicitly, while a call without an argument takes the calling member's name. With no
        /// subscribers nothing happens.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public RecordHandlingScreen(string name)
        {
            // InitializeComponent builds the markup first; then setting DataContext to the control
            // itself makes bindings with no explicit source resolve against its own properties.
            InitializeComponent();
            DataContext = this;
            Name = name;
        }
        #endregion

        #region Headline
        public string ScreenHeaderText
        {
            get { return (string)GetValue(ScreenHeaderTextProperty); }
            set
            {
                // Values written straight to the dependency property, for example through a
                // binding or SetValue, skip this setter, so PropertyChanged is raised only when
                // the CLR property is assigned.
                SetValue(ScreenHeaderTextProperty, value);
                NotifyPropertyChanged("ScreenHeaderText");
            }
        }
        #endregion
        #region Fast save button
        /// <summary>
        /// The label for the fast save button.
        /// </summary>
        public string FastSaveButtonLabel
        {
            get { return (string)GetValue(FastSaveButtonLabelProperty); }
            set
            {
                SetValue(FastSaveButtonLabelProperty, value);
                NotifyPropertyChanged("FastSaveButtonLabel");
            }
        }

        /// <summary>
        /// The tooltip of the fast save button.
        /// </summary>
        public string FastSaveButtonTooltip
        {
            get { return (string)GetValue(FastSaveButtonTooltipProperty); }
            set
            {
                SetValue(FastSaveButtonTooltipProperty, value);
                NotifyPropertyChanged("FastSaveButtonTooltip");
            }
        }

        /// <summary>
        /// Notification for clicking on the fast save button.
        /// </summary>
        public event RoutedEventHandler OnFastSaveClick;
        /// <summary>
        /// Re-raises the click as OnFastSaveClick with the original sender and arguments, so
        /// subscribers see the clicked button; Dispatcher.Invoke runs this at Normal priority and
        /// returns only after every subscriber has returned. With no subscriber the click is
        /// silently dropped.
        /// </summary>
        private void FastSaveButton_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnFastSaveClick != null)
                {
                    OnFastSaveClick(sender, e);
                }
            }, DispatcherPriority.Normal);
        }
        #endregion
        #region Device save button
        
        /// <summary>
        /// The label for the device save button.
        /// </summary>
        public string DeviceSaveButtonLabel
        {
            get { return (string)GetValue(DeviceSaveButtonLabelProperty); }
            set
            {
                SetValue(DeviceSaveButtonLabelProperty, value);
                NotifyPropertyChanged("DeviceSaveButtonLabel");
            }
        }

        /// <summary>
        /// The tooltip of the device save button.
        /// </summary>
        public string DeviceSaveButtonTooltip
        {
            get { return (string)GetValue(DeviceSaveButtonTooltipProperty); }
            set
            {
                SetValue(DeviceSaveButtonTooltipProperty, value);
                NotifyPropertyChanged("DeviceSaveButtonTooltip");
            }
        }

        /// <summary>
        /// Notification for clicking on the device save button.
        /// </summary>
        public event RoutedEventHandler OnDeviceSaveClick;
        /// <summary>
        /// Same forwarding as the fast save click, to OnDeviceSaveClick; because the original
        /// sender is kept, one handler attached to both save events can still tell them apart by
        /// sender.
        /// </summary>
        private void DeviceSaveButton_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnDeviceSaveClick != null)
                {
                    OnDeviceSaveClick(sender, e);
                }
            }, DispatcherPriority.Normal);
        }
        #endregion
        #region Cancel button

        /// <summary>
        /// The label for the cancel button.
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
        /// The tooltip of the cancel button.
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
        /// <summary>
        /// Forwards the cancel click to OnCancelClick in the same way; the control neither hides
        /// nor resets itself, so closing the dialog is up to the subscriber.
        /// </summary>
        private void SaveRecordCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnCancelClick != null)
                {
                    OnCancelClick(sender, e);
                }
            }, DispatcherPriority.Normal);
        }
        #endregion
    }
}

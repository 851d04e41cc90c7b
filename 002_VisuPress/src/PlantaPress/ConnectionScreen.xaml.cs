/*
 * Shows connection state indicators for the SOCI and RSSI icons, a disturbed flag and a
 * connection-state tooltip, all through dependency properties, and lets the user pick and activate
 * a device set configuration for the current patient. Every setter raises PropertyChanged, and the
 * control is its own DataContext, so XAML bindings follow the values. Host code calls
 * InitDeviceSetConfigFeature with the USB master's connection state. That call builds the
 * configuration list, either from the patient's stored configuration or by querying the base
 * station through the app-wide connection manager, and preselects the last used entry. A combo box
 * selection then activates the chosen entry on the base station, recolors the device LEDs and
 * saves the patient record when its stored configuration string changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaktionslogik für ConnectionScreen.xaml
    /// </summary>
    public partial class ConnectionScreen : UserControl, INotifyPropertyChanged, IPlantaPressConnectionScreen
    {
        #region Private Member

        /// <summary>
        /// Patient record that CurrentMasterData returns only while the app-wide collection has no
        /// active id (Guid.Empty); otherwise the collection's active entry is used and this field
        /// is ignored.
        /// </summary>
        private HumanPatientData  m_CurrentPatientData;

        /// <summary>
        /// Backing field for ShowForRecordDownload; this class reads and writes it only through
        /// that property.
        /// </summary>
        private bool m_bShowForRecordDownload = false;
        
        /// <summary>
        /// Value IsUSBMasterConnected held before its last real change; it is updated only when the
        /// value actually changes, and InitDeviceSetConfigFeature compares its argument against it.
        /// </summary>
        private bool m_bUSBMasterWasConnected = false;
        /// <summary>
        /// Current USB master state as last assigned; it decides whether configurations come from
        /// the base station and which label and tooltip texts are shown.
        /// </summary>
        private bool m_bUSBMasterIsConnected  = false;

        /// <summary>
        /// Configuration recorded as last used for the patient; the setter compares by reference,
        /// so assigning a new but equal container still counts as a change.
        /// </summary>
        DeviceSetConfigContainer m_LastUsedDevSetConfig = null;
        /// <summary>
        /// Pending-save flag, set when an assignment to LastUsedDevSetConfig altered the patient's
        /// stored configuration string, and cleared only just before the patient record is saved in
        /// the selection handler.
        /// </summary>
        private bool m_bLastUsedDevSetConfigChanged = false;

        #endregion Private Member

        #region UI Eigenschaften, Methoden & Events

        #region PropertyChanged-Event

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed; most callers
        /// here pass names explicitly, including names of computed properties so their bindings
        /// re-read them.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Forwards the icon table of the main window logic, so XAML and this class index the same
        /// array.
        /// </summary>
        public static string[] SOCI_ICONS
        {
            get { return VisuPressMainWindowBusinessLogic.SOCI_ICONS; }
        }

        /// <summary>
        /// Client identifiers passed to the LED blink color calls in
        /// SetCurrentDeviceSetConfigBaseColor; hosts can replace them before colors are applied.
        /// </summary>
        public string CLIENT0ID { get; set; } = "Client0";
        public string CLIENT1ID { get; set; } = "Client1";

        #endregion

        #region Constructor

        /// <summary>
        /// Parameterless form is for embedding: no margin, header and Okay/Cancel buttons
        /// collapsed, and the style dictionary is merged into this control's own resources.
        /// </summary>
        public ConnectionScreen()
        {
            InitializeComponent();

            BuildVariant.AddResourceDictionaryToFrameworkElementResources(this, "VisuPressStyleDictionary.xaml");

            MainGrid.Margin = new Thickness(0);
            MainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            ConnectionScreenHeader.Visibility = Visibility.Collapsed;
            ButtonGrid.Visibility             = Visibility.Collapsed;

            // SetValue is used instead of the DisturbedFlag_Visibility setter because that setter
            // drops writes while the header's connection-state flag is not visible.
            SetValue(DisturbedFlag_VisibilityProperty, Visibility.Collapsed);
            RSSIFlag_Visibility             = Visibility.Collapsed;
            SOCIFlag_Visibility             = Visibility.Collapsed;

            // Indicators start neutral with a white color, a fixed icon and the no-information
            // tooltip until real values are assigned.
            SOCI_Color          = Colors.White;
            SOCI_Icon           = SOCI_ICONS[11];
            SOCI_IconTooltip    = Properties.VisuPressMainWindow.NoInformationAvailable;

            RSSI_Color          = Colors.White;
            RSSI_Icon           = "\uEB60";
            RSSI_IconTooltip    = Properties.VisuPressMainWindow.NoInformationAvailable;

            // Lets bindings read the feature switch once setup is done; the Loaded handler raises
            // it again.
            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");

            // The control is its own binding source, so XAML bindings resolve against the
            // properties below.
            DataContext = this;
        }

        /// <summary>
        /// Named form is for a standalone dialog: a margin of 10 with the header and Okay/Cancel
        /// buttons visible. Unlike the parameterless constructor, it does not merge the style
        /// dictionary.
        /// </summary>
        public ConnectionScreen(string name)
        {
            InitializeComponent();
            this.Name = name;

            MainGrid.Margin = new Thickness(10);
            MainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            ConnectionScreenHeader.Visibility = Visibility.Visible;
            ButtonGrid.Visibility             = Visibility.Visible;

            // Bypasses the guarded DisturbedFlag_Visibility setter, as in the other constructor.
            SetValue(DisturbedFlag_VisibilityProperty, Visibility.Collapsed);
            RSSIFlag_Visibility      = Visibility.Collapsed;
            SOCIFlag_Visibility      = Visibility.Collapsed;

            SOCI_Color = Colors.White;
            SOCI_Icon = SOCI_ICONS[11];
            SOCI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            RSSI_Color = Colors.White;
            RSSI_Icon = "\uEB60";
            RSSI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");

            DataContext = this;
        }

        #region Loaded-Event
        /// <summary>
        /// Raises the feature-switch notification again on load, so bindings read the app settings
        /// as they are when the control appears.
        /// </summary>
        private void ConnectionScreenDialog_Loaded(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
        }
        #endregion

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Plain auto-property, not a dependency property, so assigning it raises no change
        /// notification; it is passed to ChangeMasterBlinkColor.
        /// </summary>
        public int MASTERID { get; set; } = 0;
        
        /// <summary>
        /// Header text; the setter stores the value and raises PropertyChanged on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public static readonly DependencyProperty ScreenHeaderTextProperty = DependencyProperty.Register(
            "ScreenHeaderText", typeof(string), typeof(ConnectionScreen));
        public string ScreenHeaderText
        {
            get { return (string)GetValue(ScreenHeaderTextProperty); }
            set 
            { 
                SetValue(ScreenHeaderTextProperty, value);
                NotifyPropertyChanged("ScreenHeaderText");
            }
        }

        /// <summary>
        /// Okay and Cancel label and tooltip setters follow the same always-notify pattern as the
        /// header text.
        /// </summary>
        public static readonly DependencyProperty OkayButtonLabelProperty = DependencyProperty.Register(
            "OkayButtonLabel", typeof(string), typeof(ConnectionScreen));
        public string OkayButtonLabel
        {
            get { return (string)GetValue(OkayButtonLabelProperty); }
            set
            {
                SetValue(OkayButtonLabelProperty, value);
                NotifyPropertyChanged("OkayButtonLabel");
            }
        }

        public static readonly DependencyProperty OkayButtonTooltipProperty = DependencyProperty.Register(
            "OkayButtonTooltip", typeof(string), typeof(ConnectionScreen));
        public string OkayButtonTooltip
        {
            get { return (string)GetValue(OkayButtonTooltipProperty); }
            set
            {
                SetValue(OkayButtonTooltipProperty, value);
                NotifyPropertyChanged("OkayButtonTooltip");
            }
        }

        public event RoutedEventHandler  OnOkayClick;
        /// <summary>
        /// Relays the Okay click to OnOkayClick subscribers with the original sender and args;
        /// Dispatcher.Invoke runs the delegate synchronously, inline when already on the UI thread.
        /// </summary>
        private void DeviceConnectionOkay_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (OnOkayClick != null)
                {
                    OnOkayClick?.Invoke(sender, e);
                }
            ;}), DispatcherPriority.Normal);
        }

        public static readonly DependencyProperty CancelButtonLabelProperty = DependencyProperty.Register(
            "CancelButtonLabel", typeof(string), typeof(ConnectionScreen));
        public string CancelButtonLabel
        {
            get { return (string)GetValue(CancelButtonLabelProperty); }
            set
            {
                SetValue(CancelButtonLabelProperty, value);
                NotifyPropertyChanged("CancelButtonLabel");
            }
        }

        public static readonly DependencyProperty CancelButtonTooltipProperty = DependencyProperty.Register(
            "CancelButtonTooltip", typeof(string), typeof(ConnectionScreen));
        public string CancelButtonTooltip
        {
            get { return (string)GetValue(CancelButtonTooltipProperty); }
            set
            {
                SetValue(CancelButtonTooltipProperty, value);
                NotifyPropertyChanged("CancelButtonTooltip");
            }
        }

        public event RoutedEventHandler OnCancelClick;
        /// <summary>
        /// Same relay for the Cancel button, going to OnCancelClick subscribers.
        /// </summary>
        private void DeviceConnectionCancel_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (OnCancelClick != null)
                {
                    OnCancelClick?.Invoke(sender, e);
                }
                ;
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// String setters in this group compare with the stored value first and raise
        /// PropertyChanged only on a real change.
        /// </summary>
        public static readonly DependencyProperty SOCI_IconProperty =
            DependencyProperty.Register("SOCI_Icon", typeof(string), typeof(ConnectionScreen));
        public string SOCI_Icon
        {
            get { return (string)GetValue(SOCI_IconProperty); }
            set
            {
                if ((string)GetValue(SOCI_IconProperty) != value)
                {
                    SetValue(SOCI_IconProperty, value);
                    NotifyPropertyChanged("SOCI_Icon");
                }
            }
        }

        public static readonly DependencyProperty SOCI_IconTooltipProperty =
            DependencyProperty.Register("SOCI_IconTooltip", typeof(string), typeof(ConnectionScreen));
        public string SOCI_IconTooltip
        {
            get { return (string)GetValue(SOCI_IconTooltipProperty); }
            set
            {
                if ((string)GetValue(SOCI_IconTooltipProperty) != value)
                {
                    SetValue(SOCI_IconTooltipProperty, value);
                    NotifyPropertyChanged("SOCI_IconTooltip");
                }
            }
        }

        public static readonly DependencyProperty SOCI_ToolTipLabelClient0Property =
            DependencyProperty.Register("SOCI_ToolTipLabelClient0", typeof(string), typeof(ConnectionScreen));
        public string SOCI_ToolTipLabelClient0
        {
            get { return (string)GetValue(SOCI_ToolTipLabelClient0Property); }
            set
            {
                if ((string)GetValue(SOCI_ToolTipLabelClient0Property) != value)
                {
                    SetValue(SOCI_ToolTipLabelClient0Property, value);
                    NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
                }
            }
        }

        public static readonly DependencyProperty SOCI_ToolTipLabelClient1Property =
            DependencyProperty.Register("SOCI_ToolTipLabelClient1", typeof(string), typeof(ConnectionScreen));
        public string SOCI_ToolTipLabelClient1
        {
            get { return (string)GetValue(SOCI_ToolTipLabelClient1Property); }
            set
            {
                if ((string)GetValue(SOCI_ToolTipLabelClient1Property) != value)
                {
                    SetValue(SOCI_ToolTipLabelClient1Property, value);
                    NotifyPropertyChanged("SOCI_ToolTipLabelClient1");
                }
            }
        }

        public static readonly DependencyProperty SOCI_ToolTipIconClient0Property =
            DependencyProperty.Register("SOCI_ToolTipIconClient0", typeof(string), typeof(ConnectionScreen));
        public string SOCI_ToolTipIconClient0
        {
            get { return (string)GetValue(SOCI_ToolTipIconClient0Property); }
            set
            {
                if ((string)GetValue(SOCI_ToolTipIconClient0Property) != value)
                {
                    SetValue(SOCI_ToolTipIconClient0Property, value);
                    NotifyPropertyChanged("SOCI_ToolTipIconClient0");
                }
            }
        }

        public static readonly DependencyProperty SOCI_ToolTipIconClient1Property =
            DependencyProperty.Register("SOCI_ToolTipIconClient1", typeof(string), typeof(ConnectionScreen));
        public string SOCI_ToolTipIconClient1
        {
            get { return (string)GetValue(SOCI_ToolTipIconClient1Property); }
            set
            {
                if ((string)GetValue(SOCI_ToolTipIconClient1Property) != value)
                {
                    SetValue(SOCI_ToolTipIconClient1Property, value);
                    NotifyPropertyChanged("SOCI_ToolTipIconClient1");
                }
            }
        }

        /// <summary>
        /// Unlike most setters here, the per-client color setters raise notifications even when the
        /// value is unchanged, for both the color and its derived brush.
        /// </summary>
        public static readonly DependencyProperty SOCI_ToolTipIconColorClient0Property =
            DependencyProperty.Register("SOCI_ToolTipIconColorClient0", typeof(Color), typeof(ConnectionScreen));
        public Color SOCI_ToolTipIconColorClient0
        {
            get { return (Color)GetValue(SOCI_ToolTipIconColorClient0Property); }
            set
            {
                if ((Color)GetValue(SOCI_ToolTipIconColorClient0Property) != value)
                {
                    SetValue(SOCI_ToolTipIconColorClient0Property, value);
                }
                NotifyPropertyChanged("SOCI_ToolTipIconColorClient0");
                NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
            }
        }
        /// <summary>
        /// Computed brush: each read builds a new SolidColorBrush from the stored color, so
        /// bindings refresh only when the color setter notifies this name.
        /// </summary>
        public SolidColorBrush SOCI_ToolTipIconColorBrushClient0
        {
            get { return new SolidColorBrush((Color)GetValue(SOCI_ToolTipIconColorClient0Property)); }
        }

        public static readonly DependencyProperty SOCI_ToolTipIconColorClient1Property =
            DependencyProperty.Register("SOCI_ToolTipIconColorClient1", typeof(Color), typeof(ConnectionScreen));
        public Color SOCI_ToolTipIconColorClient1
        {
            get { return (Color)GetValue(SOCI_ToolTipIconColorClient1Property); }
            set
            {
                if ((Color)GetValue(SOCI_ToolTipIconColorClient1Property) != value)
                {
                    SetValue(SOCI_ToolTipIconColorClient1Property, value);
                }
                NotifyPropertyChanged("SOCI_ToolTipIconColorClient1");
                NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
            }
        }
        public SolidColorBrush SOCI_ToolTipIconColorBrushClient1
        {
            get { return new SolidColorBrush((Color)GetValue(SOCI_ToolTipIconColorClient1Property)); }
        }

        /// <summary>
        /// SOCI_Color notifies its brush name only on a real change; the brush itself is rebuilt on
        /// every read.
        /// </summary>
        public static readonly DependencyProperty SOCI_ColorProperty =
            DependencyProperty.Register("SOCI_Color", typeof(Color), typeof(ConnectionScreen));
        public Color SOCI_Color
        {
            get { return (Color)GetValue(SOCI_ColorProperty); }
            set
            {
                if ((Color)GetValue(SOCI_ColorProperty) != value)
                {
                    SetValue(SOCI_ColorProperty, value);
                    NotifyPropertyChanged("SOCI_Color");
                    NotifyPropertyChanged("SOCI_ColorBrush");
                }
            }
        }
        public SolidColorBrush SOCI_ColorBrush
        {
            get { return new SolidColorBrush((Color)GetValue(SOCI_ColorProperty)); }
        }
        public static readonly DependencyProperty SOCIFlag_VisibilityProperty =
            DependencyProperty.Register("SOCIFlag_Visibility", typeof(Visibility), typeof(ConnectionScreen));
        public Visibility SOCIFlag_Visibility
        {
            get { return (Visibility)GetValue(SOCIFlag_VisibilityProperty); }
            set
            {
                if ((Visibility)GetValue(SOCIFlag_VisibilityProperty) != value)
                {
                    SetValue(SOCIFlag_VisibilityProperty, value);
                    NotifyPropertyChanged("SOCIFlag_Visibility");
                }
            }
        }

        /// <summary>
        /// RSSI icon, tooltip, color and flag properties mirror the SOCI ones: compare first, then
        /// store and notify, with the brush rebuilt on each read.
        /// </summary>
        public static readonly DependencyProperty RSSI_IconProperty =
            DependencyProperty.Register("RSSI_Icon", typeof(string), typeof(ConnectionScreen));
        public string RSSI_Icon
        {
            get { return (string)GetValue(RSSI_IconProperty); }
            set
            {
                if ((string)GetValue(RSSI_IconProperty) != value)
                {
                    SetValue(RSSI_IconProperty, value);
                    NotifyPropertyChanged("RSSI_Icon");
                }
            }
        }

        public static readonly DependencyProperty RSSI_IconTooltipProperty =
            DependencyProperty.Register("RSSI_IconTooltip", typeof(string), typeof(ConnectionScreen));
        public string RSSI_IconTooltip
        {
            get { return (string)GetValue(RSSI_IconTooltipProperty); }
            set
            {
                if ((string)GetValue(RSSI_IconTooltipProperty) != value)
                {
                    SetValue(RSSI_IconTooltipProperty, value);
                    NotifyPropertyChanged("RSSI_IconTooltip");
                }
            }
        }

        public static readonly DependencyProperty RSSI_ColorProperty =
            DependencyProperty.Register("RSSI_Color", typeof(Color), typeof(ConnectionScreen));
        public Color RSSI_Color
        {
            get { return (Color)GetValue(RSSI_ColorProperty); }
            set
            {
                if ((Color)GetValue(RSSI_ColorProperty) != value)
                {
                    SetValue(RSSI_ColorProperty, value);
                    NotifyPropertyChanged("RSSI_Color");
                    NotifyPropertyChanged("RSSI_ColorBrush");
                }
            }
        }
        public SolidColorBrush RSSI_ColorBrush
        {
            get { return new SolidColorBrush((Color)GetValue(RSSI_ColorProperty)); }
        }
        public static readonly DependencyProperty RSSIFlag_VisibilityProperty =
            DependencyProperty.Register("RSSIFlag_Visibility", typeof(Visibility), typeof(ConnectionScreen));
        public Visibility RSSIFlag_Visibility
        {
            get { return (Visibility)GetValue(RSSIFlag_VisibilityProperty); }
            set
            {
                if ((Visibility)GetValue(RSSIFlag_VisibilityProperty) != value)
                {
                    SetValue(RSSIFlag_VisibilityProperty, value);
                    NotifyPropertyChanged("RSSIFlag_Visibility");
                }
            }
        }

        public static readonly DependencyProperty DisturbedFlag_VisibilityProperty =
            DependencyProperty.Register("DisturbedFlag_Visibility", typeof(Visibility), typeof(ConnectionScreen));
        public Visibility DisturbedFlag_Visibility
        {
            get
            {
                return (Visibility)GetValue(DisturbedFlag_VisibilityProperty);
            }
            // Writes are dropped silently unless the header's connection-state flag is Visible;
            // only then is the value compared, stored and notified.
            set
            {
                if (ConnectionScreenHeader_ConnectionStateFlag.Visibility == Visibility.Visible)
                {
                    if ((Visibility)GetValue(DisturbedFlag_VisibilityProperty) != value)
                    {
                        SetValue(DisturbedFlag_VisibilityProperty, value);
                        NotifyPropertyChanged("DisturbedFlag_Visibility");
                    }
                }
            }
        }

        /// <summary>
        /// Tooltip texts for the disturbed flag and the connection-state flag, notified only on
        /// change.
        /// </summary>
        public static readonly DependencyProperty Disturbed_IconTooltipProperty =
            DependencyProperty.Register("Disturbed_IconTooltip", typeof(string), typeof(ConnectionScreen));
        public string Disturbed_IconTooltip
        {
            get { return (string)GetValue(Disturbed_IconTooltipProperty); }
            set
            {
                if ((string)GetValue(Disturbed_IconTooltipProperty) != value)
                {
                    SetValue(Disturbed_IconTooltipProperty, value);
                    NotifyPropertyChanged("Disturbed_IconTooltip");
                }
            }
        }

        public static readonly DependencyProperty ConnectionStateFlagToolTipProperty =
            DependencyProperty.Register("ConnectionStateFlagToolTip", typeof(string), typeof(ConnectionScreen));
        public string ConnectionStateFlagToolTip
        {
            get { return (string)GetValue(ConnectionStateFlagToolTipProperty); }
            set
            {
                if ((string)GetValue(ConnectionStateFlagToolTipProperty) != value)
                {
                    SetValue(ConnectionStateFlagToolTipProperty, value);
                    NotifyPropertyChanged("ConnectionStateFlagToolTip");
                }
            }
        }

        #endregion Dependency Properties

        #region Properties

        /// <summary>
        /// Casts the running application, so code here assumes it is a VisuPressApp; any other
        /// application type makes the cast throw.
        /// </summary>
        public VisuPressApp VisuPressApp
        {
            get { return (VisuPressApp)Application.Current; }
        }

        #region CurrentMasterData & CurrentMasterDataCollection

        /// <summary>
        /// Reads and writes the patient collection held on the application object, so changes are
        /// shared with all other code using VisuPressApp.
        /// </summary>
        public virtual HumanPatientDataCollection CurrentMasterDataCollection
        {
            get
            {
                return (HumanPatientDataCollection)VisuPressApp.CurrentMasterDataCollection;
            }
            set
            {
                VisuPressApp.CurrentMasterDataCollection = value;
                NotifyPropertyChanged("CurrentMasterDataCollection");
            }
        }

        public virtual HumanPatientData  CurrentMasterData
        {
            // The collection is dereferenced without a null check. With an empty active id it
            // returns the local fallback; otherwise it looks up the active patient by id.
            get
            {
                if (CurrentMasterDataCollection.ActiveDataId.Equals(Guid.Empty))
                {
                    return m_CurrentPatientData;
                }
                else
                {
                    return (HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId);
                }
            }
            // Only stores the local fallback and does not touch the collection's active id, so it
            // has no effect on reads while an active id is set.
            set
            {
                m_CurrentPatientData = value;
                NotifyPropertyChanged("CurrentMasterData");
            }
        }

        #endregion CurrentMasterData & CurrentMasterDataCollection

        #region ShowForRecordDownload

        /// <summary>
        /// Notifies on every assignment, including unchanged values.
        /// </summary>
        public bool ShowForRecordDownload
        {
            get { return m_bShowForRecordDownload; }
            set
            {
                if (m_bShowForRecordDownload != value)
                {
                    m_bShowForRecordDownload = value;
                }
                NotifyPropertyChanged("ShowForRecordDownload");
                NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
            }
        }

        #endregion ShowForRecordDownload

        #region USB-Master USB Device Status Property

        /// <summary>
        /// Shortcut to the app-wide connection manager, which every base station query below goes
        /// through.
        /// </summary>
        public IMatrixConnectionManager CurrentConnectionManager
        {
            get{ return ((VisuPressApp)Application.Current).CurrentConnectionManager; }
        }

        public bool IsUSBMasterConnected
        {
            get
            {
                return m_bUSBMasterIsConnected;
            }
            // On a real change, the old value moves into m_bUSBMasterWasConnected before the new
            // one is stored; the notification is raised on every assignment.
            set
            {
                if (m_bUSBMasterIsConnected != value)
                {
                    m_bUSBMasterWasConnected = m_bUSBMasterIsConnected;
                    m_bUSBMasterIsConnected  = value;
                }
                NotifyPropertyChanged("IsUSBMasterConnected");
            }
        }
        #endregion USB-Master USB Device Status Property

        #region IsDevSetConfigLoaded & DeviceSetConfigurationList & CurrentDeviceSetConfigListIndex
        private List<DeviceSetConfigContainer> m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();
        public List<DeviceSetConfigContainer> DeviceSetConfigurationList
        {
            get { return m_lstDeviceSetConfigList; }
        }

        /// <summary>
        /// Entry point for the configuration feature. It returns false unless a patient collection,
        /// a connection manager and the PlantaPress manager type are present. The argument is
        /// compared with m_bUSBMasterWasConnected: true while that flag is false marks the master
        /// connected, false while it is true marks it disconnected, and any other combination
        /// returns true without rebuilding.
        /// </summary>
        public async Task<bool> InitDeviceSetConfigFeature(bool currentConnectedState)
        {
            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
            if ((CurrentMasterDataCollection != null) 
                && (CurrentConnectionManager != null)
                && (VisuPressApp.CurrentConnectionManagerType == ConnectionManagerType.PlantaPress))
            {
                if (!m_bUSBMasterWasConnected && (currentConnectedState != false))
                {
                    IsUSBMasterConnected = true;
                }
                else if (m_bUSBMasterWasConnected && (currentConnectedState == false))
                {
                    IsUSBMasterConnected = false;
                }
                else
                {
                    return true;
                }
                // Emptying the list before the reload means the comparison in
                // InitDeviceSetConfigurations always sees a change and installs the new list, and
                // bound controls drop stale entries while the asynchronous reload runs.
                m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();
                NotifyPropertyChanged("DeviceSetConfigurationList");
                NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                return await InitDeviceSetConfigurations();
            }
            return false;
        }

        /// <summary>
        /// The feature is on only when both application settings allow it and enable it.
        /// </summary>
        public bool IsDeviceSetConfigFeature_Enabled
        {
            get
            {
                return VisuPressApp.PlantaPress_DeviceSetConfigFeature_Allowed 
                    && VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled;
            }
        }

        /// <summary>
        /// The combo box is editable only while a USB master is connected and the feature is on.
        /// </summary>
        public bool IsDeviceSetConfigComboboxEditable
        {
            get
            {
                return IsUSBMasterConnected && IsDeviceSetConfigFeature_Enabled;
            }
        }

        /// <summary>
        /// True whenever any last used configuration object is set, including the default
        /// placeholder.
        /// </summary>
        public bool IsLastUsedDevSetConfig
        {
            get{ return (LastUsedDevSetConfig != null);}
        }

        /// <summary>
        /// -1 means no selection yet; the setter rejects negative values, so once set the index
        /// stays at 0 or above.
        /// </summary>
        private int m_nCurrentDeviceSetConfigListIndex = -1;
        public int CurrentDeviceSetConfigListIndex
        {
            get { return m_nCurrentDeviceSetConfigListIndex; }
            // Values below 0 or above the list count are ignored without notifying. An accepted
            // index also makes its entry the last used configuration, but only if one is already
            // set, the index lies inside the list and the string forms differ. For example, on a
            // 3-entry list index 3 is accepted yet changes no configuration.
            set
            {
                if ((value < 0) || (value > m_lstDeviceSetConfigList.Count))
                {
                    return;
                }
                if (m_nCurrentDeviceSetConfigListIndex != value)
                {
                    m_nCurrentDeviceSetConfigListIndex = value;
                }
                // Entries are compared by their semicolon-joined string form, not by reference, so
                // an equal but distinct object does not replace the last used configuration.
                if ((LastUsedDevSetConfig != null) && 
                    (m_lstDeviceSetConfigList != null) &&
                    (m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count) &&
                    (LastUsedDevSetConfig.GetAsStringDictionary(";") != m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex].GetAsStringDictionary(";")))
                {
                    LastUsedDevSetConfig = m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex];
                }
                NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                NotifyPropertyChanged("LastUsedDevSetConfig");
            }
        }

        public DeviceSetConfigContainer LastUsedDevSetConfig
        {
            get { return m_LastUsedDevSetConfig; }
            // A different reference is stored. When a patient and a non-null value exist, the
            // value's string form is written to the patient record, the pending-save flag is
            // raised if that string differs, and the id string is updated. Assigning null clears
            // the field but leaves the patient record and id as they were.
            set
            {
                if (!ReferenceEquals(m_LastUsedDevSetConfig, value))
                {
                    m_LastUsedDevSetConfig = value;
                    if ((CurrentMasterData != null) && (m_LastUsedDevSetConfig != null))
                    {
                        string strNewDevSetConfig = m_LastUsedDevSetConfig.GetAsStringDictionary(";");
                        // The or-assignment keeps an earlier pending change set until the
                        // selection handler saves and clears it.
                        m_bLastUsedDevSetConfigChanged |= (CurrentMasterData.LastUsedDeviceSetConfiguration != strNewDevSetConfig);
                        CurrentMasterData.LastUsedDeviceSetConfiguration = strNewDevSetConfig;
                        LastUsedDevSetConfigId = m_LastUsedDevSetConfig.Id.ToString();
                    }
                }
                NotifyPropertyChanged("LastUsedDevSetConfig");
            }
        }
        
        /// <summary>
        /// Runs on every selection change, including ones caused by setting SelectedItem in
        /// InitDeviceSetConfigurations. It first refreshes bindings. Then, when a USB master with a
        /// PnP id is present and the index lies inside the list, it activates the selected entry on
        /// the base station.
        /// </summary>
        private async void CurrentDevSetConfigComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCurrentSelectedDeviceSetConfig();

            if (CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo != null)
            {
                string strPnPDeviceId = CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId;
            
                // These checks keep the list access below away from an unset (-1) or out-of-range
                // index.
                if ((strPnPDeviceId != null) 
                    && (m_nCurrentDeviceSetConfigListIndex != -1) 
                    && (m_lstDeviceSetConfigList.Count > 0)
                    && (m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count))
                {
                    string strDevSetCfgIdToActivate = m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex].Id.ToString();
                    bool   bRes = true;

                    // Client handshake operations are paused for the whole query-and-activate
                    // sequence, so that configuration traffic and handshakes do not overlap on the
                    // base station. The pause is lifted below whatever the activation returns,
                    // including when the awaited calls throw.
                    CurrentConnectionManager.Connection.Clients.SetHandshakeOperationsPauseState(true, 1000);

                    try
                    {
                        // When the base station already reports this id as active, no request is
                        // sent and bRes stays true, so the LED color and save steps below still
                        // run.
                        if (strDevSetCfgIdToActivate != (await CurrentConnectionManager.Connection.ClientSets.GetActiveClientSetCfg(strPnPDeviceId)))
                        {
                            DeviceConnectionOkayButton.IsEnabled = false;
                            bRes = await CurrentConnectionManager.Connection.ClientSets.ActivateClientSetCfg(strPnPDeviceId, strDevSetCfgIdToActivate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thrown query or activation is logged and treated as a failed
                        // activation, which skips recoloring and saving.
                        bRes = false;
                        Logger.LogException("CurrentDevSetConfigComboBox_SelectionChanged() failed!", ex);
                    }
                    finally
                    {
                        CurrentConnectionManager.Connection.Clients.SetHandshakeOperationsPauseState(false, 1000);
                    }
                    
                    if (bRes)
                    {
                        // The LED color of the chosen entry becomes the single base color for all
                        // devices.
                        Color clrConvTmp = m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex].DeviceSetLEDColor;
                        SetCurrentDeviceSetConfigBaseColor(clrConvTmp);
                        // The patient record is saved only when the selection changed its stored
                        // configuration string. Reselecting the same entry therefore causes no
                        // write.
                        if (m_bLastUsedDevSetConfigChanged)
                        {
                            m_bLastUsedDevSetConfigChanged = false;
                            await CurrentMasterData.SaveMasterDataAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes one color to the connection control and into the FtdiCommunication settings for
        /// both the searching and connected LED colors (assigned in memory; no Save is called
        /// here). It also makes the master and both clients blink in that single color. Returns
        /// false and changes nothing when the control is absent.
        /// </summary>
        public bool SetCurrentDeviceSetConfigBaseColor(Color newBaseColor)
        {
            if (ConnectionScreenCtrl != null)
            {
                ConnectionScreenCtrl.DeviceSetConfigurationColor = newBaseColor;
                FtdiCommunication.Properties.Settings.Default.DeviceLEDColorSearching = newBaseColor.ToDrawColor();
                FtdiCommunication.Properties.Settings.Default.DeviceLEDColorConnected = newBaseColor.ToDrawColor();
                ConnectionScreenCtrl.ChangeMasterBlinkColor(MASTERID, newBaseColor, newBaseColor);
                ConnectionScreenCtrl.ChangeClientBlinkColor(CLIENT0ID, newBaseColor, newBaseColor);
                ConnectionScreenCtrl.ChangeClientBlinkColor(CLIENT1ID, newBaseColor, newBaseColor);
                ConnectionScreenCtrl.DeviceSetConfigurationColor = newBaseColor;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Id of the last used configuration as text. It starts as "0" and is matched against list
        /// entries after being parsed as a byte in InitDeviceSetConfigurations.
        /// </summary>
        private string m_LastUsedDevSetConfigId = "0";
        public string LastUsedDevSetConfigId
        {
            get { return m_LastUsedDevSetConfigId; }
            set
            {
                if (m_LastUsedDevSetConfigId != value)
                {
                    m_LastUsedDevSetConfigId = value;
                }
                NotifyPropertyChanged("LastUsedDevSetConfigId");
            }
        }

        /// <summary>
        /// Restores the patient's stored configuration. Returns true only when a non-empty stored
        /// string yields an initialized container, which is then copied into LastUsedDevSetConfig.
        /// An uninitialized parse result returns false and leaves the last used configuration
        /// unchanged, and exceptions are logged and also return false.
        /// </summary>
        public bool LoadLastUsedDeviceSetConfiguration()
        {
            try
            {
                if ((CurrentMasterData != null) 
                    && (CurrentMasterData.LastUsedDeviceSetConfiguration != null)
                    && (CurrentMasterData.LastUsedDeviceSetConfiguration != ""))
                {
                    var clrConvTmp = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
                    if (clrConvTmp != null)
                    {
                        if (clrConvTmp.IsInitialized)
                        {
                            LastUsedDevSetConfig = new DeviceSetConfigContainer(clrConvTmp);
                            return true;
                        }
                    }
                }
                else
                {
                    // With no stored string, a default placeholder is installed and the method
                    // returns false. When a patient exists, the setter also writes the default's
                    // string to that patient and raises the pending-save flag.
                    LastUsedDevSetConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("LoadLastUsedDeviceSetConfiguration() failed!",ex);
            }
            return false;
        }

        /// <summary>
        /// Builds the configuration list and selects an entry. Offline it uses only local data;
        /// with a connected master it fetches every configuration from the base station. The new
        /// list replaces the current one only if the count or any entry's string form differs,
        /// compared position by position. Returns true when the list was kept or replaced, and
        /// false on early returns or exceptions.
        /// </summary>
        public async Task<bool> InitDeviceSetConfigurations()
        {
            bool bRes = false;
            try
            {
                bool bLoadedLastUsedDevSetCfg = LoadLastUsedDeviceSetConfiguration();

                List<DeviceSetConfigContainer> tmpListDeviceSetConfigList = new List<DeviceSetConfigContainer>();

                // Offline example: a stored configuration with Id 3 gives a default entry followed
                // by a copy of Id 3; one with Id 0 gives only its copy, because Id 0 fills the
                // default slot. Without a stored configuration, the list holds only the default.
                if (!IsUSBMasterConnected)
                {
                    if (bLoadedLastUsedDevSetCfg && (LastUsedDevSetConfig.Id == 0))
                    {
                        tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(LastUsedDevSetConfig));
                    }
                    else
                    {
                        tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text });
                        if (bLoadedLastUsedDevSetCfg && (LastUsedDevSetConfig.Id != 0))
                        {
                            tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(LastUsedDevSetConfig));
                        }
                    }
                }
                else
                {
                    // A missing master info, PnP id or id list ends the method with false; the
                    // finally block below still runs and refreshes the bindings.
                    if (CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo == null)
                        return false;
                    string strPnPDeviceId = CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId;
                    if (strPnPDeviceId == null)
                        return false;
                    List<String> lstDevSetCfgIds = await CurrentConnectionManager.Connection.ClientSets.GetListOfClientSetCfgs(strPnPDeviceId);
                    if (lstDevSetCfgIds == null)
                        return false;
                    // Ids are fetched one at a time, and any id whose fetch returns null is
                    // skipped. Id "0" is inserted at the front and relabeled as default, so the
                    // default sits at index 0 whatever order the base station reports.
                    foreach (string strDevSetId in lstDevSetCfgIds)
                    {
                        var currentFtdiDevSetConfig = await CurrentConnectionManager.Connection.ClientSets.GetClientSetCfg(strPnPDeviceId, strDevSetId);
                        if (currentFtdiDevSetConfig != null)
                        {
                            if (strDevSetId == "0")
                            {
                                tmpListDeviceSetConfigList.Insert(0, new DeviceSetConfigContainer(currentFtdiDevSetConfig) { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text });
                            }
                            else
                            {
                                tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(currentFtdiDevSetConfig));
                            }
                        }
                    }
                }
 
                bool bUpdateSreen = true;
                // The list is left untouched only when the old list is non-empty, has the same
                // length and matches entry by entry.
                if ((m_lstDeviceSetConfigList != null)
                    && (m_lstDeviceSetConfigList.Count > 0)
                    && (m_lstDeviceSetConfigList.Count == tmpListDeviceSetConfigList.Count))
                {
                    bUpdateSreen = false;
                    for (int iDevSetCfgIdx = 0; iDevSetCfgIdx < m_lstDeviceSetConfigList.Count; iDevSetCfgIdx++)
                    {
                        if (m_lstDeviceSetConfigList[iDevSetCfgIdx].GetAsStringDictionary(";") != tmpListDeviceSetConfigList[iDevSetCfgIdx].GetAsStringDictionary(";"))
                        {
                            bUpdateSreen = true;
                            break;
                        }
                    }
                }       


                if (bUpdateSreen)
                {
                    m_lstDeviceSetConfigList = tmpListDeviceSetConfigList.ToList<DeviceSetConfigContainer>();
                    if (m_lstDeviceSetConfigList.Count >= 0)
                    {
                        if ((LastUsedDevSetConfig != null) && (LastUsedDevSetConfigId != ""))
                        {
                            // Selects the entry whose Id equals LastUsedDevSetConfigId parsed as a
                            // byte; for example, "3" picks the first entry with Id 3. An id that
                            // does not parse, or that matches nothing (IndexOf of a null result
                            // gives -1), falls back to index 0.
                            int iActiveDeviceSetCfgIdx = -1;
                            byte byActiveDevSetCfgId = 0;
                            if (Byte.TryParse(LastUsedDevSetConfigId, out byActiveDevSetCfgId))
                            {
                                iActiveDeviceSetCfgIdx = m_lstDeviceSetConfigList.IndexOf(m_lstDeviceSetConfigList.Where(it => (it.Id == byActiveDevSetCfgId)).FirstOrDefault());
                            }

                            if ((iActiveDeviceSetCfgIdx >= 0) && (iActiveDeviceSetCfgIdx < m_lstDeviceSetConfigList.Count))
                            {
                                // Assigning through the property can also replace
                                // LastUsedDevSetConfig with the selected entry.
                                CurrentDeviceSetConfigListIndex = iActiveDeviceSetCfgIdx;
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
                else
                {
                    bRes = true;
                }
            }
            catch(Exception ex)
            {
                await Logger.LogExceptionAsync("InitDeviceSetConfigurations() failed!",ex);
            }
            finally
            {
                // The finally block also runs after the early returns, so bindings are refreshed
                // in every case. The combo box selection is set only for an index inside the list;
                // on an empty list, index 0 is skipped. Setting SelectedItem to a different item
                // raises SelectionChanged, which starts activation on the base station.
                UpdateCurrentSelectedDeviceSetConfig();
                if ((m_nCurrentDeviceSetConfigListIndex >= 0) && (m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count))
                {
                    NotifyPropertyChanged("DeviceSetConfigurationList");
                    NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                    if (CurrentDevSetConfigComboBox.Items != null)
                    {
                        CurrentDevSetConfigComboBox.SelectedItem     = CurrentDevSetConfigComboBox.Items[CurrentDeviceSetConfigListIndex];
                    }
                }
            }

            return bRes;
        }

        /// <summary>
        /// Raises PropertyChanged for the connection- and selection-dependent names so bound
        /// controls re-read them; it changes no state.
        /// </summary>
        private void UpdateCurrentSelectedDeviceSetConfig()
        {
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

        /// <summary>
        /// Label and tooltip texts switch with the USB master connection state, and they refresh
        /// through UpdateCurrentSelectedDeviceSetConfig.
        /// </summary>
        public string LastUsedDeviceSetConfigLabel
        {
            get
            {
                if (IsUSBMasterConnected)
                    return Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigLabel_Text_Enabled;
                return Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigLabel_Text_Disabled;
            }
        }

        public string LastUsedDeviceSetConfigTooltip
        {
            get
            {
                if (IsUSBMasterConnected)
                    return Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigTooltip_Text_Enabled;
                return Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigTooltip_Text_Disabled;
            }
        }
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
        #endregion IsDevSetConfigLoaded & DeviceSetConfigurationList & CurrentDeviceSetConfigListIndex

        #region IPlantaPressConnectionScreen implementation

        public event ConnectionStageChanged OnConnectionStageChanged;

        /// <summary>
        /// Forwards the connection stage and the client and sensor counts to
        /// OnConnectionStageChanged subscribers; nothing is raised when none are attached.
        /// </summary>
        public void NotifyConnectionStageChanged(object sender, ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            OnConnectionStageChanged?.Invoke(sender, eConnectionStage, nConnectedClients, nConnectedSensors);
        }
        #endregion IPlantaPressConnectionScreen implementation

        #endregion Properties

        #endregion UI Eigenschaften, Methoden & Events
    }
}

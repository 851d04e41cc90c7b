/*
 * A WPF user control that shows the state of the USB master and client connection and lets the
 * user pick a device-set configuration. It has two layouts: the parameterless constructor builds a
 * full-screen view, and the named constructor builds a header view with OK and Cancel buttons. Its
 * display state (SOCI, RSSI and disturbed flags, header texts) lives in dependency properties, and
 * their setters also raise PropertyChanged. For device-set configurations,
 * InitDeviceSetConfigFeature reacts to the connected state and calls InitDeviceSetConfigurations.
 * That method loads the last used configuration from the current patient master data and builds
 * the list, either from that record alone or by querying the master. A combobox selection then
 * activates the chosen configuration on the master, recolours the LEDs and saves the master data
 * if the stored configuration string changed.
 */
using Helpers;
using MasterDataComponents;
using Microsoft.Web.WebView2.Core;
using System;
using System.CodeDom;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using VisuPress;
using FtdiCommunication.MatrixSensor;
using System.Threading.Tasks;
using FtdiCommunication.Properties;
using System.Collections.Generic;
using VisuPress.CoreTypes;
using FtdiCommunication;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for ConnectionScreen.xaml
    /// </summary>
    public partial class ConnectionScreen : UserControl, INotifyPropertyChanged, ISeatMatConnectionScreen
    {
        /// <summary>
        /// Raised by the property setters alongside SetValue, and directly for computed properties
        /// that have no dependency property behind them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name only when no name is passed, but every call in this
        /// class passes an explicit name. The event is raised on the calling thread.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Forwards to the icon table held by the main window logic, so this control and the main
        /// window index the same glyph array.
        /// </summary>
        public static string[] SOCI_ICONS => VisuPressMainWindowBusinessLogic.SOCI_ICONS;

        /// <summary>
        /// These client ids, together with MASTERID, are passed to ChangeClientBlinkColor in
        /// SetCurrentDeviceSetConfigBaseColor so that both clients get the same LED colour as the
        /// master.
        /// </summary>
        public string CLIENT0ID { get; set; } = "Client0";
        public string CLIENT1ID { get; set; } = "Client1";

        /// <summary>
        /// Fallback patient record. CurrentMasterData returns it only while the collection's
        /// ActiveDataId is Guid.Empty.
        /// </summary>
        HumanPatientData m_CurrentPatientData = null;
        bool m_bShowForRecordDownload = false;
        /// <summary>
        /// Holds the previous value of m_bUSBMasterIsConnected. It is copied only when
        /// IsUSBMasterConnected actually changes, and InitDeviceSetConfigFeature compares it with
        /// the incoming state to decide whether to reload.
        /// </summary>
        bool m_bUSBMasterWasConnected = false;
        bool m_bUSBMasterIsConnected = false;
        /// <summary>
        /// The configuration list shown in the combobox. The init methods replace it with a new
        /// list object instead of editing it, then raise DeviceSetConfigurationList.
        /// </summary>
        private List<DeviceSetConfigContainer> m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();
        /// <summary>
        /// -1 means no selection. The selection handler and the finally block of
        /// InitDeviceSetConfigurations both check the range before indexing the list.
        /// </summary>
        private int m_nCurrentDeviceSetConfigListIndex = -1;
        private DeviceSetConfigContainer m_LastUsedDevSetConfig = null;
        /// <summary>
        /// Set by the LastUsedDevSetConfig setter when the new dictionary string differs from the
        /// one stored in master data. It is cleared only just before the master data save in the
        /// selection handler.
        /// </summary>
        private bool m_bLastUsedDevSetConfigChanged = false;
        /// <summary>
        /// Id of the last used configuration, kept as a string and starting at "0".
        /// InitDeviceSetConfigurations parses it as a byte to find the list index to select.
        /// </summary>
        private string m_LastUsedDevSetConfigId = "0";

        /// <summary>
        /// Full-screen layout: zero margin, header and button row collapsed. All status flags start
        /// hidden, and SOCI and RSSI show white placeholder icons with a "no information" tooltip
        /// until status updates arrive.
        /// </summary>
        public ConnectionScreen()
        {
            InitializeComponent();

            // Only this constructor merges the style dictionary; the named constructor does not.
            BuildVariant.AddResourceDictionaryToFrameworkElementResources(this, @"VisuPressStyleDictionary.xaml");

            //Full screen view
            MainGrid.Margin = new Thickness(0);
            MainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            ConnectionScreenHeader.Visibility = Visibility.Collapsed;
            ButtonGrid.Visibility = Visibility.Collapsed;
            SetValue(DisturbedFlag_VisibilityProperty, Visibility.Collapsed);
            SetValue(RSSIFlag_VisibilityProperty, Visibility.Collapsed);
            SetValue(SOCIFlag_VisibilityProperty, Visibility.Collapsed);
            SetValue(SOCI_ColorProperty, Colors.White);
            SetValue(SOCI_IconProperty, SOCI_ICONS[11]);
            SetValue(SOCI_IconTooltipProperty, Properties.VisuPressMainWindow.NoInformationAvailable);
            SetValue(RSSI_ColorProperty, Colors.White);
            SetValue(RSSI_IconProperty, "\uEB60");
            SetValue(RSSI_IconTooltipProperty, Properties.VisuPressMainWindow.NoInformationAvailable);

            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");

            // The DataContext is assigned last, so the XAML bindings resolve against this
            // control's own properties once the initial values are in place.
            DataContext = this;
        }

        /// <summary>
        /// Header layout: a margin of 10, with the header and the OK/Cancel row visible. It starts
        /// with the same flag and indicator values as the parameterless constructor and also stores
        /// the given name.
        /// </summary>
        public ConnectionScreen(string name)
        {
            InitializeComponent();
            Name = name;
            //Header view
            MainGrid.Margin = new Thickness(10);
            MainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            ConnectionScreenHeader.Visibility = Visibility.Visible;
            ButtonGrid.Visibility = Visibility.Visible;
            SetValue(DisturbedFlag_VisibilityProperty, Visibility.Collapsed);
            SetValue(RSSIFlag_VisibilityProperty, Visibility.Collapsed);
            SetValue(SOCIFlag_VisibilityProperty, Visibility.Collapsed);
            SetValue(SOCI_ColorProperty, Colors.White);
            SetValue(SOCI_IconProperty, SOCI_ICONS[11]);
            SetValue(SOCI_IconTooltipProperty, Properties.VisuPressMainWindow.NoInformationAvailable);
            SetValue(RSSI_ColorProperty, Colors.White);
            SetValue(RSSI_IconProperty, "\uEB60");
            SetValue(RSSI_IconTooltipProperty, Properties.VisuPressMainWindow.NoInformationAvailable);

            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");

            DataContext = this;
        }

        /// <summary>
        /// Re-raises the feature-enabled notification once the control is loaded, so bindings
        /// attached by then pick up the current application feature flags.
        /// </summary>
        private void ConnectionScreenDialog_Loaded(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
        }

        /// <summary>
        /// Id of the master device whose blink colour SetCurrentDeviceSetConfigBaseColor changes.
        /// </summary>
        public int MASTERID { get; set; }

        #region Screen-Header and buttons

        public static readonly DependencyProperty ScreenHeaderTextProperty = DependencyProperty.Register("ScreenHeaderText", typeof(string), typeof(ConnectionScreen));
        /// <summary>
        /// Unlike the SOCI and RSSI properties, the three header and OK properties and the two
        /// Cancel properties raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string ScreenHeaderText
        {
            get { return (string)GetValue(ScreenHeaderTextProperty); }
            set
            {
                SetValue(ScreenHeaderTextProperty, value);
                NotifyPropertyChanged("ScreenHeaderText");
            }
        }

        public static readonly DependencyProperty OkayButtonLabelProperty = DependencyProperty.Register("OkayButtonLabel", typeof(string), typeof(ConnectionScreen));
        public string OkayButtonLabel
        {
            get { return (string)GetValue(OkayButtonLabelProperty); }
            set
            {
                SetValue(OkayButtonLabelProperty, value);
                NotifyPropertyChanged("OkayButtonLabel");
            }
        }

        public static readonly DependencyProperty OkayButtonTooltipProperty = DependencyProperty.Register("OkayButtonTooltip", typeof(string), typeof(ConnectionScreen));
        public string OkayButtonTooltip
        {
            get { return (string)GetValue(OkayButtonTooltipProperty); }
            set
            {
                SetValue(OkayButtonTooltipProperty, value);
                NotifyPropertyChanged("OkayButtonTooltip");
            }
        }

        public event RoutedEventHandler OnOkayClick;
        /// <summary>
        /// Forwards the click to OnOkayClick subscribers on the dispatcher thread, synchronously,
        /// with the original sender and arguments. Without a subscriber the click has no effect.
        /// </summary>
        private void DeviceConnectionOkay_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnOkayClick != null)
                {
                    OnOkayClick(sender, e);
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public static readonly DependencyProperty CancelButtonLabelProperty = DependencyProperty.Register("CancelButtonLabel", typeof(string), typeof(ConnectionScreen));
        public string CancelButtonLabel
        {
            get { return (string)GetValue(CancelButtonLabelProperty); }
            set
            {
                SetValue(CancelButtonLabelProperty, value);
                NotifyPropertyChanged("CancelButtonLabel");
            }
        }

        public static readonly DependencyProperty CancelButtonTooltipProperty = DependencyProperty.Register("CancelButtonTooltip", typeof(string), typeof(ConnectionScreen));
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
        /// Same forwarding as the OK button, to OnCancelClick subscribers.
        /// </summary>
        private void DeviceConnectionCancel_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnCancelClick != null)
                {
                    OnCancelClick(sender, e);
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion //Screen-Header and buttons

        #region SOCI-Icon (ShortedSensor-Flag, OCB: Overall connection health)
        public static readonly DependencyProperty SOCI_IconProperty = DependencyProperty.Register("SOCI_Icon", typeof(string), typeof(ConnectionScreen));
        /// <summary>
        /// The SOCI string setters compare with the current dependency property value first, so
        /// PropertyChanged fires only on a real change. SetValue calls made directly, as in the
        /// constructors, raise no PropertyChanged.
        /// </summary>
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
        public static readonly DependencyProperty SOCI_IconTooltipProperty = DependencyProperty.Register("SOCI_IconTooltip", typeof(string), typeof(ConnectionScreen));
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
        public static readonly DependencyProperty SOCI_ToolTipLabelClient0Property = DependencyProperty.Register("SOCI_ToolTipLabelClient0", typeof(string), typeof(ConnectionScreen));
        /// <summary>
        /// The tooltip label and icon properties for client 0 and client 1 follow the same
        /// compare-then-notify pattern as SOCI_Icon.
        /// </summary>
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
        public static readonly DependencyProperty SOCI_ToolTipLabelClient1Property = DependencyProperty.Register("SOCI_ToolTipLabelClient1", typeof(string), typeof(ConnectionScreen));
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
        public static readonly DependencyProperty SOCI_ToolTipIconClient0Property = DependencyProperty.Register("SOCI_ToolTipIconClient0", typeof(string), typeof(ConnectionScreen));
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
        public static readonly DependencyProperty SOCI_ToolTipIconClient1Property = DependencyProperty.Register("SOCI_ToolTipIconClient1", typeof(string), typeof(ConnectionScreen));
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
        public static readonly DependencyProperty SOCI_ToolTipIconColorClient0Property = DependencyProperty.Register("SOCI_ToolTipIconColorClient0", typeof(Color), typeof(ConnectionScreen));
        public Color SOCI_ToolTipIconColorClient0
        {
            get { return (Color)GetValue(SOCI_ToolTipIconColorClient0Property); }
            // Unlike the other SOCI setters, this one raises both the colour and the brush
            // notification on every assignment, even when the colour is unchanged. A binding to
            // the brush is therefore refreshed each time.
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
        /// There is no stored brush. Every read builds a new SolidColorBrush from the colour
        /// dependency property, so bindings see a new colour only when the matching Brush name is
        /// notified.
        /// </summary>
        public SolidColorBrush SOCI_ToolTipIconColorBrushClient0
        {
            get
            {
                // when getting, return a Brush
                return new SolidColorBrush((Color)GetValue(SOCI_ToolTipIconColorClient0Property));
            }
        }
        public static readonly DependencyProperty SOCI_ToolTipIconColorClient1Property = DependencyProperty.Register("SOCI_ToolTipIconColorClient1", typeof(Color), typeof(ConnectionScreen));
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
            get
            {
                // when getting, return a Brush
                return new SolidColorBrush((Color)GetValue(SOCI_ToolTipIconColorClient1Property));
            }
        }

        public static readonly DependencyProperty SOCI_ColorProperty = DependencyProperty.Register("SOCI_Color", typeof(Color), typeof(ConnectionScreen));
        /// <summary>
        /// The colour and brush notifications are raised together, and only when the colour
        /// actually changes.
        /// </summary>
        public Color SOCI_Color // = Colors.White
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
            get
            {
                // when getting, return a Brush
                return new SolidColorBrush((Color)GetValue(SOCI_ColorProperty));
            }
        }

        public static readonly DependencyProperty SOCIFlag_VisibilityProperty = DependencyProperty.Register("SOCIFlag_Visibility", typeof(Visibility), typeof(ConnectionScreen));
        /// <summary>
        /// The constructors start this flag as Collapsed through SetValue.
        /// </summary>
        public Visibility SOCIFlag_Visibility // = Visibility.Collapsed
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
        #endregion //SOCI-Icon (ShortedSensor-Flag, OCB: Overall connection health)

        #region RSSI (Received Signal Strength Indication)
        public static readonly DependencyProperty RSSI_IconProperty = DependencyProperty.Register("RSSI_Icon", typeof(string), typeof(ConnectionScreen));
        /// <summary>
        /// The constructors start this with a placeholder glyph and a "no information" tooltip; a
        /// changed value notifies like the SOCI icon does.
        /// </summary>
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
        public static readonly DependencyProperty RSSI_IconTooltipProperty = DependencyProperty.Register("RSSI_IconTooltip", typeof(string), typeof(ConnectionScreen));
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
        public static readonly DependencyProperty RSSI_ColorProperty = DependencyProperty.Register("RSSI_Color", typeof(Color), typeof(ConnectionScreen));
        /// <summary>
        /// Follows the SOCI_Color pattern: the colour and brush names are notified together, and
        /// only on a real change.
        /// </summary>
        public Color RSSI_Color // = Colors.White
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
            get
            {
                // when getting, return a Brush
                return new SolidColorBrush((Color)GetValue(RSSI_ColorProperty));
            }
        }
        public static readonly DependencyProperty RSSIFlag_VisibilityProperty = DependencyProperty.Register("RSSIFlag_Visibility", typeof(Visibility), typeof(ConnectionScreen));
        public Visibility RSSIFlag_Visibility // = Visibility.Collapsed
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
        #endregion //RSSI (Received Signal Strength Indication)

        #region Connection/DevSetConfig - Disturbed
        public static readonly DependencyProperty DisturbedFlag_VisibilityProperty = DependencyProperty.Register("DisturbedFlag_Visibility", typeof(Visibility), typeof(ConnectionScreen));
        public Visibility DisturbedFlag_Visibility // = Visibility.Collapsed;
        {
            get { return (Visibility)GetValue(DisturbedFlag_VisibilityProperty); }
            // A new value is accepted only while the ConnectionScreenHeader_ConnectionStateFlag
            // element is Visible. In any other state the assignment is ignored silently and the
            // flag keeps its old value, for example Collapsed from the constructor.
            set
            {
                if ((ConnectionScreenHeader_ConnectionStateFlag.Visibility == Visibility.Visible) && ((Visibility)GetValue(DisturbedFlag_VisibilityProperty) != value))
                {
                    SetValue(DisturbedFlag_VisibilityProperty, value);
                    NotifyPropertyChanged("DisturbedFlag_Visibility");
                }
            }
        }
        public static readonly DependencyProperty Disturbed_IconTooltipProperty = DependencyProperty.Register("Disturbed_IconTooltip", typeof(string), typeof(ConnectionScreen));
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
        public static readonly DependencyProperty ConnectionStateFlagToolTipProperty = DependencyProperty.Register("ConnectionStateFlagToolTip", typeof(string), typeof(ConnectionScreen));
        /// <summary>
        /// Tooltip text for the connection-state flag, with compare-then-notify.
        /// </summary>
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
        #endregion //- Connection -

        // Application
        public VisuPressApp VisuPressApp => (VisuPressApp)System.Windows.Application.Current;

        /// <summary>
        /// The collection is stored on the application object, so every ConnectionScreen instance
        /// reads and writes the same collection.
        /// </summary>
        public virtual HumanPatientDataCollection CurrentMasterDataCollection
        {
            get => (HumanPatientDataCollection)VisuPressApp.CurrentMasterDataCollection;
            set
            {
                VisuPressApp.CurrentMasterDataCollection = value;
                NotifyPropertyChanged("CurrentMasterDataCollection");
            }
        }

        /// <summary>
        /// While the collection has an active id, the getter returns that record and ignores the
        /// value the setter stored. The setter only writes the local fallback field used when the
        /// id is Guid.Empty.
        /// </summary>
        public virtual HumanPatientData CurrentMasterData
        {
            get
            {
                if (CurrentMasterDataCollection.ActiveDataId.Equals(Guid.Empty))
                    return m_CurrentPatientData;
                else
                    return (HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId);
            }
            set
            {
                m_CurrentPatientData = value;
                NotifyPropertyChanged("CurrentMasterData");
            }
        }

        /// <summary>
        /// Every assignment raises both this notification and the feature-enabled notification,
        /// even when the value is unchanged.
        /// </summary>
        public bool ShowForRecordDownload
        {
            set
            {
                if (m_bShowForRecordDownload != value)
                {
                    m_bShowForRecordDownload = value;
                }
                NotifyPropertyChanged("ShowForRecordDownload");
                NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
            }
            get { return m_bShowForRecordDownload; }
        }

        /// <summary>
        /// Read from the application on every access, so it follows whichever connection manager
        /// the app currently holds.
        /// </summary>
        public IMatrixConnectionManager CurrentConnectionManager => ((VisuPressApp)Application.Current).CurrentConnectionManager;

        /// <summary>
        /// On a change, the old value is moved into m_bUSBMasterWasConnected before the new one is
        /// stored. The notification is raised on every assignment.
        /// </summary>
        public bool IsUSBMasterConnected
        {
            get { return m_bUSBMasterIsConnected; }
            set
            {
                if (m_bUSBMasterIsConnected != value)
                {
                    m_bUSBMasterWasConnected = m_bUSBMasterIsConnected;
                    m_bUSBMasterIsConnected = value;
                }
                NotifyPropertyChanged("IsUSBMasterConnected");
            }
        }
        #region DeviceSetconfiguration stuff
        public List<DeviceSetConfigContainer> DeviceSetConfigurationList => m_lstDeviceSetConfigList;

        /// <summary>
        /// Returns false unless master data, a connection manager and the PlantaPress manager type
        /// are all present. Otherwise it reloads in two cases: the was-flag is false and the new
        /// state is connected, or the was-flag is true and the new state is disconnected. Any other
        /// combination returns true without touching the list.
        /// </summary>
        public async Task<bool> InitDeviceSetConfigFeature(bool currentConnectedState)
        {
            NotifyPropertyChanged("IsDeviceSetConfigFeature_Enabled");
            if (CurrentMasterDataCollection != null && CurrentConnectionManager != null && this.VisuPressApp.CurrentConnectionManagerType == ConnectionManagerType.PlantaPress)
            {
                if (m_bUSBMasterWasConnected == false && currentConnectedState)
                {
                    IsUSBMasterConnected = true;
                }
                else if (m_bUSBMasterWasConnected && currentConnectedState == false)
                {
                    IsUSBMasterConnected = false;
                }
                else
                {
                    return true;
                }
                // The list is emptied and notified before the await, so the combobox shows no
                // entries while InitDeviceSetConfigurations queries the master.
                m_lstDeviceSetConfigList = new List<DeviceSetConfigContainer>();
                NotifyPropertyChanged("DeviceSetConfigurationList");
                NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                return await InitDeviceSetConfigurations();
            }
            return false;
        }

        /// <summary>
        /// Both application flags must be true: the feature must be allowed and also switched on.
        /// </summary>
        public bool IsDeviceSetConfigFeature_Enabled { get => VisuPressApp.PlantaPress_DeviceSetConfigFeature_Allowed && VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled; }

        /// <summary>
        /// The combobox can be edited only while the USB master is connected and the feature is
        /// enabled. UpdateCurrentSelectedDeviceSetConfig raises this name because the property has
        /// no setter.
        /// </summary>
        public bool IsDeviceSetConfigComboboxEditable { get => IsUSBMasterConnected && IsDeviceSetConfigFeature_Enabled; }

        public bool IsLastUsedDevSetConfig { get => LastUsedDevSetConfig != null; }

        /// <summary>
        /// A negative value or a value above Count returns early with no notification. An accepted
        /// index also moves LastUsedDevSetConfig to the selected entry when its dictionary string
        /// differs, which writes the change through to master data. For example, with 3 entries, 5
        /// is ignored and 1 is stored.
        /// </summary>
        public int CurrentDeviceSetConfigListIndex
        {
            get { return m_nCurrentDeviceSetConfigListIndex; }
            set
            {
                if ((value < 0) || (value > m_lstDeviceSetConfigList.Count)) return;
                if (m_nCurrentDeviceSetConfigListIndex != value)
                {
                    m_nCurrentDeviceSetConfigListIndex = value;
                }
                if ((LastUsedDevSetConfig != null)
                 && (m_lstDeviceSetConfigList != null)
                 && (m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count)
                 && (LastUsedDevSetConfig.GetAsStringDictionary(";") != m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex].GetAsStringDictionary(";")))
                {
                    LastUsedDevSetConfig = m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex];
                }
                // Both names are raised on every accepted assignment, even when the index and the
                // configuration did not change.
                NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                NotifyPropertyChanged("LastUsedDevSetConfig");
            }
        }

        /// <summary>
        /// The setter compares references. On a new non-null value, with master data present, it
        /// writes the dictionary string into the master data and updates LastUsedDevSetConfigId.
        /// Assigning null stores null but leaves the master data and the id unchanged.
        /// </summary>
        public DeviceSetConfigContainer LastUsedDevSetConfig
        {
            get { return m_LastUsedDevSetConfig; }
            set
            {
                if (m_LastUsedDevSetConfig != value)
                {
                    m_LastUsedDevSetConfig = value;
                    if (CurrentMasterData != null && m_LastUsedDevSetConfig != null)
                    {
                        string strNewDevSetConfig = m_LastUsedDevSetConfig.GetAsStringDictionary(";");
                        // Uses OR, so several selections made before a save keep the flag set.
                        // Only the selection handler clears it.
                        m_bLastUsedDevSetConfigChanged |= (CurrentMasterData.LastUsedDeviceSetConfiguration != strNewDevSetConfig);
                        CurrentMasterData.LastUsedDeviceSetConfiguration = strNewDevSetConfig;
                        LastUsedDevSetConfigId = m_LastUsedDevSetConfig.Id.ToString();
                    }
                }
                NotifyPropertyChanged("LastUsedDevSetConfig");
            }
        }
        /// <summary>
        /// async void event handler. It first refreshes the bindings, then does nothing more unless
        /// the master info, the device id and an in-range index are all available.
        /// </summary>
        async void CurrentDevSetConfigComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCurrentSelectedDeviceSetConfig();
            if (this.CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo != null)
            {
                string strDeviceID = this.CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId;
                if (strDeviceID != null && (m_nCurrentDeviceSetConfigListIndex != -1) && (m_lstDeviceSetConfigList.Count > 0) && (m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count))
                {
                    // Converted to a string because the client-set calls take string ids, the same
                    // form GetListOfClientSetCfgs returns.
                    string devSetCfgIdToActivate = m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex].Id.ToString();
                    bool bRes = true;
                    // Auf dem USB-Master den Handshake kurzzeitig pausieren. (Kollisionen zwischen einzelnen USB-Request-Commands vermeiden!)
                    this.CurrentConnectionManager.Connection.Clients.SetHandshakeOperationsPauseState(true, 1000);
                    try
                    {
                        // Activation is skipped when the master already reports this id as active.
                        // In that case bRes stays true, so the LED colours and the save below
                        // still run.
                        if (devSetCfgIdToActivate != await this.CurrentConnectionManager.Connection.ClientSets.GetActiveClientSetCfg(strDeviceID))
                        {
                            DeviceConnectionOkayButton.IsEnabled = false;
                            bRes = await this.CurrentConnectionManager.Connection.ClientSets.ActivateClientSetCfg(strDeviceID, devSetCfgIdToActivate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in either call leaves bRes false, so the LED colours are not
                        // changed and the master data is not saved. The finally block resumes the
                        // handshake either way.
                        bRes = false;
                        VisuPress.Logging.Logger.LogException(@"CurrentDevSetConfigComboBox_SelectionChanged() failed!", ex);
                    }
                    finally
                    {
                        // Den Client_HandshakeHelper wieder starten.
                        this.CurrentConnectionManager.Connection.Clients.SetHandshakeOperationsPauseState(false, 1000);
                    }
                    if (bRes)
                    {
                        // The colour comes from the same list entry that was just activated.
                        Color devSetLEDColor = m_lstDeviceSetConfigList[m_nCurrentDeviceSetConfigListIndex].DeviceSetLEDColor;
                        SetCurrentDeviceSetConfigBaseColor(devSetLEDColor);
                        // The record is saved only when the selection changed its stored
                        // dictionary string.
                        if (m_bLastUsedDevSetConfigChanged)
                        {
                            // The flag is cleared before the await, so a selection made while the
                            // save is running can set it again for the next save.
                            m_bLastUsedDevSetConfigChanged = false;
                            // Die zugehörigen MasterData speichern.
                            await CurrentMasterData.SaveMasterDataAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when ConnectionScreenCtrl is null. Otherwise it
        /// applies one colour everywhere: the control's configuration colour, both LED settings,
        /// and both blink colour arguments for the master and each client.
        /// </summary>
        public bool SetCurrentDeviceSetConfigBaseColor(Color newBaseColor)
        {
            if (this.ConnectionScreenCtrl != null)
            {
                this.ConnectionScreenCtrl.DeviceSetConfigurationColor = newBaseColor;
                // Changes the in-memory settings values, converted with ToDrawColor; this method
                // does not call Save on them.
                FtdiCommunication.Properties.Settings.Default.DeviceLEDColorSearching = newBaseColor.ToDrawColor();
                FtdiCommunication.Properties.Settings.Default.DeviceLEDColorConnected = newBaseColor.ToDrawColor();
                this.ConnectionScreenCtrl.ChangeMasterBlinkColor(MASTERID, newBaseColor, newBaseColor);
                this.ConnectionScreenCtrl.ChangeClientBlinkColor(CLIENT0ID, newBaseColor, newBaseColor);
                this.ConnectionScreenCtrl.ChangeClientBlinkColor(CLIENT1ID, newBaseColor, newBaseColor);
                this.ConnectionScreenCtrl.DeviceSetConfigurationColor = newBaseColor;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The notification is raised on every assignment. InitDeviceSetConfigurations later parses
        /// this value as a byte.
        /// </summary>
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
        /// There are three outcomes. A non-empty stored string that builds an initialized container
        /// assigns a new copy and returns true. A non-empty string that does not initialize returns
        /// false and leaves LastUsedDevSetConfig unchanged. A null or empty string assigns a
        /// default container but still returns false. Exceptions are logged and give false.
        /// </summary>
        public bool LoadLastUsedDeviceSetConfiguration()
        {
            try
            {
                if (this.CurrentMasterData != null && this.CurrentMasterData.LastUsedDeviceSetConfiguration != null && this.CurrentMasterData.LastUsedDeviceSetConfiguration != "")
                {
                    DeviceSetConfigContainer tmpLastUsedDeviceSetConfigContainer = new DeviceSetConfigContainer(this.CurrentMasterData.LastUsedDeviceSetConfiguration);
                    if (tmpLastUsedDeviceSetConfigContainer != null && tmpLastUsedDeviceSetConfigContainer.IsInitialized)
                    {
                        LastUsedDevSetConfig = new DeviceSetConfigContainer(tmpLastUsedDeviceSetConfigContainer);
                        return true;
                    }
                }
                else
                {
                    // When master data exists, the setter writes the default's dictionary string
                    // into the master data and may set the changed flag, so the default can be
                    // saved later.
                    LastUsedDevSetConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException(@"LoadLastUsedDeviceSetConfiguration() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the list from the last used configuration, either offline or from the connected
        /// master. It keeps the old list when nothing differs and then picks the index matching
        /// LastUsedDevSetConfigId. The finally block refreshes the bindings and the combobox on
        /// every path, including the early returns.
        /// </summary>
        public async Task<bool> InitDeviceSetConfigurations()
        {
            bool bRes = false;
            try
            {
                // Die zuletzt verwendete DeviceSetConfig laden.
                bool bLoadLastUsedDeviceSetConfigurationRes = LoadLastUsedDeviceSetConfiguration();
                // Die Konfigurations-Liste der DeviceSets von einem USB-Master-Device holen.
                List<DeviceSetConfigContainer> tmpListDeviceSetConfigList = new List<DeviceSetConfigContainer>();
                if (IsUSBMasterConnected == false)
                {
                    // Offline examples: a stored configuration with Id 0 gives the list [stored].
                    // One with Id 3 gives [default, config 3]. Nothing stored gives [default],
                    // because the load returned false.
                    if (bLoadLastUsedDeviceSetConfigurationRes && LastUsedDevSetConfig.Id == 0)
                    {
                        // In diesem Fall gibts noch keine "offizielle" Default-Konfiguration auf dem Master. Die zuletzt verwendete ist also die Default-Konfiguration!
                        tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(LastUsedDevSetConfig));
                    }
                    else
                    {
                        // Die einzige Konfiguration die es nun gibt, ist die Default-Konfiguration.
                        tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text });
                        // Falls es aber auch noch eine zuletzt verwendete Konfiguration gibt, dann wird diese auch noch aufgenommen.
                        if (bLoadLastUsedDeviceSetConfigurationRes && LastUsedDevSetConfig.Id != 0)
                        {
                            tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(LastUsedDevSetConfig));
                        }
                    }
                }
                else
                {
                    // These early returns give false without replacing the list, but the finally
                    // block below still runs.
                    if (this.CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo == null) {
                        return false;
                    }
                    string strDeviceID = this.CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId;
                    if (strDeviceID == null)
                    {
                        return false;
                    }
                    List<string> lstDevSetCfgIdListFromMaster = await this.CurrentConnectionManager.Connection.ClientSets.GetListOfClientSetCfgs(strDeviceID);
                    if (lstDevSetCfgIdListFromMaster == null) {
                        return false;
                    }
                    foreach (string strDevSetCfgId in lstDevSetCfgIdListFromMaster)
                    {
                        // Ids whose configuration comes back null are skipped. Id "0" is moved to
                        // the front with the default label, and the rest keep the master's order;
                        // for example, master ids "2","0","5" give [0, 2, 5].
                        VisuPress.CoreTypes.DeviceSetConfigCore tmpDeviceSetConfigCore = await this.CurrentConnectionManager.Connection.ClientSets.GetClientSetCfg(strDeviceID, strDevSetCfgId);
                        if (tmpDeviceSetConfigCore != null)
                        {
                            if (strDevSetCfgId == "0")
                            {
                                // Die Default-Konfiguration muss immer vorhanden sein und als erste Konfiguration angeboten werden.
                                tmpListDeviceSetConfigList.Insert(0, new DeviceSetConfigContainer(tmpDeviceSetConfigCore) { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text });
                            }
                            else
                            {
                                tmpListDeviceSetConfigList.Add(new DeviceSetConfigContainer(tmpDeviceSetConfigCore));
                            }
                        }
                    }
                }

                // The list counts as unchanged only when the current list is non-empty, has the
                // same count, and matches pairwise by dictionary string. In that case the method
                // returns true and keeps the current selection. An empty current list always
                // counts as changed.
                bool bListDeviceSetConfigChanged = true;
                if (m_lstDeviceSetConfigList != null && m_lstDeviceSetConfigList.Count > 0 && (m_lstDeviceSetConfigList.Count == tmpListDeviceSetConfigList.Count))
                {
                    bListDeviceSetConfigChanged = false;
                    for (int i = 0; i < m_lstDeviceSetConfigList.Count; i++)
                    {
                        if (m_lstDeviceSetConfigList[i].GetAsStringDictionary(";") != tmpListDeviceSetConfigList[i].GetAsStringDictionary(";"))
                        {
                            bListDeviceSetConfigChanged = true;
                            break;
                        }
                    }
                }
                if (bListDeviceSetConfigChanged == false)
                {
                    return true;
                }
                // Die Device-Config-Liste aktualisieren.
                m_lstDeviceSetConfigList = tmpListDeviceSetConfigList.ToList();

                // After a rebuild, the index comes from LastUsedDevSetConfigId whenever a last
                // used configuration exists and the id string is not empty. Otherwise the first
                // entry, which is the default when one is present, is selected.
                if (m_lstDeviceSetConfigList.Count >= 0)
                {
                    if (LastUsedDevSetConfig != null && LastUsedDevSetConfigId != "")
                    {
                        int idx = -1;
                        byte byActiveDevSetCfgId = 0;
                        // A non-numeric id or one outside 0–255 fails the parse and leads to index
                        // 0. When no entry matches, FirstOrDefault gives null and IndexOf returns
                        // -1, which also leads to index 0. For example, id "5" with [0, 2, 5]
                        // gives index 2.
                        if (byte.TryParse(LastUsedDevSetConfigId, out byActiveDevSetCfgId))
                        {
                            idx = m_lstDeviceSetConfigList.IndexOf(m_lstDeviceSetConfigList.Where(it => it.Id == byActiveDevSetCfgId).FirstOrDefault());
                        }
                        if (idx >= 0 && idx < m_lstDeviceSetConfigList.Count)
                        {
                            // Assigning through the setter rather than the field also moves
                            // LastUsedDevSetConfig to that entry when the strings differ.
                            CurrentDeviceSetConfigListIndex = idx;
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
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync(@"InitDeviceSetConfigurations() failed!", ex);
            }
            finally
            {
                // Runs after every return and every exception. The combobox's SelectedItem is set
                // only when the index lies within the list, and it is set by position in the
                // combobox Items.
                UpdateCurrentSelectedDeviceSetConfig();
                if (m_nCurrentDeviceSetConfigListIndex >= 0 && m_nCurrentDeviceSetConfigListIndex < m_lstDeviceSetConfigList.Count)
                {
                    NotifyPropertyChanged("DeviceSetConfigurationList");
                    NotifyPropertyChanged("CurrentDeviceSetConfigListIndex");
                    if (this.CurrentDevSetConfigComboBox.Items != null)
                    {
                        this.CurrentDevSetConfigComboBox.SelectedItem = this.CurrentDevSetConfigComboBox.Items[CurrentDeviceSetConfigListIndex];
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Only raises notifications. Several of these names are computed, getter-only properties
        /// whose bindings would otherwise not refresh when the connection or the selection changes.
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
        /// The label and the tooltip switch between the enabled and disabled texts according to
        /// IsUSBMasterConnected, which is why both are in the notification list above.
        /// </summary>
        public string LastUsedDeviceSetConfigLabel
        { get => IsUSBMasterConnected ? Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigLabel_Text_Enabled : Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigLabel_Text_Disabled; }
        public string LastUsedDeviceSetConfigTooltip
        { get => IsUSBMasterConnected ? Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigTooltip_Text_Enabled : Properties.MasterDataDetailsPage.LastUsedDeviceSetConfigTooltip_Text_Disabled; }
        #endregion //DeviceSetconfiguration stuff

        #region m_bCurrentDevSetConfigChange_InProgress stuff

        private void StartCurrentDevSetConfigChange()
        {

        }

        private void StopCurrentDevSetConfigChange()
        {

        }

        private void CurrentDevSetConfigComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.StartCurrentDevSetConfigChange();
        }

        private void CurrentDevSetConfigComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.StopCurrentDevSetConfigChange();
        }

        private void CurrentDevSetConfigComboBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.StartCurrentDevSetConfigChange();
        }

        private void CurrentDevSetConfigComboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.StopCurrentDevSetConfigChange();
        }

        #endregion //m_bCurrentDevSetConfigChange_InProgress stuff

        #region OnConnectionStageChanged
        public event ConnectionStageChanged OnConnectionStageChanged = null;

        /// <summary>
        /// The null-conditional call makes this a no-op without subscribers. Unlike the OK and
        /// Cancel forwarding, it runs on the caller's thread rather than through the Dispatcher.
        /// </summary>
        public void NotifyConnectionStageChanged(object sender, ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            this.OnConnectionStageChanged?.Invoke(sender, eConnectionStage, nConnectedClients, nConnectedSensors);
        }
        #endregion //OnConnectionStageChanged
    }
}

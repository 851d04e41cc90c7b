/*
 * Drives the measurement page's status indicators for the charge state (SOCI), the signal strength
 * (RSSI) and the scan frequency of the connected sensor clients, plus its colour scale and
 * masspoint command buttons. Per-client SOCI and RSSI readings arrive through
 * ConnectionManager_OnNewConnectionStateInfo and the SetRSSI/SetSOCI calls. The Refresh methods
 * reduce these readings to the weakest compatible connected client and pick normal, warn or alarm
 * colours against thresholds from settings on the UI dispatcher. They publish icons and tooltip
 * text through properties that raise change notifications for binding. SOCIInitRssiAndSociDisplay
 * allocates the per-client arrays these paths share, so it has to run first. The colour scale
 * index is kept in GeneralSettings and is also the position of the matching button in
 * m_lstScaleColorSettingButtons.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using MeasuringComponents;
using VisuPressPlugins;
using VisuPress;
using VisuPress.DataTransfer;
using System.Collections.Generic;
using MeasuringComponents.Pressure.MatrixSensor;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using VisuPress.SeatMat;
using Direct2D.Controls.PressureVisualization;
using VisuPress.CoreTypes;
using Helpers;

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin
    {
        #region SOCI Publics

        /// <summary>
        /// Aggregate charge colour set by RefreshSOCIStatusOnGUI; the setter notifies only on an
        /// actual change, and it also notifies SOCI_ColorBrush because that brush is built from the
        /// same field.
        /// </summary>
        public Color SOCI_Color
        {
            get
            {
                return m_SOCI_Color;
            }
            protected set
            {
                if (m_SOCI_Color.Equals(value) == false)
                {
                    m_SOCI_Color = value;
                    NotifyPropertyChanged("SOCI_Color");
                    NotifyPropertyChanged("SOCI_ColorBrush");
                }
            }
        }

        /// <summary>
        /// A new brush is created on every read, so a binding sees a new colour only when
        /// SOCI_ColorBrush is notified, which the SOCI_Color setter does.
        /// </summary>
        public SolidColorBrush SOCI_ColorBrush
        {
            get
            {
                return new SolidColorBrush(m_SOCI_Color);
            }
        }

        public string RSSI_Icon
        {
            get
            {
                return m_RSSI_Icon;
            }
            protected set
            {
                // Unlike the tooltip setters, this setter skips the notification when the icon
                // string is unchanged.
                if (m_RSSI_Icon != value)
                {
                    m_RSSI_Icon = value;
                    NotifyPropertyChanged("RSSI_Icon");
                }

            }
        }

        public string RSSI_IconTooltip
        {
            get
            {
                return m_RSSI_IconTooltip;
            }
            protected set
            {
                m_RSSI_IconTooltip = value;
                NotifyPropertyChanged("RSSI_IconTooltip");
            }
        }

        public string SOCI_Icon
        {
            get
            {
                return m_SOCI_Icon;
            }
            protected set
            {
                m_SOCI_Icon = value;
                NotifyPropertyChanged("SOCI_Icon");
            }
        }

        public string SOCI_IconTooltip
        {
            get
            {
                return m_SOCI_IconTooltip;
            }
            protected set
            {
                m_SOCI_IconTooltip = value;
                NotifyPropertyChanged("SOCI_IconTooltip");
            }
        }
         
        /// <summary>
        /// Init arrays and display RSSI/SOCI.
        /// </summary>
        private void SOCIInitRssiAndSociDisplay()
        {
            // Allocates the five per-client arrays, each sized by the current connection count,
            // then seeds every client with placeholder label, icon and colour; calling it again
            // discards earlier values. GetMeasureFreq takes its index bound from m_arrSensorSOCI
            // and the Client0 properties read element 0, so this must run before them.
            this.m_arrSensorSOCI = new byte[ConnectionManager.Connection.Clients.ConnectionCount];
            this.m_arrSOCI_ToolTipIconClients = new string[ConnectionManager.Connection.Clients.ConnectionCount];
            this.m_arrSOCI_ToolTipLabelClients = new string[ConnectionManager.Connection.Clients.ConnectionCount];
            this.m_arrSOCI_ToolTipIconColorClients = new Color[ConnectionManager.Connection.Clients.ConnectionCount];
            this.m_arrSensorRSSI = new sbyte[ConnectionManager.Connection.Clients.ConnectionCount];
            // Info: init data for SOCI display and display disconnect icon
            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                // Index 11 is the icon ProcessSOCIInfo falls back to for values above 100, so
                // every client starts with that icon.
                m_arrSOCI_ToolTipIconClients[i] = SOCI_ICONS[11];
                m_arrSOCI_ToolTipLabelClients[i] = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (i + 1).ToString();
                m_arrSOCI_ToolTipIconColorClients[i] = Colors.White;
                // RSSI 0 and SOCI 0xff are values that ProcessRSSIInfo and ProcessSOCIInfo render
                // as unknown: 0 is not below zero, and 0xff is above 100.
                this.SetRSSI(i, 0);
                this.SetSOCI(i, 0xff);
            }
            // The arrays were assigned to fields directly, not through the property setters, so
            // the per-client properties are notified by name here.
            NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
            NotifyPropertyChanged("SOCI_ToolTipLabelClient1");
            NotifyPropertyChanged("SOCI_ToolTipIconClient0");
            NotifyPropertyChanged("SOCI_ToolTipIconClient1");
            NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
            NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
        }

        public string[] SOCI_ToolTipLabelClients
        {
            get
            {
                return m_arrSOCI_ToolTipLabelClients;
            }
            protected set
            {
                m_arrSOCI_ToolTipLabelClients = value;
                NotifyPropertyChanged("SOCI_ToolTipLabelClients");
                NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
                NotifyPropertyChanged("SOCI_ToolTipLabelClient1");
            }
        }

        public string SOCI_ToolTipLabelClient0
        {
            get
            {
                // Reads element 0, so it depends on the array from SOCIInitRssiAndSociDisplay
                // having at least one entry.
                return SOCI_ToolTipLabelClients[0];
            }
        }

        public string[] SOCI_ToolTipIconClients
        {
            get
            {
                return m_arrSOCI_ToolTipIconClients;
            }
            protected set
            {
                m_arrSOCI_ToolTipIconClients = value;
                NotifyPropertyChanged("SOCI_ToolTipIconClients");
                NotifyPropertyChanged("SOCI_ToolTipIconClient0");
                NotifyPropertyChanged("SOCI_ToolTipIconClient1");
            }
        }

        public string SOCI_ToolTipIconClient0
        {
            get
            {
                return SOCI_ToolTipIconClients[0];
            } 
        }

        public Color[] SOCI_ToolTipIconColorClients
        {
            get
            {
                return m_arrSOCI_ToolTipIconColorClients;
            }
            protected set
            {
                // The comparison is by reference, so writing single elements, as
                // RefreshSOCIStatusOnGUI does, never reaches this setter; that method raises the
                // per-client notification itself.
                if (m_arrSOCI_ToolTipIconColorClients != value)
                {
                    m_arrSOCI_ToolTipIconColorClients = value;
                    NotifyPropertyChanged("SOCI_ToolTipIconColorClients");
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
                }
            }
        }

        public SolidColorBrush SOCI_ToolTipIconColorBrushClient0
        {
            get
            {
                return new SolidColorBrush(SOCI_ToolTipIconColorClients[0]);
            }
        }

        /// <summary>
        /// SOCI ToolTip visualisation. The tooltip shows the lowest value of clients in ConnectionCount.
        /// </summary>
        private void RefreshSOCIStatusOnGUI()
        {
            // Builds the charge indicator from the lowest SOCI among compatible connected clients.
            // It colours each client's tooltip icon, sets the aggregate colour on the UI
            // dispatcher, and fills the main icon and tooltip from the minimum. Example: clients
            // at 45 and 82 give a minimum of 45, so the icon is SOCI_ICONS[5] and the text is
            // StateOfCharge followed by ": 45%".
            string soci_icon = "";
            string s_label = "";
            string soci_ToolTipString = "";
            // Starts at 0xff, the byte maximum, so any connected client lowers it; with no
            // compatible client connected it stays 0xff, which ProcessSOCIInfo turns into the
            // fallback icon and "?%".
            byte SmallerValue_SOCI = 0xff;
            // Info: der kleinere wert von sensor 1 und 2 wird gesucht und angezeigt

            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                // Info: nur ausführen, wenn client verbunden ist!
                if (ConnectionManager.Connection.IsCompatibleClientConnected(i))
                {
                    // Warn applies at or below the warn threshold but above the alarm threshold,
                    // and alarm applies at or below the alarm threshold; the aggregate colour
                    // below and RefreshRSSIStatusOnGUI use the same banding.
                    byte curr_SOCI = GetSOCI(i);
                    if (GetSOCI(i) <= SmallerValue_SOCI)
                    {
                        // Info: kleinster wert aus c1 und c2 wird herausgefiltert
                        SmallerValue_SOCI = GetSOCI(i);
                    }
                    // Info: Ferbe für Tooltip für die einzelnen Sensoren setzen
                    if (curr_SOCI <= (Properties.Settings.Default.SOCIThresholdStreamingWarn) && curr_SOCI > (Properties.Settings.Default.SOCIThresholdStreamingAlarm))
                    {
                        // Info: Warn-Color
                        SOCI_ToolTipIconColorClients[i] = WarnColor;
                    }
                    else if (curr_SOCI <= (Properties.Settings.Default.SOCIThresholdStreamingAlarm))
                    {
                        // Info: Alarm-Color
                        SOCI_ToolTipIconColorClients[i] = AlarmColor;
                    }
                    else
                    {
                        // Info: Normal-Color
                        SOCI_ToolTipIconColorClients[i] = NormalColorToolTip;
                    }
                    // The element was written in place, so the brush property for this client is
                    // notified by its composed name.
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient" + i.ToString());

                }
            }

            // Invoke runs synchronously on the UI thread; if there is no current Application or
            // dispatcher, the aggregate colour is left unchanged.
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Info: Farbe für jeweiligen Clienten übergeben 
                if (SmallerValue_SOCI <= (Properties.Settings.Default.SOCIThresholdStreamingWarn) && SmallerValue_SOCI > (Properties.Settings.Default.SOCIThresholdStreamingAlarm))
                {
                    SOCI_Color = WarnColor;
                }
                else if (SmallerValue_SOCI <= (Properties.Settings.Default.SOCIThresholdStreamingAlarm))
                {
                    SOCI_Color = AlarmColor;
                }
                else
                {
                    SOCI_Color = NormalColor;
                }

            }, System.Windows.Threading.DispatcherPriority.Normal);

            // Info: ToolTip mit Icon und Text befüllen  
            ProcessSOCIInfo(SmallerValue_SOCI, ref soci_ToolTipString, ref soci_icon);



            // The aggregate tooltip starts with the charge text of the minimum, followed by a line
            // break.
            String S_soci_ToolTipString = soci_ToolTipString;
            S_soci_ToolTipString += System.Environment.NewLine;
            // Info: Für die einzelnen Sensoren die werte bestimmen und davon jeweils die Tooltips befuellen
            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                s_label = "";
                s_label = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (i + 1).ToString();
                // Defaults kept for clients that are not compatible and connected: an unknown
                // percentage and the fallback icon.
                string client_ToolTipString = Properties.SeatMatMeasurementPage.StateOfCharge + ":  ?%";
                string client_icon = SOCI_ICONS[11];
                // Info: nur ausführen, wenn client verbunden ist!
                if (ConnectionManager.Connection.IsCompatibleClientConnected(i))
                {
                    ProcessSOCIInfo(GetSOCI(i), ref client_ToolTipString, ref client_icon);
                }
                // ToolTip mit Icon und Text befüllen  
                SOCI_ToolTipLabelClients[i] = s_label + ": ";
                // Label and icon arrays are filled element by element, so each client's properties
                // are notified by composed name right after.
                SOCI_ToolTipIconClients[i] = client_icon;
                NotifyPropertyChanged("SOCI_ToolTipLabelClient" + i.ToString());
                NotifyPropertyChanged("SOCI_ToolTipIconClient" + i.ToString());

            }

            // Assigned last, so the main icon and tooltip reflect the minimum computed above.
            SOCI_Icon = soci_icon;
            SOCI_IconTooltip = S_soci_ToolTipString;
        }

        /// <summary>
        /// RSSI ToolTip visualisation. The tooltip shows the lowest value of clients in ConnectionCount.
        /// </summary>
        private void RefreshRSSIStatusOnGUI()
        {

            // Builds the signal indicator from the weakest RSSI among compatible connected clients
            // and colours it on the UI dispatcher. The tooltip is the weakest client's quality
            // text followed by one line per client. Example: -65 and -72 dBm give a minimum of
            // -72, so the icon and heading come from the NotGoodSignal band, and the lines show
            // GoodSignal (-65dBm) and NotGoodSignal (-72dBm) after each sensor's description and
            // number.
            string rssi_icon = "";
            string client_rssi_icon = "";
            string txt = "";
            string RSSI_ToolTipString = "";
            // 127 is the sbyte maximum; with no compatible client connected it remains, and
            // ProcessRSSIInfo maps it to the no-information icon and text because it is not below
            // zero.
            sbyte SmallerValue_RSSI = 127;
            // Info: der kleinere wert von sensor 1 und 2 wird gesucht und angezeigt

            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                // Info: nur wenn Client verbunden ist. 
                if (ConnectionManager.Connection.IsCompatibleClientConnected(i) && GetRSSI(i) <= SmallerValue_RSSI)
                {
                    SmallerValue_RSSI = GetRSSI(i);
                }

            }
            // Same warn and alarm banding as for SOCI, with the RSSI thresholds from settings;
            // readings are negative dBm, so a lower value means a weaker signal.
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Info: Farbe des Icons im ToolTip 
                if (SmallerValue_RSSI <= (Properties.Settings.Default.RSSIThresholdStreamingWarn) && SmallerValue_RSSI > (Properties.Settings.Default.RSSIThresholdStreamingAlarm))
                {
                    RSSI_Color = WarnColor;
                }
                else if (SmallerValue_RSSI <= (Properties.Settings.Default.RSSIThresholdStreamingAlarm))
                {
                    RSSI_Color = AlarmColor;
                }
                else
                {
                    RSSI_Color = NormalColor;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);

            // Info: ToolTip mit Icon und Text befüllen  
            ProcessRSSIInfo(SmallerValue_RSSI, ref RSSI_ToolTipString, ref rssi_icon);

            String S_RSSI_ToolTipString = RSSI_ToolTipString;
            S_RSSI_ToolTipString += System.Environment.NewLine;

            // Info: Für die einzelnen Sensoren die werte bestimmen und davon jeweils die Tooltips befuellen
            for (int i = 0; i < (int)ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                txt = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (i + 1).ToString();

                // Each client starts from the no-information text with an unknown dBm value.
                // ProcessRSSIInfo overwrites it only for compatible connected clients, and the
                // true argument appends the numeric value.
                RSSI_ToolTipString = Properties.SeatMatMeasurementPage.NoInformationAvailable + " ( ?dBm)";
                // Info: nur wenn Client verbunden ist. 
                if (ConnectionManager.Connection.IsCompatibleClientConnected(i))
                {
                    ProcessRSSIInfo(GetRSSI(i), ref RSSI_ToolTipString, ref client_rssi_icon, true);
                }

                S_RSSI_ToolTipString = S_RSSI_ToolTipString + txt + ": " + RSSI_ToolTipString;

                // A line break separates the clients, but none is added after the last one.
                if (i != ConnectionManager.Connection.Clients.ConnectionCount - 1)
                {
                    S_RSSI_ToolTipString += System.Environment.NewLine;
                }
            }

            RSSI_Icon = rssi_icon;
            RSSI_IconTooltip = S_RSSI_ToolTipString;

        }

        #region Processing of New RSSI and SOCI Values


        /// <summary>
        /// Maps an RSSI in dBm to an icon glyph and quality text in bands: -59..-1 perfect,
        /// -69..-60 good, -79..-70 not good, and -80 or below bad; 0 and any positive value fall to
        /// no information. With bShowValueInInfoText, 0 appends an unknown dBm marker and negative
        /// values append the number, so -72 gives NotGoodSignal plus " (-72dBm)". Positive values
        /// append nothing.
        /// </summary>
        private void ProcessRSSIInfo(sbyte value, ref string strInfoText, ref string strInfoSymbol, bool bShowValueInInfoText = false)
        {
            // Info: je nach wert des gefundenen rssi werts ändern wir das icon und text im tooltip
            if (value > -60 && value < 0)
            {
                strInfoSymbol = "\uEC3F";
                strInfoText = Properties.SeatMatMeasurementPage.PerfectSignal;
            }
            else if (value > -70 && value <= -60)
            {
                strInfoSymbol = "\uEC3E";
                strInfoText = Properties.SeatMatMeasurementPage.GoodSignal;
            }
            else if (value > -80 && value <= -70)
            {
                strInfoSymbol = "\uEC3D";
                strInfoText = Properties.SeatMatMeasurementPage.NotGoodSignal;
            }
            else if (value <= -80)
            {
                strInfoSymbol = "\uEC3C";
                strInfoText = Properties.SeatMatMeasurementPage.BadSignal;
            }
            else
            {
                strInfoSymbol = "\uEB60";
                strInfoText = Properties.SeatMatMeasurementPage.NoInformationAvailable;
            }
            if (bShowValueInInfoText)
            {
                // Info: Zwischen "keine RSSI verfügbar" & "Wert der RSSI ist -128" muss unterschieden werden.
                if (value == 0)
                {
                    strInfoText += " (?dBm)";
                }
                else if (value < 0)
                {
                    strInfoText += " (" + value.ToString() + "dBm)";
                }
            }
        }

        #region SOCI Icons ToolTip
        // Info: SOCI Icons setzen

        public static string[] SOCI_ICONS 
        {
            // Returns the icon table held by VisuPressMainWindowBusinessLogic; indices 0 to 10
            // follow the charge bands in ProcessSOCIInfo, and index 11 is the fallback.
            get
            {
                return VisuPressMainWindowBusinessLogic.SOCI_ICONS;
            }
        }

        #endregion SOCI Icons ToolTip
        /// <summary>
        /// Picks an icon by tens of percent: 91..100 gives index 10, 81..90 index 9, and so on down
        /// to 1..10 index 1, exactly 0 gives index 0, and 101..255 give the fallback index 11. For
        /// example, 45 falls in 41..50 and yields SOCI_ICONS[5].
        /// </summary>
        private void ProcessSOCIInfo(byte value, ref string strInfoText, ref string strInfoSymbol)
        {
            // Info: je nach wert des gefundenen soci werts ändern wir das icon und text im tooltip
            if (value > 90 && value <= 100)
            {   // Info: Der Akku ist voll geladen
                strInfoSymbol = SOCI_ICONS[10];
            }
            else if (value > 80 && value <= 90)
            {    // Info: Der Akku ist voll geladen
                strInfoSymbol = SOCI_ICONS[9];
            }
            else if (value > 70 && value <= 80)
            {   // Info: Der Mobile ist geladen. Der Akku ist ok.
                strInfoSymbol = SOCI_ICONS[8];
            }
            else if (value > 60 && value <= 70)
            {   // Info: Der Mobile ist geladen. Der Akku ist ok.
                strInfoSymbol = SOCI_ICONS[7];
            }
            else if (value > 50 && value <= 60)
            {   //  Info: Der Mobile ist geladen. Der Akku ist ok.
                strInfoSymbol = SOCI_ICONS[6];
            }
            else if (value > 40 && value <= 50)
            {   //  Info: Der Mobile ist geladen. Der Akku ist ok.
                strInfoSymbol = SOCI_ICONS[5];
            }
            else if (value > 30 && value <= 40)
            {    //Info: Der Mobile ist geladen.
                strInfoSymbol = SOCI_ICONS[4];
            }
            else if (value > 20 && value <= 30)
            {    // Info: Der Akku neigt zur Ladung. SIe können es noch kurz verwenden.
                strInfoSymbol = SOCI_ICONS[3];
            }
            else if (value > 10 && value <= 20)
            {    // Info: Der Akku ist beinahe leer und wird bald Strom laden. Bitte laden Sie den Akku.
                strInfoSymbol = SOCI_ICONS[2];
            }
            else if (value > 0 && value <= 10)
            {    // Info: Der Akku ist leer oder der Akku ist noch nocht vollständig mit Strom versorgr, bitte laden Sie den Akku. Wenn Sie das Gerät über kabel verbinden, können Sie es wie sonst auch benutzen.
                strInfoSymbol = SOCI_ICONS[1];
            }
            else if (value == 0)
            {
                strInfoSymbol = SOCI_ICONS[0];
            }
            else
            {
                strInfoSymbol = SOCI_ICONS[11];
            }

            // value is a byte, so the lower bound always holds and only values above 100 get the
            // unknown "?%" text.
            if (value <= 100 && value >= 0)
            {
                strInfoText = Properties.SeatMatMeasurementPage.StateOfCharge + ": " + value.ToString() + "%";
            }
            else
            {
                strInfoText = Properties.SeatMatMeasurementPage.StateOfCharge + ":  ?%";
            }
        }
        #endregion Processing of New RSSI and SOCI Values
        #endregion SOCI Publics

        #region MeasurementFrequency

        /// <summary>
        /// Reads one client's desired and used scan frequencies from the client property dictionary
        /// of the device set, decoding each ushort with the communication byte order. It returns
        /// true only when both are present and non-zero; otherwise it returns false, and the
        /// outputs keep whatever was decoded or zero.
        /// </summary>
        public bool GetMeasureFreq(int clientIdx, out ushort desiredFreq, out ushort usedFreq)
        {
            desiredFreq = 0;
            usedFreq = 0;

            // Negative or too large indices return false with both outputs at zero.
            if (clientIdx < 0 || clientIdx > (m_arrSensorSOCI.Length - 1))
            {
                return false;
            }

            if (CurrentDeviceSetInfo != null &&
                CurrentDeviceSetInfo.IsSensorDataDefined(clientIdx))
            {
                byte[] desired_ = null;
                byte[] used_ = null;
                Dictionary<UInt16, byte[]> clientProps = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx).ClientProperties;

                if (clientProps.TryGetValue(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ, out desired_))
                {
                    desiredFreq = TransferData.ConvertBytesTo<ushort>(desired_, 0, BaseConstants.CommunicationIsBigEndian);
                }
                if (clientProps.TryGetValue(BaseConstants.PROP_DEVICE_USEDSCANFREQ, out used_))
                {
                    usedFreq = TransferData.ConvertBytesTo<ushort>(used_, 0, BaseConstants.CommunicationIsBigEndian);
                }

    
                // A missing or zero value for either frequency makes the pair unusable for the
                // status display.
                if (desiredFreq > 0 && usedFreq > 0)
                {
                    return true;
                }

            }

                return false;
        }

        /// <summary>
        /// Setting the visibility also re-notifies text, tooltip and brush, so their bindings
        /// refresh together when the indicator is shown or hidden.
        /// </summary>
        public Visibility MeasureFreq_Visibility 
        {
            get {
                return m_MeasureFreq_Visibility;
            }
            set {
                m_MeasureFreq_Visibility = value;
                NotifyPropertyChanged("MeasureFreq_Visibility");
                NotifyPropertyChanged("MeasureFreq_Text");
                NotifyPropertyChanged("MeasureFreq_Tooltip");
                NotifyPropertyChanged("MeasureFreq_ColorBrush");
            }
        }

        public Color MeasureFreq_Color
        {
            get
            {
                return m_MeasureFreq_Color;
            }
            protected set
            {
                if (m_MeasureFreq_Color.Equals(value) == false)
                {
                    m_MeasureFreq_Color = value;
                    NotifyPropertyChanged("MeasureFreq_Color");
                    NotifyPropertyChanged("MeasureFreq_ColorBrush");
                }
            }
        }

        public SolidColorBrush MeasureFreq_ColorBrush
        {
            get
            {
                return new SolidColorBrush(m_MeasureFreq_Color);
            }
        }

        public string MeasureFreq_Text
        {
            get
            {
                return m_MeasureFreq_Text;
            }
            protected set
            {
                m_MeasureFreq_Text = value;
                NotifyPropertyChanged("MeasureFreq_Text");
            }
        }

        public string MeasureFreq_Tooltip
        {
            get
            {
                return m_MeasureFreq_Tooltip;
            }
            protected set
            {
                // ScanRateOptionTooltip_Text is notified together with this tooltip on every
                // assignment.
                m_MeasureFreq_Tooltip = value;
                NotifyPropertyChanged("MeasureFreq_Tooltip");
                NotifyPropertyChanged("ScanRateOptionTooltip_Text");
            }
        }

        /// <summary>
        /// Collects the used and desired frequencies of each client with defined sensor data and
        /// flags clients running below their desired rate. It then colours the indicator, composes
        /// a tooltip with one line per client, and shows the lowest used frequency as text.
        /// Example: 50 of 100 and 100 of 100 give the warn colour and the not-desired hint, with
        /// lines "50/100Hz" and "100Hz" and the text "50Hz".
        /// </summary>
        private void RefreshMeasureFreqencyStatusOnGUI(
            )
        {
            // UInt16.MaxValue marks a client without usable frequencies, so it never wins the
            // minimum below and ProcessMeasFreqInfo renders it as unknown.
            ushort[] arrDesiredMeasFreq = ArrayHelper.CreateAndInitArray<ushort>((int)ConnectionManager.Connection.Clients.ConnectionCount, UInt16.MaxValue);
            ushort[] arrUsedMeasFreq = ArrayHelper.CreateAndInitArray<ushort>((int)ConnectionManager.Connection.Clients.ConnectionCount, UInt16.MaxValue);
            bool[] arrNotDesired = new bool[ConnectionManager.Connection.Clients.ConnectionCount];
            
            for (int i = 0; i < (int)ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                if (CurrentDeviceSetInfo.IsSensorDataDefined(i) == false)
                {
                    arrNotDesired[i] = false;
                    continue;
                }

                ushort usedFreq = 0;
                ushort desiredFreq = 0;
                if (GetMeasureFreq(i, out desiredFreq, out usedFreq))
                {
                    arrDesiredMeasFreq[i] = desiredFreq;
                    arrUsedMeasFreq[i] = usedFreq;
                    // Only clients for which GetMeasureFreq succeeded can be flagged; all others
                    // keep false.
                    arrNotDesired[i] = (usedFreq < desiredFreq) ? true : false;
                }
            }
            // The lambda captures strHint and replaces it; because Invoke runs synchronously, the
            // new hint is already set when the tooltip is built below.
            string strHint = Properties.SeatMatMeasurementPage.MeasuringFrequencyHint;
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Info: Farbe des Icons im ToolTip 
                if (ArrayHelper.IfAny(arrNotDesired, true))
                {
                    MeasureFreq_Color = FreqWarnColor;
                    strHint = Properties.SeatMatMeasurementPage.MeasuringFrequencyHint_NotDesired;
                }
                else
                {
                    MeasureFreq_Color = NormalColor;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);

            // Info: ToolTip mit Text befüllen  

            String strFreqInfo = strHint + System.Environment.NewLine;

            // Info: Für die einzelnen Sensoren die werte bestimmen und davon jeweils die Tooltips befuellen
            for (int i = 0; i < (int)ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                string strClient = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (i + 1).ToString();
                string strInfo = Properties.SeatMatMeasurementPage.MeasuringFrequency + ":  ?Hz";
                
                // Clients without sensor data keep the unknown-frequency text.
                if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                {
                    ProcessMeasFreqInfo(arrUsedMeasFreq[i], arrDesiredMeasFreq[i], arrNotDesired[i], ref strInfo);
                }

                strFreqInfo += strClient + ": " + strInfo;

                // Info: Trenner
                if (i != ConnectionManager.Connection.Clients.ConnectionCount - 1)
                {
                    strFreqInfo += System.Environment.NewLine;
                }
            }

            // If every entry is still the sentinel, no client reported a frequency, so the
            // indicator is hidden and its text is unknown.
            if (arrUsedMeasFreq.Min() == UInt16.MaxValue)
            {
                MeasureFreq_Text = "?Hz";
                MeasureFreq_Visibility = Visibility.Collapsed;
            }
            else
            {
                MeasureFreq_Text = arrUsedMeasFreq.Min().ToString("F0") + "Hz";
                MeasureFreq_Visibility = Visibility.Visible;
            }

            MeasureFreq_Tooltip = strFreqInfo;

            return;
        }

        /// <summary>
        /// Formats one client's line. It shows used/desired when the client runs below its desired
        /// rate, the used rate alone otherwise, and unknown when either value is zero or the
        /// MaxValue sentinel; flagged 80 and 100 give "80/100Hz".
        /// </summary>
        private void ProcessMeasFreqInfo(ushort usedFreq, ushort desiredFreq, bool notDesired, ref string strInfoText)
        {
            if (usedFreq != 0 && desiredFreq != 0 && usedFreq != UInt16.MaxValue && desiredFreq != UInt16.MaxValue)
            {
                if (notDesired)
                {
                    strInfoText = String.Format(Properties.SeatMatMeasurementPage.MeasuringFrequency + ":  {0}/{1}Hz", usedFreq, desiredFreq);
                }
                else
                {
                    strInfoText = String.Format(Properties.SeatMatMeasurementPage.MeasuringFrequency + ":  {0}Hz", usedFreq);
                }
            }
            else
            {
                strInfoText = Properties.SeatMatMeasurementPage.MeasuringFrequency + ":  ?Hz";
            }
        }
        #endregion MeasurementFrequency
        #region Connection Manager Functions

        /// <summary>
        /// Connection-Manager virtual functions (FTDI).
        /// </summary>
        private async Task ConnectionManager_OnNewConnectionStateInfo(FtdiCommunication.ConnectionManagerFtdiBase sender, int clientIdx, long inputBufferSize = -1, sbyte rssi = SByte.MinValue, byte soci = 0)
        {
            // The default of each argument means not supplied: a negative buffer size, an RSSI of
            // SByte.MinValue and a SOCI of 0 are all skipped, so only supplied values are
            // forwarded. Any exception is caught and dropped, so the awaiting caller completes
            // normally.
            try
            {
                if (inputBufferSize >= 0)
                {
                    // The buffer size is written on the UI dispatcher at DataBind priority and
                    // awaited before the RSSI and SOCI updates run.
                    await this.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        this.InputBufferSize = (uint)inputBufferSize;
                    }), System.Windows.Threading.DispatcherPriority.DataBind);
                }
                if (rssi != SByte.MinValue)
                {
                    SetRSSI(clientIdx, rssi);
                }
                if (soci > 0)
                {
                    SetSOCI(clientIdx, soci);
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion Connection Manager Functions

        #region Color Scale Setting

        /// <summary>
        /// Fetched from page resources on each read; the same index selects the label here, the
        /// tooltip, the button and the ColorScaleSettingPreferences entry.
        /// </summary>
        public List<string> ScaleColorSettings
        {
            get
            {
                return GetPageStringListResource("PredefinedColorScaleSettingLabelList");
            }
        }
        /// <summary>
        /// Returns false with no side effects when the index is unchanged. Otherwise it stores the
        /// index in GeneralSettings, restyles the buttons, passes the preference at that position
        /// in enumeration order (via ElementAt) to VizViewSingleton, and awaits
        /// ScaleChanged(false).
        /// </summary>
        public async Task<bool> SetCurrentColorScaleSettingIdxAsync(int newVal)
        {
            if (newVal != GeneralSettings.CurrentColorScaleSettingIdx)
            {
                GeneralSettings.CurrentColorScaleSettingIdx = newVal;
                ToggleScaleColorSettingButton();
                VizViewSingleton.SetNewColorScaleSetting(Properties.Settings.Default.ColorScaleSettingPreferences.ElementAt(newVal).Value);
                await this.ScaleChanged(false);
                return true;
            }
            else
            {
                return false;
            }
        }
        public int CurrentColorScaleSettingIdx
        {
            get
            {
                return GeneralSettings.CurrentColorScaleSettingIdx;
            }
            set
            {
                // The getter reads GeneralSettings, not m_nColorScaleSettingIdx. The async lambda
                // passed to Dispatcher.Invoke returns at its first await, and the index reaches
                // GeneralSettings before that point, so the notifications below already see the
                // new value while ScaleChanged may still be running.
                this.m_nColorScaleSettingIdx = value;
                this.Dispatcher.Invoke(async () =>
                {
                    await SetCurrentColorScaleSettingIdxAsync(m_nColorScaleSettingIdx);
                });
                NotifyPropertyChanged("CurrentColorScaleSettingIdx");
                NotifyPropertyChanged("PredefinedColorScaleSettingTooltip");
                NotifyPropertyChanged("PredefinedColorScaleSettingLabel");
            }
        }

        public string PredefinedColorScaleSettingLabel
        {
            get
            {
                // Indexes the resource list with the current index, so the list needs an entry for
                // every selectable scale.
                return GetPageStringListResource("PredefinedColorScaleSettingLabelList")[CurrentColorScaleSettingIdx];
            }
        }
        public string PredefinedColorScaleSettingTooltip
        {
            get
            {
                return GetPageStringListResource("PredefinedColorScaleSettingTooltipList")[CurrentColorScaleSettingIdx];
            }
        }
        #endregion Color Scale Setting

        #region Scale/Masspoint Buttons
        /// <summary>
        /// Collect the buttons of the scale color settings panel into m_lstScaleColorSettingButtons.
        /// </summary>
        public void InitializeScaleColorSettingButtons()
        {
            // Appends, without clearing, every panel child whose exact runtime type is Button
            // (subclasses are skipped), in visual order. A button's position in the list becomes
            // its colour scale index for clicks and highlighting, so this should run once.
            UIElementCollection elemCol = this.ScaleColorSettingsCmdBarPanel.Children;
            int elemColCnt = elemCol.Count;
            for (int i = 0; i < elemColCnt; i++)
            {
                UIElement elem = elemCol[i];
                if (elem.GetType().Equals(typeof(Button)))
                {
                    m_lstScaleColorSettingButtons.Add((Button)elem);
                }
            }
            ToggleScaleColorSettingButton();
        }
        /// <summary>
        /// Set all scale color setting buttons to up-state, the selected one to down-state.
        /// </summary>
        private void ToggleScaleColorSettingButton()
        {
            // Queued with InvokeAsync at DataBind priority and not awaited, so the styling is
            // applied after the caller returns; the button at the current index gets the down
            // style and all others the up style.
            this.Dispatcher.InvokeAsync(() =>
            {
                for (int i = 0; i < m_lstScaleColorSettingButtons.Count; i++)
                {
                    if (CurrentColorScaleSettingIdx != i)
                    {
                        m_lstScaleColorSettingButtons[i].Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                        m_lstScaleColorSettingButtons[i].Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    }
                    else
                    {
                        m_lstScaleColorSettingButtons[i].Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                        m_lstScaleColorSettingButtons[i].Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.DataBind);
        }
        /// <summary>
        /// Only the background changes on hover; MouseLeave restores it.
        /// </summary>
        private void Button_ScaleColorSetting_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Button).Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }
        private void Button_ScaleColorSetting_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the down background for the selected button and transparency for the
            // others, matching ToggleScaleColorSettingButton.
            if (this.m_lstScaleColorSettingButtons.IndexOf(sender as Button) == CurrentColorScaleSettingIdx)
            {
                (sender as Button).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
            }
            else
            {
                (sender as Button).Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
        }
        private async void ScaleColorSettingButton_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's position in the list is the requested index; the button name is
            // then passed on through ProxySend_NotifyPressVisCmdMenuButtonForComparision.
            await this.SetCurrentColorScaleSettingIdxAsync(m_lstScaleColorSettingButtons.IndexOf(sender as Button));
            if (sender != null)
            {
                await VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision((sender as Button).Name, true);
            }
        }
        #region Masspoints

        #region CoP-Ctrls Masspoint Funcs

        private void ClearCopCtrlsMassPoints()
        {
 
        }

        private void ClearCopCtrlMassPoints(int copCtrlIdx)
        {
           
        }

        public bool LiveCopButtonIsEnabled { get; set; }

        private void SaveMassPointsOnVisCache()
        {
        }

        private void RestoreMassPointsOnVisCache()
        {
        }

        private void SaveLiveCopCache()
        {
        }

        private void RestoreLiveCopCache()
        {
        }

        public bool ShowLiveCop { get; set; }

        private void SetCopDisplayStyle(int copCtrlIdx, bool doDisplay, float pointRadius, bool showProgress, bool showCoordSystem)
        {
           
        }

        private void ToggleLiveCopButton()
        {
            
        }

        private void LiveCopButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SetShowCopCtrlsMassPoints(bool newValue)
        {
        }

        #endregion CoP-Ctrls Masspoint Funcs



        #region Vis-Ctrls Masspoint Funcs

        /// <summary>
        /// VisCtrls, VisMasspointTimestamps and MassPointsOnVisCache are parallel by visualizer
        /// index. For every control with a masspoint history, the history, its timestamps and the
        /// cached points are emptied together so they stay aligned.
        /// </summary>
        private void ClearVisCtrlsMassPoints()
        {
            if (this.VisCtrls != null)
            {
                for (int i = 0; i < this.VisCtrls.Length; i++)
                {
                    if (this.VisCtrls[i] != null &&
                        this.VisCtrls[i].MasspointHistory != null)
                    {
                        this.VisCtrls[i].MasspointHistory.Clear();
                        this.VisMasspointTimestamps[i].Clear();
                        this.MassPointsOnVisCache[i] = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[0];
                    }
                }
            }
        }

        /// <summary>
        /// Single-index form of the clearing above; visIdx must lie within the VisCtrls array.
        /// </summary>
        private void ClearVisCtrlMassPoints(int visIdx)
        {
            if (this.VisCtrls != null &&
                this.VisCtrls[visIdx] != null &&
                this.VisCtrls[visIdx].MasspointHistory != null)
            {
                this.VisCtrls[visIdx].MasspointHistory.Clear();
                this.VisMasspointTimestamps[visIdx].Clear();
                this.MassPointsOnVisCache[visIdx] = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[0];
            }
        }
        /// <summary>
        /// Reads true only if every non-null control shows masspoints; a null array reads false,
        /// and an array of only null entries reads true. Setting applies the value to every
        /// non-null control, stores it in GeneralSettings and restyles the button.
        /// </summary>
        public bool ShowMasspointsOnVisualizer
        {
            get
            {
                if (VisCtrls == null)
                {
                    return false;
                }
                for (int i = 0; i < this.VisCtrls.Length; i++)
                {
                    if (this.VisCtrls[i] != null && this.VisCtrls[i].ShowMasspoints == false)
                    {
                        return false;
                    };
                }
                return true;
            }
            set
            {
                for (int i = 0; i < this.VisCtrls.Length; i++)
                {
                    if (this.VisCtrls[i] != null)
                    {
                        this.VisCtrls[i].ShowMasspoints = value;
                    }
                }
                this.GeneralSettings.IsShowMasspointsSelected = value;
                ToggleMasspointsButton();
                NotifyPropertyChanged("ShowMasspointsOnVisualizer");
            }
        }
        /// <summary>
        /// Toggle masspoint button.
        /// </summary>
        private void ToggleMasspointsButton()
        {
            // Queued at DataBind priority; it reads ShowMasspointsOnVisualizer when it runs, so
            // the style follows the controls' state at that moment.
            this.Dispatcher.InvokeAsync(() =>
            {
                if (this.ShowMasspointsOnVisualizer)
                {
                    this.MasspointsButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                    this.MasspointsButton.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    this.MasspointsButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                    this.MasspointsButton.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                }
            }, System.Windows.Threading.DispatcherPriority.DataBind);
        }
              #endregion Vis-Ctrls Masspoint Funcs 
        #endregion Masspoints
        #endregion Scale/Masspoint Buttons 
    }



}

/*
 * Keeps each client's signal strength (RSSI) and state of charge (SOCI) in per-client arrays. It
 * turns them into a summary icon, color and tooltip, plus per-client tooltip labels, icons and
 * colors. Readings arrive through ConnectionManager_OnNewConnectionStateInfo or the reset methods
 * and are stored by SetRSSI/SetSOCI; each stored value triggers RefreshRSSIStatusOnGUI or
 * RefreshSOCIStatusOnGUI, which take the lowest value among compatible connected clients, color it
 * against thresholds from the settings and map it to glyphs and texts through ProcessRSSIInfo and
 * ProcessSOCIInfo. The resulting properties raise PropertyChanged for bindings and are copied to
 * the PlantaPress and SeatMat connection screens whenever those are set.
 * SOCIInitRssiAndSociDisplay creates the arrays and must run before any Set or refresh call.
 * ConnectionManager_OnDisturbedCommunication separately builds the text of the
 * disturbed-connection tooltip.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Timers;

using Helpers;
using MasterDataComponents;

using FtdiCommunication;
using FtdiCommunication.MatrixSensor;

namespace VisuPress
{
    /// <summary>
    /// Enthält die gesamte GUI-Logik
    /// </summary>
    public partial class VisuPressMainWindowBusinessLogic :
        IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling,
        ISetTaraPressure, ICSVOptionsSelection
    {
        #region Properties

        /// <summary>
        /// Raises a change notification only when the text actually differs. Unlike the RSSI and
        /// SOCI properties it is not copied to the PlantaPress or SeatMat connection screens, so
        /// views must bind to it. ConnectionManager_OnDisturbedCommunication assigns it on the UI
        /// dispatcher.
        /// </summary>
        public string Disturbed_IconTooltip
        {
            get
            {
                return m_Disturbed_IconTooltip;
            }
            set
            {
                if (m_Disturbed_IconTooltip != value)
                {
                    m_Disturbed_IconTooltip = value;
                    NotifyPropertyChanged("Disturbed_IconTooltip");
                }
            }
        }

        /// <summary>
        /// Same compare-then-notify pattern as Disturbed_IconTooltip: notification only, no
        /// forwarding to the connection screens.
        /// </summary>
        public string ConnectionState_IconTooltip
        {
            get
            {
                return m_ConnectionState_IconTooltip;
            }
            set
            {
                if (m_ConnectionState_IconTooltip != value)
                {
                    m_ConnectionState_IconTooltip = value;
                    NotifyPropertyChanged("ConnectionState_IconTooltip");
                }
            }
        }

        /// <summary>
        /// Size of USB Input Buffer 
        /// </summary>
        public uint InputBufferSize
        {
            get { return m_InputBufferSize; }
            // The setter is protected, so outside callers can only read the value.
            // ConnectionManager_OnNewConnectionStateInfo writes it through the UI dispatcher,
            // which keeps the PropertyChanged event on the UI thread.
            protected set
            {
                if (m_InputBufferSize != value)
                {
                    m_InputBufferSize = value;
                    NotifyPropertyChanged("InputBufferSize");
                }
            }
        }

        /// <summary>
        /// sets RSSI and SOCI to unknown/default values
        /// </summary>
        public void ResetClientsConnectionInfos()
        {
            // The colors are set first so the screens receive NormalColor at once. Each
            // SetRSSI/SetSOCI call below runs a full refresh that may recolor them, which is why
            // the dispatcher block further down sets NormalColor again at the end.
            RSSI_Color = NormalColor;
            SOCI_Color = NormalColor;

            // The loop runs over the live connection count, not MaxConnectionCount, so slots
            // beyond ConnectionCount keep their previous values. Each client gets RSSI 0, which
            // ProcessRSSIInfo treats as unknown, and SOCI 0, which ProcessSOCIInfo would show as
            // the empty-battery icon with "0%". The assignments that follow then replace that
            // client's tooltip icon and color with the unknown icon and the normal tooltip color.
            for (var idx = 0; idx < CurrentConnectionManager.Connection.Clients.ConnectionCount; idx++)
            {
                SetRSSI(idx, 0);
                SetSOCI(idx, 0);

                // The label text is not changed here. The notification lets bindings reread the
                // per-client label, which the refresh triggered by SetSOCI may have rewritten.
                NotifyPropertyChanged("SOCI_ToolTipLabelClient" + idx);

                // Writes straight into the backing array rather than through the
                // SOCI_ToolTipIconClients setter, so the per-index notification has to be raised
                // by hand on the next line.
                m_arrSOCI_ToolTipIconClients[idx] = SOCI_ICONS[11];
                NotifyPropertyChanged("SOCI_ToolTipIconClient" + idx);

                // Assigning an element does not pass through the array property's setter, which
                // only reacts to a new array reference, so the brush notification for this index
                // must be raised explicitly.
                SOCI_ToolTipIconColorClients[idx] = NormalColorToolTip;
                NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient" + idx);
            }

            // Forces the summary icon and tooltip to the same "no information" glyph and text that
            // ProcessRSSIInfo produces for an unknown value. This overrides whatever the refreshes
            // above computed from the zeroed readings.
            RSSI_Icon = "\uEB60";
            RSSI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            // Index 11 of SOCI_ICONS is the unknown-charge icon used throughout. Without this
            // line, the SetSOCI(…, 0) calls above would leave the empty-battery icon from index 0
            // for a connected client.
            SOCI_Icon = SOCI_ICONS[11];
            SOCI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            // Runs synchronously on the UI thread at DataBind priority, and is skipped when there
            // is no Application or Dispatcher. The two color assignments matter here: SOCI 0 from
            // the loop can fall at or below the alarm threshold in RefreshSOCIStatusOnGUI, so both
            // colors are set back to NormalColor after the refreshes have run.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                RSSI_Icon = RSSI_Icon;
                RSSI_IconTooltip = RSSI_IconTooltip;
                RSSI_Color = NormalColor;
                SOCI_Color = NormalColor;
                SOCI_Icon = SOCI_Icon;
                SOCI_IconTooltip = SOCI_IconTooltip;
            }, DispatcherPriority.DataBind);

            // Pushes the tooltip label, icon and color of clients 0 and 1 to the PlantaPress
            // screen. This reads index 1 of the arrays, so they must hold at least two entries
            // whenever that screen is set.
            if (UsedPlantaPress_ConnectionScreen != null)
            {
                //refresh
                if (UsedPlantaPress_ConnectionScreen != null)
                {
                    NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;

                    NotifyPropertyChanged("SOCI_ToolTipLabelClient1");
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient1 = SOCI_ToolTipLabelClient1;

                    NotifyPropertyChanged("SOCI_ToolTipIconClient0");
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;

                    NotifyPropertyChanged("SOCI_ToolTipIconClient1");
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient1 = SOCI_ToolTipIconClient1;

                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];

                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient1 = SOCI_ToolTipIconColorClients[1];
                }
            }

            // The SeatMat screen only exposes client 0, so only index 0 is forwarded.
            if (UsedSeatMat_ConnectionScreen != null)
            {
                if (UsedSeatMat_ConnectionScreen != null)
                {
                    NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
                    UsedSeatMat_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;

                    NotifyPropertyChanged("SOCI_ToolTipIconClient0");
                    UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;

                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
                    UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];
                }
            }
        }

        /// <summary>
        /// resets the specified client`s connecion infos to unknown/default state
        /// </summary>
        /// <param name="clientIdx">the client index to reset</param>
        public void ResetClientConnectionInfo(int clientIdx)
        {
            InputBufferSize = m_InputBufferSize;

            // Restores one client to the same unknown markers used at initialisation: RSSI 0 and
            // SOCI 255. ProcessRSSIInfo and ProcessSOCIInfo render these as "no information" and
            // "?%". Each call refreshes the summary display for all clients.
            SetRSSI(clientIdx, 0);
            SetSOCI(clientIdx, 255);
        }

        #region [VisuPressBaseComponents.Abstracts.VisuPressMainWindowBusinessLogicBase implementation]

        /// <summary>
        /// sets RSSI to a value of the specified client
        /// </summary>
        /// <param name="clientIdx">client index</param>
        /// <param name="newRSSI">RSSI value</param>
        public void SetRSSI(int clientIdx, sbyte newRSSI)
        {
            // An out-of-range index is ignored and no refresh runs. Within range, the refresh runs
            // on every call even when the stored value is unchanged, so a repeated identical
            // report still rebuilds icon, color and tooltip. The array is created by
            // SOCIInitRssiAndSociDisplay, which must run before the first call.
            if (clientIdx >= 0 && clientIdx < m_arrSensorRSSI.Length)
            {
                if (m_arrSensorRSSI[clientIdx] != newRSSI)
                {
                    m_arrSensorRSSI[clientIdx] = newRSSI;
                }
                RefreshRSSIStatusOnGUI();
            }
        }

        /// <summary>
        /// gets RSSI value of the specified client
        /// </summary>
        /// <param name="clientIdx">client index</param>
        /// <returns>RSSI value of the specified client</returns>
        public sbyte GetRSSI(int clientIdx)
        {
            // An out-of-range index yields 0, the value ProcessRSSIInfo treats as "no
            // information", so callers need no separate bounds check.
            if (clientIdx < 0 || clientIdx > (m_arrSensorRSSI.Length - 1))
            {
                return 0;
            }

            return m_arrSensorRSSI[clientIdx];
        }

        /// <summary>
        /// sets SOCI to a value of the specified client
        /// </summary>
        /// <param name="clientIdx">client index</param>
        /// <param name="newSOCI">SOCI value</param>
        public void SetSOCI(int clientIdx, byte newSOCI)
        {
            // Same pattern as SetRSSI: an out-of-range index is dropped silently. Otherwise the
            // value is stored and RefreshSOCIStatusOnGUI recomputes every client's tooltip data
            // and the summary icon and color.
            if (clientIdx >= 0 && clientIdx < m_arrSensorSOCI.Length)
            {
                if (m_arrSensorSOCI[clientIdx] != newSOCI)
                {
                    m_arrSensorSOCI[clientIdx] = newSOCI;
                }
                RefreshSOCIStatusOnGUI();
            }
        }

        /// <summary>
        /// gets SOCI value of the specified client
        /// </summary>
        /// <param name="clientIdx">client index</param>
        /// <returns>SOCI value of the specified client</returns>
        public byte GetSOCI(int clientIdx)
        {
            // An out-of-range index yields 255. ProcessSOCIInfo maps that to the unknown icon
            // (index 11) and "?%". It never lowers the minimum taken in RefreshSOCIStatusOnGUI,
            // because that minimum starts at 255.
            if (clientIdx < 0 || clientIdx > (m_arrSensorSOCI.Length - 1))
            {
                return 255;
            }

            return m_arrSensorSOCI[clientIdx];
        }
        #endregion [VisuPressBaseComponents.Abstracts.VisuPressMainWindowBusinessLogicBase implementation]
        #endregion Properties

        #region Members

        #region [Color references and cached member]

        /// <summary>
        /// color of the @see SOCI_Icon
        /// </summary>
        public Color SOCI_Color
        {
            get { return m_SOCI_Color; }
            set
            {
                // The change check skips redundant work when RefreshSOCIStatusOnGUI reassigns the
                // same color on each refresh. Both SOCI_Color and SOCI_ColorBrush are notified
                // because the brush is derived from this field.
                if (m_SOCI_Color != value)
                {
                    m_SOCI_Color = value;

                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.SOCI_Color = m_SOCI_Color;
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.SOCI_Color = m_SOCI_Color;
                    }

                    NotifyPropertyChanged("SOCI_Color");
                    NotifyPropertyChanged("SOCI_ColorBrush");
                }
            }
        }

        /// <summary>
        /// Color of the @see SOCI_Icon
        /// </summary>
        public SolidColorBrush SOCI_ColorBrush
        {
            // A new brush is built from the stored color on every read.
            get { return new SolidColorBrush(m_SOCI_Color); }
        }

        /// <summary>
        /// color of the @see RSSI_Icon
        /// </summary>
        public Color RSSI_Color
        {
            get { return m_RSSI_Color; }
            set
            {
                // Mirrors SOCI_Color: forwards the color to whichever connection screens exist,
                // then notifies both the color and the brush derived from it.
                if (m_RSSI_Color != value)
                {
                    m_RSSI_Color = value;
                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.RSSI_Color = m_RSSI_Color;
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.RSSI_Color = m_RSSI_Color;
                    }

                    NotifyPropertyChanged("RSSI_Color");
                    NotifyPropertyChanged("RSSI_ColorBrush");
                }
            }
        }

        /// <summary>
        /// Color of the @see RSSI_Icon
        /// </summary>
        public SolidColorBrush RSSI_ColorBrush
        {
            // Has no setter and depends on RSSI_Color raising the "RSSI_ColorBrush" notification;
            // each read builds a new brush.
            get { return new SolidColorBrush(m_RSSI_Color); }
        }

        #endregion

        #region RSSI

        /// <summary>
        /// Gui for receive signal
        /// </summary>
        public string RSSI_Icon
        {
            get
            {
                return m_RSSI_Icon;
            }
            set
            {
                // Only a changed glyph is forwarded to the screens and announced. The string is an
                // icon-font glyph chosen by ProcessRSSIInfo or set by the reset methods.
                if (m_RSSI_Icon != value)
                {
                    m_RSSI_Icon = value;
                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.RSSI_Icon = m_RSSI_Icon;
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.RSSI_Icon = m_RSSI_Icon;
                    }

                    NotifyPropertyChanged("RSSI_Icon");
                }
            }
        }

        /// <summary>
        /// Tooltip of @see RSSI_Icon
        /// </summary>
        public string RSSI_IconTooltip
        {
            get
            {
                return m_RSSI_IconTooltip;
            }
            set
            {
                // The text holds one summary line plus one line per client, built in
                // RefreshRSSIStatusOnGUI. On a change it is forwarded to both screens and
                // announced.
                if (m_RSSI_IconTooltip != value)
                {
                    m_RSSI_IconTooltip = value;

                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.RSSI_IconTooltip = m_RSSI_IconTooltip;
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.RSSI_IconTooltip = m_RSSI_IconTooltip;
                    }

                    NotifyPropertyChanged("RSSI_IconTooltip");
                }
            }
        }

        /// <summary>
        /// Shows the RSSI in user interface
        /// </summary>
        private void RefreshRSSIStatusOnGUI()
        {
            var strNewGeneralSymbol = "";
            var strNewSymbol = "";
            var strNewGeneralRSSI_InfoText = "";

            // ermittle den geringsten SensorRSSI von den angeschlossenen Sensoren                      
            sbyte smallerValue = 127;
            // smallerValue starts at 127, the sbyte maximum, and only compatible connected clients
            // lower it, so the weakest signal drives the summary. Example: readings -55 and -72
            // give -72. An unknown reading of 0 sits above any real negative reading and does not
            // hide it. With no compatible client the value stays 127, which ProcessRSSIInfo maps
            // to "no information".
            for (int idx = 0; idx < CurrentConnectionManager.Connection.Clients.ConnectionCount; idx++)
            {
                if (CurrentConnectionManager.Connection.IsCompatibleClientConnected(idx)
                    && GetRSSI(idx) <= smallerValue)
                {
                    smallerValue = GetRSSI(idx);
                }
            }

            // Farbe am GUI setzen
            Application.Current?.Dispatcher?.Invoke(() =>
            {

                // The branches assume the warn threshold lies above the alarm threshold. With
                // hypothetical settings of warn -70 and alarm -80, a minimum of -75 gives
                // WarnColor, -80 gives AlarmColor and -65 gives NormalColor. Invoke blocks the
                // caller until the UI thread has applied the color.
                if (smallerValue <= Properties.Settings.Default.RSSIThresholdStreamingWarn && smallerValue > Properties.Settings.Default.RSSIThresholdStreamingAlarm)
                {
                    RSSI_Color = WarnColor;
                }
                else if (smallerValue <= Properties.Settings.Default.RSSIThresholdStreamingAlarm)
                {
                    RSSI_Color = AlarmColor;
                }
                else
                {
                    RSSI_Color = NormalColor;
                }

            }, DispatcherPriority.Normal);

            // Informationen synchronisieren
            ProcessRSSIInfo(smallerValue, ref strNewGeneralRSSI_InfoText, ref strNewGeneralSymbol);

            // The tooltip starts with the summary text and a line break. It then holds one
            // "<SensorDeviceDescription> N: text" line per client in index order, with line breaks
            // only between entries. Clients that are not compatibly connected keep the "no
            // information ( ?dBm)" text.
            var strNewSymbolRSSI_IconTooltip = strNewGeneralRSSI_InfoText + System.Environment.NewLine;
            for (int idx = 0; idx < CurrentConnectionManager.Connection.Clients.ConnectionCount; idx++)
            {
                var strNBoxInfo = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (idx + 1);
                var strNBoxRSSI_InfoText = Properties.VisuPressMainWindow.NoInformationAvailable + " ( ?dBm)";

                if (CurrentConnectionManager.Connection.IsCompatibleClientConnected(idx))
                {
                    // Passing true appends the reading, e.g. -65 becomes the GoodSignal text
                    // followed by " (-65dBm)".
                    ProcessRSSIInfo(GetRSSI(idx), ref strNBoxRSSI_InfoText, ref strNewSymbol, true);
                }

                strNewSymbolRSSI_IconTooltip += strNBoxInfo + ": " + strNBoxRSSI_InfoText;

                // if not last
                if (idx != CurrentConnectionManager.Connection.Clients.ConnectionCount - 1)
                {
                    strNewSymbolRSSI_IconTooltip += System.Environment.NewLine;
                }
            }

            // Notify everyone
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Both values are assigned on the UI thread. Their setters forward to the screens
                // and raise notifications only where the value changed.
                RSSI_Icon = strNewGeneralSymbol;
                RSSI_IconTooltip = strNewSymbolRSSI_IconTooltip;
            }, DispatcherPriority.Normal);
        }


        /// <summary>
        /// Calculates some ui information for rssi
        /// </summary>
        /// <param name="value">rssi</param>
        /// <param name="strInfoText">text for the ui-tooltip</param>
        /// <param name="strInfoSymbol">a special icon</param>
        private void ProcessRSSIInfo(sbyte value, ref string strInfoText, ref string strInfoSymbol, bool bShowValueInInfoText = false)
        {
            // Bands are upper-inclusive: (-60, 0) is perfect, (-70, -60] good, (-80, -70] not
            // good, and at or below -80 bad, so -60 counts as good, not perfect. Zero and every
            // positive value, including the start value 127 used when no client is connected, fall
            // through to the no-information glyph.
            if (value > -60 && value < 0)
            {
                strInfoSymbol = "\uEC3F";
                strInfoText = Properties.VisuPressMainWindow.PerfectSignal;
            }
            else if (value > -70 && value <= -60)
            {
                strInfoSymbol = "\uEC3E";
                strInfoText = Properties.VisuPressMainWindow.GoodSignal;
            }
            else if (value > -80 && value <= -70)
            {
                strInfoSymbol = "\uEC3D";
                strInfoText = Properties.VisuPressMainWindow.NotGoodSignal;
            }
            else if (value <= -80)
            {
                strInfoSymbol = "\uEC3C";
                strInfoText = Properties.VisuPressMainWindow.BadSignal;
            }
            else
            {
                strInfoSymbol = "\uEB60";
                strInfoText = Properties.VisuPressMainWindow.NoInformationAvailable;
            }

            // füge RSSI-Informationen hinzu
            if (bShowValueInInfoText)
            {
                // unknown
                if (value == 0)
                {
                    // 0 is the unknown marker, so a question mark replaces the number. Positive
                    // values get no suffix at all, because neither branch matches.
                    strInfoText = strInfoText + " (" + "?" + "dBm)";
                }
                else if (value < 0)
                {
                    // e.g. -82 yields the BadSignal text plus " (-82dBm)".
                    strInfoText = strInfoText + " (" + value + "dBm)";
                }
            }
        }
        #endregion



        #region SOCI

        /// <summary>
        /// State of charge indicator of sensor 0
        /// </summary>
        public byte Sensor0SOCI
        {
            get
            {
                return m_Sensor0SOCI;
            }
            set
            {
                // Only a real change raises the notification and triggers a full SOCI refresh.
                if (m_Sensor0SOCI != value)
                {
                    m_Sensor0SOCI = value;
                    NotifyPropertyChanged("Sensor0SOCI");
                    RefreshSOCIStatusOnGUI();
                }
            }
        }


        /// <summary>
        /// Same as Sensor0SOCI for the second sensor: a change notifies and reruns
        /// RefreshSOCIStatusOnGUI.
        /// </summary>
        public byte Sensor1SOCI
        {
            get
            {
                return m_Sensor1SOCI;
            }
            set
            {
                if (m_Sensor1SOCI != value)
                {
                    m_Sensor1SOCI = value;
                    NotifyPropertyChanged("Sensor1SOCI");
                    RefreshSOCIStatusOnGUI();
                }
            }
        }

        /// <summary>
        /// State of charge of battery sensors
        /// </summary>
        public string SOCI_Icon
        {
            get
            {
                return m_SOCI_Icon;
            }
            set
            {
                // Glyph chosen by ProcessSOCIInfo from the lowest charge among connected clients.
                // It is forwarded to both screens and announced only when it changes.
                if (m_SOCI_Icon != value)
                {
                    m_SOCI_Icon = value;

                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.SOCI_Icon = m_SOCI_Icon;
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.SOCI_Icon = m_SOCI_Icon;
                    }

                    NotifyPropertyChanged("SOCI_Icon");
                }
            }
        }

        /// <summary>
        /// Tooltip of the @see SOCI_ColorBrush
        /// </summary>
        public string SOCI_IconTooltip
        {
            get
            {
                return m_SOCI_IconTooltip;
            }
            set
            {
                // Holds the summary charge text followed by a line break, as built in
                // RefreshSOCIStatusOnGUI, and is forwarded to the screens on change.
                if (m_SOCI_IconTooltip != value)
                {
                    m_SOCI_IconTooltip = value;

                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.SOCI_IconTooltip = m_SOCI_IconTooltip;
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.SOCI_IconTooltip = m_SOCI_IconTooltip;
                    }

                    NotifyPropertyChanged("SOCI_IconTooltip");
                }
            }
        }

        /// <summary>
        /// Creates and initializes the RSSI and SOCI arrays and their tooltip information
        /// </summary>
        private void SOCIInitRssiAndSociDisplay()
        {
            //create arrays
            m_arrSensorSOCI = new byte[MaxConnectionCount];
            // All five arrays are sized to MaxConnectionCount and created before the loop, because
            // each SetRSSI/SetSOCI call below runs a refresh that reads and writes them for every
            // connected client. Those refreshes also read CurrentConnectionManager.Connection, so
            // it must be available before this runs, and its ConnectionCount must not exceed
            // MaxConnectionCount.
            m_arrSOCI_ToolTipIconClients = new string[MaxConnectionCount];
            m_arrSOCI_ToolTipLabelClients = new string[MaxConnectionCount];
            m_arrSOCI_ToolTipIconColorClients = new System.Windows.Media.Color[MaxConnectionCount];
            m_arrSensorRSSI = new sbyte[MaxConnectionCount];

            //initalize
            for (int idx = 0; idx < MaxConnectionCount; idx++)
            {
                // Initial tooltip state per client: the unknown battery icon, the label
                // "<SensorDeviceDescription> N" with N counted from 1, and a black icon color.
                // RSSI 0 and SOCI 255 are then set as the unknown markers.
                m_arrSOCI_ToolTipIconClients[idx] = SOCI_ICONS[11];
                m_arrSOCI_ToolTipLabelClients[idx] = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (idx + 1);
                m_arrSOCI_ToolTipIconColorClients[idx] = System.Windows.Media.Colors.Black;
                SetRSSI(idx, 0);
                SetSOCI(idx, 255);
            }

            //refresh
            if (UsedPlantaPress_ConnectionScreen != null)
            {
                // Only the PlantaPress screen is refreshed here, with clients 0 and 1, so
                // MaxConnectionCount must be at least two whenever that screen exists.
                NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
                UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;

                NotifyPropertyChanged("SOCI_ToolTipLabelClient1");
                UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient1 = SOCI_ToolTipLabelClient1;

                NotifyPropertyChanged("SOCI_ToolTipIconClient0");
                UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;

                NotifyPropertyChanged("SOCI_ToolTipIconClient1");
                UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient1 = SOCI_ToolTipIconClient1;

                NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
                UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];

                NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
                UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient1 = SOCI_ToolTipIconColorClients[1];
            }
        }

        public string[] SOCI_ToolTipLabelClients
        {
            get { return m_arrSOCI_ToolTipLabelClients; }
            protected set
            {
                // Replacing the array changes what SOCI_ToolTipLabelClient0/1 read, so those are
                // notified and pushed to both screens as well. Element writes from
                // RefreshSOCIStatusOnGUI do not go through this setter.
                m_arrSOCI_ToolTipLabelClients = value;
                NotifyPropertyChanged("SOCI_ToolTipLabelClients");
                NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
                NotifyPropertyChanged("SOCI_ToolTipLabelClient1");

                if (UsedPlantaPress_ConnectionScreen != null)
                {
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient1 = SOCI_ToolTipLabelClient1;
                }

                if (UsedSeatMat_ConnectionScreen != null)
                {
                    UsedSeatMat_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;
                    UsedSeatMat_ConnectionScreen.SOCI_ToolTipLabelClient1 = SOCI_ToolTipLabelClient1;
                }
            }
        }

        /// <summary>
        /// Tooltipinformation for client 0 (label)
        /// </summary>
        public string SOCI_ToolTipLabelClient0
        {
            // Reads a fixed slot, so it throws if the array has not yet been created by
            // SOCIInitRssiAndSociDisplay or holds fewer entries.
            get { return SOCI_ToolTipLabelClients[0]; }
        }

        /// <summary>
        /// Tooltipinformation for client 1 (label)
        /// </summary>
        public string SOCI_ToolTipLabelClient1
        {
            get { return SOCI_ToolTipLabelClients[1]; }
        }

        public string[] SOCI_ToolTipIconClients
        {
            get { return m_arrSOCI_ToolTipIconClients; }
            protected set
            {
                // Works like SOCI_ToolTipLabelClients, but only the PlantaPress screen receives
                // the new icons.
                m_arrSOCI_ToolTipIconClients = value;
                NotifyPropertyChanged("SOCI_ToolTipIconClients");
                NotifyPropertyChanged("SOCI_ToolTipIconClient0");
                NotifyPropertyChanged("SOCI_ToolTipIconClient1");

                if (UsedPlantaPress_ConnectionScreen != null)
                {
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;
                    UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient1 = SOCI_ToolTipIconClient1;
                }
            }
        }

        /// <summary>
        /// Tooltipinformation for client 0 (icon)
        /// </summary>
        public string SOCI_ToolTipIconClient0
        {
            // Fixed slot 0; valid once SOCIInitRssiAndSociDisplay has created the array.
            get { return SOCI_ToolTipIconClients[0]; }
        }


        /// <summary>
        /// Tooltipinformation for client 1 (icon)
        /// </summary>
        public string SOCI_ToolTipIconClient1
        {
            get { return SOCI_ToolTipIconClients[1]; }
        }

        public System.Windows.Media.Color[] SOCI_ToolTipIconColorClients
        {
            get { return m_arrSOCI_ToolTipIconColorClients; }
            protected set
            {
                // Compares array references, so writing a single element never reaches this code.
                // RefreshSOCIStatusOnGUI and ResetClientsConnectionInfos raise the per-index brush
                // notifications themselves.
                if (m_arrSOCI_ToolTipIconColorClients != value)
                {
                    m_arrSOCI_ToolTipIconColorClients = value;
                    NotifyPropertyChanged("SOCI_ToolTipIconColorClients");
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");

                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient1 = SOCI_ToolTipIconColorClients[1];
                    }
                }
            }
        }

        public System.Windows.Media.SolidColorBrush SOCI_ToolTipIconColorBrushClient0
        {
            // Builds a new brush from slot 0 on each read; bindings pick it up on the
            // "SOCI_ToolTipIconColorBrushClient0" notification.
            get { return new System.Windows.Media.SolidColorBrush(SOCI_ToolTipIconColorClients[0]); }
        }

        public System.Windows.Media.SolidColorBrush SOCI_ToolTipIconColorBrushClient1
        {
            get { return new System.Windows.Media.SolidColorBrush(SOCI_ToolTipIconColorClients[1]); }
        }

        /// <summary>
        /// Shows the SOCI in user interface
        /// </summary>
        private void RefreshSOCIStatusOnGUI()
        {
            var strNewGeneralSymbol = "";
            var strNewSymbol = "";
            var strNewGeneralSOCI_InfoText = "";

            // ermittle den geringsten Wert von den angeschlossenen Sensoren                      
            byte smallerValue = 255;
            // smallerValue starts at 255, the unknown marker, and only compatible connected
            // clients lower it. Example: charges 47 and 83 give 47, so the summary shows the 40–50
            // icon and "47%". The same pass colors each connected client's tooltip icon against
            // the settings thresholds. Disconnected clients are skipped and keep their last color.
            for (int idx = 0; idx < CurrentConnectionManager.Connection.Clients.ConnectionCount; idx++)
            {
                if (CurrentConnectionManager.Connection.IsCompatibleClientConnected(idx))
                {
                    byte sociValue = GetSOCI(idx);

                    // löse den geringsten Wert
                    if (GetSOCI(idx) <= smallerValue)
                    {
                        smallerValue = GetSOCI(idx);
                    }

                    // Uses the same threshold order as the summary color: warn when at or below
                    // the warn threshold but above the alarm threshold, alarm at or below the
                    // alarm threshold, otherwise the tooltip's normal color.
                    if (sociValue <= Properties.Settings.Default.SOCIThresholdStreamingWarn && sociValue > Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                    {
                        SOCI_ToolTipIconColorClients[idx] = WarnColor;
                    }
                    else if (sociValue <= Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                    {
                        SOCI_ToolTipIconColorClients[idx] = AlarmColor;
                    }
                    else
                    {
                        SOCI_ToolTipIconColorClients[idx] = NormalColorToolTip;
                    }
                    // Elements are written directly, bypassing the array setter, so the brush for
                    // this index is announced here.
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient" + idx);
                }
            }


            // Farbe am GUI setzen
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // The summary color comes from the minimum. With no compatible client the minimum
                // stays 255, so NormalColor results unless a threshold setting reaches 255.
                if (smallerValue <= Properties.Settings.Default.SOCIThresholdStreamingWarn && smallerValue > Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                {
                    SOCI_Color = WarnColor;
                }
                else if (smallerValue <= Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                {
                    SOCI_Color = AlarmColor;
                }
                else
                {
                    SOCI_Color = NormalColor;
                }

            }, DispatcherPriority.Normal);


            // generelle Informationen synchronisieren
            ProcessSOCIInfo(smallerValue, ref strNewGeneralSOCI_InfoText, ref strNewGeneralSymbol);

            // The SOCI tooltip holds only the summary text and a trailing line break. Per-client
            // details go into the separate label and icon slots below.
            var strNewSOCI_IconTooltip = strNewGeneralSOCI_InfoText + System.Environment.NewLine;
            for (int idx = 0; idx < CurrentConnectionManager.Connection.Clients.ConnectionCount; idx++)
            {
                // Reset for each client, so a client that is not compatibly connected shows the
                // unknown icon instead of the previous client's icon.
                strNewSymbol = SOCI_ICONS[11];

                var strNBoxInfo = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (idx + 1);
                var strNBoxSOC_InfoText = Properties.VisuPressMainWindow.StateOfCharge + ":  ?%";


                if (CurrentConnectionManager.Connection.IsCompatibleClientConnected(idx))
                {
                    ProcessSOCIInfo(GetSOCI(idx), ref strNBoxSOC_InfoText, ref strNewSymbol);
                }

                // These are element writes into the existing arrays that bypass the protected
                // setters, hence the explicit per-index notifications that follow.
                SOCI_ToolTipLabelClients[idx] = strNBoxInfo + ": ";
                SOCI_ToolTipIconClients[idx] = strNewSymbol;


                NotifyPropertyChanged("SOCI_ToolTipLabelClient" + idx);
                NotifyPropertyChanged("SOCI_ToolTipIconClient" + idx);

                // Only slots 0 and 1 have counterparts on the connection screens; further clients
                // update the arrays but reach no screen. Here the SeatMat screen receives both
                // slots.
                if (idx == 0)
                {
                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.SOCI_ToolTipLabelClient0 = SOCI_ToolTipLabelClient0;
                        UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconClient0 = SOCI_ToolTipIconClient0;
                        UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconColorClient0 = SOCI_ToolTipIconColorClients[0];
                    }
                }
                else if (idx == 1)
                {
                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipLabelClient1 = SOCI_ToolTipLabelClient1;
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconClient1 = SOCI_ToolTipIconClient1;
                        UsedPlantaPress_ConnectionScreen.SOCI_ToolTipIconColorClient1 = SOCI_ToolTipIconColorClients[1];
                    }

                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        UsedSeatMat_ConnectionScreen.SOCI_ToolTipLabelClient1 = SOCI_ToolTipLabelClient1;
                        UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconClient1 = SOCI_ToolTipIconClient1;
                        UsedSeatMat_ConnectionScreen.SOCI_ToolTipIconColorClient1 = SOCI_ToolTipIconColorClients[1];
                    }
                }
            }

            // Notify everyone
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                // The summary glyph and tooltip are applied on the UI thread. The setters forward
                // to the screens and notify only on change.
                SOCI_Icon = strNewGeneralSymbol;
                SOCI_IconTooltip = strNewSOCI_IconTooltip;
            }, DispatcherPriority.Normal);

        }

        public static string[] SOCI_ICONS
        {
            get
            {
                // The setting is read on every access, so switching between horizontal and
                // vertical battery icons takes effect at the next refresh. Callers index 0 to 11,
                // so each array needs at least twelve entries: 0 for zero charge, 1–10 for the
                // ten-percent bands, 11 for unknown.
                if (Properties.Settings.Default.UseHorizontalBatteryIcons)
                {
                    return SOCI_ICONS_HORIZONTAL;
                }
                return SOCI_ICONS_VERTICAL;
            }
        }

        /// <summary>
        /// Calculates some ui information for soci
        /// </summary>
        /// <param name="value">soci</param>
        /// <param name="strInfoText">text for the ui-tooltip</param>
        /// <param name="strInfoSymbol">a special icon</param>
        private void ProcessSOCIInfo(byte value, ref string strInfoText, ref string strInfoSymbol)
        {
            // Bands exclude their lower bound and include their upper bound: 95 and 100 map to
            // index 10, 90 to index 9, 1 through 10 to index 1, and exactly 0 to index 0. Anything
            // above 100, such as the unknown marker 255, gets index 11.
            if (value > 90 && value <= 100)
            {
                strInfoSymbol = SOCI_ICONS[10];
            }
            else if (value > 80 && value <= 90)
            {
                strInfoSymbol = SOCI_ICONS[9];
            }
            else if (value > 70 && value <= 80)
            {
                strInfoSymbol = SOCI_ICONS[8];
            }
            else if (value > 60 && value <= 70)
            {
                strInfoSymbol = SOCI_ICONS[7];
            }
            else if (value > 50 && value <= 60)
            {
                strInfoSymbol = SOCI_ICONS[6];
            }
            else if (value > 40 && value <= 50)
            {
                strInfoSymbol = SOCI_ICONS[5];
            }
            else if (value > 30 && value <= 40)
            {
                strInfoSymbol = SOCI_ICONS[4];
            }
            else if (value > 20 && value <= 30)
            {
                strInfoSymbol = SOCI_ICONS[3];
            }
            else if (value > 10 && value <= 20)
            {
                strInfoSymbol = SOCI_ICONS[2];
            }
            else if (value > 0 && value <= 10)
            {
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

            // Values 0 to 100 show their percentage, e.g. 47 gives "<StateOfCharge>: 47%".
            // Anything higher, such as 255, shows "?%".
            if (value <= 100 && value >= 0)
            {
                strInfoText = Properties.VisuPressMainWindow.StateOfCharge + ": " + value + "%";
            }
            else
            {
                strInfoText = Properties.VisuPressMainWindow.StateOfCharge + ":  ?%";
            }
        }

        #endregion

        #endregion Members

        #region IConnectionManager events

        /// <summary>
        /// Handles new connection state information of a client (input buffer size, RSSI, SOCI).
        /// </summary>
        /// <param name="sender">A reference to the connection that triggered this event.</param>
        /// <param name="clientIdx">defines which client the information belongs to</param>
        /// <param name="inputBufferSize">size of the input buffer (negative if not available)</param>
        /// <param name="rssi">RSSI value (-128 if not available)</param>
        /// <param name="soci">SOCI value (0 if not available)</param>
        async Task ConnectionManager_OnNewConnectionStateInfo(ConnectionManagerFtdiBase sender, int clientIdx, long inputBufferSize = -1, sbyte rssi = -128, byte soci = 0)
        {
            // Each argument has its own "not available" sentinel: a negative buffer size, RSSI
            // -128 and SOCI 0. A genuine 0 % charge is therefore never applied by this handler.
            // Any exception is caught here and not passed on to the caller.
            try
            {
                // Updatefrequency
                if (inputBufferSize >= 0)
                {
                    // The buffer size is written on the UI thread at DataBind priority and awaited
                    // before the RSSI and SOCI updates start.
                    await Helpers.CurrentAppDispatcher.InvokeAsync(
                        () =>
                        {
                            this.InputBufferSize = (uint)inputBufferSize;
                        }, DispatcherPriority.DataBind);
                }

                // RSSI
                if (rssi != -128)
                {
                    // SetRSSI/SetSOCI ignore an out-of-range clientIdx and otherwise trigger a
                    // full refresh of their display.
                    SetRSSI(clientIdx, rssi);
                }

                // SOCI
                if (soci != 0)
                {
                    SetSOCI(clientIdx, soci);
                }
            }
            catch (Exception exc)
            {

            }
        }

        /// <summary>
        /// Handles the event, if the communication is disturbed (to change the tooltip text).
        /// </summary>
        /// <param name="sender">A reference to the connection that triggered this event.</param>
        /// <param name="nSensorConnectionIndex">If nSensorIndex >= 0: Indicates the connection where a disturb state has been changed. On disconnect, the nSensorIndex == -1 means an FtdErrorExceptionCode.ConnectionDataError exception code occured.</param>
        /// <param name="eInterruptionType">An enum value indicating the type of the communication interruption</param>        
        async Task ConnectionManager_OnDisturbedCommunication(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            // In the per-sensor branch this text stays empty, and the empty string is what gets
            // assigned, unless a sensor connection whose state changed and that is now disturbed
            // produces text below.
            var strNewTooltip = "";

            if (nSensorConnectionIndex == -1)
            {
                if (eInterruptionType == CommunicationInterruptionType.MasterConnectionError)
                {
                    strNewTooltip += Properties.VisuPressMainWindow.ViewModeFlag_LiveDisturbed_Master;
                }
            }
            else
            {
                // ensure CurrentConnectionManager is valid
                if (CurrentConnectionManager == null)
                {
                    // Both null checks return before touching the tooltip, so the previous text
                    // stays in place.
                    return;
                }

                // ensure CurrentConnectedDeviceSet is valid
                if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet == null)
                {
                    return;
                }

                // ensure current message is for a device that has been added as sensor
                if (!CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.IsSensorDataDefined(nSensorConnectionIndex) && eInterruptionType != CommunicationInterruptionType.NoError)
                {
                    // Events for connections without defined sensor data are dropped. NoError is
                    // the exception: it still passes, so that connection's state change can reach
                    // the tooltip.
                    return;
                }

                var blnIsAnyConnectionDisturbed =
                    CurrentConnectionManager.Connection.IsConnectionDisturbed(0) || CurrentConnectionManager.Connection.IsConnectionDisturbed(1);

                // check if disturbed state has changed
                if (CurrentConnectionManager.Connection.IsDisturbedStateChanged(nSensorConnectionIndex, eInterruptionType))
                {
                    // update disturbed state for the nSensorIndex connection
                    if (CurrentConnectionManager.Connection.IsConnectionDisturbed(nSensorConnectionIndex))
                    {
                        // Text is built only when the state changed and the connection is now
                        // disturbed: "<SensorDeviceDescription> N " with N = index + 1, then a
                        // type-specific message. Example: index 1 with Timeout gives
                        // "<SensorDeviceDescription> 2 " followed by the timeout text.
                        var strNBoxInfo = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (nSensorConnectionIndex + 1);
                        strNewTooltip = strNBoxInfo + " ";
                        switch (eInterruptionType)
                        {
                            case CommunicationInterruptionType.NoData:
                                strNewTooltip += Properties.VisuPressMainWindow.ViewModeFlag_LiveDisturbed_Sensor;
                                break;
                            case CommunicationInterruptionType.InvalidData:
                                strNewTooltip += Properties.VisuPressMainWindow.ViewModeFlag_LiveDisturbed_SensorInvalid;
                                break;
                            case CommunicationInterruptionType.ClientConnectionError:
                                strNewTooltip += Properties.VisuPressMainWindow.ViewModeFlag_LiveDisturbed_Client;
                                break;
                            case CommunicationInterruptionType.Timeout:
                                strNewTooltip += Properties.VisuPressMainWindow.ViewModeFlag_LiveDisturbed_Timeout;
                                break;
                            default:
                                // Any other interruption type replaces the whole text, sensor
                                // prefix included, with the generic disturbed content.
                                strNewTooltip = Properties.VisuPressMainWindow.ViewModeFlag_LiveDisturbedToolTip_Content;
                                break;
                        }
                    }
                }
                // Assigned on the UI thread at DataBind priority and awaited, so the handler
                // finishes only after the tooltip is set.
                await Helpers.CurrentAppDispatcher.InvokeAsync(
                    () =>
                    {
                        this.Disturbed_IconTooltip = strNewTooltip;
                    }, DispatcherPriority.DataBind);
            }
        }
        #endregion IConnectionManager events

        #region INotifyPropertyChanged Members

        public bool ReconnectWithCachedDevices { get; set; }

        #endregion
    }
}

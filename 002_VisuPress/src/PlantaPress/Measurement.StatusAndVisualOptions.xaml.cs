/*
 * Turns per-sensor signal strength, charge level and measuring frequency into badge icons, colours
 * and multi-line tooltips. It also drives the toolbar buttons that choose a colour scale and
 * switch the centre-of-pressure and masspoint overlays on the visualizers. Connection state events
 * pass values to SetRSSI and SetSOCI, and the refresh methods read them back through GetRSSI and
 * the device set's client properties before setting bound properties. UI work goes through the
 * Dispatcher, and button highlighting is queued at DataBind priority. COP and visualizer controls
 * share index-aligned arrays of timestamps and cached point snapshots, so clearing or caching one
 * control touches the same index in each, and button clicks forward the button name and new state
 * through ProxySend_NotifyPressVisCmdMenuButtonForComparision.
 */
#region Imports

using Microsoft.Xaml.Behaviors;

using MeasuringComponents.Pressure.MatrixSensor;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Talmevio.AppConstructionKit.AppPage;

using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPressPlugins;


using MasterDataComponents;

using Color = System.Windows.Media.Color;
using Rectangle = System.Windows.Shapes.Rectangle;
using TransferData = VisuPress.DataTransfer.TransferData;
using Image = System.Windows.Controls.Image;
using FtdiCommunication;
using Microsoft.Win32;
using System.Windows.Shell;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using Point = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F;
using System.Windows.Media.TextFormatting;
using System.Xml.Serialization;
using MeasuringComponents;
using Direct2D.Controls.PressureVisualization;
using System.Collections.Concurrent;
using System.Security.Policy;
using System.Windows.Media.Media3D;
using System.ServiceModel.Channels;
using VisuPressMainWindowResX = VisuPress.Properties.VisuPressMainWindow;
using PlantaPressMeasurementPageResX = VisuPress.Properties.PlantaPressMeasurementPage;

#endregion

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// IVisuPressPage-Implementierung für PlantaPress
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles
    {
        #region Public Methodes
        /// <summary>
        /// Aktualisierung der RSSI-Info im GUI
        /// </summary>
        /// <returns></returns>
        private void RefreshRSSIStatusOnGUI()
        {
            string strSymbCode = "";
            string strSymbCode_div = "";
            // The badge reports the weakest link. rssi starts at the sbyte maximum 127 and is
            // lowered to the smallest value among compatible connected clients. With no such
            // client it stays 127, which ProcessRSSIInfo maps to the unknown symbol and the
            // no-information text.
            sbyte rssi = 127;
            string strInfo = "";
            // Bestimme den schwächsten RSSI-Wert der verbundenen Sensor Devices
            for (int cc = 0; cc < ConnectionManager.Connection.Clients.ConnectionCount; cc++)
            {
                // Using "<=" keeps the minimum. For example, clients at -65 and -82 leave rssi at
                // -82, so the badge shows the bad-signal symbol.
                if (ConnectionManager.Connection.IsCompatibleClientConnected(cc) && GetRSSI(cc) <= rssi)
                {
                    rssi = GetRSSI(cc);
                }
            }

            // Badge GUI Update
            Application.Current?.Dispatcher?.Invoke(
                    delegate
                    {
                        // Warn covers values at or below the warn threshold but above the alarm
                        // threshold, alarm covers everything at or below the alarm threshold, and
                        // anything above the warn threshold is normal. Invoke is synchronous, so
                        // the colour is set on the UI thread before the icon and tooltip below are
                        // assigned.
                        if ((rssi <= Properties.Settings.Default.RSSIThresholdStreamingWarn) && (rssi > Properties.Settings.Default.RSSIThresholdStreamingAlarm))
                        {
                            RSSI_Color = WarnColor;
                        }
                        else if (rssi <= Properties.Settings.Default.RSSIThresholdStreamingAlarm)
                        {
                            RSSI_Color = AlarmColor;

                        }
                        else
                        {
                            RSSI_Color = NormalColor;
                        }
                    }, DispatcherPriority.Normal);

            // The summary text and badge symbol come from the weakest value without a dBm suffix;
            // the per-device calls further down pass true to append it.
            ProcessRSSIInfo(rssi, ref strInfo, ref strSymbCode);

            string strTooltipText = strInfo + Environment.NewLine;

            // Tooltip GUI Update
            for (int cc = 0; cc < ConnectionManager.Connection.Clients.ConnectionCount; cc++)
            {
                // Each device gets one tooltip line numbered from 1. Devices that are not
                // compatible and connected keep the no-information text with "( ?dBm)". Two
                // devices at -65 and -82 give lines ending in the good-signal text with "(-65dBm)"
                // and the bad-signal text with "(-82dBm)".
                string strSensorInfoText = $"{VisuPressMainWindowResX.SensorDeviceDescription} {cc + 1}";
                string strInfoTextDev_Rssi = $"{PlantaPressMeasurementPageResX.NoInformationAvailable} ( ?dBm)";

                if (ConnectionManager.Connection.IsCompatibleClientConnected(cc))
                {
                    ProcessRSSIInfo(GetRSSI(cc), ref strInfoTextDev_Rssi, ref strSymbCode_div, true);
                }
                strTooltipText += $"{strSensorInfoText}: {strInfoTextDev_Rssi}";

                // The newline is skipped after the last device, so the tooltip has no trailing
                // empty line.
                if (cc != ConnectionManager.Connection.Clients.ConnectionCount - 1)
                {
                    strTooltipText += Environment.NewLine;
                }
            }

            // These two properties are assigned on the calling thread, unlike the colour, which is
            // set inside the dispatcher call above.
            RSSI_Icon = strSymbCode;
            RSSI_IconTooltip = strTooltipText;


        }
        // Erzeugt aus dem Signalpegel des RSSI den Info-Text für den Badge Tooltip.
        private void ProcessRSSIInfo(sbyte value, ref string strInfoText, ref string strInfoSymbol, bool bShowValueInInfoText = false)
        {
            // The bands are half-open. -59 to -1 gives the perfect symbol, -69 to -60 good, -79 to
            // -70 not good, and -80 or lower bad. Zero and any positive value, including the 127
            // start value of RefreshRSSIStatusOnGUI, fall into the unknown branch.
            if ((value > -60) && (value < 0))
            {
                strInfoSymbol = "\uec3f";
                strInfoText = PlantaPressMeasurementPageResX.PerfectSignal;
            }
            else if ((value > -70) && (value <= -60))
            {
                strInfoSymbol = "\uec3e";
                strInfoText = PlantaPressMeasurementPageResX.GoodSignal;
            }
            else if ((value > -80) && (value <= -70))
            {
                strInfoSymbol = "\uec3d";
                strInfoText = PlantaPressMeasurementPageResX.NotGoodSignal;
            }
            else if (value <= -80)
            {
                strInfoSymbol = "\uec3c";
                strInfoText = PlantaPressMeasurementPageResX.BadSignal;
            }
            else
            {
                strInfoSymbol = "\ueb60"; // unbekannt
                strInfoText = PlantaPressMeasurementPageResX.NoInformationAvailable;
            }
            // The suffix is added only on request. 0 gets " (?dBm)", a negative value its number,
            // such as " (-72dBm)", and a positive value no suffix at all.
            if (bShowValueInInfoText)
            {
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

        /// <summary>
        /// Passes through the shared icon table of the main window logic; ProcessSOCIInfo reads
        /// indices 0 through 11, so the table needs at least twelve entries.
        /// </summary>
        public static string[] SOCI_ICONS
        {
            get
            {
                return VisuPressMainWindowBusinessLogic.SOCI_ICONS;
            }
        }

        // Erzeugt aus dem Füllstandpegel des SOCI (States of Charge) den Info-Text für den Badge Tooltip.
        private void ProcessSOCIInfo(byte value, ref string strInfoText, ref string strInfoSymbol)
        {
            // Each ten-percent band above zero has its own icon: 91–100 gets index 10, 1–10 index
            // 1, and exactly 0 index 0. A byte cannot be negative, so the final else catches only
            // 101–255, which get index 11. For example, 45 falls in the 41–50 band and gets index
            // 5.
            if ((value > 90) && (value <= 100))
            {
                strInfoSymbol = SOCI_ICONS[10];
            }
            else if ((value > 80) && (value <= 90))
            {
                strInfoSymbol = SOCI_ICONS[9];
            }
            else if ((value > 70) && (value <= 80))
            {
                strInfoSymbol = SOCI_ICONS[8];
            }
            else if ((value > 60) && (value <= 70))
            {
                strInfoSymbol = SOCI_ICONS[7];
            }
            else if ((value > 50) && (value <= 60))
            {
                strInfoSymbol = SOCI_ICONS[6];
            }
            else if ((value > 40) && (value <= 50))
            {
                strInfoSymbol = SOCI_ICONS[5];
            }
            else if ((value > 30) && (value <= 40))
            {
                strInfoSymbol = SOCI_ICONS[4];
            }
            else if ((value > 20) && (value <= 30))
            {
                strInfoSymbol = SOCI_ICONS[3];
            }
            else if ((value > 10) && (value <= 20))
            {
                strInfoSymbol = SOCI_ICONS[2];
            }
            else if ((value > 0) && (value <= 10))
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

            // Prozentanzeige
            if (value <= 100 && value >= 0)
            {
                strInfoText = $"{PlantaPressMeasurementPageResX.StateOfCharge}: {value}%";
            }
            else
            {
                strInfoText = $"{PlantaPressMeasurementPageResX.StateOfCharge}:  ?%";
            }
        }

        #region mire - measure frequency

        // Liest gewünschte und verwendete Messfrequenz aus den Client Properties des Sensor Devices
        public bool GetMeasureFreq(int clientIdx, out ushort desiredFreq, out ushort usedFreq)
        {
            // Both outputs are reset to 0 first, so a caller sees 0 for any frequency that is
            // missing or could not be read.
            desiredFreq = 0;
            usedFreq = 0;

            // Ungültiger Index
            if ((clientIdx < 0) || (clientIdx > m_arrSensorSOCI.Length - 1))
            {
                return false;
            }
            // Bestimmen der verwendeten Frequenz
            if (CurrentDeviceSetInfo != null && CurrentDeviceSetInfo.IsSensorDataDefined(clientIdx))
            {
                // Die verwendete Scan-Rate steckt im Package...
                Byte[] arrbyDesiredScanFreq = null;
                Byte[] arrbyUsedScanFreq = null;

                // Each frequency is stored as bytes under its property key and decoded as a ushort
                // at offset 0 in the communication byte order. A missing key leaves that output at
                // 0.
                Dictionary<ushort, byte[]> dictClientProps = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx).ClientProperties;

                if (dictClientProps.TryGetValue(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ, out arrbyDesiredScanFreq))
                {
                    desiredFreq = TransferData.ConvertBytesTo<ushort>(arrbyDesiredScanFreq, 0, BaseConstants.CommunicationIsBigEndian);
                }
                if (dictClientProps.TryGetValue(BaseConstants.PROP_DEVICE_USEDSCANFREQ, out arrbyUsedScanFreq))
                {
                    usedFreq = TransferData.ConvertBytesTo<ushort>(arrbyUsedScanFreq, 0, BaseConstants.CommunicationIsBigEndian);
                }

                // Success needs both frequencies to be non-zero. If only one was found the method
                // returns false, but the found value stays in its out parameter.
                if (desiredFreq > 0 && usedFreq > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public Visibility MeasureFreq_Visibility
        {
            get
            {
                return m_MeasureFreq_Visibility;
            }
            set
            {
                // Besides visibility, the text, tooltip and brush are re-notified, so bindings
                // read fresh values whenever the badge is shown or hidden.
                m_MeasureFreq_Visibility = value;
                NotifyPropertyChanged(nameof(MeasureFreq_Visibility));
                NotifyPropertyChanged(nameof(MeasureFreq_Text));
                NotifyPropertyChanged(nameof(MeasureFreq_Tooltip));
                NotifyPropertyChanged(nameof(MeasureFreq_ColorBrush));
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
                // Notifications fire only on a real change; the brush is derived from this colour
                // and is therefore notified along with it.
                if (m_MeasureFreq_Color != value)
                {
                    m_MeasureFreq_Color = value;
                    NotifyPropertyChanged(nameof(MeasureFreq_Color));
                    NotifyPropertyChanged(nameof(MeasureFreq_ColorBrush));
                }
            }
        }


        public SolidColorBrush MeasureFreq_ColorBrush
        {
            get
            {
                // A new brush is built from the current colour on every read. It has no backing
                // field and is refreshed only through the notifications raised by
                // MeasureFreq_Color and MeasureFreq_Visibility.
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
                NotifyPropertyChanged(nameof(MeasureFreq_Text));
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
                m_MeasureFreq_Tooltip = value;
                NotifyPropertyChanged(nameof(MeasureFreq_Tooltip));
                // ScanRateOptionTooltip_Text is notified as well, so its bindings re-read whenever
                // this tooltip changes.
                NotifyPropertyChanged(nameof(ScanRateOptionTooltip_Text));
            }
        }

        private void RefreshMeasureFreqencyStatusOnGUI()
        {
            // Both arrays start filled with 0xFFFF, which marks a device without a usable
            // frequency. ProcessMeasFreqInfo and the Min() check below both treat that value as
            // unknown.
            ushort[] arrDesiredFreq = Helpers.ArrayHelper.CreateAndInitArray<ushort>((int)ConnectionManager.Connection.Clients.ConnectionCount, 0xFFFF);
            ushort[] arrUsedFreq = Helpers.ArrayHelper.CreateAndInitArray<ushort>((int)ConnectionManager.Connection.Clients.ConnectionCount, 0xFFFF);
            bool[] arrNotDesired = new bool[ConnectionManager.Connection.Clients.ConnectionCount];

            // Bestimme, wenn für ein Sensor Device abweichend von Bestellung die Measure Frequency eingestellt wurde
            for (int cc = 0; cc < ConnectionManager.Connection.Clients.ConnectionCount; cc++)
            {
                // Sensor Device nicht verbunden
                if (CurrentDeviceSetInfo.IsSensorDataDefined(cc) == false)
                {
                    // Devices without sensor data count as matching, so they never trigger the
                    // warning colour.
                    arrNotDesired[cc] = false;
                    continue;
                }
                ushort usedFreq = 0;
                ushort desiredFreq = 0;
                if (GetMeasureFreq(cc, out desiredFreq, out usedFreq))
                {
                    arrDesiredFreq[cc] = desiredFreq;
                    arrUsedFreq[cc] = usedFreq;

                    // A device is flagged only when it runs slower than requested. Desired 100 and
                    // used 50 gives true, while a used value at or above the desired one gives
                    // false.
                    arrNotDesired[cc] = (usedFreq < desiredFreq);
                }
            }

            // MeasureFreq Badge GUI Update
            string strHint = PlantaPressMeasurementPageResX.MeasuringFrequencyHint;

            Application.Current?.Dispatcher?.Invoke(
                    delegate
                    {
                        // One flagged device is enough to switch the whole badge to FreqWarnColor
                        // and the not-desired hint. The delegate runs synchronously, so the
                        // tooltip built afterwards already uses the changed strHint.
                        if (Helpers.ArrayHelper.IfAny(arrNotDesired, true))
                        {
                            MeasureFreq_Color = FreqWarnColor;
                            strHint = PlantaPressMeasurementPageResX.MeasuringFrequencyHint_NotDesired;

                        }
                        else
                        {
                            MeasureFreq_Color = NormalColor;
                        }
                    }, DispatcherPriority.Normal);

            // Tooltip GUI Update
            string strTooltipText = strHint + Environment.NewLine;

            // Tooltip GUI Update
            for (int cc = 0; cc < ConnectionManager.Connection.Clients.ConnectionCount; cc++)
            {
                string strSensorInfoText = $"{VisuPressMainWindowResX.SensorDeviceDescription} {cc + 1}"; ;
                // The "?Hz" default remains for devices without sensor data; defined devices are
                // formatted by ProcessMeasFreqInfo from the arrays filled above.
                string strInfoTextDev_MFreq = $"{PlantaPressMeasurementPageResX.MeasuringFrequency}:  ?Hz";

                if (CurrentDeviceSetInfo.IsSensorDataDefined(cc) == true)
                {
                    ProcessMeasFreqInfo(arrUsedFreq[cc], arrDesiredFreq[cc], arrNotDesired[cc], ref strInfoTextDev_MFreq);
                }
                strTooltipText += $"{strSensorInfoText}: {strInfoTextDev_MFreq}";

                if (cc != ConnectionManager.Connection.Clients.ConnectionCount - 1)
                {
                    strTooltipText += Environment.NewLine;
                }
            }

            // Menu - set info text
            if (arrUsedFreq.Min() == 65535)
            {

                // The badge shows the slowest used frequency. If every entry is still 65535, no
                // device reported one, so the badge text becomes "?Hz" and the badge is collapsed.
                // Used values 50 and 0xFFFF give "50Hz".
                MeasureFreq_Text = $"?Hz";
                MeasureFreq_Visibility = Visibility.Collapsed;
            }
            else
            {
                MeasureFreq_Text = $"{arrUsedFreq.Min().ToString("F0")}Hz";
                MeasureFreq_Visibility = Visibility.Visible;
            }

            MeasureFreq_Tooltip = strTooltipText;
        }

        /// <summary>
        /// Erzeugt aus den Frequenzinformationen des Sensors den Info-Text für den Badge Tooltip.
        /// </summary>
        private void ProcessMeasFreqInfo(ushort usedFreq, ushort desiredFreq, bool notDesired, ref string strInfoText)
        {
            // A 0 or 0xFFFF in either value means no reliable data and yields "?Hz". Otherwise a
            // flagged device shows used over desired, such as "50/100Hz", and an unflagged one
            // only the used value, such as "100Hz".
            if (usedFreq != 0 && desiredFreq != 0 && usedFreq != 0xFFFF && desiredFreq != 0xFFFF)
            {
                if (notDesired)
                {
                    strInfoText = $"{PlantaPressMeasurementPageResX.MeasuringFrequency}:  {usedFreq}/{desiredFreq}Hz";
                }
                else
                {
                    strInfoText = $"{PlantaPressMeasurementPageResX.MeasuringFrequency}:  {usedFreq}Hz";
                }
            }
            else
            {
                strInfoText = $"{PlantaPressMeasurementPageResX.MeasuringFrequency}:  ?Hz";
            }
        }
        #endregion


        /// <summary>
        /// Eventhandler für "OnNewConnectionStateInfo" - Verarbeitung der zusätzlichen state informationen
        /// </summary>
        private async Task ConnectionManager_OnNewConnectionStateInfo(ConnectionManagerFtdiBase sender, int clientIdx, long inputBufferSize = -1, sbyte rssi = -128, byte soci = 0)
        {
            // The parameter defaults act as "not supplied" markers: a negative buffer size, an
            // rssi of -128 and a soci of 0 are each ignored. As a result, a reported charge of
            // exactly 0 is never passed to SetSOCI from here. Any exception inside is caught and
            // discarded, so it does not propagate to the event source.
            try
            {
                #region den Stream Eingangsbuffer visualisieren (InputBufferSize)
                // Infoanzeige - bidirektionale Kommunikation
                if (inputBufferSize >= 0)
                {
                    // The buffer size is written on the UI thread at DataBind priority; the guard
                    // above ensures the value is not negative before it is cast to uint.
                    await Dispatcher.InvokeAsync(new Action(() =>
                    {
                        InputBufferSize = (uint)inputBufferSize;
                    }), DispatcherPriority.DataBind);
                }
                #endregion

                #region RSSI und SOCI handeln
                // RSSI und SOCI wurden über die State-Informationen zur Verfügung gestellt und müssen weiterverarbeitet werden
                if (rssi != -128)
                {
                    SetRSSI(clientIdx, rssi);
                }
                if (soci != 0)
                {
                    SetSOCI(clientIdx, soci);
                }
                #endregion
            }
            catch (System.Exception) { };
        }
        #endregion

        #region - programmatic setting without GUI component : CurrentColorScaleSettingIdx

        public List<string> ScaleColorSettings
        {
            get
            {
                // Labels come from the page's string list resource, and their order has to match
                // the indices used for ColorScaleSettingPreferences and the buttons.
                return GetPageStringListResource("PredefinedColorScaleSettingLabelList");
            }
        }

        /// <summary>
        /// Stellt auch die kontrollierten Mindest-/ und Maximalwerte dar.
        /// </summary>
        public async Task<bool> SetCurrentColorScaleSettingIdxAsync(int newVal)
        {
            // When newVal is already current, nothing happens and false is returned. Otherwise the
            // steps are: store the index in GeneralSettings, re-highlight the buttons, apply the
            // matching preference entry to the shared visualizer, then await ScaleChanged(false).
            // newVal has to be a valid position for ElementAt, which throws for an out-of-range
            // index.
            if (newVal != GeneralSettings.CurrentColorScaleSettingIdx)
            {
                GeneralSettings.CurrentColorScaleSettingIdx = newVal;

                ToggleScaleColorSettingButton();

                VizViewSingleton.SetNewColorScaleSetting(Properties.Settings.Default.ColorScaleSettingPreferences.ElementAt(newVal).Value);

                await ScaleChanged(false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stellt auch die kontrollierten Mindest-/ und Maximalwerte dar.
        /// </summary>
        public int CurrentColorScaleSettingIdx
        {
            get
            {
                // The getter reads GeneralSettings, not m_nColorScaleSettingIdx, so it reflects a
                // new index only after SetCurrentColorScaleSettingIdxAsync has stored it.
                return GeneralSettings.CurrentColorScaleSettingIdx;
            }

            set
            {
                m_nColorScaleSettingIdx = value;

                // Dispatcher.Invoke runs the async lambda, which returns to Invoke at its first
                // await. The notifications below can therefore be raised before ScaleChanged has
                // completed.
                Dispatcher.Invoke(async () =>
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
                // Looks up the label for the current index, so the resource list needs an entry
                // for every index that can be selected.
                return GetPageStringListResource("PredefinedColorScaleSettingLabelList")[CurrentColorScaleSettingIdx];
            }
        }

        /// <summary>
        /// Quick WorkARound: Tooltip reading need redesign
        /// To be ready for translation text reading
        /// </summary>
        public string PredefinedColorScaleSettingTooltip
        {
            get
            {
                // Uses the same index on the tooltip list resource, so the label and tooltip lists
                // must have the same length and order.
                return GetPageStringListResource("PredefinedColorScaleSettingTooltipList")[CurrentColorScaleSettingIdx];
            }
        }

        #endregion

        #region manage Scale Color Setting Button

        /// <summary>
        /// Initialisiert die UI Buttons zur Ansteuerung einer predefinierten Farbskalen Messbereichseinstellung
        /// </summary>
        public void InitializeScaleColorSettingButtons()
        {
            // Only children whose runtime type is exactly Button are collected, so derived types
            // are excluded. They are added in panel order, and that order defines which colour
            // scale index each button stands for.
            UIElementCollection uiControlCol = ScaleColorSettingsCmdBarPanel.Children;
            int count = uiControlCol.Count;

            for (int i = 0; i < count; i++)
            {
                UIElement ui = uiControlCol[i];
                if (ui.GetType().Equals(typeof(System.Windows.Controls.Button)))
                {
                    m_lstScaleColorSettingButtons.Add((System.Windows.Controls.Button)ui);
                }
            }

            ToggleScaleColorSettingButton();
        }

        private void ToggleScaleColorSettingButton()
        {
            // Queued on the dispatcher so it can be called from any thread. The button at the
            // current index gets the pressed brushes from the resources, and all others get the
            // released foreground and a transparent background.
            Dispatcher.InvokeAsync(() =>
            {
                for (int i = 0; i < m_lstScaleColorSettingButtons.Count; i++)
                {
                    if (CurrentColorScaleSettingIdx != i)
                    {
                        m_lstScaleColorSettingButtons[i].Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                        m_lstScaleColorSettingButtons[i].Background = new SolidColorBrush(Colors.Transparent);
                    }
                    else
                    {
                        m_lstScaleColorSettingButtons[i].Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                        m_lstScaleColorSettingButtons[i].Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                    }
                }
            }, DispatcherPriority.DataBind);

        }

        /// <summary>
        /// Hovering paints the mouse-over background; the MouseLeave handler below restores the
        /// background that matches the selection.
        /// </summary>
        private void Button_ScaleColorSetting_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Button)sender).Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }

        private void Button_ScaleColorSetting_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The selected button gets the pressed background back and all others become
            // transparent. The foreground is left as ToggleScaleColorSettingButton set it.
            if (m_lstScaleColorSettingButtons.IndexOf(sender as System.Windows.Controls.Button) == CurrentColorScaleSettingIdx)
            {
                ((System.Windows.Controls.Button)sender).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
            }
            else
            {
                ((System.Windows.Controls.Button)sender).Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Event-Handler für Änderung der Farbskalen Messbereichseinstellung
        /// </summary>
        private async void ScaleColorSettingButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's position in m_lstScaleColorSettingButtons becomes the new index;
            // IndexOf returns -1 for a sender that is not in the list. Afterwards the button name
            // is forwarded with true.
            await SetCurrentColorScaleSettingIdxAsync(m_lstScaleColorSettingButtons.IndexOf(sender as System.Windows.Controls.Button));
            if (sender != null)
            {
                await VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision(((System.Windows.Controls.Button)sender).Name, true);
            }
        }
        #endregion
        #region manage Cop - with/without mass center (blend in) for visualizer

        private void ClearCopCtrlsMassPoints()
        {
            if (CopCtrls != null)
            {
                for (int i = 0; i < CopCtrls.Length; i++)
                {
                    if (CopCtrls[i] != null)
                    {
                        // CopMasspointTimestamps and LiveCopCache are indexed in step with
                        // CopCtrls. Resetting history, timestamps and cache together stops a later
                        // RestoreLiveCopCache from bringing the points back. The cache gets an
                        // empty array rather than null, so a restore still clears the history.
                        CopMasspointTimestamps[i].Clear();
                        CopCtrls[i].MasspointHistory.Clear();
                        LiveCopCache[i] = new Point[0];
                    }
                }
            }
        }

        private void ClearCopCtrlMassPoints(int copCtrlIdx)
        {
            // Single-control version of ClearCopCtrlsMassPoints; copCtrlIdx has to lie within
            // CopCtrls, because the indexer is read before the null check on the entry.
            if (CopCtrls != null && CopCtrls[copCtrlIdx] != null)
            {
                CopMasspointTimestamps[copCtrlIdx].Clear();
                CopCtrls[copCtrlIdx].MasspointHistory.Clear();
                LiveCopCache[copCtrlIdx] = new Point[0];
            }
        }


        #endregion

        #region manage COP (Centre Of Pressure)

        /// <summary>
        /// Freigabe des Buttons "Live Massenmittelpunkt" im Menu.
        /// </summary>
        public bool LiveCopButtonIsEnabled
        {
            get
            {
                return m_bLiveCopButtonIsEnabled;
            }
            set
            {
                m_bLiveCopButtonIsEnabled = value;
                NotifyPropertyChanged(nameof(LiveCopButtonIsEnabled));
            }
        }

        private void SaveMassPointsOnVisCache()
        {
            // zunächst das aktuell angezeigte Bild der Pfade in den Speicher kopieren.
            if (VisCtrls != null && MassPointsOnVisCache != null)
            {
                for (int i = 0; i < VisCtrls.Length; i++)
                {
                    if (VisCtrls[i] != null)
                    {
                        // ToArray takes a snapshot, so later changes to the live history do not
                        // alter the cache; RestoreMassPointsOnVisCache writes it back.
                        MassPointsOnVisCache[i] = VisCtrls[i].MasspointHistory.ToArray();
                    }
                }
            }
        }

        private void RestoreMassPointsOnVisCache()
        {
            // Bild Pfade des Visualisierers aus dem Speicher holen.
            if (VisCtrls != null && MassPointsOnVisCache != null)
            {
                for (int i = 0; i < VisCtrls.Length; i++)
                {
                    if (VisCtrls[i] != null && MassPointsOnVisCache[i] != null)
                    {
                        // The history's contents are replaced while the list object is kept. Null
                        // cache entries are skipped and leave that history untouched, whereas an
                        // empty array clears it.
                        VisCtrls[i].MasspointHistory.Clear();
                        VisCtrls[i].MasspointHistory.AddRange(MassPointsOnVisCache[i]);
                    }
                }
            }
        }

        private void SaveLiveCopCache()
        {
            // zunächst das aktuell angezeigte Bild der Pfade als Cache im Speicher kopieren.
            if (CopCtrls != null && LiveCopCache != null)
            {
                for (int i = 0; i < CopCtrls.Length; i++)
                {
                    if (CopCtrls[i] != null)
                    {
                        // Snapshot counterpart for the COP controls, read back by
                        // RestoreLiveCopCache.
                        LiveCopCache[i] = CopCtrls[i].MasspointHistory.ToArray();
                    }
                }
            }
        }

        private void RestoreLiveCopCache()
        {
            // Bild Pfade des Visualisierers aus dem Cache holen.
            if (CopCtrls != null && LiveCopCache != null)
            {
                for (int i = 0; i < CopCtrls.Length; i++)
                {
                    if (CopCtrls[i] != null && LiveCopCache[i] != null)
                    {
                        // Same replace-in-place rule as RestoreMassPointsOnVisCache, applied to
                        // the COP controls and LiveCopCache.
                        CopCtrls[i].MasspointHistory.Clear();
                        CopCtrls[i].MasspointHistory.AddRange(LiveCopCache[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Anzeige Toggle "Live Massenmittelpunkt" oder Masspunkten im Menu.
        /// </summary>
        public bool ShowLiveCop
        {
            get
            {
                // A null array gives false. Otherwise the result is true only when every non-null
                // COP control shows masspoints, so an array holding only null entries also gives
                // true.
                if (CopCtrls == null)
                {
                    return false;
                }

                for (int i = 0; i < CopCtrls.Length; i++)
                {
                    if (CopCtrls[i] != null && CopCtrls[i].ShowMasspoints == false)
                    {
                        return false;
                    }
                }

                return true;
            }

            set
            {
                if (CopCtrls != null)
                {
                    for (int i = 0; i < CopCtrls.Length; i++)
                    {
                        if (CopCtrls[i] != null)
                        {
                            // Each control gets a radius of 8 and progress visualisation switched
                            // on, while both masspoints and the coordinate system follow the new
                            // value.
                            SetCopDisplayStyle(i, value, 8f, true, value);
                        }
                    }
                }

                // The choice is stored in GeneralSettings before the button highlight is refreshed
                // and the binding is notified.
                GeneralSettings.IsShowLiveCopSelected = value;
                ToggleLiveCopButton();
                NotifyPropertyChanged(nameof(ShowLiveCop));
            }
        }

        private void SetCopDisplayStyle(int copCtrlIdx, bool doDisplay, float pointRadius, bool showProgress, bool showCoordSystem)
        {
            if (CopCtrls != null && CopCtrls[copCtrlIdx] != null)
            {
                // All display properties are set before UpdateContent so that the immediate redraw
                // uses them; when hiding, no redraw is requested here.
                CopCtrls[copCtrlIdx].VisualizeHistoricProgress = showProgress;
                CopCtrls[copCtrlIdx].MasspointRadius = pointRadius;
                CopCtrls[copCtrlIdx].ShowMasspoints = doDisplay;
                CopCtrls[copCtrlIdx].ShowCoordinateSystem = showCoordSystem;

                // unverzüglich Liste überschreiben/ neu zeichnen
                if (doDisplay)
                {
                    CopCtrls[copCtrlIdx].UpdateContent();
                }
            }
        }

        /// <summary>
        /// Aktiviert/ deaktiviert den angabe, ob Massenmittelpunkte angezeigt werden sollen.
        /// </summary>
        /// <param name="newValue">neuer Status</param>
        private void SetShowCopCtrlsMassPoints(bool newValue)
        {
            if (CopCtrls != null)
            {
                for (int i = 0; i < CopCtrls.Length; i++)
                {
                    if (CopCtrls[i] != null)
                    {
                        // Unlike the ShowLiveCop setter, this switches only the masspoint and
                        // coordinate-system flags. It leaves radius and progress as they were, and
                        // it neither stores the setting nor updates the button.
                        CopCtrls[i].ShowMasspoints = newValue;
                        CopCtrls[i].ShowCoordinateSystem = newValue;
                    }
                }
            }
        }

        private void ToggleLiveCopButton()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // The button looks pressed when either the live COP is shown or BlendInCOPDiagram
                // is set, so one button reflects both display modes.
                if (ShowLiveCop || this.BlendInCOPDiagram)
                {
                    LiveCopButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                    LiveCopButton.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    LiveCopButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                    LiveCopButton.Background = new SolidColorBrush(Colors.Transparent);
                }
            }, DispatcherPriority.DataBind);

        }

        /// <summary>
        /// Event-Handler für Änderung der Darstellung des Massenmittelpunktes/ der Masspunkte
        /// </summary>
        private async void LiveCopButton_Click(object sender, RoutedEventArgs e)
        {
            // A non-null sender is a real click. A null sender with event args is a programmatic
            // call that carries the desired state in e.Handled.
            if (sender != null)
            {
                if (this.IsAnalyseComputedFrameShown)
                {
                    // In the analysis computed frame view, the first click sets BlendInCOPDiagram.
                    // A further click while it is set only clears ShowLiveCop, and
                    // BlendInCOPDiagram stays true. The state forwarded afterwards is
                    // BlendInCOPDiagram.
                    if (this.BlendInCOPDiagram == true)
                    {
                        ShowLiveCop = false;
                    }
                    else
                    {
                        this.BlendInCOPDiagram = true;
                    }
                    ToggleLiveCopButton();

                    await this.VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision(((System.Windows.Controls.Button)sender).Name, this.BlendInCOPDiagram);
                }
                else
                {
                    // In the live view, the click flips ShowLiveCop and forwards its new value.
                    if (ShowLiveCop == true)
                    {
                        ShowLiveCop = false;
                    }
                    else
                    {
                        ShowLiveCop = true;
                    }
                    await this.VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision(((System.Windows.Controls.Button)sender).Name, ShowLiveCop);

                }
            }
            else if (sender == null && e != null)
            {
                // e.Handled is the requested state. In the analysis view, true means blend-in
                // without live COP and false turns both off; in the live view it sets ShowLiveCop
                // directly. Nothing is forwarded on this path.
                bool isLiveCopShow = e.Handled;
                if (this.IsAnalyseComputedFrameShown)
                {
                    if (isLiveCopShow == true)
                    {
                        ShowLiveCop = false;
                        this.BlendInCOPDiagram = true;
                    }
                    else
                    {
                        ShowLiveCop = false;
                        this.BlendInCOPDiagram = false;
                    }
                    ToggleLiveCopButton();
                }
                else
                {
                    ShowLiveCop = isLiveCopShow;
                }
            }


        }

        #endregion

        #region manage Mass Center (shifting center of mass)
        private void ClearVisCtrlsMassPoints()
        {
            if (VisCtrls != null)
            {
                for (int i = 0; i < VisCtrls.Length; i++)
                {
                    // Controls without a history list are skipped. For all others, the history,
                    // timestamps and cache entry at the same index are reset together, so
                    // RestoreMassPointsOnVisCache cannot bring the points back.
                    if (VisCtrls[i] != null && VisCtrls[i].MasspointHistory != null)
                    {
                        VisCtrls[i].MasspointHistory.Clear();
                        VisMasspointTimestamps[i].Clear();
                        MassPointsOnVisCache[i] = new Point[0];
                    }
                }
            }
        }

        /// <summary>
        /// Löscht den Inhalt der Ausgabe von Pfaden im Visualisierer
        /// Der zugehörige Speicher wird mit Referenz neu angelegt.
        /// </summary>
        private void ClearVisCtrlMassPoints(int visIdx)
        {
            // Single-visualizer version of ClearVisCtrlsMassPoints; the cache slot gets a fresh
            // empty array.
            if (VisCtrls != null && VisCtrls[visIdx] != null && VisCtrls[visIdx].MasspointHistory != null)
            {
                VisCtrls[visIdx].MasspointHistory.Clear();
                VisMasspointTimestamps[visIdx].Clear();
                MassPointsOnVisCache[visIdx] = new Point[0];
            }
        }

        /// <summary>
        /// Bool-Validator für Anzeige Toggle "Masspoints" im Menu.
        /// </summary>
        public bool ShowMasspointsOnVisualizer
        {
            get
            {
                // Same rule as ShowLiveCop: a null array gives false, and any non-null visualizer
                // with masspoints hidden makes the result false.
                if (VisCtrls == null)
                {
                    return false;
                }

                for (int i = 0; i < VisCtrls.Length; i++)
                {
                    if (VisCtrls[i] != null && VisCtrls[i].ShowMasspoints == false)
                    {
                        return false;
                    }
                }

                return true;
            }

            set
            {
                // Only the ShowMasspoints flag of each non-null visualizer is set; unlike
                // ShowLiveCop, no radius, progress setting or redraw is applied here.
                for (int i = 0; i < VisCtrls.Length; i++)
                {
                    if (VisCtrls[i] != null)
                    {
                        VisCtrls[i].ShowMasspoints = value;
                    }
                }

                GeneralSettings.IsShowMasspointsSelected = value;
                ToggleMasspointsButton();
                NotifyPropertyChanged(nameof(ShowMasspointsOnVisualizer));
            }
        }

        private void ToggleMasspointsButton()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Pressed brushes while every visualizer shows masspoints, released brushes
                // otherwise, queued at DataBind priority.
                if (ShowMasspointsOnVisualizer)
                {
                    MasspointsButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                    MasspointsButton.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
                }
                else
                {
                    MasspointsButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                    MasspointsButton.Background = new SolidColorBrush(Colors.Transparent);
                }
            }, DispatcherPriority.DataBind);

        }

        /// <summary>
        /// Ausrichtung des Visualisierungsbild ändern.
        /// </summary>
        private void RotateButton_Click(object sender, RoutedEventArgs e)
        {
            if (VisCtrls != null && VisCtrls[0] != null)
            {
                // Each press adds 90 degrees to visualizer 0's angle and wraps anything above 360
                // to 90. 270 becomes 360, and 360 becomes 450 and thus 90, so after the first
                // press the angle cycles through 90, 180, 270 and 360.
                float angle = VisCtrls[0].RotationAngle + 90;
                if (angle > 360)
                {
                    angle = 90;
                }

                VisCtrls[0].RotationAngle = angle;
                // Only visualizer 0 and the shared visualizer at index 0 are rotated, both to the
                // same angle.
                VizViewSingleton.GetVisualizer(0).RotationAngle = angle;
            }
        }

        private async void MasspointsButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // A click flips the current state and forwards the new value together with the
                // button name.
                if (ShowMasspointsOnVisualizer == true)
                {
                    ShowMasspointsOnVisualizer = false;
                }
                else
                {
                    ShowMasspointsOnVisualizer = true;
                }

                await this.VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision(((System.Windows.Controls.Button)sender).Name, ShowMasspointsOnVisualizer);
            }
            else if (sender == null && e != null)
            {
                // A null sender takes the requested state from e.Handled and applies it without
                // forwarding anything.
                bool isMasspointShow = e.Handled;
                ShowMasspointsOnVisualizer = isMasspointShow;
            }
        }

        #endregion

    }
}

/*
 * Supplies the bindable status state of the Measurement page: view-mode, calibration and signal
 * flags, wrappers that enable or grey out toolbar buttons, label texts that carry the pressure
 * unit, and per-client signal strength and charge readings. Most setters store a backing field and
 * raise NotifyPropertyChanged for their own name and for any derived names, so that bound views
 * re-read computed texts and brushes. UpdatePressureUnit derives one unit string from the
 * calibration state of each sensor and pushes it through PressureUnitText, whose setter refreshes
 * every label built from it. Per-client readings enter through SetRSSI and SetSOCI, which store
 * the value and rebuild the combined icon, colour and tooltips. SOCIInitRssiAndSociDisplay must
 * size the per-client arrays before any of those calls.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;
using System;
using System.ComponentModel.Composition;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.Resources;
using VisuPress;
using VisuPressPlugins;


namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    [Guid("BD3BD9A5-E41D-4FCA-8D47-8A678B2A1F48")] // IMPORTANT!!!! This guid must be set unique for each page
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Visualization Mode Flags

        /// <summary>
        /// Besides raising its own change notice, this setter gates the recording controls. The
        /// gating applies only in Live mode, and only when no Live, Play or None mode switch is in
        /// progress. Visible disables the record button, its option button and the scan-rate option
        /// button, and any other value enables all three. In every other mode, or during a mode
        /// switch, the setter leaves the buttons untouched.
        /// </summary>
        public System.Windows.Visibility ViewModeFlag_LiveDisturbed_Visibility
        {
            get
            {
                return m_ViewModeFlag_LiveDisturbed_Visibility;
            }
            set
            {
                m_ViewModeFlag_LiveDisturbed_Visibility = value;

                if (CurrentVisualizationMode == VisualizationMode.Live)
                {
                    // While a mode switch is in progress, the mode-change code owns the button
                    // states, so this setter must not fight it.
                    if(StartingLiveMode == false && StartingPlayMode == false && StartingNoneMode == false)
                    {
                        if (m_ViewModeFlag_LiveDisturbed_Visibility == System.Windows.Visibility.Visible)
                        {
                            RecordDataButton_IsEnabled = false;
                            RecordButtonOption_IsEnabled = false;
                            ScanRateOptionButton_IsEnabled = false;
                        }
                        else
                        {
                            RecordDataButton_IsEnabled = true;
                            RecordButtonOption_IsEnabled = true;
                            ScanRateOptionButton_IsEnabled = true;
                        }
                    }
                }

                NotifyPropertyChanged("ViewModeFlag_LiveDisturbed_Visibility");
            }
        }

        /// <summary>
        /// Stores the tooltip shown next to the disturbed-live flag and raises a change notice for
        /// it. It has no side effects on the buttons.
        /// </summary>
        public string ViewModeFlag_LiveDisturbed_TooltipText
        {
            get
            {
                return m_ViewModeFlag_LiveDisturbed_TooltipText;
            }
            set
            {
                m_ViewModeFlag_LiveDisturbed_TooltipText = value;
                NotifyPropertyChanged("ViewModeFlag_LiveDisturbed_TooltipText");
            }
        }

        /// <summary>
        /// The view-mode flags for Play and Record are plain notifying fields. The code here never
        /// sets them, so whoever switches modes keeps them consistent.
        /// </summary>
        public System.Windows.Visibility ViewModeFlag_Play_Visibility
        {
            get
            {
                return m_ViewModeFlag_Play_Visibility;
            }
            set
            {
                m_ViewModeFlag_Play_Visibility = value;
                NotifyPropertyChanged("ViewModeFlag_Play_Visibility");
            }
        }

        public System.Windows.Visibility ViewModeFlag_Record_Visibility
        {
            get
            {
                return m_ViewModeFlag_Record_Visibility;
            }
            set
            {
                m_ViewModeFlag_Record_Visibility = value;
                NotifyPropertyChanged("ViewModeFlag_Record_Visibility");
            }
        }

        /// <summary>
        /// The Pause and Play play-mode flags are independent fields, and nothing here forces them
        /// to be opposites.
        /// </summary>
        public System.Windows.Visibility PlayModeFlag_Pause_Visibility
        {
            get
            {
                return m_PlayModeFlag_Pause_Visibility;
            }
            set
            {
                m_PlayModeFlag_Pause_Visibility = value;
                NotifyPropertyChanged("PlayModeFlag_Pause_Visibility");
            }
        }

        public System.Windows.Visibility PlayModeFlag_Play_Visibility
        {
            get
            {
                return m_PlayModeFlag_Play_Visibility;
            }
            set
            {
                m_PlayModeFlag_Play_Visibility = value;
                NotifyPropertyChanged("PlayModeFlag_Play_Visibility");
            }
        }

        /// <summary>
        /// Four independent calibration visibility flags, with current state and previous state
        /// each split into a yes and a no variant. Callers decide which combination is shown.
        /// </summary>
        public System.Windows.Visibility CalibrationFlag_IsCalibrated_Visibility
        {
            get
            {
                return m_CalibrationFlag_IsCalibrated_Visibility;
            }
            set
            {
                m_CalibrationFlag_IsCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_IsCalibrated_Visibility");
            }
        }

        public System.Windows.Visibility CalibrationFlag_IsNotCalibrated_Visibility
        {
            get
            {
                return m_CalibrationFlag_IsNotCalibrated_Visibility;
            }
            set
            {
                m_CalibrationFlag_IsNotCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_IsNotCalibrated_Visibility");
            }
        }

        public System.Windows.Visibility CalibrationFlag_WasCalibrated_Visibility
        {
            get
            {
                return m_CalibrationFlag_WasCalibrated_Visibility;
            }
            set
            {
                m_CalibrationFlag_WasCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_WasCalibrated_Visibility");
            }
        }

        public System.Windows.Visibility CalibrationFlag_WasNotCalibrated_Visibility
        {
            get
            {
                return m_CalibrationFlag_WasNotCalibrated_Visibility;
            }
            set
            {
                m_CalibrationFlag_WasNotCalibrated_Visibility = value;
                NotifyPropertyChanged("CalibrationFlag_WasNotCalibrated_Visibility");
            }
        }

        /// <summary>
        /// Also raises notices for RSSI_Icon and RSSI_IconTooltip, so that bindings which appear
        /// when the flag turns visible re-read the current icon and tooltip.
        /// </summary>
        public System.Windows.Visibility RSSIFlag_Visibility
        {
            get
            {
                return m_RSSIFlag_Visibility;
            }
            set
            {
                m_RSSIFlag_Visibility = value;
                NotifyPropertyChanged("RSSIFlag_Visibility");
                this.NotifyPropertyChanged("RSSI_Icon");
                this.NotifyPropertyChanged("RSSI_IconTooltip");
            }
        }

        /// <summary>
        /// Mirrors RSSIFlag_Visibility for the charge indicator and re-notifies SOCI_Icon and
        /// SOCI_IconTooltip.
        /// </summary>
        public System.Windows.Visibility SOCIFlag_Visibility
        {
            get
            {
                return m_SOCIFlag_Visibility;
            }
            set
            {
                m_SOCIFlag_Visibility = value;
                NotifyPropertyChanged("SOCIFlag_Visibility");
                this.NotifyPropertyChanged("SOCI_Icon");
                this.NotifyPropertyChanged("SOCI_IconTooltip");
            }
        }




        #endregion

        #region Special Buttons
        /// <summary>
        /// The button wrappers in this region read and write the IsEnabled property of the named
        /// control directly. They keep no backing field and raise no PropertyChanged, so bindings
        /// to these wrappers do not update when they change.
        /// </summary>
        public bool CalibrateButton_IsEnabled
        {
            get
            {
                return CalibrateButton.IsEnabled;
            }
            set
            {
                CalibrateButton.IsEnabled = value;
            }
        }

        public bool ExportCsvDataButton_IsEnabled
        {
            get
            {
                return ExportCsvDataButton.IsEnabled;
            }
            set
            {
                ExportCsvDataButton.IsEnabled = value;
            }
        }

        public bool ExportRecDataButton_IsEnabled
        {
            get
            {
                return ExportRecDataButton.IsEnabled;
            }
            set
            {
                ExportRecDataButton.IsEnabled = value;
            }
        }

        /// <summary>
        /// Enabling sets a new black brush as the foreground. Disabling looks up the
        /// DisabledLabelColor resource, and FindResource throws if that key cannot be resolved from
        /// this element. The colour follows the control's IsEnabled value after the assignment.
        /// </summary>
        public bool RecordDataButton_IsEnabled
        {
            get
            {
                return RecordDataButton.IsEnabled;
            }
            set
            {
                RecordDataButton.IsEnabled = value;
                if (RecordDataButton.IsEnabled)
                {
                    RecordDataButton.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                else
                {
                    RecordDataButton.Foreground = (this.FindResource("DisabledLabelColor") as System.Windows.Media.SolidColorBrush);
                }
            }
        }

        /// <summary>
        /// Works like RecordDataButton_IsEnabled but recolours three elements: the button, its icon
        /// and its label. When disabling, it looks up the disabled brush once and shares that one
        /// instance among all three.
        /// </summary>
        public bool HistoryViewButton_IsEnabled
        {
            get
            {
                return HistoryViewButton.IsEnabled;
            }
            set
            {
                HistoryViewButton.IsEnabled = value;
                if (HistoryViewButton.IsEnabled)
                {
                    HistoryViewButton.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    HistoryViewButtonIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    HistoryViewButtonLabel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                else
                {
                    SolidColorBrush Color = (this.FindResource("DisabledLabelColor") as System.Windows.Media.SolidColorBrush);
                    HistoryViewButton.Foreground = Color;
                    HistoryViewButtonIcon.Foreground = Color;
                    HistoryViewButtonLabel.Foreground = Color;
                }
            }
        }

        /// <summary>
        /// Follows the same enable-to-black, disable-to-resource-brush pattern as the record
        /// button.
        /// </summary>
        public bool LiveViewButton_IsEnabled
        {
            get
            {
                return LiveViewButton.IsEnabled;
            }
            set
            {
                LiveViewButton.IsEnabled = value;
                if (LiveViewButton.IsEnabled)
                {
                    LiveViewButton.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                else
                {
                    LiveViewButton.Foreground = (this.FindResource("DisabledLabelColor") as System.Windows.Media.SolidColorBrush);
                }
            }
        }

        public bool CmdDeleteRecordButton_IsEnabled
        {
            get
            {
                return CmdDeleteRecordButton.IsEnabled;
            }
            set
            {
                CmdDeleteRecordButton.IsEnabled = value;
            }
        }

        public bool CmdCloseRecordButton_IsEnabled
        {
            get
            {
                return CmdCloseRecordButton.IsEnabled;
            }
            set
            {
                CmdCloseRecordButton.IsEnabled = value;
            }
        }

        public bool CmdCloseLiveViewButton_IsEnabled
        {
            get
            {
                return CmdCloseLiveViewButton.IsEnabled;
            }
            set
            {
                CmdCloseLiveViewButton.IsEnabled = value;
            }
        }
        #endregion

        #region Label

        /// <summary>
        /// The patient and device-set captions are plain notifying strings. An empty or null value
        /// is stored as given.
        /// </summary>
        public string PatientLabelText
        {
            get
            {
                return m_PatientLabelText;
            }
            set
            {
                m_PatientLabelText = value;
                this.NotifyPropertyChanged("PatientLabelText");
            }
        }

        public string DeviceSetLabelText
        {
            get
            {
                return m_DeviceSetLabelText;
            }
            set
            {
                m_DeviceSetLabelText = value;
                this.NotifyPropertyChanged("DeviceSetLabelText");
            }
        }

        /// <summary>
        /// Rebuilds the per-side unit texts from the current device set and then picks one display
        /// string. Each sensor slot starts as string.Empty and receives the calibrated unit text by
        /// default. A slot gets the raw text only when its calibration is not validated and its
        /// sensor data is defined. A record that exists but is neither validated nor defined keeps
        /// the calibrated text.
        /// </summary>
        private void UpdatePressureUnit()
        {
            string pressureUnitTextFormat = "{0} / {1}";

            // The array is sized by SensorConnectionCount and built with string.Empty as the
            // initial value, so slots that are never written stay empty.
            PressureUnitTextDevice = ArrayHelper.CreateAndInitArray((int)CurrentDeviceSetInfo.SensorConnectionCount, string.Empty);

            for (int sensorIdx = 0; sensorIdx < CurrentDeviceSetInfo.SensorConnectionCount; sensorIdx++)
            {
                bool sensorCalibrationDataExists = false;

                // A missing sensor record means the calibration is not validated. Such a slot
                // has no position, so it is skipped before the SensorPositionId read.
                if (CurrentDeviceSetInfo.GetSensorDataByIndex(sensorIdx) != null)
                {
                    sensorCalibrationDataExists = CurrentDeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorCalibrationParametersValidated;
                }

                // The unit text is chosen before the null check that follows, so a slot without a
                // sensor record never stores it.
                string pressureUnitText = Properties.PlantaPressMeasurementPage.PressureUnitText_NCM2;

                if (sensorCalibrationDataExists == false)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(sensorIdx) == true)
                    {
                        pressureUnitText = Properties.PlantaPressMeasurementPage.PressureUnitText_RAW;
                    }
                }

                if (CurrentDeviceSetInfo.GetSensorDataByIndex(sensorIdx) == null)
                {
                    continue;
                }

                int devicePositionId = CurrentDeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorPositionId;

                // Only sensors placed at the Left or Right position write a text, indexed by that
                // position value. Sensors at any other position are ignored.
                if (devicePositionId == (int)HorizontalPosition.Left || devicePositionId == (int)HorizontalPosition.Right)
                {
                    PressureUnitTextDevice[devicePositionId] = pressureUnitText;
                }
            }

            // Example: the left sensor is validated and the right one is defined but not
            // validated. The slots then hold the calibrated and raw texts, they differ, and
            // neither is empty, so the result is "left / right". If only the left slot was filled,
            // the right slot is empty and the left text is used alone. If both hold the same text,
            // the left one is taken. An empty array leaves PressureUnitText unchanged.
            if (PressureUnitTextDevice.Length > 0)
            {
                if (ArrayHelper.IfAll(PressureUnitTextDevice, PressureUnitTextDevice[0]) == true)
                {
                    PressureUnitText = PressureUnitTextLeft;
                }
                else
                {
                    if (PressureUnitTextLeft == string.Empty)
                    {
                        PressureUnitText = PressureUnitTextRight;
                    }
                    else if (PressureUnitTextRight == string.Empty)
                    {
                        PressureUnitText = PressureUnitTextLeft;
                    }
                    else
                    {
                        PressureUnitText = string.Format(pressureUnitTextFormat, PressureUnitTextLeft, PressureUnitTextRight);
                    }
                }
            }
        }


        /// <summary>
        /// After storing the value, the setter notifies every label and tooltip that formats the
        /// unit into its text. It then reassigns both gait-profile maxima from their own backing
        /// fields, so their setters run again under the new unit.
        /// </summary>
        public string PressureUnitText
        {
            get
            {
                return m_PressureUnitText;
            }
            set
            {
                m_PressureUnitText = value;

                this.NotifyPropertyChanged("PressureUnitText");
                this.NotifyPropertyChanged("ScaleLegendLabelText");
                this.NotifyPropertyChanged("MaxPressureLabelText");
                NotifyPropertyChanged("MaxScaleValueToolTipContent");
                this.NotifyPropertyChanged("MinPressureLabelText");
                NotifyPropertyChanged("MinScaleValueToolTipContent");
                this.NotifyPropertyChanged("AvgPressureLabelText");

                MaxValueGaitProfile = m_MaxValueGaitProfile;
                MaxTaredValueGaitProfile = m_MaxTaredValueGaitProfile;
            }
        }

        /// <summary>
        /// The Left and Right properties index PressureUnitTextDevice by the HorizontalPosition
        /// value. They therefore depend on UpdatePressureUnit having built that array, and their
        /// getters raise no notice.
        /// </summary>
        public string PressureUnitTextLeft
        {
            get
            {
                return PressureUnitTextDevice[(int)HorizontalPosition.Left];
            }
            set
            {
                PressureUnitTextDevice[(int)HorizontalPosition.Left] = value;
                this.NotifyPropertyChanged("PressureUnitTextLeft");
            }
        }

        public string PressureUnitTextRight
        {
            get
            {
                return PressureUnitTextDevice[(int)HorizontalPosition.Right];
            }
            set
            {
                PressureUnitTextDevice[(int)HorizontalPosition.Right] = value;
                this.NotifyPropertyChanged("PressureUnitTextRight");
            }
        }

        /// <summary>
        /// The computed texts below are rebuilt on every read by inserting PressureUnitText into a
        /// page string resource. They refresh only when some setter, such as the PressureUnitText
        /// setter, raises their name.
        /// </summary>
        public string ScaleLegendLabelText
        {
            get
            {
                return string.Format(GetPageStringResource("ScaleLegendLabel_Text"), PressureUnitText);
            }
        }

        public string MinScaleValueToolTipContent
        {
            get
            {
                return string.Format(GetPageStringResource("MinScaleValueToolTipContent"), PressureUnitText);
            }
        }

        public string MaxScaleValueToolTipContent
        {
            get
            {
                return string.Format(GetPageStringResource("MaxScaleValueToolTipContent"), PressureUnitText);
            }
        }

        /// <summary>
        /// Picks the short resource variant only when comparison statistics are shown and the label
        /// column is at or below LabelColumnWidthLimitForShorterLabels. ActualWidth is 0 before the
        /// first layout pass, so with comparisons on, the short text is chosen until layout runs.
        /// </summary>
        public string MaxPressureLabelText
        {
            get
            {
                if ( (this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels) )
                {
                    return string.Format(GetPageStringResource("MaxPressureLabel_ShortText"), PressureUnitText);
                }
                else
                {
                    return string.Format(GetPageStringResource("MaxPressureLabel_Text"), PressureUnitText);
                }
            }
        }

        public string MinPressureLabelText
        {
            get
            {
                if ((this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels))
                {
                    return string.Format(GetPageStringResource("MinPressureLabel_ShortText"), PressureUnitText);
                }
                else
                {
                    return string.Format(GetPageStringResource("MinPressureLabel_Text"), PressureUnitText);
                }
            }
        }

        public string AvgPressureLabelText
        {
            get
            {
                if ((this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels))
                {
                    return string.Format(GetPageStringResource("AvgPressureLabel_ShortText"), PressureUnitText);
                }
                else
                {
                    return string.Format(GetPageStringResource("AvgPressureLabel_Text"), PressureUnitText);
                }
            }
        }

        /// <summary>
        /// The area and percentage labels use the same short-or-long rule as the pressure labels
        /// but carry no unit, so they return the resource string unformatted.
        /// </summary>
        public string AvgPressureAreaLabelText
        {
            get
            {
                if ((this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels))
                {
                    return GetPageStringResource("AvgPressureAreaLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("AvgPressureAreaLabel_Text");
                }
            }
        }

        public string AvgPressureAreaCM2LabelText
        {
            get
            {
                if ((this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels))
                {
                    return GetPageStringResource("AvgPressureAreaCM2Label_ShortText");
                }
                else
                {
                    return GetPageStringResource("AvgPressureAreaCM2Label_Text");
                }
            }
        }

        public string TtlPressurePercentLabelText
        {
            get
            {
                if ((this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels))
                {
                    return GetPageStringResource("TtlPressurePercentLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("TtlPressurePercentLabel_Text");
                }
            }
        }

        public string TtlFrontPressurePercentLabelText
        {
            get
            {
                if ((this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels))
                {
                    return GetPageStringResource("TtlFrontPressurePercentLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("TtlFrontPressurePercentLabel_Text");
                }
            }
        }

        public string TtlBackPressurePercentLabelText
        {
            get
            {
                if ((this.ShowComparisionStatisticValues == true) && (StatisticTableLabelPanel.ActualWidth <= LabelColumnWidthLimitForShorterLabels))
                {
                    return GetPageStringResource("TtlBackPressurePercentLabel_ShortText");
                }
                else
                {
                    return GetPageStringResource("TtlBackPressurePercentLabel_Text");
                }
            }
        }


        #endregion

        #region Client Connection Information

        /// <summary>
        /// The setter only raises a notice when the value actually changes. Writing the same number
        /// again is silent.
        /// </summary>
        public uint InputBufferSize
        {
            get
            {
                return m_InputBufferSize;
            }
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
        /// Returns every client indicator to a neutral state. The per-client loop first calls
        /// SetRSSI and SetSOCI, each of which rebuilds the aggregated display. It then overwrites
        /// that client's tooltip icon and colour with neutral values, so the writes after those
        /// calls are the ones that stay.
        /// </summary>
        public void ResetClientsConnectionInfos()
        {
            this.MeasureFreq_Color = NormalColor;
            this.RSSI_Color = NormalColor;
            this.SOCI_Color = NormalColor;
            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
            {
                this.SetRSSI(clientIdx, 0);
                this.SetSOCI(clientIdx, 0);
                this.NotifyPropertyChanged("SOCI_ToolTipLabelClient" + clientIdx.ToString());
                this.m_arrSOCI_ToolTipIconClients[clientIdx] = SOCI_ICONS[(int)Indizes.MaxSOCI];
                this.NotifyPropertyChanged("SOCI_ToolTipIconClient" + clientIdx.ToString());
                SOCI_ToolTipIconColorClients[clientIdx] = NormalColorToolTip;
                this.NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient" + clientIdx.ToString());

            }
            // Resets the frequency, RSSI and SOCI summaries to placeholder texts and icons.
            this.MeasureFreq_Text = "? Hz";
            this.MeasureFreq_Tooltip = Properties.VisuPressMainWindow.NoInformationAvailable;

            this.RSSI_Icon = "\uEB60";
            this.RSSI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;
            this.SOCI_Icon = SOCI_ICONS[(int)Indizes.MaxSOCI];
            this.SOCI_IconTooltip = Properties.VisuPressMainWindow.NoInformationAvailable;
            // Invoke runs synchronously on the UI thread at DataBind priority and is skipped
            // entirely when no Application or Dispatcher exists. RSSI_Icon and the colour setters
            // compare before notifying, so reassigning equal values raises nothing. The tooltip
            // and SOCI_Icon setters always notify, so those notices are raised again from the UI
            // thread.
            System.Windows.Application.Current?.Dispatcher?.Invoke(new System.Action(
            () =>
            {
                RSSI_Icon = RSSI_Icon;
                RSSI_IconTooltip = RSSI_IconTooltip;
                RSSI_Color = NormalColor;

                SOCI_Color = NormalColor;
                SOCI_Icon = SOCI_Icon;
                SOCI_IconTooltip = SOCI_IconTooltip;
            }), System.Windows.Threading.DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Resets a single client to RSSI 0 and SOCI 0xff, the same values that
        /// SOCIInitRssiAndSociDisplay uses. By contrast, ResetClientsConnectionInfos writes SOCI 0.
        /// </summary>
        public void ResetClientConnectionInfo(int clientIdx)
        {
            InputBufferSize = m_InputBufferSize;
            SetRSSI(clientIdx, 0);
            SetSOCI(clientIdx, 0xff);

        }

        /// <summary>
        /// An index outside the array is ignored with no refresh. A valid index always triggers
        /// RefreshRSSIStatusOnGUI, even when the stored value is unchanged.
        /// </summary>
        public void SetRSSI(int clientIdx, sbyte newRSSI)
        {
            if ((clientIdx >= 0) && (clientIdx < m_arrSensorRSSI.Length))
            {
                if (m_arrSensorRSSI[clientIdx] != newRSSI)
                {
                    m_arrSensorRSSI[clientIdx] = newRSSI;
                }
                RefreshRSSIStatusOnGUI();
            }
        }

        /// <summary>
        /// An out-of-range index reads as 0 rather than throwing.
        /// </summary>
        public sbyte GetRSSI(int clientIdx)
        {
            if ((clientIdx >= 0) && (clientIdx <= (m_arrSensorRSSI.Length - 1)))
            {
                return m_arrSensorRSSI[clientIdx];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Follows the same rule as SetRSSI: an invalid index is ignored, and a valid one always
        /// triggers RefreshSOCIStatusOnGUI, which recomputes the per-client colours, icons and the
        /// summary from all stored values.
        /// </summary>
        public void SetSOCI(int clientIdx, byte newSOCI)
        {
            if ((clientIdx >= 0) && (clientIdx < m_arrSensorSOCI.Length))
            {
                if (m_arrSensorSOCI[clientIdx] != newSOCI)
                {
                    m_arrSensorSOCI[clientIdx] = newSOCI;
                }
                RefreshSOCIStatusOnGUI();
            }
        }

        /// <summary>
        /// An out-of-range index reads as 0xff, the same value used when initialising and when
        /// resetting a single client.
        /// </summary>
        public byte GetSOCI(int clientIdx)
        {
            if ((clientIdx >= 0) && (clientIdx <= (m_arrSensorSOCI.Length - 1)))
            {
                return m_arrSensorSOCI[clientIdx];
            }
            else
            {
                return 0xff;
            }
        }


        // Signal strength (right portion - aka RSSI - logarithmic dBm; see https://en.wikipedia.org/wiki/Received_signal_strength_indication)

        public System.Windows.Media.Color RSSI_Color
        {
            // Notifies both the colour and the derived brush name on change, since RSSI_ColorBrush
            // has no setter of its own.
            get
            {
                return m_RSSI_Color;
            }
            protected set
            {
                if (m_RSSI_Color != value)
                {
                    m_RSSI_Color = value;
                    NotifyPropertyChanged("RSSI_Color");
                    NotifyPropertyChanged("RSSI_ColorBrush");
                }
            }
        }

        /// <summary>
        /// Each read builds a fresh SolidColorBrush from the current colour.
        /// </summary>
        public System.Windows.Media.SolidColorBrush RSSI_ColorBrush
        {
            get
            {
                return new System.Windows.Media.SolidColorBrush(m_RSSI_Color);
            }
        }

        /// <summary>
        /// Uses the same change-only notification as RSSI_Color. RefreshSOCIStatusOnGUI writes it
        /// on the dispatcher.
        /// </summary>
        public System.Windows.Media.Color SOCI_Color
        {
            get
            {
                return m_SOCI_Color;
            }
            protected set
            {
                if (m_SOCI_Color != value)
                {
                    m_SOCI_Color = value;
                    NotifyPropertyChanged("SOCI_Color");
                    NotifyPropertyChanged("SOCI_ColorBrush");
                }
            }
        }

        public System.Windows.Media.SolidColorBrush SOCI_ColorBrush
        {
            get
            {
                return new System.Windows.Media.SolidColorBrush(m_SOCI_Color);
            }
        }

        /// <summary>
        /// Unlike SOCI_Icon, this setter skips the notice when the string is unchanged.
        /// </summary>
        public string RSSI_Icon
        {
            get
            {
                return m_RSSI_Icon;
            }
            protected set
            {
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
        /// Allocates all five per-client arrays, sized by the current connection count, before the
        /// loop runs. The order matters: each SetSOCI call triggers RefreshSOCIStatusOnGUI, which
        /// writes label, icon and colour entries for every client, so every array must exist before
        /// the first call.
        /// </summary>
        private void SOCIInitRssiAndSociDisplay()
        {
            m_arrSensorSOCI = new byte[ConnectionManager.Connection.Clients.ConnectionCount];
            m_arrSOCI_ToolTipIconClients = new string[ConnectionManager.Connection.Clients.ConnectionCount];
            m_arrSOCI_ToolTipLabelClients = new string[ConnectionManager.Connection.Clients.ConnectionCount];
            m_arrSOCI_ToolTipIconColorClients = new System.Windows.Media.Color[ConnectionManager.Connection.Clients.ConnectionCount];
            m_arrSensorRSSI = new sbyte[ConnectionManager.Connection.Clients.ConnectionCount];
            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                m_arrSOCI_ToolTipIconClients[i] = SOCI_ICONS[(int)Indizes.MaxSOCI];
                // Labels are numbered from 1, so client index 0 is shown as number 1.
                m_arrSOCI_ToolTipLabelClients[i] = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (i + 1).ToString();
                m_arrSOCI_ToolTipIconColorClients[i] = Colors.White;
                SetRSSI(i, 0);
                SetSOCI(i, 0xff);
            }
            // Only the Client0 and Client1 properties are bindable, so notices are raised for
            // those two names regardless of the connection count.
            NotifyPropertyChanged("SOCI_ToolTipLabelClient0");
            NotifyPropertyChanged("SOCI_ToolTipLabelClient1");
            NotifyPropertyChanged("SOCI_ToolTipIconClient0");
            NotifyPropertyChanged("SOCI_ToolTipIconClient1");
            NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
            NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
        }


        /// <summary>
        /// Replacing the whole array notifies the array name and both indexed names. Writing a
        /// single element through the getter raises nothing, which is why callers raise the
        /// per-client names themselves.
        /// </summary>
        public string [] SOCI_ToolTipLabelClients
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
                return SOCI_ToolTipLabelClients[0];
            }
        }
        
        public string SOCI_ToolTipLabelClient1
        {
            get
            {
                return SOCI_ToolTipLabelClients[1];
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
        public string SOCI_ToolTipIconClient1
        {
            get
            {
                return SOCI_ToolTipIconClients[1];
            }
        }

        /// <summary>
        /// Reference comparison: assigning the same array instance raises nothing, and element
        /// writes such as those in RefreshSOCIStatusOnGUI bypass this setter entirely.
        /// </summary>
        public Color[] SOCI_ToolTipIconColorClients
        {
            get
            {
                return m_arrSOCI_ToolTipIconColorClients;
            }
            protected set
            {
                if (m_arrSOCI_ToolTipIconColorClients != value)
                {
                    m_arrSOCI_ToolTipIconColorClients = value;
                    NotifyPropertyChanged("SOCI_ToolTipIconColorClients");
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient0");
                    NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient1");
                }
            }
        }
        /// <summary>
        /// Each read builds a fresh brush from the colour stored for that client.
        /// </summary>
        public System.Windows.Media.SolidColorBrush SOCI_ToolTipIconColorBrushClient0
        {
            get
            {
                return new System.Windows.Media.SolidColorBrush(SOCI_ToolTipIconColorClients[0]);
            }
        }
        public System.Windows.Media.SolidColorBrush SOCI_ToolTipIconColorBrushClient1
        {
            get
            {
                return new System.Windows.Media.SolidColorBrush(SOCI_ToolTipIconColorClients[1]);
            }
        }




        /// <summary>
        /// Works in two passes over the connections. The first pass finds the lowest SOCI among
        /// compatible connected clients, colours each of them against the warn and alarm
        /// thresholds, and sets the summary colour on the dispatcher. The second pass rebuilds each
        /// client's tooltip label and icon. Disconnected clients keep the default icon and a
        /// question-mark reading.
        /// </summary>
        private void RefreshSOCIStatusOnGUI()
        {
            string IconVisuDevice = "";
            string IconVisuDeviceText = "";
            string IconVisuDeviceTooltipClients;
            string IconVisuDeviceTooltip;
            // The minimum starts at 0xff. If no compatible client is connected, it stays 255 and
            // reaches both the colour choice and ProcessSOCIInfo as 255.
            byte smallerValue = 0xff;

            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
            {
                if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx) == true)
                {
                    byte tempSOCI = GetSOCI(clientIdx);
                    if (GetSOCI(clientIdx) <= smallerValue)
                    {
                        smallerValue = GetSOCI(clientIdx);
                    }

                    // With a warn threshold W above an alarm threshold A, a reading v with A < v
                    // <= W gets the warn colour, v <= A gets the alarm colour, and anything above
                    // W stays normal. The alarm band is tested second, so a value at or below A
                    // never lands in the warn band.
                    if (tempSOCI <= Properties.Settings.Default.SOCIThresholdStreamingWarn && tempSOCI > Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                    {
                        // This writes an element of the array directly, so the setter's notices do
                        // not fire. The per-client brush name is raised explicitly just below.
                        SOCI_ToolTipIconColorClients[clientIdx] = WarnColor;
                    }
                    else if (tempSOCI <= Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                    {
                        SOCI_ToolTipIconColorClients[clientIdx] = AlarmColor;
                    }
                    else
                    {
                        SOCI_ToolTipIconColorClients[clientIdx] = NormalColorToolTip;
                    }
                    this.NotifyPropertyChanged("SOCI_ToolTipIconColorBrushClient" + clientIdx.ToString());
                }
            }

            Application.Current?.Dispatcher?.Invoke(new Action(
            () =>
            {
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
            }), System.Windows.Threading.DispatcherPriority.Normal);

            // ProcessSOCIInfo receives the lowest SOCI and may replace the summary text and icon
            // through its ref parameters. Both start as empty strings, so if they are left
            // untouched the summary stays empty.
            ProcessSOCIInfo(smallerValue, ref IconVisuDeviceText, ref IconVisuDevice);
            IconVisuDeviceTooltip = IconVisuDeviceText + Environment.NewLine;

            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
            {
                
                // Each client starts from the default icon, a numbered label and a question-mark
                // charge text. ProcessSOCIInfo replaces the text and icon only for compatible
                // connected clients.
                IconVisuDeviceTooltipClients = SOCI_ICONS[(int)Indizes.MaxSOCI];
                string SOCI_ToolTipLabelClientNew = Properties.VisuPressMainWindow.SensorDeviceDescription + " " + (clientIdx + 1).ToString();
                string SOCI_ToolTipLabelTooltipClientNew = Properties.PlantaPressMeasurementPage.StateOfCharge + ":  ?%";
                if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx) == true)
                {
                    ProcessSOCIInfo(GetSOCI(clientIdx), ref SOCI_ToolTipLabelTooltipClientNew, ref IconVisuDeviceTooltipClients);
                }
                // Only the device label with a trailing colon is stored. The per-client charge
                // text produced above is not kept in any array.
                SOCI_ToolTipLabelClients[clientIdx] = SOCI_ToolTipLabelClientNew + ": ";
                SOCI_ToolTipIconClients[clientIdx] = IconVisuDeviceTooltipClients;
                this.NotifyPropertyChanged("SOCI_ToolTipLabelClient" + clientIdx.ToString());
                this.NotifyPropertyChanged("SOCI_ToolTipIconClient" + clientIdx.ToString());
            }
            // Both setters always notify, so the summary icon and tooltip refresh on every call,
            // even when their values are unchanged.
            SOCI_Icon = IconVisuDevice;
            SOCI_IconTooltip = IconVisuDeviceTooltip;

        }

        #endregion
    }
}

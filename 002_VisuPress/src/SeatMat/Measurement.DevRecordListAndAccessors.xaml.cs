/*
 * Drives the device-record list on the measurement page and holds the page's colour-scale and
 * visualization accessors. Each selection change rebuilds SelectedDevRecordItems, recomputes
 * whether the Remove and Download buttons are enabled, and re-raises the bound label and tooltip
 * properties. A validation handler pairs the min and max scale text boxes so that an error in one
 * disables the other until it is corrected. The scale properties push new values through
 * CallScaleChangedWithoutWaiting, and CurrentDeviceSetInfo picks device information from a
 * played-back record or from the live connection.
 */
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Color = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.ColorF;

using VisuPressPlugins;
using FtdiCommunication;
using MeasuringComponents;
using Direct2D;
using Direct2D.Controls.PressureVisualization;
using Direct2D.Controls.Charts;
using VisuPress.Logging;

using VisuPress.SeatMat;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Properties;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for MeasurementPage.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, IVisuPressPage, ITranslation, ILoadFiles
    {
#region Extension to first level tabitems
        /// <summary>
        /// Acts only when the list becomes visible: it refreshes the selection binding, drops any
        /// old selection and makes sure both record buttons start disabled.
        /// </summary>
        private void DevRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                NotifyPropertyChanged(nameof(SelectedDevRecordItems));
                if (DevRecordListView.SelectedItem != null) 
                {
                    // Clearing the selection raises SelectionChanged, which reruns the selection
                    // and button updates below.
                    DevRecordListView.SelectedIndex = -1;
                }

                // When nothing was selected no SelectionChanged fires, so the buttons are disabled
                // here directly.
                if (DevRecordListView.SelectedItems.Count == 0) 
                {
                    RemoveRecordButton.IsEnabled = false;
                    DownloadRecordButton.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// The selection copy is rebuilt before the enable state is computed, and the four label
        /// and tooltip properties are raised afterwards so bindings read them against the new
        /// selection.
        /// </summary>
        private void DevRecordListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevRecordListUpdateSelection();
            DevRecordListUpdateButtonEnabledState();

            NotifyPropertyChanged("DownloadRecordButtonLabel");
            NotifyPropertyChanged("DownloadRecordButtonTooltip");
            NotifyPropertyChanged("RemoveRecordButtonLabel");
            NotifyPropertyChanged("RemoveRecordButtonTooltip");
        }

        /// <summary>
        /// Remove is enabled whenever at least one record is selected. Download additionally
        /// requires that no PlantaPress file is selected and that every selected non-system SeatMat
        /// file's MasterDataId contains the active master-data id. For example, with active id 5,
        /// selecting one SeatMat file belonging to 5 and one belonging to 8 enables Remove but
        /// disables Download.
        /// </summary>
        public void DevRecordListUpdateButtonEnabledState()
        {
     
            // The active id is compared as a string against each file's MasterDataId.
            string id = ((VisuPressApp)Application.Current).CurrentMasterDataCollection.ActiveDataId.ToString();
            bool wrongCasing = false;
            // An empty or missing selection disables both buttons and skips the per-item checks.
            if (DevRecordListView.SelectedItems == null || DevRecordListView.SelectedItems.Count == 0)
            {
                this.RemoveRecordButton.IsEnabled = false;
                this.DownloadRecordButton.IsEnabled = false;
                return;
            }

            // Items of other types neither set nor clear the flag, and once set, no later item
            // clears it.
            foreach (var item in DevRecordListView.SelectedItems)
            {
                if (item is SeatMatDeviceFile)
                {
                    // System files never block the download and leave a block set by another
                    // file in place.
                    if (!(item is SeatMatSystemFile))
                    {
                        
                        if (!((SeatMatDeviceFile)item).MasterDataId.Contains(id)) { wrongCasing = true; }
                    }
                }
                else if (item is PlantaPressDeviceFile)
                {
                    // PlantaPress records can be removed from this page but never downloaded.
                    wrongCasing = true;
                }
            }

            this.RemoveRecordButton.IsEnabled = true;
            if (wrongCasing == true)
            {
                this.DownloadRecordButton.IsEnabled = false;
                return;
            }
            this.DownloadRecordButton.IsEnabled = true;

        }

        /// <summary>
        /// Replaces the contents of SelectedDevRecordItems with the view's current selection, in
        /// the view's order. Only SeatMatDeviceFile and PlantaPressDeviceFile items are copied, and
        /// anything else selected is dropped.
        /// </summary>
        public void DevRecordListUpdateSelection()
        {
            SelectedDevRecordItems.Clear();

            foreach (var item in DevRecordListView.SelectedItems)
            {
                if (item is SeatMatDeviceFile)
                {
                    SelectedDevRecordItems.Add((SeatMatDeviceFile)item);
                }
                else if (item is PlantaPressDeviceFile)
                {
                    SelectedDevRecordItems.Add((PlantaPressDeviceFile)item);
                }
            }
        }

        /// <summary>
        /// Clicking the headline grid moves keyboard focus into the list by focusing the first
        /// item's container. If the list is empty or that container has not been generated, the
        /// cast yields null and nothing happens.
        /// </summary>
        private void DevHeadlineGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DevRecordListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem)?.Focus();
        }

        /// <summary>
        /// True when at least one record is selected, and false when the selection collection is
        /// null or empty.
        /// </summary>
        private bool IsAnyDevRecordSelected 
        {
            get 
            {
                if (DevRecordListView.SelectedItems == null) { return false; }

                if (DevRecordListView.SelectedItems.Count == 0) { return false; }

                return true;
            }
        }
#endregion First level tabitem extension

        /// <summary>
        /// Ctrl+A toggles the selection: if anything is selected it is cleared, otherwise every
        /// record is selected. Because the handler is async void, exceptions are caught and logged
        /// here rather than left to escape to the dispatcher.
        /// </summary>
        private async void DevRecordListView_KeyDownAsync(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.A)
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                    {
                        if (IsAnyDevRecordSelected) { DevRecordListView.SelectedItem = null; }
                        else { DevRecordListView.SelectAll(); }
                    }
                }
            }
            catch (Exception ex) 
            { await Logger.LogExceptionAsync($"{nameof(DevRecordListView_KeyDownAsync)}() failed!", ex); }
        }
        /// <summary>
        /// Read from the application settings on every access, and no change notification is raised
        /// for it.
        /// </summary>
        public bool UseColorScaleSlider
        {
            get { return Properties.Settings.Default.UseColorScaleSlider; }
        }

        /************************************************************************************************
         * TRANSLATION
         ***********************************************************************************************/
        public string TranslationResourceName
        {
            get { return "SeatMatMeasurementPage"; }
        }

        /// <summary>
        /// Handles validation errors for the min and max scale boxes. While one box is in error it
        /// turns red and its partner box is disabled, and both are restored once the error clears.
        /// Tag serves as an "in error" marker, so colour and enabled state change only on a
        /// transition between the valid and invalid states.
        /// </summary>
        private void LimitInput_Error(object sender, ValidationErrorEventArgs e)
        {
            if (sender.GetType() != typeof(TextBox))
            {
                return;
            }

            TextBox tb_sender = (TextBox)sender;
            TextBox tb_radio_button_id = null;
            if (MaxScaleValueEdit == tb_sender)
            {
                tb_radio_button_id = MinScaleValueEdit;
            }
            else if (MinScaleValueEdit == tb_sender)
            {
                tb_radio_button_id = MaxScaleValueEdit;
            }
                    
            Boolean error = Validation.GetHasError(tb_sender);

            // Rules implementing IConfigValidation supply their own tooltip, and the pressure unit
            // is substituted into it. For example, "Maximum is 200 {0}" with unit text "kPa"
            // becomes "Maximum is 200 kPa".
            if (e.Error.RuleInError is IConfigValidation)
            {
                var tt = ((IConfigValidation)e.Error.RuleInError).ToolTip;

                if (tt.Contains("{0}"))
                    tt = string.Format(tt, PressureUnitText);
                if (tt.Contains("#UNIT#"))
                    tt = tt.Replace("#UNIT#", PressureUnitText);

                tb_sender.ToolTip = tt; 
            }

            if (error == true)
            {
                if (tb_sender.Tag == null)
                {
                        tb_sender.Foreground = new SolidColorBrush(Colors.Red);
                    tb_radio_button_id.IsEnabled = false;
                }
                // A new object is stored so that later errors on the same box skip the colour and
                // partner changes.
                tb_sender.Tag = new Object();
            }
            else
            {
                if (!error)
                {
                    if (tb_sender.Tag != null)
                    {
                         tb_sender.Foreground = new SolidColorBrush(Colors.Black);
                        tb_radio_button_id.IsEnabled = true;
                    }
                    // Clearing Tag arms the box again for the next error transition.
                    tb_sender.Tag = null;
                }
            }
        }
        /******************************************************************************************/

        // Display color scale Max and Min values
        public float MAXSCALE
        {
            // The setter acts only when the value changes. It mirrors the new value into
            // m_MaxNmScale and starts the scale update without awaiting it. Exceptions are logged
            // and not rethrown, so a failed update leaves the field already assigned.
            get { return m_MAXSCALE; }
            set
            {
                try
                {
                    if (m_MAXSCALE != value)
                    {
                        m_MAXSCALE = value;
                        m_MaxNmScale = value;
                        CallScaleChangedWithoutWaiting(false);
                        NotifyPropertyChanged("MAXSCALE");
                    }
                }
                catch (Exception ex) { Logger.LogException("Setting property MAXSCALE failed unexpected!", ex); }

            }
        }
        public float MINSCALE
        {
            // Works like MAXSCALE, mirroring the value into m_MinNmScale.
            get { return m_MINSCALE; }
            set
            {
                try
                {
                    if (m_MINSCALE != value)
                    {
                        m_MINSCALE = value;
                        m_MinNmScale = value;
                        CallScaleChangedWithoutWaiting(false);
                        NotifyPropertyChanged("MINSCALE");
                    }
                }
                catch (Exception ex) { Logger.LogException("Setting property MINSCALE failed unexpected!", ex); }
            }
        }
        /// <summary>
        /// Start of the colour scale: the slider-controlled display minimum when the slider setting
        /// is on, otherwise MINSCALE.
        /// </summary>
        public float ScaleStartValue
        {
            get
            {
                if(UseColorScaleSlider)
                {
                    return MINSCALE_DISPLAY;
                }
                else
                {
                    return MINSCALE;
                }
            }
        }
        public float MINSCALE_DISPLAY
        {
            get { return m_MINSCALE_DISPLAY; }
            // Unlike MINSCALE, this setter has no try/catch and updates no Nm field. It triggers
            // the scale update only when the value changes.
            set
            {
                if (m_MINSCALE_DISPLAY != value)
                {
                    m_MINSCALE_DISPLAY = value;
                    CallScaleChangedWithoutWaiting(false);
                    NotifyPropertyChanged("MINSCALE_DISPLAY");
                }
            }
        }

        /// <summary>
        /// During playback, whether running or starting, and once a record is initialized and live
        /// mode is not starting, the record's own device set is returned, or null if it has none.
        /// In every other case, including playback before the record is initialized, the live
        /// connection's current device set is used. Null is returned when no ConnectionManager
        /// exists.
        /// </summary>
        public DeviceSetInfo_SeatMat CurrentDeviceSetInfo
        {
            get 
            {
                if (IsPlayModeRunning || (StartingPlayMode == true))
                {
                    if ((IsDataRecordInitialized == true) && (StartingLiveMode == false))
                    {
                        if (CurrentDataRecord.DeviceSetInfo != null) { return (DeviceSetInfo_SeatMat)CurrentDataRecord.DeviceSetInfo; }

                        return null;
                    }
                }

                if (ConnectionManager != null) 
                {
                    return (DeviceSetInfo_SeatMat)ConnectionManager.Connection.CurrentConnectedDeviceSet;
                }

                return null;
            }
        }


        /// <summary>
        /// The accessors below return the page's array instances themselves, so callers see and can
        /// change the same elements the page uses.
        /// </summary>
        public Point2F[][] MassPointsOnVisCache
        {
            get { return m_arrMassPointsOnVisCache; }
        }

        public List<DateTime>[] VisMasspointTimestamps
        {
            get { return m_arrVisMasspointTimestamps; }
        }

        public Direct2DControl[] VisCtrlsCanvas
        {
            get { return m_arrVisCtrlsCanvas; }
        }

        public D2DVisualizationCtrlSensor[] VisCtrls
        {
            get { return m_arrVisCtrls; }
        }

        public bool LiveCopWasActive
        {
            get { return m_bLiveCopWasActive; }
            // Notification is raised on every assignment, even when the value is unchanged.
            set { m_bLiveCopWasActive = value; NotifyPropertyChanged("LiveCopWasActive"); }
        }

        public Direct2DControl[] CopCtrlsCanvas
        {
            get { return m_arrCopCtrlsCanvas; }
        }

        public D2DVisualizationCtrlCop2Sensors[] CopCtrls
        {
            get { return m_arrCopCtrls; }
        }

        public MatrixSensorChartControl GaitProfileChartCtrl
        {
            get { return m_GaitProfileChartCtrl; }
        }

        public MatrixSensorPreviewChartControl ChartPreviewCtrl
        {
            get { return m_ChartPreviewCtrl; }
        }

        /// <summary>
        /// Defaults to false and can be set only by this class or a derived class.
        /// </summary>
        public bool DoOutputBenchmarkResults { get; protected set; } = false;

        public SensorInterpolationVariant CurrentSensorInterpolationVariant
        {
            get { return m_CurrentSensorInterpolationVariant; }
            // Raises a change notification on every assignment without comparing against the old
            // value.
            protected set
            {
                m_CurrentSensorInterpolationVariant = value;
                NotifyPropertyChanged("CurrentSensorInterpolationVariant");
            }
        }
    }
}

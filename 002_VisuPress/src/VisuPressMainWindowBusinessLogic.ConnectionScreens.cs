/*
 * Drives the tara wizard's waiting and finishing states, and prepares and shows the device
 * connection screens for PlantaPress and SeatMat sensors. SetWait and SetFinish pick the wizard
 * picture, its height and a sensor-specific text from TaraScreen.CurrentVisuPressSensorType;
 * SetWait also locks every wizard button, and SetFinish holds for two seconds. The label
 * initializers set button captions, tooltips and header text from three flags: record-download
 * mode, the device-config feature and the sensor's multi-file recording setting. The show methods
 * bring a connection screen to the top and then hide the wait screen. Labels and visibility are
 * handled by separate methods.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using VisuPress.CoreTypes;
using VisuPress.PlantaPress;
using VisuPress.SeatMat;

using Talmevio.AppConstructionKit;

using Newtonsoft.Json;

using Helpers;

using FtdiCommunication.MatrixSensor;
using System.ComponentModel;
using System.Windows.Media.Effects;

namespace VisuPress
{
    /// <summary>
    /// business logic for the main window.
    /// </summary>
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, 
                                                    ISeatMatConnectionSelection, ISeatMatDownloadSelection,
                                                    INotifyPropertyChanged,
                                                    IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        /// <summary>
        /// Puts the tara wizard into its waiting state: a small 70-unit picture, the wait image and
        /// a please-wait text. Sensor types other than the three PlantaPress or SeatMat values keep
        /// whatever description text was already set.
        /// </summary>
        private void SetWait()
        {
            TaraScreen.CalibrationWizardStepPicture.Height = 70;
            this.TaraScreen.WizardImageSource = ImageUtil.GetImageSourceFromResource(@"wait.png");

            if (TaraScreen.CurrentVisuPressSensorType == VisuPressSensorType.PLANTAPRESS || TaraScreen.CurrentVisuPressSensorType == VisuPressSensorType.PLANTAPRESS_V1)
            {
                TaraScreen.DescriptionText = Properties.PlantaPressMeasurementPage.CalibrationWizardPleaseWaitText_TaraOnly;
            }

            else if (TaraScreen.CurrentVisuPressSensorType == VisuPressSensorType.SEATMAT)
            {
                TaraScreen.DescriptionText = Properties.SeatMatMeasurementPage.CalibrationWizardPleaseWaitText_TaraOnly;
            }

            // Disables all five wizard buttons so the user cannot cancel, reset, continue or pick
            // a side while waiting; nothing in this method turns them back on.
            TaraScreen.CancelButton.IsEnabled = false;
            TaraScreen.ResetButton.IsEnabled = false;
            TaraScreen.ContinueButton.IsEnabled = false;

            TaraScreen.LButton.IsEnabled = false;
            TaraScreen.RButton.IsEnabled = false;
        }

        /// <summary>
        /// Shows the wizard's final step with a 250-unit picture and the finish text for the
        /// current sensor type. The buttons are not touched, so they keep their earlier state, for
        /// example the disabled state left by SetWait.
        /// </summary>
        private async Task SetFinish()
        {
            TaraScreen.CalibrationWizardStepPicture.Height = 250;
            this.TaraScreen.WizardImageSource = ImageUtil.GetImageSourceFromResource(@"calib_step_3.png");

            if (TaraScreen.CurrentVisuPressSensorType == VisuPressSensorType.PLANTAPRESS || TaraScreen.CurrentVisuPressSensorType == VisuPressSensorType.PLANTAPRESS_V1)
            {
                TaraScreen.DescriptionText = Properties.PlantaPressMeasurementPage.CalibrationWizardFinishText_TaraOnly;
            }

            else if (TaraScreen.CurrentVisuPressSensorType == VisuPressSensorType.SEATMAT)
            {
                TaraScreen.DescriptionText = Properties.SeatMatMeasurementPage.CalibrationWizardFinishText_TaraOnly;
            }

            // Callers that await this method continue only after the finish message has been
            // visible for about two seconds.
            await Task.Delay(2000);
        }

        /// <summary>
        /// Twelve single-glyph strings kept in a public static array, so one copy is shared by
        /// every instance and by other classes.
        /// </summary>
        public static string[] SOCI_ICONS_VERTICAL =
        {
            "\uF5F2",
            "\uF5F3",
            "\uF5F4",
            "\uF5F5",
            "\uF5F6",
            "\uF5F7",
            "\uF5F8",
            "\uF5F9",
            "\uF5FA",
            "\uF5FB",
            "\uF5FC",
            "\uF608",
        };
        /// <summary>
        /// Also twelve entries, the same length as the vertical set.
        /// </summary>
        public static string[] SOCI_ICONS_HORIZONTAL =
        {
            "\uE850",
            "\uE851",
            "\uE852",
            "\uE853",
            "\uE854",
            "\uE855",
            "\uE856",
            "\uE857",
            "\uE858",
            "\uE859",
            "\uE83F",
            "\uE996"
        };
        /// <summary>
        /// Sets the PlantaPress connection screen's captions for the current mode. In plain
        /// connection mode the header also depends on the device-config feature. In record-download
        /// mode it depends only on the multi-file setting: with multi-file recording allowed, the
        /// okay button, tooltip and header all use the multi-record texts.
        /// </summary>
        private void InitPlantaPressConnectionScreenLabels()
        {
            UsedPlantaPress_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCancelButton_Content;
            UsedPlantaPress_ConnectionScreen.CancelButtonTooltip =  Properties.VisuPressMainWindow.DeviceConnectionCancelButtonToolTip_Content;
            // The cancel label and tooltip are the same in every mode, so only the okay button and
            // header depend on this branch.
            if (!(ShowConnectionViewForRecordDownload))
            {
                UsedPlantaPress_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
                UsedPlantaPress_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;
                if (IsDeviceSetConfigFeature_Enabled)
                {
                    UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text_WithDevSetCfg; 
                }
                else
                {
                    UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text;
                }
            }
            else
            {
                // The device-config feature flag is not consulted in download mode; only the
                // multi-file setting decides between single-record and multi-record texts.
                if (!(VisuPressApp.PlantaPress_MultiFileRecordingAllowed))
                {
                    UsedPlantaPress_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                    UsedPlantaPress_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
                    UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                }
                else
                {
                    UsedPlantaPress_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                    UsedPlantaPress_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;
                    UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
                }
            }
            // The okay button starts disabled in every mode, and this method never enables it.
            UsedPlantaPress_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
        }

        /// <summary>
        /// Awaits the top-most screen switch before hiding the wait screen, so the connection
        /// screen is already visible when the wait overlay goes away.
        /// </summary>
        private async Task ShowPlantaPressConnectionScreenAsync()
        {
            await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_ConnectionScreenElementName, Visibility.Visible);
            TackMainWindow.HideWaitScreen(false);
        }
        /// <summary>
        /// Same label selection as the PlantaPress version, applied to the SeatMat screen and using
        /// SeatMat_MultiFileRecordingAllowed to choose the download texts.
        /// </summary>
        private void InitSeatMatConnectionScreenLabels()
        {
            UsedSeatMat_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCancelButton_Content;
            UsedSeatMat_ConnectionScreen.CancelButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionCancelButtonToolTip_Content;
            if (!(ShowConnectionViewForRecordDownload))
            {
                UsedSeatMat_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
                UsedSeatMat_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;
                if (IsDeviceSetConfigFeature_Enabled)
                {
                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text_WithDevSetCfg;
                }
                else
                {
                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text;
                }
                
            }
            else
            {
                // The SeatMat multi-file setting is read here, independent of the PlantaPress one,
                // so the two sensors can show different download texts.
                if (!(VisuPressApp.SeatMat_MultiFileRecordingAllowed))
                {
                    UsedSeatMat_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                    UsedSeatMat_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                }
                else
                {
                    UsedSeatMat_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                    UsedSeatMat_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;
                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
                }
            }
            // As with PlantaPress, the okay button is left disabled whatever labels were chosen.
            UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
        }

        /// <summary>
        /// Same sequence as the PlantaPress show method: raise the SeatMat connection screen, then
        /// hide the wait screen.
        /// </summary>
        private async Task ShowSeatMatConnectionScreenAsync()
        {
            await TackMainWindow.SetTopMostScreenVisibility(SeatMat_ConnectionScreenElementName, Visibility.Visible);
            TackMainWindow.HideWaitScreen(false);
        }
    }
}

/*
 * Reacts to a reported communication interruption on the measurement page by choosing, per
 * interruption kind, how to stop data reading, clear connection info and ask the user whether to
 * reconnect. Every branch runs its work on the page's dispatcher and raises the live-disturbed
 * flag before anything else. Unless the ignore-disturbed-communication setting returns early, it
 * then opens a yes/no dialog. The setting is checked in every branch except the plain Master one.
 * Answering Yes hides the visualization, cancels listening, stops reading, sets the mode to None
 * and rebuilds the start view; answering No only sets the mode to None.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using FtdiCommunication;

using Helpers;

using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

using System.ServiceModel;

using TT_FTD2XX_NET;

using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;


using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    /// <summary>
    ///   <para>Interaction logic for Measurement.xaml</para>
    /// </summary>
    ///
    /// <summary>
    /// Measurement
    /// </summary>
    public partial class Measurement : 
        PlantaPressPageBase, 
        IVisuPressPage, 
        ITranslation, 
        ILoadFiles, 
        ISupportDataVisualization2Plugin,
        ISupportDataVisualizationPlugin,
        ISupportGeneralStatisticData2Plugin,
        ISupportGeneralStatisticDataPlugin,
        ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin,
        ISupportRecordDataComparisionPlugin
    {
        #region private methods(Measurement)

        #region async void Measurement_OnCommunicationInterrupted(int, CommunicationInterruptionType)

        /// <summary>
        /// Handles a lost link to the master unit or to a sensor. nSensorConnectionIndex is used
        /// only in the default branch; the master cases reset all clients. Each case switches to the
        /// UI thread for flags, resets and the reconnect dialog.
        /// </summary>
        async void Measurement_OnCommunicationInterrupted(
            int nSensorConnectionIndex,
            CommunicationInterruptionType eInterruptionType)
        {
            // Because the handler is async void, a caller can neither await it nor observe its
            // exceptions, so this try is where any failure from the dispatch calls ends up.
            try
            {
                // The three master kinds each have their own branch; any other value falls to
                // default, the only branch that uses nSensorConnectionIndex.
                switch (eInterruptionType)
                {
                    case CommunicationInterruptionType.Master:

                        // InvokeAsync with an async lambda yields the lambda's Task without
                        // awaiting it. This await therefore completes once the lambda reaches its
                        // first incomplete await, so break can run while the dialog is still open.
                        await this.Dispatcher.InvokeAsync(async () =>
                        {
                            // Setting the flag first means the disturbance is shown even if a
                            // later step throws.
                            this.ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;

                            // Reading is stopped before the client infos are cleared and before
                            // the dialog waits for the user, so no data reading runs while the
                            // user decides. The returned result is discarded.
                            _ = await this.ConnectionManager.Measure.StopDataReading();

                            // Losing the master resets the connection info of every client. The
                            // default branch resets only one index.
                            this.ResetClientsConnectionInfos();

                            try
                            {
                                MessageDialog messageDialog = new MessageDialog(
                                    this.GetPageStringResource("UserChoice_MasterInvalidReconnectDialogText"),
                                    this.GetPageStringResource("UserChoice_MasterInvalidReconnectDialogTitle"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.Yes);

                                // The flag is set just before the dialog opens, and nothing in
                                // this method sets it back to false after the dialog closes.
                                this.ReConnectDialogIsOpen = true;

                                // Awaiting the dialog here keeps the rest of this lambda on the UI
                                // thread until the user answers.
                                MessageBoxResult eMessageDialogResult = await messageDialog.ShowAsync(false, null);

                                if (eMessageDialogResult == MessageBoxResult.Yes)
                                {
                                    // The Yes path runs in a fixed order: hide the page, cancel
                                    // listening, stop reading, set the mode to None, then rebuild
                                    // the start view.
                                    this.VisualizationPage_Visibility = Visibility.Collapsed;

                                    this.ConnectionManager.Measure.CancelListeningData();

                                    // Stop is called again here, after CancelListeningData, even
                                    // though it already ran before the dialog in this branch.
                                    _ = await this.ConnectionManager.Measure.StopDataReading();

                                    _ = await this.SetCurrentMode(VisualizationMode.None);

                                    _ = await this.InitStartView();
                                }
                                else
                                {
                                    // With No, the mode drops to None, but the start view is not
                                    // rebuilt and the page's visibility is left as it was, so the
                                    // disturbed flag stays visible.
                                    _ = await this.SetCurrentMode(VisualizationMode.None);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        });
                        // Reached as soon as the dispatched lambda first yields, not when the user
                        // has answered.
                        break;

                    // Follows the same flow as Master, with its own dialog string keys, but the
                    // ignore setting can end it before reading is stopped.
                    case CommunicationInterruptionType.MasterBadSignal:

                        await this.Dispatcher.InvokeAsync(async () =>
                        {
                            this.ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;

                            // Trace with the setting true: the flag turns visible, then the lambda
                            // returns. Reading keeps running, client infos stay untouched and no
                            // dialog appears.
                            if (Properties.Settings.Default.PlantaPress_IgnoreDisturbedCommunication == true)
                            {
                                return;
                            }

                            // Reached only when the setting is not true. A false value or any
                            // other non-true setting value continues the reconnect flow.
                            _ = await this.ConnectionManager.Measure.StopDataReading();

                            this.ResetClientsConnectionInfos();

                            try
                            {
                                MessageDialog messageDialog = new MessageDialog(
                                    this.GetPageStringResource("UserChoice_BadSignalInvalidReconnectDialogText"),
                                    this.GetPageStringResource("UserChoice_BadSignalInvalidReconnectDialogTitle"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.Yes);

                                this.ReConnectDialogIsOpen = true;

                                MessageBoxResult eMessageDialogResult = await messageDialog.ShowAsync(false, null);

                                // The user's choice decides between a full return to the start
                                // view and only leaving the current mode.
                                if (eMessageDialogResult == MessageBoxResult.Yes)
                                {
                                    this.VisualizationPage_Visibility = Visibility.Collapsed;

                                    this.ConnectionManager.Measure.CancelListeningData();

                                    _ = await this.ConnectionManager.Measure.StopDataReading();

                                    _ = await this.SetCurrentMode(VisualizationMode.None);

                                    _ = await this.InitStartView();
                                }
                                else
                                {
                                    _ = await this.SetCurrentMode(VisualizationMode.None);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        });
                        // As above, this ends the case while the dialog lambda may still be
                        // pending.
                        break;

                    // Handles the case where every sensor behind the master is reported lost. Its
                    // handling matches MasterBadSignal, with its own dialog texts.
                    case CommunicationInterruptionType.MasterAllSensor:

                        await this.Dispatcher.InvokeAsync(async () =>
                        {
                            this.ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;

                            // As in the bad-signal branch, ignoring leaves reading and client
                            // infos untouched and shows only the flag.
                            if (Properties.Settings.Default.PlantaPress_IgnoreDisturbedCommunication == true)
                            {
                                return;
                            }

                            _ = await this.ConnectionManager.Measure.StopDataReading();

                            // All clients are reset, not just one, because the interruption covers
                            // every sensor.
                            this.ResetClientsConnectionInfos();

                            try
                            {
                                MessageDialog messageDialog = new MessageDialog(
                                    this.GetPageStringResource("UserChoice_AllClientsInvalidReconnectDialogText"),
                                    this.GetPageStringResource("UserChoice_AllClientsInvalidReconnectDialogTitle"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.Yes);

                                this.ReConnectDialogIsOpen = true;

                                MessageBoxResult eMessageDialogResult = await messageDialog.ShowAsync(false, null);

                                if (eMessageDialogResult == MessageBoxResult.Yes)
                                {
                                    this.VisualizationPage_Visibility = Visibility.Collapsed;

                                    this.ConnectionManager.Measure.CancelListeningData();

                                    _ = await this.ConnectionManager.Measure.StopDataReading();

                                    _ = await this.SetCurrentMode(VisualizationMode.None);

                                    _ = await this.InitStartView();
                                }
                                else
                                {
                                    _ = await this.SetCurrentMode(VisualizationMode.None);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        });
                        break;

                    // Treats the interruption as a single sensor loss, identified by
                    // nSensorConnectionIndex.
                    default:

                        await this.Dispatcher.InvokeAsync(async () =>
                        {
                            // This reset runs before the ignore check. With the setting true, the
                            // sensor's info is still cleared and the flag shown, but no dialog
                            // appears.
                            this.ResetClientConnectionInfo(nSensorConnectionIndex);

                            this.ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;

                            if (Properties.Settings.Default.PlantaPress_IgnoreDisturbedCommunication == true)
                            {
                                return;
                            }

                            // Unlike the master branches, reading is not stopped before the
                            // dialog. It continues until the user chooses Yes.
                            try
                            {
                                MessageDialog messageDialog = new MessageDialog(
                                    this.GetPageStringResource("UserChoice_SensorInvalidReconnectDialogText"),
                                    this.GetPageStringResource("UserChoice_SensorInvalidReconnectDialogTitle"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.Yes);

                                this.ReConnectDialogIsOpen = true;

                                MessageBoxResult eMessageDialogResult = await messageDialog.ShowAsync(false, null);

                                if (eMessageDialogResult == MessageBoxResult.Yes)
                                {
                                    // Even a single lost sensor leads to the full restart sequence
                                    // when the user accepts.
                                    this.VisualizationPage_Visibility = Visibility.Collapsed;

                                    this.ConnectionManager.Measure.CancelListeningData();

                                    _ = await this.ConnectionManager.Measure.StopDataReading();

                                    _ = await this.SetCurrentMode(VisualizationMode.None);

                                    _ = await this.InitStartView();
                                }
                                else
                                {
                                    // Declining leaves the other sensors' connection info intact.
                                    // Only the reset sensor and the mode change.
                                    _ = await this.SetCurrentMode(VisualizationMode.None);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        });
                        // Ends the single-sensor case once the dispatched lambda first yields.
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion async void Measurement_OnCommunicationInterrupted(int, CommunicationInterruptionType)

        #endregion private methods(Measurement)
    }
}

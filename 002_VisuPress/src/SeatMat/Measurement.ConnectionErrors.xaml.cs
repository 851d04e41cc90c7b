/*
 * Reacts to four kinds of broken seat-mat communication during a measurement: an invalid master
 * connection, a bad signal, loss of all clients, and a single failed sensor connection. Each
 * handler raises the live-disturbed flag. Unless the SeatMat_IgnoreDisturbedCommunication setting
 * is on, it then asks the user through a Yes/No dialog whether to reconnect. Yes tears the
 * visualization down and returns to the start view, while No only sets the visualization mode to
 * None. The handlers work through ConnectionManager.Measure and the page's client connection
 * infos, and each one swallows any exception raised inside it.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using FtdiCommunication;
using System.Windows.Markup;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase
    {

        /// <summary>
        /// Handles an invalid master connection. Callers cannot await an async void method, and an
        /// exception escaping it would be raised on the caller's synchronization context, so the
        /// outer catch keeps any failure inside the handler.
        /// </summary>
        async void HandleInvalidCommunication()
        {
            try
            {
                // This is set before the settings check, so the disturbed marker appears even when
                // disturbed communication is configured to be ignored.
                ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;
                // Measure beenden
                if (!Properties.Settings.Default.SeatMat_IgnoreDisturbedCommunication)
                {
                    // Reading stops before the dialog opens, so no further data is read while the
                    // user decides.
                    await ConnectionManager.Measure.StopDataReading();

                    // Clears the connection info of every client, because the whole link is
                    // treated as broken.
                    ResetClientsConnectionInfos();
                    try
                    {
                        var dialog = new MessageDialog(GetPageStringResource("UserChoice_MasterInvalidReconnectDialogText"),
                                GetPageStringResource("UserChoice_MasterInvalidReconnectDialogTitle"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        // The flag is set just before the dialog is awaited, and this handler does
                        // not clear it afterwards.
                        ReConnectDialogIsOpen = true;
                        // Yes is both the default button and the answer that starts the full
                        // reset. Any other result takes the else branch, which only sets the mode
                        // to None.
                        if (await dialog.ShowAsync(false) == MessageBoxResult.Yes)
                        {
                            VisualizationPage_Visibility = Visibility.Collapsed;
                            // Listening is cancelled and reading is stopped a second time before
                            // the mode change, so the start view is rebuilt after the data flow
                            // has been shut down.
                            ConnectionManager.Measure.CancelListeningData();
                            await ConnectionManager.Measure.StopDataReading();
                            // The mode is set to None first, and the start view is reloaded
                            // afterwards.
                            await SetCurrentMode(VisualizationMode.None);
                            await InitStartView();
                        }
                        else
                            await SetCurrentMode(VisualizationMode.None);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs the same sequence as the master handler. Only the string resources for the dialog
        /// text and title differ.
        /// </summary>
        async void HandleInvalidSignal()
        {
            try
            {
                ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;
                // Measure beenden
                if (!Properties.Settings.Default.SeatMat_IgnoreDisturbedCommunication)
                {
                    await ConnectionManager.Measure.StopDataReading();

                    ResetClientsConnectionInfos();
                    try
                    {
                        var dialog = new MessageDialog(GetPageStringResource("UserChoice_BadSignalInvalidReconnectDialogText"),
                                GetPageStringResource("UserChoice_BadSignalInvalidReconnectDialogTitle"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        ReConnectDialogIsOpen = true;
                        if (await dialog.ShowAsync(false) == MessageBoxResult.Yes)
                        {
                            VisualizationPage_Visibility = Visibility.Collapsed;
                            ConnectionManager.Measure.CancelListeningData();
                            await ConnectionManager.Measure.StopDataReading();
                            await SetCurrentMode(VisualizationMode.None);
                            await InitStartView();
                        }
                        else
                            await SetCurrentMode(VisualizationMode.None);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs the same sequence again, this time with the all-clients dialog resources.
        /// </summary>
        async void HandleAllClientsDisconnected()
        {
            try
            {
                ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;
                // Measure beenden
                if (!Properties.Settings.Default.SeatMat_IgnoreDisturbedCommunication)
                {
                    await ConnectionManager.Measure.StopDataReading();

                    ResetClientsConnectionInfos();
                    try
                    {
                        var dialog = new MessageDialog(GetPageStringResource("UserChoice_AllClientsInvalidReconnectDialogText"),
                                GetPageStringResource("UserChoice_AllClientsInvalidReconnectDialogTitle"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        ReConnectDialogIsOpen = true;
                        if (await dialog.ShowAsync(false) == MessageBoxResult.Yes)
                        {
                            VisualizationPage_Visibility = Visibility.Collapsed;
                            ConnectionManager.Measure.CancelListeningData();
                            await ConnectionManager.Measure.StopDataReading();
                            await SetCurrentMode(VisualizationMode.None);
                            await InitStartView();
                        }
                        else
                            await SetCurrentMode(VisualizationMode.None);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Handles one failed sensor connection, identified by nSensorConnectionIndex. Unlike the
        /// other three handlers, it does not stop data reading before asking. Reading therefore
        /// goes on while the dialog is open and is only stopped if the user answers Yes.
        /// </summary>
        async void HandleInvalidSensorConnection(int nSensorConnectionIndex, FtdiCommunication.CommunicationInterruptionType eInterruptionType)
        {
            try
            {
                // Only the failing connection's info is reset. This happens before the settings
                // check, so it runs even when disturbed communication is ignored.
                ResetClientConnectionInfo(nSensorConnectionIndex);
                ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;
                // Measure beenden
                if (!Properties.Settings.Default.SeatMat_IgnoreDisturbedCommunication)
                {
                    try
                    {
                        var dialog = new MessageDialog(GetPageStringResource("UserChoice_SensorInvalidReconnectDialogText"),
                                GetPageStringResource("UserChoice_SensorInvalidReconnectDialogTitle"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        ReConnectDialogIsOpen = true;
                        if (await dialog.ShowAsync(false) == MessageBoxResult.Yes)
                        {
                            VisualizationPage_Visibility = Visibility.Collapsed;
                            ConnectionManager.Measure.CancelListeningData();
                            await ConnectionManager.Measure.StopDataReading();
                            await SetCurrentMode(VisualizationMode.None);
                            await InitStartView();
                        }
                        else
                            await SetCurrentMode(VisualizationMode.None);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}

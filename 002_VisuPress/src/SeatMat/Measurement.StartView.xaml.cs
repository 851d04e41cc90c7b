/*
 * Reacts to seat mat connection-stage notifications and runs the start view's remove and download
 * buttons for records held on the device. The stage handler drops repeated or overlapping
 * notifications by comparing them with the stored stage and counts. It then sets the live-view and
 * refresh buttons, reloads or clears the device record list, and can start a full reconnect when
 * the device disappears. Both button handlers share one lock and busy flag, so only one runs at a
 * time. Each shows a wait screen, stops device connection operations and passes the selected
 * records on; exceptions from outside the inner try are held and rethrown only after the busy flag
 * is released.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using MatrixSensor = FtdiCommunication.MatrixSensor;
using Helpers;
using MasterDataComponents;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase,
                                       IVisuPressPage, ILoadFiles, ITranslation,
                                       ISupportPageMenuIntegrationPlugin,
                                       ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin,
                                       ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportRecordDataComparisionPlugin
    {

        #region Connection view

        private async void StartViewConnectionScreen_OnConnectionStageChanged(object sender, MatrixSensor.ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            // Notifications are ignored entirely unless the seat mat connection manager is active,
            // so nothing here touches the stored stage.
            if (VisuPressApp.CurrentConnectionManagerType != ConnectionManagerType.SeatMat)
                return;

            bool isReconnectRequired = false;
            if (eConnectionStage == MatrixSensor.ConnectionStages.NoDevice)
            {
                // A repeated NoDevice notification returns here, so the reconnect below cannot be
                // started twice for one disconnect.
                if (CurrentConnectionStage == MatrixSensor.ConnectionStages.NoDevice)
                    return;

                // The reconnect is only noted here; it runs at the end, after the stored stage has
                // become NoDevice and the busy flag is free.
                if (VisuPressMainWindow.ReconnectWithCachedDevices == true)
                    isReconnectRequired = true;
            }
            else if (MatrixSensor.ConnectionStages.WriteDataComplete == eConnectionStage)
            {
                // These completion stages return before the lock and before the stored stage is
                // updated, so the next comparison still uses the earlier stage.
                StartLiveViewButton.IsEnabled = false;
                LoadDevRecordList();
                RefreshDevRecordListButton.IsEnabled = true;
                return;
            }
            else if (MatrixSensor.ConnectionStages.ReadDataComplete == eConnectionStage)
            {
                StartLiveViewButton.IsEnabled = true;
                LoadDevRecordList();
                RefreshDevRecordListButton.IsEnabled = true;
                return;
            }
            else if (MatrixSensor.ConnectionStages.ConnectingClients == eConnectionStage)
            {
                // Same stage with the same client count means nothing changed; for example, a
                // second ConnectingClients notification with 2 clients while 2 are stored returns
                // here.
                if (CurrentConnectionStage == MatrixSensor.ConnectionStages.ConnectingClients &&
                    nConnectedClients == CurrentConnectedClients)
                {
                    // already reached new state
                    return;
                }
            }
            else if (MatrixSensor.ConnectionStages.ConnectingSensors == eConnectionStage)
            {
                if (CurrentConnectionStage == MatrixSensor.ConnectionStages.ConnectingSensors &&
                    nConnectedClients == CurrentConnectedClients &&
                    nConnectedSensors == CurrentConnectedSensors)
                {
                    // already reached new state
                    return;
                }
            }

            // The lock only covers the check-and-set of the flag, because await is not allowed
            // inside a lock body; the flag itself guards the awaited part.
            lock (AsyncOnConnectionStageChangedLock)
            {
                // An overlapping notification is dropped, not queued, and its stage and counts are
                // never stored.
                if (IsAsyncOnConnectionStageChangedFinished == false)
                {
                    // another callback is already running
                    return;
                }

                IsAsyncOnConnectionStageChangedFinished = false;
            }

            // Holds an exception from the outer try so that the state update and flag release
            // below still happen before it is rethrown.
            Exception asyncException = null;

            // set to new connection stage
            try
            {
                try
                {
                    if (MatrixSensor.ConnectionStages.ConnectingClients == eConnectionStage)
                    {
                        StartLiveViewButton.IsEnabled = false;

                        // The record list reloads only when the client count differs from the
                        // stored one; for example, stored 1 and reported 2 reloads, while 2 and 2
                        // does not.
                        if (CurrentConnectedClients != nConnectedClients)
                        {
                            // load record list after new client successful establishd communication
                            LoadDevRecordList();
                            RefreshDevRecordListButton.IsEnabled = true;
                        }
                    }
                    else if (MatrixSensor.ConnectionStages.ConnectingSensors == eConnectionStage)
                    {
                        StartLiveViewButton.IsEnabled = true;

                        if (CurrentConnectedClients != nConnectedClients)
                        {
                            // load record list after new client successful establishd communication
                            LoadDevRecordList();
                            RefreshDevRecordListButton.IsEnabled = true;
                        }
                    }
                    else // 'NoDevices' or others
                    {
                        // NoDevice, and any other stage not handled above, empties the selection
                        // list and marks device records as not loaded.
                        StartLiveViewButton.IsEnabled = false;
                        DevRecordSelectionList = new List<DeviceFileInfo>();
                        DeviceRecordsLoaded = false;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the UI updates are logged and swallowed here; only a failure
                    // of this logging call itself reaches the outer catch.
                    await Logger.LogExceptionAsync("StartViewConnectionScreen_OnConnectionStageChanged(...) failed! ", ex);
                }
            }
            catch (Exception ex)
            {
                asyncException = ex;
            }


            // The stage and counts are stored even after a failure, so the next notification's
            // duplicate check compares against this one.
            CurrentConnectionStage = eConnectionStage;
            CurrentConnectedClients = nConnectedClients;
            CurrentConnectedSensors = nConnectedSensors;
            IsAsyncOnConnectionStageChangedFinished = true;

            // The reconnect starts only after the flag has been released, so notifications raised
            // during the reconnect are not dropped as overlapping.
            if (isReconnectRequired == true)
            {
                await Logger.LogInfoAsync("USB Device disconnected! Starting complete reconnect...");

                // device disconnected during StartView -> do complete restart of connection
                VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();
                await StartConnectionView(true);
            }

            // ExceptionDispatchInfo rethrows with the original stack trace; in an async void
            // method, the exception goes to the dispatcher's synchronization context.
            if (asyncException != null)
                ExceptionDispatchInfo.Capture(asyncException).Throw();
        }

        #endregion // Connection view

        #region remove temporarily saved live view records

        private async void RemoveRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            // This lock and flag are shared with the download handler, so a remove and a download
            // can never overlap.
            lock (AsyncStartViewBtnLock)
            {
                if (SeatMat_IsAsyncStartViewBtnClickFinished == false)
                {
                    // another asynchronous function is currently running -> skip new button press
                    return;
                }

                SeatMat_IsAsyncStartViewBtnClickFinished = false;
            }

            Exception asyncException = null;

            try
            {
                // The remove message is formatted with 0 as its argument.
                await ShowWaitScreen(string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, 0));

                try
                {
                    // Device connection operations are stopped before the selected records are
                    // handed over for removal.
                    VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();

                    await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.Remove);
                }
                catch (Exception ex)
                {
                    Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
                }
            }
            catch (Exception ex)
            {
                asyncException = ex;
            }

            // always remove wait screen and let async window fade in
            base.HideWaitScreen(false);
            // InvokeAsync with an async lambda yields a dispatcher operation that wraps a task;
            // the first await gets the inner task, and the second waits out the delay.
            await await CurrentAppDispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(500);
                return true;
            });

            // The flag is released only after the delay, so clicks made during the fade are
            // skipped.
            SeatMat_IsAsyncStartViewBtnClickFinished = true;

            if (asyncException != null)
                ExceptionDispatchInfo.Capture(asyncException).Throw();
        }

        #endregion // remove temporarily saved live view records

        #region Download Live View Record

        private async void DownloadRecordButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (SeatMat_IsAsyncStartViewBtnClickFinished == false)
                {
                    // another asynchronous function is currently running -> skip new button press
                    return;
                }

                SeatMat_IsAsyncStartViewBtnClickFinished = false;
            }

            Exception asyncException = null;

            try
            {
                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_HandleDownload);

                try
                {
                    // After connection operations are stopped, the selection is passed on for
                    // loading only when download preparation returns true; otherwise the handler
                    // just cleans up.
                    VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();

                    // prepare download
                    if (await PrepareForRecordDownloadAsync() == true)
                        await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.Load);
                }
                catch (Exception ex)
                {
                    Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
                }
            }
            catch (Exception ex)
            {
                asyncException = ex;
            }

            // always remove wait screen and let async window fade in
            base.HideWaitScreen(false);
            // This uses the same 500 ms fade wait as the remove handler.
            await await CurrentAppDispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(500);
                return true;
            });

            // finished label database reload
            await LoadDBRecordList();

            // The flag is released only after the database record list has been reloaded, so no
            // new click can start during that reload.
            SeatMat_IsAsyncStartViewBtnClickFinished = true;

            if (asyncException != null)
                ExceptionDispatchInfo.Capture(asyncException).Throw();
        }

        #endregion
    }
}

/*
 * Runs a device firmware update from the settings page. The user picks an update file, and its
 * path is handed to ConnectionManager.DeviceSetup.Update.FirmwareUpdate together with two
 * callbacks. Those callbacks turn each reported state and each progress percentage into
 * wait-screen text or dialogs. FirmwareUpdateStateChanged stores the latest state in
 * m_CurrentUpdateState, and FirmwareUpdatePercentProgressCallback reads that field to pick the
 * message a percentage belongs to, so a state report has to come before the progress reports it
 * frames. Whatever the outcome, the wait screen is hidden and device versions are checked again
 * afterwards.
 */
using DotNetProjects.Input.Toolkit;
using FtdiCommunication;
using Helpers;
using Helpers.ErrorMessage;
using Helpers.SingleInstance;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace VisuPress
{
    /// <summary>
    /// Program settings and IO functions
    /// </summary>
    public partial class Settings : VisuPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation
    {
        #region Firmware Update
        /// <summary>
        /// The outcome is left in m_nFailedUpdateOperations: the updater's return value after a
        /// run, -1 when the file dialog is cancelled, and 1 when an exception is caught. The
        /// returned bool is false on every path, so callers must read the field instead.
        /// </summary>
        private async Task<bool> QueryDeviceFirmwareUpdate()
        {
            try
            {
                // Both fields are reset before the dialog opens, so a cancelled or failed run
                // cannot carry the previous file path into the Aborted confirmation text or keep
                // an old failure count.
                m_strUpdateFilepathName = null;
                m_nFailedUpdateOperations = 0;

                Microsoft.Win32.OpenFileDialog dlgOpenFile = new();
                // The dialog starts in the user's Downloads folder, as resolved by the helper.
                string strDownloadFolder = Helpers.FileAndFolderHelper.KnownFolders.GetPath(Helpers.KnownFolder.Downloads);
                dlgOpenFile.InitialDirectory = strDownloadFolder;
                // The title and the extension filter both come from page string resources, so the
                // file types offered are defined there and not in code.
                dlgOpenFile.Title = GetPageStringResource("QueryUpdateFirmwareDialogTitle");
                dlgOpenFile.Filter = GetPageStringResource("UpdateFirmwaretDialogFilter"); // Filter files by extension
                                                                                             // Show open file dialog box
                bool? result = dlgOpenFile.ShowDialog();
                // ShowDialog returns bool?, and comparing with true treats both false and null as
                // a cancel. Only on true is the chosen path stored and the update awaited with the
                // state callback, the progress callback and the resource lookup.
                if (result == true )
                {
                    // Open document
                    m_strUpdateFilepathName = dlgOpenFile.FileName;

                    // execute update steps
                    m_nFailedUpdateOperations = await ConnectionManager.DeviceSetup.Update.FirmwareUpdate(m_strUpdateFilepathName, FirmwareUpdateStateChanged, FirmwareUpdatePercentProgressCallback, GetPageStringResource);
                }
                else 
                {
                    // -1 marks a cancel, kept apart from the updater's own counts and from the 1
                    // used for exceptions.
                    m_nFailedUpdateOperations = -1;
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the dialog or from the update, counts as one failure
                // and is shown with its own message under the read-file-failed title.
                m_nFailedUpdateOperations = 1;
                await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(ex.Message, GetPageStringResource("FirmwareUpdateReadFileFailedDialogTitle")).ShowAsync(false);
            }
            finally
            {
                // The finally block runs on every path, cancel included, so the running flag is
                // cleared and the wait screen is hidden even when no update started.
                m_bUpdateRunning = false;
                HideWaitScreen();

                // Versions are read again after each attempt, so the page reflects whatever
                // firmware the devices report now.
                await CheckDeviceVersions(true);
            }

            return false;
        }

        /// <summary>
        /// Stores the state first, then reacts to it. It returns false after a reported failure or
        /// when the user declines a dialog, and true otherwise, including for states that have no
        /// case here.
        /// </summary>
        protected async Task<bool> FirmwareUpdateStateChanged(UpdateState eUpdateState, bool successState, string result)
        {
            m_CurrentUpdateState = eUpdateState;
            switch (m_CurrentUpdateState)
            {
                case UpdateState.NoActive:
                    {
                        // string.Format puts 0 into the percentage placeholder. Later InitProgress
                        // reports redraw the same message with real percentages through
                        // ChangeWaitScreenMessage.
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageExtractUpdateFile"), 0), 0, null);
                        break;
                    }
                case UpdateState.Finished:
                    {
                        HideWaitScreen();

                        // A failed Finished report shows the read-file-failed error after the wait
                        // screen has already been hidden.
                        if (!successState)
                        {
                            await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(GetPageStringResource("FirmwareUpdateReadFileFailedDialogText"), GetPageStringResource("FirmwareUpdateReadFileFailedDialogTitle")).ShowAsync(false);
                            return false;
                        }
                        break;
                    }
                case UpdateState.Init:
                    {
                        // This message is the one InitClientsProgress later updates with
                        // percentages.
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageReadUpdateFile"), 0), 0, null);
                        break;
                    }
                case UpdateState.Aborted:
                    {
                        HideWaitScreen();
                        // Failure here behaves like a failed Finished. Success is used as a
                        // confirmation point: result carries the version found in the update file,
                        // shown as "???" when it is null, next to the chosen path.
                        if (!successState)
                        {
                            await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(GetPageStringResource("FirmwareUpdateReadFileFailedDialogText"), GetPageStringResource("FirmwareUpdateReadFileFailedDialogTitle")).ShowAsync(false);
                            return false;
                        }
                        else
                        {
                            string strVersionOfUpdateFileContent = "???";

                            if (result != null) strVersionOfUpdateFileContent = result;

                            // QueryContinueUpdate
                            var dlg = new Talmevio.AppConstructionKit.AppControls.MessageDialog(string.Format(GetPageStringResource("QueryFirmwareUpdateStartDialogText"), m_strUpdateFilepathName, strVersionOfUpdateFileContent),
                                                                                              GetPageStringResource("QueryFirmwareUpdateStartDialogTitle"))
                            {
                                // No is the default button, so pressing Enter declines the update.
                                DialogButtons = MessageBoxButton.YesNo,
                                DialogIcon = MessageBoxImage.Question,
                                DefaultButton = MessageBoxResult.No
                            };

                            var queryResult = await dlg.ShowAsync(false);
                            // Any answer other than Yes, including closing the dialog, returns
                            // false. The wait screen was already hidden above.
                            if (queryResult != MessageBoxResult.Yes) return false;
                        }
                        break;
                    }
                case UpdateState.PreInitClients:
                    {
                        // PreInitClients and PreInitExtended show the same search-devices text
                        // with no percentage.
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMessageUpdateSearchDevices_Clients"), 0, null);
                        break;
                    }
                case UpdateState.InitClients:
                    {
                        // A failed client check asks the user to connect only one master. OK lets
                        // the callback return true despite the failure, while Cancel hides the
                        // wait screen and returns false. The wait screen stays up behind this
                        // dialog.
                        if (!successState)
                        {
                            var dlg = new Talmevio.AppConstructionKit.AppControls.MessageDialog(GetPageStringResource("ConnectOnlyOneMasterFirmwareUpdateDialogText"),
                                                                                           GetPageStringResource("ConnectOnlyOneMasterFirmwareUpdateDialogTitle"))
                            {
                                DialogButtons = MessageBoxButton.OKCancel,
                                DialogIcon = MessageBoxImage.Hand,
                                DefaultButton = MessageBoxResult.Cancel
                            };

                            var queryResult = await dlg.ShowAsync(false);
                            if (queryResult != MessageBoxResult.OK)
                            {
                                HideWaitScreen();
                                return false;
                            }
                        }
                        break;
                    }
                case UpdateState.PreInitExtended:
                    {
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMessageUpdateSearchDevices_Clients"), 0, null);
                        break;
                    }
                case UpdateState.InitExtended:
                    {
                        // Failure reasons are recognised by case-sensitive substring matches on
                        // result, tried in this order, so the texts must match the updater's
                        // wording and spelling exactly. The first three reasons offer OK to go on.
                        // Error, low battery and any unrecognised reason always end with false.
                        if (!successState)
                        {
                            string strReason = "???";

                            if (result != null) strReason = result;

                            if (strReason.Contains("Not all needed clients found"))
                            {
                                var dlg = new Talmevio.AppConstructionKit.AppControls.MessageDialog(GetPageStringResource("ConnectMissingClientsFirmwareUpdateDialogText"),
                                                                                               GetPageStringResource("ConnectMissingClientsFirmwareUpdateDialogTitle"))
                                {
                                    DialogButtons = MessageBoxButton.OKCancel,
                                    DialogIcon = MessageBoxImage.Hand,
                                    DefaultButton = MessageBoxResult.Cancel
                                };

                                var queryResult = await dlg.ShowAsync(false);
                                if (queryResult != MessageBoxResult.OK)
                                {
                                    HideWaitScreen();
                                    return false;
                                }
                            }
                            else if (strReason.Contains("To many clients found"))
                            {
                                var dlg = new Talmevio.AppConstructionKit.AppControls.MessageDialog(GetPageStringResource("ConnectToManyClientsFirmwareUpdateDialogText"),
                                                                                               GetPageStringResource("ConnectToManyClientsFirmwareUpdateDialogTitle"))
                                {
                                    DialogButtons = MessageBoxButton.OKCancel,
                                    DialogIcon = MessageBoxImage.Hand,
                                    DefaultButton = MessageBoxResult.Cancel
                                };

                                var queryResult = await dlg.ShowAsync(false);
                                if (queryResult != MessageBoxResult.OK)
                                {
                                    HideWaitScreen();
                                    return false;
                                }
                            }
                            else if (strReason.Contains("No client found with address"))
                            {
                                var dlg = new Talmevio.AppConstructionKit.AppControls.MessageDialog(GetPageStringResource("ConnectMissingClientFirmwareUpdateDialogText"),
                                                                                              GetPageStringResource("ConnectMissingClientFirmwareUpdateDialogTitle"))
                                {
                                    DialogButtons = MessageBoxButton.OKCancel,
                                    DialogIcon = MessageBoxImage.Hand,
                                    DefaultButton = MessageBoxResult.Cancel
                                };

                                var queryResult = await dlg.ShowAsync(false);
                                if (queryResult != MessageBoxResult.OK)
                                {
                                    HideWaitScreen();
                                    return false;
                                }
                            }
                            else if (strReason.Contains("Error on clients with address"))
                            {
                                // The address is the part after the only colon. For example,
                                // "Error on clients with address:3" splits into two parts and
                                // shows "3", while a reason with no colon or with more than one
                                // colon shows "?".
                                string strClientAddress = "?";
                                string[] array = strReason.Split(':');
                                if (array != null && array.Length == 2)
                                {
                                    strClientAddress = array[1];
                                }

                                // The error dialog is awaited before the wait screen is hidden, so
                                // the screen stays up while the message is open.
                                await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(string.Format(GetPageStringResource("ErrorWhileCheckBatteryStateDialogText"), strClientAddress), GetPageStringResource("ErrorWhileCheckBatteryStateDialogTitle")).ShowAsync(false);

                                HideWaitScreen();

                                return false;
                            }
                            else if (strReason.Contains("Battery to low on clients with address"))
                            {
                                // The address is parsed the same way as in the error case above.
                                string strClientAddress = "?";
                                string[] array = strReason.Split(':');
                                if (array != null && array.Length == 2)
                                {
                                    strClientAddress = array[1];
                                }

                                // The second format argument is the minimum battery level from
                                // application settings, so the message can state the required
                                // charge.
                                await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(string.Format(GetPageStringResource("ErrorBatteryStateToLowDialogText"), strClientAddress, Properties.Settings.Default.MinimumBatteryStateForFirmwareUpdate), GetPageStringResource("ErrorBatteryStateToLowDialogTitle")).ShowAsync(false);

                                HideWaitScreen();

                                return false;
                            }
                            else
                            {
                                await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(GetPageStringResource("ErrorWhileClientCheckDialogText"), GetPageStringResource("ErrorWhileClientCheckDialogTitle")).ShowAsync(false);

                                HideWaitScreen();

                                return false;
                            }
                        }
                        break;
                    }
                case UpdateState.Running:
                    {
                        // The operation index comes from result as text. A null or unparsable
                        // value leaves 0, because TryParse sets val to 0 when it fails.
                        int updateIndex = 0;
                        if (result != null)
                        {
                            int val = 0;
                            int.TryParse(result, out val);
                            updateIndex = val;
                        }
                        // The trailing 0 fills the percentage placeholder until RunningProgress
                        // reports real values.
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageUpdateRunning"), ConnectionManager.DeviceSetup.Update.UpdateOperations[updateIndex].GetInfoString(GetPageStringResource), 0), 0, null);
                        break;
                    }
                case UpdateState.JobFinished:
                    {
                        int updateIndex = 0;
                        if (result != null)
                        {
                            int val = 0;
                            int.TryParse(result, out val);
                            updateIndex = val;
                        }
                        // The existing wait screen gets new text, not a new screen, while the
                        // device restarts after this operation.
                        await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageUpdateFinishedWaitForRestart"), ConnectionManager.DeviceSetup.Update.UpdateOperations[updateIndex].GetInfoString(GetPageStringResource)), 0, null);
                        break;
                    }
            }
            // Reached by every state that did not return early, including states with no case in
            // the switch.
            return true;
        }

        /// <summary>
        /// Within this code, m_CurrentUpdateState is assigned only by FirmwareUpdateStateChanged,
        /// so which branch a percentage reaches depends on the last state reported there. Only the
        /// three progress states change the text; all other states ignore the value.
        /// </summary>
        protected async Task FirmwareUpdatePercentProgressCallback(int percentDone)
        {
            switch (m_CurrentUpdateState)
            {
                case UpdateState.NoActive:
                    {
                        break;
                    }
                case UpdateState.Finished:
                    {
                        break;
                    }
                case UpdateState.InitProgress:
                    {
                        // InitProgress reuses the extract-file text that NoActive first showed at
                        // 0%.
                        await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageExtractUpdateFile"), percentDone), 0, null);
                        break;
                    }
                case UpdateState.Aborted:
                    {
                        break;
                    }
                case UpdateState.InitClientsProgress:
                    {
                        // InitClientsProgress reuses the read-file text that Init first showed at
                        // 0%.
                        await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageReadUpdateFile"), percentDone), 0, null);
                        break;
                    }
                case UpdateState.RunningProgress:
                    {
                        // Unlike the Running case, the operation is found through the updater's
                        // CurrentUpdateOperationIndex and not by parsing a string. For example,
                        // percentDone 40 fills the second placeholder of the running message with
                        // 40 beside that operation's info text.
                        string strUpdateText = ConnectionManager.DeviceSetup.Update.UpdateOperations[ConnectionManager.DeviceSetup.Update.CurrentUpdateOperationIndex].GetInfoString(GetPageStringResource);
                        await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageUpdateRunning"), strUpdateText, percentDone), 0, null);
                        break;
                    }
            }
        }
        #endregion

    }
}

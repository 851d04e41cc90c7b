/*
 * Handles function calls pushed to the main window and turns each one into a navigation step.
 * OnReceivedFunctionCall reads the optional string parameters from the call's RequestParameter
 * lookup and logs each one it finds. If any top-most screen is showing, it refuses the call,
 * except for Error calls. Otherwise it switches on the request type. For the Open cases, it looks
 * up the customer's Guid from the CustomerId value and sets it as
 * VisuPressApp.CurrentMasterDataCollection.ActiveDataId. It then puts a marker in the patient's
 * RecordFileToOpen, activates a menu item and navigates the page frame. The seat mat helper sets
 * up the download selection screen and shows it on the window's dispatcher.
 */
using Ctrls = Talmevio.AppConstructionKit.AppControls;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.Navigation;
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.SeatMat;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection
                                              , System.ComponentModel.INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure
                                              , ICSVOptionsSelection
    {
        /// <summary>
        /// Sets up the seat mat download selection screen as a load dialog with the given items. It
        /// stores both callbacks in the SeatMat_CallbackFor fields before the screen is made
        /// visible, so they are already in place when the screen appears. The screen is found by
        /// its element name, SeatMat_FileDownloadSelectionScreenElementName, and its visibility is
        /// switched through TackMainWindow on the window's dispatcher.
        /// </summary>
        private async Task SeatMat_FileDownloadSelectionScreenLoadAsync(List<DeviceFileInfo> selectionListItems, SelectionFinishedExtAsync OnSelectionFinished, InitSelectionAsync OnInitSelection)
        {
            SeatMat_FileDownloadSelectionScreen.DialogType = SelectionScreenType.LoadScreen;
            SeatMat_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
            SeatMat_CallbackForOnSelectionFinished = OnSelectionFinished;
            SeatMat_CallbackForOnInitSelection = OnInitSelection;
            // The visibility change runs through Dispatcher.InvokeAsync, so the top-most screen is
            // switched on the window's dispatcher thread.
            if (SeatMat_FileDownloadSelectionScreen != null)
                await TackMainWindow.Dispatcher.InvokeAsync(async() => { await TackMainWindow.SetTopMostScreenVisibility(SeatMat_FileDownloadSelectionScreenElementName, Visibility.Visible); });
        }

        /// <summary>
        /// Entry point for one incoming function call. A null call is ignored without logging.
        /// Every branch catches and logs its own exceptions, so a failing request does not stop the
        /// caller.
        /// </summary>
        public async Task OnReceivedFunctionCall(FunctionCallInfo functionCall)
        {
            if (functionCall != null)
            {
                // The request type is logged before any parameter is read, so every received call
                // leaves a log line even if it is later rejected.
                Logger.LogInfo("New FunctionCall received: " + functionCall.RequestType.Stringified());

                // Each optional parameter is read with TryGetValue. A missing key leaves the local
                // null, and only the parameters that are present get logged.
                String errorMessage = null;
                if (functionCall.RequestParameter.TryGetValue("ErrorMessage", out errorMessage))
                {
                    Logger.LogInfo("ErrorMessage: " + errorMessage);
                }

                String originalRequestType = null;
                if (functionCall.RequestParameter.TryGetValue("OriginalRequestType", out originalRequestType))
                {
                    Logger.LogInfo("OriginalRequestType: " + originalRequestType);
                }

                bool refreshList = false;
                String refreshListVal = null;
                // RefreshList counts as true only when its lower-cased text equals "true". For
                // example "True" or "TRUE" give true, while "1", "yes", an empty value or a
                // missing key all leave refreshList false.
                if (functionCall.RequestParameter.TryGetValue("RefreshList", out refreshListVal))
                {
                    if (refreshListVal != null && refreshListVal.ToLower() == "true")
                        refreshList = true;
                    Logger.LogInfo("RefreshList: " + refreshListVal);
                }

                // SensorTypeId is only used by the two OpenMasterDataDetailsMeasurement cases,
                // where it chooses which measurement menu item to open.
                String sensorTypeId = null;
                if (functionCall.RequestParameter.TryGetValue("SensorTypeId", out sensorTypeId))
                {
                    Logger.LogInfo("SensorTypeId: " + sensorTypeId);
                }

                // CustomerId is passed to GetCustomerIdByAccountNumber in every Open case except
                // the overview. An empty or missing value leads to the master-data-not-found
                // dialog.
                String customerId = null;
                if (functionCall.RequestParameter.TryGetValue("CustomerId", out customerId))
                {
                    Logger.LogInfo("CustomerId: " + customerId);
                }

                // RecordId and ChildRecordId are only used by OpenRecordDetailsMeasurement, which
                // joins them into one record path.
                String recordId = null;
                if (functionCall.RequestParameter.TryGetValue("RecordId", out recordId))
                {
                    Logger.LogInfo("RecordId: " + recordId);
                }

                String childRecordId = null;
                if (functionCall.RequestParameter.TryGetValue("ChildRecordId", out childRecordId))
                {
                    Logger.LogInfo("ChildRecordId: " + childRecordId);
                }

                // While any top-most screen is visible, every request except Error is turned away
                // with a dialog and not carried out. Error calls still get through, so a failed
                // subscription can be renewed even when a dialog or selection screen is open.
                if (this.TackMainWindow.GetVisibleTopMostScreens().Count > 0 && functionCall.RequestType != VisuPressFunctionType.Error)
                {
                    // The rejected call is not queued. After the dialog closes the method simply
                    // returns, and the request has to be sent again.
                    await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorRejectFunctionCallDialogText, Properties.VisuPressMainWindow.ErrorRejectFunctionCallDialogTitle).ShowAsync();
                }
                else
                {
                    switch (functionCall.RequestType)
                    {
                        case VisuPressFunctionType.Error:
                            // Only errors whose OriginalRequestType is Subscribe trigger a new
                            // subscription. Errors for other request types are only logged by the
                            // parameter reads above.
                            if (functionCall.RequestParameter["OriginalRequestType"] == VisuPressFunctionType.Subscribe.ToString())
                            {
                                Logger.LogInfo(functionCall.RequestParameter["ErrorMessage"]);
                                await Task.Delay(3000); //delay in order to reset subscription by SubscribeFunctionsAPI call
                                // The subscription is renewed with the instance id from the
                                // application settings.
                                await VisuPressApp.FunctionsWebAPIClient.SubscribeFunctionsAPI(Properties.Settings.Default.VisuPressInstanceId);
                            }
                            break;
                        // Opens the master data overview.
                        case VisuPressFunctionType.OpenMasterDataOverview:
                            try
                            {
                                NavigationMenuItem masterDataOverviewMenuItem = NavigationMenu.MainMenu.GetMenuItem("MasterDataOverview_MenuItem");
                                // The overview is opened when a refresh was asked for or when its
                                // menu item is not already active. With RefreshList false and the
                                // overview already active, the call does nothing.
                                if (masterDataOverviewMenuItem != null && (refreshList || (!refreshList && !NavigationMenu.MainMenu.IsActivated(masterDataOverviewMenuItem))))
                                {
                                    if (refreshList)
                                    {
                                        // The wait screen starts at 0 percent.
                                        // ShowLoadedDatabasePercent is passed to
                                        // LoadCollectionAsync as its progress callback while the
                                        // whole collection is reloaded.
                                        TackMainWindow.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0);
                                        await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(ShowLoadedDatabasePercent);
                                    }
                                    // The menu item is activated before the frame navigates to its
                                    // LinkPage. With a refresh, the page content is then refreshed
                                    // so it shows the reloaded collection.
                                    NavigationMenu.MainMenu.Activate(masterDataOverviewMenuItem);
                                    TackMainWindow.PageFrame.Navigate(masterDataOverviewMenuItem.LinkPage);
                                    if (refreshList)
                                        TackMainWindow.PageFrame.RefreshPageContent();
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("OpenMasterDataOverview failed!", ex);
                            }
                            finally
                            {
                                // The wait screen is hidden in finally, so it also goes away when
                                // loading throws. It is also called when no wait screen was shown,
                                // as in the non-refresh path.
                                TackMainWindow.HideWaitScreen();
                            }
                            break;
                        // Opens the details page for one customer. If the details menu item is
                        // already activated, the call does nothing and shows no dialog.
                        case VisuPressFunctionType.OpenMasterDataDetails:
                            try
                            {
                                // An empty or missing CustomerId shows the master-data-not-found
                                // dialog straight away, without a lookup.
                                if (!String.IsNullOrEmpty(customerId) && customerId != "")
                                {
                                    NavigationMenuItem masterDataMenuItem = NavigationMenu.SubMenu.GetMenuItem("MasterDataDetails_MenuItem");
                                    if (masterDataMenuItem != null && !NavigationMenu.MainMenu.IsActivated(masterDataMenuItem))
                                    {
                                        // Guid.Empty from the lookup means no matching customer.
                                        // That case shows the same not-found dialog instead of
                                        // navigating.
                                        Guid id = GetCustomerIdByAccountNumber(customerId);
                                        if (!id.Equals(Guid.Empty))
                                        {
                                            // The active data id is set before the submenu item is
                                            // activated and the page is navigated to.
                                            VisuPressApp.CurrentMasterDataCollection.ActiveDataId = id;
                                            NavigationMenu.SubMenu.Activate(masterDataMenuItem);
                                            TackMainWindow.PageFrame.Navigate(masterDataMenuItem.LinkPage);
                                        }
                                        else
                                            await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                                    }
                                }
                                else
                                    await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("OpenMasterDataDetails failed!", ex);
                            }
                            finally
                            {
                                // Hiding the wait screen in finally matches the other Open cases,
                                // even though this branch never shows one itself.
                                TackMainWindow.HideWaitScreen();
                            }
                            break;
                        // Opens a new measurement for the customer. The patient's RecordFileToOpen
                        // is set to "new" before navigating.
                        case VisuPressFunctionType.OpenMasterDataDetailsMeasurement:
                            try
                            {
                                if (!String.IsNullOrEmpty(customerId) && customerId != "")
                                {
                                    // PlantaPress is the default measurement item. SensorTypeId
                                    // overrides it, compared in lower case: "SeatMat" picks
                                    // SeatMat_Measurement_MenuItem and "BedMat" picks
                                    // bed_Measurement_MenuItem. An unknown or missing value keeps
                                    // the PlantaPress item.
                                    NavigationMenuItem measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
                                    if (sensorTypeId != null)
                                    {
                                        if (sensorTypeId.ToLower() == "plantapress")
                                            measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");

                                        if (sensorTypeId.ToLower() == "seatmat")
                                            measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("SeatMat_Measurement_MenuItem");

                                        if (sensorTypeId.ToLower() == "bedmat")
                                            measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("bed_Measurement_MenuItem");
                                    }

                                    // If the chosen measurement item is null or already activated,
                                    // nothing happens and no dialog is shown.
                                    if (measurementMenuItem != null && !NavigationMenu.MainMenu.IsActivated(measurementMenuItem))
                                    {
                                        Guid id = GetCustomerIdByAccountNumber(customerId);
                                        if (!id.Equals(Guid.Empty))
                                        {
                                            // The record found by id is cast to HumanPatientData,
                                            // so RecordFileToOpen can be set on it before the
                                            // measurement page loads.
                                            HumanPatientData humanPatientData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(id);
                                            VisuPressApp.CurrentMasterDataCollection.ActiveDataId = id;
                                            // Across this method, RecordFileToOpen takes one of
                                            // four values: "new" here, "*" for the records
                                            // overview, a record path for
                                            // OpenRecordDetailsMeasurement, and "download" for the
                                            // device download case.
                                            humanPatientData.RecordFileToOpen = "new";
                                            NavigationMenu.SubMenu.Activate(measurementMenuItem);
                                            TackMainWindow.PageFrame.Navigate(measurementMenuItem.LinkPage);
                                        }
                                        else
                                            await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                                    }
                                }
                                else
                                    await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("OpenMasterDataDetailsMeasurement failed!", ex);
                            }
                            finally
                            {
                                TackMainWindow.HideWaitScreen();
                            }
                            break;
                        // Same flow as the measurement case above, including the sensor-type menu
                        // choice. The only difference is the marker "*" placed in
                        // RecordFileToOpen.
                        case VisuPressFunctionType.OpenMasterDataDetailsMeasurementRecordsOverview:
                            try
                            {
                                if (!String.IsNullOrEmpty(customerId) && customerId != "")
                                {
                                    NavigationMenuItem measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
                                    if (sensorTypeId != null)
                                    {
                                        if (sensorTypeId.ToLower() == "plantapress")
                                            measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");

                                        if (sensorTypeId.ToLower() == "seatmat")
                                            measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("SeatMat_Measurement_MenuItem");

                                        if (sensorTypeId.ToLower() == "bedmat")
                                            measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("bed_Measurement_MenuItem");
                                    }

                                    // As above, an already activated measurement item makes the
                                    // call a no-op.
                                    if (measurementMenuItem != null && !NavigationMenu.MainMenu.IsActivated(measurementMenuItem))
                                    {
                                        Guid id = GetCustomerIdByAccountNumber(customerId);
                                        if (!id.Equals(Guid.Empty))
                                        {
                                            HumanPatientData humanPatientData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(id);
                                            VisuPressApp.CurrentMasterDataCollection.ActiveDataId = id;
                                            // "*" is the marker this case stores, where the
                                            // measurement case above stores "new".
                                            humanPatientData.RecordFileToOpen = "*";
                                            NavigationMenu.SubMenu.Activate(measurementMenuItem);
                                            TackMainWindow.PageFrame.Navigate(measurementMenuItem.LinkPage);
                                        }
                                        else
                                            await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                                    }
                                }
                                else
                                    await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("OpenMasterDataDetailsMeasurementRecordsOverview failed!", ex);
                            }
                            finally
                            {
                                TackMainWindow.HideWaitScreen();
                            }
                            break;
                        // Opens one stored record for the customer. The PlantaPress measurement
                        // item is always used, whatever SensorTypeId says. The item is not checked
                        // for being already activated, so it is activated and navigated to again.
                        case VisuPressFunctionType.OpenRecordDetailsMeasurement:
                            try
                            {
                                // CustomerId is checked first. A missing customer gives the
                                // master-data dialog, even when RecordId is also missing.
                                if (!String.IsNullOrEmpty(customerId))
                                {
                                    // A missing or empty RecordId shows the record-not-found
                                    // dialog instead of the master-data one.
                                    if (!String.IsNullOrEmpty(recordId))
                                    {
                                        NavigationMenuItem measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
                                        if (measurementMenuItem != null)
                                        {
                                            Guid id = GetCustomerIdByAccountNumber(customerId);
                                            if (!id.Equals(Guid.Empty))
                                            {
                                                HumanPatientData humanPatientData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(id);
                                                VisuPressApp.CurrentMasterDataCollection.ActiveDataId = id;
                                                // The record path is RecordId, with "/" and
                                                // ChildRecordId appended when a child id is present.
                                                // For example RecordId "R1" with ChildRecordId "C2"
                                                // gives "R1/C2", and an empty child id leaves "R1".
                                                String temp = recordId;
                                                if (childRecordId != null && childRecordId != "")
                                                {
                                                    temp = temp + "/" + childRecordId;
                                                }
                                                humanPatientData.RecordFileToOpen = temp;
                                                NavigationMenu.SubMenu.Activate(measurementMenuItem);
                                                TackMainWindow.PageFrame.Navigate(measurementMenuItem.LinkPage);
                                            }
                                            else
                                                await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                                        }
                                    }
                                    else
                                        await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorRecordDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorRecordDataNotFoundDialogTitle).ShowAsync();
                                }
                                else
                                    await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("OpenRecordDetailsMeasurement failed!", ex);
                            }
                            finally
                            {
                                TackMainWindow.HideWaitScreen();
                            }
                            break;
                        // Opens the PlantaPress measurement page for the customer with
                        // RecordFileToOpen set to "download". Like the record-details case, it
                        // does not use SensorTypeId or check whether the item is already
                        // activated.
                        case VisuPressFunctionType.OpenMasterDataDetailsMeasurementAtDeviceDownload:
                            try
                            {
                                if (!String.IsNullOrEmpty(customerId))
                                {
                                    NavigationMenuItem measurementMenuItem = NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
                                    if (measurementMenuItem != null)
                                    {
                                        // A customer that cannot be resolved to a Guid shows the
                                        // master-data-not-found dialog instead of navigating.
                                        Guid id = GetCustomerIdByAccountNumber(customerId);
                                        if (!id.Equals(Guid.Empty))
                                        {
                                            HumanPatientData humanPatientData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(id);
                                            VisuPressApp.CurrentMasterDataCollection.ActiveDataId = id;
                                            humanPatientData.RecordFileToOpen = "download";
                                            NavigationMenu.SubMenu.Activate(measurementMenuItem);
                                            TackMainWindow.PageFrame.Navigate(measurementMenuItem.LinkPage);
                                        }
                                        else
                                            await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                                    }
                                }
                                else
                                    await new Ctrls.ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogText, Properties.VisuPressMainWindow.ErrorMasterDataNotFoundDialogTitle).ShowAsync();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException("OpenMasterDataDetailsMeasurementAtDeviceDownload failed!", ex);
                            }
                            finally
                            {
                                TackMainWindow.HideWaitScreen();
                            }
                            break;
                        // Any other request type is accepted without any action or log line beyond
                        // the parameter logging above.
                        default:
                            break;
                    }
                }
            }
        }
    }
}

/*
 * Builds the main window's two-level navigation menu and answers its events, and gives the pages
 * shared helpers for the master data, help documents and sensor devices. At startup the load
 * handler preloads a hidden news page and loads master data behind a wait screen. It then picks a
 * start item (settings when no database server was found), runs the menu and activates the first
 * page. Click and selection events are routed by menu type: a selection decides which sub-menu
 * items are visible, and a second click on the active measurement item closes its live or playback
 * view. Closing the window ends a comparison, unsubscribes from the web API, stops playback and
 * then stops every sensor connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.Navigation;

using MasterDataComponents;
using Helpers;

using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;


using VisuPress.Logging;
using VisuPress.PlantaPress;
using VisuPress.SeatMat;
using VisuPress.CoreTypes;

using Image = System.Windows.Controls.Image;
using System.ServiceModel;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection,
                                                    ISeatMatConnectionSelection, ISeatMatDownloadSelection,
                                                    INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        #region INIT NavigationMenu

        /// <summary>
        /// Adds the sub-menu items in a fixed order: the two master data entries always, then the
        /// PlantaPress and SeatMat measurement entries only when their enabled flags are set. Each
        /// item gets its own page instance here, so that page lives as long as the item. Later code
        /// finds items only by the name strings given here and casts LinkPage according to the
        /// name, so a name or page type changed here must be changed in those places too.
        /// </summary>
        private void InitSubMenu()
        {
            //----- MasterDataOverview-----
            var masterDataDetailsMenuItemImage = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.AddMasterData_MenuItem_Icon);
            var addMasterDataMenuItemImage = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.MasterDataDetails_MenuItem_Icon);

            NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(
                name: @"AddMasterData_MenuItem",
                label: Properties.VisuPressMainWindow.AddMasterDataMenuItemLabel_Text,
                toolTip: Properties.VisuPressMainWindow.AddMasterDataMenuItemToolTip_Content,
                icon: masterDataDetailsMenuItemImage,
                linkPage: new MasterDataDetails()));

            NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(
                name: @"MasterDataDetails_MenuItem",
                label: Properties.VisuPressMainWindow.MasterDataDetailsMenuItemLabel_Text,
                toolTip: Properties.VisuPressMainWindow.MasterDataDetailsMenuItemToolTip_Content,
                icon: addMasterDataMenuItemImage,
                linkPage: new MasterDataDetails()));

            // Subtab: PlantaPress_Measurement
            var plantaPress_MeasurementImage = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.PlantaPress_Measurement_MenuItem_Icon);
            // When this setting is off, the item is never created. GetMenuItem then returns null
            // for it, and the show, hide, activate and closing code skips it.
            if (Properties.Settings.Default.PlantaPressMeasuring_Enabled)
            {
                NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(
                    name: @"PlantaPress_Measurement_MenuItem",
                    label: Properties.VisuPressMainWindow.PlantaPress_MeasurementMenuItemLabel_Text,
                    toolTip: Properties.VisuPressMainWindow.PlantaPress_MeasurementMenuItemToolTip_Content,
                    icon: plantaPress_MeasurementImage,
                    linkPage: new PlantaPress.Measurement()));
            }

            // The SeatMat flag is read from the application object, while the PlantaPress flag
            // above is read from the settings.
            var seatMat_MeasurementImage = ImageUtil.GetImageSourceFromResource(Properties.VisuPressMainWindow.SeatMat_Measurement_MenuItem_Icon);
            // Subtab: SeatMat_Measurement
            if (VisuPressApp.SeatMatMeasuring_Enabled)
            {
                NavigationMenu.SubMenu.AddMenuItem(new NavigationMenuItem(
                    name: @"SeatMat_Measurement_MenuItem",
                    label: Properties.VisuPressMainWindow.SeatMat_MeasurementMenuItemLabel_Text,
                    toolTip: Properties.VisuPressMainWindow.SeatMat_MeasurementMenuItemToolTip_Content,
                    icon: seatMat_MeasurementImage,
                    linkPage: new SeatMat.Measurement()));
            }
        }

        // Centralization point for menu item enabling
        public void EnableSubMenuItem (string menuItemName)
        {
            // A name with no matching item is ignored rather than thrown. Callers may therefore
            // pass names of items that were never added, for example a measurement item whose type
            // is disabled.
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).IsEnabled = true;
            }
        }

        // Centralization point for menu item disabling
        public void DisableSubMenuItem(string menuItemName)
        {
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).IsEnabled = false;
            }
        }

        /// <summary>
        /// Main-menu counterpart of the sub-menu enable and disable helpers, with the same silent
        /// skip for unknown names.
        /// </summary>
        public void EnableMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).IsEnabled = true;
            }
        }

        public void DisableMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).IsEnabled = false;
            }
        }

        // Centralization point for menu item visualization stuff
        public void ShowSubMenuItem(string menuItemName)
        {
            // Show and hide toggle between Visible and Collapsed, so a hidden item also gives up
            // its space in the menu. Unknown names are ignored.
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).Visibility = Visibility.Visible;
            }
        }

        public void HideSubMenuItem(string menuItemName)
        {
            if (NavigationMenu.SubMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.SubMenu.GetMenuItem(menuItemName).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Main-menu counterparts of the sub-menu show and hide helpers.
        /// </summary>
        public void ShowMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).Visibility = Visibility.Visible;
            }
        }

        public void HideMainMenuItem(string menuItemName)
        {
            if (NavigationMenu.MainMenu.GetMenuItem(menuItemName) != null)
            {
                NavigationMenu.MainMenu.GetMenuItem(menuItemName).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Activation goes through the menu's own Activate method rather than any flag on the item.
        /// Names that are not found do nothing.
        /// </summary>
        public void ActivateSubMenuItem(string menuItemName)
        {
            var menuItem = NavigationMenu.SubMenu.GetMenuItem(menuItemName);
            if (menuItem != null)
            {
                NavigationMenu.SubMenu.Activate(menuItem);
            }
        }

        public void ActivateMainMenuItem(string menuItemName)
        {
            var menuItem = NavigationMenu.MainMenu.GetMenuItem(menuItemName);
            if (menuItem != null)
            {
                NavigationMenu.MainMenu.Activate(menuItem);
            }
        }

        #endregion

        #region Menu click functions
        /// <summary>
        /// Sends a click to the main-menu or sub-menu handler; any other menu type is ignored.
        /// </summary>
        private void TackMainWindow_OnMenuItemClicked(NavigationMenuItem selectedMenuItem, MenuType menuType)
        {
            if (menuType == MenuType.MainMenu)
            {
                MainMenuItemClicked(selectedMenuItem);
            }
            else if (menuType == MenuType.SubMenu)
            {
                SubMenuItemClicked(selectedMenuItem);
            }
        }

        public void SubMenuItemClicked(NavigationMenuItem clickedItem)
        {
            if (clickedItem == null)
            {
                return;
            }

            // Acts only when the clicked item is the one already activated in the sub-menu, that
            // is, on a click on the page that is currently in use.
            if (NavigationMenu.SubMenu.IsActivated(clickedItem) == true)
            { // only if granted
                var clickedItemName = clickedItem.Name;

                switch (clickedItemName)
                {
                    case "PlantaPress_Measurement_MenuItem":
                        // The cast relies on InitSubMenu having linked a PlantaPress.Measurement
                        // page under this name; a page of any other type would throw
                        // InvalidCastException here.
                        var page = (PlantaPress.Measurement)clickedItem.LinkPage;
                        // Only pages that use the start view are sent back to it. Live mode closes
                        // the live view, Play mode closes the record, and any other mode leaves
                        // the page as it is. The close handlers are called directly with a null
                        // sender.
                        if (page.UseMeasurementStartView == true)
                        {
                            if (page.CurrentVisualizationMode == VisualizationMode.Live)
                            {
                                page.CloseLiveViewButton_Click(null, new RoutedEventArgs());
                            }
                            else if (page.CurrentVisualizationMode == VisualizationMode.Play)
                            {
                                page.CloseRecordButton_Click(null, new RoutedEventArgs());
                            }
                        }
                        break;
                    // Same handling as the PlantaPress case, applied to the SeatMat measurement
                    // page.
                    case "SeatMat_Measurement_MenuItem":
                        var seatMat_page = (VisuPress.SeatMat.Measurement)clickedItem.LinkPage;
                        if (seatMat_page.UseMeasurementStartView == true)
                        {
                            if (seatMat_page.CurrentVisualizationMode == VisualizationMode.Live)
                            {
                                seatMat_page.CloseLiveViewButton_Click(null, new RoutedEventArgs());
                            }
                            else if (seatMat_page.CurrentVisualizationMode == VisualizationMode.Play)
                            {
                                seatMat_page.CloseRecordButton_Click(null, new RoutedEventArgs());
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public void MainMenuItemClicked(NavigationMenuItem clickedItem)
        {
        }
        #endregion

        #region Menu selection change functions
        /// <summary>
        /// Sends a selection change to the main-menu or sub-menu handler, depending on the menu
        /// type.
        /// </summary>
        private void TackMainWindow_OnMenuItemSelected(NavigationMenuItem selectedMenuItem, MenuType menuType)
        {
            if (menuType == MenuType.MainMenu)
            {
                MainMenuSelectionChanged(selectedMenuItem);
            }
            else if (menuType == MenuType.SubMenu)
            {
                SubMenuSelectionChanged(selectedMenuItem);
            }
        }

        /// <summary>
        /// Sets sub-menu visibility for the selected item. Names that are not listed leave the menu
        /// unchanged.
        /// </summary>
        public void SubMenuSelectionChanged(NavigationMenuItem SelectedItem)
        {
            if (SelectedItem == null)
            {
                return;
            }

            var selectedItemName = SelectedItem.Name;

            switch (selectedItemName)
            {
                case "AddMasterData_MenuItem":
                    // Resets the active id to Guid.Empty, and only then fixes the visibility for
                    // the add page.
                    CurrentMasterDataCollection.ActiveDataId = System.Guid.Empty;
                    // The add item stays visible only while a database server is known; every
                    // other sub item is hidden on the add page.
                    if (VisuPressApp.IsDataBaseServerFound)
                    {
                        ShowSubMenuItem("AddMasterData_MenuItem");
                    }
                    else
                    {
                        HideSubMenuItem("AddMasterData_MenuItem");
                    }
                    HideSubMenuItem("MasterDataDetails_MenuItem");
                    HideSubMenuItem("PlantaPress_Measurement_MenuItem");
                    HideSubMenuItem("SeatMat_Measurement_MenuItem");
                    HideSubMenuItem("BedMat_Measurement_MenuItem");
                    break;
                case "MasterDataDetails_MenuItem":
                    // Details and the three measurement items share one visibility set: the add
                    // item is hidden, while details and all measurement items are shown.
                    HideSubMenuItem("AddMasterData_MenuItem");
                    ShowSubMenuItem("MasterDataDetails_MenuItem");
                    ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
                    ShowSubMenuItem("SeatMat_Measurement_MenuItem");
                    ShowSubMenuItem("BedMat_Measurement_MenuItem");
                    break;
                case "PlantaPress_Measurement_MenuItem":
                    HideSubMenuItem("AddMasterData_MenuItem");
                    ShowSubMenuItem("MasterDataDetails_MenuItem");
                    ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
                    ShowSubMenuItem("SeatMat_Measurement_MenuItem");
                    ShowSubMenuItem("BedMat_Measurement_MenuItem");
                    break;
                case "SeatMat_Measurement_MenuItem":
                    HideSubMenuItem("AddMasterData_MenuItem");
                    ShowSubMenuItem("MasterDataDetails_MenuItem");
                    ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
                    ShowSubMenuItem("SeatMat_Measurement_MenuItem");
                    ShowSubMenuItem("BedMat_Measurement_MenuItem");
                    break;
                case "BedMat_Measurement_MenuItem":
                    HideSubMenuItem("AddMasterData_MenuItem");
                    ShowSubMenuItem("MasterDataDetails_MenuItem");
                    ShowSubMenuItem("PlantaPress_Measurement_MenuItem");
                    ShowSubMenuItem("SeatMat_Measurement_MenuItem");
                    ShowSubMenuItem("BedMat_Measurement_MenuItem");
                    break;
            }
        }

        /// <summary>
        /// On the overview, only the add item can be shown, and only when a server was found.
        /// Settings hides every sub item. Help and Quickstart open a PDF instead of changing
        /// visibility. Other main items leave the sub-menu as it is.
        /// </summary>
        private void MainMenuSelectionChanged(NavigationMenuItem SelectedItem)
        {
            if (SelectedItem == null)
            {
                return;
            }

            var selectedItemName = SelectedItem.Name;

            switch (selectedItemName)
            {
                case "MasterDataOverview_MenuItem":
                    if (VisuPressApp.IsDataBaseServerFound)
                    {
                        ShowSubMenuItem("AddMasterData_MenuItem");
                    }
                    else
                    {
                        HideSubMenuItem("AddMasterData_MenuItem");
                    }
                    HideSubMenuItem("MasterDataDetails_MenuItem");
                    HideSubMenuItem("PlantaPress_Measurement_MenuItem");
                    HideSubMenuItem("SeatMat_Measurement_MenuItem");
                    HideSubMenuItem("BedMat_Measurement_MenuItem");
                    break;
                case "Settings_MenuItem":
                    HideSubMenuItem("AddMasterData_MenuItem");
                    HideSubMenuItem("MasterDataDetails_MenuItem");
                    HideSubMenuItem("PlantaPress_Measurement_MenuItem");
                    HideSubMenuItem("SeatMat_Measurement_MenuItem");
                    HideSubMenuItem("BedMat_Measurement_MenuItem");
                    break;
                case "Help_MenuItem":
                    // ShowHelpView also triggers the window's back button after opening the
                    // document.
                    ShowHelpView();
                    break;
                case "Quickstart_MenuItem":
                    ShowHelpView(true);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Casts Application.Current on every access, so it throws InvalidCastException if the
        /// running application is not a VisuPressApp.
        /// </summary>
        public VisuPressApp VisuPressApp => (VisuPressApp) Application.Current;
                
        /// <summary>
        /// A null current page gives null; a page that is not a VisuPressPageBase throws
        /// InvalidCastException.
        /// </summary>
        public VisuPressPageBase CurrentVisuPressPage => (VisuPressPageBase) TackMainWindow.CurrentPage;

        /// <summary>
        /// Passes through to the collection held by the application object, so every reader sees
        /// the same collection. Unlike CurrentMasterData, setting it raises no change notification
        /// here.
        /// </summary>
        public MasterDataCollectionBase CurrentMasterDataCollection
        {
            get => VisuPressApp.CurrentMasterDataCollection;
            set => VisuPressApp.CurrentMasterDataCollection = value;
        }

        /// <summary>
        /// The setter stores the value on the application object and then raises PropertyChanged,
        /// so bindings to this class refresh.
        /// </summary>
        public MasterDataBase CurrentMasterData
        {
            get => VisuPressApp.CurrentMasterData;
            set
            {
                VisuPressApp.CurrentMasterData = value;
                NotifyPropertyChanged("CurrentMasterData");
            }
        }

        /// <summary>
        /// Passed as the progress callback to InitMasterDataCollection; each call formats the
        /// percent into the wait-screen text.
        /// </summary>
        public async System.Threading.Tasks.Task ShowLoadedDatabasePercent(int percentLoaded)
        {
            await TackMainWindow.ChangeWaitScreenMessage(
                    string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_LoadedDatabasePercent, percentLoaded));
            await Task.Delay(1); //give the dispatcher the change to update the wait screen message
        }

        /// <summary>
        /// Same pattern as the load progress, using the import message.
        /// </summary>
        private async System.Threading.Tasks.Task ShowImportDatabasePercent(int percentLoaded)
        {
            await TackMainWindow.ChangeWaitScreenMessage(
                string.Format(Properties.VisuPressMainWindow.WaitScreenMessageImportDatabase, percentLoaded));
            await Task.Delay(1); //give the dispatcher the change to update the wait screen message
        }

        #region TackMainWindow event functions

        /// <summary>
        /// Runs the startup sequence in order. The steps are: culture, wait screen, hidden news
        /// preload, database load, optional error dialog, custom items, menu run, start item,
        /// comparison layout, then the first page to activate.
        /// </summary>
        private async System.Threading.Tasks.Task TackMainWindow_OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A reference-recording instance in comparison mode hides the navigation menu
                // before anything else is built.
                if (VisuPressApp.IsComparisionModeRunning && VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                { // only if in Comparision mode
                    VisuPressApp.HideNavigationMenu();
                }

                // Apply current language
                ResetCurrentUICulture();

                // Set wait screen in front
                TackMainWindow.WaitScreenGrid.Visibility = Visibility.Visible;

                // Avoid empty page visualization during database synchronization wait time
                await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
                {
                    // The preload flag is set before the hidden news page is navigated to. It
                    // stays set until the page's first Unloaded or the branch further below clears
                    // it. The dispatcher runs this at Render priority, so the frame has content
                    // while the database loads.
                    IsNewsPagePreloading = true;
                    this.m_NewsPagePreloaded = new News();
                    this.m_NewsPagePreloaded.Visibility = Visibility.Hidden;
                    TackMainWindow.PageFrame.Navigate(this.m_NewsPagePreloaded);
                }, System.Windows.Threading.DispatcherPriority.Render).ConfigureAwait(true);

                // Get the start page menu item and make it available in any possible scenario
                var startItemName = "MasterDataOverview_MenuItem";

                // display waiting screen and show message
                TackMainWindow.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase);

                // Load master data
                var bDataBaseServerFound = await InitializeMasterDataCollectionWithWaitScreen().ConfigureAwait(true);
                // Without a database server, an exclamation dialog is shown without waiting for
                // the user, and Settings becomes the start item instead of the overview.
                if (bDataBaseServerFound == false)
                {
                    //display error that couldn't find database server
                    var db_notFoundMessageDlg = new MessageDialogEx(
                        Properties.SettingsPage.DataBaseServerNotFoundDialogText,
                        Properties.SettingsPage.DataBaseServerNotFoundDialogTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation,
                        MessageBoxResult.None);

                    // Do not wait an return result for display
                    await db_notFoundMessageDlg.ShowAsync(false).ConfigureAwait(true);

                    startItemName = "Settings_MenuItem";
                }

                // Init VisuPress custom navigation menu items
                InitVisuPressNavigationMenu();

                // Run TACK navigation menu
                TackMainWindow.RunNavigationMenu();

                // Assign start item
                NavigationMenu.MainMenu.DefineAsStartItem(startItemName);

                // For the reference-recording comparison instance, the window moves to the
                // reference screen, and the measurement page's command bar and start menu are
                // hidden.
                if (VisuPressApp.IsComparisionModeRunning == true &&
                    VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                { // only if in Comparision mode
                    VisuPressApp.MoveToReferenceScreen();
                    VisuPressApp.HideReferenceMeasurementPageCmdBar();
                    VisuPressApp.HideReferenceMeasurementStartMenu();
                }

                // Only one startup branch runs. A file argument wins, but only when a database
                // server is known, and the stored argument is then cleared. Otherwise the restart
                // indication decides whether the stored page is activated. If neither applies, the
                // start item is used, or the news page when it was updated.
                if (Properties.Settings.Default.OpenedWithFileArgument is string fileToOpen && string.IsNullOrEmpty(fileToOpen) == false && VisuPressApp.IsDataBaseServerFound == true)
                {
                    await this.TackMainWindow_OnTryOpenWithFile(fileToOpen);

                    Properties.Settings.Default.OpenedWithFileArgument = "";
                }
                else if (Properties.Settings.Default.AppRestartIndication == 2)
                {
                    NavigationMenu.MainMenu.Activate(Properties.Settings.Default.OpenPageAfterRestartApplication);
                }
                else
                {
                    if (IsNewsPageUpdated == true)
                    {
                        // An updated news page replaces the start item, so it is shown first.
                        // The frame shows the preloaded page already, so activating it raises
                        // none of the page's events and no first Unloaded ends its preload: the
                        // preload ends here, as that Unloaded would end it.
                        IsNewsPagePreloading = false;
                        m_NewsPagePreloaded.Visibility = Visibility.Visible;
                        NavigationMenu.MainMenu.DefineAsStartItem("NewsPage_MenuItem");
                        NavigationMenu.MainMenu.Activate(NavigationMenu.MenuStartItem);
                    }
                    else
                    {
                        NavigationMenu.MainMenu.Activate(NavigationMenu.MenuStartItem);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception in the sequence is logged and not rethrown, so the window stays
                // open in whatever menu state was reached.
                await VisuPress.Logging.Logger.LogExceptionAsync("TackMainWindow_OnMainWindowLoaded(...) failed!", exc);
            }
            finally
            {
                // Runs on both success and failure. InitializeMasterDataCollectionWithWaitScreen
                // also calls HideWaitScreen in its own finally.
                TackMainWindow.HideWaitScreen();
            }
        }

        /// <summary>
        /// On close, a running comparison ends first, then the instance unsubscribes from the
        /// functions web API. Playback on both measurement pages is stopped next, then all sensor
        /// connections.
        /// </summary>
        private async System.Threading.Tasks.Task TackMainWindow_OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Ends it as leaving the page does: once the application shuts down, the page gets no
            // Unloaded that would send the finish to the other instance
            if (VisuPressApp.IsComparisionModeRunning)
            {
                // Awaited before the unsubscribe call, so the finish notice goes out while the
                // instance is still subscribed.
                await VisuPressApp.ProxySend_NotifyFinishComparision();
            }

            // -> send app instance unsubscribe info
            if (VisuPressApp.UseDataBaseServer == true && VisuPressApp.FunctionsWebAPIClient != null)
            {
                // Sent only when the database server is in use and a web API client exists.
                await VisuPressApp.FunctionsWebAPIClient.UnsubscribeFunctionsAPI(Properties.Settings.Default.VisuPressInstanceId).ConfigureAwait(true);
            }

            // Shutdown process only needed in case tab contains cyclic data requests
            var currentMenuItem = this.NavigationMenu.SubMenu.GetMenuItem("PlantaPress_Measurement_MenuItem");
            // The null checks cover a measurement item that was never added because its type is
            // disabled. The cast assumes the page type that InitSubMenu linked under this name.
            if (currentMenuItem != null && currentMenuItem.LinkPage != null)
            {
                if ((((PlantaPress.Measurement)currentMenuItem.LinkPage).SignalEvent_ShallPlayingData != null))
                {
                    // in case measure was started once
                    // when leaving tab
                    await ((PlantaPress.Measurement)currentMenuItem.LinkPage).StopDataPlaying();
                }
            }

            // Shutdown process only needed in case tab contains cyclic data requests
            var currentMenuItem_SeatMat = this.NavigationMenu.SubMenu.GetMenuItem("SeatMat_Measurement_MenuItem");
            // Same check as for PlantaPress. The playback signal event being set is taken as the
            // sign that playback was started once.
            if (currentMenuItem_SeatMat != null && currentMenuItem_SeatMat.LinkPage != null)
            {
                if (((VisuPress.SeatMat.Measurement)currentMenuItem_SeatMat.LinkPage).SignalEvent_ShallPlayingData != null)
                { // in case measure was started once
                    // when leaving tab
                    await ((VisuPress.SeatMat.Measurement)currentMenuItem_SeatMat.LinkPage).StopDataPlaying();
                }
            }

            // For each non-null manager, reading is awaited until it stops, and only then are its
            // pending connection operations cancelled. Null entries in the array are skipped.
            if (ArrayConnectionManager != null)
            {
                foreach (IMatrixConnectionManager connManager in ArrayConnectionManager)
                {
                    if (connManager != null)
                    {
                        await connManager.Measure.StopDataReading();
                        connManager.Connection.CancelConnectionOperations();
                    }
                }
            }
        }

        private async System.Threading.Tasks.Task TackMainWindow_OnTopMostScreenVisibilityChanged(Grid topMostScreenGrid,
            Visibility newVisibilityState)
        {
            try
            {
            }
            catch (Exception exc)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("TackMainWindow_OnTopMostScreenVisibilityChanged(...) failed!", exc);
            }
        }

        /// <summary>
        /// Delegates to ShowHelpView2 with the same flag.
        /// </summary>
        public void ShowHelpView(bool showQuickstart = false)
        {
            ShowHelpView2(showQuickstart);
        }

        /// <summary>
        /// Resolves the help PDF from the application directory. For a language name such as de-DE,
        /// the quickstart path is Resources\Quickstart\Quickstart_de-DE.pdf, and the manual path is
        /// Resources\Manual\Manual_de-DE.pdf. When the language file does not exist, the file
        /// without a suffix is used. The whole directory is lowercased before the paths are
        /// combined.
        /// </summary>
        public void ShowHelpView2(bool showQuickstart = false)
        {
            // get application directory
            string appDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).ToLower();
            // CodeBase is a file URI, and Path.GetDirectoryName turns it into a string starting
            // with file:\. Removing that prefix leaves a plain local directory path.
            appDir = appDir.Replace(@"file:\", "");

            string pdfHelpDocumentPath = "";

            if (showQuickstart == true)
            {
                string selectedLanguage = VisuPressApp.CurrentSelectedLanguage.Name;
                string pdfHelpDocumentRelativePath = $"Resources\\Quickstart\\Quickstart_{selectedLanguage}.pdf";
                pdfHelpDocumentPath = Path.Combine(appDir, pdfHelpDocumentRelativePath);
                if (!File.Exists(pdfHelpDocumentPath))
                {
                    // take standard
                    pdfHelpDocumentRelativePath = "Resources\\Quickstart\\Quickstart.pdf";
                    pdfHelpDocumentPath = Path.Combine(appDir, pdfHelpDocumentRelativePath);
                }
            }
            else
            {
                string selectedLanguage = VisuPressApp.CurrentSelectedLanguage.Name;
                string pdfHelpDocumentRelativePath = $"Resources\\Manual\\Manual_{selectedLanguage}.pdf";
                pdfHelpDocumentPath = Path.Combine(appDir, pdfHelpDocumentRelativePath);
                if (!File.Exists(pdfHelpDocumentPath))
                {
                    // take standard
                    pdfHelpDocumentRelativePath = "Resources\\Manual\\Manual.pdf";
                    pdfHelpDocumentPath = Path.Combine(appDir, pdfHelpDocumentRelativePath);
                }
            }

            // contains full path and filename
            // generic try to open pdf document
            OpenPDFHelpDocument(pdfHelpDocumentPath);
            // The back button is triggered whatever the open attempt returned, and the result of
            // OpenPDFHelpDocument is not used here.
            TackMainWindow.BackButtonClick(null, new RoutedEventArgs());
        }

        /// <summary>
        /// Process.Start on a file path opens it with the program registered for its type. A
        /// missing file logs an error, shows a dialog and still returns true. False is returned
        /// only when an exception is caught.
        /// </summary>
        private bool OpenPDFHelpDocument(string reportFilenameToOpen)
        {
            // generic "try to open pdf" function
            bool bRes = false;
            try
            {
                if (File.Exists(reportFilenameToOpen))
                { // try to open file
                    Process.Start(reportFilenameToOpen);
                    bRes = true;
                }
                else
                {
                    Logger.LogError("OpenPDFHelpDocument() failed! Could not open file!");
                    var pdfOpenErrorDialog = new ErrorMessageDialog(
                        Properties.VisuPressMainWindow.PDFOpenFailedDialogText,
                        Properties.VisuPressMainWindow.PDFOpenFailedDialogTitle);
                    pdfOpenErrorDialog.Show();

                    bRes = true; //because the important help functionality is given by the download-page just dispay message box. Otherwise the user could never download online manual and open it although app itself provides prepared download site
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("OpenPdfReport() failed! Could not open pdf file!", exc);
                return false;
            }
            return bRes;
        }

        #endregion

        #region VisuPress business logic management common functions

        /// <summary>
        /// Looks the account number up in the current master data collection. Null or empty input
        /// returns Guid.Empty, and so does a number that is not found. The match is an exact,
        /// case-sensitive string comparison. With duplicate account numbers, the first customer in
        /// collection order wins. If the collection is not a HumanPatientDataCollection, the cast
        /// throws inside the try, the exception is logged and Guid.Empty is returned.
        /// </summary>
        public Guid GetCustomerIdByAccountNumber(string accountNumber)
        {
            // Customer account number invalid given -> NULL
            if (accountNumber is null)
            { // invalid input
                return Guid.Empty;
            }

            Guid retValue = Guid.Empty;
            try
            {
                if (accountNumber != null && accountNumber != "")
                {
                    // The Where query is not materialized, so Count and First each enumerate the
                    // collection again.
                    var customers = ((HumanPatientDataCollection)VisuPressApp.CurrentMasterDataCollection).Collection
                                    .Where(customer => customer.AccountNumber == accountNumber);
                    if ((customers != null) && customers.Count() >=1)
                    { 
                        retValue = customers.First().Id;
                        if (!retValue.Equals(Guid.Empty))
                        {
                            return retValue;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException($"GetCustomerIdByAccountNumber({accountNumber}) failed!", exc);
            }

            return retValue;
        }

        /// <summary>
        /// Loads the master data behind the wait screen, reporting progress through
        /// ShowLoadedDatabasePercent. After a successful load with no server flagged as found, the
        /// server is checked. The return value is the load result, not the check result, and the
        /// load handler treats false as no server found. An exception is logged and returns false.
        /// The wait screen is hidden in every case.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InitializeMasterDataCollectionWithWaitScreen()
        {
            bool bRes = false;

            try
            {
                //show wait screen
                TackMainWindow.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase);
                bRes = await VisuPressApp.InitMasterDataCollection(this.ShowLoadedDatabasePercent).ConfigureAwait(true);
                // Check the DatabaseService in case there is no Service found or any error occured and no mentioned result
                if ((bRes == true) && (VisuPressApp.IsDataBaseServerFound == false))
                { // Check service in advance
                    await VisuPressApp.CheckDataBaseServer().ConfigureAwait(true);
                }
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("InitializeMasterDataCollectionWithWaitScreen() failed!", exc);
                return false;
            }
            finally
            {
                TackMainWindow.HideWaitScreen();
            }

            return bRes;
        }
        #endregion

        #region Plugin Management
        /// <summary>
        /// Both plugin dictionaries are owned by the application object; these properties only
        /// expose them.
        /// </summary>
        public Dictionary<string, App_VisuPressPlugins> VisuPressPlugins
        {
            get { return ((VisuPressApp)Application.Current).VisuPressPlugins; }
        }

        public Dictionary<string, VisuPressScreenPlugin> ScreenPlugins
        {
            get { return ((VisuPressApp)Application.Current).ScreenPlugins; }
        }
        #endregion

        #region Automation functions

        /// <summary>
        /// Blocks the caller until eventHandle or SignalEvent_Terminate is signalled, or until the
        /// timeout passes. The UI keeps running meanwhile, because the wait happens on a separate
        /// thread while this thread pumps a nested dispatcher frame.
        /// </summary>
        public bool WaitForEvent(EventWaitHandle eventHandle, TimeSpan timeout)
        {
            //https://blog.jetbrains.com/dotnet/2012/12/28/switching-from-async-to-sync-the-right-way/
            //This approach uses a nested dispatcher loop.
            //https://stackoverflow.com/questions/28841148/is-it-a-good-idea-to-wrap-an-async-call-to-make-it-synchronous-if-you-dont-need

            int didWait = -1;

            //this method is called by main thread - but as it would block any new updates when waiting is blocking ->
            //create new thread that will only wait till timeout has been reached or signal has been set!
            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
            var thread = new System.Threading.Thread(() =>
            {
                // Index order matters: WaitAny reports the lowest signalled index. If both events
                // are set, the result is 0, which counts as success.
                EventWaitHandle[] eventWaitHandles = new EventWaitHandle[2] { eventHandle, SignalEvent_Terminate };
                WaitHandle[] waitHandles = eventWaitHandles;
                // The result is 0 for eventHandle, 1 for the terminate event, or
                // WaitHandle.WaitTimeout (258) on timeout. Clearing frame.Continue afterwards ends
                // PushFrame on the calling thread.
                didWait = WaitHandle.WaitAny(waitHandles, timeout);
                frame.Continue = false;
            });

            thread.Start();

            // Returns only after the worker thread has cleared frame.Continue, so didWait is final
            // by the time it is read below.
            System.Windows.Threading.Dispatcher.PushFrame(frame); // do actual wait for new measurement is finished or terminated

            // Only the caller's own event counts as success; terminate and timeout both return
            // false.
            return didWait == 0;
        }

        /// <returns>True if the two lists are not equal, otherwise false.</returns>
        private bool IsUSBDeviceListChanged(
                List <FTDI_USBDeviceInfo> deviceListToCompare,
                List <FTDI_USBDeviceInfo> deviceListToCompareWith)
        {
            // Has device count been changed?
            if (deviceListToCompare.Count != deviceListToCompareWith.Count)
            {
                // With equal counts, each device in the first list must have a serial number match
                // somewhere in the second. For example, [A, B] against [A, C] returns true because
                // B is not found. [A, A] against [A, B] returns false, because the check runs one
                // way only and both A entries match.
                return true;
            }

            // Has any device been removed or added?
            foreach (var deviceToCompareItem in deviceListToCompare)
            {
                bool bCurrentItemExist = false;
                foreach (var deviceToCompareWithItem in deviceListToCompareWith)
                { // Use serial number of that device as unique id -> Deep comparer not available on FTDI_USBDeviceInfo
                    if (deviceToCompareItem.SerialNumber == deviceToCompareWithItem.SerialNumber)
                    {
                        bCurrentItemExist = true;
                        break;
                    }
                }
                if (bCurrentItemExist == false)
                {
                    return true;
                }
            }

            // Counts are equal and every serial number was found, so the lists count as unchanged.
            return false;
        }

        /// <summary>
        /// Sets the IMU data request for the specified device in the current connection corresponding to the PlantaPress connection.
        /// </summary>
        /// <param name="imuDataRequest">The IMU data request.</param>
        /// <returns>True if the operation was succesfull, otherwise false.</returns>
        public async Task<bool> SetIMUDataRequest(IMUDataRequest imuDataRequest)
        {
            // Without a current connection manager, nothing is sent and the result is false.
            if (CurrentConnectionManager is null)
            {
                return false;
            }

            // Starts with one false per connected client; on success the measure call's array
            // replaces it. An exception is logged and returns false. Otherwise the result is true
            // only when every client reported true.
            var arrResults = ArrayHelper.CreateAndInitArray((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, false);

            try
            {
                arrResults = await CurrentConnectionManager.Measure.SetIMUDataRequest(Properties.Settings.Default.UsedSupportedIMUVersion,
                                                                                imuDataRequest);
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync($"SetIMUDataRequestForDeviceSet() failed!", exc);
                return false;
            }

            return ArrayHelper.IfAll(arrResults, true);
        }

        /// <summary>
        /// Sets the sampling rate for the matrix device set according to the global sampling rate of this application.
        /// </summary>
        /// <returns>True if the opteration was successful, otherwise false.</returns>
        public async Task<bool> SetScanRate()
        {
            // Same pattern as SetIMUDataRequest, using the configured scan frequency. Without a
            // connection manager the result is false without sending anything.
            if (CurrentConnectionManager is null)
            {
                return false;
            }

            var arrResults = ArrayHelper.CreateAndInitArray<bool>((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, false);
            try
            {
                arrResults = await CurrentConnectionManager.Measure.SetScanRate(Properties.Settings.Default.DefinedScanFrequencyInHz);

                // Each failed client gets its own dialog, numbered from 1. The dialogs are awaited
                // one after another. For example, results [true, false, false] show dialogs for
                // clients 2 and 3, and the method returns false.
                if (ArrayHelper.IfAny(arrResults, false))
                {
                    for (int clientIdx = 0; clientIdx < arrResults.Length; clientIdx++)
                    {
                        if (arrResults[clientIdx] == true)
                        {
                            continue;
                        }

                        var setScanCycleFailedDialog = new MessageDialog(
                        string.Format(Properties.VisuPressMainWindow.SetScanCycleFailedDialogText, $"{clientIdx + 1}"),
                        Properties.VisuPressMainWindow.SetScanCycleFailedDialogTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation,
                        MessageBoxResult.None);

                        await setScanCycleFailedDialog.ShowAsync();
                    }
                }
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync($"SetScanRateForDeviceSet() failed!", exc);
                return false;
            }

            return ArrayHelper.IfAll(arrResults, true);
        }


        /// <summary>
        /// Reads the flag from the PlantaPress connection screen first, and from the SeatMat screen
        /// only when no PlantaPress screen is set. With neither screen set, it returns Visible.
        /// </summary>
        public Visibility DisturbedFlag_Visibility
        {
            get
            {
                if (this.UsedPlantaPress_ConnectionScreen is not null &&
                    this.UsedPlantaPress_ConnectionScreen != null)
                {
                    return this.UsedPlantaPress_ConnectionScreen.DisturbedFlag_Visibility;
                }
                else if (this.UsedSeatMat_ConnectionScreen is not null &&
                    this.UsedSeatMat_ConnectionScreen != null)
                {
                    return this.UsedSeatMat_ConnectionScreen.DisturbedFlag_Visibility;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set
            {
                if (this.UsedPlantaPress_ConnectionScreen is not null &&
                    this.UsedPlantaPress_ConnectionScreen != null)
                {
                    // A new value is written only while the screen's connection state flag is
                    // visible and the value actually differs. PropertyChanged is raised only in
                    // that case; with neither screen set, the setter does nothing.
                    if (this.UsedPlantaPress_ConnectionScreen.ConnectionScreenHeader_ConnectionStateFlag.Visibility == Visibility.Visible &&
                        this.UsedPlantaPress_ConnectionScreen.DisturbedFlag_Visibility != value)
                    {
                        this.UsedPlantaPress_ConnectionScreen.DisturbedFlag_Visibility = value;
                        NotifyPropertyChanged("DisturbedFlag_Visibility");
                    }
                }
                else if (this.UsedSeatMat_ConnectionScreen is not null &&
                    this.UsedSeatMat_ConnectionScreen != null)
                {
                    if (this.UsedSeatMat_ConnectionScreen.ConnectionScreenHeader_ConnectionStateFlag.Visibility == Visibility.Visible &&
                        this.UsedSeatMat_ConnectionScreen.DisturbedFlag_Visibility != value)
                    {
                        this.UsedSeatMat_ConnectionScreen.DisturbedFlag_Visibility = value;
                        NotifyPropertyChanged("DisturbedFlag_Visibility");
                    }
                }
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.MasterDataComponents;
using VisuPress.Communication;
using VisuPress.MeasuringComponents;
using System.Windows.Shapes;

namespace VisuPress
{
    /// <summary>
    /// Interaktionslogik for Settings.xaml
    /// </summary>
    public partial class Settings : VisuPressPageBase
    {
        /// <summary>
        /// Visible string, when the Version information could not be read
        /// </summary>
        private static string m_strInfoDefault = "?";

        #region Page Events
        /// <summary>
        /// Overriden Method will be called, when the Page will be left by <see cref="IVisuPressPage.LeavePage(bool)"/> with <see cref="CheckSaveStatus"/> <c>TRUE</c>
        /// </summary>
        protected override void LeavePageCheckSaveMethod()
        {
            // CheckEntrys returns TRUE when an entry is invalid, so the warning sound plays and
            // SaveSetup is not reached; SaveSetup only runs once all checked entries are valid.
            if (SettingsPage.CheckEntrys() == true)
                this.VisuPressMainWindow.PlayGalribexSound(GalribexSoundType.Ause, true);
            else if (this.SaveSetup() == false)
                this.VisuPressMainWindow.PlayGalribexSound(GalribexSoundType.Ok, true);  // Do play "Ok" MainGalribex Audio, if Setup ist not saved, yet
        }

        /// <summary>
        /// Overriden Method will be called on Page Unloaded Event
        /// </summary>
        protected override void PageUnloadedMethod()
        {
            // Only saves when leaving was not caused by locking the page.
            if (this.CheckSaveStatus)
                this.SaveSetup();

        }

        /// <summary>
        /// Overriden Method will be called on Page Loaded Event
        /// </summary>
        protected override void PageLoadedMethod()
        {
            // When the password is requested and refused, the page is left, but the code below
            // still runs and sets CheckSaveStatus, so later unloading would save.
            if (CheckVisuPressPasswordIsActive())
                if (GetVisuPressPassword(28000) == false)
                {
                    LeaveThisPage();
                }

            // Enables the save on unload in PageUnloadedMethod; PageLockedMethod clears it again
            // so locking leaves without saving.
            this.CheckSaveStatus = true;

            ShowSetup();
        }

        /// <summary>
        /// Overriden Method will be called on Click to Lock Page
        /// </summary>
        protected override void PageLockedMethod()
        {
            this.CheckSaveStatus = false;
            this.VisuPressMainWindow.PlayMainSound();
        }
        #endregion Page Events

        public Settings()
        {
            InitializeComponent();
            // Without the VisuPressApi the device config header is removed from the panel; in
            // either case it is collapsed.
            if (this.VisuPressApp.VisuPressApiActive == false)
                PivotHeaderPanel.Children.Remove(DeviceSetConfigPivotHeaderText);
            DeviceSetConfigPivotHeaderText.Visibility = Visibility.Collapsed;
        }
    
        /// <summary>
        /// Version number of <see cref="VisuPress"/> with <see cref="VisuPressApp"/>
        /// </summary>
        public string VersionApp
        {
            get
            {
                try
                {
                    // Loading the executable's assembly reads its version; any failure while
                    // reading version or build time falls back to m_strInfoDefault.
                    string release = System.Reflection.Assembly.LoadFrom(VisuPressApp.ExecutablePath).GetName().Version.ToString();

                    string currentBuildDate = GetCurrentBuildTimeStamp(VisuPressApp.ExecutablePath);

                    return $"{currentBuildDate} {release}";
                }
                catch (Exception)
                { }

                return m_strInfoDefault;
            }
        }

        #region Page Management

        /// <summary>
        /// Shows the Setup informations (Used for Pivot Item "Einstellungen anzeigen")
        /// </summary>
        private void ShowSetup()
        {
            // Without the VisuPressApi the device config pivot stays visible in layout but is
            // greyed out and disabled.
            if (this.VisuPressApp.VisuPressApiActive == false)
            {
                DeviceSetConfigPivotItemGrid.Background = Brushes.LightGray;
                DeviceSetConfigPivotItemGrid.IsEnabled = false;
            }

            // With the API active, database server, import/export, old data import and auto
            // suggestion are hidden.
            if (XMLValues.visuPressApiActive)
            {
                DataBaseServer.Visibility = Visibility.Collapsed;
                ImportExportPivotHeaderText.Visibility = Visibility.Collapsed;
                ImportOldDataButton.Visibility = Visibility.Collapsed;
                AutoSuggestionCheckbox.Visibility = Visibility.Collapsed;
            }

            ResetDialogsButton.UpdateLayout();

            DataBaseServer.Text = base.VisuPressMainWindow.VisuPressApp.DataDBHost;

            ScanCycleInMsTextBox.Text = XMLValues.scanCycleInMs.ToString();
            ClientSyncToleranceTextBox.Text = this.VisuPressApp.ClientSyncToleranceInMilliSeconds.ToString();
            ClientSyncRetriesTextBox.Text = this.VisuPressApp.ClientSyncRetries.ToString();

            ResetDialogsButton.Content = GetPageStringResource("IDS_ResetDialogSelections");
            ResetLiveMarkerButton.Content = GetPageStringResource("IDS_ResetDefaultLiveValues");
            AutoSuggestionCheckbox.IsChecked = XMLValues.useAutoSuggestionBox;


            #region SerialPort Setup

            // Items are appended on every call of ShowSetup without clearing the box first, and
            // their order follows the enum so that the index in the box equals the enum value.
            foreach (Baudrate b in Enum.GetValues(typeof(Baudrate)))
                BaudRateComboBox.Items.Add(GetDescriptionFromEnumValue(b));

            // Selecting by casting the stored enum to int relies on the items being added in enum
            // order just above.
            BaudRateComboBox.SelectedIndex = (int)XMLValues.portBaudRate;
            StopBitsComboBox.SelectedIndex = (int)XMLValues.serialPortStopBits;

            DataBitsTextBox.Text = XMLValues.serialPortDataBits.ToString();
            SerialPortReadTimeoutTextBox.Text = XMLValues.serialPortReadTimeout.ToString();
            SerialPortWriteTimeoutTextBox.Text = XMLValues.serialPortWriteTimeout.ToString();


            ReadAccessTimeoutTextBox.Text = XMLValues.serialPortReadAccessTimeout.ToString();
            WriteAccessTimeoutTextBox.Text = XMLValues.serialPortWriteAccessTimeout.ToString();

            #endregion SerialPort Setup


            #region Check for Updates

            Info_Software.Visibility = XMLValues.searchForUpdates ? Visibility.Visible : Visibility.Collapsed;

            // The software update button is only offered when an update artifacts path is
            // configured.
            if (string.IsNullOrEmpty(XMLValues.updateArtifactsPath) == true)
                SoftwareUpdateButton.Visibility = Visibility.Collapsed;
            else
                SoftwareUpdateButton.Visibility = Visibility.Visible;

            #endregion Check for Updates

            this.UseIMUData.IsChecked = XMLValues.useIMUData;

            
            // The current language is matched by its name as a string, while
            // LanguageSelection_SelectionChanged maps the selected index to DictionaryTextId; the
            // list must keep both orders consistent.
            LanguageSelection.SelectedItem = this.VisuPressApp.PageTextData.CurrentLanguage.ToString();
        }

        /// <summary>
        /// Saves the Setup
        /// </summary>
        public bool SaveSetup()
        {
            this.OnMessageProgress(string.Empty);

            // An unparsable neutral value restores the stored threshold, marks the box and returns
            // false before anything else is saved, so scan cycle, sync and serial port values stay
            // unchanged and nothing is stored.
            if (!int.TryParse(NeutralValueForPressureAreaCalculationTextBox.Text, out int res))            
            {
                NeutralValueForPressureAreaCalculationTextBox.Text = XMLValues.pressureCriticalTreshold_Greenmarker.ToString();
                NeutralValueForPressureAreaCalculationTextBox.BorderThickness = new Thickness(4);
                return false;
            }
            else
                XMLValues.pressureCriticalTreshold_Greenmarker = res;


            if (int.TryParse(ScanCycleInMsTextBox.Text, out res))
            {
                XMLValues.scanCycleInMs = res;

                // The client sync tolerance is derived as three scan cycles, e.g. a scan cycle of
                // 50 ms gives a tolerance of 150 ms; it is set on the app object, while the
                // tolerance text box is stored to XMLValues separately below.
                this.VisuPressApp.ClientSyncToleranceInMilliSeconds = res * 3;
            }
            else
            {
                ScanCycleInMsTextBox.Text = XMLValues.scanCycleInMs.ToString();
            }

            if (int.TryParse(ClientSyncToleranceTextBox.Text, out res))
            {
                XMLValues.ClientSyncToleranceInMilliSeconds = res;
            }
            else
            {
                ClientSyncToleranceTextBox.Text = XMLValues.ClientSyncToleranceInMilliSeconds.ToString();
            }

            if (int.TryParse(ClientSyncRetriesTextBox.Text, out res))
            {
                XMLValues.clientSyncRetries = res;
            }
            else
            {
                ClientSyncRetriesTextBox.Text = XMLValues.clientSyncRetries.ToString();
            }


            #region SerialPort Setup

            // The combo box index is cast straight to the enum, so item order in the box must
            // match the enum's value order; an index of -1 with no selection gives an enum value
            // outside the defined members.
            XMLValues.portBaudRate = (Baudrate)BaudRateComboBox.SelectedIndex;
            XMLValues.serialPortStopBits = (StopBits)StopBitsComboBox.SelectedIndex;

            // Like the fields above, a non-numeric entry restores the stored value in its box.
            if (int.TryParse(DataBitsTextBox.Text, out res)) XMLValues.serialPortDataBits = res;
            else DataBitsTextBox.Text = XMLValues.serialPortDataBits.ToString();
            if (int.TryParse(SerialPortReadTimeoutTextBox.Text, out res)) XMLValues.serialPortReadTimeout = res;
            else SerialPortReadTimeoutTextBox.Text = XMLValues.serialPortReadTimeout.ToString();
            if (int.TryParse(SerialPortWriteTimeoutTextBox.Text, out res)) XMLValues.serialPortWriteTimeout = res;
            else SerialPortWriteTimeoutTextBox.Text = XMLValues.serialPortWriteTimeout.ToString();

            if (int.TryParse(ReadAccessTimeoutTextBox.Text, out res)) XMLValues.serialPortReadAccessTimeout = res;
            else ReadAccessTimeoutTextBox.Text = XMLValues.serialPortReadAccessTimeout.ToString();
            if (int.TryParse(WriteAccessTimeoutTextBox.Text, out res)) XMLValues.serialPortWriteAccessTimeout = res;
            else WriteAccessTimeoutTextBox.Text = XMLValues.serialPortWriteAccessTimeout.ToString();

            #endregion SerialPort Setup

            // All values assigned above are only written to persistent storage by this call.
            this.VisuPressApp.XmlValues.Store();

            return true;
        }

        #endregion Page Management

        #region PivotHeader Button Event Handling

        /// <summary>
        /// Pivot Header Button Event Handling
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs">Event Arguments</see></param>
        private void PivotHeaderText_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PivotHeaderText_MouseLeftButtonDown((TextBlock)sender);
        }

        /// <summary>
        /// Pivot Header Key Event Handling
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="KeyEventArgs">Event Arguments</see></param>
        private void PivotHeaderText_KeyDown(object sender, KeyEventArgs e)
        {
            PivotHeaderText_MouseLeftButtonDown((TextBlock)sender);
        }

        #endregion PivotHeader Button Event Handling



        /// <summary>
        /// Event on Version Refresh Button
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private void RefreshVersionButton_Click(object sender, RoutedEventArgs e)
        {
            GetMasterDeviceInfo();
            GetClientInfo();
            GetSensorInfo();
        }

        /// <summary>
        /// Event on Software Update Button
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="RoutedEventArgs">Event Arguments</see></param>
        private async void SoftwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await SoftwareUpdate();
            }
            catch (Exception ex)
            {
                XMLValues.LogMessage(ex.Message, XMLValues.LogMessageSource.Setup, false, true);
            }
        }

        private void SoftwareUpdateInfoButton_Click(object sender, RoutedEventArgs e)
        {
            VisuPressPageContainer.NavigateToPage(new Help(this.VisuPressApp.PageType), null, new VersionHistory(this.VisuPressApp.PageType));
        }

        /// <summary>
        /// Event on Firmware Update Button
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private async void FirmwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            VisuPressMainWindow.PlayGalribexSound(GalribexSoundType.Select, true);

            // The instance is set offline for the whole firmware update and set back after it,
            // also when choosing the file or the update throws, because the exception is caught
            // and logged.
            VisuPressMainWindow.SetOfflineInstance(true);
            // The default path is overwritten by the file chosen in ChooseFile before it is used.
            string path = System.IO.Path.Combine(VisuPressApp.ApplicationPath, XMLValues.FirmwarePath);
            
            try
            {                                
                path = await ChooseFile();
                XMLValues.LogMessage("Firmware update path: " + path, XMLValues.LogMessageSource.Setup, true, true);

                await FirmwareUpdate(path, this.VisuPressMainWindow.DeviceInteractionManager.Identifier);                
            }
            catch (Exception ex)
            {
                XMLValues.LogMessage(ex.Message, XMLValues.LogMessageSource.Setup, false, true);
            }     

            VisuPressMainWindow.SetOfflineInstance(false);
        }

        /// <summary>
        /// Event on Import Old Datasets Button
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private async void ImportOldDataButton_Click(object sender, RoutedEventArgs e)
        {
            string exportFileName = "OldFileDatabase.vpzip";

            try
            {
                // The current data is only reloaded when the import reports success; the wait
                // screen is hidden in every case by the finally block.
                if (await this.ImportOldPatientData(exportFileName,
                    this.ShowExportDatabasePercent,
                    this.ShowImportDatabasePercent,
                    this.ShowImportDatabasePercentExtended))
                {
                    // Info Dialog
                    await new MessageDialog(GetPageStringResource("RecordImportSucceededDialogText"),
                        GetPageStringResource("RecordImportSucceededDialogTitle"),
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk,
                        System.Windows.MessageBoxResult.None).ShowAsync(false, null);

                    // Reload current data
                    await this.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase);
                    await this.VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(this.VisuPressMainWindow.ShowLoadedDatabasePercent);
                }
            }
            catch (Exception ex)
            {
                XMLValues.LogMessage(ex.Message, XMLValues.LogMessageSource.Setup);
            }
            finally
            {
                this.HideWaitScreen(false);
            }
        }

        #region Import/Export 

        /// <summary>
        /// Event on Import Database Button
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            await ImportData("");
        }

        /// <summary>
        /// Event on Export Database Button
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            ExportData(5000);
        }


        #endregion Import/Export


        #region Setup

        /// <summary>
        /// Event on Language Selection Box Change
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private void LanguageSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selected index is cast to DictionaryTextId and stored before the page texts
                // are switched.
                this.VisuPressApp.PageTextData.CurrentLanguage = (DictionaryTextId)this.LanguageSelection.SelectedIndex;
                this.VisuPressApp.XmlValues.Store();

                this.VisuPressApp.PageTextData.SetPageTextData(this.VisuPressApp.XmlValues.PageTextData.CurrentLanguage);

                // A new Settings page is requested so every text is rebuilt in the selected
                // language; errors in the whole switch are ignored.
                VisuPressApp.VisuPressMainWindow.RequestNavigateToPage(new Settings());
            }
            catch (Exception)
            {
            }

        }


        private void ResetDialogsButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset is applied to every page registered in the page container, not only to this
            // one.
            foreach (VisuPressPageBase vpPage in VisuPressApp.VisuPressMainWindow.VisuPressPageContainer.DictionaryVisuPressPages.Values)
                Settings.InitObjectUnchecked(vpPage);
        }

        private void ResetLiveMarkerDialogsButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the text box is reset; the value is stored when SaveSetup accepts it.
            this.NeutralValueForPressureAreaCalculationTextBox.Text = XMLValues.defaultValueForPressureGreen.ToString();
        }


        #endregion Setup

        #region MouseEvents

        /// <summary>
        /// MouseEnter Event of Pivot Header Textblock
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="MouseEventArgs">Event Arguments</see></param>
        private void PivotHeaderText_MouseEnter(object sender, MouseEventArgs e)
        {
            PivotHeaderText_MouseEnter((TextBlock)sender);
        }

        /// <summary>
        /// MouseLeave Event of Pivot Header Textblock
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="MouseEventArgs">Event Arguments</see></param>
        private void PivotHeaderText_MouseLeave(object sender, MouseEventArgs e)
        {
            PivotHeaderText_MouseLeave((TextBlock)sender);
        }

        #endregion MouseEvents



        /// <summary>
        /// Check all Entries of the Settings, which must not be empty
        /// </summary>
        /// <returns><c>TRUE</c>, if one of the Entries is empty</returns>
        private bool CheckEntrys()
        {
            // Only an exactly empty server name fails; whitespace passes this check.
            if (DataBaseServer.Text == "")
            {
                DataBaseServer.BorderThickness = new Thickness(4);
                return true;
            }

            // A non-numeric scan cycle restores the stored value and marks the box with a thick
            // border.
            if (!int.TryParse(ScanCycleInMsTextBox.Text, out int res))
            {
                ScanCycleInMsTextBox.Text = XMLValues.scanCycleInMs.ToString();
                ScanCycleInMsTextBox.BorderThickness = new Thickness(4);
                return true;
            }
            else if (res <= 0)
            { 
                // A scan cycle of zero or below is replaced by 50 ms directly in XMLValues, so the
                // stored value changes even though the check reports a failed entry.
                XMLValues.scanCycleInMs = 50;
                ScanCycleInMsTextBox.Text = XMLValues.scanCycleInMs.ToString();
                ScanCycleInMsTextBox.BorderThickness = new Thickness(4);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Event of not iterative Changed TextBox Text
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The Event Arguments from <see cref="Validation.ErrorEvent">ErrorEvent</see></param>
        private void Input_Error(object sender, ValidationErrorEventArgs e)
        {
            ((Control)sender).BorderBrush = Brushes.Red;
        }

        /// <summary>
        /// Event on All SerialPort related Input Controls on <see cref="SelectionChangedEventArgs">Selection or Text changed</see>
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs">Event Arguments</see></param>
        private void SerialPortSetup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                {
                    // Each change writes the serial settings to XMLValues without storing them; a
                    // parse error stops at the first invalid field and is ignored, leaving earlier
                    // fields already assigned.
                    XMLValues.portBaudRate = (Baudrate)BaudRateComboBox.SelectedIndex;
                    XMLValues.serialPortParity = (Parity)ParityComboBox.SelectedIndex;
                    XMLValues.serialPortStopBits = (StopBits)StopBitsComboBox.SelectedIndex;

                    XMLValues.serialPortDataBits = int.Parse(DataBitsTextBox.Text);
                    XMLValues.serialPortReadTimeout = int.Parse(SerialPortReadTimeoutTextBox.Text);
                    XMLValues.serialPortWriteTimeout = int.Parse(SerialPortWriteTimeoutTextBox.Text);
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Trigger Device Sethings for Data exchange with pnop VisuPressApi device
        /// Pairing start
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private async void PairDevice_Click(object sender, RoutedEventArgs e)
        {
            PairDeviceAsync((Button)sender);
        }


        private async void CheckVersionButton_Click(object sender, RoutedEventArgs e)
        {
            await CheckVersion_Click();
        }

        private async void DataBaseServerCheckButton_Click(object sender, RoutedEventArgs e)
        {
            VisuPressMainWindow.PlayGalribexSound(GalribexSoundType.Select, true);

            // Checks the server name as it is typed, before it is saved.
            await DBServerCheckAsync(DataBaseServer.Text);
        }



        private void VisuPressInstanceId_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }


    }

}

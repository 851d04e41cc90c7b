/*
 * Drives a WPF measurement page with two views: a start view that lists device and local database
 * recordings, and a main view that plays back a recording or shows live data. ApplicationState
 * chooses the layout that InitializeWithContems builds: 0 is the start view, 1 the measurement
 * view and 2 the comparison layout. VisuStatus is set mostly by the record list selection handlers
 * and goes through ApplyVisuStatus, which switches view visibility, the command bar and the
 * storyboards, pauses or resumes the visualisation and then refreshes the status flags. Many
 * branches repeat one connection test: the device list counts as empty when it has no entries or a
 * single entry equal to the CONNECTION_NONE master entry, and then only the database column and
 * database commands are offered. The Layout region creates every control in code, and
 * InitializeComponent attaches the handlers that all the other methods depend on.
 */
using Direct2D;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.AppTools;
using Talmevio.ComponentConstructionKit;
using VisuPress.Dialogs;
using VisuPress.SeatMat.HardwareController;
using VisuPress.SeatMat.MasterData;
using VisuPress.SeatMat.Statistics;
using VisuPressPlugins;
using VuSpCommunication;
using VuSpCommunication.WebClient;
using VuSpControlBase;
using VuSpProjectBase.Languages;
using VuSpProjectBase.Recordings;
using VuSpProjectBase.VuSpDBContext;
using VuSpProjektBase.Archive;
using VuSpProjektBase.Logging;
using VuSpProjektBase.MasterData;
using VuSpProjektBase.Recordings;
using VuSpVisualisationBase;
using VuSpVisualisierung;
using VuSpVisualisierung.Channels;
using VuSpVisualisierung.Displays._2D.SensorChart.DataProcessing;
using VuSpVisualisierung.Displays._2D.SensorChart.GaitMarker;
using VuSpVisualisierung.Displays._2D.SensorChart.GaugeMarker;
using VuSpVisualisierung.Displays._2D.Statistics;
using VuSpVisualisierung.DisplaySegments._2D.CanvasChart.Statistics;
using VuSpVisualisierung.DisplaySegments._2D.ChartControlSegment;
using VuSpVisualisierung.Geometry;
using VuSpVisualisierung.Geometry._2D_Static.Sensors;
using VuSpVisualisierung.Renderers.Direct2D.DisplayManagement;
using VuSpVisualisierung.Renderers.Direct2D.Displays._2D.SensorChart;
using VuSpVisualisierung.Renderers.Direct2D.Displays._2D.SensorChart.DataProcessing;
using VuSpVisualisierung.Renderers.Direct2D.DisplaySegments._2D.CanvasChart;
using VuSpVisualisierung.Renderers.Direct2D.DisplaySegments._2D.CanvasChart.Statistics;
using VuSpVisualisierung.Renderers.Direct2D.DisplaySegments._2D.ChartControlSegment;
using VuSpWizard;
using VuSpWizardOption;
using static Direct2D.SensorChartD2DCtrl;
using static VisuPress.SeatMat.SeatMatPageBase;
using static VuSpVisualisierung.DisplaySegments._2D.CanvasChart.Statistics.D2DStatisticTable;


namespace VisuPress.SeatMat
{
    [Guid("BD3BD9A5-E41D-4FCA-8D47-8A678B2A1F48")]

    public partial class Measurement : SeatMatPageBase, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {

        List<Button> ScaleSettingButtonsList;
        
        VuSpISFTemplate ISFTemplateRef;


        /// <summary>
        /// Calls the base initialization before anything else. It then applies the scale setting
        /// read from the current user's individual settings XML and hooks
        /// SelectableConnectionDeviceList changes. It sizes the start view columns for the present
        /// device list and hides every status flag, the scan rate option and the record option, so
        /// none of them shows before ApplyMeastureViewStatusLabels or other code chooses what to
        /// display.
        /// </summary>
        protected override void InitializePluginUI()
        {
            base.InitializePluginUI();

            TestExport();
            XmlElement CurrentUserSettings = GetCurrentUserIndividualSettings();
            // GetScaleSetting takes the heatmap scale choice from the user settings element and
            // InitializeMeasurementScaleSetting applies it. Mode 1 of InitializeWithContems calls
            // the same initializer again with HeatmapScaleSetting to refresh the scale menu.
            InitializeMeasurementScaleSetting(GetScaleSetting(CurrentUserSettings));

            // On the start view page, that defines the operations you can do with the hardware controller == device,
            // the selectable devices (e.g. emulator) and the devices, those you connected to the pc or are already connected to, will be selected for further actions.
            // If the recording database of a selected device contains data, these can be visulized.
            // The device context dependent measurement settings can be made. 

            SelectableConnectionDeviceList.CollectionChanged += SelectableConnectionDeviceList_CollectionChanged;
            // Sizes the three start view columns from the device list as it stands now, before any
            // collection change event arrives; SetPageViewByDeviceLink holds the widths for both
            // cases.
            SetPageViewByDeviceLink(); //initiale connetions view

            // Setting up the measurement view: 
            // Status flags      

            // Operation Menu
            ViewModeFlag_Live.Visibility = Visibility.Collapsed;
            // All ten flags start collapsed, the same set that
            // InitializeMeasurementViewStatusLabels collapses, so only the flags later chosen by
            // ApplyMeastureViewStatusLabels become visible.
            ViewModeFlag_LiveDisturbed.Visibility = Visibility.Collapsed;
            ViewModeFlag_Play.Visibility = Visibility.Collapsed;
            ViewModeFlag_Record.Visibility = Visibility.Collapsed;
            CalibrationFlag_IsCalibrated.Visibility = Visibility.Collapsed;
            CalibrationFlag_IsNotCalibrated.Visibility = Visibility.Collapsed;
            CalibrationFlag_WasCalibrated.Visibility = Visibility.Collapsed;
            CalibrationFlag_WasNotCalibrated.Visibility = Visibility.Collapsed;
            PlayModeFlag_Play.Visibility = Visibility.Collapsed;
            PlayModeFlag_Pause.Visibility = Visibility.Collapsed;

            // The scan rate option is hidden and both of its step buttons are disabled; nothing in
            // this initializer turns them back on.
            ScanRateOption.Visibility = Visibility.Collapsed;
            MinScanRateButton.IsEnabled = false;
            MaxScanRateButton.IsEnabled = false;
           
            RecordButtonOption.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the view for the current ApplicationState after the base has loaded its contents.
        /// State 0 shows the start view behind its blocking wait screen. State 1 prepares the
        /// measurement view for CurrentRecording and may start the recording visualisation thread.
        /// State 2 only resizes the comparison and remarks rows. Remarks are initialized at the end
        /// in every state.
        /// </summary>
        protected override void InitializeWithContems()
        {                        
            base.InitializeWithContems();           
            
          
            //load appropriate ISFTemplate
            if (CurrentISFTemplate == null || CurrentDeviceSensorList != null) //there is a template initialized from the index.xml at application start and the device set configuration is not received/available
            {
                // The test is true when no template is set or when a device sensor list is already
                // present; in both cases CreateDummyDevice runs before the mode switch below.
                CreateDummyDevice(); //trying to get the ISF template for the EditISFTemplate module from a dummy device
            }                               



            // ApplicationState is read as a plain integer; a value other than 0, 1 or 2 matches no
            // case and reaches only the clean-up and remarks steps after the switch.
            switch (ApplicationState) //Record comparision not active
            {
                case 0: //StartViewMode
                    {
                        //connecten vorbereiten. wenn über einen button angegeben, dann verbinden, sonst Seite für Bluetooth oder ADB Device bereitstellen.

                        SetPageViewByDeviceLink();
                        CmdBar.Content = null; //no commandbar at startViewPage active

                        // The connection view wait screen is made visible and put into its waiting
                        // state here; this branch does not hide it again.
                        OpenBlockingWaitScreenForConnectionView();

                        // Tears down any visualisation left from an earlier view; the block after
                        // the switch calls DestroyDataVisualization once more for this state.
                        DestroyDataVisualization();

                    }
                    break;
                // Measurement view for CurrentRecording. The outcome is VisuPause for a non-filter
                // recording or for a filter recording with a selection range, and VisuEmpty
                // otherwise. This is followed, for complete database recordings only, by the start
                // of the recording visualisation.
                case 1: //InitialViewMode
                    {
                        // ISFTemp is rebuilt from CurrentISFTemplate only when one exists;
                        // otherwise the earlier ISFTemp stays in place.
                        if (CurrentISFTemplate != null)
                        {
                            ISFTemp = CreateISFTemplateInstance(CurrentISFTemplate); //Load BuildInISFTemplate from local resource folder (e.g. in "VisuPress.SeatMat.Data" loaded from embedded resource)
                        }

                        MeasurementDeviceAndDataBaseView.SelectedIndex = 0; //nicht Records sondern Datenbankliste anzeigen
                        // Page-specific command buttons are cleared before the measurement view is
                        // set up.
                        PageCommandMenuPanel.Children.Clear();
                        CmdBar.Content = null; // no commandbar at inital page active
                        InitializeMeasurementScaleSetting(HeatmapScaleSetting);//only for refreshing the ScaleSelectMenue

                      

                        // For a non-filter recording, the label shows the frame count, taken as
                        // the length of AdditionalFile.XmlLight, and the text of the
                        // //RecordingFileDescription node. For example, 1200 entries give
                        // "Recorded session (1200 Frames)". A missing description node yields null
                        // through ?., which shows as an empty quoted description. Any exception
                        // from these lookups is swallowed, so the view still reaches the pause
                        // state.
                        if (CurrentRecording != null && CurrentRecording.RecordingFiletype != RecordingFileTypes.FilterRecording)
                        {
                            try
                            {
                                SetMeasurementLabel("Recorded session (" + CurrentRecording.AdditionalFile.XmlLight.Length + " Frames)", CurrentRecording.XmlPatientSensorMapping.SelectSingleNode("//RecordingFileDescription")?.InnerText);
                                GataFrameHead ChannelHead = GetChannelHead(CurrentRecording.XmlMeasurements);
                                // The channel head read from the measurement XML supplies the
                                // session length as BufferLimiterEnd, turned into text with
                                // Convert.ToString.
                                SessionLengthString = Convert.ToString(ChannelHead.BufferLimiterEnd);
                            }
                            catch
                            {
                                //bufferfull or buffer offset on visualisation start overrides initial channel head data in xml
                            }

                            // A recorded session opens paused; playback starts only from a later
                            // VisuPlay or PlayClicked.
                            VisuStatus = VisuStates.VisuPause;
                            // LiveView_DataVisualization captures the DataVisualization that
                            // exists the first time a recorded session is shown here. WasLiveView
                            // keeps later passes from overwriting it.
                            if (WasLiveView == false)
                            {
                                LiveView_DataVisualization = DataVisualization;
                                WasLiveView = true;
                            }
                        }
                        else if (CurrentRecording == null || (CurrentRecording != null && CurrentRecording.RecordingFiletype == RecordingFileTypes.FilterRecording) && (CurrentRecording.SelectionStart == CurrentRecording.SelectionEnd))
                        {
                            // && binds tighter than ||, so this branch runs when there is no
                            // recording, or when a filter recording has SelectionStart equal to
                            // SelectionEnd. Example: a filter recording with start 100 and end 100
                            // lands here and shows nothing; with start 100 and end 250 it goes to
                            // the else branch.
                            GaitProfileGrid.Visibility = Visibility.Hidden; //GaitProfile only when recording comparison  ActiveDefinesVisu()
                            VisuStatus = VisuStates.VisuEmpty;
                        }
                        else
                        {
                            // A filter recording with a real selection range opens paused with the
                            // gait profile visible.
                            GaitProfileGrid.Visibility = Visibility.Visible;
                            VisuStatus = VisuStates.VisuPause;

                           
                        }

                        // The old visualisation is torn down before ApplyVisuStatus, so the status
                        // is applied after that teardown. The DataVisualization == null test below
                        // then decides whether a new visualisation is started.
                        DestroyDataVisualization();
                        ApplyVisuStatus(VisuStatus);
                        if (CurrentRecording != null && CurrentRecording.RecordingFiletype == RecordingFileTypes.DataBaseRecording && DataVisualization == null)
                        {
                            // Only database recordings whose measurement XML holds every frame
                            // (HasAllFrames) are replayed with the new data engine; any other
                            // recording stays in the view state set above.
                            if (HasAllFrames(CurrentRecording.XmlMeasurements))
                            {

                                StartRecordingVisualisationByThreadNew(); //new data engine
                                // The preview chart is invalidated through the dispatcher with
                                // forceInvoke so it redraws on the UI thread after the
                                // visualisation thread has been started; ?. skips the call while
                                // ChartPreviewCanvas is null.
                                RunExecutionThreadSafeInDispatcherNormalPriority(new Action(() => { ChartPreviewCanvas?.Invalidate(); }), forceInvoke: true);
                            }
                        }
                    }
                    break;
                case 2: //CompareRecordView
                    {
                     
                        // Comparison mode changes only row sizes: the compare row gets 240 pixels
                        // with a 40 pixel minimum, and the remarks row shrinks to zero star
                        // height.
                        CompareDisplayRow.MinHeight = 40;
                        CompareDisplayRow.Height = new GridLength(240);
                        RemarksRowRight.Height = new GridLength(0, GridUnitType.Star);        
                    }
                    break;
            }

            // This runs after every mode except mode 1, where a visualisation thread may just
            // have been started above.
            if (ApplicationState != 1)
            {
                DestroyDataVisualization();
            }
            // Remarks are initialized in every state, after any visualisation clean-up above.
            InitializeRemarks();
        }        


        #region MeasurementStarview

        /// <summary>
        /// Shows the overlay that covers the connection view and sets its wait control to waiting;
        /// nothing in this method turns it off.
        /// </summary>
        private void OpenBlockingWaitScreenForConnectionView()
        {
            ConnectionViewWaitScreenGrid.Visibility = Visibility.Visible;
            ConnectionViewWaitScreen.IsWaiting = true;
        }

        /// <summary>
        /// Fills the record list for one of three cases. Without a device, the manual records are
        /// re-read from the local database. With a device, the reachable records are marked against
        /// local ownership. A filter recording as CurrentRecording sends the preselection to the
        /// database list instead of the device list.
        /// </summary>
        private void InitDatabaseView()
        {
            //NO HW_Device connected
            if (ConnectonDeviceList.Count == 0 || (ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
            {
                // Without a device, the manual records are read again from the local database view
                // before the list is repopulated.
                ManualRecordsList = ProjectDBDicController.ReadRecordingsFromDatabaseView(); // View from the local database which contains only the filter projects and the manuall placed recordings.
                PopulateDevReviewView(true);
            }
            //HW_Device connected (MeasurementPageView oder DatabaseView)
            else if (CurrentRecording == null || CurrentRecording.RecordingFiletype != RecordingFileTypes.FilterRecording) //already recorded locally: try to load session record from device (after recording a session on a device which is already on that devicelist, the recording could already stored in the local database).
            {
                // Physical (and emulated) devices and the local database will showed as groups, so make the group list visible                                             
                ProjectDBDicController.MarkRecordsYouAlreadyOwn(ReachableRecordList, true); 
                // The flag passed to MarkRecordsYouAlreadyOwn is true here and is left at its
                // default in the filter recording branch below.
                PopulateDevReviewView(true);
            }
            else //reachable records from recording comparison
            {
                ProjectDBDicController.MarkRecordsYouAlreadyOwn(ReachableRecordList); 
                // false makes PopulateDevReviewView preselect in DBRecordListView rather than
                // DevRecordListView.
                PopulateDevReviewView(false);
            }
        }

        /// <summary>
        /// Switches the start view between a database-only layout and a three-column layout,
        /// depending on the no-device test.
        /// </summary>
        private void SetPageViewByDeviceLink()
        {
            // NO device connected
            if (ConnectonDeviceList.Count == 0 || (ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
            {
                // No device: the device and device operation columns get zero star width and zero
                // minimum, which leaves only the database column, kept at least 400 pixels wide.
                // The refresh button is Hidden, not Collapsed, so it still takes layout space.
                StartViewPage.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                StartViewPage.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                StartViewPage.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);

                DeviceColumn.MinWidth = 0;
                DeviceOperationColumn.MinWidth = 0;
                DatabaseColumn.MinWidth = 400;
                RefreshConnectionButton.Visibility = Visibility.Hidden;
            }
            // devices connected
            else
            {
                // Devices present: three equal star columns of at least 200 pixels each, so the
                // three columns together need at least 600 pixels.
                StartViewPage.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                StartViewPage.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                StartViewPage.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);

                DeviceColumn.MinWidth = 200;
                DeviceOperationColumn.MinWidth = 200;
                DatabaseColumn.MinWidth = 200;
                RefreshConnectionButton.Visibility = Visibility.Visible;

            }
        }


        /// <summary>
        /// Calls the base version with the previously selected record GUID. It then derives
        /// VisuStatus from the selection of whichever list the no-device test makes active, and
        /// applies it. Without a device, the play info label also shows the position in the
        /// database list; with a device, the label is left unchanged.
        /// </summary>
        public void CallProductionListView(string previousSelectedRecordFileGuid) //muss überladen werden, um falschen selection reset zu verhindern.
        {        
            base.CallProductionListView(previousSelectedRecordFileGuid);

            if (ConnectonDeviceList.Count == 0 || (ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
            {
                if (DBRecordListView.SelectedIndex != -1)
                {
                    VisuStatus = VisuStates.VisuPause;
                    // The + operators evaluate left to right, so the index plus one is added as a
                    // number before the string is built: SelectedIndex 2 of 5 items gives "3/5".
                    SetPlayInfoLabelText(DBRecordListView.SelectedIndex + 1 + "/" + DBRecordListView.Items.Count);
                }
                else
                {
                    VisuStatus = VisuStates.VisuEmpty;
                }
            }
            else
            {
                if (DevRecordListView.SelectedIndex != -1)
                {
                    VisuStatus = VisuStates.VisuPause;
                }
                else
                {
                    VisuStatus = VisuStates.VisuEmpty;
                }
            }

            ApplyVisuStatus(VisuStatus);
        }
        /// <summary>
        /// Refreshes the production list and then preselects a row in the device list (isDevice
        /// true) or the database list (false). The row is the index of the record equal to
        /// CurrentRecording in ReachableRecordList, or 0 when none matches. An empty list keeps its
        /// selection unchanged.
        /// </summary>
        public void PopulateDevReviewView(bool isDevice)
        {
            // The parameterless overload is called here, not the string overload defined in this
            // class, so that overload's VisuStatus handling does not run at this point.
            CallProductionListView(); //avoid reset of selectionindex by add ?lose" parameter"

            if (isDevice)
            {
                if (DevRecordListView.Items.Count > 0)
                {
                    // The index comes from ReachableRecordList and is applied to the list view as
                    // it is, so it picks the intended row only when the view lists records in the
                    // same order. Example: CurrentRecording at position 3 of ReachableRecordList
                    // selects row 3; no match selects row 0.
                    DevRecordListView.SelectedIndex = (ReachableRecordList.Find(r => r.IsEqual(CurrentRecording)) != null) ? ReachableRecordList.IndexOf(ReachableRecordList.Find(r => r.IsEqual(CurrentRecording))) : 0; //if at least one recording is already on the device, select this option, else select the first list item.
                }
            }
            else
            {
                if (DBRecordListView.Items.Count > 0)
                {
                    DBRecordListView.SelectedIndex = (ReachableRecordList.Find(r => r.IsEqual(CurrentRecording)) != null) ? ReachableRecordList.IndexOf(ReachableRecordList.Find(r => r.IsEqual(CurrentRecording))) : 0; //if at least one recording is already on the device, select this option, else select the first list item.
                }
            }
        }
        /// <summary>
        /// Adds newly reported records to ReachableRecordList and repopulates the view. Only the
        /// Add action is handled, so Remove, Replace, Move and Reset notifications leave the list
        /// unchanged.
        /// </summary>
        private void DevicesAndDBChanges_Invoked(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Each entry of e.NewItems is cast to RecordData by the foreach, so an
                        // item of another type throws InvalidCastException here.
                        foreach (RecordData Record in e.NewItems)
                        {
                            // Records are matched by RecordingFile, so a record whose file path is
                            // already listed is skipped. This also drops repeats within the same
                            // NewItems batch, because each record added here is visible to the
                            // next Any check.
                            if (!ReachableRecordList.Any(r => r.RecordingFile == Record.RecordingFile))
                            {
                                ReachableRecordList.Add(Record);
                            }
             
                        }

                        // GroupViewShowedDevice decides whether the device list or the database
                        // list gets the preselection.
                        PopulateDevReviewView(GroupViewShowedDevice);
                    }
                    break;
            }
        }


        /// <summary>
        /// Refreshes the record lists and, only on the start view (ApplicationState 0), starts two
        /// background scans on the hardware controller: one for physical device record lists and
        /// one for emulated record files. The tasks are not awaited, so the click returns at once
        /// and the scans run alongside each other and the UI.
        /// </summary>
        private void RefreshConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshRecordFilesList();                                        //refresh databaseand deviceslist connection view                     

                                                                                   // run recordingsearching if recording database is available on any connected device
            if (ApplicationState == 0) 
            {
                //Get Physical and emulated device records in parallel
                Task.Run(() => HardwareController.HardwareState.HardwareController.Instance.RunUpdateDevRecordListsParalleled());
                Task.Run(() => HardwareController.HardwareState.HardwareController.Instance.RunGetAllEmulatedRecordFilesListItemsFromDataBasesParalleled());
            }
        }

        /// <summary>
        /// Refreshes the record lists without the background device scans that
        /// RefreshConnectionButton_Click adds.
        /// </summary>
        private void RefreshDevRecordListButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshRecordFilesList();                                        //refresh databaseand deviceslist connection view                     
        }

        /// <summary>
        /// Marks the preview left-button press as handled, so handlers further along that skip
        /// handled events do not process clicks on the device headline.
        /// </summary>
        private void DevHeadlineGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Removes the selected device record after a confirmation. The work is wrapped in a Task
        /// that is created here but not started; it is handed to OpenWaitDialog together with its
        /// caption texts. Inside the task, list view changes go through
        /// MainThreadExecutionController.RunExecutionSynchronously with forceRun.
        /// </summary>
        private void RemoveRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Task(Action) receives this async lambda as an async void delegate; because the body
            // contains no await, it runs to the end before the Task completes.
            Task RemoveRecordsActionTask = new Task(async () =>
            {
                // get the selected record, if one is selected
                VisuPress.SeatMat.XmlFileHelper FileHelper = new VisuPress.SeatMat.XmlFileHelper(Category);
                // ListViewSelection always holds exactly this one record, so the loop below runs
                // once.
                RecordData SelectedDevRecord = RetrieveDevRecordData();
                List<RecordData> ListViewSelection = new List<RecordData>() { SelectedDevRecord };

                // The confirmation dialog and all removal steps run only when the record has a
                // RecordingFile.
                if (SelectedDevRecord.RecordingFile != null)
                {
                    //somebody selected a record ...
                    if (FileHelper.AreYouSureDialog(SelectedDevRecord))
                    {
                        //test Purposes Bluetooth transfer for LatestMovementData
                        LatestActivitySummaryData = ConstructActivitySummaryData(SelectedDevRecord);

                        foreach (RecordData Record in ListViewSelection)
                        {
                            try
                            {
                                // The list view item is removed first, on the UI thread. A failure
                                // there is only written to the debug output, and the loop still
                                // goes on to the device request and the list clean-up.
                                MainThreadExecutionController.RunExecutionSynchronously(new Action(() => { DevRecordListView.Items.Remove(Record); }), forceRun: true); // After done
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine(ex.ToString());
                            }

                            // A record that came from a device (DeviceFromWhichRecordUrl set) is
                            // deleted on that device by a POST before any list changes; a record
                            // without a URL is only removed from the local lists.
                            if (Record.DeviceFromWhichRecordUrl != null)
                            {
                                // The request path comes from
                                // VuSpConst.ManualRecordRemoveRequestString; the file name loses
                                // folder and extension, so "rec/17.vrec" becomes "17".
                                string RemoveRecordUrl = VuSpConst.ManualRecordRemoveRequestString;
                                string FileName = System.IO.Path.GetFileNameWithoutExtension(Record.RecordingFile);

                                // The JSON body is built by hand from key names in VuSpConst.
                                // Patient and chipset values are quoted strings, while the
                                // movement value is the file name inserted without quotes.
                                // Example: ListPatient "P1", ListChipsetIndex 2 and file "17.vrec"
                                // give the values "P1", "2" and 17.
                                string JsonParam = "{\"" + VuSpConst.Patient + "\":\"" + Record.ListPatient + "\",\"" + VuSpConst.Chipset + "\":\"" + Record.ListChipsetIndex + "\",\"" + VuSpConst.Movement + "\":" + FileName + "}";

                                WebAPIClient CG_RemoveRecord = new VuSpCommunication.WebClient.WebAPIClient(VuSpConst.CentralG_IdentityString, Record.DeviceFromWhichRecordUrl, Record.DeviceFromWhichRecordPin, "", ProjectDBDicController);
                                // PostData returns its result synchronously inside the task, so
                                // each device request finishes before the local lists are touched.
                                bool success = CG_RemoveRecord.PostData(RemoveRecordUrl, JsonParam);


                                // LastCommunicationError is a nullable bool: negating null gives
                                // null, and ?? turns that into false. The lists are cleaned when
                                // the post succeeded, or when it failed with
                                // LastCommunicationError exactly false; with true or null the
                                // record stays listed. Example: success false with
                                // LastCommunicationError false still removes the record.
                                if (success || (!CG_RemoveRecord.LastCommunicationError ?? false)) //stop removing from device, since the crc was adjusted.
                                {
                                    ManualRecordsList.Remove(Record);
                                    ReachableRecordList.Remove(Record);
                                    LoadedRecords.Remove(Record);
                                }
                            }
                            else
                            {
                                ManualRecordsList.Remove(Record);
                                ReachableRecordList.Remove(Record);
                                LoadedRecords.Remove(Record);

                                // After the record is removed, all three lists are filtered to
                                // records that have a device URL, so every local-only record
                                // leaves ManualRecordsList, ReachableRecordList and LoadedRecords,
                                // not just the selected one. The lists are replaced by new List
                                // instances, so references held to the old lists do not see the
                                // change.
                                ReachableRecordList = ReachableRecordList.Where(x => x.DeviceFromWhichRecordUrl != null).ToList();
                                ManualRecordsList = ManualRecordsList.Where(x => x.DeviceFromWhichRecordUrl != null).ToList();
                                LoadedRecords = LoadedRecords.Where(x => x.DeviceFromWhichRecordUrl != null).ToList();

                            }
                        }

                        try
                        {
                            // The view is rebuilt once after the loop, on the UI thread, with the
                            // device list as the target of the preselection.
                            MainThreadExecutionController.RunExecutionSynchronously(new Action(() => { PopulateDevReviewView(true); }), forceRun: true);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.ToString());
                        }
                    }
                }

            });

            // OpenWaitDialog receives the unstarted task together with the two caption strings,
            // and null as its last argument.
            VuSpControlBase.Helper.ArchiveHelper.OpenWaitDialog("Begin the waiting for any server", "Remove Record/s", RemoveRecordsActionTask, null);
        }

        /// <summary>
        /// Starts live view for the selected device record, or for a dummy record named
        /// DBDummyRecord.vrec when the no-device test holds. PrepareConnection runs before
        /// CmdLiveViewButton, which is called directly with a null sender and null arguments.
        /// </summary>
        private void StartLiveViewButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            StartLiveViewButton.Focus();
            DeviceOperationGrid.Visibility = Visibility.Visible;

            if (ConnectonDeviceList.Count == 0 || (ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
            {
                PrepareConnection(new RecordData() { RecordingFile = "DBDummyRecord.vrec" });
            }
            else
            {
                PrepareConnection(RetrieveDevRecordData());
            }

            CmdLiveViewButton(null, null);
        }

        /// <summary>
        /// Opens the selected device record for playback, with the same dummy record fallback when
        /// no device is present. StartToVisualizeRecordData runs before SwitchToMeasurementMainView
        /// applies the command bar and VisuStatus.
        /// </summary>
        private void DownloadRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {

            DownloadRecordButton.Focus();
            DeviceOperationGrid.Visibility = Visibility.Visible;

            if (ConnectonDeviceList.Count == 0 || (ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
            {
                StartToVisualizeRecordData(new RecordData() { RecordingFile = "DBDummyRecord.vrec" });
            }
            else
            {
                StartToVisualizeRecordData(RetrieveDevRecordData());
            }

            SwitchToMeasurementMainView();
        }
        /// <summary>
        /// Marks the preview left-button press as handled, so handlers further along that skip
        /// handled events ignore it.
        /// </summary>
        private void DBRecordListGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void RefreshDBRecordListButton_Click(object sender, RoutedEventArgs e)
        {
            // The database wait screen is shown before the refresh, so it is visible while the
            // lists reload.
            OpenWaitScreenForLocalDatabase();
            RefreshRecordFilesList();// Refresh database and deviceslist connection view                     
        }

        /// <summary>
        /// Only one list keeps a selection at a time: when the device list becomes visible, the
        /// database list selection is cleared. If that list had a selection, clearing it raises
        /// DBRecordListView_SelectionChanged, which first moves ApplicationState from 0 to 1 and
        /// then takes its nothing-selected branch.
        /// </summary>
        private void DevRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DevRecordListView.IsVisible)
            {
                DBRecordListView.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Derives VisuStatus from the device list selection, updates the position label and
        /// applies the status; in the live recording state it restarts live view instead.
        /// </summary>
        private void DevRecordListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 means no row is selected. With a row selected, a VisuEmpty page with no
            // CurrentRecording jumps to row 0. Assigning a different SelectedIndex raises
            // SelectionChanged again, so this handler re-enters for row 0 before the outer call
            // continues.
            if (DevRecordListView.SelectedIndex == -1)
            {
                // Nothing is selected ===> The visualisation can not play anything.
                VisuStatus = VisuStates.VisuEmpty;
            }
            else if ((VisuStatus == VisuStates.VisuEmpty || DevRecordListView.SelectedIndex == -1) && CurrentRecording == null)
            {
                // Preselecting the first item of the list
                DevRecordListView.SelectedIndex = 0;

            }
            // With no selection the label reads "0/N", because -1 + 1 is 0; row 0 of 4 items gives
            // "1/4".
            SetPlayInfoLabelText(DevRecordListView.SelectedIndex + 1 + "/" + DevRecordListView.Items.Count);


            // VisuLiveRecord restarts live view, Empty, Play and Pause are applied as they are,
            // and any other state is replaced by VisuPause before it is applied.
            switch (VisuStatus)
            {
                case VisuStates.VisuLiveRecord:
                    CmdLiveViewButton(null, null);
                    break;
                case VisuStates.VisuEmpty:
                case VisuStates.VisuPlay:
                case VisuStates.VisuPause:
                    ApplyVisuStatus(VisuStatus);
                    break;
                default:
                    {
                        VisuStatus = VisuStates.VisuPause;
                        ApplyVisuStatus(VisuStatus);
                    }
                    break;
            }

            // DelayedGetDeviceSensorLists is called only while CurrentDeviceSensorList is still
            // null.
            if (CurrentDeviceSensorList == null)
            {
                DelayedGetDeviceSensorLists();
            }

        }

        /// <summary>
        /// Shows the overlay over the database list and sets its wait control to waiting.
        /// </summary>
        private void OpenWaitScreenForLocalDatabase()
        {
            DBRecordListWaitScreenGrid.Visibility = Visibility.Visible;
            DBRecordListWaitScreen.IsWaiting = true;
        }

        /// <summary>
        /// Mirrors DevRecordListView_IsVisibleChanged: a visible database list clears the device
        /// list selection, which can raise DevRecordListView_SelectionChanged with no row selected.
        /// </summary>
        private void DBRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DBRecordListView.IsVisible)
            { 
                DevRecordListView.SelectedIndex = -1; 
            }
        }

        /// <summary>
        /// Follows the same flow as the device list handler, but with no live-record case. A
        /// selection change here also moves the page from the start state 0 to state 1 before
        /// anything else.
        /// </summary>
        private void DBRecordListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ApplicationState == 0)
            {
                ApplicationState = 1;
            }

            if (DBRecordListView.SelectedIndex == -1)
            {
                // Nothing is selected ===> The visualisation can not play anything.
                VisuStatus = VisuStates.VisuEmpty;
            }
            else if ((VisuStatus == VisuStates.VisuEmpty || DBRecordListView.SelectedIndex == -1) && CurrentRecording == null)
            {
                 // Setting row 0 re-enters this handler through SelectionChanged, as in the device
                 // list handler.
                 DBRecordListView.SelectedIndex = 0;
               
            }

            SetPlayInfoLabelText(DBRecordListView.SelectedIndex + 1 + "/" + DBRecordListView.Items.Count);

            switch (VisuStatus)
            {
                case VisuStates.VisuEmpty:
                case VisuStates.VisuPlay:
                case VisuStates.VisuPause:
                    ApplyVisuStatus(VisuStatus);
                    break;
                // VisuLiveRecord has no case here, so it falls to the default and becomes
                // VisuPause.
                default:
                    {
                        VisuStatus = VisuStates.VisuPause;
                        ApplyVisuStatus(VisuStatus);
                    }
                    break;
            }

            if (CurrentDeviceSensorList == null)
            {
                DelayedGetDeviceSensorLists();
            }
        }


        /// <summary>
        /// Deletes the selected database record from the archive after the confirmation dialog.
        /// RetrieveDBRecordData returns a new RecordData when the selected item is not a
        /// RecordData, so the RecordingFile test decides whether anything happens.
        /// </summary>
        private void DeleteRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            XmlFileHelper xmlFileHelper = new XmlFileHelper(Category);
            RecordData SelectedDBRecord = RetrieveDBRecordData();
            List<RecordData> ListViewSelection = new List<RecordData>() { SelectedDBRecord };

            if (SelectedDBRecord.RecordingFile != null)
            {
                //somebody selected a record ...
                if (xmlFileHelper.AreYouSureDialog(SelectedDBRecord))
                {
                    // ArchiveRemoveRecord receives the archive id, the one-item selection and the
                    // list of records not owned by the user; Items.Refresh then redraws the list
                    // view.
                    xmlFileHelper.ArchiveRemoveRecord(UniqueArchive.Id, ListViewSelection, ProjectDBDicController.RecordsNotUserOwnedByUser);

                    DBRecordListView.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Exports the selected database record: ImportRecord is called first, then ExportRecord,
        /// each on a new XmlFileHelper for the page Category, and both only when a RecordingFile is
        /// set.
        /// </summary>
        private void ExportRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            XmlFileHelper xmlFileHelper = new XmlFileHelper(Category);

            RecordData SelectedDBRecord = RetrieveDBRecordData();

            if (SelectedDBRecord.RecordingFile != null)
            {
                string tempXmlRec = new XmlFileHelper(Category).ImportRecord(SelectedDBRecord);
                new XmlFileHelper(Category).ExportRecord(SelectedDBRecord);
            }

        }

        /// <summary>
        /// Enters comparison mode: ApplicationState is set to 2 before SwitchToMeasurementMainView,
        /// so the switch runs with the comparison state already in place.
        /// </summary>
        private void CompareRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            ApplicationState = 2;

            SwitchToMeasurementMainView();
        }

        /// <summary>
        /// function to open a database record in visualisation SeatMat mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenRecordButton_ClickAsync(object sender, RoutedEventArgs e)//OpenRecord in SeatMatMode
        {

            // Outside the start view, the selected database record is imported here. The XML
            // string from ImportRecordSeatMatCall is wrapped in a new VuSpRecordingData, which
            // gets the list entry's file name. On the start view, CurrentRecording is left as it
            // is.
            if (ApplicationState != 0) //hier nur im databasePage, ansonsten von startview aus
            {
                RecordData SelectedDBRecord = RetrieveDBRecordData();

                XmlFileHelper xmlFileHelper = new XmlFileHelper(Category);
                string tempXmlRec = xmlFileHelper.ImportRecordSeatMatCall(SelectedDBRecord);

                CurrentRecording = new VuSpRecordingData(tempXmlRec, Category);
                if (CurrentRecording != null)
                {
                    CurrentRecording.FileName = SelectedDBRecord.RecordingFile;
                }
            }

            // OpenRecordAutomaticly runs in every state, with whatever CurrentRecording is set at
            // that point.
            OpenRecordAutomaticly();
        }

        #endregion



        #region MeasurementMainview

        /// <summary>
        /// After the base handler runs, the command bar is cleared and RecordPauseClickNumber is
        /// reset to 0.
        /// </summary>
        protected override void BackToRecordSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            base.BackToRecordSelectionButton_Click(sender, e);
            CmdBar.Content = null;
            RecordPauseClickNumber = 0;
        }

        /// <summary>
        /// Leaving live view goes through the same switch as every other return to the main view.
        /// </summary>
        private void CloseLiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchToMeasurementMainView();
        }

        /// <summary>
        /// Returns to the measurement main view and falls back to the start view when there is
        /// nothing to show (VisuEmpty and no CurrentRecording). The counter is reset before the
        /// base switch. The command bar and status labels are set before the visualisation is
        /// destroyed, and ApplyVisuStatus can then replace the command bar again, for example by
        /// clearing it in its play and pause branches.
        /// </summary>
        protected override void SwitchToMeasurementMainView()
        {
            RecordPauseClickNumber = 0;
            base.SwitchToMeasurementMainView(); // go back to measurement view
            ApplyCommandBarToMeasurementMainView();
            ApplyMeastureViewStatusLabels();
            DestroyDataVisualization(); //clean up event handler settingup.
            ApplyVisuStatus(VisuStatus);

            // Fallback to the start view: state 0, no command bar, main view collapsed, start view
            // layout rebuilt, and all marker, channel info and statistic label collections
            // emptied.
            if (VisuStatus == VisuStates.VisuEmpty && CurrentRecording == null)
            {
                ApplicationState = 0;
                CmdBar.Content = null;
                MeasurementMainView.Visibility = Visibility.Collapsed;
                // GC.Collect forces a full collection and blocks the UI thread until it ends; it
                // runs once before and once after the collections are cleared.
                GC.Collect();

                SetPageViewByDeviceLink();
                SetMeasurementViewPage(); //restoring old view by clearing all Visibilities to hidden. StartViewPage.Visibility = Visibility.Visible
                StartViewPage.Visibility = Visibility.Visible;
                LeftMarkers.Clear();
                RightMarkers.Clear();
                LeftChannelInfobox.Clear();
                RightChannelInfobox.Clear();
                StatisticTableLabelPanel.Children.Clear();
                Device0MarkerChannelData.Clear();
                GC.Collect();

            }
        }
        #endregion

        #region "FileName/-Description Region"      
        /// <summary>
        /// Key filter shared by the file description box and the two scale limit boxes, which it
        /// tells apart by Name. Shift and Caps Lock are ignored, Escape in the description box
        /// clears keyboard focus, and Return in either scale box runs TestInput. Every other key
        /// passes through without action.
        /// </summary>
        private void TextBox_PressKey(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.CapsLock)
            {
                return;
            }

            TextBox textBox = sender as TextBox;

            // The Name comparisons are exact, case-sensitive string matches against the field
            // names, so renaming one of these boxes stops its key handling.
            if (e.Key == Key.Escape && textBox.Name == "FileDescription")
            {
                Keyboard.ClearFocus();
            }
            else if(e.Key == Key.Return && textBox.Name == "MinScaleValueEdit")
            {
                TestInput();
            }
            else if(e.Key == Key.Return && textBox.Name == "MaxScaleValueEdit")
            {
                TestInput();
            }
        }

        private void FileDescription_ChangeStarted(object sender, RoutedEventArgs e)
        {          
             
            // The undo/redo text is reset to the file name followed by "; ". CurrentRecording is
            // read without ?. here, so a recording must be loaded whenever the description box
            // gains focus.
            ResetUndoRedoHandling(CurrentRecording.FileName + "; ");

        }
        private void FileDescription_ChangeFinished(object sender, RoutedEventArgs e)
        {
            UpdateFileDescriptionLabel();
        }
        
        /// <summary>
        /// Normalizes the description after editing. An empty text shows the FileNameLabel
        /// placeholder, puts a single space into the box, unhooks the description undo/redo
        /// handlers and moves focus away. A non-empty text hides the placeholder and hooks the
        /// handlers again.
        /// </summary>
        private void UpdateFileDescriptionLabel()
        {
            string tempVLEditDescription;

            tempVLEditDescription = FileDescription.Text;

            // Length is never negative, so this branch is taken only for an empty text.
            if (tempVLEditDescription.Length <= 0)
            {
                System.Windows.Controls.TextBlock b = this.FindName("FileNameLabel") as System.Windows.Controls.TextBlock;
                b.Visibility = Visibility.Visible;

                FileDescription.Text = " ";

                //textbox einstellungen für rückgängig machen 
                ChangeHandler.ActionUndone -= UndoRecordingDescriptionChange;
                // Removing a handler that is not subscribed has no effect, so these lines also
                // work when the handlers were never attached.
                ChangeHandler.ActionRedone-= RedoRecordingDescriptionChange;
                ResetUndoRedoHandling(CurrentRecording?.FileName + "; ");

                EveryPageButton.Focus(); //to remove focus from textbox
                NotifyChangesToWindowTitle(); //trigger xmlwritter if file exists


            }
            else
            {


                System.Windows.Controls.TextBlock b = this.FindName("FileNameLabel") as System.Windows.Controls.TextBlock;
                b.Visibility = Visibility.Collapsed;

                //textbox einstellungen für rückgängig machen 
                ChangeHandler.ActionUndone -= UndoRecordingDescriptionChange;
                // Unsubscribing before subscribing keeps exactly one subscription per handler,
                // however often this branch runs; without the -= lines, each pass would add one
                // more call.
                ChangeHandler.ActionRedone -= RedoRecordingDescriptionChange;
                ChangeHandler.ActionUndone += UndoRecordingDescriptionChange;
                ChangeHandler.ActionRedone += RedoRecordingDescriptionChange;

                // The undo text here is the file name, "; " and RecordingInfo. With no recording,
                // ?. yields null for both parts and string concatenation treats them as empty,
                // giving "; ".
                ResetUndoRedoHandling(CurrentRecording?.FileName+"; "+ CurrentRecording?.RecordingInfo);

                FileDescription.Text = tempVLEditDescription;
            }

        }

        /// <summary>
        /// Keeps the placeholder label in step with the text: any character hides it, and an empty
        /// box shows it.
        /// </summary>
        private void FileDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBlock b = this.FindName("FileNameLabel") as System.Windows.Controls.TextBlock;

            if ((e.Source as TextBox).Text.Length > 0)
            {
                b.Visibility = Visibility.Collapsed;
            }
            else
            {
                b.Visibility = Visibility.Visible;
            }
        }
        #endregion


        /// <summary>
        /// Chooses the start view command bar: the database page without a device, the device page
        /// otherwise.
        /// </summary>
        private void ApplyCommandBarToStartView()
        {
            if (ConnectonDeviceList.Count == 0 || (ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
            {
                ApplyCmdBar(PageCommandMenu.DatabasePage);
            }
            else
            {
                ApplyCmdBar(PageCommandMenu.DevicePage);
            }
        }

        /// <summary>
        /// Live data gets the record command bar; any other ActiveData value gets the play bar.
        /// </summary>
        private void ApplyCommandBarToMeasurementMainView()
        {
            // Commandbar for visualisation based on play mode (record oder play)
            if (ActiveData == VuSpConst.LiveData)
            {
                ApplyCmdBar(PageCommandMenu.Record);
            }
            else //ActivationMode  == ActivateRecord
            {
                ApplyCmdBar(PageCommandMenu.Play);
            }
        }

        /// <summary>
        /// Returns the selected database item when it is a RecordData and a new RecordData
        /// otherwise, so callers never get null and test RecordingFile instead.
        /// </summary>
        private RecordData RetrieveDBRecordData()
        {
            if (DBRecordListView.SelectedItem is RecordData)
            {
                RecordData SelectedDBRecord = DBRecordListView.SelectedItem as RecordData;
                return SelectedDBRecord;
            }
            else
            {
                return new RecordData();
            }
        }

        /// <summary>
        /// Collapses every view mode, calibration and play mode flag.
        /// </summary>
        private void InitializeMeasurementViewStatusLabels()
        {
            ViewModeFlag_Live.Visibility = Visibility.Collapsed;
            ViewModeFlag_LiveDisturbed.Visibility = Visibility.Collapsed;
            ViewModeFlag_Play.Visibility = Visibility.Collapsed;
            ViewModeFlag_Record.Visibility = Visibility.Collapsed;

            CalibrationFlag_IsCalibrated.Visibility = Visibility.Collapsed;
            CalibrationFlag_IsNotCalibrated.Visibility = Visibility.Collapsed;
            CalibrationFlag_WasCalibrated.Visibility = Visibility.Collapsed;
            CalibrationFlag_WasNotCalibrated.Visibility = Visibility.Collapsed;

            PlayModeFlag_Play.Visibility = Visibility.Collapsed;
            PlayModeFlag_Pause.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Shows the flags for the current data source. Live data updates the signal and charge
        /// labels from RSSIValue and SOCValue, marks the view live, and then shows either the
        /// disturbed flag or a calibration state. Recorded data shows the record flag, the
        /// calibration result cached in the recording, and a play or pause flag.
        /// </summary>
        private void ApplyMeastureViewStatusLabels()
        {
            InitializeMeasurementViewStatusLabels(); // To be able to remove the visibility of the last state lable and then set the visibility of the correct

            if (ActiveData == VuSpConst.LiveData)
            {
                RSSIFlag.SwitchStateLabel(RSSIValue);
                SOCIFlag.SwitchStateLabel(SOCValue);

                ViewModeFlag_Live.Visibility = Visibility.Visible;
                FileNameLabel.Text = "Live View...";

                // A disturbed transfer is logged with the assembly version each time the labels
                // are applied in that state.
                if (IsLiveViewDataTransferDisturbed)
                {
                    SetViewModeFlag_LiveDisturbed();

                    VuSpProjektBase.Logging.VuSpLogger.Instance.AddLogInformationString(Assembly.GetExecutingAssembly().GetName().Version.ToString() + ": DataTransfer is Disturbed");
                }
                else
                {
                    ViewModeFlag_LiveDisturbed.Visibility = Visibility.Collapsed;

                    // The nullable calibration fields count null as false. The order matters: a
                    // device that reports itself calibrated is shown as calibrated even if
                    // WasCalibrationWrong is also true. CurrentDeviceSensorList must be set in
                    // live mode, because it is read here without a null check.
                    if (CurrentDeviceSensorList.CalibrationOfDevice ?? false) //calibrated
                    {
                        CalibrationFlag_IsCalibrated.Visibility = Visibility.Visible;
                    }
                    else if(CurrentDeviceSensorList.WasCalibrationWrong ?? false) // wrongly calibrated
                    {
                        // A wrong calibration is shown through
                        // SetViewModeFlag_LiveDisturbedAndWrongCalibration rather than through one
                        // of the calibration flags.
                        SetViewModeFlag_LiveDisturbedAndWrongCalibration();
                    }
                    else  // not calibrated
                    {
                        CalibrationFlag_IsNotCalibrated.Visibility = Visibility.Visible;
                    }
                }
            }
            else                //ActiveData == ActivateRecord
            {
                ViewModeFlag_Record.Visibility = Visibility.Visible;


                // CurrentRecording is read directly, so a recording must be loaded whenever
                // ActiveData is not live data.
                if (CurrentRecording.WasCalibrated ?? false) //in recording chached information
                {
                    CalibrationFlag_WasCalibrated.Visibility = Visibility.Visible;
                }
                else
                {
                    CalibrationFlag_WasNotCalibrated.Visibility = Visibility.Visible;
                }

                // Only VisuPlay shows the play flag; pause, empty and every other state show the
                // pause flag.
                if (VisuStatus == VisuStates.VisuPlay) //play
                {
                    PlayModeFlag_Play.Visibility = Visibility.Visible;
                }
                else                                   //pause, empty
                {
                    PlayModeFlag_Pause.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Applies a visualisation state to the page. It sets the visibility of the start and main
        /// views, the download button state, the command bar, ActivationMode, ActiveData and the
        /// PlayMode or RecordMode storyboard, and it pauses or resumes the visualisation.
        /// VuSpConst.PlayClicked and PauseClicked serve as VisuStates case labels next to the enum
        /// members.
        /// </summary>
        private void ApplyVisuStatus(VisuStates Option)
        {
            switch (Option)
            {
                case VisuStates.VisuLiveRecord:
                    PauseVisualisation();
                    // Nothing to do, because the CmdLiveViewButton_Click(...) with the next VisuState already do the remaining LiveViewSettings. This case is reached at app start when the uWPH Measurement page will load the visualisation page first before build the connection page.
                    break;
                case VisuStates.VisuPlay:
                    // The download button is enabled only when a device record is selected and a
                    // real device is present, which is the negation of the no-device test; the
                    // same check opens each play and pause branch.
                    if (DevRecordListView.SelectedIndex != -1 && ConnectonDeviceList.Count != 0 && !(ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
                    {
                        DownloadRecordButton.IsEnabled = true;
                    }
                    else
                    {
                        DownloadRecordButton.IsEnabled = false;
                    }

                    CmdBar.Content = null;

                    // Playing always means the measurement view (state 1) with recorded data, so
                    // ActiveData is forced to RecordData.
                    ApplicationState = 1;
                    MeasurementMainView.Visibility = Visibility.Visible;
                    StartViewPage.Visibility = Visibility.Collapsed;

                    ActivationMode = VuSpConst.ActiveButtonPlay;
                    ActiveData = VuSpConst.RecordData; // <== this x:name = "MeasurementMainView" data part must correspond to this value
                    ((Storyboard)MeasurementMainView.Resources["PlayMode"]).Begin(); // do the ui animation

                    MeasurementMainView.IsEnabled = true;

                    if (Viso != null)
                    {
                        Viso.IsEnabled = true;
                    }
                    // PauseDataVisualizationState is a nullable bool: null and false both resume,
                    // and only true leaves the visualisation as it is.
                    if (PauseDataVisualizationState == null || PauseDataVisualizationState == false)
                    {
                        ResumeVisualisation(); //continoue paused visu or start from beginning
                    }

                    // An inverted play range is reset to the full recording. Example:
                    // PlayStartFrame 500 and PlayEndFrame 120 become 0 and FrameCounter, while a
                    // range of 120 to 500 stays unchanged.
                    if(PlayStartFrame > PlayEndFrame)
                    {
                        PlayStartFrame = 0;
                        PlayEndFrame = FrameCounter;
                    }
                    VuSpProjektBase.Logging.VuSpLogger.Instance.AddLogInformationString(Assembly.GetExecutingAssembly().GetName().Version.ToString() + ": ===> Start VisuPlay. ");
                    break;
                // Pause shows the main view with the gait profile hidden unless the data is
                // recorded. The command bar becomes Play for recorded data, Record for a filter
                // CurrentRecording with other data, and stays empty otherwise. CurrentRecording
                // must be set whenever ActiveData is not RecordData, because it is read here
                // without ?.
                case VisuStates.VisuPause:
                    if (DevRecordListView.SelectedIndex != -1 && ConnectonDeviceList.Count != 0 && !(ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
                    {
                        DownloadRecordButton.IsEnabled = true;
                    }
                    else
                    {
                        DownloadRecordButton.IsEnabled = false;
                    }

                    MeasurementMainView.Visibility = Visibility.Visible; // make the visibility visible, otherwise the ui does not show the measureview
                    GaitProfileGrid.Visibility = Visibility.Hidden;
                    StartViewPage.Visibility = Visibility.Collapsed;
                    CmdBar.Content = null;

                    if (ActiveData == VuSpConst.RecordData)
                    {
                        GaitProfileGrid.Visibility = Visibility.Visible;
                        ApplyCmdBar(PageCommandMenu.Play); // ================================================================================================================================================
                    }           
                    else if(CurrentRecording.RecordingFiletype == RecordingFileTypes.FilterRecording)
                    {
                        ApplyCmdBar(PageCommandMenu.Record); // ================================================================================================================================================
                    }


                    // The transition work runs only when the page is not already in pause mode, so
                    // repeated pause calls do not restart the storyboard, pause the visualisation
                    // again or call ConnectToChipset again.
                    if (ActivationMode != VuSpConst.ActiveButtonPause)
                    {
                        ActivationMode = VuSpConst.ActiveButtonPause;

                        // RecordMode plays for live data and PlayMode for anything else, so the
                        // animation follows the data source.
                        if (ActiveData == VuSpConst.LiveData)
                        {
                            ((Storyboard)MeasurementMainView.Resources["RecordMode"]).Begin(); // do the ui animation `
                        }
                        else
                        {
                            ((Storyboard)MeasurementMainView.Resources["PlayMode"]).Begin(); // do the ui animation `
                        }

                        MeasurementMainView.IsEnabled = false;
                        // Recorded data is paused and PauseDataVisualizationState is set to false,
                        // so a later VisuPlay resumes it; live data calls ConnectToChipset
                        // instead.
                        if (ActiveData == VuSpConst.RecordData) //activationMode on play
                        {                          
                            PauseVisualisation();
                            PauseDataVisualizationState = false;
                        }
                        else
                        {
                            ConnectToChipset();                           // go to pause
                        }

                        if (PanDeviceAction == true) (Cmd_PanScaleCombo_LiveRange.Content as ComboBox).SelectedIndex = 2;
                        //selecting pandevice in the combobox will triggered the corresponding item selection and apply the wished PerfectFit interpolation (see piece of code at ScaleSettingComboBox SelectionPanDeviceChanged Method)

                    }
                    break;
                // PlayClicked behaves like VisuPlay, with three differences: it shows the gait
                // profile, it always resumes from ProgressTimeLine whatever
                // PauseDataVisualizationState holds, and it leaves the play frame range unchanged.
                case VuSpConst.PlayClicked:
                    if (DevRecordListView.SelectedIndex != -1 && ConnectonDeviceList.Count != 0 && !(ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
                    {
                        DownloadRecordButton.IsEnabled = true;
                    }
                    else
                    {
                        DownloadRecordButton.IsEnabled = false;
                    }

                    CmdBar.Content = null;

                    ApplicationState = 1; // Darf nur den Wert 1 haben
                    MeasurementMainView.Visibility = Visibility.Visible;
                    StartViewPage.Visibility = Visibility.Collapsed;
                    GaitProfileGrid.Visibility = Visibility.Visible;

                    ActivationMode = VuSpConst.ActiveButtonPlay;
                    ActiveData = VuSpConst.RecordData; // <== this x:name = "MeasurementMainView" data part must correspond to this value
                    ((Storyboard)MeasurementMainView.Resources["PlayMode"]).Begin(); // do the ui animation

                    MeasurementMainView.IsEnabled = true;

                    if (Viso != null)
                    {
                        Viso.IsEnabled = true;
                    }

                    ResumeVisualisation(ProgressTimeLine);
                    VuSpProjektBase.Logging.VuSpLogger.Instance.AddLogInformationString(Assembly.GetExecutingAssembly().GetName().Version.ToString() + ": ===> Test VisuPlay. ");
                    break;
                // PauseClicked always applies the Play command bar and the PlayMode storyboard and
                // keeps the gait profile visible. Unlike VisuPause, it neither clears
                // PauseDataVisualizationState nor calls ConnectToChipset, and it leaves
                // ApplicationState unchanged.
                case VuSpConst.PauseClicked:
                    GaitProfileGrid.Visibility = Visibility.Visible;
                    MeasurementMainView.Visibility = Visibility.Visible; // make the visibility visible, otherwise the ui does not show the measureview


                    if (DevRecordListView.SelectedIndex != -1 && ConnectonDeviceList.Count != 0 && !(ConnectonDeviceList.Count == 1 && ConnectonDeviceList[0].IsEqual(ProjectDBDicController.MasterDic["CONNECTION_NONE"])))
                    {
                        DownloadRecordButton.IsEnabled = true;
                    }
                    else
                    {
                        DownloadRecordButton.IsEnabled = false;
                    }

                    StartViewPage.Visibility = Visibility.Collapsed;
                    CmdBar.Content = null;

                    ApplyCmdBar(PageCommandMenu.Play);


                    // The same pause-once guard as in VisuPause: the storyboard, the disabling and
                    // the pause call run only on the first pause in a row.
                    if (ActivationMode != VuSpConst.ActiveButtonPause)
                    {
                        ActivationMode = VuSpConst.ActiveButtonPause;

                        ((Storyboard)MeasurementMainView.Resources["PlayMode"]).Begin(); // do the ui animation
                       

                        MeasurementMainView.IsEnabled = false;
                        // Only recorded data is paused here; for other data only the flags,
                        // animation and enabled state change.
                        if (ActiveData == VuSpConst.RecordData) //activationMode on play
                        {
                            PauseVisualisation();
                        }
                        if (PanDeviceAction == true) (Cmd_PanScaleCombo_LiveRange.Content as ComboBox).SelectedIndex = 2;
                        //selecting pandevice in the combobox will triggered the corresponding item selection and apply the wished PerfectFit interpolation (see piece of code at ScaleSettingComboBox SelectionPanDeviceChanged Method)

                    }
                    break;
            }

            // Runs after every branch, including an Option that matches no case.
            ApplyMeastureViewStatusLabels();
        }
        /// <summary>
        /// The second text is wrapped as File Description: "…"; a null text2 concatenates as empty
        /// and gives File Description: "".
        /// </summary>
        private void SetMeasurementLabel(string text1, string text2)
        {
            PatientLabel.Text = text1;
            DeviceSetLabel.Text = "File Description: \"" + text2 + "\"";
        }
        private void SetFileDescriptionDefaultText(string text)
        {
            FileNameLabel.Text = text;
        }
        private void SetPlayInfoLabelText(string text)
        {
            PlayInfoValue.Text = text;
        }
        /// <summary>
        /// Declared with new, so it hides the base member: a call through a base-typed reference
        /// runs the base version and skips this one. The base translation runs first. Then the
        /// description label is normalized, and the patient label, auto scale check boxes, record
        /// button text and comment text are rebuilt from CurrentRecording.
        /// </summary>
        public new void TranslateUI() //überschreibt vererbtes Control -> new
        {
            base.TranslateUI();
            // UpdateFileDescriptionLabel runs on every translation, so an empty description also
            // gets its placeholder and undo reset at this point.
            UpdateFileDescriptionLabel();

            // The pause branch reads CurrentRecording.Person without a null check, so a recording
            // must exist in that state. The empty branch runs only with a recording; the last
            // branch handles null.
            if (VisuStatus == VisuStates.VisuPause)
            {
                SetMeasurementLabel(CurrentRecording.Person.LastName.ToUpper() + ", " + CurrentRecording.Person.FirstName.ToUpper(), CurrentRecording.FileDescription);
                Auto_Min.IsChecked = CurrentRecording.AutoScaleMinChecked ?? false;
                Auto_Max.IsChecked = CurrentRecording.AutoScaleMaxChecked ?? false;
            }
            else if (VisuStatus == VisuStates.VisuEmpty && CurrentRecording != null)
            {
                // With a recording but VisuEmpty, the description slot shows the localized "Device
                // not connected." text instead of the file description.
                SetMeasurementLabel(CurrentRecording.Person.LastName.ToUpper() + ", " + CurrentRecording.Person.FirstName.ToUpper(), LanguageController.LocalizeText("Device not connected."));
                Auto_Min.IsChecked = CurrentRecording.AutoScaleMinChecked ?? false;
                Auto_Max.IsChecked = CurrentRecording.AutoScaleMaxChecked ?? false;
            }
            //Show the name of the currently selected Person in the Timeline Label
            else if (CurrentRecording != null)
            {
               
                    SetMeasurementLabel(CurrentRecording.Person.LastName.ToUpper() + ", " + CurrentRecording.Person.FirstName.ToUpper(), CurrentRecording.FileDescription);
                    Auto_Min.IsChecked = CurrentRecording.AutoScaleMinChecked ?? false;
                    Auto_Max.IsChecked = CurrentRecording.AutoScaleMaxChecked ?? false;
                
            }
            else
            {
                // With no recording, both name parts show VuSpConst.NoSelection and the
                // description slot shows the localized connection request. Both auto scale boxes
                // end up unchecked, because ?. yields null and ?? turns that into false.
                SetMeasurementLabel(VuSpConst.NoSelection + ", " + VuSpConst.NoSelection, LanguageController.LocalizeText(VuSpConst.Establish_ConnectionToSeatMatDevice));
                Auto_Min.IsChecked = CurrentRecording?.AutoScaleMinChecked ?? false;
                Auto_Max.IsChecked = CurrentRecording?.AutoScaleMaxChecked ?? false;
            }
            // The record button text and its tooltip are copied from RecordDataButtonLabel, so
            // they take whatever the base translation put there.
            RecordDataButtonText.Text = RecordDataButtonLabel.Text;
            RecordDataButtonText.ToolTip = RecordDataButtonLabel.Text;
            // An empty localized comment is replaced by the localized "no comment added" text.
            RecordingCommentTextBlock.Text = LocalizedRecordingComment == "" ? LanguageController.LocalizeText("no comment added") : LocalizedRecordingComment;
        }

        /// <summary>
        /// Sets VisuStatus from the device list selection and applies it. If an exception occurs,
        /// the current RAM usage is logged with the assembly version instead of the exception text.
        /// </summary>
        private void UpdateRecordingOnUIThread()
        {
            try
            {
                if (DevRecordListView.SelectedIndex != -1)
                {
                    VisuStatus = VisuStates.VisuPause;
                }
                else
                {
                    VisuStatus = VisuStates.VisuEmpty;
                }

                ApplyVisuStatus(VisuStatus);
            }
            catch (Exception ex)
            {

                VuSpProjektBase.Logging.VuSpLogger.Instance.AddLogInformationString(Assembly.GetExecutingAssembly().GetName().Version.ToString() + ": Memory left:" + VuSpProjektBase.Logging.VuSpLogger.Instance.GetCurrentRamUsage());
            }
        }

        private void MoreButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The chained assignment gives the option grid and the icon grid the same value. Both
            // become Visible only while the mouse is over the icon grid's parent, which the cast
            // requires to be a Grid, and the comment text is not empty; otherwise both collapse.
            MoreButton_IconGrid.Visibility = MoreButtonOptionGrid.Visibility = ((Grid)MoreButton_IconGrid.Parent).IsMouseOver && RecordingCommentTextBlock.Text != "" ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The main view is collapsed and the command bar cleared before
        /// SwitchToMeasurementMainView. That call can make the main view visible again through
        /// ApplyVisuStatus, or fall back to the start view.
        /// </summary>
        private void CloseRecordButton_Click(object sender, RoutedEventArgs e)
        {
            CmdBar.Content = null;
            MeasurementMainView.Visibility = Visibility.Collapsed;
            SwitchToMeasurementMainView();
        }

        private void HardwareLoggingConsoleButton_Click(object sender, RoutedEventArgs e)
        {
            HardwareLoggingConsoleButton_IconGrid.Visibility = Visibility.Collapsed;
            DevicesOperationView hardwareLoggingConsole = new DevicesOperationView();
            // ShowDialog opens the logging console as a modal window and blocks this handler until
            // it closes; this method does not show the icon grid again afterwards.
            hardwareLoggingConsole.ShowDialog();
        }

        /// <summary>
        /// Wired to the command bar delete button. As an async void handler, it lets an exception
        /// from RemoveRecord surface on the dispatcher instead of returning it to a caller.
        /// </summary>
        private async void RemoveRecordButton_Click(object sender, RoutedEventArgs e)
        {
            // GetDBRecords supplies the records that RemoveRecord receives; after the await, the
            // handler resumes on the UI thread's synchronization context.
            await RemoveRecord(GetDBRecords());
        }

        #region Layout

        /// <summary>
        /// Set to the page itself in InitializeComponent.
        /// </summary>
        internal Measurement SeatMatMeasurementPage;
        /// <summary>
        /// Every control below is created when the page object is built, with a Name equal to its
        /// field name; InitializeComponent attaches their handlers.
        /// </summary>
        internal Grid ContentGrid = new Grid { Name = "ContentGrid" };
        internal RowDefinition CommandBarSpaceRow = new RowDefinition { Name = "CommandBarSpaceRow" };
        internal RowDefinition ContentSpaceRow = new RowDefinition { Name = "ContentSpaceRow" };
        internal Grid SplitViewPane = new Grid { Name = "SplitViewPane" };
        internal Grid CommandBarContent = new Grid { Name = "CommandBarContent" };
        internal System.Windows.Controls.TextBlock PatientLabel = new System.Windows.Controls.TextBlock { Name = "PatientLabel" };
        internal System.Windows.Controls.TextBlock DeviceSetLabel = new System.Windows.Controls.TextBlock { Name = "DeviceSetLabel" };
        internal System.Windows.Shapes.Ellipse DeviceSetConfigIcon = new System.Windows.Shapes.Ellipse { Name = "DeviceSetConfigIcon" };
        internal Grid StatusFlagGrid = new Grid { Name = "StatusFlagGrid" };
        internal Separator FlagSeparatorStart = new Separator { Name = "FlagSeparatorStart" };
        /// <summary>
        /// View mode, calibration and play mode flags: InitializeMeasurementViewStatusLabels
        /// collapses them together, and ApplyMeastureViewStatusLabels shows the ones matching the
        /// current state.
        /// </summary>
        internal System.Windows.Controls.TextBlock ViewModeFlag_Live = new System.Windows.Controls.TextBlock { Name = "ViewModeFlag_Live" };
        internal System.Windows.Controls.TextBlock ViewModeFlag_LiveDisturbed = new System.Windows.Controls.TextBlock { Name = "ViewModeFlag_LiveDisturbed" };
        internal System.Windows.Controls.TextBlock ViewModeFlag_Play = new System.Windows.Controls.TextBlock { Name = "ViewModeFlag_Play" };
        internal System.Windows.Controls.Image ViewModeFlag_Record = new System.Windows.Controls.Image { Name = "ViewModeFlag_Record" };
        internal System.Windows.Controls.Image CalibrationFlag_IsCalibrated = new System.Windows.Controls.Image { Name = "CalibrationFlag_IsCalibrated" };
        internal System.Windows.Controls.Image CalibrationFlag_IsNotCalibrated = new System.Windows.Controls.Image { Name = "CalibrationFlag_IsNotCalibrated" };
        internal System.Windows.Controls.Image CalibrationFlag_WasCalibrated = new System.Windows.Controls.Image { Name = "CalibrationFlag_WasCalibrated" };
        internal System.Windows.Controls.Image CalibrationFlag_WasNotCalibrated = new System.Windows.Controls.Image { Name = "CalibrationFlag_WasNotCalibrated" };
        internal System.Windows.Controls.TextBlock PlayModeFlag_Play = new System.Windows.Controls.TextBlock { Name = "PlayModeFlag_Play" };
        internal System.Windows.Controls.TextBlock PlayModeFlag_Pause = new System.Windows.Controls.TextBlock { Name = "PlayModeFlag_Pause" };
        internal System.Windows.Controls.TextBlock RSSIFlag = new System.Windows.Controls.TextBlock { Name = "RSSIFlag" };
        internal System.Windows.Controls.TextBlock SOCIFlag = new System.Windows.Controls.TextBlock { Name = "SOCIFlag" };
        internal System.Windows.Controls.TextBlock MeasureFreq = new System.Windows.Controls.TextBlock { Name = "MeasureFreq" };
        internal Separator FlagSeparatorEnd = new Separator { Name = "FlagSeparatorEnd" };
        internal Grid FileDescriptionGrid = new Grid { Name = "FileDescriptionGrid" };
        internal TextBox FileDescription = new TextBox { Name = "FileDescription" };
        /// <summary>
        /// Holds the current command bar; the page sets Content to null wherever no command bar
        /// belongs and otherwise hands the choice to ApplyCmdBar.
        /// </summary>
        internal ContentControl CmdBar = new ContentControl { Name = "CmdBar" };
        internal StackPanel PageCommandMenuPanel = new StackPanel { Name = "PageCommandMenuPanel" };
        internal Button ScanRateOptionButton = new Button { Name = "ScanRateOptionButton" };
        internal Grid ScanRateOptionButton_IconGrid = new Grid { Name = "ScanRateOptionButton_IconGrid" };
        internal Grid ScanRateOption = new Grid { Name = "ScanRateOption" };
        internal System.Windows.Controls.TextBlock ScanRateOptionButtonLabel = new System.Windows.Controls.TextBlock { Name = "ScanRateOptionButtonLabel" };
        internal Popup ScanRateOption_Flyout = new Popup { Name = "ScanRateOption_Flyout" };
        /// <summary>
        /// Disabled in InitializePluginUI together with MaxScanRateButton.
        /// </summary>
        internal Button MinScanRateButton = new Button { Name = "MinScanRateButton" };
        internal Slider ScanRateSlider = new Slider { Name = "ScanRateSlider" };
        internal Button MaxScanRateButton = new Button { Name = "MaxScanRateButton" };
        internal Button CalibrateButton = new Button { Name = "CalibrateButton" };
        internal Grid CalibrateButton_IconGrid = new Grid { Name = "CalibrateButton_IconGrid" };
        internal System.Windows.Controls.TextBlock CalibrateButtonLabel = new System.Windows.Controls.TextBlock { Name = "CalibrateButtonLabel" };
        internal Button ExportCsvDataButton = new Button { Name = "ExportCsvDataButton" };
        internal Grid ExportCsvDataButton_IconGrid = new Grid { Name = "ExportCsvDataButton_IconGrid" };
        internal System.Windows.Controls.TextBlock ExportCsvDataButtonLabel = new System.Windows.Controls.TextBlock { Name = "ExportCsvDataButtonLabel" };
        internal Button LiveViewButton = new Button { Name = "LiveViewButton" };
        internal Grid LiveViewButton_IconGrid = new Grid { Name = "LiveViewButton_IconGrid" };
        internal System.Windows.Controls.TextBlock LiveViewButtonIcon = new System.Windows.Controls.TextBlock { Name = "LiveViewButtonIcon" };
        internal System.Windows.Controls.TextBlock LiveViewButtonLabel = new System.Windows.Controls.TextBlock { Name = "LiveViewButtonLabel" };
        internal Popup BetweenDownloadAndLiveViewButton_Hint_Flyout = new Popup { Name = "BetweenDownloadAndLiveViewButton_Hint_Flyout" };
        internal Separator BetweenLiveViewAndDownloadSeparator = new Separator { Name = "BetweenLiveViewAndDownloadSeparator" };
        internal Button DownloadRecordDataButton = new Button { Name = "DownloadRecordDataButton" };
        internal Grid DownloadRecordDataButton_IconGrid = new Grid { Name = "DownloadRecordDataButton_IconGrid" };
        internal System.Windows.Controls.TextBlock DownloadRecordDataButtonIcon = new System.Windows.Controls.TextBlock { Name = "DownloadRecordDataButtonIcon" };
        internal System.Windows.Controls.TextBlock DownloadRecordDataButtonLabel = new System.Windows.Controls.TextBlock { Name = "DownloadRecordDataButtonLabel" };
        internal Popup BetweenDownloadAndLiveAndHistoryView_Hint_Flyout = new Popup { Name = "BetweenDownloadAndLiveAndHistoryView_Hint_Flyout" };
        internal Separator BetweenDownloadAndHistoryViewSeparator = new Separator { Name = "BetweenDownloadAndHistoryViewSeparator" };
        internal Button HistoryViewButton = new Button { Name = "HistoryViewButton" };
        internal Grid HistoryViewButton_IconGrid = new Grid { Name = "HistoryViewButton_IconGrid" };
        internal System.Windows.Controls.TextBlock HistoryViewButtonIcon = new System.Windows.Controls.TextBlock { Name = "HistoryViewButtonIcon" };
        internal System.Windows.Controls.TextBlock HistoryViewButtonLabel = new System.Windows.Controls.TextBlock { Name = "HistoryViewButtonLabel" };
        internal Button RecordDataButton = new Button { Name = "RecordDataButton" };
        internal StackPanel RecordButtonGridWithOption = new StackPanel { Name = "RecordButtonGridWithOption" };
        internal Grid RecordDataButton_IconGrid = new Grid { Name = "RecordDataButton_IconGrid" };
        internal System.Windows.Controls.TextBlock RecordDataButtonIcon = new System.Windows.Controls.TextBlock { Name = "RecordDataButtonIcon" };
        internal System.Windows.Controls.TextBlock RecordDataButtonText = new System.Windows.Controls.TextBlock { Name = "RecordDataButtonText" };
        internal System.Windows.Controls.TextBlock RecordDataButtonLabel = new System.Windows.Controls.TextBlock { Name = "RecordDataButtonLabel" };
        internal Grid RecordButtonOption = new Grid { Name = "RecordButtonOption" };
        internal System.Windows.Controls.TextBlock RecordButtonOptionText = new System.Windows.Controls.TextBlock { Name = "RecordButtonOptionText" };
        internal Popup RecordButtonOption_Flyout = new Popup { Name = "RecordButtonOption_Flyout" };
        internal Button MinRecordTimeButton = new Button { Name = "MinRecordTimeButton" };
        internal Slider RecordTimerSlider = new Slider { Name = "RecordTimerSlider" };
        internal Button MaxRecordTimeButton = new Button { Name = "MaxRecordTimeButton" };
        internal Button ExportRecDataButton = new Button { Name = "ExportRecDataButton" };
        internal Grid ExportRecDataButton_IconGrid = new Grid { Name = "ExportRecDataButton_IconGrid" };
        internal System.Windows.Controls.TextBlock ExportRecDataButtonLabel = new System.Windows.Controls.TextBlock { Name = "ExportRecDataButtonLabel" };
        internal Button CmdDeleteRecordButton = new Button { Name = "CmdDeleteRecordButton" };
        internal Grid CmdDeleteRecordButton_IconGrid = new Grid { Name = "CmdDeleteRecordButton_IconGrid" };
        internal System.Windows.Controls.TextBlock CmdDeleteRecordButtonIcon = new System.Windows.Controls.TextBlock { Name = "CmdDeleteRecordButtonIcon" };
        internal System.Windows.Controls.TextBlock CmdDeleteRecordButtonLabel = new System.Windows.Controls.TextBlock { Name = "CmdDeleteRecordButtonLabel" };
        internal Button CmdCloseRecordButton = new Button { Name = "CmdCloseRecordButton" };
        internal Grid CmdCloseRecordButton_IconGrid = new Grid { Name = "CmdCloseRecordButton_IconGrid" };
        internal System.Windows.Controls.TextBlock CmdCloseRecordButtonIcon = new System.Windows.Controls.TextBlock { Name = "CmdCloseRecordButtonIcon" };
        internal System.Windows.Controls.TextBlock CmdCloseRecordButtonLabel = new System.Windows.Controls.TextBlock { Name = "CmdCloseRecordButtonLabel" };
        internal Button CmdCloseLiveViewButton = new Button { Name = "CmdCloseLiveViewButton" };
        internal Grid CmdCloseLiveViewButton_IconGrid = new Grid { Name = "CmdCloseLiveViewButton_IconGrid" };
        internal System.Windows.Controls.TextBlock CmdCloseLiveViewButtonIcon = new System.Windows.Controls.TextBlock { Name = "CmdCloseLiveViewButtonIcon" };
        internal System.Windows.Controls.TextBlock CmdCloseLiveViewButtonLabel = new System.Windows.Controls.TextBlock { Name = "CmdCloseLiveViewButtonLabel" };
        internal Button HardwareLoggingConsoleButton = new Button { Name = "HardwareLoggingConsoleButton" };
        internal Grid HardwareLoggingConsoleButton_IconGrid = new Grid { Name = "HardwareLoggingConsoleButton_IconGrid" };
        internal System.Windows.Controls.TextBlock HardwareLoggingConsoleButtonIcon = new System.Windows.Controls.TextBlock { Name = "HardwareLoggingConsoleButtonIcon" };
        internal System.Windows.Controls.TextBlock HardwareLoggingConsoleButtonLabel = new System.Windows.Controls.TextBlock { Name = "HardwareLoggingConsoleButtonLabel" };
        internal Button MoreButton = new Button { Name = "MoreButton" };
        internal Grid MoreButton_IconGrid = new Grid { Name = "MoreButton_IconGrid" };
        internal System.Windows.Controls.TextBlock MoreButton_Icon = new System.Windows.Controls.TextBlock { Name = "MoreButton_Icon" };
        internal System.Windows.Controls.TextBlock MoreButtonLabel = new System.Windows.Controls.TextBlock { Name = "MoreButtonLabel" };
        internal Grid MoreButtonOptionGrid = new Grid { Name = "MoreButtonOptionGrid" };
        internal Grid ContentSpaceGrid = new Grid { Name = "ContentSpaceGrid" };
        internal RowDefinition SplitViewContentRow = new RowDefinition { Name = "SplitViewContentRow" };
        internal Grid SplitViewContent = new Grid { Name = "SplitViewContent" };
        /// <summary>
        /// SetPageViewByDeviceLink rewrites this grid's column widths by index 0 to 2, while the
        /// named DeviceColumn, DeviceOperationColumn and DatabaseColumn receive the minimum widths.
        /// </summary>
        internal Grid StartViewPage = new Grid { Name = "StartViewPage" };
        internal ColumnDefinition DeviceColumn = new ColumnDefinition { Name = "DeviceColumn" };
        internal ColumnDefinition DeviceOperationColumn = new ColumnDefinition { Name = "DeviceOperationColumn" };
        internal ColumnDefinition DatabaseColumn = new ColumnDefinition { Name = "DatabaseColumn" };
        internal Grid DeviceGrid = new Grid { Name = "DeviceGrid" };
        internal RowDefinition ConnectionViewRow = new RowDefinition { Name = "ConnectionViewRow" };
        internal RowDefinition DevSpacerRow = new RowDefinition { Name = "DevSpacerRow" };
        internal RowDefinition DevListRow = new RowDefinition { Name = "DevListRow" };
        internal Grid ConnectionViewTopMostScreenGrid = new Grid { Name = "ConnectionViewTopMostScreenGrid" };
        /// <summary>
        /// Made visible by OpenBlockingWaitScreenForConnectionView.
        /// </summary>
        internal Grid ConnectionViewWaitScreenGrid = new Grid { Name = "ConnectionViewWaitScreenGrid" };
        internal WaitScreenCtrl ConnectionViewWaitScreen = new WaitScreenCtrl { Name = "ConnectionViewWaitScreen" };
        internal Grid ConnectionViewGrid = new Grid { Name = "ConnectionViewGrid" };
        internal ConnectionScreen StartViewConnectionScreen = new ConnectionScreen { Name = "StartViewConnectionScreen" };
        internal Button RefreshConnectionButton = new Button { Name = "RefreshConnectionButton" };
        internal RowDefinition DevHeadlineRow = new RowDefinition { Name = "DevHeadlineRow" };
        internal RowDefinition DevRecordListRow = new RowDefinition { Name = "DevRecordListRow" };
        internal RowDefinition DevOperationRow = new RowDefinition { Name = "DevOperationRow" };
        internal Grid DevHeadlineGrid = new Grid { Name = "DevHeadlineGrid" };
        internal Button RefreshDevRecordListButton = new Button { Name = "RefreshDevRecordListButton" };
        internal Grid DevRecordListGrid = new Grid { Name = "DevRecordListGrid" };
        /// <summary>
        /// Device record list: its selection drives VisuStatus, and it and DBRecordListView clear
        /// each other's selection when one of them becomes visible.
        /// </summary>
        internal ListView DevRecordListView = new ListView { Name = "DevRecordListView" };
        internal Grid DevOperationGrid = new Grid { Name = "DevOperationGrid" };
        internal Button RemoveRecordButton = new Button { Name = "RemoveRecordButton" };
        internal Grid DevRecordListTopMostScreenGrid = new Grid { Name = "DevRecordListTopMostScreenGrid" };
        internal Grid DevRecordListWaitScreenGrid = new Grid { Name = "DevRecordListWaitScreenGrid" };
        internal WaitScreenCtrl DevRecordListWaitScreen = new WaitScreenCtrl { Name = "DevRecordListWaitScreen" };
        internal Grid DeviceOperationGrid = new Grid { Name = "DeviceOperationGrid" };
        internal Button StartLiveViewButton = new Button { Name = "StartLiveViewButton" };
        /// <summary>
        /// Enabled by ApplyVisuStatus only when a device record is selected and a real device is
        /// present.
        /// </summary>
        internal Button DownloadRecordButton = new Button { Name = "DownloadRecordButton" };
        internal Grid DatabaseGrid = new Grid { Name = "DatabaseGrid" };
        internal RowDefinition DBHeadlineRow = new RowDefinition { Name = "DBHeadlineRow" };
        internal RowDefinition DBRecordListRow = new RowDefinition { Name = "DBRecordListRow" };
        internal RowDefinition DBOperationRow = new RowDefinition { Name = "DBOperationRow" };
        internal Grid DBHeadlineGrid = new Grid { Name = "DBHeadlineGrid" };
        internal Button RefreshDBRecordListButton = new Button { Name = "RefreshDBRecordListButton" };
        internal Grid DBRecordListTopMostScreenGrid = new Grid { Name = "DBRecordListTopMostScreenGrid" };
        internal Grid DBRecordListWaitScreenGrid = new Grid { Name = "DBRecordListWaitScreenGrid" };
        internal WaitScreenCtrl DBRecordListWaitScreen = new WaitScreenCtrl { Name = "DBRecordListWaitScreen" };
        internal Grid DBRecordListGrid = new Grid { Name = "DBRecordListGrid" };
        /// <summary>
        /// Database record list: selecting a row here also moves ApplicationState from 0 to 1.
        /// </summary>
        internal ListView DBRecordListView = new ListView { Name = "DBRecordListView" };
        internal Grid DBOperationGrid = new Grid { Name = "DBOperationGrid" };
        internal Button DeleteRecordButton = new Button { Name = "DeleteRecordButton" };
        internal Button ExportRecordButton = new Button { Name = "ExportRecordButton" };
        internal Button CompareRecordButton = new Button { Name = "CompareRecordButton" };
        internal Button OpenRecordButton = new Button { Name = "OpenRecordButton" };
        internal Grid VisualizationPage = new Grid { Name = "VisualizationPage" };
        internal ColumnDefinition VizColumn = new ColumnDefinition { Name = "VizColumn" };
        internal ColumnDefinition InfoColumn = new ColumnDefinition { Name = "InfoColumn" };
        internal ColumnDefinition ScrollbarMargin = new ColumnDefinition { Name = "ScrollbarMargin" };
        internal RowDefinition GeneralContentHeight = new RowDefinition { Name = "GeneralContentHeight" };
        /// <summary>
        /// Enabled in the play branches of ApplyVisuStatus when it is not null.
        /// </summary>
        internal Grid Viso = new Grid { Name = "Viso" };
        internal RowDefinition DebugInfoRowLeft = new RowDefinition { Name = "DebugInfoRowLeft" };
        internal RowDefinition ContentRowLeft = new RowDefinition { Name = "ContentRowLeft" };
        internal RowDefinition VizToolsRowLeft = new RowDefinition { Name = "VizToolsRowLeft" };
        internal Border DebugInfoBox = new Border { Name = "DebugInfoBox" };
        internal Grid DebugInfoGrid = new Grid { Name = "DebugInfoGrid" };
        internal RowDefinition DebugInfoContentRow = new RowDefinition { Name = "DebugInfoContentRow" };
        internal System.Windows.Controls.TextBlock DebugInfoBoxLabel = new System.Windows.Controls.TextBlock { Name = "DebugInfoBoxLabel" };
        internal Button DebugInfoBoxSwitch = new Button { Name = "DebugInfoBoxSwitch" };
        internal Grid VizInfoGrid = new Grid { Name = "VizInfoGrid" };
        internal System.Windows.Controls.TextBlock BufferSizeLabel = new System.Windows.Controls.TextBlock { Name = "BufferSizeLabel" };
        internal System.Windows.Controls.TextBlock BufferSizeValue = new System.Windows.Controls.TextBlock { Name = "BufferSizeValue" };
        internal System.Windows.Controls.TextBlock FPSLeftReadLabel = new System.Windows.Controls.TextBlock { Name = "FPSLeftReadLabel" };
        internal System.Windows.Controls.TextBlock FPSLeftDataLabel = new System.Windows.Controls.TextBlock { Name = "FPSLeftDataLabel" };
        internal System.Windows.Controls.TextBlock FPSLeftVizLabel = new System.Windows.Controls.TextBlock { Name = "FPSLeftVizLabel" };
        internal System.Windows.Controls.TextBlock FPSLeftVizRenderLabel = new System.Windows.Controls.TextBlock { Name = "FPSLeftVizRenderLabel" };
        internal System.Windows.Controls.TextBlock FPSLeftVizRedrawLabel = new System.Windows.Controls.TextBlock { Name = "FPSLeftVizRedrawLabel" };
        internal System.Windows.Controls.TextBlock FPSLeftReadValue = new System.Windows.Controls.TextBlock { Name = "FPSLeftReadValue" };
        internal System.Windows.Controls.TextBlock FPSLeftDataValue = new System.Windows.Controls.TextBlock { Name = "FPSLeftDataValue" };
        internal System.Windows.Controls.TextBlock FPSLeftVisuValue = new System.Windows.Controls.TextBlock { Name = "FPSLeftVisuValue" };
        internal System.Windows.Controls.TextBlock FPSLeftVizValue = new System.Windows.Controls.TextBlock { Name = "FPSLeftVizValue" };
        internal System.Windows.Controls.TextBlock FPSLeftVizRedrawValue = new System.Windows.Controls.TextBlock { Name = "FPSLeftVizRedrawValue" };
        internal System.Windows.Controls.TextBlock FPSRightReadLabel = new System.Windows.Controls.TextBlock { Name = "FPSRightReadLabel" };
        internal System.Windows.Controls.TextBlock FPSRightDataLabel = new System.Windows.Controls.TextBlock { Name = "FPSRightDataLabel" };
        internal System.Windows.Controls.TextBlock FPSRightVizLabel = new System.Windows.Controls.TextBlock { Name = "FPSRightVizLabel" };
        internal System.Windows.Controls.TextBlock FPSRightVizRenderLabel = new System.Windows.Controls.TextBlock { Name = "FPSRightVizRenderLabel" };
        internal System.Windows.Controls.TextBlock FPSRightVizRedrawLabel = new System.Windows.Controls.TextBlock { Name = "FPSRightVizRedrawLabel" };
        internal System.Windows.Controls.TextBlock FPSRightReadValue = new System.Windows.Controls.TextBlock { Name = "FPSRightReadValue" };
        internal System.Windows.Controls.TextBlock FPSRightDataValue = new System.Windows.Controls.TextBlock { Name = "FPSRightDataValue" };
        internal System.Windows.Controls.TextBlock FPSRightVisuValue = new System.Windows.Controls.TextBlock { Name = "FPSRightVisuValue" };
        internal System.Windows.Controls.TextBlock FPSRightVizValue = new System.Windows.Controls.TextBlock { Name = "FPSRightVizValue" };
        internal System.Windows.Controls.TextBlock FPSRightVizRedrawValue = new System.Windows.Controls.TextBlock { Name = "FPSRightVizRedrawValue" };
        internal System.Windows.Controls.TextBlock GeneralRecordDataLabel = new System.Windows.Controls.TextBlock { Name = "GeneralRecordDataLabel" };
        internal System.Windows.Controls.TextBlock GeneralRecordDataValue = new System.Windows.Controls.TextBlock { Name = "GeneralRecordDataValue" };
        internal System.Windows.Controls.TextBlock PlayInfoLabel = new System.Windows.Controls.TextBlock { Name = "PlayInfoLabel" };
        /// <summary>
        /// Shows the 1-based position in the active record list, such as "3/5", or "0/N" with no
        /// selection.
        /// </summary>
        internal System.Windows.Controls.TextBlock PlayInfoValue = new System.Windows.Controls.TextBlock { Name = "PlayInfoValue" };
        internal Border VisualizationBox = new Border { Name = "VisualizationBox" };
        internal Grid Visualization = new Grid { Name = "Visualization" };
        internal RowDefinition VisualizationContentRow = new RowDefinition { Name = "VisualizationContentRow" };
        internal System.Windows.Controls.TextBlock VisualizationBoxLabel = new System.Windows.Controls.TextBlock { Name = "VisualizationBoxLabel" };
        internal Button VisualizationSwitch = new Button { Name = "VisualizationSwitch" };
        internal RowDefinition VizContent = new RowDefinition { Name = "VizContent" };
        internal Grid VisualizationCommandBarGrid = new Grid { Name = "VisualizationCommandBarGrid" };
        internal StackPanel VisualizationBarLabelPanel = new StackPanel { Name = "VisualizationBarLabelPanel" };
        internal System.Windows.Controls.TextBlock VisualizationBarLabel = new System.Windows.Controls.TextBlock { Name = "VisualizationBarLabel" };
        internal Grid VisualizationCommandMenuGrid = new Grid { Name = "VisualizationCommandMenuGrid" };
        internal ComboBox ScaleColorSettingComboBox = new ComboBox { Name = "ScaleColorSettingComboBox" };
        internal Grid ColorScaleGrid = new Grid { Name = "ColorScaleGrid" };
        internal RowDefinition ColorScaleCtrlRow = new RowDefinition { Name = "ColorScaleCtrlRow" };
        internal ToggleButton AutoMinButton = new ToggleButton { Name = "AutoMinButton" };
        internal TextBox MinScaleValueEdit = new TextBox { Name = "MinScaleValueEdit" };
        internal TextBox MinAutoScale = new TextBox { Name = "MinAutoScale" };
        internal Grid HeatmapScaleGrid = new Grid { Name = "HeatmapScaleGrid" };
        internal Canvas ScaleLabelCanvas = new Canvas { Name = "ScaleLabelCanvas" };
        internal UserControl HeatMapScale = new UserControl { Name = "HeatMapScale" };
        internal System.Windows.Shapes.Rectangle HeatMapScaleRect = new System.Windows.Shapes.Rectangle { Name = "HeatMapScaleRect" };
        /// <summary>
        /// The only field here without a Name: ImageBrush is a Freezable and has no Name property.
        /// </summary>
        internal ImageBrush HeatMapRampImg = new ImageBrush();
        internal Canvas MaxLimiterPosition = new Canvas { Name = "MaxLimiterPosition" };
        internal UserControl MaxLimiterMarker = new UserControl { Name = "MaxLimiterMarker" };
        internal System.Windows.Shapes.Line MaxLimiterMarkerLine = new System.Windows.Shapes.Line { Name = "MaxLimiterMarkerLine" };
        internal System.Windows.Shapes.Polygon MaxLimiterMarkerSlider = new System.Windows.Shapes.Polygon { Name = "MaxLimiterMarkerSlider" };
        internal System.Windows.Controls.TextBlock MaxLimiterMarkerLabel = new System.Windows.Controls.TextBlock { Name = "MaxLimiterMarkerLabel" };
        internal Canvas CanvasHeatmap = new Canvas { Name = "CanvasHeatmap" };
        internal Border CostumToolTipBorderHeatMapRamp = new Border { Name = "CostumToolTipBorderHeatMapRamp" };
        internal System.Windows.Shapes.Rectangle SelectedColorRamp = new System.Windows.Shapes.Rectangle { Name = "SelectedColorRamp" };
        internal System.Windows.Controls.TextBlock CostumToolTipHeatMapRamp = new System.Windows.Controls.TextBlock { Name = "CostumToolTipHeatMapRamp" };
        internal TextBox MaxScaleValueEdit = new TextBox { Name = "MaxScaleValueEdit" };
        internal TextBox MaxAutoScale = new TextBox { Name = "MaxAutoScale" };
        internal ToggleButton AutoMaxButton = new ToggleButton { Name = "AutoMaxButton" };
        internal StackPanel VisualizationCommandMenuPanel = new StackPanel { Name = "VisualizationCommandMenuPanel" };
        internal StackPanel ScaleColorSettingsCmdBarPanel = new StackPanel { Name = "ScaleColorSettingsCmdBarPanel" };
        internal Button Button_ScaleColorSetting0 = new Button { Name = "Button_ScaleColorSetting0" };
        internal Button Button_ScaleColorSetting1 = new Button { Name = "Button_ScaleColorSetting1" };
        internal Button Button_ScaleColorSetting2 = new Button { Name = "Button_ScaleColorSetting2" };
        internal Button SetReferenceMarkerModeButton = new Button { Name = "SetReferenceMarkerModeButton" };
        internal Button RotateButton = new Button { Name = "RotateButton" };
        internal Button SwitchTaraButton = new Button { Name = "SwitchTaraButton" };
        internal Grid SwitchTaraButton_IconGrid = new Grid { Name = "SwitchTaraButton_IconGrid" };
        internal System.Windows.Controls.TextBlock SwitchTaraButtonLabel = new System.Windows.Controls.TextBlock { Name = "SwitchTaraButtonLabel" };
        internal Button MasspointsButton = new Button { Name = "MasspointsButton" };
        internal Grid GraphicVisualizationGrid = new Grid { Name = "GraphicVisualizationGrid" };
        internal System.Windows.Controls.TextBlock SensorTitle = new System.Windows.Controls.TextBlock { Name = "SensorTitle" };
        internal Grid SubGridDevice0 = new Grid { Name = "SubGridDevice0" };
        internal Viewbox LeftBorderViewBoxDevice0 = new Viewbox { Name = "LeftBorderViewBoxDevice0" };
        internal System.Windows.Controls.Image BorderDevice0 = new System.Windows.Controls.Image { Name = "BorderDevice0" };
        internal Direct2DControl VisCanvasDevice0 = new Direct2DControl { Name = "VisCanvasDevice0" };
        internal Canvas FlagMarkerCanvas = new Canvas { Name = "FlagMarkerCanvas" };
        internal Border CostumToolTipBorderDevice0 = new Border { Name = "CostumToolTipBorderDevice0" };
        internal System.Windows.Shapes.Rectangle SelectedColorDevice0 = new System.Windows.Shapes.Rectangle { Name = "SelectedColorDevice0" };
        internal System.Windows.Controls.TextBlock CostumToolTipDevice0 = new System.Windows.Controls.TextBlock { Name = "CostumToolTipDevice0" };
        internal System.Windows.Controls.TextBlock ComparisionRecordingLabelElement = new System.Windows.Controls.TextBlock { Name = "ComparisionRecordingLabelElement" };
        internal Border VisualizationToolsBox = new Border { Name = "VisualizationToolsBox" };
        internal Grid VisualizationToolsGrid = new Grid { Name = "VisualizationToolsGrid" };
        internal RowDefinition VisualizationToolsContentRow = new RowDefinition { Name = "VisualizationToolsContentRow" };
        internal System.Windows.Controls.TextBlock ChartLabel = new System.Windows.Controls.TextBlock { Name = "ChartLabel" };
        internal Button VisualizationToolsSwitch = new Button { Name = "VisualizationToolsSwitch" };
        internal Grid VisualizationControl = new Grid { Name = "VisualizationControl" };
        internal RowDefinition ChartDisplayRow = new RowDefinition { Name = "ChartDisplayRow" };
        internal Grid AnalyseCommandBarGrid = new Grid { Name = "AnalyseCommandBarGrid" };
        internal StackPanel AnalyseCommandBarContentPanel = new StackPanel { Name = "AnalyseCommandBarContentPanel" };
        internal System.Windows.Controls.TextBlock AnalyseToolBarLabel = new System.Windows.Controls.TextBlock { Name = "AnalyseToolBarLabel" };
        internal StackPanel AnalyseCommandMenuPanel = new StackPanel { Name = "AnalyseCommandMenuPanel" };
        internal Button SetAnalyseMarkerButton = new Button { Name = "SetAnalyseMarkerButton" };
        internal StackPanel CmdBarCuttingPanel = new StackPanel { Name = "CmdBarCuttingPanel" };
        internal Button CuttingButton_SetStartMarker = new Button { Name = "CuttingButton_SetStartMarker" };
        internal Button CuttingButton_SetEndMarker = new Button { Name = "CuttingButton_SetEndMarker" };
        internal Button CuttingButton_CreateNewChild = new Button { Name = "CuttingButton_CreateNewChild" };
        internal StackPanel CmdBarAnalyseTogglePanel = new StackPanel { Name = "CmdBarAnalyseTogglePanel" };
        internal Button AnalyseButton_GaitProfile = new Button { Name = "AnalyseButton_GaitProfile" };
        internal Button AnalyseButton_MaxPressureFrame = new Button { Name = "AnalyseButton_MaxPressureFrame" };
        internal Button AnalyseButton_AvgPressureComputed = new Button { Name = "AnalyseButton_AvgPressureComputed" };
        internal Button AnalyseButton_DiffPressureComputed = new Button { Name = "AnalyseButton_DiffPressureComputed" };
        /// <summary>
        /// Made Visible or Hidden by InitializeWithContems and ApplyVisuStatus, depending on
        /// whether recorded data is shown.
        /// </summary>
        internal Grid GaitProfileGrid = new Grid { Name = "GaitProfileGrid" };
        internal SensorChartD2DCtrl GaitProfileCanvas = new SensorChartD2DCtrl { Name = "GaitProfileCanvas" };
        internal Canvas FramePosition = new Canvas { Name = "FramePosition" };
        internal UserControl FramePositionMarker = new UserControl { Name = "FramePositionMarker" };
        internal System.Windows.Shapes.Path FramePositionSlider = new System.Windows.Shapes.Path { Name = "FramePositionSlider" };
        internal System.Windows.Controls.TextBlock PlaySpeedIcon = new System.Windows.Controls.TextBlock { Name = "PlaySpeedIcon" };
        internal System.Windows.Controls.TextBlock PlaySpeedText = new System.Windows.Controls.TextBlock { Name = "PlaySpeedText" };
        internal System.Windows.Shapes.Line FramePositionLine = new System.Windows.Shapes.Line { Name = "FramePositionLine" };
        internal Border FramePositionValues = new Border { Name = "FramePositionValues" };
        internal System.Windows.Controls.TextBlock FramePositionDevice0LeftValue = new System.Windows.Controls.TextBlock { Name = "FramePositionDevice0LeftValue" };
        internal System.Windows.Controls.TextBlock TimeKeyLabel = new System.Windows.Controls.TextBlock { Name = "TimeKeyLabel" };
        internal System.Windows.Shapes.Rectangle MouseReceiverRectangle = new System.Windows.Shapes.Rectangle { Name = "MouseReceiverRectangle" };
        internal ColumnDefinition PlayButtonColumn = new ColumnDefinition { Name = "PlayButtonColumn" };
        internal Button PlayPauseButton = new Button { Name = "PlayPauseButton" };
        internal System.Windows.Controls.TextBlock PlayPauseButtonContent = new System.Windows.Controls.TextBlock { Name = "PlayPauseButtonContent" };
        internal PreviewChartD2DCtrl ChartPreviewCanvas = new PreviewChartD2DCtrl { Name = "ChartPreviewCanvas" };
        internal System.Windows.Controls.TextBlock LegendText = new System.Windows.Controls.TextBlock { Name = "LegendText" };
        internal StackPanel LegendDevice0LineLabels = new StackPanel { Name = "LegendDevice0LineLabels" };
        internal System.Windows.Controls.TextBlock LegendDevice0LeftLine = new System.Windows.Controls.TextBlock { Name = "LegendDevice0LeftLine" };
        internal Grid Info = new Grid { Name = "Info" };
        internal RowDefinition StatisticRowRight = new RowDefinition { Name = "StatisticRowRight" };
        internal RowDefinition ContentRowRight = new RowDefinition { Name = "ContentRowRight" };
        internal Border OverallFrameStatisticBox = new Border { Name = "OverallFrameStatisticBox" };
        internal Grid OverallFrameStatisticGrid = new Grid { Name = "OverallFrameStatisticGrid" };
        internal RowDefinition OverallFrameStatisticContentRow = new RowDefinition { Name = "OverallFrameStatisticContentRow" };
        internal System.Windows.Controls.TextBlock StatisticBoxLabel = new System.Windows.Controls.TextBlock { Name = "StatisticBoxLabel" };
        internal Button OverallFrameStatisticSwitch = new Button { Name = "OverallFrameStatisticSwitch" };
        internal Border StatTabHeaderBorder = new Border { Name = "StatTabHeaderBorder" };
        internal Grid StatTabHeader = new Grid { Name = "StatTabHeader" };
        internal System.Windows.Controls.TextBlock StatisticBoxLiveColumnLabel = new System.Windows.Controls.TextBlock { Name = "StatisticBoxLiveColumnLabel" };
        internal System.Windows.Controls.TextBlock StatisticBoxOverallColumnLabel = new System.Windows.Controls.TextBlock { Name = "StatisticBoxOverallColumnLabel" };
        internal Grid StatTabs = new Grid { Name = "StatTabs" };
        internal ColumnDefinition StatsLabelColumn = new ColumnDefinition { Name = "StatsLabelColumn" };
        internal ColumnDefinition StatsLiveColumn = new ColumnDefinition { Name = "StatsLiveColumn" };
        internal ColumnDefinition StatsOverallColumn = new ColumnDefinition { Name = "StatsOverallColumn" };
        internal Grid StatLabelGrid = new Grid { Name = "StatLabelGrid" };
        internal StackPanel StatisticTableLabelPanel = new StackPanel { Name = "StatisticTableLabelPanel" };
        internal System.Windows.Controls.TextBlock MaxPressureLabel = new System.Windows.Controls.TextBlock { Name = "MaxPressureLabel" };
        internal System.Windows.Controls.TextBlock MinPressureLabel = new System.Windows.Controls.TextBlock { Name = "MinPressureLabel" };
        internal System.Windows.Controls.TextBlock AvgPressureLabel = new System.Windows.Controls.TextBlock { Name = "AvgPressureLabel" };
        internal System.Windows.Controls.TextBlock AvgPressureAreaLabel = new System.Windows.Controls.TextBlock { Name = "AvgPressureAreaLabel" };
        internal System.Windows.Controls.TextBlock AvgPressureAreaCM2Label = new System.Windows.Controls.TextBlock { Name = "AvgPressureAreaCM2Label" };
        internal System.Windows.Controls.TextBlock IMUAccelerationLabel = new System.Windows.Controls.TextBlock { Name = "IMUAccelerationLabel" };
        internal Grid StatLiveGrid = new Grid { Name = "StatLiveGrid" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentMaxPressureText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentMaxPressureText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentMinPressureText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentMinPressureText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentAvgPressureText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentAvgPressureText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentAvgPressureAreaText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentAvgPressureAreaText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentAvgPressureAreaCM2Text = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentAvgPressureAreaCM2Text" };
        internal System.Windows.Controls.TextBlock Device0CurrentMaxPressureText = new System.Windows.Controls.TextBlock { Name = "Device0CurrentMaxPressureText" };
        internal System.Windows.Controls.TextBlock Device0CurrentMinPressureText = new System.Windows.Controls.TextBlock { Name = "Device0CurrentMinPressureText" };
        internal System.Windows.Controls.TextBlock Device0CurrentAvgPressureText = new System.Windows.Controls.TextBlock { Name = "Device0CurrentAvgPressureText" };
        internal System.Windows.Controls.TextBlock Device0CurrentAvgPressureAreaText = new System.Windows.Controls.TextBlock { Name = "Device0CurrentAvgPressureAreaText" };
        internal System.Windows.Controls.TextBlock Device0CurrentAvgPressureAreaCM2Text = new System.Windows.Controls.TextBlock { Name = "Device0CurrentAvgPressureAreaCM2Text" };
        internal System.Windows.Controls.TextBlock LeftCurrentIMUAccelerationText = new System.Windows.Controls.TextBlock { Name = "LeftCurrentIMUAccelerationText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentMaxPressureTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentMaxPressureTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentMinPressureTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentMinPressureTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentAvgPressureTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentAvgPressureTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentAvgPressureAreaTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentAvgPressureAreaTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionCurrentAvgPressureAreaCM2TextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionCurrentAvgPressureAreaCM2TextDiff" };
        internal Grid StatOverallGrid = new Grid { Name = "StatOverallGrid" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallMaxPressureText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallMaxPressureText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallMinPressureText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallMinPressureText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallAvgPressureText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallAvgPressureText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallAvgPressureAreaText = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallAvgPressureAreaText" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallAvgPressureAreaCM2Text = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallAvgPressureAreaCM2Text" };
        internal System.Windows.Controls.TextBlock Device0OverallMaxPressureText = new System.Windows.Controls.TextBlock { Name = "Device0OverallMaxPressureText" };
        internal System.Windows.Controls.TextBlock Device0OverallMinPressureText = new System.Windows.Controls.TextBlock { Name = "Device0OverallMinPressureText" };
        internal System.Windows.Controls.TextBlock Device0OverallAvgPressureText = new System.Windows.Controls.TextBlock { Name = "Device0OverallAvgPressureText" };
        internal System.Windows.Controls.TextBlock Device0OverallAvgPressureAreaText = new System.Windows.Controls.TextBlock { Name = "Device0OverallAvgPressureAreaText" };
        internal System.Windows.Controls.TextBlock Device0OverallAvgPressureAreaCM2Text = new System.Windows.Controls.TextBlock { Name = "Device0OverallAvgPressureAreaCM2Text" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallMaxPressureTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallMaxPressureTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallMinPressureTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallMinPressureTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallAvgPressureTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallAvgPressureTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallAvgPressureAreaTextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallAvgPressureAreaTextDiff" };
        internal System.Windows.Controls.TextBlock Device0ComparisionOverallAvgPressureAreaCM2TextDiff = new System.Windows.Controls.TextBlock { Name = "Device0ComparisionOverallAvgPressureAreaCM2TextDiff" };
        internal Border LiveToolsBox = new Border { Name = "LiveToolsBox" };
        internal Grid LiveToolsGrid = new Grid { Name = "LiveToolsGrid" };
        internal RowDefinition LiveToolsContentRow = new RowDefinition { Name = "LiveToolsContentRow" };
        internal System.Windows.Controls.TextBlock LiveToolsLabel = new System.Windows.Controls.TextBlock { Name = "LiveToolsLabel" };
        internal Button LiveToolsSwitch = new Button { Name = "LiveToolsSwitch" };
        internal Grid LiveMarkerControl = new Grid { Name = "LiveMarkerControl" };
        internal RowDefinition LiveMarkerControlContentRow = new RowDefinition { Name = "LiveMarkerControlContentRow" };
        internal Grid LiveToolsCommandBarGrid = new Grid { Name = "LiveToolsCommandBarGrid" };
        internal StackPanel LiveToolsCommandBarContentPanel = new StackPanel { Name = "LiveToolsCommandBarContentPanel" };
        internal System.Windows.Controls.TextBlock LiveToolsToolBarLabel = new System.Windows.Controls.TextBlock { Name = "LiveToolsToolBarLabel" };
        internal StackPanel LiveToolsCmdBarPanel = new StackPanel { Name = "LiveToolsCmdBarPanel" };
        internal Button LiveToolButton_SetLiveMarker = new Button { Name = "LiveToolButton_SetLiveMarker" };
        internal StackPanel LiveMarkerCommandMenuPanel = new StackPanel { Name = "LiveMarkerCommandMenuPanel" };
        internal Button UndoLiveMarkerChangeButton = new Button { Name = "UndoLiveMarkerChangeButton" };
        internal Button RedoLiveMarkerChangeButton = new Button { Name = "RedoLiveMarkerChangeButton" };
        internal Button RemoveLiveMarkerButton = new Button { Name = "RemoveLiveMarkerButton" };
        internal Button CloseLiveMarkerButton = new Button { Name = "CloseLiveMarkerButton" };
        internal ListView LiveMarkerListView = new ListView { Name = "LiveMarkerListView" };
        internal Border OpenLiveMarkerItemView = new Border { Name = "OpenLiveMarkerItemView" };
        internal TextBox ActiveLiveMarkerTextBox = new TextBox { Name = "ActiveLiveMarkerTextBox" };
        internal Border CalibrationWizardBox = new Border { Name = "CalibrationWizardBox" };
        internal Grid CalibrationWizardGrid = new Grid { Name = "CalibrationWizardGrid" };
        internal RowDefinition CalibrationWizardContentRow = new RowDefinition { Name = "CalibrationWizardContentRow" };
        internal System.Windows.Controls.TextBlock CalibrationWizardLabel = new System.Windows.Controls.TextBlock { Name = "CalibrationWizardLabel" };
        internal Button CalibrationWizardSwitch = new Button { Name = "CalibrationWizardSwitch" };
        internal Grid CalibrationWizardGridContent = new Grid { Name = "CalibrationWizardGridContent" };
        internal RowDefinition CalibPicsDisplayRow = new RowDefinition { Name = "CalibPicsDisplayRow" };
        internal RowDefinition CalibTextDisplayRow = new RowDefinition { Name = "CalibTextDisplayRow" };
        internal System.Windows.Controls.TextBlock CalibrationWizardHeadline = new System.Windows.Controls.TextBlock { Name = "CalibrationWizardHeadline" };
        internal System.Windows.Controls.Image CalibrationWizardStepPicture = new System.Windows.Controls.Image { Name = "CalibrationWizardStepPicture" };
        internal System.Windows.Controls.TextBlock CalibrationWizardStepDescription = new System.Windows.Controls.TextBlock { Name = "CalibrationWizardStepDescription" };
        internal Grid CalibNavigation = new Grid { Name = "CalibNavigation" };
        internal System.Windows.Controls.TextBlock Step0 = new System.Windows.Controls.TextBlock { Name = "Step0" };
        internal System.Windows.Controls.TextBlock Step1 = new System.Windows.Controls.TextBlock { Name = "Step1" };
        internal System.Windows.Controls.TextBlock Step2 = new System.Windows.Controls.TextBlock { Name = "Step2" };
        internal System.Windows.Controls.TextBlock Step3 = new System.Windows.Controls.TextBlock { Name = "Step3" };
        internal Grid AnalyseTools = new Grid { Name = "AnalyseTools" };
        internal RowDefinition CompareRowRight = new RowDefinition { Name = "CompareRowRight" };
        internal RowDefinition RemarksRowRight = new RowDefinition { Name = "RemarksRowRight" };
        internal Border CompareRMBox = new Border { Name = "CompareRMBox" };
        internal Grid CompareRM = new Grid { Name = "CompareRM" };
        internal RowDefinition CompareRMBoxContentRow = new RowDefinition { Name = "CompareRMBoxContentRow" };
        internal System.Windows.Controls.TextBlock CompareRMBoxLabel = new System.Windows.Controls.TextBlock { Name = "CompareRMBoxLabel" };
        internal Button CompareRMBoxSwitch = new Button { Name = "CompareRMBoxSwitch" };
        internal Grid CompareRMContentGrid = new Grid { Name = "CompareRMContentGrid" };
        /// <summary>
        /// Gets 240 pixels with a 40 pixel minimum in comparison mode.
        /// </summary>
        internal RowDefinition CompareDisplayRow = new RowDefinition { Name = "CompareDisplayRow" };
        internal ListView CompareRMListView = new ListView { Name = "CompareRMListView" };
        internal Border RemarksBox = new Border { Name = "RemarksBox" };
        internal Grid Remarks = new Grid { Name = "Remarks" };
        internal RowDefinition RemarksContentRow = new RowDefinition { Name = "RemarksContentRow" };
        internal System.Windows.Controls.TextBlock RemarksBoxLabel = new System.Windows.Controls.TextBlock { Name = "RemarksBoxLabel" };
        internal Button RemarksBoxSwitch = new Button { Name = "RemarksBoxSwitch" };
        internal Grid VisualizationRemarks = new Grid { Name = "VisualizationRemarks" };
        internal RowDefinition RemarkDisplayRow = new RowDefinition { Name = "RemarkDisplayRow" };
        internal System.Windows.Controls.TextBlock RemarkLabel = new System.Windows.Controls.TextBlock { Name = "RemarkLabel" };
        internal StackPanel RemarkListFilterPanel = new StackPanel { Name = "RemarkListFilterPanel" };
        internal Button NoteItemFilter = new Button { Name = "NoteItemFilter" };
        internal Button LMItemFilter = new Button { Name = "LMItemFilter" };
        internal Button AMItemFilter = new Button { Name = "AMItemFilter" };
        internal Button RMItemFilter = new Button { Name = "RMItemFilter" };
        internal StackPanel RemarkCommandMenuPanel = new StackPanel { Name = "RemarkCommandMenuPanel" };
        internal Button UndoRemarkChangeButton = new Button { Name = "UndoRemarkChangeButton" };
        internal Button RedoRemarkChangeButton = new Button { Name = "RedoRemarkChangeButton" };
        internal Button RemoveRemarkButton = new Button { Name = "RemoveRemarkButton" };
        internal Button CloseRemarkButton = new Button { Name = "CloseRemarkButton" };
        internal ListView RemarkListView = new ListView { Name = "RemarkListView" };
        internal Border OpenRemarkItemView = new Border { Name = "OpenRemarkItemView" };
        internal TextBox ActiveRemarkTextBox = new TextBox { Name = "ActiveRemarkTextBox" };

        /// <summary>
        /// Sets the page's Name and its self-reference, then attaches every handler with +=. Each
        /// call adds another subscription, so running this twice would make each handler fire twice
        /// per event. Handlers are shared across controls: DisplaySwitch_Tapped serves every box
        /// switch, TextBox_PressKey serves the description and both scale edits, and the hover
        /// handlers each serve a whole button group.
        /// </summary>
        public void InitializeComponent()
        {
            SeatMatMeasurementPage = this;
            Name = "SeatMatMeasurementPage";

            FileDescription.GotFocus += FileDescription_ChangeStarted;
            FileDescription.LostFocus += FileDescription_ChangeFinished;
            FileDescription.PreviewKeyDown += TextBox_PressKey;
            FileDescription.TextChanged += FileDescription_TextChanged;

            ScanRateOptionButton.Click += ScanRateOption_Click;
            ScanRateOptionButton.MouseEnter += BlinkingCmdBarButton_MouseEnter;
            ScanRateOptionButton.MouseLeave += BlinkingCmdBarButton_MouseLeave;
            MinScanRateButton.Click += MinScanRateButton_Click;
            MaxScanRateButton.Click += MaxScanRateButton_Click;
            CalibrateButton.Click += CalibrateButton_Click;
            ExportCsvDataButton.Click += ExportCsvDataButton_Click;

            LiveViewButton.Click += LiveViewButton_Click;
            LiveViewButton.MouseEnter += BlinkingCmdBarButton_MouseEnter;
            LiveViewButton.MouseLeave += BlinkingCmdBarButton_MouseLeave;
            DownloadRecordDataButton.Click += DownloadRecordDataButton_Click;
            DownloadRecordDataButton.MouseEnter += BlinkingCmdBarButton_MouseEnter;
            DownloadRecordDataButton.MouseLeave += BlinkingCmdBarButton_MouseLeave;
            HistoryViewButton.Click += HistoryViewButton_Click;
            HistoryViewButton.MouseEnter += BlinkingCmdBarButton_MouseEnter;
            HistoryViewButton.MouseLeave += BlinkingCmdBarButton_MouseLeave;
            RecordDataButton.Click += RecordDataButton_Click;
            RecordDataButton.MouseEnter += BlinkingCmdBarButton_MouseEnter;
            RecordDataButton.MouseLeave += BlinkingCmdBarButton_MouseLeave;

            RecordButtonOption.KeyDown += RecordButtonOption_KeyDown;
            RecordButtonOption.MouseLeftButtonDown += RecordButtonOption_MouseLeftButtonDown;
            RecordButtonOption.IsMouseDirectlyOverChanged += RecordButtonOptionTooltip_IsMouseDirectlyOverChanged;
            MinRecordTimeButton.Click += MinRecordTimeButton_Click;
            MaxRecordTimeButton.Click += MaxRecordTimeButton_Click;
            ExportRecDataButton.Click += ExportRecDataButton_Click;
            CmdDeleteRecordButton.Click += RemoveRecordButton_Click;
            CmdCloseRecordButton.Click += CloseRecordButton_Click;
            CmdCloseLiveViewButton.Click += CloseLiveViewButton_Click;
            HardwareLoggingConsoleButton.Click += HardwareLoggingConsoleButton_Click;
            MoreButton.Click += MoreButton_Click;

            RefreshConnectionButton.Click += RefreshConnectionButton_Click;
            DevHeadlineGrid.PreviewMouseLeftButtonDown += DevHeadlineGrid_PreviewMouseLeftButtonDown;
            RefreshDevRecordListButton.Click += RefreshDevRecordListButton_Click;
            DevRecordListView.IsVisibleChanged += DevRecordListView_IsVisibleChanged;
            DevRecordListView.SelectionChanged += DevRecordListView_SelectionChanged;
            RemoveRecordButton.Click += RemoveRecordButton_ClickAsync;
            StartLiveViewButton.Click += StartLiveViewButton_ClickAsync;
            DownloadRecordButton.Click += DownloadRecordButton_ClickAsync;

            Border dbRecordListBorder = new Border();
            dbRecordListBorder.PreviewMouseLeftButtonDown += DBRecordListGrid_PreviewMouseLeftButtonDown;

            RefreshDBRecordListButton.Click += RefreshDBRecordListButton_Click;
            DBRecordListView.IsVisibleChanged += DBRecordListView_IsVisibleChanged;
            DBRecordListView.SelectionChanged += DBRecordListView_SelectionChanged;
            DeleteRecordButton.Click += DeleteRecordButton_ClickAsync;
            ExportRecordButton.Click += ExportRecordButton_ClickAsync;
            CompareRecordButton.Click += CompareRecordButton_ClickAsync;
            OpenRecordButton.Click += OpenRecordButton_ClickAsync;

            DebugInfoBoxSwitch.Click += DisplaySwitch_Tapped;
            VisualizationSwitch.Click += DisplaySwitch_Tapped;

            Button interpolationModeButton = new Button();
            interpolationModeButton.Click += InterpolationModeButton_Click;
            Button setNSupportButton = new Button();
            setNSupportButton.Click += SetNSupportButton_Click;

            MinScaleValueEdit.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(LimitInput_Error));
            MinScaleValueEdit.PreviewKeyDown += TextBox_PressKey;
            MinScaleValueEdit.GotKeyboardFocus += ScaleValueEdit_ManipulationStarted;
            HeatMapScaleRect.SizeChanged += HeatMapRampImg_SizeChanged;
            MaxLimiterPosition.Loaded += MaxLimiterPosition_Loaded;
            MaxScaleValueEdit.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(LimitInput_Error));
            MaxScaleValueEdit.PreviewKeyDown += TextBox_PressKey;
            MaxScaleValueEdit.GotKeyboardFocus += ScaleValueEdit_ManipulationStarted;

            Button_ScaleColorSetting0.Click += ScaleColorSettingButton_Click;
            Button_ScaleColorSetting0.MouseEnter += Button_ScaleColorSetting_MouseEnter;
            Button_ScaleColorSetting0.MouseLeave += Button_ScaleColorSetting_MouseLeave;
            Button_ScaleColorSetting1.Click += ScaleColorSettingButton_Click;
            Button_ScaleColorSetting1.MouseEnter += Button_ScaleColorSetting_MouseEnter;
            Button_ScaleColorSetting1.MouseLeave += Button_ScaleColorSetting_MouseLeave;
            Button_ScaleColorSetting2.Click += ScaleColorSettingButton_Click;
            Button_ScaleColorSetting2.MouseEnter += Button_ScaleColorSetting_MouseEnter;
            Button_ScaleColorSetting2.MouseLeave += Button_ScaleColorSetting_MouseLeave;

            SetReferenceMarkerModeButton.Click += SetMarkerMode_Click;
            SetReferenceMarkerModeButton.MouseEnter += VisualizationCommandBarButton_MouseEnter;
            SetReferenceMarkerModeButton.MouseLeave += VisualizationCommandBarButton_MouseLeave;
            RotateButton.Click += RotateButton_Click;
            RotateButton.MouseEnter += VisualizationCommandBarButton_MouseEnter;
            RotateButton.MouseLeave += VisualizationCommandBarButton_MouseLeave;
            SwitchTaraButton.Click += SwitchTaraButton_Click;
            SwitchTaraButton.MouseEnter += VisualizationCommandBarButton_MouseEnter;
            SwitchTaraButton.MouseLeave += VisualizationCommandBarButton_MouseLeave;
            MasspointsButton.Click += MasspointsButton_Click;
            MasspointsButton.MouseEnter += VisualizationCommandBarButton_MouseEnter;
            MasspointsButton.MouseLeave += VisualizationCommandBarButton_MouseLeave;

            SubGridDevice0.MouseLeftButtonDown += FlagMarker_MouseLeftButtonDown;
            ((FrameworkElement)VisCanvasDevice0).Loaded += VisCanvas_Loaded;
            VisualizationToolsSwitch.Click += DisplaySwitch_Tapped;

            SetAnalyseMarkerButton.Click += SetAnalyseMarkerButton_Click;
            CuttingButton_SetStartMarker.Click += CuttingButton_SetStartMarker_Click;
            CuttingButton_SetEndMarker.Click += CuttingButton_SetEndMarker_Click;
            CuttingButton_CreateNewChild.Click += CuttingButton_CreateNewChild_Click;

            AnalyseButton_GaitProfile.Click += AnalyseToolbarButton_Click;
            AnalyseButton_GaitProfile.MouseEnter += AnalyseToolbarButton_MouseEnter;
            AnalyseButton_GaitProfile.MouseLeave += AnalyseToolbarButton_MouseLeave;
            AnalyseButton_MaxPressureFrame.Click += AnalyseToolbarButton_Click;
            AnalyseButton_MaxPressureFrame.MouseEnter += AnalyseToolbarButton_MouseEnter;
            AnalyseButton_MaxPressureFrame.MouseLeave += AnalyseToolbarButton_MouseLeave;
            AnalyseButton_AvgPressureComputed.Click += AnalyseToolbarButton_Click;
            AnalyseButton_AvgPressureComputed.MouseEnter += AnalyseToolbarButton_MouseEnter;
            AnalyseButton_AvgPressureComputed.MouseLeave += AnalyseToolbarButton_MouseLeave;
            AnalyseButton_DiffPressureComputed.Click += AnalyseToolbarButton_Click;
            AnalyseButton_DiffPressureComputed.MouseEnter += AnalyseToolbarButton_MouseEnter;
            AnalyseButton_DiffPressureComputed.MouseLeave += AnalyseToolbarButton_MouseLeave;

            ((FrameworkElement)GaitProfileCanvas).Loaded += GaitProfileCanvas_Loaded;
            ((FrameworkElement)GaitProfileCanvas).SizeChanged += GaitProfileCanvas_SizeChanged;
            FramePosition.Loaded += FramePosition_Loaded;
            FramePositionMarker.Loaded += FramePosition_Loaded;
            FramePositionSlider.MouseEnter += FramePositionSlider_OnMouseEnter;
            FramePositionSlider.MouseLeave += FramePositionSlider_OnMouseLeave;
            FramePositionSlider.PreviewMouseLeftButtonDown += FramePositionSlider_PreviewMouseLeftButtonDown;
            TimeKeyLabel.MouseEnter += TimeKeyLabel_MouseEnter;
            TimeKeyLabel.MouseLeave += TimeKeyLabel_MouseLeave;
            TimeKeyLabel.PreviewMouseLeftButtonDown += TimeKeyLabel_PreviewMouseLeftButtonDown;
            PlayPauseButton.Click += PlayPauseButton_Click;
            ((FrameworkElement)ChartPreviewCanvas).Loaded += ChartPreview_Loaded;

            OverallFrameStatisticSwitch.Click += DisplaySwitch_Tapped;
            StatisticBoxLiveColumnLabel.MouseEnter += PivotHeaderText_MouseEnter;
            StatisticBoxLiveColumnLabel.MouseLeave += PivotHeaderText_MouseLeave;
            StatisticBoxLiveColumnLabel.KeyDown += PivotHeaderText_KeyDown;
            StatisticBoxLiveColumnLabel.PreviewMouseLeftButtonDown += PivotHeaderText_PreviewMouseLeftButtonDown;
            StatisticBoxOverallColumnLabel.MouseEnter += PivotHeaderText_MouseEnter;
            StatisticBoxOverallColumnLabel.MouseLeave += PivotHeaderText_MouseLeave;
            StatisticBoxOverallColumnLabel.KeyDown += PivotHeaderText_KeyDown;
            StatisticBoxOverallColumnLabel.PreviewMouseLeftButtonDown += PivotHeaderText_PreviewMouseLeftButtonDown;

            Button currentDiffValuesDisplayModeButton = new Button();
            currentDiffValuesDisplayModeButton.Click += DiffValuesDisplayMode_Click;
            Button overallDiffValuesDisplayModeButton = new Button();
            overallDiffValuesDisplayModeButton.Click += DiffValuesDisplayMode_Click;

            LiveToolsSwitch.Click += DisplaySwitch_Tapped;
            LiveToolButton_SetLiveMarker.Click += LiveToolButton_SetLiveMarker_Click;
            UndoLiveMarkerChangeButton.Click += UndoLiveMarkerChangeButton_Click;
            RedoLiveMarkerChangeButton.Click += RedoLiveMarkerChangeButton_Click;
            RemoveLiveMarkerButton.Click += LiveMarkerItemRemove_Clicked;
            CloseLiveMarkerButton.Click += LiveMarkerItemClose_Clicked;
            LiveMarkerListView.SelectionChanged += LiveMarkerListView_OnSelectionChanged;
            ActiveLiveMarkerTextBox.LostFocus += LiveMarker_LostFocus;
            ActiveLiveMarkerTextBox.TextChanged += LiveMarkerTextBox_TextChanged;

            CalibrationWizardSwitch.Click += CalibrationWizardCancelButton_Clicked;
            Step0.PreviewMouseLeftButtonDown += CalibNav_Tapped;
            Step0.MouseEnter += CalibNav_PointerEntered;
            Step0.MouseLeave += CalibNav_PointerExited;
            Step1.PreviewMouseLeftButtonDown += CalibNav_Tapped;
            Step1.MouseEnter += CalibNav_PointerEntered;
            Step1.MouseLeave += CalibNav_PointerExited;
            Step2.PreviewMouseLeftButtonDown += CalibNav_Tapped;
            Step2.MouseEnter += CalibNav_PointerEntered;
            Step2.MouseLeave += CalibNav_PointerExited;
            Step3.PreviewMouseLeftButtonDown += CalibNav_Tapped;
            Step3.MouseEnter += CalibNav_PointerEntered;
            Step3.MouseLeave += CalibNav_PointerExited;

            CompareRMBoxSwitch.Click += DisplaySwitch_Tapped;
            CompareRMContentGrid.SizeChanged += CompareRMContentGrid_SizeChanged;

            Button addCompareMarkerPairButton = new Button();
            addCompareMarkerPairButton.Click += AddCompareMarkerPairButton_Click;

            RemarksBoxSwitch.Click += DisplaySwitch_Tapped;
            NoteItemFilter.Click += ItemFilter_Click;
            LMItemFilter.Click += ItemFilter_Click;
            AMItemFilter.Click += ItemFilter_Click;
            RMItemFilter.Click += ItemFilter_Click;
            UndoRemarkChangeButton.Click += UndoRemarkChangeButton_Click;
            RedoRemarkChangeButton.Click += RedoRemarkChangeButton_Click;
            RemoveRemarkButton.Click += RemarkItemRemove_Clicked;
            CloseRemarkButton.Click += RemarkItemClose_Clicked;
            RemarkListView.KeyUp += RemarkListView_KeyUp;
            ActiveRemarkTextBox.PreviewKeyDown += ActiveRemarkTextBox_PreviewKeyDown;
            ActiveRemarkTextBox.LostFocus += RecordRemarks_LostFocus;
            ActiveRemarkTextBox.TextChanged += RemarkTextBox_TextChanged;
        }

        #endregion

    }
}

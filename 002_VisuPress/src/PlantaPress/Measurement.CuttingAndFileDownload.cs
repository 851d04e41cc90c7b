/*
 * Implements two features of the measurement page: cutting a range of frames out of the current
 * record into a new child record, and downloading selected files from the connected device. For
 * cutting, the start and end frame properties use -1 to mean unset. Their setters rebuild the cut
 * markers in the main and preview charts. The click handlers fill the frames from CurrentFrame and
 * swap them so the start never lies after the end. The create handler then extracts, saves and
 * optionally opens the child record. For downloading, a selection screen is filled with device
 * record files, plus hardware log files if enabled, sorted newest first. Its Load result drives
 * StartFileDowload, which handles one file at a time: it asks how to treat records that already
 * exist locally, starts the transfer on a background task and blocks on
 * SignalEvent_DownloadAndSaveRecordFinished before moving to the next file.
 */
using Direct2D.Controls.Charts;
using Helpers;
using Helpers.Extensions;
using Microsoft.Web.WebView2.Wpf;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using FtdiCommunication;
using Microsoft.Win32;
using Newtonsoft.Json;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPressPlugins;
using VisuPress.PlantaPress;
using VisuPress.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO.Compression;
using System.Windows.Media;
using System.Windows.Documents;
using System.ServiceModel;
using System.Diagnostics;
using System.Xaml;
using System.Windows.Threading;


namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase
                                , IVisuPressPage
                                , ITranslation
                                , ILoadFiles
                                , ISupportDataVisualization2Plugin
                                , ISupportDataVisualizationPlugin
                                , ISupportGeneralStatisticData2Plugin
                                , ISupportGeneralStatisticDataPlugin
                                , ISupportPageMenuIntegrationPlugin
                                , ISupportMasterDataOperationPlugin
                                , ISupportRecordDataOperationPlugin
                                , ISupportRecordDataComparisionPlugin


    {
        #region Charts
        #region Content

        #region MarkerUpdating

        /// <summary>
        /// Rebuilds the cut markers from m_nCuttingStartFrame and m_nCuttingEndFrame, and is called
        /// by both frame setters after the new value is stored. A frame of 0 or more writes marker
        /// "C0" (start) or "C1" (end) into both the main and the preview dictionaries. A negative
        /// frame removes that marker and also the "C0-C1" area, because an area needs both ends.
        /// Both branches run on every call, so setting the start while an end already exists also
        /// rebuilds the area in the end branch.
        /// </summary>
        private void UpdateCuttingMarkers()
        {
            //Cutting frame Start Marker
            if (m_nCuttingStartFrame >= 0)
            {
                // The main-chart marker and the preview marker below differ only in font size (16
                // here, 10 in the preview). FindResource throws if the colour key is missing from
                // the resources.
                MarkerPoint cutPointStart = new MarkerPoint()
                {
                    DoRender = true,
                    Label = ((char)0xEDDA).ToString(),
                    ToolTip = Properties.PlantaPressMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)this.FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2.0f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };
                // Indexer assignment adds or replaces, so repeated calls keep a single "C0" entry
                // instead of stacking markers.
                m_dictCuttingChartMarkers["C0"] = cutPointStart;


                MarkerPoint cutPreviewPointStart = new MarkerPoint()
                {
                    DoRender = true,
                    Label = ((char)0xEDDA).ToString(),
                    ToolTip = Properties.PlantaPressMeasurementPage.ChartCutMarkerStartLabel,
                    Index = m_nCuttingStartFrame,
                    Color = ((SolidColorBrush)this.FindResource("GaitProfileChart.CutMarkerStartColor")).Color,
                    Thickness = 2.0f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };
                m_dictCuttingPreviewChartMarkers["C0"] = cutPreviewPointStart;
            }
            else
            {
                // Clearing the start must also drop the area, whose StartIndex would otherwise
                // still point at the old frame.
                if (m_dictCuttingChartMarkers.ContainsKey("C0"))
                {
                    m_dictCuttingChartMarkers.Remove("C0");
                }

                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C0"))
                {
                    m_dictCuttingPreviewChartMarkers.Remove("C0");
                }

                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }

                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }


            //Cutting frame End Marker
            if (m_nCuttingEndFrame >= 0)
            {
                MarkerPoint cutPointEnd = new MarkerPoint()
                {
                    DoRender = true,
                    Label = ((char)0xEDD9).ToString(),
                    ToolTip = Properties.PlantaPressMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)this.FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2.0f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 16
                };
                m_dictCuttingChartMarkers["C1"] = cutPointEnd;


                MarkerPoint cutPreviewPointEnd = new MarkerPoint()
                {
                    DoRender = true,
                    Label = ((char)0xEDD9).ToString(),
                    ToolTip = Properties.PlantaPressMeasurementPage.ChartCutMarkerEndLabel,
                    Index = m_nCuttingEndFrame,
                    Color = ((SolidColorBrush)this.FindResource("GaitProfileChart.CutMarkerEndColor")).Color,
                    Thickness = 2.0f,
                    FontFamily = "Segoe MDL2 Assets",
                    FontSize = 10
                };
                m_dictCuttingPreviewChartMarkers["C1"] = cutPreviewPointEnd;


                // CanCut reads the properties, which return the fields just stored, so the area
                // appears only once both frames are set. Example: start 40, end 150 gives an area
                // over indices 40 to 150.
                if (CanCut)
                {
                    //Area to cut
                    MarkerArea cuttingArea = new MarkerArea()
                    {
                        DoRender = true,
                        Label = Properties.PlantaPressMeasurementPage.ChartCuttingAreaLabel,
                        ToolTip = Properties.PlantaPressMeasurementPage.ChartCuttingAreaTooltip,
                        StartIndex = m_nCuttingStartFrame,
                        EndIndex = m_nCuttingEndFrame,
                        Color = ((SolidColorBrush)this.FindResource("GaitProfileChart.CuttingAreaColor")).Color,
                        FontFamily = "Arial",
                        FontSize = 16
                    };
                    // The same MarkerArea object goes into both dictionaries, so the main and
                    // preview charts share one area instance.
                    m_dictCuttingChartMarkerAreas["C0-C1"] = cuttingArea;
                    m_dictCuttingPreviewChartMarkerAreas["C0-C1"] = cuttingArea;
                }
            }
            else
            {
                // Clearing the end removes its marker in both charts and the shared area,
                // mirroring the start branch.
                if (m_dictCuttingChartMarkers.ContainsKey("C1"))
                {
                    m_dictCuttingChartMarkers.Remove("C1");
                }

                if (m_dictCuttingPreviewChartMarkers.ContainsKey("C1"))
                {
                    m_dictCuttingPreviewChartMarkers.Remove("C1");
                }

                if (m_dictCuttingChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingChartMarkerAreas.Remove("C0-C1");
                }

                if (m_dictCuttingPreviewChartMarkerAreas.ContainsKey("C0-C1"))
                {
                    m_dictCuttingPreviewChartMarkerAreas.Remove("C0-C1");
                }
            }

            // The dictionaries are complete at this point, and these calls hand the markers and
            // then the areas to the charts; skipping them leaves the charts showing stale markers.
            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();
        }
        #endregion MarkerUpdating



        #region Cutting

        /// <summary>
        /// True only when both frames differ from -1. Example: start 120 and end -1 gives false, so
        /// the create button's handler does nothing.
        /// </summary>
        public bool CanCut
        {
            get
            {
                return IsCuttingStartFrameSet && IsCuttingEndFrameSet;
            }
        }

        /// <summary>
        /// -1 is the unset value written by the click handlers and by the setters' callers.
        /// </summary>
        public bool IsCuttingStartFrameSet
        {
            get
            {
                return !(CuttingStartFrame == -1);
            }
        }

        public bool IsCuttingEndFrameSet
        {
            get
            {
                return !(CuttingEndFrame == -1);
            }
        }


        /// <summary>
        /// Returns one of two status glyphs for the start button, depending on whether the start
        /// frame is set.
        /// </summary>
        public string CuttingButton_StartMarkerStatusSymbol
        {
            get
            {
                return IsCuttingStartFrameSet ? ((char)0xE77A).ToString() : ((char)0xE840).ToString(); 
            }
        }

        /// <summary>
        /// Same choice as the start symbol, driven by the end frame.
        /// </summary>
        public string CuttingButton_EndMarkerStatusSymbol
        {
            get
            {
                return IsCuttingEndFrameSet ? ((char)0xE77A).ToString() : ((char)0xE840).ToString();
            }
        }

        /// <summary>
        /// The setter does not compare the value with the end frame; ordering is kept only by the
        /// click handlers. Every set, even to the same value, rebuilds the markers and raises
        /// change notifications for the frame, its button symbol and CanCut, so bound controls
        /// refresh together.
        /// </summary>
        public int CuttingStartFrame
        {
            get
            {
                return m_nCuttingStartFrame;
            }
            set
            {
                m_nCuttingStartFrame = value;

                UpdateCuttingMarkers();
                NotifyPropertyChanged(nameof(CuttingStartFrame));
                NotifyPropertyChanged(nameof(CuttingButton_StartMarkerStatusSymbol));
                NotifyPropertyChanged(nameof(CanCut));

            }
        }
        /// <summary>
        /// Mirrors CuttingStartFrame: store, rebuild the markers, then notify the frame, the end
        /// symbol and CanCut.
        /// </summary>
        public int CuttingEndFrame
        {
            get
            {
                return m_nCuttingEndFrame;
            }
            set
            {
                m_nCuttingEndFrame = value;

                UpdateCuttingMarkers();
                NotifyPropertyChanged(nameof(CuttingEndFrame));
                NotifyPropertyChanged(nameof(CuttingButton_EndMarkerStatusSymbol));
                NotifyPropertyChanged(nameof(CanCut));
            }
        }

        /// <summary>
        /// Toggles the start marker: a set start is cleared to -1, an unset one takes CurrentFrame.
        /// If the new start lies after an existing end, the two are swapped through the setters.
        /// Example: end 80, current 200 gives start 200, then start 80 and end 200. The markers are
        /// rebuilt on each of those three assignments.
        /// </summary>
        private void CuttingButton_SetStartMarker_Click(object sender, RoutedEventArgs e)
        {
            if (IsCuttingStartFrameSet)
            {
                CuttingStartFrame = -1;
            }
            else
            {
                CuttingStartFrame = CurrentFrame;
                if ((CuttingEndFrame >= 0) && (CuttingStartFrame > CuttingEndFrame))
                {
                    int changeHelper = CuttingStartFrame;
                    CuttingStartFrame = CuttingEndFrame;
                    CuttingEndFrame = changeHelper;
                }
            }
        }

        /// <summary>
        /// Mirror of the start handler. Example: start 150, current frame 40 gives end 40, then the
        /// swap yields start 40 and end 150. A start of -1 skips the swap, so an end alone is never
        /// reordered.
        /// </summary>
        private void CuttingButton_SetEndMarker_Click(object sender, RoutedEventArgs e)
        {
            if (IsCuttingEndFrameSet)
            {
                CuttingEndFrame = -1;
            }
            else
            {
                CuttingEndFrame = CurrentFrame;
                if ((CuttingStartFrame >= 0) && (CuttingStartFrame > CuttingEndFrame))
                {
                    int changeHelper = CuttingStartFrame;
                    CuttingStartFrame = CuttingEndFrame;
                    CuttingEndFrame = changeHelper;
                }
            }
        }

        /// <summary>
        /// Progress callback handed to ExtractChildRecordData. It formats the percentage into the
        /// same resource string the wait screen opens with.
        /// </summary>
        public async Task ShowCreateChildRecordDataPercent(int percentLoaded)
        {
            await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), percentLoaded), 0, null);
        }

        /// <summary>
        /// Runs only when CanCut holds. It shows a wait screen, extracts the frames between the two
        /// markers into a new PlantaPressDataRecord, saves it, and clears the markers whether or
        /// not anything was saved. The follow-up dialog and list reload happen only after a
        /// successful save.
        /// </summary>
        private async void CuttingButton_CreateNewChild_Click(object sender, RoutedEventArgs e)
        {
            bool bRes = false;
            if (CanCut)
            {
                try
                {
                    // Opens the wait screen at 0 percent; ShowCreateChildRecordDataPercent then
                    // updates the same message during extraction.
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMsg_CreateChildRecord"), 0), 0, null);

                    //Extract child record data
                    PlantaPressDataRecord newChildRecordData = await MatrixSensorDataRecordBase.ExtractChildRecordData<PlantaPressDataRecord>(CurrentDataRecord, CuttingStartFrame, CuttingEndFrame, new PercentProgressCallback(this.ShowCreateChildRecordDataPercent));
                    // A null extraction result leaves bRes false, so no save and no dialog happen,
                    // but the markers are still reset below.
                    if(newChildRecordData!=null)
                    {
                        //Set default description
                        if ((newChildRecordData.RecordDescription == null) || (newChildRecordData.RecordDescription == ""))
                        {
                            newChildRecordData.RecordDescription = newChildRecordData.GetRecordInfoString();
                        }

                        //Save child record data
                        bRes = await SaveChildRecordDataAsync(newChildRecordData);
                    }


                    //Clear cutting start and end marker
                    ResetCutting();



                    // The record list is reloaded only on a successful save, in both the dialog
                    // branch and the silent branch.
                    if (bRes)
                    {
                        // When the "don't show again" flag is false, the user is asked whether to
                        // open the new child. The record list is reloaded before the answer is
                        // acted on, whatever the answer is.
                        if (Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord==false)
                        {
                            //Show switch child record dialog and reload master data and record list
                            MessageDialogEx SwitchToNewChildRecordDialog = new MessageDialogEx(
                                        GetPageStringResource("SwitchToNewChildRecordDialogText"),
                                        GetPageStringResource("SwitchToNewChildRecordDialogTitle"),
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Question,
                                        MessageBoxResult.Yes,
                                        GetPageStringResource("DontShowAgain_SwitchToNewChildRecordText"),
                                        false
                                    );
                            MessageBoxResult msgBxRes = await SwitchToNewChildRecordDialog.ShowAsync();


                            //Reload all required data
                            await InitRecordList(false);


                            //Switch to created child record
                            if (msgBxRes == MessageBoxResult.Yes)
                            {
                                // An empty LastSavedAsPath means there is no file to open, and the
                                // current record stays loaded. Choosing Yes resets the flag to
                                // false, so the checkbox is stored only with a No answer.
                                if (newChildRecordData.LastSavedAsPath != "")
                                {
                                    bRes = await LoadRecordFileAsync(newChildRecordData.LastSavedAsPath);
                                    Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord = false;
                                }
                            }
                            else
                            {
                                // Only a No answer persists the checkbox, so "don't show again"
                                // makes later cuts take the silent branch that stays on the
                                // current record.
                                Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord = SwitchToNewChildRecordDialog.CheckboxChecked;
                                //Reload remarks for current record
                                await LoadRemarkListFromCurrentDataRecord();
                            }
                        }
                        else
                        {
                            //Reload all required data
                            await InitRecordList(false);
                            //Reload remarks for current record (same record)
                            await LoadRemarkListFromCurrentDataRecord();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown; the finally block hides the wait
                    // screen on every path.
                    await Logger.LogExceptionAsync("CuttingButton_CreateNewChild_Click(...) failed!", ex);
                }
                finally
                {
                    HideWaitScreen(false);
                }
            }
        }

        /// <summary>
        /// Returns false without saving when no master data is loaded or the record is null. With
        /// the database server enabled, the record is saved only if the server is found. The key is
        /// account, parent and record id joined by "/", for example "A17/R1/R2". If the server is
        /// enabled but not found, false is returned and no local file is written. Without the
        /// server, a filename is built from the record's original timestamp in local time.
        /// </summary>
        private async Task<bool> SaveChildRecordDataAsync(PlantaPressDataRecord childRecordData)
        {
            bool bSaved = false;

            if (CurrentMasterData == null)
            {
                return false;
            }
            if (childRecordData == null)
            {
                return false;
            }

            if (VisuPressApp.UseDataBaseServer)
            {
                //If Server connected save child directly on database
                if (VisuPressApp.IsDataBaseServerFound)
                {
                    string currentAccountId = CurrentMasterData.AccountNumber;
                    string parentRecordId = childRecordData.ParentRecordId;
                    string currentRecordId = childRecordData.RecordId;

                    // The database save passes true as the last argument, while the file path
                    // below passes false.
                    bSaved = await SaveRecordFileAsync(childRecordData, currentAccountId + "/" + parentRecordId + "/" + currentRecordId, true);
                }
            }
            else
            {
                string FilenameToUse = RecordInfo.CreateRecordFilename(childRecordData.OriginalTimeStamp.Value.AsLocalTime());
                bSaved = await SaveRecordFileAsync(childRecordData, FilenameToUse, false);
            }

            return bSaved;
        }

        #endregion Cutting
        #endregion Content
        #endregion Charts

        #region ILoadFilesPlugin Implementation
        /// <summary>
        /// Hides the cutting command bar for child records, so a child cannot be cut again, and
        /// while comparison mode is running or starting. It is visible in every other case,
        /// including when no record is loaded.
        /// </summary>
        public Visibility CmdBarCuttingPanelVisibility
        {
            get
            {
                return (CurrentDataRecord != null) && (CurrentDataRecord.IsChildRecord)
                    ? Visibility.Collapsed
                    : 
                        ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting) 
                            ? Visibility.Collapsed 
                            : Visibility.Visible);
            }
        }

        #region Load Device Files
        /// <summary>
        /// Loads the selectable list of record files
        /// </summary>
        /// <returns></returns>
        private async Task<bool> StartLoadRecordDataSelection()
        {
            // Opens the selection screen with two callbacks: InitDownloadRecordDataSelection fills
            // it, and SelectionFinishedForDownload handles the button the user pressed.
            return await ShowDownloadSelection(this.InitDownloadRecordDataSelection, this.SelectionFinishedForDownload);
        }

        /// <summary>
        /// Returns null when there is no connection manager. Otherwise it lists record files from
        /// the device's records folder and, if enabled in settings, system log files from the
        /// configured folder and extension. The combined list is sorted newest first by
        /// TimestampUTC and returned as object to fit the selection callback.
        /// </summary>
        private async Task<object> InitDownloadRecordDataSelection()
        {
            if (ConnectionManager == null)
                return null;

            var lstResultFiles = await GetDeviceFileList(ConnectionManager.Record.RecordsFolderOnDevice, DevRecordListWaitScreen);
            if (Properties.Settings.Default.ShowHardwareLogFiles)
            {
                lstResultFiles.AddRange(await GetDeviceSystemFileList(Properties.Settings.Default.HardwareLogFilesFolder, Properties.Settings.Default.HardwareLogFilesExtension, DevRecordListWaitScreen));
            }


            return lstResultFiles.OrderByDescending(x => x.TimestampUTC).ToList();
        }

        /// <summary>
        /// Progress handler for file transfers; it writes the percentage into the main window's
        /// wait screen message.
        /// </summary>
        private async Task OnProgressFileTransferData(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, string filename, int percentDone)
        {
            await TackMainWindow.ChangeWaitScreenMessage(string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_ReadFileData, percentDone), -1, null);
        }

        /// <summary>
        /// Returns the field itself, not a copy, so StartFileDowload's Clear on this property
        /// empties the list from the previous run.
        /// </summary>
        public List<DeviceFileInfo> DownloadFileList
        {
            get
            {
                return m_lstDownloadFiles;
            }
        }
        /// <summary>
        /// Index of the file the download loop is handling. After a full loop it equals the file
        /// count; after an abort it points at the file being handled when the abort was noticed.
        /// </summary>
        public int CurrentDownloadFileIndex
        {
            get
            {
                return m_CurrentDownloadFileIndex;
            }
        }

        /// <summary>
        /// Passed to the wait screen as its abort callback. It only requests cancellation on the
        /// connection manager; the download loop notices it after the current wait returns.
        /// </summary>
        public void FileDownloadAbortedByUser(object sender, string optionalFileTransferId)
        {
            if (ConnectionManager != null)
            {
                ConnectionManager.Measure.CancelListeningData();
                ConnectionManager.Record.CancelProcessingDownloadData();
            }
        }
        #endregion Load Device Files

        #region File Download


        /// <summary>
        /// Downloads the given files one after another and returns false if any file failed or the
        /// preconditions are not met. The result may still be true when an exception was logged.
        /// The wait screen is hidden and the selection screen refreshed on every exit.
        /// </summary>
        protected async Task<bool> StartFileDowload(List<DeviceFileInfo> lstDeviceFileInfos)
        {
            bool bResAll = true;
            try
            {
                //Show wait screen and abort download when wait screen abort button is clikced
                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_HandleDownload, 0, FileDownloadAbortedByUser);


                // Empties the previous run's list through the property before the field is
                // replaced below.
                DownloadFileList.Clear();

                #region MainForm specific Code - Start file download - parallel file download
                // Success states are added per file by the download side and by the skip path
                // below. Their indexes line up with m_lstDownloadFiles, which the summaries rely
                // on.
                DownloadingRecordsSuccessStates.Clear();

                DownloadingRecordsHandleStates.Clear();
                #endregion MainForm specific Code - Start file download - parallel file download

                m_CurrentDownloadFileIndex = 0;

                //Reset states for answering messagebox when overwriting record file
                Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = false;
                // Resetting the remembered overwrite answer here means "don't show again" lasts
                // only for this batch of files.
                Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)MessageBoxResult.None;

                
                // Without a connection manager, a connected device set or a file list, the method
                // returns false; the finally block still runs.
                if ((ConnectionManager != null) && (ConnectionManager.Connection.CurrentConnectedDeviceSet != null) && (lstDeviceFileInfos != null))
                {
                    // Works on a copy, so changes to the caller's list do not affect the loop.
                    m_lstDownloadFiles = new List<DeviceFileInfo>(lstDeviceFileInfos);

                    // Resetting the event first stops a set state left from an earlier run from
                    // releasing the first wait at once.
                    SignalEvent_DownloadAndSaveRecordFinished.Reset();
                    FileDownloadIsAborted = false;

                    m_CurrentDownloadFileIndex = 0;

                    while (m_CurrentDownloadFileIndex < m_lstDownloadFiles.Count)
                    {

                        // Only in multi-file recording mode are existing records queried, and
                        // exactly one handle state is added per file. Otherwise no state is added
                        // and every file is downloaded.
                        if (ThisPage.MultiFileRecordingAllowed)
                        {

                            // Defaults used for files that do not exist locally: overwrite, no
                            // skip.
                            bool doOverwrite = true;
                            bool doSkip = false;

                            // Label and master data text come from the caller's list, which has
                            // the same order as the copy, and are used only for the dialog text.
                            bool recordExists = lstDeviceFileInfos[m_CurrentDownloadFileIndex].RecordExistLocally;
                            string recordLabel = ((PlantaPressDeviceFile)(object)lstDeviceFileInfos[m_CurrentDownloadFileIndex]).RecordLabel;
                            string associatedMasterData = ((PlantaPressDeviceFile)(object)lstDeviceFileInfos[m_CurrentDownloadFileIndex]).MasterDataShortString;


                            if (recordExists)
                            {
                                // The user is asked for each existing record until the checkbox is
                                // ticked; after that the stored answer below is reused for the
                                // rest of the batch.
                                if (Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite == false)
                                {
                                    MessageDialogEx QuerySaveRecordOverwriteDialog = new MessageDialogEx(
                                                String.Format(GetPageStringResource("QuerySaveRecordOverwriteDialogText_MultiRecord"), recordLabel, associatedMasterData),
                                                GetPageStringResource("QuerySaveRecordOverwriteDialogTitle"),
                                                MessageBoxButton.YesNoCancel,
                                                MessageBoxImage.Question,
                                                MessageBoxResult.Yes,
                                                GetPageStringResource("DontShowAgain_SaveRecord_OverwriteDataText"),
                                                false
                                    );
                                    // The buttons are relabelled so that Yes means overwrite, No
                                    // means save a copy and Cancel means skip.
                                    QuerySaveRecordOverwriteDialog.ButtonYesText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonOverwriteLabel");
                                    QuerySaveRecordOverwriteDialog.ButtonNoText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSaveCopyLabel");
                                    QuerySaveRecordOverwriteDialog.ButtonCancelText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSkipLabel");

                                    // Any result other than the three handled below keeps the
                                    // defaults (overwrite) and stores nothing.
                                    var msgBxRes = await QuerySaveRecordOverwriteDialog.ShowAsync();
                                    if (msgBxRes == MessageBoxResult.Cancel)
                                    {
                                        doOverwrite = false;
                                        doSkip = true;
                                        // The checkbox and the answer are stored together so the
                                        // else branch can replay the answer for later existing
                                        // records.
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = QuerySaveRecordOverwriteDialog.CheckboxChecked;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)MessageBoxResult.Cancel;
                                    }
                                    else if (msgBxRes == MessageBoxResult.No)
                                    {
                                        doOverwrite = false;
                                        doSkip = false;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = QuerySaveRecordOverwriteDialog.CheckboxChecked;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)msgBxRes;
                                    }
                                    else if (msgBxRes == MessageBoxResult.Yes)
                                    {
                                        doOverwrite = true;
                                        doSkip = false;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = QuerySaveRecordOverwriteDialog.CheckboxChecked;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)msgBxRes;
                                    }
                                }
                                else
                                {
                                    // A remembered Cancel skips later existing records, Yes
                                    // overwrites them and No saves a copy.
                                    if ((uint)MessageBoxResult.Cancel == Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        doOverwrite = false;
                                        doSkip = true;
                                    }
                                    else if ((uint)MessageBoxResult.Yes == Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        doOverwrite = true;
                                    }
                                    else if ((uint)MessageBoxResult.No == Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        doOverwrite = false;
                                    }
                                }
                            }

                            // Exactly one state is added per file in this mode, so Last() below
                            // refers to the current file.
                            if (doSkip)
                            {
                                DownloadingRecordsHandleStates.Add(DownloadHandleState.Skip);
                            }
                            else
                            {
                                DownloadingRecordsHandleStates.Add(
                                    doOverwrite ? DownloadHandleState.Overwrite : DownloadHandleState.SaveCopy);
                            }
                        }


                        // The whole start-and-wait sequence for one file runs under
                        // AsyncDownloadQueueLock. WaitForEvent is synchronous here, as a lock
                        // block cannot contain an await.
                        lock (AsyncDownloadQueueLock)
                        {
                            //Start download and save process
                            if (!ThisPage.MultiFileRecordingAllowed || DownloadingRecordsHandleStates.Last() != DownloadHandleState.Skip)
                            {
                                // The background task reads m_CurrentDownloadFileIndex when it
                                // runs, not a captured copy. The index advances only after the
                                // wait below returns. The returned task is not awaited, and
                                // completion is signalled only through the event.
                                Task.Factory.StartNew(async () =>
                                {
                                    if (m_lstDownloadFiles[m_CurrentDownloadFileIndex] is PlantaPressSystemFile)
                                    {
                                        await DownloadSystemFile(m_lstDownloadFiles[m_CurrentDownloadFileIndex]);
                                    }
                                    else
                                    {
                                        // Cleared before each record download; system files leave
                                        // it unchanged.
                                        UserChoiceOpenJustDownloadedFile = false;
                                        if (!await DownloadRecordData(m_lstDownloadFiles[m_CurrentDownloadFileIndex]))
                                        {
                                            // bResAll is captured by the lambda and set false from
                                            // the background thread when DownloadRecordData
                                            // reports failure.
                                            bResAll = false;
                                            // No transfer runs to set the finished event, so it
                                            // is set here to release the wait below.
                                            SignalEvent_DownloadAndSaveRecordFinished.Set();
                                        }
                                    }
                                }
                                , TaskCreationOptions.LongRunning);
                            }
                            else
                            {
                                // A skipped file gets a Canceled success state to keep the indexes
                                // aligned with the file list. DownloadingRecord is cleared, and
                                // the event is set so the wait returns at once.
                                DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Canceled);
                                DownloadingRecord = false;
                                SignalEvent_DownloadAndSaveRecordFinished.Set();
                            }

                            // A span of -1 milliseconds equals Timeout.InfiniteTimeSpan, so this
                            // blocks until the event is set. The skip path, the failed-start path
                            // or the code that finishes the transfer can set it.
                            VisuPressMainWindow.WaitForEvent(SignalEvent_DownloadAndSaveRecordFinished, TimeSpan.FromMilliseconds(-1));

                            // Reset right after the wait so the next file's wait blocks again.
                            SignalEvent_DownloadAndSaveRecordFinished.Reset();

                            // An abort is checked only between files. Cancellation reported by the
                            // connection manager also sets FileDownloadIsAborted, so the aborted
                            // summary below runs. The break leaves the index on the current file.
                            if (FileDownloadIsAborted || ConnectionManager.Record.IsListeningForDataCancellationRequested)
                            {
                                FileDownloadIsAborted = true;
                                break;
                            }
                        }


                        // Advancing after the lock is released moves the loop, and the background
                        // task's index, to the next file.
                        m_CurrentDownloadFileIndex++;
                    }

                    // In the aborted summary, only states before m_CurrentDownloadFileIndex are
                    // checked. Example: an abort at index 2 with states [Canceled, Failed, Failed]
                    // lists only file 1; file 2, still in progress, is not reported.
                    if (FileDownloadIsAborted)
                    {
                        string sFilesFailed = "";
                        for (int nIndex = 0; nIndex < DownloadingRecordsSuccessStates.Count; nIndex++)
                        {
                            if (nIndex < m_CurrentDownloadFileIndex)
                            {
                                if (DownloadingRecordsSuccessStates[nIndex] == DownloadFinishedState.Failed)
                                {
                                    bResAll = false;
                                    sFilesFailed += m_lstDownloadFiles[nIndex].FileNameLocal + Environment.NewLine;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        if (sFilesFailed != "")
                        {
                            await new ErrorMessageDialog(Properties.VisuPressMainWindow.DownloadFilesAbortedDialogText + Environment.NewLine + String.Format(Properties.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, sFilesFailed), Properties.VisuPressMainWindow.DownloadFilesAbortedDialogTitle).ShowAsync();
                        }
                        else
                        {
                            // Without failures, an information dialog reports
                            // m_CurrentDownloadFileIndex as the count handled, skipped files
                            // included. It is not shown when IfAll finds every state equal to
                            // Canceled.
                            if (!DownloadingRecordsSuccessStates.ToArray().IfAll(DownloadFinishedState.Canceled))
                            {
                                await new MessageDialog(Properties.VisuPressMainWindow.DownloadFilesAbortedDialogText + Environment.NewLine + String.Format(Properties.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex),
                                    Properties.VisuPressMainWindow.DownloadFilesAbortedDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None).ShowAsync();
                            }
                        }
                    }
                    else
                    {
                        string sFilesFailed = "";

                        // The per-file report is made only when there is one success state per
                        // file. Otherwise only a generic error dialog appears, and only if bResAll
                        // is false or some state is Failed.
                        if (DownloadingRecordsSuccessStates.Count == m_lstDownloadFiles.Count)
                        {
                            for (int nIndex = 0; nIndex < DownloadingRecordsSuccessStates.Count; nIndex++)
                            {
                                if (DownloadingRecordsSuccessStates[nIndex] == DownloadFinishedState.Failed)
                                {
                                    bResAll = false;
                                    sFilesFailed += m_lstDownloadFiles[nIndex].FileNameLocal + Environment.NewLine;
                                }
                            }
                            if (sFilesFailed != "")
                            {
                                await new ErrorMessageDialog(String.Format(Properties.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, sFilesFailed), Properties.VisuPressMainWindow.DownloadFilesFailedDialogTitle).ShowAsync();
                            }
                            else
                            {
                                if (!DownloadingRecordsSuccessStates.ToArray().IfAll(DownloadFinishedState.Canceled))
                                {
                                    // After a full loop, m_CurrentDownloadFileIndex equals the
                                    // list count, so the reported number includes skipped files.
                                    await new MessageDialog(String.Format(Properties.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex), Properties.VisuPressMainWindow.DownloadFilesSuccessDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None).ShowAsync();
                                }
                            }
                        }
                        else
                        {
                            if (!bResAll || ((m_lstDownloadFiles.Count > 0) && (DownloadingRecordsSuccessStates.Count > 0) && DownloadingRecordsSuccessStates.Exists(it => it == DownloadFinishedState.Failed)))
                            {
                                await new ErrorMessageDialog(Properties.VisuPressMainWindow.DownloadFilesFailedDialogText, Properties.VisuPressMainWindow.DownloadFilesFailedDialogTitle).ShowAsync();
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and bResAll is returned as it stood, which may still be
                // true.
                await Logger.LogExceptionAsync("StartFileDowload(...) failed!", ex);
            }
            finally
            {
                // Runs on every exit, including the early false return. The selection screen is
                // refreshed so that files just downloaded drop off the list.
                HideWaitScreen(false);

                //Reload file download list selection screen to remove recently downloaded files
                VisuPressMainWindow.PlantaPress_FileDownloadSelectionScreen.UpdateSelection();
                VisuPressMainWindow.PlantaPress_FileDownloadSelectionScreen.UpdateButtonEnabledState();
            }

            return bResAll;
        }
        #endregion File Download

        /// <summary>
        /// Callback for the selection screen. selectionParameter must be exactly a
        /// FileSelectionResultType and selectionResult exactly a List&lt;DeviceFileInfo&gt;; any
        /// other type is ignored and false is returned. Load starts the download; Remove and
        /// RemoveAndReload call ConnectedDeviceRemoveAllRecords with false and true; Cancel reloads
        /// master data and record states and closes the screen.
        /// </summary>
        private async Task<bool> SelectionFinishedForDownload(object selectionResult, object selectionParameter)
        {
            bool bRes = false;
            try
            {
                FileSelectionResultType LastButtonClicked = FileSelectionResultType.Unknown;
                if ((selectionParameter != null) && (selectionParameter.GetType() == typeof(FileSelectionResultType)))
                {
                    LastButtonClicked = (FileSelectionResultType)selectionParameter;
                }

                if (LastButtonClicked != FileSelectionResultType.Unknown)
                {
                    if (LastButtonClicked == FileSelectionResultType.Load)
                    {
                        if ((selectionResult != null) && (selectionResult.GetType() == typeof(List<DeviceFileInfo>)))
                        {
                            List<DeviceFileInfo> lstSelectedFiles = (List<DeviceFileInfo>)selectionResult;
                            bRes = await StartFileDowload(lstSelectedFiles);
                        }
                    }

                    else if (LastButtonClicked == FileSelectionResultType.Remove)
                    {
                        if ((selectionResult != null) && (selectionResult.GetType() == typeof(List<DeviceFileInfo>)))
                        {
                            List<DeviceFileInfo> lstSelectedFiles = (List<DeviceFileInfo>)selectionResult;
                            //Don't delete local files (the user probably wants to keep them)

                            //Reload List? if user conntinues to manage files, remove already removed files from list
                            bRes = await ConnectedDeviceRemoveAllRecords(lstSelectedFiles, false);
                        }
                    }

                    else if (LastButtonClicked == FileSelectionResultType.RemoveAndReload)
                    {
                        if ((selectionResult != null) && (selectionResult.GetType() == typeof(List<DeviceFileInfo>)))
                        {
                            List<DeviceFileInfo> lstSelectedFiles = (List<DeviceFileInfo>)selectionResult;
                            //Don't delete local files (the user probably wants to keep them, or maybe not?)

                            //Reload List? if user conntinues to manage files, remove already removed files from list
                            bRes = await ConnectedDeviceRemoveAllRecords(lstSelectedFiles, true);
                        }
                    }

                    else if(LastButtonClicked == FileSelectionResultType.Cancel)
                    {
                        //Update master data loaded from database to hold neccessary data for button states
                        await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);
                        //Update loaded records from database marking loaded master data finding file names with out master data part and check them for existence
                        await RefreshHasRecordState();

                        // Only Cancel closes the selection screen; the other buttons leave it open
                        // for further file management.
                        CloseDownloadSelection();
                    }
                }
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("SelectionFinishedForDownload(...) failed!", ex);
            }
            finally
            {
                // Hides the wait screen for every button; on Load, StartFileDowload has already
                // hidden it once.
                HideWaitScreen(false);
            }

            return bRes;
        }
        #endregion ILoadFilesPlugin Implementation
    }

}

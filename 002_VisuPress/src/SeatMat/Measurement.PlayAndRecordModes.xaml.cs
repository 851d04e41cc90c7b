/*
 * Switches the seat-mat measurement page between playback of a stored record and live recording,
 * and back again. StartPlayMode resets the visualization, sets the play-mode controls on the UI
 * dispatcher, and subscribes or unsubscribes the comparison-mode handlers on VisuPressApp
 * depending on whether a comparison is starting or running. It then publishes the record's overall
 * statistics and scale limits through the VisuPressApp proxy and ends by opening the gait-profile
 * analysis. StartRecordMode stores the connected device set on the active patient, connects it,
 * creates a fresh SeatMatDataRecord and starts reading data. StopRecordMode saves the
 * just-downloaded record and loads it back only when saving succeeded; the three methods share
 * CurrentDataRecord, m_IsRecordStopping, MINSCALE/MAXSCALE and the page's enable and visibility
 * flags.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using FtdiCommunication;
using MasterDataComponents;
using MeasuringComponents;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Linq;
using Helpers;
using VisuPress.Logging;
using Direct2D.Controls.Charts;
using VisuPressPlugins;
using Microsoft.Web.WebView2.Core;
using Microsoft.WindowsAPICodePack.DirectX;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;

namespace VisuPress.SeatMat
{
    using VisuPress.DataTransfer;
    /// <summary>
                                               /// Interaktionslogik für Measurement.xaml
                                               /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, IVisuPressPage, ITranslation, ILoadFiles
    {
        /// <summary>
        /// Method for initializing the GUI just before switching to play mode.
        /// Supplementary parameter settings and control settings will then follow automatically.
        /// </summary>
        /// <returns>Success status: <value>true</value> if GUI was initialized successfully, otherwise <value>false</value></returns>
        private async Task<bool> StartPlayMode()
        {
            // Any exception is logged and the method falls through to return false, but the
            // finally block below still widens the scale limits in a reference comparison
            // instance.
            try
            {
                // Runs first, before the play view is built for the current record.
                InitPlaySync();

                // A failed play-view initialization shows an error dialog and hides the wait
                // screen, but execution goes on: the visualization is still reset, and the rest
                // runs whenever IsDataRecordInitialized is true.
                if (!await InitPlayViewForCurrentRecord())

                {
                    await new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"), GetPageStringResource("InitPlayViewFailedDialogTitle")).ShowAsync(false);
                    HideWaitScreen();
                }

                // The reset happens whether or not the play view was initialized, and before the
                // initialized check below.
                await ResetCompleteVisualization(0);

                // Without an initialized record, none of the play-mode setup runs and the method
                // returns false after the finally block.
                if (IsDataRecordInitialized)
                {
                    //Playback with synchronous data export
                    ParallelOptionsLive = null;

                    // InvokeAsync with an async lambda yields a DispatcherOperation whose result
                    // is the lambda's Task; the first await gets that Task and the second waits
                    // for the lambda body to finish, so the player reset below only starts once
                    // all controls have been switched.
                    await await Dispatcher.InvokeAsync(async () =>
                    {
                        // Marks the history view as the active app bar button for playback.
                        await ToggleAppBarButton(HistoryViewButton, ToggleStatus.Toggled);
                        DeviceSetLabelText = CreateDeviceSetLabelText();
                        // The calibration flag is awaited inside the dispatcher block, so it is
                        // set before any of the control states below are applied.
                        await SetCurrentCalibrationFlagAsync();

                        //Handle buttons and visibilities at view switch

                        CurrentPlayMode = PlayMode.Pause;

                        // CurrentPlayMode is set to Pause just before this notification, so the
                        // button text binding reads the paused state when it refreshes.
                        NotifyPropertyChanged("PlayPauseButtonText");

                        // Playback layout: play controls and visualization tools are shown,
                        // deleting and closing the record and both exports are enabled, while
                        // closing the live view and calibrating are disabled.
                        PlayPauseButton.IsEnabled = true;
                        IsPlayControlVisible = true;
                        IsCalibrationWizardVisible = false;
                        IsVisualizationToolsVisible = true;
                        CmdDeleteRecordButton_IsEnabled = true;
                        CmdCloseRecordButton_IsEnabled = true;
                        CmdCloseLiveViewButton_IsEnabled = false;
                        ExportCsvDataButton_IsEnabled = true;
                        ExportRecDataButton_IsEnabled = true;
                        // In playback the auto-scale buttons are hidden but the manual min/max
                        // scale edits stay enabled; record mode disables both.
                        AutoMaxButton.Visibility = Visibility.Hidden;
                        AutoMinButton.Visibility = Visibility.Hidden;
                        MaxScaleValueEdit.IsEnabled = true;
                        MinScaleValueEdit.IsEnabled = true;
                        CalibrateButton_IsEnabled = false;

                        // The statistic row highlighting is reset for both sensor indices, 0 and 1.
                        ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                        ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);
                    }, System.Windows.Threading.DispatcherPriority.DataBind);

                    // Runs after the dispatcher block has completed, so the player starts from the
                    // first frame with the play-mode controls already in place.
                    await ResetPlayerToStart(true);
                    // Center-of-pressure mass points from earlier frames are removed and the COP
                    // diagram overlay is turned off before any frames are shown.
                    ClearCopCtrlsMassPoints();
                    BlendInCOPDiagram = false;

                    // Refreshes the bindings for the record info and for the frame-position and
                    // preview-chart margins, which depend on the record that has just been loaded.
                    NotifyPropertyChanged("GeneralRecordInfo");
                    NotifyPropertyChanged("FramePositionMargin");
                    NotifyPropertyChanged("PreviewChartMargin");

                    // The visualization devices are made visible and refreshed first; the gait
                    // profile and preview charts are then invalidated and redrawn.
                    SetCompleteVisDevVisible();
                    RefreshCompleteVisDev();

                    GaitProfileCanvas.InvalidateVisual();
                    GaitProfileChartCtrl.UpdateContent();
                    ChartPreviewCanvas.InvalidateVisual();
                    ChartPreviewCtrl.UpdateContent();

                    // Pressure unit, cutting range and the measuring-frequency status are reset
                    // for the newly loaded record.
                    UpdatePressureUnit();
                    ResetCutting();
                    RefreshMeasureFreqencyStatusOnGUI();

                    // The loaded filename comes from the record's info string and feeds the
                    // description and tooltip bindings notified next.
                    CurrentLoadedFilename = CurrentDataRecord.GetRecordInfoString();

                    NotifyPropertyChanged("CurrentLoadedRecordDescription");
                    NotifyPropertyChanged("CurrentLoadedRecordDescriptionTooltipText");
                    NotifyPropertyChanged("RemarkLabelText");
                    // Awaited before NeedTabedStatValues is notified, so the calibration state is
                    // refreshed before the statistics tabs are decided.
                    await RefreshIsDevicePairCalibrated();
                    NotifyPropertyChanged("NeedTabedStatValues");

                    // Each handler is removed before it is added; removing a delegate that is not
                    // subscribed does nothing in C#, so calling StartPlayMode twice still leaves
                    // exactly one subscription per event.
                    if (VisuPressApp.IsComparisionModeStarting ||
                        VisuPressApp.IsComparisionModeRunning)
                    {
                        VisuPressApp.AnalyseToolbarButtonPressedForComparision -= VisuPressApp_AnalyseToolbarButtonPressedForComparision;
                        VisuPressApp.AnalyseToolbarButtonPressedForComparision += VisuPressApp_AnalyseToolbarButtonPressedForComparision;
                        VisuPressApp.VisCmdMenuButtonPressedForComparision -= VisuPressApp_VisCmdMenuButtonPressedForComparision;
                        VisuPressApp.VisCmdMenuButtonPressedForComparision += VisuPressApp_VisCmdMenuButtonPressedForComparision;
                        VisuPressApp.IsGuiEnabledStatusChangedForComparision -= VisuPressApp.VisuPressApp_IsGuiEnabledStatusChangedForComparision;
                        VisuPressApp.IsGuiEnabledStatusChangedForComparision += VisuPressApp.VisuPressApp_IsGuiEnabledStatusChangedForComparision;
                        VisuPressApp.NewScaleLimitsReceivedForComparision -= VisuPressApp_NewScaleLimitsReceivedForComparision;
                        VisuPressApp.NewScaleLimitsReceivedForComparision += VisuPressApp_NewScaleLimitsReceivedForComparision;
                        VisuPressApp.NewCurrentStatisticDataReceivedForComparision -= VisuPressApp_NewCurrentStatisticDataReceivedForComparision;
                        VisuPressApp.NewCurrentStatisticDataReceivedForComparision += VisuPressApp_NewCurrentStatisticDataReceivedForComparision;
                        VisuPressApp.NewOverallStatisticDataReceivedForComparision -= VisuPressApp_NewOverallStatisticDataReceivedForComparision;
                        VisuPressApp.NewOverallStatisticDataReceivedForComparision += VisuPressApp_NewOverallStatisticDataReceivedForComparision;
                        VisuPressApp.NotifyReferenceMarkerItemsReceivedForComparision -= VisuPressApp_ReferenceMarkerItemsReceivedForComparision;
                        VisuPressApp.NotifyReferenceMarkerItemsReceivedForComparision += VisuPressApp_ReferenceMarkerItemsReceivedForComparision;
                        VisuPressApp.NotifyReferenceRecordDescriptionAndDateRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyReferenceRecordDescriptionRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyReferenceRecordDescriptionAndDateRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyReferenceRecordDescriptionRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_GetReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_GetReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_GetStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_GetStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyStatisticFramesForReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_GetStatisticFramesForReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyStatisticFramesForReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_GetStatisticFramesForReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin += VisuPressApp_NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin;

                        // On a single-monitor system, only the current-recording instance hides
                        // the navigation menu.
                        if (VisuPressApp.IsSingleMonitorSystem &&
                            VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                        {
                            VisuPressApp.HideNavigationMenu();
                        }
                    }
                    else
                    {
                        // Outside a comparison the comparison handlers are unsubscribed; this is
                        // harmless when they were never subscribed.
                        VisuPressApp.AnalyseToolbarButtonPressedForComparision -= VisuPressApp_AnalyseToolbarButtonPressedForComparision;
                        VisuPressApp.VisCmdMenuButtonPressedForComparision -= VisuPressApp_VisCmdMenuButtonPressedForComparision;
                        VisuPressApp.IsGuiEnabledStatusChangedForComparision -= VisuPressApp.VisuPressApp_IsGuiEnabledStatusChangedForComparision;
                        VisuPressApp.NewCurrentStatisticDataReceivedForComparision -= VisuPressApp_NewCurrentStatisticDataReceivedForComparision;
                        VisuPressApp.NewOverallStatisticDataReceivedForComparision -= VisuPressApp_NewOverallStatisticDataReceivedForComparision;
                        VisuPressApp.NotifyReferenceMarkerItemsReceivedForComparision -= VisuPressApp_ReferenceMarkerItemsReceivedForComparision;
                        VisuPressApp.NotifyReferenceRecordDescriptionAndDateRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyReferenceRecordDescriptionRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyReferenceSensorCountRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyPressureUnitsTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifySerialNumberTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifySensorTypeTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifySensorSizeTextFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyScaleMinimumFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyScaleMaximumFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyIsTaraSelectedInReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_GetReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_GetStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin;
                        VisuPressApp.NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin -= VisuPressApp_NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin;

                        // The single-monitor comparison layout bindings are refreshed so the
                        // comparison columns follow the non-comparison state.
                        NotifyPropertyChanged("SingleMonitorComparingVisibility");
                        NotifyPropertyChanged("RightColumnWidth");
                    }

                    // The comparison-dependent bindings (reference and difference columns, their widths,
                    // the labels) follow the mode this record opens in, also once a comparison has ended.
                    await OnComparisionModeStarted();

                    // The statistics and scale limits below are sent only when a record object
                    // exists.
                    if (CurrentDataRecord != null)
                    {
                        // Publishes device 0's overall statistics: max, min and average pressure,
                        // two zero values, average area, the cm² area multiplied by 100 (12.5
                        // becomes 1250) and the frame count cast to ulong.
                        await VisuPressApp.ProxySend_NotifyNewOverallStatisticData(0,
                            Device0OverallMaxPressure, Device0OverallMinPressure, Device0OverallAvgPressure,
                            0, 0, Device0OverallAvgPressureArea, Device0OverallAvgPressureAreaCM2 * 100, (ulong)CurrentDataRecord.FrameCount);

                        // Sends the record's own scale limits, which the finally block of the
                        // reference instance compares with its MINSCALE and MAXSCALE.
                        await VisuPressApp.ProxySend_NewScaleLimits(CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);

                        // The remark list is loaded from the record only in the current-recording
                        // instance, and only while a comparison is starting or running.
                        if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                        {
                            if (VisuPressApp.IsComparisionModeStarting ||
                                 VisuPressApp.IsComparisionModeRunning)
                            {
                                await LoadRemarkListFromCurrentDataRecord();
                            }
                        }
                    }

                    // With tabbed statistics the live-values column header is selected; otherwise
                    // the statistic tabs are reset.
                    if (NeedTabedStatValues)
                    {
                        OnPivotHeaderSelected(StatisticBoxLiveColumnLabel);
                    }
                    else
                    {
                        ResetStatisticTabs();
                    }

                    // Refreshes the tab visibilities and the comparison label after the tab choice
                    // above.
                    NotifyPropertyChanged("StatsTabLiveValuesVisibility");
                    NotifyPropertyChanged("StatsTabOverallValuesVisibility");

                    NotifyPropertyChanged("ComparisionRecordingLabel");

                    // Display leftover note and marker items
                    m_VisibilityNoteItems = Visibility.Visible;
                    // All four item categories are made visible before the filter buttons are
                    // switched, so the remark list filtered afterwards starts with every category
                    // shown.
                    m_VisibilityLiveMarkerItems = Visibility.Visible;
                    m_VisibilityAnalyseMarkerItems = Visibility.Visible;
                    m_VisibilityReferenceMarkerItems = Visibility.Visible;

                    SwitchFilterButton(NoteItemFilter);
                    SwitchFilterButton(LMItemFilter);
                    SwitchFilterButton(AMItemFilter);
                    SwitchFilterButton(RMItemFilter);

                    // Filtering runs after all four filter buttons have been switched.
                    FilterRemarkListView();

                    // The method's success is whatever opening the gait-profile analysis returns;
                    // the finally block still runs after this return.
                    return await AnalyseToolbarButtonPressed(AnalyseButton_GaitProfile);
                }
            }
            catch (Exception ex)
            {
                // After logging, control goes to the finally block and then to return false.
                await Logger.LogExceptionAsync("StartPlayMode(...) failed unexpected!", ex);
            }
            finally
            {
                // Only the reference instance of a running comparison widens its scale limits with
                // the reference's values: with MINSCALE 5, a reference minimum of 2 gives MINSCALE
                // 2, while 8 or null leaves it at 5.
                if (VisuPressApp.IsComparisionModeRunning &&
                    VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                {
                    float? ftemp = VisuPressApp.ProxySend_GetScaleMinimumFromReference();

                    if (ftemp.HasValue &&
                        ftemp.Value < MINSCALE)
                    {
                        MINSCALE = ftemp.Value;
                    }

                    // The maximum is handled the same way, but it only ever grows: with MAXSCALE
                    // 100, a reference maximum of 120 gives 120 and 90 leaves 100.
                    ftemp = VisuPressApp.ProxySend_GetScaleMaximumFromReference();

                    if (ftemp.HasValue &&
                        ftemp.Value > MAXSCALE)
                    {
                        MAXSCALE = ftemp.Value;
                    }
                }
            }

            // Reached when no record was initialized or when an exception was caught.
            return false;
        }

        /// <summary>
        /// Method for initializing the GUI just before switching to record mode.
        /// Supplementary parameter settings and control settings will then follow automatically.
        /// </summary>
        /// <returns>Success status: <value>true</value> if GUI was initialized successfully, otherwise <value>false</value></returns>
        private async Task<bool> StartRecordMode()
        {
            // Any exception, including a failed cast to HumanPatientData, is logged and the method
            // returns false.
            try
            {
                // The active master data entry is cast to HumanPatientData; its last-used device
                // set is updated only while a device set is connected.
                if (ConnectionManager.Connection.HasCurrentConnectedDeviceSet)
                    ((HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId)).LastUsedDeviceSetId = ConnectionManager.Connection.CurrentConnectedDeviceSet.Id;
                
                // The master data is saved even when the device set id was not updated.
                await ((HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId)).SaveMasterDataAsync();
                //Set up preview and remove last recording
                await ResetCompleteVisualization(0);
                // Remove-then-add keeps a single subscription; removing a newly created delegate
                // works because delegates compare equal by target and method.
                ConnectionManager.Connection.OnDisturbedCommunication -= new NotifyDisturbedCommunication(ConnectionManager_OnDisturbedCommunication);
                ConnectionManager.Connection.OnDisturbedCommunication += new NotifyDisturbedCommunication(ConnectionManager_OnDisturbedCommunication);

                // When the connection fails, nothing below runs: the controls are left unchanged
                // and the method returns false.
                if (await ConnectionManager.Connection.ConnectCurrentDeviceSet(true))
                {
                    UpdatePressureUnit();

                    // The calibration state is refreshed after connecting and before the new
                    // record is built from the connected device set's sensor count, the patient's
                    // id and account number, and the current m_MinNmScale/m_MaxNmScale.
                    await RefreshIsDevicePairCalibrated();

                    //Initialize data record
                    CurrentDataRecord = new SeatMatDataRecord(
                                ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount,
                                CurrentMasterData.Id, CurrentMasterData.AccountNumber, m_MinNmScale, m_MaxNmScale,
                                (DeviceSetInfo_SeatMat)ConnectionManager.Connection.CurrentConnectedDeviceSet, "");

                    // Marks the record button as the active app bar button for the running
                    // recording.
                    await ToggleAppBarButton(RecordDataButton, ToggleStatus.Toggled);

                    DeviceSetLabelText = CreateDeviceSetLabelText();

                    // For each device slot with a timestamp string, the hex string is converted
                    // using the device's endianness; each valid conversion overwrites the same
                    // OriginalTimeStamp, so if slots 0 and 1 are both valid, slot 1's value
                    // remains.
                    for (int deviceSlot = 0; deviceSlot < RecordTimestampHexStringForLiveMarker.Length; deviceSlot++)
                    {
                        if (RecordTimestampHexStringForLiveMarker[deviceSlot] != null)
                        {
                            byte[] convTimestampData = TransferData.HexStringToByteArray(RecordTimestampHexStringForLiveMarker[deviceSlot],
                                                                                         ConnectionManager.DeviceSetup.CommunicationEndianess);

                            // A timestamp is applied only when the conversion gave bytes and the
                            // fast data record is initialized; otherwise the slot is skipped.
                            if (convTimestampData != null &&
                                convTimestampData.Length > 0 &&
                                IsFastDataRecordInitialized)
                            {
                                CurrentFastDataRecord.OriginalTimeStamp = TransferData.GetTimestampFromBytes(convTimestampData,
                                                                                                             ConnectionManager.DeviceSetup.CommunicationEndianess);
                            }
                        }
                    }

                    //Handle buttons and visibilities at view switch
                    PlayPauseButton.IsEnabled = false;
                    // Recording turns off auto scaling and locks the manual scale edits, so the
                    // scale cannot change while data is being recorded.
                    AutoMaxScale = false;
                    AutoMinScale = false;
                    AutoMaxButton.Visibility = Visibility.Hidden;
                    AutoMinButton.Visibility = Visibility.Hidden;
                    MaxScaleValueEdit.IsEnabled = false;
                    MinScaleValueEdit.IsEnabled = false;
                    // Recording layout: play controls, COP overlay, visualization tools, record
                    // commands and exports are disabled or hidden, and only closing the live view
                    // stays enabled.
                    IsPlayControlVisible = false;
                    ClearCopCtrlsMassPoints();
                    BlendInCOPDiagram = false;
                    IsVisualizationToolsVisible = false;
                    IsCalibrationWizardVisible = false;
                    CmdDeleteRecordButton_IsEnabled = false;
                    CmdCloseRecordButton_IsEnabled = false;
                    CmdCloseLiveViewButton_IsEnabled = true;
                    ExportCsvDataButton_IsEnabled = false;
                    ExportRecDataButton_IsEnabled = false;
                    CalibrateButton_IsEnabled = false;

                    // m_IsRecordStopping is cleared only after reading has started.
                    StartDataReading();

                    m_IsRecordStopping = false;
                    SetCompleteVisDevVisible();
                    RefreshMeasureFreqencyStatusOnGUI();

                    // True is returned only after a successful connection and the full record-mode
                    // setup.
                    return true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("StartRecordMode(...) failed unexpected!", ex);
            }

            return false;
        }

        /// <summary>
        /// Read-only view of m_IsRecordStopping, which StartRecordMode resets to false.
        /// </summary>
        public bool IsRecordStopping
        {
            get { return m_IsRecordStopping; }
        }

        /// <summary>
        /// Method for handling the GUI just before switching back from record mode.
        /// Supplementary handlings besides changing the GUI items will follow automatically.
        /// </summary>
        /// <returns>Success status: <value>true</value> if GUI is ready switching back from record mode, otherwise <value>false</value></returns>
        private async Task<bool> StopRecordMode()
        {
            try
            {
                // The just-downloaded record has to be saved before it can be loaded back for
                // playback.
                DownloadFinishedState dfs = await SaveJustDownloadedCurrentRecord();

                if (dfs == DownloadFinishedState.Successful)
                {
                    // The result of loading the saved record becomes this method's result.
                    return await LoadJustDownloadedCurrentRecord();
                }
                else
                {
                    // A save that does not succeed shows the save-failed dialog and returns false
                    // without loading anything.
                    await new ErrorMessageDialog(GetPageStringResource("SaveRecordFailedDialogText"), GetPageStringResource("SaveRecordFailedDialogTitle")).ShowAsync(false);
                    HideWaitScreen();
                    return false;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("StopRecordMode() failed!", ex);
                // Exceptions show the play-view initialization dialog instead of the save-failed
                // one.
                await new ErrorMessageDialog(GetPageStringResource("InitPlayViewFailedDialogText"), GetPageStringResource("InitPlayViewFailedDialogTitle")).ShowAsync(false);
                HideWaitScreen();
                return false;
            }
            finally
            {
                // Runs on every path, so on failure the wait screen is hidden both before
                // returning and again here.
                HideWaitScreen();
            }
        }
    }
}

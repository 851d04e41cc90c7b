/*
 * Sets up the PlantaPress file download selection screen as a load dialog with the given device
 * files, stores the caller's finish and init callbacks in shared fields, then makes the screen
 * visible on the UI thread.
 */
namespace VisuPress
{
    using FtdiCommunication;
    using FtdiCommunication.MatrixSensor;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using VisuPress.PlantaPress;

    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, System.ComponentModel.INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        public async Task DisplayFileDownloadSelectionAsync(List<DeviceFileInfo> selectionListItems, SelectionFinishedExtAsync OnSelectionFinished, InitSelectionAsync OnInitSelection)
        {
            PlantaPress_FileDownloadSelectionScreen.DialogType = VisuPress.PlantaPress.SelectionScreenType.LoadScreen;

            PlantaPress_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;

            // The callbacks are kept in fields rather than passed on, so a later call replaces the
            // ones stored by an earlier call.
            PlantaPress_CallbackForOnSelectionFinished = OnSelectionFinished;

            PlantaPress_CallbackForOnInitSelection = OnInitSelection;

            // Display selection screen
            if (PlantaPress_FileDownloadSelectionScreen != null)
            {
                // Visibility changes must run on the window's dispatcher thread; awaiting
                // InvokeAsync with an async lambda completes once the lambda returns its task, not
                // when SetTopMostScreenVisibility finishes.
                await this.TackMainWindow.Dispatcher.InvokeAsync(async () =>
                {
                    await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_FileDownloadSelectionScreenElementName, System.Windows.Visibility.Visible);
                });
            }
        }
    }
}

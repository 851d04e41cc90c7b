/*
 * Base page for seat-mat pages. It exposes the app's seat-mat connection manager and the sensor
 * and logo images, and it opens or closes the connection and download selection screens through
 * interfaces on the main window. Its web API part loads a customer's seat-mat records in two
 * passes. The first pass filters the short-info list by sensor type and gathers each parent's
 * child list. The second fetches each parent's full info followed by its children's, so the flat
 * result lists each parent directly before its children, and progress is reported as percentages
 * along the way.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Threading.Tasks;

using WebAPIClientCommunication;
using FtdiCommunication.MatrixSensor;
using VisuPress.Logging;
using VisuPress.Extensions;
using VisuPress.CoreTypes;
using MasterDataComponents;
using MeasuringComponents;
using Helpers;
using Helpers.Extensions;
using Talmevio.AppConstructionKit.AppPage;

#endregion Using directives

namespace VisuPress.SeatMat
{
    public class SeatMatPageBase : VisuPressPageBase
    {
        #region General information

        public IMatrixConnectionManager ConnectionManager
        {
            get
            {
                // Returns null while no VisuPressApp is available, so callers must check the
                // result before using it.
                if (VisuPressApp != null)
                {
                    return VisuPressApp.SeatMat_ConnectionManager;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion General information
        #region Event handling

        /// <summary>
        /// Raising the change for SeatMatSensorPNG makes bindings call its getter again, which
        /// reloads the image from the resource.
        /// </summary>
        public override void UpdateSwitchedSensorImages()
        {
            NotifyPropertyChanged(nameof(SeatMatSensorPNG));
        }

        #endregion Event handling
        #region Graphical elements

        public override VisuPressPlugins.VisuPressPageType VisuPressPageType { get; protected set; } = VisuPressPlugins.VisuPressPageType.SeatMat;
        /// <summary>
        /// Provides the sensor image
        /// </summary>
        public ImageSource SeatMatSensorPNG
        {
            get
            {
                // Loaded from the assembly resource on every read; no copy is kept here.
                return ImageUtil.GetImageSourceFromResource("sensor_seatmat.png", AssemblyName);
            }
        }
        public ImageSource SeatMatLogoPNG => ImageUtil.GetImageSourceFromResource("VisuPressResX/OSV Build/Resources/PlantaPressLogo.png", AssemblyName);

        #region Backend server connection and selection

        /// <summary>
        /// The main window must implement ISeatMatConnectionSelection; otherwise the as-cast gives
        /// null and the call throws a NullReferenceException. The task result is the one returned
        /// by ShowConnections.
        /// </summary>
        public async Task<bool> ShowConnectionSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
        {
            return await (VisuPressMainWindow as ISeatMatConnectionSelection).ShowConnections(OnInitSelection, OnSelectionFinished);
        }

        public void CloseConnectionSelection()
        {
            (VisuPressMainWindow as ISeatMatConnectionSelection).CloseConnections();
        }

        #endregion Backend server connection and selection
        #region Local file selection

        /// <summary>
        /// Shows the file download selection of this page
        /// </summary>
        /// <param name="OnInitSelection">Callback for initializing the file download selection page</param>
        /// <param name="OnSelectionFinished">Callback for selection finish event</param>
        /// <returns></returns>
        public async Task<bool> ShowDownloadSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished)
        {
            // Same precondition, here with ISeatMatDownloadSelection.
            return await (VisuPressMainWindow as ISeatMatDownloadSelection).ShowSelection(OnInitSelection, OnSelectionFinished);
        }

        /// <summary>
        /// Closes the file download selection of this page, if it was opened
        /// </summary>
        public void CloseDownloadSelection()
        {
            (VisuPressMainWindow as ISeatMatDownloadSelection).CloseSelection();
        }
        #endregion Local file selection

        #endregion Graphical elements
        #region Backend

        #region WebAPI query

        /// <summary>
        /// Keeps only records whose type id matches the seat-mat sensor type. The id argument is
        /// the account number that is queried.
        /// </summary>
        public async Task<List<RecordShortInfo>> GetCustomerRecordShortInfoListFromWebAPIAsync(string id)
        {
            // Compares RecordInfoTypeId with the seat-mat type text using ordinal, case-sensitive
            // string equality.
            return (await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordListAsync(id)).Where(it => it.RecordInfoTypeId == (VisuPressSensorType.SeatMat).Stringified()).ToList();
        }

        /// <summary>
        /// Any exception is logged and swallowed. The caller gets whatever was collected up to that
        /// point, which may be an empty list, for example when customer is null.
        /// </summary>
        public virtual async Task<List<RecordInfo>> GetCustomerRecordInfoListFromWebAPIAsync(HumanPatientData customer, PercentProgressCallback percentProgressedCallback = null)
        {
            List<RecordInfo> lstResult = new List<RecordInfo>();

            try
            {
                List<RecordShortInfo> lstUserRecordFiles = await GetCustomerRecordShortInfoListFromWebAPIAsync(customer.AccountNumber);

                int perc = 0;
                int parentRecordsCount = 0;
                int completeRecordsCount = 0;

                parentRecordsCount = lstUserRecordFiles.Count;

                completeRecordsCount = parentRecordsCount;

                // The first pass only gathers child lists and adds their sizes to
                // completeRecordsCount, the progress denominator. Parent ids must be unique; a
                // repeated id makes Add throw, which ends in the catch before any record is
                // collected.
                Dictionary<string, List<RecordShortInfo>> dictChildRecordFiles = new Dictionary<string, List<RecordShortInfo>>();

                for (int iFile = 0; iFile < parentRecordsCount; iFile++)
                {
                    RecordShortInfo parentRecInfo = lstUserRecordFiles[iFile];

                    List<RecordShortInfo> lstChildRecordFiles = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordListAsync(customer.AccountNumber, parentRecInfo.Id);

                    dictChildRecordFiles.Add(parentRecInfo.Id, lstChildRecordFiles);

                    completeRecordsCount += lstChildRecordFiles.Count;
                }

                for (int iFile = 0; iFile < parentRecordsCount; iFile++)
                {
                    RecordShortInfo parentRecInfo = lstUserRecordFiles[iFile];

                    RecordInfoCore rci = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(customer.AccountNumber, parentRecInfo.Id);

                    RecordInfo pressureRecordInfo = null;

                    // A parent that yields no core info or an uninitialized RecordInfo is left
                    // out, but its children are still processed.
                    if (rci != null)
                    {
                        pressureRecordInfo = await RecordInfo.FromCore(rci);
                    }

                    if (pressureRecordInfo != null && pressureRecordInfo.IsInitialized)
                    {
                        lstResult.Add(pressureRecordInfo);
                    }

                    List<RecordShortInfo> lstChildRecordFiles = dictChildRecordFiles[parentRecInfo.Id];

                    for (int idxChild = 0; idxChild < lstChildRecordFiles.Count; idxChild++)
                    {
                        RecordShortInfo childRecInfo = lstChildRecordFiles[idxChild];

                        RecordInfoCore rciChild = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordInfoAsync(customer.AccountNumber, parentRecInfo.Id, childRecInfo.Id);

                        RecordInfo recInfoChild = null;

                        if (rciChild != null)
                        {
                            recInfoChild = await RecordInfo.FromCore(rciChild);
                        }

                        if (recInfoChild != null && recInfoChild.IsInitialized)
                        {
                            lstResult.Add(recInfoChild);
                        }
                    }

                    // Update list progress bar
                    if (percentProgressedCallback != null)
                    {
                        // Progress divides the parent index by the count of parents plus children.
                        // Example: 2 parents with 3 children each gives 8, so iFile 0 yields 0 and
                        // iFile 1 yields 100 × 1 / 8 = 12. The denominator is at least the parent
                        // count, so it is never zero inside the loop.
                        int newPerc = (100 * iFile) / completeRecordsCount;

                        // Only increases are reported, so the starting value of 0 never triggers
                        // the callback.
                        if (newPerc > perc)
                        {
                            await percentProgressedCallback(newPerc);
                        }

                        perc = newPerc;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("InitRecordList(...) failed!", ex);
            }

            return lstResult;
        }
        #endregion WebAPI query
        #endregion Backend
    }
}

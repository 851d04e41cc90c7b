/*
 * Provides the shared base for PlantaPress pages. It exposes the app's connection manager, sensor
 * images that swap sides on a flag, and selection screens that are opened through interfaces on
 * the main window. It also loads a customer's PlantaPress record list from the web API in two
 * passes. The first pass fetches parent short-info entries and each parent's child list so the
 * total count is known. The second pass fetches full info for every parent and child and converts
 * it. Only records that convert and report IsInitialized are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

using VisuPress.Properties;
using VisuPress.CoreTypes;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using FtdiCommunication.MatrixSensor;
using Logger = VisuPress.Logging.Logger;

namespace VisuPress.PlantaPress
{
    using Helpers.Extensions;

    /// <summary>
    /// Sets the page type to PlantaPress_Pressure by default; derived pages can change it through
    /// the protected setter.
    /// </summary>
    public class PlantaPressPageBase : VisuPressPageBase
    {
        #region Interface Implementation

        public PlantaPressPageBase() : base()
        {
        }

        #region Members

        public override VisuPressPlugins.VisuPressPageType VisuPressPageType { get; protected set; } = VisuPressPlugins.VisuPressPageType.PlantaPress_Pressure;

        /// <summary>
        /// Returns null whenever VisuPressApp is null, so callers must check before using the
        /// manager.
        /// </summary>
        public FtdiCommunication.MatrixSensor.IMatrixConnectionManager ConnectionManager
        {
            get
            {
                if (VisuPressApp is not null)
                    return VisuPressApp.PlantaPress_ConnectionManager;
                return null;
            }
        }

        /// <summary>
        /// Raising change notifications for both properties makes bindings re-read the getters,
        /// which pick their image from the current SwitchBoundSensorImagesHorizontal value.
        /// </summary>
        public override void UpdateSwitchedSensorImages()
        {
            // force the update of the bindings for the two sensor images
            NotifyPropertyChanged("Sensor0PNG");
            NotifyPropertyChanged("Sensor1PNG");
        }
        /// <summary>
        /// When the switch flag is set, Sensor0 shows the right-side image and Sensor1 the left
        /// one; otherwise the mapping is left to left and right to right.
        /// </summary>
        public ImageSource Sensor0PNG
        {
            get
            {
                if (SwitchBoundSensorImagesHorizontal)
                    return ImageUtil.GetImageSourceFromResource(@"sensor_right_found.png", AssemblyName);
                else
                    return ImageUtil.GetImageSourceFromResource(@"sensor_left_found.png", AssemblyName);
            }
        }

        public ImageSource Sensor1PNG
        {
            get
            {
                if (SwitchBoundSensorImagesHorizontal)
                    return ImageUtil.GetImageSourceFromResource(@"sensor_left_found.png", AssemblyName);
                else
                    return ImageUtil.GetImageSourceFromResource(@"sensor_right_found.png", AssemblyName);
            }
        }

        public ImageSource PlantaPressLogoPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource(@"VisuPressResX/RENNEVIA Build/Resources/PlantaPressLogo.png", AssemblyName);
            }
        }

        #region Connection Selection Screen Page showing
        /// <summary>
        /// The direct cast throws InvalidCastException if the main window does not implement
        /// IPlantaPressConnectionSelection; the download selection methods below behave the same
        /// way for their interface.
        /// </summary>
        public async Task<bool> ShowConnectionSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
        {
            return await ((IPlantaPressConnectionSelection)VisuPressMainWindow).ShowConnections(OnInitSelection, OnSelectionFinished);
        }

        public void CloseConnectionSelection()
        {
            ((IPlantaPressConnectionSelection)VisuPressMainWindow).CloseConnections();
        }
        #endregion

        #region File Selection Screen Page showing
        public async Task<bool> ShowDownloadSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished)
        {
            return await ((IPlantaPressDownloadSelection)VisuPressMainWindow).ShowSelection(OnInitSelection, OnSelectionFinished);
        }

        public void CloseDownloadSelection()
        {
            ((IPlantaPressDownloadSelection)VisuPressMainWindow).CloseSelection();
        }
        #endregion

        #region Data Record Handling: WebAPI
        /// <summary>
        /// The list comes from the account given by the id argument.
        /// </summary>
        public async Task<List<RecordShortInfo>> GetCustomerRecordShortInfoListFromWebAPIAsync(string id)
        {
            // The returned list covers every record type of the account, so it must be narrowed to
            // PlantaPress records.
            var lstTemp = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordListAsync(id);

            // Only entries whose type id equals the stringified Sensor0 or Sensor1 type are kept.
            var lstResult = lstTemp.Where(it => it.RecordInfoTypeId == VisuPressSensorType.PlantaPress_Sensor0.Stringified() || it.RecordInfoTypeId == VisuPressSensorType.PlantaPress_Sensor1.Stringified()).ToList();

            return lstResult;
        }

        /// <summary>
        /// Any exception is logged and the records gathered so far are returned, so a failure
        /// partway yields a partial list rather than an error.
        /// </summary>
        public virtual async Task<List<RecordInfo>> GetCustomerRecordInfoListFromWebAPIAsync(HumanPatientData customer, PercentProgressCallback percentProgressedCallback = null)
        {
            Dictionary<string, List<RecordShortInfo>> dictChildRecordFiles;

            var lstResult = new List<RecordInfo>();
            try
            {
                var lstUserRecordFiles = await GetCustomerRecordShortInfoListFromWebAPIAsync(customer.AccountNumber);

                int perc = 0;
                int parentRecordsCount = 0;
                int completeRecordsCount = 0;
                // The total starts at the parent count, and the first loop adds each parent's
                // child count to it.
                parentRecordsCount = lstUserRecordFiles.Count;
                completeRecordsCount = parentRecordsCount;

                dictChildRecordFiles = new Dictionary<string, List<RecordShortInfo>>();
                // Child lists are keyed by parent id. A duplicate parent id would make
                // Dictionary.Add throw and end the whole load in the catch below.
                for (int i = 0; i < parentRecordsCount; i++)
                {
                    var parentRecInfo = lstUserRecordFiles[i];

                    var lstChildRecordFiles = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordListAsync(customer.AccountNumber, parentRecInfo.Id);
                    dictChildRecordFiles.Add(parentRecInfo.Id, lstChildRecordFiles);

                    completeRecordsCount += lstChildRecordFiles.Count;
                }

                // Each parent's full info is fetched and converted, followed by all of its
                // children, so a child always appears after its parent in the result.
                for (int i = 0; i < parentRecordsCount; i++)
                {
                    var parentRecInfo = lstUserRecordFiles[i];
                    var lastModified = parentRecInfo.LastModified;
                    var recordInfo = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(customer.AccountNumber, parentRecInfo.Id);

                    RecordInfo res = null;
                    if (recordInfo != null)
                        res = await RecordInfo.FromCore(recordInfo);

                    // A null fetch result or a record that is not initialized is silently dropped
                    // and does not stop the loop.
                    if (res != null && res.IsInitialized)
                        lstResult.Add(res);

                    var lstChildRecordFiles = dictChildRecordFiles[parentRecInfo.Id];
                    for (int idxChild = 0; idxChild < lstChildRecordFiles.Count; ++idxChild)
                    {
                        var childRecInfo = lstChildRecordFiles[idxChild];
                        var lastModifiedChild = childRecInfo.LastModified;
                        var recordInfoChild = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordInfoAsync(customer.AccountNumber, parentRecInfo.Id, childRecInfo.Id);

                        RecordInfo resChild = null;
                        if (recordInfoChild != null)
                            resChild = await RecordInfo.FromCore(recordInfoChild);

                        if (resChild != null && resChild.IsInitialized)
                            lstResult.Add(resChild);
                    }

                    // percentual value
                    if (percentProgressedCallback != null)
                    {
                        // Progress uses the parent index over the parent-plus-child total. For
                        // example, with 2 parents of 3 children each the total is 8, so i = 1
                        // gives 100 * 1 / 8 = 12.
                        int newPerc = 100 * i / completeRecordsCount;
                        if (newPerc > perc)
                        {
                            await percentProgressedCallback.Invoke(newPerc);
                        }
                        // The callback is awaited only when the integer percentage rises, so
                        // repeated values are not reported twice.
                        perc = newPerc;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"InitRecordList(...) failed!", ex);
            }

            return lstResult;
        }
        #endregion

        #endregion

        #endregion
    }
}

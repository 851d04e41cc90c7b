/*
 * Lets a seat-mat measurement page take part in a comparison between two instances. It answers
 * statistic and image requests coming from the other instance, forwards its own requests for
 * reference data through the VisuPressApp proxy, and shows the reference figures beside its own.
 * Handlers named VisuPressApp_... call the local GetX methods with a null sender and wrap each
 * BitmapSource in an ImgDataContainer. The public ...FromReference methods send through
 * ProxySend_... and unwrap the containers again, so images cross between instances only as
 * containers. Reference statistics for device index 0 are written under Device0StatsCalcLock into
 * slot 0 of the m_Comparision... arrays, and every difference text reads
 * ShowDifferencePercentStatisticValues, so toggling that flag re-raises notifications for all of
 * them.
 */
namespace VisuPress.SeatMat
{
    using Helpers;
    using MasterDataComponents;
    using MeasuringComponents;
    using System;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;
    using Talmevio.AppConstructionKit.AppControls;
    using Talmevio.AppConstructionKit.AppPage;
    using VisuPress.Extensions;
    using VisuPress.Logging;
    using VisuPressPlugins;

    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Serves a statistic-frame request from the other instance by running this page's own
        /// GetStatisticFrames with a null sender and returning its result unchanged.
        /// </summary>
        async Task<FrameStatistic[]> VisuPressApp_GetStatisticFramesFromReferenceRequestForRecordDataComparisionPlugin(StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            return await GetStatisticFrames(null, statisticFrameType, useTaredValues);
        }

        /// <summary>
        /// Plugin-facing counterpart of the handler above: nothing is computed locally. The request
        /// goes to the reference instance through ProxySend_GetStatisticFramesFromReference, and
        /// the sender argument is not used.
        /// </summary>
        public async Task<FrameStatistic[]> GetStatisticFramesFromReference(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            return await VisuPressApp.ProxySend_GetStatisticFramesFromReference(statisticFrameType, useTaredValues);
        }

        /// <summary>
        /// Serves a single-marker statistic request from the other instance through the local
        /// GetStatisticFramesForReferenceMarker, again with a null sender.
        /// </summary>
        async Task<FrameStatistic> VisuPressApp_GetStatisticFramesForReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin(ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            return await GetStatisticFramesForReferenceMarker(null, referenceMarker, useTaredValues);
        }

        /// <summary>
        /// Asks the reference instance for the statistic of one reference marker and returns its
        /// answer as is; sender is ignored.
        /// </summary>
        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            return await VisuPressApp.ProxySend_GetStatisticFramesForReferenceMarkerFromReference(referenceMarker, useTaredValues);
        }

        /// <summary>
        /// Hands out the compare marker pairs as a new array of the same length and order, with
        /// each element passed through TypedClone. A null CompareMarkerPairs yields null rather
        /// than an empty array, so callers must test for null; an empty list yields an empty array.
        /// </summary>
        public async Task<CompareModel[]> GetCompareModels(IVisuPressPlugin sender)
        {
            if (this.CompareMarkerPairs == null)
            {
                return null;
            }

            CompareModel[] arrCompareModels = new CompareModel[this.CompareMarkerPairs.Count];
            for (int i = 0; i < this.CompareMarkerPairs.Count; i++)
            {
                arrCompareModels[i] = this.CompareMarkerPairs[i].TypedClone();
            }

            return arrCompareModels;
        }

        /// <summary>
        /// Wraps bitmaps into ImgDataContainer objects for transport to the other instance, index
        /// for index. A null input array gives null. A null entry is skipped, so that slot keeps
        /// whatever ArrayHelper.CreateAndInitArray put there. Example: three bitmaps with the
        /// middle one null give a three-slot array whose first and last slots hold new containers.
        /// </summary>
        ImgDataContainer[] BitmapSources2ImgContainers(BitmapSource[] arrBmpSrc)
        {
            ImgDataContainer[] arrContainer = null;
            if (arrBmpSrc != null)
            {
                arrContainer = ArrayHelper.CreateAndInitArray<ImgDataContainer>(arrBmpSrc.Length);
                for (int i = 0; i < arrBmpSrc.Length; i++)
                {
                    if (arrBmpSrc[i] != null)
                    {
                        arrContainer[i] = new ImgDataContainer(arrBmpSrc[i]);
                    }
                }
            }

            return arrContainer;
        }

        /// <summary>
        /// Inverse of BitmapSources2ImgContainers: it turns received containers back into bitmaps
        /// through AsBitmapSource, with the same null handling. A null array in gives null out, and
        /// a null entry leaves its slot as CreateAndInitArray created it.
        /// </summary>
        BitmapSource[] ImgContainers2BitmapSources(ImgDataContainer[] arrImgDataContainers)
        {
            BitmapSource[] arrBmpSrc = null;
            if (arrImgDataContainers != null)
            {
                arrBmpSrc = ArrayHelper.CreateAndInitArray<BitmapSource>(arrImgDataContainers.Length);
                for (int i = 0; i < arrImgDataContainers.Length; i++)
                {
                    if (arrImgDataContainers[i] != null)
                    {
                        arrBmpSrc[i] = arrImgDataContainers[i].AsBitmapSource();
                    }
                }
            }

            return arrBmpSrc;
        }

        /// <summary>
        /// Serves a plain visualization image request: it renders locally through
        /// GetVisualizationImages and converts the bitmaps to containers, because the handler must
        /// return ImgDataContainer arrays.
        /// </summary>
        async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationImagesFromReferenceRequestForRecordDataComparisionPlugin(float[][] sensorValues, bool withMaxMarker)
        {
            BitmapSource[] arrRet = await GetVisualizationImages(null, sensorValues, withMaxMarker);
            return BitmapSources2ImgContainers(arrRet);
        }

        /// <summary>
        /// Fetches the matching images from the reference instance and converts the returned
        /// containers back into bitmaps. withMaxMarker defaults to false and is passed through
        /// unchanged.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImagesFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool withMaxMarker = false)
        {
            ImgDataContainer[] arrRet = await VisuPressApp.ProxySend_GetVisualizationImagesFromReference(sensorValues, withMaxMarker);
            return ImgContainers2BitmapSources(arrRet);
        }

        /// <summary>
        /// Same request-serving pattern for images drawn with reference markers: it renders locally
        /// with a null sender and then wraps the bitmaps.
        /// </summary>
        async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationImagesWithReferenceMarkerFromReferenceRequestForRecordDataComparisionPlugin(float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            BitmapSource[] arrRet = await GetVisualizationImagesWithReferenceMarker(null, sensorValues, referenceMarkers);
            return BitmapSources2ImgContainers(arrRet);
        }

        /// <summary>
        /// Sends the sensor values and markers to the reference instance and unwraps the image
        /// containers it returns.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarkerFromReference(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            ImgDataContainer[] arrRet = await VisuPressApp.ProxySend_GetVisualizationImagesWithReferenceMarkerFromReference(sensorValues, referenceMarkers);
            return ImgContainers2BitmapSources(arrRet);
        }

        /// <summary>
        /// Serves the mass-point history image request locally; useTaredValues is forwarded to
        /// GetVisualizationImagesWithMasspointHistory.
        /// </summary>
        async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationImagesWithMasspointHistoryFromReferenceRequestForRecordDataComparisionPlugin(float[][] sensorValues, bool useTaredValues)
        {
            BitmapSource[] arrRet = await GetVisualizationImagesWithMasspointHistory(null, sensorValues, useTaredValues);
            return BitmapSources2ImgContainers(arrRet);
        }

        /// <summary>
        /// Reference-side mass-point history images, received as containers and converted back to
        /// bitmaps.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistoryFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            ImgDataContainer[] arrRet = await VisuPressApp.ProxySend_GetVisualizationImagesWithMasspointHistoryFromReference(sensorValues, useTaredValues);
            return ImgContainers2BitmapSources(arrRet);
        }

        /// <summary>
        /// Single-image variant: the COP image from GetVisualizationCopImage is wrapped in one
        /// ImgDataContainer directly instead of going through the array helpers.
        /// </summary>
        async Task<ImgDataContainer> VisuPressApp_NotifyVisualizationCopImageFromReferenceRequestForRecordDataComparisionPlugin(float[][] sensorValues, bool useTaredValues)
        {
            BitmapSource bmpSrc = await GetVisualizationCopImage(null, sensorValues, useTaredValues);
            return new ImgDataContainer(bmpSrc);
        }

        /// <summary>
        /// Asks the reference instance for its COP image and unwraps the single container with
        /// AsBitmapSource.
        /// </summary>
        public async Task<BitmapSource> GetVisualizationCopImageFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            ImgDataContainer cntr = await VisuPressApp.ProxySend_GetVisualizationCopImageFromReference(sensorValues, useTaredValues);
            return cntr.AsBitmapSource();
        }

        /// <summary>
        /// Scale image handler. width, height and labelCount go unchanged to
        /// GetVisualizationScaleImage, and labelCount defaults to 4 here as in the public
        /// counterpart.
        /// </summary>
        async Task<ImgDataContainer> VisuPressApp_NotifyVisualizationScaleImageFromReferenceRequestForRecordDataComparisionPlugin(uint width, uint height, uint labelCount = 4)
        {
            BitmapSource bmpSrc = await GetVisualizationScaleImage(null, width, height, labelCount);
            return new ImgDataContainer(bmpSrc);
        }

        /// <summary>
        /// Requests the scale image of the reference instance with the same size and label count
        /// and unwraps the returned container.
        /// </summary>
        public async Task<BitmapSource> GetVisualizationScaleImageFromReference(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4)
        {
            ImgDataContainer cntr = await VisuPressApp.ProxySend_GetVisualizationScaleImageFromReference(width, height, labelCount);
            return cntr.AsBitmapSource();
        }

        /// <summary>
        /// The border image request carries no arguments; the local border images are converted to
        /// containers with the same null handling as the other arrays.
        /// </summary>
        async Task<ImgDataContainer[]> VisuPressApp_NotifyVisualizationBorderImageFromReferenceRequestForRecordDataComparisionPlugin()
        {
            BitmapSource[] arrRet = await GetVisualizationBorderImage(null);
            return BitmapSources2ImgContainers(arrRet);
        }

        /// <summary>
        /// Fetches the reference border images and converts them back to bitmaps.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationBorderImageFromReference(IVisuPressPlugin sender)
        {
            ImgDataContainer[] arrRet = await VisuPressApp.ProxySend_GetVisualizationBorderImageFromReference();
            return ImgContainers2BitmapSources(arrRet);
        }

        /// <summary>
        /// Reference average pressure of device 0 in the current frame. The getter returns 0 while
        /// ShowDevice0Values is false, whatever is stored. The setter always stores into slot 0 of
        /// m_ComparisionCurrentAvgPressure and raises change for this property and for its
        /// difference text, because that text is computed from it.
        /// </summary>
        public float Device0ComparisionCurrentAvgPressure
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0;
                }

                return this.m_ComparisionCurrentAvgPressure[0];
            }

            set
            {
                this.m_ComparisionCurrentAvgPressure[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionCurrentAvgPressure");
                NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureDiff");
            }
        }

        /// <summary>
        /// Difference text for the current average pressure. In percent mode it formats the
        /// PercDiff value with one decimal and appends a percent sign. Otherwise it subtracts the
        /// reference from the own value; for example, own 12.5 and reference 10.0 give 2.5, which
        /// is passed to ToSignedString(1). While device 0 values are hidden it returns the text 0.
        /// </summary>
        public string Device0ComparisionCurrentAvgPressureDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionCurrentAvgPressureDiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0CurrentAvgPressure - this.Device0ComparisionCurrentAvgPressure).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent figure behind the text above. PercDiff is called on the reference value with the
        /// own value as argument, so swapping them would change the result. It returns 0.0 while
        /// device 0 values are hidden.
        /// </summary>
        public double Device0ComparisionCurrentAvgPressureDiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionCurrentAvgPressure.PercDiff(this.Device0CurrentAvgPressure);
            }
        }

        /// <summary>
        /// Reference pressure area of device 0 as a whole number, kept in slot 0 of
        /// m_ComparisionCurrentAvgPressureArea. Setting it also raises change for the area
        /// difference text.
        /// </summary>
        public int Device0ComparisionCurrentAvgPressureArea
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0;
                }

                return this.m_ComparisionCurrentAvgPressureArea[0];
            }

            set
            {
                this.m_ComparisionCurrentAvgPressureArea[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureArea");
                NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureAreaDiff");
            }
        }

        /// <summary>
        /// Area difference text: own minus reference as a plain integer with a percent sign
        /// appended, whatever ShowDifferencePercentStatisticValues says. For example, own 40 and
        /// reference 35 give 5%. While device 0 values are hidden it returns 0%.
        /// </summary>
        public string Device0ComparisionCurrentAvgPressureAreaDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0%";
                }

                return ((this.Device0CurrentAvgPressureArea - this.Device0ComparisionCurrentAvgPressureArea)).ToString() + "%";
            }
        }

        /// <summary>
        /// Reference pressure area in square centimetres.
        /// OnDevice0StatisticDataReceivedForComparision fills it from square millimetres divided by
        /// 100.
        /// </summary>
        public double Device0ComparisionCurrentAvgPressureAreaCM2
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.m_ComparisionCurrentAvgPressureAreaCM2[0];
            }

            set
            {
                this.m_ComparisionCurrentAvgPressureAreaCM2[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureAreaCM2");
                NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureAreaCM2Diff");
            }
        }

        /// <summary>
        /// Same scheme as the average pressure difference, applied to the area in square
        /// centimetres. Without percent mode, own 30.0 and reference 25.0 give 5.0 to
        /// ToSignedString(1).
        /// </summary>
        public string Device0ComparisionCurrentAvgPressureAreaCM2Diff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionCurrentAvgPressureAreaCM2DiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0CurrentAvgPressureAreaCM2 - this.Device0ComparisionCurrentAvgPressureAreaCM2).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent form of the square-centimetre area difference, again with the reference value as
        /// receiver of PercDiff.
        /// </summary>
        public double Device0ComparisionCurrentAvgPressureAreaCM2DiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionCurrentAvgPressureAreaCM2.PercDiff(this.Device0CurrentAvgPressureAreaCM2);
            }
        }

        /// <summary>
        /// Reference maximum pressure of the current frame. It reads 0 while device 0 values are
        /// hidden, and its setter also refreshes the maximum difference text.
        /// </summary>
        public float Device0ComparisionCurrentMaxPressure
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0;
                }

                return this.m_ComparisionCurrentMaxPressure[0];
            }

            set
            {
                this.m_ComparisionCurrentMaxPressure[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionCurrentMaxPressure");
                NotifyPropertyChanged("Device0ComparisionCurrentMaxPressureDiff");
            }
        }

        /// <summary>
        /// Maximum pressure difference, absolute or in percent depending on the display flag, with
        /// one decimal in both cases.
        /// </summary>
        public string Device0ComparisionCurrentMaxPressureDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionCurrentMaxPressureDiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0CurrentMaxPressure - this.Device0ComparisionCurrentMaxPressure).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent difference of the maximum, computed as reference.PercDiff(own).
        /// </summary>
        public double Device0ComparisionCurrentMaxPressureDiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionCurrentMaxPressure.PercDiff(this.Device0CurrentMaxPressure);
            }
        }

        /// <summary>
        /// Reference minimum pressure. Unlike the other reference values this getter has no
        /// ShowDevice0Values check, so it returns the stored slot-0 value even while device 0
        /// values are hidden; its difference properties still return zero then.
        /// </summary>
        public float Device0ComparisionCurrentMinPressure
        {
            get
            {
                return this.m_ComparisionCurrentMinPressure[0];
            }

            set
            {
                this.m_ComparisionCurrentMinPressure[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionCurrentMinPressure");
                NotifyPropertyChanged("Device0ComparisionCurrentMinPressureDiff");
            }
        }

        /// <summary>
        /// Minimum pressure difference; formatting follows the other pressure differences.
        /// </summary>
        public string Device0ComparisionCurrentMinPressureDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionCurrentMinPressureDiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0CurrentMinPressure - this.Device0ComparisionCurrentMinPressure).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent difference of the minimum, zero while device 0 values are hidden.
        /// </summary>
        public double Device0ComparisionCurrentMinPressureDiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionCurrentMinPressure.PercDiff(this.Device0CurrentMinPressure);
            }
        }

        /// <summary>
        /// Overall reference values follow the same pattern as the current ones but use the
        /// m_ComparisionOverall... arrays, and they are fed from the overall statistic handler.
        /// </summary>
        public float Device0ComparisionOverallAvgPressure
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0;
                }

                return this.m_ComparisionOverallAvgPressure[0];
            }

            set
            {
                this.m_ComparisionOverallAvgPressure[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionOverallAvgPressure");
                NotifyPropertyChanged("Device0ComparisionOverallAvgPressureDiff");
            }
        }

        /// <summary>
        /// Overall average difference, absolute or percent, one decimal, 0 while hidden.
        /// </summary>
        public string Device0ComparisionOverallAvgPressureDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionOverallAvgPressureDiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0OverallAvgPressure - this.Device0ComparisionOverallAvgPressure).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent form of the overall average difference.
        /// </summary>
        public double Device0ComparisionOverallAvgPressureDiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionOverallAvgPressure.PercDiff(this.Device0OverallAvgPressure);
            }
        }

        /// <summary>
        /// Overall reference area count; its setter refreshes the overall area difference text.
        /// </summary>
        public int Device0ComparisionOverallAvgPressureArea
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0;
                }

                return this.m_ComparisionOverallAvgPressureArea[0];
            }

            set
            {
                this.m_ComparisionOverallAvgPressureArea[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionOverallAvgPressureArea");
                NotifyPropertyChanged("Device0ComparisionOverallAvgPressureAreaDiff");
            }
        }

        /// <summary>
        /// Overall area difference: like the current area difference, except that the integer goes
        /// through ToSignedString(0) rather than ToString. The percent sign is appended in both
        /// display modes.
        /// </summary>
        public string Device0ComparisionOverallAvgPressureAreaDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0%";
                }

                return ((this.Device0OverallAvgPressureArea - this.Device0ComparisionOverallAvgPressureArea)).ToSignedString(0) + "%";
            }
        }

        /// <summary>
        /// Overall reference area in square centimetres, stored in slot 0 of
        /// m_ComparisionOverallAvgPressureAreaCM2.
        /// </summary>
        public double Device0ComparisionOverallAvgPressureAreaCM2
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.m_ComparisionOverallAvgPressureAreaCM2[0];
            }
            set
            {
                this.m_ComparisionOverallAvgPressureAreaCM2[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionOverallAvgPressureAreaCM2");
                NotifyPropertyChanged("Device0ComparisionOverallAvgPressureAreaCM2Diff");
            }
        }

        /// <summary>
        /// Overall square-centimetre area difference, absolute or percent.
        /// </summary>
        public string Device0ComparisionOverallAvgPressureAreaCM2Diff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionOverallAvgPressureAreaCM2DiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0OverallAvgPressureAreaCM2 - this.Device0ComparisionOverallAvgPressureAreaCM2).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent form of the overall square-centimetre area difference.
        /// </summary>
        public double Device0ComparisionOverallAvgPressureAreaCM2DiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionOverallAvgPressureAreaCM2.PercDiff(this.Device0OverallAvgPressureAreaCM2);
            }
        }

        /// <summary>
        /// Overall reference maximum pressure, 0 while hidden; its setter refreshes the overall
        /// maximum difference text.
        /// </summary>
        public float Device0ComparisionOverallMaxPressure
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0;
                }

                return this.m_ComparisionOverallMaxPressure[0];
            }

            set
            {
                this.m_ComparisionOverallMaxPressure[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionOverallMaxPressure");
                NotifyPropertyChanged("Device0ComparisionOverallMaxPressureDiff");
            }
        }

        /// <summary>
        /// Overall maximum difference, formatted like the current one.
        /// </summary>
        public string Device0ComparisionOverallMaxPressureDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionOverallMaxPressureDiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0OverallMaxPressure - this.Device0ComparisionOverallMaxPressure).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent form of the overall maximum difference.
        /// </summary>
        public double Device0ComparisionOverallMaxPressureDiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionOverallMaxPressure.PercDiff(this.Device0OverallMaxPressure);
            }
        }

        /// <summary>
        /// Overall reference minimum. Like the current minimum, it returns the stored value without
        /// checking ShowDevice0Values.
        /// </summary>
        public float Device0ComparisionOverallMinPressure
        {
            get
            {
                return this.m_ComparisionOverallMinPressure[0];
            }
            set
            {
                this.m_ComparisionOverallMinPressure[0] = value;
                base.NotifyPropertyChanged("Device0ComparisionOverallMinPressure");
                NotifyPropertyChanged("Device0ComparisionOverallMinPressureDiff");
            }
        }

        /// <summary>
        /// Overall minimum difference text, 0 while hidden.
        /// </summary>
        public string Device0ComparisionOverallMinPressureDiff
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return "0";
                }

                if (this.ShowDifferencePercentStatisticValues)
                {
                    return this.Device0ComparisionOverallMinPressureDiffPerc.ToSignedString(1) + "%";
                }

                return (this.Device0OverallMinPressure - this.Device0ComparisionOverallMinPressure).ToSignedString(1);
            }
        }

        /// <summary>
        /// Percent form of the overall minimum difference.
        /// </summary>
        public double Device0ComparisionOverallMinPressureDiffPerc
        {
            get
            {
                if (this.ShowDevice0Values == false)
                {
                    return 0.0;
                }

                return this.Device0ComparisionOverallMinPressure.PercDiff(this.Device0OverallMinPressure);
            }
        }

        /// <summary>
        /// True only while comparison mode runs and this instance is the CurrentRecording side, so
        /// the reference and difference columns get width only on that side. It is evaluated on
        /// every read.
        /// </summary>
        public bool ShowComparisionStatisticValues
        {
            get
            {
                return (this.VisuPressApp.IsComparisionModeRunning) && (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording);
            }
        }

        /// <summary>
        /// Each read asks the reference instance through the proxy whether tare is selected there.
        /// The is-true pattern turns anything other than a true result, including null, into false.
        /// </summary>
        public bool IsTaraSelectedInReference
        {
            get
            {
                var reference = this.VisuPressApp.ProxySend_GetIsTaraSelectedInReference();
                return reference is true;
            }
        }

        /// <summary>
        /// Column header: the percent sign is added to the difference label while percent mode is
        /// on.
        /// </summary>
        public string DifferenceColumnButtonLabel
        {
            get
            {
                if (this.ShowDifferencePercentStatisticValues)
                {
                    return Properties.SeatMatMeasurementPage.Difference_Text + " %";
                }
                else
                {
                    return Properties.SeatMatMeasurementPage.Difference_Text;
                }
            }
        }

        /// <summary>
        /// Tooltip of the current-difference column; in percent mode "(in %)" is appended directly,
        /// without a space.
        /// </summary>
        public string CurrentDifferenceColumnButtonTooltip
        {
            get
            {
                if (this.ShowDifferencePercentStatisticValues)
                {
                    return Properties.SeatMatMeasurementPage.Difference_Curr_Tooltip + "(in %)";
                }
                else
                {
                    return Properties.SeatMatMeasurementPage.Difference_Curr_Tooltip;
                }
            }
        }

        /// <summary>
        /// Tooltip of the overall-difference column, built the same way as the current one.
        /// </summary>
        public string OverallDifferenceColumnButtonTooltip
        {
            get
            {
                if (this.ShowDifferencePercentStatisticValues)
                {
                    return Properties.SeatMatMeasurementPage.Difference_Overall_Tooltip + "(in %)";
                }
                else
                {
                    return Properties.SeatMatMeasurementPage.Difference_Overall_Tooltip;
                }
            }
        }

        /// <summary>
        /// Switches all difference texts between absolute and percent form. The setter raises
        /// change for the header, both tooltips and all ten difference texts because each of them
        /// reads this flag. It raises them even when the new value equals the old one.
        /// </summary>
        public bool ShowDifferencePercentStatisticValues
        {
            get
            {
                return this.m_bShowDifferencePercentStatisticValues;
            }
            set
            {
                this.m_bShowDifferencePercentStatisticValues = value;
                base.NotifyPropertyChanged("ShowDifferencePercentStatisticValues");
                NotifyPropertyChanged("DifferenceColumnButtonLabel");
                NotifyPropertyChanged("CurrentDifferenceColumnButtonTooltip");
                NotifyPropertyChanged("OverallDifferenceColumnButtonTooltip");
                NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureDiff");
                NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureAreaDiff");
                NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("Device0ComparisionCurrentMaxPressureDiff");
                NotifyPropertyChanged("Device0ComparisionCurrentMinPressureDiff");
                NotifyPropertyChanged("Device0ComparisionOverallAvgPressureDiff");
                NotifyPropertyChanged("Device0ComparisionOverallAvgPressureAreaDiff");
                NotifyPropertyChanged("Device0ComparisionOverallAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("Device0ComparisionOverallMaxPressureDiff");
                NotifyPropertyChanged("Device0ComparisionOverallMinPressureDiff");
            }
        }

        /// <summary>
        /// Raises change for each overall reference value so bindings read them again. No stored
        /// data changes, so this matters when something the getters read, such as
        /// ShowDevice0Values, changes without going through the setters.
        /// </summary>
        void UpdateComparisionOverallStatistic()
        {
            NotifyPropertyChanged("Device0ComparisionOverallAvgPressure");
            NotifyPropertyChanged("Device0ComparisionOverallTtlPressurePercent");
            NotifyPropertyChanged("Device0ComparisionOverallTtlFrontPressurePercent");
            NotifyPropertyChanged("Device0ComparisionOverallTtlBackPressurePercent");
            NotifyPropertyChanged("Device0ComparisionOverallAvgPressureArea");
            NotifyPropertyChanged("Device0ComparisionOverallAvgPressureAreaCM2");
            NotifyPropertyChanged("Device0ComparisionOverallMaxPressure");
            NotifyPropertyChanged("Device0ComparisionOverallMinPressure");
        }

        /// <summary>
        /// Current-frame counterpart of UpdateComparisionOverallStatistic: notifications only, with
        /// no stored value touched.
        /// </summary>
        void UpdateComparisionCurrentStatistic()
        {
            NotifyPropertyChanged("Device0ComparisionCurrentAvgPressure");
            NotifyPropertyChanged("Device0ComparisionCurrentTtlPressurePercent");
            NotifyPropertyChanged("Device0ComparisionCurrentTtlFrontPressurePercent");
            NotifyPropertyChanged("Device0ComparisionCurrentTtlBackPressurePercent");
            NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureArea");
            NotifyPropertyChanged("Device0ComparisionCurrentAvgPressureAreaCM2");
            NotifyPropertyChanged("Device0ComparisionCurrentMaxPressure");
            NotifyPropertyChanged("Device0ComparisionCurrentMinPressure");
        }

        /// <summary>
        /// Button handler that inverts the percent flag; going through the property setter also
        /// refreshes every dependent label and text.
        /// </summary>
        private void DiffValuesDisplayMode_Click(object sender, RoutedEventArgs e)
        {
            if (this.ShowDifferencePercentStatisticValues)
            {
                this.ShowDifferencePercentStatisticValues = false;
            }
            else
            {
                this.ShowDifferencePercentStatisticValues = true;
            }
        }

        /// <summary>
        /// Width of the own-value column: the SeatMatStatisticColumnWidth resource while comparison
        /// statistics are shown, otherwise 0.43 star. FindResource throws if the key cannot be
        /// found, and the cast needs a GridLength resource.
        /// </summary>
        public GridLength CurrentColumnWidth
        {
            get
            {
                if (this.ShowComparisionStatisticValues)
                {
                    return (GridLength)this.FindResource(@"SeatMatStatisticColumnWidth");
                }
                else
                {
                    return new GridLength(0.43, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Minimum width of the difference column: the resource value while comparing, otherwise 0
        /// so the column can collapse. The resource must be a double or the cast throws.
        /// </summary>
        public double DifferenceColumnMinWidth
        {
            get
            {
                if (this.ShowComparisionStatisticValues)
                {
                    return (double)this.FindResource(@"SeatMatStatisticDiffColumnWidthValue");
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Minimum width of the reference column, taken from SeatMatStatisticColumnWidthValue while
        /// comparing and 0 otherwise.
        /// </summary>
        public double ReferenceColumnMinWidth
        {
            get
            {
                if (this.ShowComparisionStatisticValues)
                {
                    return (double)this.FindResource(@"SeatMatStatisticColumnWidthValue");
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The label column minimum width comes from the resource in every mode; it does not depend
        /// on comparison.
        /// </summary>
        public double LabelColumnMinWidth
        {
            get
            {
                return (double)this.FindResource(@"LabelColumnMinWidth");
            }
        }

        /// <summary>
        /// Wenn wir im Vergleich laufen, dann wollen wir NUR die Statistik aktualisieren aber nicht das Bild.
        /// </summary>
        async Task VisuPressApp_NewCurrentStatisticDataReceivedForComparision(int visIdx, float maxPressure, float minPressure, float avgPressure,
            double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            // Only visualization index 0 is handled; updates for any other index are dropped
            // without notice. Any exception is logged asynchronously and not rethrown, so the
            // caller's await completes normally.
            try
            {
                if (visIdx == 0)
                {
                    this.OnDevice0StatisticDataReceivedForComparision(maxPressure, minPressure, avgPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisuPressApp_NewStatisticDataReceivedForComparision(...) failed!", ex);
            }
        }

        /// <summary>
        /// Writes one reference statistic set of the current frame into the device 0 comparison
        /// properties. The writes happen under Device0StatsCalcLock, so other code taking the same
        /// lock sees all five values of one update together.
        /// </summary>
        private void OnDevice0StatisticDataReceivedForComparision(float maxPressure, float minPressure, float avgPressure,
            int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                lock (this.Device0StatsCalcLock)
                {
                    // While the calibration state is NeutralPressureRight, no value changes and
                    // the previous reference figures stay on screen.
                    if (this.m_eCalibrationState != PressureCalibrationState.NeutralPressureRight)
                    {
                        this.Device0ComparisionCurrentAvgPressure = avgPressure;
                        this.Device0ComparisionCurrentAvgPressureArea = pressureArea;
                        // Converts square millimetres to square centimetres: 2500 mm² becomes 25
                        // cm².
                        this.Device0ComparisionCurrentAvgPressureAreaCM2 = (pressureAreaMM2 / 100);
                        this.Device0ComparisionCurrentMaxPressure = maxPressure;
                        this.Device0ComparisionCurrentMinPressure = minPressure;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged synchronously and swallowed. If a setter throws partway,
                // some of the five values may already hold the new figures while the others still
                // hold the old ones.
                Logger.LogException("OnDevice0StatisticDataReceivedForComparision(...) failed!", ex);
            }
        }

        /// <summary>
        /// Wenn wir im Vergleich laufen, dann wollen wir NUR die Statistik aktualisieren aber nicht das Bild.
        /// </summary>
        async Task VisuPressApp_NewOverallStatisticDataReceivedForComparision(int visIdx, float maxPressure, float minPressure, float avgPressure,
            double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            // Overall handler with the same rules: only index 0 is handled, and exceptions are
            // logged asynchronously and swallowed.
            try
            {
                if (visIdx == 0)
                {
                    this.OnDevice0OverallStatisticDataReceivedForComparision(maxPressure, minPressure, avgPressure,
                        ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisuPressApp_NewOverallStatisticDataReceivedForComparision(...) failed!", ex);
            }
        }

        /// <summary>
        /// Overall counterpart of OnDevice0StatisticDataReceivedForComparision; it uses the same
        /// lock and the same calibration check, and writes to the overall properties.
        /// </summary>
        private void OnDevice0OverallStatisticDataReceivedForComparision(float maxPressure, float minPressure, float avgPressure,
            double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                lock (this.Device0StatsCalcLock)
                {
                    if (this.m_eCalibrationState != PressureCalibrationState.NeutralPressureRight)
                    {
                        this.Device0ComparisionOverallAvgPressure = avgPressure;
                        this.Device0ComparisionOverallAvgPressureArea = pressureArea;
                        // Same division by 100, from square millimetres to square centimetres.
                        this.Device0ComparisionOverallAvgPressureAreaCM2 = (pressureAreaMM2 / 100);
                        this.Device0ComparisionOverallMaxPressure = maxPressure;
                        this.Device0ComparisionOverallMinPressure = minPressure;
                    }
                }
            }
            catch (Exception ex2)
            {
                // Logged and swallowed, so the overall reference values keep whatever the setters
                // had written before the failure.
                Logger.LogException("OnLeftStatisticDataReceivedAsync(...) failed!", ex2);
            }
        }
    }
}

/*
 * Turns per-sensor pressure value arrays into WPF bitmaps for the page's seat views, and lets
 * callers trigger toolbar and color-scale buttons by their names. Each image method first checks
 * that a data record and the shared VizViewSingleton exist. It then wraps the values in a
 * MatrixSensorsAnalyseFrame built with the record's scale limits, maps sensor index 0 and 1 to the
 * Left and Right view slots, and renders every sensor that has data into its slot. The variants
 * add a max pressure marker, a reference flag placed on the border image, or a mass point history
 * taken from the page's tared or raw arrays. All three hand VizViewSingleton to the renderer by
 * ref and return null rather than a partial array when rendering throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xaml;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.Logging;
using VisuPressPlugins;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;
namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement
        : SeatMatPageBase,
            VisuPressPlugins.ISupportDataVisualization2Plugin,
            VisuPressPlugins.ISupportDataVisualizationPlugin,
            VisuPressPlugins.ISupportGeneralStatisticData2Plugin,
            VisuPressPlugins.ISupportGeneralStatisticDataPlugin,
            VisuPressPlugins.ISupportPageMenuIntegrationPlugin,
            VisuPressPlugins.ISupportMasterDataOperationPlugin,
            VisuPressPlugins.ISupportRecordDataOperationPlugin,
            VisuPressPlugins.ISupportRecordDataComparisionPlugin,
            IVisuPressPage,
            Talmevio.AppConstructionKit.AppPage.ITranslation,
            Talmevio.AppConstructionKit.AppPage.ILoadFiles
    {
        /// <summary>
        /// Finds the analyse toolbar button whose Name matches, tags it and runs the same handler a
        /// press would, returning that handler's result. An unknown name returns false.
        /// </summary>
        private async Task<bool> ToggleAnalyseToolbarButtonByName(string btnName, bool newState)
        {
            // SingleOrDefault throws if two button keys carry the same Name, so names in this
            // dictionary must be unique.
            Button btn = m_AnalyseToolBarButtons.Keys.SingleOrDefault(it => it.Name == btnName);
            if (btn != null)
            {
                // The Tag is set before the handler runs, so AnalyseToolbarButtonPressed finds
                // this marker string on the button while it executes.
                btn.Tag = "called by proxy";
                return await AnalyseToolbarButtonPressed(btn);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves a name first against the color scale setting buttons, where the button's list
        /// position becomes the new scale setting index. Otherwise it checks four fixed button
        /// names, whose click handlers are invoked directly. Any other name returns false.
        /// </summary>
        private async Task<bool> ToggleScaleColorSettingButtonByName(string btnName, bool newState)
        {
            Button btn = m_lstScaleColorSettingButtons.SingleOrDefault(it => it.Name == btnName);
            if (btn != null)
            {
                // IndexOf looks up the button that was just found in the same list, so the index
                // passed on is always a valid position.
                return await SetCurrentColorScaleSettingIdxAsync(m_lstScaleColorSettingButtons.IndexOf(btn));
            }
            else if (btnName == "SetReferenceMarkerModeButton")
            {
                // The handler is called with a null sender, and newState reaches it only through
                // the Handled flag of the event args.
                SetMarkerMode_Click(null, new RoutedEventArgs(ButtonBase.ClickEvent)
                {
                    Handled = newState
                });
                // These branches report true as soon as the handler has been called, whatever the
                // handler did.
                return true;
            }
            else if (btnName == "SwitchTaraButton")
            {
                SwitchTaraButton_Click(null, new RoutedEventArgs(ButtonBase.ClickEvent)
                {
                    Handled = newState
                });
                return true;
            }
            else if (btnName == "MasspointsButton")
            {
                MasspointsButton_Click(null, new RoutedEventArgs(ButtonBase.ClickEvent)
                {
                    Handled = newState
                });
                return true;
            }
            else if (btnName == "LiveCopButton")
            {
                LiveCopButton_Click(null, new RoutedEventArgs(ButtonBase.ClickEvent)
                {
                    Handled = newState
                });
                return true;
            }
            return false;
        }
        /// <summary>
        /// Renders one colored bitmap per sensor, optionally with a black max pressure marker, and
        /// returns the bitmaps indexed by view slot. Null comes back when no record or view is
        /// loaded, or when any rendering step throws.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues, bool bWithMaxMarker = false)
        {
            if (CurrentDataRecord == null)
            {
                return null;
            }

            if (VizViewSingleton == null)
            {
                return null;
            }

            // sensorValues must not be null. Both this line and the frame construction run outside
            // the try block, so failures here reach the caller instead of being logged.
            int nSensorCount = sensorValues.Length;
            MatrixSensorsAnalyseFrame sensors = new MatrixSensorsAnalyseFrame(
                sensorValues,
                CurrentDataRecord.MinNmScale,
                CurrentDataRecord.MaxNmScale
            );

            HorizontalPosition[] arrSensorViewPositions =
                ArrayHelper.CreateAndInitArray<HorizontalPosition>(
                    VizViewSingleton.VisualizationCount,
                    HorizontalPosition.Undefined
                );
            // A slot stays null for any sensor whose value array is null, so callers can receive
            // null entries inside a non-null array.
            BitmapSource[] arrBmp = ArrayHelper.CreateAndInitArray<BitmapSource>(
                nSensorCount,
                null
            );
            // This two-entry table is the one the loop reads: sensor 0 goes to the slot numbered
            // by Left and sensor 1 to the slot numbered by Right. A third sensor index falls
            // outside it, throws inside the try, and makes the whole result null.
            arrSensorViewPositions = new HorizontalPosition[]
            {
                HorizontalPosition.Left,
                HorizontalPosition.Right
            };

            // With bWithMaxMarker set, the max pressure point is drawn over the colored image.
            // Neither choice applies the RGB filter.
            VisualizationImageType imageType = bWithMaxMarker
                ? VisualizationImageType.ColoredAndSensorMaxPointWithOutRGBFilter
                : VisualizationImageType.ColoredWithOutRGBFilter;
            try
            {
                for (int si = 0; si < nSensorCount; si++)
                {
                    if (sensors != null && sensors.SensorValues != null && sensors.SensorValues[si] != null)
                    {
                        // The enum value itself serves as the index for both the visualizer lookup
                        // and the result slot.
                        int vizi = (int)arrSensorViewPositions[si];
                        switch (imageType)
                        {
                            case VisualizationImageType.ColoredWithOutRGBFilter:
                                {
                                    arrBmp[vizi] = sensors.GetSensorBitmapImage(
                                        si,
                                        vizi,
                                        ref VizViewSingleton,
                                        MINSCALE,
                                        MAXSCALE
                                    );
                                    break;
                                }
                            case VisualizationImageType.ColoredAndSensorMaxPointWithOutRGBFilter:
                                {
                                    // while doing a measurement, display the latest max pressure point overlay in black
                                    arrBmp[vizi] = sensors.GetSensorBitmapImageWithMaxPressureMarkerPoint(
                                        si,
                                        vizi,
                                        ref VizViewSingleton,
                                        15,
                                        3,
                                        Colors.Black,
                                        MINSCALE,
                                        MAXSCALE
                                    );
                                    break;
                                }
                        }

                        // Sitzplan Ausrichtung rotiert, so das die Mehrfachsitze nebeneinander links/rechts
                        // zu sehen sind
                        // Beachte, dass die Sitze im geometrischen Layout des gespiegelte Rückenlehne nun rechts
                        // zu sehen ist.
                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            // Rotation is applied only when the record has device set info;
                            // otherwise the bitmap keeps the renderer's orientation.
                            // TransformedBitmap accepts only right-angle rotations, so any other
                            // visualizer angle throws and leads to the null result.
                            RotateTransform transform = new RotateTransform(
                                VizViewSingleton.GetVisualizer(vizi).RotationAngle
                            );
                            arrBmp[vizi] = new TransformedBitmap(arrBmp[vizi], transform);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure throws away every image already built. The caller gets null and never
                // a partially filled array.
                await Logger.LogExceptionAsync("VisuPressApp_GetVisualizationImages() failed!", ex);
                return null;
            }

            return arrBmp;
        }

        /// <summary>
        /// Works like GetVisualizationImages, but each sensor image carries the flag of the
        /// reference marker for its view slot, positioned on that slot's border image.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarker(
            IVisuPressPlugin sender, float[][] sensorValues,
            ReferenceMarkerItem[] referenceMarkers
        )
        {
            if (CurrentDataRecord == null)
            {
                return null;
            }

            if (VizViewSingleton == null)
            {
                return null;
            }

            int nSensorCount = sensorValues.Length;
            MatrixSensorsAnalyseFrame sensors = new MatrixSensorsAnalyseFrame(
                sensorValues,
                CurrentDataRecord.MinNmScale,
                CurrentDataRecord.MaxNmScale
            );

            HorizontalPosition[] arrSensorViewPositions =
                ArrayHelper.CreateAndInitArray<HorizontalPosition>(
                    VizViewSingleton.VisualizationCount,
                    HorizontalPosition.Undefined
                );
            BitmapSource[] arrBmp = ArrayHelper.CreateAndInitArray<BitmapSource>(
                nSensorCount,
                null
            );
            // The border images are fetched before the try, so a failure there is not logged by
            // this method. Their pixel sizes define the coordinate space in which the flag
            // position is computed.
            BitmapSource[] arrBorderBmp = await GetVisualizationBorderImage(null);
            arrSensorViewPositions = new HorizontalPosition[]
            {
                HorizontalPosition.Left,
                HorizontalPosition.Right
            };
            try
            {
                // create measurement images
                for (int si = 0; si < nSensorCount; si++)
                {
                    // only if there are valid sensor data
                    if (sensors is { SensorValues: not null } && sensors.SensorValues[si] != null)
                    {
                        int vizi = (int)arrSensorViewPositions[si];

                        // The angle goes through MapRotationAngle and is then used, negated, only
                        // to move the flag point. This method wraps nothing in a
                        // TransformedBitmap.
                        double angle = VizViewSingleton.GetVisualizer(vizi).RotationAngle;
                        angle = MapRotationAngle(angle);

                        // referenceMarkers is indexed by view slot, so it needs an entry at every
                        // slot that a sensor maps to.
                        FlagMarker flagMarker = new FlagMarker(
                            GetFlagMarkerById(referenceMarkers[vizi].Id)
                        );
                        // The marker location is multiplied by the border image's pixel size. For
                        // example, X 0.25 on a 200-pixel-wide border gives 50.
                        double xLocation = flagMarker.Location.X * arrBorderBmp[vizi].PixelWidth;
                        double yLocation = flagMarker.Location.Y * arrBorderBmp[vizi].PixelHeight;

                        Point pixelLocation = new Point(xLocation, yLocation);
                        // The pixel point is rotated about the center of the border image by the
                        // negated mapped angle.
                        Point rotatedLocation = RotateAroundCenter(
                            pixelLocation,
                            arrBorderBmp[vizi].PixelWidth,
                            arrBorderBmp[vizi].PixelHeight,
                            -angle
                        );

                        // The point is moved back by the flag's pin-tip offsets before it is
                        // handed over together with the flag image.
                        rotatedLocation.Offset(
                            -flagMarker.PinTipXOffset,
                            -flagMarker.PinTipYOffset
                        );
                        BitmapSource flagImage = sensors.GetFlagMarkerImage(flagMarker, 90, 85);

                        arrBmp[vizi] = sensors.GetSensorBitmapImageWithReferenceMarkerFlag(
                            si,
                            vizi,
                            ref VizViewSingleton,
                            arrBorderBmp[vizi],
                            flagImage,
                            rotatedLocation,
                            MINSCALE,
                            MAXSCALE
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VisuPressApp_GetVisualizationImages() failed!", ex);
                return null;
            }

            return arrBmp;
        }

        /// <summary>
        /// Renders each seat with its mass point history drawn over it. The history comes from
        /// either the tared or the raw array, and each result is rotated the same way as in
        /// GetVisualizationImages.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(
            IVisuPressPlugin sender, float[][] sensorValues,
            bool useTaredValues
        )
        {
            if (CurrentDataRecord == null)
            {
                return null;
            }

            if (VizViewSingleton == null)
            {
                return null;
            }

            int nSensorCount = sensorValues.Length;
            MatrixSensorsAnalyseFrame sensors = new MatrixSensorsAnalyseFrame(
                sensorValues,
                CurrentDataRecord.MinNmScale,
                CurrentDataRecord.MaxNmScale
            );

            HorizontalPosition[] arrSensorViewPositions =
                ArrayHelper.CreateAndInitArray<HorizontalPosition>(
                    VizViewSingleton.VisualizationCount,
                    HorizontalPosition.Undefined
                );
            BitmapSource[] arrBmp = ArrayHelper.CreateAndInitArray<BitmapSource>(
                nSensorCount,
                null
            );
            arrSensorViewPositions = new HorizontalPosition[]
            {
                HorizontalPosition.Left,
                HorizontalPosition.Right
            };
            try
            {
                // massPointIndex is never changed in the loop, so every seat uses the first entry
                // of its history collection.
                int massPointIndex = 0;
                for (int si = 0; si < nSensorCount; si++)
                {
                    // only if there are valid sensor data
                    if (sensors is { SensorValues: not null } && sensors.SensorValues[si] != null)
                    {
                        int vizi = (int)arrSensorViewPositions[si];

                        int seatNr = 0;
                        // The seat number comes from the device set's horizontal position for
                        // sensor si. Right gives seat 1 and anything else gives seat 0; the seat
                        // number picks the row in the tared or raw mass point arrays.
                        if (HorizontalPosition.Right == CurrentDeviceSetInfo.GetHorizontalPosition(si))
                        {
                            seatNr = 1;
                        }

                        // ToList builds a new list, so the renderer works on a list separate from
                        // the page's stored array.
                        List<Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F> massPoints = new List<Point2F>();
                        if (useTaredValues)
                        {
                            // use tared values
                            massPoints = m_arrAnalyseSensorMassPointsTared[seatNr][massPointIndex].ToList();
                        }
                        else
                        {
                            // use raw values
                            massPoints = m_arrAnalyseSensorMassPointsRaw[seatNr][massPointIndex].ToList();
                        }

                        // RGB Filter wurde wegen schlechter Darstellung entfernt
                        // while doing a pressure measurement, display the mass point history overlay
                        arrBmp[vizi] = sensors.GetSensorBitmapImageWithMasspointHistory(
                            si,
                            vizi,
                            ref VizViewSingleton,
                            massPoints,
                            Colors.Black,
                            2,
                            4,
                            Colors.Black,
                            MINSCALE,
                            MAXSCALE,
                            bAddRGBFilter: false
                        );

                        // Sitzplan Ausrichtung rotiert, so das die Mehrfachsitze nebeneinander links/rechts
                        // zu sehen sind
                        // Beachte, dass die Sitze im geometrischen Layout des gespiegelte Rückenlehne nun rechts
                        // zu sehen ist.
                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            // As in GetVisualizationImages, the bitmap is rotated only when the
                            // record has device set info, and only a right-angle visualizer angle
                            // avoids an exception here.
                            RotateTransform transform = new RotateTransform(
                                VizViewSingleton.GetVisualizer(vizi).RotationAngle
                            );
                            arrBmp[vizi] = new TransformedBitmap(arrBmp[vizi], transform);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the loop is logged, and the caller receives null instead of the
                // images built so far.
                await Logger.LogExceptionAsync("GetVisualizationImagesWithMasspointHistory() failed!", ex);
                return null;
            }

            return arrBmp;
        }
    }
}

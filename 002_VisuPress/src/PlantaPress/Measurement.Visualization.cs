
/*
 * Builds the pressure images for the measurement page: one image per sensor showing its mass point
 * history, and one combined centre-of-pressure image for the two sensors. Both methods build a
 * MatrixSensorsAnalyseFrame from the given sensor values and the current record's min and max
 * scale. They then take tared or raw mass point lists held in page fields and draw through the
 * shared VizViewSingleton, passed by ref. An exception is logged and the method returns null. File
 * loading is handed on to removing records from the connected device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;

using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Newtonsoft.Json.Linq;

using Talmevio.AppConstructionKit.AppPage;

using VisuPress.Logging;
using VisuPressPlugins;
using HorizontalPosition = FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition;

namespace VisuPress.PlantaPress
{
	/// <summary>
	/// Measurement.xaml
	/// </summary>
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		#region methods

		#region pressure

		/// <summary>
		/// Berechnet die Images, die die Masspointhistory zeigen, unabhängig vom Messmodus
		/// </summary>
		/// <param name="sensorValues"></param>
		/// <returns></returns>
		public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(float[][] sensorValues, bool useTaredValues)
		{
			BitmapSource[] matrixSensorImages = null;
			// Without a current record or visualizer, no array is built and null is returned.
			if (CurrentDataRecord is not null && VizViewSingleton is not null)
			{
				int countSensors = sensorValues.Length;
				//initialise Transformationcontainer and -state
				MatrixSensorsAnalyseFrame matrixSensorsAnalyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
				HorizontalPosition[] CurrentTransformations = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);
				// One slot per sensor, all null at first, so a sensor whose values are null keeps
				// a null image.
				matrixSensorImages = ArrayHelper.CreateAndInitArray<BitmapSource>(countSensors, null);
				// Replaces the array built above, so sensor 0 draws into the slot numbered by the
				// integer value of Left and sensor 1 into Right's slot. A third sensor would index
				// past these two entries, land in the catch and return null.
				CurrentTransformations = [HorizontalPosition.Left, HorizontalPosition.Right];
				try
				{
					// index is not changed in the loop, so every sensor reads entry 0 of its
					// side's mass point history.
					int index = 0;
					// ok, wir schreiben alle der Reihe nach raus, egal welcher Okt
					for (int i = 0; i < countSensors; i++)
					{
						if (matrixSensorsAnalyseFrame is not null && matrixSensorsAnalyseFrame.SensorValues is not null && matrixSensorsAnalyseFrame.SensorValues[i] is not null)
						{
							int currentTransformationIndex = (int)CurrentTransformations[i];
							int analyseFramesTransformationindex = 0;
							// The history row follows the device set's position for sensor i, not
							// the image slot: Right selects row 1 and any other position selects
							// row 0.
							if (HorizontalPosition.Right == CurrentDeviceSetInfo.GetHorizontalPosition(i))
							{
								analyseFramesTransformationindex = 1;
							}
							List<Point2F> analyseSensorMassPointsTared = new List<Point2F>();
							// ToList gives the drawing call its own list instead of the stored
							// array.
							if (useTaredValues)
							{
								analyseSensorMassPointsTared = m_arrAnalyseSensorMassPointsTared[analyseFramesTransformationindex][index].ToList();
							}
							else
							{
								analyseSensorMassPointsTared = m_arrAnalyseSensorMassPointsRaw[analyseFramesTransformationindex][index].ToList();
							}
							matrixSensorImages[currentTransformationIndex] = matrixSensorsAnalyseFrame.GetSensorBitmapImageWithMasspointHistory(i, currentTransformationIndex, ref VizViewSingleton, analyseSensorMassPointsTared, Colors.Black, 2f, 4f, Colors.Black, MINSCALE, MAXSCALE);
							// The rotation is applied only when the record has device set info.
							// Its angle comes from the visualizer of the same slot, and the drawn
							// bitmap is wrapped in a TransformedBitmap rather than redrawn.
							if (CurrentDataRecord.DeviceSetInfo is not null)
							{
								RotateTransform rtTransformationDef = new RotateTransform(VizViewSingleton.GetVisualizer(currentTransformationIndex).RotationAngle);
								matrixSensorImages[currentTransformationIndex] = new System.Windows.Media.Imaging.TransformedBitmap(matrixSensorImages[currentTransformationIndex], rtTransformationDef);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A failure at any sensor discards every image, including those already drawn.
					matrixSensorImages = null;
					await Logger.LogExceptionAsync($"{nameof(GetVisualizationImagesWithMasspointHistory)}() failed!", ex);
				}
			}
			return matrixSensorImages;
		}

		/// <summary>
		/// Berechnet die Cop-Medien, unabhängig vom Messmodus
		/// </summary>
		/// <param name="sensorValues"></param>
		/// <returns></returns>
		public async Task<BitmapSource> GetVisualizationCopImage(float[][] sensorValues, bool useTaredValues)
		{
			BitmapSource resultMedia = null;
			try
			{
				MatrixSensorsAnalyseFrame matrixSensorsAnalyseFrame;
				int leftSensorIndex = 0;
				int rightSensorIndex = 1;
				// The integer values of these positions become the target slots handed to the COP
				// drawing call.
				HorizontalPosition leftPosition = CurrentDeviceSetInfo.GetHorizontalPosition(leftSensorIndex);
				HorizontalPosition rightPosition = CurrentDeviceSetInfo.GetHorizontalPosition(rightSensorIndex);
				int leftIndex = (int)leftPosition;
				int rightIndex = (int)rightPosition;
				bool mirrorRight = false;

				// Normal order: sensor 0 left or unassigned, and sensor 1 right or unassigned.
				// None fits both branches and the first wins, so both None gives no swap.
				if ((leftPosition is HorizontalPosition.Left or HorizontalPosition.None) && (rightPosition is HorizontalPosition.Right or HorizontalPosition.None))
				{
					mirrorRight = false;
					matrixSensorsAnalyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
				}
				else if ((rightPosition is HorizontalPosition.Left or HorizontalPosition.None) && (leftPosition is HorizontalPosition.Right or HorizontalPosition.None))
				{
					// Swapped order: new arrays receive sensor 1's values at index 0 and sensor
					// 0's at index 1, leaving the caller's arrays unchanged, and the right side is
					// drawn mirrored.
					mirrorRight = true;
					//in most cases m_arrSensorValues[0] is for the left foot, but if not invert them

					float[][] mirroredFloatArray = new float[sensorValues.Length][];
					// A null sensor leaves its swapped slot null.
					if (sensorValues is not null && sensorValues[rightSensorIndex] is not null)
					{
						mirroredFloatArray[leftSensorIndex] = new float[sensorValues[rightSensorIndex].Length];
						sensorValues[rightSensorIndex].CopyTo(mirroredFloatArray[leftSensorIndex], 0);
					}
					if (sensorValues is not null && sensorValues[leftSensorIndex] is not null)
					{
						mirroredFloatArray[rightSensorIndex] = new float[sensorValues[leftSensorIndex].Length];
						sensorValues[leftSensorIndex].CopyTo(mirroredFloatArray[rightSensorIndex], 0);
					}

					matrixSensorsAnalyseFrame = new MatrixSensorsAnalyseFrame(mirroredFloatArray, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
				}
				else
				{
					// Any other mix, such as both sensors reporting Left, uses the values
					// unswapped with no mirroring.
					matrixSensorsAnalyseFrame = new MatrixSensorsAnalyseFrame(sensorValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
				}

				// Uses the mass point history of all sensors combined, tared or raw.
				if (useTaredValues)
				{
					resultMedia = matrixSensorsAnalyseFrame.GetBitmapImageWithCopDiagram(leftSensorIndex, leftIndex, rightSensorIndex, rightIndex, ref VizViewSingleton, m_arrAnalyseAllSensorsMassPointsTared.ToList(), Colors.DarkViolet, 2f, 2f, Colors.DarkViolet, MINSCALE, MAXSCALE, mirrorRight);
				}
				else
				{
					resultMedia = matrixSensorsAnalyseFrame.GetBitmapImageWithCopDiagram(leftSensorIndex, leftIndex, rightSensorIndex, rightIndex, ref VizViewSingleton, m_arrAnalyseAllSensorsMassPointsRaw.ToList(), Colors.DarkViolet, 2f, 2f, Colors.DarkViolet, MINSCALE, MAXSCALE, mirrorRight);
				}

			}
			catch (Exception ex)
			{
				// resultMedia is only set by the last step, so any exception returns null.
				await Logger.LogExceptionAsync($"{nameof(GetVisualizationCopImage)}() failed!", ex);
			}
			return resultMedia;
		}

		#endregion pressure

		#region load files

		/// <summary>
		/// Forwards both arguments to ConnectedDeviceRemoveAllRecords and returns its bool result
		/// unchanged.
		/// </summary>
		public async Task<bool> LoadFilesAsync(List<FtdiCommunication.DeviceFileInfo> filesToRemove, bool doReloadListAfterRemoved)
		{
			return await ConnectedDeviceRemoveAllRecords(filesToRemove, doReloadListAfterRemoved);
		}
		#endregion load files

		#endregion methods
	}
}

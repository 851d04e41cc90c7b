/*
 * Implements a PDF report plugin screen for the host application: it stores report settings and
 * two company logos in application settings, registers itself in the measurement page footer, and
 * drives an embedded web view whose script builds the PDF as base64. InitializePlugin must run
 * first because OnStartPlugin does nothing unless IsPluginInitialized is true; start-up then sets
 * the UI culture, builds the GUI and raises PluginStarted. Sensor and record details are read from
 * CurrentRecordData, or from reference arrays when comparing. They are pushed into the web view
 * through the Set* helpers, and the decoded PDF is written to disk, opened or attached to a mail.
 * Localized text comes from the plugin's resource class, with comma- and colon-separated values
 * parsed by the static resource helpers.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Collections;
using System.Threading;
using System.Globalization;
using System.Runtime.CompilerServices;
using VisuPress;
using VisuPressPlugins;
using VisuPress.CoreTypes;
using VisuPress.DefaultSettings;
using VisuPress.Serializing;
using VisuPress.Logging;
using MasterDataComponents;
using MeasuringComponents;
using System.Text;
using System.Linq.Expressions;
using Microsoft.Win32;
using Helpers;
using Helpers.Extensions;
using Talmevio.AppConstructionKit.AppControls;

namespace VPP_PdfReport
{
	public partial class PdfOptionsScreen : UserControl, INotifyPropertyChanged, IVisuPressPlugin, IGeneralStatisticData2Plugin, IGeneralStatisticDataPlugin, IDataVisualizationPlugin, IVisuPressPluginMenuIntegration, IScreenPlugin, IRecordDataOperationPlugin, IMasterDataOperationPlugin, IRecordDataComparisionPlugin
	{
		#region Pdf Settings

		/// <summary>
		/// Holds the settings object in memory only; SavePDFSettings must be called to persist it,
		/// and LoadPDFSettings does not assign it.
		/// </summary>
		public HumanPDFSettings PDFSettings
		{
			get
			{
				return m_PDFSettings;
			}
			set
			{
				m_PDFSettings = value;
				NotifyPropertyChanged("PDFSettings");
			}
		}

		/// <summary>
		/// Backed directly by the persisted application settings. The setter writes and saves only
		/// when the text actually changes, so setting the same JSON again causes no save and no
		/// change notification.
		/// </summary>
		public String JsonPdfSettings
		{
			get
			{
				return Properties.Settings.Default.PdfSettings;
			}
			set
			{
				if (value != Properties.Settings.Default.PdfSettings)
				{
					Properties.Settings.Default.PdfSettings = value;
					NotifyPropertyChanged("JsonPdfSettings");
					Properties.Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// Serializes PDFSettings to JSON and routes it through JsonPdfSettings, which stores and
		/// saves it. Returns false, after logging, if serialization throws.
		/// </summary>
		public async Task<bool> SavePDFSettings()
		{
			bool bRes = false;
			try
			{
				this.JsonPdfSettings = await VisuPress.Serializing.CustomSerializer.SerializeJson<HumanPDFSettings>(PDFSettings, true);
				bRes = true;
			}
			catch (Exception ex)
			{
				Logger.LogException("SavePDFSettings(...) failed!", ex);
				bRes = false;
			}

			return bRes;
		}

		/// <summary>
		/// Deserializes the stored JSON into a new settings object and returns it without touching
		/// PDFSettings. Any deserialization failure is logged and yields null, so callers must
		/// handle a null result.
		/// </summary>
		public async Task<HumanPDFSettings> LoadPDFSettings()
		{
			HumanPDFSettings test = null;
			try
			{
				test = await VisuPress.Serializing.CustomSerializer.DeserializeJson<HumanPDFSettings>(this.JsonPdfSettings, true);

			}
			catch (Exception ex)
			{
				Logger.LogException("LoadPDFSettings() failed!", ex);
				test = null;
			}

			return test;
		}

		/// <summary>
		/// The logo image bytes are kept as base64 text in application settings, because the
		/// settings store holds strings; only a change triggers a save.
		/// </summary>
		public String CompanyLogoAFileBase64
		{
			get
			{
				return Properties.Settings.Default.CompanyLogoAFileBase64;
			}
			set
			{
				if (value != Properties.Settings.Default.CompanyLogoAFileBase64)
				{
					Properties.Settings.Default.CompanyLogoAFileBase64 = value;
					NotifyPropertyChanged("CompanyLogoAFileBase64");
					Properties.Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// The path is kept only in the instance field, not in settings, so it is lost on restart
		/// while the base64 content survives. The setter still saves settings on change.
		/// </summary>
		public String CompanyLogoAFile
		{
			get
			{
				return m_CompanyLogoAFile;
			}
			set
			{
				if (value != m_CompanyLogoAFile)
				{
					m_CompanyLogoAFile = value;
					NotifyPropertyChanged("CompanyLogoAFile");
					Properties.Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// Read the logo picture of the company in to the settings
		/// </summary>
		/// <param name="newCompanyLogoFilepath">The company logo file path.</param>
		public bool SaveCompanyLogoA(String newCompanyLogoFilepath)
		{
			// Result is true only when both the stored base64 and the path end up non-empty. For
			// example, a 3-byte file gives 4 base64 characters and true, while a zero-byte file
			// gives an empty string and false. A missing or unreadable path throws inside
			// ReadAllBytes, which is logged and returns false with nothing changed.
			bool bRes = false;
			try
			{
				Byte[] companyLogoFileBytes = File.ReadAllBytes(newCompanyLogoFilepath);
				String companyLogoFileBase64 = Convert.ToBase64String(companyLogoFileBytes);

				// Content is stored before the path, so if the setters run, settings already hold
				// the new image bytes.
				CompanyLogoAFileBase64 = companyLogoFileBase64;
				CompanyLogoAFile = newCompanyLogoFilepath;

				if (CompanyLogoAFileBase64 != null && CompanyLogoAFileBase64 != "" && CompanyLogoAFile != null && CompanyLogoAFile != "")
				{
					bRes = true;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("SaveCompanyLogo(...) failed!", ex);
				return false;
			}

			return bRes;
		}

		public String CompanyLogoBFileBase64
		{
			get
			{
				return Properties.Settings.Default.CompanyLogoBFileBase64;
			}
			set
			{
				if (value != Properties.Settings.Default.CompanyLogoBFileBase64)
				{
					Properties.Settings.Default.CompanyLogoBFileBase64 = value;
					NotifyPropertyChanged("CompanyLogoBFileBase64");
					Properties.Settings.Default.Save();
				}
			}
		}

		public String CompanyLogoBFile
		{
			get
			{
				return m_CompanyLogoBFile;
			}
			set
			{
				if (value != m_CompanyLogoBFile)
				{
					m_CompanyLogoBFile = value;
					NotifyPropertyChanged("CompanyLogoBFile");
					Properties.Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// Read the logo picture of the company in to the settings
		/// </summary>
		/// <param name="newCompanyLogoFilepath">The company logo file path.</param>
		public bool SaveCompanyLogoB(String newCompanyLogoFilepath)
		{
			// Same flow as SaveCompanyLogoA but for the second logo slot: read bytes, convert to
			// base64, store content then path, and report true only when both are non-empty.
			bool bRes = false;
			try
			{
				Byte[] companyLogoFileBytes = File.ReadAllBytes(newCompanyLogoFilepath);
				String companyLogoFileBase64 = Convert.ToBase64String(companyLogoFileBytes);

				CompanyLogoBFileBase64 = companyLogoFileBase64;
				CompanyLogoBFile = newCompanyLogoFilepath;

				if (CompanyLogoBFileBase64 != null && CompanyLogoBFileBase64 != "" && CompanyLogoBFile != null && CompanyLogoBFile != "")
				{
					bRes = true;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("SaveCompanyLogo(...) failed!", ex);
				return false;
			}

			return bRes;
		}
		#endregion
		


		#region Plugin

		/// <summary>
		/// Raising CanGeneratePdfReport as well lets anything bound to that property re-evaluate
		/// when the initialization state flips.
		/// </summary>
		public bool IsPluginInitialized
		{
			get
			{
				return m_bIsPluginInitialized;
			}
			set
			{
				m_bIsPluginInitialized = value;
				NotifyPropertyChanged("IsPluginInitialized");
				NotifyPropertyChanged("CanGeneratePdfReport");
			}
		}

		/// <summary>
		/// A null version info marks the plugin as not initialized and returns null, so the host
		/// gets no integration definition. The resource manager is set up in both cases, so
		/// localized strings are available either way.
		/// </summary>
		public PluginIntegrationDefinition InitializePlugin(FileVersionInfo visuPressFileVersionInfo)
		{
			PluginIntegrationDefinition pluginIntegration = null;

			m_VPVersionInfo = visuPressFileVersionInfo;
			if (m_VPVersionInfo != null)
			{
				this.IsPluginInitialized = true;

				// Registers the plugin only on the measurement page, as a footer button, shown
				// non-modally, with footer items kept visible.
				pluginIntegration = new PluginIntegrationDefinition()
				{
					IntegratePluginInPage = new Dictionary<VisuPressPageType, PageIntegrationDefinition>() 
					{
						{
							VisuPressPageType.MeasurementPage,
							new MeasurementPageIntegrationDefinition(MenuIntegrationType.ContainedAndReplaced, 
																	   false,	//Integrate in header button menu
																	   false,	//Integrate in info button menu
																	   false,	//Integrate in side bar menu
																	   true,	//Integrate in footer button menu
																	   false,	//Is Tool Window
																	   false,	//Is modal
																	   false,	//Keep SideMenu
																	   true)	//Show footer items
						}
					}
				};
			}
			else
			{
				this.IsPluginInitialized = false;
			}

			InitResourceManager();

			return pluginIntegration;
		}

		/// <summary>
		/// Like IsPluginInitialized, also raises CanGeneratePdfReport because that value depends on
		/// this flag.
		/// </summary>
		public bool IsPluginStarted
		{
			get
			{
				return m_bIsPluginStarted;
			}
			set
			{
				m_bIsPluginStarted = value;
				NotifyPropertyChanged("IsPluginStarted");
				NotifyPropertyChanged("CanGeneratePdfReport");
			}
		}

		/// <summary>
		/// Order matters: the main grid is shown and the personal info grid collapsed first, then
		/// the culture is applied so GUI initialization sees the right language. Only then is the
		/// started state recorded and announced. When the plugin was never initialized, nothing is
		/// shown and false is returned.
		/// </summary>
		public async Task<bool> OnStartPlugin()
		{
			if (this.IsPluginInitialized)
			{
				this.RightMainGrid.Visibility = System.Windows.Visibility.Visible;
				this.RightPersonalInfoGrid.Visibility = System.Windows.Visibility.Collapsed;

				this.SetCurrentUICulture();

				this.IsPluginStarted = await this.InitializePluginGui();

				// Awaited only when handlers are subscribed.
				var pluginStarted = this.PluginStarted;
				// The delegate is copied to a local before the null check so an unsubscribe
				// between check and invoke cannot leave a null to call.
				if (pluginStarted != null)
				{
					await pluginStarted.Invoke(this, this.IsPluginStarted);
				}
			}
			else
			{
				this.IsPluginStarted = false;
			}

			return this.IsPluginStarted;
		}

		public String PluginId
		{
			get
			{
				return "VPP_PDFReport";
			}
		}

		public String PluginInformations
		{
			get
			{
				return "PDF Report Plugin by Talmevio Technologies.";
			}
		}

		public event NotifyPluginStarted PluginStarted;
		public event NotifyPluginFinished PluginFinished;

		public event NotifyPluginShowWaitScreen PluginShowWaitScreen;
		public event NotifyPluginChangeWaitScreenMessage PluginChangeWaitScreenMessage;
		public event NotifyPluginHideWaitScreen PluginHideWaitScreen;



		#endregion


		#region CurrentMasterData

		public HumanPatientData CurrentMasterData
		{
			get
			{
				return m_CurrentMasterData;
			}
			set
			{
				m_CurrentMasterData = value;
				NotifyPropertyChanged("CurrentMasterData");
			}
		}

		#endregion CurrentMasterData

		#region CurrentRecordData

		public MeasuringComponents.Pressure.MatrixSensor.MatrixSensorDataRecordBase CurrentRecordData
		{
			get
			{
				return m_CurrentRecordData;
			}
			set
			{
				m_CurrentRecordData = value;
				NotifyPropertyChanged("CurrentRecordData");
			}
		}

		/// <summary>
		/// Chooses the localized filename prefix by sensor connection count: one connection uses
		/// the seat mat resource, two use the general resource. Any other count, or missing record
		/// or device info, keeps the built-in default text.
		/// </summary>
		private String ReportFilenameFirstPartText 
		{
			get
			{
				String testMsg = "Sensor CAM Export ";

				if (this.CurrentRecordData != null && this.CurrentRecordData.DeviceSetInfo != null)
				{
					if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 1)
					{
						testMsg = GetPluginStringResource("SeatMat_ReportFilenameFirstPartText");
					}
					else if (this.CurrentRecordData.DeviceSetInfo.SensorConnectionCount == 2)
					{
						testMsg = GetPluginStringResource("ReportFilenameFirstPartText");
					}
				}

				return testMsg;
			} 
		}

		/// <summary>
		/// Asks the web view script to build the PDF and return it as a base64 data URI string. The
		/// "data:application/pdf;base64," prefix is stripped before decoding. Success requires a
		/// non-empty decoded result and the file existing after the write. Every failure path shows
		/// the same localized error dialog and returns false.
		/// </summary>
		private async Task<bool> CreateAndWritePdfReport(String reportFilenameToSave)
		{
			bool bRes = false;
			try
			{
				String base64SystemPDFstring = (String)this.ReportWebView.InvokeScript("eval", new object[] { "buildAllNew()" });
				if (base64SystemPDFstring == null || base64SystemPDFstring == "")
				{
					ErrorMessageDialog errorMessageDialog = new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"),
																				   GetPluginStringResource("PDFCreationFailedDialogTitle"));
					errorMessageDialog.Show(false);
					return false;
				}

				byte[] pdfDecodedBytes;
				// Invalid base64 throws a FormatException here, which is handled by the catch
				// below like any other failure.
				pdfDecodedBytes = Convert.FromBase64String(base64SystemPDFstring.Replace("data:application/pdf;base64,", ""));

				if (pdfDecodedBytes.Length == 0)
				{
					await Logger.LogErrorAsync("GeneratePdfReport() failed! Result from pdf generation is corrupt!");

					ErrorMessageDialog errorMessageDialog = new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"),
																				   GetPluginStringResource("PDFCreationFailedDialogTitle"));
					errorMessageDialog.Show(false);
					return false;
				}

				File.WriteAllBytes(reportFilenameToSave, pdfDecodedBytes);
				if (File.Exists(reportFilenameToSave))
				{
					bRes = true;
				}
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("CreateAndWritePdfReport() failed! Could not create pdf file!", ex);
				ErrorMessageDialog errorMessageDialog = new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"),
																			   GetPluginStringResource("PDFCreationFailedDialogTitle"));
				errorMessageDialog.Show(false);
				return false;
			}

			return bRes;
		}
		/// <summary>
		/// Hands the file to the shell, which opens it with the program registered for its type.
		/// Exceptions from the shell are logged and return false.
		/// </summary>
		private async Task<bool> OpenPdfReport(String reportFilenameToOpen)
		{
			bool bRes = false;

			try
			{
				if (File.Exists(reportFilenameToOpen))
				{
					System.Diagnostics.Process.Start(reportFilenameToOpen);
					bRes = true;
				}
				else
				{
					await Logger.LogErrorAsync("OpenPdfReport() failed! Could not open file!");
					ErrorMessageDialog errorMessageDialog = new ErrorMessageDialog(GetPluginStringResource("PDFCreationFailedDialogText"),
																				   GetPluginStringResource("PDFCreationFailedDialogTitle"));
					errorMessageDialog.Show(false);
					bRes = true;
				}
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("OpenPdfReport() failed! Could not open pdf file!", ex);
				return false;
			}

			return bRes;
		}

		/// <summary>
		/// Opens a mail window with the report attached. The subject is the localized prefix plus
		/// given and family name with the timestamp in parentheses, for example prefix + "Anna
		/// Berg(timestamp)". The body puts the hint and bare filename after several blank lines.
		/// </summary>
		private async Task<bool> SendPdfReport(HumanPatientData currentPatientData, String reportFilenameToSave, String reportTimeStampString)
		{
			bool bRes = false;
			try
			{

				MAPI32Wrapper mapi = new MAPI32Wrapper();

				mapi.AddAttachment(reportFilenameToSave);
				String reportMailSubject = GetPluginStringResource("SendReportSubject") + currentPatientData.GivenName + " " + currentPatientData.FamilyName + "(" + reportTimeStampString + ")";

				String bodytext = GetPluginStringResource("SendReportText");
				bodytext += Environment.NewLine;
				bodytext += Environment.NewLine;
				bodytext += Environment.NewLine;
				bodytext += Environment.NewLine;
				bodytext += GetPluginStringResource("SendReportAttachmentHint") + "'" + System.IO.Path.GetFileName(reportFilenameToSave) + "'";
				bodytext += Environment.NewLine;

				mapi.SendMailPopup(reportMailSubject, bodytext);
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("CreateAndWritePdfReport() failed! Could not create pdf file!", ex);
				return false;
			}

			return bRes;
		}

		#endregion CurrentRecordData

		#region ContentTable 

		public int SensorCount
		{
			get 
			{
				return m_nSensorCount;
			}
			set
			{
				m_nSensorCount = value;
			}
		}

		/// <summary>
		/// Returns an array with SensorCount slots that start as null. Each non-null statistic gets
		/// its own copy of its SensorValues, so later changes to the statistics do not reach the
		/// result. Every index of frameStatistics must be below SensorCount.
		/// </summary>
		private float[][] GetValuesFromFrameStatistics(ref FrameStatistic[] frameStatistics)
		{
			float[][] sensorValues = ArrayHelper.CreateAndInitArray<float[]>(this.SensorCount, null);
			if (frameStatistics != null)
			{
				for (int sensorIndex = 0; sensorIndex<frameStatistics.Length;sensorIndex++)
				{
					if (frameStatistics[sensorIndex] != null)
					{
						sensorValues[sensorIndex] = new float[frameStatistics[sensorIndex].SensorValues.Length];
						frameStatistics[sensorIndex].SensorValues.CopyTo(sensorValues[sensorIndex], 0);
					}
				}
			}
			return sensorValues;
		}

		/// <summary>
		/// Returns the host's file version captured in InitializePlugin, or an empty string before
		/// that or when none was passed.
		/// </summary>
		private String GetVisuPressVersionFromExecutingAssembly()
		{
			if (m_VPVersionInfo != null)
			{
				return m_VPVersionInfo.FileVersion;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Converts a marker's creation time into an offset from the record start, with both in
		/// local time. For example, a record at 10:00:00 and a marker at 10:00:05 look up a
		/// 5-second key. Streams are tried in order and the first non-negative frame index wins.
		/// Null items, non-markers and times matching no stream give -1.
		/// </summary>
		private int GetFrameIndexFromMarker(RemarkItem remarkItem)
		{
			if (remarkItem == null)
			{
				return -1;
			}

			if (remarkItem.IsMarker)
			{
				TimeSpan remarkDateTimeSpan = remarkItem.CreationDateTime.ToLocalTime() - this.CurrentRecordData.TimeStamp.ToLocalTime();

				for (int nStreamIndex = 0; nStreamIndex < this.CurrentRecordData.StreamCount; nStreamIndex++)
				{
					int nFrameIndex = this.CurrentRecordData.GetFrameIndexByTimeKey(nStreamIndex, remarkDateTimeSpan);
					if (nFrameIndex >= 0)
					{
						return nFrameIndex;
					}
				}
			}
			return -1;
		}
		#endregion

		#region WebView

		/// <summary>
		/// Strings are wrapped in single quotes so the script receives them as quoted literals, for
		/// example "abc" becomes "'abc'". Other values are passed unchanged. variableValue must not
		/// be null, because GetType is called on it.
		/// </summary>
		private bool SetDynJsVariable(string variableName, Object variableValue)
		{
			var testObject = variableValue;

			System.Type t = variableValue.GetType();
			if (t == typeof(String))
			{
				testObject = "'" + variableValue.ToString() + "'";
			}
			else if (t == typeof(System.Array))
			{
				testObject = "'" + variableValue.ToString() + "'";
			}

			this.ReportWebView.InvokeScript("SetDynamicVariableFromExternal", new object[] { variableName, testObject });
			return true;
		}

		/// <summary>
		/// Calls a script function named "Set" plus the variable name, passing the bool as text.
		/// For example, ("ShowLogo", true) calls SetShowLogo with "True", capitalized as
		/// Boolean.ToString produces it.
		/// </summary>
		private bool SetBoolVariable(string boolVariableName, bool boolVariableValue)
		{
			this.ReportWebView.InvokeScript("Set" + boolVariableName, new object[] { boolVariableValue.ToString() });
			return true;
		}

		/// <summary>
		/// Uses the same "Set" plus name calling convention as SetBoolVariable, passing the value's
		/// ToString text.
		/// </summary>
		private bool SetStringVariable(string stringVariableName, bool stringVariablValue)
		{
			this.ReportWebView.InvokeScript("Set" + stringVariableName, new object[] { stringVariablValue.ToString() });
			return true;
		}
		#endregion WebView

		/// <summary>
		/// Applies a plus or minus 90 degree RotateTransform inside BeginInit/EndInit, which is
		/// required before a TransformedBitmap renders. It returns a clone, leaving the input
		/// bitmap untouched.
		/// </summary>
		public BitmapSource RotateBitmapSourceBy90Degrees(ref BitmapSource input, bool clockwise = true)
		{
			TransformedBitmap tb = new TransformedBitmap();
			tb.BeginInit();
			tb.Source = input;

			if (clockwise)
			{
				tb.Transform = new RotateTransform(90);
			}
			else
			{
				tb.Transform = new RotateTransform(-90);
			}

			tb.EndInit();

			BitmapSource clonedBs = tb.Clone();

			return clonedBs;
		}

		#region Sensor Informations

		private VisuPressSensorType[] VisuPressSensorTypes { get; set; }

		/// <summary>
		/// With forComparision set and a non-null reference entry, the reference text is used.
		/// Otherwise the sensor type id from the current record's device info is converted to its
		/// display text. Missing data keeps "unknown". Exceptions, such as an index outside the
		/// reference array, are logged and also give "unknown".
		/// </summary>
		private String GetSensorTypeText(int sensorIdx, bool forComparision = false)
		{
			String strSensorName = "unknown";
			try
			{
				if (forComparision == true 
					&& this.SensorTypeTextFromReference != null
					&& this.SensorTypeTextFromReference[sensorIdx] != null)
				{
					strSensorName = this.SensorTypeTextFromReference[sensorIdx];
				}
				else
				{
					if (this.CurrentRecordData != null &&
						this.CurrentRecordData.DeviceSetInfo != null &&
						this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
					{
						VisuPressSensorType sensorType = (VisuPressSensorType)this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorTypeId;
						strSensorName = sensorType.Stringified();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("GetSensorTypeText() failed!", ex);
			}

			return strSensorName;
		}

		/// <summary>
		/// Same source selection as GetSensorTypeText, always prefixing "SN: "; without data the
		/// result is "SN: unknown".
		/// </summary>
		private String GetSensorSerialNumberText(int sensorIdx, bool forComparision = false)
		{
			String strSerialNumber = "SN: unknown";
			try
			{
				if (forComparision == true
					&& this.SerialNumberTextFromReference != null
					&& this.SerialNumberTextFromReference[sensorIdx] != null)
				{
					strSerialNumber = "SN: " + this.SerialNumberTextFromReference[sensorIdx];
				}
				else
				{
					if (this.CurrentRecordData != null &&
						this.CurrentRecordData.DeviceSetInfo != null &&
						this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
					{
						strSerialNumber = "SN: " + this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorSerialNumber;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("GetSensorSerialNumberText() failed!", ex);
			}

			return strSerialNumber;
		}

		/// <summary>
		/// Same source selection as GetSensorTypeText, but the current record's value is the sensor
		/// variant id converted to its display text.
		/// </summary>
		private String GetSensorSizeText(int sensorIdx, bool forComparision = false)
		{
			String strSensorSize = "unknown";
			try
			{
				if (forComparision == true
					&& this.SensorSizeTextFromReference != null
					&& this.SensorSizeTextFromReference[sensorIdx] != null)
				{
					strSensorSize = this.SensorSizeTextFromReference[sensorIdx];
				}
				else
				{
					if (this.CurrentRecordData != null &&
						this.CurrentRecordData.DeviceSetInfo != null &&
						this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx))
					{
						PlantaPressVariants sensorVariant = (PlantaPressVariants)this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorVariantId;
						strSensorSize = sensorVariant.Stringified();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("GetSensorSizeText() failed!", ex);
			}
			return strSensorSize;
		}

		/// <summary>
		/// Reads the width property from the sensor's property set. The result is 0 when record,
		/// device info, sensor data or properties are missing, when the property lookup reports
		/// false, or when an exception is logged.
		/// </summary>
		private float GetSensorWidthInMMText(int sensorIdx)
		{
			float sensorWidthInMM = 0;
			try
			{
				if (this.CurrentRecordData != null &&
					this.CurrentRecordData.DeviceSetInfo != null &&
					this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) &&
					this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties != null )
				{
					if (VisuPress.DataTransfer.TransferData.GetDeviceProperty<float>(this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties,
						TorbeVan_GenericStringIds.PROP_SENSOR_WIDTH_IN_MM,
						out sensorWidthInMM)
						== true)
					{
						return sensorWidthInMM;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("GetSensorWidthInMMText() failed!", ex);
			}

			return 0;
		}

		/// <summary>
		/// Mirrors GetSensorWidthInMMText for the height property, with the same 0 fallback in
		/// every failure case.
		/// </summary>
		private float GetSensorHeightInMMText(int sensorIdx)
		{
			float sensorHeightInMM = 0;
			try
			{
				if (this.CurrentRecordData != null &&
					this.CurrentRecordData.DeviceSetInfo != null &&
					this.CurrentRecordData.DeviceSetInfo.IsSensorDataDefined(sensorIdx) &&
					this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties != null)
				{
					if (VisuPress.DataTransfer.TransferData.GetDeviceProperty<float>(this.CurrentRecordData.DeviceSetInfo.GetSensorDataByIndex(sensorIdx).SensorProperties,
						TorbeVan_GenericStringIds.PROP_SENSOR_HEIGHT_IN_MM,
						out sensorHeightInMM)
						== true)
					{
						return sensorHeightInMM;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("GetSensorHeightInMMText() failed!", ex);
			}

			return 0;
		}
		#endregion Sensor Informations

		/// <summary>
		/// Callers in this class pass names explicitly; CallerMemberName only fills the name when
		/// it is omitted inside a property setter.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Reaches the WebBrowser's private COM object by reflection and sets its Silent property,
		/// which suppresses script error dialogs. If the COM object is not created yet, the call is
		/// retried once the control's Loaded event fires. If the field does not exist, nothing
		/// happens.
		/// </summary>
		public void HideScriptErrors(WebBrowser wb, bool hide)
		{
			FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
			if (fiComWebBrowser == null) return;
			object objComWebBrowser = fiComWebBrowser.GetValue(wb);
			if (objComWebBrowser == null)
			{
				wb.Loaded += (o, s) => { HideScriptErrors(wb, hide); };
				return;
			}
			objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
		}

		/// <summary>
		/// Runs only while m_RM is null, which is why SetCurrentUICulture clears it first. It
		/// prefers the compiled Properties resource class and falls back to a manifest resource
		/// name when that type is not found. String entries for the selected language are merged
		/// into the application resources once per language name, tracked in
		/// m_lstAddedTranslationDictionaries, so repeated calls do not stack duplicate
		/// dictionaries.
		/// </summary>
		protected virtual void InitResourceManager()
		{
			if (this.m_RM == null)
			{
				String className = "PDFOptionsScreen";
				String namespaceName = this.GetType().Namespace;
				String assemblyName = this.GetType().Assembly.FullName;
				var t = System.Type.GetType(namespaceName + ".Properties." + className + "," + assemblyName);
				if (t == null)
				{
					this.m_RM = new ResourceManager("VPP_PdfReport.VisuPressResX.OSV_Build." + className, this.GetType().Assembly);
				}
				else
				{
					this.m_RM = new ResourceManager(t);
				}

				var translationDict = new ResourceDictionary();

				if (!this.m_lstAddedTranslationDictionaries.Exists(it => it == CurrentSelectedLanguage.Name))
				{
					foreach (DictionaryEntry trans in this.m_RM.GetResourceSet(this.CurrentSelectedLanguage, true, true))
					{
						if (trans.Key is String && trans.Value is String)
						{
							translationDict.Add((String)trans.Key, (String)trans.Value);
						}
					}

					this.m_lstAddedTranslationDictionaries.Add(CurrentSelectedLanguage.Name);
					System.Windows.Application.Current.Resources.MergedDictionaries.Add(translationDict);
				}
			}

		}

		//  "String1,String2,String3,String4"
		public static String GetPluginStringResource(String resId)
		{
			// Uses the generated resource class rather than m_RM. The lookup follows the thread's
			// current UI culture, which is why SetCurrentUICulture changes it.
			return Properties.PDFOptionsScreen.ResourceManager.GetString(resId);
		}
		/// <summary>
		/// Splits on commas without trimming, so "a,b,c" gives three items and "a, b" gives "a" and
		/// " b". An empty value logs an error and returns an empty list. The resource id must
		/// exist, because Length is read on the result.
		/// </summary>
		public static List<String> GetPluginStringListResource(String resId)
		{
			List<String> lstRess = new List<string>();

			String strResValue = PdfOptionsScreen.GetPluginStringResource(resId);
			if (strResValue.Length <= 0)
			{
				Logger.LogError("Maybe there is no specific resource? ");
				return lstRess;
			}

			lstRess = strResValue.Split(',').ToList<String>();

			return lstRess;
		}

		/// <summary>
		/// Picks one comma-separated item: for "x,y,z", index 1 gives "y", while index 3 or -1
		/// gives "-". Any exception is swallowed and also yields "-".
		/// </summary>
		private static String GetPluginStringRessourceListValue(int listIdx, String ressourceId)
		{
			String strListValue = ("-");
			String strResValue = PdfOptionsScreen.GetPluginStringResource(ressourceId);

			try
			{
				List<String> lstRess = strResValue.Split(',').ToList<String>();
				if (listIdx >= 0 && listIdx < lstRess.Count)
				{
					strListValue = lstRess[listIdx];
				}
			}
			catch (Exception)
			{
				;
			}

			return strListValue;
		}

		//  "String1:idx1,String2:idx2,String3:idx3,String4:idx4"
		public static Dictionary<String, String> GetPluginStringStringDictResource(String resId)
		{
			Dictionary<String, String> dictRess = new Dictionary<string, string>();
			List<String> lstRess = new List<string>();

			String strResValue = PdfOptionsScreen.GetPluginStringResource(resId);
			if (strResValue.Length <= 0)
			{
				Logger.LogError("Maybe there is no specific resource? ");
				return dictRess;
			}

			lstRess = strResValue.Split(',').ToList<String>();
			foreach (String resourceItem in lstRess)
			{
				List<String> resourceItemSplittedt = new List<string>();
				resourceItemSplittedt = resourceItem.Split(':').ToList<String>();
				if (resourceItemSplittedt.Count == 2)
				{
					dictRess.Add(resourceItemSplittedt[0], resourceItemSplittedt[1]);
				}
			}

			return dictRess;
		}

		//  "String1:idx1,String2:idx2,String3:idx3,String4:idx4"
		public static Dictionary<String, int> GetPluginStringIntDictResource(String resId)
		{
			Dictionary<String, int> dictRess = new Dictionary<string, int>();
			List<String> lstRess = new List<string>();

			String strResValue = PdfOptionsScreen.GetPluginStringResource(resId);
			if (strResValue.Length <= 0)
			{
				Logger.LogError("Maybe there is no specific resource? ");
				return dictRess;
			}

			lstRess = strResValue.Split(',').ToList<String>();
			foreach (String resourceItem in lstRess)
			{
				List<String> resourceItemSplittedt = new List<string>();
				resourceItemSplittedt = resourceItem.Split(':').ToList<String>();
				if (resourceItemSplittedt.Count == 2)
				{
					dictRess.Add(resourceItemSplittedt[0], Convert.ToInt32(resourceItemSplittedt[1]));
				}
			}

			return dictRess;
		}

		/// <summary>
		/// Reverse lookup: returns the name whose number matches the key. For example, key 2 in
		/// "A:1,B:2" gives "B". No match or an empty resource gives "". A non-numeric number part
		/// throws.
		/// </summary>
		public static String GetPluginStringIntDictResourceValue(int key, String strResourceDictId)
		{
			String test = "";

			String strResValue = PdfOptionsScreen.GetPluginStringResource(strResourceDictId);

			List<String> lstRess = new List<string>();
			if (strResValue.Length == 0)
			{
				return test;
			}

			lstRess = strResValue.Split(',').ToList<String>();
			foreach (String resourceItem in lstRess)
			{
				List<String> resourceItemSplittedt = new List<string>();
				resourceItemSplittedt = resourceItem.Split(':').ToList<String>();
				if (resourceItemSplittedt.Count == 2 && key == Convert.ToInt32(resourceItemSplittedt[1]))
				{
					return resourceItemSplittedt[0];
				}
			}

			return test;
		}

		/// <summary>
		/// Set the current UICulture (computed from CurrentSelectedLanguage)
		/// </summary>
		public void SetCurrentUICulture()
		{
			// Clearing m_RM forces InitResourceManager to rebuild and to merge the dictionary for
			// the newly selected language.
			Thread.CurrentThread.CurrentUICulture = this.CurrentSelectedLanguage;
			this.m_RM = null;
			this.InitResourceManager();
		}

		/// <summary>
		/// Built anew from the stored language name on every read. A stored name that is not a
		/// valid culture makes the getter throw CultureNotFoundException. The setter persists only
		/// the culture's name.
		/// </summary>
		public CultureInfo CurrentSelectedLanguage
		{
			get
			{
				return (new CultureInfo(Properties.Settings.Default.CurrentLanguage));
			}
			set
			{
				Properties.Settings.Default.CurrentLanguage = value.Name;
				Properties.Settings.Default.Save();
			}
		}

		public event NotifyPluginTranslationChanged PluginTranslationChanged;

		/// <summary>
		/// An invalid code throws in the CultureInfo constructor before anything changes; the
		/// exception is logged and no event fires. Otherwise the language is persisted and
		/// resources are reloaded before PluginTranslationChanged is raised, so subscribers read
		/// the new strings.
		/// </summary>
		public void OnTranslationChange(String langCode)
		{
			try
			{
				CultureInfo ci = new CultureInfo(langCode);
				Thread.CurrentThread.CurrentUICulture = ci;

				this.CurrentSelectedLanguage = ci;
				this.SetCurrentUICulture();

				this.PluginTranslationChanged?.Invoke(this, langCode);
			}
			catch (Exception ex)
			{
				Logger.LogException("OnTranslationChange(...): failed!", ex);
			}
		}

		public int ButtonMenuIndex
		{
			get
			{
				return 7;
			}
		}

		public System.Windows.Media.ImageSource ButtonIconImage
		{
			get
			{
				// Creates a new BitmapImage from the plugin assembly's embedded icon on every
				// read.
				return new BitmapImage(new Uri("pack://application:,,,/VPP_PdfReport;component/Resources/pdfexport.png"));
			}
		}


		/// <summary>
		/// Gets the localized string which is shown on the plugin button.
		/// </summary>
		public string ButtonLabel
		{
			get { return GetPluginStringResource("GenerateReportButtonLabel_Text"); }
		}

		public string ButtonTooltip
		{
			get { return GetPluginStringResource("GenerateReportButtonToolTip_Content"); }
		}
		/// <summary>
		/// Gets called when this plugin screen is shown / set visible.
		/// </summary>
		public void OnShow()
		{

		}

		/// <summary>
		/// Gets called when this plugin screen is hidden.
		/// </summary>
		public void OnHide()
		{

		}

		/// <summary>
		/// Gets the desired size of this screen.
		/// </summary>
		public Size ScreenSize
		{
			// A zero size is returned for every call.
			get { return new Size(0, 0); }
		}
		#region IGeneralStatisticDataPlugin Members
		public event CalculateStatisticFrames GetStatisticFrames;
		public event RequestForReferenceMarker GetReferenceMarker;
		public event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarker;
		#endregion

		#region IDataVisualizationPlugin Members
		public event CalculateVisualizationImages GetVisualizationImages;
		public event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarker;
		public event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistory;
		public event CalculateVisualizationCopImage GetVisualizationCopImage;
		public event CalculateVisualizationScaleImage GetVisualizationScaleImage;
		#endregion

		private static System.Reflection.Assembly LoadFromMainAppFolderResolveEventHandler(object sender, ResolveEventArgs args)
		{
			String startDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			String strCurrentExecutingDirectory = Directory.GetParent(startDirectory).Parent.FullName;
			if (sender.GetType() == typeof(AppDomain))
			{
				strCurrentExecutingDirectory = ((AppDomain)sender).BaseDirectory;
			}

			String[] argsTmp = args.Name.Split(',');
			String dllName = argsTmp[0];
			// The third comma-separated part of the full name is the culture, and the text after
			// '=' is its folder name. Names with fewer than three parts give null here.
			String extFolderName = argsTmp.Length < 3 ? null : argsTmp[2].Substring(argsTmp[2].IndexOf('=') + 1);
			String libName = dllName + ".dll";

			String dllPath;
			String dllPath2;
			if (dllName.EndsWith(".resources"))
			{
				String locRessAssemblyRoot = Path.Combine(startDirectory, extFolderName);
				String locRessAssemblyRootMain = Path.Combine(strCurrentExecutingDirectory, extFolderName);
				dllPath = Path.Combine(locRessAssemblyRoot, libName);
				dllPath2 = Path.Combine(locRessAssemblyRootMain, libName);
			}
			else
			{
				dllPath = Path.Combine(startDirectory, libName);
				dllPath2 = Path.Combine(strCurrentExecutingDirectory, libName);
			}

			if (File.Exists(dllPath))
			{
				return System.Reflection.Assembly.LoadFrom(dllPath);
			}
			else if (File.Exists(dllPath2))
			{
				return System.Reflection.Assembly.LoadFrom(dllPath2);
			}

			return null;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using MatrixSensor = MeasuringComponents.Pressure.MatrixSensor;

namespace VisuPress
{
	/// <summary>
	/// This class provides all VisuPress specific functionality specific for all VisuPress GUI pages - an all emodify the BaseClass (AppPageBase) behaviour
	/// This class is the base class for all new screens (pages) within this application
	/// So always use the ctrl + c, ctrl + v method to create new VisuPress GUI pages (copy another existing page (*.xaml and *xaml.cs) and adapt the content)
	/// 
	/// Never change the given filenames from copied pages, just change the content - everything else would result in nasty debugging!
	/// </summary>
	public class VisuPressPageBase : Talmevio.AppConstructionKit.AppPage.AppPageBase, IVisuPressPage, System.ComponentModel.INotifyPropertyChanged
	{
		public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			base.NotifyPropertyChanged(propertyName);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public VisuPressPageBase() : base()
		{
			// The culture is set before any page content asks for translated strings, so the
			// resource manager built here matches the current UI language.
			ResetCurrentUICulture();

			// Each handler is removed before it is added, so the same handler is never attached
			// twice.
			this.Loaded -= new RoutedEventHandler(VisuPressPageBase_Loaded);
			this.Loaded += new RoutedEventHandler(VisuPressPageBase_Loaded);

			this.Unloaded -= new RoutedEventHandler(VisuPressPageBase_Unloaded);
			this.Unloaded += new RoutedEventHandler(VisuPressPageBase_Unloaded);

			PropertyChanged -= VisuPressPageBase_PropertyChanged;
			PropertyChanged += VisuPressPageBase_PropertyChanged;		
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~VisuPressPageBase()
		{
			this.Loaded -= new RoutedEventHandler(VisuPressPageBase_Loaded);
			this.Loaded -= new RoutedEventHandler(VisuPressPageBase_Unloaded);
			PropertyChanged -= VisuPressPageBase_PropertyChanged;
		}

		/// <summary>
		/// Reset the UI culture and reinitialize the resource manager for translations
		/// </summary>
		public virtual void ResetCurrentUICulture()
		{
			VisuPressApp.SetCurrentUICulture();
			// InitResourceManager only builds a manager while m_RM is null, so clearing it here
			// forces a rebuild for the culture just set.
			m_RM = null;

			InitResourceManager();
		}

		/// <summary>
		/// Property hold the VisuPress page type (VisuPressPageType)
		/// Type must bei set while called the VisuPressPAgeBase constructor!
		/// </summary>
		public virtual VisuPressPlugins.VisuPressPageType VisuPressPageType { get; protected set; }

		/// <summary>
		///  Load masterdata, if page is masterdatapage
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VisuPressPageBase_Loaded(object sender, RoutedEventArgs e)
		{
			// The culture is reset again on every load, so a page shown after a language change
			// picks up the new translations.
			ResetCurrentUICulture();

			// capture the window title for a page that is of type IMasterDataPage
			if (IsMasterDataPage)
			{
				string sTitlePart = "";

				// An empty active id means a new master data record is being created. A fresh
				// HumanPatientData becomes the current one, and it is not yet part of the
				// collection.
				if (CurrentMasterDataCollection.ActiveDataId.Equals(Guid.Empty))
				{
					// Check if a new masterdata is about to be put into active data.
					// This is happening early with clicking the AddCustomerBitmap
					// for a real new masterdata here a the active data id should be empty
					sTitlePart = GetPageStringResource("CreateNewMasterDataPageTitle");
					HumanPatientData newO = new HumanPatientData(ref Properties.Settings.VisuPressSettings);
					newO.InitializeMasterData(ref Properties.Settings.VisuPressSettings);
					CurrentMasterData = newO;
				}
				else
				{
					CurrentMasterData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId);
					sTitlePart = CurrentMasterData.MasterDataFullDisplayString;
				}

				// In comparison mode the title part comes from the comparison, not from the
				// selected customer.
				if (VisuPressApp.IsComparisionModeRunning)
					Init(VisuPressApp.GetComparisionWindowsTitlePart() + " - " + PageTitle);
				else
					Init(sTitlePart + " - " + PageTitle);
			}
			else
			{
				// While the news page is preloading, Init is skipped, so the window title is not
				// overwritten by a page the user cannot see yet.
				if(!VisuPressMainWindow.IsNewsPagePreloading)
				{
					if (VisuPressApp.IsComparisionModeRunning)
						Init(VisuPressApp.GetComparisionWindowsTitlePart() + PageTitle);
					else
						Init(PageTitle);
				}
			}
			
			NotifyPropertyChanged("VisuPressVersion");

			// Every plugin gets a chance to attach to the page on each load; the matching detach
			// happens in the Unloaded handler.
			foreach (App_VisuPressPlugins plugin in VisuPressApp.VisuPressPlugins.Values)
			{
				plugin.InitializePluginSupport(this);
			}
		}

		/// <summary>
		/// Deinitialize plugins
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VisuPressPageBase_Unloaded(object sender, RoutedEventArgs e)
		{
			foreach (App_VisuPressPlugins plugin in VisuPressApp.VisuPressPlugins.Values)
			{
				plugin.DeinitializePluginSupport(this);
			}
		}

		/// <summary>
		/// Issues a plugin feature update when a page supports plugins and a property of the page was updated
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VisuPressPageBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// PropertyChanged can fire before the application object or its plugin list exists, so
			// both are checked first.
			if (VisuPressApp == null)
				return;

			if (VisuPressApp.VisuPressPlugins == null)
				return;

			// Plugin update failures are swallowed, so a faulty plugin cannot break property
			// notification on the page.
			try
			{
				foreach (App_VisuPressPlugins plugin in VisuPressApp.VisuPressPlugins.Values)
				{
					VisuPressPlugins.PageIntegrationDefinition definition = null;
					// Only plugins whose integration definition lists this page type are told
					// about the change.
					if (plugin.IntegrationDefinition.IntegratePluginInPage.TryGetValue(VisuPressPageType, out definition))
					{
						UpdatePluginSupportDelegate del = new UpdatePluginSupportDelegate(plugin.UpdatePluginSupport);
						if (del != null)
						{
							// The update is queued at DataBind priority and is not awaited, so it
							// runs after the current change has finished on the UI thread.
							var result = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, del, this, e);
						}
					}
				}
			}
			catch (Exception)
			{ }
		}


		private VisualizationMode m_eCurrentVisualizationMode = VisualizationMode.None;
		public virtual VisualizationMode CurrentVisualizationMode
		{
			get
			{
				return m_eCurrentVisualizationMode;
			}
			set
			{
				m_eCurrentVisualizationMode = value;
				NotifyPropertyChanged("CurrentVisualizationMode");
			}
		}

		private VisuPressPlugins.MasterDataMode m_eCurrentMasterDataMode;
		public virtual VisuPressPlugins.MasterDataMode CurrentMasterDataMode
		{
			get
			{
				return m_eCurrentMasterDataMode;
			}
			set
			{
				m_eCurrentMasterDataMode = value;
				NotifyPropertyChanged("CurrentMasterDataMode");
			}
		}

		protected override void InitResourceManager()
		{
			// A manager is built only once per page until ResetCurrentUICulture clears it.
			if (m_RM == null)
			{
				var namespaceName = CurrentApp.GetType().Namespace;
				var asmbName = GetType().Assembly.FullName;

				Talmevio.AppConstructionKit.AppPage.ITranslation t = this as Talmevio.AppConstructionKit.AppPage.ITranslation;
				string typeName = this.Name;

				if (t != null)
				{
					// Pages that implement ITranslation choose their resource file by name;
					// otherwise the page's Name is used.
					typeName = Path.GetFileNameWithoutExtension(t.TranslationResourceName);
				}

				// A strongly typed resource class under VisuPress.Properties wins. Without one,
				// the resources are looked up by base name in this page's assembly.
				var type = System.Type.GetType("VisuPress.Properties." + typeName);
				if (type == null)
				{
					m_RM = new System.Resources.ResourceManager("VisuPress.VisuPressResX.RENNEVIA_Build." + typeName, GetType().Assembly);
				}
				else
				{
					m_RM = new System.Resources.ResourceManager(type);
				}
			}
		}

		/// <summary>
		/// Read VisuPressApp (current one) - just as a shortcut
		/// </summary>
		public VisuPressApp VisuPressApp
		{
			get { return (VisuPressApp)System.Windows.Application.Current; }
		}

		/// <summary>
		/// Reference to TackMainWindow
		/// </summary>
		public Talmevio.AppConstructionKit.MainWindow TackMainWindow
		{
			get { return (Talmevio.AppConstructionKit.MainWindow)VisuPressApp.MainWindow; }
		}

		/// <summary>
		/// Reference to VisuPressMainWIndow
		/// </summary>
		public VisuPressMainWindowBusinessLogic VisuPressMainWindow
		{
			get { return VisuPressApp.MainWindowBusinessLogic; }
		}

		/// <summary>
		/// This is the assembly that called the constructor. The image properties below resolve
		/// their resource files from it.
		/// </summary>
		protected readonly string AssemblyName = Assembly.GetCallingAssembly().GetName().Name;

		/// <summary>
		/// All General VisuPress Property and Settings
		/// </summary>
		private GeneralSettings m_GeneralSettings = new GeneralSettings();
		public virtual GeneralSettings GeneralSettings
		{
			get
			{
				return m_GeneralSettings;
			}
			set
			{
				m_GeneralSettings = value;
				NotifyPropertyChanged("GeneralSettings");
			}
		}

		/// <summary>
		/// All current masterdata - stored as collection
		/// </summary>
		public virtual HumanPatientDataCollection CurrentMasterDataCollection
		{
			get
			{
				return (HumanPatientDataCollection)VisuPressApp.CurrentMasterDataCollection;
			}
			set
			{
				VisuPressApp.CurrentMasterDataCollection = value;
				NotifyPropertyChanged("CurrentMasterDataCollection");
			}
		}

		/// <summary>
		/// Currently active masterdata
		/// </summary>
		public virtual HumanPatientData CurrentMasterData
		{
			get
			{
				// While no active id is set, the value last assigned through the setter is
				// returned. Once an id is active, the collection entry wins and the stored value
				// is ignored.
				if (CurrentMasterDataCollection.ActiveDataId.Equals(Guid.Empty))
				{
					return m_CurrentPatientData;
				}
				else
				{
					return (HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId);
				}				
			}
			set
			{
				m_CurrentPatientData = value;
				NotifyPropertyChanged("CurrentMasterData");
			}
		}

		private HumanPatientData m_CurrentPatientData;

		private string GetVisuPressVersionFromExecutingAssembly()
		{
			FileVersionInfo myFileVersionInfoInstance = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			return myFileVersionInfoInstance.FileVersion;
		}

		/// <summary>
		///  Returns the version number of this VisuPress GUI Setup
		/// </summary>
		public string VisuPressVersion
		{
			get
			{
				return GetVisuPressVersionFromExecutingAssembly();
			}
		}

		public string VisuPressVersionBuildHash
		{
			get
			{
				return "C118655".ToUpper();
			}
		}
		public string VisuPressVersionBuildDescription
		{
			get
			{
				return "4.5.0.1";
			}
		}

        public ImageSource MasterPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("master.png", AssemblyName);
            }
        }

        public ImageSource BlinkMasterPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("master_blinkable.png", AssemblyName);
            }
        }

        public ImageSource ClientPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("client.png", AssemblyName);
            }
        }
        
        public ImageSource BlinkClientPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("client_blinkable.png", AssemblyName);
            }
        }

		public System.Windows.Input.Cursor AddFlagMarkerCursor
		{
			get
			{
				// Each get builds a new Cursor from the resource stream of the entry assembly.
				var uri = new Uri(string.Format("pack://application:,,,/{0};component/Resources/{1}", Assembly.GetEntryAssembly().GetName().Name, "add_cursor.cur"));
				var ms = System.Windows.Application.GetResourceStream(uri).Stream;
				return new Cursor(ms);
			}
		}
		public virtual bool SwitchBoundSensorImagesHorizontal
		{
			get
			{
				return m_bSwitchBoundSensorImagesHorizontal;
			}
			set
			{
				m_bSwitchBoundSensorImagesHorizontal = value;
				NotifyPropertyChanged("SwitchBoundSensorImagesHorizontal");
				// The sensor image properties depend on this flag, so bindings to them are
				// refreshed as well.
				UpdateSwitchedSensorImages();
			}
		}

		public virtual void UpdateSwitchedSensorImages()
		{
			NotifyPropertyChanged("Sensor0PNG");
			NotifyPropertyChanged("Sensor1PNG");
		}

        public ImageSource VisuPressLogoPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("VisuPressResX/RENNEVIA Build/Resources/VisuPressLogo.png", AssemblyName);
            }
        }

        public ImageSource ViewMode_recordPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("ViewMode_record.png", AssemblyName);
            }
        }

        public ImageSource CalibrationState_yesPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("CalibrationState_yes.png", AssemblyName);
            }
        }

        public ImageSource CalibrationState_noPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("CalibrationState_no.png", AssemblyName);
            }
        }

        public ImageSource kalibrierungPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("kalibrierung.png", AssemblyName);
            }
        }

        public ImageSource calib_step_0PNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("calib_step_0.png", AssemblyName);
            }
        }

        public ImageSource csvexportPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("csvexport.png", AssemblyName);
            }
        }

        public ImageSource recexportPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("recexport.png", AssemblyName);
            }
        }

        public ImageSource startview_recexportPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("VisuPressResX/RENNEVIA Build/Resources/startview_recexport.png", AssemblyName);
            }
        }

        public ImageSource liveviewPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("VisuPressResX/RENNEVIA Build/Resources/live_icon.png", AssemblyName);
            }
        }
                
        public ImageSource liveview_seatmatPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("VisuPressResX/RENNEVIA Build/Resources/live_icon_seatmat.png", AssemblyName);
            }
        }

        public ImageSource exclamationMarkIconPNG
        {
            get
            {
                return ImageUtil.GetImageSourceFromResource("exclamation-icon.png", AssemblyName);
            }
        }

		/// <summary>
		/// Show a VisuPress wait screen. The functions runs as task and thus wont block for the rest of the GUI
		/// It returns - as soon as the screen is visible (+ a extra dispatcher delay) .
		/// The screen will block any interactions from the user.
		/// No action on the GUI will be possible until this screen is down again
		/// It is not recommeded to hide the wait screne from another thread than the one this screen was called from,
		/// since especially hiding it please follow the given thread sceheme for Visualization and Recording/Transfer Threads
		/// </summary>
		/// <param name="actionTask">The task to wait for</param>
		/// <param name="msgToDisplay">The string message to disaply on the wait screen (optional)</param>
		/// <param name="minimumDisplayTimeInMS">Minweit time the wait scene should be visible</param>
		/// <param name="abortCallback">A callback to signal "Cancel" if allowed by the UI (i.e. very lon running database queries or imports/export which are not time critical)</param>
		public async Task<T> DoWaitScreenAction<T>(Task<T> actionTask, string msgToDisplay = "", int minimumDisplayTimeInMS = 0, Talmevio.AppConstructionKit.AppControls.NotifyWaitScreenAbort abortCallback = null)
		{
			T res = default;

			// Show Wait Screen with default message (Load data...).
			try
			{
				// wait for task to show the wait screen, because sometimes
				// task execution was to fast and HideWaitScreen was called too early.
				await ShowWaitScreen(msgToDisplay, minimumDisplayTimeInMS, abortCallback);
				res = await actionTask;
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// The screen is hidden on success and on failure. Passing false honours the
				// minimum display time, so this can block.
				HideWaitScreen(false);
			}

			return res;
		}
		public async Task ShowWaitScreen(string msgToDisplay = "", int minimumDisplayTimeInMS = 0, Talmevio.AppConstructionKit.AppControls.NotifyWaitScreenAbort abortCallback = null) 
		{
			await CurrentAppDispatcher.InvokeAsync(() =>
			{
				TackMainWindow.ShowWaitScreen(msgToDisplay, minimumDisplayTimeInMS, abortCallback);
			}, System.Windows.Threading.DispatcherPriority.Normal);
			// very important; wait a little time, so that window is shown by the dispatcher
			// otherwise, we get problems for tasks running too fast! 
			await Task.Delay(50);
		}
		private delegate void Action(string s);

		/// <summary>
		/// Hide a vp WaitScreen. This  method is NOT async - it BLOCKS the executing thread of the current GUI/Wotkflow
		/// It will also block if ignoreMinimumDisplayTime is false and a minimumDisplayTimeInMS > 0 was set while ShowWaitScreen() resp. ChangeWaitScreenMessage().
		/// </summary>
		/// <param name="ignoreMinimumDisplayTime"></param>
		public void HideWaitScreen(bool ignoreMinimumDisplayTime = false)
		{
			// Invoke is synchronous, so the caller waits until the UI thread has hidden the
			// screen. Without a running application nothing happens.
			Application.Current?.Dispatcher?.Invoke(() =>
			{
				TackMainWindow.HideWaitScreen(ignoreMinimumDisplayTime);
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}
		/// <summary>
		/// Change a VisuPress wait screen message. Could be called for a long time running workflow to show the workflow status in subsequent steps.
		/// This function will block the currently called thread for the time TackMainWindow.ChangeWaitScreenMessage() needs until it 
		/// has finished - also if is called as task and awaited it could be blocking for some time, depending on the minimumDisplayTimeInMS from last call of ShowWaitScreen() or ChangeWaitScreenMessage()
		/// </summary>
		/// <param name="msgToDisplay">The message to show as changed option to the display</param>
		/// <param name="minimumDisplayTimeInMS">The time the message should be displayed until the function returns</param>
		/// <param name="abortCallback">A cancellation token (if allowed)</param>
		/// <returns></returns>
		public async Task ChangeWaitScreenMessage(string msgToDisplay, int minimumDisplayTimeInMS = 0, Talmevio.AppConstructionKit.AppControls.NotifyWaitScreenAbort abortCallback = null)
		{
			// The inner async lambda lets the dispatcher run the message change while awaiting its
			// minimum display time.
			await CurrentAppDispatcher.InvokeAsync(async () =>
			{
				await TackMainWindow.ChangeWaitScreenMessage(msgToDisplay, minimumDisplayTimeInMS, abortCallback);
			}, System.Windows.Threading.DispatcherPriority.Normal);

			if (minimumDisplayTimeInMS >= 0)
			{
				// very important; wait a little time, so that window is closed (by the dispatcher), returns are faster by this way
				await Task.Delay(1);
			}
		}

		#region CSVOptionScreen

		public CSVOptionsScreen CsvOptionsCtrl
		{
			get { return ((ICSVOptionsSelection)VisuPressMainWindow).CSVOptionsCtrl; }
		}

		/// <summary>
		/// Show a VisuPress CSV Export Options screen 
		/// </summary>
		/// <param name="OnInitSelection">Init callback of CsvOptionsScreen (must be set)</param>
		/// <param name="OnSelectionFinished">Finish callback of CsvOptionsScreen (must be set)</param>
		public void ShowCSVOptionsScreen(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
		{
			((ICSVOptionsSelection)VisuPressMainWindow).ShowSelection(OnInitSelection, OnSelectionFinished);
		}
        public void CloseCSVOptionsScreen()
        {
            ((ICSVOptionsSelection)VisuPressMainWindow).CloseSelection();
        }



        public void ShowSetTaraPressureDialog(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished)
        {
            ((ISetTaraPressure)VisuPressMainWindow).ShowTaraPressureDialog(OnInitSelection, OnSelectionFinished);
        }
        public void CloseSetTaraPressureDialog()
        {
            ((ISetTaraPressure)VisuPressMainWindow).CloseTaraPressureDialog();
        }


		/// <summary>
		/// Show a VisuPress record handling dialog with import, export and continute opotions
		/// </summary>
		/// <param name="OnInitSelection">Init callback of ChooseRecordHandlingDialog (must be set)</param>
		/// <param name="OnSelectionFinished">Finish callback of ChooseRecordHandlingDialog (must be set)</param>
		public void ShowChooseRecordHandlingDialog(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
		{
			((IChooseRecordHandling)VisuPressMainWindow).ShowChooseRecordHandlingDialog(OnInitSelection, OnSelectionFinished);
		}
		public void CloseChooseRecordHandlingDialog()
		{
			((IChooseRecordHandling)VisuPressMainWindow).CloseChooseRecordHandlingDialog();
		}

        #endregion CSVOptionScreen

        #region DeviceSelection

		/// <summary>
		/// Show a VisuPress Device Selection screen 
		/// </summary>
		/// <param name="OnInitSelection">Init callback of Device Selection Screen (must be set)</param>
		/// <param name="OnSelectionFinished">Finish callback of Device Selection KScreen (must be set)</param>
		public void ShowDeviceSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
		{
			((IDeviceSelection)VisuPressMainWindow).ShowSelection(OnInitSelection, OnSelectionFinished);
		}
		public void CloseDeviceSelection()
		{
			((IDeviceSelection)VisuPressMainWindow).CloseSelection();
		}

		#endregion DeviceSelection

		#region RecordSelection

		/// <summary>
		/// Show a VisuPress Record Selection screen 
		/// </summary>
		/// <param name="OnInitSelection">Init callback of CsvOptionsScreen (must be set)</param>
		/// <param name="OnSelectionFinished">Finish callback of CsvOptionsScreen (must be set)</param>
		public void ShowRecordSelection(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished)
		{
			((IRecordSelection)VisuPressMainWindow).ShowSelection(OnInitSelection, OnSelectionFinished);
		}
		public void CloseRecordSelection()
		{
			((IRecordSelection)VisuPressMainWindow).CloseSelection();
		}

		#endregion RecordSelection


		#region DependencyProperty
		// DependencyProperty IsMasterDataPage
		public bool IsMasterDataPage
		{
			get
			{
				return (bool)this.GetValue(IsMasterDataPageProperty);
			}
			set
			{
				this.SetValue(IsMasterDataPageProperty, value);
				NotifyPropertyChanged("IsMasterDataPage");
			}
		}
		public static readonly DependencyProperty IsMasterDataPageProperty =
			DependencyProperty.Register("IsMasterDataPage", typeof(bool), typeof(VisuPressPageBase), new PropertyMetadata(false));

		// DependencyProperty PageTitle
		public string PageTitle
		{
			get
			{
				return (string)this.GetValue(PageTitleProperty);
			}
			set
			{
				this.SetValue(PageTitleProperty, value);
				NotifyPropertyChanged("PageTitle");
			}
		}
		public static readonly DependencyProperty PageTitleProperty =
			DependencyProperty.Register("PageTitle", typeof(string), typeof(VisuPressPageBase), new PropertyMetadata("New Page"));

		#endregion DependencyProperty

		#region Export

		public delegate Task PercentProgressCallbackExt(string message, int percentProgressed);

		protected virtual async Task ShowExportDatabasePercent(int percentLoaded)
		{
			await Dispatcher.InvokeAsync(async () =>
			{
				await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageExportDatabase"), percentLoaded));
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}
		protected virtual async Task ShowImportDatabasePercent(int percentLoaded)
		{
			await Dispatcher.InvokeAsync(async () =>
			{
				await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageImportDatabase"), percentLoaded));
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}
		protected virtual async Task ShowImportDatabasePercentExtended(string message, int percentProgressed)
		{
			await Dispatcher.InvokeAsync(async () =>
			{
				await ChangeWaitScreenMessage(message + string.Format(" ({0}%)", percentProgressed));
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}
		protected virtual async Task ShowDeleteDatabasePercent(int percentLoaded)
		{
			await Dispatcher.InvokeAsync(async () =>
			{
				await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageDeleteFromDatabase"), percentLoaded));
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}



		public async Task<bool> ImportRecordsDataToWebAPIAsync(string importFilepathName, bool doOverwriteRecords = false, PercentProgressCallbackExt percentProgressedCallback = null)
		{
			Exception caughtException = default;
			int caughtExceptionlevel = default;
			int errorCount = 0;

			try
			{
				if (importFilepathName is null)
					return false;
				if (importFilepathName == "")
					return false;

				// Setup a temporary directory for the extraxt operation
				var extractPath = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "VisuPress Import Tmp"));
				if (Directory.Exists(extractPath))
				{
					Directory.Delete(extractPath, true);
				}

				// The trailing separator makes the StartsWith check below exact. Without it, a
				// path such as "...Import Tmp2\x" would also pass.
				if (!extractPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					extractPath += Path.DirectorySeparatorChar;
				}


				int perc = 0;
				int progressIdx = 0;
				int completeCount = 0;
				int extractedRecordFilesCount = 0;
				using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(importFilepathName))
				{
					// Check if we have a valid VisuPress Record data file in the zipped archive and if there is at least one record
					// we could also contain e.g. a masterdata export
					completeCount = archive.Entries.Count;
					var hasRecordDataFile = archive.Entries.ToList().Exists(x => x.Name.EndsWith("VPExport_RecordData"));

					// Check each item in the archive for records
					foreach (ZipArchiveEntry entry in archive.Entries)
					{
						// Only files with the record data extension are extracted; master data or
						// marker entries are ignored.
						if (entry.Name.EndsWith(GeneralSettings.GetVisuPressRecordDataFileExtension()))
						{
							string destinationPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));

							// Check and create subdirectory if nessessary
							if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
								Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

							// Only extract files that stay within the extraction path
							if (destinationPath.StartsWith(extractPath, StringComparison.Ordinal))
							{
								// Extract recrord file to destination path
								entry.ExtractToFile(destinationPath, doOverwriteRecords);
								extractedRecordFilesCount++;
							}
						}

						// Handle information that extraction has finished
						if (percentProgressedCallback != null)
						{
							int percNew = 100 * progressIdx / completeCount;
							// A callback is only sent when the integer percentage rises, which
							// limits UI updates for large archives.
							if (percNew > perc)
							{
								await percentProgressedCallback(GetPageStringResource("ImportWebAPI_Extract"), percNew);
							}
							perc = percNew;
						}
						progressIdx++;
					}

					//handle information that extraction is complete
					if (percentProgressedCallback != null)
						await percentProgressedCallback(GetPageStringResource("ImportWebAPI_Extract"), 100);

					// Finish if no records are in archive
					if (extractedRecordFilesCount == 0)
						return true;

					// Check only if the import archive has a valid format
					if (progressIdx > 0)
					{
						string[] dataFolderPath = Directory.GetDirectories(extractPath);
						if (dataFolderPath.Length > 0)
						{
							// Start reimporting the previoulsy extracted stuff from the temp directory
							perc = 0;
							progressIdx = 0;
							completeCount = 0;
							List<string> lstCustomerFolders = new List<string>();
							List<HumanPatientData> lstCustomer = new List<HumanPatientData>();
							foreach (string folder in dataFolderPath)
							{
								// We need to find the customer's guid from the extracted directory
								Guid customerGuid = Guid.Empty;
								// Only top-level folders named by a Guid that matches a known
								// customer are uploaded; all other folders are skipped without an
								// error.
								if (Guid.TryParse(Path.GetFileName(folder), out customerGuid))
								{
									var mCustomer = CurrentMasterDataCollection.Collection.Where(it => it.Id.Equals(customerGuid)).ToList();
									if (mCustomer.Count >= 1)
									{
										//Customer with guid was found
										lstCustomer.Add(mCustomer[0]);
										lstCustomerFolders.Add(folder);
									}
								}
							}

							// lstCustomer and lstCustomerFolders are filled together, so the same
							// index refers to the same customer.
							for (int i = 0; i < lstCustomerFolders.Count; i++)
							{
								List<string> uploadErrorFiles = new List<string>();
								string importFolder = lstCustomerFolders[i];
								// Upload records with this guid to webserver
								HumanPatientData customer = lstCustomer[i];

								// Document Number should not be empty
								if (customer.AccountNumber == null || customer.AccountNumber == "")
									customer.AccountNumber = customer.Id.ToString();

								// Get Record files on the highest level
								string strMessage = $"({i + 1}/{lstCustomerFolders.Count}) {customer.MasterDataShortDisplayString} : {GetPageStringResource("ImportWebAPI_RecordTransfer")}";
								if (percentProgressedCallback != null)
									await percentProgressedCallback(strMessage, 0);

								// Main records lie directly in the customer folder. Their children
								// lie in a subfolder named after the main file without its
								// extension.
								List <string> mainRecordFileList = FileAndFolderHelper.GetFilesWith(importFolder, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);

								// Get Child Records for each main record and build a dictionary for easier fallback lookup
								var dictChildRecordFiles = new Dictionary<string, List<string>>();
								// The total counts main and child records. For example, 2 mains
								// with 3 children each give 8 steps, so step 4 reports 50 %.
								completeCount = mainRecordFileList.Count;
								foreach (string mainRecFile in mainRecordFileList)
								{
									List<string> lstChildRecFiles = FileAndFolderHelper.GetFilesWith(Path.Combine(importFolder, Path.GetFileNameWithoutExtension(mainRecFile)), "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.AllDirectories);
									dictChildRecordFiles.Add(mainRecFile, lstChildRecFiles);
										
									completeCount += lstChildRecFiles.Count;
								}

								// Reset progress counter for transferring records to webserver
								perc = 0;
								progressIdx = 0;

								foreach (string recFile in mainRecordFileList)
								{
									// Records stored as json are no longer compatible and count as failed uploads
									if (await MatrixSensor.MatrixSensorDataRecordBase.IsFileStoredAsJsonAsync(recFile))
									{
										uploadErrorFiles.Add(recFile);
										errorCount++;
										continue;
									}


									// Recores with valid VisuPress record data should be uploaded
									var resRecordInfo = await MatrixSensor.SensorDataRecordConverter.LoadRecordFromBinaryFile<PlantaPressDataRecord>(recFile);
									// Main matrix and smart seat records take this branch,
									// standard matrix records take the next one. Any other sensor
									// type is skipped without an error.
									if (resRecordInfo.VisuPressSensorType == VisuPressSensorType.MainMatrixSensor || resRecordInfo.VisuPressSensorType == VisuPressSensorType.SmartSeatSensor)
									{
										var mainRecord = await PlantaPressDataRecord.ImportRecordDataFromFolderForWebAPIAsync(recFile);
										if (mainRecord == null)
										{
											uploadErrorFiles.Add(recFile);
											errorCount++;
											continue;
										}
										string mainRecordId = mainRecord.RecordId;

										// Transfer the main record first	
										if (await this.VisuPressApp.RecordDataWebAPIClient.Http_PutCustomerRecordAsync(customer.AccountNumber, mainRecord))
										{
											if (percentProgressedCallback != null)
											{
												int percNew = 100 * progressIdx / completeCount;
												if (percNew > perc)
												{
													await percentProgressedCallback(strMessage, percNew);
												}
												perc = percNew;
											}
											progressIdx++;

											// Transfer all related child records to this main record
											var lstChildRecordsFiles = dictChildRecordFiles[recFile];
											foreach (string childRecFile in lstChildRecordsFiles)
											{
												var childRecord = await PlantaPressDataRecord.ImportRecordDataFromFolderForWebAPIAsync(childRecFile);
												if (childRecord == null)
												{
													uploadErrorFiles.Add(childRecFile);
													errorCount++;
													continue;
												}
												// The parent link is set to the id just uploaded, so
												// the child points to the parent on the server.
												childRecord.ParentRecordId = mainRecordId;
												if (!await this.VisuPressApp.RecordDataWebAPIClient.Http_PutCustomerChildRecordAsync(customer.AccountNumber, mainRecordId, childRecord))
												{
													// Upload failed
													uploadErrorFiles.Add(recFile);
													errorCount++;
												}

												if (percentProgressedCallback != null)
												{
													int percNew = 100 * progressIdx / completeCount;
													if (percNew > perc)
													{
														await percentProgressedCallback(strMessage, percNew);
													}
													perc = percNew;
												}
												progressIdx++;
											}
										}
										else
										{
											// Upload failed
											errorCount++;
											uploadErrorFiles.Add(recFile);
										}
									}
									else if (resRecordInfo.VisuPressSensorType == VisuPressSensorType.StandardMatrixSensor)
									{
										var mainRecord = await PlantaPressDataRecord.ImportRecordDataFromFolderForWebAPIAsync(recFile);
										if (mainRecord == null)
										{
											uploadErrorFiles.Add(recFile);
											errorCount++;
											continue;
										}
										string mainRecordId = mainRecord.RecordId;

										// Transfer the main record first	
										if (await this.VisuPressApp.RecordDataWebAPIClient.Http_PutCustomerRecordAsync(customer.AccountNumber, mainRecord))
										{
											if (percentProgressedCallback != null)
											{
												int percNew = 100 * progressIdx / completeCount;
												if (percNew > perc)
												{
													await percentProgressedCallback(strMessage, percNew);
												}
												perc = percNew;
											}
											progressIdx++;

											// Transfer all related child records to this main record
											var lstChildRecordsFiles = dictChildRecordFiles[recFile];
											foreach (string childRecFile in lstChildRecordsFiles)
											{
												var childRecord = await PlantaPressDataRecord.ImportRecordDataFromFolderForWebAPIAsync(childRecFile);
												if (childRecord == null)
												{
													uploadErrorFiles.Add(childRecFile);
													errorCount++;
													continue;
												}
												childRecord.ParentRecordId = mainRecordId;
												if (!await this.VisuPressApp.RecordDataWebAPIClient.Http_PutCustomerChildRecordAsync(customer.AccountNumber, mainRecordId, childRecord))
												{
													// Upload failed
													uploadErrorFiles.Add(recFile);
													errorCount++;
												}

												if (percentProgressedCallback != null)
												{
													int percNew = 100 * progressIdx / completeCount;
													if (percNew > perc)
													{
														await percentProgressedCallback(strMessage, percNew);
													}
													perc = percNew;
												}
												progressIdx++;
											}
										}
										else
										{
											// Upload failed
											errorCount++;
											uploadErrorFiles.Add(recFile);
										}
									}
								}
								if (uploadErrorFiles.Count > 0)
								{
									//notify user that export failed
									string strImportErrorRecordFiles = Environment.NewLine;
									foreach (string item in uploadErrorFiles)
									{
										strImportErrorRecordFiles += Path.GetFileName(item) + Environment.NewLine;
									}
									var res = await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(string.Format(GetPageStringResource("RecordImportFailedDialogTextFormat"), strImportErrorRecordFiles), GetPageStringResource("RecordImportFailedDialogTitle")).ShowAsync();
								}
							}
						}

					}
				}
			}
			catch(Exception e)
			{
				caughtException = e;
				caughtExceptionlevel = 1;
			};

			// An exception is logged and reported as false. Otherwise any failed file also makes
			// the result false, even though the other files were uploaded.
			switch (caughtExceptionlevel)
			{
				case 1:
					await Logging.Logger.LogExceptionAsync("ImportCollectionAsync(...) failed!", caughtException);
					return false;

				default:
					break;
			}

			if (errorCount > 0)
				return false;

			return true;
		}

		/// <summary>
		/// Every record of every customer is written into the package through the per-record
		/// overload without asking about children. This method itself always returns null; the
		/// package is left in the temp export folder.
		/// </summary>
		public virtual async Task<string> ExportRecordDataFromWebAPIAsync(string exportFileName, PercentProgressCallbackExt percentProgressedCallback = null)
		{
			if (exportFileName is null)
				return null;

			try
			{
				// Build a list of available files
				List<RecordShortInfo> lstAllRecordInfos = new List<RecordShortInfo>();
				foreach (var item in CurrentMasterDataCollection.Collection)
				{
					var customerRecordInfos = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordListAsync(item.AccountNumber);
					if (customerRecordInfos is object)
					{
						if (customerRecordInfos.Count > 0)
							lstAllRecordInfos.AddRange(customerRecordInfos);
					}
				}

				// Setup a counter and exportmodule to export the files in a package
				int perc = 0;
				int completeRecordsCount = lstAllRecordInfos.Count;

				for (int idxRecord = 0; idxRecord < lstAllRecordInfos.Count; idxRecord++)
				{
					var recordInfo = lstAllRecordInfos[idxRecord];
					var customerAccountNumber = recordInfo.AccountNumber;
					Guid customerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(customerAccountNumber);
					var customer = CurrentMasterDataCollection.GetDataById(customerId);

					string recordFileName = recordInfo.Id;

                    // This overload handles main matrix and standard matrix records only; other
                    // record types are skipped but still advance the progress.
                    if (recordInfo.RecordInfoTypeId == EnumExt.Stringified(VisuPressSensorType.MainMatrixSensor))
                    {
                        PlantaPressDataRecord record = null;
                        record = await PlantaPressDataRecord.LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(customerAccountNumber + "/" + recordFileName);

                        // Export Main Recrord
                        if (!(record is null))
                        {
                            await ExportRecordDataFromWebAPIAsync(Path.GetFileName(exportFileName), record, record.RecordId + GeneralSettings.GetVisuPressRecordDataFileExtension(), VisuPressExportType.None, true, true);
                        }
                    }
					else if (recordInfo.RecordInfoTypeId == EnumExt.Stringified(VisuPressSensorType.StandardMatrixSensor))
					{
						PlantaPressDataRecord record = null;
						record = await PlantaPressDataRecord.LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(customerAccountNumber + "/" + recordFileName);

						// Export Main Recrord
						if (!(record is null))
						{
							await ExportRecordDataFromWebAPIAsync(Path.GetFileName(exportFileName), record, record.RecordId + GeneralSettings.GetVisuPressRecordDataFileExtension(), VisuPressExportType.None, true, true);
						}
					}

					// Report export progress
					string strMessage = $"({idxRecord + 1}/{lstAllRecordInfos.Count}) {customer.MasterDataShortDisplayString} : {GetPageStringResource("ImportWebAPI_RecordTransfer")}";
					if (percentProgressedCallback != null)
						await percentProgressedCallback(strMessage, 0);
					if (percentProgressedCallback != null)
					{
						// The index is used before it is incremented, so the first record reports
						// 0 % and the last reports less than 100 %. With 4 records, the last one
						// shows 75 %.
						int percNew = 100 * idxRecord / completeRecordsCount;
						if (percNew > perc)
						{
							await percentProgressedCallback(strMessage, percNew);
						}
						perc = percNew;
					}
				}
			}
			catch(Exception e)
			{
				await Logging.Logger.LogExceptionAsync("ExportRecordDataFromWebAPIAsync(...) failed!", e);
			};
			return null;
		}



		/// <summary>
		/// This works like the overload above but only for the listed customers. Smart seat records
		/// are included here as well.
		/// </summary>
		public virtual async Task<string> ExportRecordDataFromWebAPIAsync(string exportFileName, List<Guid> lstMasterDataToExport, PercentProgressCallbackExt percentProgressedCallback = null)
		{
			if (exportFileName is null)
				return null;
			if (lstMasterDataToExport is null)
				return null;

			try
			{
				// Build a list of available files
				List<RecordShortInfo> lstAllRecordInfos = new List<RecordShortInfo>();
				foreach (var item in lstMasterDataToExport)
				{
					// Every id in the list must belong to the collection; otherwise customer is
					// null and the exception ends the export after logging.
					var customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(item);
					var customerRecordInfos = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordListAsync(customer.AccountNumber);
					if (customerRecordInfos is object)
					{
						if (customerRecordInfos.Count > 0)
							lstAllRecordInfos.AddRange(customerRecordInfos);
					}
				}

				// Setup a counter and exportmodule to export the files in a package
				int perc = 0;
				int completeRecordsCount = lstAllRecordInfos.Count;

				for (int idxRecord = 0; idxRecord < lstAllRecordInfos.Count; idxRecord++)
				{
					var recordInfo = lstAllRecordInfos[idxRecord];
					var customerAccountNumber = recordInfo.AccountNumber;
					Guid customerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(customerAccountNumber);
					var customer = CurrentMasterDataCollection.GetDataById(customerId);

					string recordFileName = recordInfo.Id;

                    if (recordInfo.RecordInfoTypeId == EnumExt.Stringified(VisuPressSensorType.MainMatrixSensor) || recordInfo.RecordInfoTypeId == EnumExt.Stringified(VisuPressSensorType.SmartSeatSensor))
                    {
                        PlantaPressDataRecord record = null;
                        record = await PlantaPressDataRecord.LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(customerAccountNumber + "/" + recordFileName);

                        // Export Main Recrord
                        if (!(record is null))
                        {
                            await ExportRecordDataFromWebAPIAsync(Path.GetFileName(exportFileName), record, record.RecordId + GeneralSettings.GetVisuPressRecordDataFileExtension(), VisuPressExportType.None, true, true);
                        }
                    }
					else if (recordInfo.RecordInfoTypeId == EnumExt.Stringified(VisuPressSensorType.StandardMatrixSensor))
					{
						PlantaPressDataRecord record = null;
						record = await PlantaPressDataRecord.LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(customerAccountNumber + "/" + recordFileName);

						// Export Main Recrord
						if (!(record is null))
						{
							await ExportRecordDataFromWebAPIAsync(Path.GetFileName(exportFileName), record, record.RecordId + GeneralSettings.GetVisuPressRecordDataFileExtension(), VisuPressExportType.None, true, true);
						}
					}

					// Report export progress
					string strMessage = $"({idxRecord + 1}/{lstAllRecordInfos.Count}) {customer.MasterDataShortDisplayString} : {GetPageStringResource("ImportWebAPI_RecordTransfer")}";
					if (percentProgressedCallback != null)
						await percentProgressedCallback(strMessage, 0);
					if (percentProgressedCallback != null)
					{
						int percNew = 100 * idxRecord / completeRecordsCount;
						if (percNew > perc)
						{
							await percentProgressedCallback(strMessage, percNew);
						}
						perc = percNew;
					}
				}
			}
			catch(Exception e)
			{
				await Logging.Logger.LogExceptionAsync("ExportRecordDataFromWebAPIAsync(...) failed!", e);
			}
			return null;
		}



		public virtual async Task<string> ExportRecordDataFromWebAPIAsync<TVisuPressDataRecord>(string exportFileName, TVisuPressDataRecord recordToExport, string recordFileName, VisuPressExportType exportType, bool bDontAskForChildHandling = false, bool bDoIncludeChilds = true, bool bDoRemoveParentLink = false) where TVisuPressDataRecord : MatrixSensor.MatrixSensorDataRecordBase
		{
			if (exportFileName is null)
				return null;
			if (recordToExport is null)
				return null;
			if (recordFileName is null)
				return null;

			try
			{
				var customerAccountNumber = recordToExport.AccountNumber;
				Guid customerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(customerAccountNumber);
				var customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(customerId);
				bool bDoIncludeChildRecords = bDoIncludeChilds;
				string tempDirectory = "VisuPress Export Tmp";

				//Set the needed directory structure
				string exportPath = Path.Combine(Path.GetTempPath(), tempDirectory);
				// Only the last folder name of the customer's data folder is used as the root
				// inside the package and in the temp tree.
				string dataFolderPath = Path.GetFileName(customer.DataFolderPath);
				string exportFilepathName = Path.Combine(exportPath, exportFileName);
				string RecordFolder = Path.Combine(exportPath, dataFolderPath);

				//Check for child record enevetualy existing in seperate subfolder
				bool hasChilds = false;
				List<RecordShortInfo> lstChildRecordFiles = new List<RecordShortInfo>();
				string childFolderPath = Path.Combine(RecordFolder, Path.GetFileNameWithoutExtension(recordFileName));
				if (recordToExport.IsChildRecord)
				{
					// The record which schould be exported is a child record of a parent

					// In the child case we only export the single child
					// but we need to ensure the file will be put into the subdirectory belonging to its parent  
					if (bDoRemoveParentLink)
					{
						// should be used only for Masterdata transfers! otherwise i.e. the jump to defect flag wont work anymore
						recordToExport.IsChildRecord = false;
					}
					else
					{
						// A child keeps its parent link by being saved inside the subfolder named
						// after the parent's record id.
						recordToExport.ParentRecordFileName = recordToExport.ParentRecordId + GeneralSettings.GetVisuPressRecordDataFileExtension();
						RecordFolder = Path.Combine(RecordFolder, Path.GetFileNameWithoutExtension(recordToExport.ParentRecordFileName));
					}
				}
				else
				{
					// The record which schould be exported is a Parent

					// Need to ensure that also all child record files are included
					lstChildRecordFiles = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordListAsync(customer.AccountNumber, recordToExport.RecordId);
					if (lstChildRecordFiles != null && lstChildRecordFiles.Count > 0)
					{
						hasChilds = true;
					}
				}

				// Ask whether child records should be included
				if (hasChilds && !bDontAskForChildHandling)
				{
					string msgChilds = GetPageStringResource("ExportChildRecordsDialogText");
					string captionChilds = GetPageStringResource("ExportChildRecordsDialogTitle");

					var result = await new Talmevio.AppConstructionKit.AppControls.MessageDialog(msgChilds, captionChilds, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None).ShowAsync();
					if (System.Windows.MessageBoxResult.Yes == result)
					{
						bDoIncludeChildRecords = true;
					}
					else
					{
						bDoIncludeChildRecords = false;
					}
				}


				recordFileName = Path.GetFileNameWithoutExtension(recordFileName) + GeneralSettings.GetVisuPressRecordDataFileExtension();
				var recordDataFilePath = Path.Combine(RecordFolder, recordFileName);
				if (!Directory.Exists(RecordFolder))
				{
					Directory.CreateDirectory(RecordFolder);
				}

				// Files are written only when the generic type is exactly PlantaPressDataRecord.
				// For other types, the package path is returned without any files being added.
				if (typeof(TVisuPressDataRecord).Equals(typeof(PlantaPressDataRecord)))
				{
					if (await MatrixSensor.MatrixSensorDataRecordBase.SaveRecordDataAsync<PlantaPressDataRecord>(recordToExport, recordDataFilePath, true))
					{
						// Export file is created in export folder, now we have a look wether child data needs to be added and wether this is possible
						// (which means that child records were taken before, and still exist)
						if (hasChilds & bDoIncludeChildRecords)
						{
							//Additionally create the child subdirectory
							if (!Directory.Exists(childFolderPath))
							{
								Directory.CreateDirectory(childFolderPath);
							}

							foreach (RecordShortInfo childInfo in lstChildRecordFiles)
							{
								var childRecord = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordAsync<PlantaPressDataRecord>(customer.AccountNumber, recordToExport.RecordId, childInfo.Id);
								if (childRecord is object)
								{

									// Update the record link so the child knows his parent after import
									childRecord.ParentRecordFileName = recordFileName;
									string childRecordFilename = Path.GetFileNameWithoutExtension(childInfo.Id) + GeneralSettings.GetVisuPressRecordDataFileExtension();
									string childDataFilePath = Path.Combine(childFolderPath, childRecordFilename);

									// Save child record temporariliy for packing it togehter with the export
									await MatrixSensor.MatrixSensorDataRecordBase.SaveRecordDataAsync<PlantaPressDataRecord>(childRecord, childDataFilePath, true);
								}
							}
						}

						// Now copy the data into the new Package
						using (FileStream zipToOpen = new FileStream(exportFilepathName, FileMode.OpenOrCreate))
						{
							using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
							{
								//Add a markerfile for VisuPress to identify the package as VisuPress Export
								if (exportType != VisuPressExportType.None)
								{
									string typeDescription = "";
									if (exportType == VisuPressExportType.RecordData)
										typeDescription = "This is a VisuPress RecordDataExport";
									else if (exportType == VisuPressExportType.MasterData)
										typeDescription = "This is a VisuPress MasterData Export";

									// The marker entry is named after the export type. Importers
									// can use it to tell record exports from master data exports.
									ZipArchiveEntry readme = archive.CreateEntry(Path.Combine(dataFolderPath, EnumExt.Stringified(exportType)));
									using (StreamWriter writer = new StreamWriter(readme.Open()))
									{
										writer.WriteLine(typeDescription);
									}
								}

								//Add record file to be exported
								if (File.Exists(recordDataFilePath))
									archive.CreateEntryFromFile(recordDataFilePath, Path.Combine(dataFolderPath, recordFileName), System.IO.Compression.CompressionLevel.Optimal);

								// Add child files to be exported
								if (hasChilds & bDoIncludeChildRecords)
								{
									// The child folder is added with its relative layout under the
									// customer folder root.
									ZipArchiveExtension.CreateEntryFromAny(archive, childFolderPath, System.IO.Compression.CompressionLevel.Optimal, dataFolderPath);
								}
							}
						}
					}
				}

				//  Return the path to the newly created export
				return exportFilepathName;
			}
			catch(Exception e)
			{
				await Logging.Logger.LogExceptionAsync("ExportRecordDataFromWebAPIAsync(...) failed!", e);
			}

			return null;
		}


		/// <summary>
		/// Export the passed record and save in passed VisuPress PackageSchemeformat to the passed filepath name resp. pathname) 
		/// Copy files from Tempolary files, export option schould contain the formatting for export. All neccessary files wil be included (include childrecords as selected)
		/// The passed record must be a contained in the given records database for the master data of the record
		/// </summary>
		public virtual async Task<string> ExportRecordDataAsync<TVisuPressDataRecord>(string exportFileName, TVisuPressDataRecord recordToExport, string recordFileName, VisuPressExportType exportType, bool bDontAskForChildHandling = false, bool bDoIncludeChilds = true, bool bDoRemoveParentLink = false) where TVisuPressDataRecord : MatrixSensor.MatrixSensorDataRecordBase
		{
			if (exportFileName is null)
				return null;
			if (recordToExport is null)
				return null;
			if (recordFileName is null)
				return null;

			try
			{
				var customerAccountNumber = recordToExport.AccountNumber;
				Guid customerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(customerAccountNumber);
				var customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(customerId);
				bool bDoIncludeChildRecords = bDoIncludeChilds;
				//Set the needed paths
				string dataFolderPath = customer.DataFolderPath;
				string RecordFolder = dataFolderPath;

				//Check for child record enevetualy existing in seperate subfolder
				bool hasChilds = false;

				string personalDataFilePath = Path.Combine(dataFolderPath, GeneralSettings.GetVisuPressMasterDataFilename());
				string personalImageFilePath = Path.Combine(dataFolderPath, GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png");
				string childFolderPath = Path.Combine(RecordFolder, Path.GetFileNameWithoutExtension(recordFileName));
				if (recordToExport.IsChildRecord)
				{
					// The record which schould be exported is a child record of a parent

					// In the child case we only export the single child
					// but we need to ensure the file will be put into the subdirectory belonging to its parent  
					if(bDoRemoveParentLink)
                    {
						// should be used only for Masterdata transfers! otherwise i.e. the jump to defect flag wont work anymore
						recordToExport.IsChildRecord = false;
					}
					else
                    {
						RecordFolder = Path.Combine(RecordFolder, Path.GetFileNameWithoutExtension(recordToExport.ParentRecordFileName));
					}
				}
				else
				{
					// The record which schould be exported is a Parent

					// Need to ensure that also all child record files are included
					hasChilds = Directory.Exists(childFolderPath);
				}

				// Ask whether child records should be included
				if (hasChilds && !bDontAskForChildHandling)
				{
					string msgChilds = GetPageStringResource("ExportChildRecordsDialogText");
					string captionChilds = GetPageStringResource("ExportChildRecordsDialogTitle");

					var result = await new Talmevio.AppConstructionKit.AppControls.MessageDialog(msgChilds, captionChilds, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None).ShowAsync();
					if (System.Windows.MessageBoxResult.Yes == result)
					{
						bDoIncludeChildRecords = true;
					}
					else
					{
						bDoIncludeChildRecords = false;
					}
				}

				string recordDataFilePath = Path.Combine(RecordFolder, recordFileName);
                string tempDirectory = "VisuPress Export Tmp";
                string exportPath = Path.Combine(Path.GetTempPath(), tempDirectory);
                string exportFilepathName = Path.Combine(exportPath, exportFileName);

                Directory.CreateDirectory(exportPath);

                // The package is added to, so an export of several records holds them all with
                // their master data.
                VisuPressExportPackage.AddRecordData(exportFilepathName, exportType, dataFolderPath, personalDataFilePath, personalImageFilePath, recordDataFilePath,
                                                     (hasChilds & bDoIncludeChildRecords) ? childFolderPath : null);

				//  Return the path to the newly created export
				return exportFilepathName;
			}
			catch(Exception e)
			{
				await Logging.Logger.LogExceptionAsync("ExportCurrentRecordDataAsync(...) failed!", e);
			}

			return null;
		}


		#endregion Export


		/// <summary>
		/// Forces database maintenance cleanup on current connected server if there is an cleanup indicator set for server is set, too
		/// </summary>
		/// <param name="bShowWaitscreen"></param>
		/// <returns></returns>
		public async Task<bool> CleanUpDataBase(bool bShowWaitscreen = true, bool bHideWaitscreen = true)
		{
			bool bResCleanUp = false;
			try
			{
				if (VisuPressApp.UseDataBaseServer)
				{
					var dbCleanUpState = await VisuPressApp.MasterDataWebAPIClient.Http_GetDatabaseCleanUpSettingAsync();
					// A cleanup runs only if the server reports a state above -1 other than 1 and
					// the local setting forces it. A state of -1 skips it.
					if (dbCleanUpState > -1 && dbCleanUpState != 1 && Properties.Settings.Default.ForceCleanUpDatabase)
					{
						// When the caller keeps the screen open, an already visible wait screen
						// only gets a new message instead of a second screen.
						if (bShowWaitscreen && bHideWaitscreen)
							await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_CleaningDatabase);
						else if (bShowWaitscreen && !bHideWaitscreen)
							await ChangeWaitScreenMessage(Properties.VisuPressMainWindow.WaitScreenMsg_CleaningDatabase);

						bResCleanUp = await VisuPressApp.MasterDataWebAPIClient.Http_CleanUpDatabaseAsync();
					}
				}
			}
			catch (Exception e)
			{
				Logging.Logger.LogException(@"CleanUpDataBase() failed!", e);
			}
			finally
			{
				// The screen is hidden even when no cleanup ran, as long as bHideWaitscreen is
				// set.
				if (bHideWaitscreen)
					HideWaitScreen();
			}

			return bResCleanUp;
		}

		public bool TryGetScanFrequenciesFromRecInfoDictionary(ref Dictionary<string, string> downloadRecordInfo, out int desiredFreq, out int usedFreq)
		{
			bool resOk = false;

			// -1 marks a missing or invalid value, so the result is true only when both keys
			// parse.
			desiredFreq = -1;
			usedFreq = -1;

			try
			{
				if (downloadRecordInfo != null)
				{
					string tmpValue = "";

					if (downloadRecordInfo.TryGetValue("DesiredScanFreq", out tmpValue))
					{
						if (tmpValue != null && tmpValue.Length > 0)
						{
							int parsedFreq = -1;
							if (int.TryParse(tmpValue, out parsedFreq))
							{
								// Only values from 0 to 65535 are accepted. For example, "70000"
								// or "-5" leaves the result at -1 and the method returns false.
								if(parsedFreq >= 0 && parsedFreq <= 65535) 
								{
									desiredFreq = parsedFreq;
								}
							}
						}
					}

					tmpValue = "";
					if (downloadRecordInfo.TryGetValue("UsedScanFreq", out tmpValue))
					{
						if (tmpValue != null && tmpValue.Length > 0)
						{
							int parsedFreq = -1;
							if (int.TryParse(tmpValue, out parsedFreq))
							{
								if (parsedFreq >= 0 && parsedFreq <= 65535)
								{
									usedFreq = parsedFreq;
								}
							}
						}
					}

					resOk = (desiredFreq != -1) && (usedFreq != -1);
				}
			}
			catch (Exception e)
			{
				Logging.Logger.LogException(@"TryGetScanFrequenziesFromRecInfoDictionary(): Unexpected error!", e);
			}

			return resOk;
		}

		public async Task<bool> RecordAlreadyExist(Guid masterDataId, string recordId, string recordFileName)
		{
			bool recordExist = false;
			//The HumanPatientData we need for check is the from the given argument
			var customer = (HumanPatientData)CurrentMasterDataCollection.GetDataById(masterDataId);

			try
			{
				if (customer is object)
				{
					// With a database server the record id is checked remotely. Otherwise the file
					// name is checked in the customer folder. An unknown customer gives false.
					if (VisuPressApp.UseDataBaseServer && recordId != null)
					{
						//use  webAPI access
						var recordInfo = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(customer.AccountNumber, recordId);
						recordExist = (recordInfo is object);
					}
					else
					{
						//use  file access
						if (recordFileName != null)
						{
							var filePath = Path.Combine(customer.DataFolderPath, recordFileName);
							recordExist = File.Exists(filePath);
						}
					}
				}
			}
			catch(Exception e)
			{
				await Logging.Logger.LogExceptionAsync("RecordAlreadyExist() failed!", e);
			}
			return recordExist;
		}


		#region USBMasterManagement
		public IMatrixConnectionManager CurrentConnectionManager
		{
			get { return ((VisuPressApp)Application.Current).CurrentConnectionManager; }
		}

		/// <summary>
		///  Memory for intern variable of USBMasterConnectionStateChanged event subsription state 
		/// </summary>
		protected event USBMasterConnectionChangedEventHandler USBMasterConnectionStateChanged;

		/// <summary>
		///  Get flag if page is subscribed to USBMasterConnectionStateChanged event.
		/// </summary>
		protected bool IsUSBMasterConnectionStateChangedSubscribed
		{
			get { return USBMasterConnectionStateChanged != null; }
		}

		protected bool m_bUSBMasterWasConnected = false;
		protected bool m_bUSBMasterIsConnected = false;
		public virtual bool IsUSBMasterConnected
		{
			get
			{
				return m_bUSBMasterIsConnected;
			}
			set
			{
				if (m_bUSBMasterIsConnected != value)
				{
					// The previous state is only kept on a real change, so repeated equal sets do
					// not overwrite it. The notification is still sent every time.
					m_bUSBMasterWasConnected = m_bUSBMasterIsConnected;
					m_bUSBMasterIsConnected = value;
				}
				NotifyPropertyChanged("IsUSBMasterConnected");
			}
		}

		/// <summary>
		///  Memory for intern variable of USBConnectionStateCheckFrequencyTimeInMs property
		/// </summary>
		private uint m_uiUSBMasterConnectionStateCheckFrequencyTimeInMs = 1000;

		protected bool AllowClient1ConnectionCheck = true;
		protected bool AllowClient2ConnectionCheck = true;

		protected bool m_bClientDevice1WasConnected = false;
		protected bool m_bClientDevice1IsConnected = false;
		public virtual bool IsClientDevice1Connected
		{
			get
			{
				return m_bClientDevice1IsConnected;
			}
			set
			{
				if (m_bClientDevice1IsConnected != value)
				{
					m_bClientDevice1WasConnected = m_bClientDevice1IsConnected;
					m_bClientDevice1IsConnected = value;
				}
				NotifyPropertyChanged("IsClientDevice1Connected");
			}
		}

		protected bool m_bClientDevice2WasConnected = false;
		protected bool m_bClientDevice2IsConnected = false;
		public virtual bool IsClientDevice2Connected
		{
			get
			{
				return m_bClientDevice2IsConnected;
			}
			set
			{
				if (m_bClientDevice2IsConnected != value)
				{
					m_bClientDevice2WasConnected = m_bClientDevice2IsConnected;
					m_bClientDevice2IsConnected = value;
				}
				NotifyPropertyChanged("IsClientDevice2Connected");
			}
		}

		/// <summary>
		///  handler which is called if a craddle is connected/disconnected. Its assigned at the event NotifyCraddleHandshakeState
		/// </summary>
		/// <param name="deviceId"></param>
		/// <param name="deviceType"></param>
		/// <param name="handshakeState"></param>
		private async Task USBMasterHandshakeCallback(int deviceId, DeviceType deviceType, HandshakeState handshakeState)
		{
			try
			{
				if (deviceType == DeviceType.USBMASTER)
				{
					if (handshakeState == HandshakeState.HANDSHAKE_CONNECTED)
					{
						IsUSBMasterConnected = true;
					}
					else if (handshakeState == HandshakeState.HANDSHAKE_DISCONNECTED)
					{
						IsUSBMasterConnected = false;
					}
				}

				// sn internal master enent should be fired
				await CurrentAppDispatcher.InvokeAsync(async () =>
				{
					// Subscribers receive both the previous and the new state, taken from the Was
					// and Is fields.
					USBMasterConnectionState usbConnectionState = m_bUSBMasterWasConnected ? USBMasterConnectionState.Connected : USBMasterConnectionState.Disconnected;
					USBMasterConnectionState usbConnectionToState = m_bUSBMasterIsConnected ? USBMasterConnectionState.Connected : USBMasterConnectionState.Disconnected;

					if (IsUSBMasterConnectionStateChangedSubscribed)
						await USBMasterConnectionStateChanged?.Invoke(CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo, usbConnectionState, usbConnectionToState);

				}, System.Windows.Threading.DispatcherPriority.Normal);
			}
			catch (Exception e)
			{
				await Logging.Logger.LogExceptionAsync("USBMasterHandshakeCallback(...) failed!", e);
			}
		}

		/// <summary>
		///  Get/Set the frequency, in ms, how often the page will check the current connection state to any USB Master (adjust to your scenario!)
		///  Start/Stop a timer based backgroundhandler for checking the usb master module connection state. Timer Frequency (in ms). See TimerFrequencyTimeInMS
		/// </summary>
		public uint USBMasterConnectionStateCheckFrequencyTimeInMs
		{
			get
			{
				return m_uiUSBMasterConnectionStateCheckFrequencyTimeInMs;
			}
			protected set
			{
				if (m_uiUSBMasterConnectionStateCheckFrequencyTimeInMs != value)
				{
					m_uiUSBMasterConnectionStateCheckFrequencyTimeInMs = value;
					//If already SUBSCRIBED, set update the timer with the new value     
					if (CheckUSBMasterConnectionTimer.IsEnabled == true)
					{
						CheckUSBMasterConnectionTimer.Stop();
						CheckUSBMasterConnectionTimer.Interval = TimeSpan.FromMilliseconds(USBMasterConnectionStateCheckFrequencyTimeInMs);
						CheckUSBMasterConnectionTimer.Tick -= CheckUSBMasterConnectionTimer_Tick;
						CheckUSBMasterConnectionTimer.Tick += CheckUSBMasterConnectionTimer_Tick;
						CheckUSBMasterConnectionTimer.Start();
					}
				}
				NotifyPropertyChanged("USBMasterConnectionStateCheckFrequencyTimeInMs");
			}
		}

		/// <summary>
		///  Activates the USBMasterConnectionStateChanged event for the page
		/// </summary>
		/// <param name="eventHandler"></param>
		/// <returns></returns>
		protected bool SubscribeUSBMasterConnectionStateChangedEvent(USBMasterConnectionChangedEventHandler eventHandler)
		{
			bool res = false;

			try
			{
				//Unsubscribe any event maybe there belongs to this class to
				USBMasterConnectionStateChanged -= eventHandler;
				USBMasterConnectionStateChanged += eventHandler;

				// start the timer, if not enabled yet
				if (CheckUSBMasterConnectionTimer.IsEnabled == false)
				{
					CheckUSBMasterConnectionTimer.Interval = TimeSpan.FromMilliseconds(USBMasterConnectionStateCheckFrequencyTimeInMs);
					CheckUSBMasterConnectionTimer.Tick -= CheckUSBMasterConnectionTimer_Tick;
					CheckUSBMasterConnectionTimer.Tick += CheckUSBMasterConnectionTimer_Tick;
					CheckUSBMasterConnectionTimer.Start();
				}
			}
			catch (Exception e)
			{
				Logging.Logger.LogException("SubscribeUSBMasterConnectionStateChangedEvent() failed!", e);
			}
			return res;
		}

		/// <summary>
		///  Disables the USBMasterConnectionStateChanged event for the page
		/// </summary>
		/// <param name="eventHandler"></param>
		/// <returns></returns>
		protected bool UnsubscribeUSBMasterConnectionStateChangedEvent(USBMasterConnectionChangedEventHandler eventHandler)
		{
			bool res = false;
			try
			{
				// unsubscribe handler
				USBMasterConnectionStateChanged -= eventHandler;

				//If not more subscribeers, STOP the  the timer
				if (IsUSBMasterConnectionStateChangedSubscribed == false)
				{
					CheckUSBMasterConnectionTimer.Stop();
				}
			}
			catch (Exception e)
			{
				Logging.Logger.LogException("UnsubscribeSubscribeUSBMasterConnectionStateChangedEvent() failed!", e);
			}
			return res;
		}

		/// <summary>
		/// MemberVar for the USB connection Timer Task
		/// Timer for checking the usb connection state
		/// </summary>
		protected DispatcherTimer CheckUSBMasterConnectionTimer = new DispatcherTimer();
		protected CancellationTokenSource USBMaster_CancellationHandshakeOperation = new CancellationTokenSource();
		/// <summary>
		/// Timer Tick - check USB Connection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void CheckUSBMasterConnectionTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				// The timer is stopped during the tick so slow async device checks never overlap.
				// It is restarted in finally only while someone is subscribed.
				CheckUSBMasterConnectionTimer.Stop();

				if (IsUSBMasterConnectionStateChangedSubscribed && CurrentConnectionManager != null && CurrentConnectionManager.Connection != null && CurrentConnectionManager.Connection.Master != null)
				{
					FtdiCommunication.FTDI_USBDeviceInfo currectUSBDeviceInfo = null;
					if (CurrentConnectionManager.Connection.Master.IsCurrentUSBMasterSet &&
						CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo != null &&
						CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId != null && CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId != "")
					{
						currectUSBDeviceInfo = CurrentConnectionManager.Connection.Master.GetPluggedUSBDevice(CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId);
					}

					// If the known device is no longer plugged in, or none is set, a disconnect is
					// reported as if the handshake had failed.
					if (currectUSBDeviceInfo == null)
					{
						// if the timer dispatcher is initialized on the UI thread, this is redundant, but if the timer runs on a different thread then the UI thread ...
						await CurrentAppDispatcher.InvokeAsync(async () =>
						{
							// The device was physically removed!
							await USBMasterHandshakeCallback(0, DeviceType.USBMASTER, HandshakeState.HANDSHAKE_DISCONNECTED);
						}, System.Windows.Threading.DispatcherPriority.Normal);
					}

					// Check if the master module was initialized at all (i.e. after reconnect at all)
					if (!CurrentConnectionManager.Connection.Master.IsCurrentUSBMasterSet || !IsUSBMasterConnected)
					{
						// Each handshake attempt gets a fresh token source, so a token cancelled
						// earlier cannot abort it.
						USBMaster_CancellationHandshakeOperation = new CancellationTokenSource();

						if (await CurrentConnectionManager.Connection.Master.HandleMasterHandshake(USBMaster_CancellationHandshakeOperation.Token, USBMasterHandshakeCallback) != FtdiCommunicationGlobals.FDI_RESULT.OK)
						{
							// if there is a postPnchresult but still no connection is established now, we need to reinitialize the master
							if (CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo != null)
							{
								Logging.Logger.LogInfo("Need to reinitialize Master because the USB Device was removed in between!");
								await Task.Delay(4000);
							}

							CurrentConnectionManager.Connection.Master.DisposeCurrentUSBMaster();
							CurrentConnectionManager.DeviceSetup.Master.DefaultPortSettings = GeneralSettings.GetPortsSettings();
							CurrentConnectionManager.DeviceSetup.Master.DefaultFT4222Settings = GeneralSettings.GetFT4222Settings();
						}
					}
					else
					{
						// Clients are queried only while both checks are allowed and neither
						// client is pairing. Otherwise both are shown as disconnected.
						if (AllowClient1ConnectionCheck && AllowClient2ConnectionCheck && CurrentConnectionManager.Connection.Clients.IsClientPairing(1) == false && CurrentConnectionManager.Connection.Clients.IsClientPairing(2) == false)
						{
							IsClientDevice1Connected = await CurrentConnectionManager.Connection.Clients.IsClientPairedAndPhysicalConnected(CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, 1);
							IsClientDevice2Connected = await CurrentConnectionManager.Connection.Clients.IsClientPairedAndPhysicalConnected(CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId, 2);
						}
						else
						{
							IsClientDevice1Connected = false;
							IsClientDevice2Connected = false;
						}
					}
				}
			}
			catch (Exception)
			{ }
			finally
			{
				// OK, now we restart the timer!
				if (IsUSBMasterConnectionStateChangedSubscribed == true)
				{
					CheckUSBMasterConnectionTimer.Start();
				}
			}
		}

		public bool IsDeviceSetConfigFeature_Enabled
		{
			get
			{
				return VisuPressApp.PlantaPress_DeviceSetConfigFeature_Allowed && VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled;
			}
		}


		protected async Task<bool> CheckDeviceSetConfigFeature()
		{
			bool activateDeviceSetConfigFeature = false;
			if (CurrentConnectionManager != null)
			{

				try
				{
					string pnpDeviceId = null;
					if (CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo != null)
					{
						pnpDeviceId = CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId;
					}

					if (pnpDeviceId != null)
					{
						// retrieve the masterfw version as string!
						var fwMasterVersion = await CurrentConnectionManager.DeviceSetup.Master.GetMasterDeviceProperty(pnpDeviceId, BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE);
						if (fwMasterVersion != null)
						{
							var fwVersion = VisuPress.DataTransfer.TransferData.ByteArrayToString(fwMasterVersion, true, CurrentConnectionManager.DeviceSetup.CommunicationEndianess);
							var version = new Version(fwVersion);
							// Firmware below 3.0.1 disables the feature. For example, "3.0.0"
							// gives false and "3.0.1" gives true.
							if (version < new Version(3, 0, 1))
							{
								//ok don't change the current setting since this version do not support the feature "RemAllowed"
								activateDeviceSetConfigFeature = false;
							}
							else
							{
								//okay new version
								activateDeviceSetConfigFeature = true;
							}
						}
					}
				}
				catch (Exception e)
				{
					await Logging.Logger.LogExceptionAsync(@"MasterDataDetails_USBMasterConnectionStateChanged(...) failed while checking FW of USB Mastermodule for DeviceSetConfiguration suport.", e);
				}
			}

			// A missing device or a failed query also disables the feature, and the result is
			// saved to the settings.
			if (activateDeviceSetConfigFeature)
			{
				VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled = true;
			}
			else
			{
				VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled = false;
			}
			Properties.Settings.Default.Save();

			NotifyPropertyChanged(nameof(IsDeviceSetConfigFeature_Enabled));
			return activateDeviceSetConfigFeature;
		}

		/// <summary>
		/// Adds the device set configurations that the USB master of connectionManager keeps to
		/// lstDeviceSetConfigs; id "0" is the default and goes to index 0. False when the master, its
		/// device id or its list of ids is missing.
		/// </summary>
		protected async Task<bool> AddDeviceSetConfigsOfUSBMaster(IMatrixConnectionManager connectionManager, List<DeviceSetConfigContainer> lstDeviceSetConfigs)
		{
			if (null == connectionManager.Connection.Master.CurrentUSBMasterInfo)
			{
				return false;
			}

			string strDeviceId = connectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId;
			if (strDeviceId == null)
			{
				return false;
			}

			List<string> lstIDs = await connectionManager.Connection.ClientSets.GetListOfClientSetCfgs(strDeviceId);
			if (null == lstIDs)
			{
				return false;
			}
			foreach (string strId in lstIDs)
			{
				DeviceSetConfigCore clientSetConfig = await connectionManager.Connection.ClientSets.GetClientSetCfg(strDeviceId, strId);
				if (null != clientSetConfig)
				{
					if (strId == "0")
					{
						lstDeviceSetConfigs.Insert(0, new DeviceSetConfigContainer(clientSetConfig) { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text });
					}
					else
					{
						lstDeviceSetConfigs.Add(new DeviceSetConfigContainer(clientSetConfig));
					}
				}
			}
			return true;
		}
		#endregion USBMasterManagement
		public Dictionary<string, VisuPressScreenPlugin> ScreenPlugins
		{
			get { return ((VisuPressApp)Application.Current).ScreenPlugins; }
		}

		protected bool m_bSwitchBoundSensorImagesHorizontal = false;
	}
}

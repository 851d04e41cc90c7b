using VisuPress.Logging;
using VisuPress.Serializing;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Logger = VisuPress.Logging.Logger;
using SerializerT = VisuPress.Serializing.CustomSerializer;


namespace VisuPress
{
    /// <summary>
    /// UserControl for choosing the content of the CSV export.
    /// The usercontrol is designed to be displayed as a modal dialog, but the close function have to
    /// be called from main window by dialog parent showing method.
    /// </summary>
    public sealed partial class CSVOptionsScreen : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Pressure

        private bool m_bUseZones;

        public bool UseZones
        {
            get { return m_bUseZones; }
            set
            {
                m_bUseZones = value;
                // UseZonesAndHasTara depends on this flag, so the combined property must be
                // announced too or the tared zone checkbox keeps its old visibility.
                NotifyPropertyChanged("UseZones");
                NotifyPropertyChanged("UseZonesAndHasTara");
            }
        }

        private bool m_bHasTara;

        public bool HasTara
        {
            get { return m_bHasTara; }
            set
            {
                m_bHasTara = value;
                // Also raises UseZonesAndHasTara, because the tared zone checkbox binds to the
                // combined value and not to HasTara alone.
                NotifyPropertyChanged("HasTara");
                NotifyPropertyChanged("UseZonesAndHasTara");
            }
        }

        /// <summary>
        /// Read-only and derived; it has no field, so every setter of UseZones or HasTara must
        /// raise its change notification.
        /// </summary>
        public bool UseZonesAndHasTara
        {
            get { return UseZones && HasTara; }
        }

        /// <summary>
        /// When true, the IMU checkboxes are shown.
        /// </summary>
        private bool m_bUseIMU;

        /// <summary>
        /// Only controls the visibility of the IMU checkbox; the stored IMU choice is kept and
        /// still counts in CanExport while hidden.
        /// </summary>
        public bool UseIMU
        {
            get { return m_bUseIMU; }
            set
            {
                m_bUseIMU = value;
                NotifyPropertyChanged("UseIMU");
            }
        }

        #endregion Pressure

        /// <summary>
        /// Serialize csv settings object to json format and save it to the program settings.
        /// </summary>
        /// <returns>True on success.</returns>
        public async Task<bool> SaveCSVSettings()
        {
            // Exceptions are logged and turned into false, so callers that ignore the result
            // continue as if saving had worked.
            try
            {
                // Serializes whatever CSVSettings holds at this moment; the JSON is only placed in
                // GeneralSettings, and writing it to disk happens in SaveGeneralSettings.
                String strJson = await SerializerT.SerializeJson<CSVSettings>(CSVSettings, true);
                GeneralSettings.CsvSettings = strJson;

                return true;
            }
            catch (Exception oException)
            {
                // Log the exception
                Logger.LogException("SaveCSVSettings(...) failed!", oException);
            }

            // Failed
            return false;
        }

        /// <summary>
        /// Get save csv settings object from program settings and deserialize it.
        /// </summary>
        /// <returns>Csv settings object or null on failure.</returns>
        public async Task<CSVSettings> LoadCSVSettings()
        {
            try
            {
                // A missing, empty or malformed stored string ends up here as an exception or a
                // null result; both reach the caller as null, which the load handler treats as a
                // first start.
                return await SerializerT.DeserializeJson<CSVSettings>(GeneralSettings.CsvSettings, true);
            }
            catch (Exception oException)
            {
                // Log the exception
                Logger.LogException("LoadCSVSettings() failed!", oException);
            }

            // Failed
            return null;
        }

        #region Properties

        #region CSVSettings

        private CSVSettings m_CSVSettings;

        public CSVSettings CSVSettings
        {
            get
            {
                return m_CSVSettings;
            }

            set
            {
                // The PropertyChanged subscription used for CanExport is not moved to a new object
                // here; only the load handler attaches it.
                m_CSVSettings = value;
                NotifyPropertyChanged("CSVSettings");
            }
        }

        #endregion CSVSettings

        #region GeneralSettings

        /// <summary>
        /// Starts with a fresh instance so LoadCSVSettings and SaveCSVSettings never see a null
        /// settings holder before a caller assigns one.
        /// </summary>
        private GeneralSettings m_GeneralSettings = new GeneralSettings();

        public GeneralSettings GeneralSettings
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

        #endregion GeneralSettings

        #endregion Properties

        #region Events

        public delegate void NotifyCSVOptionsScreenClosed(MessageBoxResult screenResult);

        /// <summary>
        /// Event will be fired when the user clicks on okay or cancel.
        /// </summary>
        public event NotifyCSVOptionsScreenClosed DialogClosed;
        /// <summary>
        /// Lets the hosting window check whether it has already attached its close handler, so it
        /// can avoid subscribing twice.
        /// </summary>
        public bool IsDialogClosedSubscribed { get { return DialogClosed != null; } }
        #endregion Events

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        public CSVOptionsScreen(string name)
        {
            // DataContext points at the control itself, so XAML bindings resolve against
            // CSVSettings, UseZones and CanExport on this class.
            InitializeComponent();
            this.DataContext = this;
            this.Name = name;
        }
        /// <summary>
        /// Callback for the propertychanged event of the csv settings object. Only used to update the CanExport property.
        /// </summary>
        /// <param name="sender">Calling object.</param>
        /// <param name="e">Arguments.</param>
        private void CSVSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Update the export button status
            NotifyPropertyChanged("CanExport");
        }

        /// <summary>
        /// Callback for loading of the screen. Will load the locale saved settings or if there are no settings
        /// create new settings. Will also set some default values.
        /// </summary>
        /// <param name="sender">Calling object.</param>
        /// <param name="e">Arguments.</param>
        private async void ContentDialog_LoadedAsync(object sender, RoutedEventArgs e)
        {
            // This handler runs both from Loaded and from each change to visible, so everything
            // below must tolerate running more than once.
            try
            {
                // Load the settings
                CSVSettings = await LoadCSVSettings();

                // Sanity check for corrupted or first start saved settings. If somethings wrong recreate settings.
                if (CSVSettings == null)
                {
                    // Create new settings
                    CSVSettings = new CSVSettings();

                    // Default for first run
                    // We want all default and tared values
                    CSVSettings.SensorValues_Raw_CheckBoxIsChecked = true;
                    // Only used when nothing valid was stored; a user's saved selection is never
                    // overwritten with these defaults.
                    CSVSettings.SensorValues_Tared_CheckBoxIsChecked = true;
                    // Checked by default even when UseIMU hides the box, so this option counts
                    // toward CanExport on a first start.
                    CSVSettings.IMUValues_CheckBoxIsChecked = true;

                    CSVSettings.CopPoints_Raw_CheckBoxIsChecked = true;
                    CSVSettings.CopPoints_Tared_CheckBoxIsChecked = true;

                    CSVSettings.StatisticValues_Raw_CheckBoxIsChecked = true;
                    CSVSettings.StatisticValues_Tared_CheckBoxIsChecked = true;

                    CSVSettings.RecordInfo_CheckBoxIsChecked = true;

                    // We do not want zone data or position layout data
                    CSVSettings.ZoneStatisticValues_Raw_CheckBoxIsChecked = false;
                    // Zones and layout start unchecked; at least one checked option above keeps
                    // CanExport true after a first start.
                    CSVSettings.ZoneStatisticValues_Tared_CheckBoxIsChecked = false;

                    CSVSettings.CellPositionsTable_CheckBoxIsChecked = false;
                    CSVSettings.CellPositionsImage_CheckBoxIsChecked = false;

                    CSVSettings.SensorShapeImage_CheckBoxIsChecked = false;

                    // Save the settings
                    await SaveCSVSettings();
                }

                // (Re-) Register the property changed event to update the export button status
                CSVSettings.PropertyChanged -= CSVSettings_PropertyChanged;
                // Removing first and then adding keeps exactly one subscription when the handler
                // runs again on the same settings object; on a newly loaded object the removal
                // does nothing.
                CSVSettings.PropertyChanged += CSVSettings_PropertyChanged;

                // Ensure binding is correct
                this.DataContext = this;

                // Update the export button status
                NotifyPropertyChanged("CanExport");
                // Bindings were made while CSVSettings was still null or an older object, so
                // CanExport and the zone visibility have to be re-read now.
                NotifyPropertyChanged("UseZonesAndHasTara");
            }
            catch (Exception oException)
            {
                // Log the exception
                await Logger.LogExceptionAsync(" Loading CSV Options screen failed!", oException);
            }
        }

        /// <summary>
        /// Returns true if one or more export settings are checked.
        /// </summary>
        public bool CanExport
        {
            get
            {
                // Null until the asynchronous load has finished, so the OK button stays disabled
                // until then.
                if (CSVSettings == null)
                {
                    return false;
                }

                // A non-short-circuit OR of every option; hidden options such as IMU or zones
                // still count, and CellPositionsTable counts though no checkbox is bound to it.
                return (
                    CSVSettings.SensorValues_Raw_CheckBoxIsChecked |
                    CSVSettings.SensorValues_Tared_CheckBoxIsChecked |
                    CSVSettings.IMUValues_CheckBoxIsChecked |
                    CSVSettings.CopPoints_Raw_CheckBoxIsChecked |
                    CSVSettings.CopPoints_Tared_CheckBoxIsChecked |
                    CSVSettings.StatisticValues_Raw_CheckBoxIsChecked |
                    CSVSettings.StatisticValues_Tared_CheckBoxIsChecked |
                    CSVSettings.RecordInfo_CheckBoxIsChecked |
                    CSVSettings.ZoneStatisticValues_Raw_CheckBoxIsChecked |
                    CSVSettings.ZoneStatisticValues_Tared_CheckBoxIsChecked |
                    CSVSettings.CellPositionsTable_CheckBoxIsChecked |
                    CSVSettings.CellPositionsImage_CheckBoxIsChecked |
                    CSVSettings.SensorShapeImage_CheckBoxIsChecked);
            }
        }

        /// <summary>
        /// Callback for okay button to save settings and close screen.
        /// </summary>
        /// <param name="sender">Calling object.</param>
        /// <param name="e">Arguments.</param>
        private async void ContentDialog_PrimaryButtonClick(object sender, RoutedEventArgs e)
        {
            // Save settings
            await SaveCSVSettings();

            // Save general application settings
            GeneralSettings.SaveGeneralSettings();

            // Notify external of close
            if (DialogClosed != null)
            {
                // Fired only after both saves have been awaited, so the host sees the stored state
                // when it closes the dialog.
                DialogClosed(MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Callback for cancle button to save settings and close screen.
        /// </summary>
        /// <param name="sender">Calling object.</param>
        /// <param name="e">Arguments.</param>
        private async void ContentDialog_SecondaryButtonClick(object sender, RoutedEventArgs e)
        {
            // Save settings
            await SaveCSVSettings();

            // Save general application settings
            GeneralSettings.SaveGeneralSettings();

            // Notify external of close
            if (DialogClosed != null)
            {
                // Saves the same way as OK; the Cancel result tells the host not to export, but
                // the checkbox changes stay stored.
                DialogClosed(MessageBoxResult.Cancel);
            }
        }

        /// <summary>
        /// Callback for usercontrol becomes visible to simulate the OnLoaded event.
        /// </summary>
        /// <param name="sender">Calling object.</param>
        /// <param name="e">Event arguments.</param>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change from hidden to visible reloads; a change to hidden is ignored, so the
            // stored values stay as they were last saved.
            if ((bool)e.NewValue == true && (bool)e.OldValue == false)
            {
                // Call the loaded function manually since we are a usercontrol and as such have no loaded event.
                ContentDialog_LoadedAsync(sender, new RoutedEventArgs());
            }
        }
    }
}

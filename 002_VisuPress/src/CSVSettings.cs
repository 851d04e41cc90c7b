/*
 * Holds the thirteen on/off choices that decide which blocks the CSV export writes. The values
 * live in private fields that carry the serialization attributes, so the stored JSON maps to the
 * fields rather than to the properties. Every property setter stores its value and reports the
 * change through one notifier. The first change seen while a handler is attached also marks the
 * object as modified. Changes made while no handler is attached, such as the first-run defaults
 * the options screen sets before it subscribes, leave the object clean.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace VisuPress
{
    /// <summary>
    /// Persisted selection of the content which is written by the CSV export.
    /// </summary>
    [DataContract]
    public class CSVSettings : INotifyPropertyChanged, IDirtyFlag
    {
        #region member variables

        /// <summary>
        /// Not a data member, so it is never written to the stored JSON, and an object read back
        /// from the settings starts with this false.
        /// </summary>
        private bool m_IsDirty;

        /// <summary>
        /// The Name given here is the key in the stored JSON. Changing it means settings saved
        /// earlier no longer fill this field, and it stays false after loading.
        /// </summary>
        [DataMember(Name = "SensorValues_Raw_CheckBoxIsChecked")]
        private bool m_bSensorValues_Raw_CheckBoxIsChecked;

        [DataMember(Name = "SensorValues_Tared_CheckBoxIsChecked")]
        private bool m_bSensorValues_Tared_CheckBoxIsChecked;

        [DataMember(Name = "IMUValues_CheckBoxIsChecked")]
        private bool m_bIMUValues_CheckBoxIsChecked;

        [DataMember(Name = "CopPoints_Raw_CheckBoxIsChecked")]
        private bool m_bCopPoints_Raw_CheckBoxIsChecked;

        /// <summary>
        /// The stored key is spelled differently from the property name. It has to stay exactly as
        /// written for already saved settings to load into this field.
        /// </summary>
        [DataMember(Name = "CopPointss_Tared_CheckBoxIsChecked")]
        private bool m_bCopPoints_Tared_CheckBoxIsChecked;

        [DataMember(Name = "StatisticValues_Raw_CheckBoxIsChecked")]
        private bool m_bStatisticValues_Raw_CheckBoxIsChecked;

        [DataMember(Name = "StatisticValues_Tared_CheckBoxIsChecked")]
        private bool m_bStatisticValues_Tared_CheckBoxIsChecked;

        /// <summary>
        /// The key differs from the property name here as well, and it must match what earlier
        /// saves wrote for the zone raw choice to survive a reload.
        /// </summary>
        [DataMember(Name = "ZoneZoneStatisticValues_Raw_CheckBoxIsChecked")]
        private bool m_bZoneStatisticValues_Raw_CheckBoxIsChecked;

        [DataMember(Name = "ZoneStatisticValues_Tared_CheckBoxIsChecked")]
        private bool m_bZoneStatisticValues_Tared_CheckBoxIsChecked;

        [DataMember(Name = "CellPositionsImage_CheckBoxIsChecked")]
        private bool m_bCellPositionsImage_CheckBoxIsChecked;

        [DataMember(Name = "CellPositionsTable_CheckBoxIsChecked")]
        private bool m_bCellPositionsTable_CheckBoxIsChecked;

        [DataMember(Name = "SensorShapeImage_CheckBoxIsChecked")]
        private bool m_bSensorShapeImage_CheckBoxIsChecked;

        [DataMember(Name = "RecordInfo_CheckBoxIsChecked")]
        private bool m_bRecordInfo_CheckBoxIsChecked;

        #endregion member variables

        #region IDirtyFlag

        /// <summary>
        /// Part of IDirtyFlag. It becomes true once any checkbox property changes while a handler
        /// is attached, and only goes back to false when someone assigns false.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return m_IsDirty;
            }

            set
            {
                m_IsDirty = value;
                // Raised directly rather than through NotifyPropertyChanged, so assigning false
                // announces the change without marking the object dirty again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDirty"));
            }
        }

        #endregion IDirtyFlag

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed event and marks the settings as modified.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // With no subscriber nothing happens at all, including the dirty marking. For example,
            // checking a box on a freshly created object before anyone subscribes leaves IsDirty
            // false.
            if (PropertyChanged != null)
            {
                // Only the first change raises an IsDirty event. On the first edit a listener sees
                // "IsDirty" and then the property name; on later edits it sees just the property
                // name.
                if (!m_IsDirty)
                {
                    // Setting IsDirty raises its own change event directly, without calling back
                    // into this method.
                    IsDirty = true;
                }

                // Raised for every setter call that gets this far. The options screen's handler
                // therefore recomputes CanExport on each toggle and also on the IsDirty
                // notification.
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Properties

        public bool SensorValues_Raw_CheckBoxIsChecked
        {
            get
            {
                return m_bSensorValues_Raw_CheckBoxIsChecked;
            }

            // The setter does not compare the new value with the old one, so assigning the same
            // value still raises a change and can mark the object dirty.
            set
            {
                m_bSensorValues_Raw_CheckBoxIsChecked = value;
                NotifyPropertyChanged("SensorValues_Raw_CheckBoxIsChecked");
            }
        }

        public bool SensorValues_Tared_CheckBoxIsChecked
        {
            get
            {
                return m_bSensorValues_Tared_CheckBoxIsChecked;
            }

            set
            {
                m_bSensorValues_Tared_CheckBoxIsChecked = value;
                NotifyPropertyChanged("SensorValues_Tared_CheckBoxIsChecked");
            }
        }

        public bool IMUValues_CheckBoxIsChecked
        {
            get
            {
                return m_bIMUValues_CheckBoxIsChecked;
            }

            set
            {
                m_bIMUValues_CheckBoxIsChecked = value;
                NotifyPropertyChanged("IMUValues_CheckBoxIsChecked");
            }
        }

        public bool CopPoints_Raw_CheckBoxIsChecked
        {
            get
            {
                return m_bCopPoints_Raw_CheckBoxIsChecked;
            }

            set
            {
                m_bCopPoints_Raw_CheckBoxIsChecked = value;
                NotifyPropertyChanged("CopPoints_Raw_CheckBoxIsChecked");
            }
        }

        public bool CopPoints_Tared_CheckBoxIsChecked
        {
            get
            {
                return m_bCopPoints_Tared_CheckBoxIsChecked;
            }

            set
            {
                m_bCopPoints_Tared_CheckBoxIsChecked = value;
                NotifyPropertyChanged("CopPoints_Tared_CheckBoxIsChecked");
            }
        }

        public bool StatisticValues_Raw_CheckBoxIsChecked
        {
            get
            {
                return m_bStatisticValues_Raw_CheckBoxIsChecked;
            }

            set
            {
                m_bStatisticValues_Raw_CheckBoxIsChecked = value;
                NotifyPropertyChanged("StatisticValues_Raw_CheckBoxIsChecked");
            }
        }

        public bool StatisticValues_Tared_CheckBoxIsChecked
        {
            get
            {
                return m_bStatisticValues_Tared_CheckBoxIsChecked;
            }

            set
            {
                m_bStatisticValues_Tared_CheckBoxIsChecked = value;
                NotifyPropertyChanged("StatisticValues_Tared_CheckBoxIsChecked");
            }
        }

        /// <summary>
        /// Left false by the options screen's first-run defaults, as are the other zone, cell
        /// position and sensor shape flags.
        /// </summary>
        public bool ZoneStatisticValues_Raw_CheckBoxIsChecked
        {
            get
            {
                return m_bZoneStatisticValues_Raw_CheckBoxIsChecked;
            }

            set
            {
                m_bZoneStatisticValues_Raw_CheckBoxIsChecked = value;
                NotifyPropertyChanged("ZoneStatisticValues_Raw_CheckBoxIsChecked");
            }
        }

        public bool ZoneStatisticValues_Tared_CheckBoxIsChecked
        {
            get
            {
                return m_bZoneStatisticValues_Tared_CheckBoxIsChecked;
            }

            set
            {
                m_bZoneStatisticValues_Tared_CheckBoxIsChecked = value;
                NotifyPropertyChanged("ZoneStatisticValues_Tared_CheckBoxIsChecked");
            }
        }

        public bool CellPositionsImage_CheckBoxIsChecked
        {
            get
            {
                return m_bCellPositionsImage_CheckBoxIsChecked;
            }

            set
            {
                m_bCellPositionsImage_CheckBoxIsChecked = value;
                NotifyPropertyChanged("CellPositionsImage_CheckBoxIsChecked");
            }
        }

        public bool CellPositionsTable_CheckBoxIsChecked
        {
            get
            {
                return m_bCellPositionsTable_CheckBoxIsChecked;
            }

            set
            {
                m_bCellPositionsTable_CheckBoxIsChecked = value;
                NotifyPropertyChanged("CellPositionsTable_CheckBoxIsChecked");
            }
        }

        public bool SensorShapeImage_CheckBoxIsChecked
        {
            get
            {
                return m_bSensorShapeImage_CheckBoxIsChecked;
            }

            set
            {
                m_bSensorShapeImage_CheckBoxIsChecked = value;
                NotifyPropertyChanged("SensorShapeImage_CheckBoxIsChecked");
            }
        }

        public bool RecordInfo_CheckBoxIsChecked
        {
            get
            {
                return m_bRecordInfo_CheckBoxIsChecked;
            }

            set
            {
                // Like every setter here, it passes its own name explicitly, so the value given by
                // CallerMemberName in the notifier is never used.
                m_bRecordInfo_CheckBoxIsChecked = value;
                NotifyPropertyChanged("RecordInfo_CheckBoxIsChecked");
            }
        }

        #endregion Properties

        /// <summary>
        /// Constructor.
        /// </summary>
        public CSVSettings()
        {
        }
    }
}

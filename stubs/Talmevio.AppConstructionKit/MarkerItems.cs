// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the remark and marker view
// models (remarks, live, analyse and reference markers, compare pairs) that pages list, records
// store and the comparison service sends, written from the calls the program makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using VisuPress.CoreTypes;

namespace Talmevio.AppConstructionKit.AppControls
{
    /// <summary>
    /// A point on a sensor, e.g. where a reference marker was set.
    /// </summary>
    [DataContract]
    public class ReferencePoint
    {
        /// <summary>
        /// Creates the point.
        /// </summary>
        public ReferencePoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Horizontal position.
        /// </summary>
        [DataMember]
        public float X { get; set; }

        /// <summary>
        /// Vertical position.
        /// </summary>
        [DataMember]
        public float Y { get; set; }
    }

    /// <summary>
    /// A remark on master data or a record; with IsMarker set it marks a point in time of a record.
    /// The stored core (id, label, text, times) is the NoteItemCore it derives from. The known
    /// types let a list of remarks keep its markers (and a reference marker's data in Tag) when
    /// it is stored as data contract.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LiveMarkerItem))]
    [KnownType(typeof(AnalyseMarkerItem))]
    [KnownType(typeof(ReferenceMarkerItem))]
    [KnownType(typeof(ReferenceMarkerData))]
    public class RemarkItem : NoteItemCore, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Height of a collapsed entry in a remark list.
        /// </summary>
        private const double DefaultItemHeight = 40.0;

        /// <summary>
        /// Format version of newly created items.
        /// </summary>
        public const int CurrentVersion = 3;

        private Guid m_Id = Guid.NewGuid();
        private string m_strLabel;
        private string m_strText;
        private string m_strSymbolText = string.Empty;
        private DateTime m_dtCreation = DateTime.UtcNow;
        private DateTime m_dtLastChanged = DateTime.UtcNow;
        private bool m_bIsMarker = false;
        private MarkerType m_eMarkerType = MarkerType.None;
        private bool m_bIsActive = false;
        private bool m_bIsRemoveable = true;
        private object m_Tag;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a remark with a new id, created and changed now. Json.NET creates stored remarks
        /// (e.g. of master data) with it and then sets their stored members.
        /// </summary>
        [JsonConstructor]
        public RemarkItem(string label, string text)
        {
            m_strLabel = label;
            m_strText = text;
        }

        /// <summary>
        /// Creates a copy of another remark with the same id.
        /// </summary>
        public RemarkItem(RemarkItem source)
        {
            m_Id = source.Id;
            m_strLabel = source.Label;
            m_strText = source.Text;
            m_strSymbolText = source.SymbolText;
            m_dtCreation = source.CreationDateTime;
            m_dtLastChanged = source.LastChangedDateTime;
            m_bIsMarker = source.IsMarker;
            m_eMarkerType = source.MarkerType;
            m_bIsRemoveable = source.IsRemoveable;
            m_Tag = source.Tag;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Unique id.
        /// </summary>
        public override Guid Id
        {
            get { return m_Id; }
            set { SetField(ref m_Id, value); }
        }

        /// <summary>
        /// Format version of the stored item: 2 stored its times without marking them as UTC, 3 is
        /// the current format.
        /// </summary>
        [DataMember]
        public int Version { get; set; } = CurrentVersion;

        /// <summary>
        /// Short label (e.g. "RM1").
        /// </summary>
        public override string Label
        {
            get { return m_strLabel; }
            set { SetField(ref m_strLabel, value); }
        }

        /// <summary>
        /// The remark's text.
        /// </summary>
        public override string Text
        {
            get { return m_strText; }
            set { SetField(ref m_strText, value); }
        }

        /// <summary>
        /// Symbol shown in front of the entry.
        /// </summary>
        [DataMember]
        public string SymbolText
        {
            get { return m_strSymbolText; }
            set { SetField(ref m_strSymbolText, value); }
        }

        /// <summary>
        /// Creation time (UTC).
        /// </summary>
        public override DateTime CreationDateTime
        {
            get { return m_dtCreation; }
            set
            {
                SetField(ref m_dtCreation, value);
                OnPropertyChanged(nameof(CreationDateTimeString));
            }
        }

        /// <summary>
        /// Time of the last change (UTC).
        /// </summary>
        public override DateTime LastChangedDateTime
        {
            get { return m_dtLastChanged; }
            set
            {
                SetField(ref m_dtLastChanged, value);
                OnPropertyChanged(nameof(LastChangedDateTimeString));
            }
        }

        /// <summary>
        /// Creation time in local time, formatted for the current culture.
        /// </summary>
        public string CreationDateTimeString
        {
            get { return m_dtCreation.ToLocalTime().ToString("g", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// Time of the last change in local time, formatted for the current culture.
        /// </summary>
        public override string LastChangedDateTimeString
        {
            get { return m_dtLastChanged.ToLocalTime().ToString("g", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// True if the remark marks a point in time of a record.
        /// </summary>
        [DataMember]
        public bool IsMarker
        {
            get { return m_bIsMarker; }
            set { SetField(ref m_bIsMarker, value); }
        }

        /// <summary>
        /// Kind of marker.
        /// </summary>
        [DataMember]
        public MarkerType MarkerType
        {
            get { return m_eMarkerType; }
            set { SetField(ref m_eMarkerType, value); }
        }

        /// <summary>
        /// True while the entry is opened for editing in a list.
        /// </summary>
        public bool IsActive
        {
            get { return m_bIsActive; }
            set { SetField(ref m_bIsActive, value); }
        }

        /// <summary>
        /// False if the user may not delete the entry.
        /// </summary>
        [DataMember]
        public bool IsRemoveable
        {
            get { return m_bIsRemoveable; }
            set { SetField(ref m_bIsRemoveable, value); }
        }

        /// <summary>
        /// Extra data of the remark, e.g. the ReferenceMarkerData of a reference marker.
        /// </summary>
        [DataMember]
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public object Tag
        {
            get { return m_Tag; }
            set { SetField(ref m_Tag, value); }
        }

        /// <summary>
        /// Height of the collapsed entry in a list.
        /// </summary>
        public double ItemHeightDefault
        {
            get { return DefaultItemHeight; }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Raises PropertyChanged.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets a field and raises PropertyChanged if the value changed.
        /// </summary>
        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }
        #endregion
    }

    /// <summary>
    /// A marker set while recording live.
    /// </summary>
    [DataContract]
    public class LiveMarkerItem : RemarkItem
    {
        /// <summary>
        /// Creates a live marker.
        /// </summary>
        public LiveMarkerItem(string label, string text) : base(label, text)
        {
            IsMarker = true;
            MarkerType = MarkerType.LiveMarker;
        }
    }

    /// <summary>
    /// A marker set while analysing a record.
    /// </summary>
    [DataContract]
    public class AnalyseMarkerItem : RemarkItem
    {
        /// <summary>
        /// Creates an analyse marker.
        /// </summary>
        public AnalyseMarkerItem(string label, string text) : base(label, text)
        {
            IsMarker = true;
            MarkerType = MarkerType.AnalyseMarker;
        }
    }

    /// <summary>
    /// The reference data a reference marker's remark keeps in its Tag.
    /// </summary>
    [DataContract]
    public class ReferenceMarkerData
    {
        /// <summary>
        /// Sensor side or kind of the marker.
        /// </summary>
        [DataMember]
        public ReferenceMarkerType ReferenceMarkerType { get; set; } = ReferenceMarkerType.Undefined;

        /// <summary>
        /// Where on the sensor the marker was set.
        /// </summary>
        [DataMember]
        public ReferencePoint Location { get; set; }

        /// <summary>
        /// The sensor value at the marker.
        /// </summary>
        [DataMember]
        public float SensorValue { get; set; }

        /// <summary>
        /// Unit of the sensor value.
        /// </summary>
        [DataMember]
        public string SensorValueUnit { get; set; }

        /// <summary>
        /// The marker's label, unique within a record.
        /// </summary>
        [DataMember]
        public string UniqueLabel { get; set; }

        /// <summary>
        /// Ids of the markers this one is compared with.
        /// </summary>
        [DataMember]
        public List<Guid> CoMarkerIds { get; set; } = new List<Guid>();
    }

    /// <summary>
    /// A reference marker: a remark at a frame of a record that points at a place on a sensor.
    /// </summary>
    [DataContract]
    public class ReferenceMarkerItem : RemarkItem
    {
        #region Constructors
        /// <summary>
        /// Creates a reference marker.
        /// </summary>
        /// <param name="label">Short label, e.g. "RM1".</param>
        /// <param name="text">Text of the marker.</param>
        /// <param name="refMarkerType">Sensor side or kind.</param>
        /// <param name="sensorLocation">Where on the sensor the marker was set.</param>
        /// <param name="sensorValue">The sensor value at that place.</param>
        /// <param name="bodyLocation">Text shown with the value; the program passes the value's unit.</param>
        public ReferenceMarkerItem(string label, string text, ReferenceMarkerType refMarkerType, ReferencePoint sensorLocation = null, float sensorValue = 0.0f, string bodyLocation = "")
            : base(label, text)
        {
            IsMarker = true;
            MarkerType = MarkerType.ReferenceMarker;
            ReferenceMarkerType = refMarkerType;
            Location = sensorLocation;
            SensorValue = sensorValue;
            SensorValueUnit = bodyLocation;
        }

        /// <summary>
        /// Creates the reference marker a remark stands for: a copy of another reference marker,
        /// or a remark whose Tag holds ReferenceMarkerData.
        /// </summary>
        public ReferenceMarkerItem(RemarkItem remark) : base(remark)
        {
            ReferenceMarkerItem source = remark as ReferenceMarkerItem;
            if (source != null)
            {
                ReferenceMarkerType = source.ReferenceMarkerType;
                Location = source.Location;
                SensorValue = source.SensorValue;
                SensorValueUnit = source.SensorValueUnit;
                FrameIndex = source.FrameIndex;
                CoMarkerIds = source.CoMarkerIds.ToList();
                return;
            }

            ReferenceMarkerData data = remark.Tag as ReferenceMarkerData;
            if (data != null)
            {
                ReferenceMarkerType = data.ReferenceMarkerType;
                Location = data.Location;
                SensorValue = data.SensorValue;
                SensorValueUnit = data.SensorValueUnit;
                CoMarkerIds = data.CoMarkerIds ?? new List<Guid>();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Sensor side or kind of the marker.
        /// </summary>
        [DataMember]
        public ReferenceMarkerType ReferenceMarkerType { get; set; } = ReferenceMarkerType.Undefined;

        /// <summary>
        /// Where on the sensor the marker was set.
        /// </summary>
        [DataMember]
        public ReferencePoint Location { get; set; }

        /// <summary>
        /// The sensor value at the marker.
        /// </summary>
        [DataMember]
        public float SensorValue { get; set; }

        /// <summary>
        /// Unit of the sensor value.
        /// </summary>
        [DataMember]
        public string SensorValueUnit { get; set; }

        /// <summary>
        /// The record frame the marker belongs to.
        /// </summary>
        [DataMember]
        public int FrameIndex { get; set; }

        /// <summary>
        /// Ids of the markers this one is compared with.
        /// </summary>
        [DataMember]
        public List<Guid> CoMarkerIds { get; set; } = new List<Guid>();
        #endregion

        #region Methods
        /// <summary>
        /// A copy of this marker.
        /// </summary>
        public ReferenceMarkerItem TypedClone()
        {
            return new ReferenceMarkerItem(this);
        }

        /// <summary>
        /// True if the remark is a reference marker on the left sensor.
        /// </summary>
        public static bool IsLeftReferenceMarker(RemarkItem remark)
        {
            return GetReferenceMarkerType(remark) == ReferenceMarkerType.Left;
        }

        /// <summary>
        /// True if the remark is a reference marker on the right sensor.
        /// </summary>
        public static bool IsRightReferenceMarker(RemarkItem remark)
        {
            return GetReferenceMarkerType(remark) == ReferenceMarkerType.Right;
        }

        private static ReferenceMarkerType? GetReferenceMarkerType(RemarkItem remark)
        {
            if (remark == null || !remark.IsMarker || remark.MarkerType != MarkerType.ReferenceMarker)
            {
                return null;
            }

            ReferenceMarkerItem item = remark as ReferenceMarkerItem;
            if (item != null)
            {
                return item.ReferenceMarkerType;
            }

            return (remark.Tag as ReferenceMarkerData)?.ReferenceMarkerType;
        }
        #endregion
    }

    /// <summary>
    /// A pair of reference markers that are compared: A from one record, B from the other.
    /// </summary>
    [DataContract]
    public class CompareModel : INotifyPropertyChanged
    {
        #region Fields
        private ReferenceMarkerItem m_SelectedA;
        private ReferenceMarkerItem m_SelectedB;
        #endregion

        #region Events
        /// <summary>
        /// Raised when a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// The first marker of the pair.
        /// </summary>
        [DataMember]
        public ReferenceMarkerItem SelectedA
        {
            get { return m_SelectedA; }
            set
            {
                m_SelectedA = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedA)));
            }
        }

        /// <summary>
        /// The second marker of the pair.
        /// </summary>
        [DataMember]
        public ReferenceMarkerItem SelectedB
        {
            get { return m_SelectedB; }
            set
            {
                m_SelectedB = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedB)));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Removes the link between the two markers: each forgets the other's id.
        /// </summary>
        public void ClearCompareLinks()
        {
            if (m_SelectedA != null && m_SelectedB != null)
            {
                m_SelectedA.CoMarkerIds.Remove(m_SelectedB.Id);
                m_SelectedB.CoMarkerIds.Remove(m_SelectedA.Id);
                (m_SelectedA.Tag as ReferenceMarkerData)?.CoMarkerIds.Remove(m_SelectedB.Id);
                (m_SelectedB.Tag as ReferenceMarkerData)?.CoMarkerIds.Remove(m_SelectedA.Id);
            }
        }

        /// <summary>
        /// A copy of the pair with copies of both markers.
        /// </summary>
        public CompareModel TypedClone()
        {
            return new CompareModel
            {
                SelectedA = m_SelectedA?.TypedClone(),
                SelectedB = m_SelectedB?.TypedClone()
            };
        }
        #endregion
    }

    /// <summary>
    /// The live markers of a recording, saved with the time the recording started.
    /// </summary>
    [DataContract]
    public class LiveMarkerListContainer
    {
        /// <summary>
        /// Creates the container.
        /// </summary>
        public LiveMarkerListContainer(DateTime timeStamp, List<LiveMarkerItem> liveMarkerList)
        {
            TimeStamp = timeStamp;
            LiveMarkerList = liveMarkerList ?? new List<LiveMarkerItem>();
        }

        /// <summary>
        /// Start time of the recording the markers belong to.
        /// </summary>
        [DataMember]
        public DateTime? TimeStamp { get; set; }

        /// <summary>
        /// The markers.
        /// </summary>
        [DataMember]
        public List<LiveMarkerItem> LiveMarkerList { get; set; }
    }
}

using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The core of a note (remark or marker) of a record or master data entry: its id, label,
    /// text and times. The remark view models derive from it.
    /// </summary>
    [DataContract]
    public class NoteItemCore
    {
        /// <summary>
        /// Unique id of the note.
        /// </summary>
        [DataMember]
        public virtual Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Short label (e.g. "RM1").
        /// </summary>
        [DataMember]
        public virtual string Label { get; set; }

        /// <summary>
        /// Text of the note.
        /// </summary>
        [DataMember]
        public virtual string Text { get; set; }

        /// <summary>
        /// Creation time (UTC).
        /// </summary>
        [DataMember]
        public virtual DateTime CreationDateTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Time of the last change (UTC).
        /// </summary>
        [DataMember]
        public virtual DateTime LastChangedDateTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Time of the last change in local time, formatted for the current culture.
        /// </summary>
        public virtual string LastChangedDateTimeString
        {
            get { return LastChangedDateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture); }
        }
    }
}

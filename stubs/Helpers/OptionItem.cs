// Stand-in for the maker's utility library Helpers: an option the user can switch on or off in a
// list (e.g. which personal data a report shows).
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;

namespace Helpers
{
    /// <summary>
    /// A switchable option with label, value and tooltip; id, state and visibility are stored
    /// (as data contract, and as XML in the user settings).
    /// </summary>
    [DataContract]
    public class OptionItem : INotifyPropertyChanged
    {
        #region Fields
        [DataMember(Name = "OptionId")]
        private string m_strOptionId;
        [DataMember(Name = "OptionState")]
        private bool m_bOptionState;
        [DataMember(Name = "Visibility")]
        private Visibility m_eVisibility;
        private string m_strOptionLabel;
        private string m_strOptionValue;
        private string m_strOptionTooltip;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an empty option; used when stored options are read.
        /// </summary>
        public OptionItem()
        {
        }

        /// <summary>
        /// Creates the option.
        /// </summary>
        public OptionItem(string optionId, bool optionState, Visibility visibility)
        {
            m_strOptionId = optionId;
            m_bOptionState = optionState;
            m_eVisibility = visibility;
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
        /// Identifies the option.
        /// </summary>
        public string OptionId
        {
            get { return m_strOptionId; }
            set { m_strOptionId = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// True if the option is switched on.
        /// </summary>
        public bool OptionState
        {
            get { return m_bOptionState; }
            set { m_bOptionState = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Text shown for the option.
        /// </summary>
        [XmlIgnore]
        public string OptionLabel
        {
            get { return m_strOptionLabel; }
            set { m_strOptionLabel = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The data the option stands for.
        /// </summary>
        [XmlIgnore]
        public string OptionValue
        {
            get { return m_strOptionValue; }
            set { m_strOptionValue = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Tooltip of the option.
        /// </summary>
        [XmlIgnore]
        public string OptionTooltip
        {
            get { return m_strOptionTooltip; }
            set { m_strOptionTooltip = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Whether the option is shown.
        /// </summary>
        public Visibility Visibility
        {
            get { return m_eVisibility; }
            set { m_eVisibility = value; OnPropertyChanged(); }
        }
        #endregion

        #region Helpers
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

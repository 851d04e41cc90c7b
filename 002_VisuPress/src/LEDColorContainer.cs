/*
 * Holds one named LED color as three RGB bytes plus an enabled flag, and raises change
 * notifications for binding. DeviceSetConfigContainer builds its static palette from these
 * objects. LEDColorIndex finds the bytes' position in that palette again.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace VisuPress
{
    public class LEDColorContainer : INotifyPropertyChanged
    {
        protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string m_ColorName = "Standard Green";

        /// <summary>
        /// Until replaced, this is the shared default array from DeviceSetConfigContainer, not a
        /// copy.
        /// </summary>
        private byte[] m_arrLEDColorBytes = DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor;

        protected bool m_bIsEnabled = true;

        public LEDColorContainer() { }


        /// <summary>
        /// A null name keeps the "Standard Green" default, and an empty name becomes "LED Color".
        /// Any byte array that is null or not exactly three long is replaced by the shared default
        /// array. A valid array is stored by reference, so later writes to it show through.
        /// </summary>
        public LEDColorContainer(string colorName, byte[] ledColorBytes)
        {
            if (null != colorName)
            {
                if ("" == colorName)
                {
                    ColorName = "LED Color";
                }
                else
                {
                    ColorName = colorName;
                }
            }

            if (null != ledColorBytes && 3 == ledColorBytes.Length)
            {
                LEDColorBytes = ledColorBytes;
            }
            else
            {
                LEDColorBytes = DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor;
            }
        }

        /// <summary>
        /// The byte array is shared with the source, not copied. Fields are assigned directly, so
        /// no notifications are raised.
        /// </summary>
        public LEDColorContainer(LEDColorContainer other)
        {
            m_ColorName = other.ColorName;
            m_arrLEDColorBytes = other.LEDColorBytes;
            m_bIsEnabled = other.IsEnabled;
        }


        public virtual string ColorName
        {
            get { return m_ColorName; }
            set
            {
                m_ColorName = value;
                NotifyPropertyChanged("ColorName");
            }
        }

        public virtual byte[] LEDColorBytes
        {
            get { return m_arrLEDColorBytes; }
            set
            {
                m_arrLEDColorBytes = value;
                NotifyPropertyChanged("LEDColorBytes");
                NotifyPropertyChanged("LEDColorBrush");
            }
        }

        /// <summary>
        /// Builds a new opaque brush on every read. It reads indices 0 to 2, so a shorter array
        /// assigned through the setter throws here.
        /// </summary>
        public virtual SolidColorBrush LEDColorBrush
        {
            get { return new SolidColorBrush(Color.FromRgb(LEDColorBytes[0], LEDColorBytes[1], LEDColorBytes[2])); }
        }

        /// <summary>
        /// Compares contents with SequenceEqual and returns the first matching palette position.
        /// With no match, IndexOf(null) returns -1, since the palette holds no null entries. For
        /// example, {70,130,180} gives 4.
        /// </summary>
        public int LEDColorIndex
        {
            get
            {
                LEDColorContainer match = DeviceSetConfigContainer.DeviceSetBaseLEDColors.FirstOrDefault(it => it.LEDColorBytes.SequenceEqual(LEDColorBytes));

                return DeviceSetConfigContainer.DeviceSetBaseLEDColors.IndexOf(match);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return m_bIsEnabled;
            }
            set
            {
                m_bIsEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

    }
}

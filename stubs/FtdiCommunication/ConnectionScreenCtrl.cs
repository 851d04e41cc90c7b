// Stand-in for the device library FtdiCommunication: the control that shows the device
// connection (master, clients, sensors). It shows its description text; no device state ever
// arrives to be drawn.
using System.Windows.Controls;
using System.Windows.Media;

namespace FtdiCommunication
{
    /// <summary>
    /// Shows the connection process and a description line.
    /// </summary>
    public class ConnectionScreenCtrl : UserControl
    {
        private readonly TextBlock m_DescriptionText = new TextBlock();

        /// <summary>Creates the control.</summary>
        public ConnectionScreenCtrl()
        {
            Content = m_DescriptionText;
        }

        /// <summary>Description line.</summary>
        public string Description
        {
            get { return m_DescriptionText.Text; }
            set { m_DescriptionText.Text = value; }
        }

        /// <summary>Colour of the description line.</summary>
        public Brush DescriptionColor
        {
            get { return m_DescriptionText.Foreground; }
            set { m_DescriptionText.Foreground = value; }
        }

        /// <summary>Colour of the device set configuration.</summary>
        public Color DeviceSetConfigurationColor { get; set; }

        /// <summary>Sets the blink colours of the master.</summary>
        public void ChangeMasterBlinkColor(int nMasterId, Color colorOn, Color colorOff)
        {
        }

        /// <summary>Sets the blink colours of a client.</summary>
        public void ChangeClientBlinkColor(string strClientId, Color colorOn, Color colorOff)
        {
        }
    }
}

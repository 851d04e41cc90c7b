using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Command menu buttons pressed on the comparison partner of the seat mat page.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region Comparision

        /// <summary>
        /// Presses a command menu button of this page by its name, as the comparison partner did.
        /// Colour-scale buttons are checked first, then the marker, tare and mass-point buttons, whose
        /// click handlers take the requested state through the Handled flag of a click without sender.
        /// Returns false when no name matches.
        /// </summary>
        private async Task<bool> ButtonPressed(string btnName, bool newState)
        {
            Button btn = m_lstScaleColorSettingButtons.SingleOrDefault(it => it.Name == btnName);
            if (btn != null)
            {
                return await SetCurrentColorScaleSettingIdxAsync(m_lstScaleColorSettingButtons.IndexOf(btn));
            }
            else if (btnName == "SetReferenceMarkerModeButton")
            {
                SetMarkerMode_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
                return true;
            }
            else if (btnName == "SwitchTaraButton")
            {
                SwitchTaraButton_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
                return true;
            }
            else if (btnName == "MasspointsButton")
            {
                MasspointsButton_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
                return true;
            }

            return false;
        }

        #endregion Comparision
    }
}

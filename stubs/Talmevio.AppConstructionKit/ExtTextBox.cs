// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the text box the master data
// page uses in its XAML; it behaves as a standard WPF TextBox.
using System.Windows.Controls;

namespace Talmevio.AppConstructionKit.AppControls
{
    /// <summary>
    /// Text box of the application's forms.
    /// </summary>
    public class ExtTextBox : TextBox
    {
    }
}

/*
 * Pairs a UserControl screen instance with its ConnectionScreenType so both can be passed around
 * as one parameter.
 */
using System.Windows.Controls;

namespace VisuPress
{
    public class ConnectionSelectionParameter<T> where T : UserControl
    {
        public T Screen;

        public ConnectionScreenType ScreenType { get; set; }

        public ConnectionSelectionParameter()
        {
        }
    }
}

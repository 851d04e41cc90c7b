/*
 * Holds one displayed item's file version details, its icon, and its background and font brushes,
 * with no logic.
 */
using System.Diagnostics;
using System.Windows.Media;

namespace VisuPress
{
    public class VPP_InfoItem
    {
        public FileVersionInfo IdentityInfo { get; set; }
        public ImageSource Icon{ get; set; }
        public SolidColorBrush BackgroundColorBrush{ get; set; }
        public SolidColorBrush FontColorBrush { get; set; }
    }
}

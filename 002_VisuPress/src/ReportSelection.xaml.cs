/*
 * Action picked on a record selection screen: open, delete or export, with None as 0 for no
 * action.
 */
using System.Windows;
using System.Windows.Controls;
using Helpers;
using MasterDataComponents;
using System.Windows.Forms;
using System.ComponentModel;

namespace VisuPress
{
  public enum RecordSelectionScreenAction
  {
    [Description("None")]
    None = 0,
    [Description("Open")]
    Open = 1,
    [Description("Delete")]
    Delete = 2,
    [Description("Export")]
    Export = 3
  }
}

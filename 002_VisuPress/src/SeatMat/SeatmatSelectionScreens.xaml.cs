/*
 * Load or save mode for seat mat selection screens, kept apart from the other SelectionScreenType
 * of the same name.
 */
using FtdiCommunication;
using Helpers;
using MasterDataComponents;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VisuPress.SeatMat
{
  public enum SelectionScreenType
  {
    LoadScreen,
    SaveScreen
  }

}

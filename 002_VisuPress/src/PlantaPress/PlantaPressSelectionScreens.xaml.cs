/*
 * Tells a selection screen whether it loads or saves.
 */
using FtdiCommunication;
using MasterDataComponents;
using System.Windows;
using System.Windows.Controls;

namespace VisuPress.PlantaPress
{
  public enum SelectionScreenType
  {
    LoadScreen,
    SaveScreen
  }
}

/*
 * Search target: master data items as 0, tag items as 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace VisuPress
{
  public enum SearchMode
  {
    SearchMasterDataItems = 0,
    SearchTagItems
  }
}

/*
 * Contract for a CSV options dialog with callbacks and its screen control.
 */
namespace VisuPress
{
  public interface ICSVOptionsSelection
  {
    void ShowSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished );
    void CloseSelection();

    CSVOptionsScreen CSVOptionsCtrl
    {
      get;
    }
  }
}

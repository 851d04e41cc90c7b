/*
 * Record selection dialog whose finish callback also receives a selection parameter.
 */
namespace VisuPress
{
  public interface IRecordSelection
  {
    void ShowSelection(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished );
    void CloseSelection();
  }

  }

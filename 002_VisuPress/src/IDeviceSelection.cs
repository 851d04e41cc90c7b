/*
 * Contract for a device selection dialog shown with init and finish callbacks.
 */
namespace VisuPress
{
  public interface IDeviceSelection
  {
    void ShowSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished );
    void CloseSelection();
  }

  }

/*
 * Download selection dialog contract; its async callbacks let setup and result handling be
 * awaited.
 */
using System.Threading.Tasks;

namespace VisuPress
{
  public interface IPlantaPressDownloadSelection
  {
    Task<bool> ShowSelection( InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished );
    void CloseSelection();
  }

}

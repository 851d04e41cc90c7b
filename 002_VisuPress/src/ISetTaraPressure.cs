/*
 * Contract for a tare pressure dialog; TaraAssistentResult reports Cancel -1, Reset 0 or SetNew 1.
 */
namespace VisuPress
{
  public interface ISetTaraPressure
  {
    void ShowTaraPressureDialog(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished );
    void CloseTaraPressureDialog();
  }

  public enum TaraAssistentResult
  {
    Cancel = -1,
    Reset = 0,
    SetNew = 1
  }
}

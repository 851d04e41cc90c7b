/*
 * Contract for a dialog that chooses how to store a record; results are Cancel -1, FastSave or
 * DownloadAndSave.
 */
namespace VisuPress
{
  public interface IChooseRecordHandling
  {
    void ShowChooseRecordHandlingDialog(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished);
    void CloseChooseRecordHandlingDialog();
  }

  public enum ChooseRecordHandlingResult
  {
    Cancel = -1,
    FastSave = 0,
    DownloadAndSave = 1
  }
}

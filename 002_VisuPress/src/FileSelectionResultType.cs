/*
 * Names the outcome of a file selection dialog, from Cancel at 0 up to RemoveAllAndReload at 10,
 * with Unknown as -1.
 */
using System.ComponentModel;

namespace VisuPress
{
  internal enum FileSelectionResultType
  {
    [Description("Unknown")]
    Unknown = -1,
    [Description("Cancel")]
    Cancel = 0,
    [Description("Select")]
    Select = 1,
    [Description("SelectAll")]
    SelectAll = 2,
    [Description("Load")]
    Load = 3,
    [Description("LoadAll")]
    LoadAll = 4,
    [Description("Save")]
    Save = 5,
    [Description("SaveAll")]
    SaveAll = 6,
    /// <summary>
    /// The remove results come in pairs: a plain form and one that also asks for a reload.
    /// </summary>
    [Description("Remove")]
    Remove = 7,
    [Description("RemoveAndReload")]
    RemoveAndReload = 8,
    [Description("RemoveAll")]
    RemoveAll = 9,
    [Description("RemoveAllAndReload")]
    RemoveAllAndReload = 10
  }
}

/*
 * Defines a page's shared state: the patient data collection, the current patient data, general
 * settings, its read-only page type, and the current visualization and master data modes.
 */
using MasterDataComponents;
using VisuPressPlugins;

namespace VisuPress
{
  /// <summary>
  /// None is 3, after Live, Play and Record, not 0.
  /// </summary>
  public enum VisualizationMode
  {
    [System.ComponentModel.Description("Live")]
    Live = 0,
    [System.ComponentModel.Description("Play")]
    Play = 1,
    [System.ComponentModel.Description("Record")]
    Record = 2,
    [System.ComponentModel.Description("None")]
    None = 3
  }

  public interface IVisuPressPage
  {
    HumanPatientDataCollection CurrentMasterDataCollection { get; set; }
    HumanPatientData CurrentMasterData { get; set; }
    GeneralSettings GeneralSettings { get; set; }

    VisuPressPageType VisuPressPageType { get; }

    VisualizationMode CurrentVisualizationMode { get; set; }
    MasterDataMode CurrentMasterDataMode { get; set; }
  }
}

/*
 * Gives a tooltip text and the comparison values used for validation.
 */
namespace VisuPress
{
  public interface IConfigValidation
  {
    string ToolTip { get; set; }
    ComparisonValues  ComparisonValues { get; set; }
  }
}

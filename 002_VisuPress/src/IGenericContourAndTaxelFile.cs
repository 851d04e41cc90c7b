/*
 * Returns a contour file and a taxel position file, each as a string.
 */
namespace VisuPress
{
  public interface IGenericContourAndTaxelFile
  {
    string GetContourFileFile();
    string GetTaxelPositionFile();
  }
}

using System.Threading.Tasks;

namespace VisuPress
{
    /// <summary>
    /// Reports the progress of a long operation in percent (0 to 100).
    /// </summary>
    public delegate Task PercentProgressCallback(int percentProgressed);
}

using System.Collections.Generic;

namespace VisuPress.Authentication
{
    /// <summary>
    /// The program's application settings as the master data collections receive them (by ref,
    /// so a collection sees the settings object the program uses): the storage names depend on the
    /// current mode.
    /// </summary>
    public interface IVisuPressSettings
    {
        /// <summary>
        /// Current mode of the program; empty when no mode is set and the default names are used.
        /// </summary>
        string VisuPressMode { get; }

        /// <summary>
        /// Per mode the file and folder names that replace the defaults (mode -> key -> value).
        /// </summary>
        Dictionary<string, Dictionary<string, string>> VisuPressModeSpecificSettings { get; }
    }
}

namespace VisuPress.Logging
{
    /// <summary>
    /// Minimum level of the entries the logger writes. The values are the indices of the log
    /// level list on the settings page (0 = debug output ... 5 = no output) and are stored as uint
    /// in the application settings.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Everything, including debug output.</summary>
        Debug = 0,
        /// <summary>Informations and above.</summary>
        Info = 1,
        /// <summary>Warnings and above.</summary>
        Warning = 2,
        /// <summary>Errors and exceptions.</summary>
        Error = 3,
        /// <summary>Exceptions only.</summary>
        Exception = 4,
        /// <summary>No output at all.</summary>
        None = 5
    }
}

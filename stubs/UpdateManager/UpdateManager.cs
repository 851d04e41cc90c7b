// Stand-in for the software update client of the program (release check and download through the
// maker's update server). The update server can't be had, so this stand-in never knows a newer
// release: NewRelease stays null and IsUpdateAvailable false.

namespace UpdateManagement
{
    /// <summary>
    /// Knows the newer release found on the update server, if any.
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// The newer release, or null when none is known.
        /// </summary>
        public ReleaseInfo NewRelease { get; private set; }

        /// <summary>
        /// True when a newer release is known.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get { return NewRelease != null; }
        }
    }

    /// <summary>
    /// A release offered by the update server.
    /// </summary>
    public class ReleaseInfo
    {
        /// <summary>
        /// Version name of the release as shown to the user.
        /// </summary>
        public string AvailableVersionName { get; set; }
    }
}

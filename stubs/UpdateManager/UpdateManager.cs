// Stand-in for the software update client of the program (release check and download through the
// maker's update server). The update server can't be had, so this stand-in never knows a newer
// release: its check answers "no newer release", NewRelease stays null and IsUpdateAvailable false,
// and download and changelog find no release to act on.
using System.Threading.Tasks;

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

        /// <summary>
        /// Asks the update server for a release newer than the running one; true when one is found.
        /// Without an update server none is found: NewRelease is null and false is returned.
        /// </summary>
        public Task<bool> CheckForNewerRelease()
        {
            NewRelease = null;
            return Task.FromResult(IsUpdateAvailable);
        }

        /// <summary>
        /// Downloads and starts the installer of NewRelease; false when there is none, which for
        /// this stand-in is always.
        /// </summary>
        public Task<bool> DownloadNewerRelease()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Opens the changelog of NewRelease; false when there is none, which for this stand-in is
        /// always.
        /// </summary>
        public Task<bool> OpenChangelog()
        {
            return Task.FromResult(false);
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

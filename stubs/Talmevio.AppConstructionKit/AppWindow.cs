// Stand-in for the maker's app framework Talmevio.AppConstructionKit (namespace AppWindow): the
// application's busy state.
namespace Talmevio.AppConstructionKit.AppWindow
{
    /// <summary>
    /// The application's busy flag.
    /// </summary>
    public static class StatusMessageBar
    {
        #region Fields
        private static readonly object m_Lock = new object();
        private static bool m_bIsBusy = false;
        #endregion

        #region Methods
        /// <summary>
        /// Takes the busy state; false if someone else holds it already.
        /// </summary>
        public static bool TrySetBusy()
        {
            lock (m_Lock)
            {
                if (m_bIsBusy)
                {
                    return false;
                }

                m_bIsBusy = true;
                return true;
            }
        }

        /// <summary>
        /// Gives up the busy state.
        /// </summary>
        public static void Clear()
        {
            lock (m_Lock)
            {
                m_bIsBusy = false;
            }
        }
        #endregion
    }
}

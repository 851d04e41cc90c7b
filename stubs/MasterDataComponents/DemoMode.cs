// Stand-in for the maker's patient data library MasterDataComponents: the demo mode switch. This
// build has no demo mode (no demo data is shown), so it is never active.
namespace MasterDataComponents
{
    /// <summary>Demo mode of the program.</summary>
    public static class DemoMode
    {
        /// <summary>True while the program runs in demo mode; this build has none.</summary>
        public static bool DemoModeIsActive
        {
            get { return false; }
        }
    }
}

// Stand-in for the maker's app framework Talmevio.AppConstructionKit (namespace Resources): fixed
// indexes into the framework's icon tables.
namespace Talmevio.AppConstructionKit.Resources
{
    /// <summary>
    /// Indexes into icon tables.
    /// </summary>
    public enum Indizes
    {
        /// <summary>
        /// The last of the twelve state-of-charge icons, shown while no charge is known (the
        /// program uses index 11 for this in the same places).
        /// </summary>
        MaxSOCI = 11
    }
}

// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the sort order of master data
// tags ("#tag") in tag lists.
using System;
using System.Collections.Generic;

namespace Talmevio.AppConstructionKit
{
    /// <summary>
    /// Sorts tags alphabetically, ignoring case and a leading '#'.
    /// </summary>
    public class TagSortComparer : IComparer<string>
    {
        /// <summary>
        /// Compares two tags.
        /// </summary>
        public int Compare(string x, string y)
        {
            return string.Compare((x ?? string.Empty).TrimStart('#'), (y ?? string.Empty).TrimStart('#'), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}

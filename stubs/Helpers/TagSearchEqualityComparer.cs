// Stand-in for the maker's utility library Helpers: matching master data tags against a search
// text.
using System;
using System.Collections.Generic;

namespace Helpers
{
    /// <summary>
    /// Treats a tag and a search text as equal when the tag begins with the search text, so
    /// "#ab" finds "#abc".
    /// </summary>
    public class TagSearchEqualityComparer : IEqualityComparer<string>
    {
        #region Fields
        private readonly StringComparison m_eComparison;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the comparer; with bIgnoreCase upper and lower case count as the same.
        /// </summary>
        public TagSearchEqualityComparer(bool bIgnoreCase)
        {
            m_eComparison = bIgnoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
        }
        #endregion

        #region IEqualityComparer
        /// <summary>
        /// True if the longer text begins with the shorter one.
        /// </summary>
        public bool Equals(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            return (x.Length >= y.Length) ? x.StartsWith(y, m_eComparison) : y.StartsWith(x, m_eComparison);
        }

        /// <summary>
        /// The same for all texts, since texts of different lengths can match.
        /// </summary>
        public int GetHashCode(string obj)
        {
            return 0;
        }
        #endregion
    }
}

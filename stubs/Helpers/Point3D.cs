// Stand-in for the maker's utility library Helpers (namespace Helpers.Space3D): a point in space.
namespace Helpers.Space3D
{
    /// <summary>
    /// A point (or vector) with three coordinates.
    /// </summary>
    public class Point3D<T>
    {
        /// <summary>
        /// Creates the point.
        /// </summary>
        public Point3D(T x, T y, T z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// First coordinate.
        /// </summary>
        public T X { get; set; }

        /// <summary>
        /// Second coordinate.
        /// </summary>
        public T Y { get; set; }

        /// <summary>
        /// Third coordinate.
        /// </summary>
        public T Z { get; set; }
    }
}

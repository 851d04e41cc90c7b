// Plain stand-in for the renderer's primitive value types (the DirectX wrapper's Direct2D1 structures)
// that the pages compute with. They hold their values; nothing is drawn with them.
namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
    /// <summary>
    /// A point with float coordinates.
    /// </summary>
    public struct Point2F
    {
        /// <summary>
        /// Creates the point (x, y).
        /// </summary>
        public Point2F(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X coordinate.
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// Y coordinate.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Whether both coordinates are equal.
        /// </summary>
        public static bool operator ==(Point2F left, Point2F right)
        {
            return left.X == right.X && left.Y == right.Y;
        }

        /// <summary>
        /// Whether a coordinate differs.
        /// </summary>
        public static bool operator !=(Point2F left, Point2F right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Whether obj is a point with equal coordinates.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Point2F other && this == other;
        }

        /// <summary>
        /// Hash of the coordinates.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }
    }

    /// <summary>
    /// A point with unsigned integer coordinates.
    /// </summary>
    public struct Point2U
    {
        /// <summary>
        /// Creates the point (x, y).
        /// </summary>
        public Point2U(uint x, uint y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X coordinate.
        /// </summary>
        public uint X { get; set; }

        /// <summary>
        /// Y coordinate.
        /// </summary>
        public uint Y { get; set; }
    }

    /// <summary>
    /// A size with float width and height.
    /// </summary>
    public struct SizeF
    {
        /// <summary>
        /// Creates the size (width, height).
        /// </summary>
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Width.
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// Height.
        /// </summary>
        public float Height { get; set; }
    }

    /// <summary>
    /// The renderer's float colour; the program only names it in an alias.
    /// </summary>
    public struct ColorF
    {
    }

    /// <summary>
    /// The renderer's float rectangle; the program only names it in an alias.
    /// </summary>
    public struct Rect
    {
    }
}

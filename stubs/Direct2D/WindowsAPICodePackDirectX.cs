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
    /// A colour with float red, green, blue and alpha parts from 0 to 1.
    /// </summary>
    public struct ColorF
    {
        /// <summary>
        /// Creates the colour from its parts.
        /// </summary>
        public ColorF(float red, float green, float blue, float alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        /// <summary>
        /// Red part.
        /// </summary>
        public float Red { get; set; }

        /// <summary>
        /// Green part.
        /// </summary>
        public float Green { get; set; }

        /// <summary>
        /// Blue part.
        /// </summary>
        public float Blue { get; set; }

        /// <summary>
        /// Alpha part.
        /// </summary>
        public float Alpha { get; set; }
    }

    /// <summary>
    /// A rectangle with float edges.
    /// </summary>
    public struct Rect
    {
        /// <summary>
        /// Creates the rectangle from its edges.
        /// </summary>
        public Rect(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Left edge.
        /// </summary>
        public float Left { get; set; }

        /// <summary>
        /// Top edge.
        /// </summary>
        public float Top { get; set; }

        /// <summary>
        /// Right edge.
        /// </summary>
        public float Right { get; set; }

        /// <summary>
        /// Bottom edge.
        /// </summary>
        public float Bottom { get; set; }
    }
}

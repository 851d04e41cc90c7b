using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VisuPress.Extensions
{
    /// <summary>
    /// Extension methods for WPF drawings.
    /// </summary>
    public static class DrawingImageExtensions
    {
        /// <summary>
        /// Renders the drawing into a frozen bitmap with the given resolution (dots per inch); the
        /// bitmap keeps the drawing's size in device-independent units, so a higher resolution
        /// gives more pixels.
        /// </summary>
        public static BitmapSource WriteToImageSource(this DrawingImage drawingImage, int dpiX, int dpiY)
        {
            Rect bounds = drawingImage.Drawing.Bounds;
            int pixelWidth = Math.Max(1, (int)Math.Ceiling(bounds.Right * dpiX / 96.0));
            int pixelHeight = Math.Max(1, (int)Math.Ceiling(bounds.Bottom * dpiY / 96.0));

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawDrawing(drawingImage.Drawing);
            }

            RenderTargetBitmap bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }
    }
}

// Stand-in for the maker's utility library Helpers: loading images from the application's
// resources and files, building bitmaps from pixel buffers, encoding images as Base64 and colour
// helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Helpers
{
    /// <summary>
    /// Image helpers.
    /// </summary>
    public static class ImageUtil
    {
        #region Properties
        /// <summary>
        /// Screen resolution WPF bitmaps are made with.
        /// </summary>
        public static double DefaultDPI
        {
            get { return 96.0; }
        }

        /// <summary>
        /// Pixel format of the application's bitmaps (4 bytes per pixel, B G R A); also the format
        /// RenderTargetBitmap needs.
        /// </summary>
        public static PixelFormat DefaultPixelformat
        {
            get { return PixelFormats.Pbgra32; }
        }

        /// <summary>
        /// Selects PNG in GetBase64FromImage.
        /// </summary>
        public static Guid PngEncoderId
        {
            get { return System.Drawing.Imaging.ImageFormat.Png.Guid; }
        }

        /// <summary>
        /// Selects JPEG in GetBase64FromImage.
        /// </summary>
        public static Guid JpegEncoderId
        {
            get { return System.Drawing.Imaging.ImageFormat.Jpeg.Guid; }
        }

        /// <summary>
        /// Selects BMP in GetBase64FromImage.
        /// </summary>
        public static Guid BmpEncoderId
        {
            get { return System.Drawing.Imaging.ImageFormat.Bmp.Guid; }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Loads an image built into an assembly as WPF resource. The name is the resource's path
        /// in the project (e.g. "VisuPressResX/OSV Build/Resources/PlantaPressLogo.png") or just its
        /// file name, which is then searched among the assembly's resources. Without an assembly
        /// name the application's assembly is used. Returns null if there is no such image.
        /// </summary>
        public static ImageSource GetImageSourceFromResource(string resourceName, string assemblyName = null)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }

            string packUri = AssemblyResources.FindPackUri(resourceName, assemblyName);
            if (packUri == null)
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(packUri, UriKind.Absolute);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Loads an image file completely into memory, so the file is not kept open.
        /// </summary>
        public static ImageSource GetImageSourceFromLocalFile(string filePath)
        {
            BitmapImage image = new BitmapImage();
            using (FileStream stream = File.OpenRead(filePath))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            image.Freeze();
            return image;
        }

        /// <summary>
        /// Builds a bitmap from a pixel buffer in the default pixel format and resolution.
        /// </summary>
        public static BitmapSource BytesToImage(byte[] pixels, int width, int height)
        {
            return BytesToImage(pixels, width, height, DefaultPixelformat, DefaultDPI, DefaultDPI);
        }

        /// <summary>
        /// Builds a bitmap from a pixel buffer; a stride of 0 means rows without padding.
        /// </summary>
        public static BitmapSource BytesToImage(byte[] pixels, int width, int height, PixelFormat pixelFormat, double dpiX, double dpiY, int stride = 0, BitmapPalette palette = null)
        {
            if (stride <= 0)
            {
                stride = (width * pixelFormat.BitsPerPixel + 7) / 8;
            }

            BitmapSource bitmap = BitmapSource.Create(width, height, dpiX, dpiY, pixelFormat, palette, pixels, stride);
            bitmap.Freeze();
            return bitmap;
        }
        #endregion

        #region Converting
        /// <summary>
        /// The image drawn on a plain background of the given colour, so transparent parts take
        /// that colour.
        /// </summary>
        public static BitmapSource AlphaToColor(BitmapSource image, Color backgroundColor)
        {
            int width = image.PixelWidth;
            int height = image.PixelHeight;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                Rect rect = new Rect(0, 0, width, height);
                dc.DrawRectangle(new SolidColorBrush(backgroundColor), null, rect);
                dc.DrawImage(image, rect);
            }

            RenderTargetBitmap result = new RenderTargetBitmap(width, height, DefaultDPI, DefaultDPI, DefaultPixelformat);
            result.Render(visual);
            result.Freeze();
            return result;
        }

        /// <summary>
        /// The image encoded (PNG unless another encoder id is given) as Base64 text. The quality
        /// (0 to 1) applies to JPEG.
        /// </summary>
        public static string GetBase64FromImage(BitmapSource image, Guid? encoderId = null, double quality = 1.0)
        {
            Guid id = encoderId ?? PngEncoderId;
            BitmapEncoder encoder;
            if (id == JpegEncoderId)
            {
                encoder = new JpegBitmapEncoder { QualityLevel = Math.Max(1, Math.Min(100, (int)Math.Round(quality * 100))) };
            }
            else if (id == BmpEncoderId)
            {
                encoder = new BmpBitmapEncoder();
            }
            else
            {
                encoder = new PngBitmapEncoder();
            }

            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// A resource image (see GetImageSourceFromResource) encoded as PNG in Base64 text; null if
        /// there is no such image.
        /// </summary>
        public static Task<string> GetBase64SourceFromImageResource(string resourceName, string assemblyName)
        {
            BitmapSource image = GetImageSourceFromResource(resourceName, assemblyName) as BitmapSource;
            return Task.FromResult(image == null ? null : GetBase64FromImage(image));
        }
        #endregion

    }

    /// <summary>
    /// Finds files built into an assembly as WPF resources.
    /// </summary>
    internal static class AssemblyResources
    {
        private static readonly Dictionary<string, List<string>> m_dictResourceNames = new Dictionary<string, List<string>>();

        /// <summary>
        /// The pack URI of a resource given by its path in the project or just its file name, or
        /// null if the assembly holds no such resource. Without an assembly name the
        /// application's assembly is searched.
        /// </summary>
        internal static string FindPackUri(string resourceName, string assemblyName)
        {
            Assembly assembly = string.IsNullOrEmpty(assemblyName)
                ? (Assembly.GetEntryAssembly() ?? Application.ResourceAssembly)
                : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(it => it.GetName().Name == assemblyName);
            if (assembly == null)
            {
                return null;
            }

            // WPF stores resource paths in lower case, with special characters URI-escaped.
            List<string> names = GetResourceNames(assembly);
            string wanted = resourceName.Replace('\\', '/').TrimStart('/').ToLowerInvariant();
            string wantedEscaped = Uri.EscapeUriString(wanted).ToLowerInvariant();

            string found = names.FirstOrDefault(it => it == wanted || it == wantedEscaped);
            if (found == null && !wanted.Contains("/"))
            {
                found = names.FirstOrDefault(it => it.EndsWith("/" + wanted) || it.EndsWith("/" + wantedEscaped));
            }

            return (found == null) ? null : "pack://application:,,,/" + assembly.GetName().Name + ";component/" + found;
        }

        private static List<string> GetResourceNames(Assembly assembly)
        {
            lock (m_dictResourceNames)
            {
                List<string> names;
                if (m_dictResourceNames.TryGetValue(assembly.FullName, out names))
                {
                    return names;
                }

                names = new List<string>();
                Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources");
                if (stream != null)
                {
                    using (ResourceReader reader = new ResourceReader(stream))
                    {
                        foreach (DictionaryEntry entry in reader)
                        {
                            names.Add((string)entry.Key);
                        }
                    }
                }

                m_dictResourceNames[assembly.FullName] = names;
                return names;
            }
        }
    }

    /// <summary>
    /// Colour helpers: pixels of 4-byte (B G R A) buffers and conversion to System.Drawing colours.
    /// </summary>
    public static class ColorUtil
    {
        /// <summary>
        /// The highest value of a colour channel.
        /// </summary>
        public static int MaxColor
        {
            get { return 255; }
        }

        /// <summary>
        /// The colour of the pixel at (x, y) in a buffer whose rows are the given number of pixels
        /// wide.
        /// </summary>
        public static Color GetPixelColor(byte[] pixels, int x, int y, uint width)
        {
            int index = (int)((y * width + x) * 4);
            if (x < 0 || y < 0 || index < 0 || index + 3 >= pixels.Length)
            {
                return Colors.Transparent;
            }

            return Color.FromArgb(pixels[index + 3], pixels[index + 2], pixels[index + 1], pixels[index]);
        }

        /// <summary>
        /// The same colour as System.Drawing colour (e.g. for settings of that type).
        /// </summary>
        public static System.Drawing.Color ToDrawColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// An image in a form that can be sent between two program instances: its PNG encoding.
    /// </summary>
    [DataContract]
    public class ImgDataContainer
    {
        /// <summary>
        /// Encodes the image.
        /// </summary>
        public ImgDataContainer(BitmapSource image)
        {
            PngData = Convert.FromBase64String(ImageUtil.GetBase64FromImage(image));
        }

        /// <summary>
        /// The PNG encoded image.
        /// </summary>
        [DataMember]
        public byte[] PngData { get; set; }

        /// <summary>
        /// Decodes the image.
        /// </summary>
        public BitmapSource AsBitmapSource()
        {
            if (PngData == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream(PngData))
            {
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                frame.Freeze();
                return frame;
            }
        }
    }
}

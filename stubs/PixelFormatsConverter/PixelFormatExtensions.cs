// Stand-in for the PixelFormatsConverter library: maps a GDI+ pixel format to the WPF format with the same memory layout.
using System;
using DrawingPixelFormat = System.Drawing.Imaging.PixelFormat;
using MediaPixelFormat = System.Windows.Media.PixelFormat;
using MediaPixelFormats = System.Windows.Media.PixelFormats;

namespace PixelFormatsConverter
{
    public static class PixelFormatExtensions
    {
        /// <summary>
        /// GDI+ names channels from the high byte (ARGB), WPF from the low byte (BGRA), so the
        /// same bytes in memory carry the reversed name. Formats without a palette-free WPF
        /// equivalent throw NotSupportedException.
        /// </summary>
        public static MediaPixelFormat Convert(this DrawingPixelFormat format)
        {
            switch (format)
            {
                case DrawingPixelFormat.Format32bppArgb:
                    return MediaPixelFormats.Bgra32;
                case DrawingPixelFormat.Format32bppPArgb:
                    return MediaPixelFormats.Pbgra32;
                case DrawingPixelFormat.Format32bppRgb:
                    return MediaPixelFormats.Bgr32;
                case DrawingPixelFormat.Format24bppRgb:
                    return MediaPixelFormats.Bgr24;
                case DrawingPixelFormat.Format16bppRgb555:
                    return MediaPixelFormats.Bgr555;
                case DrawingPixelFormat.Format16bppRgb565:
                    return MediaPixelFormats.Bgr565;
                case DrawingPixelFormat.Format16bppGrayScale:
                    return MediaPixelFormats.Gray16;
                default:
                    throw new NotSupportedException($"Pixel format {format} has no WPF equivalent.");
            }
        }
    }
}

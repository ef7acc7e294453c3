/*
 * Turns a bitmap into a record of its size, stride, DPI and pixel bytes as an uppercase hex
 * string, and rebuilds a black-and-white BitmapSource from such a record through
 * StringToByteArray.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Drawing.Imaging;

namespace LanvaVo.View.UHEN25_CNC
{
    public class BitmapInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public int Stride { get; set; }
        public double DpiX { get; set; }
        public double DpiY { get; set; }
        public string HexBuff { get; set; }


        public static BitmapInfo FromSource(BitmapSource source)
        {
            WriteableBitmap wbmp = new WriteableBitmap(source);

            BitmapInfo result = new BitmapInfo
            {
                Width = wbmp.PixelWidth,
                Height = wbmp.PixelHeight,
                Stride = wbmp.BackBufferStride,
                DpiX = wbmp.DpiX,
                DpiY = wbmp.DpiY,
                
                
            };
            var b = new byte[wbmp.PixelHeight * wbmp.PixelWidth];

            wbmp.CopyPixels(b, wbmp.BackBufferStride, 0);
            // BitConverter gives text like "0A-FF"; removing the dashes leaves two hex digits per
            // byte.
            result.HexBuff = BitConverter.ToString(b).Replace("-", "");
        
            return result;
        }

        public BitmapSource ToBitmapSource()
        {

           // Size and DPI are truncated to int, and the pixels are always read as BlackWhite, one
           // bit per pixel.
           return BitmapSource.Create((int)Width, (int)Height, (int)DpiX, (int)DpiY, System.Windows.Media.PixelFormats.BlackWhite, null, StringToByteArray(HexBuff), Stride);
        }

        private byte[] StringToByteArray(string hex)
        {
            // Parses two characters at each even offset, so "0AFF" gives 0x0A then 0xFF; an odd
            // length makes the last Substring throw.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

    }
}

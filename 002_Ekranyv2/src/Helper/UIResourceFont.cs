namespace Ekranyv2.Helper
{
    /// <summary>
    /// The numeric values are the bytes written to the device stream.
    /// </summary>
    public enum UIColor : byte
    {
        Black = 0,
        White = 1,
    }

    public struct UIFontCharData
    {
        public byte ByteWidth;
        public byte PixelHeight;
        public byte PixelWidth;
        public byte[] Data;
    }
}

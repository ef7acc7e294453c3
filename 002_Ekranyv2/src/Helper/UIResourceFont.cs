using System;

namespace Ekranyv2.Helper
{
    /// <summary>
    /// A font the labels draw with, looked up by ID.
    /// </summary>
    [Serializable]
    public class UIResourceFont
    {
        public byte ID { get; set; }
        public string Name { get; set; }
        public bool Italic { get; set; }
        public bool Bold { get; set; }
        public double Size { get; set; }
    }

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

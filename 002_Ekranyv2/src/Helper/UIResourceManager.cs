using System.Linq;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Ekranyv2.Helper
{
    /// <summary>
    /// The resources of the open screens, looked up by ID while the elements draw themselves.
    /// </summary>
    public static class UIResourceManager
    {
        public static List<UIResourceBitmap> Bitmaps { get; set; } = new List<UIResourceBitmap>();

        public static List<UIResourceFont> Fonts { get; set; } = new List<UIResourceFont>();

        public static List<UIResourceString> Strings { get; set; } = new List<UIResourceString>();

        /// <summary>
        /// Language whose text GetString returns.
        /// </summary>
        public static string Language { get; set; }

        /// <summary>
        /// Null when no bitmap has the ID.
        /// </summary>
        public static BitmapSource GetBitmap(ushort id)
        {
            return Bitmaps.FirstOrDefault(b => b.ID == id)?.Bitmap;
        }

        /// <summary>
        /// Null when no font has the ID.
        /// </summary>
        public static UIResourceFont GetFont(byte id)
        {
            return Fonts.FirstOrDefault(f => f.ID == id);
        }

        /// <summary>
        /// Null when no string has the ID or it has no text in Language.
        /// </summary>
        public static string GetString(ushort id)
        {
            return Strings.FirstOrDefault(s => s.ID == id)?[Language];
        }
    }
}

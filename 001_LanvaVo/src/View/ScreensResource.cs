using System;
using System.Collections.Generic;
using Ekranyv2.Controls;
using Ekranyv2.Helper;

namespace LanvaVo.View
{
    /// <summary>
    /// Contents of a screens file (XML): the screens and the resources their elements use.
    /// </summary>
    [Serializable]
    public class ScreensResource
    {
        public List<UIPage> Pages { get; set; } = new List<UIPage>();

        public List<UIResourceBitmap> Bitmaps { get; set; } = new List<UIResourceBitmap>();

        public List<UIResourceFont> Fonts { get; set; } = new List<UIResourceFont>();

        public List<UIResourceString> Strings { get; set; } = new List<UIResourceString>();

        public UIResourceSetings Settings { get; set; } = new UIResourceSetings();
    }
}

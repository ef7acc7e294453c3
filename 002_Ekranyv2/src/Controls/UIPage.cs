using System;
using System.Collections.Generic;

namespace Ekranyv2.Controls
{
    /// <summary>
    /// One device screen: the elements drawn on it, in drawing order.
    /// </summary>
    [Serializable]
    public class UIPage
    {
        public ushort ID { get; set; }

        public List<UIElement> Elements { get; set; }

        /// <summary>
        /// Raised when an element asks for the screen to be drawn again.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Invalidated;

        public UIPage()
        {
            Elements = new List<UIElement>();
        }

        public void Invalidate()
        {
            Invalidated?.Invoke(this, EventArgs.Empty);
        }
    }
}

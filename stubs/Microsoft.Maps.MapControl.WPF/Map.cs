// Stand-in for Bing Maps WPF's Map: draws no tiles; its layers fill it.
using System;
using System.Windows.Controls;

namespace Microsoft.Maps.MapControl.WPF
{
    public class Map : Grid
    {
        public event EventHandler<MapEventArgs> ViewChangeEnd;

        public AnimationLevel AnimationLevel { get; set; }

        /// <summary>
        /// Nothing is drawn, so the view change ends at once.
        /// </summary>
        public void SetView(LocationRect boundingRectangle)
        {
            ViewChangeEnd?.Invoke(this, new MapEventArgs());
        }
    }
}

// Stand-in for Bing Maps WPF's Map: no tiles are drawn; its layers are laid out over the view box (latitude and longitude scaled linearly).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Microsoft.Maps.MapControl.WPF
{
    public class Map : Panel
    {
        private LocationRect _view = new LocationRect(90, -180, -90, 180);

        public event EventHandler<MapEventArgs> ViewChangeStart;

        public event EventHandler<MapEventArgs> ViewChangeOnFrame;

        public event EventHandler<MapEventArgs> TargetViewChanged;

        public event EventHandler<MapEventArgs> ViewChangeEnd;

        public Map()
        {
            ClipToBounds = true;
            Background = Brushes.White;
        }

        public AnimationLevel AnimationLevel { get; set; }

        /// <summary>
        /// Shows the box; the view change events follow, the end once the new view is laid out.
        /// </summary>
        public void SetView(LocationRect boundingRectangle)
        {
            ViewChangeStart?.Invoke(this, new MapEventArgs());
            _view = boundingRectangle;
            TargetViewChanged?.Invoke(this, new MapEventArgs());
            foreach (UIElement child in Children)
                if (child is MapLayer layer) layer.Relayout();
            ViewChangeOnFrame?.Invoke(this, new MapEventArgs());
            Dispatcher.BeginInvoke(new Action(() => ViewChangeEnd?.Invoke(this, new MapEventArgs())), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Where the location falls in a view of the given size, north up.
        /// </summary>
        internal Point Project(Location location, Size size)
        {
            double north = Math.Max(_view.North, _view.South), south = Math.Min(_view.North, _view.South);
            double west = Math.Min(_view.West, _view.East), east = Math.Max(_view.West, _view.East);
            double x = east > west ? (location.Longitude - west) / (east - west) * size.Width : size.Width / 2;
            double y = north > south ? (north - location.Latitude) / (north - south) * size.Height : size.Height / 2;
            return new Point(x, y);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children) child.Measure(availableSize);
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children) child.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}

// Stand-in for Prism 6 (Prism.Regions): a region with at most one view active.
using System.Collections.ObjectModel;
using System.Linq;

namespace Prism.Regions
{
    internal class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    /// <summary>
    /// Region with at most one active view: activating one deactivates the others.
    /// </summary>
    public class SingleActiveRegion : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();

        public string Name { get; set; }

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public void Add(object view)
        {
            if (!_views.Contains(view)) _views.Add(view);
        }

        public void Remove(object view)
        {
            _activeViews.Remove(view);
            _views.Remove(view);
        }

        public void Activate(object view)
        {
            foreach (var active in _activeViews.Where(v => v != view).ToList())
            {
                Deactivate(active);
            }
            if (!_activeViews.Contains(view)) _activeViews.Add(view);
        }

        public void Deactivate(object view)
        {
            _activeViews.Remove(view);
        }
    }
}

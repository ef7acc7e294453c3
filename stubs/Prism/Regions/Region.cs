// Stand-in for Prism 6 (Prism.Regions): regions with any number of, or one, views active.
using System.Collections.ObjectModel;
using System.Linq;

namespace Prism.Regions
{
    internal class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    /// <summary>
    /// Region in which views are activated and deactivated one by one.
    /// </summary>
    public class Region : IRegion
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

        public virtual void Activate(object view)
        {
            if (!_activeViews.Contains(view)) _activeViews.Add(view);
        }

        public void Deactivate(object view)
        {
            _activeViews.Remove(view);
        }
    }

    /// <summary>
    /// Region with at most one active view: activating one deactivates the others.
    /// </summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (var active in ActiveViews.Where(v => v != view).ToList())
            {
                Deactivate(active);
            }
            base.Activate(view);
        }
    }
}

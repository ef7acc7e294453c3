// Stand-in for Prism 6 (Prism.Regions): regions with any number of, one, or all views active.
using System;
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

        public virtual IViewsCollection ActiveViews => _activeViews;

        public IRegionManager RegionManager { get; set; }

        public IRegionManager Add(object view)
        {
            if (!_views.Contains(view)) _views.Add(view);
            return RegionManager;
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

        public virtual void Deactivate(object view)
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

    /// <summary>
    /// Region whose views are all active as long as they are in it.
    /// </summary>
    public class AllActiveRegion : Region
    {
        public override IViewsCollection ActiveViews => Views;

        public override void Activate(object view)
        {
        }

        public override void Deactivate(object view)
        {
            throw new InvalidOperationException("A view cannot be deactivated in a region where all views are active.");
        }
    }
}

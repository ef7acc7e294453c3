using System.Linq;

using Prism.Regions;

using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace LanvaVo.MVVM
{
    /// <summary>
    /// Prism region adapter for AvalonDock: each view of the region becomes a document titled with
    /// its Title; the page whose document becomes active is told by OnActivate, the one it
    /// replaces by OnDeactivate.
    /// </summary>
    public class DockingManagerRegionAdapter : RegionAdapterBase<DockingManager>
    {
        public DockingManagerRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, DockingManager regionTarget)
        {
            LayoutDocumentPane pane = null;
            object activeView = null;

            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (var view in e.NewItems)
                    {
                        if (pane == null)
                        {
                            pane = new LayoutDocumentPane();
                            regionTarget.Layout.RootPanel.Children.Add(pane);
                        }
                        var document = new LayoutDocument { Title = (view as IView)?.Title, Content = view };
                        // A document closed by the user leaves the region too.
                        document.Closed += (s, a) => { if (region.Views.Contains(view)) region.Remove(view); };
                        pane.Children.Add(document);
                    }
                }
                if (e.OldItems != null && pane != null)
                {
                    foreach (var view in e.OldItems)
                    {
                        var document = pane.Children.OfType<LayoutDocument>().FirstOrDefault(d => d.Content == view);
                        if (document != null) pane.Children.Remove(document);
                    }
                }
            };

            // Activating a view in the region (e.g. RequestNavigate) brings its document to the front.
            region.ActiveViews.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems == null || pane == null) return;
                foreach (var view in e.NewItems)
                {
                    var document = pane.Children.OfType<LayoutDocument>().FirstOrDefault(d => d.Content == view);
                    if (document != null) document.IsActive = true;
                }
            };

            regionTarget.ActiveContentChanged += (sender, e) =>
            {
                var view = regionTarget.ActiveContent;
                if (view == activeView) return;
                (activeView as IViewPage)?.OnDeactivate();
                activeView = view;
                if (view != null && region.Views.Contains(view)) region.Activate(view);
                (view as IViewPage)?.OnActivate();
            };
        }

        /// <summary>
        /// One active view at a time, as one document is active at a time.
        /// </summary>
        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }
}

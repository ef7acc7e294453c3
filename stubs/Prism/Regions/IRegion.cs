// Stand-in for Prism 6 (Prism.Regions): a named place in the shell that holds views.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Prism.Regions
{
    /// <summary>
    /// Views of a region; raises CollectionChanged as views come and go.
    /// </summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);
    }
}

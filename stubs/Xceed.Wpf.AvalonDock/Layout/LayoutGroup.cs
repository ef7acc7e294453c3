// Stand-in for AvalonDock's layout model: an element holding child elements; the root hears of every change below it.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutGroup<T> : LayoutElement where T : LayoutElement
    {
        protected LayoutGroup()
        {
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (T item in e.OldItems)
                    item.Parent = null;
            if (e.NewItems != null)
                foreach (T item in e.NewItems)
                    item.Parent = this;
            Root?.OnLayoutChanged();
        }
    }
}

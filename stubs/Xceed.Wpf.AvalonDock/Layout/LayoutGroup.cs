// Stand-in for AvalonDock's layout model: an element holding child elements; the root hears of every change below it.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty(nameof(Children))]
    public abstract class LayoutGroup<T> : LayoutElement where T : LayoutElement
    {
        protected LayoutGroup()
        {
            Children = new ObservableCollection<T>();
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public ObservableCollection<T> Children { get; private set; }

        public int ChildrenCount
        {
            get { return Children.Count; }
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (T item in e.OldItems)
                    if (item.Parent == this) item.Parent = null;
            if (e.NewItems != null)
                foreach (T item in e.NewItems)
                    item.Parent = this;
            Root?.OnLayoutChanged();
        }
    }
}

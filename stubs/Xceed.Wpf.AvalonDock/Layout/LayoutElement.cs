// Stand-in for AvalonDock's layout model: the base of every layout element, knowing its parent and root.
using System.ComponentModel;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutElement : INotifyPropertyChanged
    {
        private LayoutElement _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public LayoutElement Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                RaisePropertyChanged(nameof(Parent));
            }
        }

        public LayoutRoot Root
        {
            get
            {
                LayoutElement element = this;
                while (element.Parent != null) element = element.Parent;
                return element as LayoutRoot;
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

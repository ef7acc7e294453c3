// Stand-in for AvalonDock's LayoutContent: a titled piece of content; making it active tells the DockingManager.
using System;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutContent : LayoutElement
    {
        private bool _isActive;

        public event EventHandler Closed;

        public object Content { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The root keeps one active content at a time.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                var root = Root;
                if (root == null) return;
                if (value) root.ActiveContent = this;
                else if (root.ActiveContent == this) root.ActiveContent = null;
            }
        }

        /// <summary>
        /// Takes the content out of its pane and raises Closed.
        /// </summary>
        public void Close()
        {
            IsActive = false;
            ((LayoutDocumentPane)Parent).Children.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

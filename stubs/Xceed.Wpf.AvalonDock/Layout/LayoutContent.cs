// Stand-in for AvalonDock's LayoutContent: a titled piece of content; making it active tells the DockingManager.
using System;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty(nameof(Content))]
    public abstract class LayoutContent : LayoutElement
    {
        private object _content;
        private string _title;
        private bool _isSelected;
        private bool _isActive;

        public event EventHandler Closed;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Selecting a document unselects the others in its pane.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                if (value && Parent is LayoutDocumentPane pane)
                    foreach (var other in pane.Children)
                        if (other != this) other.IsSelected = false;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// The active content is also selected; the root keeps one active content at a time.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                if (value) IsSelected = true;
                RaisePropertyChanged(nameof(IsActive));
                var root = Root;
                if (root != null)
                {
                    if (value) root.ActiveContent = this;
                    else if (root.ActiveContent == this) root.ActiveContent = null;
                }
            }
        }

        /// <summary>
        /// Takes the content out of its pane and raises Closed.
        /// </summary>
        public void Close()
        {
            var root = Root;
            IsActive = false;
            if (Parent is LayoutDocumentPane pane) pane.Children.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
            root?.Manager?.OnDocumentClosed(this);
        }
    }
}

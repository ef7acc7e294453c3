// Stand-in for AvalonDock's LayoutRoot: the top of the layout tree, holding the root panel and the active content.
using System.Collections.Generic;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel _rootPanel;
        private LayoutContent _activeContent;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel();
        }

        public DockingManager Manager { get; internal set; }

        public LayoutPanel RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel != null) _rootPanel.Parent = null;
                _rootPanel = value;
                if (_rootPanel != null) _rootPanel.Parent = this;
                RaisePropertyChanged(nameof(RootPanel));
                OnLayoutChanged();
            }
        }

        public LayoutContent ActiveContent
        {
            get { return _activeContent; }
            set
            {
                if (_activeContent == value) return;
                var previous = _activeContent;
                _activeContent = value;
                if (previous != null) previous.IsActive = false;
                if (value != null) value.IsActive = true;
                RaisePropertyChanged(nameof(ActiveContent));
                Manager?.OnActiveContentChanged();
            }
        }

        /// <summary>
        /// Every document in the layout, in the order of the panes.
        /// </summary>
        public IEnumerable<LayoutDocument> Descendents()
        {
            return Collect(RootPanel);
        }

        private static IEnumerable<LayoutDocument> Collect(LayoutElement element)
        {
            if (element is LayoutDocument document)
            {
                yield return document;
            }
            else if (element is LayoutPanel panel)
            {
                foreach (var child in panel.Children)
                    foreach (var found in Collect(child)) yield return found;
            }
            else if (element is LayoutDocumentPane pane)
            {
                foreach (var child in pane.Children)
                    foreach (var found in Collect(child)) yield return found;
            }
        }

        internal void OnLayoutChanged()
        {
            if (_activeContent != null && _activeContent.Root != this) ActiveContent = null;
            foreach (var document in Descendents())
                if (document.IsActive && document != _activeContent) ActiveContent = document;
            Manager?.OnLayoutChanged();
        }
    }
}

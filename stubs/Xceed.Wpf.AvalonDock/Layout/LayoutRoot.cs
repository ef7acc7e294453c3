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

        internal DockingManager Manager { get; set; }

        public LayoutPanel RootPanel
        {
            get { return _rootPanel; }
            set
            {
                _rootPanel = value;
                _rootPanel.Parent = this;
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

        /// <summary>
        /// Content taken out of the layout is no longer active.
        /// </summary>
        internal void OnLayoutChanged()
        {
            if (_activeContent != null && _activeContent.Root != this) ActiveContent = null;
            Manager?.OnLayoutChanged();
        }
    }
}

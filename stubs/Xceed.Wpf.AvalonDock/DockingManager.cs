// Stand-in for Xceed AvalonDock's DockingManager: shows the layout's documents as tabs and tracks the active one.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty(nameof(Layout))]
    [TemplatePart(Name = "PART_Documents", Type = typeof(Selector))]
    public class DockingManager : Control
    {
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register(nameof(Layout), typeof(LayoutRoot), typeof(DockingManager),
                new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnLayoutPropertyChanged((LayoutRoot)e.OldValue, (LayoutRoot)e.NewValue)));

        public static readonly DependencyProperty ActiveContentProperty =
            DependencyProperty.Register(nameof(ActiveContent), typeof(object), typeof(DockingManager),
                new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnActiveContentPropertyChanged(e.NewValue)));

        private readonly ObservableCollection<LayoutDocument> _documents = new ObservableCollection<LayoutDocument>();
        private Selector _documentsSelector;

        public event EventHandler ActiveContentChanged;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        static DockingManager()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DockingManager), new FrameworkPropertyMetadata(typeof(DockingManager)));
            CommandManager.RegisterClassCommandBinding(typeof(DockingManager),
                new CommandBinding(ApplicationCommands.Close, (s, e) => (e.Parameter as LayoutContent)?.Close()));
        }

        public DockingManager()
        {
            Layout = new LayoutRoot();
        }

        public LayoutRoot Layout
        {
            get { return (LayoutRoot)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        /// <summary>
        /// The content (view) of the active document; setting it activates the document holding it.
        /// </summary>
        public object ActiveContent
        {
            get { return GetValue(ActiveContentProperty); }
            set { SetValue(ActiveContentProperty, value); }
        }

        /// <summary>
        /// The documents currently in the layout, as the tabs show them.
        /// </summary>
        public ObservableCollection<LayoutDocument> Documents
        {
            get { return _documents; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_documentsSelector != null) _documentsSelector.SelectionChanged -= DocumentsSelector_SelectionChanged;
            _documentsSelector = GetTemplateChild("PART_Documents") as Selector;
            if (_documentsSelector != null)
            {
                _documentsSelector.ItemsSource = _documents;
                _documentsSelector.SelectedItem = Layout?.ActiveContent;
                _documentsSelector.SelectionChanged += DocumentsSelector_SelectionChanged;
            }
        }

        private void DocumentsSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == _documentsSelector && _documentsSelector.SelectedItem is LayoutDocument document)
                document.IsActive = true;
        }

        private void OnLayoutPropertyChanged(LayoutRoot oldLayout, LayoutRoot newLayout)
        {
            if (oldLayout != null) oldLayout.Manager = null;
            if (newLayout != null) newLayout.Manager = this;
            OnLayoutChanged();
            OnActiveContentChanged();
        }

        internal void OnLayoutChanged()
        {
            var current = Layout?.Descendents().ToList() ?? new System.Collections.Generic.List<LayoutDocument>();
            foreach (var gone in _documents.Except(current).ToList()) _documents.Remove(gone);
            foreach (var added in current.Except(_documents).ToList()) _documents.Add(added);
        }

        internal void OnActiveContentChanged()
        {
            var active = Layout?.ActiveContent;
            ActiveContent = active?.Content;
            if (_documentsSelector != null) _documentsSelector.SelectedItem = active;
        }

        private void OnActiveContentPropertyChanged(object content)
        {
            var layout = Layout;
            if (layout != null && layout.ActiveContent?.Content != content)
                layout.ActiveContent = content == null ? null : layout.Descendents().FirstOrDefault(d => d.Content == content);
            ActiveContentChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnDocumentClosed(LayoutContent content)
        {
            if (content is LayoutDocument document)
                DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));
        }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; private set; }
    }
}

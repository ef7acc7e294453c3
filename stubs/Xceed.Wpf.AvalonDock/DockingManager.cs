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
    /// <summary>
    /// Lists every LayoutDocument under Layout, flattened in pane order, as items of the
    /// PART_Documents selector, resynced by OnLayoutChanged, and keeps the selection,
    /// LayoutRoot.ActiveContent and ActiveContent in step in both directions. Unlike AvalonDock, no
    /// panes, splits or floating windows are drawn.
    /// </summary>
    [ContentProperty(nameof(Layout))]
    [TemplatePart(Name = "PART_Documents", Type = typeof(Selector))]
    public class DockingManager : Control
    {
        private readonly ObservableCollection<LayoutDocument> _documents = new ObservableCollection<LayoutDocument>();
        private LayoutRoot _layout;
        private Selector _documentsSelector;

        public event EventHandler ActiveContentChanged;

        static DockingManager()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DockingManager), new FrameworkPropertyMetadata(typeof(DockingManager)));
            CommandManager.RegisterClassCommandBinding(typeof(DockingManager),
                new CommandBinding(ApplicationCommands.Close, (s, e) => ((LayoutContent)e.Parameter).Close()));
        }

        public LayoutRoot Layout
        {
            get { return _layout; }
            set
            {
                _layout = value;
                _layout.Manager = this;
                OnLayoutChanged();
                OnActiveContentChanged();
            }
        }

        /// <summary>
        /// The content (view) of the active document.
        /// </summary>
        public object ActiveContent { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _documentsSelector = (Selector)GetTemplateChild("PART_Documents");
            _documentsSelector.ItemsSource = _documents;
            _documentsSelector.SelectedItem = Layout.ActiveContent;
            _documentsSelector.SelectionChanged += DocumentsSelector_SelectionChanged;
        }

        private void DocumentsSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == _documentsSelector && _documentsSelector.SelectedItem is LayoutDocument document)
                document.IsActive = true;
        }

        internal void OnLayoutChanged()
        {
            var current = Layout.Descendents().ToList();
            foreach (var gone in _documents.Except(current).ToList()) _documents.Remove(gone);
            foreach (var added in current.Except(_documents).ToList()) _documents.Add(added);
        }

        internal void OnActiveContentChanged()
        {
            var active = Layout.ActiveContent;
            if (_documentsSelector != null) _documentsSelector.SelectedItem = active;
            if (ActiveContent == active?.Content) return;
            ActiveContent = active?.Content;
            ActiveContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

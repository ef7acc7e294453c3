using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace LanvaVo.Services
{
    /// <summary>
    /// Adds the pages' ribbon tabs and contextual tab groups (built from their templates) to the
    /// main window's ribbon and shows or hides them by header.
    /// </summary>
    public class RibbonService
    {
        private readonly Ribbon _ribbon;

        public RibbonService(Ribbon ribbon)
        {
            _ribbon = ribbon;
        }

        public RibbonTab AddTab(ControlTemplate template)
        {
            var tab = (RibbonTab)template.LoadContent();
            _ribbon.Items.Add(tab);
            return tab;
        }

        public RibbonContextualTabGroup AddContextualTabGroup(ControlTemplate template)
        {
            var group = (RibbonContextualTabGroup)template.LoadContent();
            _ribbon.ContextualTabGroups.Add(group);
            return group;
        }

        /// <summary>
        /// Shows and selects the tab; null when no tab has that header.
        /// </summary>
        public RibbonTab ShowTab(string header)
        {
            var tab = FindTab(header);
            if (tab != null)
            {
                tab.Visibility = Visibility.Visible;
                tab.IsSelected = true;
            }
            return tab;
        }

        public void HideTab(string header)
        {
            var tab = FindTab(header);
            if (tab != null) tab.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the contextual group and selects its first tab.
        /// </summary>
        public void ShowContextualTab(string header)
        {
            var group = FindContextualTabGroup(header);
            if (group == null) return;
            group.Visibility = Visibility.Visible;
            var tab = _ribbon.Items.OfType<RibbonTab>().FirstOrDefault(t => Equals(t.ContextualTabGroupHeader, header));
            if (tab != null) tab.IsSelected = true;
        }

        public void HideContextualTab(string header)
        {
            var group = FindContextualTabGroup(header);
            if (group != null) group.Visibility = Visibility.Collapsed;
        }

        private RibbonTab FindTab(string header)
        {
            return _ribbon.Items.OfType<RibbonTab>().FirstOrDefault(t => Equals(t.Header, header));
        }

        private RibbonContextualTabGroup FindContextualTabGroup(string header)
        {
            return _ribbon.ContextualTabGroups.FirstOrDefault(g => Equals(g.Header, header));
        }
    }
}

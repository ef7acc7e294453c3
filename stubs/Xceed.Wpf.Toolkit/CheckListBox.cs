// Stand-in for Xceed.Wpf.Toolkit.CheckListBox: a list of check boxes whose checked items are kept in SelectedItemsOverride.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Wraps each item in a CheckBox, checked while SelectedItemsOverride contains it; toggling a
    /// box adds or removes the item in that list, and assigning another list rechecks the boxes
    /// already made. Edits made to the list directly are not picked up here.
    /// </summary>
    public class CheckListBox : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemsOverrideProperty =
            DependencyProperty.Register(nameof(SelectedItemsOverride), typeof(IList), typeof(CheckListBox),
                new PropertyMetadata(null, (d, e) => ((CheckListBox)d).RefreshChecks()));

        public IList SelectedItemsOverride
        {
            get { return (IList)GetValue(SelectedItemsOverrideProperty); }
            set { SetValue(SelectedItemsOverrideProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CheckBox();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CheckBox;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var box = (CheckBox)element;
            box.IsChecked = SelectedItemsOverride != null && SelectedItemsOverride.Contains(item);
            box.Checked += Box_CheckedChanged;
            box.Unchecked += Box_CheckedChanged;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var box = (CheckBox)element;
            box.Checked -= Box_CheckedChanged;
            box.Unchecked -= Box_CheckedChanged;
            base.ClearContainerForItemOverride(element, item);
        }

        private void Box_CheckedChanged(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            var item = ItemContainerGenerator.ItemFromContainer(box);
            var selected = SelectedItemsOverride;
            if (selected == null || item == DependencyProperty.UnsetValue) return;
            if (box.IsChecked == true && !selected.Contains(item)) selected.Add(item);
            else if (box.IsChecked != true && selected.Contains(item)) selected.Remove(item);
        }

        private void RefreshChecks()
        {
            foreach (var item in Items)
            {
                if (ItemContainerGenerator.ContainerFromItem(item) is CheckBox box)
                    box.IsChecked = SelectedItemsOverride != null && SelectedItemsOverride.Contains(item);
            }
        }
    }
}

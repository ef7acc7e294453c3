/*
 * A one-way converter that finds the DataGridCell containing the bound element. When the cell's
 * row data is a UIResourceString, it returns that object's entry indexed by the column header
 * text. In any other case it returns null.
 */
using LanvaVo.Resources;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LanvaVo.View
{
    public class StringColumnConverter : IValueConverter
    {
        internal static T FindLogicalParent<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = obj;

            // The walk starts at obj itself and climbs with VisualTreeHelper.GetParent. It returns
            // the first ancestor of type T, or null when obj is null or no such ancestor exists.
            for (; parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                T result = parent as T;
                if (result != null)
                    return result;
            }

            return null;
        }
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DataGridCell? cell = StringColumnConverter.FindLogicalParent<DataGridCell>(value as DependencyObject);
            if (cell == null)
                return null;
            DataGridColumn col = cell.Column;
            object? data = cell.DataContext;
            // The header is used as a string key. For example, a column with header "Name" returns
            // s["Name"].
            if (data != null && data is Ekranyv2.Helper.UIResourceString s && col != null && col.Header!=null)
            {
                return s[col.Header.ToString()];
            }
            return null;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

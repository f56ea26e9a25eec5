// Stand-in for the outside helper Wpf.Util.GridViewSort (sorting a ListView's GridView by a
// column's property), which no package serves. It holds only the members that
// EditStudentListPage uses and is compiled into the program's own assembly, because the page's
// XAML names "clr-namespace:Wpf.Util" without an assembly.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf.Util
{
    public static class GridViewSort
    {
        /// <summary>
        /// The property of the row items that a GridViewColumn sorts by.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(GridViewSort), new PropertyMetadata(null));

        public static string GetPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(PropertyNameProperty);
        }

        public static void SetPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(PropertyNameProperty, value);
        }

        /// <summary>
        /// The column headers shown in the list view (its template must be applied).
        /// </summary>
        public static IEnumerable<GridViewColumnHeader> GetColumnHeader(DependencyObject listView)
        {
            return Descendants(listView).OfType<GridViewColumnHeader>().Where(h => h.Column != null);
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Sorts the view by propertyName, ascending; descending when the view is already sorted
        /// ascending by it.
        /// </summary>
        public static void ApplySort(ICollectionView view, string propertyName, ListView listView, GridViewColumnHeader sortedColumnHeader)
        {
            var direction = ListSortDirection.Ascending;
            if (view.SortDescriptions.Count > 0)
            {
                var current = view.SortDescriptions[0];
                if (current.PropertyName == propertyName && current.Direction == ListSortDirection.Ascending)
                    direction = ListSortDirection.Descending;
                view.SortDescriptions.Clear();
            }
            if (!string.IsNullOrEmpty(propertyName))
                view.SortDescriptions.Add(new SortDescription(propertyName, direction));
        }
    }
}

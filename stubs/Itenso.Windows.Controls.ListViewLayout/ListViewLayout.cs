// Stand-in for Itenso.Windows.Controls.ListViewLayout, which no package registry serves: only the
// two attached properties that Priveria.WPF sets, and the column width limit that they name.
using System.Windows;
using System.Windows.Controls;

namespace Itenso.Windows.Controls.ListViewLayout
{
    /// <summary>
    /// When enabled on a ListView, keeps each column of its GridView within its RangeColumn.MaxWidth.
    /// </summary>
    public static class ListViewLayoutManager
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ListViewLayoutManager), new PropertyMetadata(false, OnEnabledChanged));

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listView = d as ListView;
            if (listView == null)
                return;

            listView.SizeChanged -= OnListViewSizeChanged;
            if ((bool)e.NewValue)
            {
                listView.SizeChanged += OnListViewSizeChanged;
                ApplyLimits(listView);
            }
        }

        private static void OnListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplyLimits((ListView)sender);
        }

        /// <summary>
        /// Only the MaxWidth limit is applied, and only on enabling or when the ListView resizes.
        /// The library's manager also lays out proportional, fixed and minimum-width columns and
        /// holds the limits while a header is dragged.
        /// </summary>
        private static void ApplyLimits(ListView listView)
        {
            var gridView = listView.View as GridView;
            if (gridView == null)
                return;
            foreach (GridViewColumn column in gridView.Columns)
                RangeColumn.ApplyMaxWidth(column);
        }
    }

    public static class RangeColumn
    {
        public static readonly DependencyProperty MaxWidthProperty =
            DependencyProperty.RegisterAttached("MaxWidth", typeof(double), typeof(RangeColumn), new PropertyMetadata(double.NaN, OnMaxWidthChanged));

        private static void OnMaxWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = d as GridViewColumn;
            if (column != null)
                ApplyMaxWidth(column);
        }

        internal static void ApplyMaxWidth(GridViewColumn column)
        {
            var maxWidth = (double)column.GetValue(MaxWidthProperty);
            if (!double.IsNaN(maxWidth) && (double.IsNaN(column.Width) || column.Width > maxWidth))
                column.Width = maxWidth;
        }
    }
}

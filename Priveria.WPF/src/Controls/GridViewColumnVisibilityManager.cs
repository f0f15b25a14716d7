/*
 * Attached properties that hide and show GridViewColumns, which have no Visibility of their own.
 * Setting IsVisible to false stores the column width in OriginalColumnWidth and sets the width to
 * 0. Setting it back to true restores that width. When the column sits in a ListView, the
 * ListViewLayoutManager is switched on and RangeColumn's MaxWidth is held at 0 while the column is
 * hidden.
 */
using System.Windows;
using System.Windows.Controls;
using Itenso.Windows.Controls.ListViewLayout;
using Priveria.Extensions.System;

namespace Priveria.WPF.Controls
{
	public class GridViewColumnVisibilityManager
	{
		/// <summary>
		/// Defaults to true, so the callback runs only when a column is set to false or later
		/// changed back.
		/// </summary>
		public static readonly DependencyProperty IsVisibleProperty =
			DependencyProperty.RegisterAttached(
				"IsVisible",
				typeof(bool),
				typeof(GridViewColumnVisibilityManager),
				new UIPropertyMetadata(true, OnIsVisibleChanged));

		/// <summary>
		/// NaN marks that no width has been stored yet.
		/// </summary>
		public static readonly DependencyProperty OriginalColumnWidthProperty =
			DependencyProperty.RegisterAttached(
				"OriginalColumnWidth",
				typeof(double),
				typeof(GridViewColumnVisibilityManager),
				new PropertyMetadata(double.NaN));

		public static bool GetIsVisible(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsVisibleProperty);
		}

		public static void SetIsVisible(DependencyObject obj, bool value)
		{
			obj.SetValue(IsVisibleProperty, value);
		}

		public static double GetOriginalColumnWidth(DependencyObject obj)
		{
			return (double)obj.GetValue(OriginalColumnWidthProperty);
		}

		public static void SetOriginalColumnWidth(DependencyObject obj, double value)
		{
			obj.SetValue(OriginalColumnWidthProperty, value);
		}

		static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var column = d as GridViewColumn;
			if (column == null) return;
			bool isResponsive = false;
			// When no ListView is found, only the width is changed, and the layout manager and
			// MaxWidth are left alone.
			var listView = column.TryFindLogicalParentByAllRoutes<ListView>();
			if (listView != null)
			{
				// The Enabled value is read with ToBool and a fallback of false; when it is not
				// true, it is set to true before continuing.
				if (!listView.GetValue(ListViewLayoutManager.EnabledProperty).ToBool(false))
				{
					//responsive enabled by default if not explicitly set
					listView.SetValue(ListViewLayoutManager.EnabledProperty, true);
				}
				isResponsive = true;
			}

			//visible handling
			var visible = GetIsVisible(column);
			// Showing restores the width only while it is still 0, so a width set by other code in
			// the meantime is kept.
			if (!visible)
			{
				// Backing up actual column width
				SetOriginalColumnWidth(column, column.Width);

				// Setting column width to 0 so the column is actually collapsed
				// (since the column does not have a Visibility property)
				column.Width = 0;
				if (isResponsive)
				{
					//also set the MaxWidth
					column.SetValue(RangeColumn.MaxWidthProperty, 0.0);
				}
			}
			else if (column.Width == 0)
			{
				// Restoring column width
				var originalWidth = GetOriginalColumnWidth(column);
				// A GridViewColumn's default Width is NaN (auto size), so an auto-sized column
				// that was hidden comes back at a fixed 100.
				column.Width = double.IsNaN(originalWidth) ? 100.0 : originalWidth;
				if (isResponsive)
				{
					//clear any set maxwidth
					column.ClearValue(RangeColumn.MaxWidthProperty);
				}
			}
		}

	}
}

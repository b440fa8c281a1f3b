/*
 * Attached bool property that, while true on a ListView, watches its ItemsSource and makes
 * auto-width GridView columns size themselves again to new content. The property-changed callback
 * adds or removes a value-changed handler for ItemsSource. That handler resizes columns only when
 * the view is a GridView.
 */
using System;

namespace ZALREBEX.XAML.Behaviors
{
    public static class ListViewBehaviors
    {
        public static readonly System.Windows.DependencyProperty AutoUpdateColumnsWidthProperty =
            System.Windows.DependencyProperty.RegisterAttached(
                "AutoUpdateColumnsWidth",
                typeof(bool),
                typeof(ListViewBehaviors),
                new System.Windows.UIPropertyMetadata(
                    false,
                    new System.Windows.PropertyChangedCallback(OnAutoUpdateColumnsWidthChanged)
                )
            );

        public static bool GetAutoUpdateColumnsWidth(System.Windows.Controls.ListView listView)
        {
            return (bool)listView.GetValue(AutoUpdateColumnsWidthProperty);
        }

        public static void SetAutoUpdateColumnsWidth(System.Windows.Controls.ListView listView, bool value)
        {
            listView.SetValue(AutoUpdateColumnsWidthProperty, value);
        }

        private static void OnAutoUpdateColumnsWidthChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Controls.ListView listView = o as System.Windows.Controls.ListView;
            if (listView == null)
                return;

            // The callback runs only when the value actually changes, so setting true twice does
            // not add the handler twice.
            if (e.NewValue is bool)
            {
                // The descriptor lets a handler follow ItemsSource changes on this particular
                // ListView without subclassing it.
                System.ComponentModel.DependencyPropertyDescriptor dependencyPropertyDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
                              System.Windows.Controls.ListView.ItemsSourceProperty,
                              typeof(System.Windows.Controls.ListView)
                              );

                if ((bool)e.NewValue)
                    dependencyPropertyDescriptor.AddValueChanged(listView, OnListViewItemsSourceValueChanged);
                else
                    dependencyPropertyDescriptor.RemoveValueChanged(listView, OnListViewItemsSourceValueChanged);
            }
        }

        private static void OnListViewItemsSourceValueChanged(object sender, EventArgs e)
        {
            System.Windows.Controls.ListView lv = sender as System.Windows.Controls.ListView;
            if (lv != null)
            {
                System.Windows.Controls.GridView gv = lv.View as System.Windows.Controls.GridView;
                if (gv != null)
                    UpdateColumnWidths(gv);
            }
        }

        private static void UpdateColumnWidths(System.Windows.Controls.GridView gridView)
        {
            foreach (System.Windows.Controls.GridViewColumn column in gridView.Columns)
            {
                // NaN is WPF's auto width; columns with a fixed width are left alone.
                if (double.IsNaN(column.Width))
                {
                    // An auto-width column keeps the size measured for earlier content, and going
                    // to 0 and back to NaN forces a new measure. For example, a column sized for
                    // short values widens to fit longer new rows.
                    column.Width = 0;
                    column.Width = double.NaN;
                }
            }
        }

        private static Action EmptyDelegate = delegate () { };
    }
}

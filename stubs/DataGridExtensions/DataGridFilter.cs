// Stand-in for DataGridExtensions' DataGridFilter: IsAutoFilterEnabled puts a text box under each
// column header of a DataGrid; a row stays shown while every filled box is found in its column's value.
using System.Windows;
using System.Windows.Controls;

namespace DataGridExtensions
{
    public static class DataGridFilter
    {
        public static readonly DependencyProperty IsAutoFilterEnabledProperty = DependencyProperty.RegisterAttached("IsAutoFilterEnabled", typeof(bool), typeof(DataGridFilter),
            new FrameworkPropertyMetadata(false, (d, e) => { if (d is DataGrid grade && (bool)e.NewValue) GetFilter(grade).Ativar(); }));
        private static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached("Filter", typeof(DataGridFilterHost), typeof(DataGridFilter));

        public static bool GetIsAutoFilterEnabled(DependencyObject obj) => (bool)obj.GetValue(IsAutoFilterEnabledProperty);
        public static void SetIsAutoFilterEnabled(DependencyObject obj, bool value) => obj.SetValue(IsAutoFilterEnabledProperty, value);

        /// <summary>The filter host of a grid, made on first use.</summary>
        public static DataGridFilterHost GetFilter(DataGrid dataGrid)
        {
            var host = (DataGridFilterHost)dataGrid.GetValue(FilterProperty);
            if (host == null)
            {
                host = new DataGridFilterHost(dataGrid);
                dataGrid.SetValue(FilterProperty, host);
            }
            return host;
        }
    }
}

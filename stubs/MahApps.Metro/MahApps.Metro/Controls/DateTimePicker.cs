// Stand-in for MahApps.Metro's DateTimePicker: a DatePicker that keeps the time of day with the date
// in SelectedDateTime.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// This stub shows only WPF's date picker, with no hour, minute or second selectors as in
    /// MahApps; the time of day comes only from a bound SelectedDateTime.
    /// </summary>
    public class DateTimePicker : DatePicker
    {
        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register(nameof(SelectedDateTime), typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateTimeChanged));

        public DateTime? SelectedDateTime { get => (DateTime?)GetValue(SelectedDateTimeProperty); set => SetValue(SelectedDateTimeProperty, value); }

        private static void OnSelectedDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (DateTimePicker)d;
            var novo = (DateTime?)e.NewValue;
            if (p.SelectedDate != novo?.Date)
                p.SelectedDate = novo?.Date;
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (SelectedDate?.Date != SelectedDateTime?.Date)
                SelectedDateTime = SelectedDate.HasValue ? SelectedDate.Value.Date + (SelectedDateTime?.TimeOfDay ?? TimeSpan.Zero) : (DateTime?)null;
        }
    }
}

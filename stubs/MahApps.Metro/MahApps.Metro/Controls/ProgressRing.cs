// Stand-in for MahApps.Metro's ProgressRing: a busy indicator shown while IsActive is true.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing),
            new PropertyMetadata(true, (d, e) => ((ProgressRing)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
    }
}

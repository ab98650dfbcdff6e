// Stand-in for MahApps.Metro's MetroWindow: a WPF Window that shows its Flyouts over its content and
// maps the title-bar button switches onto ResizeMode.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty = DependencyProperty.Register(nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow));
        public static readonly DependencyProperty ShowMinButtonProperty = DependencyProperty.Register(nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnButtonsChanged));
        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = DependencyProperty.Register(nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnButtonsChanged));
        public static readonly DependencyProperty IsMaximizableProperty = DependencyProperty.Register(nameof(IsMaximizable), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnButtonsChanged));
        /// <summary>
        /// The value is only stored here; in MahApps, setting this to true lets a maximized window
        /// cover the taskbar.
        /// </summary>
        public static readonly DependencyProperty IgnoreTaskbarOnMaximizeProperty = DependencyProperty.Register(nameof(IgnoreTaskbarOnMaximize), typeof(bool), typeof(MetroWindow), new PropertyMetadata(false));

        public MetroWindow()
        {
            Loaded += (s, e) => MostrarFlyouts();
        }

        public FlyoutsControl Flyouts { get => (FlyoutsControl)GetValue(FlyoutsProperty); set => SetValue(FlyoutsProperty, value); }
        public bool ShowMinButton { get => (bool)GetValue(ShowMinButtonProperty); set => SetValue(ShowMinButtonProperty, value); }
        public bool ShowMaxRestoreButton { get => (bool)GetValue(ShowMaxRestoreButtonProperty); set => SetValue(ShowMaxRestoreButtonProperty, value); }
        public bool IsMaximizable { get => (bool)GetValue(IsMaximizableProperty); set => SetValue(IsMaximizableProperty, value); }
        public bool IgnoreTaskbarOnMaximize { get => (bool)GetValue(IgnoreTaskbarOnMaximizeProperty); set => SetValue(IgnoreTaskbarOnMaximizeProperty, value); }

        /// <summary>
        /// MahApps only hides its own title-bar buttons, but this stub changes ResizeMode, so
        /// hiding the maximize button also stops resizing by the border, and once NoResize is set,
        /// turning the switches back on leaves it in place.
        /// </summary>
        private static void OnButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF hides the maximize button with CanMinimize and both buttons with NoResize.
            var w = (MetroWindow)d;
            if (!w.ShowMinButton && (!w.ShowMaxRestoreButton || !w.IsMaximizable))
                w.ResizeMode = ResizeMode.NoResize;
            else if ((!w.ShowMaxRestoreButton || !w.IsMaximizable) && w.ResizeMode != ResizeMode.NoResize)
                w.ResizeMode = ResizeMode.CanMinimize;
        }

        /// <summary>Lays the flyouts over the window content, once the content is in place.</summary>
        private void MostrarFlyouts()
        {
            if (Flyouts == null || Flyouts.Parent != null || !(Content is UIElement conteudo))
                return;
            var grade = new Grid();
            Content = null;
            grade.Children.Add(conteudo);
            grade.Children.Add(Flyouts);
            Content = grade;
        }
    }
}

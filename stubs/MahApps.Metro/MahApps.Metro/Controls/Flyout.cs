// Stand-in for MahApps.Metro's Flyout and FlyoutsControl: a panel with a header that slides in on one
// side of the window while IsOpen is true.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Flyout)d).Atualizar()));
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(nameof(Position), typeof(Position), typeof(Flyout),
            new PropertyMetadata(Position.Left, (d, e) => ((Flyout)d).Atualizar()));

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
        {
            Atualizar();
        }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_CloseButton") is Button fechar)
                fechar.Click += (s, e) => IsOpen = false;
        }

        private void Atualizar()
        {
            // Opening and closing happen at once, by collapsing the panel, with none of the slide
            // animations MahApps plays, and no IsOpenChanged or ClosingFinished events are raised
            // here.
            Visibility = IsOpen ? Visibility.Visible : Visibility.Collapsed;
            bool horizontal = Position == Position.Left || Position == Position.Right;
            HorizontalAlignment = Position == Position.Left ? HorizontalAlignment.Left : Position == Position.Right ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
            VerticalAlignment = Position == Position.Top ? VerticalAlignment.Top : Position == Position.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
            if (horizontal) ClearValue(HeightProperty);
        }
    }

    /// <summary>Holds the flyouts of a window, one over the other.</summary>
    public class FlyoutsControl : ItemsControl
    {
        static FlyoutsControl()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(FlyoutsControl),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))));
        }
    }
}

// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindow: a dialog laid over its parent's content
// while IsOpen is true, with an optional title bar and close button; Closing may cancel a close.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ChildWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ChildWindow),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged, CoerceIsOpen));
        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(nameof(ShowCloseButton), typeof(bool), typeof(ChildWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register(nameof(ShowTitleBar), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowOverlayProperty = DependencyProperty.Register(nameof(ShowOverlay), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));
        /// <summary>
        /// Nothing here reads IsModal, so the content under the window can still take input,
        /// whereas the library keeps a modal child window's parent from being used.
        /// </summary>
        public static readonly DependencyProperty IsModalProperty = DependencyProperty.Register(nameof(IsModal), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty CloseOverlayOnClickProperty = DependencyProperty.Register(nameof(CloseOverlayOnClick), typeof(bool), typeof(ChildWindow), new PropertyMetadata(false));
        public static readonly RoutedEvent IsOpenChangedEvent = EventManager.RegisterRoutedEvent(nameof(IsOpenChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChildWindow));

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
        public bool ShowTitleBar { get => (bool)GetValue(ShowTitleBarProperty); set => SetValue(ShowTitleBarProperty, value); }
        public bool ShowOverlay { get => (bool)GetValue(ShowOverlayProperty); set => SetValue(ShowOverlayProperty, value); }
        public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }
        public bool CloseOverlayOnClick { get => (bool)GetValue(CloseOverlayOnClickProperty); set => SetValue(CloseOverlayOnClickProperty, value); }

        public event RoutedEventHandler IsOpenChanged
        {
            add => AddHandler(IsOpenChangedEvent, value);
            remove => RemoveHandler(IsOpenChangedEvent, value);
        }

        /// <summary>Raised before the window closes; setting Cancel keeps it open.</summary>
        public event CancelEventHandler Closing;

        public bool Close()
        {
            IsOpen = false;
            return !IsOpen;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_CloseButton") is Button fechar)
                fechar.Click += (s, e) => IsOpen = false;
            if (GetTemplateChild("PART_Overlay") is UIElement fundo)
                fundo.MouseLeftButtonDown += (s, e) => { if (CloseOverlayOnClick) IsOpen = false; };
        }

        private static object CoerceIsOpen(DependencyObject d, object valor)
        {
            var janela = (ChildWindow)d;
            if ((bool)valor || !janela.IsOpen || janela.Closing == null)
                return valor;
            var args = new CancelEventArgs();
            janela.Closing(janela, args);
            return !args.Cancel ? valor : true;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var janela = (ChildWindow)d;
            janela.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            if ((bool)e.NewValue)
                janela.Dispatcher.BeginInvoke(new System.Action(() => janela.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))));
            janela.RaiseEvent(new RoutedEventArgs(IsOpenChangedEvent, janela));
        }
    }
}

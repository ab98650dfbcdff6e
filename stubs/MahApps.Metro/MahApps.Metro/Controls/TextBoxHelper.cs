// Stand-in for MahApps.Metro's TextBoxHelper: the Watermark and UseFloatingWatermark attached
// properties. The watermark is drawn over an empty box; a floating one stays, small, above a filled box.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper),
            new FrameworkPropertyMetadata(string.Empty, OnWatermarkChanged));
        public static readonly DependencyProperty UseFloatingWatermarkProperty = DependencyProperty.RegisterAttached("UseFloatingWatermark", typeof(bool), typeof(TextBoxHelper),
            new FrameworkPropertyMetadata(false, (d, e) => (d as UIElement)?.InvalidateVisual()));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);
        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);
        public static bool GetUseFloatingWatermark(DependencyObject obj) => (bool)obj.GetValue(UseFloatingWatermarkProperty);
        public static void SetUseFloatingWatermark(DependencyObject obj, bool value) => obj.SetValue(UseFloatingWatermarkProperty, value);

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The watermark is added as an adorner when the control loads, for any style; in
            // MahApps the control's own template shows it. A control that has already loaded when
            // its watermark is first set gets none here.
            if (!(d is Control controle) || !string.IsNullOrEmpty(e.OldValue as string))
                return;
            controle.Loaded += (s, a) =>
            {
                var camada = AdornerLayer.GetAdornerLayer(controle);
                if (camada == null || camada.GetAdorners(controle) != null)
                    return;
                var marca = new MarcaDagua(controle);
                camada.Add(marca);
                controle.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler((o, x) => marca.InvalidateVisual()));
                controle.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler((o, x) => marca.InvalidateVisual()));
                controle.AddHandler(DatePicker.SelectedDateChangedEvent, new RoutedEventHandler((o, x) => marca.InvalidateVisual()));
            };
        }

        internal static bool Vazio(Control c)
        {
            switch (c)
            {
                case TextBox t: return string.IsNullOrEmpty(t.Text);
                case ComboBox cb: return cb.SelectedItem == null && string.IsNullOrEmpty(cb.Text);
                case DatePicker dp: return !dp.SelectedDate.HasValue;
                // Any other control counts as filled, so a PasswordBox, which MahApps does give a
                // watermark, shows one here only when it is floating.
                default: return false;
            }
        }

        private sealed class MarcaDagua : Adorner
        {
            private readonly Control _Controle;

            public MarcaDagua(Control controle) : base(controle)
            {
                _Controle = controle;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                string texto = GetWatermark(_Controle);
                if (string.IsNullOrEmpty(texto))
                    return;
                bool vazio = Vazio(_Controle);
                if (!vazio && !GetUseFloatingWatermark(_Controle))
                    return;
                double tamanho = vazio ? _Controle.FontSize : _Controle.FontSize * 0.75;
                var ft = new FormattedText(texto, CultureInfo.CurrentCulture, _Controle.FlowDirection, new Typeface(_Controle.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    tamanho, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                // A floating watermark is drawn above the control's top edge, outside its bounds,
                // whereas MahApps places it inside the box's template.
                var origem = vazio ? new Point(_Controle.Padding.Left + 4, (_Controle.ActualHeight - ft.Height) / 2) : new Point(2, -ft.Height);
                dc.DrawText(ft, origem);
            }
        }
    }
}

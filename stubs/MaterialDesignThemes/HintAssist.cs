// Stand-in for MaterialDesignThemes' HintAssist: the Hint attached property, drawn over an empty
// TextBox, ComboBox or DatePicker as a grey prompt.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist),
            new FrameworkPropertyMetadata(null, OnHintChanged));

        public static object GetHint(DependencyObject obj) => obj.GetValue(HintProperty);
        public static void SetHint(DependencyObject obj, object value) => obj.SetValue(HintProperty, value);

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Control controle) || e.OldValue != null)
                return;
            controle.Loaded += (s, a) =>
            {
                var camada = AdornerLayer.GetAdornerLayer(controle);
                if (camada == null || camada.GetAdorners(controle) != null)
                    return;
                var dica = new Dica(controle);
                camada.Add(dica);
                controle.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler((o, x) => dica.InvalidateVisual()));
                controle.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler((o, x) => dica.InvalidateVisual()));
                controle.AddHandler(DatePicker.SelectedDateChangedEvent, new RoutedEventHandler((o, x) => dica.InvalidateVisual()));
            };
        }

        private sealed class Dica : Adorner
        {
            private readonly Control _Controle;

            public Dica(Control controle) : base(controle)
            {
                _Controle = controle;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                // The hint is drawn as the plain text of ToString, so content such as an icon
                // panel, which MaterialDesign would show through its template, appears here only
                // as its type name or text.
                string texto = GetHint(_Controle)?.ToString();
                bool vazio = _Controle is TextBox t ? string.IsNullOrEmpty(t.Text)
                    : _Controle is ComboBox c ? c.SelectedItem == null && string.IsNullOrEmpty(c.Text)
                    : _Controle is DatePicker p && !p.SelectedDate.HasValue;
                // The hint simply disappears once the control has content, where MaterialDesign's
                // floating styles move it above the text instead.
                if (string.IsNullOrEmpty(texto) || !vazio)
                    return;
                var ft = new FormattedText(texto, CultureInfo.CurrentCulture, _Controle.FlowDirection, new Typeface(_Controle.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    _Controle.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                dc.DrawText(ft, new Point(_Controle.Padding.Left + 4, (_Controle.ActualHeight - ft.Height) / 2));
            }
        }
    }
}

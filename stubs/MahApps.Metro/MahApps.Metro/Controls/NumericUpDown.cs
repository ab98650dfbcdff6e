// Stand-in for MahApps.Metro's NumericUpDown: a text box holding a double? Value, shown through
// StringFormat and read back from what the user typed when the box loses focus or Enter is pressed.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// This stub derives from TextBox, while MahApps' NumericUpDown is a Control with an inner text
    /// box, and here the arrow keys and the mouse wheel do not step Value up or down.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(nameof(StringFormat), typeof(string), typeof(NumericUpDown),
            new PropertyMetadata(string.Empty, (d, e) => ((NumericUpDown)d).MostrarValor()));
        public static readonly DependencyProperty HideUpDownButtonsProperty = DependencyProperty.Register(nameof(HideUpDownButtons), typeof(bool), typeof(NumericUpDown),
            new PropertyMetadata(false));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double?>), typeof(NumericUpDown));

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public string StringFormat { get => (string)GetValue(StringFormatProperty); set => SetValue(StringFormatProperty, value); }
        /// <summary>This stand-in draws no up/down buttons; the switch is kept for the views that set it.</summary>
        public bool HideUpDownButtons { get => (bool)GetValue(HideUpDownButtonsProperty); set => SetValue(HideUpDownButtonsProperty, value); }

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public NumericUpDown()
        {
            HorizontalContentAlignment = HorizontalAlignment.Right;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var n = (NumericUpDown)d;
            if (value is double v)
                return Math.Min(Math.Max(v, n.Minimum), n.Maximum);
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var n = (NumericUpDown)d;
            n.MostrarValor();
            n.RaiseEvent(new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue, ValueChangedEvent));
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            LerTexto();
            base.OnLostFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                LerTexto();
            base.OnPreviewKeyDown(e);
        }

        /// <summary>Shows Value through StringFormat: "C2", "N2", or a composite such as "{}{0:N2} %".</summary>
        private void MostrarValor()
        {
            if (!Value.HasValue)
            {
                Text = string.Empty;
                return;
            }
            string formato = StringFormat ?? string.Empty;
            if (formato.StartsWith("{}"))
                formato = formato.Substring(2);
            var cultura = CultureInfo.CurrentCulture;
            Text = formato.Contains("{0") ? string.Format(cultura, formato, Value.Value) : Value.Value.ToString(formato, cultura);
        }

        /// <summary>Reads the number typed, leaving out currency and percent signs; an empty box means no value.</summary>
        private void LerTexto()
        {
            var cultura = CultureInfo.CurrentCulture;
            string texto = (Text ?? string.Empty).Replace(cultura.NumberFormat.CurrencySymbol, string.Empty).Replace("%", string.Empty).Trim();
            if (texto.Length == 0)
                Value = null;
            else if (double.TryParse(texto, NumberStyles.Any, cultura, out double v))
                Value = v;
            MostrarValor();
        }
    }
}

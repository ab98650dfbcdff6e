using Lorlaren.UI.Desktop.Shared;
using System.Windows;

namespace Lorlaren.UI.Desktop.Resources
{
    /// <summary>
    /// IsFocused gives the element the keyboard focus when it is set to true, or, if the element
    /// is not loaded yet, as soon as it loads.
    /// </summary>
    public static class FocusProperties
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusProperties),
            new FrameworkPropertyMetadata(false, OnIsFocusedChanged));

        public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);
        public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement elemento) || !(bool)e.NewValue)
                return;
            if (elemento.IsLoaded)
                elemento.SetarFoco();
            else
                elemento.Loaded += (s, a) => elemento.SetarFoco();
        }
    }
}

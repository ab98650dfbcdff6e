// Stand-in for MaterialDesignThemes' PackIcon: an icon chosen by Kind. The icons Lorlaren names are
// drawn as text symbols scaled to the icon's size; a kind with no symbol leaves the space empty.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Only these kinds exist here, while MaterialDesign's PackIconKind has thousands, so a XAML
    /// Kind name that is not listed fails to load with this stub.
    /// </summary>
    public enum PackIconKind
    {
        AccountCard, AccountMultiple, AccountSearch, Api, ArrowDownBoldOutline, ArrowDownCircle, ArrowDropDown, ArrowRightDropCircle,
        ArrowTopBoldOutline, CashCheck, CashMultiple, CashRefund, Check, ChevronDown, ChevronLeft, ChevronRight, ChevronUp, Close,
        CommentSearch, ContentCopy, Delete, DocumentSearch, DotsHorizontal, DotsVertical, ExitToApp, Eye, EyeOutline, EyeRemove,
        FileDocument, FileDocumentMultipleOutline, FileEditOutline, FileExcel, FileImport, FileSearch, Filter, FilterMinus, Find,
        Handshake, Lock, Magnify, MagnifyPlusOutline, Minus, MinusCircle, MinusCircleOutline, Monitor, NavigateNextOutline,
        OpenInBrowser, Pencil, Plus, PlusCircle, PlusCircleOutline, Printer, Resize, SwapHorizontal, ViewRead
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(default(PackIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

        static PackIcon()
        {
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            ForegroundProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public PackIconKind Kind { get => (PackIconKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }

        private static string Simbolo(PackIconKind kind)
        {
            switch (kind)
            {
                case PackIconKind.Close: case PackIconKind.EyeRemove: return "\u2715";
                case PackIconKind.Plus: case PackIconKind.PlusCircle: case PackIconKind.PlusCircleOutline: case PackIconKind.MagnifyPlusOutline: return "+";
                case PackIconKind.Minus: case PackIconKind.MinusCircle: case PackIconKind.MinusCircleOutline: case PackIconKind.FilterMinus: return "\u2212";
                case PackIconKind.Check: return "\u2713";
                case PackIconKind.ChevronDown: case PackIconKind.ArrowDropDown: case PackIconKind.ArrowDownCircle: case PackIconKind.ArrowDownBoldOutline: return "\u25BC";
                case PackIconKind.ChevronUp: case PackIconKind.ArrowTopBoldOutline: return "\u25B2";
                case PackIconKind.ChevronLeft: return "\u25C0";
                case PackIconKind.ChevronRight: case PackIconKind.NavigateNextOutline: case PackIconKind.ArrowRightDropCircle: return "\u25B6";
                case PackIconKind.DotsHorizontal: return "\u22EF";
                case PackIconKind.DotsVertical: return "\u22EE";
                case PackIconKind.Magnify: case PackIconKind.Find: case PackIconKind.AccountSearch: case PackIconKind.DocumentSearch:
                case PackIconKind.CommentSearch: case PackIconKind.FileSearch: return "\u2315";
                case PackIconKind.Pencil: case PackIconKind.FileEditOutline: return "\u270E";
                case PackIconKind.Delete: return "\u2716";
                case PackIconKind.Printer: return "\u2399";
                case PackIconKind.SwapHorizontal: return "\u21C4";
                case PackIconKind.ExitToApp: return "\u21E5";
                case PackIconKind.Filter: return "\u25BD";
                case PackIconKind.Eye: case PackIconKind.EyeOutline: case PackIconKind.ViewRead: return "\u25C9";
                default: return string.Empty;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            string simbolo = Simbolo(Kind);
            if (simbolo.Length == 0 || ActualHeight <= 0)
                return;
            // The glyph comes from the Segoe UI Symbol font at 80% of the height, so its look
            // depends on that font, where MaterialDesign draws each kind from its own vector path;
            // several kinds share one glyph here, so Close and EyeRemove both show the same cross.
            var ft = new FormattedText(simbolo, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI Symbol"),
                ActualHeight * 0.8, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(ft, new Point((ActualWidth - ft.Width) / 2, (ActualHeight - ft.Height) / 2));
        }
    }
}

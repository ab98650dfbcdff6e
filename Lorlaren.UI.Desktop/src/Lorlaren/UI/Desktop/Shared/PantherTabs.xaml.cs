/*
 * Hosts a tabbed workspace where the first tab, tabPrincipal, holds the menu content and each
 * window opened through AbrirAba becomes a further tab. AbrirAba creates the window by reflection,
 * moves its content into a new TabItem with a header grid of title text and a close button, closes
 * the window and later runs the window's IPantherWindow initialization on the dispatcher. A
 * generated GUID ties together the close button's Tag, the TabItem's Tag and the window's AbaUuid,
 * and FecharAba uses it to find the tab. Selection changes restyle every header and the host
 * window title, and Ctrl with plus, minus or zero animates the zoom of the selected tab.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Shared
{
    public partial class PantherTabs : System.Windows.Controls.UserControl
    {
        #region Eventos

        /// <summary>
        /// Raised by FecharAba through the static Instancia with a PantherEventArgs carrying the
        /// uuid, whether or not a matching tab was found.
        /// </summary>
        public event EventHandler<EventArgs> AoFecharUmaAba;
        #endregion
        #region Construtores
        public PantherTabs()
        {
            InitializeComponent();
        }
        #endregion
        #region Propriedades
        /// <summary>
        /// Reads the static Instancia's tab control, not this instance's; right after AbrirAba adds
        /// a tab, this is that tab.
        /// </summary>
        public TabItem LastTab { get { return (TabItem)Instancia.tabControl.Items[Instancia.tabControl.Items.Count - 1]; } }
        /// <summary>
        /// Overwritten on every AbrirAba call before the window is constructed, so the window's
        /// constructor can read the value passed for it; the next call replaces it.
        /// </summary>
        public object LastTag { get; set; }
        public object LastTag2 { get;set;}
        /// <summary>
        /// Must be assigned before LastTab or FecharAba is used, since both dereference it.
        /// </summary>
        public static PantherTabs Instancia { get; set; }
        #endregion
        #region Methodos

        /// <summary>
        /// Unlike AbrirAba, the window is not closed here; only its content is moved into the main
        /// tab.
        /// </summary>
        public void SetMenuContent(System.Windows.Window window)
        {
            tabPrincipal.Content = window.Content;
            FuncoesDesktop.SetarFoco(this.Content as System.Windows.Controls.TabControl);
            AjustarDatePicker(tabPrincipal.Content as Panel);
        }
        /// <summary>
        /// Abre uma nova Janela como Aba de navegação.
        /// </summary>
        /// <param name="windowType">Tipo da janela a ser criada.</param>
        /// <param name="title">Título a ser aplicado na aba.</param>
        /// <param name="objTag">Tag object que será atribuído à aba e que a mesma poderá ter acesso via LastTag enquanto for inicializada.</param>
        /// <param name="objTag2">Tag2 object que será atribuído à aba e que a mesma poderá ter acesso via LastTag2 enquanto for inicializada.</param>
        /// <returns>GUID da Aba gerada.</returns>
        public string AbrirAba(Type windowType, string title = null, object objTag = null, object objTag2 = null)
        {
            try
            {
                // This string is the tab's identity for closing, matched by FecharAba against
                // TabItem.Tag.
                string TabUUID = Guid.NewGuid().ToString();
                // Set before CreateInstance so the window's constructor can read them through
                // LastTag and LastTag2.
                LastTag = objTag;
                LastTag2 = objTag2;
                // Needs a public parameterless constructor; the type is then used as a Window for
                // its title and content and as IPantherWindow for setup.
                object window = Activator.CreateInstance(windowType);
                // The padding spaces are trimmed again when the title is built on selection; for
                // title "Clientes" the header is "  Clientes ".
                string header = "  " + (String.IsNullOrEmpty(title) ? (window as System.Windows.Window).Title : title) + " ";
                Grid grid = new Grid();
                // Column 0 sizes to the title text and column 1 is a fixed 30 units for the close
                // button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                TextBlock text = new TextBlock
                {
                    Text = header,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight = FontWeights.Bold,
                    Focusable = false
                };
                // A left click on the text selects this tab and marks the event handled.
                text.MouseLeftButtonDown += _textBlock_MouseLeftButtonDown;
                text.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(text);

                Button btn = new Button() { Background = null, BorderBrush = null, IsTabStop = false, Focusable = false, Padding = new System.Windows.Thickness(0), Margin = new System.Windows.Thickness(0) };
                MaterialDesignThemes.Wpf.PackIcon icon = new MaterialDesignThemes.Wpf.PackIcon { Kind = MaterialDesignThemes.Wpf.PackIconKind.Close, Height = 20, HorizontalAlignment = HorizontalAlignment.Stretch, Foreground = new SolidColorBrush(Colors.Black), Focusable = false, IsTabStop = false, Margin = new System.Windows.Thickness(0), Padding = new System.Windows.Thickness(0) };
                icon.Width = icon.Height;
                // The GUID on the button lets _fecharPainel_Click and Ctrl+F4 pass it to
                // FecharAba.
                btn.Tag = TabUUID;
                btn.Click += _fecharPainel_Click;
                btn.Content = icon;
                btn.SetValue(Grid.ColumnProperty, 1);
                grid.Children.Add(btn);
                // Clicks elsewhere on the header select the tab that owns this grid.
                grid.MouseDown += _grid_MouseDown;

                TabItem tabItem = new TabItem();
                // Uses the count before the add, so with 3 items the name is tabItem_3.
                tabItem.Name = $"tabItem_{tabControl.Items.Count}";
                tabItem.Style = Application.Current.Resources["MahApps.Styles.TabItem"] as Style;
                tabItem.Header = grid;
                // The tab shows the window's content; the window itself is closed further down.
                tabItem.Content = (window as System.Windows.Window).Content;
                var tabItemContent = tabItem.Content;
                // One Border wrapper is unwrapped so a Panel inside it still gets date picker
                // localization and focus.
                if (tabItemContent is System.Windows.Controls.Border)
                {
                    tabItemContent = (tabItemContent as System.Windows.Controls.Border).Child;
                }

                if (tabItemContent is System.Windows.Controls.Panel)
                {
                    AjustarDatePicker(tabItemContent as System.Windows.Controls.Panel);
                }

                // Same GUID as the close button's Tag.
                tabItem.Tag = TabUUID;
                // On unload the header's text and button are removed.
                tabItem.Unloaded += _tabItem_Unloaded;
                tabItem.IsTabStop = false;
                tabItem.Focusable = false;
                // Lets the user drag the host window by the tab.
                tabItem.MouseDown += tabPrincipal_MouseDown;
                tabItem.Padding = new Thickness(1, 0, 0, 0);
                (window as System.Windows.Window).Close();
                // Add, refresh and select make the new tab the current one.
                tabControl.Items.Add(tabItem);
                tabControl.Items.Refresh();
                tabItem.IsSelected = true;
                (tabItem.Header as Panel).Focusable = false;
                (tabItemContent as Panel)?.Focus();
                // Invoking an empty delegate at Background priority waits until higher-priority
                // work, such as layout, has been processed before focus is moved.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                // Wrapped lets focus cycle back to the first element instead of stopping at the
                // end.
                tabControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true });

                // This check runs after the tab was added and selected, so the tab is still in
                // place when this exception reaches the catch block.
                if (!(window is IPantherWindow))
                    throw new InvalidOperationException("A Window não é do tipo IPantherWindow");
                (window as IPantherWindow).AbasAguardando = new List<string>();
                (window as IPantherWindow).AbaUuid = TabUUID;
                // Registered before the window's own handler, so the zoom handler runs first on
                // each key.
                tabItem.PreviewKeyDown += _tabItem_PreviewKeyDown;
                tabItem.PreviewKeyDown += ((window as IPantherWindow).PantherPreviewKeyDown);
                ((System.Windows.FrameworkElement)tabItem.Content).LayoutTransform = new System.Windows.Media.ScaleTransform((double)ConfiguracaoLocal.Current.ConfiguracaoVisual.Zoom, (double)ConfiguracaoLocal.Current.ConfiguracaoVisual.Zoom);
                // Flushes the dispatcher again after the zoom transform is applied.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                // AbrirAba returns the UUID before this runs; OnInitialized is queued back onto
                // the UI thread, with the window disabled while it runs.
                System.Threading.Tasks.Task.Run(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                    {
                        (window as System.Windows.Controls.Control).IsEnabled = false;
                        (window as IPantherWindow).OnInitialized(window, new RoutedEventArgs());
                        (window as System.Windows.Controls.Control).IsEnabled = true;

                    }));
                });
                return TabUUID;
            }
            catch(Exception ex)
            {
                // Logs the title, which may be null, then the exception, and rethrows it unchanged
                // to the caller.
                Funcoes.GravarLog($"Falha ao abrir aba \"{title}\"");
                Funcoes.GravarLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Zoom keys are Ctrl with plus, minus or zero; the scale is kept as a double in the
        /// content element's Tag. With a configured Zoom of 1.0, two Ctrl+Plus presses animate to
        /// 1.05 and then 1.10, and Ctrl+0 goes back to 1.0.
        /// </summary>
        private void _tabItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = false;
            // Modifiers must be exactly Control, so Ctrl+Shift combinations are ignored.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Add || e.Key == Key.OemPlus || e.Key == Key.Subtract || e.Key == Key.OemMinus || e.Key == Key.D0 || e.Key == Key.NumPad0)
                {
                    // Index 0 is the main tab, which is never zoomed.
                    if (tabControl.SelectedIndex <= 0)
                        return;
                    // Acts on the selected tab, not on the sender.
                    var tabContent = (FrameworkElement)(tabControl.Items[tabControl.SelectedIndex] as TabItem).Content;
                    var st = tabContent.LayoutTransform as ScaleTransform;
                    // Recreates the transform from the configured zoom if the content has none.
                    if (st == null)
                    {
                        st = new System.Windows.Media.ScaleTransform((double)ConfiguracaoLocal.Current.ConfiguracaoVisual.Zoom, (double)ConfiguracaoLocal.Current.ConfiguracaoVisual.Zoom);
                        tabContent.LayoutTransform = st;
                    }
                    var da = new DoubleAnimation { Duration = new Duration(TimeSpan.FromMilliseconds(250)) };
                    // First use seeds the current scale from the configured zoom.
                    if (tabContent.Tag == null)
                        tabContent.Tag = (double)ConfiguracaoLocal.Current.ConfiguracaoVisual.Zoom;
                    if (e.Key == Key.D0  || e.Key == Key.NumPad0)
                        tabContent.Tag = 1d;
                    if (e.Key == Key.Add || e.Key == Key.OemPlus)
                    {
                        tabContent.Tag = (double)tabContent.Tag + 0.05;
                    }
                    else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                    {
                        tabContent.Tag = (double)tabContent.Tag - 0.05;
                    }
                    // The animation runs over 250 ms on both axes to the new value in Tag.
                    da.To = (double)tabContent.Tag;

                    st.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, da);
                    st.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, da);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Fecha uma aba com o UUID informado.
        /// </summary>
        /// <param name="uuid">GUID da aba.</param>
        public void FecharAba(string uuid)
        {
            // Rejects the uuid when Funcoes.IsNull reports it as missing.
            if (Funcoes.IsNull(uuid))
                throw new ArgumentException("Falha ao fechar a aba o UUID não foi informado");
            var abasAbertas = tabControl.Items.OfType<TabItem>().ToList();
            // Tabs with a null Tag compare as the text of a new object, which does not match a
            // GUID string.
            var aba = abasAbertas.Find(x => (x.Tag ?? new object()).ToString() == uuid);
            if (abasAbertas == null)
                throw new Exception("O UUID informado para fecha a aba não foi localizado");
            if(aba != null)
            {
                // The position in the filtered list is used as the Items index, which lines up
                // while every item is a TabItem.
                var indexAba = abasAbertas.IndexOf(aba);
                tabControl.Items.RemoveAt(indexAba);
            }
            if (PantherTabs.Instancia.AoFecharUmaAba != null)
                PantherTabs.Instancia.AoFecharUmaAba(PantherTabs.Instancia, new PantherEventArgs(uuid));
        }
        #region Metodos privados
        /// <summary>
        /// Ajusta o dataPicker para a linguagem da CurrentCulture
        /// </summary>
        private void AjustarDatePicker(Panel panel)
        {
            // Recurses only into Panel children; controls inside other containers are not reached.
            for (int i = 0; i < panel.Children.Count; i++)
            {
                System.Windows.UIElement child = panel.Children[i];
                if (child is Panel)
                {
                    AjustarDatePicker(child as Panel);
                }
                else if (child is System.Windows.Controls.DatePicker)
                {
                    (child as System.Windows.Controls.DatePicker).Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
                }
                else if (child is MahApps.Metro.Controls.DateTimePicker)
                {
                    (child as MahApps.Metro.Controls.DateTimePicker).Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
                }
            }
        }
        /// <summary>
        /// The header grid's Parent is its TabItem.
        /// </summary>
        private void _grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            tabControl.SelectedItem = (sender as Panel).Parent as System.Windows.Controls.TabItem;
        }

        private void _textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (((sender as TextBlock).Parent as Panel).Parent as System.Windows.Controls.TabItem).IsSelected = true;
            // Marking it handled stops the press from bubbling on to the header and tab handlers,
            // such as the window drag.
            e.Handled = true;
        }
        private void _tabItem_Unloaded(object sender, RoutedEventArgs e)
        {
            TabItem tab = sender as TabItem;
            // Empties the header grid of its text and button.
            while ((tab.Header as Panel).Children.Count > 0)
            {
                (tab.Header as Panel).Children.RemoveAt(0);
            }
            tab = null;
            GC.Collect();
        }

        /// <summary>
        /// The button's Tag holds the tab GUID set in AbrirAba.
        /// </summary>
        private void _fecharPainel_Click(object sender, RoutedEventArgs e)
        {
            Button closeTab = (sender as Button);
            FecharAba(closeTab.Tag.ToString());
            e.Handled = true;
        }

        /// <summary>
        /// Index 0 is the main tab; every later item is assumed to have the AbrirAba header, with
        /// the TextBlock at child 0 and the Button at child 1.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var _fundoOff = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["FundoDestaque"];
            var _textoOff = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["TextoDestaque"];
            var _fundoOn = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["CorDeFundo"];
            var _textoOn = (System.Windows.Media.SolidColorBrush)Application.Current.Resources["CorDosTextos"];

            // When the main tab isn't selected, its background is a fixed gray.
            tabPrincipal.Background = tabControl.SelectedIndex == 0 ? _fundoOn : new SolidColorBrush(Color.FromRgb(201, 201, 201));
            imgTabPrincipal.Foreground = tabControl.SelectedIndex == 0 ? _textoOn : _fundoOn;
            // Assumes this control sits in a Grid whose parent is MainWindow.
            if (tabControl.SelectedIndex == 0)
                ((Parent as Grid).Parent as MainWindow).Title = "Lorlaren - Software de Gestão Empresarial";
            for (int i = 1; i < tabControl.Items.Count; i++)
            {
                ((tabControl.Items[i] as TabItem).Header as Panel).Background = i == tabControl.SelectedIndex ? _fundoOn : _fundoOff;
                var _text = ((tabControl.Items[i] as TabItem).Header as Panel).Children[0] as TextBlock;
                _text.FontWeight = i == tabControl.SelectedIndex ? FontWeights.SemiBold : FontWeights.Normal;
                _text.FontSize = i == tabControl.SelectedIndex ? 14 : 12;
                _text.Foreground = i == tabControl.SelectedIndex ? _textoOn : _textoOff;
                // Puts the trimmed header text of the selected tab in brackets after the
                // application title.
                if (i == tabControl.SelectedIndex)
                {
                    ((Parent as Grid).Parent as MainWindow).Title = $"Lorlaren - Software de Gestão Empresarial [{_text.Text.Trim()}]";
                }
                ((((tabControl.Items[i] as TabItem).Header as Panel).Children[1] as Button).Content as MaterialDesignThemes.Wpf.PackIcon).Foreground = _text.Foreground;
            }
        }

        private void tabPrincipal_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Left button drags the window found up the chain from tabControl through this
            // UserControl and its Grid.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                (((tabControl.Parent as UserControl).Parent as Grid).Parent as System.Windows.Window).DragMove();
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key with F4 closes the selected tab, and never the main tab at
            // index 0, using the GUID stored on its header button.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.F4)
            {
                var tabIndex = tabControl.SelectedIndex;
                if (tabIndex > 0)
                {
                    var _btn = ((tabControl.Items[tabIndex] as TabItem).Header as Grid).Children[1] as Button;
                    FecharAba(_btn.Tag.ToString());
                }
            }
        }
        #endregion
        #endregion
    }
}

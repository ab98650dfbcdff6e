/*
 * Shows a modal message or input dialog configured through public fields that the caller sets
 * before showing the window, because Window_Loaded reads them only once. The visible buttons come
 * from button, and an InputBox also shows a password box or a text box filled with
 * defaultResponse. A button click maps to a MessageBoxResult in messageboxResult, which the caller
 * reads after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorlarenMessageBox
{
    public enum MessageBoxType
    {
        MessageBox,
        InputBox
    }

    /// <summary>
    /// The dialog behind LorlarenBox and LorlarenInputBox: the text, the buttons of the given
    /// MessageBoxButton and, for an input box, a text or password field. A button click stores its
    /// result in messageboxResult and closes with DialogResult true.
    /// </summary>
    public partial class Message : Window
    {
        public MessageBoxType type;
        public string messageTextBox;
        public string caption;
        public MessageBoxButton button;
        public MessageBoxImage icon;
        public string defaultResponse;
        public bool IsPassword;
        public bool IsMultiLinhas;
        public MessageBoxResult messageboxResult = MessageBoxResult.None;

        public Message()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = caption;
            tbMensagem.Text = messageTextBox;

            // Yes and No share one visibility; for example OKCancel shows only OK and Cancel,
            // while YesNoCancel shows Yes, No and Cancel.
            BtnSim.Visibility = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            BtnNao.Visibility = BtnSim.Visibility;
            BtnOk.Visibility = button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            BtnCancelar.Visibility = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            // Escape goes to Cancel, and Enter goes to Yes when it is shown, otherwise to OK.
            BtnCancelar.IsCancel = true;
            (BtnSim.IsVisible ? BtnSim : BtnOk).IsDefault = true;

            if (type == MessageBoxType.InputBox)
            {
                if (IsPassword)
                {
                    tbPass.Visibility = Visibility.Visible;
                    // A null defaultResponse becomes an empty field.
                    tbPass.Password = defaultResponse ?? string.Empty;
                    tbPass.Focus();
                }
                else
                {
                    tbInput.Visibility = Visibility.Visible;
                    tbInput.Text = defaultResponse ?? string.Empty;
                    if (IsMultiLinhas)
                    {
                        // With AcceptsReturn the text box keeps Enter for line breaks, so Enter no
                        // longer presses the default button.
                        tbInput.AcceptsReturn = true;
                        tbInput.TextWrapping = TextWrapping.Wrap;
                        tbInput.MinHeight = 80;
                    }
                    // Selecting everything lets typing replace the default answer at once.
                    tbInput.SelectAll();
                    tbInput.Focus();
                }
            }
            else
            {
                (BtnSim.IsVisible ? BtnSim : BtnOk).Focus();
            }
        }

        private void Botao_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than Yes, No or OK yields Cancel.
            messageboxResult = sender == BtnSim ? MessageBoxResult.Yes
                : sender == BtnNao ? MessageBoxResult.No
                : sender == BtnOk ? MessageBoxResult.OK
                : MessageBoxResult.Cancel;
            // DialogResult is true for every button, so callers must check messageboxResult rather
            // than the ShowDialog return value.
            DialogResult = true;
        }
    }
}

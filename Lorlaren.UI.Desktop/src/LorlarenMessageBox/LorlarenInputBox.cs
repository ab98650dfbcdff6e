/*
 * Shows the Message dialog in input mode with OK and Cancel buttons and returns what the user
 * typed. The text comes from the password box or the plain text box, depending on isPassword. The
 * work runs synchronously on the UI thread, and the captured answer is returned after the dialog
 * closes.
 */
using System;
using System.Windows;

namespace LorlarenMessageBox
{
    public class LorlarenInputBox
    {       
        public static string Show(string messageBoxText = "", string caption = "", MessageBoxImage icon = MessageBoxImage.Asterisk, string defaultResponse = "", bool isPassword = false, bool multilinhas = false)
        {

            bool? dialogResult = null;
            Message messageBox = null;
            string resposta = string.Empty;

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                messageBox = new Message();

                messageBox.type = MessageBoxType.InputBox;
                messageBox.messageTextBox = messageBoxText;
                messageBox.caption = caption;
                // The buttons are fixed to OKCancel whatever the caller wants, so no button
                // parameter is taken.
                messageBox.button = MessageBoxButton.OKCancel;
                messageBox.icon = icon;
                messageBox.defaultResponse = defaultResponse;
                messageBox.IsPassword = isPassword;
                messageBox.IsMultiLinhas = multilinhas;

                dialogResult = messageBox.ShowDialog();
                if (dialogResult.HasValue && dialogResult == true)
                {
                    // Text is returned only when the dialog gave true and the chosen button was
                    // OK. Otherwise the answer is empty, so a cancel looks the same as an empty
                    // entry. For example, typing "abc" and pressing OK returns "abc", while Cancel
                    // returns "".
                    resposta = messageBox.messageboxResult != MessageBoxResult.OK
                   ? String.Empty
                   : messageBox.IsPassword
                       ? messageBox.tbPass.Password
                       : messageBox.tbInput.Text;
                }
                else
                {
                    resposta = String.Empty;
                }
            }));

            // Dispatcher.Invoke has finished by this point, so resposta holds the final value.
            return resposta;

            
        }
    }
}

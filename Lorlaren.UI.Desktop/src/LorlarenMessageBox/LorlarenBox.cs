/*
 * Shows the custom Message dialog as a modal message box on the UI thread and returns the button
 * the user chose. Dispatcher.Invoke blocks the caller until the dialog closes, so this method can
 * also be called from worker threads.
 */
using System;
using System.Windows;

namespace LorlarenMessageBox
{
    public class LorlarenBox
    {
        public static MessageBoxResult Show(string messageBoxText = "", string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Asterisk, Window owner = null)
        { 
            bool? dialogResult = null;
            Message messageBox = null;

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                messageBox = new Message();

                // With an owner, the dialog takes the owner's icon. Without one, it keeps its
                // default icon.
                if (owner != null)
                {
                    messageBox.Owner = owner;
                    messageBox.Icon = owner.Icon;
                }

                messageBox.type = MessageBoxType.MessageBox;
                messageBox.messageTextBox = messageBoxText;
                messageBox.caption = caption;
                messageBox.button = button;
                messageBox.icon = icon;

                dialogResult = messageBox.ShowDialog();
                messageBox.Activate();
                messageBox.Focus();
                messageBox.Topmost = true;
                messageBox.Topmost = false;
            }));


            // A result is returned only when ShowDialog gave true. For example, if the dialog is
            // closed without setting DialogResult, ShowDialog gives false and the caller gets
            // MessageBoxResult.None.
            if (dialogResult.HasValue && dialogResult == true)
            {
                return messageBox.messageboxResult;
            }
            else
            {
                return MessageBoxResult.None;
            }
        }
    }
}

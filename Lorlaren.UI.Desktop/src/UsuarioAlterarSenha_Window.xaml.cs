/*
 * Lets the logged-in user change their password in a dialog. Saving checks that the new password
 * has at least three characters and matches its confirmation. It then encrypts the typed current
 * password and compares it with the Senha stored on the session user. Only after these checks does
 * it write the encrypted new password through UsuarioDal on a fresh Conexao. Cancelling sets Tag
 * to null and closes.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using LorlarenMessageBox;
using System.Windows;
using Lorlaren.Core.Model;
using Lorlaren.Business;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para UsuarioAlterarSenha_Window.xaml
    /// </summary>
    public partial class UsuarioAlterarSenha_Window : MahApps.Metro.Controls.MetroWindow
    {
        public UsuarioAlterarSenha_Window()
        {
            InitializeComponent();
        }

        #region Botoes
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }

        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // Length counts characters, so "ab" is rejected and "abc" is accepted.
            if (TxtSenhaNova.Password.Length < 3)
            {
                LorlarenBox.Show("A nova senha deve ter ao menos 3 dígitos", "Atenção", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (TxtSenhaNova.Password != TxtSenhaConfirmacao.Password)
            {
                LorlarenBox.Show("Nova senha inserida não coincide com a confirmação", "Atenção", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // When IsNotNull rejects the current password box, the value compared below stays
            // string.Empty instead of being encrypted.
            string senhaAtual = string.Empty;
            if (Funcoes.IsNotNull(TxtSenhaAtual.Password))
            {
                senhaAtual = Funcoes.Encrypt(TxtSenhaAtual.Password);
            }

            // The check compares encrypted forms, so it relies on Funcoes.Encrypt giving the same
            // output each time for the same input.
            if (senhaAtual != Sessao.Current.Acesso.Usuario.Senha)
            {
                LorlarenBox.Show("Senha atual incorreta", "Atenção", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Close comes after the using block inside the lambda, so if AlterarSenha throws, the
            // connection is still disposed but the window stays open.
            FuncoesDesktop.ExecuteSafe(() =>
            {
                using (var ctx = new Conexao())
                {
                    var dal = new UsuarioDal(ctx);
                    dal.AlterarSenha(Sessao.Current.Acesso.Usuario, Funcoes.Encrypt(TxtSenhaNova.Password));
                }
                this.Close();
            });
        }
        #endregion

    }
}

/*
 * Modal dialog that collects an emitente, a série and a número to identify a freight document for
 * loading. The caller passes its view model in Tag. On load the window moves it to DataContext and
 * clears Tag, so Tag stays null unless the user confirms. Confirmation validates the fields and
 * returns a new ConhecimentoTransporte in Tag. Closing by Escape or otherwise leaves Tag null,
 * which the caller treats as cancelled. The emitente can be typed as an Id or CPF/CNPJ, or picked
 * with F3 or the button, and the chosen Pessoa is kept in TxtEmitenteId.Tag.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Implementação de tela para carregar um conhecimento
    /// </summary>
    public partial class ConhecimentoCarregar_Window : MetroWindow, IPantherWindow
    {
        #region Construtores

        ///<summary>
        ///Construtor padrão
        ///</summary>
        public ConhecimentoCarregar_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventos de Tela

        ///<summary>
        ///Evento de inicialização da tela
        ///</summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DataContext = Tag;
            // Clearing Tag here is what makes a null Tag mean cancelled once the dialog closes.
            Tag = null;

            FuncoesDesktop.SetarFoco(TxtEmitenteId);
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnInitialized(sender, e);
        }

        /// <summary>
        /// Evento de acionar um atalho na janela
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes without setting Tag, so the caller loads nothing.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        #endregion

        #region Eventos Auxiliares

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        #endregion

        #region Eventos

        private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            // Every missing field adds its own line, so the user sees all problems at once. The
            // emitente counts as filled if either the Id or the razão social text is present.
            StringBuilder sb = new StringBuilder();

            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (Lorlaren.Tools.Funcoes.IsNull(TxtEmitenteId.Text) && Lorlaren.Tools.Funcoes.IsNull(TxtEmitenteRazao.Text))
                {
                    sb.AppendLine("O emitente não foi preenchido");
                }

                if (Lorlaren.Tools.Funcoes.IsNull(TxtNumero.Text))
                {
                    sb.AppendLine("O número do Conhecimento não foi preenchido");
                }

                if (Lorlaren.Tools.Funcoes.IsNull(TxtSerie.Text))
                {
                    sb.AppendLine("A série do Conhecimento não foi preenchido");
                }

                var mensagem = sb.ToString().Trim();
                if (Lorlaren.Tools.Funcoes.IsNotNull(mensagem))
                {
                    // The exception ends the action before Tag is set or the window closes, and is
                    // handed to ExecuteSafe.
                    throw new ArgumentException(mensagem);
                }

                // Emitente comes from TxtEmitenteId.Tag, which only a lookup or the picker sets.
                // The typed text is not parsed here.
                Tag = new ConhecimentoTransporte { Emitente = (Pessoa)TxtEmitenteId.Tag, Serie = TxtSerie.Text, Numero = TxtNumero.Text};

                Close();
            });
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Lorlaren.Tools.Funcoes.IsNotNull(TxtEmitenteId.Text))
            {
                Pessoa pessoaEncontrada = null;

                using (Conexao conexao = new Conexao())
                {
                    // Same lookup order as in the editing screen: Id first when the text is only
                    // digits, then CPF/CNPJ when the OnlyNumber result has 11 or 14 characters.
                    if (Lorlaren.Tools.Funcoes.OnlyNumber(TxtEmitenteId.Text) == TxtEmitenteId.Text.Trim())
                    {
                        PessoaDal pessoaDal = new PessoaDal(conexao);
                        pessoaEncontrada = pessoaDal.Carregar(Lorlaren.Tools.Funcoes.StrToLongDef(TxtEmitenteId.Text, 0));
                    }

                    var cpfCnpj = Lorlaren.Tools.Funcoes.OnlyNumber(TxtEmitenteId.Text);

                    if (pessoaEncontrada == null)
                    {
                        if ((cpfCnpj.Length == 11 || cpfCnpj.Length == 14))
                        {
                            PessoaDal pessoaDal = new PessoaDal(conexao);
                            pessoaEncontrada = pessoaDal.Carregar(cpfCnpj);
                        }
                    }
                }

                if (pessoaEncontrada != null)
                {
                    if (!pessoaEncontrada.IsAtivo)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa",
                            "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // A match rewrites the field to the person's Id. For example, a typed CPF is
                    // replaced by that person's Id, and the razão social appears beside it.
                    TxtEmitenteId.Tag = pessoaEncontrada;
                    TxtEmitenteId.Text = pessoaEncontrada.Id.ToString();
                    TxtEmitenteRazao.Text = pessoaEncontrada.RazaoSocial;
                    return;
                }

                // With no match, the previous selection is cleared before the picker opens, so a
                // cancelled picker leaves no emitente.
                TxtEmitenteId.Tag = null;
                TxtEmitenteRazao.Text = string.Empty;
                BtnEmitente_Click(sender, e);

                //Caso volte nulo deve retornar o foco
                if (TxtEmitenteId.Tag == null)
                {
                    FuncoesDesktop.SetarFoco(TxtEmitenteId);
                    return;
                }
            }
            else
            {
                // An empty field clears both the stored person and the displayed razão social.
                TxtEmitenteId.Tag = null;
                TxtEmitenteRazao.Text = string.Empty;
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                BtnEmitente_Click(sender, e);
            }
        }

        private void BtnEmitente_Click(object sender, RoutedEventArgs e)
        {
            var window = new PessoaListagem_Window();
            // The picker is prefilled with the typed text. A selection fills the stored person,
            // the Id and the razão social together.
            window.TextoPesquisa = TxtEmitenteId.Text;
            window.ShowDialog();

            if (window.Tag != null)
            {
                var pessoa = (Pessoa)window.Tag;
                TxtEmitenteId.Tag = pessoa;
                TxtEmitenteId.Text = pessoa.Id.ToString();
                TxtEmitenteRazao.Text = pessoa.RazaoSocial;
            }
        }

        #endregion Eventos
    }
}

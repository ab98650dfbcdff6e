/*
 * Code-behind for a CRM form window whose DataContext is a Crm_ViewModel, writing the lookups the
 * user makes into its AtendimentoAlterando record. The client, responsible and obra text boxes
 * resolve their typed text to an entity when they lose focus, and fall back to Button_Click when
 * nothing is found. Button_Click is the shared path into the listing dialogs for buttons, the F3
 * key and F5. Each handler returns early when the DataContext is not a Crm_ViewModel or the model
 * reports IsBusy. Picking an obra also replaces the client with that obra's Pessoa.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for CrmCadastro_Window.xaml
    /// </summary>
    public partial class CrmCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public CrmCadastro_Window()
        {
            InitializeComponent();
        }

        #region [ Eventos ]

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in the client box as soon as the window is initialized.
            FuncoesDesktop.SetarFoco(TxtClienteId);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled up front and released below, so only F5 is swallowed and every other
            // key reaches the focused control.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // Button_Click only opens a dialog when this sender is one of the lookup buttons
                // or text boxes; for any other sender it does nothing.
                this.Button_Click(sender, e);
                return;
            }

            e.Handled = false;
        }

        #endregion

        #region [ IPantherWindow ]
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
        #endregion

        #region [ Eventos de Alteração de Objetos ]

        /// <summary>
        /// Resolves the client text in two tries: an all-digit text is first loaded as a numeric
        /// id, and if that finds no one, an 11 or 14 digit OnlyNumber form is loaded as a document
        /// number. For example, "12345678901" is tried as id 12345678901, then as an 11 digit
        /// document; text with separators skips the id try.
        /// </summary>
        private void TxtClienteId_LostFocus(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Crm_ViewModel;
            if (model == null || model.IsBusy)
            {
                return;
            }

            Pessoa entidade = null;

            // Text that IsNull reports as empty clears the client instead of searching.
            if (!Funcoes.IsNull(TxtClienteId.Text))
            {
                // One connection serves both lookups and is disposed before any message box or
                // dialog is shown.
                using (var conn = new Conexao())
                {
                    if (Funcoes.OnlyNumber(TxtClienteId.Text) == TxtClienteId.Text.Trim())
                    {
                        entidade = new PessoaDal(conn).Carregar(Funcoes.StrToLongDef(TxtClienteId.Text), CargaBusca.Simples);
                    }

                    var cpfCnpj = Funcoes.OnlyNumber(TxtClienteId.Text);
                    if (entidade == null)
                    {
                        if ((cpfCnpj.Length == 11) || (cpfCnpj.Length == 14))
                        {
                            entidade = new PessoaDal(conn).Carregar(cpfCnpj, CargaBusca.Simples);
                        }
                    }
                }

                if (entidade != null)
                {
                    // An inactive person only raises a warning, so the client already on the
                    // record stays as it was.
                    if (!entidade.IsAtivo)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        model.AtendimentoAlterando.Cliente = entidade;
                    }
                }
                else
                {
                    // Nothing matched, so the listing opens with the typed text as its search; if
                    // the record still has no client after it closes, focus is sent back to the
                    // box.
                    Button_Click(BtnCliente, e);
                    if (model.AtendimentoAlterando.Cliente == null)
                    {
                        FuncoesDesktop.SetarFoco(TxtClienteId);
                    }
                }
            }
            else
            {
                model.AtendimentoAlterando.Cliente = null;
            }
        }

        /// <summary>
        /// Same two-step id then document lookup as the client box, but writes to Responsavel.
        /// </summary>
        private void TxtResponsavelId_LostFocus(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Crm_ViewModel;
            if (model == null || model.IsBusy)
            {
                return;
            }

            Pessoa entidade = null;

            if (!Funcoes.IsNull(TxtResposnsavelId.Text))
            {
                using (var conn = new Conexao())
                {
                    if (Funcoes.OnlyNumber(TxtResposnsavelId.Text) == TxtResposnsavelId.Text.Trim())
                    {
                        entidade = new PessoaDal(conn).Carregar(Funcoes.StrToLongDef(TxtResposnsavelId.Text), CargaBusca.Simples);
                    }

                    var cpfCnpj = Funcoes.OnlyNumber(TxtResposnsavelId.Text);
                    if (entidade == null)
                    {
                        if (cpfCnpj.Length == 11 || cpfCnpj.Length == 14)
                        {
                            entidade = new PessoaDal(conn).Carregar(cpfCnpj, CargaBusca.Simples);
                        }
                    }
                }

                if (entidade != null)
                {
                    if (!entidade.IsAtivo)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        // Only active people reach the record; inactive ones leave Responsavel
                        // unchanged.
                        model.AtendimentoAlterando.Responsavel = entidade;
                    }
                }
                else
                {
                    // The listing opened here is limited to Funcionario people; focus returns to
                    // the box only when Responsavel is still null.
                    Button_Click(BtnResponsavel, e);
                    if (model.AtendimentoAlterando.Responsavel == null)
                    {
                        FuncoesDesktop.SetarFoco(TxtResposnsavelId);
                    }
                }
            }
            else
            {
                model.AtendimentoAlterando.Responsavel = null;
            }
        }

        /// <summary>
        /// Shared key handler for the lookup text boxes and combo boxes: F3 opens the sender's
        /// dialog and Delete clears the field bound to that sender.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var model = this.DataContext as Crm_ViewModel;
            if (model == null || model.IsBusy)
            {
                return;
            }

            // Set before the checks and reset wherever the key is not used, so ordinary typing
            // still reaches the control.
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == TxtClienteId)
                {
                    model.AtendimentoAlterando.Cliente = null;
                }
                else if (sender == CmbSucesso)
                {
                    model.AtendimentoAlterando.Sucesso = null;
                }
                else if (sender == TxtResposnsavelId)
                {
                    model.AtendimentoAlterando.Responsavel = null;
                }
                else if (sender == CmbTipo)
                {
                    model.AtendimentoAlterando.Tipo = null;
                }
                else if (sender == TxtObraId)
                {
                    model.AtendimentoAlterando.Obra = null;
                }
                else
                {
                    // Delete on a sender with no field here stays unhandled, so it keeps deleting
                    // text as usual.
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = false;
            }

            // Runs after F3 or Delete even when Delete was left unhandled above.
            if (Funcoes.IsIn(e.Key, Key.F3, Key.Delete) && sender is UIElement)
            {
                FuncoesDesktop.AtualizarElemento(sender as UIElement);
            }
        }

        /// <summary>
        /// Picks the dialog by sender, so a button and its text box share one branch, and passes
        /// the box's current text as the search. A null Tag after the dialog closes means nothing
        /// was chosen and the record keeps its current value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Crm_ViewModel;
            if (model == null || model.IsBusy)
            {
                return;
            }

            if (sender == BtnCliente || sender == TxtClienteId)
            {
                var listagem = new PessoaListagem_Window();
                listagem.TextoPesquisa = TxtClienteId.Text;
                // Client search lists only Cliente people and only active ones.
                listagem._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                listagem.SomenteAtivos = true;

                listagem.ShowDialog();

                if (listagem.Tag != null)
                {
                    model.AtendimentoAlterando.Cliente = (Pessoa)listagem.Tag;
                }
            }
            else if (sender == BtnResponsavel || sender == TxtResposnsavelId)
            {
                var listagem = new PessoaListagem_Window();
                listagem.TextoPesquisa = TxtResposnsavelId.Text;
                // Responsible search lists only active Funcionario people.
                listagem._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Funcionario;
                listagem.SomenteAtivos = true;

                listagem.ShowDialog();

                if (listagem.Tag != null)
                {
                    model.AtendimentoAlterando.Responsavel = (Pessoa)listagem.Tag;
                }
            }
            else if (sender == BtnObra || sender == TxtObraId)
            {
                var listagem = new ObraListagem_Window();
                listagem.TextoPesquisa = TxtObraId.Text;
                listagem.ShowDialog();

                if (listagem.Tag != null)
                {
                    model.AtendimentoAlterando.Obra = (Obra)listagem.Tag;
                    // Choosing an obra overwrites the client with the obra's Pessoa, even if a
                    // different client was set before.
                    model.AtendimentoAlterando.Cliente = (listagem.Tag as Obra).Pessoa;
                }
            }
        }

        /// <summary>
        /// Unlike the people boxes there is no document fallback: only an all-digit text is loaded
        /// by id, and any other text goes straight to the obra listing.
        /// </summary>
        private void TxtObraId_LostFocus(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as Crm_ViewModel;
            if (model == null || model.IsBusy)
            {
                return;
            }

            Obra entidade = null;

            if (!Funcoes.IsNull(TxtObraId.Text))
            {
                using (var conn = new Conexao())
                {
                    if (Funcoes.OnlyNumber(TxtObraId.Text) == TxtObraId.Text.Trim())
                    {
                        entidade = new ObraDal(conn).Carregar(Funcoes.StrToLongDef(TxtObraId.Text));
                    }
                }

                if (entidade != null)
                {
                    model.AtendimentoAlterando.Obra = entidade;
                    // Setting the obra by id also replaces the client, matching what the dialog
                    // path does.
                    model.AtendimentoAlterando.Cliente = entidade.Pessoa;
                }
                else
                {
                    Button_Click(BtnObra, e);
                    // Focus returns to the box only if the dialog left the record without an obra.
                    if (model.AtendimentoAlterando.Obra == null)
                    {
                        FuncoesDesktop.SetarFoco(TxtObraId);
                    }
                }
            }
            else
            {
                // Clearing the text clears the obra but leaves the client that came with it.
                model.AtendimentoAlterando.Obra = null;
            }
        }

        #endregion
    }
}

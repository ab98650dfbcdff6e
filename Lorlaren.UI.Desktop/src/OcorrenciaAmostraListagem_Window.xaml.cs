/*
 * Lists sample occurrences under filters and runs actions on the selected row. On start it can
 * narrow the filters to a sample passed through PantherTabs.LastTag, then runs InicializarCommand,
 * and its success chains into PesquisarCommand. New and edit open OcorrenciaAmostraCadastro_Window
 * as a tab and record the tab's uuid in AbasAguardando; when PantherTabs reports that tab closed,
 * the search runs again. AntesExecutarComando asks for confirmation before a status change or
 * deletion and can cancel it. DepoisExecutarComando reports the result and refreshes the list.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class OcorrenciaAmostraListagem_Window : MetroWindow, IPantherWindow
    {
        public OcorrenciaAmostraListagem_Window()
        {
            this.InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = new OcorrenciaAmostra_ViewModel();
            contexto.AntesExecutarComando += new EventHandler<EventArgs>(AntesExecutarComando);
            contexto.DepoisExecutarComando += new EventHandler<EventArgs>(DepoisExecutarComando);

            // The list must exist before AbrirCadastro adds to it or AoFecharUmaAba reads it.
            AbasAguardando = new List<string>();
            // Every tab closed through PantherTabs reaches this window; AoFecharUmaAba filters the
            // events by uuid.
            PantherTabs.Instancia.AoFecharUmaAba += new EventHandler<EventArgs>(AoFecharUmaAba);

            // When opened for a specific sample, the status and date filters are cleared so all of
            // that sample's occurrences match, and the title names the sample by Id and name.
            if (PantherTabs.Instancia.LastTag is Produto amostra)
            {
                contexto.FiltroAmostra = amostra;
                contexto.FiltroStatus = null;
                contexto.FiltroDataI = null;
                contexto.FiltroDataF = null;
                this.Title = $"Ocorrências - {amostra.Id} {amostra.Nome}";
            }

            this.DataContext = contexto;
            contexto.InicializarCommand.Execute(null);

            // Only LastTag is emptied; this window never reads LastTag2.
            PantherTabs.Instancia.LastTag = null;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;

            // Same handled pattern as the edit window: only F5 is consumed, and it reruns the
            // search.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                contexto.PesquisarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // Texto carries the uuid of the closed tab. Only tabs this window opened trigger a
            // search, and each uuid is removed afterwards, so it causes at most one refresh.
            string uuid = ((PantherEventArgs)e).Texto;
            if (AbasAguardando.Contains(uuid))
            {
                OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
                contexto.PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);
            }
        }

        /// <summary>
        /// Any answer other than Yes sets ComandoCancelado, and DepoisExecutarComando then returns
        /// without a message.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja excluir a ocorrência Id {contexto.OcorrenciaSelecionada.Id}?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (contexto.ComandoExecutado == contexto.AlterarStatusCommand)
            {
                // StatusDestino was set by PrepararAlterarStatus in ExecutarAlterarStatus just
                // before the command ran. Reopening warns that the recorded conclusion will be
                // erased.
                if (contexto.StatusDestino == OcorrenciaAmostraStatus.Aberto)
                {
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Deseja reabrir a ocorrência Id {contexto.OcorrenciaSelecionada.Id}? A conclusão registrada será apagada.", "Reabrir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
                else
                {
                    // Any destination other than Resolvido is labelled "Cancelar". For example,
                    // Cancelado on Id 7 asks "Deseja cancelar a ocorrência Id 7?" under the title
                    // "Cancelar".
                    string nome = contexto.StatusDestino == OcorrenciaAmostraStatus.Resolvido ? "Resolver" : "Cancelar";
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Deseja {nome.ToLower()} a ocorrência Id {contexto.OcorrenciaSelecionada.Id}?", nome, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)sender;
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // A successful initialization runs the first search at once.
            if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                contexto.PesquisarCommand.Execute(null);
            }
            else if (contexto.ComandoExecutado == contexto.AlterarStatusCommand || contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Status changes and deletions report the view model's reply, then refresh the
                // list so the row shows its new state or disappears.
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                contexto.PesquisarCommand.Execute(null);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;

            if (contexto.IsBusy)
            {
                return;
            }

            // Unlike the edit window, the chosen product becomes the sample filter directly, with
            // no reload or sample check here.
            if (sender == BtnAmostra || sender == TxtAmostra)
            {
                ProdutoListagem_Window janela = new ProdutoListagem_Window();
                janela.SomenteAmostras = true;
                janela.ShowDialog();
                if (janela.Tag is Produto produto)
                {
                    contexto.FiltroAmostra = produto;
                }
            }
            else if (sender == BtnNovo)
            {
                AbrirCadastro(null);
            }
            else if (sender == BtnAlterar)
            {
                // Editing needs a selected row with a positive Id; a null selection makes the
                // comparison false, so the click does nothing.
                if (!(contexto.OcorrenciaSelecionada?.Id > 0))
                {
                    return;
                }

                AbrirCadastro(contexto.OcorrenciaSelecionada);
            }
            else if (sender == BtnResolver)
            {
                ExecutarAlterarStatus(contexto, OcorrenciaAmostraStatus.Resolvido);
            }
            else if (sender == BtnCancelarOcorrencia)
            {
                ExecutarAlterarStatus(contexto, OcorrenciaAmostraStatus.Cancelado);
            }
            else if (sender == BtnReabrir)
            {
                ExecutarAlterarStatus(contexto, OcorrenciaAmostraStatus.Aberto);
            }
            else if (sender == BtnExcluir)
            {
                // Deletion checks only that a row is selected; its Id is not checked here.
                if (contexto.OcorrenciaSelecionada is null)
                {
                    return;
                }

                contexto.ExcluirCommand.Execute(null);
            }
        }

        /// <summary>
        /// Uses the same guard as editing, then records the destination before running the command,
        /// so the confirmation in AntesExecutarComando can read StatusDestino.
        /// </summary>
        private void ExecutarAlterarStatus(OcorrenciaAmostra_ViewModel contexto, OcorrenciaAmostraStatus destino)
        {
            if (!(contexto.OcorrenciaSelecionada?.Id > 0))
            {
                return;
            }

            contexto.PrepararAlterarStatus(destino);
            contexto.AlterarStatusCommand.Execute(null);
        }

        private void AbrirCadastro(OcorrenciaAmostra ocorrencia)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;

            // Chooses the tag handed to the edit window. An existing occurrence opens for editing.
            // With no occurrence and a filter sample with a positive Id, a new occurrence starts
            // with that sample. Otherwise null opens a blank new occurrence.
            object tagAba = ocorrencia;

            if (ocorrencia is null)
            {
                if (contexto.FiltroAmostra?.Id > 0)
                {
                    tagAba = contexto.FiltroAmostra;
                }
            }

            // The returned uuid is recorded so that closing this tab triggers a search in
            // AoFecharUmaAba.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaAmostraCadastro_Window), "Ocorrência de Amostra", tagAba, true);
            AbasAguardando.Add(uuid);
        }

        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
            // Double-click opens the selected row only when PermiteAlterar allows it. With no
            // selection, AbrirCadastro receives null and opens a new occurrence.
            if (contexto.IsBusy || !contexto.PermiteAlterar)
            {
                return;
            }

            AbrirCadastro(contexto.OcorrenciaSelecionada);
        }

        private void TxtAmostra_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
            if (contexto.IsBusy)
            {
                return;
            }

            if (e.Key == Key.F3)
            {
                Button_Click(BtnAmostra, e);
            }
            else if (e.Key == Key.Delete)
            {
                // Delete clears the sample filter to null, unlike the edit window, which puts in a
                // blank Produto.
                contexto.FiltroAmostra = null;
            }
        }

        private void CmbEmpresa_KeyDown(object sender, KeyEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
            if (contexto.IsBusy)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                // Delete on each filter combo box clears that filter to null; the search is not
                // rerun until requested.
                contexto.FiltroEmpresa = null;
            }
        }

        private void CmbStatus_KeyDown(object sender, KeyEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
            if (contexto.IsBusy)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                contexto.FiltroStatus = null;
            }
        }

        private void CmbTipo_KeyDown(object sender, KeyEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
            if (contexto.IsBusy)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                contexto.FiltroTipo = null;
            }
        }
    }
}

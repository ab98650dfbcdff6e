/*
 * Edits one sample occurrence, either in a tab or as a standalone window. OnInitialized builds the
 * view model and takes its starting data from the shared PantherTabs slots LastTag and LastTag2,
 * then empties them. DepoisExecutarComando reacts to each finished command: it reports failures,
 * aligns the company after initialization and closes the tab or window after a save. The sample
 * field is loaded and checked through CarregarAmostra, which both the picker dialog and the text
 * box's lost-focus handler call. _idAmostraCarregada remembers the last loaded id, so leaving the
 * field unchanged does not query the database again.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class OcorrenciaAmostraCadastro_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the sample product last accepted by CarregarAmostra or read at startup; 0 means no
        /// sample. TextBox_LostFocus compares the typed id with it to decide whether a lookup is
        /// needed.
        /// </summary>
        long _idAmostraCarregada = 0;

        public OcorrenciaAmostraCadastro_Window()
        {
            this.InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = new OcorrenciaAmostra_ViewModel();
            contexto.AntesExecutarComando += new EventHandler<EventArgs>(AntesExecutarComando);
            contexto.DepoisExecutarComando += new EventHandler<EventArgs>(DepoisExecutarComando);

            // Editing mode is switched on only when the opener stored the boolean true in
            // LastTag2; any other value leaves the view model's default.
            if (PantherTabs.Instancia.LastTag2 is bool editando && editando)
            {
                contexto.IsEditando = true;
            }

            // An existing occurrence is wrapped in a new OcorrenciaAmostra built from it. A
            // Produto instead starts a new occurrence with that sample already filled in, which is
            // how the listing opens a new record for its filtered sample.
            if (PantherTabs.Instancia.LastTag is OcorrenciaAmostra ocorrencia)
            {
                contexto.OcorrenciaSelecionada = new OcorrenciaAmostra(ocorrencia);
            }
            else if (PantherTabs.Instancia.LastTag is Produto amostra)
            {
                contexto.OcorrenciaSelecionada = new OcorrenciaAmostra()
                {
                    Amostra = amostra,
                };
            }

            // Seeding from the starting sample means a lost focus with no change returns early
            // instead of reloading.
            _idAmostraCarregada = contexto.OcorrenciaSelecionada.Amostra?.Id ?? 0;

            this.DataContext = contexto;
            contexto.InicializarCommand.Execute(null);

            // Both slots are emptied after reading, so the next window opened through PantherTabs
            // does not pick up these values.
            PantherTabs.Instancia.LastTag = null;
            PantherTabs.Instancia.LastTag2 = null;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;

            // The key is marked handled up front, and the final branch resets it, so keys other
            // than Escape and the allowed F5 still reach the focused control.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                // Escape goes through the cancel button's path, including its IsBusy check.
                Button_Click(BtnCancelar, e);
            }
            else if (e.Key == Key.F5 && contexto.PermiteSalvar)
            {
                // F5 saves only while PermiteSalvar allows it; otherwise the key falls through
                // unhandled.
                contexto.SalvarCommand.Execute(null);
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

        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {

        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)sender;

            // A cancelled command shows nothing and changes nothing.
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                // Replaces the loaded company with the item of the same Id from contexto.Empresas,
                // so the value is an element of that list. If no item matches, FirstOrDefault
                // gives the default value.
                if (contexto.OcorrenciaSelecionada.Empresa?.Id > 0)
                {
                    contexto.OcorrenciaSelecionada.Empresa = contexto.Empresas.FirstOrDefault(x => x.Id == contexto.OcorrenciaSelecionada.Empresa.Id);
                }
                // Command availability is refreshed at Background priority on the UI dispatcher
                // after initialization.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    contexto.CanExecuteAllCommands();
                }));
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // After a successful save, a window hosted in a tab (AbaUuid set) closes its tab
                // through PantherTabs; otherwise the window closes itself.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (Funcoes.IsNotNull(AbaUuid))
                    {
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }
                    else
                    {
                        this.Close();
                    }
                }));
            }
        }

        /// <summary>
        /// Shared by the cancel button, the sample button and the sample text box; every click is
        /// ignored while the view model is busy.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;

            if (contexto.IsBusy)
            {
                return;
            }

            if (sender == BtnCancelar)
            {
                if (Funcoes.IsNotNull(AbaUuid))
                {
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }
                else
                {
                    this.Close();
                }
            }
            else if (sender == BtnAmostra || sender == TxtAmostra)
            {
                // The sample picker opens only in editing mode.
                if (!contexto.IsEditando)
                {
                    return;
                }

                ProdutoListagem_Window janela = new ProdutoListagem_Window();
                janela.SomenteAmostras = true;
                janela.ShowDialog();
                // The picker returns its choice through Tag. A chosen product is reloaded by id so
                // that CarregarAmostra can check that it exists and is a sample.
                if (janela.Tag is Produto produto)
                {
                    CarregarAmostra(contexto, produto.Id);
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
            if (contexto.IsBusy || !contexto.IsEditando)
            {
                return;
            }

            if (e.Key == Key.F3)
            {
                Button_Click(BtnAmostra, e);
            }
            else if (e.Key == Key.Delete)
            {
                // Delete puts in a blank Produto rather than null. _idAmostraCarregada is left
                // unchanged, so the next lost focus compares the blank product's Id with it.
                contexto.OcorrenciaSelecionada.Amostra = new Produto();
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            OcorrenciaAmostra_ViewModel contexto = (OcorrenciaAmostra_ViewModel)this.DataContext;
            if (contexto.IsBusy || !contexto.IsEditando)
            {
                return;
            }

            if (sender != TxtAmostra)
            {
                return;
            }

            // Example: with 12 loaded, typing 15 gives 15 ≠ 12 and 15 > 0, so sample 15 is loaded.
            // Typing 12 again returns at once. A cleared id of 0 only resets _idAmostraCarregada
            // without a lookup.
            long id = contexto.OcorrenciaSelecionada.Amostra?.Id ?? 0;

            if (id == _idAmostraCarregada)
            {
                return;
            }
            else if (id > 0)
            {
                CarregarAmostra(contexto, id);
            }
            else
            {
                _idAmostraCarregada = 0;
            }
        }

        /// <summary>
        /// Reads the product in its own Conexao inside FuncoesDesktop.ExecuteSafe. When the product
        /// is missing or not marked as a sample, a message is shown and the field is reset to a
        /// blank Produto with _idAmostraCarregada set to 0. On success, the product and its id are
        /// both stored.
        /// </summary>
        private void CarregarAmostra(OcorrenciaAmostra_ViewModel contexto, long id)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                using (Conexao conexao = new Conexao())
                {
                    Produto produto = new ProdutoDal(conexao).Carregar(id, CargaBusca.Simples);
                    if (produto is null)
                    {
                        LorlarenMessageBox.LorlarenBox.Show($"Produto Id {id} não encontrado", "Produto não encontrado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        contexto.OcorrenciaSelecionada.Amostra = new Produto();
                        _idAmostraCarregada = 0;
                        return;
                    }
                    if (!produto.IsAmostra)
                    {
                        LorlarenMessageBox.LorlarenBox.Show($"O produto {produto.Nome} não está marcado como amostra", "Produto inválido", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        contexto.OcorrenciaSelecionada.Amostra = new Produto();
                        _idAmostraCarregada = 0;
                        return;
                    }
                    contexto.OcorrenciaSelecionada.Amostra = produto;
                    _idAmostraCarregada = produto.Id;
                }
            });
        }
    }
}

/*
 * Shows the analysis of a sale taken from the Venda that PantherTabs holds in LastTag, and keeps
 * its cost, sale and margin totals up to date. OnInitialized builds the VendaAnalise_ViewModel,
 * hooks its before and after command events and runs CarregarCommand, and F5 runs SalvarCommand.
 * AntesExecutarComando asks for confirmation on delete and apply; for apply it also requires a
 * saved analysis and a sale that is still pending in the database. After a successful delete or
 * apply, DepoisExecutarComando shows a message and closes this tab. Grid changes recompute totals
 * through AtualizarTotais, and editing the provisional sale value recomputes the provisional
 * margins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Core = Lorlaren.Core.Model;
using Dal = Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Lorlaren.Business;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using MahApps.Metro.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para VendaAnalise_Window.xaml
    /// </summary>
    public partial class VendaAnalise_Window : MetroWindow, IPantherWindow
    {
        public VendaAnalise_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The view model must exist and its events be hooked before CarregarCommand runs;
            // LastTag is cast to Venda, so any other type there throws.
            this.DataContext = new VendaAnalise_ViewModel();

            (this.DataContext as VendaAnalise_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as VendaAnalise_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            (this.DataContext as VendaAnalise_ViewModel).CarregarCommand.Execute((Core.Model.Venda)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            VendaAnalise_ViewModel vm = (VendaAnalise_ViewModel)this.DataContext;

            // Only F5 is consumed; other keys get Handled reset to false.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                vm.SalvarCommand.Execute(null);
                return;
            }

            e.Handled = false;
            return;
        }

        /// <summary>
        /// Nothing to do on tab close, since this window adds nothing to AbasAguardando.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            VendaAnalise_ViewModel vm = (VendaAnalise_ViewModel)sender;

            // A command already marked cancelled skips every check below.
            if (vm.ComandoCancelado)
            {
                return;
            }

            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if (!vm.ComandoCancelado)
                {
                    vm.ComandoCancelado = (LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir a análise completa?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes);

                    return;
                }
            }
            else if (vm.ComandoExecutado == vm.AplicarCommand)
            {
                if (!vm.ComandoCancelado)
                {
                    // Apply asks first; the saved-analysis and pending-status checks below still
                    // run and can also cancel it.
                    vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja aplicar a análise completa?", "Aplicar análise", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }

                // Id 0 means the analysis has not been saved yet.
                if (vm.AnaliseSelecionada?.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Favor salvar a análise antes de aplicar", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                    return;
                }

                using (Dal.Conexao conn = new Dal.Conexao())
                {
                    // Replaces the analysis's sale with a full copy loaded from the database, so
                    // the status check below uses the stored state.
                    vm.AnaliseSelecionada.Venda = new Dal.VendaDal(conn).Carregar(vm.AnaliseSelecionada.Venda.IdEmpresa, vm.AnaliseSelecionada.Venda.Id, Core.Model.CargaBusca.Completa);
                }

                // Only pending sales or quotes may receive the analysis.
                if (vm.AnaliseSelecionada.Venda.Status != Core.Model.StatusVenda.Pendente)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Análise não pode ser aplicada em venda/orçamento que não estão pendentes", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                    return;
                }
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            VendaAnalise_ViewModel vm = (VendaAnalise_ViewModel)sender;

            // Cancelled commands end silently, and failures show RespostaComando as a warning.
            if (vm.ComandoCancelado)
            {
                return;
            }

            if (!vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                // Dispatcher.Invoke at Background priority lets higher-priority pending dispatcher
                // work finish before the message is shown and the tab is closed through this
                // window's AbaUuid.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                      new Action(() => {
                    LorlarenMessageBox.LorlarenBox.Show("Análise excluída com sucesso", "Exclusão", MessageBoxButton.OK, MessageBoxImage.Warning);
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }));
            }
            else if (vm.ComandoExecutado == vm.AplicarCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                      new Action(() => {
                    // The sale's own tab is not reloaded here, hence the message asking the user
                    // to load it again.
                    LorlarenMessageBox.LorlarenBox.Show("Análise aplicada com sucesso, carregue a venda/orçamento base novamente para ver as alterações!", "Aplicando Valores", MessageBoxButton.OK, MessageBoxImage.Warning);
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }));
            }
        }

        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AtualizarTotais();
        }

        /// <summary>
        /// Totals come from summing every item. Cost 80 and sale 100 give a margin of
        /// (100-80)/100*100 = 20 %. A zero sale total gives a margin of 0 instead of dividing by
        /// zero, and with no items nothing is updated.
        /// </summary>
        private void AtualizarTotais()
        {
            VendaAnalise_ViewModel vm = (VendaAnalise_ViewModel)this.DataContext;

            if (vm == null || vm.AnaliseSelecionada == null || !vm.AnaliseSelecionada.Itens.Any())
            {
                return;
            }

            decimal custo = vm.AnaliseSelecionada.Itens.Sum(x => x.TotalCusto);
            decimal venda = vm.AnaliseSelecionada.Itens.Sum(x => x.Total);

            decimal margem = venda != 0 ? ((venda - custo) / venda) * 100 : 0;

            // C4 and N4 show four decimal places, with currency formatted for the current culture.
            LblTotalVenda.Text = venda.ToString("C4");
            LblMediaMargem.Text = string.Format("{0:N4} %", margem);
            LblTotalCusto.Text = custo.ToString("C4");

            // Provisional values are filled only when unset (sale 0, margin not positive), so a
            // value the user typed is kept.
            if (vm.AnaliseSelecionada.ValorVendaProvisorio == 0)
            {
                vm.AnaliseSelecionada.ValorVendaProvisorio = venda;
            }

            if (vm.AnaliseSelecionada.MediaMargemProvisoria <= 0)
            {
                vm.AnaliseSelecionada.MediaMargemProvisoria = margem;
            }
        }

        /// <summary>
        /// Recomputes from the typed provisional sale value; zero cost or zero value returns early,
        /// avoiding a division by zero.
        /// </summary>
        private void TxtValorProvisorio_LostFocus(object sender, RoutedEventArgs e)
        {
            VendaAnalise_ViewModel vm = (VendaAnalise_ViewModel)this.DataContext;

            if (vm == null || vm.AnaliseSelecionada == null || !vm.AnaliseSelecionada.Itens.Any())
            {
                return;
            }

            decimal custo = vm.AnaliseSelecionada.Itens.Sum(x => x.TotalCusto);
            decimal venda = vm.AnaliseSelecionada.ValorVendaProvisorio;

            if (custo == 0 || venda == 0)
            {
                return;
            }

            // This margin is over cost, unlike AtualizarTotais, which divides by the sale. Cost 80
            // and value 100 give margem 25 and bruto 80, while AtualizarTotais shows 20 for the
            // same numbers.
            decimal margem = ((venda / custo) - 1) * 100;
            decimal bruto  = (custo / venda) * 100;

            vm.AnaliseSelecionada.MediaMargemProvisoria = margem;
            vm.AnaliseSelecionada.MargemLucroBruto = bruto;
        }

        /// <summary>
        /// RowEditEnding is raised before the edited row is committed, so the totals are recomputed
        /// a second later on a pool thread. Dispatcher.Invoke brings the call back to the UI
        /// thread, which AtualizarTotais needs because it writes to labels.
        /// </summary>
        private void GradeResultado_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            System.Threading.Tasks.Task.Run(async () => {
                await System.Threading.Tasks.Task.Delay(1000);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                      new Action(() => {
                    AtualizarTotais();
                }));
            });
        }
    }
}

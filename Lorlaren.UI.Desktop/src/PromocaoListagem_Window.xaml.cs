/*
 * Lists promotions, either inside a tab (AbaUuid set) with register, alter and delete actions, or
 * as a selection dialog (AbaUuid empty) that hands the chosen promotion back through Tag.
 * OnInitialized creates the Promocao_ViewModel and hooks its before/after command events, so each
 * search remembers the selected promotion and reselects it afterwards, and each delete is
 * confirmed and followed by a new search. Tabs opened for registering or altering are kept in
 * AbasAguardando, and the list is searched again when one of them closes. Printing reloads the
 * promotion in full and sends it to a report, viewer tab or email tab.
 */
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Linq;
using System.Windows;
using Lorlaren.UI.ViewModel;
using Lorlaren.UI.Desktop.Window;
using LorlarenMessageBox;
using System.Windows.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Lorlaren.Business;
using Lorlaren.Core.Model;

namespace Lorlaren.UI.Desktop.Window
{
	public partial class PromocaoListagem_Window : IPantherWindow
	{
		/// <summary>
		/// Must be set before OnInitialized: a non-empty value becomes the view model's name filter
		/// and runs a search at once.
		/// </summary>
		public string TextoPesquisa { get; set; }

		/// <summary>
		/// Id of the promotion selected before a search, or -1 for none; written by
		/// AntesExecutarComando and read by DepoisExecutarComando to restore the selection.
		/// </summary>
		private int _PromocaoId = -1;
		
		public PromocaoListagem_Window()
		{
			InitializeComponent();
		}

		public void OnInitialized(object sender, RoutedEventArgs e)
		{
			// An empty AbaUuid means selection mode, where only Selecionar and Sair show; in a tab
			// only Cadastrar, Alterar and Excluir show.
			BtnCadastrar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
			BtnAlterar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
			BtnExcluir.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
			BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
			BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
			FuncoesDesktop.SetarFoco(TxtPesquisa);

			// Every handler below casts DataContext to Promocao_ViewModel, so this must run before
			// any of them.
			DataContext = new Promocao_ViewModel();
			(DataContext as Promocao_ViewModel).AntesExecutarComando += AntesExecutarComando;
			(DataContext as Promocao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

			// BtnCadastrar_Click adds to this list, so it depends on OnInitialized having run
			// first.
			AbasAguardando = new System.Collections.Generic.List<string>();

			// Only a user without alter permission but with view permission sees the alter button
			// relabelled as Visualizar; it still opens the same registration tab.
			if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPromocaoAlterar))
				if (Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPromocaoVisualizar))
				{
					BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.AccountSearch;
					BtnAlterar_Texto.Text = "Visualizar";
				}

			// Removed again in AoFecharUmaAba once this window's own tab closes.
			PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

			(DataContext as Promocao_ViewModel).NomeFiltro = TextoPesquisa;
			if (!Funcoes.IsNull(TextoPesquisa))
				(DataContext as Promocao_ViewModel).PesquisarCommand.Execute(null);
		}

		#region INPUT/OUTPUT

		public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Assumes the key is consumed; the final else sets it back to false so other keys keep
			// their default handling.
			e.Handled = true;

			// F5 passes BtnCadastrar as sender, so the guard in BtnCadastrar_Click ignores it
			// while that button is hidden, as in selection mode.
			if (e.Key == System.Windows.Input.Key.F5)
				BtnCadastrar_Click(BtnCadastrar, e);
			else if (e.Key == System.Windows.Input.Key.F6 && BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
				BtnSelecionar_Click(BtnSelecionar, e);
			else if (e.Key == System.Windows.Input.Key.Escape && BtnSair.IsEnabled && BtnSair.IsVisible)
				BtnSair_Click(BtnSair, e);
			else
				e.Handled = false;
		}

		#endregion

		#region IPantherWindow Members

		/// <summary>
		/// Obtém ou define a Aba na qual esta window está contida.
		/// </summary>
		public string AbaUuid { get; set; }

		public System.Collections.Generic.List<string> AbasAguardando { get; set; }

		/// <summary>
		/// When this window's own tab closes it unsubscribes and stops; when a tab it opened closes
		/// it searches again, which restores the selection through the command hooks, and forgets
		/// that uuid.
		/// </summary>
		public void AoFecharUmaAba(object sender, EventArgs e)
		{
			if ((e as PantherEventArgs).Texto == AbaUuid)
			{
				PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
				return;
			}
			string uuid = (e as PantherEventArgs).Texto;

			if (AbasAguardando.Contains(uuid))
			{
				(DataContext as Promocao_ViewModel).PesquisarCommand.Execute(null);
				AbasAguardando.Remove(uuid);
				FuncoesDesktop.SetarFoco(TxtPesquisa);
			}
		}

		#endregion

		#region Eventos

		/// <summary>
		/// Runs before each view model command and can set ComandoCancelado, which
		/// DepoisExecutarComando reads as well.
		/// </summary>
		private void AntesExecutarComando(object sender, EventArgs e)
		{
			Promocao_ViewModel viewModel = (sender as Promocao_ViewModel);

			if ((viewModel as Base_ViewModel).ComandoExecutado == viewModel.ExcluirCommand)
			{
				if (viewModel.PromocaoSelecionada == null || viewModel.PromocaoSelecionada.Id == 0)
				{
					LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
					(viewModel as Base_ViewModel).ComandoCancelado = true;
				}

				// The confirmation is asked only when no earlier check cancelled; any answer other
				// than Yes cancels the delete.
				if (!(viewModel as Base_ViewModel).ComandoCancelado)
					(viewModel as Base_ViewModel).ComandoCancelado = (LorlarenBox.Show("Você realmente deseja excluir este registro \"" + viewModel.PromocaoSelecionada.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes);
			}
			else if ((viewModel as Base_ViewModel).ComandoExecutado == viewModel.PesquisarCommand)
			{
				// Example: with Id 7 selected, 7 is stored and the selection cleared, so after the
				// search the row with Id 7 is selected again if it is still listed.
				_PromocaoId = -1;

				if (viewModel.PromocaoSelecionada?.Id > 0)
					_PromocaoId = viewModel.PromocaoSelecionada.Id;

				viewModel.PromocaoSelecionada = null;
			}
		}

		private void DepoisExecutarComando(object sender, EventArgs e)
		{
			Promocao_ViewModel viewModel = (sender as Promocao_ViewModel);

			if ((viewModel as Base_ViewModel).ComandoExecutado == viewModel.ExcluirCommand)
			{
				// The error shows only when the delete went ahead and failed; any delete that was
				// not cancelled, successful or not, is followed by a new search.
				if (!(viewModel as Base_ViewModel).ComandoCancelado && !(viewModel as Base_ViewModel).Sucesso)
					LorlarenBox.Show((viewModel as Base_ViewModel).RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);

				if (!(viewModel as Base_ViewModel).ComandoCancelado)
					viewModel.PesquisarCommand.Execute(null);
			}
			else if ((viewModel as Base_ViewModel).ComandoExecutado == viewModel.PesquisarCommand)
			{
				// If the remembered id is no longer in the list, Find yields null and nothing
				// stays selected; with no remembered id the first row is chosen.
				if (_PromocaoId != -1)
					viewModel.PromocaoSelecionada = viewModel.Promocoes.Find(cid => cid.Id == _PromocaoId);
				else if (viewModel.Promocoes.Any())
					viewModel.PromocaoSelecionada = viewModel.Promocoes.First();
			}
		}

		/// <summary>
		/// In selection mode a double click returns the row; otherwise it loads the selected
		/// promotion's items with CargaBusca.Grade and opens the product panel.
		/// </summary>
		private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
				BtnSelecionar_Click(sender, e);
			else
			{
				if ((DataContext as Promocao_ViewModel).PromocaoSelecionada != null)
				{
					using (Conexao conexao = new Conexao())
						(DataContext as Promocao_ViewModel).PromocaoSelecionada.Itens = new PromocaoItemDal(conexao).Listar((DataContext as Promocao_ViewModel).PromocaoSelecionada, CargaBusca.Grade);
					GradeItens.Items.Refresh();
					PanelProdutos.IsOpen = true;
				}
			}

		}

		/// <summary>
		/// Any change of row closes the panel so it never shows items of a different promotion.
		/// </summary>
		private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			PanelProdutos.IsOpen = false;
		}
		#endregion

		#region Click

		private void TxtPesquisa_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Ctrl+Enter moves from the search box into the grid, selecting the first row when
			// none is selected.
			if (e.Key == System.Windows.Input.Key.Return && e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control && GradeResultado.Items.Count > 0)
			{
				if (GradeResultado.SelectedItem == null)
					GradeResultado.SelectedItem = GradeResultado.Items[0];

				GradeResultado.Focus();
				GradeResultado.CurrentCell = new System.Windows.Controls.DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
				GradeResultado.BeginEdit();
				GradeResultado.CommitEdit();

				e.Handled = true;
			}
		}

		/// <summary>
		/// Shared with the alter button: only that sender passes the selected promotion, while a
		/// null object opens an empty registration.
		/// </summary>
		private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
		{
			// Lets the F5 shortcut pass through the same visibility and enabled checks as a real
			// click.
			if (sender is Button && (!(sender as Button).IsEnabled || !(sender as Button).IsVisible))
				return;

			Promocao_ViewModel viewModel = this.DataContext as Promocao_ViewModel;
			Promocao objeto = null;

			if (sender == BtnAlterar)
			{
				objeto = viewModel.PromocaoSelecionada;
				if (objeto == null || objeto.Id == 0)
				{
					LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}

			string uuid = PantherTabs.Instancia.AbrirAba(typeof(PromocaoCadastro_Window), null, objeto);
			// Keeping the uuid makes AoFecharUmaAba search again when that tab closes.
			AbasAguardando.Add(uuid);
		}

		private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
		{
			Promocao objeto = (this.DataContext as Promocao_ViewModel).PromocaoSelecionada;

			if (objeto == null || objeto.Id == 0)
			{
				LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// The caller reads Tag for the chosen promotion; BtnSair_Click leaves it null.
			this.Tag = objeto;
			this.Close();
		}

		/// <summary>
		/// Serves both BtnImprimir and BtnImprimirSelecionados; the finally block clears IsBusy on
		/// every early return too.
		/// </summary>
		private void BtnImprimir_Click(object sender, RoutedEventArgs e)
		{
			Promocao_ViewModel viewModel = this.DataContext as Promocao_ViewModel;

			try
			{
				viewModel.IsBusy = true;

				if (viewModel.PromocaoSelecionada == null || viewModel.PromocaoSelecionada.Id == 0)
				{
					LorlarenBox.Show("Selecione uma promoção para imprimir", "Imprimir promoção", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				Lorlaren.Reports.ReportClass.AcaoRelatorio acaoRelatorio = FuncoesDesktop.GetAcaoRelatorio();
				if (acaoRelatorio == Lorlaren.Reports.ReportClass.AcaoRelatorio.Cancelar)
					return;
				
				// Only the full print reloads here; the selected-items path reloads later, after
				// capturing the highlighted items, because the reload replaces the Itens list.
				if (sender == BtnImprimir)
					using (Conexao conexao = new Conexao())
						viewModel.PromocaoSelecionada = new PromocaoDal(conexao).Carregar(viewModel.PromocaoSelecionada.Id, CargaBusca.Completa);

				using(Lorlaren.Reports.ReportClass.PromocaoRpt promocaoRpt = new Lorlaren.Reports.ReportClass.PromocaoRpt())
				{
					if (acaoRelatorio == Lorlaren.Reports.ReportClass.AcaoRelatorio.ExportarPdf)
						promocaoRpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
					else if(acaoRelatorio == Lorlaren.Reports.ReportClass.AcaoRelatorio.EnviarEmail)
						promocaoRpt.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Cheque");
					// Exporting to PDF stops when no path was chosen; the email path is not
					// checked.
					if (acaoRelatorio == Lorlaren.Reports.ReportClass.AcaoRelatorio.ExportarPdf && Funcoes.IsNull(promocaoRpt.PathExportar)) return;

					promocaoRpt.Acao = acaoRelatorio;

					if (sender == BtnImprimirSelecionados)
					{
						var itensDestacados = new System.Collections.Generic.List<PromocaoItem>(viewModel.PromocaoSelecionada.Itens.Where(x => x.IsDestacadoProxy).ToList());
						if (itensDestacados.Count == 0)
						{
							LorlarenBox.Show("Selecione ao menos um item para imprimir", "Imprimir promoção", MessageBoxButton.OK, MessageBoxImage.Warning);
							return;
						}

						using (Conexao conexao = new Conexao())
							viewModel.PromocaoSelecionada = new PromocaoDal(conexao).Carregar(viewModel.PromocaoSelecionada.Id, CargaBusca.Completa);
						
						viewModel.PromocaoSelecionada.Itens = itensDestacados;
					}

					// For Imprimir the prepared file opens in a viewer tab; for email the exported
					// file is attached and the subject uses the company name and the id formatted
					// with N0.
					promocaoRpt.Imprimir(viewModel.PromocaoSelecionada, true);			

					if (promocaoRpt.Acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.Imprimir)
						PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Promoção - Relatório", promocaoRpt.PathPrepared);
					else if (acaoRelatorio == Lorlaren.Reports.ReportClass.AcaoRelatorio.EnviarEmail)
					{
						Email_Window.AtributosEnvioEmail envio = new Email_Window.AtributosEnvioEmail();
						envio.Assunto = string.Format("[{0}] - Promoção {1:N0}", Sessao.Current.Acesso.Empresa.NomeFantasia, viewModel.PromocaoSelecionada.Id);
						envio.Anexos = new System.Collections.Generic.List<string>() { promocaoRpt.PathExportar };
						PantherTabs.Instancia.AbrirAba(typeof(Email_Window), string.Format("Enviar Email - Promoção {0:N0}", viewModel.PromocaoSelecionada.Id), envio);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including loading or printing, is shown and logged instead of
				// leaving this handler.
				LorlarenBox.Show(ex.Message, "Imprimir promoção", MessageBoxButton.OK, MessageBoxImage.Warning);
				Funcoes.GravarLog(ex);
			}
			finally
			{
				viewModel.IsBusy = false;
			}
		}

		private void BtnSair_Click(object sender, RoutedEventArgs e)
		{
			// A null Tag tells the caller that nothing was selected.
			this.Tag = null;
			this.Close();
		}

        #endregion

    }
}

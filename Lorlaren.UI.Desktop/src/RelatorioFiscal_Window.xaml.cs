/*
 * Runs the fiscal report screen. On initialization it creates a fresh view model and subscribes to
 * its before and after command events. When the print command is involved, the before handler asks
 * the user for an action and, for PDF export or email, a file path, then hands the action back
 * through the view model's Tag. The after handler reports failures or opens a viewer or email tab.
 * Key and click handlers fill the view model's filter properties from modal lookup dialogs or
 * clear them with Delete.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
	/// <summary>
	/// Interaction logic for RelatorioFiscal_Window.xaml
	/// </summary>
	public partial class RelatorioFiscal_Window : MetroWindow, IPantherWindow
	{
		public RelatorioFiscal_Window()
		{
			InitializeComponent();
		}

		public void OnInitialized(object sender, RoutedEventArgs e)
		{
			// DataContext is replaced here, so the event subscriptions below bind to this
			// instance; the other handlers cast DataContext back to RelatorioFiscal_ViewModel and
			// would throw if it were set to another type.
			DataContext = new RelatorioFiscal_ViewModel();

			((RelatorioFiscal_ViewModel)DataContext).AntesExecutarComando += AntesExecutarComando;
			((RelatorioFiscal_ViewModel)DataContext).DepoisExecutarComando += DepoisExecutarComando;
		}

		public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
		{
		}

		public void AoFecharUmaAba(object sender, EventArgs e)
		{
		}

		public string AbaUuid { get; set; }
		public List<string> AbasAguardando { get; set; }

		private void AntesExecutarComando(object sender, EventArgs e)
		{
			// The sender is cast to Relatorio_ViewModel, so raising this event from any other type
			// throws an invalid cast.
			var contexto = (Relatorio_ViewModel)sender;

			if (contexto.ComandoExecutado == contexto.ImprimirCommand)
			{
				// Invoke runs the dialogs synchronously on the UI thread, so this handler returns
				// only after Tag has been set.
				Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
				{
					var acao = FuncoesDesktop.GetAcaoRelatorio();

					if (acao == AcaoRelatorio.ExportarPdf)
						contexto.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
					else if (acao == AcaoRelatorio.EnviarEmail)
						contexto.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Relatório - " + contexto.RelatorioSelecionado.Titulo);
					// An empty export path, such as from a cancelled save dialog, turns PDF export
					// into Cancelar; the email path is not checked.
					if (acao == AcaoRelatorio.ExportarPdf && string.IsNullOrEmpty(contexto.PathExportar)) acao = AcaoRelatorio.Cancelar;

					// Tag carries the chosen action back to the view model.
					contexto.Tag = acao;
				}));
			}
		}

		private void DepoisExecutarComando(object sender, EventArgs e)
		{
			var contexto = (Relatorio_ViewModel)sender;

			// On failure the message in RespostaComando is shown and nothing else happens,
			// whatever command ran.
			if (!contexto.Sucesso)
			{
				LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
				return;
			}

			if (contexto.ComandoExecutado == contexto.ImprimirCommand)
			{
				Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
				{
					// Only Visualizar and EnviarEmail open a tab; any other action, including
					// ExportarPdf, ends here without further UI.
					if (contexto.TheReport.Acao == AcaoRelatorio.Visualizar)
					{
						PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Relatório - " + contexto.RelatorioSelecionado.Titulo, contexto.TheReport.PathPrepared, null);
					}
					else if (contexto.TheReport.Acao == AcaoRelatorio.EnviarEmail)
					{
						// The subject takes the form "[NomeFantasia] Titulo", with the session
						// company's trade name in brackets, and the exported file as the only
						// attachment.
						var atributosEmail = new Email_Window.AtributosEnvioEmail
						{
							Assunto = "[" + Lorlaren.Business.Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + contexto.RelatorioSelecionado.Titulo,
							Anexos = new List<string> { contexto.TheReport.PathExportar }
						};
						PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + contexto.RelatorioSelecionado.Titulo, atributosEmail, null);
					}
				}));
			}
		}

		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			var contexto = (RelatorioFiscal_ViewModel)DataContext;

			if (e.Key == Key.F3)
			{
				// F3 opens the same lookup as a click on the focused field; for senders that
				// Button_Click does not match, such as CmbEmpresa, nothing happens.
				Button_Click(sender, e);
				return;
			}

			// Delete clears only the filter tied to the sender; any other control falls through
			// without a change.
			if (e.Key == Key.Delete)
			{
				if (sender == CmbEmpresa)
				{
					contexto.FiltroEmpresa = null;
					return;
				}
				if (sender == TxtCliente)
				{
					contexto.FiltroCliente = null;
					return;
				}
				if (sender == TxtGrupoCliente)
				{
					contexto.FiltroGrupoCliente = null;
					return;
				}
				if (sender == TxtMarca)
				{
					contexto.FiltroMarca = null;
					return;
				}
				if (sender == TxtDepartamento)
				{
					contexto.FiltroDepartamento = null;
					return;
				}
				if (sender == TxtProduto)
				{
					contexto.FiltroProduto = null;
					return;
				}
				if (sender == CmbSubGrupo)
				{
					contexto.FiltroSubGrupoProduto = null;
					return;
				}
				if (sender == TxtProdutoGrupo)
				{
					contexto.FiltroGrupoProduto = null;
					return;
				}
				if (sender == CmbModelo)
				{
					contexto.FiltroModeloDfe = null;
					return;
				}
				if (sender == CmbStatusDfe)
				{
					contexto.FiltroStatusDfe = null;
					return;
				}
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			var contexto = (RelatorioFiscal_ViewModel)DataContext;

			// Each branch opens a modal listing and reads the selection from its Tag; a null Tag,
			// meaning nothing was chosen, leaves the current filter unchanged.
			if (sender == TxtCliente || sender == BtnCliente)
			{
				var janelaPessoa = new PessoaListagem_Window();
				// Restricts the person search to clients.
				janelaPessoa._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
				janelaPessoa.ShowDialog();

				if (janelaPessoa.Tag != null)
					contexto.FiltroCliente = (Pessoa)janelaPessoa.Tag;

				return;
			}

			if (sender == TxtGrupoCliente || sender == BtnGrupoCliente)
			{
				var janelaGrupoPessoa = new GrupoPessoaListagem_Window();
				janelaGrupoPessoa.ShowDialog();

				if (janelaGrupoPessoa.Tag != null)
					contexto.FiltroGrupoCliente = (GrupoPessoa)janelaGrupoPessoa.Tag;

				return;
			}
			if (sender == TxtMarca || sender == BtnMarca)
			{
				var janelaMarca = new MarcaListagem_Window();
				janelaMarca.ShowDialog();

				if (janelaMarca.Tag != null)
					contexto.FiltroMarca = (Marca)janelaMarca.Tag;

				return;
			}
			if (sender == TxtDepartamento || sender == BtnDepartamento)
			{
				var janelaDepartamento = new DepartamentoListagem_Window();
				janelaDepartamento.ShowDialog();

				if (janelaDepartamento.Tag != null)
					contexto.FiltroDepartamento = (Departamento)janelaDepartamento.Tag;

				return;
			}
			if (sender == TxtProduto || sender == BtnProduto)
			{
				var janelaProduto = new ProdutoListagem_Window();
				janelaProduto.ShowDialog();

				if (janelaProduto.Tag != null)
					contexto.FiltroProduto = (Produto)janelaProduto.Tag;

				return;
			}
			if (sender == TxtProdutoGrupo || sender == BtnProdutoGrupo)
			{
				var janelaGrupoProduto = new GrupoProdutoListagem_Window();
				janelaGrupoProduto.ShowDialog();

				if (janelaGrupoProduto.Tag != null)
					contexto.FiltroGrupoProduto = (GrupoProduto)janelaGrupoProduto.Tag;

				return;
			}
		}
	}
}

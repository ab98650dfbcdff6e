/*
 * Lists and searches sample entries with filters for supplier, product, company, status and dates.
 * When another screen leaves a Produto in PantherTabs.LastTag, the list is pre-filtered to that
 * product and the title shows it. The entry form and the transfer screen open as tabs whose ids
 * are kept in AbasAguardando. When PantherTabs reports one of those tabs closed, the search runs
 * again. Deleting and changing status are confirmed in AntesExecutarComando, and
 * DepoisExecutarComando reports the result and refreshes the list.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
	public partial class AmostraListagem_Window : MetroWindow, IPantherWindow
	{
		public AmostraListagem_Window()
		{
			InitializeComponent();
		}

		#region IPantherWindow

		public void OnInitialized(object sender, RoutedEventArgs e)
		{
			Amostra_ViewModel model = new Amostra_ViewModel();
			model.AntesExecutarComando += AntesExecutarComando;
			model.DepoisExecutarComando += DepoisExecutarComando;

			AbasAguardando = new List<string>();
			// This subscribes to the global tab-closed event. AoFecharUmaAba removes the
			// subscription when the closed tab is this one.
			PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // Verifica se foi chamado de algum lugar, como cadastro de produto, para filtrar somente por aquele produto
            if (PantherTabs.Instancia.LastTag is Produto produto)
            {
                // Status and date filters are cleared so that only the product filter applies to
                // the first search, which runs when InicializarCommand completes.
                model.FiltroProduto = produto;
                model.FiltroStatus = null;
                model.FiltroDataI = null;
                model.FiltroDataF = null;

                // Título
                Title = string.Format("Entradas de Amostras - {0} {1}", produto.Id, produto.Nome);
            }

			DataContext = model;
			model.InicializarCommand.Execute(null);

            // Only LastTag is cleared here; LastTag2 is left untouched.
            PantherTabs.Instancia.LastTag = null;
        }

		/// <summary>
		/// F5 runs the search; every other key is passed on unhandled.
		/// </summary>
		public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;

			e.Handled = true;
			if (e.Key == Key.F5)
			{
				contexto.PesquisarCommand.Execute(null);
				return;
			}

			e.Handled = false;
		}
		#endregion

		public string AbaUuid { get; set; }
		public List<string> AbasAguardando { get; set; }
		/// <summary>
		/// Texto carries the id of the closed tab. Example: the entry form opened as tab "abc" is
		/// in AbasAguardando. When "abc" closes, the search runs and the id is removed, so a
		/// repeated report for "abc" won't search again.
		/// </summary>
		public void AoFecharUmaAba(object sender, EventArgs e)
		{
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;

            string texto = ((PantherEventArgs)e).Texto;
            if (AbasAguardando.Contains(texto))
            {
                // Executa a pesquisa pois o usuário entrou nas amostras para fazer algo e voltou, talvez alteração de status ou excluído
                contexto.PesquisarCommand.Execute(null);
                AbasAguardando.Remove(texto);
            }
        }

		/// <summary>
		/// Answering anything but Yes sets ComandoCancelado, and DepoisExecutarComando returns
		/// early when it is set.
		/// </summary>
		private void AntesExecutarComando(object sender, EventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)sender;

			if (contexto.ComandoExecutado == contexto.ExcluirCommand)
			{
				MessageBoxResult confirmarExcluir = LorlarenMessageBox.LorlarenBox.Show(string.Format("Você realmente deseja excluir a entrada de amostra Id {0}? Os itens e as unidades dela serão apagados.", contexto.AmostraSelecionada.Id), "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question);
				contexto.ComandoCancelado = confirmarExcluir != MessageBoxResult.Yes;
			}
			else if (contexto.ComandoExecutado == contexto.AlterarStatusCommand)
			{
				// StatusDestino was set by PrepararAlterarStatus. Cancelado gives "Cancelar" and
				// any other status gives "Reativar"; the word is lower-cased inside the message
				// but kept as the caption.
				string txtStatus = contexto.StatusDestino == AmostraStatus.Cancelado ? "Cancelar" : "Reativar";
				MessageBoxResult confirmarStatus = LorlarenMessageBox.LorlarenBox.Show(string.Format("Deseja {0} a entrada de amostra Id {1}?", txtStatus.ToLower(), contexto.AmostraSelecionada.Id), txtStatus, MessageBoxButton.YesNo, MessageBoxImage.Question);
				contexto.ComandoCancelado = confirmarStatus != MessageBoxResult.Yes;
			}
		}

		private void DepoisExecutarComando(object sender, EventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)sender;

			if (contexto.ComandoCancelado) { return; }
			if (!contexto.Sucesso)
			{
				LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			// The first search runs only after initialization succeeds, so the filters set in
			// OnInitialized are already in place.
			if (contexto.ComandoExecutado == contexto.InicializarCommand)
			{
				contexto.PesquisarCommand.Execute(null);
				return;
			}

			if (contexto.ComandoExecutado == contexto.AlterarStatusCommand || contexto.ComandoExecutado == contexto.ExcluirCommand)
			{
				LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				contexto.PesquisarCommand.Execute(null);
			}
		}

		/// <summary>
		/// The F3 handlers reuse this with the matching button as sender. The lookup dialogs change
		/// a filter only when something was chosen.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy) { return; }

			#region Fornecedor
			if (sender == BtnFornecedor || sender == TxtFornecedor)
			{
				PessoaListagem_Window pessoa = new PessoaListagem_Window { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor };
				pessoa.ShowDialog();

				Pessoa selecionado = pessoa.Tag as Pessoa;
                if (selecionado != null)
                {
                    contexto.FiltroFornecedor = selecionado;
                }
			}
			#endregion

			#region Produto
			if (sender == BtnProduto || sender == TxtProduto)
			{
				ProdutoListagem_Window produto = new ProdutoListagem_Window { SomenteAmostras = true };
				produto.ShowDialog();

				Produto selecionado = produto.Tag as Produto;
                if (selecionado != null)
                {
                    contexto.FiltroProduto = selecionado;
                }
			}
			#endregion

			#region Novo
			if (sender == BtnNovo)
			{
				AbrirCadastro(null);
			}
			#endregion

			#region Alterar
			if (sender == BtnAlterar)
			{
                // A null selection yields a null Id and returns, as does any Id of 0 or below.
                if (contexto.AmostraSelecionada?.Id == null || contexto.AmostraSelecionada?.Id <= 0) { return; }
				AbrirCadastro(contexto.AmostraSelecionada);
			}
			#endregion

			#region Transferir
			if (sender == BtnTransferir)
			{
				// AbrirAba returns the new tab's id, which is stored so the list refreshes when
				// that tab closes.
				string textoAba = PantherTabs.Instancia.AbrirAba(typeof(AmostraTransferencia_Window), "Transferência de Amostras");
				AbasAguardando.Add(textoAba);
			}
			#endregion

			#region Cancelar Entrada
			if (sender == BtnCancelarEntrada)
			{
				ExecutarAlterarStatus(contexto, AmostraStatus.Cancelado);
			}
			#endregion

			#region Reativar
			if (sender == BtnReativar)
			{
                ExecutarAlterarStatus(contexto, AmostraStatus.Ativo);
			}
			#endregion

			#region Excluir
			if (sender == BtnExcluir)
			{
                contexto.ExcluirCommand.Execute(null);
			}
            #endregion
        }

        /// <summary>
        /// PrepararAlterarStatus must run before the command so that StatusDestino is set when
        /// AntesExecutarComando builds the confirmation.
        /// </summary>
        private void ExecutarAlterarStatus(Amostra_ViewModel contexto, AmostraStatus destino)
        {
            if (contexto.AmostraSelecionada?.Id == null || contexto.AmostraSelecionada?.Id <= 0) { return; }

            contexto.PrepararAlterarStatus(destino);
            contexto.AlterarStatusCommand.Execute(null);
        }

        private void AbrirCadastro(Amostra amostra)
		{
			// The entry form reads its record from LastTag and its edit flag from LastTag2. A null
			// amostra opens it for a new entry.
			string textoAba = PantherTabs.Instancia.AbrirAba(typeof(AmostraCadastro_Window), "Entrada de Amostra", amostra, true);
			AbasAguardando.Add(textoAba);
		}

		private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			// A double-click opens the entry form only when not busy and PermiteAlterar is true.
			if (contexto.IsBusy || !contexto.PermiteAlterar) { return; }

			AbrirCadastro(contexto.AmostraSelecionada);
		}

		/// <summary>
		/// F3 opens the supplier lookup and Delete clears the supplier filter; both are ignored
		/// while busy.
		/// </summary>
		private void TxtFornecedor_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy) { return; }

			if (e.Key == Key.F3)
			{
				Button_Click(BtnFornecedor, e);
				return;
			}

			if (e.Key == Key.Delete)
			{
				contexto.FiltroFornecedor = null;
			}
		}

		/// <summary>
		/// F3 opens the product lookup and Delete clears the product filter, including one pre-set
		/// from LastTag.
		/// </summary>
		private void TxtProduto_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy) { return; }

			if (e.Key == Key.F3)
			{
				Button_Click(BtnProduto, e);
				return;
			}

			if (e.Key == Key.Delete)
			{
				contexto.FiltroProduto = null;
			}
		}

		/// <summary>
		/// Delete clears the company filter.
		/// </summary>
		private void CmbEmpresa_KeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy) { return; }

			if (e.Key == Key.Delete)
			{
				contexto.FiltroEmpresa = null;
			}
		}

		/// <summary>
		/// Delete clears the status filter.
		/// </summary>
		private void CmbStatus_KeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy) { return; }

			if (e.Key == Key.Delete)
			{
				contexto.FiltroStatus = null;
			}
		}
	}
}

/*
 * Drives the tab or window for creating and editing a sample entry (Amostra) through
 * Amostra_ViewModel. OnInitialized takes its record and edit flag from the shared PantherTabs
 * hand-off values, runs InicializarCommand, and then clears those values. DepoisExecutarComando
 * chains the steps: initialize, then load when the Id is positive, then fix the selected company,
 * and finally close after a save. Products are picked from a dialog or typed by Id and always go
 * through CarregarProduto, which rejects missing products and products not marked as samples.
 * _idProdutoCarregado remembers the last product Id loaded, so losing focus only reloads when the
 * Id has changed.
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
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
	public partial class AmostraCadastro_Window : MetroWindow, IPantherWindow
	{
		public AmostraCadastro_Window()
		{
			InitializeComponent();
		}

		#region IPantherWindow

		/// <summary>
		/// Edit mode and AmostraSelecionada must be set before InicializarCommand runs, because
		/// DepoisExecutarComando decides from AmostraSelecionada.Id whether to load the record.
		/// </summary>
		public void OnInitialized(object sender, RoutedEventArgs e)
		{
			Amostra_ViewModel model = new Amostra_ViewModel();
			model.AntesExecutarComando += AntesExecutarComando;
			model.DepoisExecutarComando += DepoisExecutarComando;

            // Dados para editar
            if (PantherTabs.Instancia.LastTag2 is bool && (bool)PantherTabs.Instancia.LastTag2)
            {
                // Está editando
                model.IsEditando = true;
            }

            Amostra amostra = PantherTabs.Instancia.LastTag as Amostra;
			if (amostra != null)
			{
                // The view model gets a new Amostra built from the passed record rather than the
                // passed instance itself.
                model.AmostraSelecionada = new Amostra(amostra);
			}

			DataContext = model;
			model.InicializarCommand.Execute(null);

            // Both hand-off values are cleared so that the next tab opened without them doesn't
            // pick up this record or the edit flag.
            PantherTabs.Instancia.LastTag = null;
            PantherTabs.Instancia.LastTag2 = null;
        }

		/// <summary>
		/// Escape goes through the Cancel button path, which closes the tab or window unless the
		/// model is busy. F5 saves only while PermiteSalvar is true. For any other key, Handled is
		/// set back to false so the key is processed normally.
		/// </summary>
		public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;

			e.Handled = true;
			if (e.Key == Key.Escape)
			{
				Button_Click(BtnCancelar, e);
				return;
			}
			if (e.Key == Key.F5 && contexto.PermiteSalvar)
			{
				contexto.SalvarCommand.Execute(null);
				return;
			}

			e.Handled = false;
		}
		#endregion

		public string AbaUuid { get; set; }
		public List<string> AbasAguardando { get; set; }
		public void AoFecharUmaAba(object sender, EventArgs e) { }

		private void AntesExecutarComando(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// This runs after every view-model command. A cancelled command returns silently, and a
		/// failed one shows RespostaComando. Otherwise the next step is chosen by which command
		/// ran.
		/// </summary>
		private void DepoisExecutarComando(object sender, EventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)sender;

			if (contexto.ComandoCancelado) { return; }
			if (!contexto.Sucesso)
			{
				LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			if (contexto.ComandoExecutado == contexto.InicializarCommand)
			{
                // An entry opened with Id 15 runs CarregarCommand, whose completion comes back
                // here and calls AjustarEmpresaSelecionada. A new entry with Id 0 goes straight to
                // the adjustment.
                if (contexto.AmostraSelecionada.Id > 0)
                {
                    contexto.CarregarCommand.Execute(null);
                }
                else
                {
                    AjustarEmpresaSelecionada(contexto);
                }
                return;
			}

			if (contexto.ComandoExecutado == contexto.CarregarCommand)
			{
                AjustarEmpresaSelecionada(contexto);
                return;
            }

			if (contexto.ComandoExecutado == contexto.SalvarItemCommand || contexto.ComandoExecutado == contexto.AlterarItemCommand ||
				contexto.ComandoExecutado == contexto.CancelarItemCommand || contexto.ComandoExecutado == contexto.ExcluirItemCommand)
			{
				// After any item command, the tracker is resynced to the product of the item now
				// being edited, or 0 when there is none. The next LostFocus on TxtProdutoId then
				// sees no change and doesn't reload.
				_idProdutoCarregado = contexto.ItemAlterando?.Produto?.Id ?? 0;
				return;
			}

			if (contexto.ComandoExecutado == contexto.SalvarCommand)
			{
				// AbaUuid is set when the form is hosted as a tab, which is closed through
				// PantherTabs; otherwise the form is a standalone window and closes itself.
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
				{
					if (Funcoes.IsNotNull(AbaUuid))
					{
						PantherTabs.Instancia.FecharAba(AbaUuid);
					}
					else
					{
						Close();
					}
				});
				return;
			}
		}

        /// <summary>
        /// Replaces Empresa with the element of Empresas that has the same Id. For example, Empresa
        /// Id 3 becomes the list item with Id 3. If no item matches, FirstOrDefault leaves Empresa
        /// null. Command availability is then refreshed on the dispatcher.
        /// </summary>
        private void AjustarEmpresaSelecionada(Amostra_ViewModel contexto)
        {
            // No modo de edição como usa um clone do controle de empresas para evitar bug, arruma a empresa selecionada
            if (contexto.AmostraSelecionada.Empresa?.Id > 0)
            {
                contexto.AmostraSelecionada.Empresa = contexto.Empresas.FirstOrDefault(x => x.Id == contexto.AmostraSelecionada.Empresa.Id);
            }

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
            {
                contexto.CanExecuteAllCommands();
            });
        }

        /// <summary>
        /// The F3 key handlers call this with the matching button as sender. The supplier and
        /// product lookups do nothing outside edit mode.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy) { return; }

			#region Cancelar
			if (sender == BtnCancelar)
			{
                if (Funcoes.IsNotNull(AbaUuid))
				{
					PantherTabs.Instancia.FecharAba(AbaUuid);
				}
				else
				{
					Close();
				}
				return;
			}
			#endregion

			#region Fornecedor
			if (sender == BtnFornecedor || sender == TxtFornecedor)
			{
				if (!contexto.IsEditando) { return; }

				PessoaListagem_Window pessoa = new PessoaListagem_Window { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor };
				// The dialog hands back its choice through Tag. Closing it without a selection
				// leaves the current value unchanged.
				pessoa.ShowDialog();

				Pessoa selecionado = pessoa.Tag as Pessoa;
				if (selecionado != null)
				{
					contexto.AmostraSelecionada.Fornecedor = selecionado;
				}
			}
			#endregion

			#region ProdutoId
			if (sender == BtnProduto || sender == TxtProdutoId)
			{
				if (!contexto.IsEditando) { return; }

				ProdutoListagem_Window produto = new ProdutoListagem_Window() { SomenteAmostras = true };
				produto.ShowDialog();

				Produto selecionado = produto.Tag as Produto;
				if (selecionado != null)
				{
					CarregarProduto(contexto, selecionado.Id);
				}
			}
			#endregion
		}

		/// <summary>
		/// While editing, F3 opens the supplier lookup and Delete clears the supplier. Both are
		/// ignored while busy.
		/// </summary>
		private void TxtFornecedor_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy || !contexto.IsEditando) { return; }

			if (e.Key == Key.F3)
			{
				Button_Click(BtnFornecedor, e);
				return;
			}

			if (e.Key == Key.Delete)
			{
				contexto.AmostraSelecionada.Fornecedor = null;
			}
		}

		private void TxtProdutoId_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy || !contexto.IsEditando) { return; }

			if (e.Key == Key.F3)
			{
				Button_Click(BtnProduto, e);
				return;
			}

			if (e.Key == Key.Delete)
			{
				// Delete sets an empty Produto instead of null and zeroes the tracker, so typing
				// the same Id again reloads it.
				contexto.ItemAlterando.Produto = new Produto();
				_idProdutoCarregado = 0;
			}
		}

        #region Produto
        // Usado para verificar se mudou e precisa carregar um novo produto
        private long _idProdutoCarregado;

        /// <summary>
        /// Example: a typed Id of 42 with the tracker at 42 does nothing. Typing 43 loads product
        /// 43. Clearing the Id to 0 only resets the tracker.
        /// </summary>
        private void TxtProdutoId_LostFocus(object sender, RoutedEventArgs e)
		{
			Amostra_ViewModel contexto = (Amostra_ViewModel)DataContext;
			if (contexto.IsBusy || !contexto.IsEditando) { return; }

			long id = contexto.ItemAlterando.Produto?.Id ?? 0;
			// Se está editando um item que pertence a um produto, esse evento gera um bug ao perder o foco. Este if resolve com gato morto.
			if (id == _idProdutoCarregado) { return; }

			if (id > 0)
			{
				CarregarProduto(contexto, id);
			}
			else
			{
				_idProdutoCarregado = 0;
			}
		}

		/// <summary>
		/// Each call opens its own Conexao, disposed by the using block, and loads through
		/// ProdutoDal inside ExecuteSafe. A missing or non-sample product shows a message and
		/// resets both the item's product and the tracker. A valid product is assigned and its Id
		/// recorded.
		/// </summary>
		private void CarregarProduto(Amostra_ViewModel contexto, long id)
		{
			FuncoesDesktop.ExecuteSafe(delegate
			{
				using (Conexao _cnx = new Conexao())
				{
					Produto _dados = new ProdutoDal(_cnx).Carregar(id);
					if (_dados == null)
					{
						LorlarenMessageBox.LorlarenBox.Show(string.Format("Produto Id {0} não encontrado", id), "Produto não encontrado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						contexto.ItemAlterando.Produto = new Produto();
						_idProdutoCarregado = 0;
						return;
					}

					if (!_dados.IsAmostra)
					{
						LorlarenMessageBox.LorlarenBox.Show("O produto " + _dados.Nome + " não está marcado como amostra", "Produto inválido", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						contexto.ItemAlterando.Produto = new Produto();
						_idProdutoCarregado = 0;
						return;
					}

					contexto.ItemAlterando.Produto = _dados;
					_idProdutoCarregado = _dados.Id;
				}
			});
		}
        #endregion
    }
}

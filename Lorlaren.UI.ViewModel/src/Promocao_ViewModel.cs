/*
 * Backs a screen that searches promotions, edits one promotion with its product items, and saves
 * or deletes it. Every command follows the same pattern. It returns early if IsBusy, sets IsBusy,
 * and then on a worker thread sets TextoAguardar, refreshes the permission properties and raises
 * the before-event, which may cancel through ComandoCancelado. It then does the work and, in
 * finally, clears IsBusy, refreshes again and raises the after-event. InicializarCommand fills
 * PromocaoSelecionada; the item commands change its Itens in memory, and SalvarCommand writes
 * everything in one transaction.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Model = Lorlaren.Core.Model;

namespace Lorlaren.UI.ViewModel
{
	public class Promocao_ViewModel : Base_ViewModel
	{
		/// <summary>
		/// Access flags are read from the session only here, so they stay fixed for the life of the
		/// instance. The filter, selection and list start non-null so bindings and the first search
		/// never see null.
		/// </summary>
		public Promocao_ViewModel()
		{
			this.NivelCadastrar = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPromocaoCadastrar);
			this.NivelVisualizar = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPromocaoVisualizar);
			this.NivelAlterar = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPromocaoAlterar);
			this.NivelExcluir = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPromocaoExcluir);
			this.NivelImprimir = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPromocaoImprimir);

			this.NomeFiltro = string.Empty;
			this.PromocaoSelecionada = new Model.Promocao();
			this.Promocoes = new List<Model.Promocao>();
		}

		/// <summary>
		/// The Permite* values all include IsBusy, so they are re-announced whenever a command
		/// starts or ends, letting the view re-enable or disable its controls.
		/// </summary>
		private void CanExecuteAllCommands()
		{
			this.Lorlaren_NotifyPropertyChanged("IsBusy");
			this.Lorlaren_NotifyPropertyChanged("IsNotBusy");
			this.Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
			this.Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
			this.Lorlaren_NotifyPropertyChanged("PermiteExcluir");
			this.Lorlaren_NotifyPropertyChanged("PermiteSalvar");
			this.Lorlaren_NotifyPropertyChanged("PermiteImprimir");
		}

		#region Comandos

		private System.Windows.Input.ICommand _PesquisarCommand;
		public System.Windows.Input.ICommand PesquisarCommand
		{
			get
			{
				// Created on first read and cached, so ComandoExecutado later holds the same
				// instance the view is bound to.
				return this._PesquisarCommand ?? (this._PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute()));
			}
		}

		/// <summary>
		/// The IsBusy check and set run on the calling thread before Task.Run, so a second click
		/// arriving before the task starts is ignored. Errors inside the task are caught there and
		/// never reach the caller.
		/// </summary>
		private async void PesquisarCommandExecute()
		{
			if (this.IsBusy)
				return;

			this.IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					this.IsBusy = true;
					this.TextoAguardar = "Aguarde, pesquisando...";
					this.CanExecuteAllCommands();

					// Set before the before-event so its handlers can tell which command is
					// running.
					this.ComandoExecutado = this._PesquisarCommand;
					this.AntesExecutarComandoRaise(this, new EventArgs());
					// Returning inside try still runs finally, so the after-event fires on cancel
					// too, with Sucesso not set by this method.
					if (this.ComandoCancelado)
						return;

					// The whole list is reloaded from the database at Grade load level on each
					// search; the connection is disposed right after.
					using (var conn = new Conexao())
						this.Promocoes = new PromocaoDal(conn).Listar(CargaBusca.Grade);

					// Filtering happens in memory by appending %, e.g. NomeFiltro "Ca" gives the
					// pattern "Ca%"; when Funcoes.IsNull reports the filter empty, the full list
					// is kept.
					if (!Funcoes.IsNull(NomeFiltro))
						this.Promocoes = this.Promocoes.FindAll(x => Funcoes.Like(x.Nome, $"{NomeFiltro}%"));

					this.Sucesso = true;
				}
				catch (Exception ex)
				{
					// Failures are not rethrown: the message goes to RespostaComando for the view,
					// the exception is logged, and Sucesso is left unset.
					this.RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					this.IsBusy = false;
					this.CanExecuteAllCommands();
					this.DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		private System.Windows.Input.ICommand _SalvarCommand;
		public System.Windows.Input.ICommand SalvarCommand
		{
			get
			{
				return this._SalvarCommand ?? (this._SalvarCommand = new CommandHandler(() => this.SalvarCommandExecute()));
			}
		}

		private async void SalvarCommandExecute()
		{
			if (this.IsBusy)
				return;
			this.IsBusy = true;

			await Task.Run(() =>
			{
				try
				{
					this.IsBusy = true;
					this.TextoAguardar = "Aguarde, salvando...";
					this.CanExecuteAllCommands();

					this.ComandoExecutado = this._SalvarCommand;
					// Editing an existing promotion needs NivelAlterar, a new one needs
					// NivelCadastrar, the same rule as PermiteSalvar. A denied user fails before
					// the before-event is raised.
					if ((this.Editando && !this.NivelAlterar) || (!this.Editando && !this.NivelCadastrar))
						throw new Exception("Usuário sem permissão para excutar esta ação");
					this.AntesExecutarComandoRaise(this, new EventArgs());
					if (this.ComandoCancelado)
						return;

					// Validation runs before any connection is opened; its exception message ends
					// up in RespostaComando.
					Lorlaren.Business.PromocaoBll.Validar(this.PromocaoSelecionada);

					using (var conn = new Conexao())
					{
						// Deletes, header save and item saves share one transaction, and Commit is
						// reached only after all of them succeed.
						conn.StartTransaction();

						// For a stored promotion, database items whose product is no longer in
						// Itens are deleted, matched by Produto.Id. Example: stored products 1, 2,
						// 3 and Itens holding 1, 3 deletes only the item for product 2.
						if (this.PromocaoSelecionada.Id > 0)
						{
							foreach (var item in new PromocaoItemDal(conn).Listar(this.PromocaoSelecionada, CargaBusca.Grade).Where(a => !this.PromocaoSelecionada.Itens.Exists(d => d.Produto.Id == a.Produto.Id)))
								new PromocaoItemDal(conn).Excluir(item);
						}

						// The header is saved before the items, and each item is pointed at this
						// same object, so items of a new promotion refer to the saved header.
						new PromocaoDal(conn).Salvar(this.PromocaoSelecionada);
						foreach (var item in this.PromocaoSelecionada.Itens)
						{
							item.Promocao = this.PromocaoSelecionada;
							new PromocaoItemDal(conn).Salvar(item);
						}

						conn.Commit();
					}

					this.Sucesso = true;
				}
				catch (Exception ex)
				{
					this.RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					this.IsBusy = false;
					this.CanExecuteAllCommands();
					this.DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		private System.Windows.Input.ICommand _ExcluirCommand;
		public System.Windows.Input.ICommand ExcluirCommand
		{
			get
			{
				return this._ExcluirCommand ?? (this._ExcluirCommand = new CommandHandler(() => this.ExcluirCommandExecute()));
			}
		}

		private async void ExcluirCommandExecute()
		{
			if (this.IsBusy)
				return;

			this.IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					this.IsBusy = true;
					this.TextoAguardar = "Aguarde, excluíndo...";
					this.CanExecuteAllCommands();

					this.ComandoExecutado = this._ExcluirCommand;
					// Only the delete permission is checked; a denied user fails before the
					// before-event.
					if (!this.NivelExcluir)
						throw new Exception("Usuário sem permissão para excutar esta ação");
					this.AntesExecutarComandoRaise(this, new EventArgs());
					if (this.ComandoCancelado)
						return;

					// Deletes by Id without a transaction. PromocaoSelecionada and Promocoes are
					// not changed here, so the list keeps the entry until the next search.
					using (var conn = new Conexao())
						new PromocaoDal(conn).Excluir(this.PromocaoSelecionada.Id);

					this.Sucesso = true;
				}
				catch (Exception ex)
				{
					this.RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					this.IsBusy = false;
					this.CanExecuteAllCommands();
					this.DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		private System.Windows.Input.ICommand _AdicionarProdutoCommand;
		public System.Windows.Input.ICommand AdicionarProdutoCommand
		{
			get
			{
				return this._AdicionarProdutoCommand ?? (this._AdicionarProdutoCommand = new CommandHandler(() => this.AdicionarProdutoCommandExecute()));
			}
		}

		private async void AdicionarProdutoCommandExecute()
		{
			if (this.IsBusy)
				return;

			this.IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					this.IsBusy = true;
					this.TextoAguardar = "Aguarde, adicionando produto...";
					this.CanExecuteAllCommands();

					this.ComandoExecutado = this._AdicionarProdutoCommand;
					this.AntesExecutarComandoRaise(this, new EventArgs());
					if (this.ComandoCancelado)
						return;

					// The item is added only if no item in Itens has the same Produto.Id; a
					// duplicate is skipped but Sucesso is still set. The selected instance itself
					// goes into the list, and nothing is stored until SalvarCommand.
					if(!this.PromocaoSelecionada.Itens.Exists(p=>p.Produto.Id == this.PromocaoItemSelecionado.Produto.Id))
						this.PromocaoSelecionada.Itens.Add(this.PromocaoItemSelecionado);
					this.Sucesso = true;
				}
				catch (Exception ex)
				{
					this.RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					this.IsBusy = false;
					this.CanExecuteAllCommands();
					this.DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		private System.Windows.Input.ICommand _RemoverProdutoCommand;
		public System.Windows.Input.ICommand RemoverProdutoCommand
		{
			get
			{
				return this._RemoverProdutoCommand ?? (this._RemoverProdutoCommand = new CommandHandler(() => this.RemoverProdutoCommandExecute()));
			}
		}

		private async void RemoverProdutoCommandExecute()
		{
			if (this.IsBusy)
				return;

			this.IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					this.IsBusy = true;
					this.TextoAguardar = "Aguarde, removendo produto...";
					this.CanExecuteAllCommands();

					this.ComandoExecutado = this._RemoverProdutoCommand;
					this.AntesExecutarComandoRaise(this, new EventArgs());
					if (this.ComandoCancelado)
						return;

					// Removes the first item with a matching Produto.Id, which may be a different
					// instance from PromocaoItemSelecionado. The change stays in memory until
					// SalvarCommand deletes the stored item.
					if (this.PromocaoSelecionada.Itens.Exists(p => p.Produto.Id == this.PromocaoItemSelecionado.Produto.Id))
						this.PromocaoSelecionada.Itens.Remove(this.PromocaoSelecionada.Itens.Find(p => p.Produto.Id == this.PromocaoItemSelecionado.Produto.Id));
					this.Sucesso = true;
				}
				catch (Exception ex)
				{
					this.RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					this.IsBusy = false;
					this.CanExecuteAllCommands();
					this.DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		private System.Windows.Input.ICommand _InicializarCommand;
		public System.Windows.Input.ICommand InicializarCommand
		{
			get
			{
				// Unlike the other commands, this one takes the command parameter from the view
				// and passes it on.
				return this._InicializarCommand ?? (this._InicializarCommand = new CommandHandler((promocao) => this.InicializarCommandExecute(promocao)));
			}
		}

		/// <summary>
		/// Three cases: a Promocao with Id &gt; 0 is reloaded from the database, one with Id 0 is
		/// used as a new promotion, and null gives a new empty promotion.
		/// </summary>
		private async void InicializarCommandExecute(object promocao)
		{
			if (this.IsBusy)
				return;

			this.IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					this.IsBusy = true;
					this.TextoAguardar = "Aguarde, inicializando...";
					this.CanExecuteAllCommands();

					this.ComandoExecutado = this._InicializarCommand;
					this.AntesExecutarComandoRaise(this, new EventArgs());
					if (this.ComandoCancelado)
						return;

					if (promocao != null)
					{
						using (var conn = new Conexao())
						{
							// The passed instance is swapped for the one loaded with
							// CargaBusca.Completa, so any unsaved changes on the passed object are
							// dropped.
							if ((promocao as Model.Promocao).Id > 0)
								promocao = new PromocaoDal(conn).Carregar((promocao as Model.Promocao).Id, CargaBusca.Completa);
						}

						// Editando follows the Id of the promotion passed. A null parameter
						// clears it and selects a new empty promotion.
						this.Editando = (promocao as Promocao).Id > 0;
					}
					else
						this.Editando = false;

					// If promocao is null, as yields null and a fresh Promocao is selected.
					this.PromocaoSelecionada = promocao as Model.Promocao ?? new Model.Promocao();

					this.Sucesso = true;
				}
				catch (Exception ex)
				{
					this.RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					this.IsBusy = false;
					this.CanExecuteAllCommands();
					this.DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		#endregion

		#region Acessos

		/// <summary>
		/// Each access flag is private and set only by the constructor; its setter announces the
		/// Permite* properties that read it.
		/// </summary>
		private bool _NivelCadastrar;
		private bool NivelCadastrar
		{
			get { return this._NivelCadastrar; }
			set
			{
				if (this._NivelCadastrar == value)
					return;
				this._NivelCadastrar = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
				this.Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
			}
		}

		private bool _NivelAlterar;
		private bool NivelAlterar
		{
			get { return this._NivelAlterar; }
			set
			{
				if (this._NivelAlterar == value)
					return;
				this._NivelAlterar = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
				this.Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
			}
		}

		private bool _NivelVisualizar;
		private bool NivelVisualizar
		{
			get { return this._NivelVisualizar; }
			set
			{
				if (this._NivelVisualizar == value)
					return;
				this._NivelVisualizar = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
				this.Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
			}
		}

		private bool _NivelExcluir;
		private bool NivelExcluir
		{
			get { return this._NivelExcluir; }
			set
			{
				if (this._NivelExcluir == value)
					return;
				this._NivelExcluir = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
				this.Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
			}
		}

		private bool _NivelImprimir;
		private bool NivelImprimir
		{
			get { return this._NivelImprimir; }
			set
			{
				if (this._NivelImprimir == value)
					return;
				this._NivelImprimir = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
				this.Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
			}
		}

		/// <summary>
		/// Set by InicializarCommand; chooses whether saving is checked against NivelAlterar or
		/// NivelCadastrar.
		/// </summary>
		private bool _Editando;
		private bool Editando
		{
			get { return this._Editando; }
			set
			{
				if (this._Editando == value)
					return;
				this._Editando = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
				this.Lorlaren_NotifyPropertyChanged(nameof(Editando));
			}
		}

		public bool PermiteCadastrar
		{
			get
			{
				return this.NivelCadastrar && !this.IsBusy;
			}
		}

		public bool PermiteAlterarOuVisualizar
		{
			get
			{
				// Either altering or viewing access is enough to enable this.
				return (this.NivelAlterar || this.NivelVisualizar) && !this.IsBusy;
			}
		}

		public bool PermiteExcluir
		{
			get
			{
				return this.NivelExcluir && this.IsNotBusy;
			}
		}

		public bool PermiteSalvar
		{
			get
			{
				// Example: Editando true, NivelAlterar false, NivelCadastrar true gives false,
				// because an existing promotion cannot be saved with create access alone.
				return ((this.Editando && this.NivelAlterar) || (!this.Editando && this.NivelCadastrar)) && !this.IsBusy;
			}
		}

		public bool PermiteImprimir
		{
			get
			{
				return this.NivelImprimir && this.IsNotBusy;
			}
		}

		#endregion

		#region Propriedades

		private string _NomeFiltro;
		public string NomeFiltro
		{
			get { return this._NomeFiltro; }
			set
			{
				// Ordinal comparison, so a change only in letter case still notifies, while the
				// same text does not.
				if (string.Equals(this._NomeFiltro, value, StringComparison.Ordinal))
					return;
				this._NomeFiltro = value;
				this.Lorlaren_NotifyPropertyChanged();
			}
		}

		private List<Model.Promocao> _Promocoes;
		public List<Model.Promocao> Promocoes
		{
			get { return this._Promocoes; }
			set
			{
				// List does not override Equals, so this is a reference check: each search assigns
				// a new list and notifies, but Add or Remove on the same list does not.
				if (object.Equals(this._Promocoes, value))
					return;
				this._Promocoes = value;
				this.Lorlaren_NotifyPropertyChanged();
			}
		}

		private Model.Promocao _PromocaoSelecionada;
		public Model.Promocao PromocaoSelecionada
		{
			get { return this._PromocaoSelecionada; }
			set
			{
				if (object.Equals(this._PromocaoSelecionada, value))
					return;
				this._PromocaoSelecionada = value;
				this.Lorlaren_NotifyPropertyChanged();
			}
		}

		private Model.PromocaoItem _PromocaoItemSelecionado;
		/// <summary>
		/// The constructor leaves this unset; the add and remove commands read its Produto.Id to
		/// match items.
		/// </summary>
		public Model.PromocaoItem PromocaoItemSelecionado
		{
			get { return this._PromocaoItemSelecionado; }
			set
			{
				if (object.Equals(this._PromocaoItemSelecionado, value))
					return;
				this._PromocaoItemSelecionado = value;
				this.Lorlaren_NotifyPropertyChanged();
			}
		}
		#endregion //Propriedades
	}
}

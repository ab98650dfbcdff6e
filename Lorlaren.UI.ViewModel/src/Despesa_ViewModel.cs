/*
 * Backs a screen that lists, creates, edits and deletes Despesa records for the session's company,
 * filtered by document date range, due date range and expense group. Access flags are read once in
 * the constructor. The initialize, search, save and delete commands run on thread-pool tasks
 * behind IsBusy and follow the same sequence: set the busy flag, raise the before-command event,
 * check for cancellation, do the database work through a fresh Conexao, and in finally clear
 * IsBusy and raise the after-command event. Initialize fills Grupos and DespesaSelecionada, which
 * save and delete then read, and both of those wrap their write in a transaction.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools.Auxiliar;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
	/// <summary>
	/// Unlike the deposit screen, its alter and delete flags also depend on the selected record
	/// having an Id above 0.
	/// </summary>
	public sealed class Despesa_ViewModel : Base_ViewModel
	{     
		#region Construtor

		public Despesa_ViewModel()
		{
			NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDespesaCadastrar);
			NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDespesaAlterar);
			NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDespesaExcluir);

			// Both document date filters start on today, so the first search covers a single day;
			// the due-date filters start unset.
			FiltroDataDocumentoInicial = DateTime.Today;
			FiltroDataDocumentoFinal = DateTime.Today;
			FiltroGrupo = null;
			// A blank record for the session company, so the edit panel has something to bind to
			// before initialization.
			DespesaSelecionada = new Despesa()
			{
				IdEmpresa = Sessao.Current.Acesso.Empresa.Id
			};
			Despesas = new List<Despesa>();
		}
		
		#endregion

		#region Propriedades

		private bool NivelCadastrar
		{
			get { return _NivelCadastrar; }
			set
			{
				if (_NivelCadastrar.Equals(value))
					return;

				_NivelCadastrar = value;
				Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
				Lorlaren_NotifyPropertyChanged("PermiteSalvar");
				Lorlaren_NotifyPropertyChanged("NivelCadastrar");
			}
		}
		private bool _NivelCadastrar;

		private bool NivelAlterar
		{
			get { return _NivelAlterar; }
			set
			{
				if (_NivelAlterar.Equals(value))
					return;

				_NivelAlterar = value;
				Lorlaren_NotifyPropertyChanged("PermiteAlterar");
				Lorlaren_NotifyPropertyChanged("PermiteSalvar");
				Lorlaren_NotifyPropertyChanged("NivelAlterar");
			}
		}
		private bool _NivelAlterar;

		private bool NivelExcluir
		{
			get { return _NivelExcluir; }
			set
			{
				if (_NivelExcluir.Equals(value))
					return;

				_NivelExcluir = value;
				Lorlaren_NotifyPropertyChanged("PermiteExcluir");
				Lorlaren_NotifyPropertyChanged("NivelExcluir");
			}
		}
		private bool _NivelExcluir;

		/// <summary>
		/// InicializarCommand sets this from the loaded record's Id. It decides whether
		/// PermiteSalvar follows the alter permission or the register permission.
		/// </summary>
		private bool IsEditando
		{
			get { return _IsEditando; }
			set
			{
				if (_IsEditando.Equals(value))
					return;

				_IsEditando = value;
				Lorlaren_NotifyPropertyChanged("PermiteSalvar");
				Lorlaren_NotifyPropertyChanged("IsEditando");
			}
		}
		private bool _IsEditando;

		/// <summary>
		/// The nullable setters compare with Nullable Equals, so assigning null over null, or an
		/// equal date, raises no notice.
		/// </summary>
		public DateTime? FiltroDataDocumentoInicial
		{
			get { return _FiltroDataDocumentoInicial; }
			set
			{
				if (_FiltroDataDocumentoInicial.Equals(value))
					return;

				_FiltroDataDocumentoInicial = value;
				Lorlaren_NotifyPropertyChanged("FiltroDataDocumentoInicial");
			}
		}
		private DateTime? _FiltroDataDocumentoInicial;

		public DateTime? FiltroDataDocumentoFinal
		{
			get { return _FiltroDataDocumentoFinal; }
			set
			{
				if (_FiltroDataDocumentoFinal.Equals(value))
					return;

				_FiltroDataDocumentoFinal = value;
				Lorlaren_NotifyPropertyChanged("FiltroDataDocumentoFinal");
			}
		}
		private DateTime? _FiltroDataDocumentoFinal;

		public DateTime? FilroDataVencimentoInicial
		{
			get { return _FilroDataVencimentoInicial; }
			set
			{
				if (_FilroDataVencimentoInicial.Equals(value))
					return;

				_FilroDataVencimentoInicial = value;
				Lorlaren_NotifyPropertyChanged("FilroDataVencimentoInicial");
			}
		}
		private DateTime? _FilroDataVencimentoInicial;

		public DateTime? FilroDataVencimentoFinal
		{
			get { return _FilroDataVencimentoFinal; }
			set
			{
				if (_FilroDataVencimentoFinal.Equals(value))
					return;

				_FilroDataVencimentoFinal = value;
				Lorlaren_NotifyPropertyChanged("FilroDataVencimentoFinal");
			}
		}
		private DateTime? _FilroDataVencimentoFinal;

		public int? FiltroGrupo
		{
			get { return _FiltroGrupo; }
			set
			{
				if (_FiltroGrupo.Equals(value))
					return;

				_FiltroGrupo = value;
				Lorlaren_NotifyPropertyChanged("FiltroGrupo");
			}
		}
		private int? _FiltroGrupo;

		/// <summary>
		/// Besides its own notice, the setter announces PermiteAlterar and PermiteExcluir, because
		/// both read the selected record's Id.
		/// </summary>
		public Despesa DespesaSelecionada
		{
			get { return _DespesaSelecionada; }
			set
			{
				if (Object.Equals(_DespesaSelecionada, value))
					return;

				_DespesaSelecionada = value;
				Lorlaren_NotifyPropertyChanged("PermiteAlterar");
				Lorlaren_NotifyPropertyChanged("PermiteExcluir");
				Lorlaren_NotifyPropertyChanged("DespesaSelecionada");
			}
		}
		private Despesa _DespesaSelecionada;

		public List<Despesa> Despesas
		{
			get { return _Despesas; }
			set
			{
				if (Object.Equals(_Despesas, value))
					return;

				_Despesas = value;
				Lorlaren_NotifyPropertyChanged("Despesas");
			}
		}
		private List<Despesa> _Despesas;

		public List<GrupoDespesa> Grupos { get { return _Grupos; } set { if (Object.Equals(_Grupos, value)) { return; } _Grupos = value; Lorlaren_NotifyPropertyChanged(nameof(Grupos)); } }
		private List<GrupoDespesa> _Grupos;

		public bool PermiteCadastrar
		{
			get { return NivelCadastrar && IsNotBusy; }
		}

		public bool PermiteAlterar
		{
			// A null selection makes DespesaSelecionada?.Id null, and null > 0 is false, so a
			// missing or blank record disables this. For Id 7 with permission while idle, the
			// result is true.
			get { return NivelAlterar && IsNotBusy && DespesaSelecionada?.Id > 0; }
		}

		public bool PermiteExcluir
		{
			get { return NivelExcluir && IsNotBusy && DespesaSelecionada?.Id > 0; }
		}

		public bool PermiteSalvar
		{
			get { return (IsEditando && NivelAlterar) || (!IsEditando && NivelCadastrar) && !IsBusy; }
		}
		#endregion

		#region Métodos

		/// <summary>
		/// Announces the four Permite* properties after each change to IsBusy, because every one of
		/// them reads the busy state.
		/// </summary>
		private void CanExecuteAllCommands()
		{
			Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
			Lorlaren_NotifyPropertyChanged("PermiteAlterar");
			Lorlaren_NotifyPropertyChanged("PermiteExcluir");
			Lorlaren_NotifyPropertyChanged("PermiteSalvar");
		}
		#endregion

		#region InicializarCommand

		public ICommand InicializarCommand
		{
			get
			{
				// Receives the command parameter, which is a Despesa to edit or null for a new
				// one.
				return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((despesa) => InicializarCommandExecute(despesa)));
			}
		}
		private ICommand _InicializarCommand;

		private async void InicializarCommandExecute(object despesa)
		{
			if (IsBusy)
				return;

			IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					IsBusy = true;
					TextoAguardar = "Aguarde, inicializando...";
					CanExecuteAllCommands();
					ComandoExecutado = _InicializarCommand;
					AntesExecutarComandoRaise(this, new EventArgs());

					if (ComandoCancelado)
						return;

					using (Conexao cnx = new Conexao())
					{
						// Groups are reloaded on every initialization, before the record, so the
						// lookup below matches against the fresh list.
						Grupos = new GrupoDespesaDal(cnx).Listar();
					}

					if (despesa != null)
					{
						using (Conexao cnx = new Conexao())
						{
							// Reloaded with CargaBusca.Completa. Only the Id of the passed object is
							// used.
							despesa = new DespesaDal(cnx).Carregar(((Despesa)despesa).Id, CargaBusca.Completa);
						}
						// The group combo matches items by reference, so the group is taken from Grupos.
						((Despesa)despesa).Grupo = Grupos.Find(x => x.Id == ((Despesa)despesa).Grupo?.Id) ?? ((Despesa)despesa).Grupo;

						IsEditando = ((Despesa)despesa).Id > 0;
					}

					// When no record was passed, a blank one for the session company with Pessoa
					// cleared becomes the selection.
					DespesaSelecionada = ((Despesa)despesa ?? new Despesa()
					{
						IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
						Pessoa = null
					});

					Sucesso = true;
				}
				catch (Exception ex)
				{
					RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					IsBusy = false;
					CanExecuteAllCommands();
					DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}
		#endregion

		#region PesquisarCommand

		public ICommand PesquisarCommand
		{
			get
			{
				return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
			}
		}
		private ICommand _PesquisarCommand;

		private async void PesquisarCommandExecute()
		{
			if (IsBusy)
				return;

			IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					IsBusy = true;
					CanExecuteAllCommands();
					ComandoExecutado = _PesquisarCommand;

					AntesExecutarComandoRaise(this, new EventArgs());

					if (ComandoCancelado)
						return;

					// The wait text is set only after the cancellation check, so a cancelled
					// search leaves the previous text in place.
					TextoAguardar = "Aguarde, pesquisando...";

					using (Conexao cnx = new Conexao())
					{
						// The group condition is only applied when a group is chosen.
						// Listing always uses the session's company, since this screen has no
						// company filter.
						Despesas = new DespesaDal(cnx).Listar(Sessao.Current.Acesso.Empresa,
							FiltroGrupo == null ? null : new GrupoDespesa { Id = FiltroGrupo.Value },
							FiltroDataDocumentoInicial, FiltroDataDocumentoFinal,
							FilroDataVencimentoInicial, FilroDataVencimentoFinal);

					}

					Sucesso = true;
				}
				catch (Exception ex)
				{
					RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					IsBusy = false;
					CanExecuteAllCommands();
					DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		#endregion

		#region SalvarCommand

		public ICommand SalvarCommand
		{
			get
			{
				return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
			}
		}
		private ICommand _SalvarCommand;

		private async void SalvarCommandExecute()
		{
			if (IsBusy)
				return;

			IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					IsBusy = true;
					TextoAguardar = "Aguarde, salvando...";
					CanExecuteAllCommands();
					ComandoExecutado = _SalvarCommand;

					AntesExecutarComandoRaise(this, new EventArgs());

					if (ComandoCancelado)
						return;

					Despesa despesa = null;

					// Whether a stored record exists decides which permission applies. A selection
					// with Id above 0 is reloaded from the database, and for any other Id nothing
					// is read.
					if (DespesaSelecionada.Id > 0)
					{
						using (Conexao cnx = new Conexao())
						{
							despesa = new DespesaDal(cnx).Carregar(DespesaSelecionada.Id);
						}
					}

					// A selection with no stored record needs the register permission, and a found
					// one needs the alter permission. For example, if Carregar returns null for Id
					// 15, that record counts as new.
					if (despesa == null && !NivelCadastrar)
						throw new ArgumentException("Usuário sem permissão para executar esta ação");
					if (despesa != null && !NivelAlterar)
						throw new ArgumentException("Usuário sem permissão para executar esta ação");

					DespesaBll.Validar(DespesaSelecionada);

					using (Conexao cnx = new Conexao())
					{
						// The save runs in a transaction on this connection, and Commit is reached
						// only when Salvar returns without throwing.
						cnx.StartTransaction();

						new DespesaDal(cnx).Salvar(DespesaSelecionada);

						cnx.Commit();
					}

					Sucesso = true;
				}
				catch (Exception ex)
				{
					RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					IsBusy = false;
					CanExecuteAllCommands();
					DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		#endregion

		#region ExcluirCommand

		public ICommand ExcluirCommand
		{
			get
			{
				return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
			}
		}
		private ICommand _ExcluirCommand;

		private async void ExcluirCommandExecute()
		{
			if (IsBusy)
				return;

			IsBusy = true;
			await Task.Run(() =>
			{
				try
				{
					IsBusy = true;
					TextoAguardar = "Aguarde, excluindo...";
					CanExecuteAllCommands();
					ComandoExecutado = _ExcluirCommand;

					AntesExecutarComandoRaise(this, new EventArgs());

					if (ComandoCancelado)
						return;

					// Unlike in save, the permission check here comes after the before-command
					// event, so its handlers see the attempt before it is refused.
					if (!NivelExcluir)
						throw new ArgumentException("Usuário sem permissão para executar esta ação");

					using (Conexao cnx = new Conexao())
					{
						cnx.StartTransaction();
						// Deletes by Id inside a transaction. The list and the selection are left
						// as they are.
						new DespesaDal(cnx).Excluir(DespesaSelecionada.Id);
						cnx.Commit();
					}

					Sucesso = true;
				}
				catch (Exception ex)
				{
					RespostaComando = ex.Message;
					Funcoes.GravarLog(ex);
				}
				finally
				{
					IsBusy = false;
					CanExecuteAllCommands();
					DepoisExecutarComandoRaise(this, new EventArgs());
				}
			});
		}

		#endregion
	}
}

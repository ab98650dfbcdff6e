/*
 * Loads and saves a company's DFe numbering entry for a UI that binds to its properties, change
 * notifications and two commands. The constructor reads two session permission checks into private
 * flags and sets the company filter to the session's company. AtualizarCommand loads the entries
 * for FiltroEmpresa on a background task and selects the first one, or an unsaved NFe default if
 * there are none. SalvarCommand runs only while IsEditando is true, and first checks whether a
 * stored entry exists to decide which permission applies. Both commands set IsBusy, which feeds
 * PermiteCadastrar and PermiteAlterar, and raise the before and after events around their work.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
	public class DfeNumeracao_ViewModel : Base_ViewModel
	{
		public enum Propriedade
		{
			Limpar,
			PermiteCadastrar,
			NivelCadastrar,
			PermiteAlterar,
			NivelAlterar,
			IsEditando,
			IsNotEditando,
			FiltroEmpresa,
			DfeNumeracaoSelecionado,
			DfeNumeracoes
		}

		private bool _NivelCadastrar = false;

		private bool NivelCadastrar
		{
			get
			{
				return _NivelCadastrar;
			}
			set
			{
				if (_NivelCadastrar == value) return;

				_NivelCadastrar = value;

				// PermiteCadastrar is derived from this flag, so it is notified too; without it,
				// bindings to PermiteCadastrar would keep a stale value.
				Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
				Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
			}
		}

		private bool _NivelAlterar = false;

		private bool NivelAlterar
		{
			get
			{
				return _NivelAlterar;
			}
			set
			{
				if (_NivelAlterar == value) return;

				_NivelAlterar = value;

				Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
				Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
			}
		}

		private bool _IsEditando = false;

		public bool IsEditando
		{
			get
			{
				return _IsEditando;
			}
			set
			{
				if (_IsEditando == value) return;

				_IsEditando = value;

				Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
				Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
			}
		}

		/// <summary>
		/// There is no backing field, so bindings refresh only because the IsEditando setter raises
		/// this name as well.
		/// </summary>
		public bool IsNotEditando
		{
			get
			{
				return !IsEditando;
			}
		}

		/// <summary>
		/// This is true only when the session grants the level and no command is running. Changing
		/// IsBusy does not notify this property, so CanExecuteAllCommands must follow every IsBusy
		/// change.
		/// </summary>
		public bool PermiteCadastrar
		{
			get
			{
				return NivelCadastrar && IsNotBusy;
			}
		}

		public bool PermiteAlterar
		{
			get
			{
				return NivelAlterar && IsNotBusy;
			}
		}

		public DfeNumeracao_ViewModel()
		{
			// Permissions are read once, so a later change in the session takes effect only in a
			// new instance.
			NivelCadastrar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDfeNumeracaoCadastrar);
			NivelAlterar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDfeNumeracaoAlterar);

			// An empty entry and an empty list mean bindings never see null before the first load.
			DfeNumeracaoSelecionado = new DfeNumeracao();
			DfeNumeracoes = new List<DfeNumeracao>();

			FiltroEmpresa = Business.Sessao.Current.Acesso.Empresa.Id;
		}

		private int _FiltroEmpresa = 0;

		public int FiltroEmpresa
		{
			get
			{
				return _FiltroEmpresa;
			}
			set
			{
				if (_FiltroEmpresa == value) return;

				_FiltroEmpresa = value;

				Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
			}
		}

		private DfeNumeracao _DfeNumeracaoSelecionado;

		public DfeNumeracao DfeNumeracaoSelecionado
		{
			get
			{
				return _DfeNumeracaoSelecionado;
			}
			set
			{
				if (object.Equals(_DfeNumeracaoSelecionado, value)) return;

				_DfeNumeracaoSelecionado = value;

				Lorlaren_NotifyPropertyChanged(nameof(DfeNumeracaoSelecionado));
			}
		}

		private List<DfeNumeracao> _DfeNumeracoes;

		public List<DfeNumeracao> DfeNumeracoes
		{
			get
			{
				return _DfeNumeracoes;
			}
			set
			{
				// Assigning the same list instance again, even after changing its contents, raises
				// no notification.
				if (object.Equals(_DfeNumeracoes, value)) return;

				_DfeNumeracoes = value;

				Lorlaren_NotifyPropertyChanged(nameof(DfeNumeracoes));
			}
		}

		/// <summary>
		/// This only raises notifications for the two permission properties, so the UI re-reads
		/// them after IsBusy changes.
		/// </summary>
		private void CanExecuteAllCommands()
		{
			Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
			Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
		}

		private ICommand _AtualizarCommand;

		public ICommand AtualizarCommand
		{
			get
			{
				// The command is created once and cached, so the same instance is stored in
				// ComandoExecutado on each run.
				return _AtualizarCommand ?? (_AtualizarCommand = new CommandHandler
				(new System.Action
				(
					() =>
					{
						AtualizarCommandExecute();
					}
				)));
			}
		}

		private async void AtualizarCommandExecute()
		{
			if (IsBusy) return;

			await System.Threading.Tasks.Task.Run
			(
				() =>
				{
					try
					{
						IsBusy = true;
						TextoAguardar = "Aguarde, carregando...";

						CanExecuteAllCommands();

						// This is set before the before event so that its handlers can see which
						// command is running. If ComandoCancelado is set, the method returns
						// before any database access, and the finally block still clears IsBusy
						// and raises the after event.
						ComandoExecutado = _AtualizarCommand;
						AntesExecutarComandoRaise(this, new System.EventArgs());

						if (ComandoCancelado) return;

						using (var conn = new Core.Dal.Conexao())
						{
							// The company is passed as a new instance with only its Id set.
							DfeNumeracoes = new Core.Dal.DfeNumeracaoDal(conn).Listar(new Core.Model.Empresa() { Id = FiltroEmpresa });
						}

						DfeNumeracao Numeracao = DfeNumeracoes.FirstOrDefault();

						// With no stored entries, an unsaved NFE default is offered. It uses the
						// filtered company, FiltroEmpresa.
						if (Numeracao == null)
						{
							Numeracao = new DfeNumeracao()
							{
								IdEmpresa = FiltroEmpresa,
								Modelo = DfeModelo.NFe
							};
						}

						DfeNumeracaoSelecionado = Numeracao;

						Sucesso = true;
					}
					catch (System.Exception ex)
					{
						// Errors are not rethrown: the message goes to RespostaComando, the error
						// is logged, and Sucesso is not set.
						RespostaComando = ex.Message;

						Funcoes.GravarLog(ex);
					}
					finally
					{
						IsBusy = false;

						CanExecuteAllCommands();
						DepoisExecutarComandoRaise(this, new System.EventArgs());
					}
				}
			);
		}

		private ICommand _SalvarCommand;

		public ICommand SalvarCommand
		{
			get
			{
				return _SalvarCommand ?? (_SalvarCommand = new CommandHandler
				(new System.Action
				(
					() =>
					{
						SalvarCommandExecute();
					}
				)));
			}
		}

		private async void SalvarCommandExecute()
		{
			// Saving requires edit mode as well as no running command.
			if (IsBusy || IsNotEditando) return;

			await System.Threading.Tasks.Task.Run
			(
				() =>
				{
					try
					{
						IsBusy = true;
						TextoAguardar = "Aguarde, salvando...";

						CanExecuteAllCommands();

						ComandoExecutado = _SalvarCommand;                     
                       
                        using (var conn = new Core.Dal.Conexao())
                        {
                            // The lookup uses company and model. No stored entry means a new
                            // registration, which needs NivelCadastrar; an existing entry needs
                            // NivelAlterar. For example, a user who may alter but not register
                            // gets the exception when saving a new model. This check runs before
                            // the before event, so a refused save never raises it.
                            var novo = new Core.Dal.DfeNumeracaoDal(conn).Carregar(new Empresa() { Id = DfeNumeracaoSelecionado.IdEmpresa}, DfeNumeracaoSelecionado.Modelo);

                            if (novo == null && !NivelCadastrar) throw new System.Exception("Usuário sem permissão para excutar esta ação");
                            if (novo != null && !NivelAlterar) throw new System.Exception("Usuário sem permissão para excutar esta ação");
                        }

                        AntesExecutarComandoRaise(this, new System.EventArgs());
						if (ComandoCancelado) return;

						using (var conn = new Core.Dal.Conexao())
						{
							new Core.Dal.DfeNumeracaoDal(conn).Salvar(DfeNumeracaoSelecionado);
						}

						Sucesso = true;
					}
					catch (System.Exception ex)
					{
						RespostaComando = ex.Message;

						Funcoes.GravarLog(ex);
					}
					finally
					{
						IsBusy = false;
						// Edit mode ends even when the save fails or is cancelled.
						IsEditando = false;

						CanExecuteAllCommands();
						DepoisExecutarComandoRaise(this, new System.EventArgs());
					}
				}
			);
		}
	}
}

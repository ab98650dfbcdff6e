/*
 * Backs a screen that lists, edits, saves and deletes SPED analytic account records, each keyed by
 * Codigo. The constructor reads the user's three access levels from the current session and can
 * reload a passed record from the database. Each command works the same way: it runs on a
 * background task behind IsBusy, raises the base class's before event (which can cancel the
 * command), and opens its own Conexao for data access. In finally it clears IsBusy and raises the
 * after event; errors are not rethrown but go to RespostaComando and the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Tools;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.UI.ViewModel
{
    //SPED, ViewModel para a tabela de contas analiticas
    public sealed class TabelaSpedContaAnalitica_ViewModel : Base_ViewModel
    {
        //Atributos
        private Boolean _NivelCadastrar;
        private Boolean _NivelAlterar;
        private Boolean _NivelExcluir;
        //Propriedades
        private Boolean NivelCadastrar { get { return _NivelCadastrar; } set { if (_NivelCadastrar == value) { return; } _NivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
        /// <summary>
        /// Each Nivel setter also raises the matching Permite name, because that getter is derived
        /// from it; assigning an unchanged value raises nothing.
        /// </summary>
        private Boolean NivelAlterar { get { return _NivelAlterar; } set { if (_NivelAlterar == value) { return; } _NivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
        private Boolean NivelExcluir { get { return _NivelExcluir; } set { if (_NivelExcluir == value) { return; } _NivelExcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir)); } }
        //Getters
        public Boolean PermiteCadastrar { get { return NivelCadastrar && IsNotBusy; } }
        /// <summary>
        /// Permite values are false while a command runs, even when the user holds the level;
        /// because they depend on IsNotBusy, CanExecuteAllCommands raises them again around each
        /// command.
        /// </summary>
        public Boolean PermiteAlterar { get { return NivelAlterar && IsNotBusy; } }
        public Boolean PermiteExcluir { get { return NivelExcluir && IsNotBusy; } }
        //Construtor
        public TabelaSpedContaAnalitica_ViewModel(TabelaSpedContaAnalitica conta = null)
        {
            //Regras de negocio
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedContaAnaliticaCadastrar);
            // Levels are read once here, and the save and delete commands check these cached
            // values, so later changes to session rights are not seen by this instance.
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedContaAnaliticaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedContaAnaliticaExcluir);
            //Carrega a conta
            if (conta != null)
            {
                // Only the Codigo of the argument is used, because the record is reloaded: unsaved
                // edits on it are discarded, and a null result from Carregar falls back to a new
                // empty record below.
                using (Conexao Conn = new Conexao())
                {
                    conta = new TabelaSpedContaAnaliticaDal(Conn).Carregar(conta.Codigo);
                }
            }
            //Inicializa
            FiltroCodigo = String.Empty;
            FiltroNome = String.Empty;
            Contas = new List<TabelaSpedContaAnalitica>();
            ContaSelecionada = conta ?? new TabelaSpedContaAnalitica();
        }
        //Propriedades
        public String FiltroCodigo { get { return _FiltroCodigo; } set { if (_FiltroCodigo == value) { return; } _FiltroCodigo = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroCodigo)); } }
        private String _FiltroCodigo;
        public String FiltroNome { get { return _FiltroNome; } set { if (_FiltroNome == value) { return; } _FiltroNome = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroNome)); } }
        private String _FiltroNome;
        public TabelaSpedContaAnalitica ContaSelecionada { get { return _ContaSelecionada; } set { if (Equals(_ContaSelecionada, value)) { return; } _ContaSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(ContaSelecionada)); } }
        private TabelaSpedContaAnalitica _ContaSelecionada;
        public List<TabelaSpedContaAnalitica> Contas { get { return _Contas; } set { if (Equals(_Contas, value)) { return; } _Contas = value; Lorlaren_NotifyPropertyChanged(nameof(Contas)); } }
        private List<TabelaSpedContaAnalitica> _Contas;
        //Implementacoes adicionais nessa ViewModel
        private void CanExecuteAllCommands()
        {
            // Raises the three Permite names so bound controls read them again after IsBusy
            // changes.
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
        }
        //Implementacao do botao de pesquisar
        public ICommand PesquisarCommand
        {
            // Created on first access and then reused, so this is the same instance that is later
            // stored in ComandoExecutado.
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }
        private ICommand _PesquisarCommand;
        private async void PesquisarCommandExecute()
        {
            // IsBusy is set on the calling thread before the task starts, so a second click that
            // arrives before the background work begins is rejected here.
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    // Handlers may set ComandoCancelado; returning then still runs finally, so
                    // IsBusy is cleared and the after event fires, but Sucesso is not set.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    using (Conexao Conn = new Conexao())
                    {
                        // Filters go to Listar unchanged, and the result replaces Contas as a new
                        // list ordered by Data ascending, which raises a change notification.
                        Contas = new TabelaSpedContaAnaliticaDal(Conn).Listar(FiltroCodigo, FiltroNome).OrderBy(cnv => cnv.Data).ToList();
                    }                    
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Every failure ends here, including the permission errors thrown by save and
                    // delete: the message is exposed for the view and the exception is logged, and
                    // Sucesso is left as it was.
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
        //Implementacao do botao de salvar
        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute())); }
        }
        private ICommand _SalvarCommand;
        private async void SalvarCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    //Verifica se tem permissao de editar ou cadastrar
                    Boolean JaExiste = false;
                    using (Conexao Conn = new Conexao())
                    {
                        // The record counts as existing when Carregar finds its Codigo, and that
                        // decides whether the edit level or the register level is required.
                        JaExiste = new TabelaSpedContaAnaliticaDal(Conn).Carregar(ContaSelecionada.Codigo) != null;
                    }
                    // Example: a new Codigo with NivelCadastrar false throws, and an existing
                    // Codigo with NivelAlterar false also throws, even if the user may register.
                    if (((JaExiste) && !NivelAlterar) || ((!JaExiste) && !NivelCadastrar))
                    {
                        throw new ArgumentException("O usuário atual não tem permissão para executar essa ação");
                    }
                    // The permission check comes before this event, so handlers are never raised
                    // for a save that is refused.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    //Valida
                    TabelaSpedContaAnaliticaBll.Validar(ContaSelecionada);
                    //Grava na Base de Dados                    
                    using (Conexao Conn = new Conexao())
                    {
                        // Validar runs first, and any exception it throws skips this write; Salvar
                        // uses a fresh connection, separate from the one used for the existence
                        // lookup.
                        new TabelaSpedContaAnaliticaDal(Conn).Salvar(ContaSelecionada);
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
        //Implementacao do botao de excluir
        public ICommand ExcluirCommand
        {
            get { return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute())); }
        }
        private ICommand _ExcluirCommand;
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirCommand;
                    // Delete needs only the delete level; unlike save, it does not check whether
                    // the record exists.
                    if (!NivelExcluir)
                    {
                        throw new ArgumentException("O usuário atual não tem permissão para executar essa ação");
                    }
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    //Exclui
                    using (Conexao Conn = new Conexao())
                    {
                        // Deletes by the selection's Codigo; neither the selection nor Contas is
                        // updated, so the row stays listed until the next search.
                        new TabelaSpedContaAnaliticaDal(Conn).Excluir(ContaSelecionada.Codigo);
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
    }
}

using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Lists, adds and deletes account closing periods. Each command runs on a worker thread, is
    /// gated by IsBusy, and raises the before and after events around its work.
    /// </summary>
    public class ContaFechamento_ViewModel : Base_ViewModel
    {

        #region Campos Privados
        /// <summary>
        /// Armazena o nivel de acesso associado a Sessao.Current.Usuario.Nivel.Id.
        /// E notifica a interface caso haja alteração.
        /// </summary>
        private bool NivelFechar
        {
            get { return _NivelFechar; }
            set
            {
                if (_NivelFechar == value) return;
                _NivelFechar = value;
                // PermiteFechar derives from this value, so both names are notified.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFechar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelFechar));
            }
        }
        private bool _NivelFechar;

        /// <summary>
        /// Armazena o nivel de acesso associado a Sessao.Current.Usuario.Nivel.Id.
        /// E notifica a interface caso haja alteração.
        /// </summary>
        private bool NivelExcluirFechamento
        {
            get { return _NivelExcluirFechamento; }
            set
            {
                if (_NivelExcluirFechamento == value) return;
                _NivelExcluirFechamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluirFechamento));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluirFechamento));
            }
        }
        private bool _NivelExcluirFechamento;
        #endregion Campos privados


        #region Propriedades / Controles de Acesso
        public bool PermiteFechar
        {
            // False while any command runs, so the UI can disable the action.
            get { return NivelFechar && !IsBusy; }
        }

        public bool PermiteExcluirFechamento
        {
            get { return NivelExcluirFechamento && !IsBusy; }
        }
        #endregion Propriedades / Controles de Acesso


        #region Construtores / Destrutores
        public ContaFechamento_ViewModel() {
            // Rights are read once here. A later change to the session's rights is not seen by
            // this instance.
            NivelFechar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaFechamentoFechar);
            NivelExcluirFechamento = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaFechamentoExcluirFechamento);
        }
        #endregion Construtores / Destrutores

        #region Propriedades

        #region Curingas
        public Conta FiltroConta
        {

            get { return _FiltroConta; }
            set
            {
                // Static Equals tolerates null on either side and uses any Equals override of
                // Conta.
                if (Equals(_FiltroConta, value)) return;
                _FiltroConta = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroConta));
            }
        }
        private Conta _FiltroConta { get; set; }

        public ContaFechamento FechamentoSelecionado
        {

            get { return _FechamentoSelecionado; }
            set
            {
                if (Equals(_FechamentoSelecionado, value)) return;
                _FechamentoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FechamentoSelecionado));
            }
        }
        private ContaFechamento _FechamentoSelecionado { get; set; }

        public List<ContaFechamento> Fechamentos
        {

            get { return _Fechamentos; }
            set
            {
                if (Equals(_Fechamentos, value)) return;
                _Fechamentos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Fechamentos));
            }
        }
        private List<ContaFechamento> _Fechamentos { get; set; }
        #endregion Curingas

        #endregion

        #region Metodos 

        /// <summary>
        /// Como todos os comandos do modelo deve-se chamar este método para atualizar as permissões.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // Raised after every IsBusy change, because both Permite properties derive from
            // IsBusy.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteFechar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluirFechamento));
        }

        #region Commands  
        #region ListarFechamentos
        public ICommand ListarFechamentos
        {
            get { return _ListarFechamentos ?? (_ListarFechamentos = new CommandHandler(() => ListarFechamentosExecute())); }
        }
        private async void ListarFechamentosExecute()
        {
            //Thread Unsafe: Se o método está executando, não posso executar NOVAMENTE 
            if (IsBusy) return;
            //No caso abaixo iniciará um método para executar em segundo plano.
            IsBusy = true;
            await Task.Run(() => {
                try
                {
                    // Set first so the Permite properties turn false before any work starts.
                    IsBusy = true;
                    TextoAguardar = "Aguarde, listando...";
                    //Respeitar a forma de IsBusy. 
                    CanExecuteAllCommands();
                    // Lets handlers of the before and after events tell which command is running.
                    ComandoExecutado = _ListarFechamentos;

                    //Repassar os eventos do comando para a interface   
                    AntesExecutarComandoRaise(this, new EventArgs());
                    //O usuario mudou de ideia, cancela o comando.
                    if (ComandoCancelado) return;

                    // A new list is assigned each time. Equals on a list is reference equality, so
                    // the setter always notifies. This setter runs on the worker thread.
                    using (Conexao cnx = new Conexao())
                        Fechamentos = new ContaFechamentoDal(cnx).Listar(conta: FiltroConta);

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the message reaches the user; the full exception goes to the log.
                    // Sucesso is left unchanged.
                    RespostaComando = ex.Message;
                    //indica que tudo deu errado.
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Also runs when the command is cancelled or denied, so IsBusy is always
                    // cleared and the after event always fires.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        private ICommand _ListarFechamentos;
        #endregion

        #region IncluirFechamento
        public ICommand IncluirFechamentoCommand
        {
            get { return _IncluirFechamentoCommand ?? (_IncluirFechamentoCommand = new CommandHandler(() => IncluirFechamentoExecute())); }
        }
        private async void IncluirFechamentoExecute()
        {
            //Thread Unsafe: Se o método está executando, não posso executar NOVAMENTE 
            if (IsBusy) return;
            IsBusy = true;
            //No caso abaixo iniciará um método para executar em segundo plano.
            await Task.Run(() => {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, incluindo...";
                    //Respeitar a forma de IsBusy. 
                    CanExecuteAllCommands();
                    ComandoExecutado = _IncluirFechamentoCommand;

                    // The right is checked again here, regardless of what the UI disables. A
                    // denial skips the before event, but the after event still fires.
                    if (!NivelFechar) throw new Exception("Usuário sem permissão para executar esta ação");

                    //Repassar os eventos do comando para a interface   
                    AntesExecutarComandoRaise(this, new EventArgs());
                    //O usuario mudou de ideia, cancela o comando.
                    if (ComandoCancelado) return;

                    // Runs before any connection is opened. An exception from it is reported like
                    // any other failure, and nothing is saved.
                    ContaFechamentoBll.Validar(FechamentoSelecionado);

                    using (Conexao cnx = new Conexao())
                    {
                        // Commit is reached only if Salvar returns; an exception skips it.
                        cnx.StartTransaction();
                        ContaFechamentoBll.Salvar(FechamentoSelecionado, cnx);
                        cnx.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    //indica que tudo deu errado.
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
        private ICommand _IncluirFechamentoCommand;

        #endregion
        #region ExcluirFechamento
        public ICommand ExcluirFechamentoCommand
        {
            get { return _ExcluirFechamentoCommand ?? (_ExcluirFechamentoCommand = new CommandHandler(() => ExcluirFechamentoExecute())); }
        }
        private async void ExcluirFechamentoExecute()
        {
            //Thread Unsafe: Se o método está executando, não posso executar NOVAMENTE 
            if (IsBusy) return;
            //No caso abaixo iniciará um método para executar em segundo plano.
            IsBusy = true;
            await Task.Run(() => {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo...";
                    //Respeitar a forma de IsBusy. 
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirFechamentoCommand;

                    // Same rule as in IncluirFechamentoExecute, applied to the delete right.
                    if (!NivelExcluirFechamento) throw new Exception("Usuário sem permissão para executar esta ação");

                    //Repassar os eventos do comando para a interface   
                    AntesExecutarComandoRaise(this, new EventArgs());
                    //O usuario mudou de ideia, cancela o comando.
                    if (ComandoCancelado) return;

                    
                    using (Conexao cnx = new Conexao())
                    {
                        cnx.StartTransaction();
                        // Commit is reached only if Excluir returns without an exception.
                        ContaFechamentoBll.Excluir(FechamentoSelecionado, cnx);
                        cnx.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    //indica que tudo deu errado.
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
        private ICommand _ExcluirFechamentoCommand;

        #endregion
        #endregion Commands   
        #endregion Metodos

    }
}

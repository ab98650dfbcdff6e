/*
 * Backs a screen that sets the delivery address of a sale and then checks the sale's Obra.
 * InicializarCommand loads the sale, its client and the client's addresses.
 * AdicionarEnderecoCommand and AlterarEnderecoCommand fill VendaEndereco, a working address kept
 * apart from the sale, and turn editing on. ConcluirCommand copies that working address into the
 * sale's ClienteEndereco, validates the CEP (asking for release through notifications when the
 * lookup fails), saves it, links it to the sale and checks the Obra. Every command runs on a
 * worker thread between the base class's before and after hooks, guarded by IsBusy, and reports
 * errors through RespostaComando instead of throwing to the caller.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.ConsultaPublica;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public partial class VendaEndereco_ViewModel : Base_ViewModel
    {
        #region Variaveis
        /// <summary>
        /// Editing state of the address form; IsNotEditando is derived from it.
        /// </summary>
        private bool _isEditando;
        /// <summary>
        /// The sale being worked on; Concluir writes its ClienteEndereco and Obra back to the
        /// database.
        /// </summary>
        private Venda _vendaSelecionada;
        /// <summary>
        /// Working address edited in the form; it reaches the sale only when ConcluirCommand copies
        /// it into ClienteEndereco.
        /// </summary>
        private PessoaEndereco _vendaEndereco;
        private bool _consultarCRM;
        #endregion

        #region Propriedades
        public bool IsEditando
        {
            get { return _isEditando; }
            // Both IsNotEditando and IsEditando are notified, because the derived property has no
            // backing field to raise its own change.
            set
            {
                if (_isEditando == value) return;
                _isEditando = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }

        public bool IsNotEditando
        {
            get { return !this.IsEditando; }
        }
        #endregion

        #region Construtores
        /// <summary>
        /// Starts with empty, non-null objects so bindings and commands have something to read
        /// before InicializarCommand loads real data.
        /// </summary>
        public VendaEndereco_ViewModel()
        {
            this.VendaSelecionada = new Venda();
            this.VendaEndereco = new PessoaEndereco();
            this.IsEditando = false;
            this.ConsultarCRM = false;
        }
        #endregion

        #region Propriedades
        public Venda VendaSelecionada
        {
            get { return _vendaSelecionada; }
            set
            {
                if (Equals(_vendaSelecionada, value)) return;
                _vendaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaSelecionada));
            }
        }
        public PessoaEndereco VendaEndereco
        {
            get { return _vendaEndereco; }
            set
            {
                if (Equals(_vendaEndereco, value)) return;
                _vendaEndereco = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaEndereco));
            }
        }
        public bool ConsultarCRM
        {
            get { return _consultarCRM; }
            set
            {
                if (_consultarCRM == value) return;
                _consultarCRM = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConsultarCRM));
            }
        }
        #endregion

        #region Metodos
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("IsEditando");
            Lorlaren_NotifyPropertyChanged("IsNotEditando");
        }
        #endregion

        #region Commands
        #region InicializarCommand

        private ICommand _InicializarCommand;

        /// <summary>
        /// The handler is created on first read and cached, so every binding gets the same ICommand
        /// instance.
        /// </summary>
        public ICommand InicializarCommand
        {
            get
            {
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((object venda) =>
                   InicializarCommandExecute(venda)));
            }
        }

        /// <summary>
        /// The parameter is object because the command passes any CommandParameter through; only a
        /// Venda causes loading, while any other value just resets editing and still reports
        /// success.
        /// </summary>
        private async void InicializarCommandExecute(object venda)
        {
            if (IsBusy) return;

            // IsBusy is set before Task.Run so that a second trigger, arriving while the worker
            // thread is still starting, is rejected by the check above.
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.ComandoExecutado = _InicializarCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    // A return inside try still runs finally, so a cancelled command clears IsBusy
                    // and raises the after hook too.
                    if (this.ComandoCancelado) return;

                    var venda_selecionada = venda as Venda;
                    if (venda_selecionada != null)
                    {
                        using (var cn = new Conexao())
                        {
                            // The sale is reloaded in full, then the client in simple form, and
                            // then the client's address list is attached to that client; all three
                            // reads share one connection.
                            this.VendaSelecionada = new VendaDal(cn).Carregar(venda_selecionada.IdEmpresa, venda_selecionada.Id, CargaBusca.Completa);
                            this.VendaSelecionada.Cliente = new PessoaDal(cn).Carregar(venda_selecionada.Cliente.Id, CargaBusca.Simples);
                            this.VendaSelecionada.Cliente.Enderecos = new PessoaEnderecoDal(cn).Listar(this.VendaSelecionada.Cliente);
                            // The test uses the Obra on the freshly loaded sale, but the Id
                            // reloaded is taken from the Obra on the argument; when there is no
                            // Obra Id, the company's Obra from the session takes its place.
                            if(this.VendaSelecionada.Obra?.Id > 0)
                                this.VendaSelecionada.Obra = new ObraDal(cn).Carregar(venda_selecionada.Obra.Id);
                            else
                                this.VendaSelecionada.Obra = Sessao.Current.Acesso.Empresa.Obra;
                        }
                    }

                    this.IsEditando = false;

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Errors are not rethrown: the message goes to RespostaComando and is logged,
                    // and Sucesso is left untouched.
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region AdicionarEnderecoCommand
        private ICommand _AdicionarEnderecoCommand;

        public ICommand AdicionarEnderecoCommand
        {
            get
            {
                return _AdicionarEnderecoCommand ?? (_AdicionarEnderecoCommand = new CommandHandler(() =>
                   AdicionarEnderecoCommandExecute()));
            }
        }

        /// <summary>
        /// Starts a new address: the working address is replaced by an empty PessoaEndereco and
        /// editing is turned on, while the sale itself stays unchanged.
        /// </summary>
        private async void AdicionarEnderecoCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.ComandoExecutado = _AdicionarEnderecoCommand;
                    this.AntesExecutarComandoRaise(this, new System.EventArgs());
                    if (this.ComandoCancelado) return;

                    this.VendaEndereco = new PessoaEndereco();
                    this.IsEditando = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region AlterarEnderecoCommand
        private ICommand _AlterarEnderecoCommand;

        public ICommand AlterarEnderecoCommand
        {
            get
            {
                return _AlterarEnderecoCommand ?? (_AlterarEnderecoCommand = new CommandHandler(() =>
                   AlterarEnderecoCommandExecute()));
            }
        }

        /// <summary>
        /// Edits the address already on the sale by loading a fresh copy from the database by
        /// ClienteEndereco.Id, so changes in the form do not touch the sale until Concluir.
        /// </summary>
        private async void AlterarEnderecoCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.ComandoExecutado = _AlterarEnderecoCommand;
                    this.AntesExecutarComandoRaise(this, new System.EventArgs());
                    if (this.ComandoCancelado) return;

                    using (var cn = new Conexao())
                        this.VendaEndereco = new PessoaEnderecoDal(cn).Carregar(this.VendaSelecionada.ClienteEndereco.Id, CargaBusca.Simples);
                    this.IsEditando = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region BuscaCepCommand
        private ICommand _BuscaCepCommand;

        public ICommand BuscaCepCommand
        {
            get
            {
                return _BuscaCepCommand ?? (_BuscaCepCommand = new CommandHandler(() =>
                   BuscaCepCommandExecute()));
            }
        }

        /// <summary>
        /// Only the IsBusy check happens here; the work is handed to ExecutarBuscaCep on a worker
        /// thread without the before and after hooks used by the other commands.
        /// </summary>
        private async void BuscaCepCommandExecute()
        {
            if (IsBusy) return;

            await System.Threading.Tasks.Task.Run(new Action(ExecutarBuscaCep));
        }
        #endregion

        #region ConcluirCommand
        private ICommand _ConcluirCommand;

        public ICommand ConcluirCommand
        {
            get
            {
                return _ConcluirCommand ?? (_ConcluirCommand = new CommandHandler(() =>
                   ConcluirCommandExecute()));
            }
        }

        /// <summary>
        /// The steps run in a fixed order: copy and validate the address, get release if needed,
        /// save the address, link it to the sale, then check and save the Obra. Each step opens its
        /// own connection, so a later failure leaves the earlier writes in place.
        /// </summary>
        private async void ConcluirCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.ComandoExecutado = _ConcluirCommand;
                    this.AntesExecutarComandoRaise(this, new System.EventArgs());
                    if (this.ComandoCancelado) return;

                    // The address block runs only when the working address has a Logradouro;
                    // without one, the sale's current ClienteEndereco is used as it is by the
                    // checks below.
                    if (this.VendaEndereco != null && this.VendaEndereco.Endereco.Logradouro.IsNotNull())
                    {
                        // The working address's Id is carried over, so an address loaded by
                        // Alterar is updated and one made by Adicionar (Id 0) is inserted; the
                        // address is always typed as Entrega for the sale's client.
                        this.VendaSelecionada.ClienteEndereco.Id = this.VendaEndereco?.Id == 0 ? 0 : this.VendaEndereco.Id;
                        this.VendaSelecionada.ClienteEndereco.Endereco = this.VendaEndereco.Endereco;
                        this.VendaSelecionada.ClienteEndereco.IdPessoa = this.VendaSelecionada.Cliente.Id;
                        this.VendaSelecionada.ClienteEndereco.Tipo = TipoEndereco.Entrega;
                        // The CEP is reduced to its digits before any comparison or lookup, so a
                        // formatted value and its bare digits count as the same CEP.
                        this.VendaSelecionada.ClienteEndereco.Endereco.Cep = this.VendaSelecionada.ClienteEndereco.Endereco.Cep.OnlyNumber(false);

                        // For an existing address the stored copy is reloaded; if its CEP digits
                        // differ from the edited ones, IsValidado is cleared so the CEP is looked
                        // up again below.
                        if (this.VendaEndereco?.Id > 0)
                        {
                            PessoaEndereco pe;
                            using (var cn = new Conexao())
                                pe = new PessoaEnderecoDal(cn).Carregar(this.VendaEndereco.Id, CargaBusca.Simples);

                            if (this.VendaSelecionada.ClienteEndereco.Endereco.Cep.OnlyNumber(false) != pe.Endereco.Cep.OnlyNumber(false))
                                this.VendaSelecionada.ClienteEndereco.IsValidado = false;
                        }
                        
                        EnderecoBll.Validar(this.VendaSelecionada.ClienteEndereco.Endereco);
                        List<Notificacao> notificacoesSistema = new List<Notificacao>();
                        // The CEP lookup runs only for addresses not yet validated, and on a copy
                        // of the Endereco, so the lookup cannot change the address being saved.
                        if (!this.VendaSelecionada.ClienteEndereco.IsValidado)
                        {
                            var endereco = new Endereco(this.VendaSelecionada.ClienteEndereco.Endereco);
                            string excecao = string.Empty;
                            try
                            {
                                // A false result is kept as a message and thrown after the try, so
                                // it is not caught by the catch below. A true result marks the
                                // address validated only when it is new (Id 0).
                                if (!BuscarCepService.ConsultarCep(endereco))
                                    excecao = $"O Cep {endereco.Cep.FormatoCep()} informado no cadastro do cliente é inválido.{Environment.NewLine}Corrija o cadastro e tente novamente.";
                                else if (this.VendaSelecionada.ClienteEndereco.Id == 0)
                                    this.VendaSelecionada.ClienteEndereco.IsValidado = true;
                            }
                            catch (Exception)
                            {
                                // When the lookup itself throws, the sale is not stopped here;
                                // instead a release notification is built that names the sale and
                                // the client, and is handled below.
                                var notificacaoExcecao = new Notificacao
                                {
                                    Empresa = Sessao.Current.Acesso.Empresa,
                                    Usuario = Sessao.Current.Acesso.Usuario,
                                    Tipo = NotificacaoTipo.Liberacao,
                                    Permissao = 1012,
                                    Origem = "Venda",
                                    Id1 = this.VendaSelecionada.Id,
                                    Id2 = this.VendaSelecionada.Cliente.Id,
                                    Titulo = "Cep não validado no cadastro do Cliente",
                                    Descricao = $"Não foi possível validar se o CEP do cliente é correto.{Environment.NewLine}" +
                                        $"Cliente: {this.VendaSelecionada.Cliente.NomeFantasia} (Id: {this.VendaSelecionada.Cliente.Id}){Environment.NewLine}" +
                                        $"Cep: {Environment.NewLine}{string.Join(Environment.NewLine, endereco.Cep.FormatoCep())}"
                                };
                                notificacoesSistema.Add(notificacaoExcecao);
                            }

                            if (excecao.IsNotNull()) throw new ArgumentException(excecao);
                        }

                        // A notification exists only when the CEP service failed; it is saved in a
                        // transaction so it has an Id before access is requested.
                        if (notificacoesSistema.Any())
                        {
                            using (var cn = new Conexao())
                            {
                                cn.StartTransaction();
                                foreach (var n in notificacoesSistema)
                                    new NotificacaoDal(cn).Salvar(n);
                                cn.Commit();
                            }

                            // The access hook gets the saved notifications; afterwards each is
                            // reloaded in full so that its history shows whether someone released
                            // it.
                            this.SolicitarAcessoComandoRaise(this, new LorlarenAcessoEventArgs(notificacoesSistema));

                            using (var cn = new Conexao())
                                for (int i = 0; i < notificacoesSistema.Count; i++)
                                    notificacoesSistema[i] = new NotificacaoDal(cn).Carregar(notificacoesSistema[i].Id, CargaBusca.Completa);

                            // Any notification without a Liberado history entry counts as refused;
                            // if there is even one, the whole command stops.
                            var notificacoesAbortadas = notificacoesSistema.Where(n => !n.Historico.Exists(h => h.Tipo == NotificacaoHistoricoTipo.Liberado));
                            if (notificacoesAbortadas.Any())
                            {
                                using (var cn = new Conexao())
                                {
                                    cn.StartTransaction();
                                    foreach (var n in notificacoesAbortadas)
                                    {
                                        // Only still-pending notifications are closed: each gets a
                                        // Cancelado history entry and the status Concluida, in one
                                        // transaction, before the error is thrown.
                                        if (n.Status == StatusNotificacao.Pendente)
                                        {
                                            var h = new NotificacaoHistorico
                                            {
                                                Usuario = Sessao.Current.Acesso.Usuario,
                                                Notificacao = n,
                                                Tipo = NotificacaoHistoricoTipo.Cancelado,
                                                Observacao = "Usuário desistiu da solicitação"
                                            };
                                            new NotificacaoHistoricoDal(cn).Salvar(h);

                                            n.Status = StatusNotificacao.Concluida;
                                            new NotificacaoDal(cn).Salvar(n);
                                        }
                                    }
                                    cn.Commit();
                                }
                                throw new ArgumentException("A operação não foi autorizada.");
                            }
                        }

                        // Reached only when the CEP was confirmed, the lookup was skipped because
                        // the address was already validated, or every notification was released.
                        using (var cn = new Conexao())
                            new PessoaEnderecoDal(cn).Salvar(this.VendaSelecionada.ClienteEndereco);
                    }

                    // This check runs after the save and also when the address block was skipped,
                    // so a sale left with no saved address (Id 0 or null) stops here.
                    if (!(this.VendaSelecionada.ClienteEndereco?.Id > 0))
                        throw new ArgumentException("Selecione o Endereço de Entrega");

                    // Only the link between the sale and its delivery address is updated, by
                    // company Id and sale Id.
                    using (var cn = new Conexao())
                        new VendaDal(cn).AlterarClienteEnderecoNaVenda(this.VendaSelecionada.ClienteEndereco.Id, this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id);

                    using (var cn = new Conexao())
                    {
                        if (this.VendaSelecionada.Obra?.Id > 0)
                        {
                            // The Obra is reloaded so that the owner check uses the stored Pessoa
                            // rather than whatever the sale held in memory.
                            this.VendaSelecionada.Obra = new ObraDal(cn).Carregar(this.VendaSelecionada.Obra.Id);
                            // The Obra must belong either to the sale's client or to the consumer
                            // client set in the sale configuration; any other owner stops the
                            // command.
                            if (this.VendaSelecionada.Obra.Pessoa.Id != this.VendaSelecionada.Cliente.Id
                                && this.VendaSelecionada.Obra.Pessoa.Id != Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor.Id)
                                throw new ArgumentException("A obra selecionada deve estar ligado ao cliente da venda ou ao cliente 'CONSUMIDOR'");

                            new VendaDal(cn).SalvarObra(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, this.VendaSelecionada.Obra.Id);

                            // Except for the Obra Ids listed here, the Obra's owner is then set to
                            // the sale's client, both in the Obra record and in its CRM record.
                            if (!this.VendaSelecionada.Obra.Id.IsIn(314, 519, 520))
                            {
                                this.VendaSelecionada.Obra.Pessoa = this.VendaSelecionada.Cliente;
                                new ObraDal(cn).AlterarPessoaObra(this.VendaSelecionada.Obra);
                                new ObraDal(cn).AlterarPessoaObraCrm(this.VendaSelecionada.Obra);
                            }
                        }
                        else throw new ArgumentException("Obra da venda não identificada");
                    }
                    // Sucesso is set only when every step above completed without throwing.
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
                    this.DepoisExecutarComandoRaise(this, new System.EventArgs());
                }
            });
        }
        #endregion
        #endregion
    }
}

/*
 * Backs a screen that edits and lists Obra records. It holds search filters, the selected Obra and
 * the list of results, and exposes commands to load, search, save, delete, conclude and look up a
 * postal code. Each command returns at once if IsBusy, sets IsBusy, then runs its body in
 * Task.Run: it records ComandoExecutado, raises the before event, stops if ComandoCancelado, does
 * its data work through a fresh Conexao and DAL/BLL objects, then sets Sucesso or puts the
 * exception message in RespostaComando and logs it. A finally block always clears IsBusy and
 * raises the after event. Permission flags read from the session in the constructor drive the
 * Permite* properties the view binds to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.ConsultaPublica;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    public sealed class Obra_ViewModel : Base_ViewModel
    {
        #region Permissões Privadas

        /// <summary>
        /// Backing field for the create permission, read once from the session in the constructor.
        /// </summary>
        private bool _NivelCadastrar;
        /// <summary>
        /// The setter returns early on an unchanged value, so no notification fires. Otherwise it
        /// also raises PermiteCadastrar and PermiteSalvar, because both are computed from this flag
        /// and the view only rereads them on notification.
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                if (_NivelCadastrar == value)
                {
                    return;
                }

                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool _NivelAlterar;
        /// <summary>
        /// Same pattern as NivelCadastrar: a change re-raises the computed PermiteAlterar and
        /// PermiteSalvar.
        /// </summary>
        private bool NivelAlterar
        {
            get => _NivelAlterar;
            set
            {
                if (_NivelAlterar == value)
                {
                    return;
                }

                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool _NivelExcluir;
        /// <summary>
        /// Only PermiteExcluir depends on this flag. ExcluirCommandExecute and
        /// ConcluirCommandExecute both check it directly.
        /// </summary>
        private bool NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                if (_NivelExcluir == value)
                {
                    return;
                }

                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool _Editando;
        /// <summary>
        /// True when InicializarCommandExecute loaded an existing Obra (Id &gt; 0) and false for a
        /// new one. PermiteSalvar and SalvarCommandExecute use it to choose between the alter
        /// permission and the create permission.
        /// </summary>
        private bool Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value)
                {
                    return;
                }

                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// These are computed, not stored, so a change in IsBusy alone raises nothing for them.
        /// CanExecuteAllCommands exists to re-raise them around each command.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;
        public bool PermiteAlterar => NivelAlterar && !IsBusy;
        public bool PermiteExcluir => NivelExcluir && !IsBusy;
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads (Editando &amp;&amp; NivelAlterar)
        /// || (!Editando &amp;&amp; NivelCadastrar &amp;&amp; !IsBusy). Example: Editando = true,
        /// NivelAlterar = true and IsBusy = true gives true, since !IsBusy only applies to the
        /// second branch.
        /// </summary>
        public bool PermiteSalvar => Editando && NivelAlterar || !Editando && NivelCadastrar && !IsBusy;

        #endregion

        #region Construtor

        /// <summary>
        /// Needs Sessao.Current with Acesso.Empresa set, or construction throws. FiltroEmpresa
        /// defaults to the session's company, which PesquisarCommandExecute uses to drop other
        /// companies' records. ObraSelecionada and Obras start non-null, so bindings have an object
        /// to show before any command runs.
        /// </summary>
        public Obra_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivObraCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivObraAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivObraExcluir);
            FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            ObraSelecionada = new Obra();
            Obras = new List<Obra>();
        }

        #endregion

        #region Propriedades

        private string _FiltroNome;
        private Pessoa _FiltroPessoa;
        private Cidade _FiltroCidade;
        private int? _FiltroEmpresa;
        private DateTime? _FiltroInclusaoI;
        private DateTime? _FiltroInclusaoF;
        private bool? _FiltroConcluido;
        private Obra _Obra;
        private List<Obra> _Obras;

        public string FiltroNome
        {
            get => _FiltroNome;
            set
            {
                // Ordinal, case-sensitive comparison: changing only the letter case still
                // notifies, and two nulls count as equal.
                if (string.Equals(_FiltroNome, value, StringComparison.Ordinal))
                {
                    return;
                }
                _FiltroNome = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNome));
            }
        }

        public Pessoa FiltroPessoa
        {
            get => _FiltroPessoa;
            set
            {
                // The static object.Equals gives true when both references are the same object or
                // both are null; otherwise it calls the instance's Equals.
                if (Equals(_FiltroPessoa, value))
                {
                    return;
                }
                _FiltroPessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa));
            }
        }

        public Cidade FiltroCidade
        {
            get => _FiltroCidade;
            set
            {
                if (Equals(_FiltroCidade, value))
                {
                    return;
                }
                _FiltroCidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCidade));
            }
        }

        /// <summary>
        /// PesquisarCommandExecute keeps only records whose IdEmpresa equals this value.
        /// </summary>
        public int? FiltroEmpresa
        {
            get => _FiltroEmpresa;
            set
            {
                if (Equals(_FiltroEmpresa, value))
                {
                    return;
                }
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        public DateTime? FiltroInclusaoI
        {
            get => _FiltroInclusaoI;
            set
            {
                if (Equals(_FiltroInclusaoI, value))
                {
                    return;
                }
                _FiltroInclusaoI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroInclusaoI));
            }
        }

        public DateTime? FiltroInclusaoF
        {
            get => _FiltroInclusaoF;
            set
            {
                if (Equals(_FiltroInclusaoF, value))
                {
                    return;
                }
                _FiltroInclusaoF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroInclusaoF));
            }
        }

        public bool? FiltroConcluido
        {
            get => _FiltroConcluido;
            set
            {
                if (Equals(_FiltroConcluido, value))
                {
                    return;
                }
                _FiltroConcluido = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroConcluido));
            }
        }

        /// <summary>
        /// The one record that the Salvar, Excluir, Concluir and BuscaCep commands act on.
        /// InicializarCommandExecute replaces it.
        /// </summary>
        public Obra ObraSelecionada
        {
            get => _Obra;
            set
            {
                if (Equals(_Obra, value))
                {
                    return;
                }
                _Obra = value;
                Lorlaren_NotifyPropertyChanged(nameof(ObraSelecionada));
            }
        }

        /// <summary>
        /// PesquisarCommandExecute assigns a new list and then filters that same instance with
        /// RemoveAll. The notification fires on the assignment, and the later in-place removals
        /// raise no notification of their own.
        /// </summary>
        public List<Obra> Obras
        {
            get => _Obras;
            set
            {
                if (Equals(_Obras, value))
                {
                    return;
                }

                _Obras = value;
                Lorlaren_NotifyPropertyChanged(nameof(Obras));
            }
        }
        #endregion

        #region Comandos

        /// <summary>
        /// Each command is created lazily on first read and cached in its field. The Execute
        /// methods compare against these fields when they set ComandoExecutado.
        /// </summary>
        private ICommand _InicializarCommand;

        /// <summary>
        /// Re-raises the computed permission properties so the view picks up the current IsBusy
        /// value. Commands call it after setting IsBusy and again in finally.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        /// <summary>
        /// Unlike the other commands, this one passes the command parameter through: the Obra to
        /// open, or null for a new one.
        /// </summary>
        public ICommand InicializarCommand =>
            _InicializarCommand ?? (_InicializarCommand = new CommandHandler(obra =>
            {
                InicializarCommandExecute(obra);
            }));

        /// <summary>
        /// IsBusy is tested and set on the calling thread before Task.Run, so a second invocation
        /// that arrives while this one is queued returns immediately. Being async void, callers
        /// cannot await it and learn the outcome only through the after event and the Sucesso and
        /// RespostaComando properties.
        /// </summary>
        private async void InicializarCommandExecute(object obra)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();

                    // Set before the before event is raised, so the value is already current when
                    // handlers run.
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // When a handler cancels, the method returns without setting Sucesso. The
                    // finally block still clears IsBusy and raises the after event.
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // A parameter that is not an Obra throws InvalidCastException, which the catch
                    // turns into RespostaComando. A null parameter casts to null and takes the
                    // else branch.
                    var obra1 = (Obra)obra;
                    // With a null obra1 the lifted comparison null > 0 is false. Only a positive
                    // Id triggers a database reload, which replaces the passed object with the
                    // stored record.
                    if (obra1?.Id > 0)
                    {
                        using (var conexao = new Conexao())
                        {
                            obra1 = new ObraDal(conexao).Carregar(obra1.Id);
                        }

                        Editando = obra1.Id > 0;
                    }
                    else
                    {
                        Editando = false;
                    }
                    // Worked cases: a null parameter gives a new Obra tied to the session company.
                    // A passed Obra with Id 0 is kept as the same object and keeps its own
                    // IdEmpresa. Both cases leave Editando false.
                    ObraSelecionada = obra1 ?? new Obra { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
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

        private ICommand _PesquisarCommand;

        public ICommand PesquisarCommand =>
            _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(PesquisarCommandExecute));

        /// <summary>
        /// Loads every Obra with full data in one call and applies all filters in memory, in order:
        /// company, name, city, person, concluded.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }
                    using (var cx = new Conexao())
                        Obras = new ObraDal(cx).Listar(carga: CargaBusca.Completa);
                    // The company filter runs first, so the check below sees only this company's
                    // records.
                    Obras.RemoveAll(x => x.IdEmpresa != FiltroEmpresa);
                    // If nothing remains for the company and the session lacks access 960, the
                    // search fails with this message. With that access, an empty list continues to
                    // the other filters.
                    if (Obras != null && !Obras.Any() && !Sessao.Current.PermiteAcesso(960))
                    {
                        throw new Exception("Não é possível exibir Obras em outro Empresa.");
                    }
                    if (FiltroNome.IsNotNull())
                    {
                        // The filter text with a trailing % is passed to Funcoes.Like as the
                        // pattern for each name.
                        Obras.RemoveAll(x => !Funcoes.Like(x.Nome, FiltroNome + "%", true));
                    }
                    if (FiltroCidade != null)
                    {
                        // Dereferences Endereco.Cidade on every remaining record. A record without
                        // them throws, and the catch turns that into RespostaComando.
                        Obras.RemoveAll(x => x.Endereco.Cidade.Id != FiltroCidade.Id);
                    }
                    if (FiltroPessoa != null)
                    {
                        Obras.RemoveAll(x => x.Pessoa.Id != FiltroPessoa.Id);
                    }
                    if (FiltroConcluido != null)
                    {
                        Obras.RemoveAll(x => x.Concluido != FiltroConcluido.Value);
                    }
                    // An empty final result only sets an informational message: Sucesso is still
                    // set to true below.
                    if (Obras != null && !Obras.Any())
                    {
                        RespostaComando = "Nenhum registro encontrato.";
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
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _SalvarCommand;

        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(SalvarCommandExecute));

        /// <summary>
        /// The permission check runs before the before event, so an unauthorized save never reaches
        /// the handlers.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    // Example: a new Obra (Editando false) needs NivelCadastrar, and a loaded one
                    // (Editando true) needs NivelAlterar.
                    if (Editando && !NivelAlterar || !Editando && !NivelCadastrar)
                    {
                        throw new Exception(
                            "Usuário sem permissão para excutar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Runs before the postal code check. Any exception it throws ends the save
                    // through the outer catch, and nothing is written.
                    ObraBll.Validar(ObraSelecionada);
                    var notificacoes = new List<Notificacao>();
                    // The lookup is skipped once IsEnderecoValidado is true. A false result
                    // prepares an error message, and true marks the address validated. An
                    // exception from the service does not stop the save; it instead queues a
                    // release request notification with permission 34100.
                    if (!ObraSelecionada.IsEnderecoValidado)
                    {
                        var endereco = new Endereco(ObraSelecionada.Endereco);
                        var mensagem = "";
                        try
                        {
                            var resultado = BuscarCepService.ConsultarCep(endereco, null);
                            if (!resultado)
                            {
                                mensagem = "O Cep " + endereco.Cep.FormatoCep() + " informado no cadastro da Obra é inválido." +
                                           Environment.NewLine + "Corrija o cadastro e tente novamente.";
                            }
                            else { ObraSelecionada.IsEnderecoValidado = true; }
                        }
                        catch (Exception)
                        {
                            notificacoes.Add(new Notificacao
                            {
                                Empresa = Sessao.Current.Acesso.Empresa,
                                Usuario = Sessao.Current.Acesso.Usuario,
                                Tipo = NotificacaoTipo.Liberacao,
                                Permissao = 34100,
                                Origem = "Obra",
                                Id1 = ObraSelecionada.Id,
                                Id2 = ObraSelecionada.Pessoa.Id,
                                Titulo = "Cep não validado no cadastro da Obra",
                                Descricao = "Não foi possível validar se o CEP da obra é correto." + Environment.NewLine
                                        + $"Obra: {ObraSelecionada.Nome} (Id: {ObraSelecionada.Id}){Environment.NewLine}" + "Cep: " + Environment.NewLine
                                        + string.Join(Environment.NewLine, new[]
                                        {
                                            endereco.Cep.FormatoCep(),
                                        })
                            });
                        }
                        // Thrown outside the inner try so the inner catch, which only queues a
                        // notification, cannot absorb it.
                        if (mensagem.IsNotNull())
                        {
                            throw new ArgumentException(mensagem);
                        }
                    }

                    // Notifications are saved in one transaction before the access request event,
                    // so handlers see stored records with Ids. They are then reloaded with full
                    // data so the history written during the request can be read.
                    if (notificacoes.Any())
                    {
                        using (var conexao = new Conexao())
                        {
                            conexao.StartTransaction();
                            foreach (var item in notificacoes)
                            {
                                new NotificacaoDal(conexao).Salvar(item);
                            }
                            conexao.Commit();
                        }
                        SolicitarAcessoComandoRaise(this, new LorlarenAcessoEventArgs(notificacoes));
                        using (var conexao = new Conexao())
                        {
                            for (var i = 0; i < notificacoes.Count; i++)
                            {
                                notificacoes[i] = new NotificacaoDal(conexao).Carregar(notificacoes[i].Id, CargaBusca.Completa);
                            }
                        }

                        // Where is lazy: the filter runs again for both the Any check and the
                        // foreach, both times over the reloaded list.
                        var notificacoesNegadas = 
                            notificacoes.Where(n => !n.Historico.Exists(h => h.Tipo == NotificacaoHistoricoTipo.Liberado));
                        if (notificacoesNegadas.Any())
                        {
                            using (var conexao = new Conexao())
                            {
                                conexao.StartTransaction();
                                foreach (var notificacao in notificacoesNegadas)
                                {
                                    // Only pending requests are closed, with a blocked history
                                    // entry and a concluded status. Any request without a released
                                    // entry, pending or not, still aborts the save below.
                                    if (notificacao.Status == StatusNotificacao.Pendente)
                                    {
                                        var historico = new NotificacaoHistorico
                                        {
                                            Usuario = Sessao.Current.Acesso.Usuario,
                                            Notificacao = notificacao,
                                            Tipo = NotificacaoHistoricoTipo.Bloqueado,
                                            Observacao = "Usuário desistiu da solicitação"
                                        };
                                        new NotificacaoHistoricoDal(conexao).Salvar(historico);

                                        notificacao.Status = StatusNotificacao.Concluida;
                                        new NotificacaoDal(conexao).Salvar(notificacao);
                                    }
                                }
                                conexao.Commit();
                            }
                            throw new ArgumentException("A operação não foi autorizada.");
                        }
                    }
                    var obraAtual = new Obra();
                    using (var conexao = new Conexao())
                    {
                        conexao.StartTransaction();
                        // Reads the stored record inside the same transaction before
                        // ObraBll.Salvar overwrites it, so the previous Pessoa can be compared
                        // afterwards.
                        obraAtual = new ObraDal(conexao).Carregar(ObraSelecionada.Id);
                        ObraBll.Salvar(ObraSelecionada, conexao);
                        if (obraAtual != null)
                        {
                                // Lists CRM records with simple loading and takes the first whose
                                // Obra matches this one.
                                var crm = new CrmDal(conexao).Listar(null, null, null, CrmFiltroData.Data,
                                                                null, null, null, null, null, null, null, null, null, false, CargaBusca.Simples)?.FirstOrDefault(x => x.Obra?.Id == ObraSelecionada.Id);
                            if (crm != null)
                            {
                                // The CRM link is updated only when a matching CRM record exists
                                // and the Pessoa changed. Example: a stored Pessoa Id 5 saved as
                                // Id 8 calls AlterarPessoaObraCrm.
                                if (obraAtual.Pessoa.Id != ObraSelecionada.Pessoa.Id)
                                {
                                    new ObraDal(conexao).AlterarPessoaObraCrm(ObraSelecionada);
                                }
                            }
                        }
                        conexao.Commit();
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

        private ICommand _BuscaCepCommand;

        public ICommand BuscaCepCommand =>
            _BuscaCepCommand ?? (_BuscaCepCommand = new CommandHandler(BuscaCepCommandExecute));

        /// <summary>
        /// Passes the selected Obra's own Endereco to the lookup, while SalvarCommandExecute passes
        /// a new Endereco built from it. The boolean result is not examined, so Sucesso is true
        /// whenever no exception occurs.
        /// </summary>
        private async void BuscaCepCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _BuscaCepCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }
                    BuscarCepService.ConsultarCep(ObraSelecionada.Endereco, null);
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
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand =>
            _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(ExcluirCommandExecute));

        /// <summary>
        /// Checks NivelExcluir before the before event, then deletes through ObraBll.Excluir inside
        /// a transaction that is committed only if the call returns.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ExcluirCommand;
                    if (!NivelExcluir)
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }
                    using (var conexao = new Conexao())
                    {
                        conexao.StartTransaction();
                        ObraBll.Excluir(ObraSelecionada, conexao);
                        conexao.Commit();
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

        private ICommand _ConcluirCommand;
        public ICommand ConcluirCommand =>
            _ConcluirCommand ?? (_ConcluirCommand = new CommandHandler(ConcluirCommandExecute));

        /// <summary>
        /// Uses the same NivelExcluir permission as ExcluirCommandExecute. The conclude step runs
        /// in its own committed transaction.
        /// </summary>
        private async void ConcluirCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ConcluirCommand;
                    if (!NivelExcluir)
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }
                    using (var conexao = new Conexao())
                    {
                        conexao.StartTransaction();
                        new ObraDal(conexao).Concluir(ObraSelecionada);
                        conexao.Commit();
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

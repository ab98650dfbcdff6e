/*
 * A view model for searching, sending and exporting DF-e inutilizações. The constructor reads the
 * session's two permission levels, picks the record to edit and sets the search filters to today's
 * date and the NFe model. The three commands share one flow: return at once if IsBusy, run the
 * work on Task.Run, raise the before-event and stop if ComandoCancelado is set, then store the
 * results or the exception message. In finally, each command clears IsBusy, refreshes
 * PermiteInutilizar and PermiteExportar, and raises the after-event. Results are reported through
 * Inutilizacoes, AvisosComando, RespostaComando and Sucesso.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.DFe;
using System.IO;
using System.Xml;
using System.Windows.Input;
using Lorlaren.Business;
using System.Linq;
using System.Threading.Tasks;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// View Model para inutilização de DF-e
    /// </summary>
    /// <remarks><see cref="T:Lorlaren.UI.ViewModel.Base_ViewModel" /></remarks>
    public class DfeInutilizacao_ViewModel : Base_ViewModel
    {
        #region Properties

        /// <summary>
        /// Backing field for NivelInutilizar. The setter also notifies PermiteInutilizar, because
        /// that property is computed from this value.
        /// </summary>
        private bool _nivelInutilizar;

        /// <summary>
        /// Indica se o usuário da sessão atual tem permissão para executar a ação de inutilizar
        /// </summary>
        private bool NivelInutilizar
        {
            get
            {
                return _nivelInutilizar;
            }
            set
            {
                if (_nivelInutilizar == value)
                    return;

                _nivelInutilizar = value;
                // PermiteInutilizar has no setter of its own, so a binding re-reads it only when
                // it is named in a notification like this one.
                Lorlaren_NotifyPropertyChanged("PermiteInutilizar");
                Lorlaren_NotifyPropertyChanged("NivelInutilizar");
            }
        }

        private bool _nivelExportar;

        /// <summary>
        /// Indica se o usuário da sessão atual tem permissão para executar a ação de exportar
        /// </summary>
        private bool NivelExportar
        {
            get
            {
                return _nivelExportar;
            }
            set
            {
                if (_nivelExportar == value)
                    return;

                _nivelExportar = value;
                // Same reason as above: PermiteExportar is derived from this flag and IsBusy.
                Lorlaren_NotifyPropertyChanged("PermiteExportar");
                Lorlaren_NotifyPropertyChanged("NivelExportar");
            }
        }

        /// <summary>
        /// Indica se a ação de inutilizar deve ser permitida considerando o nível de acesso do usuário da sessão atual e se o app esta aguardando alguma oepração
        /// </summary>
        public bool PermiteInutilizar
        {
            get
            {
                // True only when the user has the permission and no command is running. For
                // example, with the permission granted and a search running, IsBusy is true, so
                // this returns false.
                return NivelInutilizar && !IsBusy;
            }
        }

        /// <summary>
        /// Indica se a ação de exportar deve ser permitida considerando o nível de acesso do usuário da sessão atual e se o app esta aguardando alguma oepração
        /// </summary>
        public bool PermiteExportar
        {
            get
            {
                return NivelExportar && !IsBusy;
            }
        }

        #endregion

        #region Construtores
        /// <summary>
        /// Inicia uma nova instância da classe <see cref="T:Lorlaren.UI.ViewModel.DfeInutilizacao_ViewModel" />
        /// </summary>
        /// <param name="inutilizacao">Inutilização para definir</param>
        public DfeInutilizacao_ViewModel(DfeInutilizacao inutilizacao)
        {
            // Carrega niveis de acesso
            NivelInutilizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeInutilizacaoInutilizar);
            NivelExportar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeInutilizacaoExportar);

            // A non-null argument is used only for its Id, and the record is reloaded from the
            // database, so values set on the passed object but not saved are dropped. If Carregar
            // returns null, the next check replaces it with a blank record.
            if (inutilizacao != null)
            {
                using (Conexao cnn = new Conexao())
                {
                    DfeInutilizacaoDal dfeDal = new DfeInutilizacaoDal(cnn);
                    inutilizacao = dfeDal.Carregar(inutilizacao.Id);
                }
            }
            if (inutilizacao == null)
            {
                inutilizacao = new DfeInutilizacao();
                // A new record is assigned to the company of the current session's access.
                inutilizacao.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
            }
            InutilizacaoSelecionada = inutilizacao;

            // Starts as an empty list, so bindings do not see null before the first search.
            Inutilizacoes = new List<DfeInutilizacao>();
            FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            FiltroModelo = DfeModelo.NFe;
            FiltroDataInicial = DateTime.Today;
            FiltroDataFinal = DateTime.Today;
        }

        #endregion

        #region Filtros para pesquisa

        private int? _filtroEmpresa;

        /// <summary>
        /// Código da empresa para pesquisa
        /// </summary>
        public Nullable<int> FiltroEmpresa
        {
            get
            {
                return _filtroEmpresa;
            }
            set
            {
                // object.Equals also handles two nulls, so assigning an equal value raises no
                // notification.
                if (object.Equals(_filtroEmpresa, value))
                    return;

                _filtroEmpresa = value;
                Lorlaren_NotifyPropertyChanged("FiltroEmpresa");
            }
        }

        private DfeModelo? _filtroModelo;

        /// <summary>
        /// Modelo para pesquisa
        /// </summary>
        public Nullable<DfeModelo> FiltroModelo
        {
            get
            {
                return _filtroModelo;
            }
            set
            {
                if (object.Equals(_filtroModelo, value))
                    return;

                _filtroModelo = value;
                Lorlaren_NotifyPropertyChanged("FiltroModelo");
            }
        }

        private DateTime _filtroDataInicial;

        /// <summary>
        /// Data inicial para pesquisa
        /// </summary>
        public DateTime FiltroDataInicial
        {
            get
            {
                return _filtroDataInicial;
            }
            set
            {
                if (DateTime.Equals(_filtroDataInicial, value))
                    return;

                _filtroDataInicial = value;
                Lorlaren_NotifyPropertyChanged("FiltroDataInicial");
            }
        }

        private DateTime _filtroDataFinal;

        /// <summary>
        /// Data final para pesquisa
        /// </summary>
        public DateTime FiltroDataFinal
        {
            get
            {
                return _filtroDataFinal;
            }
            set
            {
                if (DateTime.Equals(_filtroDataFinal, value))
                    return;

                _filtroDataFinal = value;
                Lorlaren_NotifyPropertyChanged("FiltroDataFinal");
            }
        }

        #endregion

        #region Selecionados

        private DfeInutilizacao _inutilizacaoSelecionada;

        /// <summary>
        /// Inutilização para ser enviada
        /// </summary>
        public DfeInutilizacao InutilizacaoSelecionada
        {
            get
            {
                return _inutilizacaoSelecionada;
            }
            set
            {
                if (object.Equals(_inutilizacaoSelecionada, value))
                    return;

                _inutilizacaoSelecionada = value;
                Lorlaren_NotifyPropertyChanged("InutilizacaoSelecionada");
            }
        }

        #endregion

        #region Collections

        private List<DfeInutilizacao> _inutilizacoes;

        /// <summary>
        /// Lista de inutilizações de um resultado de pesquisa
        /// </summary>
        public List<DfeInutilizacao> Inutilizacoes
        {
            get
            {
                return _inutilizacoes;
            }
            set
            {
                if (object.Equals(_inutilizacoes, value))
                    return;

                _inutilizacoes = value;
                Lorlaren_NotifyPropertyChanged("Inutilizacoes");
            }
        }
        #endregion

        #region Validacoes
        /// <summary>
        /// Validação para executar os comandos
        /// </summary>
        /// <remarks>
        /// <para>Atualmente permite que os comandos sejam executados independente de parâmetro, mas se for o caso de ter que decidir se os comandos podem ser ou não
        /// executados, coloque aqui.</para>
        /// </remarks>
        public void CanExecuteAllCommands()
        {
            // Only raises notifications; it does not change whether a command can run. It is
            // called at the start and in finally of each command because IsBusy changes both
            // derived flags.
            Lorlaren_NotifyPropertyChanged("PermiteInutilizar");
            Lorlaren_NotifyPropertyChanged("PermiteExportar");
        }


        #endregion

        #region Commands

        private ICommand _PesquisarCommand;

        /// <summary>
        /// Comando para pesquisar inutilizações
        /// </summary>
        public ICommand PesquisarCommand
        {
            get
            {
                // Created on first access and cached. Each execute method assigns this same field
                // to ComandoExecutado, so listeners can compare the reference to know which
                // command ran.
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }

        /// <summary>
        /// Executa a pesquisa para o comando <see cref="PesquisarCommand" />
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // Verifica se está ocupado
            if (IsBusy)
                return;

            // Set before the await, so a second click that comes before the background work starts
            // sees IsBusy and returns.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    // Set before the before-event, so its handlers can tell which command is
                    // starting.
                    ComandoExecutado = _PesquisarCommand;

                    // A handler may set ComandoCancelado. Returning then still goes through
                    // finally, so IsBusy is cleared and the after-event is still raised.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    AvisosComando = string.Empty;
                    List<DfeInutilizacao> inutilizacoes;

                    using (Conexao cnn = new Conexao())
                    {
                        // A null FiltroEmpresa passes null instead of an Empresa. The final date
                        // is widened to the last tick of its day: 10 March becomes 10 March
                        // 23:59:59.9999999, so records from any time that day fall in the range.
                        inutilizacoes = new DfeInutilizacaoDal(cnn).Listar(FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value }, FiltroModelo, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                        Inutilizacoes = inutilizacoes;
                    }

                    // Set only on the success path; a cancel or an exception leaves Sucesso as it
                    // was.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown. Its message goes to RespostaComando and it is
                    // logged, and finally still runs.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
                }
                finally
                {
                    // Runs after success, cancel and error alike, so the busy state is always
                    // released.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _InutilizarCommand;

        /// <summary>
        /// Comando para enviar a inutilização para SEFAZ
        /// </summary>
        public ICommand InutilizarCommand
        {
            get
            {
                return _InutilizarCommand ?? (_InutilizarCommand = new CommandHandler(() => InutilizarCommandExecute()));
            }
        }

        /// <summary>
        /// Executa o envio para a SEFAZ para o comando <see cref="InutilizarCommand" />
        /// </summary>
        private async void InutilizarCommandExecute()
        {
            // Verifica se está ocupado
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, enviando inutilização...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _InutilizarCommand;

                    // The permission is checked here as well as through PermiteInutilizar, so
                    // running the command directly is still refused. The check comes before the
                    // before-event, so its handlers do not run for a user without access, and the
                    // catch block reports the message.
                    if (!NivelInutilizar)
                        throw new Exception("Usuário sem permissão para executar essa ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Only the NFe model is accepted. Any other model throws, with its enum
                    // description in the message.
                    if (!new DfeModelo[]
                    {
                        DfeModelo.NFe,
                    }.Contains(InutilizacaoSelecionada.Modelo))
                        throw new ArgumentException("Não é possível enviar inutilizaçao para DFe do modelo \"" + Funcoes.GetEnumDescription(InutilizacaoSelecionada.Modelo) + "\"");

                    string resposta = string.Empty;

                    Empresa empresa;
                    // The company is loaded from the selected record's IdEmpresa with
                    // CargaBusca.Completa, not from the search filter.
                    using (Conexao cnn = new Conexao())
                        empresa = new EmpresaDal(cnn).Carregar(InutilizacaoSelecionada.IdEmpresa, CargaBusca.Completa);

                    // The Nfe object is disposed after the send. It subscribes to the handler
                    // before Inutilizar is called, so progress messages update TextoAguardar
                    // during the send.
                    using (Nfe EnviarInutilizacao = new Nfe(InutilizacaoSelecionada.Modelo, empresa))
                    {
                        EnviarInutilizacao.EstadoAtualChanged += Nfe_EstadoAtualChanged;
                        // resposta starts empty and is passed by ref. Whatever Inutilizar writes
                        // into it is copied to both AvisosComando and RespostaComando.
                        EnviarInutilizacao.Inutilizar(InutilizacaoSelecionada, ref resposta);
                        AvisosComando = resposta;
                        RespostaComando = resposta;
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        private void Nfe_EstadoAtualChanged(object sender, EventArgs e)
        {
            // The sender must implement IEstadoAtual; its current state text becomes the waiting
            // message shown while the command is busy.
            TextoAguardar = (sender as IEstadoAtual).EstadoAtual;
        }

        private ICommand _ExportarXmlCommand;

        /// <summary>
        /// Comando para exportar xml das inutilizações para diretório
        /// </summary>
        public ICommand ExportarXmlCommand
        {
            get
            {
                // Unlike the other two commands, this one passes the command parameter on; it is
                // used as the target directory.
                return _ExportarXmlCommand ?? (_ExportarXmlCommand = new CommandHandler(path => ExportarXmlCommandExecute(path)));
            }
        }

        /// <summary>
        /// Executa a exportação dos xmls para o comando <see cref="ExportarXmlCommand" />
        /// </summary>
        /// <param name="path">Diretório para exportar xml</param>
        private async void ExportarXmlCommandExecute(object path)
        {
            // Verifica se está ocupado
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, exportando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ExportarXmlCommand;

                    if (!NivelExportar)
                        throw new Exception("Usuário sem permissão para executar essa ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    AvisosComando = string.Empty;

                    // One connection is shared by every XML lookup in the loop.
                    using (Conexao cnn = new Conexao())
                    {
                        // The items come from Tag, not from Inutilizacoes, so the caller must put
                        // a List<DfeInutilizacao> there. Any other type makes the cast throw, and
                        // the catch block reports it.
                        foreach (DfeInutilizacao item in (List<DfeInutilizacao>)Tag)
                        {
                            // A record without an access key adds a warning line and is skipped,
                            // so the rest are still exported.
                            if (Funcoes.IsNull(item.ChaveAcesso))
                            {
                                AvisosComando += string.Format("Chave de acesso da inutilização {0} está em branco. {1}", item.Id, Environment.NewLine);
                                continue;
                            }

                            // The key is reduced to its digits before the lookup, and a missing
                            // XML is also only a warning.
                            DfeXml dfeXml = new DfeXmlDal(cnn).Carregar(item.ChaveAcesso.OnlyNumber());
                            if (dfeXml == null)
                            {
                                AvisosComando += "Xml da chave " + item.ChaveAcesso.OnlyNumber() + " não localizado. " + Environment.NewLine;
                                continue;
                            }

                            // The file is named after the stored XML's key digits plus ".xml"
                            // inside the given directory, and File.WriteAllBytes overwrites a file
                            // that already has that name. A write error stops the remaining items
                            // through the catch block.
                            File.WriteAllBytes(Path.Combine(path.ToString(), dfeXml.ChaveAcesso.OnlyNumber() + ".xml"), dfeXml.XmlBytes);
                        }
                    }

                    // Trim removes the newline after the last warning, and leaves an empty string
                    // when every item was exported.
                    AvisosComando = AvisosComando.Trim();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

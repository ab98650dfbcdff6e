/*
 * Backs a partner screen. It loads a Pessoa with its contacts, lists the sales in which that
 * partner is the commissioned party within optional date ranges, and lets the user save or remove
 * contacts. Each command runs its work on a thread-pool task behind an IsBusy guard, raises a
 * before event, checks ComandoCancelado, reports errors through RespostaComando and a log, and
 * raises an after event in a finally block. Permissions are read once at construction and combined
 * with IsBusy into the Permite* flags, which CanExecuteAllCommands re-announces whenever the busy
 * state changes. InicializarCommand has to run first, because it fills ParceiroSelecionado and
 * Contatos; the contact commands then work on ContatoSelecionado against them.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class PessoaControleParceiro_ViewModel : Base_ViewModel
    {
        #region Permissões
        /// <summary>
        /// Permission flags for contacts. They are set only in the constructor from the current
        /// session and do not change afterwards.
        /// </summary>
        bool nivelAdicionarContato;
        bool nivelAlterarContato;
        bool nivelRemoverContato;

        /// <summary>
        /// The setter also announces PermiteAdicionarContato, because that flag is derived from
        /// this value and the UI would otherwise keep showing the old state.
        /// </summary>
        bool NivelAdicionarContato
        {
            get
            {
                return nivelAdicionarContato;
            }
            set
            {
                if (nivelAdicionarContato == value)
                    return;

                nivelAdicionarContato = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.PermiteAdicionarContato));
                Lorlaren_NotifyPropertyChanged(nameof(this.NivelAdicionarContato));
            }
        }
        bool NivelAlterarContato
        {
            get
            {
                return nivelAlterarContato;
            }
            set
            {
                if (nivelAlterarContato == value)
                    return;

                nivelAlterarContato = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.PermiteAlterarContato));
                Lorlaren_NotifyPropertyChanged(nameof(this.NivelAlterarContato));
            }
        }
        bool NivelRemoverContato
        {
            get
            {
                return nivelRemoverContato;
            }
            set
            {
                if (nivelRemoverContato == value)
                    return;

                nivelRemoverContato = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.PermiteRemoverContato));
                Lorlaren_NotifyPropertyChanged(nameof(this.NivelRemoverContato));
            }
        }

        /// <summary>
        /// These flags are computed and have no backing fields. They depend on IsBusy, so they go
        /// stale unless CanExecuteAllCommands re-announces them after every change of IsBusy.
        /// </summary>
        public bool PermiteAdicionarContato { get { return NivelAdicionarContato && !IsBusy; } }
        public bool PermiteAlterarContato { get { return NivelAlterarContato && !IsBusy; } }
        public bool PermiteRemoverContato { get { return NivelRemoverContato && !IsBusy; } }
        #endregion

        #region Construtores
        /// <summary>
        /// Reads the three contact permissions from Business.Sessao.Current before anything else.
        /// It then sets non-null placeholders, so bindings have an object and empty lists to show
        /// before InicializarCommand loads real data.
        /// </summary>
        public PessoaControleParceiro_ViewModel()
        {
            #region Níveis de acesso
            this.NivelAdicionarContato = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaContatoAdicionar);
            this.NivelAlterarContato = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaContatoAlterar);
            this.NivelRemoverContato = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaContatoRemover);
            #endregion

            ParceiroSelecionado = new Pessoa();
            ContatoSelecionado = new PessoaContato();
            Vendas = new List<Venda>();
            Contatos = new List<PessoaContato>();
        }
        #endregion

        #region Variáveis globais

        /// <summary>
        /// Optional date filters for the sales search. Null leaves that bound open. The setters
        /// skip the notification when the value is unchanged, and two nulls compare equal.
        /// </summary>
        DateTime? dataInicialFiltro;
        public DateTime? DataInicialFiltro
        {
            get
            {
                return dataInicialFiltro;
            }
            set
            {
                if (dataInicialFiltro == value)
                    return;

                dataInicialFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.DataInicialFiltro));
            }
        }

        DateTime? dataFinalFiltro;
        public DateTime? DataFinalFiltro
        {
            get
            {
                return dataFinalFiltro;
            }
            set
            {
                if (dataFinalFiltro == value)
                    return;

                dataFinalFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.DataFinalFiltro));
            }
        }
        DateTime? previsaoInicialFiltro;
        public DateTime? PrevisaoInicialFiltro
        {
            get
            {
                return previsaoInicialFiltro;
            }
            set
            {
                if (previsaoInicialFiltro == value)
                    return;

                previsaoInicialFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.PrevisaoInicialFiltro));
            }
        }

        DateTime? previsaoFinalFiltro;
        public DateTime? PrevisaoFinalFiltro
        {
            get
            {
                return previsaoFinalFiltro;
            }
            set
            {
                if (previsaoFinalFiltro == value)
                    return;

                previsaoFinalFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.PrevisaoFinalFiltro));
            }
        }
        DateTime? validadeIncialFiltro;
        public DateTime? ValidadeIncialFiltro
        {
            get
            {
                return validadeIncialFiltro;
            }
            set
            {
                if (validadeIncialFiltro == value)
                    return;

                validadeIncialFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.ValidadeIncialFiltro));
            }
        }

        DateTime? validadeFinalFiltro;
        public DateTime? ValidadeFinalFiltro
        {
            get
            {
                return validadeFinalFiltro;
            }
            set
            {
                if (validadeFinalFiltro == value)
                    return;

                validadeFinalFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.ValidadeFinalFiltro));
            }
        }
        

        Pessoa parceiroSelecionado;

        /// <summary>
        /// Uses static Equals, so assigning the same instance again raises no notification.
        /// </summary>
        public Pessoa ParceiroSelecionado
        {
            get
            {
                return parceiroSelecionado;
            }
            set
            {
                if (Equals(parceiroSelecionado, value))
                    return;

                parceiroSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.ParceiroSelecionado));
            }
        }

        PessoaContato contatoSelecionado;

        public PessoaContato ContatoSelecionado
        {
            get
            {
                return contatoSelecionado;
            }
            set
            {
                if (Equals(contatoSelecionado, value))
                    return;

                contatoSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.ContatoSelecionado));
            }
        }

        List<Venda> vendas;

        public List<Venda> Vendas
        {
            get
            {
                return vendas;
            }
            set
            {
                if (Equals(vendas, value))
                    return;

                vendas = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.Vendas));
            }
        }

        List<PessoaContato> contatos;

        /// <summary>
        /// For a List, Equals compares references unless overridden. Re-assigning the same list,
        /// even after changing its items, raises nothing, which is why the contact commands set
        /// this to null first.
        /// </summary>
        public List<PessoaContato> Contatos
        {
            get
            {
                return contatos;
            }
            set
            {
                if (Equals(contatos, value))
                    return;

                contatos = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.Contatos));
            }
        }

        string dataCadastro;
        /// <summary>
        /// Ordinal comparison is used, so only a character-for-character change raises a
        /// notification.
        /// </summary>
        public string DataCadastro
        {
            get
            {
                return dataCadastro;
            }
            set
            {
                if (StringComparer.Ordinal.Equals(dataCadastro, value))
                    return;

                dataCadastro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.DataCadastro));
            }
        }
        string dataAtualizacao;
        public string DataAtualizacao
        {
            get
            {
                return dataAtualizacao;
            }
            set
            {
                if (StringComparer.Ordinal.Equals(dataAtualizacao, value))
                    return;

                dataAtualizacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.DataAtualizacao));
            }
        }
        
        string dataUltimaVenda;
        public string DataUltimaVenda
        {
            get
            {
                return dataUltimaVenda;
            }
            set
            {
                if (StringComparer.Ordinal.Equals(dataUltimaVenda, value))
                    return;

                dataUltimaVenda = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.DataUltimaVenda));
            }
        }
        string dataUltimaComissao;

        public string DataUltimaComissao
        {
            get
            {
                return dataUltimaComissao;
            }
            set
            {
                if (StringComparer.Ordinal.Equals(dataUltimaComissao, value))
                    return;

                dataUltimaComissao = value;

                Lorlaren_NotifyPropertyChanged(nameof(this.DataUltimaComissao));
            }
        }

        #endregion

        #region Execeutar comandos
        /// <summary>
        /// Re-announces the three Permite* flags. It is called after IsBusy changes, because those
        /// flags read IsBusy but IsBusy does not announce them itself.
        /// </summary>
        void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(this.PermiteAdicionarContato));
            Lorlaren_NotifyPropertyChanged(nameof(this.PermiteAlterarContato));
            Lorlaren_NotifyPropertyChanged(nameof(this.PermiteRemoverContato));
        }
        #endregion

        #region Implementações dos comandos

        #region InicializarCommand
        private ICommand _InicializarCommand;

        public ICommand InicializarCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(p => InicializarCommandExecute(p)));
            }
        }

        /// <summary>
        /// Expects a Pessoa as the parameter. It reloads that partner fully, starts the sales
        /// search, loads the partner's contacts, and turns the newest contact date into text in
        /// DataUltimaComissao.
        /// </summary>
        private async void InicializarCommandExecute(object pessoa)
        {
            // Returns at once if a command is already running.
            if (IsBusy)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = false;
                    TextoAguardar = "Aguarde, processando...";

                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;

                    // If ComandoCancelado is set once this event returns, the work is skipped, but
                    // the finally block still runs and raises the after event.
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region executar

                    using (Conexao c = new Conexao())
                    {
                        Core.Dal.PessoaDal vendaMDB = new Core.Dal.PessoaDal(c);

                        // If the parameter is not a Pessoa, `as` gives null, and reading Id throws
                        // into the catch below. The reload replaces the passed object, so later
                        // code sees the fully loaded partner.
                        ParceiroSelecionado = vendaMDB.Carregar((pessoa as Pessoa).Id, CargaBusca.Completa);

                        //Buscar Vendas
                        Task tarefaBuscarVendas = Task.Run(() => PesquisarVendaCommandExecute());

                        // The sales search started just above runs on its own task and is not
                        // awaited. It reads ParceiroSelecionado as set on the line before it,
                        // opens its own connection, and may finish after this method raises its
                        // after event.
                        Contatos = new PessoaContatoDal(c).Listar(ParceiroSelecionado);
                        if (Contatos != null)
                        {
                            // Orders the contact dates newest first and keeps at most one. The
                            // Count check below chooses between that date and the fallback.
                            var dates = (from x in this.Contatos
                                         orderby x.Data descending
                                         select x.Data).Take(1);

                            // If there are no contacts, this falls back to now, so the span below is
                            // zero and the 'never' message is shown.
                            DateTime dataContato = dates.Count() > 0 ? dates.First() : DateTime.Now;

                            // Montando data do ultimo contato
                            var agora = DateTime.Now;
                            // The fallback to now is taken before agora, so the span is a tiny
                            // non-negative value. Any span under one second, whether from the
                            // fallback or from a very recent contact, takes the first branch.
                            TimeSpan ultimaComissao = agora - dataContato;
                            if ((ultimaComissao.Days == 0) && (ultimaComissao.Hours == 0) && (ultimaComissao.Minutes == 0) && (ultimaComissao.Seconds == 0))
                            {
                                DataUltimaComissao = "Nunca atualizado!";
                            }
                            else
                            {
                                // Splits the days into 365-day years and 30-day months. For
                                // example, 400 days gives 1 year, leaving 35, which is 1 month
                                // with 5 days left, so the text is "1 anos, 1 meses e 5 dias.".
                                int dias = ultimaComissao.Days;
                                var diasAnos = dias / 365;
                                var diasTotal = dias - (diasAnos * 365);
                                var diasMeses = diasTotal / 30;
                                var resto = diasTotal - (diasMeses * 30);

                                // resto can only be 0 when diasTotal is 0, so this branch is taken
                                // whenever the day count is a multiple of 365. That includes 0
                                // days, where hours, minutes and seconds are shown instead. For
                                // exactly 365 days it shows only the leftover hours.
                                if (diasTotal == 0 && resto == 0)
                                {

                                    int horas = ultimaComissao.Hours;
                                    var minutos = ultimaComissao.Minutes;
                                    var segundos = ultimaComissao.Seconds;

                                    DataUltimaComissao = $"{horas}Hr : {minutos}min : {segundos}s";
                                }
                                else
                                {
                                    DataUltimaComissao = $"{diasAnos} anos, {diasMeses} meses e {resto} dias.";
                                }
                            }
                        }
                    }

                    #endregion

                    // Reached only when nothing threw and the command was not cancelled.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ComandoCancelado = true;

                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs on success, on failure and on the cancel return, so the busy state, the
                    // Permite* flags and the after event are always restored or raised.
                    IsBusy = false;

                    CanExecuteAllCommands();

                    DepoisExecutarComandoRaise(this, new EventArgs());
                }

            });
        }
        #endregion

        #region PesquisarVendaCommand
        private ICommand _PesquisarVendaCommand;

        public ICommand PesquisarVendaCommand
        {
            get
            {
                return _PesquisarVendaCommand ?? (_PesquisarVendaCommand = new CommandHandler(() => PesquisarVendaCommandExecute()));
            }
        }

        /// <summary>
        /// Runs the sales search for ParceiroSelecionado as the commissioned party, using the six
        /// date filters. It then writes the time since the newest sale into DataUltimaVenda.
        /// </summary>
        private async void PesquisarVendaCommandExecute()
        {
            if (IsBusy)
                return;

            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _PesquisarVendaCommand;

                    // The window copies the chosen period into the filters here.
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region executar

                    // With no partner, no query runs and Vendas and DataUltimaVenda keep their
                    // previous values, yet Sucesso is still set.
                    if (ParceiroSelecionado != null)
                    {
                        using (Conexao c = new Conexao())
                        {
                            VendaDal vendaMDB = new VendaDal(c);

                            // Moves the final date to the last tick of that day, so any time on
                            // that day is included. For example, a final date at 00:00 becomes
                            // 23:59:59.9999999 on the same day, and null stays null. The other
                            // filters are passed unchanged.
                            var tarefaBusarVendas = vendaMDB.Listar(null, datai: DataInicialFiltro, dataf: DataFinalFiltro?.Date.AddDays(1).AddTicks(-1), previsaoI: PrevisaoInicialFiltro, previsaoF: PrevisaoFinalFiltro,
                                validadeI: ValidadeIncialFiltro, validadeF: ValidadeFinalFiltro, comissionado: ParceiroSelecionado);

                            Vendas = tarefaBusarVendas;

                            if (Vendas != null)
                            {
                                // Takes the DateTime part of DataHora from the newest sale, or
                                // nothing when the list is empty.
                                var dates = (from x in this.Vendas
                                             orderby x.DataHora descending
                                             select x.DataHora.DateTime).Take(1);

                                // If there are no sales, this falls back to now, so the span below is
                                // zero and the 'never' message is shown.
                                DateTime dataVenda = dates.Count() > 0 ? dates.First() : DateTime.Now;

                                // Montando data da ultima venda
                                var agora = DateTime.Now;
                                TimeSpan ultimaVenda = agora - dataVenda;
                                // As with contacts, a span under one second, including the
                                // empty-list fallback, gives the "never bought" text.
                                if ((ultimaVenda.Days == 0) && (ultimaVenda.Hours == 0) && (ultimaVenda.Minutes == 0) && (ultimaVenda.Seconds == 0))
                                {
                                    DataUltimaVenda = "Nunca comprou!";
                                }
                                else
                                {
                                    // Uses the same year, month and day split as for contacts. For
                                    // example, 95 days gives 0 years and 3 months of 30 days with
                                    // 5 days left.
                                    int dias = ultimaVenda.Days;
                                    var diasAnos = dias / 365;
                                    var diasTotal = dias - (diasAnos * 365);
                                    var diasMeses = diasTotal / 30;
                                    var resto = diasTotal - (diasMeses * 30);

                                    if (diasTotal == 0 && resto == 0)
                                    {

                                        int horas = ultimaVenda.Hours;
                                        var minutos = ultimaVenda.Minutes;
                                        var segundos = ultimaVenda.Seconds;

                                        DataUltimaVenda = $"{horas}Hr : {minutos}min : {segundos}s";
                                    }
                                    else
                                    {
                                        DataUltimaVenda = $"{diasAnos} anos, {diasMeses} meses e {resto} dias.";
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ComandoCancelado = true;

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

        #region SalvarContatoCommand
        private ICommand _SalvarContatoCommand;

        public ICommand SalvarContatoCommand
        {
            get
            {
                return _SalvarContatoCommand ?? (_SalvarContatoCommand = new CommandHandler(() => SalvarContatoCommandExecute()));
            }
        }

        /// <summary>
        /// Validates and saves ContatoSelecionado for the current partner, adds it to Contatos if
        /// it is new, and forces the list binding to refresh.
        /// </summary>
        private async void SalvarContatoCommandExecute()
        {
            if (IsBusy)
                return;

            // IsBusy is set before awaiting, so a second click during the switch to the worker
            // task is rejected by the guard above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";

                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarContatoCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region executar

                    // Validation runs before any connection is opened. If it throws, nothing is
                    // saved and the message ends up in RespostaComando.
                    Business.PessoaContatoBll.Validar(ContatoSelecionado);

                    List<PessoaContato> contatos = new List<PessoaContato>();

                    // The new list is replaced at once; contatos now refers to the same instance
                    // as Contatos, so the Add below changes the bound list itself.
                    contatos = Contatos;

                    using (Conexao c = new Conexao())
                    {
                        // Links the contact to the loaded partner before saving.
                        ContatoSelecionado.Parceiro = ParceiroSelecionado;
                        new Core.Dal.PessoaContatoDal(c).Salvar(ContatoSelecionado);
                    }

                    // The contact is added only when no listed contact has the same Id, so saving
                    // an edited contact does not duplicate it.
                    if (!contatos.Exists(x => x.Id == ContatoSelecionado.Id))
                        contatos.Add(ContatoSelecionado);

                    // Setting null first makes the setter see a different reference each time, so
                    // two notifications fire and the view reloads the changed list.
                    Contatos = null;
                    Contatos = contatos;

                    Sucesso = true;

                    #endregion
                }
                catch (Exception ex)
                {
                    // Unlike the load and search commands, this catch does not set
                    // ComandoCancelado, and Sucesso keeps whatever value it had before the
                    // failure.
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

        #region RemoverContatoCommand
        private ICommand _RemoverContatoCommand;

        public ICommand RemoverContatoCommand
        {
            get
            {
                return _RemoverContatoCommand ?? (_RemoverContatoCommand = new CommandHandler(() => RemoverContatoCommandExecute()));
            }
        }

        /// <summary>
        /// Deletes ContatoSelecionado by Id in the database, drops it from Contatos, and refreshes
        /// the list binding.
        /// </summary>
        private async void RemoverContatoCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // Sucesso is reset first, so after a failure it reads false instead of a value
                    // left by an earlier command.
                    Sucesso = false;
                    TextoAguardar = "Aguarde, processando...";

                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverContatoCommand;

                    // The permission check comes before the before event, so a user without the
                    // right never reaches the delete. The thrown message is shown through
                    // RespostaComando.
                    if (!NivelRemoverContato)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region executar

                    List<PessoaContato> contatos = new List<PessoaContato>();

                    contatos = Contatos;

                    // The database delete happens before the in-memory removal. If the delete
                    // throws, the list is left unchanged.
                    using (Conexao c = new Conexao())
                        new Core.Dal.PessoaContatoDal(c).Excluir(ContatoSelecionado.Id);

                    // Removes the first entry equal to the selected contact. If none matches, the
                    // list is left as it was.
                    contatos.Remove(ContatoSelecionado);

                    Contatos = null;
                    Contatos = contatos;

                    Sucesso = true;

                    #endregion
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;

                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // As in the other commands, this clears the busy state and re-announces the
                    // Permite* flags whatever the outcome, then raises the after event.
                    IsBusy = false;

                    CanExecuteAllCommands();

                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #endregion
    }
}

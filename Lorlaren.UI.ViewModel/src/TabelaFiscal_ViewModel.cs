/*
 * Backs the fiscal table screen. It holds four access flags, the search text and results, and the
 * table being edited, and offers five commands that do their work on a worker thread. The
 * constructor reads the access flags once from the session. The flags, IsBusy and Editando combine
 * into the Permite* properties the view binds to. InicializarCommand loads or creates the table in
 * TabelaSelecionada and sets Editando. SalvarCommand then uses Editando to choose between the
 * alter and the register permission, and ExcluirCommand deletes that same TabelaSelecionada. The
 * search, save, delete and initialize commands re-raise the Permite* notifications through
 * CanExecuteAllCommands when they finish.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// A view model for the TabelaFiscalView, along with all the logic used by the view.
    /// </summary>
	public class TabelaFiscal_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Register permission, set only in the constructor. The setter skips unchanged values and
        /// re-raises PermiteCadastrar and PermiteSalvar, the two properties derived from it.
        /// </summary>
        private bool _NivelCadastrar;
        private bool NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (_NivelCadastrar.Equals(value))
                    return;
                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Alter permission. It feeds both PermiteAlterarOuVisualizar and PermiteSalvar, so both
        /// are re-notified when it changes.
        /// </summary>
        private bool _NivelAlterar;
        private bool NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (_NivelAlterar.Equals(value))
                    return;
                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// View permission. Of the derived values, only PermiteAlterarOuVisualizar depends on it.
        /// </summary>
        private bool _NivelVisualizar;
        private bool NivelVisualizar
        {
            get { return _NivelVisualizar; }
            set
            {
                if (_NivelVisualizar.Equals(value))
                    return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>
        /// Delete permission. Of the derived values, only PermiteExcluir depends on it.
        /// </summary>
        private bool _NivelExcluir;
        private bool NivelExcluir
        {
            get { return _NivelExcluir; }
            set
            {
                if (_NivelExcluir.Equals(value))
                    return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// True only after InicializarCommandExecute has reloaded a table with a positive Id. It
        /// switches both PermiteSalvar and the permission check in SalvarCommandExecute between the
        /// alter flag and the register flag.
        /// </summary>
        private bool _Editando;
        private bool Editando
        {
            get { return _Editando; }
            set
            {
                if (_Editando.Equals(value))
                    return;
                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }


        /// <summary>
        /// These four values are computed on each read and have no setters. The view learns of
        /// changes only through the notifications raised by the flag setters, the Editando setter
        /// and CanExecuteAllCommands.
        /// </summary>
        public bool PermiteCadastrar { get { return NivelCadastrar && !IsBusy; } }
        public bool PermiteAlterarOuVisualizar { get { return (NivelVisualizar || NivelAlterar) && !IsBusy; } }
        public bool PermiteExcluir { get { return NivelExcluir && !IsBusy; } }
        /// <summary>
        /// Saving a loaded table needs only the alter flag, while saving a new one needs the
        /// register flag and an idle view model. For example, Editando false, NivelCadastrar true
        /// and IsBusy true gives false.
        /// </summary>
        public bool PermiteSalvar { get { return (Editando && NivelAlterar) || ((!Editando) && NivelCadastrar && !IsBusy); } }

        /// <summary>
        /// Initializes a new instance of the TabelaFiscalViewModel class.
        /// </summary>
        public TabelaFiscal_ViewModel()
        {
            // Each flag is asked of the current session once, and the setters are private. A
            // permission change later in the session therefore does not reach an open view.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaFiscalCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaFiscalVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaFiscalAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaFiscalExcluir);
            // These starting values keep the bound properties non-null: an empty search, a blank
            // table and an empty result list.
            NomeBusca = string.Empty;
            TabelaSelecionada = new TabelaFiscal();
            Tabelas = new List<TabelaFiscal>();
        }

        /// <summary>
        /// Sets and gets Nome on the model.
        /// </summary>
        private string _NomeBusca;
        /// <summary>
        /// Search text used by PesquisarCommandExecute. Assigning the same string again raises no
        /// notification.
        /// </summary>
        public string NomeBusca
        {
            get { return _NomeBusca; }
            set
            {
                if (String.Equals(_NomeBusca, value))
                    return;
                _NomeBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeBusca));
            }
        }

        /// <summary>
        /// Sets and gets TabelaSelecionada on the model.
        /// </summary>
        private TabelaFiscal _TabelaSelecionada;
        /// <summary>
        /// InicializarCommand replaces this with a fresh or reloaded instance. Save and delete act
        /// on whatever instance is here when they run.
        /// </summary>
        public TabelaFiscal TabelaSelecionada
        {
            get { return _TabelaSelecionada; }
            set
            {
                // Object.Equals defers to the type's own Equals. An instance equal to the current
                // one is therefore not stored and raises no notification.
                if (Object.Equals(_TabelaSelecionada, value))
                    return;
                _TabelaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(TabelaSelecionada));
            }
        }

        /// <summary>
        /// Sets and gets TabelaItemSelecionado on the model.
        /// </summary>
        private TabelaFiscalItem _TabelaItemSelecionado;
        public TabelaFiscalItem TabelaItemSelecionado
        {
            get { return _TabelaItemSelecionado; }
            set
            {
                if (Object.Equals(_TabelaItemSelecionado, value))
                    return;
                _TabelaItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(TabelaItemSelecionado));
            }
        }

        /// <summary>
        /// Sets and gets Tabelas on the model.
        /// </summary>
        private List<TabelaFiscal> _Tabelas;
        /// <summary>
        /// Each search replaces the whole list rather than changing it in place. List&lt;T&gt;
        /// raises no change events, so assigning a new list is what raises the notification for the
        /// view.
        /// </summary>
        public List<TabelaFiscal> Tabelas
        {
            get { return _Tabelas; }
            set
            {
                if (Object.Equals(_Tabelas, value))
                    return;
                _Tabelas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tabelas));
            }
        }

        /// <summary>
        /// Sinaliza que o status dos comandos pode ter mudado
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // Called before and after command work so that bindings re-read the four Permite*
            // values, all of which read IsBusy.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        /// <summary>
        /// Pesquisar Comando
        /// </summary>
        private ICommand _PesquisarCommand;
        /// <summary>
        /// The command object is built on first read and then reused, so the view always binds to
        /// one instance. That same instance is what PesquisarCommandExecute stores in
        /// ComandoExecutado.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => { PesquisarCommandExecute(); }));
        /// <summary>
        /// Every command follows the same flow: ignore the call while busy, else set IsBusy; on a
        /// worker thread, set ComandoExecutado; raise the before event, whose handlers may cancel; do the
        /// work. Errors go to RespostaComando and the log. The after event is raised in every case,
        /// including cancel.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // The check and the first IsBusy assignment run on the calling thread before the
            // await. A second click arriving before the worker starts is therefore already turned
            // away.
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;

                    ComandoExecutado = PesquisarCommand;

                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // A non-empty search becomes a prefix pattern, for example "Sim" becomes
                    // "Sim%"; an empty one passes an empty string to Listar. The connection is
                    // disposed as soon as Listar returns.
                    using (Conexao Conn = new Conexao())
                        Tabelas = new TabelaFiscalDal(Conn).Listar(Funcoes.IsNull(NomeBusca) ? string.Empty : $"{NomeBusca}%", CargaBusca.Simples);

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // If Listar throws, Tabelas is not assigned, so the previous results stay in
                    // place.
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

        /// <summary>
        /// Salvar Comando
        /// </summary>
        private ICommand _SalvarCommand;
        /// <summary>
        /// Built once on first read, like the other commands.
        /// </summary>
        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => { SalvarCommandExecute(); }));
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

                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = SalvarCommand;

                    // Editando picks the flag to check: true needs NivelAlterar, false needs
                    // NivelCadastrar. The check runs before the before-event, so handlers are not
                    // called for a user without the flag, and the catch below puts the message in
                    // RespostaComando.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Validation runs before the connection is opened, so a validation exception
                    // stops the save before any database work.
                    TabelaFiscalBll.Validar(TabelaSelecionada);

                    using (Conexao Conn = new Conexao())
                    {
                        // Item deletions, the header save and the item saves share one
                        // transaction, committed only after the last item is saved. An exception
                        // anywhere in between skips Commit.
                        Conn.StartTransaction();

                        // Only a table with a positive Id is read back from the database, so only
                        // such a table can have stored items that no longer appear in the edited
                        // list.
                        if (TabelaSelecionada.Id > 0)
                        {
                            var tabelaAntes = new TabelaFiscalDal(Conn).Carregar(TabelaSelecionada.Id);
                            if (tabelaAntes != null)
                            {
                                // Items in the stored copy whose Id is missing from the edited
                                // list are deleted. For example, stored Ids 1, 2, 3 and edited Ids
                                // 1, 3 plus a new item with Id 0 delete item 2 only. If Carregar
                                // returns null, nothing is deleted.
                                foreach (var itemExcluido in tabelaAntes.Itens.FindAll(a => !TabelaSelecionada.Itens.Exists(x => x.Id == a.Id)))
                                    new TabelaFiscalItemDal(Conn).Excluir(itemExcluido.Id);
                            }
                        }
                            
                        // The header is saved before the items. Each item is then pointed at this
                        // same header object before its own save.
                        new TabelaFiscalDal(Conn).Salvar(TabelaSelecionada);

                        foreach (var item in TabelaSelecionada.Itens)
                        {
                            item.Tabela = TabelaSelecionada;
                            new TabelaFiscalItemDal(Conn).Salvar(item);
                        }

                        Conn.Commit();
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

        /// <summary>
        /// Excluir Comando
        /// </summary>
        private ICommand _ExcluirCommand;
        /// <summary>
        /// Built once on first read, like the other commands.
        /// </summary>
        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => { ExcluirCommandExecute(); }));
        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = ExcluirCommand;

                    IsBusy = true;

                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    // The delete permission is checked on the worker thread after the wait text is
                    // set and before the before-event is raised.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The delete is a single call on its own connection with no explicit
                    // transaction. It acts on TabelaSelecionada as it is at this moment.
                    using (Conexao Conn = new Conexao())
                        new TabelaFiscalDal(Conn).Excluir(TabelaSelecionada.Id);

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

        /// <summary>
        /// ExportarExcel Comando
        /// </summary>
        private ICommand _ExportarExcelCommand;
        /// <summary>
        /// The command parameter is the destination file path; it is converted with ToString when
        /// the workbook is saved.
        /// </summary>
        public ICommand ExportarExcelCommand => _ExportarExcelCommand ?? (_ExportarExcelCommand = new CommandHandler(param => { ExportarExcelCommandExecute(param); }));
        private async void ExportarExcelCommandExecute(object path)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;

                    TextoAguardar = "Aguarde, pesquisando...";

                    ComandoExecutado = _ExportarExcelCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The table to export comes from Tag, not from TabelaSelecionada or the
                    // command parameter. A Tag of another type makes this cast throw, and the
                    // exception ends in the catch below.
                    TabelaFiscal _tabela = (TabelaFiscal)Tag;

                    using (Conexao Conn = new Conexao())
                        _tabela.Itens = new TabelaFiscalItemDal(Conn).Listar(_tabela, CargaBusca.Grade);

                    using (Escrita escrita = new Escrita())
                    {
                        escrita.Iniciar();
                        escrita.RenomearWorksheet("Tabela Fiscal");

                        escrita.Zebra = false;

                        // Row 1 holds the headers, written with IsCabecalho on. Data starts on row
                        // 2 with striping on, and column 3 is left empty throughout.
                        int row = 1;

                        escrita.IsCabecalho = true;
                        escrita.Escrever(row, 1, "# ID");
                        escrita.Escrever(row, 2, "Nome");

                        escrita.Escrever(row, 4, "Empresa");
                        escrita.Escrever(row, 5, "Natureza Operação");
                        escrita.Escrever(row, 6, "UF");
                        escrita.Escrever(row, 7, "Reg. Tributário");
                        escrita.Escrever(row, 8, "Contrib. Icms");
                        escrita.Escrever(row, 9, "CFOP");
                        escrita.Escrever(row, 10, "Icms [CST]");
                        escrita.Escrever(row, 11, "Icms [Red.] %");
                        escrita.Escrever(row, 12, "Icms [Aliq.] %");
                        escrita.Escrever(row, 13, "Pis [CST]");
                        escrita.Escrever(row, 14, "Pis [Aliq.] %");
                        escrita.Escrever(row, 15, "Cofins [CST]");
                        escrita.Escrever(row, 16, "Cofins [Aliq.] %");
                        escrita.Escrever(row, 17, "Icms [Aliq. Interna] %");
                        escrita.Escrever(row, 18, "Icms [Mot. Deson.] %");
                        escrita.Escrever(row, 19, "Icms [Aliq. Dife.] %");
                        escrita.Escrever(row, 20, "Icms [Aliq. Cred.] %");
                        escrita.Escrever(row, 21, "Icms ST [Iva] %");
                        escrita.Escrever(row, 22, "Icms ST [Red.] %");
                        escrita.Escrever(row, 23, "Icms ST [Aliq.] %");
                        escrita.Escrever(row, 24, "Fcp");
                        escrita.Escrever(row, 25, "Fcp Interno");
                        escrita.Escrever(row, 26, "Fcp St");
                        escrita.Escrever(row, 27, "Fcp St Interno");
                        escrita.Escrever(row, 28, "Pst");
                        escrita.Escrever(row, 29, "Icms Efet. [Red.] %");
                        escrita.Escrever(row, 30, "Icms Efet. [Aliq.] %");
                        escrita.Escrever(row, 31, "Ipi [Cst]");
                        escrita.Escrever(row, 32, "Ipi [Enquad.] %");
                        escrita.Escrever(row, 33, "Ipi [Aliq.] %");
                        escrita.IsCabecalho = false;

                        row = 2;

                        escrita.Zebra = true;

                        // Id and Nome are written once, on row 2, which is also the first item's
                        // row. For a table with three items, the items fill rows 2 to 4 and the
                        // name appears only beside the first. With no items, row 2 holds only Id
                        // and Nome.
                        escrita.Escrever(row, 1, _tabela.Id.ToString());
                        escrita.Escrever(row, 2, _tabela.Nome);
                        foreach (var item in _tabela.Itens)
                        {
                            escrita.Escrever(row, 4, item.IdEmpresa.ToString());
                            escrita.Escrever(row, 5, item.Natureza.Nome);
                            // Enum fields are written as their descriptions through
                            // GetEnumDescription; the other fields are written as they are or
                            // through ToString.
                            escrita.Escrever(row, 6, item.Uf.GetEnumDescription());
                            escrita.Escrever(row, 7, item.RegimeTributario.GetEnumDescription());
                            escrita.Escrever(row, 8, item.ContribuinteIcms.GetEnumDescription());
                            escrita.Escrever(row, 9, item.Cfop.ToString());
                            escrita.Escrever(row, 10, item.IcmsCst);
                            escrita.Escrever(row, 11, item.IcmsReducao);
                            escrita.Escrever(row, 12, item.IcmsAliquota);
                            escrita.Escrever(row, 13, item.PisCst);
                            escrita.Escrever(row, 14, item.PisAliquota);
                            escrita.Escrever(row, 15, item.CofinsCst);
                            escrita.Escrever(row, 16, item.CofinsAliquota);
                            escrita.Escrever(row, 17, item.IcmsAliquotaInterna);
                            escrita.Escrever(row, 18, item.IcmsMotivoDesoneracao);
                            escrita.Escrever(row, 19, item.IcmsAliquotaDiferimento);
                            escrita.Escrever(row, 20, item.IcmsCredito);
                            escrita.Escrever(row, 21, item.IcmsStIva);
                            escrita.Escrever(row, 22, item.IcmsStReducao);
                            escrita.Escrever(row, 23, item.IcmsStAliquota);
                            escrita.Escrever(row, 24, item.Fcp);
                            escrita.Escrever(row, 25, item.FcpInterno);
                            escrita.Escrever(row, 26, item.FcpSt);
                            escrita.Escrever(row, 27, item.FcpStInterno);
                            escrita.Escrever(row, 28, item.PSt);
                            escrita.Escrever(row, 29, item.IcmsEfetivoReducao);
                            escrita.Escrever(row, 30, item.IcmsEfetivoAliquota);
                            escrita.Escrever(row, 31, item.IpiCst);
                            escrita.Escrever(row, 32, item.IpiEnquadramento);
                            escrita.Escrever(row, 33, item.IpiAliquota);

                            row += 1;
                        }

                        // The file is written to the path given as the command parameter before
                        // the writer is disposed.
                        escrita.Salvar(path.ToString());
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

        /// <summary>
        /// Executa comando para inicializar a tabela
        /// </summary>
        private ICommand _InicializarCommand;
        /// <summary>
        /// The parameter is the table to open. A TabelaFiscal with a positive Id is reloaded from
        /// the database; anything else is used as it is or replaced by a new table.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(tabela => { InicializarCommandExecute(tabela); }));
        private async void InicializarCommandExecute(object tabela)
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

                    // Any other parameter, such as null or an unsaved table, skips the reload and
                    // leaves Editando false.
                    Editando = false;
                    // The pattern match tests the type and excludes null in one step.
                    if (tabela is TabelaFiscal t)
                    {
                        if (t.Id > 0)
                        {
                            // A positive Id means the table is stored, so it is read again and the
                            // editor works on the database copy rather than on the passed
                            // instance.
                            using (Conexao Conn = new Conexao())
                                tabela = new TabelaFiscalDal(Conn).Carregar((tabela as TabelaFiscal).Id);

                            // Editando becomes true only when the reloaded table has a positive
                            // Id.
                            Editando = (tabela as TabelaFiscal).Id > 0;
                        }
                    }

                    // A parameter that is not a TabelaFiscal, such as null, selects a blank
                    // TabelaFiscal. A TabelaFiscal without a positive Id is selected as passed,
                    // with Editando left false.
                    TabelaSelecionada = tabela as TabelaFiscal ?? new TabelaFiscal();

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

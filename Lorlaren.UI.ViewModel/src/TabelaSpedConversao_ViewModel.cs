/*
 * Backs a screen that lists, edits, saves and deletes SPED conversion entries, each identified by
 * the pair Tipo and Original. The constructor reads three access levels from the current session
 * and can reload a passed entry. Each command runs on a background task behind IsBusy, raises the
 * before and after events around its work, opens its own Conexao, and reports errors through
 * RespostaComando and the log. Search differs from a plain query: it loads every entry, filters
 * the list in memory, then sorts it.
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
    //SPED, ViewModel para a tabela de conversao de itens de entrada
    public sealed class TabelaSpedConversao_ViewModel : Base_ViewModel
    {
        //Atributos
        private Boolean _NivelCadastrar;
        private Boolean _NivelAlterar;
        private Boolean _NivelExcluir;
        //Propriedades
        private Boolean NivelCadastrar { get { return _NivelCadastrar; } set { if (_NivelCadastrar == value) { return; } _NivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
        /// <summary>
        /// Each Nivel setter also raises the matching Permite name, since that getter depends on
        /// it; an unchanged value raises nothing.
        /// </summary>
        private Boolean NivelAlterar { get { return _NivelAlterar; } set { if (_NivelAlterar == value) { return; } _NivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
        private Boolean NivelExcluir { get { return _NivelExcluir; } set { if (_NivelExcluir == value) { return; } _NivelExcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir)); } }
        //Getters
        public Boolean PermiteCadastrar { get { return NivelCadastrar && IsNotBusy; } }
        /// <summary>
        /// False while any command runs; CanExecuteAllCommands raises these names again when IsBusy
        /// changes inside a command.
        /// </summary>
        public Boolean PermiteAlterar { get { return NivelAlterar && IsNotBusy; } }
        public Boolean PermiteExcluir { get { return NivelExcluir && IsNotBusy; } }
        //Construtor
        public TabelaSpedConversao_ViewModel(TabelaSpedConversao conversao = null)
        {
            //Regras de negocio
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedConversaoCadastrar);
            // Levels are cached for the life of this instance, and save and delete check these
            // values instead of asking the session again.
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedConversaoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedConversaoExcluir);
            //Carrega a conversao
            if (conversao != null)
            {
                // The reload uses both Tipo and Original as the key; other fields of the argument
                // are ignored, and a null result falls back to a new empty entry.
                using (Conexao Conn = new Conexao())
                {
                    conversao = new TabelaSpedConversaoDal(Conn).Carregar(conversao.Tipo, conversao.Original);
                }
            }
            //Inicializa
            Conversoes = new List<TabelaSpedConversao>();
            // No filter is set here, so all three start null; a null FiltroTipo applies no type
            // filter.
            ConversaoSelecionada = conversao ?? new TabelaSpedConversao();
        }
        //Propriedades
        public SpedConversaoTipo? FiltroTipo { get { return _FiltroTipo; } set { if (_FiltroTipo == value) { return; } _FiltroTipo = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo)); } }
        private SpedConversaoTipo? _FiltroTipo;
        public String FiltroOriginal { get { return _FiltroOriginal; } set { if (_FiltroOriginal == value) { return; } _FiltroOriginal = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroOriginal)); } }
        private String _FiltroOriginal;
        public String FiltroResultado { get { return _FiltroResultado; } set { if (_FiltroResultado == value) { return; } _FiltroResultado = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroResultado)); } }
        private String _FiltroResultado;
        public TabelaSpedConversao ConversaoSelecionada { get { return _ConversaoSelecionada; } set { if (Equals(_ConversaoSelecionada, value)) { return; } _ConversaoSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(ConversaoSelecionada)); } }
        private TabelaSpedConversao _ConversaoSelecionada;
        public List<TabelaSpedConversao> Conversoes { get { return _Conversoes; } set { if (Equals(_Conversoes, value)) { return; } _Conversoes = value; Lorlaren_NotifyPropertyChanged(nameof(Conversoes)); } }
        private List<TabelaSpedConversao> _Conversoes;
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
            // Created on first access and reused, so this is the instance stored in
            // ComandoExecutado.
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }
        private ICommand _PesquisarCommand;
        private async void PesquisarCommandExecute()
        {
            // IsBusy is set on the calling thread before the task starts, so a repeated click is
            // rejected here before the background work begins.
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
                    // Handlers may set ComandoCancelado; returning then still runs finally, which
                    // clears IsBusy and raises the after event, but Sucesso is not set.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    // Listar takes no arguments, so every entry is loaded and the filters are
                    // applied afterwards with RemoveAll. The result is then sorted by the
                    // description text of Tipo, not its numeric value, and then by Original.
                    // Example: with 3 entries of which 2 have the selected Tipo, only those 2
                    // reach the text filters.
                    List<TabelaSpedConversao> lista;
                    using (Conexao Conn = new Conexao())
                    {
                        //Pesquisa todas
                        lista = new TabelaSpedConversaoDal(Conn).Listar();
                    }
                    //Tipo
                    if(FiltroTipo.HasValue)
                    {
                        // Keeps only entries whose Tipo equals the selected one.
                        lista.RemoveAll(cnv => cnv.Tipo != FiltroTipo.Value);
                    }
                    //Original
                    if(Funcoes.IsNotNull(FiltroOriginal))
                    {
                        // Exact, case-sensitive comparison after trimming only the filter text.
                        // Example: a filter of " 123 " keeps an OriginalProxy of "123" but not
                        // "1234", so partial text matches nothing.
                        lista.RemoveAll(cnv => cnv.OriginalProxy != FiltroOriginal.Trim());
                    }
                    //Resultado
                    if (Funcoes.IsNotNull(FiltroResultado))
                    {
                        // Same exact comparison, against ResultadoProxy; when both text filters
                        // are set, an entry must match both to remain.
                        lista.RemoveAll(cnv => cnv.ResultadoProxy != FiltroResultado.Trim());
                    }
                    //Ordena
                    Conversoes = lista.OrderBy(cnv => cnv.Tipo.GetEnumDescription()).ThenBy(cnv => cnv.Original).ToList();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Failures, including the permission errors thrown by save and delete, end
                    // here: the message is exposed and the exception logged, with Sucesso left as
                    // it was.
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
                        // Existence is checked by the selection's Tipo and Original. Changing
                        // either of them in the form makes the save count as a new entry, which
                        // needs the register level.
                        JaExiste = new TabelaSpedConversaoDal(Conn).Carregar(ConversaoSelecionada.Tipo, ConversaoSelecionada.Original) != null;
                    }
                    // Example: an existing pair with NivelAlterar false throws, and a new pair
                    // with NivelCadastrar false throws.
                    if (((JaExiste) && !NivelAlterar) || ((!JaExiste) && !NivelCadastrar))
                    {
                        throw new ArgumentException("O usuário atual não tem permissão para executar essa ação");
                    }
                    // Permission is checked before this event, so handlers are never raised for a
                    // save that is refused.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    //Salva
                    TabelaSpedConversaoBll.Validar(ConversaoSelecionada);
                    // Reached only after Validar returns without throwing; the write uses its own
                    // connection, separate from the existence lookup.
                    using (Conexao Conn = new Conexao())
                    {
                        new TabelaSpedConversaoDal(Conn).Salvar(ConversaoSelecionada);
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
                    // Delete needs only the delete level and does not check whether the entry
                    // exists.
                    if (!NivelExcluir)
                    {
                        throw new ArgumentException("O usuário atual não tem permissão para executar essa ação");
                    }
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    //Exclui
                    using (Conexao Conn = new Conexao())
                    {
                        // Deletes by the selection's Tipo and Original; Conversoes is not
                        // refreshed, so the row stays listed until the next search.
                        new TabelaSpedConversaoDal(Conn).Excluir(ConversaoSelecionada.Tipo, ConversaoSelecionada.Original);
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
                    // Runs after success, failure and cancellation alike, so the screen is always
                    // released.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
    }
}

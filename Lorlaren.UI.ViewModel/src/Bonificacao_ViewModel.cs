/*
 * Drives a screen that lists bonificações by date, status, client, product, emission and company,
 * loads one for viewing, edits its header and items in memory, and then saves, finalizes, cancels
 * or turns it into a fiscal document through the business and data layers. Every command runs its
 * work inside Task.Run within the same try/catch/finally frame. Each reports through IsBusy,
 * TextoAguardar, RespostaComando, Sucesso and the before/after events of the base view model.
 * Commands share BonificacaoSelecionada, the two item slots and IsEditando. Salvar, the item
 * commands and CancelarEdicao require IsEditando, while IniciarEdicao, Carregar, Cancelar,
 * Finalizar and NotaFiscal require it false, so an edit must be saved or abandoned before a status
 * change or a note.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lorlaren.UI.ViewModel
{
  public sealed partial class Bonificacao_ViewModel : Base_ViewModel
  {
    #region Propriedades

    /// <summary>
    /// Each Nivel flag caches one session permission. Its setter also raises the matching Permite
    /// property, because that property is computed and has no setter of its own to announce
    /// changes.
    /// </summary>
    private bool NivelCadastrar { get { return _NivelCadastrar; } set { if (_NivelCadastrar == value) return; _NivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
    private bool NivelAlterar { get { return _NivelAlterar; } set { if (_NivelAlterar == value) return; _NivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
    private bool NivelFinalizar { get { return _NivelFinalizar; } set { if (_NivelFinalizar == value) return; _NivelFinalizar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelFinalizar)); } }
    private bool NivelCancelar { get { return _NivelCancelar; } set { if (_NivelCancelar == value) return; _NivelCancelar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar)); } }
    private bool NivelImprimir { get { return _NivelImprimir; } set { if (_NivelImprimir == value) return; _NivelImprimir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir)); } }
    private bool NivelNotaFiscal { get { return _NivelNotaFiscal; } set { if (_NivelNotaFiscal == value) return; _NivelNotaFiscal = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteNotaFiscal)); Lorlaren_NotifyPropertyChanged(nameof(NivelNotaFiscal)); } }

    private bool _NivelCadastrar;
    private bool _NivelAlterar;
    private bool _NivelFinalizar;
    private bool _NivelCancelar;
    private bool _NivelImprimir;
    private bool _NivelNotaFiscal;

    /// <summary>
    /// True while the selected bonificação or its items are being changed in memory. The setter
    /// also raises IsNotEditando because that property is derived from this one and bindings may
    /// use either.
    /// </summary>
    public bool IsEditando
    {
      get { return _IsEditando; }
      set
      {
        if (_IsEditando == value) return;
        _IsEditando = value;
        Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
        Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
      }
    }
    public bool IsNotEditando { get { return !IsEditando; } }

    private bool _IsEditando;

    /// <summary>
    /// Creating needs no selection, so only the permission and the busy state count here.
    /// </summary>
    public bool PermiteCadastrar => NivelCadastrar && IsNotBusy;
    /// <summary>
    /// With no selection, BonificacaoSelecionada?.Id is null and a lifted null &gt; 0 is false.
    /// With an unsaved record whose Id is 0 the test is also false. Both cases disable these five
    /// actions.
    /// </summary>
    public bool PermiteAlterar => NivelAlterar && IsNotBusy && BonificacaoSelecionada?.Id > 0;
    public bool PermiteFinalizar => NivelFinalizar && IsNotBusy && BonificacaoSelecionada?.Id > 0;
    public bool PermiteCancelar => NivelCancelar && IsNotBusy && BonificacaoSelecionada?.Id > 0;
    public bool PermiteImprimir => NivelImprimir && IsNotBusy && BonificacaoSelecionada?.Id > 0;
    public bool PermiteNotaFiscal => NivelNotaFiscal && IsNotBusy && BonificacaoSelecionada?.Id > 0;

    /// <summary>
    /// The constructor overwrites both dates with a seven-day window. Pesquisar stretches the final
    /// date to the end of its day, so the time part stored here does not affect the search.
    /// </summary>
    private DateTime _FiltroDataInicial = DateTime.Today;
    private DateTime _FiltroDataFinal = DateTime.Today.AddHours(23.999);

    /// <summary>
    /// Reads the user's permissions from the session, sets the default filters and fills every
    /// object slot so bindings have something to read at start.
    /// </summary>
    public Bonificacao_ViewModel()
    {
      NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivBonificacaoCadastrar);
      NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivBonificacaoAlterar);
      NivelFinalizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivBonificacaoConfirmar);
      NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivBonificacaoCancelar);
      NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivBonificacaoImprimir);
      // Issuing a note is gated by the outgoing DFe registration level, not by a
      // bonificação-specific one.
      NivelNotaFiscal = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaCadastrar);

      // The default search covers pending records from seven days ago through today, emitted or
      // not (null means no filter), for the session's company.
      FiltroStatus = StatusBonificacao.Pendente;
      FiltroDataInicial = DateTime.Today.AddDays(-7);
      FiltroDataFinal = DateTime.Today;
      FiltroIsEmitido = null;
      IsEditando = false;
      FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;

      // The empty selection stays that way until Inicializar or Carregar supplies a record, so the
      // selection-based Permite properties stay false until a positive Id is present.
      Bonificacoes = new List<Bonificacao>();
      BonificacaoSelecionada = new Bonificacao();
      BonificacaoItemSelecionado = new BonificacaoItem();
      BonificacaoItemAlterando = new BonificacaoItem();
    }

    /// <summary>
    /// Setters of this kind skip notification when Equals reports the same value, so assigning the
    /// current object again raises nothing.
    /// </summary>
    public List<Bonificacao> Bonificacoes { get { return _Bonificacoes; } set { if (Equals(_Bonificacoes, value)) return; _Bonificacoes = value; Lorlaren_NotifyPropertyChanged(nameof(Bonificacoes)); } }

    /// <summary>
    /// A new selection re-raises the five Permite properties that test the selected Id, then the
    /// selection itself.
    /// </summary>
    public Bonificacao BonificacaoSelecionada { get { return _BonificacaoSelecionada; } set { if (Equals(_BonificacaoSelecionada, value)) return; _BonificacaoSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); Lorlaren_NotifyPropertyChanged(nameof(PermiteNotaFiscal)); Lorlaren_NotifyPropertyChanged(nameof(BonificacaoSelecionada)); } }

    public BonificacaoItem BonificacaoItemSelecionado { get { return _BonificacaoItemSelecionado; } set { if (Equals(_BonificacaoItemSelecionado, value)) return; _BonificacaoItemSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(BonificacaoItemSelecionado)); } }

    public BonificacaoItem BonificacaoItemAlterando { get { return _BonificacaoItemAlterando; } set { if (Equals(_BonificacaoItemAlterando, value)) return; _BonificacaoItemAlterando = value; Lorlaren_NotifyPropertyChanged(nameof(BonificacaoItemAlterando)); } }

    public DateTime FiltroDataInicial { get { return _FiltroDataInicial; } set { if (DateTime.Equals(_FiltroDataInicial, value)) return; _FiltroDataInicial = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataInicial)); } }

    public DateTime FiltroDataFinal { get { return _FiltroDataFinal; } set { if (DateTime.Equals(_FiltroDataFinal, value)) return; _FiltroDataFinal = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataFinal)); } }

    public StatusBonificacao? FiltroStatus { get { return _FiltroStatus; } set { if (Nullable.Equals(_FiltroStatus, value)) return; _FiltroStatus = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus)); } }

    public Pessoa FiltroCliente { get { return _FiltroCliente; } set { if (Equals(_FiltroCliente, value)) return; _FiltroCliente = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroCliente)); } }

    public bool? FiltroIsEmitido { get { return _FiltroIsEmitido; } set { if (Nullable.Equals(_FiltroIsEmitido, value)) return; _FiltroIsEmitido = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroIsEmitido)); } }

    public Produto FiltroProduto { get { return _FiltroProduto; } set { if (Equals(_FiltroProduto, value)) return; _FiltroProduto = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto)); } }

    /// <summary>
    /// Null means no company filter: Pesquisar then passes null instead of building an Empresa.
    /// </summary>
    public int? FiltroEmpresa { get { return _FiltroEmpresa; } set { if (Nullable.Equals(_FiltroEmpresa, value)) return; _FiltroEmpresa = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa)); } }

    private List<Bonificacao> _Bonificacoes;
    private Bonificacao _BonificacaoSelecionada;
    private BonificacaoItem _BonificacaoItemSelecionado;
    private BonificacaoItem _BonificacaoItemAlterando;
    private StatusBonificacao? _FiltroStatus;
    private Pessoa _FiltroCliente;
    private bool? _FiltroIsEmitido;
    private Produto _FiltroProduto;
    private int? _FiltroEmpresa;

    #endregion

    #region EventNotify

    /// <summary>
    /// The Permite properties read IsNotBusy, so every command calls this after changing IsBusy to
    /// make bindings re-read them along with the edit flags.
    /// </summary>
    private void CanExecuteAllCommands()
    {
      Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
      Lorlaren_NotifyPropertyChanged("PermiteAlterar");
      Lorlaren_NotifyPropertyChanged("PermiteFinalizar");
      Lorlaren_NotifyPropertyChanged("PermiteCancelar");
      Lorlaren_NotifyPropertyChanged("PermiteImprimir");
      Lorlaren_NotifyPropertyChanged("IsEditando");
      Lorlaren_NotifyPropertyChanged("IsNotEditando");
    }

    #endregion

    #region Commands

    /// <summary>
    /// The command is built on first read and then reused, so the instance stored in
    /// ComandoExecutado is the one the view bound to.
    /// </summary>
    public System.Windows.Input.ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(InicializarCommandExecute));
    private System.Windows.Input.ICommand _InicializarCommand;
    private async void InicializarCommandExecute(object bonificacao)
    {
      // This pattern is shared by every command. IsBusy is tested and set here, before the task. A
      // listener of the before-execute event can set ComandoCancelado to stop the command, and the
      // early return still passes through finally.
      if (IsBusy) return;
      IsBusy = true;
      // The body runs on a thread-pool thread, so the property changes inside it are raised from
      // that thread.
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, inicializando...";
          CanExecuteAllCommands();
          // Set before the before-event so its handlers can tell which command is running.
          ComandoExecutado = _InicializarCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // A passed bonificação is used only for its Id. It is reloaded with a complete load so
          // the screen shows the stored record rather than the list's lighter copy.
          if (bonificacao != null)
          {
            using (var conexao = new Conexao())
            {
              bonificacao = new BonificacaoDal(conexao).Carregar((bonificacao as Bonificacao).Id, CargaBusca.Completa);
            }
          }
          // With no argument, or when the reload finds nothing, the screen gets a new bonificação
          // for the session's company with no client.
          BonificacaoSelecionada = bonificacao as Bonificacao ?? new Bonificacao { IdEmpresa = Sessao.Current.Acesso.Empresa.Id, Cliente = null };

          #endregion

          // Sucesso is set only on this path. A cancelled or failed run never reaches it.
          Sucesso = true;
        }
        catch (Exception erro)
        {
          // Every exception thrown in a command, including the permission and validation messages,
          // ends here. The message goes to RespostaComando for the view and the full exception
          // goes to the log.
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          // This runs on every exit, including the early return after ComandoCancelado, so the
          // busy state is always released and the after-event always fires.
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    /// <summary>
    /// The lambda discards the command parameter, so the search depends only on the filter
    /// properties.
    /// </summary>
    public System.Windows.Input.ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler((bonificacao) => PesquisarCommandExecute()));
    private System.Windows.Input.ICommand _PesquisarCommand;

    private async void PesquisarCommandExecute()
    {
      if (IsBusy) return;
      IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, pesquisando...";
          CanExecuteAllCommands();
          ComandoExecutado = _PesquisarCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          using (var conexao = new Conexao())
          {
            // FiltroDataFinal.Date.AddDays(1).AddTicks(-1) turns any time on the final day into
            // that day's last tick. For example, 14:30 on a day and midnight on the same day both
            // become 23:59:59.9999999, so the whole final day is included.
            Bonificacoes = new BonificacaoDal(conexao).Listar(datai: FiltroDataInicial,
                                                              dataf: FiltroDataFinal.Date.AddDays(1).AddTicks(-1),
                                                              status: FiltroStatus,
                                                              cliente: FiltroCliente,
                                                              isEmitido: FiltroIsEmitido,
                                                              produto: FiltroProduto,
                                                              empresa: FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value },
                                                              carga: CargaBusca.Simples)
                                                              .ToList();
          }

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    public System.Windows.Input.ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(SalvarCommandExecute));
    private System.Windows.Input.ICommand _SalvarCommand;

    private async void SalvarCommandExecute()
    {
      // Saving applies only to an edit that is in progress.
      if (IsBusy || IsNotEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, salvar...";
          CanExecuteAllCommands();
          ComandoExecutado = _SalvarCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // Reading the stored record decides whether this save is an update or an insert. A
          // positive Id that is not found in the database counts as an insert.
          Bonificacao bonificacaoBancoDados = null;
          if (BonificacaoSelecionada.Id > 0)
          {
            using (var conexao = new Conexao())
            {
              bonificacaoBancoDados = new BonificacaoDal(conexao).Carregar(BonificacaoSelecionada.Id, CargaBusca.Simples);
            }
          }

          // Updating requires the change permission and inserting requires the registration
          // permission. Both are checked again here, not only through the Permite bindings.
          if (bonificacaoBancoDados != null && !NivelAlterar)
            throw new ArgumentException("Usuário sem permissão para executar essa ação");
          if (bonificacaoBancoDados == null && !NivelCadastrar)
            throw new ArgumentException("Usuário sem permissão para executar essa ação");

          // Validation runs before a transaction is opened, so an invalid record never touches the
          // database.
          BonificacaoBll.Validar(BonificacaoSelecionada);

          using (var conexao = new Conexao())
          {
            // The save runs in one transaction. Commit is reached only if BonificacaoBll.Salvar
            // returns normally.
            conexao.StartTransaction();
            BonificacaoBll.Salvar(BonificacaoSelecionada, conexao);
            conexao.Commit();
          }

          // Editing ends only after the commit. On any exception the screen stays in edit mode
          // with the in-memory changes intact.
          IsEditando = false;

          #endregion

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    public System.Windows.Input.ICommand IniciarEdicaoCommand => _IniciarEdicaoCommand ?? (_IniciarEdicaoCommand = new CommandHandler(IniciarEdicaoCommandExecute));
    private System.Windows.Input.ICommand _IniciarEdicaoCommand;

    private async void IniciarEdicaoCommandExecute()
    {
      // Starting an edit is refused while busy or while an edit is already open.
      if (IsBusy || IsEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, processando...";
          CanExecuteAllCommands();
          ComandoExecutado = _IniciarEdicaoCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          // An existing record can be edited only while pending and with the change permission. A
          // null or unsaved selection falls to the registration permission instead.
          if (BonificacaoSelecionada?.Id > 0)
          {
            if (BonificacaoSelecionada.Status != StatusBonificacao.Pendente)
              throw new ArgumentException($"Não é possível alterar uma bonificação com status \"{BonificacaoSelecionada.Status.GetEnumDescription()}\"");
            if (!NivelAlterar)
              throw new Exception("Usuário sem permissão para executar esta ação");
          }
          else if (!NivelCadastrar) throw new Exception("Usuário sem permissão para executar esta ação");

          // A null selection, left by CancelarEdicao, is replaced with a new bonificação for the
          // session's company. A loaded or new selection is kept.
          BonificacaoSelecionada = BonificacaoSelecionada ?? new Bonificacao { IdEmpresa = Sessao.Current.Acesso.Empresa.Id, Cliente = null };
          // The item selection is cleared so AlterarItem and ExcluirItem have nothing to act on
          // until the user picks an item.
          BonificacaoItemSelecionado = null;
          // An item already half-filled in the editing slot is kept. Otherwise an empty one
          // without a product is created.
          BonificacaoItemAlterando = BonificacaoItemAlterando ?? new BonificacaoItem { Produto = null };
          IsEditando = true;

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

    public System.Windows.Input.ICommand CarregarCommand => _CarregarCommand ?? (_CarregarCommand = new CommandHandler(CarregarCommandExecute));
    private System.Windows.Input.ICommand _CarregarCommand;

    private async void CarregarCommandExecute(object id)
    {
      // Loading replaces the selection, so it is refused during an edit to avoid discarding
      // unsaved changes.
      if (IsBusy || IsEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, carregando...";
          CanExecuteAllCommands();
          ComandoExecutado = _CarregarCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          Bonificacao bonificacao;
          using (var conexao = new Conexao())
          {
            // The parameter must be a boxed long: the unboxing cast fails for any other boxed
            // type, such as an int, and the run ends in the catch.
            bonificacao = new BonificacaoDal(conexao).Carregar((long)id, CargaBusca.Completa);
          }

          // An unknown Id becomes a user-facing message instead of a null selection.
          if (bonificacao == null) throw new ArgumentException("Bonificação não encontrada");

          BonificacaoSelecionada = bonificacao;
          // The last item becomes the selected one, or null when the bonificação has no items.
          BonificacaoItemSelecionado = bonificacao.Itens.LastOrDefault();
          // A loaded record is shown read-only until IniciarEdicao is run.
          IsEditando = false;

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }
    
    public System.Windows.Input.ICommand SalvarItemCommand => _SalvarItemCommand ?? (_SalvarItemCommand = new CommandHandler(SalvarItemCommandExecute));
    private System.Windows.Input.ICommand _SalvarItemCommand;

    private async void SalvarItemCommandExecute()
    {
      if (IsBusy || IsNotEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, salvando item...";
          CanExecuteAllCommands();
          ComandoExecutado = _SalvarItemCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // The item is validated before the list is touched, so a rejected item leaves the items
          // unchanged.
          BonificacaoItemBll.Validar(BonificacaoItemAlterando);

          // Items are copied to a new list, changed there, and assigned back as a whole.
          var itens = BonificacaoSelecionada.Itens.ToList();
          // Items are keyed by product Id plus lot, both lots passed through TrimOrNull. For
          // example, with [P1/L1, P2/L2], saving P2/L2 replaces index 1, while saving P2 with
          // another lot or saving P3 appends at index 2.
          int index = itens.FindIndex(i => i.Produto.Id == BonificacaoItemAlterando.Produto.Id && i.Lote.TrimOrNull() == BonificacaoItemAlterando.Lote.TrimOrNull());
          if (index == -1) itens.Add(BonificacaoItemAlterando);
          else itens[index] = BonificacaoItemAlterando;
          // The editing slot is reset to an empty item so the next entry starts blank.
          BonificacaoItemAlterando = new BonificacaoItem { Produto = null };
          BonificacaoSelecionada.Itens = itens;

          #endregion

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    public System.Windows.Input.ICommand AlterarItemCommand => _AlterarItemCommand ?? (_AlterarItemCommand = new CommandHandler(AlterarItemCommandExecute));
    private System.Windows.Input.ICommand _AlterarItemCommand;

    private async void AlterarItemCommandExecute()
    {
      if (IsBusy || IsNotEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, alterando item...";
          CanExecuteAllCommands();
          ComandoExecutado = _AlterarItemCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          // With no selected item the command does nothing. Sucesso stays unset and the finally
          // block still runs.
          if (BonificacaoItemSelecionado == null) return;
          // A new BonificacaoItem is built from the selected one and placed in the editing slot.
          // SalvarItem later writes it back by product and lot.
          BonificacaoItemAlterando = new BonificacaoItem(BonificacaoItemSelecionado);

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

    public System.Windows.Input.ICommand ExcluirItemCommand => _ExcluirItemCommand ?? (_ExcluirItemCommand = new CommandHandler(ExcluirItemCommandExecute));
    private System.Windows.Input.ICommand _ExcluirItemCommand;

    private async void ExcluirItemCommandExecute()
    {
      if (IsBusy || IsNotEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, excluindo item...";
          CanExecuteAllCommands();
          ComandoExecutado = _ExcluirItemCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // The item to remove is matched by the same product-and-lot key SalvarItem uses, not by
          // object identity.
          var itens = BonificacaoSelecionada.Itens.ToList();
          int index = itens.FindIndex(i => i.Produto.Id == BonificacaoItemSelecionado.Produto.Id && i.Lote.TrimOrNull() == BonificacaoItemSelecionado.Lote.TrimOrNull());
          // If no item matches, the list is assigned back unchanged.
          if (index != -1) itens.RemoveAt(index);
          BonificacaoSelecionada.Itens = itens;

          #endregion

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    public System.Windows.Input.ICommand CancelarEdicaoCommand => _CancelarEdicaoCommand ?? (_CancelarEdicaoCommand = new CommandHandler(CancelarEdicaoCommandExecute));
    private System.Windows.Input.ICommand _CancelarEdicaoCommand;

    private async void CancelarEdicaoCommandExecute()
    {
      if (IsBusy || IsNotEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, processando...";
          CanExecuteAllCommands();
          ComandoExecutado = _CancelarEdicaoCommand;
          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // Abandoning an edit discards the in-memory record without reloading it. The null
          // selection makes every selection-based Permite false until Inicializar or Carregar runs
          // again.
          IsEditando = false;
          BonificacaoSelecionada = null;
          BonificacaoItemSelecionado = null;
          BonificacaoItemAlterando = null;

          #endregion

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    public System.Windows.Input.ICommand CancelarCommand => _CancelarCommand ?? (_CancelarCommand = new CommandHandler(CancelarCommandExecute));
    private System.Windows.Input.ICommand _CancelarCommand;

    private async void CancelarCommandExecute()
    {
      // Cancelling the record itself is refused during an edit.
      if (IsBusy || IsEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, cancelando...";
          CanExecuteAllCommands();
          ComandoExecutado = _CancelarCommand;

          // The permission is checked before the before-event, so a user without it fails without
          // listeners being asked. The after-event still fires from finally.
          if (!NivelCancelar) throw new ArgumentException("Usuário sem permissão para executar essa ação");

          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // The in-memory selection is validated first. Only its Id is then passed on, so the
          // stored record is the one cancelled.
          BonificacaoBll.Validar(BonificacaoSelecionada);

          using (var conexao = new Conexao())
          {
            conexao.StartTransaction();
            BonificacaoBll.Cancelar(BonificacaoSelecionada.Id, conexao);

            conexao.Commit();
          }

          #endregion

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    public System.Windows.Input.ICommand FinalizarCommand => _FinalizarCommand ?? (_FinalizarCommand = new CommandHandler(FinalizarCommandExecute));
    private System.Windows.Input.ICommand _FinalizarCommand;

    private async void FinalizarCommandExecute()
    {
      // Finalizing is refused during an edit, so unsaved changes cannot be finalized by accident.
      if (IsBusy || IsEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, finalizando...";
          CanExecuteAllCommands();
          ComandoExecutado = _FinalizarCommand;

          // As in Cancelar, the permission check comes before the before-event.
          if (!NivelFinalizar) throw new ArgumentException("Usuário sem permissão para executar essa ação");

          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // After validation only the Id is sent, so the stored state of the record is what gets
          // finalized.
          BonificacaoBll.Validar(BonificacaoSelecionada);

          using (var conexao = new Conexao())
          {
            conexao.StartTransaction();
            BonificacaoBll.Finalizar(BonificacaoSelecionada.Id, conexao);
            conexao.Commit();
          }

          #endregion

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
        }
        finally
        {
          IsBusy = false;
          CanExecuteAllCommands();
          DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }

    public System.Windows.Input.ICommand NotaFiscalCommand => _NotaFiscalCommand ?? (_NotaFiscalCommand = new CommandHandler(NotaFiscalCommandExecute));
    private System.Windows.Input.ICommand _NotaFiscalCommand;

    private async void NotaFiscalCommandExecute()
    {
      // A note cannot be issued while an edit is open.
      if (IsBusy || IsEditando) return;
      await Task.Run(() =>
      {
        try
        {
          IsBusy = true;
          TextoAguardar = "Aguarde, gerando NFe...";
          CanExecuteAllCommands();
          ComandoExecutado = _NotaFiscalCommand;

          if (!NivelNotaFiscal) throw new ArgumentException("Usuário sem permissão para excutar essa ação");

          AntesExecutarComandoRaise(this, new EventArgs());
          if (ComandoCancelado) return;

          #region Processamento

          // A cancelled bonificação is refused here before any connection is opened.
          if (BonificacaoSelecionada.Status == StatusBonificacao.Cancelado)
            throw new ArgumentException($"Não é possível emitir DFe de uma bonificação com status \"{BonificacaoSelecionada.Status.GetEnumDescription()}\"");

          Dfe dfe;
          using (var conexao = new Conexao())
          {
            conexao.StartTransaction();
            // The document is created and committed in one transaction before its number is
            // reported.
            dfe = DfeBll.Novo(BonificacaoSelecionada, conexao, true);
            conexao.Commit();
          }
          // The N0 format prints the number with the current culture's group separators and no
          // decimals, for example 1234 as "1,234" in an English culture.
          AvisosComando = $"Documento gerado com sucesso. Número {dfe.Numero:N0}";

          #endregion

          Sucesso = true;
        }
        catch (Exception erro)
        {
          RespostaComando = erro.Message;
          Funcoes.GravarLog(erro);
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

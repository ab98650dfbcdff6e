/*
 * Backs a screen that searches, saves and deletes SPED equivalence rows, each identified by its
 * Tipo and Saida pair. The constructor reads three permission levels from Sessao.Current once and,
 * when given a row, reloads it from the database into EquivalenciaSelecionada. Each command does
 * its work on a pool thread through Task.Run. The steps run in a fixed order: mark busy, refresh
 * the Permite flags, record the command, check permission where the command needs one, and raise
 * the before-event, stopping if it is cancelled. The database work comes next, then a finally
 * block clears busy, refreshes the flags and raises the after-event. Errors never leave a command:
 * their message goes to RespostaComando and they are logged.
 */
using Lorlaren.Business;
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
  public sealed class TabelaSpedEquivalencia_ViewModel : Base_ViewModel
  {
    /// <summary>
    /// Permission levels are set only in the constructor. Each setter also raises its matching
    /// Permite name, because that property is computed from the level.
    /// </summary>
    private bool nivelCadastrar;

    private bool NivelCadastrar
    {
      get { return this.nivelCadastrar; }
      set
      {
        if (this.nivelCadastrar == value) return;

        this.nivelCadastrar = value;
        Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
        Lorlaren_NotifyPropertyChanged();
      }
    }

    /// <summary>
    /// This value also depends on IsBusy, yet nothing here notifies it when IsBusy changes.
    /// CanExecuteAllCommands re-raises it around each command, so bound controls turn off while
    /// busy and back on afterwards.
    /// </summary>
    public bool PermiteCadastrar => NivelCadastrar && IsNotBusy;
    private bool nivelAlterar;

    private bool NivelAlterar
    {
      get { return this.nivelAlterar; }
      set
      {
        if (this.nivelAlterar == value) return;

        this.nivelAlterar = value;
        Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
        Lorlaren_NotifyPropertyChanged();
      }
    }

    public bool PermiteAlterar => NivelAlterar && IsNotBusy;
    private bool nivelExcluir;

    private bool NivelExcluir
    {
      get { return this.nivelExcluir; }
      set
      {
        if (this.nivelExcluir == value) return;

        this.nivelExcluir = value;
        Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
        Lorlaren_NotifyPropertyChanged();
      }
    }

    public bool PermiteExcluir => NivelExcluir && IsNotBusy;

    /// <summary>
    /// Only the Tipo and Saida of a passed row are used, to fetch the stored copy. If no row is
    /// passed, or Carregar returns null, EquivalenciaSelecionada becomes a new empty row.
    /// </summary>
    public TabelaSpedEquivalencia_ViewModel(TabelaSpedEquivalencia equivalencia = null)
    {
      NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedEquivalenciaCadastrar);
      NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedEquivalenciaAlterar);
      NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFiscalSpedEquivalenciaExcluir);

      if (equivalencia != null)
      {
        using (Conexao conexao = new Conexao())
        {
          equivalencia = new TabelaSpedEquivalenciaDal(conexao)
            .Carregar(equivalencia.Tipo, equivalencia.Saida);
        }
      }

      // Starts as an empty list rather than null, so bindings read an empty list before the first
      // search.
      Equivalencias = new List<TabelaSpedEquivalencia>();
      EquivalenciaSelecionada = equivalencia ?? new TabelaSpedEquivalencia();
    }

    private SpedEquivalenciaTipo? tipo;

    public SpedEquivalenciaTipo? FiltroTipo
    {
      get { return this.tipo; }
      set
      {
        if (object.Equals(this.tipo, value)) return;

        this.tipo = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }

    private string saida;

    public string FiltroSaida
    {
      get { return this.saida; }
      set
      {
        // The comparison is ordinal, so a change in case alone, such as "a" to "A", counts as a
        // new value and notifies.
        if (string.Equals(this.saida, value, StringComparison.Ordinal)) return;

        this.saida = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }

    private string entrada;

    public string FiltroEntrada
    {
      get { return this.entrada; }
      set
      {
        if (string.Equals(this.entrada, value, StringComparison.Ordinal)) return;

        this.entrada = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }

    #region Objetos do Tipo Classe

    private TabelaSpedEquivalencia equivalencia;

    /// <summary>
    /// Objeto Encapsulado Selecionado - REPRESENTA O OBJETO EM TELA
    /// </summary>
    public TabelaSpedEquivalencia EquivalenciaSelecionada
    {
      get { return equivalencia; }
      set
      {
        if (object.Equals(equivalencia, value)) return;

        equivalencia = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }

    private List<TabelaSpedEquivalencia> equivalencias;

    public List<TabelaSpedEquivalencia> Equivalencias
    {
      get { return this.equivalencias; }
      set
      {
        if (object.Equals(this.equivalencias, value)) return;

        this.equivalencias = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }
    #endregion Objetos do Tipo Classe

    #region CanExecuteAllCommands

    /// <summary>
    /// Confere todos os métodos de controle de exibição
    /// </summary>
    private void CanExecuteAllCommands()
    {

      Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
      Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
      Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
    }
    #endregion CanExecuteAllCommands

    #region Declaração Commands

    private ICommand _PesquisarCommand;

    /// <summary>
    /// Executa a pesquisa na base de dados
    /// </summary> 
    public ICommand PesquisarCommand
    {
      get
      {
        // The command is created on first read and then reused, so every read returns the same
        // instance that PesquisarCommandExecute stores in ComandoExecutado.
        return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() =>
        {
          PesquisarCommandExecute();
        }));
      }
    }
    #endregion Declaração Commands

    #region Iniicialização Commands

    /// <summary>
    /// Executa a pesquisa na base de dados
    /// </summary>
    private async void PesquisarCommandExecute()
    {
      // The busy check and flag run on the calling thread before the await. A second click
      // arriving while the task runs therefore returns here at once.
      if (this.IsBusy) return;
      this.IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          this.IsBusy = true;
          this.TextoAguardar = "Aguarde, pesquisando...";
          this.CanExecuteAllCommands();
          this.ComandoExecutado = this._PesquisarCommand;
          this.AntesExecutarComandoRaise(this, new EventArgs());
          // Returning from inside try still runs finally. A cancelled search therefore also clears
          // IsBusy and raises the after-event, without setting Sucesso.
          if (this.ComandoCancelado) return;


          // Loads every row and then filters in memory. Each filter applies only when it is set.
          List<TabelaSpedEquivalencia> equivalencias;
          using (var conexao = new Conexao())
            equivalencias = new TabelaSpedEquivalenciaDal(conexao).Listar();

          if (this.FiltroTipo.HasValue)
            equivalencias.RemoveAll(cnv => cnv.Tipo != this.FiltroTipo.Value);

          // Only the filter text is trimmed; SaidaProxy is compared as stored. For example, the
          // filter " 123 " keeps a row with SaidaProxy "123" but removes one with " 123".
          if (Funcoes.IsNotNull(this.FiltroSaida))
            equivalencias.RemoveAll(cnv => cnv.SaidaProxy != this.FiltroSaida.Trim());

          // Keeps rows whose Entradas contains the filter value exactly as typed, without
          // trimming.
          if (Funcoes.IsNotNull(this.FiltroEntrada))
            equivalencias.RemoveAll(cnv => !cnv.Entradas.Contains(this.FiltroEntrada));

          // Sorts by the description text of Tipo rather than its enum value, then by Saida. The
          // new list replaces Equivalencias, which notifies.
          this.Equivalencias = equivalencias.OrderBy(cnv => cnv.Tipo.GetEnumDescription()).ThenBy(cnv => cnv.Saida).ToList();

          this.Sucesso = true;
        }
        catch (Exception ex)
        {
          this.RespostaComando = ex.Message;
          ex.GravarLog();
        }
        finally
        {
          this.IsBusy = false;
          this.CanExecuteAllCommands();
          this.DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }
    private ICommand _SalvarCommand;

    /// <summary>
    /// Salva a equivalência selecionada na base de dados
    /// </summary> 
    public ICommand SalvarCommand
    {
      get
      {
        return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() =>
        {
          SalvarCommandExecute();
        }));
      }
    }

    #region Salvar

    /// <summary>
    /// Salva a equivalência selecionada na base de dados
    /// </summary>
    private async void SalvarCommandExecute()
    {
      if (this.IsBusy) return;
      this.IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          this.IsBusy = true;
          this.TextoAguardar = "Aguarde, salvando...";
          this.CanExecuteAllCommands();
          this.ComandoExecutado = this._SalvarCommand;

          // Whether the pair is already stored decides which permission applies. An existing Tipo
          // and Saida means an update, which needs NivelAlterar; a new pair needs NivelCadastrar.
          // Example: a user with only the cadastrar level who saves a pair that already exists
          // gets the exception.
          bool jaCadastrado = false;
          using (var conexao = new Conexao())
            jaCadastrado = new TabelaSpedEquivalenciaDal(conexao).Carregar(this.EquivalenciaSelecionada.Tipo, this.EquivalenciaSelecionada.Saida) != null;

          if ((jaCadastrado && !this.NivelAlterar) || (!jaCadastrado && !this.NivelCadastrar))
            throw new ArgumentException("O usuário atual não tem permissão para executar essa ação");

          // Permission is checked before this event, so a denied save raises only the after-event
          // from finally.
          this.AntesExecutarComandoRaise(this, new EventArgs());
          if (this.ComandoCancelado) return;


          // If Validar throws, Salvar is skipped and the message reaches RespostaComando.
          TabelaSpedEquivalenciaBll.Validar(this.EquivalenciaSelecionada);

          using (var conexao = new Conexao())
            new TabelaSpedEquivalenciaDal(conexao).Salvar(this.EquivalenciaSelecionada);

          this.Sucesso = true;
        }
        catch (Exception ex)
        {
          this.RespostaComando = ex.Message;
          ex.GravarLog();
        }
        finally
        {
          this.IsBusy = false;
          this.CanExecuteAllCommands();
          this.DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }
    private ICommand _ExcluirCommand;

    /// <summary>
    /// Exclui a equivalência selecionada da base de dados
    /// </summary> 
    public ICommand ExcluirCommand
    {
      get
      {
        return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() =>
        {
          ExcluirCommandExecute();
        }));
      }
    }
    #endregion

    #region Excluir

    /// <summary>
    /// Exclui a equivalência selecionada da base de dados
    /// </summary>
    private async void ExcluirCommandExecute()
    {
      if (this.IsBusy) return;
      this.IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          this.IsBusy = true;
          this.TextoAguardar = "Aguarde, excluindo...";
          this.CanExecuteAllCommands();
          this.ComandoExecutado = this._ExcluirCommand;

          // Checked before the before-event, as in SalvarCommandExecute.
          if (!this.NivelExcluir)
            throw new ArgumentException("O usuário atual não tem permissão para executar essa ação");

          this.AntesExecutarComandoRaise(this, new EventArgs());
          if (this.ComandoCancelado) return;

          // Deletes by the Tipo and Saida pair. Equivalencias is not refreshed here.
          using (var conexao = new Conexao())
            new TabelaSpedEquivalenciaDal(conexao).Excluir(this.EquivalenciaSelecionada.Tipo, this.EquivalenciaSelecionada.Saida);

          this.Sucesso = true;
        }
        catch (Exception ex)
        {
          this.RespostaComando = ex.Message;
          ex.GravarLog();
        }
        finally
        {
          this.IsBusy = false;
          this.CanExecuteAllCommands();
          this.DepoisExecutarComandoRaise(this, new EventArgs());
        }
      });
    }
    #endregion Excluir

    #endregion Iniicialização Commands
  }
}

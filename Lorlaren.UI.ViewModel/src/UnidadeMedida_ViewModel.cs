/*
 * Backs a unit-of-measure screen that searches by a text prefix, opens one unit, saves it and
 * deletes it. Four permission levels read from Sessao.Current, together with IsBusy and Editando,
 * drive the Permite properties. InicializarCommand has to run before an existing unit can be saved
 * as an edit: it reloads the unit by Id and sets Editando, which picks the permission that
 * SalvarCommand checks. Each command runs on a pool thread inside the same frame of busy flag,
 * cancellable before-event, work, and a finally that clears busy, refreshes the flags and raises
 * the after-event.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
  public class UnidadeMedida_ViewModel : Base_ViewModel
  {

    #region Private Properties

    /// <summary>
    /// Each setter raises the Permite names computed from its level. NivelVisualizar feeds only
    /// PermiteAlterarOuVisualizar, so it does not notify PermiteSalvar.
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
        Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        Lorlaren_NotifyPropertyChanged();
      }
    }

    private bool nivelAlterar;
    private bool NivelAlterar
    {
      get { return this.nivelAlterar; }
      set
      {
        if (this.nivelAlterar == value) return;

        this.nivelAlterar = value;
        Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
        Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        Lorlaren_NotifyPropertyChanged();
      }
    }

    private bool nivelVisualizar;
    private bool NivelVisualizar
    {
      get { return this.nivelVisualizar; }
      set
      {
        if (this.nivelVisualizar == value) return;

        this.nivelVisualizar = value;
        Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
        Lorlaren_NotifyPropertyChanged();
      }
    }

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

    /// <summary>
    /// Set only by InicializarCommandExecute: true when the loaded unit has an Id above zero, false
    /// otherwise.
    /// </summary>
    private bool editando;
    private bool Editando
    {
      get { return this.editando; }
      set
      {
        if (this.editando == value) return;

        this.editando = value;
        Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        Lorlaren_NotifyPropertyChanged();
      }
    }

    #endregion

    #region Public Properties

    public bool PermiteCadastrar => NivelCadastrar && !IsBusy;
    /// <summary>
    /// Either level is enough to open a unit. A user with visualizar but not alterar can open one,
    /// yet PermiteSalvar stays false for that user while editing.
    /// </summary>
    public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;
    public bool PermiteExcluir => NivelExcluir && !IsBusy;
    /// <summary>
    /// Editing needs the alterar level and a new unit needs the cadastrar level. Example: Editando
    /// true with NivelAlterar true gives true; Editando false with NivelCadastrar false gives
    /// false.
    /// </summary>
    public bool PermiteSalvar => (this.Editando && this.NivelAlterar) || (!this.Editando && this.NivelCadastrar && !this.IsBusy);

    #endregion

    #region Construtor

    /// <summary>
    /// The levels are read only here, because their setters are private and used nowhere else. The
    /// selection and the list start non-null for the bindings.
    /// </summary>
    public UnidadeMedida_ViewModel()
    {
      this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUnidadeMedidaCadastrar);
      this.NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUnidadeMedidaVisualizar);
      this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUnidadeMedidaAlterar);
      this.NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUnidadeMedidaExcluir);

      this.ParametroBusca = string.Empty;
      this.UnidadeMedidaSelecionada = new UnidadeMedida();
      this.Unidades = new List<UnidadeMedida>();
    }

    #endregion

    #region Objetos do Tipo Principal

    private string parametroBusca;
    /// <summary>
    /// Armazena o parametro de busca para pesquisar a Unidade de Medida
    /// </summary>
    public string ParametroBusca
    {
      get { return parametroBusca; }
      set
      {
        if (string.Equals(this.parametroBusca, value, StringComparison.Ordinal)) return;

        this.parametroBusca = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }

    private UnidadeMedida unidadeMedidaSelecionada;
    /// <summary>
    /// Armazena a Unidade de Medida selecionada na pesquisa.
    /// </summary>
    public UnidadeMedida UnidadeMedidaSelecionada
    {
      get { return this.unidadeMedidaSelecionada; }
      set
      {
        if (object.Equals(this.unidadeMedidaSelecionada, value)) return;

        this.unidadeMedidaSelecionada = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }

    #endregion

    #region Objetos do Tipo Classe

    private List<UnidadeMedida> unidades;
    /// <summary>
    /// Armazena a lista de Unidade de Medida retornadas do Dal
    /// </summary>
    public List<UnidadeMedida> Unidades
    {
      get { return this.unidades; }
      set
      {
        if (object.Equals(this.unidades, value)) return;

        this.unidades = value;
        Lorlaren_NotifyPropertyChanged();
      }
    }

    #endregion

    #region CanExecuteAllCommands

    /// <summary>
    /// The Permite properties read IsBusy, so they are re-raised by hand around each command as
    /// IsBusy changes.
    /// </summary>
    private void CanExecuteAllCommands()
    {
      Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
      Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
      Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
      Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
    }

    #endregion

    #region Declaração Commands

    private ICommand _PesquisarCommand;

    public ICommand PesquisarCommand
    {
      get
      {
        return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() =>
        {
          PesquisarCommandExecute();
        }));
      }
    }

    private ICommand _SalvarCommand;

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

    private ICommand _ExcluirCommand;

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

    private ICommand _InicializarCommand;

    public ICommand InicializarCommand
    {
      get
      {
        // Receives the command parameter as object and passes it to InicializarCommandExecute
        // unchanged.
        return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((object unidade) =>
        {
          InicializarCommandExecute(unidade);
        }));
      }
    }

    #endregion

    #region Iniicialização Commands

    #region Pesquisar
    /// <summary>
    /// Executa a pesquisa na base de dados
    /// </summary>
    private async void PesquisarCommandExecute()
    {

      // IsBusy is set on the calling thread before the await, so a repeated command returns here
      // instead of starting a second run.
      if (this.IsBusy) return;
      this.IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          this.IsBusy = true;
          this.ComandoExecutado = this.PesquisarCommand;
          this.TextoAguardar = "Aguarde, pesquisando...";
          this.CanExecuteAllCommands();

          this.AntesExecutarComandoRaise(this, new EventArgs());
          if (this.ComandoCancelado) return;

          using (Conexao conexao = new Conexao())
          {
            // A parameter gets a trailing "%", so "KG" is sent as "KG%". When Funcoes.IsNull
            // accepts the parameter, an empty string is sent instead. The result replaces
            // Unidades.
            this.Unidades = new UnidadeMedidaDal(conexao)
              .Listar((Funcoes.IsNull(this.ParametroBusca) ? string.Empty : this.ParametroBusca + "%"));
          }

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

    #endregion

    #region Salvar

    /// <summary>
    /// Salva a Unidade de Medida selecionada na base de dados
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
          this.TextoAguardar = "Aguarde, processando...";
          this.CanExecuteAllCommands();
          this.ComandoExecutado = this._SalvarCommand;

          // Editando, rather than a database lookup, decides the permission: an edit needs
          // NivelAlterar and a new unit needs NivelCadastrar. A denial throws before the
          // before-event, so only the after-event fires.
          if ((Editando && !this.NivelAlterar) || (!Editando && !this.NivelCadastrar))
            throw new Exception("Usuário sem permissão para excutar esta ação");

          this.AntesExecutarComandoRaise(this, new EventArgs());
          if (this.ComandoCancelado) return;

          // If Validar throws, Salvar is skipped and the message goes to RespostaComando.
          UnidadeMedidaBll.Validar(this.UnidadeMedidaSelecionada);

          using (Conexao conexao = new Conexao())
            new UnidadeMedidaDal(conexao).Salvar(this.UnidadeMedidaSelecionada);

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

    #endregion

    #region Excluir

    /// <summary>
    /// Exclui a Unidade de Medida selecionada da base de dados
    /// </summary>
    private async void ExcluirCommandExecute()
    {
      if (this.IsBusy) return;
      this.IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          this.ComandoExecutado = this._ExcluirCommand;
          this.IsBusy = true;
          this.TextoAguardar = "Aguarde, processando...";
          this.CanExecuteAllCommands();

          // Checked before the before-event, so a denied delete raises only the after-event.
          if (!this.NivelExcluir)
            throw new Exception("Usuário sem permissão para excutar esta ação");

          this.AntesExecutarComandoRaise(this, new EventArgs());
          if (this.ComandoCancelado) return;

          // Deletes by Id only. UnidadeMedidaSelecionada and Unidades are left unchanged.
          using (Conexao conexao = new Conexao())
            new UnidadeMedidaDal(conexao).Excluir(this.UnidadeMedidaSelecionada.Id);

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

    #endregion

    #region Inicializar

    /// <summary>
    /// Carrega a Unidade de Medida informada ou inicia uma nova
    /// </summary>
    private async void InicializarCommandExecute(object unidade)
    {
      if (this.IsBusy) return;
      this.IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          this.IsBusy = true;
          this.TextoAguardar = "Aguarde, inicializando...";
          this.CanExecuteAllCommands();
          this.ComandoExecutado = this._InicializarCommand;

          this.AntesExecutarComandoRaise(this, new EventArgs());
          if (this.ComandoCancelado) return;

          // A passed unit is replaced by a fresh copy loaded by its Id, and Editando becomes Id >
          // 0, so Id 7 means editing and Id 0 means a new unit. A parameter that is not a
          // UnidadeMedida makes the as-cast null, so reading Id throws and the catch records the
          // message.
          if (unidade != null)
          {
            using (Conexao conexao = new Conexao())
              unidade = new UnidadeMedidaDal(conexao)
                .Carregar((unidade as UnidadeMedida).Id);

            this.Editando = (unidade as UnidadeMedida).Id > 0;
          }
          else
            this.Editando = false;

          // A null parameter leaves Editando false and selects a new empty unit.
          this.UnidadeMedidaSelecionada = (unidade as UnidadeMedida) ?? new UnidadeMedida();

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

    #endregion

    #endregion
  }
}

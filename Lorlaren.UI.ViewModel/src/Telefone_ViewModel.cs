/*
 * Holds one Telefone for a dialog that edits an existing number or creates a new one, with no
 * database access. ConfirmarCommand runs TelefoneBll.Validar on a pool thread and sets Sucesso
 * only when validation returns without throwing; any error message goes to RespostaComando. The
 * before-event and after-event frame each run, and IsBusy, set before the await, turns away
 * overlapping runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Business;

namespace Lorlaren.UI.ViewModel
{
  public class Telefone_ViewModel : Base_ViewModel
  {
    private bool editando;

    public bool Editando
    {
      get { return editando; }
      private set
      {
        if (this.editando == value) return;

        this.editando = value;
        this.Lorlaren_NotifyPropertyChanged();
      }
    }
    private Telefone telefone;
    /// <summary>
    ///  Define o telefone a ser gravado.
    /// </summary>
    public Telefone TelefoneSelecionado
    {
      get { return this.telefone; }
      set
      {
        if (object.Equals(this.telefone, value)) return;

        this.telefone = value;
        this.Lorlaren_NotifyPropertyChanged();
      }
    }

    public Telefone_ViewModel(Telefone telefone = null)
    {
      // Editando is true only when a phone is passed in. Its private setter is used nowhere else,
      // so the value stays fixed for the life of the instance.
      this.Editando = telefone != null;

      this.TelefoneSelecionado = telefone ?? new Telefone();
    }

    /// <summary>
    /// Re-raises IsBusy and IsNotBusy, so bindings update both while the task runs and after
    /// finally clears the flag.
    /// </summary>
    private void CanExecuteAllCommands()
    {
      this.Lorlaren_NotifyPropertyChanged(nameof(this.IsBusy));
      this.Lorlaren_NotifyPropertyChanged(nameof(this.IsNotBusy));
    }

    private ICommand _ConfirmarCommand;
    /// <summary>
    /// Confirma a edição do telefone
    /// </summary>
    public ICommand ConfirmarCommand
    {
      get
      {
        return this._ConfirmarCommand ?? (this._ConfirmarCommand = new CommandHandler(() =>
        {
          this.ConfirmarCommandExecute();
        }));
      }
    }
    private async void ConfirmarCommandExecute()
    {
      if (this.IsBusy) return;
      this.IsBusy = true;
      await Task.Run(() =>
      {
        try
        {
          this.IsBusy = true;
          this.ComandoExecutado = _ConfirmarCommand;
          this.TextoAguardar = "Aguarde, confirmando...";
          this.CanExecuteAllCommands();
          this.AntesExecutarComandoRaise(this, new EventArgs());

          // A cancel skips validation, but finally still clears IsBusy and raises the after-event.
          if (this.ComandoCancelado) return;
          TelefoneBll.Validar(this.TelefoneSelecionado);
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
        };
      });
    }
  }
}

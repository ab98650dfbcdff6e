/*
 * Base view model for report screens. It holds the report list, the selected report, an export
 * path and the ReportBase in use, and exposes ImprimirCommand. Running the command checks the
 * session permission for the selected report and raises the before-event, which a handler can
 * cancel. It then reads the action from Tag and calls the overridable Imprimir on a background
 * task. Errors go to RespostaComando and the log, and the finally block clears IsBusy and raises
 * the after-event on every path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.Reports.ViewModel
{
    public abstract class Relatorio_ViewModel : Base_ViewModel
    {
        #region Atributos
        private List<Relatorio> _Relatorios;
        private Relatorio _RelatorioSelecionado;
        private string _PathExportar;
        private ReportBase _TheReport;
        private ICommand _ImprimirCommand;
        #endregion

        #region Propriedades

        /// <summary>
        /// False when nothing is selected or the id is 0. Otherwise the session decides per report
        /// id.
        /// </summary>
        public bool IsPermitidoImprimir => _RelatorioSelecionado?.Id > 0 && Sessao.Current.PermiteAcesso(_RelatorioSelecionado.Id);

        public List<Relatorio> Relatorios
        {
            get => _Relatorios;
            set
            {
                if (Equals(_Relatorios, value))
                    return;
                _Relatorios = value;
                Lorlaren_NotifyPropertyChanged(nameof(Relatorios));
            }
        }

        public Relatorio RelatorioSelecionado
        {
            get => _RelatorioSelecionado;
            set
            {
                if (Equals(_RelatorioSelecionado, value))
                    return;
                _RelatorioSelecionado = value;
                // Permission is computed from the selection, so both properties are notified
                // together.
                Lorlaren_NotifyPropertyChanged(nameof(IsPermitidoImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(RelatorioSelecionado));
                CanExecuteAllCommands();
            }
        }

        public string PathExportar
        {
            get => _PathExportar;
            set
            {
                // Ordinal comparison, so a path that differs only in letter case still counts as a
                // change.
                if (string.Equals(_PathExportar, value, StringComparison.Ordinal))
                    return;
                _PathExportar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PathExportar));
            }
        }

        public ReportBase TheReport
        {
            get => _TheReport;
            protected set
            {
                if (Equals(_TheReport, value))
                    return;
                _TheReport = value;
                Lorlaren_NotifyPropertyChanged(nameof(TheReport));
            }
        }

        #endregion

        #region Construtor

        protected Relatorio_ViewModel()
        {
            Relatorios = new List<Relatorio>();
        }

        /// <summary>
        /// Disposes any report still held when the view model is collected.
        /// </summary>
        ~Relatorio_ViewModel()
        {
            if (TheReport != null)
            {
                TheReport.Dispose();
                TheReport = null;
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Re-raises the two notifications. It is virtual so subclasses can add their own refresh
        /// steps.
        /// </summary>
        protected virtual void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("RelatorioSelecionado");
            Lorlaren_NotifyPropertyChanged("IsPermitidoImprimir");
        }

        /// <summary>
        /// Empty by default. A subclass override receives the action read from Tag and does the
        /// actual generation.
        /// </summary>
        protected virtual void Imprimir(AcaoRelatorio acao)
        {

        }


        #endregion

        #region Commands

        #region ImprimirCommand
        /// <summary>
        /// The handler is created on first access and cached. The same instance is later stored in
        /// ComandoExecutado, so event handlers can tell which command ran.
        /// </summary>
        public ICommand ImprimirCommand => _ImprimirCommand ?? (_ImprimirCommand = new Tools.CommandHandler(() => ImprimirCommandExecute()));

        public async void ImprimirCommandExecute()
        {
            // Because the method is async void, callers cannot await it. The IsBusy check before
            // the await stops a second click from starting a parallel run.
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, gerando relatório...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ImprimirCommand;
                    // _RelatorioSelecionado is dereferenced directly, so a null selection raises
                    // NullReferenceException. The catch below records its message.
                    if (!Sessao.Current.PermiteAcesso(_RelatorioSelecionado.Id))
                        throw new ArgumentException("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Tag must hold an AcaoRelatorio; any other value throws InvalidCastException
                    // into the catch. Nenhuma returns without printing and without setting
                    // Sucesso.
                    var acao = (AcaoRelatorio)Tag;
                    if (acao == AcaoRelatorio.Nenhuma)
                        return;
                    Imprimir(acao);
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the message reaches the UI; the full exception goes to the log.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // The finally block also runs after the early returns for cancel and Nenhuma,
                    // so IsBusy is always reset and the after-event always fires.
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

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
    public partial class Log_ViewModel : Base_ViewModel
    {
        #region Variaveis/Propriedades
        private bool _NivelImprimir;
        /// <summary>
        /// Private because only PermiteImprimir is meant for binding; the setter also raises
        /// PermiteImprimir, which is derived from this value.
        /// </summary>
        private bool NivelImprimir
        {
            get
            {
                return _NivelImprimir;
            }
            set
            {
                if (_NivelImprimir == value)
                    return;

                _NivelImprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }
        /// <summary>
        /// Raising IsBusy does not notify this property, so CanExecuteAllCommands has to re-raise
        /// it whenever the busy state changes.
        /// </summary>
        public bool PermiteImprimir
        {
            get { return IsNotBusy && NivelImprimir; }
        }

        private int? _FiltroEmpresa;
        public int? FiltroEmpresa
        {
            get
            {
                return _FiltroEmpresa;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty filter
                // raises no notification.
                if (Nullable.Equals(_FiltroEmpresa, value))
                    return;

                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        /// <summary>
        /// Both date filters start at today's date, so a search run without editing them is limited
        /// to that single day.
        /// </summary>
        private DateTime? _FiltroDataI = DateTime.Today;
        public DateTime? FiltroDataI
        {
            get
            {
                return _FiltroDataI;
            }

            set
            {
                if (Nullable.Equals(_FiltroDataI, value))
                    return;

                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        private DateTime? _FiltroDataF = DateTime.Today;
        public DateTime? FiltroDataF
        {
            get
            {
                return _FiltroDataF;
            }

            set
            {
                if (Nullable.Equals(_FiltroDataF, value))
                    return;

                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        private Usuario _FiltroUsuario;
        public Usuario FiltroUsuario
        {
            get
            {
                return _FiltroUsuario;
            }

            set
            {
                if (Equals(_FiltroUsuario, value))
                    return;

                _FiltroUsuario = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroUsuario));
            }
        }

        private TipoOperacaoLog? _FiltroTipoOperacao;
        public TipoOperacaoLog? FiltroTipoOperacao
        {
            get
            {
                return _FiltroTipoOperacao;
            }

            set
            {
                if (Nullable.Equals(_FiltroTipoOperacao, value))
                    return;

                _FiltroTipoOperacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipoOperacao));
            }
        }

        private String _FiltroOrigem;
        public String FiltroOrigem
        {
            get
            {
                return _FiltroOrigem;
            }

            set
            {
                // The comparison is ordinal and null-sensitive, so switching between null and an
                // empty string still counts as a change.
                if (String.Equals(_FiltroOrigem, value, StringComparison.Ordinal))
                    return;

                _FiltroOrigem = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOrigem));
            }
        }

        private String _FiltroDescricao;
        public String FiltroDescricao
        {
            get
            {
                return _FiltroDescricao;
            }

            set
            {
                if (String.Equals(_FiltroDescricao, value, StringComparison.Ordinal))
                    return;

                _FiltroDescricao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDescricao));
            }
        }

        private long? _FiltroCodigo1;
        public long? FiltroCodigo1
        {
            get
            {
                return _FiltroCodigo1;
            }

            set
            {
                if (Nullable.Equals(_FiltroCodigo1, value))
                    return;

                _FiltroCodigo1 = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCodigo1));
            }
        }

        private long? _FiltroCodigo2;
        public long? FiltroCodigo2
        {
            get
            {
                return _FiltroCodigo2;
            }

            set
            {
                if (Nullable.Equals(_FiltroCodigo2, value))
                    return;

                _FiltroCodigo2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCodigo2));
            }
        }

        private Log _LogSelecionado;
        public Log LogSelecionado
        {
            get
            {
                return _LogSelecionado;
            }

            set
            {
                if (Equals(_LogSelecionado, value))
                    return;

                _LogSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(LogSelecionado));
            }
        }

        private List<Log> _Logs;
        public List<Log> Logs
        {
            get
            {
                return _Logs;
            }

            set
            {
                if (Equals(_Logs, value))
                    return;

                _Logs = value;
                Lorlaren_NotifyPropertyChanged(nameof(Logs));
            }
        }
        #endregion

        #region Construtor
        /// <summary>
        /// When no log is passed, an empty Log is used, so LogSelecionado is never null after
        /// construction.
        /// </summary>
        public Log_ViewModel(Log log = null)
        {
            // Permission is read once from the current session; later changes to the session's
            // access levels do not reach an open instance.
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivLogImprimir);

            Logs = new List<Log>();

            LogSelecionado = log ?? new Log();

            CanExecuteAllCommands();
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Public, and it only re-raises PermiteImprimir.
        /// </summary>
        public void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteImprimir");
        }
        #endregion

        #region PesquisarCommand

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler((() => PesquisarCommandExecute())));
            }
        }
        /// <summary>
        /// async void, so exceptions escaping Pesquisar are not observed by any caller. The IsBusy
        /// check only skips the search while another command is already running.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;

            // Pesquisar runs on the thread pool to keep the UI thread free during the search.
            await Task.Run(new Action(Pesquisar));
        }
        #endregion
    }
}

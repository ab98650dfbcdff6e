/*
 * Base view-model that holds the busy flag, the wait text and the outcome of a command run, and
 * raises PropertyChanged through Lorlaren_NotifyPropertyChanged only when a value actually
 * changes. A derived class frames a run with AntesExecutarComandoRaise, which clears
 * RespostaComando, ComandoCancelado and Sucesso before its handlers run, and
 * DepoisExecutarComandoRaise, which logs and rethrows handler failures.
 * SolicitarAcessoComandoRaise clears Sucesso and passes the permission request to subscribers.
 * AguardarRespostaCommand lets a caller block until IsBusy goes false and then turns a failed run
 * into an exception.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public abstract class Base_ViewModel : INotifyPropertyChanged
    {
        private bool isBusy = default(bool);
        private string textoAguardar = default(string);
        private bool comandoCancelado = default(bool);
        private ICommand comandoExecutado = default(ICommand);
        private bool _Sucesso = default(bool);
        private string respostaComando = default(string);
        private string avisosComando = default(string);
        private object tag;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    // IsNotBusy has no field of its own, so its change is announced here together
                    // with IsBusy.
                    Lorlaren_NotifyPropertyChanged(nameof(IsNotBusy));
                    Lorlaren_NotifyPropertyChanged(nameof(IsBusy));
                }
            }
        }
        public bool IsNotBusy { get { return !IsBusy; } }
        public string TextoAguardar
        {
            get { return textoAguardar; }
            set
            {
                // Ordinal comparison treats null and the empty string as different, so replacing
                // null with "" still raises the notification.
                if (!string.Equals(textoAguardar, value, StringComparison.Ordinal))
                {
                    textoAguardar = value;
                    Lorlaren_NotifyPropertyChanged(nameof(TextoAguardar));
                }
            }
        }
        public bool ComandoCancelado
        {
            get { return comandoCancelado; }
            set
            {
                if (comandoCancelado != value)
                {
                    comandoCancelado = value;
                    Lorlaren_NotifyPropertyChanged(nameof(ComandoCancelado));
                }
            }
        }
        public ICommand ComandoExecutado
        {
            get { return comandoExecutado; }
            protected set
            {
                // The static Equals accepts null on either side, so clearing or first setting the
                // command also notifies.
                if (!Equals(comandoExecutado, value))
                {
                    comandoExecutado = value;
                    Lorlaren_NotifyPropertyChanged(nameof(ComandoExecutado));
                }
            }
        }
        public bool Sucesso
        {
            get { return _Sucesso; }
            set
            {
                if (_Sucesso != value)
                {
                    _Sucesso = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Sucesso));
                }
            }
        }
        public string RespostaComando
        {
            get { return respostaComando; }
            protected set
            {
                if (!string.Equals(respostaComando, value, StringComparison.Ordinal))
                {
                    respostaComando = value;
                    Lorlaren_NotifyPropertyChanged(nameof(RespostaComando));
                }
            }
        }
        public string AvisosComando
        {
            get { return avisosComando; }
            set
            {
                if (!string.Equals(avisosComando, value, StringComparison.Ordinal))
                {
                    avisosComando = value;
                    Lorlaren_NotifyPropertyChanged(nameof(AvisosComando));
                }
            }
        }

        public Empresa EmpresaAtual
        {
            get
            {
                // Read from the shared session on every get and never cached, so no
                // PropertyChanged is raised when the session's company changes.
                return Sessao.Current.Acesso.Empresa;
            }
        }
        /// <summary>
        /// A change here notifies both Tag and _Tag, so the public Tag setter notifies Tag a second
        /// time after the event.
        /// </summary>
        private object _Tag { get { return tag; } set { if (!Equals(tag, value)) { tag = value; Lorlaren_NotifyPropertyChanged(nameof(Tag)); Lorlaren_NotifyPropertyChanged(nameof(_Tag)); } } }
        public object Tag
        {
            get { return _Tag; }
            set
            {
                // AoAlterarTag fires only after the new value is stored, so its handlers already
                // read the new Tag.
                if (!Equals(Tag, value))
                {
                    _Tag = value;
                    AoAlterarTag?.Invoke(this, EventArgs.Empty);
                    Lorlaren_NotifyPropertyChanged(nameof(Tag));
                }
            }
        }

        public Base_ViewModel()
        {
            // The field already defaults to false, so the setter sees no change and raises no
            // notification here.
            IsBusy = false;
        }

        /// <summary>
        /// Blocks the calling thread: it waits 500 ms, loops until IsBusy is false, and waits 500
        /// ms again. If Sucesso is still false it throws an ArgumentException whose message is
        /// RespostaComando. IsBusy must be cleared from another thread, or the loop never ends.
        /// </summary>
        public void AguardarRespostaCommand()
        {
            Thread.Sleep(500);
            while (IsBusy)
            {
            }
            Thread.Sleep(500);
            if (!Sucesso)
            {
                throw new ArgumentException(RespostaComando);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is passed.
        /// </summary>
        public void Lorlaren_NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<EventArgs> AntesExecutarComando;

        protected void AntesExecutarComandoRaise(object sender, EventArgs e)
        {
            // The reset happens before the handlers run, so they see a cleared outcome rather than
            // the previous run's result.
            RespostaComando = string.Empty;
            ComandoCancelado = false;
            Sucesso = false;
            if (AntesExecutarComando != null)
            {
                AntesExecutarComando(sender, e);
            }
        }

        public event EventHandler<EventArgs> DepoisExecutarComando;

        protected void DepoisExecutarComandoRaise(object sender, EventArgs e)
        {
            if (DepoisExecutarComando != null)
            {
                try
                {
                    DepoisExecutarComando(sender, e);
                }
                catch (Exception ex)
                {
                    Funcoes.GravarLog("DepoisExecutarComando");
                    Funcoes.GravarLog(ex);
                    // A bare throw keeps the handler's original stack trace after both log entries
                    // are written.
                    throw;
                }
            }
        }

        /// <summary>
        /// Declared with EventArgs, so handlers must cast to LorlarenAcessoEventArgs to read
        /// Notificacoes.
        /// </summary>
        public event EventHandler<EventArgs> AoSolicitarPermissaoComando;

        protected void SolicitarAcessoComandoRaise(object sender, LorlarenAcessoEventArgs e)
        {
            // Sucesso stays false unless a subscriber sets it while handling the request.
            Sucesso = false;
            if (AoSolicitarPermissaoComando != null)
            {
                AoSolicitarPermissaoComando(sender, e);
            }
        }

        /// <summary>
        /// Raised only from the Tag setter when the value differs.
        /// </summary>
        public event EventHandler<EventArgs> AoAlterarTag;
    }
}

using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Login screen state: the chosen company, user name and password, plus the command that
    /// authenticates and opens the session.
    /// </summary>
    public class Login_ViewModel : Base_ViewModel
    {
        public Login_ViewModel()
        {
            // When a session already exists, its company is preselected; otherwise a blank Empresa
            // is bound so the fields are never null.
            EmpresaSelecionada = Sessao.Current.IsLogado ? Sessao.Current.Acesso.Empresa : new Empresa();
            UsuarioSelecionado = new Usuario();
        }

        #region Variáveis/Propiedades

        private Empresa _EmpresaSelecionada;
        public Empresa EmpresaSelecionada
        {
            get { return _EmpresaSelecionada; }
            set
            {
                if (Equals(_EmpresaSelecionada, value))
                    return;

                _EmpresaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmpresaSelecionada));
            }
        }

        private Usuario _UsuarioSelecionado;
        public Usuario UsuarioSelecionado
        {
            get
            {
                return _UsuarioSelecionado;
            }
            set
            {
                if (Equals(_UsuarioSelecionado, value))
                    return;

                _UsuarioSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(UsuarioSelecionado));
            }
        }

        private string _SenhaInformada;
        public string SenhaInformada
        {
            get
            {
                return _SenhaInformada;
            }

            set
            {
                if (String.Equals(_SenhaInformada, value, StringComparison.Ordinal))
                    return;

                _SenhaInformada = value;
                Lorlaren_NotifyPropertyChanged(nameof(SenhaInformada));
            }
        }
        #endregion

        /// <summary>
        /// Re-raises both busy properties so bindings refresh after the state flips inside the
        /// background task.
        /// </summary>
        protected void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("IsBusy");
            Lorlaren_NotifyPropertyChanged("IsNotBusy");
        }

        #region LoginCommand

        private ICommand _LoginCommand;
        public ICommand LoginCommand
        {
            get
            {
                return _LoginCommand ?? (_LoginCommand = new CommandHandler(() => LoginCommandExecute()));
            }
        }
        private async void LoginCommandExecute()
        {
            if (IsBusy)
                return;

            // Set on the calling thread before Task.Run, so a second click arriving while the task
            // is being scheduled already hits the IsBusy guard.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = LoginCommand;
                    IsBusy = true;
                    TextoAguardar = "Efetuando login...";
                    CanExecuteAllCommands();

                    // A handler may set ComandoCancelado; returning inside try still runs finally,
                    // which clears IsBusy and raises DepoisExecutarComando.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    Usuario usuario = null;

                    // Verifica se é sysadmin
                    if (UsuarioSelecionado.Nome == "sysadmin")
                    {
                        int numero1 = int.Parse(EmpresaSelecionada.Cnpj.Substring(0, 2));
                        int numero2 = int.Parse(EmpresaSelecionada.Cnpj.Substring(12, 2));

                        int baseSenha = Funcoes.StrToIntDef(DateTime.Today.Year.ToString().Substring(2), 0) + DateTime.Today.Month + DateTime.Today.Day + DateTime.Now.Hour + DateTime.Now.Minute;
                        var senha = baseSenha * numero1 + baseSenha * numero2;
                        if (senha.ToString() != SenhaInformada)
                            throw new NotImplementedException("A senha não está correta");

                        usuario = new Usuario()
                        {
                            Id = 0,
                            Nome = "SysAdmin"
                        };
                    }
                    else
                    {
                        // Each database step opens its own Conexao with no shared transaction, so
                        // the Acesso can be saved even if the later log save fails.
                        using (var conexao = new Conexao())
                        {
                            usuario = new UsuarioDal(conexao).Carregar(UsuarioSelecionado.Nome, CargaBusca.Completa);
                        }

                        if (usuario == null)
                            throw new NotImplementedException("Usuário não localizado");

                        if (usuario.Status == AtivoInativo.Inativo)
                            throw new NotImplementedException("O usuário não está ativo");

                        // The user must be linked to the selected company's Id, not just exist and
                        // be active.
                        if (!usuario.Empresas.Contains(EmpresaSelecionada.Id))
                            throw new NotImplementedException($"Usuário sem permissão à empresa \"{EmpresaSelecionada.NomeFantasia}\"");

                        // A stored password is compared with the encrypted input. Without a stored
                        // one, login passes only if the typed password fails IsNotNull.
                        if (usuario.Senha.IsNotNull())
                        {
                            if (usuario.Senha != SenhaInformada.Encrypt())
                                throw new NotImplementedException("A senha não confere");
                        }
                        else
                        {
                            if (SenhaInformada.IsNotNull())
                                throw new NotImplementedException("A senha não confere");
                        }
                    }

                    var acesso = new Acesso()
                    {
                        Usuario = usuario,
                        Empresa = EmpresaSelecionada,
                        NomeMaquina = Environment.MachineName,
                        SistemaOperacional = Environment.OSVersion.VersionString + " " + Environment.OSVersion.ServicePack + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86"),
                        IpLocal = Funcoes.GetLocalIPAddress(),
                        Versao = Configuracao.Current.VersaoApp
                    };

                    // Salvar runs before the log text is built, because that text reads acesso.Id
                    // and acesso.DataHora.
                    using (var conexao = new Conexao())
                    {
                        new AcessoDal(conexao).Salvar(acesso);
                    }

                    // The session is opened before the login log is written, so a failure while
                    // saving the log leaves the user logged in with the error in RespostaComando.
                    Sessao.Login(acesso);

                    Log log = new Log()
                    {
                        Origem = "Acesso",
                        Operacao = TipoOperacaoLog.Inclusao,
                        Codigo = acesso.Id,
                        Descricao = "Fez login no sistema." + Environment.NewLine +
                            $"Id: {acesso.Id} Data e Hora: {acesso.DataHora:dd/MM/yyyy HH:mm:ss} " +
                            $"Usuário: {acesso.Usuario.Id} Empresa: {acesso.Empresa.Id}{Environment.NewLine}" +
                            "Máquina: " + acesso.NomeMaquina +
                            " Sistema operacional: " + acesso.SistemaOperacional +
                            " IP (interno): " + acesso.IpLocal
                    };

                    using (var conexao = new Conexao())
                    {
                        new LogDal(conexao).Salvar(log);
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
        #endregion
    }
}

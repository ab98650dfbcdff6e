/*
 * Local settings are grouped into print, visual, DFe, login and connection sections. Each section
 * is a mutable class: its parameterless constructor sets the defaults, and its copy constructor
 * copies every property one by one. ConfiguracaoLocal combines one instance of each section and
 * exposes a shared Current instance, which is created with defaults the first time it is read.
 * Newtonsoft.Json builds the object through the private constructor, so any section missing from
 * the JSON keeps the defaults that constructor created. The public copy constructor gives a
 * separate set of section objects and puts defaults in place of any null section.
 */
using Newtonsoft.Json;
using Lorlaren.Core.Dal;

namespace Lorlaren.Business
{
    /// <summary>
    /// Printer and report settings: the reports folder, the A4 and thermal printer names, setup and
    /// designer flags, and the ESC/POS choices.
    /// </summary>
    public sealed class ConfiguracaoImpressao
    {
        public string PathReports { get; set; }
        public string ImpressoraA4 { get; set; }
        public string ImpressoraTermica { get; set; }
        public bool ExibirSetup { get; set; }
        public bool AbrirDesigner { get; set; }
        public bool DfeEscPos { get; set; }

        public ModeloEscPos ModeloEscPos { get; set; }

        /// <summary>
        /// The relative reports path is resolved against the process's current directory, not the
        /// executable's folder. Empty printer names mean no printer has been chosen yet.
        /// </summary>
        public ConfiguracaoImpressao()
        {
            PathReports = $@".\Reports";
            ImpressoraA4 = string.Empty;
            ImpressoraTermica = string.Empty;
            ExibirSetup = true;
            AbrirDesigner = false;
            DfeEscPos = true;
            ModeloEscPos = ModeloEscPos.EscPos;
        }

        /// <summary>
        /// Copies each property, so the new object can be changed without touching the source. A
        /// null argument throws NullReferenceException; ConfiguracaoLocal avoids this by passing a
        /// default instance instead.
        /// </summary>
        public ConfiguracaoImpressao(ConfiguracaoImpressao impressao)
        {
            PathReports = impressao.PathReports;
            ImpressoraA4 = impressao.ImpressoraA4;
            ImpressoraTermica = impressao.ImpressoraTermica;
            ExibirSetup = impressao.ExibirSetup;
            AbrirDesigner = impressao.AbrirDesigner;
            DfeEscPos = impressao.DfeEscPos;
            ModeloEscPos = impressao.ModeloEscPos;
        }
    }

    public sealed class ConfiguracaoVisual
    {
        public bool ModoEscuro { get; set; }
        public decimal Zoom { get; set; }
        public bool IsExibeNotificacoes { get; set; }


        public ConfiguracaoVisual()
        {
            ModoEscuro = false;
            Zoom = 1;
            IsExibeNotificacoes = true;
        }

        /// <summary>
        /// Copies each value field, so changing Zoom or the flags on the copy leaves the source
        /// unchanged.
        /// </summary>
        public ConfiguracaoVisual(ConfiguracaoVisual visual)
        {
            ModoEscuro = visual.ModoEscuro;
            Zoom = visual.Zoom;
            IsExibeNotificacoes = visual.IsExibeNotificacoes;
        }
    }

    public sealed class ConfiguracaoDfe
    {
        public bool UsarConsoleDFe { get; set; }
        public bool AmbienteProducao { get; set; }
        public int Timeout { get; set; }
        public string PastaSchemas { get; set; }
        public ModeloDllSat ModeloDllSat { get; set; }
        public string CaminhoDllSat { get; set; }
        public decimal VersaoSat { get; set; }
        public int NumeroCaixa { get; set; }

        public ConfiguracaoDfe()
        {
            UsarConsoleDFe = false;
            AmbienteProducao = true;
            Timeout = 30000;
            PastaSchemas = @".\Schemas";
            ModeloDllSat = ModeloDllSat.StdCall;
            CaminhoDllSat = string.Empty;
            VersaoSat = 0.07M;
            NumeroCaixa = 1;
        }
        /// <summary>
        /// Copy constructor: every DFe and SAT setting is copied property by property. Passing null
        /// throws when the first property is read.
        /// </summary>
        public ConfiguracaoDfe(ConfiguracaoDfe config)
        {
            UsarConsoleDFe = config.UsarConsoleDFe;
            AmbienteProducao = config.AmbienteProducao;
            Timeout = config.Timeout;
            PastaSchemas = config.PastaSchemas;
            ModeloDllSat = config.ModeloDllSat;
            CaminhoDllSat = config.CaminhoDllSat;
            VersaoSat = config.VersaoSat;
            NumeroCaixa = config.NumeroCaixa;
        }
    }

    public sealed class ConfiguracaoLogin
    {
        public int Empresa { get; set; }
        public string Usuario { get; set; }

        public ConfiguracaoLogin()
        {
            Empresa = 1;
            Usuario = string.Empty;
        }
        /// <summary>
        /// Copies the company number and user name; the strings are immutable, so sharing them
        /// between copies is harmless.
        /// </summary>
        public ConfiguracaoLogin(ConfiguracaoLogin login)
        {
            Empresa = login.Empresa;
            Usuario = login.Usuario;
        }
    }

    public sealed class ConfiguracaoLocal
    {
        /// <summary>
        /// Null until Current is first read or assigned.
        /// </summary>
        private static ConfiguracaoLocal _Current = null;
        public static ConfiguracaoLocal Current 
        { 
            get
            {
                // The first read builds a default instance and caches it, and later reads return
                // that same object. Assigning null makes the next read create fresh defaults
                // again.
                return (_Current ?? (_Current = NovaInstancia));
            }
            set
            {
                _Current = value;
            }
        }

        /// <summary>
        /// Marked so Newtonsoft.Json can use this private constructor. Properties present in the
        /// JSON then overwrite the defaults, and properties absent from it keep them.
        /// </summary>
        [JsonConstructor]
        private ConfiguracaoLocal()
        {
            ConexaoConfiguracao = new ConexaoConfiguracao();
            ConfiguracaoImpressao = new ConfiguracaoImpressao();
            ConfiguracaoVisual = new ConfiguracaoVisual();
            ConfiguracaoDfe = new ConfiguracaoDfe();
            ConfiguracaoLogin = new ConfiguracaoLogin();
        }

        /// <summary>
        /// Every section becomes a new object, so editing the copy cannot change the source. A null
        /// section in the source becomes a default one, so the copy never holds a null section. A
        /// null source throws.
        /// </summary>
        public ConfiguracaoLocal(ConfiguracaoLocal configuracao)
        {
            ConexaoConfiguracao = new ConexaoConfiguracao(configuracao.ConexaoConfiguracao ?? new ConexaoConfiguracao());
            ConfiguracaoImpressao = new ConfiguracaoImpressao(configuracao.ConfiguracaoImpressao ?? new ConfiguracaoImpressao());
            ConfiguracaoVisual = new ConfiguracaoVisual(configuracao.ConfiguracaoVisual ?? new ConfiguracaoVisual());
            ConfiguracaoDfe = new ConfiguracaoDfe(configuracao.ConfiguracaoDfe ?? new ConfiguracaoDfe());
            ConfiguracaoLogin = new ConfiguracaoLogin(configuracao.ConfiguracaoLogin ?? new ConfiguracaoLogin());
        }


        /// <summary>
        /// Builds a new default instance on every access and caches nothing, unlike Current.
        /// </summary>
        public static ConfiguracaoLocal NovaInstancia
        {
            get
            {
                return new ConfiguracaoLocal();
            }
        }

        public ConexaoConfiguracao ConexaoConfiguracao { get; set; }

        public ConfiguracaoImpressao ConfiguracaoImpressao { get; set; }

        public ConfiguracaoVisual ConfiguracaoVisual { get; set; }

        public ConfiguracaoDfe ConfiguracaoDfe { get; set; }

        public ConfiguracaoLogin ConfiguracaoLogin { get; set; }
    }
}

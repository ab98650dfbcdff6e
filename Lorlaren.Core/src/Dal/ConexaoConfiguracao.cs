namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Armazena as propriedades de configuração da conexão, para ser utilizadas quando for
    /// necessario conectar em um banco de dados.
    /// </summary>
    public class ConexaoConfiguracao
    {
        /// <summary>
        /// Tipo do modelo de banco de dados a ser utilizado
        /// </summary>
        public ModeloDatabase ModeloDatabase { get; set; }
        /// <summary>
        /// Endereço ip ou nome do servidor que contém a base
        /// </summary>
        public string Servidor { get; set; }
        /// <summary>
        /// Porta onde a conexão é feita com a base
        /// </summary>
        public int Porta { get; set; }
        /// <summary>
        /// Usuario que irá acessar a base
        /// </summary>
        public string Usuario { get; set; }
        string _Senha;

        /// <summary>
        /// Senha do usuario que irá acessar a base
        /// </summary>
        public string Senha
        {
            get { return _Senha; }
            set
            {
                _Senha = value; 
                // Only a value of exactly 24 characters is treated as encrypted and passed to
                // Decrypt. Any other length is used as plain text.
                if(_Senha?.Length == 24)
                {
                    SenhaDescriptograda = Lorlaren.Tools.Funcoes.Decrypt(_Senha);
                }
                else
                {
                    SenhaDescriptograda = _Senha;
                }
            }
        }
        /// <summary>
        /// This is kept out of JSON, so only Senha is persisted. Deserialization goes through the
        /// Senha setter, which rebuilds this value.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        internal string SenhaDescriptograda {get; private set; }

        /// <summary>
        /// Indica a base que será acessada no servidor informado
        /// </summary>
        public string Banco { get; set; }
        /// <summary>
        /// Path onde os arquivos de recursos são armazenados
        /// </summary>
        public string PathRecursos { get; set; }
        /// <summary>
        /// Habilita o backup automatico no fechamento do sistema
        /// </summary>
        public bool AutoBackup { get; set; } 
        /// <summary>
        /// Path onde o arquivo de backup será salvo automaticamente
        /// </summary>
        public string PathAutoBackup { get; set; }
        /// <summary>
        /// Variaveis salvas para substituir palavras especificas no dia do emissão do boleto
        /// </summary>
        public string ConstanteDiaBase { get; set; } 
        /// <summary>
        /// Banco de conexão que será trabalhado
        /// </summary>
        public static ConexaoConfiguracao Current { get; set; }
        /// <summary>
        /// Habilita que ao conectar a base o componente de AdoNet faça pooling das conexões.
        /// </summary>
        public bool PoolConexao { get; set; } = true;
        /// <summary>
        /// Numero de tentativas que o sistema irá tentar conectar ao banco em caso de queda de rede na base de dados.
        /// https://www.npgsql.org/doc/api/Npgsql.NpgsqlException.html#Npgsql_NpgsqlException_IsTransient
        /// </summary>
        public int TentativasConexao { get; set; } = 3;
        /// <summary>
        /// Construtor da classe de configurações da conexão com o banco de dados
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public ConexaoConfiguracao() { }
        /// <summary>
        /// Construtor Base
        /// </summary>
        /// <remarks>Utilizado nos servicos para clonar a configuração do sistema</remarks>
        public ConexaoConfiguracao(ConexaoConfiguracao _conexao)
        {
            this.ModeloDatabase = _conexao.ModeloDatabase;
            Servidor = _conexao.Servidor;
            Porta = _conexao.Porta;
            Usuario = _conexao.Usuario;
            // Assigning through the Senha setter recomputes SenhaDescriptograda for the clone.
            Senha = _conexao.Senha;
            Banco = _conexao.Banco;
            PathRecursos = _conexao.PathRecursos;
            PoolConexao = _conexao.PoolConexao;
            TentativasConexao = _conexao.TentativasConexao;
            AutoBackup = _conexao.AutoBackup;
            PathAutoBackup = _conexao.PathAutoBackup;
            ConstanteDiaBase = _conexao.ConstanteDiaBase;
        }
        /// <summary>
        /// The stream is read to its end from the current position.
        /// </summary>
        public ConexaoConfiguracao(System.IO.Stream stream)
        {
            var reader = new System.IO.StreamReader(stream);
            //Converte o conteudo do memory stream para string e inicializa o configuração
            var conteudo = reader.ReadToEnd();
            // This deserialization only checks whether the content is JSON null or empty. In that
            // case the instance keeps its defaults: PoolConexao is true and TentativasConexao is
            // 3.
            var configTmp = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.Dal.ConexaoConfiguracao>(conteudo);
            if (configTmp != null)
                Newtonsoft.Json.JsonConvert.PopulateObject(conteudo, this);
        }
    }
}

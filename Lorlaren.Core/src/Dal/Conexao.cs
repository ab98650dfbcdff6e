using Npgsql;
using System;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Armazena os dados para conexão com o usuário
    /// </summary>
    public sealed class Conexao : IDisposable, IEstadoAtual
    {
        #region Propriedades 

        /// <summary>
        /// Backing field for EstadoAtual. Write through the property so that subscribers are
        /// notified.
        /// </summary>
        string _EstadoAtual;
        /// <summary>
        /// Configurações de conexão com o SQL
        /// </summary>
        public ConexaoConfiguracao Configuracao { get; private set; }
        /// <summary>
        /// Estado atual da importação do script
        /// </summary>
        public string EstadoAtual
        {
            get { return _EstadoAtual; }
            // The event fires on every assignment, even when the value is unchanged.
            // ImportarScript relies on this to report progress once per statement.
            set
            {
                _EstadoAtual = value;
                EstadoAtualChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Evento disparado quando o estado atual é alterado
        /// </summary>
        public event System.EventHandler<System.EventArgs> EstadoAtualChanged;
        /// <summary>
        /// Contador de conexões com SQL ativas
        /// </summary>
        public static int ConexoesAbertas { get; private set; }
        /// <summary>
        /// Verdadeiro para habilitar que as transações não sejam realizadas,por default as operações são realizadas em transações.
        /// </summary>
        public bool NaoTransacionar { get; set; }

        /// <summary>
        /// Desabilita os logs de alterações na tabela da conexão, novas conexões estão ligadas por default.
        /// </summary>
        public bool DesativarLogs { get; set; }
        /// <summary>
        /// Propriedade que indica que a conexão possui uma transação em aberto
        /// </summary>
        public bool InTransaction
        {
            get
            {
                // Any model other than Postgres throws, so reading this property is only valid for
                // Postgres connections.
                switch (Configuracao.ModeloDatabase)
                {
                    case ModeloDatabase.AdoPostgreSQL:
                        return TransacaoPG != null;
                    default:
                        throw new NotImplementedException();
                }
            }
        }
        /// <summary>
        /// Conexão Postgres
        /// </summary>
        internal Npgsql.NpgsqlConnection ConexaoPG { get; private set; }
        internal Npgsql.NpgsqlTransaction TransacaoPG { get; private set; }
        /// <summary>
        /// The connection string is rebuilt from Configuracao on each read. It uses the decrypted
        /// password, never the stored Senha.
        /// </summary>
        string StrConnectionPG
        {
            get
            {
                NpgsqlConnectionStringBuilder cs = new NpgsqlConnectionStringBuilder();
                cs.ApplicationName = System.AppDomain.CurrentDomain.FriendlyName;
                cs.Host = Configuracao.Servidor;
                cs.Port = Configuracao.Porta;
                cs.Database = Configuracao.Banco;
                cs.Username = Configuracao.Usuario;
                cs.Password = Configuracao.SenhaDescriptograda;
                cs.MinPoolSize = 0;
                cs.MaxPoolSize = 0;
                cs.Pooling = _PoolConexao;
                cs.Timeout = 30;
                // With pooling on, at most 5 physical connections exist per distinct connection
                // string, and idle ones get a keepalive every 15 seconds.
                if (_PoolConexao)
                {
                    cs.MinPoolSize = 0;
                    cs.MaxPoolSize = 5;
                    cs.KeepAlive = 15;
                }
                else
                {
                    // A keepalive of 0 turns keepalive off for unpooled connections.
                    cs.KeepAlive = 0;
                }
                return cs.ToString();
            }
        }
        /// <summary>
        /// Every constructor overwrites this default.
        /// </summary>
        bool _PoolConexao = true;
        #endregion 
        /// <summary>
        /// Cria a conexão com o banco utilizando as configurações armazenadas em ConexaoConfiguracao.Current.
        /// </summary>
        public Conexao()
        {
            // This holds the reference in ConexaoConfiguracao.Current, which must already be set.
            // If it is null, Connect fails and rethrows.
            Configuracao = ConexaoConfiguracao.Current;
            _PoolConexao = Configuracao.PoolConexao;
            // All constructors open the connection at once, so creating a Conexao can throw.
            Connect();
        }

        /// <summary>
        /// Cria a conexão com o banco utilizando as configurações passadas por parametro.
        /// </summary>
        public Conexao(ConexaoConfiguracao configuracao)
        {
            Configuracao = configuracao;
            _PoolConexao = configuracao.PoolConexao;
            Connect();
        }

        /// <summary>
        /// Cria a conexão com o banco utilizando as configurações armazenadas em ConexaoConfiguracao.Current.
        /// </summary>
        public Conexao(bool poolConexao)
        {
            // Here the argument decides pooling, and Configuracao.PoolConexao is ignored.
            _PoolConexao = poolConexao;
            Configuracao = ConexaoConfiguracao.Current;
            Connect();
        }
        /// <summary>
        /// Finalizador da conexão com o banco
        /// </summary>
        ~Conexao()
        {
            // This only runs when Dispose was never called, because Dispose suppresses
            // finalization.
            Dispose();
        }

        /// <summary>
        /// Faz a desconexão com o banco de dados
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Abre uma conexão com o banco de dados
        /// </summary>
        public void Connect()
        {
            try
            {
                switch (Configuracao.ModeloDatabase)
                {
                    case ModeloDatabase.AdoPostgreSQL:
                        ConexaoPG = new NpgsqlConnection(StrConnectionPG);
                        // Only transient NpgsqlExceptions are retried, with no delay, for up to
                        // TentativasConexao attempts. With the default of 3, Open is called at
                        // most 3 times. A value of 0 or less still allows one attempt, because the
                        // loop is a do-while.
                        int Tentativas = 0;
                        do
                        {
                            try
                            {
                                Tentativas++;
                                ConexaoPG.Open();
                                break;
                            }
                            catch (NpgsqlException ex)
                            {
                                Tools.Funcoes.GravarLog("[Falha ao conectar-se ao banco de dados]");
                                Tools.Funcoes.GravarLog(ex);
                                // Non-transient errors, and the error of the last attempt, leave
                                // the retry loop and reach the outer catch.
                                if (!ex.IsTransient || Tentativas >= Configuracao.TentativasConexao)
                                    throw;
                            }
                        } while (Tentativas < Configuracao.TentativasConexao);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // The counter only increases once the switch has finished without throwing.
                ConexoesAbertas++;
            }
            catch (System.Exception ex)
            {
                Tools.Funcoes.GravarLog("Falha ao conectar ao banco de dados:" + System.Environment.NewLine + ex.Message);
                Tools.Funcoes.GravarLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Fecha a conexão com o banco de dados 
        /// </summary>
        public void Disconnect()
        {
            try
            {
                switch (Configuracao.ModeloDatabase)
                {
                    case ModeloDatabase.AdoPostgreSQL:
                        // The reference is dropped without calling Rollback. Uncommitted work is
                        // discarded when the connection closes.
                        if (TransacaoPG != null)
                            TransacaoPG = null;
                        if (ConexaoPG != null)
                        {
                            if (ConexaoPG.State != ConnectionState.Closed && ConexaoPG != null)
                                ConexaoPG.Close();
                            ConexaoPG.Dispose();
                            ConexaoPG = null;
                        }
                        return;
                    default:
                        throw new NotImplementedException();
                }
            }
            catch (System.Exception ex)
            {
                Tools.Funcoes.GravarLog("Falha ao desconectar ao banco de dados:" + System.Environment.NewLine + ex.Message);
                Tools.Funcoes.GravarLog(ex);
            }
            finally
            {
                // This runs whether closing succeeded or not, so each call lowers the counter by
                // one.
                ConexoesAbertas--;
            }
        }

        /// <summary>
        /// Faz o inicio da transação
        /// </summary>
        public void StartTransaction()
        {
            // When this is set, StartTransaction does nothing. Commit and RollBack then find no
            // transaction and only clear the reference.
            if (NaoTransacionar)
                return;
            switch (Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    // A nested StartTransaction reuses the open transaction. The first Commit or
                    // RollBack ends it for every caller sharing this connection.
                    if (TransacaoPG == null)
                    {
                        TransacaoPG = ConexaoPG.BeginTransaction();
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Faz o commit na transação aberta atualmente
        /// </summary>
        public void Commit()
        {
            switch (Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    if (TransacaoPG != null)
                        TransacaoPG.Commit();
                    // This is only reached if Commit returned. If Commit throws, TransacaoPG stays
                    // set and RollBack can still be called.
                    TransacaoPG = null;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Faz o rollback na transação atual
        /// </summary>
        public void RollBack()
        {
            switch (Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    // Rollback is skipped when the transaction no longer has a connection. The
                    // reference is cleared either way.
                    if (TransacaoPG != null && TransacaoPG.Connection != null)
                    {
                        TransacaoPG.Rollback();
                    }

                    TransacaoPG = null;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Executa a query informada
        /// </summary>
        public void Execute(string query)
        {
            switch (Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    using (NpgsqlCommand cmd = new Ado.Postgresql.ConexaoAdoPg(this).GetCommand(query))
                    {
                        new Ado.Postgresql.ConexaoAdoPg(this).Execute(cmd);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Executa a query informada
        /// </summary>
        public DbDataReader ExecuteReader(string query)
        {
            DbDataReader result;
            switch (Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    // The command is disposed here, but the reader stays open. The caller owns it
                    // and must dispose it before running another command on this connection.
                    using (NpgsqlCommand cmd = new Ado.Postgresql.ConexaoAdoPg(this).GetCommand(query))
                    {
                        result = new Ado.Postgresql.ConexaoAdoPg(this).ExecuteReader(cmd);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            return result;
        }
        /// <summary>
        /// Fecha todas as conexões ativas com o banco de dados
        /// </summary>
        public static void CloseAllConnections(ModeloDatabase modelo)
        {
            switch (modelo)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    // This empties every Npgsql pool in the process, not just the pools for this
                    // configuration. The counter is then reset to 0 regardless of connections
                    // still held.
                    NpgsqlConnection.ClearAllPools();
                    break;
                default:
                    throw new NotImplementedException();
            }
            ConexoesAbertas = 0;
        }

        /// <summary>
        /// Cria um backup da base de dados no caminho de destino
        /// </summary>
        public static bool Backup(ConexaoConfiguracao _Configuracao, string pathDestino, ref string retorno)
        {
            switch (_Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    return Ado.Postgresql.ConexaoAdoPg.Backup(_Configuracao, pathDestino, ref retorno);
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Restaura o backup passado por parametro em uma base SQL
        /// </summary>
        public static void Restore(ConexaoConfiguracao _Configuracao, string pathBackup)
        {
            switch (_Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    Ado.Postgresql.ConexaoAdoPg.Restore(_Configuracao, pathBackup);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Cria uma base de dados com a configuração indicada.
        /// </summary>
        /// <param name="_configuracao">Configuração da base a ser criada</param>
        public static void CreateDatabase(ConexaoConfiguracao _configuracao)
        {
            // There is no default branch, so for models other than Postgres this does nothing.
            // Backup and Restore throw instead.
            switch (_configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    Ado.Postgresql.ConexaoAdoPg.CreateDatabase(_configuracao);
                    break;
            }
        }
        /// <summary>
        /// The whole file is split on one character, so a separator inside a string literal or a
        /// comment also cuts the statement there. Each piece runs through Execute in whatever
        /// transaction is already open; none is started here. For example, "A#B#" gives 3 pieces:
        /// the empty last one is skipped, and progress ends at [3/3].
        /// </summary>
        public void ImportarScript(string fileScript, char separador = '#', System.Text.Encoding encode = null)
        {
            var script = System.IO.File.ReadAllText(fileScript, encode ?? System.Text.Encoding.UTF8);//Lê o "script"
            var linhas = script.Split(separador);//Divide cada uma das "querys" usando o separador para as finalizações de cada uma
            EstadoAtual = $"Importando script: \"{fileScript}\"";
            for (int w = 0; w < linhas.Length; w++)
            {
                string linha = linhas[w].Trim();//Obtém a linha atual
                // Pieces rejected by IsNull are not executed, but they still count toward the
                // progress total.
                if (!Tools.Funcoes.IsNull(linha))//Se a linha estiver vazia ignoramos
                    Execute(linha);//Executamos o aquela linha que representa uma query no "Script"
                EstadoAtual = $"Importando script: \"{fileScript}\" [{w + 1}/{linhas.Length}]";
            }
        }


    }

}

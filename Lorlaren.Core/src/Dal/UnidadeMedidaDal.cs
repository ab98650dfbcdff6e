namespace Lorlaren.Core.Dal
{
    using System;
    using System.Collections.Generic;
    using Lorlaren.Core.Dal.Ado;
    using Lorlaren.Core.Dal.Ado.Postgresql;
    using Lorlaren.Core.Model;

    public sealed class UnidadeMedidaDal : ClasseDal
    {
        /* A letra "ç" com cedilha tem o código 231. Para digitar este caractere, mantenha pressionada a tecla ALT e digite 231 no teclado numérico. */
        /// <summary>
        /// Origem da Tabela (Unidade de Medida)
        /// </summary>
        public const string TabelaOrigem = "Unidade de Medida";

        /// <summary>
        /// Chosen once in the constructor from the connection's database model.
        /// </summary>
        private readonly IUnidadeMedidaAdo _IUnidadeMedidaAdo;

        public UnidadeMedidaDal(Conexao conexao) 
            : base(conexao)
        {
            // Only PostgreSQL has an implementation; any other model fails when the object is
            // built.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IUnidadeMedidaAdo = new UnidadeMedidaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar
        /// </summary>
        /// <param name="unidade"></param>
        public void Salvar(UnidadeMedida unidade)
        {
            //Carrega a unidade de medida se for um alteração
            UnidadeMedida orig = null;
            // Only a positive Id counts as an existing unit. An Id of 0 or less skips the read and
            // is logged as an insert.
            if (unidade.Id > 0 && !_Conexao.DesativarLogs)
                orig = _IUnidadeMedidaAdo.Carregar(unidade.Id);

            // The insert log below uses unidade.Id as it stands after this call.
            _IUnidadeMedidaAdo.Salvar(unidade);

            //Se o banco de dados possuir logs
            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                // A null orig means either a new unit or no stored row for that Id; both are
                // logged as an insert.
                if (orig == null)
                    descricao = String.Format("Inseriu a unidade de medida ID: {0}.{1}{2}", unidade.Id, Environment.NewLine, LogString(unidade));
                else
                    descricao = String.Format("Alterou a unidade de medida ID: {0}{1}", orig.Id, Environment.NewLine) +
                                                                                        "[Antes]" + Environment.NewLine +
                                                                                        LogString(orig) + Environment.NewLine +
                                                                                        "[Depois]" + Environment.NewLine +
                                                                                        LogString(unidade);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = orig == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = unidade.Id,
                    Descricao = descricao
                };
                //Salva o log
                new LogDal(_Conexao).Salvar(log);
            }
        }

        /// <summary>
        /// Excluir
        /// </summary>
        /// <param name="id"></param>
        public void Excluir(int id)
        {
            //Carrega o log se o banco de dados tiver logs
            if (!_Conexao.DesativarLogs)
            {
                // Read before the delete so the log can hold the data of the unit being removed.
                UnidadeMedida unidade = _IUnidadeMedidaAdo.Carregar(id);

                if (unidade != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = unidade.Id,
                        Descricao = String.Format("Excluiu a unidade de medida Id: {0}{1}", unidade.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine +
                                    LogString(unidade)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs whether logs are enabled or not.
            _IUnidadeMedidaAdo.Excluir(id);
        }

        /// <summary>
        /// Carregar
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public UnidadeMedida Carregar(int id)
        {
            return _IUnidadeMedidaAdo.Carregar(id);
        }
            
        /// <summary>
        /// Carregar
        /// </summary>
        /// <param name="sigla"></param>
        /// <returns></returns>
        public UnidadeMedida Carregar(string sigla)
        {
            return _IUnidadeMedidaAdo.Carregar(sigla);
        }   
        
        /// <summary>
        /// Listar
        /// </summary>
        /// <param name="nome"></param>
        /// <returns></returns>
        public List<UnidadeMedida> Listar(string nome)
        {
            return _IUnidadeMedidaAdo.Listar(nome);
        }

        /// <summary>
        /// Retorna os dados do objeto convertido para string para logs
        /// </summary>
        /// <param name="unidade"></param>
        /// <returns></returns>
        private string LogString(UnidadeMedida unidade)
        {
            // Only Id, Nome and Sigla go into the log, so other fields do not show up in
            // before/after entries.
            return $"Id: {unidade.Id} Nome: {unidade.Nome} Sigla: {unidade.Sigla}";
        }   
    }
}

/*
 * Saves and loads a company's DFe configuration through a PostgreSQL-only ADO object, keyed by
 * IdEmpresa rather than an Id of its own. Salvar starts a transaction, reads the stored
 * configuration only to choose between Inclusao and Alteracao, writes, logs through LogDal unless
 * DesativarLogs is set, and commits only when InTransaction is true.
 */
using System;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class EmpresaConfiguracaoDfeDal : ClasseDal
    {
        readonly IEmpresaConfiguracaoDfeAdo _IEmpresaConfiguracaoDfeAdo;
        /// <summary>
        /// Used as Origem of every log row written by Salvar.
        /// </summary>
        public string TabelaOrigem { get { return "Empresa-Configurações do DFe"; } }

        public EmpresaConfiguracaoDfeDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IEmpresaConfiguracaoDfeAdo = new EmpresaConfiguracaoDfeAdoPg(conexao);
            }
            else
                throw new NotImplementedException();
        }

        public void Salvar(EmpresaConfiguracaoDfe configuracao)
        {
            _Conexao.StartTransaction();
            EmpresaConfiguracaoDfe carregado = null;

            if (!_Conexao.DesativarLogs)
            {
                // A temporary Empresa carrying only IdEmpresa is enough for the lookup; a null
                // result, as for a company with no saved configuration yet, makes the log an
                // Inclusao.
                carregado = _IEmpresaConfiguracaoDfeAdo.Carregar(new Empresa() { Id = configuracao.IdEmpresa });
            }

            _IEmpresaConfiguracaoDfeAdo.Salvar(configuracao);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (carregado == null)
                {
                    // The log text holds only the company Id; none of the configuration values are
                    // recorded.
                    descricao = string.Format("Inseriu as configuracoes do Dfe na empresa Id: {0}", configuracao.IdEmpresa);
                }
                else
                {
                    descricao = string.Format("Alterou as configurações do Dfe na empresa Id: {0}", configuracao.IdEmpresa);
                }
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = carregado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = configuracao.IdEmpresa,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public EmpresaConfiguracaoDfe Carregar(Empresa empresa)
        {
            return _IEmpresaConfiguracaoDfeAdo.Carregar(empresa);
        }
    }
}

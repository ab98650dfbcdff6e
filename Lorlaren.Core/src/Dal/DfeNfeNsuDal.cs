/*
 * Gives access to DFe NSU records per company. Salvar and the query methods delegate directly to a
 * PostgreSQL ADO with no logging or transaction. IgnorarNsu is the one audited path: it opens a
 * transaction, logs the change, persists it and commits only when InTransaction is set.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public class DfeNfeNsuDal : ClasseDal
    {
        private static string TabelaOrigem = "DFe-NSu";

        private readonly Ado.IDfeNfeNsuAdo _IDfeNfeNsuAdo;

        public DfeNfeNsuDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is supported, and other models throw NotImplementedException at
            // construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeNfeNsuAdo = new Ado.Postgresql.DfeNfeNsuAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Model.DfeNfeNsu dfensu)
        {
            // This write has no transaction or audit entry of its own.
            _IDfeNfeNsuAdo.Salvar(dfensu);
        }

        public void IgnorarNsu(Model.DfeNfeNsu dfensu)
        {
            _Conexao.StartTransaction();

            // The log text follows the flag already set on dfensu. IsIgnorado true gives
            // "Ignorou", false gives "DESignorou". The caller therefore sets the flag before
            // calling, and the ADO then persists that same state.
            if (!_Conexao.DesativarLogs)
            {
                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Alteracao,
                    Codigo = dfensu.Id,
                    Descricao = $"{(dfensu.IsIgnorado ? "Ignorou" : "DESignorou")} o NSU Id: {dfensu.Id}."
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IDfeNfeNsuAdo.IgnorarNsu(dfensu);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public List<Model.DfeNfeNsu> Listar(string chave = null, Model.Empresa empresa = null, Model.DfeNsuSituacao? situacao = null,
            DateTimeOffset? datai = null, DateTimeOffset? dataf = null, DateTimeOffset? datanfei = null, DateTimeOffset? datanfef = null)
        {
            // All filters are optional and are forwarded unchanged to the ADO, which decides how
            // nulls are treated.
            return _IDfeNfeNsuAdo.Listar(chave, empresa, situacao, datai, dataf, datanfei, datanfef);
        }

        public Model.DfeNfeNsu Ultimo(Model.Empresa empresa)
        {
            return _IDfeNfeNsuAdo.Ultimo(empresa);
        }
    }
}

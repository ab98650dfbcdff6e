/*
 * Thin data access for Log entries. The constructor picks a PostgreSQL Ado implementation from the
 * connection's configured database model, and the class forwards saves and filtered queries to it.
 * Ultimo and Primeiro fetch one filtered entry. With the default full load, they replace that
 * entry's user with a simple load from UsuarioDal on the same connection. Every other Dal shown
 * writes its audit entries through Salvar.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;

using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Lorlaren.Core.Dal
{
    public sealed class LogDal : ClasseDal
    {
        Dal.Ado.ILogAdo _ILogAdo;

        /// <summary>
        /// Only AdoPostgreSQL is handled, and any other database model throws, so a LogDal never
        /// exists without an Ado behind it.
        /// </summary>
        public LogDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _ILogAdo = new Ado.Postgresql.LogAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        public void Salvar(Log log)
        {
            _ILogAdo.Salvar(log);
        }

        public List<Log> Listar(Empresa empresa = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, Usuario usuario = null, string origem = null, TipoOperacaoLog? operacao = null, long? codigo = null, long? codigo2 = null, string descricao = null, CargaBusca carga = CargaBusca.Grade)
        {
            // Each filter goes through unchanged, carga included, so how the load level is applied
            // here is up to the Ado.
            return _ILogAdo.Listar(empresa, datai, dataf, usuario, origem, operacao, codigo, codigo2, descricao, carga);
        }

        public Log Ultimo(Empresa empresa = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, Usuario usuario = null, string origem = null, TipoOperacaoLog? operacao = null, long? codigo = null, long? codigo2 = null, string descricao = null, CargaBusca carga = CargaBusca.Completa)
        {
            Log log = _ILogAdo.Ultimo(empresa, datai, dataf, usuario, origem, operacao, codigo, codigo2, descricao);
            // The user is reloaded only when an entry was found and a full load is asked for.
            // Otherwise the Usuario the Ado set is returned as is.
            if (log != null && carga == CargaBusca.Completa)
            {
                log.Usuario = new UsuarioDal(_Conexao).Carregar(log.Usuario.Id, CargaBusca.Simples);
            }

            return log;
        }

        public Log Primeiro(Empresa empresa = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, Usuario usuario = null, string origem = null, TipoOperacaoLog? operacao = null, long? codigo = null, long? codigo2 = null, string descricao = null, CargaBusca carga = CargaBusca.Completa)
        {
            Log log = _ILogAdo.Primeiro(empresa, datai, dataf, usuario, origem, operacao, codigo, codigo2, descricao);
            if (log != null && carga == CargaBusca.Completa)
            {
                log.Usuario = new UsuarioDal(_Conexao).Carregar(log.Usuario.Id, CargaBusca.Simples);
            }

            return log;
        }
    }
}

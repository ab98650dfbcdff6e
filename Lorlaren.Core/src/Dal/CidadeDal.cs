/*
 * Wraps city data access behind a backend chosen from the connection's configured database model.
 * Each insert, update and delete is paired with an audit Log row written through LogDal on the
 * same connection. A write asks the connection to start a transaction, reads the prior row when
 * logging is on, runs the ADO call and writes the log. It commits only when this DAL began outside
 * a transaction, as ClasseDal's InTransaction decides. Reads pass straight through to the backend.
 */
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class CidadeDal : ClasseDal
    {
        public const string TabelaOrigem = "Cidade";
        private ICidadeAdo _ICidadeAdo;
        public CidadeDal(Conexao conexao) : base(conexao){
            // Only PostgreSQL has a backend; any other model throws, so a constructed instance
            // always holds a non-null backend.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ICidadeAdo = new CidadeAdoPg(conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        #region "Métodos de acesso a dados"
        public void Salvar(Cidade cidade)
        {
            _Conexao.StartTransaction();
            Cidade antes = null;
            // The prior row must be read before the ADO save overwrites it. An Id of 0 or less
            // counts as a new city and skips the read. A positive Id whose row is not found also
            // leaves antes null, so it is logged as an insert.
            if (cidade.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _ICidadeAdo.Carregar(cidade.Id);
            }
            _ICidadeAdo.Salvar(cidade);
            if (!_Conexao.DesativarLogs)
            {
                string descr = string.Empty;
                if (antes == null)
                {
                    // cidade.Id is read after the save, so an Id the backend sets on the object
                    // during insert is the one the log records.
                    descr = $"Inseriu a cidade Id: {cidade.Id}{Environment.NewLine}{LogString(cidade)}";
                }
                else
                {
                    descr = $"Alterou a cidade Id: {antes.Id}{Environment.NewLine}" +
                            "[Antes]" + Environment.NewLine + LogString(antes) + "[Depois]"
                            + Environment.NewLine + LogString(cidade);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,   
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = cidade.Id,
                    Descricao = descr
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // InTransaction is true only when this DAL was built while the connection had no
            // transaction and the connection now reports one. A DAL built inside a caller's
            // transaction leaves the commit to that caller.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(int id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                var cidade = _ICidadeAdo.Carregar(id);
                // A missing row writes no log, but the delete below still runs.
                if (cidade != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = cidade.Id,
                        Descricao = $"Excluiu a cidade Id: {cidade.Id}{Environment.NewLine}" +
                                    $"[Antes]{LogString(cidade)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ICidadeAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }
        #endregion
        public Cidade Carregar(int id)
        {
            return _ICidadeAdo.Carregar(id);
        }
        #region "Métodos de busca"
        public Cidade CarregarIbge(long ibge)
        {
            return _ICidadeAdo.CarregarIbge(ibge);
        }

        public Cidade Carregar(string uf, string nome)
        {
            return _ICidadeAdo.Carregar(uf, nome);
        }

        public List<Cidade> Listar(string nome)
        {
            return _ICidadeAdo.Listar(nome);
        }
        #endregion
        private string LogString(Cidade cidade)
        {
            return $"Id: {cidade.Id} Nome: {cidade.Nome} UF:{cidade.Uf} Ibge:{cidade.Ibge}";
        }        
    }
}

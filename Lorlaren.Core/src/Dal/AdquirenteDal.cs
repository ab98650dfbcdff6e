/*
 * Stores acquirers through the PostgreSQL ADO layer and writes an audit Log for saves, and for
 * deletes of rows that exist, unless the connection has logs disabled. Salvar and Excluir open a
 * transaction on the shared connection and read the stored state before changing it, so the log
 * can show the prior values. They then commit only when the base class reports InTransaction.
 * Loading by id or listing replaces each acquirer's Pessoa with a full PessoaDal load.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class AdquirenteDal : ClasseDal
    {
        public const string TabelaOrigem = "Adquirente";

        private readonly IAdquirenteAdo _IAdquirenteAdo;

        public AdquirenteDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IAdquirenteAdo = new AdquirenteAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        public void Salvar(Adquirente adquirente)
        {
            _Conexao.StartTransaction();

            Adquirente adqOld = null;
            // An Id above zero marks an existing row, so its stored copy is read before Salvar
            // overwrites it. A null result, from an id that is not found or from logs being off,
            // makes the entry an insert.
            if (adquirente.Id > 0 && !_Conexao.DesativarLogs)
                adqOld = _IAdquirenteAdo.Carregar(adquirente.Id);

            _IAdquirenteAdo.Salvar(adquirente);

            if (!_Conexao.DesativarLogs)
            {
                string txtlog;
                if(adqOld == null)
                {
                    txtlog = $"Inseriu o adquirente ID {adquirente.Id}.{Environment.NewLine}" +
                                $"Nome: {adquirente.Nome} Empresa: {adquirente.IdEmpresa}";
                }
                else
                {
                    txtlog = $"Alterou o adquirente ID {adqOld.Id}.{Environment.NewLine}" +
                                $"[Antes]{Environment.NewLine}Nome: {adqOld.Nome} Empresa: {adqOld.IdEmpresa}{Environment.NewLine}" +
                                $"[Depois]{Environment.NewLine}Nome: {adquirente.Nome} Empresa: {adquirente.IdEmpresa}";
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = adqOld == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = adquirente.Id,
                    Descricao = txtlog
                };
                // LogDal is given _Conexao, the connection the transaction above was started on.
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(Int32 id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The row is read before Excluir runs, since afterwards there would be nothing
                // left to describe. An id with no row writes no log but is still passed to
                // Excluir.
                var adq = _IAdquirenteAdo.Carregar(id);
                if (adq != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = adq.Id,
                        Descricao = $"Excluiu o adquirente \"{adq.Nome}\" da empresa: {adq.IdEmpresa} (ID: {adq.Id})"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IAdquirenteAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        public Adquirente Carregar(Int32 id)
        {
            var adq = _IAdquirenteAdo.Carregar(id);

            if (adq != null)
            {
                // The ?. operator makes a null Pessoa compare as false, so acquirers with no
                // person, or with person Id 0, keep Pessoa as loaded.
                if (adq.Pessoa?.Id > 0)
                    adq.Pessoa = new PessoaDal(_Conexao).Carregar(adq.Pessoa.Id, CargaBusca.Completa);
            }

            return adq;
        }

        public List<Adquirente> Listar(Empresa empresa = null, String nome = null)
        {
            var lista = _IAdquirenteAdo.Listar(empresa, nome);

            if (lista != null)
            {
                foreach (Adquirente adq in lista)
                {
                    if (adq.Pessoa?.Id > 0)
                        adq.Pessoa = new PessoaDal(_Conexao).Carregar(adq.Pessoa.Id, CargaBusca.Completa);
                }
            }

            return lista;
        }
    }
}

/*
 * Keeps the many-to-many link between transport documents and invoices by passing each call
 * straight to the PostgreSQL ADO implementation chosen in the constructor. Unlike the other
 * writers it opens no transaction and writes no change log, so both depend on the caller around
 * Salvar and Excluir.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class ConhecimentoTransporteFaturaDal : ClasseDal
    {
        Core.Dal.Ado.IConhecimentoTransporteFaturaAdo _IConhecimentoTransporteFaturaAdo;
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public ConhecimentoTransporteFaturaDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IConhecimentoTransporteFaturaAdo = new Core.Dal.Ado.Postgresql.ConhecimentoTransporteFaturaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(Model.ConhecimentoTransporte conhecimento, Model.Fatura fatura)
        {
            _IConhecimentoTransporteFaturaAdo.Salvar(conhecimento, fatura);
        }
        public void Excluir(Model.ConhecimentoTransporte conhecimento, Model.Fatura fatura)
        {
            _IConhecimentoTransporteFaturaAdo.Excluir(conhecimento, fatura);
        }
        /// <summary>
        /// Lists the invoices linked to one document; the overload below goes the other way and
        /// lists the documents linked to one invoice.
        /// </summary>
        public List<Model.Fatura> Listar(Model.ConhecimentoTransporte conhecimento)
        {
            return _IConhecimentoTransporteFaturaAdo.Listar(conhecimento);
        }
        public List<Model.ConhecimentoTransporte> Listar(Model.Fatura fatura)
        {
            return _IConhecimentoTransporteFaturaAdo.Listar(fatura);
        }
    }
}

/*
 * Stores the lot-tracking records of a DFe item and writes an audit entry for each insert, update
 * or delete unless the connection has logs turned off. The ADO implementation is chosen once, in
 * the constructor, from the connection's database model. Salvar and Excluir start a transaction on
 * the shared connection and run the audit lookup, the write and the log entry inside it. They
 * commit only when InTransaction is set. A record is identified by its item plus lot number, so
 * every lookup passes both, while Carregar and Listar go straight to the ADO.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeItemRastroDal : ClasseDal
    {
        /// <summary>
        /// Used as Origem on every audit entry this class writes.
        /// </summary>
        public const string TabelaOrigem = "DFeItem Rastro";

        private Dal.Ado.IDfeItemRastroAdo _IDfeItemRastroAdo;

        public DfeItemRastroDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL has an implementation, and any other model throws
            // NotImplementedException here, so an unsupported setup fails when the object is built
            // instead of on first use.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeItemRastroAdo = new Dal.Ado.Postgresql.DfeItemRastroAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Model.DfeItemRastro rastro)
        {
            _Conexao.StartTransaction();

            // The old state has to be read before the ADO save overwrites it. It stays null when
            // DfeItem.Id is 0 or negative, or when logs are off. For example, with logs on and Id
            // 0 there is no lookup and the entry is logged as an Inclusao.
            Model.DfeItemRastro rastroAntigo = null;
            if (rastro.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                rastroAntigo = _IDfeItemRastroAdo.Carregar(rastro.DfeItem, rastro.NumeroLote);
            }

            _IDfeItemRastroAdo.Salvar(rastro);

            // The log is written after the save on the same connection, so it shares the
            // transaction started above.
            if (!_Conexao.DesativarLogs)
            {
                var descricao = string.Empty;
                if (rastroAntigo == null)
                {
                    descricao = $"Inseriu o rastro no item do DFe Id: {rastro.DfeItem.Id}.{Environment.NewLine}{LogString(rastro)}";
                }
                else
                {
                    descricao = $"Alterou o rastro no item do DFe Id: {rastroAntigo.DfeItem.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(rastroAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(rastro)}";
                }

                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = rastroAntigo == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = rastro.DfeItem.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // When InTransaction is false this method does not commit.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(Model.DfeItem item, string numerolote)
        {
            // The audit lookup has to happen before the delete, because afterwards Carregar would
            // find nothing. If no record exists, no entry is logged, but the delete still runs.
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                var rastrodb = _IDfeItemRastroAdo.Carregar(item, numerolote);
                if (rastrodb != null)
                {
                    var log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = rastrodb.DfeItem.Id,
                        Descricao = $"Excluiu o rastro no item do DFe Id: {rastrodb.DfeItem.Id})"
                        + $"[Antes]{Environment.NewLine}{LogString(rastrodb)}",
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeItemRastroAdo.Excluir(item, numerolote);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Model.DfeItemRastro Carregar(Model.DfeItem item, string numerolote)
        {
            return _IDfeItemRastroAdo.Carregar(item, numerolote);
        }

        public List<Model.DfeItemRastro> Listar(Model.DfeItem item)
        {
            return _IDfeItemRastroAdo.Listar(item);
        }

        /// <summary>
        /// The dates are nullable and go through ?., so a missing date prints as empty text.
        /// Otherwise it prints as dd/MM/yyyy.
        /// </summary>
        private string LogString(Model.DfeItemRastro rastro)
        {
            return $"Número Lote: {rastro.NumeroLote} Quantidade Lote: {rastro.QuantidadeLote} Data Fabricação: {rastro.DataFabricacao?.ToString("dd/MM/yyyy")}"
                 + $"Data Validade : {rastro.DataValidade?.ToString("dd/MM/yyyy")} Código Agregação: {rastro.CodigoAgregacao}";
        }
    }
}

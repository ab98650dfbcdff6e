/*
 * Manages the medicine records attached to DFe items through the PostgreSQL data access object and
 * records each change in the log. Unlike the tax records, a medicine is found by its own Id, and
 * one item can hold several, which Listar returns. Salvar loads the stored medicine by Id to
 * decide between an insertion and a before-and-after update. Excluir logs the stored values before
 * it deletes. Both methods run inside a transaction on the shared Conexao and commit only when the
 * inherited InTransaction is true.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de utilização do DFeItemMedicamento
    /// </summary>
    public sealed class DfeItemMedicamentoDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem para ser registrado no log
        /// </summary>
        public const string TabelaOrigem = "DFeItem Medicamento";

        /// <summary>
        /// Dados de acesso da dados do medicamento
        /// </summary>
        private IDfeItemMedicamentoAdo _IDfeItemMedicamentoAdo;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeItemMedicamentoDal(Conexao conexao)
            : base(conexao)
        {
            // Only the PostgreSQL model has an implementation; for any other database model the
            // constructor throws and no instance is created.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemMedicamentoAdo = new Ado.Postgresql.DfeItemMedicamentoAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados do medicamento
        /// </summary>
        /// <param name="medicamento">Dados do medicamento</param>
        public void Salvar(DfeItemMedicamento medicamento)
        {
            // The transaction is opened before the lookup, so the read of the previous values, the
            // save and the log insert all happen after it has started.
            _Conexao.StartTransaction();

            DfeItemMedicamento logAntes = null;

            // The lookup uses the medicine's own Id, not the item's: a medicine with Id 0 is
            // logged as an Inclusao, while Id 7 loads the stored medicine 7 for the [Antes] part.
            if ((medicamento.Id > 0) && (!_Conexao.DesativarLogs))
            {
                logAntes = _IDfeItemMedicamentoAdo.Carregar(medicamento.Id);
            }

            // The save must follow the lookup so that logAntes still holds the values from before
            // the change.
            _IDfeItemMedicamentoAdo.Salvar(medicamento);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu o medicamento Id: {0}.{1}{2}", medicamento.Id, Environment.NewLine, LogString(medicamento));
                }
                else
                {
                    // The update header shows the item Id taken from the stored record, while the
                    // insertion header above shows the medicine Id.
                    strLog = String.Format("Alterou o medicamento Id: {0}.{1}", logAntes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine + LogString(medicamento);
                }

                // Codigo is the medicine Id for both insertions and updates, so all log entries
                // for one medicine share it.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = medicamento.Id,
                    Descricao = strLog
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // The commit happens only when the inherited InTransaction is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Excluir os dados de um medicamento
        /// </summary>
        /// <param name="id">Id do medicamento</param>
        public void Excluir(Int64 id)
        {

            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The stored medicine is loaded by Id before it is deleted, because afterwards its
                // values can no longer be read for the log.
                DfeItemMedicamento logAntes = _IDfeItemMedicamentoAdo.Carregar(id);

                if (logAntes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = logAntes.Id,
                        Descricao = String.Format("Excluiu o medicamento Id: {0})", logAntes.Id)
                            + "[Antes]" + Environment.NewLine + LogString(logAntes)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs whether or not a log entry was written.
            _IDfeItemMedicamentoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Carregar os dados de um medicamento
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DfeItemMedicamento Carregar(Int64 id)
        {
            // A plain read by medicine Id with no transaction or logging.
            return _IDfeItemMedicamentoAdo.Carregar(id);
        }

        /// <summary>
        /// Listar todos os medicamentos de um item do DFe
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <returns></returns>
        public List<DfeItemMedicamento> Listar(DfeItem item)
        {
            // Returns every medicine attached to the given item, which is the way to reach
            // medicines whose Ids are not yet known.
            return _IDfeItemMedicamentoAdo.Listar(item);
        }

        /// <summary>
        /// Texto a ser registrado no log
        /// </summary>
        /// <param name="medicamento">Dados do medicamento</param>
        /// <returns></returns>
        private String LogString(DfeItemMedicamento medicamento)
        {

            // The text includes medicamento.DfeItem.Id, so any medicine passed to Salvar or loaded
            // for the log must have its DfeItem set. Both dates are written as dd/MM/yyyy.
            return String.Format("Id: {0} DFeItem: {1} Código Anvisa: {2} Valor Máximo Consumidor: {3}",
                medicamento.Id,
                medicamento.DfeItem.Id,
                medicamento.CodigoAnvisa,
                medicamento.ValorMaximoConsumidor) +
                String.Format("Motivo Isenção: {0} Número Lote: {1} Quantidade Lote: {2}",
                medicamento.MotivoIsencao,
                medicamento.NumeroLote,
                medicamento.QuantidadeLote) +
                "Data Fabricação: " + medicamento.DataFabricacao.ToString("dd/MM/yyyy") +
                " Data Validade: " + medicamento.DataValidade.ToString("dd/MM/yyyy");

        }


    }
}

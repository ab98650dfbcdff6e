/*
 * Wraps the PostgreSQL data access for the import records of a DFe item and writes an audit entry
 * around each change. Salvar and Excluir open a transaction on the shared Conexao, read the stored
 * row by item and document number when logging is on, perform the write, record a Log through
 * LogDal, and commit only when the inherited InTransaction is true. Carregar and Listar pass
 * straight through to the data access object. LogString turns a record into the text stored in the
 * log.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de utilização do DFeImportação
    /// </summary>
    public sealed class DfeItemImportacaoDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem registrada no logs
        /// </summary>
        public const string TabelaOrigem = "Dfe Item Importação";

        /// <summary>
        /// Dados de acesso a dados da importação
        /// </summary>
        private IDfeItemImportacaoAdo _IDfeItemImportacaoAdo;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeItemImportacaoDal(Conexao conexao)
            : base(conexao)
        {
            // Only the PostgreSQL model has an implementation; any other ModeloDatabase makes the
            // constructor throw, so an instance never exists without a data access object.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemImportacaoAdo = new Ado.Postgresql.DfeItemImportacaoAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados da importação
        /// </summary>
        /// <param name="itemimportacao">Dados da importação</param>
        public void Salvar(DfeItemImportacao itemimportacao)
        {

            // The transaction is started before the before-image is read, so the lookup, the save
            // and the log insert all happen after it is opened.
            _Conexao.StartTransaction();

            DfeItemImportacao logAntes = null;

            // The before-image is looked up only for an item that already has an Id and only when
            // logs are on; for example, an item with Id 0 skips the lookup, leaves logAntes null
            // and is logged as an Inclusao.
            if ((itemimportacao.DfeItem.Id > 0) && (!_Conexao.DesativarLogs))
            {
                // The record is found by the pair of item and NumeroDocumento, so if Carregar
                // returns null for that pair, the save is logged as an insertion even though the
                // item itself exists.
                logAntes = _IDfeItemImportacaoAdo.Carregar(itemimportacao.DfeItem, itemimportacao.NumeroDocumento);
            }

            // The save must come after the before-image is read; in the other order the log would
            // compare the new values with themselves.
            _IDfeItemImportacaoAdo.Salvar(itemimportacao);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu a importação do item do DFe Id: {0}.{1}{2}", itemimportacao.DfeItem.Id, Environment.NewLine, LogString(itemimportacao));
                }
                else
                {
                    // An update entry holds two renderings: [Antes] from the row loaded before the
                    // save and [Depois] from the object passed in.
                    strLog = String.Format("Alterou a importação do item do DFe Id: {0}.{1}", logAntes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine + LogString(itemimportacao);
                }

                // Codigo is the DFe item Id, not a document key, so entries for different
                // documents of the same item share one Codigo.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = itemimportacao.DfeItem.Id,
                    Descricao = strLog
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Nothing is committed here unless the inherited InTransaction is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Excluir uma importação do DFe
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <param name="numerodocumento">Número do documento</param>
        public void Excluir(DfeItem item, string numerodocumento)
        {

            // The row is loaded and logged before the delete, because it can no longer be read
            // once it is gone.
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                DfeItemImportacao logAntes = _IDfeItemImportacaoAdo.Carregar(item, numerodocumento);

                // When logs are off or no row matches the pair, no log entry is written, but the
                // delete below still runs.
                if (logAntes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = logAntes.DfeItem.Id,
                        Descricao = String.Format("Excluiu a importação do item do DFe Id: {0})", logAntes.DfeItem.Id)
                            + "[Antes]" + Environment.NewLine + LogString(logAntes)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }

            }

            _IDfeItemImportacaoAdo.Excluir(item, numerodocumento);


            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Carregar os dados da importação
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <param name="numerodocumento">Número do documento</param>
        /// <returns></returns>
        public DfeItemImportacao Carregar(DfeItem item, string numerodocumento)
        {
            // A plain read with no transaction or logging; Listar below works the same way for all
            // documents of an item.
            return _IDfeItemImportacaoAdo.Carregar(item, numerodocumento);
        }

        /// <summary>
        /// Listar todas as importações de um item do DFe
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <returns></returns>
        public List<DfeItemImportacao> Listar(DfeItem item)
        {
            return _IDfeItemImportacaoAdo.Listar(item);
        }

        /// <summary>
        /// Texto a ser registrado no log
        /// </summary>
        /// <param name="importacao">Dados da importação</param>
        /// <returns></returns>
        private String LogString(DfeItemImportacao importacao)
        {

            // Both dates are written as dd/MM/yyyy, ValorAfrmm uses the C2 currency format of the
            // current culture, the two enums are shown through Funcoes.GetEnumDescription and
            // CnpjAdquirente through Funcoes.FormatoCpfCnpj.
            String str = "Número Documento: " + importacao.NumeroDocumento
                + " Data Registro Documento: " + importacao.DataRegistroDocumento.ToString("dd/MM/yyyy") +
                String.Format("Local Desembaraço: {0} Uf Desembaraço: {1} Data Desembaraço: {2}",
                importacao.LocalDesembaraco,
                importacao.UfDesembaraco,
                importacao.DataDesembaraco.ToString("dd/MM/yyyy")) +
                String.Format("Tipo Transporte Internacional: {0} Valor Afrmm: {1:C2}",
                Funcoes.GetEnumDescription(importacao.TipoTransporteInternacional),
                importacao.ValorAfrmm) +
                "Tipo Intermediação: " + Funcoes.GetEnumDescription(importacao.TipoIntermediacao) +
                " Cnpj Adquirente: " + Funcoes.FormatoCpfCnpj(importacao.CnpjAdquirente) +
                String.Format("Uf Adquirente: {0} Código Exportador: {1}",
                importacao.UfAdquirente,
                importacao.CodigoExportador);

            return str;

        }
    }
}

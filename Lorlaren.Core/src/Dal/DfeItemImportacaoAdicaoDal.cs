using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de acesso a dados do DFe Item Importação Adição
    /// </summary>
    public sealed class DfeItemImportacaoAdicaoDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem registrada no log
        /// </summary>
        public const string TabelaOrigem = "Dfe Item Importação Adição";


        /// <summary>
        /// Dados de acesso a dados do DFe Item Importação Adição a ser utilizada
        /// </summary>
        private IDfeItemImportacaoAdicaoAdo _IDfeItemImportacaoAdicaoAdo;

        /// <summary>
        /// Construtor da Classe
        /// </summary>
        /// <param name="conexao"></param>
        public DfeItemImportacaoAdicaoDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL has an Ado here. Any other ModeloDatabase throws at construction, so
            // no instance of this Dal exists for another database.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemImportacaoAdicaoAdo = new Ado.Postgresql.DfeItemImportacaoAdicaoAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados da importação
        /// </summary>
        /// <param name="adicao">Dados do DFe Item Importação Adição a serem salvos</param>
        public void Salvar(DfeItemImportacaoAdicao adicao)
        {
            // The transaction opens first, so the before-state read, the save and the log entry
            // all run inside it.
            _Conexao.StartTransaction();

            DfeItemImportacaoAdicao logAntes = null;

            // An Id of zero or less counts as new: nothing is read and the change is logged as an
            // insertion. With logs disabled the read is skipped, because only the log uses it.
            // adicao.DfeItem must not be null.
            if ((adicao.DfeItem.Id > 0) && (!_Conexao.DesativarLogs))
            {
                // The before-state is keyed by the import and the addition number. It must be read
                // before Salvar below overwrites the row.
                logAntes = _IDfeItemImportacaoAdicaoAdo.Carregar(adicao.DfeItemImportacao, adicao.NumeroAdicao);
            }

            _IDfeItemImportacaoAdicaoAdo.Salvar(adicao);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;
                // A null before-state means an insertion. This happens both for a new Id and for a
                // positive Id with no stored row.
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu a importação do item do DFe Id: {0}.{1}{2}", adicao.DfeItem.Id, Environment.NewLine, LogString(adicao));
                }
                else
                {
                    strLog = String.Format("Alterou a importação do item do DFe Id: {0}.{1}", logAntes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine + LogString(adicao);
                }

                // Codigo is the item Id, not the addition number, so log entries for every
                // addition of one item share the same Codigo.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = adicao.DfeItem.Id,
                    Descricao = strLog
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit runs only when InTransaction is true. If any step above throws, it is never
            // reached here.
            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Excluir uma importação
        /// </summary>
        /// <param name="itemimportacao">Item da importação</param>
        /// <param name="numeroadicao"></param>
        public void Excluir(DfeItemImportacao itemimportacao, int numeroadicao)
        {

            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The row is read and logged before it is deleted, because afterwards there is
                // nothing left to record.
                DfeItemImportacaoAdicao logAntes = _IDfeItemImportacaoAdicaoAdo.Carregar(itemimportacao, numeroadicao);

                // When no row matches, no log is written, but the delete below still runs.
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

            _IDfeItemImportacaoAdicaoAdo.Excluir(itemimportacao, numeroadicao);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Carregar os dados de uma importação
        /// </summary>
        /// <param name="itemimportacao"></param>
        /// <param name="numeroadicao"></param>
        /// <returns></returns>
        public DfeItemImportacaoAdicao Carregar(DfeItemImportacao itemimportacao, int numeroadicao)
        {
            return _IDfeItemImportacaoAdicaoAdo.Carregar(itemimportacao, numeroadicao);
        }

        /// <summary>
        /// Listar as adições de uma importação
        /// </summary>
        /// <param name="itemimportacao">Item da importação</param>
        /// <returns></returns>
        public List<DfeItemImportacaoAdicao> Listar(DfeItemImportacao itemimportacao)
        {
            return _IDfeItemImportacaoAdicaoAdo.Listar(itemimportacao);
        }

        /// <summary>
        /// Texto para ser registrado no log
        /// </summary>
        /// <param name="adicao">Dados da importação</param>
        /// <returns></returns>
        private String LogString(DfeItemImportacaoAdicao adicao)
        {

            // DfeItem must be non-null here, since its Id is part of the text.
            return String.Format("Id: {0} Número Documento: {1} Número Adição: {2} Sequencial: {3}",
                    adicao.DfeItem.Id,
                    adicao.NumeroDocumento,
                    adicao.NumeroAdicao,
                    adicao.Sequencial) +
                    String.Format("Código Fabricante: {0} Valor Desconto DI: {1} Número Drawback: {2}",
                    adicao.CodigoFabricante,
                    adicao.ValorDescontoDI,
                    adicao.NumeroDrawback);
        }
    }
}

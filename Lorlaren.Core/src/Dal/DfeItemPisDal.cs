using System;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de Dfe item Pis de acesso a dados
    /// </summary>
    public sealed class DfeItemPisDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem registradas no log
        /// </summary>
        public const string TabelaOrigem = "DfeItem Pis";

        /// <summary>
        /// Dados de acesso a dados de Pis a serem utilizados
        /// </summary>
        private IDfeItemPisAdo _IDfeItemPisAdo;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeItemPisDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL has an Ado. Any other ModeloDatabase throws at construction.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemPisAdo = new Ado.Postgresql.DfeItemPisAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados do Pis
        /// </summary>
        /// <param name="pis">Pis a ser salvo</param>
        public void Salvar(DfeItemPis pis)
        {
            // The transaction opens before the read, so the before-state, the save and the log
            // entry share it.
            _Conexao.StartTransaction();

            DfeItemPis logAntes = null;

            // PIS is keyed by the item alone. An Id of zero or less, or disabled logs, skips the
            // read, and the change is logged as an insertion. pis.DfeItem must not be null.
            if ((pis.DfeItem.Id > 0) && (!_Conexao.DesativarLogs))
            {
                // Must run before Salvar overwrites the stored values.
                logAntes = _IDfeItemPisAdo.Carregar(pis.DfeItem);
            }

            _IDfeItemPisAdo.Salvar(pis);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;
                // A null before-state, whether from a new Id or a missing row, means an insertion.
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu o pis no item do DFe Id: {0}.{1}{2}", pis.DfeItem.Id, Environment.NewLine, LogString(pis));
                }
                else
                {
                    strLog = String.Format("Alterou o pis no item do DFe Id: {0}.{1}", logAntes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine + LogString(pis);
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = pis.DfeItem.Id,
                    Descricao = strLog
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit runs only when InTransaction is true. Any exception above skips it.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Excluir os dados do Pis
        /// </summary>
        /// <param name="item">Item do DFe</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The PIS row is read before the delete so the log can record its values.
                DfeItemPis logAntes = _IDfeItemPisAdo.Carregar(item);

                // With no stored row nothing is logged, but the delete still runs.
                if (logAntes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = logAntes.DfeItem.Id,
                        Descricao = String.Format("Excluiu o pis no item do DFe Id: {0})", logAntes.DfeItem.Id)
                            + "[Antes]" + Environment.NewLine + LogString(logAntes)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeItemPisAdo.Excluir(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Carregar os dados do Pis de um item do DFe
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <returns></returns>
        public DfeItemPis Carregar(DfeItem item)
        {
            return _IDfeItemPisAdo.Carregar(item);
        }

        /// <summary>
        /// Texto a ser registrado no log
        /// </summary>
        /// <param name="pis">Dados do Pis</param>
        /// <returns></returns>
        private String LogString(DfeItemPis pis)
        {
            // QuantidadeVendida uses N4, so 2.5 shows as 2.5000 under en-US. Valor and
            // AliquotaEmReais use C2 in the current culture.
            String str = String.Format("Cst: {0} Base Calculo: {1} Aliquota: {2}",
                pis.Cst,
                pis.BaseCalculo,
                pis.Aliquota) +
                String.Format("Valor: {0:C2} Quantidade Vendida: {1:N4} Aliquota Em Reais: {2:C2}",
                pis.Valor,
                pis.QuantidadeVendida,
                pis.AliquotaEmReais);

            return str;
        }

    }
}

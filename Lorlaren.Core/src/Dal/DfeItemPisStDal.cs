using System;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de classe de acesso a dados do Pis ST
    /// </summary>
    public sealed class DfeItemPisStDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem a serem registradas no log
        /// </summary>
        public const string TabelaOrigem = "DfeItem Pis ST";

        /// <summary>
        /// Dados de acesso a dados do Pis ST a serem utilizados
        /// </summary>
        private IDfeItemPisStAdo _IDfeItemPisStAdo;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeItemPisStDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Any other ModeloDatabase throws when the Dal is built.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemPisStAdo = new Ado.Postgresql.DfeItemPisStAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados
        /// </summary>
        /// <param name="pisst">Pis ST a ser salvo</param>
        public void Salvar(DfeItemPisSt pisst)
        {
            // The transaction opens first, so the read, the save and the log entry run inside it.
            _Conexao.StartTransaction();

            DfeItemPisSt logAntes = null;

            // PIS ST is keyed by the item alone. An Id of zero or less, or disabled logs, skips
            // the read, and the change is logged as an insertion.
            if ((pisst.DfeItem.Id > 0) && (!_Conexao.DesativarLogs))
            {
                // Must be read before Salvar below replaces the stored values.
                logAntes = _IDfeItemPisStAdo.Carregar(pisst.DfeItem);
            }

            _IDfeItemPisStAdo.Salvar(pisst);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;
                // A null before-state, from a new Id or no stored row, makes this an insertion.
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu o ST do pis no item do DFe Id: {0}.{1}{2}", pisst.DfeItem.Id, Environment.NewLine, LogString(pisst));
                }
                else
                {
                    strLog = String.Format("Alterou o ST do pis no item do DFe Id: {0}.{1}", logAntes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine + LogString(pisst);
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = pisst.DfeItem.Id,
                    Descricao = strLog
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit runs only when InTransaction is true. An exception in an earlier step skips
            // it.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Excluir os dados do Pis ST
        /// </summary>
        /// <param name="item">Item do DFe</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The row is read before the delete, because its values cannot be read afterwards.
                DfeItemPisSt logAntes = _IDfeItemPisStAdo.Carregar(item);

                // When nothing is stored, no log is written, but the delete still runs.
                if (logAntes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = logAntes.DfeItem.Id,
                        Descricao = String.Format("Excluiu o ST do pis no item do DFe Id: {0})", logAntes.DfeItem.Id)
                            + "[Antes]" + Environment.NewLine + LogString(logAntes)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeItemPisStAdo.Excluir(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Carregar os dados do Pis ST
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <returns></returns>
        public DfeItemPisSt Carregar(DfeItem item)
        {
            return _IDfeItemPisStAdo.Carregar(item);
        }

        /// <summary>
        /// Texto a ser registrado no log
        /// </summary>
        /// <param name="pisst">Dados do Pis ST</param>
        /// <returns></returns>
        private String LogString(DfeItemPisSt pisst)
        {

            // Only Valor has a fixed format, C2. The other values, including AliquotaEmReais, use
            // their type's default format under the current culture.
            String str = String.Format("Base Calculo: {0} Aliquota: {1} Quantidade Vendida: {2}",
                pisst.BaseCalculo,
                pisst.Aliquota,
                pisst.QuantidadeVendida) +
                String.Format("Aliquota Em Reais : {0} Valor: {1:C2}",
                pisst.AliquotaEmReais,
                pisst.Valor);

            return str;
        }


    }
}

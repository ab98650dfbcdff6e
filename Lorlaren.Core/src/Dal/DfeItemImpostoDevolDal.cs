using System;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de utilizaçao do DfeItem Imposto Devolução
    /// </summary>
    public sealed class DfeItemImpostoDevolDal : ClasseDal
    {
        /// <summary>
        /// Registro para origem do log
        /// </summary>
        public const string TabelaOrigem = "DFeItem Imposto Devolução";

        /// <summary>
        /// Dados de acesso a dados a serem utilizados
        /// </summary>
        private IDfeItemImpostoDevolAdo _IDfeItemImpostoDevolAdo;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeItemImpostoDevolDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL has an Ado. Other database models throw when the Dal is built.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemImpostoDevolAdo = new Ado.Postgresql.DfeItemImpostoDevolAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados da devolução de imposto
        /// </summary>
        /// <param name="impostodevol">Dados da devolução de imposto a ser salvo</param>
        public void Salvar(DfeItemImpostoDevol impostodevol)
        {
            // The transaction opens first, so the before-state read, the save and the log entry
            // run inside it.
            _Conexao.StartTransaction();

            DfeItemImpostoDevol logAntes = null;

            // This data is keyed by the item alone, so one item has at most one stored
            // before-state. An Id of zero or less, or disabled logs, skips the read and logs an
            // insertion.
            if ((impostodevol.DfeItem.Id > 0) && (!_Conexao.DesativarLogs))
            {
                // Read before Salvar below, which overwrites the stored values.
                logAntes = _IDfeItemImpostoDevolAdo.Carregar(impostodevol.DfeItem);
            }

            _IDfeItemImpostoDevolAdo.Salvar(impostodevol);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;
                // A null before-state means an insertion, whether the Id was new or no row
                // existed.
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu a devolução do imposto do item do DFe Id: {0}.{1}{2}", impostodevol.DfeItem.Id, Environment.NewLine, LogString(impostodevol));
                }
                else
                {
                    strLog = String.Format("Alterou a devolução do imposto do item do DFe Id: {0}.{1}", logAntes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine + LogString(impostodevol);
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = impostodevol.DfeItem.Id,
                    Descricao = strLog
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit runs only when InTransaction is true. If any earlier step throws, it is not
            // reached.
            if (InTransaction)
            {
                _Conexao.Commit();
            }


        }

        /// <summary>
        /// Excluir os dados da devolução de imposto de um item do DFe
        /// </summary>
        /// <param name="item">Item do DFe</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The row is read before the delete, because afterwards its values are gone.
                DfeItemImpostoDevol logAntes = _IDfeItemImpostoDevolAdo.Carregar(item);

                // When nothing is stored, no log is written, but the delete below still runs.
                if (logAntes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = logAntes.DfeItem.Id,
                        Descricao = String.Format("Excluiu a devolução do imposto do item do DFe Id: {0})", logAntes.DfeItem.Id)
                            + "[Antes]" + Environment.NewLine + LogString(logAntes)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeItemImpostoDevolAdo.Excluir(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Carregar os dados da devolução do imposto de um item do DFe
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <returns></returns>
        public DfeItemImpostoDevol Carregar(DfeItem item)
        {
            return _IDfeItemImpostoDevolAdo.Carregar(item);
        }

        /// <summary>
        /// Texto a ser registrado no log
        /// </summary>
        /// <param name="impostoDevol"></param>
        /// <returns></returns>
        private String LogString(DfeItemImpostoDevol impostoDevol)
        {

            // Both values use their type's default format under the current culture, with no fixed
            // number of decimals.
            String str = String.Format("Percentual Devolvido: {0} Ipi Devolvido Valor: {1}",
                impostoDevol.PercentualDevolvido,
                impostoDevol.IpiDevolvidoValor);

            return str;
        }
    }
}

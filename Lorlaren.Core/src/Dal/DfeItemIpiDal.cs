using System;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de DFeItem IPI
    /// </summary>
    public sealed class DfeItemIpiDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem para ser registrada no log
        /// </summary>
        public const string TabelaOrigem = "DFeItem IPI";

        /// <summary>
        /// Dados de acesso a dados dos dados do IPI a serem utilizados
        /// </summary>
        private IDfeItemIpiAdo _IDfeItemIpiAdo;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeItemIpiDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Any other ModeloDatabase throws when the Dal is built.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemIpiAdo = new Ado.Postgresql.DfeItemIpiAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados do IPI de um item do DFe
        /// </summary>
        /// <param name="ipi">Dados do ipi do item do DFe</param>
        public void Salvar(DfeItemIpi ipi)
        {
            DfeItemIpi logAntes = null;

            // An Id of zero or less, or disabled logs, skips the read and the change is logged as
            // an insertion. ipi.DfeItem must not be null.
            if ((ipi.DfeItem.Id > 0) && (!_Conexao.DesativarLogs))
            {
                // The before-state is keyed by the item alone and must be read before Salvar
                // overwrites it.
                logAntes = _IDfeItemIpiAdo.Carregar(ipi.DfeItem);
            }

            // Only the save and the log entry below run after StartTransaction. The read above
            // runs before it.
            _Conexao.StartTransaction();

            _IDfeItemIpiAdo.Salvar(ipi);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;

                // A null before-state, from a new Id or a missing row, makes this an insertion.
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu o ipi no item do DFe Id: {0}{1}{2}", ipi.DfeItem.Id, Environment.NewLine, LogString(ipi));
                }
                else
                {
                    strLog = String.Format("Alterou o ipi no item do DFe Id: {0}{1}", logAntes.DfeItem.Id, Environment.NewLine) +
                        "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(ipi);
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = ipi.DfeItem.Id,
                    Descricao = strLog
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit runs only when InTransaction is true. An exception before this point skips
            // it.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Excluir os dados do IPI do item do DFe
        /// </summary>
        /// <param name="item">Item do DFe</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The IPI row is read before the delete, so the log still has its values.
                DfeItemIpi logAntes = _IDfeItemIpiAdo.Carregar(item);

                // With no stored row nothing is logged, but the delete below still runs.
                if (logAntes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = logAntes.DfeItem.Id,
                        Descricao = String.Format("Excluiu o ipi no item do DFe Id: {0})", logAntes.DfeItem.Id) +
                            "[Antes]" + Environment.NewLine + LogString(logAntes)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeItemIpiAdo.Excluir(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Carregar os dados do IPI do item do DFe
        /// </summary>
        /// <param name="item">ITem do DFe</param>
        /// <returns></returns>
        public DfeItemIpi Carregar(DfeItem item)
        {
            return _IDfeItemIpiAdo.Carregar(item);
        }

        /// <summary>
        /// Texto a ser registrado no log
        /// </summary>
        /// <param name="ipi">Dados do IPI</param>
        /// <returns></returns>
        private String LogString(DfeItemIpi ipi)
        {

            // Valor and ValorUnidadeTributavel use C2 in the current culture, so 12.3 shows as
            // $12.30 under en-US. BaseCalculo and Aliquota use their default format.
            String str = String.Format("Cst: {0} Base Calculo: {1} Aliquota: {2} Valor: {3:C2} Quantidade Unidade Tributável: {4}", 
                ipi.Cst,
                ipi.BaseCalculo,
                ipi.Aliquota,
                ipi.Valor,
                ipi.QuantidadeUnidadeTributavel) +
                String.Format("Valor Unidade Tributável: {0:C2} Classe Enquadramento: {1} Código Enquadramento: {2}",
                ipi.ValorUnidadeTributavel,
                ipi.ClasseEnquadramento,
                ipi.CodigoEnquadramento) +
                String.Format("Cnpj Produtor: {0} Selo Código: {1} Selo Quantidade: {2}",
                ipi.CnpjProdutor,
                ipi.SeloCodigo,
                ipi.SeloQuantidade);

            return str;

        }

    }
}

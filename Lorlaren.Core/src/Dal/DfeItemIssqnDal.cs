/*
 * Saves, deletes and loads the ISSQN data of a DFe item through the PostgreSQL data access object
 * and records each change in the log. Each item has at most one ISSQN record here, found by the
 * DfeItem alone. Salvar reads the stored record before writing, so it can log either an insertion
 * or a before-and-after update. Excluir logs the record before deleting it. Both methods run
 * inside a transaction on the shared Conexao and commit only when the inherited InTransaction is
 * true.
 */
using System;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de acesso a dados do Issqn
    /// </summary>
    public sealed class DfeItemIssqnDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem registrada no log
        /// </summary>
        public const string TabelaOrigem = "DfeItem ISSQN";

        /// <summary>
        /// Dados de acesso a dados do Issqn a serem utilizados
        /// </summary>
        private IDfeItemIssqnAdo _IDfeItemIssqnAdo;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeItemIssqnDal(Conexao conexao)
            : base(conexao)
        {
            // Only the PostgreSQL model is supported; for any other ModeloDatabase the constructor
            // throws NotImplementedException.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemIssqnAdo = new Ado.Postgresql.DfeItemIssqnAdoPg(_Conexao);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar os dados do Issqn
        /// </summary>
        /// <param name="issqn">Dados do Issqn a serem salvos</param>
        public void Salvar(DfeItemIssqn issqn)
        {
            // The transaction opens first, so the lookup of the previous values and the save both
            // happen after it has started.
            _Conexao.StartTransaction();

            DfeItemIssqn logAntes = null;

            // A DfeItem Id of 0 or less is treated as new and skips the lookup; with Id 42 and
            // logs on, the stored ISSQN of item 42 is loaded, and a null result still means an
            // insertion.
            if ((issqn.DfeItem.Id > 0) && (!_Conexao.DesativarLogs))
            {
                logAntes = _IDfeItemIssqnAdo.Carregar(issqn.DfeItem);
            }

            // Saving after the lookup keeps logAntes holding the old values; reading afterwards
            // would return what was just written.
            _IDfeItemIssqnAdo.Salvar(issqn);

            if (!_Conexao.DesativarLogs)
            {
                String strLog = String.Empty;
                if (logAntes == null)
                {
                    strLog = String.Format("Inseriu o issqn do item do DFe Id: {0}.{1}{2}", issqn.DfeItem.Id, Environment.NewLine, LogString(issqn));
                }
                else
                {
                    // For an update, the log shows the stored values under [Antes] and the object
                    // passed in under [Depois].
                    strLog = String.Format("Alterou o issqn do item do DFe Id: {0}.{1}", logAntes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(logAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine + LogString(issqn);
                }

                // The operation follows only from whether logAntes was found, and Codigo is always
                // the DfeItem Id of the record being saved.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = issqn.DfeItem.Id,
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
        /// Excluir os dados do Issqn
        /// </summary>
        /// <param name="item">Item do DFe</param>
        public void Excluir(DfeItem item)
        {

            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The record is read before the delete so its last values can go into the log; if
                // nothing is stored, no entry is written, and the delete below runs anyway.
                DfeItemIssqn logAntes = _IDfeItemIssqnAdo.Carregar(item);

                if (logAntes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = logAntes.DfeItem.Id,
                        Descricao = String.Format("Excluiu o issqn do item do DFe Id: {0})", logAntes.DfeItem.Id)
                            + "[Antes]" + Environment.NewLine + LogString(logAntes)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs whether or not logging is on and whether or not a record was found.
            _IDfeItemIssqnAdo.Excluir(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Carregar os dados do Issqn
        /// </summary>
        /// <param name="item">Item do DFe</param>
        /// <returns></returns>
        public DfeItemIssqn Carregar(DfeItem item)
        {
            // A plain read with no transaction and no logging.
            return _IDfeItemIssqnAdo.Carregar(item);
        }

        /// <summary>
        /// Texto a ser registrado no log
        /// </summary>
        /// <param name="issqn">Dados do Issqn</param>
        /// <returns></returns>
        private String LogString(DfeItemIssqn issqn)
        {

            // Only ValorIssqn and DescontoIncondicionadoValor use the C2 currency format; the
            // other amounts use the default format. IndicadorIss is shown through its enum
            // description, and IndicadorIncentivoFiscal as Sim or Não.
            String str = String.Format("Base Calculo Dedução Valor: {0} Base Calculo: {1} Aliquota: {2} Valor: {3:C2}",
                issqn.BaseCalculoDeducaoValor,
                issqn.BaseCalculo,
                issqn.Aliquota,
                issqn.ValorIssqn) +
                String.Format("IBGE Municipio Gerador; {0} Item Lista Serviço: {1} Desconto Incondicionado: {2:C2}",
                issqn.IbgeMunicipioGerador,
                issqn.ItemListaServico,
                issqn.DescontoIncondicionadoValor) +
                String.Format("Desconto Condicionado: {0} Retenção Iss Valor: {1} Outras Retenções: {2}",
                issqn.DescontoCondicionadoValor,
                issqn.RetencaoIssValor,
                issqn.OutrasRetencoes) +
                String.Format("Indicador ISSQN: {0} Código Serviço Municipio: {1} IBGE Municipio Incidência: {2}",
                Funcoes.GetEnumDescription(issqn.IndicadorIss),
                issqn.CodigoServicoMunicipio,
                issqn.IbgeMunicipioIncidencia) +
                String.Format("Pais Serviço: {0} Número Processo: {1} Indicacdor Incentivo Fiscal: {2}",
                issqn.PaisServico,
                issqn.NumeroProcesso,
                issqn.IndicadorIncentivoFiscal ? "Sim" : "Não");

            return str;

        }

    }
}

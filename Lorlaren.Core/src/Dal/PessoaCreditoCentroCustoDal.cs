/*
 * Persists the link between a person's credit and a cost centre, with its percentage, and writes
 * an audit Log entry in the same transaction as each change. A row has no single id, so Carregar
 * and Excluir take the whole entity and the Ado locates the row from it. Writes follow the same
 * order as other Dal classes: start a transaction, read the previous row when DesativarLogs is
 * off, apply the change, save the log, then commit if InTransaction is set. The read methods pass
 * straight through to the Ado.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class PessoaCreditoCentroCustoDal : ClasseDal
    {
        public const string TabelaOrigem = "Pessoa Crédito Centro de Custo";

        private IPessoaCreditoCentroCustoAdo _IPessoaCreditoCentroCustoAdo;

        /// <summary>
        /// Only AdoPostgreSQL is supported; any other ModeloDatabase throws ArgumentException.
        /// </summary>
        public PessoaCreditoCentroCustoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaCreditoCentroCustoAdo = new PessoaCreditoCentroCustoAdoPg(_Conexao);
                    break;
                default: throw new ArgumentException();
            }
        }

        public void Salvar(PessoaCreditoCentroCusto pessoacentro)
        {
            _Conexao.StartTransaction();

            PessoaCreditoCentroCusto antigo = null;
            // Credito must be non-null, since its Id is read even when logging is off. The
            // previous row is fetched before the save so it can appear under "[Antes]". If none is
            // found, the change is logged as an insertion.
            if (pessoacentro.Credito.Id > 0 && !_Conexao.DesativarLogs)
            {
                antigo = _IPessoaCreditoCentroCustoAdo.Carregar(pessoacentro);
            }

            _IPessoaCreditoCentroCustoAdo.Salvar(pessoacentro);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (antigo == null)
                {
                    descricao = $"Inseriu o centro de custo Id : { pessoacentro.CentroCusto.Id} do crédito da pessoa Id: { pessoacentro.Credito.Id}{Environment.NewLine}{LogString(pessoacentro)}";
                }
                else
                {
                    descricao = $"Alterou o centro de custo Id: { antigo.CentroCusto.Id} do crédito da pessoa Id: { antigo.Credito.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(antigo)}{Environment.NewLine}" +
                        $"[Depois]{Environment.NewLine}{LogString(pessoacentro)}";
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = pessoacentro.Credito.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Logs the existing row, if one is found, before deleting it, because it cannot be read
        /// afterwards. The delete runs even when no row matched.
        /// </summary>
        public void Excluir(PessoaCreditoCentroCusto pessoacentro)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                PessoaCreditoCentroCusto antigo = _IPessoaCreditoCentroCustoAdo.Carregar(pessoacentro);

                if (antigo != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = antigo.Credito.Id,
                        Descricao = $"Excluiu o centro de custo Id: {antigo.CentroCusto.Id} do crédito da pessoa Id: {antigo.Credito.Id}{Environment.NewLine}" +
                            $"[Antes]{Environment.NewLine}{LogString(antigo)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IPessoaCreditoCentroCustoAdo.Excluir(pessoacentro);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public PessoaCreditoCentroCusto Carregar(PessoaCreditoCentroCusto pessoacentro)
        {
            return _IPessoaCreditoCentroCustoAdo.Carregar(pessoacentro);
        }

        public List<PessoaCreditoCentroCusto> Listar(PessoaCredito pessoacredito, CargaBusca carga = CargaBusca.Grade)
        {
            return _IPessoaCreditoCentroCustoAdo.Listar(pessoacredito, carga);
        }

        /// <summary>
        /// Porcentagem is printed with no format string, so its text follows the value's default
        /// formatting.
        /// </summary>
        private string LogString(PessoaCreditoCentroCusto pessoacentro) => $"Pessoa Crédito Id: {pessoacentro.Credito.Id} Centro de Custo Id: {pessoacentro.CentroCusto.Id} Porcentagem: {pessoacentro.Porcentagem}";
    }
}

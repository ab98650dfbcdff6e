/*
 * Persists the cost-centre split of an acquirer movement and writes an audit Log for each save,
 * and for each delete of a stored row, unless logs are disabled. Salvar and Excluir start a
 * transaction on the shared connection and read the existing row by passing the whole object to
 * the ADO Carregar. They then write the log and the data, and commit only when InTransaction
 * holds. LogString renders the movement Id, the cost-centre Id and the percentage, and is reused
 * for both the before and the after blocks.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class AdquirenteMovimentacaoCentroCustoDal : ClasseDal
    {
        public const string TabelaOrigem = "Adquirente Movimentação-Centro de Custo";

        IAdquirenteMovimentacaoCentroCustoAdo _IAdquirenteMovimentacaoCentroCustoAdo;

        /// <summary>
        /// Any database model other than AdoPostgreSQL is rejected with ArgumentException, so no
        /// instance exists without an ADO backend.
        /// </summary>
        public AdquirenteMovimentacaoCentroCustoDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IAdquirenteMovimentacaoCentroCustoAdo = new AdquirenteMovimentacaoCentroCustoAdoPg(_Conexao);
            else
                throw new ArgumentException();
        }

        public void Salvar(AdquirenteMovimentacaoCentroCusto adquirentecentro)
        {
            _Conexao.StartTransaction();

            AdquirenteMovimentacaoCentroCusto adquirnentecentroOld = null;
            // The guard checks the parent movement's Id, not an id of this row. With a positive
            // Movimentacao.Id the stored row is looked up from the object itself, and if none is
            // found the log still records an insert.
            if (adquirentecentro.Movimentacao.Id > 0 && !_Conexao.DesativarLogs)
                adquirnentecentroOld = _IAdquirenteMovimentacaoCentroCustoAdo.Carregar(adquirentecentro);

            _IAdquirenteMovimentacaoCentroCustoAdo.Salvar(adquirentecentro);

            if (!_Conexao.DesativarLogs)
            {
                string txt = String.Empty;
                if (adquirnentecentroOld == null)
                {
                    txt = $"Inseriu o centro de custo Id : {adquirentecentro.CentroCusto.Id}" +
                        $" da movimentação do adquirente Id: {adquirentecentro.Movimentacao.Id}{Environment.NewLine}{LogString(adquirentecentro)}";
                }
                else
                {
                    // The header and the Antes block use the stored copy and the Depois block uses
                    // the object just saved. A changed split therefore shows, for example,
                    // Porcentagem: 30 under Antes and Porcentagem: 40 under Depois.
                    txt = $"Alterou o centro de custo Id: {adquirnentecentroOld.CentroCusto.Id}" +
                        $" da movimentação do adquirente Id: {adquirnentecentroOld.Movimentacao.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}" +
                        $"{LogString(adquirnentecentroOld)}" +
                        $"{Environment.NewLine}[Depois]{Environment.NewLine}" +
                        $"{LogString(adquirentecentro)}";
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = adquirnentecentroOld == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = adquirentecentro.Movimentacao.Id,
                    Descricao = txt
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(AdquirenteMovimentacaoCentroCusto adquirentecentro)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The stored row, not the argument, supplies the logged values, so the Antes block
                // shows what was in the database. If nothing is stored, no log is written but
                // Excluir still runs.
                var anterior = _IAdquirenteMovimentacaoCentroCustoAdo.Carregar(adquirentecentro);
                if (anterior != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = anterior.Movimentacao.Id,
                        Descricao = $"Excluiu o centro de custo Id: {anterior.CentroCusto.Id}" +
                            $" da movimentação do adquirente Id: {anterior.Movimentacao.Id}{Environment.NewLine}" +
                            $"[Antes]{Environment.NewLine}" +
                            $"{LogString(anterior)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IAdquirenteMovimentacaoCentroCustoAdo.Excluir(adquirentecentro);

            if (InTransaction)
                _Conexao.Commit();
        }

        public AdquirenteMovimentacaoCentroCusto Carregar(AdquirenteMovimentacaoCentroCusto adquirentecentro)
        {
            return _IAdquirenteMovimentacaoCentroCustoAdo.Carregar(adquirentecentro);
        }

        public List<AdquirenteMovimentacaoCentroCusto> Listar(AdquirenteMovimentacao adquirente, CargaBusca carga = CargaBusca.Simples)
        {
            return _IAdquirenteMovimentacaoCentroCustoAdo.Listar(adquirente, carga);
        }

        private string LogString(AdquirenteMovimentacaoCentroCusto adquirentecentro)
        {
            return $"Adquirente Movimentação Id: {adquirentecentro.Movimentacao.Id}" +
                $" Centro de Custo Id: {adquirentecentro.CentroCusto.Id}" +
                $" Porcentagem: {adquirentecentro.Porcentagem}";
        }
    }
}

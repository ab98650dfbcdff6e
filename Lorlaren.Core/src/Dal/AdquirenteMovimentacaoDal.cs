/*
 * Manages acquirer movements on the PostgreSQL ADO layer and writes audit Log rows around saves,
 * deletes and reconciliation links unless logs are disabled on the connection. Each write opens a
 * transaction on the shared connection and reads the stored movement for the log before changing
 * it. It then calls the ADO method and commits only when InTransaction holds. Full loads fill
 * Adquirente through AdquirenteDal, which also loads that acquirer's Pessoa in full. For a single
 * movement, a full load also fills the cost-centre list through
 * AdquirenteMovimentacaoCentroCustoDal.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class AdquirenteMovimentacaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Adquirente-Movimentação";

        IAdquirenteMovimentacaoAdo _IAdquirenteMovimentacaoAdo;

        public AdquirenteMovimentacaoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IAdquirenteMovimentacaoAdo = new AdquirenteMovimentacaoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(AdquirenteMovimentacao movimentacao)
        {
            _Conexao.StartTransaction();

            AdquirenteMovimentacao movOld = null;
            // An Id above zero means the movement already exists, so the stored version is read
            // before the overwrite and the log can hold both versions.
            if (movimentacao.Id > 0 && !_Conexao.DesativarLogs)
                movOld = _IAdquirenteMovimentacaoAdo.Carregar(movimentacao.Id);

            _IAdquirenteMovimentacaoAdo.Salvar(movimentacao);

            if (!_Conexao.DesativarLogs)
            {
                string txt = String.Empty;
                if (movOld == null)
                    txt = $"Inseriu a movimentação ID {movimentacao.Id}.{Environment.NewLine}{LogString(movimentacao)}";
                else
                    txt = $"Alterou o depósito ID {movOld.Id}.{Environment.NewLine}" +
                                $"[Antes]{Environment.NewLine}{LogString(movOld)}{Environment.NewLine}" +
                                $"[Depois]{Environment.NewLine}{LogString(movimentacao)}";

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = movOld == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = movimentacao.Id,
                    Descricao = txt
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(Int64 id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Deleting an Id with no stored movement writes no log but still calls Excluir.
                var mov = _IAdquirenteMovimentacaoAdo.Carregar(id);
                if (mov != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = mov.Id,
                        Descricao = $"Excluiu a movimentação ID: {mov.Id}{Environment.NewLine}[Antes]{Environment.NewLine}{LogString(mov)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IAdquirenteMovimentacaoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        private string LogString(AdquirenteMovimentacao mov)
        {
            // DataHora is printed as day/month/year then 24-hour hours and minutes, with no
            // seconds, and Tipo goes through GetEnumDescription rather than its member name.
            // mov.Adquirente must be set, since its Id is read.
            return $"Id: {mov.Id} Empresa: {mov.IdEmpresa} Adquirente: {mov.Adquirente.Id} Tipo: {mov.Tipo.GetEnumDescription()} Data e Hora: {mov.DataHora.ToString("dd/MM/yyyy HH:mm")}{Environment.NewLine}" +
                $"Nsu: {mov.NsuTransacao} Valor: {mov.Valor}";
        }

        /// <summary>
        /// A movimentacao with a positive Id is logged as LinkarMovimentacao. A null one, or one with no
        /// positive Id, is logged as DeslinkarMovimentacao.
        /// </summary>
        public void LinkarMovimentacao(Int64 id, ContaMovimentacao movimentacao)
        {
            // The log is built from the stored movement before the link changes it. When
            // movimentacao is null, movimentacao?.Id interpolates as an empty string, so the
            // description ends right after "Id: ".
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                var mov = _IAdquirenteMovimentacaoAdo.Carregar(id);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = movimentacao?.Id > 0 ? TipoOperacaoLog.LinkarMovimentacao : TipoOperacaoLog.DeslinkarMovimentacao,
                    Codigo = mov.Id,
                    Descricao = $"{(movimentacao?.Id > 0 ? "Conciliou" : "Desconcilicou")} a movimentação " +
                                $"ID: {mov.Id} ligando à movimentação de conta/caixa Id: {movimentacao?.Id}"
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IAdquirenteMovimentacaoAdo.LinkarMovimentacao(id, movimentacao);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// With any CargaBusca other than Completa, the movement is returned as the ADO layer built
        /// it, with no acquirer or cost-centre reload.
        /// </summary>
        public AdquirenteMovimentacao Carregar(Int64 id, CargaBusca carga = CargaBusca.Completa)
        {
            var mov = _IAdquirenteMovimentacaoAdo.Carregar(id);
            if(mov != null && carga == CargaBusca.Completa)
            {
                // Adquirente.Id comes from the row just read, and AdquirenteDal.Carregar then also
                // loads that acquirer's Pessoa in full. The cost-centre list is requested with
                // CargaBusca.Grade.
                mov.Adquirente = new AdquirenteDal(_Conexao).Carregar(mov.Adquirente.Id);
                mov.CentrosCusto =  new AdquirenteMovimentacaoCentroCustoDal(_Conexao).Listar(mov, CargaBusca.Grade);
            }
            return mov;
        }

        public List<AdquirenteMovimentacao> Listar(Empresa empresa = null, Adquirente adquirente = null,
            ContaMovimentacao movimentacao = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null,
            TipoMovimentacaoAdquirente? tipo = null, String nsu = null, Boolean? conciliado = null, CargaBusca carga = CargaBusca.Simples)
        {
            // carga is also passed down to the ADO query. Only Completa triggers the reload below,
            // one AdquirenteDal.Carregar per movement, so a long list costs one extra acquirer
            // lookup per item.
            var lista = _IAdquirenteMovimentacaoAdo.Listar(empresa, adquirente, movimentacao, datai, dataf, tipo, nsu, conciliado, carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (AdquirenteMovimentacao mov in lista)
                {
                    mov.Adquirente = new AdquirenteDal(_Conexao).Carregar(mov.Adquirente.Id);
                }
            }
            return lista;
        }
    }
}

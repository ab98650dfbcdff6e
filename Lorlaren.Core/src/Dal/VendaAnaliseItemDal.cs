/*
 * Persists and reads venda-análise-item records through a database-specific ADO object chosen in
 * the constructor. It writes an audit Log for each insert, update or delete unless the connection
 * disables logs. Salvar and Excluir open a transaction on the shared Conexao and read the stored
 * row before changing it, so the log can show the earlier values. They commit only when
 * InTransaction is true. Listar returns the ADO rows with each VendaItem replaced by a fully
 * loaded one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;

namespace Lorlaren.Core.Dal
{
    public sealed class VendaAnaliseItemDal : ClasseDal
    {
        public const string TabelaOrigem = "Venda-Analise-Item";
        private IVendaAnaliseItemAdo _IVendaAnaliseItemAdo;
        /// <summary>
        /// Only the AdoPostgreSQL model has an implementation; any other ModeloDatabase value makes
        /// construction throw NotImplementedException.
        /// </summary>
        public VendaAnaliseItemDal(Conexao conexao)
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IVendaAnaliseItemAdo = new VendaAnaliseItemAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(VendaAnaliseItem item)
        {
            _Conexao.StartTransaction();
            VendaAnaliseItem cadastrado = null;
            // An Id of zero or less means a new row, so nothing is read back, cadastrado stays
            // null and the log records an insertion. Ex: Id 0 gives Inclusao; Id 42 found in the
            // store gives Alteracao with [Antes] and [Depois] blocks.
            if (item.Id > 0 && !_Conexao.DesativarLogs)
                cadastrado = _IVendaAnaliseItemAdo.Carregar(item.Id);
            _IVendaAnaliseItemAdo.Salvar(item);
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (cadastrado == null)
                    descricao = string.Format("Inseriu a venda-análise-item Id: {0}{1}{2}",item.Id, Environment.NewLine, this.LogString(item));
                else
                    descricao = string.Format("Alterou a venda-análise-item Id: {0}{1}" ,cadastrado.Id, Environment.NewLine) + "[Antes]" + Environment.NewLine + this.LogString(cadastrado) + Environment.NewLine + "[Depois]" + Environment.NewLine + this.LogString(item);
                // Codigo holds the item Id and Codigo2 the VendaItem Id, so item.VendaItem must be
                // set whenever logs are on.
                Log log = new Log { Origem = TabelaOrigem, Operacao = cadastrado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = item.Id,Codigo2 = item.VendaItem.Id, Descricao = descricao };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The row is read before the ADO delete so its values can still go into the log.
                // If no row has that Id, no log is written, but the delete below still runs.
                VendaAnaliseItem cadastrado = _IVendaAnaliseItemAdo.Carregar(id);
                if (cadastrado != null)
                {
                    Log log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.Exclusao, Codigo = cadastrado.Id,Codigo2 = cadastrado.VendaItem.Id, Descricao = string.Format("Excluiu a venda-análise-item Id: {0}{1}",cadastrado.Id, Environment.NewLine) + "[Antes]" + Environment.NewLine + this.LogString(cadastrado) };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IVendaAnaliseItemAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }
        public VendaAnaliseItem Carregar(long id)
        {
            return _IVendaAnaliseItemAdo.Carregar(id);
        }
        public List<VendaAnaliseItem> Listar(VendaAnalise analise)
        {
            List<VendaAnaliseItem> itens = _IVendaAnaliseItemAdo.Listar(analise);

            if (itens.Any())
            {
                foreach (var item in itens)
                {
                    // Each item costs one VendaItemDal load at Completa level, so a list of n
                    // items makes n extra loads; the ADO only has to supply VendaItem.Id.
                    item.VendaItem = new VendaItemDal(_Conexao).Carregar(item.VendaItem.Id, CargaBusca.Completa);
                }
            }

            return itens;
        }
        /// <summary>
        /// Builds the log text from the item's fields, so VendaAnalise and VendaItem must be
        /// non-null. C2 renders currency by the current culture.
        /// </summary>
        private string LogString(VendaAnaliseItem item)
        {
            return string.Format("Id: {0} Venda-Análise: {1} Venda-Item Id: {2} Parcial 2: {3:C2} Última Compra: {4:C2} ", item.Id, item.VendaAnalise.Id, item.VendaItem.Id, item.Parcial2, item.UltimaCompra) + 
                   string.Format("Custo Base: {0:C2} Ipi: {1} Icms St: {2} Frete: {3} Outros Custos: {4} Margem Bruta: {5}", item.CustoBase, item.Ipi, item.IcmsSt, item.IcmsSt, item.OutrosCustos, item.MargemBruta) +
                   string.Format("Margem Markup: {0} Total Unitário: {1:C2}", item.MargemMarkup, item.TotalUnitario);
        }
    }
}

/*
 * Saves, loads and deletes the purchase data of a DFe (commitment note, order number, contract)
 * through a database-specific ADO object. Each save or delete writes an audit log row on the same
 * connection before the commit. It commits only when the inherited InTransaction flag is set, and
 * otherwise leaves the transaction open for the caller.
 */
using System;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeCompraDal : ClasseDal
    {
        public const string TabelaOrigem = "Dfe Compra";

		private IDfeCompraAdo _IDfeCompraAdo;

        public DfeCompraDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an ADO implementation; any other database model fails at
            // construction with NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeCompraAdo = new Ado.Postgresql.DfeCompraAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(DfeCompra compra)
        {
            _Conexao.StartTransaction();
            DfeCompra dfeCompraOld = null;
            // The stored record is looked up only for a DFe whose Id is above zero and only while
            // logging is on, so for a new DFe dfeCompraOld stays null and the log entry is written
            // as an insertion.
            if (compra.Dfe.Id > 0 && !_Conexao.DesativarLogs)
            {
                dfeCompraOld = _IDfeCompraAdo.Carregar(compra.Dfe);
            }
            _IDfeCompraAdo.Salvar(compra);
            //Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs)
			{
				string descricao = string.Empty;
                if (dfeCompraOld == null)
                {
                    descricao = $"Inseriu a compra no DFe Id: {compra.Dfe.Id}.{Environment.NewLine}{LogString(compra)}";
                } else
                {
                    // Both states are turned into text by LogString and placed under [Antes] and
                    // [Depois], so one log row holds the full before and after.
                    descricao = $"Alterou a compra no DFe Id: {dfeCompraOld.Dfe.Id}." + Environment.NewLine + "[Antes]" + Environment.NewLine + LogString(dfeCompraOld) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(compra);
                }
				Log logBanco = new Log(){Origem = TabelaOrigem
					,Operacao = dfeCompraOld == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao
					,Codigo = compra.Dfe.Id
					,Descricao = descricao};
				new LogDal(_Conexao).Salvar(logBanco);
			}
            //-----------------------------------------------------
            if (InTransaction) { _Conexao.Commit(); }
        }
        
        public void Excluir(Dfe dfe)
        {
            _Conexao.StartTransaction();
			//Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs)
            {
                // The stored record is read before the delete runs, because it can no longer be
                // loaded afterwards; if none exists, nothing is logged but the delete still runs.
                var dfeCompraOld = _IDfeCompraAdo.Carregar(dfe);
				if (dfeCompraOld != null)
				{
					Log logBanco = new Log(){Origem = TabelaOrigem
						,Operacao = TipoOperacaoLog.Exclusao
						,Codigo = dfe.Id
						,Descricao = $"Excluiu a compra do DFe Id: {dfeCompraOld.Dfe.Id})"
							+ "[Antes]" + Environment.NewLine + LogString(dfeCompraOld)};
					new LogDal(_Conexao).Salvar(logBanco);
				}
			}
			//-----------------------------------------------------
            _IDfeCompraAdo.Excluir(dfe);
            if (InTransaction) { _Conexao.Commit(); }
        }

        public DfeCompra Carregar(Dfe dfe)
        {
			return _IDfeCompraAdo.Carregar(dfe);
        }

        private string LogString(DfeCompra compra)
        {
            return $"Nota Empenho: {compra.NotaEmpenho} Número Pedido: {compra.NumeroPedido} Contrato: {compra.Contrato}";
        }

    }
}

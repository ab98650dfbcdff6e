/*
 * Saves, deletes and loads promotions through a PostgreSQL Ado object. Writes open a transaction
 * on the shared connection, log the before and after state unless logs are disabled, and commit
 * only when InTransaction is true. Full loads attach the promotion's items through PromocaoItemDal
 * at Grade level.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;

namespace Lorlaren.Core.Dal
{
	public sealed class PromocaoDal : ClasseDal
	{
		public const string TabelaOrigem = "Promoção";
		
		IPromocaoAdo _IPromocaoAdo;
		public PromocaoDal(Conexao conexao) : base (conexao)
		{
			if(_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
				_IPromocaoAdo = new PromocaoAdoPg(_Conexao);
			else	
				throw new NotImplementedException();
		}
		public void Salvar(Promocao promocao)
		{
			_Conexao.StartTransaction();
			Promocao pPromocao = null;
			// The previous state is captured only for an existing Id with logs enabled; null means
			// the save is logged as an insert.
			if(promocao.Id > 0 && !_Conexao.DesativarLogs)
				pPromocao = _IPromocaoAdo.Carregar(promocao.Id);
			
			_IPromocaoAdo.Salvar(promocao);

			if(!_Conexao.DesativarLogs)
			{
				string descricao = string.Empty;
				if(pPromocao == null)
				{
					descricao = string.Format("Inseriu a promoção ID: {0}{1}{2}", promocao.Id, Environment.NewLine, LogString(promocao));
				}
				else
				{
					descricao = string.Format("Alterou a promoção ID: {0}{1}", pPromocao.Id, Environment.NewLine)
						+ "[Antes]" + Environment.NewLine
						+ LogString(pPromocao) + Environment.NewLine
						+ "[Depois]" + Environment.NewLine
						+ LogString(promocao);	
				}
				Log log = new Log()
				{
					Origem = TabelaOrigem,
					Operacao = (pPromocao == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
					Codigo = promocao.Id,
					Descricao = descricao
				};
				new LogDal(_Conexao).Salvar(log);	
			}
			if(InTransaction)
				_Conexao.Commit();
		}
		public void Excluir(long id)
		{
			_Conexao.StartTransaction();
			// The promotion is loaded even when logs are off, although only the log block uses it.
			// The delete below runs whether or not it was found.
			var promocao = _IPromocaoAdo.Carregar(id);

			if(!_Conexao.DesativarLogs)
			{
				if(promocao != null)
				{
					Log log = new Log()
					{
						Origem = TabelaOrigem,
						Operacao = TipoOperacaoLog.Exclusao,
						Codigo = promocao.Id,
						Descricao = string.Format("Removeu a promoção ID: {0}{1}", promocao.Id, Environment.NewLine)
							+ "[Antes]" + Environment.NewLine
							+ LogString(promocao)	
					};
					new LogDal(_Conexao).Salvar(log);	
				}
			}
			_IPromocaoAdo.Excluir(id);
			if(InTransaction)
				_Conexao.Commit();
		}
		public Promocao Carregar(long id, CargaBusca carga= CargaBusca.Completa)
		{
			var promocao = _IPromocaoAdo.Carregar(id);
			// Items are attached only for Completa; any other carga returns the Ado result without
			// Itens filled in.
			if(carga == CargaBusca.Completa && promocao != null)
				promocao.Itens = new PromocaoItemDal(_Conexao).Listar(promocao, CargaBusca.Grade);
			return promocao;
		}
		public List<Promocao> Listar(CargaBusca carga)
		{
			var lista = _IPromocaoAdo.Listar();
			if(carga == CargaBusca.Completa)
			{
				foreach(var item in lista)
					item.Itens = new PromocaoItemDal(_Conexao).Listar(item, CargaBusca.Grade);
			}
			return lista;
		}
		private string LogString(Promocao promocao)
		{
			// Dates are printed in day/month/year form; for example, 5 March 2024 shows as
			// 05/03/2024.
			return string.Format("Id: {0} Nome: {1} Início: {2} Fim: {3}", promocao.Id, promocao.Nome, promocao.Inicio.ToString("dd/MM/yyyy"), promocao.Fim.ToString("dd/MM/yyyy"));
		}
	}
}

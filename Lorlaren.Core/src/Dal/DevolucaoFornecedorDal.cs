/*
 * Manages returns of goods to suppliers together with their items, allowing edits and deletes only
 * while the return is Pendente. Salvar locks and reloads an existing return, saves the header,
 * removes stored items missing from the new list, then saves each item with its back-reference and
 * logs, all in one transaction on the shared Conexao. Status, observation and DFE link changes are
 * single-field updates with their own log texts. Full loads pull the supplier, user, nature of
 * operation, DFE and items through their DAL classes.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Core.Dal
{
	public sealed class DevolucaoFornecedorDal : ClasseDal
	{
		public const string TabelaOrigem = "Devolução Fornecedor";
		private IDevolucaoFornecedorAdo _IDevolucaoFornecedorAdo;

		public DevolucaoFornecedorDal(Conexao conexao) : base(conexao)
		{
			switch (_Conexao.Configuracao.ModeloDatabase)
			{
				case ModeloDatabase.AdoPostgreSQL:
					_IDevolucaoFornecedorAdo = new Ado.Postgresql.DevolucaoFornecedorAdoPg(_Conexao);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Persiste o registro no banco de dados
		/// </summary>
		/// <param name="devolucao"></param>
		public void Salvar(DevolucaoFornecedor devolucao)
		{
			// A null Usuario or one with Id 0 makes the lifted comparison false, so the save is
			// refused before any transaction is opened.
			if (!(devolucao.Usuario?.Id > 0))
				throw new ArgumentException("Informe o usuário responsável pela devolução ao fornecedor");

			_Conexao.StartTransaction();

			DevolucaoFornecedor anterior = null;
			if (devolucao.Id > 0)
			{
				// Bloquear runs after StartTransaction, as its public wrapper requires, and before
				// Carregar, so the status check below reads the record after it has been locked
				// for this transaction.
				_IDevolucaoFornecedorAdo.Bloquear(devolucao.Id);
				anterior = _IDevolucaoFornecedorAdo.Carregar(devolucao.Id);
			}
			// This check runs after the transaction and lock were taken; throwing here leaves
			// Commit unreached.
			if (anterior != null && anterior.Status != StatusDevolucaoFornecedor.Pendente)
				throw new ArgumentException($"A devolução ao fornecedor {anterior.Id} está {anterior.Status.GetEnumDescription().ToLower()} e não pode ser alterada");

			_IDevolucaoFornecedorAdo.Salvar(devolucao);

			var devolucaoFornecedorItemDal = new DevolucaoFornecedorItemDal(_Conexao);
			// For example, if the stored items have Ids 3, 5 and 7 and the incoming list holds Ids
			// 3 and 7 plus a new item with Id 0, only item 5 is deleted; new items are never in
			// aceitos, so they cannot cause a deletion.
			if (anterior != null)
			{
				// Excluimos quaisquer itens que tenham sido retirados do doc
				var aceitos = devolucao.Itens.Where(x => x.Id > 0).Select(x => x.Id).ToList();
				foreach (var item in devolucaoFornecedorItemDal.Listar(devolucao, null, CargaBusca.Simples))
				{
					if (!aceitos.Contains(item.Id))
						devolucaoFornecedorItemDal.Excluir(item.Id);
				}
			}

			// Salvamos cada item
			foreach (var item in devolucao.Itens)
			{
				// Each item is pointed at the parent object that was just saved, so the item DAL
				// receives it along with the item.
				item.DevolucaoFornecedor = devolucao;
				devolucaoFornecedorItemDal.Salvar(item);
			}

			if (!_Conexao.DesativarLogs)
			{
				var descricao = string.Empty;
				// An edit logs both snapshots; the Antes text comes from the record loaded before
				// the save, not from the caller's object.
				if (anterior == null)
					descricao = $"Inseriu a devolução ao fornecedor ID {devolucao.Id}.{Environment.NewLine}{LogString(devolucao)}";
				else
					descricao = $"Alterou a devolução ao fornecedor ID {anterior.Id}.{Environment.NewLine}" +
					 "[Antes]" + Environment.NewLine + LogString(anterior) + Environment.NewLine +
					 "[Depois]" + Environment.NewLine + LogString(devolucao);

				var log = new Log { Origem = TabelaOrigem, Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = devolucao.Id, Descricao = descricao };
				new LogDal(_Conexao).Salvar(log);
			}

			if (InTransaction)
				_Conexao.Commit();
		}

		/// <summary>
		/// Exclui o registro do código informado do banco de dados
		/// </summary>
		/// <param name="id"></param>
		public void Excluir(long id)
		{
			// The existence and Pendente checks run before the transaction starts, so a refusal
			// opens nothing.
			var devolucao = _IDevolucaoFornecedorAdo.Carregar(id);
			if (devolucao == null)
				throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");

			if (devolucao.Status != StatusDevolucaoFornecedor.Pendente)
				throw new ArgumentException($"Somente devolução pendente pode ser excluída. Esta está {devolucao.Status.GetEnumDescription().ToLower()}.");



			_Conexao.StartTransaction();

			// Excluimos os itens da devolução
			var devolucaoFornecedorItemDal = new DevolucaoFornecedorItemDal(_Conexao);
			// Items are removed before the header, and the Log is written before the header
			// delete, all inside the same transaction.
			foreach (var item in devolucaoFornecedorItemDal.Listar(devolucao, null, CargaBusca.Simples))
				devolucaoFornecedorItemDal.Excluir(item.Id);


			if (!_Conexao.DesativarLogs)
			{
				var log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.Exclusao, Codigo = devolucao.Id, Descricao = $"Excluiu a devolução ao fornecedor ID {devolucao.Id}.{Environment.NewLine}{LogString(devolucao)}" };
				new LogDal(_Conexao).Salvar(log);
			}

			_IDevolucaoFornecedorAdo.Excluir(id);

			if (InTransaction)
				_Conexao.Commit();
		}

		public void AlterarStatus(long id, StatusDevolucaoFornecedor status)
		{
			var anterior = _IDevolucaoFornecedorAdo.Carregar(id);
			if (anterior == null)
				throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");

			// Setting the status the return already has returns at once, with no transaction and
			// no log.
			if (anterior.Status == status)
				return;   // Não houve alteração porque não mudou o status

			_Conexao.StartTransaction();										//INICIO DA TRANSACAO

			_IDevolucaoFornecedorAdo.AlterarStatus(id, status);

			if (!_Conexao.DesativarLogs)
			{
				var log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.AlterarStatus, Codigo = anterior.Id, Descricao = $"Alterou o status da devolução ao fornecedor ID {anterior.Id} de \"{anterior.Status.GetEnumDescription()}\" para \"{status.GetEnumDescription()}\"" };
				new LogDal(_Conexao).Salvar(log);
			}

			if (InTransaction)
				_Conexao.Commit();
		}

		public void AlterarObservacao(long id, string observacao)
		{
			var anterior = _IDevolucaoFornecedorAdo.Carregar(id);
			if (anterior == null)
				throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");

			// Null and empty are treated as equal here, so changing a null observation to an empty
			// string is not a change and writes nothing.
			if ((anterior.Observacao ?? string.Empty) == (observacao ?? string.Empty))
				return;	// Não houve alteração porque não mudou a observaçao

			_Conexao.StartTransaction();										//INICIO DA TRANSACAO

			_IDevolucaoFornecedorAdo.AlterarObservacao(id, observacao);

			if (!_Conexao.DesativarLogs)
			{
				var log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.Alteracao, Codigo = anterior.Id, Descricao = $"Alterou a observação da devolução ao fornecedor ID {anterior.Id}.{Environment.NewLine}" +
					"[Antes]" + Environment.NewLine + anterior.Observacao + Environment.NewLine +
					"[Depois]" + Environment.NewLine + observacao };
				new LogDal(_Conexao).Salvar(log);
			}

			if (InTransaction)
				_Conexao.Commit();
		}

		public void VincularDfe(long id, Dfe dfe)
		{
			_Conexao.StartTransaction();										//INICIO DA TRANSACAO

			_IDevolucaoFornecedorAdo.VincularDfe(id, dfe);

			if (!_Conexao.DesativarLogs)
			{
				// With a null dfe, or one whose Id is not above 0, the log is worded as an unlink;
				// Codigo2 is null only when dfe itself is null.
				var log = new Log
				{
					Origem = TabelaOrigem,
					Operacao = TipoOperacaoLog.Alteracao,
					Codigo = id,
					Codigo2 = dfe?.Id,
					Descricao = dfe?.Id > 0 ? $"Vinculou a nota fiscal ID {dfe.Id} (número {dfe.Numero:N0}, série {dfe.Serie}) à devolução ao fornecedor ID {id}" : $"Desvinculou a nota fiscal da devolução ao fornecedor ID {id}"
				};
				new LogDal(_Conexao).Salvar(log);
			}

			if (InTransaction)
				_Conexao.Commit();
		}

		/// <summary>
		/// Bloqueia a devolução e itens
		/// PRECISA ESTAR EM UMA TRANSAÇÃO
		/// </summary>
		/// <param name="id"></param>
		public void Bloquear(long id)
		{
			// Throws unless the connection is already in a transaction, so callers must call
			// StartTransaction first.
			if (!_Conexao.InTransaction)
				throw new ArgumentException("A conexão deve estar transacionando para travar a devolução");

			_IDevolucaoFornecedorAdo.Bloquear(id);
		}

		/// <summary>
		/// Carrega o registro a partir do ID do DFE que gerou a devolução
		/// </summary>
		/// <param name="dfe"></param>
		/// <returns></returns>
		public DevolucaoFornecedor CarregarPorDfe(Dfe dfe)
		{
			// Unlike Carregar, this fills only the item list, in Simples mode, and leaves the
			// other references as the Ado returned them.
			var registro = _IDevolucaoFornecedorAdo.CarregarPorDfe(dfe.Id);
			if (registro != null)
				registro.Itens = new DevolucaoFornecedorItemDal(_Conexao).Listar(registro, null, CargaBusca.Simples);

			return registro;
		}

		/// <summary>
		/// Carrega a devolução com base no ID informado
		/// </summary>
		/// <param name="id">ID a ser pesquisado</param>
		/// <returns></returns>
		public DevolucaoFornecedor Carregar(long id, CargaBusca carga = CargaBusca.Completa)
		{
			var registro = _IDevolucaoFornecedorAdo.Carregar(id);
			// Only Completa loads dependencies; other modes return the Ado record unchanged.
			if (registro != null && carga == CargaBusca.Completa)
				CarregarDependencias(registro);

			return registro;
		}

		/// <summary>
		/// Pesquisa os registros com base nos filtros informados
		/// </summary>
		/// <returns></returns>
		public List<DevolucaoFornecedor> Listar(Empresa empresa = null, Pessoa fornecedor = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, StatusDevolucaoFornecedor? status = null, Produto produto = null, string chaveAcesso = null, CargaBusca carga = CargaBusca.Grade)
		{
			var registros = _IDevolucaoFornecedorAdo.Listar(empresa, fornecedor, datai, dataf, status, produto, chaveAcesso, carga);
			// With Completa each row runs CarregarDependencias, adding at least three loads per
			// row: supplier, user and items.
			if (carga == CargaBusca.Completa)
			{
				foreach (var registro in registros)
					CarregarDependencias(registro);
			}
			return registros;
		}

		/// <summary>
		/// Carrega as dependências de uma devolução ao fornecedor
		/// </summary>
		/// <param name="devolucao"></param>
		private void CarregarDependencias(DevolucaoFornecedor devolucao)
		{
			// Fornecedor and Usuario are reloaded unconditionally, while NaturezaOperacao and Dfe
			// are reloaded only when they carry an Id above 0.
			devolucao.Fornecedor = new PessoaDal(_Conexao).Carregar(devolucao.Fornecedor.Id, CargaBusca.Simples);
			devolucao.Usuario = new UsuarioDal(_Conexao).Carregar(devolucao.Usuario.Id, CargaBusca.Simples);
			if (devolucao.NaturezaOperacao?.Id > 0)
				devolucao.NaturezaOperacao = new NaturezaOperacaoDal(_Conexao).Carregar(devolucao.NaturezaOperacao.Id);
			if (devolucao.Dfe?.Id > 0)
				devolucao.Dfe = new DfeDal(_Conexao).Carregar(devolucao.Dfe.Id, CargaBusca.Simples);
			devolucao.Itens = new DevolucaoFornecedorItemDal(_Conexao).Listar(devolucao, null, CargaBusca.Grade);
			devolucao.Itens.ForEach(x => x.DevolucaoFornecedor = devolucao);   // O validador precisa desta vinculação (caso não seja orm)
		}

		public static string LogString(DevolucaoFornecedor devolucao)
		{
			// Public and static, so the text can be built without a DAL instance; nullable
			// references print empty, so a return without a loaded Fornecedor still yields a line.
			return
				$"Id: {devolucao.Id} Empresa: {devolucao.IdEmpresa} Fornecedor: {devolucao.Fornecedor?.Id} Data: {devolucao.Data:dd/MM/yyyy}{Environment.NewLine}" +
				$"Status: {devolucao.Status.GetEnumDescription()} Natureza: {devolucao.NaturezaOperacao?.Id} Nota fiscal: {devolucao.Dfe?.Id}{Environment.NewLine}" +
				$"Observação: {devolucao.Observacao}";
		}
	}
}

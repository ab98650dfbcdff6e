/*
 * Manages customer returns scoped by company: each read and delete passes an Empresa, and the int
 * overloads wrap a bare company Id in a new Empresa before delegating. Salvar, Excluir and
 * AlterarStatus run inside a transaction on the shared Conexao and record Log entries unless
 * logging is disabled, committing at the end when InTransaction is set. Full loads add the client
 * and the item list through PessoaDal and DevolucaoItemDal.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
	public sealed class DevolucaoDal : ClasseDal
	{
		public const string TabelaOrigem = "Devolução";
		private IDevolucaoAdo _IDevolucaoAdo;

		public DevolucaoDal(Conexao conexao) : base(conexao)
		{
			switch (_Conexao.Configuracao.ModeloDatabase)
			{
				case ModeloDatabase.AdoPostgreSQL:
					_IDevolucaoAdo = new Ado.Postgresql.DevolucaoAdoPg(_Conexao);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		public void Salvar(Devolucao devolucao)
		{
			_Conexao.StartTransaction();

			Devolucao registroanterior = null;
			// The previous version is read with the company taken from devolucao.IdEmpresa; when
			// the Id is 0 or logs are off it stays null and the save is logged as an Inclusao.
			if (devolucao.Id > 0 && !_Conexao.DesativarLogs)
				registroanterior = _IDevolucaoAdo.Carregar(new Empresa { Id = devolucao.IdEmpresa }, devolucao.Id);

			_IDevolucaoAdo.Salvar(devolucao);

			if (!_Conexao.DesativarLogs)
			{
				var descricao = string.Empty;
				if (registroanterior == null)
					descricao = $"Inseriu a devolução Id {devolucao.Id}.{Environment.NewLine}{LogString(devolucao)}";
				else
					descricao = $"Alterou a devolução {registroanterior.Id}{Environment.NewLine}" +
					"[Antes]" + Environment.NewLine + LogString(registroanterior) + Environment.NewLine +
					"[Depois]" + Environment.NewLine + LogString(devolucao);

				var log = new Log { Origem = TabelaOrigem, Operacao = registroanterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = devolucao.Id, Descricao = descricao };
				new LogDal(_Conexao).Salvar(log);
			}

			if (InTransaction)
				_Conexao.Commit();
		}

		public void Excluir(Empresa empresa, long id)
		{
			_Conexao.StartTransaction();

			var registroanterior = _IDevolucaoAdo.Carregar(empresa, id);
			// The Ado delete runs only when the return exists for that company, so an unknown id
			// changes nothing and raises no error.
			if (registroanterior != null)
			{
				var log = new Log();
				log.Origem = TabelaOrigem;
				log.Operacao = TipoOperacaoLog.Exclusao;
				log.Codigo = registroanterior.Id;
				log.Descricao = $"Excluiu a devolução {registroanterior.Id}{Environment.NewLine}" +
				"[Antes]" + Environment.NewLine + LogString(registroanterior);
				// The Log object is built whenever the record exists, but it is saved only when
				// logs are enabled.
				if (!_Conexao.DesativarLogs)
					new LogDal(_Conexao).Salvar(log);

				_IDevolucaoAdo.Excluir(empresa, id);
			}

			if (InTransaction)
				_Conexao.Commit();
		}

		/// <summary>
		/// Altera o status da devolução
		/// </summary>
		/// <param name="idEmpresa"></param>
		/// <param name="id"></param>
		/// <param name="status"></param>
		public void AlterarStatus(int idEmpresa, long id, StatusDevolucao status)
		{
			AlterarStatus(new Empresa { Id = idEmpresa }, id, status);
		}

		public void AlterarStatus(Empresa empresa, long id, StatusDevolucao status)
		{
			_Conexao.StartTransaction();

			// The status comparison needs the stored record, so it is loaded only when logging is
			// on; a log is written only when the status really changes, while the Ado update below
			// runs either way.
			if (!_Conexao.DesativarLogs)
			{
				var registroanterior = _IDevolucaoAdo.Carregar(empresa, id);
				if (registroanterior.Status != status)
				{
					var log = new Log();
					log.Origem = TabelaOrigem;
					log.Operacao = TipoOperacaoLog.AlterarStatus;
					log.Codigo = registroanterior.Id;
					log.Descricao = "Alterou o status da devolução de \"" + registroanterior.Status.GetEnumDescription() + "\" para \"" + status.GetEnumDescription() + "\"";
					new LogDal(_Conexao).Salvar(log);
				}
			}

			_IDevolucaoAdo.AlterarStatus(empresa, id, status);

			if (InTransaction)
				_Conexao.Commit();
		}

		public Devolucao Carregar(int idEmpresa, long id, CargaBusca carga = CargaBusca.Completa)
		{
			return Carregar(new Empresa { Id = idEmpresa }, id, carga);
		}

		public Devolucao Carregar(Empresa empresa, long id, CargaBusca carga = CargaBusca.Completa)
		{
			var registro = _IDevolucaoAdo.Carregar(empresa, id);
			// Carregar fills the client and every item in Completa mode, whereas Listar below uses
			// lighter modes for each row.
			if (carga == CargaBusca.Completa && registro != null)
			{
				registro.Cliente = new PessoaDal(_Conexao).Carregar(registro.Cliente.Id, CargaBusca.Completa);
				registro.Itens = new DevolucaoItemDal(_Conexao).Listar(registro, null, null, null, null, null, null, null, CargaBusca.Completa);
			}

			return registro;
		}

		public List<Devolucao> Listar(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Pessoa pessoa, StatusDevolucao? status, Produto produto = null, Pessoa comissionado = null, Indicacao indicacao = null, CargaBusca carga = CargaBusca.Grade)
		{
			var registros = _IDevolucaoAdo.Listar(empresa, datai, dataf, pessoa, status, produto, comissionado, indicacao, carga);
			if (carga == CargaBusca.Completa)
			{
				foreach (var registro in registros)
				{
					registro.Cliente = new PessoaDal(_Conexao).Carregar(registro.Cliente.Id, CargaBusca.Simples);
					// Per row the client is loaded in Simples mode and items in Grade mode, and
					// the comissionado filter is also applied to the item list.
					registro.Itens = new DevolucaoItemDal(_Conexao).Listar(registro, null, null, null, comissionado, null, null, null, CargaBusca.Grade);
				}
			}

			return registros;
		}

		private string LogString(Devolucao devolucao)
		{
			// Cliente is dereferenced directly here, so both the saved and the previous record
			// must carry a Cliente for Salvar and Excluir to build their log text.
			return
				$"Id: {devolucao.Id} Empresa: {devolucao.IdEmpresa} Data e Hora: {devolucao.DataHora:dd/MM/yyyy} Cliente: {devolucao.Cliente.Id} Status: {devolucao.Status.GetEnumDescription()}";
		}
	}
}

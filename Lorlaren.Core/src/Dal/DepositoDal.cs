/*
 * Persists and reads warehouse records through a database-specific Ado implementation chosen from
 * the connection configuration. Each insert, update or delete also writes a Log entry unless the
 * connection has logs disabled. Writes open a transaction on the shared Conexao, do the Ado work
 * and the Log write inside it, then commit when InTransaction is set, so the audit row and the
 * data change are saved together.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
	public sealed class DepositoDal : ClasseDal
	{
		public const string TabelaOrigem = "Depósito";
		private IDepositoAdo _IDepositoAdo;

		public DepositoDal(Conexao conexao) : base(conexao)
		{
			// Only PostgreSQL is wired; any other ModeloDatabase value makes construction throw
			// NotImplementedException.
			switch (_Conexao.Configuracao.ModeloDatabase)
			{
				case ModeloDatabase.AdoPostgreSQL:
					_IDepositoAdo = new Ado.Postgresql.DepositoAdoPg(_Conexao);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		public void Salvar(Deposito deposito)
		{
			_Conexao.StartTransaction();

			Deposito registroanterior = null;
			// The prior state is read before the write only for an existing Id and only when
			// logging is on; with Id 0 or logs off it stays null and the save is logged as an
			// Inclusao.
			if (deposito.Id > 0 && !_Conexao.DesativarLogs)
				registroanterior = _IDepositoAdo.Carregar(deposito.Id);

			_IDepositoAdo.Salvar(deposito);

			if (!_Conexao.DesativarLogs)
			{
				var descricao = string.Empty;
				if (registroanterior == null)
					descricao = $"Inseriu o depósito ID {deposito.Id}.{Environment.NewLine}{LogString(deposito)}";
				else
					descricao = $"Alterou o depósito ID {registroanterior.Id}.{Environment.NewLine}" +
					"[Antes]" + Environment.NewLine + LogString(registroanterior) + Environment.NewLine +
					"[Depois]" + Environment.NewLine + LogString(deposito);

				var log = new Log { Origem = TabelaOrigem, Operacao = registroanterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = deposito.Id, Descricao = descricao };
				new LogDal(_Conexao).Salvar(log);
			}

			if (InTransaction)
				_Conexao.Commit();
		}

		public void Excluir(int id)
		{
			_Conexao.StartTransaction();

			if (!_Conexao.DesativarLogs)
			{
				var registroanterior = _IDepositoAdo.Carregar(id);

				// An id with no stored record is still passed to the Ado delete below, but it gets
				// no log entry.
				if (registroanterior != null)
				{
					var log = new Log
					{
						Origem = TabelaOrigem,
						Operacao = TipoOperacaoLog.Exclusao,
						Codigo = registroanterior.Id,
						Descricao = $"Excluiu o depósito Id: {registroanterior.Id})" +
						"[Antes]" + Environment.NewLine + LogString(registroanterior)
					};

					new LogDal(_Conexao).Salvar(log);
				}
			}

			_IDepositoAdo.Excluir(id);

			if (InTransaction)
				_Conexao.Commit();
		}

		public Deposito Carregar(int id)
		{
			return _IDepositoAdo.Carregar(id);
		}

		public List<Deposito> Listar(Empresa empresa, string nome)
		{
			return _IDepositoAdo.Listar(empresa, nome);
		}

		private string LogString(Deposito deposito)
		{
			return
				$"Id: {deposito.Id} Nome: {deposito.Nome} Empresa: {deposito.IdEmpresa} Centro Distrib.: {(deposito.IsCentroDistribuicao ? "Sim" : "Não")}";
		}
	}
}

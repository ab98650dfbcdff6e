/*
 * Stores and reads expense records for the configured database, logging inserts, updates and
 * deletes through LogDal unless logs are disabled on the connection. Salvar and Excluir share one
 * pattern: start a transaction, read the previous record for the audit text, call the Ado, save
 * the Log, and commit when InTransaction is set. Carregar and Listar can optionally replace the
 * Pessoa and Grupo references by reloading them by Id through their own DAL classes.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
	public sealed class DespesaDal : ClasseDal
	{
		public const string TabelaOrigem = "Despesa";
		private IDespesaAdo _IDespesaAdo;

		public DespesaDal(Conexao conexao) : base(conexao)
		{
			switch (_Conexao.Configuracao.ModeloDatabase)
			{
				case ModeloDatabase.AdoPostgreSQL:
					_IDespesaAdo = new Ado.Postgresql.DespesaAdoPg(_Conexao);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		public void Salvar(Despesa despesa)
		{
			_Conexao.StartTransaction();

			Despesa registroanterior = null;
			// For example, saving a Despesa with Id 12 while logs are on loads record 12 first, so
			// the log is an Alteracao with Antes and Depois snapshots; with Id 0 nothing is loaded
			// and the Inclusao log uses despesa.Id as read after the Ado save.
			if (despesa.Id > 0 && !_Conexao.DesativarLogs)
				registroanterior = _IDespesaAdo.Carregar(despesa.Id);

			_IDespesaAdo.Salvar(despesa);

			if (!_Conexao.DesativarLogs)
			{
				string descricao;
				if (registroanterior == null)
					descricao = $"Inseriu a despesa Id: {despesa.Id}{Environment.NewLine}{LogString(despesa)}";
				else
					descricao = $"Alterou a despesa Id: {registroanterior.Id}{Environment.NewLine}" +
					 "[Antes]" + Environment.NewLine + LogString(registroanterior) + Environment.NewLine +
					 "[Depois]" + Environment.NewLine + LogString(despesa);

				var log = new Log { Origem = TabelaOrigem, Operacao = registroanterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = despesa.Id, Descricao = descricao };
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
				var registroanterior = _IDespesaAdo.Carregar(id);
				if (registroanterior != null)
				{
					var log = new Log
					{
						Origem = TabelaOrigem,
						Operacao = TipoOperacaoLog.Exclusao,
						Codigo = registroanterior.Id,
						Descricao = $"Excluiu a despesa id: {registroanterior.Id:N0}" +
						 "[Antes]" + Environment.NewLine + LogString(registroanterior)
					};

					new LogDal(_Conexao).Salvar(log);
				}
			}

			// The log above is written before the row is removed, while the record can still be
			// loaded, and both steps run in the same transaction.
			_IDespesaAdo.Excluir(id);

			if (InTransaction)
				_Conexao.Commit();
		}

		public Despesa Carregar(long id, CargaBusca carga = CargaBusca.Completa)
		{
			var registro = _IDespesaAdo.Carregar(id);
			// Only CargaBusca.Completa triggers the extra loads; any other mode returns the record
			// as the Ado built it.
			if (registro != null && carga == CargaBusca.Completa)
			{
				registro.Pessoa = new PessoaDal(_Conexao).Carregar(registro.Pessoa.Id, CargaBusca.Simples);
				registro.Grupo = new GrupoDespesaDal(_Conexao).Carregar(registro.Grupo.Id);
			}

			return registro;
		}

		public List<Despesa> Listar(Empresa empresa = null, GrupoDespesa grupo = null, DateTime? datadoctoi = null, DateTime? datadoctof = null, DateTime? datavctoi = null, DateTime? datavctof = null, CargaBusca carga = CargaBusca.Grade)
		{
			var registros = _IDespesaAdo.Listar(empresa, grupo, datadoctoi, datadoctof, datavctoi, datavctof, carga);
			// With Completa each returned expense costs two further loads, its Pessoa in Simples
			// mode and its Grupo, so a list of 50 rows issues 100 extra calls; the default Grade
			// skips them.
			if (carga == CargaBusca.Completa)
			{
				foreach (var registro in registros)
				{
					registro.Pessoa = new PessoaDal(_Conexao).Carregar(registro.Pessoa.Id, CargaBusca.Simples);
					registro.Grupo = new GrupoDespesaDal(_Conexao).Carregar(registro.Grupo.Id);
				}
			}

			return registros;
		}

		private string LogString(Despesa despesa)
		{
			// Grupo is read with a null-conditional, so an expense without a loaded group still
			// produces a log line, with an empty group name.
			return $"Id:{despesa.Id} Grupo:{despesa.Grupo?.Nome} Numero:{despesa.Numero} Serie:{despesa.Serie} Data Documento:{despesa.DataDocumento:dd/MM/yyy HH:mm:ss} " +
				$"Data Vencimento{despesa.DataVencimento}" +
				$"Valor:{despesa.Valor} Cfop:{despesa.Cfop} Chave Acesso:{despesa.ChaveAcesso} " +
				$"Icms Cst:{despesa.IcmsCst} Icms Redução:{despesa.IcmsReducao} Icms Base Calculo:{despesa.IcmsBaseCalculo}" +
				$"Icms Aliquota:{despesa.IcmsAliquota} Icms Valor:{despesa.IcmsValor}  " +
				$"Icms St Base:{despesa.IcmsStBase} Icms St Valor:{despesa.IcmsStValor} " +
				$"ISS Valor: {despesa.IssValor}" +
				$"Pis Cst: {despesa.PisCst} Pis Base: {despesa.PisBase} Pis Aliquota: {despesa.PisAliquota} Pis Valor:{despesa.PisValor} " +
				$"Cofins Cst: {despesa.CofinsCst} Cofins Base:{despesa.CofinsBase} Cofins Aliquota: {despesa.CofinsAliquota} Cofins Valor:{despesa.CofinsValor}";
		}
	}
}

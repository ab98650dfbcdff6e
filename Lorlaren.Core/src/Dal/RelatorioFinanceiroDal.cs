/*
 * Defines the row types used by the financial reports and a thin access class that forwards each
 * report request to the PostgreSQL ADO implementation. FinanceiroAgrupado, PessoaSaldo and
 * PlanoContaMovimentacao are plain holders. FluxoCaixa also derives net and miscellaneous totals
 * from its stored figures on every read. RelatorioFinanceiroDal adds no logic beyond choosing the
 * implementation at construction.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Npgsql;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
	public sealed class FinanceiroAgrupado
	{
		public long Id
		{
			get;
			set;
		}
		public string Nome
		{
			get;
			set;
		}
		public decimal Quantidade
		{
			get;
			set;
		}
		public decimal Valor
		{
			get;
			set;
		}
		public DateTime? PrimeiroVencimento
		{
			get;
			set;
		}
		public DateTime? UltimoVencimento
		{
			get;
			set;
		}
		public decimal SaldoVencido
		{
			get;
			set;
		}
		/// <summary>
		/// Starts every total at zero and Nome empty rather than null. Both due dates stay null
		/// until set.
		/// </summary>
		public FinanceiroAgrupado()
        {
			Id = 0L;
			Nome = string.Empty;
			Quantidade = 0M;
			Valor = 0M;
			PrimeiroVencimento = null;
			UltimoVencimento = null;
			SaldoVencido = 0M;
        }
	}
	/// <summary>
	/// Holds the cash movement of one Conta. The Liquido and Avulsas figures are computed on read
	/// and have no setters.
	/// </summary>
	public sealed class FluxoCaixa
    {
		public Conta Conta
        {
			get;
			set;
		}
		public decimal SaldoInicial
		{
			get;
			set;
		}
		public decimal SaldoFinal
		{
			get;
			set;
		}
		public decimal EntradasBruto
		{
			get;
			set;
		}
		public decimal SaidasBruto
		{
			get;
			set;
		}
		public decimal EntradasTransferencia
		{
			get;
			set;
		}
		public decimal SaidasTransferencia
		{
			get;
			set;
		}
		public decimal EntradasCheque
		{
			get;
			set;
		}
		public decimal SaidasCheque
		{
			get;
			set;
		}
		public decimal EntradasLiquido
		{
			get
			{
				return this.EntradasBruto - this.EntradasTransferencia;
			}
		}
		public decimal SaidasLiquido
		{
			get
			{
				return this.SaidasBruto - this.SaidasTransferencia;
			}
		}
		public decimal Recebimentos
		{
			get;
			set;
		}
		public decimal Pagamentos
		{
			get;
			set;
		}
		/// <summary>
		/// Gross entries less transfers, Recebimentos and cheques. With EntradasBruto 1000,
		/// EntradasTransferencia 200, Recebimentos 500 and EntradasCheque 100, EntradasLiquido is
		/// 800 and EntradasAvulsas is 200. The result goes negative if the parts exceed the gross.
		/// </summary>
		public decimal EntradasAvulsas
		{
			get
			{
				return this.EntradasBruto - this.EntradasTransferencia - this.Recebimentos - this.EntradasCheque;
			}
		}
		/// <summary>
		/// Mirrors EntradasAvulsas on the outgoing side, using Pagamentos and SaidasCheque.
		/// </summary>
		public decimal SaidasAvulsas
		{
			get
			{
				return this.SaidasBruto - this.SaidasTransferencia - this.Pagamentos - this.SaidasCheque;
			}
		}
		public FluxoCaixa()
		{
			// Conta starts as an empty instance, so reading Conta on a fresh object does not yield
			// null.
			Conta = new Conta();
			SaldoInicial = 0M;
			SaldoFinal = 0M;
			EntradasBruto = 0M;
			SaidasBruto = 0M;
			EntradasCheque = 0M;
			SaidasCheque = 0M;
			EntradasTransferencia = 0M;
			SaidasTransferencia = 0M;
			Recebimentos = 0M;
			Pagamentos = 0M;
		}
	}
	/// <summary>
	/// Has no constructor, so Pessoa stays null and Saldo stays zero until assigned.
	/// </summary>
	public sealed class PessoaSaldo
    {
		public Pessoa Pessoa
		{
			get;
			set;
		}
		public decimal Saldo
		{
			get;
			set;
		}
	}
	public sealed class PlanoContaMovimentacao
	{
		public PlanoConta PlanoConta
		{
			get;
			set;
		}
		public decimal ReceberTotal
		{
			get;
			set;
		}
		public decimal ReceberSaldo
		{
			get;
			set;
		}
		public decimal ChequeTotal
		{
			get;
			set;
		}
		public decimal ChequeAberto
		{
			get;
			set;
		}
		public decimal PagarTotal
		{
			get;
			set;
		}
		public decimal PagarSaldo
		{
			get;
			set;
		}
		public decimal Movimentado
		{
			get;
			set;
		}
		/// <summary>
		/// Every total starts at zero, and PlanoConta starts as an empty instance instead of null.
		/// </summary>
		public PlanoContaMovimentacao()
		{
			PlanoConta = new PlanoConta();
			ReceberTotal = 0M;
			ReceberSaldo = 0M;
			ChequeTotal = 0M;
			ChequeAberto = 0M;
			PagarTotal = 0M;
			PagarSaldo = 0M;
			Movimentado = 0M;
		}
	}
	public sealed class RelatorioFinanceiroDal : ClasseDal
	{
		private IRelatorioFinanceiroAdo _IRelatorioFinanceiroAdo;
		public RelatorioFinanceiroDal(Conexao conexao) : base(conexao)
		{
			// This throw expression gives the PostgreSQL model a RelatorioFinanceiroAdoPg. Any
			// other ModeloDatabase fails construction with NotSupportedException.
			this._IRelatorioFinanceiroAdo = (!(this._Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL) ? throw new NotSupportedException() : new RelatorioFinanceiroAdoPg(this._Conexao));
		}
		/// <summary>
		/// All optional filters default to null and are forwarded unchanged together with tipo and
		/// agrupador.
		/// </summary>
		public List<FinanceiroAgrupado> ListarSaldos(FaturaTipo tipo, RelatorioFinanceiroAgrupador agrupador, Empresa empresa = null, PlanoConta planocontas = null, FormaCobranca formacobranca = null, bool? isDescontado = null, bool? isFiscal = null, bool? isBoletoEmitido = null, bool? isAtrasado = null)
		{
			return this._IRelatorioFinanceiroAdo.ListarSaldos(tipo, agrupador, empresa, planocontas, formacobranca, isDescontado, isFiscal, isBoletoEmitido, isAtrasado);
		}
		public List<FluxoCaixa> FluxoCaixa(Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf)
		{
			return this._IRelatorioFinanceiroAdo.FluxoCaixa(empresa, datai, dataf);
		}
		public List<PessoaSaldo> SaldoCreditos(FaturaTipo tipo)
		{
			return this._IRelatorioFinanceiroAdo.SaldoCreditos(tipo);
		}
		public List<PessoaSaldo> SaldoBaixasPessoa(FaturaTipo tipo, Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf)
		{
			return this._IRelatorioFinanceiroAdo.SaldoBaixasPessoa(tipo, empresa, datai, dataf);
		}
		public List<PessoaComissao> NaoComissionadosXDias(Empresa empresa, int dias)
		{
			return this._IRelatorioFinanceiroAdo.NaoComissionadosXDias(empresa, dias);
		}
	}
}

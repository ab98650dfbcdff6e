/*
 * Declares the financial report contract, internal by default because it has no access modifier;
 * every method returns a list of rows, and several are scoped by a FaturaTipo, an Empresa or both.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.ConnectionSource;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    interface IRelatorioFinanceiroAdo
    {
        /// <summary>
        /// The four bool filters are nullable, so each can be left without a value.
        /// </summary>
        List<FinanceiroAgrupado> ListarSaldos(FaturaTipo tipo,
            RelatorioFinanceiroAgrupador agrupador,
            Empresa empresa,
            PlanoConta planocontas,
            FormaCobranca formacobranca,
            bool? isDescontado,
            bool? isFiscal,
            bool? isBoletoEmitido,
            bool? isAtrasado);

        List<FluxoCaixa> FluxoCaixa(Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf);

        List<PessoaSaldo> SaldoCreditos(FaturaTipo tipo);

        List<PessoaSaldo> SaldoBaixasPessoa(FaturaTipo tipo, Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf);

        List<PessoaComissao> NaoComissionadosXDias(Empresa empresa, int dias);
    }
}

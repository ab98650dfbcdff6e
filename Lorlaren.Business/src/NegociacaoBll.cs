/*
 * Handles invoice negotiations in three ways: saving a negotiation and its invoice links inside an
 * open transaction, removing links that were dropped; moving commission and cost centre shares
 * from the old invoices onto the new ones in proportion to open value; and building installment
 * invoices from a due-date pattern. GerarParcelas gets its dates from CalcularVencimentos.
 * CalcularCentroCusto_e_Comissao changes both lists in place and opens its own connection for its
 * reads.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Business
{
    public static class NegociacaoBll
    {
        public static void Salvar(Negociacao negociacao, Conexao conexao)
        {
            // The deletes and saves below all run on the caller's transaction, so the caller
            // decides whether to commit or roll back the whole negotiation.
            if(conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // An Id of zero or less means the negotiation is new and has no stored links.
            // Otherwise, stored links whose invoice Id is no longer in the new list are deleted.
            // Links that remain are saved again below.
            if(negociacao.Id > 0)
            {
                var negOriginal = new NegociacaoDal(conexao).Carregar(negociacao.Id, CargaBusca.Completa);
                if(negOriginal != null)
                    foreach(var NF in negOriginal.Faturas.Where(a => !negociacao.Faturas.Any(d => d.Fatura.Id == a.Fatura.Id)))
                        new NegociacaoFaturaDal(conexao).Excluir(NF.Negociacao, NF.Fatura);
            }            

            // The negotiation is saved before its invoice links.
            new NegociacaoDal(conexao).Salvar(negociacao);
            foreach(var negFat in negociacao.Faturas)
                new NegociacaoFaturaDal(conexao).Salvar(negFat);
        }

        /// <summary>
        /// Checks that antes is non-empty, has no settled or discounted invoice and has only one
        /// person. Then rebuilds the cost centres and commissions of every invoice in depois.
        /// depois must be non-empty, since First throws otherwise, and its first invoice's type
        /// picks the discount permission.
        /// </summary>
        public static void CalcularCentroCusto_e_Comissao(List<Fatura> antes, List<Fatura> depois)
        {
            if(!antes.Any())
                throw new ArgumentException("Nenhuma anterior selecionada para negociar");
            if(antes.Exists(f => f.Baixado || f.IsDescontado))
                throw new ArgumentException("Não é possível negociar uma fatura já baixada ou descontada");

            var pessoa = antes.First().Pessoa;
            if(antes.Exists(f => f.Pessoa.Id != pessoa.Id))
                throw new ArgumentException("Não é possível gerar uma negociação de pessoas diferentes");

            var tipo = depois.First().Tipo;
            var PODE_APLICAR_DESCONTO = Sessao.Current.PermiteAcesso(tipo == FaturaTipo.ContasReceber ? NivelAcessoBll.NivContasReceberPermitirDescontoNegociacao : NivelAcessoBll.NivContasPagarPermitirDescontoNegociacao);
            if(depois.Exists(f => f.Desconto > 0) && !PODE_APLICAR_DESCONTO)
                throw new ArgumentException("Usuário sem permissão para aplicar descontos em negociações de " + tipo.GetEnumDescription() + " ");

            // The total open value of the old invoices is the denominator for every percentage
            // computed below.
            decimal totalAntigo = antes.Sum(f => f.ValorAberto);
            var comissionados = new List<long>();
            var centroCusto = new List<long>();

            // Any cost centres or commissions already on depois are thrown away and replaced by
            // the computed ones.
            depois.ForEach(f => f.CentrosCusto = new List<FaturaCentroCusto>());
            depois.ForEach(f => f.Comissoes = new List<FaturaComissao>());

            // The old invoices' cost centres and commissions are reloaded from the database,
            // overwriting what the objects held. The loop also collects each distinct person Id
            // and centre Id.
            using(var Con = new Conexao())
                foreach(var f in antes)
                {
                    f.CentrosCusto = new FaturaCentroCustoDal(Con).Listar(f, CargaBusca.Simples);
                    f.Comissoes = new FaturaComissaoDal(Con).Listar(f, null, null, CargaBusca.Simples);

                    foreach(var id in f.CentrosCusto.Select(centro => centro.CentroCusto.Id).Distinct())
                        if(!centroCusto.Exists(c => c == id))
                            centroCusto.Add(id);

                    foreach(var id in f.Comissoes.Select(comiss => comiss.Pessoa.Id).Distinct())
                        if(!comissionados.Exists(c => c == id))
                            comissionados.Add(id);
                }

            foreach(var comis in comissionados)
            {
                // Sums the amount of each old invoice owed to this person. Example: open values
                // 100 and 300, and the person has 50% participation at 10% on the first only:
                // 100×0.5×0.1 = 5. The result is 5/400×100 = 1.25%, given at 100% participation on
                // every new invoice.
                decimal totalComis = antes.Sum(f => f.ValorAberto * f.Comissoes.FindAll(x => x.Pessoa.Id == comis).Sum(x => (x.ParticipacaoPorcentagem / 100) * (x.ComissaoPorcentagem / 100)));
                if(totalComis > 0)
                    foreach(var f in depois)
                        f.Comissoes.Add(new FaturaComissao
                        {
                            Fatura = f,
                            Pessoa = new Pessoa { Id = comis },
                            Tipo = ComissionadoTipo.Negociacao,
                            ParticipacaoPorcentagem = 100,
                            ComissaoPorcentagem = Funcoes.Arredondar((totalComis / totalAntigo) * 100, 4)
                        });
            }

            foreach(var centro in centroCusto)
            {
                // Weighted the same way as commissions. Example: a centre at 60% of an invoice
                // open for 100 and absent from one open for 300 gives 60/400×100 = 15%.
                decimal totalCentro = antes.Sum(f => f.ValorAberto * f.CentrosCusto.FindAll(x => x.CentroCusto.Id == centro).Sum(x => (x.Porcentagem / 100)));
                if(totalCentro > 0)
                    foreach(var f in depois)
                        f.CentrosCusto.Add(new FaturaCentroCusto
                        {
                            Fatura = f,
                            CentroCusto = new CentroCusto { Id = (int)centro },
                            Porcentagem = Funcoes.Arredondar((totalCentro / totalAntigo) * 100, 4)
                        });
            }

            // Rounding to four places, or old invoices whose centres don't cover their full value,
            // can leave the sum off 100. The last centre absorbs the difference. Example: 33.3333
            // three times sums to 99.9999, so the last becomes 33.3334.
            foreach(var fat in depois.Where(f => f.CentrosCusto.Any()))
            {
                decimal totCusto = fat.CentrosCusto.Sum(c => c.Porcentagem);
                if(totCusto != 100)
                {
                    fat.CentrosCusto.Last().Porcentagem = fat.CentrosCusto.Last().Porcentagem + (100 - totCusto);
                }
            }
        }

        /// <summary>
        /// Creates one invoice per due date, each carrying the full valor, not a split of it. The
        /// installment number comes from IndexOf, so a repeated date gets the number of its first
        /// occurrence.
        /// </summary>
        public static List<Fatura> GerarParcelas(string parcelamento, FaturaTipo tipo, Empresa empresa, Pessoa pessoa, FormaCobranca formaCob, string documento, string descricao, decimal valor, PlanoConta planoConta, List<FaturaCentroCusto> centrosCusto)
        {
            List<DateTime> parcelas = CalcularVencimentos(parcelamento);

            List<Fatura> faturasGeradas = new List<Fatura>();

            foreach(var venc in parcelas)
            {
                var fat = new Fatura
                {
                    Tipo = tipo,
                    IdEmpresa = empresa.Id,
                    Pessoa = pessoa,
                    Vencimento = venc,
                    FormaCobranca = formaCob,
                    Documento = documento,                    
                    Parcela = (short)(parcelas.IndexOf(venc) + 1),
                    Descricao = descricao,
                    Valor = valor,
                    PlanoConta = planoConta,
                    CentrosCusto = centrosCusto.FindAll(c => true)
                };

                faturasGeradas.Add(fat);
            }

            return faturasGeradas;
        }

        /// <summary>
        /// An 'x' or 't' pattern means a count followed by a day of the month. 'x' starts next
        /// month and 't' starts this month. Example: "x3d31" gives three dates on the 31st, clamped
        /// to each month's last day. Any other text is a list of day offsets from today separated
        /// by dots, so "0.15.45" gives today, +15 and +45.
        /// </summary>
        public static List<DateTime> CalcularVencimentos(string parcelamento)
        {
            parcelamento = parcelamento.Trim().ToLower();
            List<DateTime> vencimentos = new List<DateTime>();
            if(parcelamento.Contains('x') || parcelamento.Contains('t'))
            {
                if(!parcelamento.Contains('d'))
                    throw new ArgumentException("Formato das parcelas invalido, utilize x00d00 ou t00d00");

                // The count is read from position 1 up to 'd', so the first character is assumed
                // to be the letter. Text that can't be parsed becomes 0 and is rejected below.
                int parcelasQtde = Funcoes.StrToIntDef(parcelamento.Substring(1, parcelamento.IndexOf('d') - 1), 0);
                int diaVenc = Funcoes.StrToIntDef(parcelamento.Substring(parcelamento.IndexOf('d') + 1), 0);
                if(parcelasQtde == 0 || diaVenc == 0)
                    throw new ArgumentException("Formato das parcelas invalido, utilize x00d00 ou t00d00");
                for(int i = 0; i < parcelasQtde; i++)
                {                    
                    DateTime agora = DateTime.Today;
                    DateTime vencBruto = agora.AddMonths(parcelamento.Contains('t') ? i : i + 1);
                    int ultimoDiaMes = DateTime.DaysInMonth(vencBruto.Year, vencBruto.Month);
                    int diaVencMes = diaVenc > ultimoDiaMes ? ultimoDiaMes : diaVenc;
                    vencimentos.Add(new DateTime(vencBruto.Year, vencBruto.Month, diaVencMes));
                }
            }
            else
            {
                var dias = parcelamento.Split('.');

                foreach(string d in dias)
                {
                    if(d.IsNull())
                        continue;

                    // Text StrToIntDef can't parse maps to -1 and is rejected. The entry "-1"
                    // itself is rejected the same way.
                    if(Funcoes.StrToIntDef(d, -1) == -1)
                        throw new ArgumentException("Formato das parcelas invalido, utilize dias separados por pontos, ex: 0.15.45.60");

                    vencimentos.Add(DateTime.Today.AddDays(int.Parse(d)));
                }
            }

            return vencimentos;
        }
    }
}

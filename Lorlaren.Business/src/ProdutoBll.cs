/*
 * Holds the product rules: validation, cost calculations, loading of promotion prices and cloning.
 * Validar collects every failed rule into one ArgumentException, and when a barcode is set it
 * opens its own connection to check that no other product uses that barcode. The cost helpers all
 * rely on the seven-output CalcularCusto, which applies the purchase price, financial surcharge,
 * six discounts in a row, taxes on the invoiced share and freight, then writes the rounded total
 * to CustoFinal. The Calcular* wrappers run it on new Produto(produto) and return one of its
 * outputs. CalcularCustoMedio uses the last stored average cost first and falls back to that
 * calculation.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class ProdutoBll
    {
        /// <summary>
        /// Returns false and puts the exception message in resposta instead of letting Validar
        /// throw.
        /// </summary>
        public static bool Validar(this Produto produto, ref string resposta)
        {
            try
            {
                Validar(produto);
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this Produto produto)
        {
            StringBuilder retorno = new StringBuilder();

            if (Funcoes.IsNull(produto.Nome))
            {
                retorno.AppendLine("O nome/descrição devem ser preenchida");
            }

            if (produto.UnidadeMedida == null || produto.UnidadeMedida.Id == 0)
            {
                retorno.AppendLine("A unidade de medida é obrigatória");
            }

            if (produto.Departamento == null || produto.Departamento.Id == 0)
            {
                retorno.AppendLine("O departamento é obrigatório");
            }

            if (produto.GrupoProduto == null || produto.GrupoProduto.Id == 0)
            {
                retorno.AppendLine("O grupo não foi preenchido");
            }

            // A value at or below zero also fails the check further down, so it adds two message
            // lines.
            if (produto.MultiploVenda <= 0)
            {
                retorno.AppendLine("O múltiplo de venda deve ser maior que zero");
            }

            if (Funcoes.IsNull(produto.Ncm))
            {
                retorno.AppendLine("O Ncm é obrigatório");
            }

            if (produto.TabelaFiscal == null || produto.TabelaFiscal.Id == 0)
            {
                retorno.AppendLine("A tabela fiscal não foi preeenchida");
            }

            if (produto.VendaValor == 0)
            {
                retorno.AppendLine("O valor de venda deve ser maior que zero");
            }

            if (produto.Fornecedores.Any())
            {
                // Checked only when suppliers exist: every supplier link must carry a unit of
                // measure.
                if (produto.Fornecedores.Exists(pf => pf.UnidadeMedida == null || pf.UnidadeMedida.Id == 0))
                {
                    retorno.AppendLine("Defina a unidade de medida na ligação entre produto e fornecedores");
                }
            }

            if (produto.MultiploVenda <= 0)
            {
                retorno.AppendLine("O multiplo de venda deve ser maior que zero");
            }
            else
            {
                // The minimum stock must be a whole number of sale multiples. For example, with a
                // multiple of 6, a minimum of 12 passes and 10 fails (10 % 6 = 4); a zero minimum
                // is not checked. The else branch keeps the modulo away from a zero divisor.
                if (produto.EstoqueMinimo > 0 && produto.EstoqueMinimo % produto.MultiploVenda != 0)
                {
                    retorno.AppendLine($"O estoque mínimo deve ser multiplo de {produto.MultiploVenda:N4}");
                }
            }

            // The three kinds are checked in exclusive branches in this order, so a product
            // flagged as both IsBase and IsCorante gets only the base rules. A base needs the
            // Sherwin product, base and packaging and no formula or colourant. A colourant needs a
            // name and a volume and none of those three fields. A tinta needs a formula and no
            // colourant or those fields.
            if (produto.IsBase)
            {
                if (produto.SherwinFormula?.Id > 0)
                {
                    retorno.AppendLine("O produto não pode ser formula e base ao mesmo tempo");
                }
                if (!Funcoes.IsNull(produto.SherwinCorante) || (produto.SherwinCoranteMls.HasValue && produto.SherwinCoranteMls.Value > 0))
                {
                    retorno.AppendLine("O produto não pode ser corante e base ao mesmo tempo");
                }
                if (Funcoes.IsNull(produto.SherwinProduto) || Funcoes.IsNull(produto.SherwinBase) || Funcoes.IsNull(produto.SherwinEmbalagem))
                {
                    retorno.AppendLine("Quando o produto é do tipo BASE, o produto, base e embalagem da SherwinWilliams devem ser preenchidos");
                }
            }
            else if (produto.IsCorante)
            {
                if (Funcoes.IsNull(produto.SherwinCorante))
                {
                    retorno.AppendLine("O nome do Corante não foi preenchido");
                }
                if (!produto.SherwinCoranteMls.HasValue || produto.SherwinCoranteMls.Value == 0)
                {
                    retorno.AppendLine("O volume (MLs) do corante não foi preenchido");
                }
                if (!Funcoes.IsNull(produto.SherwinProduto) || !Funcoes.IsNull(produto.SherwinBase) || !Funcoes.IsNull(produto.SherwinEmbalagem))
                {
                    retorno.AppendLine("Corantes não podem ter os campos \"Produto\", \"Base\" ou \"Embalagem\" preenchidos");
                }
                if (produto.SherwinFormula?.Id > 0)
                {
                    retorno.AppendLine("O produto não pode ser formula e corante ao mesmo tempo");
                }
            }
            else if (produto.IsTinta)
            {
                if (produto.SherwinFormula == null || produto.SherwinFormula.Id == 0)
                {
                    retorno.AppendLine("Produto do tipo \"Tinta\" sem formula");
                }
                if (!Funcoes.IsNull(produto.SherwinCorante) || (produto.SherwinCoranteMls.HasValue && produto.SherwinCoranteMls.Value > 0))
                {
                    retorno.AppendLine("O produto não pode ser tinta e corante ao mesmo tempo");
                }
                if (!Funcoes.IsNull(produto.SherwinProduto) || !Funcoes.IsNull(produto.SherwinBase) || !Funcoes.IsNull(produto.SherwinEmbalagem))
                {
                    retorno.AppendLine("Tintas não podem ter os campos \"Produto\", \"Base\" ou \"Embalagem\" preenchidos");
                }
            }

            // Tinta products are the only ones allowed to have no supplier.
            if (!produto.IsTinta && !produto.Fornecedores.Any())
            {
                retorno.AppendLine("O produto está sem nenhum fornecedor relacionado");
            }

            if (produto.IsAmostra && produto.Status == StatusProduto.Inativo)
            {
                retorno.AppendLine("O produto não pode ser \"AMOSTRA\" e estar INATIVO");
            }

            if (produto.Fotos != null)
            {
                // More than one cover photo is refused, while having none is allowed; a null Fotos
                // skips the check.
                if (produto.Fotos.Where(x => x.IsCapa == true).Count() > 1)
                {
                    retorno.AppendLine("Apenas UMA foto pode ser \"CAPA\" ");
                }
            }

            if (produto.UsaEtiqueta == true && produto.IsAmostra == true)
            {
                // Because of the else-if, only the brand message is added when both label fields
                // are empty.
                if (Funcoes.IsNull(produto.EtiquetaMarca))
                {
                    retorno.AppendLine(" O produto \"USA ETIQUETA\" e é AMOSTRA não foi informada a MARCA na Etiqueta.");
                }
                else if (Funcoes.IsNull(produto.EtiquetaNome))
                {
                    retorno.AppendLine(" O produto \"USA ETIQUETA\" e é AMOSTRA mas não foi informado o NOME na Etiqueta.");
                }
            }

            if (Funcoes.IsNotNull(produto.Barras))
            {
                // A separate Conexao is opened for the barcode lookup, apart from any connection
                // the caller holds.
                using (var conexao = new Conexao())
                {
                    var prods = new ProdutoDal(conexao).ListarPeloCodigoBarras(produto.Barras, CargaBusca.Simples);

                    if (produto.Id > 0)
                    {
                        // The product itself is removed from the matches so that saving an
                        // existing product with its own barcode is not counted as a duplicate; for
                        // a new product (Id 0) every match counts.
                        prods.RemoveAll(p => p.Id == produto.Id);
                    }
                    if (prods.Count > 0)
                    {
                        retorno.AppendLine("Já existe produto cadastrado com esse código de barra: " + string.Join(", ", prods.Select(p => $"{p.Id} - {p.Nome}")));
                    }
                }
            }

            var resposta = retorno.ToString().Trim();
            if (!Funcoes.IsNull(resposta))
            {
                throw new ArgumentException(resposta);
            }
        }

        public static decimal CalcularFrete(Produto produto)
        {
            // A fixed freight value is returned as it is; percentage freight needs the full cost
            // chain because it is a share of parcial3.
            if (produto.CustoTipoFrete == TipoFreteProduto.Valor)
            {
                return produto.CustoFrete;
            }

            // CalcularCusto writes CustoFinal, so it is run on new Produto(produto) and not on the
            // argument.
            Produto copia = new Produto(produto);

            copia.CalcularCusto(
                    out _,
                    out _,
                    out _,
                    out _,
                    out _,
                    out _,
                    out decimal comFrete
                );

            return comFrete;
        }

        /// <summary>
        /// Fills IsPromocaoProxy and ValorPromocaoProxy of the listed products from their promotion
        /// item, as Produto_ViewModel.Inicializar does for one product.
        /// </summary>
        public static List<Produto> CarregarPromocao(this List<Produto> produtos, Conexao conexao)
        {
            foreach (var produto in produtos)
            {
                PromocaoItem item = new PromocaoItemDal(conexao).Carregar(produto);
                // A promotion item counts only when its Promocao.IsValida; otherwise the promotion
                // price is set to 0.
                produto.IsPromocaoProxy = item != null && item.Promocao.IsValida;
                produto.ValorPromocaoProxy = produto.IsPromocaoProxy ? item.Valor : 0;
            }
            return produtos;
        }

        public static decimal CalcularCustoMedio(Produto produto, Conexao conexao, bool seZeroCustoBase = true)
        {
            // A stored average whose CustoFinal is above zero is used, rounded to 4 places; a
            // missing or zero one falls through.
            ProdutoCustoMedio ultimo = new ProdutoCustoMedioDal(conexao).Ultimo(produto);
            if (ultimo != null)
            {
                if (ultimo.CustoFinal > 0)
                {
                    return ultimo.CustoFinal.Arredondar(4);
                }
            }
            if (seZeroCustoBase)
            {
                // The fallback calculates on the product passed in, so produto.CustoFinal is
                // overwritten; when seZeroCustoBase is false the method returns 0 instead.
                produto.CalcularCusto();
                return produto.CustoFinal.Arredondar(4);
            }
            return 0;
        }

        public static decimal CalcularCustoSemNota(Produto produto)
        {
            Produto copia = new Produto(produto);

            copia.CalcularCusto(
                    out _,
                    out decimal semNota,
                    out _,
                    out decimal valorIpi,
                    out _,
                    out _,
                    out _
                );

            // semNota is the second output, the price after the surcharge and all six discounts;
            // the IPI amount is subtracted from it.
            return (semNota - valorIpi).Arredondar(4);
        }

        public static decimal CalcularCustoComNota(Produto produto)
        {
            Produto copia = new Produto(produto);

            copia.CalcularCusto(
                    out _,
                    out _,
                    out _,
                    out decimal comNota,
                    out decimal valorIpi,
                    out decimal valorIcmsSt,
                    out decimal valorFrete
                );

            // Adds the invoiced share, IPI, ICMS-ST and freight, then rounds to 4 places.
            return (comNota + valorIpi + valorIcmsSt + valorFrete).Arredondar(4);
        }

        public static decimal CalcularIcmsSt(Produto produto)
        {
            Produto copia = new Produto(produto);

            copia.CalcularCusto(
                    out _,
                    out _,
                    out _,
                    out _,
                    out _,
                    out decimal valorIcmsSt,
                    out _
                );

            return valorIcmsSt;
        }

        public static void CalcularCusto(this Produto produto, out decimal parcial1, out decimal parcial2, out decimal parcial3, out decimal comNota, out decimal valorIpi, out decimal valorIcmsSt, out decimal frete)
        {
            // Example: price 100 with a 10% surcharge gives parcial1 110; a 10% first discount
            // gives 99, with the other discounts at zero; CustoPorcentagemCompra 50 gives comNota
            // 49.5; IPI at 10% adds 4.95; with ICMS-ST at 0, parcial3 is 103.95; 2% freight adds
            // 2.079, so CustoFinal is 106.029.
            parcial1 = produto.CustoPrecoCompra * (1 + produto.CustoAcrescimoFinanceiro / 100);
            parcial2 = parcial1 * (1 - produto.CustoDesconto01 / 100);
            parcial2 = parcial2 * (1 - produto.CustoDesconto02 / 100);
            parcial2 = parcial2 * (1 - produto.CustoDesconto03 / 100);
            parcial2 = parcial2 * (1 - produto.CustoDesconto04 / 100);
            parcial2 = parcial2 * (1 - produto.CustoDesconto05 / 100);
            parcial2 = parcial2 * (1 - produto.CustoDesconto06 / 100);
            comNota = parcial2 * produto.CustoPorcentagemCompra / 100;
            // Both taxes are computed only on the invoiced share comNota, but they are added to
            // the full parcial2.
            valorIpi = comNota * produto.CustoIpiAliquota / 100;
            valorIcmsSt = comNota * produto.CustoIcmsStAliquota / 100;
            parcial3 = parcial2 + valorIpi + valorIcmsSt;

            if (produto.CustoTipoFrete == TipoFreteProduto.Valor)
            {
                frete = produto.CustoFrete;
            }
            else
            {
                // Percentage freight is taken from parcial3, so it includes the taxes.
                frete = (produto.CustoFrete / 100) * parcial3;
            }

            produto.CustoFinal = (parcial3 + frete).Arredondar(4);
        }

        public static void CalcularCusto(this Produto produto)
        {
            produto.CalcularCusto(out _, out _, out _, out _, out _, out _, out _);
        }

        public static void CalcularCustoMultiplo(this Produto produto)
        {
            // A zero base clears the result and stops before any tax is computed.
            if (produto.MultiploDescontoCustoBase == 0)
            {
                produto.MultiploDescontoCustoFinal = 0;
                return;
            }

            // Uses the same tax rules as CalcularCusto on MultiploDescontoCustoBase, without the
            // surcharge and discount steps. Example: base 200 and 50% purchase share give comNota
            // 100; IPI at 10% is 10 and ICMS-ST at 0 is 0; 2% freight on 210 is 4.2, so the final
            // cost is 214.2.
            decimal comNota = produto.MultiploDescontoCustoBase * produto.CustoPorcentagemCompra / 100;
            decimal icmsSt = comNota * (produto.CustoIcmsStAliquota / 100);
            decimal ipi = comNota * (produto.CustoIpiAliquota / 100);
            decimal frete = produto.CustoTipoFrete == TipoFreteProduto.Valor ? produto.CustoFrete : ((produto.MultiploDescontoCustoBase + icmsSt + ipi) * (produto.CustoFrete / 100));

            produto.MultiploDescontoCustoFinal = produto.MultiploDescontoCustoBase + icmsSt + ipi + frete;
        }

        public static Produto ClonarProduto(Produto origem)
        {
            Produto copia;
            using (var conexao = new Conexao())
            {
                // The full stored record is loaded, so only origem.Id is used and unsaved changes
                // on origem are not carried over.
                copia = new Produto(new ProdutoDal(conexao).Carregar(origem.Id, CargaBusca.Completa));
            }
            // Id 0 marks the clone as new. Photos, barcode, formula, stock and sample flags are
            // reset, and the supplier links lose their Id and supplier code, so the clone does not
            // repeat per-product data such as the barcode that Validar requires to be unused.
            copia.Id = 0;
            copia.Fotos = new List<ProdutoFoto>();
            copia.Status = StatusProduto.Ativo;
            copia.SherwinTipo = ProdutoTipoSherwinWilliams.Nao;
            copia.SherwinFormula = null;
            copia.Barras = string.Empty;
            copia.EstoqueMinimo = 0;
            copia.IsEstoque = false;
            copia.IsAmostra = false;
            copia.UsaEtiqueta = false;
            foreach (var item in copia.Fornecedores)
            {
                item.Id = 0;
                item.CodigoFornecedor = string.Empty;
            }
            return copia;
        }
    }
}

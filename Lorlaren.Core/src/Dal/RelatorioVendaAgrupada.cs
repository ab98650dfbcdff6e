/*
 * Holds a sales-report row and a static Agrupar method that merges rows into one row per key. A
 * row listing several Ids is split evenly across them, and each share is rounded per field before
 * it is added to the grouped row for that Id and Id2 pair. Percentual is each grouped row's share
 * of the summed TotalBruto of the whole input.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class RelatorioVendaAgrupada
    {
        public long[] Id { get; set; }

        public long[] Id2 { get; set; }

        public string Nome { get; set; }

        public string Nome2 { get; set; }

        public decimal QuantidadeOperacoes { get; set; }

        public decimal Quantidade { get; set; }

        public decimal Embalagem { get; set; }

        public decimal TotalPuro { get; set; }

        public decimal TotalFrete { get; set; }

        public decimal TotalDesconto { get; set; }

        public decimal TotalBruto { get; set; }

        public decimal Percentual { get; set; }

        /// <summary>
        /// Id and Id2 start as null; Agrupar treats a null Id as the single id 0.
        /// </summary>
        public RelatorioVendaAgrupada()
            : base()
        {
            this.Id = null;
            this.Id2 = null;
            this.Nome = String.Empty;
            this.Nome2 = String.Empty;
            this.QuantidadeOperacoes = decimal.Zero;
            this.Quantidade = decimal.Zero;
            this.Embalagem = decimal.Zero;
            this.TotalPuro = decimal.Zero;
            this.TotalFrete = decimal.Zero;
            this.TotalDesconto = decimal.Zero;
            this.TotalBruto = decimal.Zero;
            this.Percentual = decimal.Zero;
        }


        // ReSharper disable once CyclomaticComplexity
        public static List<RelatorioVendaAgrupada> Agrupar(List<RelatorioVendaAgrupada> original)
        {
            List<RelatorioVendaAgrupada> agrupado = new List<RelatorioVendaAgrupada>();

            foreach (RelatorioVendaAgrupada item in original)
            {
                // This changes the caller's own row, so after the call its Id is {0} instead of
                // null.
                if (item.Id == null)
                    item.Id = new Int64[] { 0 };

                // An empty Id array skips this loop, so that row adds nothing to the result.
                foreach (long _id in item.Id)
                {
                    // Id2 arrays are compared by content, so rows match when both are null or
                    // hold the same values in the same order.
                    RelatorioVendaAgrupada agrupadoItem = agrupado.Find(f => f.Id.First() == _id && (f.Id2 == item.Id2 || (f.Id2 != null && item.Id2 != null && f.Id2.SequenceEqual(item.Id2))));

                    // The grouped row keeps the first row's Id2 and gets an empty Nome; Nome and
                    // Nome2 from the input are not carried over.
                    if (agrupadoItem == null)
                    {
                        agrupado.Add(
                            new RelatorioVendaAgrupada()
                            {
                                Id = new Int64[] { _id },
                                Id2 = item.Id2,
                                Nome = string.Empty,
                                QuantidadeOperacoes = Funcoes.Arredondar(item.QuantidadeOperacoes / item.Id.Length, 1),
                                Quantidade = Funcoes.Arredondar(item.Quantidade / item.Id.Length, 4),
                                Embalagem = Funcoes.Arredondar(item.Embalagem / item.Id.Length, 1),
                                TotalPuro = Funcoes.Arredondar(item.TotalPuro / item.Id.Length, 2),
                                TotalDesconto = Funcoes.Arredondar(item.TotalDesconto / item.Id.Length, 2),
                                TotalFrete = Funcoes.Arredondar(item.TotalFrete / item.Id.Length, 2),
                                TotalBruto = Funcoes.Arredondar(item.TotalBruto / item.Id.Length, 2),
                                Percentual = (Funcoes.Arredondar(item.TotalBruto / item.Id.Length, 2) * 100) / original.Sum(x => x.TotalBruto),
                            }
                        );
                    }
                    else
                    {
                        // Each field is rounded before it is added, with 1 decimal for operations
                        // and packaging, 4 for quantity and 2 for money, so the sums can differ
                        // slightly from rounding the grand total.
                        agrupadoItem.QuantidadeOperacoes = agrupadoItem.QuantidadeOperacoes + Funcoes.Arredondar(item.QuantidadeOperacoes / item.Id.Length, 1);
                        agrupadoItem.Quantidade = agrupadoItem.Quantidade + Funcoes.Arredondar(item.Quantidade / item.Id.Length, 4);
                        agrupadoItem.Embalagem += Funcoes.Arredondar(item.Embalagem / item.Id.Length, 1);
                        agrupadoItem.TotalPuro += Funcoes.Arredondar(item.TotalPuro / item.Id.Length, 2);
                        agrupadoItem.TotalDesconto += Funcoes.Arredondar(item.TotalDesconto / item.Id.Length, 2);
                        agrupadoItem.TotalFrete += Funcoes.Arredondar(item.TotalFrete / item.Id.Length, 2);
                        agrupadoItem.TotalBruto += Funcoes.Arredondar(item.TotalBruto / item.Id.Length, 2);
                        // Percentual is recomputed from the running TotalBruto on every merge, so
                        // it always matches the latest sum rather than adding up rounded shares.
                        agrupadoItem.Percentual = (agrupadoItem.TotalBruto * 100) / original.Sum(x => x.TotalBruto);
                    }
                }
            }

            return agrupado;
        }

    }
}

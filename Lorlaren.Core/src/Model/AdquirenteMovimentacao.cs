using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Lista a movimentação de todas as adquirentes.
    /// </summary>
    public class AdquirenteMovimentacao : ModelBase
    {
        private Int64 id;

        private Int32 idEmpresa;

        private Adquirente adquirente;

        private TipoMovimentacaoAdquirente tipo;

        private String nsuTransacao;
        private Int32 parcela;

        private DateTimeOffset dataHora;
        private Decimal valor;

        private ContaMovimentacao movimentacao;
        private List<AdquirenteMovimentacaoCentroCusto> centrosCusto;

        /// <summary>
        /// Chave única gerada automaticamente pelo banco de dados.
        /// </summary>
        public Int64 Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;

                id = value;

                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Identificação da empresa proprietária.
        /// </summary>
        public Int32 IdEmpresa
        {
            get => idEmpresa;
            set
            {
                if (idEmpresa == value)
                    return;

                idEmpresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        /// <summary>
        /// Adquirente em que o valor será registrado...
        /// </summary>
        public Adquirente Adquirente
        {
            get => adquirente;
            set
            {
                if (Equals(adquirente, value))
                    return;

                adquirente = value;

                Lorlaren_NotifyPropertyChanged(nameof(Adquirente));
            }
        }

        /// <summary>
        /// Identifica se o lançamento é de crédito ou débito.
        /// </summary>
        public TipoMovimentacaoAdquirente Tipo
        {
            get => tipo;
            set
            {
                if (tipo == value)
                    return;

                tipo = value;

                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        /// <summary>
        /// Identificação da venda do sistema da máquina de cartão.
        /// </summary>
        public String NsuTransacao
        {
            get => nsuTransacao;
            set
            {
                if (nsuTransacao == value)
                    return;

                nsuTransacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(NsuTransacao));
            }
        }

        /// <summary>
        /// Número da parcela do pagamento.
        /// </summary>
        public Int32 Parcela
        {
            get => parcela;
            set
            {
                if (parcela == value)
                    return;

                parcela = value;

                Lorlaren_NotifyPropertyChanged(nameof(Parcela));
            }
        }

        /// <summary>
        /// Data prevista de pagamento.
        /// </summary>
        public DateTimeOffset DataHora
        {
            get => dataHora;
            set
            {
                if (DateTimeOffset.Equals(dataHora, value))
                    return;

                dataHora = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        /// <summary>
        /// Valor da movimentação.
        /// </summary>
        public Decimal Valor
        {
            get => valor;
            set
            {
                // decimal.Equals ignores scale, so replacing 10.0 with 10.00 keeps the old value
                // and raises nothing.
                if (decimal.Equals(valor, value))
                    return;

                valor = value;

                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }

        /// <summary>
        /// Venda conciliada preenchida na movimentação.
        /// </summary>
        public ContaMovimentacao Movimentacao
        {
            get => movimentacao;
            set
            {
                if (Equals(movimentacao, value))
                    return;

                movimentacao = value;

                // IsConciliado is computed from Movimentacao, so it is announced together with it.
                Lorlaren_NotifyPropertyChanged(nameof(IsConciliado));

                Lorlaren_NotifyPropertyChanged(nameof(Movimentacao));
            }
        }

        /// <summary>
        /// True only when a linked movimentação has an Id above zero. With Movimentacao null the
        /// lifted comparison null &gt; 0 gives false, and an unsaved one with Id 0 also gives
        /// false.
        /// </summary>
        public Boolean IsConciliado => Movimentacao?.Id > 0;

        public List<AdquirenteMovimentacaoCentroCusto> CentrosCusto
        {
            get => centrosCusto;
            set
            {
                // Compares list references only. Add or Remove on the current list raises no
                // notification; only assigning another list does.
                if (Equals(centrosCusto, value))
                    return;

                centrosCusto = value;

                Lorlaren_NotifyPropertyChanged(nameof(CentrosCusto));
            }
        }

        /// <summary>
        /// Contrutor da movimentação.
        /// </summary>
        public AdquirenteMovimentacao()
        {
            Id = 0;
            IdEmpresa = 0;
            Adquirente = null;
            Tipo = TipoMovimentacaoAdquirente.Credito;
            NsuTransacao = String.Empty;
            // Installments count from 1.
            Parcela = 1;
            // Local clock time with the machine's current offset.
            DataHora = DateTime.Now;
            Valor = 0;
            Movimentacao = null;
            CentrosCusto = new List<AdquirenteMovimentacaoCentroCusto>();
        }

        /// <summary>
        /// Contrutor da movimentação.
        /// </summary>
        public AdquirenteMovimentacao(AdquirenteMovimentacao mov)
        {
            // Adquirente and Movimentacao are shared with mov; the CentrosCusto list is a new one
            // holding the same items, so adding or removing a rateio through the copy leaves the
            // original's list alone. A null mov throws NullReferenceException.
            Id = mov.Id;
            IdEmpresa = mov.IdEmpresa;
            Adquirente = mov.Adquirente;
            Tipo = mov.Tipo;
            NsuTransacao = mov.NsuTransacao;
            Parcela = mov.Parcela;
            DataHora = mov.DataHora;
            Valor = mov.Valor;
            Movimentacao = mov.Movimentacao;
            CentrosCusto = mov.CentrosCusto == null ? null : new List<AdquirenteMovimentacaoCentroCusto>(mov.CentrosCusto);
        }
    }
}

#region Directives

#endregion

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Objeto que representa os tributos ICMS, FCP e ICMS-ST destinados a partilha com a UF Destino de um item da DF-e.
    /// </summary>
    public sealed class DfeItemIcmsUfDest : ModelBase
    {
        #region Members
        /// <summary>
        /// Amounts are stored as supplied. UfRemetValor, UfDestValor and FcpUfDestinoValor are
        /// never recomputed here when a base, a rate or AliquotaPartilha changes, so keeping them
        /// consistent is up to the caller.
        /// </summary>
        private DfeItem _dfeItem;
        private decimal _aliquotaPartilha;
        private decimal _aliquotaInterestadual;
        private decimal _ufRemetValor;
        private decimal _ufDestinoBaseCalculo;
        private decimal _ufDestinoAliquotaInterna;
        private decimal _ufDestValor;
        private decimal _fcpUfDestinoBaseCalculo;
        private decimal _fcpUfDestinoAliquota;
        private decimal _fcpUfDestinoValor;
        #endregion

        #region Properties
        /// <summary>
        /// Item da DF-e ao qual este objeto refere-se.
        /// </summary>
        public DfeItem DfeItem
        {
            get => this._dfeItem;
            set
            {
                // Static object.Equals tolerates null on both sides. If DfeItem overrides Equals
                // and reports an incoming instance as equal, that instance is not stored.
                if (Equals(this._dfeItem, value)) return;
                this._dfeItem = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.DfeItem));
            }
        }

        /// <summary>
        /// Percentual destinado à UF Destino.
        /// </summary>
        public decimal AliquotaPartilha
        {
            get => this._aliquotaPartilha;
            set
            {
                // Decimal equality ignores scale, so 4.0m and 4.00m count as the same value and
                // raise no notification. All decimal setters in this class behave alike.
                if (this._aliquotaPartilha == value) return;
                this._aliquotaPartilha = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.AliquotaPartilha));
            }
        }

        /// <summary>
        /// Percentual da alíquota interestadual.
        /// </summary>
        public decimal AliquotaInterestadual
        {
            get => this._aliquotaInterestadual;
            set
            {
                if (this._aliquotaInterestadual == value) return;
                this._aliquotaInterestadual = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.AliquotaInterestadual));
            }
        }

        /// <summary>
        /// Valor do ICMS de partilha para a UF do remetente.
        /// </summary>
        public decimal UfRemetValor
        {
            get => this._ufRemetValor;
            set
            {
                if (this._ufRemetValor == value) return;
                this._ufRemetValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.UfRemetValor));
            }
        }

        /// <summary>
        /// Base de cálculo do ICMS na UF de destino.
        /// </summary>
        public decimal UfDestinoBaseCalculo
        {
            get => this._ufDestinoBaseCalculo;
            set
            {
                if (this._ufDestinoBaseCalculo == value) return;
                this._ufDestinoBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.UfDestinoBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do ICMS interna da UF de destino.
        /// </summary>
        public decimal UfDestinoAliquotaInterna
        {
            get => this._ufDestinoAliquotaInterna;
            set
            {
                if (this._ufDestinoAliquotaInterna == value) return;
                this._ufDestinoAliquotaInterna = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.UfDestinoAliquotaInterna));
            }
        }

        /// <summary>
        /// Valor da partilha do ICMS devido à UF de destino.
        /// </summary>
        public decimal UfDestValor
        {
            get => this._ufDestValor;
            set
            {
                if (this._ufDestValor == value) return;
                this._ufDestValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.UfDestValor));
            }
        }

        /// <summary>
        /// Base de cálculo do FCP da UF de destino.
        /// </summary>
        public decimal FcpUfDestinoBaseCalculo
        {
            get => this._fcpUfDestinoBaseCalculo;
            set
            {
                if (this._fcpUfDestinoBaseCalculo == value) return;
                this._fcpUfDestinoBaseCalculo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpUfDestinoBaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do FCP da UF de destino.
        /// </summary>
        public decimal FcpUfDestinoAliquota
        {
            get => this._fcpUfDestinoAliquota;
            set
            {
                if (this._fcpUfDestinoAliquota == value) return;
                this._fcpUfDestinoAliquota = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpUfDestinoAliquota));
            }
        }

        /// <summary>
        /// Valor do FCP da UF de destino.
        /// </summary>
        public decimal FcpUfDestinoValor
        {
            get => this._fcpUfDestinoValor;
            set
            {
                if (this._fcpUfDestinoValor == value) return;
                this._fcpUfDestinoValor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(this.FcpUfDestinoValor));
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeItemIcmsUfDest"/>.
        /// </summary>
        public DfeItemIcmsUfDest()
        {
            // Every field already holds null or zero, so each of these assignments stops at its
            // guard and no notification is raised during construction.
            this.DfeItem = null;
            this.AliquotaPartilha = 0;
            this.AliquotaInterestadual = 0;
            this.UfRemetValor = 0;
            this.UfDestinoBaseCalculo = 0;
            this.UfDestinoAliquotaInterna = 0;
            this.UfDestValor = 0;
            this.FcpUfDestinoBaseCalculo = 0;
            this.FcpUfDestinoAliquota = 0;
            this.FcpUfDestinoValor = 0;
        }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeItemIcmsUfDest"/>.
        /// </summary>
        public DfeItemIcmsUfDest(DfeItemIcmsUfDest ufdest)
        {
            // This is a shallow copy: the DfeItem reference is shared with the source. A null
            // argument throws NullReferenceException here. Any property added to the class must
            // also be added to this list, or the copy keeps it at zero or null.
            this.DfeItem = ufdest.DfeItem;
            this.AliquotaPartilha = ufdest.AliquotaPartilha;
            this.AliquotaInterestadual = ufdest.AliquotaInterestadual;
            this.UfRemetValor = ufdest.UfRemetValor;
            this.UfDestinoBaseCalculo = ufdest.UfDestinoBaseCalculo;
            this.UfDestinoAliquotaInterna = ufdest.UfDestinoAliquotaInterna;
            this.UfDestValor = ufdest.UfDestValor;
            this.FcpUfDestinoBaseCalculo = ufdest.FcpUfDestinoBaseCalculo;
            this.FcpUfDestinoAliquota = ufdest.FcpUfDestinoAliquota;
            this.FcpUfDestinoValor = ufdest.FcpUfDestinoValor;
        }
        #endregion
    }
}

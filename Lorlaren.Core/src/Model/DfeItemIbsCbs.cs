/*
 * Holds the IBS and CBS tax values linked to a DfeItem as a change-notifying model. Each stored
 * property goes through a setter that skips equal values and otherwise raises
 * Lorlaren_NotifyPropertyChanged from ModelBase. The integer Cst and ClassTrib codes are also
 * exposed as zero-padded text through CstProxy and ClassTribProxy. The Ind_ flags are computed
 * from that text on every read and hold no state of their own. Because those flags and IbsValor
 * are computed, the setters of their inputs raise notifications for them too, which keeps bound
 * views in step. Two constructors build either a zeroed instance or a copy of another one.
 */
using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Model
{
    public sealed class DfeItemIbsCbs : ModelBase
    {
        #region Campos Privados

        /// <summary>
        /// Reference to the related item. The copy constructor does not copy it, so a copy starts
        /// with null here until DfeItem is set.
        /// </summary>
        private DfeItem dfeItem;
        /// <summary>
        /// Stored as a plain number, so leading zeros are lost. The three-digit text that the flags
        /// test is rebuilt by CstProxy on each read, e.g. 11 becomes "011".
        /// </summary>
        private int cst;
        /// <summary>
        /// Same as cst but for the classification code with six digits, e.g. 3 is read back as
        /// "000003".
        /// </summary>
        private int classTrib;
        private decimal baseCalculo;
        private decimal ibsUfAliquota;
        private decimal ibsUfValor;
        private decimal ibsUfDiferimentoAliquota;
        private decimal ibsUfDiferimentoValor;
        private decimal ibsUfReducaoAliquota;
        private decimal ibsUfEfetivaAliquota;
        private decimal ibsMunAliquota;
        private decimal ibsMunValor;
        private decimal ibsMunDiferimentoAliquota;
        private decimal ibsMunDiferimentoValor;
        private decimal ibsMunReducaoAliquota;
        private decimal ibsMunEfetivaAliquota;
        private decimal cbsAliquota;
        private decimal cbsValor;
        private decimal cbsDiferimentoAliquota;
        private decimal cbsDiferimentoValor;
        private decimal cbsReducaoAliquota;
        private decimal cbsEfetivaAliquota;
        private decimal baseCalculoMonoQuantidade;
        private decimal ibsMonoAdRem;
        private decimal ibsMonoValor;
        private decimal cbsMonoAdRem;
        private decimal cbsMonoValor;
        private decimal baseCalculoMonoRetQuantidade;
        private decimal ibsMonoRetAdRem;
        private decimal ibsMonoRetValor;
        private decimal cbsMonoRetAdRem;
        private decimal cbsMonoRetValor;

        #endregion

        #region Propriedades
        #region OneToOne

        /// <summary>
        /// object.Equals is used, so a null-to-null or same-reference assignment raises nothing.
        /// Otherwise the new item is stored and one notification is raised.
        /// </summary>
        public DfeItem DfeItem            { get => dfeItem; set { if (Equals(dfeItem, value)) return; dfeItem = value; Lorlaren_NotifyPropertyChanged(nameof(DfeItem)); } }

        #endregion
        #region ValuesTypes

        /// <summary>
        /// Every Ind_ flag that reads CstProxy changes when Cst changes, so the setter raises
        /// CstProxy and each of those flags before raising Cst itself. A new flag built on CstProxy
        /// must be added both to this list and to the one in CstProxy's setter.
        /// </summary>
        public int Cst
        {
            get => cst;
            set
            {
                // Returning on an equal value means repeated assignments raise no notification,
                // such as the constructor setting 0 on a fresh instance.
                if (cst == value)
                    return;

                cst = value;

                Lorlaren_NotifyPropertyChanged(nameof(CstProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gIbsCbsMono));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gRed));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gDif));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gTransfCred));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gCredPresIBSZFM));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gAjusteCompet));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_RedutorBC));

                Lorlaren_NotifyPropertyChanged(nameof(Cst));
            }
        }

        /// <summary>
        /// Same pattern as Cst for the classification flags. Ind_gMonoRet_ou_Reten is raised here
        /// too, because it is built from two of them and would otherwise go stale.
        /// </summary>
        public int ClassTrib
        {
            get => classTrib;
            set
            {
                if (classTrib == value)
                    return;

                classTrib = value;

                Lorlaren_NotifyPropertyChanged(nameof(ClassTribProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gCredPresOper));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gTribRegular));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoPadrao));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoReten));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoRet_ou_Reten));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoDif));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoRet));

                Lorlaren_NotifyPropertyChanged(nameof(ClassTrib));
            }
        }

        /// <summary>
        /// The plain decimal properties all follow one pattern. decimal.Equals compares by value,
        /// so assigning 1.00m over a stored 1.0m counts as equal, is skipped, and keeps the old
        /// scale.
        /// </summary>
        public decimal BaseCalculo            { get => baseCalculo;            set { if (decimal.Equals(baseCalculo, value)) return;            baseCalculo = value;            Lorlaren_NotifyPropertyChanged(nameof(BaseCalculo)); } }
        public decimal IbsUfAliquota          { get => ibsUfAliquota;          set { if (decimal.Equals(ibsUfAliquota, value)) return;          ibsUfAliquota = value;          Lorlaren_NotifyPropertyChanged(nameof(IbsUfAliquota)); } }
        /// <summary>
        /// IbsValor is computed from this value, so its change is raised first, then IbsUfValor's.
        /// </summary>
        public decimal IbsUfValor             { get => ibsUfValor;             set { if (decimal.Equals(ibsUfValor, value)) return;             ibsUfValor = value;             Lorlaren_NotifyPropertyChanged(nameof(IbsValor));                         Lorlaren_NotifyPropertyChanged(nameof(IbsUfValor)); } }
        public decimal IbsUfDiferimentoAliquota { get => ibsUfDiferimentoAliquota; set { if (decimal.Equals(ibsUfDiferimentoAliquota, value)) return; ibsUfDiferimentoAliquota = value; Lorlaren_NotifyPropertyChanged(nameof(IbsUfDiferimentoAliquota)); } }
        public decimal IbsUfDiferimentoValor { get => ibsUfDiferimentoValor; set { if (decimal.Equals(ibsUfDiferimentoValor, value)) return; ibsUfDiferimentoValor = value; Lorlaren_NotifyPropertyChanged(nameof(IbsUfDiferimentoValor)); } }
        public decimal IbsUfReducaoAliquota { get => ibsUfReducaoAliquota; set { if (decimal.Equals(ibsUfReducaoAliquota, value)) return; ibsUfReducaoAliquota = value; Lorlaren_NotifyPropertyChanged(nameof(IbsUfReducaoAliquota)); } }
        public decimal IbsUfEfetivaAliquota { get => ibsUfEfetivaAliquota; set { if (decimal.Equals(ibsUfEfetivaAliquota, value)) return; ibsUfEfetivaAliquota = value; Lorlaren_NotifyPropertyChanged(nameof(IbsUfEfetivaAliquota)); } }

        public decimal IbsMunAliquota         { get => ibsMunAliquota;         set { if (decimal.Equals(ibsMunAliquota, value)) return;         ibsMunAliquota = value;         Lorlaren_NotifyPropertyChanged(nameof(IbsMunAliquota)); } }
        /// <summary>
        /// Mirrors IbsUfValor: the other input of IbsValor, so the sum is announced as well.
        /// </summary>
        public decimal IbsMunValor            { get => ibsMunValor;            set { if (decimal.Equals(ibsMunValor, value)) return;            ibsMunValor = value;            Lorlaren_NotifyPropertyChanged(nameof(IbsValor));                         Lorlaren_NotifyPropertyChanged(nameof(IbsMunValor)); } }
        public decimal IbsMunDiferimentoAliquota { get => ibsMunDiferimentoAliquota; set { if (decimal.Equals(ibsMunDiferimentoAliquota, value)) return; ibsMunDiferimentoAliquota = value; Lorlaren_NotifyPropertyChanged(nameof(IbsMunDiferimentoAliquota)); } }
        public decimal IbsMunDiferimentoValor { get => ibsMunDiferimentoValor; set { if (decimal.Equals(ibsMunDiferimentoValor, value)) return; ibsMunDiferimentoValor = value; Lorlaren_NotifyPropertyChanged(nameof(IbsMunDiferimentoValor)); } }
        public decimal IbsMunReducaoAliquota  { get => ibsMunReducaoAliquota;  set { if (decimal.Equals(ibsMunReducaoAliquota, value)) return;  ibsMunReducaoAliquota = value;  Lorlaren_NotifyPropertyChanged(nameof(IbsMunReducaoAliquota)); } }
        public decimal IbsMunEfetivaAliquota  { get => ibsMunEfetivaAliquota;  set { if (decimal.Equals(ibsMunEfetivaAliquota, value)) return;  ibsMunEfetivaAliquota = value;  Lorlaren_NotifyPropertyChanged(nameof(IbsMunEfetivaAliquota)); } }

        public decimal CbsAliquota            { get => cbsAliquota;            set { if (decimal.Equals(cbsAliquota, value)) return;            cbsAliquota = value;            Lorlaren_NotifyPropertyChanged(nameof(CbsAliquota)); } }
        public decimal CbsValor               { get => cbsValor;               set { if (decimal.Equals(cbsValor, value)) return;               cbsValor = value;               Lorlaren_NotifyPropertyChanged(nameof(CbsValor)); } }
        public decimal CbsDiferimentoAliquota { get => cbsDiferimentoAliquota; set { if (decimal.Equals(cbsDiferimentoAliquota, value)) return; cbsDiferimentoAliquota = value; Lorlaren_NotifyPropertyChanged(nameof(CbsDiferimentoAliquota)); } }
        public decimal CbsDiferimentoValor    { get => cbsDiferimentoValor;    set { if (decimal.Equals(cbsDiferimentoValor, value)) return;    cbsDiferimentoValor = value;    Lorlaren_NotifyPropertyChanged(nameof(CbsDiferimentoValor)); } }
        public decimal CbsReducaoAliquota     { get => cbsReducaoAliquota;     set { if (decimal.Equals(cbsReducaoAliquota, value)) return;     cbsReducaoAliquota = value;     Lorlaren_NotifyPropertyChanged(nameof(CbsReducaoAliquota)); } }
        public decimal CbsEfetivaAliquota     { get => cbsEfetivaAliquota;     set { if (decimal.Equals(cbsEfetivaAliquota, value)) return;     cbsEfetivaAliquota = value;     Lorlaren_NotifyPropertyChanged(nameof(CbsEfetivaAliquota)); } }

        /// <summary>
        /// The Mono group carries a quantity base with ad rem rates and values for IBS and CBS. No
        /// setter here does arithmetic between them, so the caller must assign any value derived
        /// from the others.
        /// </summary>
        public decimal BaseCalculoMonoQuantidade { get => baseCalculoMonoQuantidade; set { if (decimal.Equals(baseCalculoMonoQuantidade, value)) return; baseCalculoMonoQuantidade = value; Lorlaren_NotifyPropertyChanged(nameof(BaseCalculoMonoQuantidade)); } }
        public decimal IbsMonoAdRem      { get => ibsMonoAdRem;      set { if (decimal.Equals(ibsMonoAdRem, value)) return; ibsMonoAdRem = value; Lorlaren_NotifyPropertyChanged(nameof(IbsMonoAdRem)); } }
        public decimal IbsMonoValor      { get => ibsMonoValor;      set { if (decimal.Equals(ibsMonoValor, value)) return; ibsMonoValor = value; Lorlaren_NotifyPropertyChanged(nameof(IbsMonoValor)); } }
        public decimal CbsMonoAdRem      { get => cbsMonoAdRem;      set { if (decimal.Equals(cbsMonoAdRem, value)) return; cbsMonoAdRem = value; Lorlaren_NotifyPropertyChanged(nameof(CbsMonoAdRem)); } }
        public decimal CbsMonoValor      { get => cbsMonoValor;      set { if (decimal.Equals(cbsMonoValor, value)) return; cbsMonoValor = value; Lorlaren_NotifyPropertyChanged(nameof(CbsMonoValor)); } }

        /// <summary>
        /// The MonoRet group repeats that shape in separate fields, so the two groups never share
        /// values.
        /// </summary>
        public decimal BaseCalculoMonoRetQuantidade { get => baseCalculoMonoRetQuantidade; set { if (decimal.Equals(baseCalculoMonoRetQuantidade, value)) return; baseCalculoMonoRetQuantidade = value; Lorlaren_NotifyPropertyChanged(nameof(BaseCalculoMonoRetQuantidade)); } }
        public decimal IbsMonoRetAdRem { get => ibsMonoRetAdRem; set { if (decimal.Equals(ibsMonoRetAdRem, value)) return; ibsMonoRetAdRem = value; Lorlaren_NotifyPropertyChanged(nameof(IbsMonoRetAdRem)); } }
        public decimal IbsMonoRetValor { get => ibsMonoRetValor; set { if (decimal.Equals(ibsMonoRetValor, value)) return; ibsMonoRetValor = value; Lorlaren_NotifyPropertyChanged(nameof(IbsMonoRetValor)); } }
        public decimal CbsMonoRetAdRem { get => cbsMonoRetAdRem; set { if (decimal.Equals(cbsMonoRetAdRem, value)) return; cbsMonoRetAdRem = value; Lorlaren_NotifyPropertyChanged(nameof(CbsMonoRetAdRem)); } }
        public decimal CbsMonoRetValor { get => cbsMonoRetValor; set { if (decimal.Equals(cbsMonoRetValor, value)) return; cbsMonoRetValor = value; Lorlaren_NotifyPropertyChanged(nameof(CbsMonoRetValor)); } }

        #endregion
        #region Virtuais

        /// <summary>
        /// Computed on every access and never stored. For example, IbsUfValor 10.50 and IbsMunValor
        /// 2.25 give 12.75. Only the two value setters announce its change.
        /// </summary>
        public decimal IbsValor            => IbsUfValor + IbsMunValor;

        public String CstProxy
        {
            // "D3" pads to at least three digits: 0 gives "000" and 11 gives "011". A value of
            // 1000 or more gives four or more digits, and a negative one gets a leading minus, so
            // neither can equal any three-digit code in the flags.
            get => Cst.ToString("D3");
            set
            {
                // The comparison is on text, so "11" differs from the current "011" even though
                // both stand for the same number. In that case the parsed value matches Cst, the
                // Cst setter returns early, and only the notifications below are raised.
                if (string.Equals(CstProxy, value, StringComparison.Ordinal))
                    return;

                // Parsing is handed to Funcoes.StrToIntDef with 0 as its second argument. Later
                // reads come back through the padded getter, so the text is not kept as typed.
                Cst = Funcoes.StrToIntDef(value, 0);

                // These repeat the flags raised by the Cst setter, so a real change made through
                // this proxy raises each flag twice. Listeners must tolerate repeated
                // notifications.
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gIbsCbsMono));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gRed));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gDif));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gTransfCred));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gCredPresIBSZFM));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gAjusteCompet));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_RedutorBC));

                Lorlaren_NotifyPropertyChanged(nameof(CstProxy));
            }
        }

        public String ClassTribProxy
        {
            // "D6" pads to six digits, e.g. 3 gives "000003" and 620002 stays "620002".
            get => ClassTrib.ToString("D6");
            set
            {
                // As in CstProxy, "3" differs from "000003" as text, so the notifications below
                // still run even when the parsed number equals ClassTrib.
                if (string.Equals(ClassTribProxy, value, StringComparison.Ordinal))
                    return;

                // Same conversion as CstProxy. A real change here also raises the classification
                // flags from the ClassTrib setter, so they are announced twice.
                ClassTrib = Funcoes.StrToIntDef(value, 0);

                Lorlaren_NotifyPropertyChanged(nameof(Ind_gCredPresOper));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gTribRegular));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoPadrao));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoReten));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoRet_ou_Reten));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoDif));
                Lorlaren_NotifyPropertyChanged(nameof(Ind_gMonoRet));

                Lorlaren_NotifyPropertyChanged(nameof(ClassTribProxy));
            }
        }

        /// <summary>
        /// Each flag gives Funcoes.IsIn the padded CST text and its fixed codes, and is recomputed
        /// on every read. A code can appear in more than one list: "011" and "200" also appear
        /// under Ind_gRed, and "510" and "515" under Ind_gDif. A fresh instance reads as "000", a
        /// code listed here.
        /// </summary>
        public Boolean Ind_gIbsCbs => Funcoes.IsIn(CstProxy, "000", "010", "011", "200", "220", "221", "510", "515", "550", "830");
        public Boolean Ind_gIbsCbsMono => Funcoes.IsIn(CstProxy, "620");
        public Boolean Ind_gRed => Funcoes.IsIn(CstProxy, "011", "200");
        public Boolean Ind_gDif => Funcoes.IsIn(CstProxy, "510", "515");
        public Boolean Ind_gTransfCred => Funcoes.IsIn(CstProxy, "800");
        public Boolean Ind_gCredPresIBSZFM => Funcoes.IsIn(CstProxy, "810");
        public Boolean Ind_gAjusteCompet => Funcoes.IsIn(CstProxy, "811");
        public Boolean Ind_RedutorBC => Funcoes.IsIn(CstProxy, "222");

        /// <summary>
        /// The ClassTrib flags work the same way on six-digit text. 620002 is listed under both
        /// Ind_gMonoPadrao and Ind_gMonoReten, and 620004 under both Ind_gMonoPadrao and
        /// Ind_gMonoRet. A fresh instance reads as "000000", which no list here contains.
        /// </summary>
        public Boolean Ind_gCredPresOper => Funcoes.IsIn(ClassTribProxy, "000003", "000004", "410014", "410016");
        public Boolean Ind_gTribRegular => Funcoes.IsIn(ClassTribProxy, "200022", "200024", "550001", "550002", "550003", "550004", "550005", "550006", "550007", "550008", "550009", "550010", "550011", "550012", "550013", "550014", "550015", "550016", "550017", "550018", "550019", "550020", "550021");
        public Boolean Ind_gMonoPadrao => Funcoes.IsIn(ClassTribProxy, "620001", "620002", "620003", "620004");
        public Boolean Ind_gMonoReten => Funcoes.IsIn(ClassTribProxy, "620002");
        public Boolean Ind_gMonoDif => Funcoes.IsIn(ClassTribProxy, "620003");
        public Boolean Ind_gMonoRet => Funcoes.IsIn(ClassTribProxy, "620004", "620005", "620006");
        /// <summary>
        /// Combines two flags instead of reading the code itself, so its result follows the codes
        /// of Ind_gMonoReten and Ind_gMonoRet together. Changing either list changes this flag too.
        /// </summary>
        public Boolean Ind_gMonoRet_ou_Reten => Ind_gMonoReten || Ind_gMonoRet;

        #endregion
        #endregion
        #region Construtores

        /// <summary>
        /// Every field already starts at zero, so the equality checks stop each assignment and no
        /// notification is raised. DfeItem is left null.
        /// </summary>
        public DfeItemIbsCbs()
        {
            Cst                         = 0;
            ClassTrib                   = 0;
            BaseCalculo                 = decimal.Zero;
            IbsUfAliquota               = decimal.Zero;
            IbsUfValor                  = decimal.Zero;
            IbsUfDiferimentoAliquota    = decimal.Zero;
            IbsUfDiferimentoValor       = decimal.Zero;
            IbsUfReducaoAliquota        = decimal.Zero;
            IbsUfEfetivaAliquota        = decimal.Zero;
            IbsMunAliquota              = decimal.Zero;
            IbsMunValor                 = decimal.Zero;
            IbsMunDiferimentoAliquota   = decimal.Zero;
            IbsMunDiferimentoValor      = decimal.Zero;
            IbsMunReducaoAliquota       = decimal.Zero;
            IbsMunEfetivaAliquota       = decimal.Zero;
            CbsAliquota                 = decimal.Zero;
            CbsValor                    = decimal.Zero;
            CbsDiferimentoAliquota      = decimal.Zero;
            CbsDiferimentoValor         = decimal.Zero;
            CbsReducaoAliquota          = decimal.Zero;
            CbsEfetivaAliquota          = decimal.Zero;
            BaseCalculoMonoQuantidade   = decimal.Zero;
            IbsMonoAdRem                = decimal.Zero;
            IbsMonoValor                = decimal.Zero;
            CbsMonoAdRem                = decimal.Zero;
            CbsMonoValor                = decimal.Zero;
            BaseCalculoMonoRetQuantidade = decimal.Zero;
            IbsMonoRetAdRem             = decimal.Zero;
            IbsMonoRetValor             = decimal.Zero;
            CbsMonoRetAdRem             = decimal.Zero;
            CbsMonoRetValor             = decimal.Zero;
        }

        /// <summary>
        /// Copies every stored value through the setters, so each value that differs from zero
        /// raises its notification along with the derived ones. The flags and IbsValor follow from
        /// the copied codes and values without being copied. DfeItem is not copied, and a null
        /// argument fails on the first read.
        /// </summary>
        public DfeItemIbsCbs(DfeItemIbsCbs ibscbs)
        {
            // Cst and ClassTrib are copied as numbers rather than through the proxies, so the copy
            // reads back the same padded text as the source.
            Cst                         = ibscbs.Cst;
            ClassTrib                   = ibscbs.ClassTrib;
            BaseCalculo                 = ibscbs.BaseCalculo;
            IbsUfAliquota               = ibscbs.IbsUfAliquota;
            IbsUfValor                  = ibscbs.IbsUfValor;
            IbsUfDiferimentoAliquota    = ibscbs.IbsUfDiferimentoAliquota;
            IbsUfDiferimentoValor       = ibscbs.IbsUfDiferimentoValor;
            IbsUfReducaoAliquota        = ibscbs.IbsUfReducaoAliquota;
            IbsUfEfetivaAliquota        = ibscbs.IbsUfEfetivaAliquota;
            IbsMunAliquota              = ibscbs.IbsMunAliquota;
            IbsMunValor                 = ibscbs.IbsMunValor;
            IbsMunDiferimentoAliquota   = ibscbs.IbsMunDiferimentoAliquota;
            IbsMunDiferimentoValor      = ibscbs.IbsMunDiferimentoValor;
            IbsMunReducaoAliquota       = ibscbs.IbsMunReducaoAliquota;
            IbsMunEfetivaAliquota       = ibscbs.IbsMunEfetivaAliquota;
            CbsAliquota                 = ibscbs.CbsAliquota;
            CbsValor                    = ibscbs.CbsValor;
            CbsDiferimentoAliquota      = ibscbs.CbsDiferimentoAliquota;
            CbsDiferimentoValor         = ibscbs.CbsDiferimentoValor;
            CbsReducaoAliquota          = ibscbs.CbsReducaoAliquota;
            CbsEfetivaAliquota          = ibscbs.CbsEfetivaAliquota;
            BaseCalculoMonoQuantidade   = ibscbs.BaseCalculoMonoQuantidade;
            IbsMonoAdRem                = ibscbs.IbsMonoAdRem;
            IbsMonoValor                = ibscbs.IbsMonoValor;
            CbsMonoAdRem                = ibscbs.CbsMonoAdRem;
            CbsMonoValor                = ibscbs.CbsMonoValor;
            BaseCalculoMonoRetQuantidade = ibscbs.BaseCalculoMonoRetQuantidade;
            IbsMonoRetAdRem             = ibscbs.IbsMonoRetAdRem;
            IbsMonoRetValor             = ibscbs.IbsMonoRetValor;
            CbsMonoRetAdRem             = ibscbs.CbsMonoRetAdRem;
            CbsMonoRetValor             = ibscbs.CbsMonoRetValor;
        }

        #endregion
    }
}

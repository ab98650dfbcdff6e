/*
 * Holds an expense document: amount, dates, number and series, the linked group and person, and a
 * set of tax figures. Each setter follows one pattern: compare with the stored value, return early
 * if equal, otherwise store it and call Lorlaren_NotifyPropertyChanged. Setters of values shown in
 * the computed DescricaoProxy text also raise DescricaoProxy, so a bound display of that text
 * refreshes with them. No value is derived from another. The tax totals are stored as given, not
 * computed from their bases and rates.
 */
namespace Lorlaren.Core.Model;

public sealed class Despesa : ModelBase {
    /// <summary>
    /// The backing fields hold their type defaults (0, null, default DateTime) until the
    /// constructor runs the setters; since a setter only stores a value that differs, these
    /// defaults decide which constructor assignments raise notifications.
    /// </summary>
    private long _Id;
    private int _IdEmpresa;
    private GrupoDespesa _Grupo;
    private Pessoa _Pessoa;
    private long _Numero;
    private string _Serie;
    private System.DateTime _DataDocumento;
    private System.DateTime _DataVencimento;
    private decimal _Valor;
    private int _Cfop;
    private string _ChaveAcesso;
    private string _IcmsCst;
    private decimal _IcmsReducao;
    private decimal _IcmsBaseCalculo;
    private decimal _IcmsAliquota;
    private decimal _IcmsValor;
    private decimal _IcmsStBase;
    private decimal _IcmsStValor;
    private decimal _IssValor;
    private string _PisCst;
    private decimal _PisBase;
    private decimal _PisAliquota;
    private decimal _PisValor;
    private string _CofinsCst;
    private decimal _CofinsBase;
    private decimal _CofinsAliquota;
    private decimal _CofinsValor;

    /// <summary>
    /// Raises DescricaoProxy as well as Id, because the description embeds Id; the description is
    /// raised first, then the property itself.
    /// </summary>
    public long Id {
		get => _Id;
		set {
            if(_Id == value) {
				return;
			}
            _Id = value;
            Lorlaren_NotifyPropertyChanged(nameof(DescricaoProxy));
            Lorlaren_NotifyPropertyChanged(nameof(Id));
		}
	}

    public int IdEmpresa {
        get => _IdEmpresa;
        set {
            if(_IdEmpresa == value) {
                return;
            }
            _IdEmpresa = value;
            Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
        }
    }

    /// <summary>
    /// Uses static object.Equals: the same reference or two nulls count as unchanged, a null on one
    /// side counts as a change, and otherwise GrupoDespesa's own Equals decides. DescricaoProxy is
    /// raised because it reads Grupo.Nome.
    /// </summary>
    public GrupoDespesa Grupo {
        get => _Grupo;
        set {
            if(Equals(_Grupo, value)) {
                return;
            }
            _Grupo = value;
            Lorlaren_NotifyPropertyChanged(nameof(DescricaoProxy));
            Lorlaren_NotifyPropertyChanged(nameof(Grupo));
        }
    }

    /// <summary>
    /// Same equality rule as Grupo, but Pessoa is not part of DescricaoProxy, so only Pessoa is
    /// raised.
    /// </summary>
    public Pessoa Pessoa {
        get => _Pessoa;
        set {
            if(Equals(_Pessoa, value)) {
                return;
            }
            _Pessoa = value;
            Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
        }
    }

    public long Numero {
        get => _Numero;
        set {
            if(_Numero == value) {
                return;
            }
            _Numero = value;
            Lorlaren_NotifyPropertyChanged(nameof(DescricaoProxy));
            Lorlaren_NotifyPropertyChanged(nameof(Numero));
        }
    }

    /// <summary>
    /// Ordinal comparison, so a change in letter case alone stores the value and raises both
    /// notifications.
    /// </summary>
    public string Serie {
        get => _Serie;
        set {
            if(string.Equals(_Serie, value, System.StringComparison.Ordinal)) {
                return;
            }
            _Serie = value;
            Lorlaren_NotifyPropertyChanged(nameof(DescricaoProxy));
            Lorlaren_NotifyPropertyChanged(nameof(Serie));
        }
    }

    /// <summary>
    /// DateTime.Equals compares ticks only, so a value that differs only in Kind counts as
    /// unchanged and is not stored.
    /// </summary>
    public System.DateTime DataDocumento {
        get => _DataDocumento;
        set {
            if(System.DateTime.Equals(_DataDocumento, value)) {
                return;
            }
            _DataDocumento = value;
            Lorlaren_NotifyPropertyChanged(nameof(DataDocumento));
        }
    }

    /// <summary>
    /// Also raises DescricaoProxy, since the description shows this date as dd/MM/yyyy;
    /// DataDocumento does not appear there.
    /// </summary>
    public System.DateTime DataVencimento {
        get => _DataVencimento;
        set {
            if(System.DateTime.Equals(_DataVencimento, value)) {
                return;
            }
            _DataVencimento = value;
            Lorlaren_NotifyPropertyChanged(nameof(DescricaoProxy));
            Lorlaren_NotifyPropertyChanged(nameof(DataVencimento));
        }
    }

    /// <summary>
    /// decimal.Equals compares numeric value, so 1.0 and 1.00 are equal and the new scale is not
    /// stored.
    /// </summary>
    public decimal Valor {
        get => _Valor;
        set {
            if(decimal.Equals(_Valor, value)) {
                return;
            }
            _Valor = value;
            Lorlaren_NotifyPropertyChanged(nameof(DescricaoProxy));
            Lorlaren_NotifyPropertyChanged(nameof(Valor));
        }
    }

    public int Cfop {
        get => _Cfop;
        set {
            if(_Cfop == value) {
                return;
            }
            _Cfop = value;
            Lorlaren_NotifyPropertyChanged(nameof(Cfop));
        }
    }

    public string ChaveAcesso {
        get => _ChaveAcesso;
        set {
            if(string.Equals(_ChaveAcesso, value, System.StringComparison.Ordinal)) {
                return;
            }
            _ChaveAcesso = value;
            Lorlaren_NotifyPropertyChanged(nameof(ChaveAcesso));
        }
    }

    /// <summary>
    /// From here on, the Icms, IcmsSt, Iss, Pis and Cofins values are plain stored fields: none is
    /// computed from another, and each setter raises only its own name.
    /// </summary>
    public string IcmsCst {
        get => _IcmsCst;
        set {
            if(string.Equals(_IcmsCst, value, System.StringComparison.Ordinal)) {
                return;
            }
            _IcmsCst = value;
            Lorlaren_NotifyPropertyChanged(nameof(IcmsCst));
        }
    }

    public decimal IcmsReducao {
        get => _IcmsReducao;
        set {
            if(decimal.Equals(_IcmsReducao, value)) {
                return;
            }
            _IcmsReducao = value;
            Lorlaren_NotifyPropertyChanged(nameof(IcmsReducao));
        }
    }

    public decimal IcmsBaseCalculo {
        get => _IcmsBaseCalculo;
        set {
            if(decimal.Equals(_IcmsBaseCalculo, value)) {
                return;
            }
            _IcmsBaseCalculo = value;
            Lorlaren_NotifyPropertyChanged(nameof(IcmsBaseCalculo));
        }
    }

    public decimal IcmsAliquota {
        get => _IcmsAliquota;
        set {
            if(decimal.Equals(_IcmsAliquota, value)) {
                return;
            }
            _IcmsAliquota = value;
            Lorlaren_NotifyPropertyChanged(nameof(IcmsAliquota));
        }
    }

    public decimal IcmsValor {
        get => _IcmsValor;
        set {
            if(decimal.Equals(_IcmsValor, value)) {
                return;
            }
            _IcmsValor = value;
            Lorlaren_NotifyPropertyChanged(nameof(IcmsValor));
        }
    }

    public decimal IcmsStBase {
        get => _IcmsStBase;
        set {
            if(decimal.Equals(_IcmsStBase, value)) {
                return;
            }
            _IcmsStBase = value;
            Lorlaren_NotifyPropertyChanged(nameof(IcmsStBase));
        }
    }

    public decimal IcmsStValor {
        get => _IcmsStValor;
        set {
            if(decimal.Equals(_IcmsStValor, value)) {
                return;
            }
            _IcmsStValor = value;
            Lorlaren_NotifyPropertyChanged(nameof(IcmsStValor));
        }
    }

    public decimal IssValor {
        get => _IssValor;
        set {
            if(decimal.Equals(_IssValor, value)) {
                return;
            }
            _IssValor = value;
            Lorlaren_NotifyPropertyChanged(nameof(IssValor));
        }
    }

    public string PisCst {
        get => _PisCst;
        set {
            if(string.Equals(_PisCst, value, System.StringComparison.Ordinal)) {
                return;
            }
            _PisCst = value;
            Lorlaren_NotifyPropertyChanged(nameof(PisCst));
        }
    }

    public decimal PisBase {
        get => _PisBase;
        set {
            if(decimal.Equals(_PisBase, value)) {
                return;
            }
            _PisBase = value;
            Lorlaren_NotifyPropertyChanged(nameof(PisBase));
        }
    }

    public decimal PisAliquota {
        get => _PisAliquota;
        set {
            if(decimal.Equals(_PisAliquota, value)) {
                return;
            }
            _PisAliquota = value;
            Lorlaren_NotifyPropertyChanged(nameof(PisAliquota));
        }
    }

    public decimal PisValor {
        get => _PisValor;
        set {
            if(decimal.Equals(_PisValor, value)) {
                return;
            }
            _PisValor = value;
            Lorlaren_NotifyPropertyChanged(nameof(PisValor));
        }
    }

    public string CofinsCst {
        get => _CofinsCst;
        set {
            if(string.Equals(_CofinsCst, value, System.StringComparison.Ordinal)) {
                return;
            }
            _CofinsCst = value;
            Lorlaren_NotifyPropertyChanged(nameof(CofinsCst));
        }
    }

    public decimal CofinsBase {
        get => _CofinsBase;
        set {
            if(decimal.Equals(_CofinsBase, value)) {
                return;
            }
            _CofinsBase = value;
            Lorlaren_NotifyPropertyChanged(nameof(CofinsBase));
        }
    }

    public decimal CofinsAliquota {
        get => _CofinsAliquota;
        set {
            if(decimal.Equals(_CofinsAliquota, value)) {
                return;
            }
            _CofinsAliquota = value;
            Lorlaren_NotifyPropertyChanged(nameof(CofinsAliquota));
        }
    }

    public decimal CofinsValor {
        get => _CofinsValor;
        set {
            if(decimal.Equals(_CofinsValor, value)) {
                return;
            }
            _CofinsValor = value;
            Lorlaren_NotifyPropertyChanged(nameof(CofinsValor));
        }
    }

    /// <summary>
    /// Computed on every read and never stored. Id and Numero use N0, which adds group separators
    /// and no decimals. The due date uses dd/MM/yyyy. Valor uses C2, the current culture's currency
    /// format with two decimals, placed after the literal "R$ ". Grupo must be non-null, or reading
    /// this throws NullReferenceException. The setters of Id, Grupo, Numero, Serie, DataVencimento
    /// and Valor raise its change.
    /// </summary>
    public string DescricaoProxy => $"#{Id:N0} - {Grupo.Nome} vencimento {DataVencimento:dd/MM/yyyy} no {Numero:N0} série {Serie} no valor de R$ {Valor:C2}";

    /// <summary>
    /// Assigns through the setters, so only values that differ from the field defaults are stored
    /// and notified. Id, IdEmpresa, Numero, Cfop and the decimals keep their zero defaults without
    /// raising anything. The empty strings, the new Pessoa and GrupoDespesa, and both dates do
    /// raise.
    /// </summary>
    public Despesa() {
        Id = 0;
        IdEmpresa = 0;
        // Pessoa and Grupo start as new instances rather than null, so DescricaoProxy can read
        // Grupo.Nome right after construction.
        Pessoa = new();
        Grupo = new();
        Numero = 0;
        Serie = string.Empty;
        // DateTime.Now is read twice, so the two dates can differ by the time between the reads;
        // both carry the time of day and Local kind.
        DataDocumento = System.DateTime.Now;
        DataVencimento = System.DateTime.Now;
        Valor = decimal.Zero;
        Cfop = 0;
        ChaveAcesso = string.Empty;
        IcmsCst = string.Empty;
        IcmsReducao = decimal.Zero;
        IcmsBaseCalculo = decimal.Zero;
        IcmsAliquota = decimal.Zero;
        IcmsValor = decimal.Zero;
        IcmsStBase = decimal.Zero;
        IcmsStValor = decimal.Zero;
        IssValor = decimal.Zero;
        PisCst = string.Empty;
        PisBase = decimal.Zero;
        PisAliquota = decimal.Zero;
        PisValor = decimal.Zero;
        CofinsCst = string.Empty;
        CofinsBase = decimal.Zero;
        CofinsAliquota = decimal.Zero;
        CofinsValor = decimal.Zero;
    }
}

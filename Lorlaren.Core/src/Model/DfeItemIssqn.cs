/*
 * Holds the ISSQN service-tax values of one invoice item as properties that raise change
 * notifications. Each setter compares the incoming value with its backing field and returns early
 * when they are equal. Otherwise it stores the value and raises a notification named after the
 * property. Setters for values that IsPreenchido reads raise an IsPreenchido notification first,
 * so listeners re-read that computed flag. The parameterless constructor seeds defaults through
 * these same setters, and the copy constructor rebuilds another instance field by field, sharing
 * its DfeItem reference.
 */
using Newtonsoft.Json;
using Lorlaren.Tools;
using System;


namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Tabela relacionada aos produtos ou serviços de uma nota fiscal de serviço
    /// </summary>
    public sealed class DfeItemIssqn : ModelBase, IObjetoPreenchido
    {
        /// <summary>
        /// Before any constructor body runs, these backing fields hold CLR defaults (null, 0,
        /// false, the enum's zero value). That decides which constructor assignments count as
        /// changes and raise notifications.
        /// </summary>
        private DfeItem _DfeItem;
        private decimal _BaseCalculoDeducaoValor;
        private decimal _BaseCalculo;
        private decimal _Aliquota;
        private decimal _ValorIssqn;
        private long _IbgeMunicipioGerador;
        private string _ItemListaServico;
        private decimal _DescontoIncondicionadoValor;
        private decimal _DescontoCondicionadoValor;
        private decimal _RetencaoIssValor;
        private decimal _OutrasRetencoes;
        private DfeIndicadorISS _IndicadorIss;
        private string _CodigoServicoMunicipio;
        private long _IbgeMunicipioIncidencia;
        private int _PaisServico;
        private string _NumeroProcesso;
        private bool _IndicadorIncentivoFiscal;


        /// <summary>
        /// Nota Fiscal de Serviço com a qual o item está ligado
        /// </summary>
        [JsonIgnore]
        public DfeItem DfeItem
        {
            get => _DfeItem;
            set
            {
                // The static object.Equals treats two nulls as equal and otherwise defers to
                // DfeItem's own Equals. Assigning the same parent again, or null over null, raises
                // nothing. IsPreenchido does not read this link, so no IsPreenchido notification
                // is sent.
                if (Equals(_DfeItem, value)) return;
                _DfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        /// <summary>
        /// Valor de dedução para redução da base de cálculo
        /// </summary>
        public decimal BaseCalculoDeducaoValor
        {
            get => _BaseCalculoDeducaoValor;
            set
            {
                // Decimal equality is numeric, so 1.0m replacing 1.00m is treated as no change and
                // raises nothing, even though the stored scale would differ.
                if (decimal.Equals(_BaseCalculoDeducaoValor, value)) return;
                _BaseCalculoDeducaoValor = value;
                // IsPreenchido tests this value with > 0. Setting 0 to 0.01m can flip it from
                // false to true, so its notification goes out alongside this property's own.
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(BaseCalculoDeducaoValor));
            }
        }

        /// <summary>
        /// Base de cálculo do ISSQN
        /// </summary>
        public decimal BaseCalculo
        {
            get => _BaseCalculo;

            set
            {
                if (decimal.Equals(_BaseCalculo, value)) return;
                _BaseCalculo = value;
                // With every other field empty, BaseCalculo going from 0 to 150.00m turns
                // IsPreenchido true, and going back to 0 turns it false again. Negative values
                // never count as filled.
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(BaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do ISSQN
        /// </summary>
        public decimal Aliquota
        {
            get => _Aliquota;
            set
            {
                if (decimal.Equals(_Aliquota, value)) return;
                _Aliquota = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Aliquota));
            }
        }

        /// <summary>
        /// Valor do ISSQN
        /// </summary>
        public decimal ValorIssqn
        {
            get => _ValorIssqn;
            set
            {
                if (decimal.Equals(_ValorIssqn, value)) return;
                _ValorIssqn = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorIssqn));
            }
        }

        /// <summary>
        /// Código do município relativo a prestação do serviço
        /// </summary>
        public long IbgeMunicipioGerador
        {
            get => _IbgeMunicipioGerador;
            set
            {
                // Plain long comparison. IsPreenchido only counts codes above zero, so 0 or a
                // negative code leaves this field counted as empty.
                if (_IbgeMunicipioGerador == value) return;
                _IbgeMunicipioGerador = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(IbgeMunicipioGerador));
            }
        }

        /// <summary>
        /// Item da lista de serviços de acordo com a lei 116
        /// </summary>
        public string ItemListaServico
        {
            get => _ItemListaServico;
            set
            {
                // Ordinal comparison is case-sensitive and treats null and string.Empty as
                // different. Switching between them is a real change and notifies.
                if (string.Equals(_ItemListaServico, value, StringComparison.Ordinal)) return;
                _ItemListaServico = value;
                // Unlike the numeric fields, IsPreenchido tests this string with the IsNotNull
                // extension from Lorlaren.Tools, not with a comparison to zero.
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(ItemListaServico));
            }
        }

        /// <summary>
        /// Desconto padrão do ISSQN
        /// </summary>
        public decimal DescontoIncondicionadoValor
        {
            get => _DescontoIncondicionadoValor;
            set
            {
                if (decimal.Equals(_DescontoIncondicionadoValor, value)) return;
                _DescontoIncondicionadoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(DescontoIncondicionadoValor));
            }
        }

        /// <summary>
        /// Desconto do ISSQN exclusivo do emissor
        /// </summary>
        public decimal DescontoCondicionadoValor
        {
            get => _DescontoCondicionadoValor;
            set
            {
                if (decimal.Equals(_DescontoCondicionadoValor, value)) return;
                _DescontoCondicionadoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(DescontoCondicionadoValor));
            }
        }

        /// <summary>
        /// Retenção do ISSQN
        /// </summary>
        public decimal RetencaoIssValor
        {
            get => _RetencaoIssValor;
            set
            {
                if (decimal.Equals(_RetencaoIssValor, value)) return;
                _RetencaoIssValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(RetencaoIssValor));
            }
        }

        /// <summary>
        /// Outras retenções do ISSQN
        /// </summary>
        public decimal OutrasRetencoes
        {
            get => _OutrasRetencoes;
            set
            {
                if (decimal.Equals(_OutrasRetencoes, value)) return;
                _OutrasRetencoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(OutrasRetencoes));
            }
        }

        /// <summary>
        /// Indicador da exigibilidade do ISSQN
        /// </summary>
        public DfeIndicadorISS IndicadorIss
        {
            get => _IndicadorIss;
            set
            {
                // IsPreenchido does not read IndicadorIss, so only the property's own notification
                // fires. The same holds for CodigoServicoMunicipio, IbgeMunicipioIncidencia,
                // PaisServico and IndicadorIncentivoFiscal below. Changing only these leaves
                // IsPreenchido unaffected.
                if (_IndicadorIss == value) return;
                _IndicadorIss = value;
                Lorlaren_NotifyPropertyChanged(nameof(IndicadorIss));
            }
        }

        /// <summary>
        /// Código do serviço registrado no município de prestação do serviço
        /// </summary>
        public string CodigoServicoMunicipio
        {
            get => _CodigoServicoMunicipio;
            set
            {
                if (string.Equals(_CodigoServicoMunicipio, value, StringComparison.Ordinal)) return;
                _CodigoServicoMunicipio = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoServicoMunicipio));
            }
        }

        /// <summary>
        /// Código do município onde serão devidos os tributos
        /// </summary>
        public long IbgeMunicipioIncidencia
        {
            get => _IbgeMunicipioIncidencia;
            set
            {
                if (_IbgeMunicipioIncidencia == value) return;
                _IbgeMunicipioIncidencia = value;
                Lorlaren_NotifyPropertyChanged(nameof(IbgeMunicipioIncidencia));
            }
        }

        /// <summary>
        /// País da prestação dos serviços (deixar 1058 para o Brasil)
        /// </summary>
        public int PaisServico
        {
            get => _PaisServico;
            set
            {
                if (_PaisServico == value) return;
                _PaisServico = value;
                Lorlaren_NotifyPropertyChanged(nameof(PaisServico));
            }
        }

        /// <summary>
        /// Número do processo
        /// </summary>
        public string NumeroProcesso
        {
            get => _NumeroProcesso;
            set
            {
                if (string.Equals(_NumeroProcesso, value, StringComparison.Ordinal)) return;
                _NumeroProcesso = value;
                // NumeroProcesso is the last term of IsPreenchido's OR chain and, like
                // ItemListaServico, is tested with IsNotNull. The chain stops at the first true
                // term, so one filled field is enough for the whole flag to be true.
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(NumeroProcesso));
            }
        }

        /// <summary>
        /// Indicador de incentivo fiscal
        /// </summary>
        public bool IndicadorIncentivoFiscal
        {
            get => _IndicadorIncentivoFiscal;
            set
            {
                if (_IndicadorIncentivoFiscal == value) return;
                _IndicadorIncentivoFiscal = value;
                Lorlaren_NotifyPropertyChanged(nameof(IndicadorIncentivoFiscal));
            }
        }

        /// <summary>
        /// Diz se o objeto está preenchido
        /// </summary>
        public bool IsPreenchido => BaseCalculoDeducaoValor > 0 ||
                                    BaseCalculo > 0 ||
                                    Aliquota > 0 ||
                                    ValorIssqn > 0 ||
                                    IbgeMunicipioGerador > 0 ||
                                    ItemListaServico.IsNotNull() ||
                                    DescontoIncondicionadoValor > 0 ||
                                    DescontoCondicionadoValor > 0 ||
                                    RetencaoIssValor > 0 ||
                                    OutrasRetencoes > 0 ||
                                    NumeroProcesso.IsNotNull();


        /// <summary>
        /// Construtor vazio para tabela relana a produto de uma nota fiscal de serviço
        /// </summary>
        public DfeItemIssqn()
        {
            // Assignments equal to the field's CLR default return early and notify nothing: null
            // for DfeItem, 0 for every decimal and long, false for the boolean. Only values that
            // differ from those defaults are stored with notification. These are the string.Empty
            // values replacing null and PaisServico's 1058. After construction every numeric test
            // in IsPreenchido is false, so the flag rests on what IsNotNull reports for the two
            // empty strings.
            DfeItem = null;                            //  1 lnk_destination   
            BaseCalculoDeducaoValor = 0.0m;            //2 - fl_double 	
            BaseCalculo = 0.0m;                        //3 - fl_double 	
            Aliquota = 0.0m;                           //4 - fl_double 	
            ValorIssqn = 0.0m;                         //5 - fl_double 	
            IbgeMunicipioGerador = 0;                  //6 - fl_int 	
            // This replaces the null default with an empty string, so reading ItemListaServico
            // right after construction returns an empty string rather than null.
            ItemListaServico = string.Empty;           //7 - fl_varchar (6)	
            DescontoIncondicionadoValor = 0.0m;        //8 - fl_double 	
            DescontoCondicionadoValor = 0.0m;          //9 - fl_double 	
            RetencaoIssValor = 0.0m;                   //10 - fl_double 	
            OutrasRetencoes = 0.0m;                    //11 - fl_double 	
            // Whether this assignment notifies depends on whether NaoIncidencia equals the enum's
            // zero value. Either way the field ends up holding NaoIncidencia.
            IndicadorIss = DfeIndicadorISS.NaoIncidencia;  //12 - fl_int 
            CodigoServicoMunicipio = string.Empty;     //13 - fl_varchar (20)
            IbgeMunicipioIncidencia = 0;               //14 - fl_int 	
            // 1058 is the value the property's own summary prescribes for Brazil. It is the only
            // non-zero numeric default here.
            PaisServico = 1058;                        //15 - fl_int 	
            NumeroProcesso = string.Empty;             //16 - fl_varchar (30)
            IndicadorIncentivoFiscal = false;          //17 - fl_boolean
        }

        /// <summary>
        /// Cria um novo objeto para item de uma nota fiscal de serviço, copiando os dados de outro objeto
        /// </summary>
        public DfeItemIssqn(DfeItemIssqn issqn)
        {
            // Passing null throws NullReferenceException on this first read, before any field of
            // the new object is set. The parent link is copied as a reference, so the copy and the
            // source point at the same DfeItem object. Changes made through one are visible
            // through the other.
            this.DfeItem = issqn.DfeItem;                               //1 lnk_destination
            this.BaseCalculoDeducaoValor = issqn.BaseCalculoDeducaoValor;     //2 - fl_double 	
            this.BaseCalculo = issqn.BaseCalculo;                       //3 - fl_double 	
            this.Aliquota = issqn.Aliquota;                             //4 - fl_double 	
            this.ValorIssqn = issqn.ValorIssqn;                         //5 - fl_double 	
            this.IbgeMunicipioGerador = issqn.IbgeMunicipioGerador;     //6 - fl_int 	
            // Strings are immutable in .NET, so sharing the source's string references behaves the
            // same as copying their contents.
            this.ItemListaServico = issqn.ItemListaServico;             //7 - fl_varchar (6)	
            this.DescontoIncondicionadoValor = issqn.DescontoIncondicionadoValor; //8 - fl_double 	
            this.DescontoCondicionadoValor = issqn.DescontoCondicionadoValor;     //9 - fl_double 	
            this.RetencaoIssValor = issqn.RetencaoIssValor;             //10 - fl_double 	
            this.OutrasRetencoes = issqn.OutrasRetencoes;               //11 - fl_double 	
            // Every value goes through its setter onto a freshly defaulted object. Each value that
            // differs from the CLR default raises notifications here, just as in the parameterless
            // constructor.
            this.IndicadorIss = issqn.IndicadorIss;                     //12 - fl_int 
            this.CodigoServicoMunicipio = issqn.CodigoServicoMunicipio; //13 - fl_varchar (20)
            this.IbgeMunicipioIncidencia = issqn.IbgeMunicipioIncidencia;  //14 - fl_int 	
            this.PaisServico = issqn.PaisServico;                       //15 - fl_int 	
            this.NumeroProcesso = issqn.NumeroProcesso;                 //16 - fl_varchar (30)
            // The copy then holds exactly the source's values, so its IsPreenchido result matches
            // the source's.
            this.IndicadorIncentivoFiscal = issqn.IndicadorIncentivoFiscal; //17 - fl_boolean
        }
    }
}

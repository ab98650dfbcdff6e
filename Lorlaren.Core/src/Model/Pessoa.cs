/*
 * Holds a Pessoa registration record as a change-notifying model on ModelBase: role flags, tax and
 * identity data, contact fields, linked representante and vendedor, and lists of addresses,
 * phones, supplied products and authorized people. Each setter returns early when the new value
 * equals the stored one and otherwise stores it and calls Lorlaren_NotifyPropertyChanged.
 * Read-only properties such as IsAtivo, IsPessoaFisica, IsComissionado, AutorizadosAtivos,
 * TelefonesString and the three address lookups are recomputed on each read. The setters they
 * depend on therefore also raise their names. The constructor gives every field except Autorizados
 * a default through its setter.
 */
using System.Linq;
using System.Collections.Generic;
using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// <para>
    /// Classe que representa uma pessoa.</para>
    /// </summary>
    public class Pessoa : ModelBase
    {
        #region [ Atributos ]

        private long id;
        private int? idEmpresa;
        private GrupoPessoa grupo;
        private StatusPessoa status;
        private bool isCliente;
        private bool isFuncionario;
        private bool isVendedor;
        private bool isFornecedor;
        private bool isTransportadora;
        private bool isRepresentante;
        private bool isMotorista;
        private TipoPessoa tipoPessoa;
        private RegimeTributario regimeTributario;
        private string cnpj;
        private string inscricaoEstadual;
        private string razaoSocial;
        private string nomeFantasia;
        private ContribuinteIcms contribuinteIcms;
        private Pessoa representante;
        private Pessoa vendedor;
        private decimal limiteFinanceiro;
        private string observacao;
        private decimal comissao;
        private string email;
        private string codigoExterno;
        private DateTime? dataNascimento;
        private DateTime? dataEntregaCartao;
        private List<PessoaEndereco> enderecos;
        private List<Telefone> telefones;
        private List<ProdutoFornecedor> produtosFornecidos;
        private List<PessoaAutorizado> autorizados;
        private PessoaFoto foto;
        private Lgpd lgpd;
        private bool isSomenteAVista;
        private int idEmpresaComissao;
        private Indicacao indicacao;

        #endregion [ Atributos ]

        #region [ Propriedades ]

        public long Id
        {
            get
            {
                return id;
            }

            set
            {
                // Value types and strings compare by value in these setters, so reassigning the
                // same Id is a no-op and raises no PropertyChanged.
                if (id == value)
                {
                    return;
                }

                id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        public int? IdEmpresa
        {
            get
            {
                return idEmpresa;
            }

            set
            {
                // Lifted == on int?: null equals null and never equals a number, so going from
                // null to 0 is a real change.
                if (idEmpresa == value)
                {
                    return;
                }

                idEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        /// <summary>
        /// <para>
        /// Grupo da pessoa</para>
        /// </summary>
        public GrupoPessoa Grupo
        {
            get
            {
                return grupo;
            }

            set
            {
                // object.Equals defers to GrupoPessoa's Equals when the stored value is non-null,
                // so an equal but distinct instance counts as unchanged and the old instance is
                // kept.
                if (object.Equals(grupo, value))
                {
                    return;
                }

                grupo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Grupo));
            }
        }

        /// <summary>
        /// <para>
        /// Status da pessoa</para>
        /// </summary>
        public StatusPessoa Status
        {
            get
            {
                return status;
            }

            set
            {
                if (status == value)
                {
                    return;
                }

                status = value;

                // IsAtivo is computed from Status, so its listeners are told before Status itself.
                Lorlaren_NotifyPropertyChanged(nameof(IsAtivo));
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// <para>
        /// Campo Responsável por informar se a pessoa é cliente ou não</para>
        /// </summary>
        public bool IsCliente
        {
            get
            {
                return isCliente;
            }

            set
            {
                if (isCliente == value)
                {
                    return;
                }

                isCliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsCliente));
            }
        }

        /// <summary>
        /// <para>
        /// Campo Responsável por informar se a pessoa é funcionario ou não</para>
        /// </summary>
        public bool IsFuncionario
        {
            get
            {
                return isFuncionario;
            }

            set
            {
                if (isFuncionario == value)
                {
                    return;
                }

                isFuncionario = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsFuncionario));
            }
        }

        /// <summary>
        /// <para>
        /// Responsável por informar se a pessoa é vendedor ou não</para>
        /// </summary>
        public bool IsVendedor
        {
            get
            {
                return isVendedor;
            }

            set
            {
                if (isVendedor == value)
                {
                    return;
                }

                isVendedor = value;

                // IsComissionado reads IsVendedor, so a change here must refresh it.
                Lorlaren_NotifyPropertyChanged(nameof(IsComissionado));
                Lorlaren_NotifyPropertyChanged(nameof(IsVendedor));
            }
        }

        /// <summary>
        /// <para>
        /// Responsável por informar se a pessoa é fornecedor ou não</para>
        /// </summary>
        public bool IsFornecedor
        {
            get
            {
                return isFornecedor;
            }

            set
            {
                if (isFornecedor == value)
                {
                    return;
                }

                isFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsFornecedor));
            }
        }

        /// <summary>
        /// <para>
        /// Responsável por informar se a pessoa é transportadora ou não</para>
        /// </summary>
        public bool IsTransportadora
        {
            get
            {
                return isTransportadora;
            }

            set
            {
                if (isTransportadora == value)
                {
                    return;
                }

                isTransportadora = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsTransportadora));
            }
        }

        /// <summary>
        /// <para>
        /// Responsável por informar se a pessoa é Representante ou não</para>
        /// </summary>
        public bool IsRepresentante
        {
            get
            {
                return isRepresentante;
            }

            set
            {
                if (isRepresentante == value)
                {
                    return;
                }

                isRepresentante = value;

                // Same dependency as in IsVendedor: IsComissionado is true when either flag is
                // set.
                Lorlaren_NotifyPropertyChanged(nameof(IsComissionado));
                Lorlaren_NotifyPropertyChanged(nameof(IsRepresentante));
            }
        }

        /// <summary>
        /// <para>
        /// Responsável por informar se a pessoa é Motorista ou não</para>
        /// </summary>
        public bool IsMotorista
        {
            get
            {
                return isMotorista;
            }

            set
            {
                if (isMotorista == value)
                {
                    return;
                }

                isMotorista = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsMotorista));
            }
        }

        /// <summary>
        /// <para>
        /// Armazenar se a pessoa é fisica ou juridica</para>
        /// </summary>
        public TipoPessoa TipoPessoa
        {
            get
            {
                return tipoPessoa;
            }

            set
            {
                if (tipoPessoa == value)
                {
                    return;
                }

                tipoPessoa = value;

                // IsPessoaFisica compares TipoPessoa with Fisica, so it is re-announced with every
                // type change.
                Lorlaren_NotifyPropertyChanged(nameof(IsPessoaFisica));
                Lorlaren_NotifyPropertyChanged(nameof(TipoPessoa));
            }
        }

        /// <summary>
        /// <para>
        /// Regime tributario da pessoa</para>
        /// </summary>
        public RegimeTributario RegimeTributario
        {
            get
            {
                return regimeTributario;
            }

            set
            {
                if (regimeTributario == value)
                {
                    return;
                }

                regimeTributario = value;
                Lorlaren_NotifyPropertyChanged(nameof(RegimeTributario));
            }
        }

        /// <summary>
        /// <para>
        /// Cnpj</para>
        /// </summary>
        public string Cnpj
        {
            get
            {
                return cnpj;
            }

            set
            {
                // String == compares content, so an equal string from another source raises
                // nothing, while null and empty string count as different values.
                if (cnpj == value)
                {
                    return;
                }

                cnpj = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cnpj));
            }
        }

        /// <summary>
        /// <para>
        /// Inscricao Estadual</para>
        /// </summary>
        public string InscricaoEstadual
        {
            get
            {
                return inscricaoEstadual;
            }

            set
            {
                if (inscricaoEstadual == value)
                {
                    return;
                }

                inscricaoEstadual = value;
                Lorlaren_NotifyPropertyChanged(nameof(InscricaoEstadual));
            }
        }

        /// <summary>
        /// <para>
        /// Razao Social / Nome</para>
        /// </summary>
        public string RazaoSocial
        {
            get
            {
                return razaoSocial;
            }

            set
            {
                if (razaoSocial == value)
                {
                    return;
                }

                razaoSocial = value;
                Lorlaren_NotifyPropertyChanged(nameof(RazaoSocial));
            }
        }

        /// <summary>
        /// <para>
        /// Nome fantazia</para>
        /// </summary>
        public string NomeFantasia
        {
            get
            {
                return nomeFantasia;
            }

            set
            {
                if (nomeFantasia == value)
                {
                    return;
                }

                nomeFantasia = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeFantasia));
            }
        }

        /// <summary>
        /// <para>
        /// Indicador de contribuinte do ICMS</para>
        /// </summary>
        public ContribuinteIcms ContribuinteIcms
        {
            get
            {
                return contribuinteIcms;
            }

            set
            {
                if (contribuinteIcms == value)
                {
                    return;
                }

                contribuinteIcms = value;
                Lorlaren_NotifyPropertyChanged(nameof(ContribuinteIcms));
            }
        }

        /// <summary>
        /// <para>
        /// Representante da pessoa</para>
        /// </summary>
        public Pessoa Representante
        {
            get
            {
                return representante;
            }

            set
            {
                // The given Pessoa reference itself is stored, not a copy, so later edits to that
                // Pessoa are visible through Representante.
                if (object.Equals(representante, value))
                {
                    return;
                }

                representante = value;
                Lorlaren_NotifyPropertyChanged(nameof(Representante));
            }
        }

        /// <summary>
        /// <para>
        /// Vendedor da pessoa</para>
        /// </summary>
        public Pessoa Vendedor
        {
            get
            {
                return vendedor;
            }

            set
            {
                if (object.Equals(vendedor, value))
                {
                    return;
                }

                vendedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Vendedor));
            }
        }

        /// <summary>
        /// <para>
        /// Informar o limite de crédito do cliente</para>
        /// </summary>
        public decimal LimiteFinanceiro
        {
            get
            {
                return limiteFinanceiro;
            }

            set
            {
                if (limiteFinanceiro == value)
                {
                    return;
                }

                limiteFinanceiro = value;
                Lorlaren_NotifyPropertyChanged(nameof(LimiteFinanceiro));
            }
        }

        /// <summary>
        /// <para>
        /// Observacao</para>
        /// </summary>
        public string Observacao
        {
            get
            {
                return observacao;
            }

            set
            {
                if (observacao == value)
                {
                    return;
                }

                observacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        /// <summary>
        /// <para>
        /// comissao</para>
        /// <para>
        /// Valor da comissao do vendedor </para>
        /// </summary>
        public decimal Comissao
        {
            get
            {
                return comissao;
            }

            set
            {
                if (comissao == value)
                {
                    return;
                }

                comissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Comissao));
            }
        }

        /// <summary>
        /// <para>
        /// Email</para>
        /// </summary>
        public string Email
        {
            get
            {
                return email;
            }

            set
            {
                if (email == value)
                {
                    return;
                }

                email = value;
                Lorlaren_NotifyPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// Codigo da pessoa em um sistema externo
        /// </summary>
        public string CodigoExterno
        {
            get
            {
                return codigoExterno;
            }

            set
            {
                if (codigoExterno == value)
                {
                    return;
                }

                codigoExterno = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoExterno));
            }
        }

        /// <summary>
        /// <para>
        /// Data Nascimento</para>
        /// </summary>
        public DateTime? DataNascimento
        {
            get
            {
                return dataNascimento;
            }

            set
            {
                if (dataNascimento == value)
                {
                    return;
                }

                dataNascimento = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataNascimento));
            }
        }

        /// <summary>
        /// <para>
        /// Data em que foi entregue o cartao fidelidade para o cliente</para>
        /// </summary>
        public DateTime? DataEntregaCartao
        {
            get
            {
                return dataEntregaCartao;
            }

            set
            {
                if (dataEntregaCartao == value)
                {
                    return;
                }

                dataEntregaCartao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataEntregaCartao));
            }
        }

        /// <summary>
        /// Lista de endereco da pessoa
        /// </summary>
        public List<PessoaEndereco> Enderecos
        {
            get
            {
                return enderecos;
            }

            set
            {
                // == on a List compares references, so only assigning a different list instance
                // counts as a change; Add or Remove on the current list raises nothing, not even
                // for the derived address properties.
                if (enderecos == value)
                {
                    return;
                }

                enderecos = value;

                // These three lookups read Enderecos, so replacing the list refreshes them before
                // Enderecos itself is announced.
                Lorlaren_NotifyPropertyChanged(nameof(EnderecoPrincipal));
                Lorlaren_NotifyPropertyChanged(nameof(EnderecoCobranca));
                Lorlaren_NotifyPropertyChanged(nameof(EnderecoEntrega));
                Lorlaren_NotifyPropertyChanged(nameof(Enderecos));
            }
        }

        /// <summary>
        /// Lista de telefones da pessoa
        /// </summary>
        public List<Telefone> Telefones
        {
            get
            {
                return telefones;
            }

            set
            {
                if (telefones == value)
                {
                    return;
                }

                telefones = value;

                // TelefonesString is built from this list, so it is refreshed with it.
                Lorlaren_NotifyPropertyChanged(nameof(TelefonesString));
                Lorlaren_NotifyPropertyChanged(nameof(Telefones));
            }
        }

        public bool IsAtivo
        {
            get
            {
                return Status == StatusPessoa.Ativo;
            }
        }

        /// <summary>
        /// No backing field; its notification comes from the TipoPessoa setter.
        /// </summary>
        public bool IsPessoaFisica
        {
            get
            {
                return TipoPessoa == TipoPessoa.Fisica;
            }
        }

        public List<ProdutoFornecedor> ProdutosFornecidos
        {
            get
            {
                return produtosFornecidos;
            }

            set
            {
                if (produtosFornecidos == value)
                {
                    return;
                }

                produtosFornecidos = value;
                // No derived property depends on this list, so only its own name is raised.
                Lorlaren_NotifyPropertyChanged(nameof(ProdutosFornecidos));
            }
        }

        public List<PessoaAutorizado> Autorizados
        {
            get
            {
                return autorizados;
            }

            set
            {
                if (autorizados == value)
                {
                    return;
                }

                autorizados = value;

                // AutorizadosAtivos filters this list, so replacing the list refreshes it too.
                Lorlaren_NotifyPropertyChanged(nameof(AutorizadosAtivos));
                Lorlaren_NotifyPropertyChanged(nameof(Autorizados));
            }
        }

        public List<PessoaAutorizado> AutorizadosAtivos
        {
            get
            {
                // The constructor never assigns Autorizados, so on a new Pessoa this is null and
                // the guard below returns an empty list instead of throwing.
                var relacoes = this.Autorizados;

                if (relacoes is null || !relacoes.Any())
                {
                    // A fresh list on each call, so callers may add to the result without touching
                    // Autorizados.
                    return new List<PessoaAutorizado>();
                }

                // FindAll copies matches into a new List, e.g. three entries with one Ativo give a
                // one-item list; the entries are the same objects held in Autorizados.
                return this.Autorizados.FindAll(a => a.Status == AtivoInativo.Ativo);
            }
        }

        /// <summary>
        /// No backing field; IsVendedor and IsRepresentante raise its name when they change.
        /// </summary>
        public bool IsComissionado
        {
            get
            {
                return this.IsVendedor || this.IsRepresentante;
            }
        }

        public string TelefonesString
        {
            get
            {
                // Each number is formatted by the FormatoTelefone extension and followed by " /",
                // so phones A and B give "A /B /" before trimming; Telefones must be non-null.
                var retorno = string.Empty;
                foreach (var tel in this.Telefones)
                {
                    retorno += tel.Numero.FormatoTelefone() + " /";
                }

                // When the IsNull extension check passes, the last two characters, the trailing "
                // /", are cut, turning "A /B /" into "A /B".
                if (!retorno.IsNull())
                {
                    retorno = retorno.Substring(0, retorno.Length - 2);
                }

                return retorno;
            }
        }

        /// <summary>
        /// Recomputed on every read by scanning Enderecos, so item edits in the list take effect on
        /// the next read even though they raise no notification.
        /// </summary>
        public PessoaEndereco EnderecoPrincipal
        {
            get
            {
                // List.Find returns the first Padrao address in list order, or null when there is
                // none; Enderecos must be non-null.
                return Enderecos.Find(end => end.Tipo == TipoEndereco.Padrao);
            }
        }

        public PessoaEndereco EnderecoCobranca
        {
            get
            {
                // Falls back to EnderecoPrincipal when no Cobranca address exists, so with only a
                // Padrao address both return the same object, and with neither the result is null.
                return Enderecos.Find(e => e.Tipo == TipoEndereco.Cobranca) ?? this.EnderecoPrincipal;
            }
        }

        public PessoaEndereco EnderecoEntrega
        {
            get
            {
                // Same fallback as EnderecoCobranca, using the Entrega type.
                return Enderecos.Find(e => e.Tipo == TipoEndereco.Entrega) ?? this.EnderecoPrincipal;
            }
        }

        public PessoaFoto Foto
        {
            get
            {
                return foto;
            }

            set
            {
                if (object.Equals(foto, value))
                {
                    return;
                }

                foto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Foto));
            }
        }

        public Lgpd Lgpd
        {
            get
            {
                return lgpd;
            }

            set
            {
                if (lgpd == value)
                {
                    return;
                }

                lgpd = value;
                Lorlaren_NotifyPropertyChanged(nameof(Lgpd));
            }
        }

        public bool IsSomenteAVista
        {
            get
            {
                return isSomenteAVista;
            }

            set
            {
                if (isSomenteAVista == value)
                {
                    return;
                }

                isSomenteAVista = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsSomenteAVista));
            }
        }

        public int IdEmpresaComissao
        {
            get
            {
                return idEmpresaComissao;
            }

            set
            {
                if (idEmpresaComissao == value)
                {
                    return;
                }

                idEmpresaComissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresaComissao));
            }
        }

        public Indicacao Indicacao
        {
            get
            {
                return indicacao;
            }

            set
            {
                if (object.Equals(indicacao, value))
                {
                    return;
                }

                indicacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Indicacao));
            }
        }
        #endregion [ Propriedades ]

        #region [ Construtor ]

        /// <summary>
        /// <para>
        /// Construtor da classe.</para>
        /// </summary>
        public Pessoa()
            : base()
        {
            // Defaults pass through the setters; those equal to the field's initial value (Id 0,
            // null IdEmpresa, false flags, zero amounts) return early and raise nothing, while the
            // empty strings and new lists replace null and do notify.
            this.Id = 0;
            this.IdEmpresa = null;
            this.Grupo = null;
            // New people start Ativo, so IsAtivo reads true until Status changes.
            this.Status = StatusPessoa.Ativo;
            this.IsCliente = false;
            this.IsFuncionario = false;
            this.IsVendedor = false;
            this.IsFornecedor = false;
            this.IsTransportadora = false;
            this.IsRepresentante = false;
            this.IsMotorista = false;
            // Fisica is the default type, so IsPessoaFisica reads true on a new Pessoa.
            this.TipoPessoa = TipoPessoa.Fisica;
            this.RegimeTributario = RegimeTributario.SimplesNacional;
            // Text fields start as empty strings rather than null, so their members can be read
            // without null checks.
            this.Cnpj = string.Empty;
            this.InscricaoEstadual = string.Empty;
            this.RazaoSocial = string.Empty;
            this.NomeFantasia = string.Empty;
            this.ContribuinteIcms = ContribuinteIcms.NaoContribuinte;
            this.Representante = null;
            this.Vendedor = null;
            this.LimiteFinanceiro = 0;
            this.Observacao = string.Empty;
            this.Comissao = 0;
            this.Email = string.Empty;
            this.CodigoExterno = string.Empty;
            this.DataNascimento = null;
            this.DataEntregaCartao = null;
            // Enderecos starts empty, so the three address properties read null until an address
            // is added.
            this.Enderecos = new List<PessoaEndereco>();
            this.Telefones = new List<Model.Telefone>();
            this.ProdutosFornecidos = new List<ProdutoFornecedor>();
            this.Foto = null;
            this.Lgpd = Lgpd.NaoEmitido;
            this.IsSomenteAVista = false;
            this.IdEmpresaComissao = 0;
            // Indicacao starts as a new instance rather than null, so its members can be read on a
            // new Pessoa.
            this.Indicacao = new Indicacao();
        }

        #endregion [ Construtor ]
    }
}

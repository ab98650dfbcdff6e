using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Lorlaren.Business;
using Lorlaren.Reports;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Model = Lorlaren.Core.Model;

namespace Lorlaren.Reports.ViewModel
{
    /// <summary>
    /// Administrative report screen. The properties below are the filters the view binds to. Each
    /// setter raises change notification only when the value really differs. Imprimir reads the
    /// filters at the moment it runs.
    /// </summary>
    public sealed class RelatorioAdministrativo_ViewModel : Relatorio_ViewModel
    {
        private Model.Cidade _FiltroPessoaCidade;

        /// <summary>
        /// All role flags start on. In the simple listing, the cliente, vendedor and representante
        /// flags also require the person to have that role when they are on (see the where clause
        /// in Imprimir).
        /// </summary>
        private bool _FiltroPessoaIsCliente = true;

        private bool _FiltroPessoaIsFuncionario = true;

        private bool _FiltroPessoaIsVendedor = true;

        private bool _FiltroPessoaIsFornecedor = true;

        private bool _FiltroPessoaIsTransportadora = true;

        private bool _FiltroPessoaIsRepresentante = true;

        private bool _FiltroPessoaIsMotorista = true;

        /// <summary>
        /// By default only active people are kept. Null skips the active/inactive check done in
        /// memory in the simple listing.
        /// </summary>
        private Model.AtivoInativo? _FiltroPessoaAtivoInativo = Model.AtivoInativo.Ativo;

        private Model.StatusPessoa? _FiltroStatusPessoa = Model.StatusPessoa.Aprovado;

        private bool _FiltroProdutoIsAtivo = true;

        private bool _FiltroProdutoIsOcultarTinta;

        private Model.TipoProduto? _FiltroProdutoTipo = Model.TipoProduto.Pecas;

        /// <summary>
        /// This is evaluated once, when the view model is built, so it holds the session's company
        /// at that moment. Only the e-mail report reads it. The simple listing asks
        /// Do_PesquisarEmpresa, and the product listing uses the session company directly.
        /// </summary>
        private int? _FiltroEmpresa = new int?(Sessao.Current.Acesso.Empresa.Id);

        private Model.GrupoPessoa _FiltroPessoaGrupoPessoa;

        private Model.Pessoa _FiltroPessoaRepresentante;

        private Model.Pessoa _FiltroPessoaVendedor;

        private Model.Pessoa _FiltroPessoaFicha;

        private bool _FiltroProdutoIsSomenteComEstoque;

        private bool _FiltroProdutoIsForaDeLinha;

        private bool _FiltroProdutoIsInativo;

        private Model.Departamento _FiltroProdutoDepartamento;

        private Model.GrupoProduto _FiltroProdutoGrupo;

        private Model.Marca _FiltroProdutoMarca;

        private Model.Pessoa _FiltroProdutoFornecedor;

        private Model.SubGrupoProduto _FiltroProdutoSubGrupo;

        private List<Model.SubGrupoProduto> _FiltroProdutoListaSubGrupo;

        private DateTime? _AniversarioI;

        private DateTime? _AniversarioF;

        private DateTime? _DataInclusaoI;

        private DateTime? _DataInclusaoF;

        private Model.Indicacao _FiltroIndicacao;

        public int? FiltroEmpresa
        {
            get
            {
                return _FiltroEmpresa;
            }
            set
            {
                // Nullable Equals compares by value and treats two nulls as equal, so clearing an
                // already empty filter raises nothing.
                if (!_FiltroEmpresa.Equals(value))
                {
                    _FiltroEmpresa = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroEmpresa.Dump());
                }
            }
        }

        public Model.GrupoPessoa FiltroPessoaGrupoPessoa
        {
            get
            {
                return _FiltroPessoaGrupoPessoa;
            }
            set
            {
                // object.Equals accepts null on either side and otherwise defers to the model's
                // Equals. An equal but distinct instance therefore raises no notification.
                if (!object.Equals(_FiltroPessoaGrupoPessoa, value))
                {
                    _FiltroPessoaGrupoPessoa = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaGrupoPessoa.Dump());
                }
            }
        }

        public Model.Cidade FiltroPessoaCidade
        {
            get
            {
                return _FiltroPessoaCidade;
            }
            set
            {
                if (!object.Equals(_FiltroPessoaCidade, value))
                {
                    _FiltroPessoaCidade = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaCidade.Dump());
                }
            }
        }

        public Model.Pessoa FiltroPessoaRepresentante
        {
            get
            {
                return _FiltroPessoaRepresentante;
            }
            set
            {
                if (!object.Equals(_FiltroPessoaRepresentante, value))
                {
                    _FiltroPessoaRepresentante = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaRepresentante.Dump());
                }
            }
        }

        public Model.Pessoa FiltroPessoaVendedor
        {
            get
            {
                return _FiltroPessoaVendedor;
            }
            set
            {
                if (!object.Equals(_FiltroPessoaVendedor, value))
                {
                    _FiltroPessoaVendedor = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaVendedor.Dump());
                }
            }
        }

        public bool FiltroPessoaIsCliente
        {
            get
            {
                return _FiltroPessoaIsCliente;
            }
            set
            {
                if (_FiltroPessoaIsCliente != value)
                {
                    _FiltroPessoaIsCliente = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaIsCliente.Dump());
                }
            }
        }

        public bool FiltroPessoaIsFuncionario
        {
            get
            {
                return _FiltroPessoaIsFuncionario;
            }
            set
            {
                if (_FiltroPessoaIsFuncionario != value)
                {
                    _FiltroPessoaIsFuncionario = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaIsFuncionario.Dump());
                }
            }
        }

        public bool FiltroPessoaIsVendedor
        {
            get
            {
                return _FiltroPessoaIsVendedor;
            }
            set
            {
                if (_FiltroPessoaIsVendedor != value)
                {
                    _FiltroPessoaIsVendedor = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaIsVendedor.Dump());
                }
            }
        }

        public bool FiltroPessoaIsFornecedor
        {
            get
            {
                return _FiltroPessoaIsFornecedor;
            }
            set
            {
                if (_FiltroPessoaIsFornecedor != value)
                {
                    _FiltroPessoaIsFornecedor = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaIsFornecedor.Dump());
                }
            }
        }

        public bool FiltroPessoaIsTransportadora
        {
            get
            {
                return _FiltroPessoaIsTransportadora;
            }
            set
            {
                if (_FiltroPessoaIsTransportadora != value)
                {
                    _FiltroPessoaIsTransportadora = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaIsTransportadora.Dump());
                }
            }
        }

        public bool FiltroPessoaIsRepresentante
        {
            get
            {
                return _FiltroPessoaIsRepresentante;
            }
            set
            {
                if (_FiltroPessoaIsRepresentante != value)
                {
                    _FiltroPessoaIsRepresentante = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaIsRepresentante.Dump());
                }
            }
        }

        public bool FiltroPessoaIsMotorista
        {
            get
            {
                return _FiltroPessoaIsMotorista;
            }
            set
            {
                if (_FiltroPessoaIsMotorista != value)
                {
                    _FiltroPessoaIsMotorista = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaIsMotorista.Dump());
                }
            }
        }

        public Model.AtivoInativo? FiltroPessoaAtivoInativo
        {
            get
            {
                return _FiltroPessoaAtivoInativo;
            }
            set
            {
                if (!_FiltroPessoaAtivoInativo.Equals(value))
                {
                    _FiltroPessoaAtivoInativo = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaAtivoInativo.Dump());
                }
            }
        }

        public Model.StatusPessoa? FiltroStatusPessoa
        {
            get
            {
                return _FiltroStatusPessoa;
            }
            set
            {
                if (!_FiltroStatusPessoa.Equals(value))
                {
                    _FiltroStatusPessoa = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroStatusPessoa.Dump());
                }
            }
        }

        public Model.Pessoa FiltroPessoaFicha
        {
            get
            {
                return _FiltroPessoaFicha;
            }
            set
            {
                if (!object.Equals(_FiltroPessoaFicha, value))
                {
                    _FiltroPessoaFicha = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroPessoaFicha.Dump());
                }
            }
        }

        public bool FiltroProdutoIsSomenteComEstoque
        {
            get
            {
                return _FiltroProdutoIsSomenteComEstoque;
            }
            set
            {
                if (_FiltroProdutoIsSomenteComEstoque != value)
                {
                    _FiltroProdutoIsSomenteComEstoque = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoIsSomenteComEstoque.Dump());
                }
            }
        }

        public bool FiltroProdutoIsAtivo
        {
            get
            {
                return _FiltroProdutoIsAtivo;
            }
            set
            {
                if (_FiltroProdutoIsAtivo != value)
                {
                    _FiltroProdutoIsAtivo = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoIsAtivo.Dump());
                }
            }
        }

        public bool FiltroProdutoIsForaDeLinha
        {
            get
            {
                return _FiltroProdutoIsForaDeLinha;
            }
            set
            {
                if (_FiltroProdutoIsForaDeLinha != value)
                {
                    _FiltroProdutoIsForaDeLinha = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoIsForaDeLinha.Dump());
                }
            }
        }

        public bool FiltroProdutoIsInativo
        {
            get
            {
                return _FiltroProdutoIsInativo;
            }
            set
            {
                if (_FiltroProdutoIsInativo != value)
                {
                    _FiltroProdutoIsInativo = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoIsInativo.Dump());
                }
            }
        }

        public bool FiltroProdutoIsOcultarTinta
        {
            get
            {
                return _FiltroProdutoIsOcultarTinta;
            }
            set
            {
                if (_FiltroProdutoIsOcultarTinta != value)
                {
                    _FiltroProdutoIsOcultarTinta = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoIsOcultarTinta.Dump());
                }
            }
        }

        public Model.TipoProduto? FiltroProdutoTipo
        {
            get
            {
                return _FiltroProdutoTipo;
            }
            set
            {
                if (!_FiltroProdutoTipo.Equals(value))
                {
                    _FiltroProdutoTipo = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoTipo.Dump());
                }
            }
        }

        public Model.Departamento FiltroProdutoDepartamento
        {
            get
            {
                return _FiltroProdutoDepartamento;
            }
            set
            {
                if (!object.Equals(_FiltroProdutoDepartamento, value))
                {
                    _FiltroProdutoDepartamento = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoDepartamento.Dump());
                }
            }
        }

        public Model.GrupoProduto FiltroProdutoGrupo
        {
            get
            {
                return _FiltroProdutoGrupo;
            }
            set
            {
                if (!object.Equals(_FiltroProdutoGrupo, value))
                {
                    _FiltroProdutoGrupo = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoGrupo.Dump());
                    // The subgroup selection and its list are cleared first, so a subgroup of the
                    // previous group doesn't stay in the product filter.
                    FiltroProdutoListaSubGrupo = null;
                    FiltroProdutoSubGrupo = null;
                    // The subgroup list is reloaded from the database synchronously, on whatever
                    // thread sets the property. Choosing no group leaves the list null.
                    if (_FiltroProdutoGrupo != null)
                    {
                        using (Conexao c = new Conexao())
                        {
                            FiltroProdutoListaSubGrupo = new SubGrupoProdutoDal(c).Listar(_FiltroProdutoGrupo);
                        }
                    }
                }
            }
        }

        public Model.Marca FiltroProdutoMarca
        {
            get
            {
                return _FiltroProdutoMarca;
            }
            set
            {
                if (!object.Equals(_FiltroProdutoMarca, value))
                {
                    _FiltroProdutoMarca = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoMarca.Dump());
                }
            }
        }

        public Model.Pessoa FiltroProdutoFornecedor
        {
            get
            {
                return _FiltroProdutoFornecedor;
            }
            set
            {
                if (!object.Equals(_FiltroProdutoFornecedor, value))
                {
                    _FiltroProdutoFornecedor = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoFornecedor.Dump());
                }
            }
        }

        public Model.SubGrupoProduto FiltroProdutoSubGrupo
        {
            get
            {
                return _FiltroProdutoSubGrupo;
            }
            set
            {
                if (!object.Equals(_FiltroProdutoSubGrupo, value))
                {
                    _FiltroProdutoSubGrupo = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoSubGrupo.Dump());
                }
            }
        }

        public List<Model.SubGrupoProduto> FiltroProdutoListaSubGrupo
        {
            get
            {
                return _FiltroProdutoListaSubGrupo;
            }
            set
            {
                // Lists compare by reference here. Every reload assigns a new instance and always
                // notifies, even when the contents are identical.
                if (!object.Equals(_FiltroProdutoListaSubGrupo, value))
                {
                    _FiltroProdutoListaSubGrupo = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroProdutoListaSubGrupo.Dump());
                }
            }
        }

        /// <summary>
        /// The birthday range applies only when both ends are set. With only one end set, the
        /// simple listing ignores the range and sorts by name.
        /// </summary>
        public DateTime? AniversarioI
        {
            get
            {
                return _AniversarioI;
            }
            set
            {
                if (!_AniversarioI.Equals(value))
                {
                    _AniversarioI = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.AniversarioI.Dump());
                }
            }
        }

        public DateTime? AniversarioF
        {
            get
            {
                return _AniversarioF;
            }
            set
            {
                if (!_AniversarioF.Equals(value))
                {
                    _AniversarioF = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.AniversarioF.Dump());
                }
            }
        }

        /// <summary>
        /// Inclusion dates filter products only as a pair. With exactly one end set, no product
        /// matches.
        /// </summary>
        public DateTime? DataInclusaoI
        {
            get
            {
                return _DataInclusaoI;
            }
            set
            {
                if (!_DataInclusaoI.Equals(value))
                {
                    _DataInclusaoI = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.DataInclusaoI.Dump());
                }
            }
        }

        public DateTime? DataInclusaoF
        {
            get
            {
                return _DataInclusaoF;
            }
            set
            {
                if (!_DataInclusaoF.Equals(value))
                {
                    _DataInclusaoF = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.DataInclusaoF.Dump());
                }
            }
        }

        public Model.Indicacao FiltroIndicacao
        {
            get
            {
                return _FiltroIndicacao;
            }
            set
            {
                if (!object.Equals(_FiltroIndicacao, value))
                {
                    _FiltroIndicacao = value;
                    Do_PropertyChanged(Enumeradores.NomePropriedadeRelatorioAdministrativo.FiltroIndicacao.Dump());
                }
            }
        }

        /// <summary>
        /// These ids must match the cases in Imprimir.
        /// </summary>
        public RelatorioAdministrativo_ViewModel()
        {
            Relatorios.Add(new Relatorio
            {
                Id = 9000,
                Titulo = "Pessoas - Listagem Simples"
            });
            Relatorios.Add(new Relatorio
            {
                Id = 9003,
                Titulo = "Pessoas - Listagem de E-mails inválidos"
            });
            Relatorios.Add(new Relatorio
            {
                Id = 9001,
                Titulo = "Pessoa - Ficha Cadastral"
            });
        }

        /// <summary>
        /// Report objects are created and filled inside Dispatcher.Invoke, which blocks until the
        /// UI thread has run them. The database queries run on the calling thread. Creation comes
        /// first, so TheReport is set before the data is handed over.
        /// </summary>
        protected override void Imprimir(AcaoRelatorio acao)
        {
            switch (RelatorioSelecionado.Id)
            {
                case 9000:

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TheReport = new PessoaRpt
                        {
                            Acao = acao,
                            PathExportar = PathExportar
                        };
                    });

                    if (RelatorioSelecionado.Id == 9000)
                    {
                        List<Model.Pessoa> pessoas = null;
                        using (var db = new Conexao())
                        {
                            // The DAL narrows the list first, and the clauses below add the
                            // in-memory checks. When the cliente, vendedor and representante flags
                            // are on, each one requires that role, so they combine with AND. For
                            // birthdays, the birth month and day are moved into the current year
                            // by adding days to the 1st of the month, which cannot throw. For
                            // example, 29 Feb becomes 1 Mar 2023, whereas new DateTime(2023, 2,
                            // 29) would throw. That date is then compared with the range as
                            // entered, year included. People without a birth date are dropped only
                            // when the range is set.
                            pessoas = (
                                from pes in new PessoaDal(db).Listar(
                                    empresaLogada: Do_PesquisarEmpresa(),
                                    tipoCliente: FiltroPessoaIsCliente ? (Lorlaren.Business.Enumeradores.TipoCliente?)Lorlaren.Business.Enumeradores.TipoCliente.Todos : null
                                    , tipoVendedor: FiltroPessoaIsVendedor ? (Lorlaren.Business.Enumeradores.TipoVendedor?)Lorlaren.Business.Enumeradores.TipoVendedor.Interno : null
                                    , isFornecedor: FiltroPessoaIsFornecedor
                                    , isTransportadora: FiltroPessoaIsTransportadora
                                    , isRepresentante: FiltroPessoaIsRepresentante
                                    , isFuncionario: FiltroPessoaIsFuncionario
                                    , isMotorista: FiltroPessoaIsMotorista
                                    , bcDados: db
                                    , ativoInativoRepresentante: FiltroPessoaAtivoInativo
                                    , grupoPessoa: FiltroPessoaGrupoPessoa
                                    , representante: FiltroPessoaRepresentante
                                    , vendedor: FiltroPessoaVendedor
                                    , cidade: FiltroPessoaCidade
                                    , status: FiltroStatusPessoa
                                    )

                                where (!FiltroPessoaIsRepresentante || pes.IsRepresentante)
                                      && (!FiltroPessoaIsCliente || pes.TipoCliente == Enumeradores.TipoCliente.Todos)
                                      && (!FiltroPessoaIsVendedor || pes.TipoVendedor == Enumeradores.TipoVendedor.Interno)
                                      && (FiltroPessoaAtivoInativo == null || FiltroPessoaAtivoInativo.Value == pes.Status)
                                      && (FiltroIndicacao == null || (pes.Indicacao != null && pes.Indicacao.Id == FiltroIndicacao.Id))
                                      && (FiltroStatusPessoa == Enumeradores.StatusPessoa.Todos || (FiltroStatusPessoa != null && pes.Aprovado == FiltroStatusPessoa))
                                      && (AniversarioI == null || AniversarioF == null || (pes.DataNascimento != null && Funcoes.IsBetween(new DateTime(DateTime.Today.Year, pes.DataNascimento.Value.Month, 1).AddDays(pes.DataNascimento.Value.Day - 1), this.AniversarioI.Value, this.AniversarioF.Value)))
                                select pes
                                ).ToList();
                        };

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Sorting by DataNascimento.Value holds only because the where clause
                            // drops null birth dates under this same condition. Keep the two
                            // conditions identical.
                            if (AniversarioI != null && AniversarioF != null)
                                (TheReport as PessoaRpt).Listagem(pessoas.OrderBy(p => p.DataNascimento.Value.Month).ThenBy(p => p.DataNascimento.Value.Day).ToList());
                            else
                                (TheReport as PessoaRpt).Listagem(pessoas.OrderBy(p => p.NomeFantasia).ToList());
                        });
                    }

                    break;
                case 9003:

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TheReport = new PessoaRpt
                        {
                            Acao = acao,
                            PathExportar = PathExportar
                        };
                    });

                    if (RelatorioSelecionado.Id == 9003)
                    {
                        List<Model.Pessoa> pessoasInvalidas = null;
                        using (var db = new Conexao())
                        {
                            // This call passes FiltroEmpresa rather than Do_PesquisarEmpresa. Only
                            // the DAL filters apply here. The in-memory role, indicação and
                            // birthday checks of the simple listing are not repeated. People with
                            // no primary e-mail are left out, and the rest are trimmed before
                            // validation, so only the address itself is checked.
                            pessoasInvalidas = new PessoaDal(db).Listar(
                                FiltroEmpresa
                                , FiltroPessoaIsCliente ? (Lorlaren.Business.Enumeradores.TipoCliente?)Lorlaren.Business.Enumeradores.TipoCliente.Todos : null
                                , FiltroPessoaIsVendedor ? (Lorlaren.Business.Enumeradores.TipoVendedor?)Lorlaren.Business.Enumeradores.TipoVendedor.Interno : null
                                , isFornecedor: FiltroPessoaIsFornecedor
                                , isTransportadora: FiltroPessoaIsTransportadora
                                , isRepresentante: FiltroPessoaIsRepresentante
                                , isFuncionario: FiltroPessoaIsFuncionario
                                , isMotorista: FiltroPessoaIsMotorista
                                , bcDados: db
                                , ativoInativoRepresentante: FiltroPessoaAtivoInativo
                                , grupoPessoa: FiltroPessoaGrupoPessoa
                                , representante: FiltroPessoaRepresentante
                                , vendedor: FiltroPessoaVendedor
                                , cidade: FiltroPessoaCidade
                                , status: FiltroStatusPessoa
                                ).Where(p => !string.IsNullOrEmpty(p.EmailPrincipal) && Funcoes.IsInvalidEmail(p.EmailPrincipal.Trim())).ToList();
                        };

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (TheReport as PessoaRpt).EmailsInvalidos(pessoasInvalidas);
                        });
                    };

                    break;
                case 9001:

                    // The ficha runs no query of its own here. The selected person goes to the
                    // report as is, inside the same UI-thread call that creates the report.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TheReport = new PessoaRpt
                        {
                            Acao = acao,
                            PathExportar = PathExportar
                        };
                        (TheReport as PessoaRpt).FichaCadastral(FiltroPessoaFicha);
                    });

                    break;

                // This case is keyed by an enum value rather than a literal id. The number it
                // converts to must not equal any literal case above, or the switch won't compile.
                case (int)Enumeradores.AcaoRelatorio_ViewModel.RelatorioProdutoListaSimples:

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TheReport = new ProdutoRpt
                        {
                            Acao = acao,
                            PathExportar = PathExportar
                        };
                    });

                    if (RelatorioSelecionado.Id == (int)Enumeradores.AcaoRelatorio_ViewModel.RelatorioProdutoListaSimples)
                    {
                        List<Model.Produto> produtos = null;
                        using (var db = new Conexao())
                        {
                            // The company comes from the session, not from FiltroEmpresa. The
                            // three status flags are alternatives: a product passes if its status
                            // is one that is switched on, so with all three off the list is empty.
                            // Inclusion dates compare whole days, inclusive. For example, a range
                            // of 1 Mar to 31 Mar keeps a product created on 31 Mar at 23:59.
                            produtos = (
                                from pro in new ProdutoDal(db).Listar(
                                    empresaLogada: Sessao.Current.Acesso.Empresa,
                                    tipoProduto: FiltroProdutoTipo)
                                where ((FiltroProdutoIsAtivo && pro.StatusProduto == Model.StatusProduto.Ativo) ||
                                      (FiltroProdutoIsForaDeLinha && pro.StatusProduto == Model.StatusProduto.ForaDeLinha) ||
                                      (FiltroProdutoIsInativo && pro.StatusProduto == Model.StatusProduto.Inativo))
                                      && (FiltroProdutoIsOcultarTinta == false || pro.ProdutoUnidade.SimplificarEstoque == false)
                                      && (FiltroProdutoIsSomenteComEstoque == false || pro.EstoqueSaldo > 0)
                                      && (FiltroProdutoDepartamento == null || pro.Departamento.Id == FiltroProdutoDepartamento.Id)
                                      && (FiltroProdutoGrupo == null || pro.GrupoProduto.Id == FiltroProdutoGrupo.Id)
                                      && (FiltroProdutoSubGrupo == null || pro.SubGrupoProduto.Id == FiltroProdutoSubGrupo.Id)
                                      && (FiltroProdutoMarca == null || pro.Marca.Id == FiltroProdutoMarca.Id)
                                      && (FiltroProdutoFornecedor == null || (pro.Fornecedor != null && pro.Fornecedor.Id == FiltroProdutoFornecedor.Id))
                                      && ((DataInclusaoI == null && DataInclusaoF == null) || (DataInclusaoI != null && DataInclusaoF != null && pro.DataCriacao.Date >= DataInclusaoI.Value.Date && pro.DataCriacao.Date <= DataInclusaoF.Value.Date))
                                select pro).ToList();

                        };

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (TheReport as ProdutoRpt).Listagem(produtos);
                        });
                    }

                    break;
            }

            // An id without a case leaves TheReport null, so nothing prints, since TheReport is
            // cleared after every run. Clearing it also keeps the next run from reusing a report
            // built for other filters.
            if (TheReport != null)
                TheReport.Imprimir(acao);
            TheReport = null;
        }
    }
}

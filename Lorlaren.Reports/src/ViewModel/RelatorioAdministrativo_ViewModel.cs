/*
 * Backs the administrative report screen: it holds the person and product filter values the view
 * binds to, registers four reports, and builds the selected one when Imprimir runs. Each filter
 * setter stores a changed value and raises Lorlaren_NotifyPropertyChanged. Choosing a product
 * group also reloads that group's subgroup list from the database. Imprimir branches on the
 * selected report Id and creates the report object on the UI thread. It then queries people or
 * products through the DALs with the current filters, narrows the rows in memory, and hands them
 * to the report on the UI thread. Filters are read at print time, so the values the view last set
 * are the ones used.
 */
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
    /// Relatorios, RelatorioSelecionado, TheReport, PathExportar and Lorlaren_NotifyPropertyChanged
    /// come from Relatorio_ViewModel; this class fills the report list and supplies its own
    /// Imprimir.
    /// </summary>
    public sealed class RelatorioAdministrativo_ViewModel : Relatorio_ViewModel
    {
        private Model.Cidade _FiltroPessoaCidade;

        /// <summary>
        /// The seven role flags all start switched on. Every one is passed to PessoaDal.Listar, and
        /// report 9000 also tests the representative, client and seller flags in memory.
        /// </summary>
        private bool _FiltroPessoaIsCliente = true;

        private bool _FiltroPessoaIsFuncionario = true;

        private bool _FiltroPessoaIsVendedor = true;

        private bool _FiltroPessoaIsFornecedor = true;

        private bool _FiltroPessoaIsTransportadora = true;

        private bool _FiltroPessoaIsRepresentante = true;

        private bool _FiltroPessoaIsMotorista = true;

        /// <summary>
        /// Starts at Ativo, so report 9000 lists only people whose IsAtivo is true until the user
        /// changes it; null switches that test off.
        /// </summary>
        private Model.AtivoInativo? _FiltroPessoaAtivoInativo = Model.AtivoInativo.Ativo;

        /// <summary>
        /// Starts at Ativo and is passed to PessoaDal.Listar; report 9000 also compares it with
        /// each person's Status, and null means no status test there.
        /// </summary>
        private Model.StatusPessoa? _FiltroStatusPessoa = Model.StatusPessoa.Ativo;

        private bool _FiltroProdutoIsAtivo = true;

        private bool _FiltroProdutoIsOcultarTinta;

        /// <summary>
        /// Starts at Produto and is passed to ProdutoDal.Listar as the product type for the product
        /// listing.
        /// </summary>
        private Model.TipoProduto? _FiltroProdutoTipo = Model.TipoProduto.Produto;

        /// <summary>
        /// The field initializer reads the session's company when the view model is constructed, so
        /// Sessao.Current.Acesso.Empresa must already be set by then or construction throws.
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

        /// <summary>
        /// Subgroups offered for the chosen product group; only the FiltroProdutoGrupo setter
        /// reloads it, and it is null while no group is chosen.
        /// </summary>
        private List<Model.SubGrupoProduto> _FiltroProdutoListaSubGrupo;

        /// <summary>
        /// Birthday window for report 9000; it filters only when both AniversarioI and AniversarioF
        /// are set, and only their position in the year matters for the comparison.
        /// </summary>
        private DateTime? _AniversarioI;

        private DateTime? _AniversarioF;

        private DateTime? _DataInclusaoI;

        private DateTime? _DataInclusaoF;

        private Model.Indicacao _FiltroIndicacao;

        /// <summary>
        /// Nullable Equals compares presence and value, so null to null raises nothing, while null
        /// to 3 or 3 to 4 stores the value and notifies.
        /// </summary>
        public int? FiltroEmpresa
        {
            get
            {
                return _FiltroEmpresa;
            }
            set
            {
                if (!_FiltroEmpresa.Equals(value))
                {
                    _FiltroEmpresa = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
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
                // object.Equals counts two nulls as equal and otherwise uses the stored instance's
                // Equals, so assigning an equal entity again raises no notification.
                if (!object.Equals(_FiltroPessoaGrupoPessoa, value))
                {
                    _FiltroPessoaGrupoPessoa = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaGrupoPessoa));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaCidade));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaRepresentante));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaVendedor));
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
                // Plain bool comparison: only a real flip stores the value and notifies, so
                // re-binding the same value is silent.
                if (_FiltroPessoaIsCliente != value)
                {
                    _FiltroPessoaIsCliente = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaIsCliente));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaIsFuncionario));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaIsVendedor));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaIsFornecedor));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaIsTransportadora));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaIsRepresentante));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaIsMotorista));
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
                // Three states here: Ativo, Inativo, or null for no active/inactive test in report
                // 9000.
                if (!_FiltroPessoaAtivoInativo.Equals(value))
                {
                    _FiltroPessoaAtivoInativo = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaAtivoInativo));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroStatusPessoa));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaFicha));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoIsSomenteComEstoque));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoIsAtivo));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoIsForaDeLinha));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoIsInativo));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoIsOcultarTinta));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoTipo));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoDepartamento));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoGrupo));
                    // The subgroup list and selection are cleared before the reload, so a subgroup
                    // from the previous group cannot stay selected; both go through their setters,
                    // so the view is notified of each change.
                    FiltroProdutoListaSubGrupo = null;
                    FiltroProdutoSubGrupo = null;
                    // With no group the list stays null; otherwise a connection opened just for
                    // this call loads the new group's subgroups and is disposed as soon as the
                    // call returns.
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoMarca));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoFornecedor));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoSubGrupo));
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
                // List<T> does not override Equals, so this is a reference check: the same list
                // instance raises nothing, but a newly loaded list raises a notification even when
                // its items match.
                if (!object.Equals(_FiltroProdutoListaSubGrupo, value))
                {
                    _FiltroProdutoListaSubGrupo = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoListaSubGrupo));
                }
            }
        }

        public DateTime? AniversarioI
        {
            get
            {
                return _AniversarioI;
            }
            set
            {
                // Only the day and month of this bound are used in practice, because report 9000
                // moves each birth date into the current year before comparing.
                if (!_AniversarioI.Equals(value))
                {
                    _AniversarioI = value;
                    Lorlaren_NotifyPropertyChanged(nameof(AniversarioI));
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
                    Lorlaren_NotifyPropertyChanged(nameof(AniversarioF));
                }
            }
        }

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
                    Lorlaren_NotifyPropertyChanged(nameof(DataInclusaoI));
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
                    Lorlaren_NotifyPropertyChanged(nameof(DataInclusaoF));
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
                    Lorlaren_NotifyPropertyChanged(nameof(FiltroIndicacao));
                }
            }
        }

        public RelatorioAdministrativo_ViewModel()
        {
            // The Ids given here must match the case labels in Imprimir, since the Id is the only
            // link between a listed title and the code that builds it.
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
            Relatorios.Add(new Relatorio
            {
                Id = (int)Enumeradores.AcaoRelatorio_ViewModel.RelatorioProdutoListaSimples,
                Titulo = "Produtos - Listagem Simples"
            });
        }

        /// <summary>
        /// Report objects are created and filled inside Dispatcher.Invoke, which blocks until the
        /// UI thread has run them. The database queries run on the calling thread. Creation comes
        /// first, so TheReport is set before the data is handed over.
        /// </summary>
        /// <summary>
        /// The company the person listings search: the one in FiltroEmpresa, or every company when
        /// it is cleared.
        /// </summary>
        private Model.Empresa Do_PesquisarEmpresa()
        {
            // Only Id is filled in. For example, FiltroEmpresa = 3 gives an Empresa whose Id is 3
            // and whose other members keep their defaults, so the DAL receives just the key.
            return FiltroEmpresa.HasValue ? new Model.Empresa { Id = FiltroEmpresa.Value } : null;
        }

        protected override void Imprimir(AcaoRelatorio acao)
        {
            // An Id with no matching case does nothing and leaves TheReport as it was; each branch
            // passes the acao it received and the current PathExportar to its report.
            switch (RelatorioSelecionado.Id)
            {
                case 9000:

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // A new PessoaRpt is created on every print, so no rows from an earlier
                        // run are carried into it.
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
                            // The DAL gets every filter value, and the rows are then narrowed in
                            // memory. When the representative, client or seller flag is on, the
                            // person must have that role as well, so with all three on (the
                            // default) a person must be all three at once. The active test keeps
                            // active people for Ativo and inactive people for Inativo. The
                            // indication is matched by Id, and a person without an indication is
                            // dropped while a filter is set. The status is checked here again on
                            // top of the DAL. The birthday test rebuilds the birth date in the
                            // current year by adding day minus one to the first of the month. For
                            // example, 15 March gives the 15th of March this year, and 29 February
                            // gives 1 March in a non-leap year. It then checks that date against
                            // AniversarioI..AniversarioF with Funcoes.IsBetween; people with no
                            // birth date are dropped while both bounds are set.
                            pessoas = (
                                from pes in new PessoaDal(db).Listar(Do_PesquisarEmpresa(), FiltroStatusPessoa
                                    , grupo: FiltroPessoaGrupoPessoa, cidade: FiltroPessoaCidade
                                    , respresentante: FiltroPessoaRepresentante, vendedor: FiltroPessoaVendedor
                                    , isCliente: FiltroPessoaIsCliente, isFuncionario: FiltroPessoaIsFuncionario, isVendedor: FiltroPessoaIsVendedor
                                    , isFornecedor: FiltroPessoaIsFornecedor, isTransportadora: FiltroPessoaIsTransportadora
                                    , isRepresentante: FiltroPessoaIsRepresentante, isMotorista: FiltroPessoaIsMotorista)

                                where (!FiltroPessoaIsRepresentante || pes.IsRepresentante)
                                      && (!FiltroPessoaIsCliente || pes.IsCliente)
                                      && (!FiltroPessoaIsVendedor || pes.IsVendedor)
                                      && (FiltroPessoaAtivoInativo == null || (FiltroPessoaAtivoInativo.Value == Model.AtivoInativo.Ativo) == pes.IsAtivo)
                                      && (FiltroIndicacao == null || (pes.Indicacao != null && pes.Indicacao.Id == FiltroIndicacao.Id))
                                      && (FiltroStatusPessoa == null || (FiltroStatusPessoa != null && pes.Status == FiltroStatusPessoa))
                                      && (AniversarioI == null || AniversarioF == null || (pes.DataNascimento != null && Funcoes.IsBetween(new DateTime(DateTime.Today.Year, pes.DataNascimento.Value.Month, 1).AddDays(pes.DataNascimento.Value.Day - 1), this.AniversarioI.Value, this.AniversarioF.Value)))
                                select pes
                                ).ToList();
                        };

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // With a birthday window, the list is sorted by month and then day of
                            // birth, ignoring the year. Reading DataNascimento.Value is valid
                            // because the filter above already dropped people without a birth
                            // date. Otherwise the list is sorted by NomeFantasia.
                            if (AniversarioI != null && AniversarioF != null)
                                (TheReport as PessoaRpt).Listagem(pessoas.OrderBy(p => p.DataNascimento.Value.Month).ThenBy(p => p.DataNascimento.Value.Day).ToList());
                            else
                                (TheReport as PessoaRpt).Listagem(pessoas.OrderBy(p => p.NomeFantasia).ToList());
                        });
                    }

                    break;
                case 9003:

                    // Same creation step as report 9000; the e-mail report uses the same PessoaRpt
                    // class and calls EmailsInvalidos on it instead of Listagem.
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
                            // Uses the same company and DAL filters as 9000, but none of the
                            // in-memory role, active, indication or birthday tests. A person is
                            // kept only when the e-mail is non-empty and, after trimming,
                            // ValidarEmailRegex returns false, so people with no e-mail never
                            // appear.
                            pessoasInvalidas = new PessoaDal(db).Listar(FiltroEmpresa.HasValue ? new Model.Empresa { Id = FiltroEmpresa.Value } : null, FiltroStatusPessoa
                                , grupo: FiltroPessoaGrupoPessoa, cidade: FiltroPessoaCidade
                                , respresentante: FiltroPessoaRepresentante, vendedor: FiltroPessoaVendedor
                                , isCliente: FiltroPessoaIsCliente, isFuncionario: FiltroPessoaIsFuncionario, isVendedor: FiltroPessoaIsVendedor
                                , isFornecedor: FiltroPessoaIsFornecedor, isTransportadora: FiltroPessoaIsTransportadora
                                , isRepresentante: FiltroPessoaIsRepresentante, isMotorista: FiltroPessoaIsMotorista
                                ).Where(p => !string.IsNullOrEmpty(p.Email) && !p.Email.Trim().ValidarEmailRegex()).ToList();
                        };

                        // The people are handed over in the order the DAL returned them; no sort
                        // is applied here.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (TheReport as PessoaRpt).EmailsInvalidos(pessoasInvalidas);
                        });
                    };

                    break;
                case 9001:

                    // No query runs in this branch: the report is created and FichaCadastral is
                    // called in the same UI-thread call, with whatever FiltroPessoaFicha holds at
                    // that moment, null included.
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

                case (int)Enumeradores.AcaoRelatorio_ViewModel.RelatorioProdutoListaSimples:

                    // ProdutoRpt is created the same way as the person reports, with the current
                    // acao and export path.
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
                        // Beyond the status flags, OcultarTinta drops products whose IsTinta is
                        // true, and SomenteComEstoque keeps only EstoqueSaldo above zero, so a
                        // balance of 0 or -2 is dropped. Department, group, subgroup and brand are
                        // each matched by Id only when that filter is set.
                        List<Model.Produto> produtos = null;
                        using (var db = new Conexao())
                        {
                            // The company comes from the session, not from FiltroEmpresa; the
                            // supplier is filtered by the DAL. The three status flags are
                            // alternatives: a product passes if its status is one that is switched
                            // on, so with all three off the list is empty. Products carry no
                            // inclusion date, so DataInclusaoI/F do not filter them.
                            produtos = (
                                from pro in new ProdutoDal(db).Listar(
                                    empresa: Sessao.Current.Acesso.Empresa,
                                    tipo: FiltroProdutoTipo, fornecedor: FiltroProdutoFornecedor)
                                where ((FiltroProdutoIsAtivo && pro.Status == Model.StatusProduto.Ativo) ||
                                      (FiltroProdutoIsForaDeLinha && pro.Status == Model.StatusProduto.ForaLinha) ||
                                      (FiltroProdutoIsInativo && pro.Status == Model.StatusProduto.Inativo))
                                      && (FiltroProdutoIsOcultarTinta == false || pro.IsTinta == false)
                                      && (FiltroProdutoIsSomenteComEstoque == false || pro.EstoqueSaldo > 0)
                                      && (FiltroProdutoDepartamento == null || pro.Departamento.Id == FiltroProdutoDepartamento.Id)
                                      && (FiltroProdutoGrupo == null || pro.GrupoProduto.Id == FiltroProdutoGrupo.Id)
                                      && (FiltroProdutoSubGrupo == null || pro.SubGrupoProduto.Id == FiltroProdutoSubGrupo.Id)
                                      && (FiltroProdutoMarca == null || pro.Marca.Id == FiltroProdutoMarca.Id)
                                select pro).ToList();

                        };

                        // The products are passed in DAL order; this report branch applies no
                        // sort.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (TheReport as ProdutoRpt).Listagem(produtos);
                        });
                    }

                    break;
            }
        }
    }
}

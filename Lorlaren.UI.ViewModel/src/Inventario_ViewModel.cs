/*
 * Builds a stock inventory for one date from the filter properties, totals its value and exports
 * rows either to a spreadsheet or to a fiscal file limited to the inventory. All three commands
 * follow the same pattern: a busy check, IsBusy set, then a body on a worker thread that raises
 * AntesExecutarComando, honours ComandoCancelado, records success or the error message, and always
 * clears IsBusy and raises DepoisExecutarComando. GerarInventario fills Inventarios and
 * ValorInventarios. The spreadsheet export writes rows from Tag and saves to the command
 * parameter. The fiscal export reads its output path from Tag and its inventory date from
 * FiltroData.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Lorlaren.Sped;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// View model for the stock inventory at a chosen date. It builds the rows through
    /// InventarioBll from the filters, totals their value and exports them to a spreadsheet. Print
    /// and export rights are read once from the session.
    /// </summary>
    public class Inventario_ViewModel : Base_ViewModel
    {
        public Inventario_ViewModel()
        {
            // Each right is queried once here. Assigning true raises the notices for the matching
            // Permite* flag, and assigning false to a field that is already false raises nothing,
            // so the constructor ends by calling CanExecuteAllCommands.
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueInventarioImprimir);
            NivelExportarExcel = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueInventarioExportarExcel);
            NivelExportarSped = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueInventarioExportarSped);

            // Inventarios starts as an empty list, so bindings get an empty grid instead of null
            // until the first generate replaces it.
            Inventarios = new List<Inventario>();
            // Publishes the initial Permite* values once the rights are set.
            CanExecuteAllCommands();
        }

        private bool NivelImprimir
        {
            get => _NivelImprimir;
            set
            {
                // The equality guard keeps a repeated assignment from raising notices.
                // PermiteImprimir is notified before the right's own name.
                if(_NivelImprimir == value) return;
                _NivelImprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }

        private bool NivelExportarExcel
        {
            get => _NivelExportarExcel;
            set
            {
                // Same guard and notice pattern as NivelImprimir, paired with
                // PermiteExportarExcel.
                if (_NivelExportarExcel == value) return;
                _NivelExportarExcel = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExportarExcel));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExportarExcel));
            }
        }

        private bool NivelExportarSped
        {
            get => _NivelExportarSped;
            set
            {
                // Same guard and notice pattern, paired with PermiteExportarSped.
                if (_NivelExportarSped == value) return;
                _NivelExportarSped = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExportarSped));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExportarSped));
            }
        }

        /// <summary>
        /// All three flags are false while a command is running.
        /// </summary>
        public bool PermiteImprimir => IsNotBusy && NivelImprimir;
        /// <summary>
        /// These are recomputed on every read, so a view only sees a new value after a notice for
        /// the property name is raised.
        /// </summary>
        public bool PermiteExportarExcel => IsNotBusy && NivelExportarExcel;
        public bool PermiteExportarSped => IsNotBusy && NivelExportarSped;

        /// <summary>
        /// Null means no company filter. Otherwise only the Id is passed on, wrapped in a new
        /// Empresa.
        /// </summary>
        public int? FiltroEmpresa
        {
            get => _FiltroEmpresa;
            set
            {
                // Equals on two nullable ints treats null as equal to null, so clearing an already
                // empty filter raises no notice.
                if(Equals(_FiltroEmpresa, value)) return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        /// <summary>
        /// Starts at today's date from the field initializer. Both GerarInventario and the fiscal
        /// export read its Value.
        /// </summary>
        public DateTime? FiltroData
        {
            get => _FiltroData;
            set
            {
                if(Equals(_FiltroData, value)) return;
                _FiltroData = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroData));
            }
        }

        /// <summary>
        /// Passed unchanged as the deposit argument of InventarioBll.Listar.
        /// </summary>
        public Deposito FiltroDeposito
        {
            get => _FiltroDeposito;
            set
            {
                if (Equals(_FiltroDeposito, value)) return;
                _FiltroDeposito = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDeposito));
            }
        }

        /// <summary>
        /// The backing field has no initializer, so this starts at the enum's default value.
        /// </summary>
        public InventarioTipoValor FiltroTipoValor
        {
            get => _FiltroTipoValor;
            set
            {
                if (_FiltroTipoValor == value) return;
                _FiltroTipoValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipoValor));
            }
        }

        public bool FiltroSomenteComSaldo
        {
            get => _FiltroSomenteComSaldo;
            set
            {
                if(_FiltroSomenteComSaldo == value) return;
                _FiltroSomenteComSaldo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteComSaldo));
            }
        }

        public bool FiltroIgnorarReserva
        {
            get => _FiltroIgnorarReserva;
            set
            {
                if (_FiltroIgnorarReserva == value) return;
                _FiltroIgnorarReserva = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIgnorarReserva));
            }
        }

        /// <summary>
        /// Passed to InventarioBll.Listar. It pairs with the Depósito column of the spreadsheet
        /// export.
        /// </summary>
        public bool FiltroSepararDeposito
        {
            get => _FiltroSepararDeposito;
            set
            {
                if (_FiltroSepararDeposito == value) return;
                _FiltroSepararDeposito = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSepararDeposito));
            }
        }

        /// <summary>
        /// Passed to InventarioBll.Listar. It pairs with the Lote column of the spreadsheet export.
        /// </summary>
        public bool FiltroSepararLote
        {
            get => _FiltroSepararLote;
            set
            { 
                if (_FiltroSepararLote == value) return;
                _FiltroSepararLote = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSepararLote));
            }
        }

        /// <summary>
        /// Null means no status filter. A value is passed to InventarioBll.Listar as a one-element
        /// array.
        /// </summary>
        public StatusProduto? FiltroStatus
        {
            get => _FiltroStatus;
            set
            {
                if (Equals(_FiltroStatus, value)) return;
                _FiltroStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

        /// <summary>
        /// This filter and the grupo, marca, departamento and fornecedor filters below are passed
        /// unchanged to InventarioBll.Listar, in that order.
        /// </summary>
        public Produto FiltroProduto
        {
            get => _FiltroProduto;
            set
            {
                if(Equals(_FiltroProduto,value)) return;
                _FiltroProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }


        public GrupoProduto FiltroGrupo
        {
            get => _FiltroGrupo;
            set
            {
                if (Equals(_FiltroGrupo, value)) return;
                _FiltroGrupo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupo));
            }
        }

        public Marca FiltroMarca
        {
            get => _FiltroMarca;
            set
            {
                if (Equals(_FiltroMarca, value)) return;
                _FiltroMarca = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroMarca));
            }
        }

        public Departamento FiltroDepartamento
        {
            get => _FiltroDepartamento;
            set
            {
                if (Equals(_FiltroDepartamento, value)) return;
                _FiltroDepartamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDepartamento));
            }
        }

        public Pessoa FiltroFornecedor
        {
            get => _FiltroFornecedor;
            set
            {
                if (Equals(_FiltroFornecedor, value)) return;
                _FiltroFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFornecedor));
            }
        }

        /// <summary>
        /// GerarInventario replaces the whole list rather than changing it, so the setter raises
        /// its notice.
        /// </summary>
        public List<Inventario> Inventarios
        {
            get => _Inventarios;
            set
            {
                if (Equals(_Inventarios,value)) return;
                _Inventarios = value;
                Lorlaren_NotifyPropertyChanged(nameof(Inventarios));
            }
        }

        /// <summary>
        /// Holds the sum of the row totals, each rounded to 2 places before adding, so it matches
        /// the sum of the displayed row values.
        /// </summary>
        public decimal ValorInventarios
        {
            // The setter uses Equals, so generating again with the same total raises no notice.
            get => _ValorInventarios;
            set
            {
                if(Equals(_ValorInventarios,value)) return;
                _ValorInventarios = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorInventarios));
            }
        }

        public List<UnidadeMedida> Unidades
        {
            // The backing field starts as an empty list.
            get => _Unidades;
            set
            {
                if(Equals(_Unidades,value)) return;
                _Unidades = value;
                Lorlaren_NotifyPropertyChanged(nameof(Unidades));
            }
        }

        /// <summary>
        /// Public, and raises a notice for each of the three Permite* flags, so bound controls read
        /// IsNotBusy and the rights again.
        /// </summary>
        public void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExportarExcel));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExportarSped));
        }

        #region Async GerarInventario

        /// <summary>
        /// The command is created on first read and cached, so ComandoExecutado holds the same
        /// instance a view can compare against this property.
        /// </summary>
        public ICommand GerarInventarioCommand => _GerarInventarioCommand ?? (_GerarInventarioCommand = new CommandHandler(() => GerarInventarioCommandExecute()));

        private async void GerarInventarioCommandExecute()
        {
            // A second invocation while any command of this view model is running is ignored.
            if (IsBusy) return;

            // IsBusy is set on the calling thread before the worker starts, so a quick second call
            // is already rejected by the check above.
            IsBusy = true;
            // The body runs on a thread-pool thread. The method is async void, so callers cannot
            // await it and learn of completion through DepoisExecutarComando.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    ComandoExecutado = GerarInventarioCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // A cancel returns from the lambda; finally still clears IsBusy and raises
                    // DepoisExecutarComando, and Sucesso is left as it was.
                    if (ComandoCancelado) return;

                    using (var conn = new Conexao())
                    {
                        // FiltroData must have a value; if it is null, .Value throws and the
                        // message is reported through RespostaComando. Arguments are positional,
                        // so their order must match InventarioBll.Listar.
                        Inventarios = InventarioBll.Listar(conn, FiltroData.Value,FiltroEmpresa==null?null:new Empresa{Id = FiltroEmpresa.Value},FiltroDeposito,FiltroProduto,FiltroGrupo,FiltroMarca,FiltroDepartamento,FiltroFornecedor,FiltroSepararDeposito,FiltroSepararLote,FiltroTipoValor,FiltroSomenteComSaldo,FiltroIgnorarReserva,FiltroStatus==null?null:new StatusProduto[]{FiltroStatus.Value});
                    }

                    // Each row's unit of measure is reloaded by Id on its own connection. Every
                    // row needs a non-null Produto and UnidadeMedida.
                    foreach (var inventario in Inventarios)
                    {
                        using (var conn = new Conexao())
                        {
                            // The loaded unit replaces the one on the row's product, so later code
                            // reads the stored unit.
                            inventario.Produto.UnidadeMedida = new UnidadeMedidaDal(conn).Carregar(inventario.Produto.UnidadeMedida.Id);
                        }
                    }

                    // Example: row totals 2.344 and 1.111 round to 2.34 and 1.11, giving 3.45
                    // rather than the unrounded 3.455.
                    ValorInventarios = Inventarios.Sum(x => Funcoes.Arredondar(x.Total, 2));

                    // Set only once listing, unit reloads and the total have all finished without
                    // throwing.
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                }
                finally
                {
                    // On success, error or cancel this clears IsBusy and then raises
                    // DepoisExecutarComando.
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion
        #region ASync ExportarExcelCommand

        /// <summary>
        /// Use this command to callback exportarexcel 
        /// </summary>
        public ICommand ExportarExcelCommand => _ExportarExcelCommand ?? (_ExportarExcelCommand = new CommandHandler((path) => ExportarExcelCommandExecute(path)));

        /// <summary>
        /// Handles the ExportarExcel callback async
        /// </summary>
        private async void ExportarExcelCommandExecute(object path)
        {
            // Same busy guard as GerarInventario; a call while busy does nothing.
            if (IsBusy) return;

            IsBusy = true;
            // The spreadsheet is built on a worker thread, so the calling thread is free while
            // rows are written.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    ComandoExecutado = _ExportarExcelCommand;
                     
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Cancelling here happens before any spreadsheet is created, so no file is
                    // written.
                    if (ComandoCancelado) return;

                    // Rows are taken from Tag, not from Inventarios. Tag must hold a
                    // List<Inventario>; anything else fails here, or at Count when Tag is null,
                    // and the error goes to RespostaComando.
                    var invetarios = ((List<Inventario>) Tag);

                    // The using block disposes the writer after saving, or when any write throws.
                    using (var excel = new Escrita())
                    {
                        // Iniciar runs before the rename and every write call.
                        excel.Iniciar();
                        // The worksheet is renamed before any cell is written.
                        excel.RenomearWorksheet("Inventário");

                        // Row 1 is the header, written with IsCabecalho on; data starts at row 2.
                        // Data columns 1 to 8 must stay in the same order as the header cells.
                        var linha = 1;
                       
                        excel.IsCabecalho = true;
                        excel.Escrever(linha, 1, "# ID");
                        excel.Escrever(linha, 2, "Nome");
                        excel.Escrever(linha, 3, "NCM");
                        excel.Escrever(linha, 4, "Quantidade");
                        excel.Escrever(linha, 5, "Valor");
                        excel.Escrever(linha, 6, "Total");
                        excel.Escrever(linha, 7, "Lote");
                        excel.Escrever(linha, 8, "Depósito");
                        excel.IsCabecalho = false;
                        linha = 2;
                        // One iteration per row of the list taken from Tag. An empty list writes
                        // only the header and still saves the file.
                        for (var i = 0; i < invetarios.Count; i++)
                        {
                            var inventario = invetarios[i];
                            
                            // Every row needs a non-null Produto, or this line throws and no file
                            // is saved.
                            excel.Escrever(linha, 1, inventario.Produto.Id);
                            excel.Escrever(linha, 2, inventario.Produto.Nome);
                            excel.Escrever(linha, 3, inventario.Produto.Ncm);
                            // Quantity, unit value and total are written as the row holds them,
                            // without the rounding used for ValorInventarios.
                            excel.Escrever(linha, 4, inventario.Quantidade);
                            excel.Escrever(linha, 5, inventario.Valor);
                            excel.Escrever(linha, 6, inventario.Total);
                            excel.Escrever(linha, 7, inventario.Lote);
                            // Deposito may be null, in which case the cell receives null.
                            excel.Escrever(linha, 8, inventario.Deposito?.Nome);

                            // Zebra flips after every data row so that consecutive rows alternate.
                            excel.Zebra = !excel.Zebra;
                            // Moves to the next sheet row, so list index i lands on row i + 2.
                            linha++;
                        }
                        // path is the command parameter; a null path throws before anything is
                        // saved.
                        excel.Salvar(path.ToString());
                    }

                    // Reached only after the file is saved.
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion
        #region ASync ExportarInventario

        /// <summary>
        /// Generates a fiscal file containing only the inventory, for the date in FiltroData,
        /// inside the period set below.
        /// </summary>
        private async void ExportarInventarioExecute()
        {
            // Same busy guard as the other commands.
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    // The cached command is stored so views can tell which command finished.
                    ComandoExecutado = _ExportarInventarioCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Cancelling here happens before the path is read or any file is generated.
                    if (ComandoCancelado) return;


                    // The output path comes from Tag, not from a command parameter; a null Tag
                    // throws and the message goes to RespostaComando.
                    var path = Tag.ToString();

                    // From any day of a month, these give the first and last day of the previous
                    // month. In January both fall in December of the year before.
                    using (var spedFiscal = new SpedFiscal
                    {
                        DataInicial = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1),
                        DataFinal = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1),
                        DataInventario = FiltroData.Value,
                        SomenteInventario = true
                    })
                    {
                        // The generator is disposed by the using block once the file is written or
                        // generation throws.
                        spedFiscal.GerarArquivo(path);
                    }

                    // Set only after GerarArquivo returns without throwing.
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Takes no parameter, so the caller must set Tag to the output path before executing.
        /// </summary>
        public ICommand ExportarInventarioCommand => _ExportarInventarioCommand ?? (_ExportarInventarioCommand = new CommandHandler(() => ExportarInventarioExecute()));


        #endregion


        /// <summary>
        /// Defaults: today's date, only items with balance, reserves ignored and only active
        /// products.
        /// </summary>
        private DateTime? _FiltroData = DateTime.Today;
        /// <summary>
        /// Holds only the company Id; the Empresa passed to InventarioBll.Listar is built from it
        /// on each generate.
        /// </summary>
        private int? _FiltroEmpresa;
        private Deposito _FiltroDeposito;
        private InventarioTipoValor _FiltroTipoValor;
        private bool _FiltroSomenteComSaldo = true;
        private bool _FiltroIgnorarReserva = true;
        private bool _FiltroSepararDeposito;
        private bool _FiltroSepararLote;
        private StatusProduto? _FiltroStatus = StatusProduto.Ativo;
        private Produto _FiltroProduto;
        private GrupoProduto _FiltroGrupo;
        private Marca _FiltroMarca;
        private Departamento _FiltroDepartamento;
        private Pessoa _FiltroFornecedor;
        private List<Inventario> _Inventarios;
        private decimal _ValorInventarios;
        /// <summary>
        /// Initialized here so the Unidades property starts as an empty list.
        /// </summary>
        private List<UnidadeMedida> _Unidades = new List<UnidadeMedida>();

        /// <summary>
        /// Filled on first read of the matching command property and reused afterwards.
        /// </summary>
        private ICommand _GerarInventarioCommand;
        private ICommand _ExportarExcelCommand;
        private ICommand _ExportarInventarioCommand;

        /// <summary>
        /// These are assigned only in the constructor, from the session rights.
        /// </summary>
        private bool _NivelImprimir;
        private bool _NivelExportarExcel;
        private bool _NivelExportarSped;
    }
}

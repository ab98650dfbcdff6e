/*
 * Drives a stock-movement screen. The user sets the filter properties, and the search command
 * loads the matching movements from the database into Movimentacoes. The export command writes a
 * list of movements to a spreadsheet file, and the save command stores MovimentacaoSelecionada
 * inside a transaction. Each command runs its work on a pool thread through Task.Run and follows
 * the same steps with the base class: mark busy, set the wait text and executed command, raise the
 * before-event, stop if cancelled, do the work, then clear busy and raise the after-event in
 * finally. Errors are logged and their message is put in RespostaComando instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// ViewModel para Estoque Movimentação
    /// </summary>
    public class EstoqueMovimentacao_ViewModel : Base_ViewModel
    {
        #region Níveis de acesso

        /// <summary>
        /// Written only by the constructor, from the session's permission check, because the
        /// property setter is private.
        /// </summary>
        private bool _NivelCadastrar;

        /// <summary>
        /// Informar se usuário possui acesso a cadastrar
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                if (_NivelCadastrar == value) return;
                _NivelCadastrar = value;
                // PermiteCadastrar is derived from this flag, so it is notified too; without this,
                // bindings to it would keep the old value.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Informar se usuário possui nível para usar este recurso
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        #endregion
        
        #region Campos Filtros

        /// <summary>
        /// Defaults to today at midnight and is passed to the query unchanged, so any time of day
        /// set here becomes part of the lower bound.
        /// </summary>
        private DateTime _FiltroDataI = DateTime.Today;
        public DateTime FiltroDataI
        {
            get => _FiltroDataI;
            set
            {
                // An unchanged value returns early so no change notification fires; the other
                // filter setters follow the same pattern.
                if (_FiltroDataI.Equals(value)) return;
                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        /// <summary>
        /// The search uses only the date part of this value and turns it into the last tick of that
        /// day.
        /// </summary>
        private DateTime _FiltroDataF = DateTime.Today;
        public DateTime FiltroDataF
        {
            get => _FiltroDataF;
            set
            {
                if (_FiltroDataF.Equals(value)) return;
                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        /// <summary>
        /// Null means every company; otherwise it is matched in memory against each movement's
        /// IdEmpresa after the database query returns.
        /// </summary>
        private int? _FiltroEmpresa;
        public int? FiltroEmpresa
        {
            get => _FiltroEmpresa;
            set
            {
                if (_FiltroEmpresa.Equals(value)) return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        private Usuario _FiltroUsuario;
        public Usuario FiltroUsuario
        {
            get => _FiltroUsuario;
            set
            {
                if (Equals(_FiltroUsuario, value)) return;
                _FiltroUsuario = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroUsuario));
            }
        }

        private Deposito _FiltroDeposito;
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

        private Produto _FiltroProduto;
        public Produto FiltroProduto
        {
            get => _FiltroProduto;
            set
            {
                if (Equals(_FiltroProduto, value)) return;
                _FiltroProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }

        private string _FiltroLote;
        public string FiltroLote
        {
            get => _FiltroLote;
            set
            {
                // Ordinal comparison is case-sensitive, so a change in letter case alone still
                // counts as a change and notifies.
                if (String.Equals(_FiltroLote, value, System.StringComparison.Ordinal)) return;
                _FiltroLote = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroLote));
            }
        }

        private string _FiltroOrigem;
        public string FiltroOrigem
        {
            get => _FiltroOrigem;
            set
            {
                if (String.Equals(_FiltroOrigem, value, System.StringComparison.Ordinal)) return;
                _FiltroOrigem = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOrigem));
            }
        }

        private long? _FiltroId1;
        public long? FiltroId1
        {
            get => _FiltroId1;
            set
            {
                if (_FiltroId1.Equals(value)) return;
                _FiltroId1 = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroId1));
            }
        }

        private long? _FiltroId2;
        public long? FiltroId2
        {
            get => _FiltroId2;
            set
            {
                if (_FiltroId2.Equals(value)) return;
                _FiltroId2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroId2));
            }
        }

        /// <summary>
        /// When true, the search keeps only movements whose Estoque is non-zero.
        /// </summary>
        private bool _IgnorarEstoque;
        public bool IgnorarEstoque
        {
            get => _IgnorarEstoque;
            set
            {
                if (_IgnorarEstoque == value) return;
                _IgnorarEstoque = value;
                Lorlaren_NotifyPropertyChanged(nameof(IgnorarEstoque));
            }
        }

        /// <summary>
        /// When true, the search keeps only movements whose Reservado is non-zero.
        /// </summary>
        private bool _IgnorarReserva;
        public bool IgnorarReserva
        {
            get => _IgnorarReserva;
            set
            {
                if (_IgnorarReserva == value) return;
                _IgnorarReserva = value;
                Lorlaren_NotifyPropertyChanged(nameof(IgnorarReserva));
            }
        }

        #endregion

        #region Campos Gerais

        /// <summary>
        /// Starts as the movement built in the constructor and is what the save command stores.
        /// </summary>
        private EstoqueMovimentacao _MovimentacaoSelecionada;
        public EstoqueMovimentacao MovimentacaoSelecionada
        {
            get => _MovimentacaoSelecionada;
            set
            {
                if (Equals(_MovimentacaoSelecionada, value)) return;
                _MovimentacaoSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(MovimentacaoSelecionada));
            }
        }

        private List<EstoqueMovimentacao> _Movimentacoes;

        public List<EstoqueMovimentacao> Movimentacoes
        {
            get => _Movimentacoes;
            set
            {
                // Equals on a list compares references, so assigning a newly built list always
                // notifies, even when its contents are the same.
                if (Equals(_Movimentacoes, value)) return;
                _Movimentacoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Movimentacoes));
            }
        }

        #endregion

        #region Construtor

        public EstoqueMovimentacao_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAcertoEstoqueCadastrar);

            // Fills in the movement to be saved with the session's company id and user and a fixed
            // origin text, so a save without further edits still carries them.
            MovimentacaoSelecionada = new EstoqueMovimentacao() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id, Usuario = Sessao.Current.Acesso.Usuario, Origem = "Acerto de Estoque" };
        }

        #endregion

        #region Métodos

        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
        }

        #endregion

        #region Comandos

        #region Comando PesquisarCommand

        /// <summary>
        /// Created on the first read of PesquisarCommand and reused afterwards; the same instance
        /// is stored in ComandoExecutado so listeners can tell which command ran.
        /// </summary>
        private ICommand _PesquisarCommand;

        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(
                    () =>
                    {
                        PesquisarCommandExecute();
                    }));
            }
        }

        private async void PesquisarCommandExecute()
        {
            // The check and the set run synchronously on the caller before the first await, so a
            // second click during a search returns here instead of starting another search.
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando..";
                ComandoExecutado = _PesquisarCommand;
                AvisosComando = "";
                RespostaComando = "";
                Sucesso = false;
                AntesExecutarComandoRaise(this, new EventArgs());
                // Returning here still runs the finally block, so busy is cleared and the
                // after-event is raised while Sucesso stays false.
                if (ComandoCancelado) return;

                // The upper date bound is the last tick of the final day: Date drops the time,
                // AddDays(1) gives the next midnight and AddTicks(-1) steps back one tick, so a
                // final day chosen at 15:00 becomes 23:59:59.9999999 of that day.
                using (var conexao = new Conexao())
                {
                    // The session company is always applied before any optional filter. Both date
                    // bounds are inclusive, and the optional filters below are combined with AND.
                    // When a warehouse filter is set, movements with no warehouse are dropped. A
                    // blank or whitespace-only lot or origin means no filter.
                    var query = new EstoqueMovimentacaoDal(conexao).Listar(FiltroDataI, FiltroDataF.Date.AddDays(1).AddTicks(-1), Sessao.Current.Acesso.Empresa, FiltroUsuario, FiltroDeposito, FiltroProduto,
                        String.IsNullOrWhiteSpace(FiltroLote) ? null : FiltroLote, String.IsNullOrWhiteSpace(FiltroOrigem) ? null : FiltroOrigem, FiltroId1, FiltroId2, carga: CargaBusca.Completa)
                        .Where(w => FiltroEmpresa == null || w.IdEmpresa == FiltroEmpresa);
                    // The filters are chained on the enumerable, so with both flags set a movement
                    // needs both a non-zero Estoque and a non-zero Reservado.
                    if (IgnorarEstoque) query = query.Where(w => w.Estoque != 0);
                    if (IgnorarReserva) query = query.Where(w => w.Reservado != 0);

                    // ToList runs inside the using block, so any enumeration that needs the
                    // connection happens before the connection is disposed.
                    var valores = query.ToList();

                    // Comparing y to x sorts by Inclusao in descending order, newest first;
                    // List.Sort is not stable, so movements with equal Inclusao can come in any
                    // order.
                    valores.Sort((x, y) => y.Inclusao.CompareTo(x.Inclusao));

                    Movimentacoes = valores;
                }
                Sucesso = true;
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                // Movimentacoes keeps its previous list when the query fails, because it is
                // assigned only after a successful load.
                RespostaComando = ex.Message;
            }
            finally
            {
                IsBusy = false;
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        });
        }

        #endregion

        #region ExportarExcelCommand

        /// <summary>
        /// Comando de Exportar Excel
        /// </summary>
        private ICommand _ExportarExcelCommand;

        /// <summary>
        /// Comando de Exportar Excel
        /// </summary>
        public ICommand ExportarExcelCommand
        {
            get
            {
                // The command parameter is passed on as the target file path.
                return _ExportarExcelCommand ?? (_ExportarExcelCommand = new CommandHandler(
                    (object path) =>
                    {
                        ExportarExcelCommandExecute(path);
                    }));
            }
        }

        /// <summary>
        /// Comando de Exportar Excel
        /// </summary>
        private async void ExportarExcelCommandExecute(object path)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando...";
                // Unlike search and save, this command does not clear AvisosComando,
                // RespostaComando or Sucesso first, so they keep their earlier values until set
                // below.
                ComandoExecutado = _ExportarExcelCommand;
                AntesExecutarComandoRaise(this, new EventArgs());
                if (ComandoCancelado) return;

                // The list is read from Tag, not from Movimentacoes; a Tag of another type throws
                // InvalidCastException and a null Tag fails at movs.Count, and both end in the
                // catch below.
                var movs = (List<EstoqueMovimentacao>)Tag;
                using (var ex = new Escrita())
                {
                    // The workbook is started and its sheet renamed before any cell is written.
                    ex.Iniciar();
                    ex.RenomearWorksheet("Estoque-Movimentação");

                    var linha = 1;
                    // IsCabecalho is switched on only around the nine header cells of row 1, so
                    // the data rows are written without it.
                    ex.IsCabecalho = true;
                    ex.Escrever(linha, 1, "# ID");
                    ex.Escrever(linha, 2, "Data/Hora");
                    ex.Escrever(linha, 3, "Usuário");
                    ex.Escrever(linha, 4, "Produto");
                    ex.Escrever(linha, 5, "Depósito");
                    ex.Escrever(linha, 6, "Lote");
                    ex.Escrever(linha, 7, "Origem");
                    ex.Escrever(linha, 8, "Estoque");
                    ex.Escrever(linha, 9, "Reservado");
                    ex.IsCabecalho = false;

                    // Data starts on row 2 with one row per movement: movs[i] goes to row i + 2,
                    // so the third movement (i = 2) goes to row 4.
                    linha = 2;
                    for (int i = 0; i < movs.Count; i++)
                    {
                        var mov = movs[i];
                        ex.Escrever(linha, 1, mov.Id);
                        ex.Escrever(linha, 2, mov.Inclusao);
                        // Usuario and Produto are read without a null check, so a null one throws
                        // and the whole export goes to the catch, while Deposito uses ?. and a
                        // movement without a warehouse writes a null name.
                        ex.Escrever(linha, 3, mov.Usuario.Nome);
                        ex.Escrever(linha, 4, mov.Produto.Nome);
                        ex.Escrever(linha, 5, mov.Deposito?.Nome);
                        ex.Escrever(linha, 6, mov.Lote);
                        ex.Escrever(linha, 7, mov.Origem);
                        ex.Escrever(linha, 8, mov.Estoque);
                        ex.Escrever(linha, 9, mov.Reservado);
                        // Flipped after each row, so consecutive data rows alternate the Zebra
                        // setting.
                        ex.Zebra = !ex.Zebra;
                        linha++;
                    }

                    // The file is saved only after every row is written; a null path throws
                    // NullReferenceException here, which the catch below handles.
                    ex.Salvar(path.ToString());
                }

                Sucesso = true;
            }
            catch (Exception ex)
            {
                RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
            }
            finally
            {
                IsBusy = false;
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        });
        }

        #endregion

        #region Comando SalvarCommand

        private ICommand _SalvarCommand;

        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(
                    () =>
                    {
                        SalvarCommandExecute();
                    }));
            }
        }

        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando..";
                    ComandoExecutado = _SalvarCommand;
                    AvisosComando = "";
                    RespostaComando = "";
                    Sucesso = false;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var conexao = new Conexao())
                    {
                        // Commit is reached only when Salvar returns without throwing; otherwise
                        // the exception skips it and goes to the catch.
                        conexao.StartTransaction();
                        // Saves MovimentacaoSelecionada as it stands; the selection is not
                        // replaced or reset after saving.
                        EstoqueMovimentacaoBll.Salvar(MovimentacaoSelecionada, conexao);
                        conexao.Commit();
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    Funcoes.GravarLog(ex);
                    RespostaComando = ex.Message;
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #endregion
    }
}

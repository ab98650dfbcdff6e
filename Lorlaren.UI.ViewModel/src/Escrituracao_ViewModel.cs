/*
 * Collects the options for generating a tax bookkeeping file, either SPED Fiscal or SPED
 * Contribuições, and runs the generation from one command. The constructor fills defaults from the
 * logged-in company's tax regime and from the calendar, and the properties carry the user's edits.
 * GerarArquivoCommand builds the matching generator, subscribes to its progress event, writes the
 * file to CaminhoArquivo and copies the produced text into Conteudo. While the command holds
 * IsBusy, Sped_EstadoAtualChanged copies the generator's progress messages into TextoAguardar.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Model;
using Lorlaren.Sped;
using Lorlaren.Tools;
using System;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel {
    public sealed class Escrituracao_ViewModel : Base_ViewModel {

        #region Construtores 

        public Escrituracao_ViewModel() {
            TipoArquivo = TipoEscrituracao.SpedFiscal;
            CaminhoArquivo = string.Empty;
            // This flag and IsZerarIpiEntradas default to true only for companies under the Lucro
            // Real regime, and to false under any other regime.
            IsIgnorarEntradasSpedContribuicoes = Sessao.Current.Acesso.Empresa.RegimeTributario == RegimeTributario.LucroReal;
            IsZerarIcmsEntradaSemSaida = true;
            IsArquivoUnificado = true;
            IsZerarIpiEntradas = Sessao.Current.Acesso.Empresa.RegimeTributario == RegimeTributario.LucroReal;
            // Defaults to the whole previous month: run on any day in March, this gives 1
            // February. In January, AddMonths carries the year back to December. Both calls shift
            // the same date, so the year and month stay consistent.
            DataInicial = new DateTime(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month, 1);
            // Day 1 plus one month minus one day is the last day of that month, whatever its
            // length, e.g. 28 or 29 for February.
            DataFinal = DataInicial.AddMonths(1).AddDays(-1);
            DataInventario = null;
        }

        #endregion

        #region Propriedades (públicas)

        private string _Conteudo;
        private TipoEscrituracao _TipoArquivo;
        private string _CaminhoArquivo;
        private DateTime _DataInicial;
        private DateTime _DataFinal;
        private DateTime? _DataInventario;
        private bool _IsArquivoUnificado;
        private bool _IsIgnorarEntradasSpedContribuicoes;
        private bool _IsZerarIpiEntradas;
        private bool _IsZerarIcmsEntradaSemSaida;

        public string Conteudo {
            get { return _Conteudo; }
            private set {
                // Ordinal comparison means only an exactly equal text skips the notification; the
                // setter is private because the text is filled only from the generator's output.
                if (string.Equals(_Conteudo, value, StringComparison.Ordinal))
                    return;
                _Conteudo = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public TipoEscrituracao TipoArquivo {
            get { return _TipoArquivo; }
            set {
                if (_TipoArquivo == value)
                    return;
                _TipoArquivo = value;
                // IsSpedFiscal and IsSpedContribuicoes are computed from TipoArquivo, so they must
                // be announced here for their bindings to refresh.
                Lorlaren_NotifyPropertyChanged(nameof(IsSpedFiscal));
                Lorlaren_NotifyPropertyChanged(nameof(IsSpedContribuicoes));
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public string CaminhoArquivo {
            get { return _CaminhoArquivo; }
            set {
                if (string.Equals(_CaminhoArquivo, value, StringComparison.Ordinal))
                    return;
                _CaminhoArquivo = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public DateTime DataInicial {
            get { return _DataInicial; }
            set {
                if (DateTime.Equals(_DataInicial, value))
                    return;
                _DataInicial = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public DateTime DataFinal {
            get { return _DataFinal; }
            set {
                if (DateTime.Equals(_DataFinal, value))
                    return;
                _DataFinal = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public DateTime? DataInventario {
            get { return _DataInventario; }
            set {
                if (Nullable.Equals(_DataInventario, value))
                    return;
                _DataInventario = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public bool IsArquivoUnificado {
            get { return _IsArquivoUnificado; }
            set {
                if (_IsArquivoUnificado == value)
                    return;
                _IsArquivoUnificado = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public bool IsIgnorarEntradasSpedContribuicoes {
            get { return _IsIgnorarEntradasSpedContribuicoes; }
            set {
                if (_IsIgnorarEntradasSpedContribuicoes == value)
                    return;
                _IsIgnorarEntradasSpedContribuicoes = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public bool IsZerarIpiEntradas {
            get { return _IsZerarIpiEntradas; }
            set {
                if (_IsZerarIpiEntradas == value)
                    return;
                _IsZerarIpiEntradas = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public bool IsZerarIcmsEntradaSemSaida {
            get { return _IsZerarIcmsEntradaSemSaida; }
            set {
                if (_IsZerarIcmsEntradaSemSaida == value)
                    return;
                _IsZerarIcmsEntradaSemSaida = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public bool IsSpedFiscal => TipoArquivo == TipoEscrituracao.SpedFiscal;

        public bool IsSpedContribuicoes => TipoArquivo == TipoEscrituracao.SpedContribuicoes;

        #endregion

        #region Métodos (protegidos)

        private void CanExecuteAllCommands() {
        }
        #endregion

        #region Comandos 

        private ICommand _GerarArquivoCommand;

        public ICommand GerarArquivoCommand {
            get { return _GerarArquivoCommand ?? (_GerarArquivoCommand = new CommandHandler(() => GerarArquivoCommandExecute())); }
        }

        private async void GerarArquivoCommandExecute() {
            if (IsBusy)
                return;

            // Set synchronously before the task is scheduled, so a repeated click is rejected by
            // the guard above.
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, gerando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _GerarArquivoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, which clears IsBusy and raises
                    // the after-event.
                    if (ComandoCancelado)
                        return;

                    var inicio = DateTime.Now;
                    var fim = DateTime.MaxValue;

                    // Only the two listed types produce a file; for any other TipoArquivo value
                    // the switch does nothing, and the method still goes on to set Sucesso.
                    switch (TipoArquivo) {
                        case TipoEscrituracao.SpedFiscal:
                            // For SPED Fiscal the final date is moved to 23:59:59 of the chosen
                            // day, so entries timestamped at any time that day fall inside the
                            // range; a final date of the 31st becomes the 31st at 23:59:59.
                            var spedFiscal = new SpedFiscal {
                                DataInicial = DataInicial.Date,
                                DataFinal = DataFinal.Date.AddDays(1).AddSeconds(-1),
                                DataInventario = DataInventario,
                                SomenteInventario = false,
                                ZerarIpiEntradas = IsZerarIpiEntradas,
                                ZerarIcmsEntradaSemSaida = IsZerarIcmsEntradaSemSaida
                            };
                            // The handler is attached before GerarArquivo is called, so progress
                            // raised during generation reaches TextoAguardar.
                            spedFiscal.EstadoAtualChanged += Sped_EstadoAtualChanged;
                            spedFiscal.GerarArquivo(CaminhoArquivo);
                            Conteudo = spedFiscal.Conteudo;
                            break;
                        case TipoEscrituracao.SpedContribuicoes:
                            // SPED Contribuições receives the dates exactly as held, without the
                            // end-of-day adjustment applied for SPED Fiscal.
                            var spedContribuicoes = new SpedContribuicoes {
                                DataInicial = DataInicial,
                                DataFinal = DataFinal,
                                IgnorarEntradas = IsIgnorarEntradasSpedContribuicoes,
                                ZerarIpiEntradas = IsZerarIpiEntradas
                            };
                            spedContribuicoes.EstadoAtualChanged += Sped_EstadoAtualChanged;
                            spedContribuicoes.GerarArquivo(CaminhoArquivo);
                            Conteudo = spedContribuicoes.Conteudo;
                            break;
                    }
                    // The elapsed generation time in seconds is written to the console; it does
                    // not affect the result.
                    var diferenca = DateTime.Now - inicio;
                    Console.Write(diferenca.TotalSeconds);
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Atualiza a tela de acordo com o estado atual dos arquivos
        /// </summary>
        private void Sped_EstadoAtualChanged(object sender, EventArgs e) {
            // The sender is the generator that raised the event; its EstadoAtual text replaces the
            // waiting message shown while the command runs.
            TextoAguardar = (sender as IEstadoAtual).EstadoAtual;
        }

        #endregion
    }
}

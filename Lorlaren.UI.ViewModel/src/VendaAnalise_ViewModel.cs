/*
 * Sales-margin analysis for one Venda: Carregar builds or refreshes AnaliseSelecionada and its
 * items from the database and product costs, Salvar validates and stores the analysis with its
 * items, Aplicar writes the analysed unit prices back into the sale and rebuilds its invoices, and
 * Excluir removes the analysis. AnaliseSelecionada is the state all four share, so Carregar has to
 * run first; the constructor only leaves an empty VendaAnalise. Commands follow the
 * busy/cancel/log pattern of the other view models. Each database-writing command uses one Conexao
 * with StartTransaction and Commit, so its writes are grouped in a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System.Windows;
using Lorlaren.Tools;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class VendaAnalise_ViewModel : Base_ViewModel
    {
        #region Construtor

        /// <summary>
        /// Both selections start non-null so bindings can read them before CarregarCommand has
        /// loaded anything.
        /// </summary>
        public VendaAnalise_ViewModel()
        {
            AnaliseSelecionada = new VendaAnalise();
            AnaliseSelecionadaItem = new VendaAnaliseItem();
        }

        #endregion

        #region Variaveis

        VendaAnalise _analiseSelecionada;
        public VendaAnalise AnaliseSelecionada
        {
            get { return _analiseSelecionada; }
            set
            {
                // Assigning the same instance does nothing; a different object always replaces the
                // selection and notifies, even when it holds the same data.
                if (Equals(_analiseSelecionada, value))
                    return;

                _analiseSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(AnaliseSelecionada));
            }
        }

        VendaAnaliseItem _analiseSelecionadaItem;
        public VendaAnaliseItem AnaliseSelecionadaItem
        {
            get { return _analiseSelecionadaItem; }
            set
            {
                if (Equals(_analiseSelecionadaItem, value))
                    return;

                _analiseSelecionadaItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(AnaliseSelecionadaItem));
            }
        }

        #endregion 

        #region COMMANDS

        ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new
                    CommandHandler(() =>
                    SalvarCommandExecute()
                    ));
            }
        }

        /// <summary>
        /// Stores the header first and then each item, all on one connection inside one
        /// transaction.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";

                    ComandoExecutado = _SalvarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Every item is validated before any connection opens, so one invalid item
                    // stops the whole save with nothing written.
                    foreach (VendaAnaliseItem analiseItem in AnaliseSelecionada.Itens)
                    {
                        Business.VendaAnaliseItemBll.Validar(analiseItem);
                    }

                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();

                        VendaAnaliseDal dalAnalise = new VendaAnaliseDal(conexao);
                        dalAnalise.Salvar(AnaliseSelecionada);

                        foreach (VendaAnaliseItem analiseItem in AnaliseSelecionada.Itens)
                        {
                            // The back reference is set after the header is saved, so each item
                            // points to the stored header.
                            analiseItem.VendaAnalise = AnaliseSelecionada;
                            VendaAnaliseItemDal dalAnaliseItem = new VendaAnaliseItemDal(conexao);
                            dalAnaliseItem.Salvar(analiseItem);
                        }
                        // Commit is reached only when every Salvar succeeded; an exception skips
                        // it and goes to the catch.
                        conexao.Commit();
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

        ICommand _AplicarCommand;
        public ICommand AplicarCommand
        {
            get
            {
                return _AplicarCommand ?? (_AplicarCommand = new
                    CommandHandler(() =>
                    AplicarCommandExecute()
                    ));
            }
        }

        /// <summary>
        /// Loads the full sale, adjusts each sale item against its analysis item, saves the items,
        /// then deletes and recalculates the sale's invoices, all in one transaction.
        /// </summary>
        private async void AplicarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, aplicando...";

                    ComandoExecutado = _AplicarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();

                        VendaDal dalVenda = new VendaDal(conexao);
                        Venda venda = dalVenda.Carregar(AnaliseSelecionada.Venda.IdEmpresa, AnaliseSelecionada.Venda.Id, CargaBusca.Completa);

                        foreach (var item in venda.Itens)
                        {
                            // Sale items are matched to analysis items by VendaItem.Id. Sale items
                            // with no analysis item, or whose price already equals the analysed
                            // TotalUnitario, are left unchanged but are still saved below.
                            var analiseItem = AnaliseSelecionada.Itens.Find(x => x.VendaItem.Id == item.Id);
                             if(analiseItem != null && item.ValorUnitario !=  analiseItem.TotalUnitario)
                            {
                                // A lower sale price is raised to the analysed one. After that the
                                // two are equal, so the discount branch below no longer applies to
                                // this item.
                                if (item.ValorUnitario < analiseItem.TotalUnitario)
                                {
                                    item.ValorUnitario = analiseItem.TotalUnitario;
                                }
                                // Price above the analysis: the difference goes into the discount
                                // rather than lowering the price. Example: Quantidade 3, item
                                // TotalUnitario 15, analysed 12 gives 3 × (15 − 12) = 9 added to
                                // Desconto.
                                if (item.ValorUnitario > analiseItem.TotalUnitario)
                                {
                                    decimal valorDesconto = item.Quantidade * (item.TotalUnitario - analiseItem.TotalUnitario);
                                    item.Desconto = item.Desconto + valorDesconto;
                                }
                            }
                        }
                        foreach (VendaItem item in venda.Itens)
                        {
                            Business.VendaItemBll.Salvar(item, venda, conexao, false);
                        }

                        // Old invoices are deleted before CalcularFaturas fills venda.Faturas,
                        // because they were based on the old item values and would otherwise sit
                        // next to the new ones.
                        List <VendaFatura> faturas = new VendaFaturaDal(conexao).Listar(venda, null, CargaBusca.Simples);
                        foreach (var vfatura in faturas)
                        {
                            new VendaFaturaDal(conexao).Excluir(vfatura.Id);
                        }
                        Business.VendaBll.CalcularFaturas(venda, conexao);
                        foreach (var fatura in venda.Faturas)
                        {
                            new VendaFaturaDal(conexao).Salvar(fatura);
                        };
                        conexao.Commit();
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

        ICommand _CarregarCommand;
        public ICommand CarregarCommand
        {
            get
            {
                return _CarregarCommand ?? (_CarregarCommand = new
                    CommandHandler(venda =>
                    CarregarCommandExecute(venda
                    )));
            }
        }

        /// <summary>
        /// The argument must be a Venda. If an analysis exists for it, it is reloaded and extended;
        /// otherwise a new analysis is built from the sale's stored items.
        /// </summary>
        private async void CarregarCommandExecute(object venda)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando...";

                    ComandoExecutado = _CarregarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao conexao = new Conexao())
                    {
                        // The hard cast throws for a non-Venda argument. The exception lands in
                        // the catch below and sets RespostaComando.
                        Venda ven = (Venda)venda;
                        List<VendaAnaliseItem> itensNovos = new List<VendaAnaliseItem>();
                        VendaAnalise vendaAnalise = new VendaAnaliseDal(conexao).Carregar(ven, CargaBusca.Simples);
                        
                        if(vendaAnalise != null)
                        {
                            AnaliseSelecionada = vendaAnalise;
                            // The items are listed separately because the header is loaded with
                            // CargaBusca.Simples.
                            AnaliseSelecionada.Itens = new VendaAnaliseItemDal(conexao).Listar(AnaliseSelecionada);

                            // caso tenha itens novos na venda, gera uma análise específica para esses itens
                            if(ven.Itens.Any())
                            {
                                // Every sale item is checked, whatever the item counts. New
                                // items are those whose Id is not found among the analysis items.
                                foreach (var item in ven.Itens)
                                {
                                    if(!AnaliseSelecionada.Itens.Exists(x => x.VendaItem.Id == item.Id))
                                    {
                                        VendaAnaliseItem novoVAItem = Novo(item, conexao);
                                        itensNovos.Add(novoVAItem);
                                    }
                                }
                            }
                            // percorrendo os itens para atualizar o último custo
                            foreach (var analiseItem in AnaliseSelecionada.Itens)
                            {
                                // Each stored item is reloaded by Id and its cost and margin
                                // fields are copied over. This runs before itensNovos is appended,
                                // so only items that already exist are refreshed; new ones already
                                // hold current values from Novo.
                                VendaAnaliseItem nvoAnaliseItem = new VendaAnaliseItemDal(conexao).Carregar(analiseItem.Id);
                                analiseItem.Parcial2 = nvoAnaliseItem.Parcial2;
                                analiseItem.UltimaCompra = nvoAnaliseItem.UltimaCompra;
                                analiseItem.CustoBase = nvoAnaliseItem.CustoBase;
                                analiseItem.Ipi = nvoAnaliseItem.Ipi;
                                analiseItem.IcmsSt = nvoAnaliseItem.IcmsSt;
                                analiseItem.TipoFreteProduto = nvoAnaliseItem.TipoFreteProduto;
                                analiseItem.Frete = nvoAnaliseItem.Frete;
                                analiseItem.MargemBruta = nvoAnaliseItem.MargemBruta;
                                analiseItem.MargemMarkup = nvoAnaliseItem.MargemMarkup;
                                analiseItem.TotalUnitario = nvoAnaliseItem.TotalUnitario;
                                analiseItem.PorcentagemCompra = nvoAnaliseItem.PorcentagemCompra;
                            }
                            // New items are appended only after the refresh loop, because they
                            // have not been stored yet and could not be reloaded by Id.
                            if (itensNovos.Any())
                            {
                                AnaliseSelecionada.Itens.AddRange(itensNovos);
                            }
                        }
                        else
                        {
                            // adicionando nova analise com os itens da venda
                            AnaliseSelecionada = new VendaAnalise();
                            // This branch reloads the sale and its items from the database instead
                            // of using the passed object, so the new analysis reflects the stored
                            // sale.
                            AnaliseSelecionada.Venda = new VendaDal(conexao).Carregar((venda as Venda).IdEmpresa, (venda as Venda).Id, CargaBusca.Simples);
                            AnaliseSelecionada.Venda.Itens = new VendaItemDal(conexao).Listar(venda: AnaliseSelecionada.Venda);

                            foreach (var item in AnaliseSelecionada.Venda.Itens)
                            {
                                VendaAnaliseItem nvItem = Novo(item, conexao);
                                itensNovos.Add(nvItem);
                            }
                            AnaliseSelecionada.Itens = itensNovos;
                        }
                        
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

        /// <summary>
        /// Builds an unsaved analysis item from the product's current cost settings and the last
        /// purchase record that DfeItemDal.UltimaCompra returns for the product.
        /// </summary>
        public VendaAnaliseItem Novo(VendaItem item, Conexao conexao)
        {
            Produto prod = new ProdutoDal(conexao).Carregar(item.Produto.Id);
            DfeItem dfeItemUC = new DfeItemDal(conexao).UltimaCompra(prod);
            VendaAnaliseItem nvItem = new VendaAnaliseItem();
            nvItem.VendaItem = item;
            nvItem.Parcial2 = prod.Parcial2;
            // Last purchase cost per converted unit: (Quantidade × (ValorUnitario +
            // ValorUnitario2) − DescontoValor) / QuantidadeConvertida. Example: 10 × (5 + 1) − 6 =
            // 54, and 54 / 12 = 4.5. Without a purchase record it falls back to Parcial2.
            if(dfeItemUC != null)
                nvItem.UltimaCompra = (dfeItemUC.Quantidade * (dfeItemUC.ValorUnitario + dfeItemUC.DadosCompra.ValorUnitario2) - dfeItemUC.DescontoValor) / dfeItemUC.DadosCompra.QuantidadeConvertida;
            else
                nvItem.UltimaCompra = prod.Parcial2;
            nvItem.CustoBase = prod.Parcial2;
            nvItem.Ipi = prod.CustoIpiAliquota;
            nvItem.IcmsSt = prod.CustoIcmsStAliquota;
            nvItem.TipoFreteProduto = prod.CustoTipoFrete;
            nvItem.Frete = prod.CustoFrete;
            nvItem.MargemBruta = prod.MargemBruta;
            nvItem.MargemMarkup = prod.MargemMarkup;
            // The sale's unit price is derived from the item total and rounded to four places.
            // Example: 100 / 3 gives 33.3333.
            nvItem.TotalUnitario = Funcoes.Arredondar(item.Total / item.Quantidade, 4);
            nvItem.PorcentagemCompra = prod.CustoPorcentagemCompra;

            return nvItem;
        }


        ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new
                    CommandHandler(() =>
                    ExcluirCommandExecute()
                    ));
            }
        }

        /// <summary>
        /// Deletes the analysis header and then each of its items by Id, in one transaction.
        /// AnaliseSelecionada itself is left as it was.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo...";

                    ComandoExecutado = _ExcluirCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;
                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();
                        // The header is deleted before its items; both deletes share one
                        // transaction, so Commit runs only after all of them succeed.
                        new VendaAnaliseDal(conexao).Excluir(AnaliseSelecionada);
                        foreach (var analiseItem in AnaliseSelecionada.Itens)
                        {
                            new VendaAnaliseItemDal(conexao).Excluir(analiseItem.Id);
                        }
                        conexao.Commit();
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
    }
}

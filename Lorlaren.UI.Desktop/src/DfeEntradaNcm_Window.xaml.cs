/*
 * Lets the user review the items of a loaded DFe and write an item's NCM back to its product
 * record. On initialisation the window creates its view model, hands it the tag last recorded by
 * PantherTabs and runs the load command. The change button saves only after three checks have
 * passed: an item is selected, the user has the product-change access level, and the user
 * confirms. Afterwards it refreshes the grid.
 */
using Microsoft.Win32;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para DfeEntradaNcm_Window.xaml
    /// </summary>
    public partial class DfeEntradaNcm_Window : MahApps.Metro.Controls.MetroWindow, Shared.IPantherWindow
    {
        public DfeEntradaNcm_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DfeTerceiro_ViewModel contexto = new();
            this.DataContext = contexto;
            // The tag is assigned before the load command executes, so swapping these two lines
            // would run the load before the tag is in place.
            contexto.Tag = PantherTabs.Instancia.LastTag;
            contexto.CarregarDfeCommand.Execute(null);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
           
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void BtnAlterarItem_Click(object sender, RoutedEventArgs e)
        {
            Dfe_ViewModel contexto = (Dfe_ViewModel)this.DataContext;
            // A missing selection, a denied permission or any answer other than Yes each leave
            // silently, and nothing is saved.
            if (contexto.DfeItemSelecionado is null)
                return;

            if (!Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivProdutoAlterar))
                return;
            
            if(LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja alterar o NCM do produto?","Atenção",MessageBoxButton.YesNo,MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // The connection lives only for the save and is disposed when the using block ends.
            using(Conexao conn = new())
            {
                Produto p = new();
                p = contexto.DfeItemSelecionado.Produto!;
                // The item's NCM is copied onto the product object the item refers to, and that
                // object is what ProdutoDal saves.
                p.Ncm = contexto.DfeItemSelecionado.Ncm;
                new ProdutoDal(conn).Salvar(p);
            }

            // The grid keeps the same ItemsSource, so Items.Refresh is what makes the rows re-read
            // and show the edited values.
            GradeResultado.Items.Refresh();

        }
    }
}

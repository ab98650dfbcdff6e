/*
 * Code-behind for the company (Empresa) registration window, wiring an Empresa_ViewModel to the
 * form and reacting around its commands. OnInitialized creates the view model, subscribes to its
 * before/after command events, sets it as DataContext and runs InicializarCommand with the Empresa
 * taken from PantherTabs. Before a save, masked fields are reduced to digits and the two
 * PasswordBox values are copied into the model. After a command, fields are re-masked and the
 * window or its tab is closed on a successful save. The remaining handlers open lookup dialogs or
 * file and certificate pickers and write the chosen value straight into EmpresaSelecionada.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LorlarenMessageBox;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para EmpresaCadastro_Window.xaml
    /// </summary>
    public partial class EmpresaCadastro_Window : MetroWindow, IPantherWindow
    {
        public EmpresaCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Each load gets a new view model; the handlers below cast the event sender back to
            // it, so they only work with Empresa_ViewModel instances.
            var viewModel = new Empresa_ViewModel();
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            // PasswordBox.Password is not a dependency property and cannot be data-bound, so
            // passwords are copied by hand here, again after InicializarCommand, and back into the
            // model before saving.
            TxtEmailSenha.Password = viewModel.EmpresaSelecionada.EmailConfiguracao.Senha;
            TxtSenhaCertificado.Password = viewModel.EmpresaSelecionada.DadosCertificado.Senha;

            DataContext = viewModel;
            // The direct cast throws InvalidCastException if LastTag holds something other than an
            // Empresa; a null LastTag passes through as a null parameter.
            viewModel.InicializarCommand.Execute((Empresa)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled up front and reset in the final branch, so Escape and F5 are consumed
            // and every other key keeps propagating.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                // Escape goes through the same confirmation prompt as the Cancel button, so
                // nothing closes without a Yes.
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (this.DataContext as Empresa_ViewModel).SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Part of IPantherWindow; nothing in this class reads or writes it.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Identifies this window's tab in PantherTabs; when Funcoes.IsNull treats it as empty, the
        /// window is assumed to be standalone and closes itself instead.
        /// </summary>
        public string AbaUuid { get; set; }

        /// <summary>
        /// Left empty: this window does nothing when another tab closes.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Empresa_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // Strips the masks before saving so the model holds digits only; on failure
                // DepoisExecutarComando puts the masks back.
                LimparTodasFormatacoes(contexto);
                // Dispatcher.Invoke is synchronous, so both passwords are already in the model
                // when this handler returns, even if the command raised the event from a non-UI
                // thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    contexto.EmpresaSelecionada.EmailConfiguracao.Senha = TxtEmailSenha.Password;
                    contexto.EmpresaSelecionada.DadosCertificado.Senha = TxtSenhaCertificado.Password;
                }));
            }
        }
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Empresa_ViewModel)sender;

            // On failure the message comes from RespostaComando, and the early return skips the
            // close and the re-masking branches below.
            if (!contexto.Sucesso)
            {
                if (contexto.ComandoExecutado == contexto.SalvarCommand)
                {
                    // Restores the masks removed in AntesExecutarComando so the user sees
                    // formatted values while fixing the error.
                    FormatarTodosCampos(contexto);
                }

                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // A successful save ends the edit, closing the tab or the standalone window on the
                // UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (Funcoes.IsNull(this.AbaUuid))
                        this.Close();
                    else
                        PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }));
            }
            else if (new ICommand[] { contexto.BuscarCnpjCommand, contexto.InicializarCommand }.Contains(contexto.ComandoExecutado))
            {
                // After a CNPJ lookup or initial load the model holds raw values, which are masked
                // here for display.
                FormatarTodosCampos(contexto);

                if (contexto.ComandoExecutado == contexto.InicializarCommand)
                {
                    // Only initialization reloads the password boxes; a CNPJ lookup leaves what
                    // the user typed.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        TxtEmailSenha.Password = contexto.EmpresaSelecionada.EmailConfiguracao.Senha;
                        TxtSenhaCertificado.Password = contexto.EmpresaSelecionada.DadosCertificado.Senha;
                    }));
                }
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit Yes closes; No or dismissing the box keeps the edit open.
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(this.AbaUuid))
                    this.Close();
                else
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
        }

        private void TxtCidade_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 opens the city lookup. The sender passes through, so typing in the accountant
            // city box fills the accountant address.
            if (e.Key == Key.F3)
            {
                BtnCidade_Click(sender, e);
            }
        }

        private void BtnCidade_Click(object sender, RoutedEventArgs e)
        {
            // Selecionar = true opens the listing in pick mode; a non-null Tag after the modal
            // dialog closes is taken as the chosen Cidade.
            CidadeListagem_Window window = new CidadeListagem_Window();
            window.Selecionar = true;
            window.ShowDialog();

            if (window.Tag != null)
            {
                // The sender decides the target: the accountant's button or text box set the SPED
                // accountant's address, any other sender sets the company address.
                if (sender == BtnContadorCidade || sender == TxtContadorCidade)
                    (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.DadosSped.ContadorEndereco.Cidade = (Cidade)window.Tag;
                else
                    (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.EnderecoCidade = (Cidade)window.Tag;
            }
        }

        private void FormatarTodosCampos(Empresa_ViewModel contexto)
        {
            // The company fields are stripped to alphanumerics before masking, so masking a value
            // that is already masked does not double its separators.
            contexto.EmpresaSelecionada.Cnpj = Funcoes.FormatoCpfCnpj(Funcoes.SomenteAlfaNumerico(contexto.EmpresaSelecionada.Cnpj));
            contexto.EmpresaSelecionada.EnderecoCep = Funcoes.FormatoCep(Funcoes.SomenteAlfaNumerico(contexto.EmpresaSelecionada.EnderecoCep));
            contexto.EmpresaSelecionada.Telefone1 = Funcoes.FormatoTelefone(Funcoes.SomenteAlfaNumerico(contexto.EmpresaSelecionada.Telefone1));
            contexto.EmpresaSelecionada.Telefone2 = Funcoes.FormatoTelefone(Funcoes.SomenteAlfaNumerico(contexto.EmpresaSelecionada.Telefone2));

            // The SPED accountant fields go straight to the formatters without that alphanumeric
            // pass.
            contexto.EmpresaSelecionada.DadosSped.ContadorCpf = Funcoes.FormatoCpfCnpj(contexto.EmpresaSelecionada.DadosSped.ContadorCpf);
            contexto.EmpresaSelecionada.DadosSped.ContadorCnpj = Funcoes.FormatoCpfCnpj(contexto.EmpresaSelecionada.DadosSped.ContadorCnpj);
            contexto.EmpresaSelecionada.DadosSped.ContadorEndereco.Cep = Funcoes.FormatoCep((contexto.EmpresaSelecionada.DadosSped.ContadorEndereco.Cep));
            contexto.EmpresaSelecionada.DadosSped.ContadorTelefone = Funcoes.FormatoTelefone(contexto.EmpresaSelecionada.DadosSped.ContadorTelefone);
            contexto.EmpresaSelecionada.DadosSped.ContadorFax = Funcoes.FormatoTelefone(contexto.EmpresaSelecionada.DadosSped.ContadorFax);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // Makes the accountant-city text re-read its bound source, so the city shows after
                // a reload or lookup; nothing happens if the control has no such binding.
                var bindingContadorCidade = TxtContadorCidade.GetBindingExpression(TextBlock.TextProperty);
                if (bindingContadorCidade != null)
                {
                    bindingContadorCidade.UpdateTarget();
                }
            }));
        }

        /// <summary>
        /// Each field goes through OnlyNumber with the same two false flags; the CPF and CNPJ, CEP
        /// and phone fields are the same ones FormatarTodosCampos masks.
        /// </summary>
        private void LimparTodasFormatacoes(Empresa_ViewModel contexto)
        {
            contexto.EmpresaSelecionada.Cnpj = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.Cnpj, false, false);
            contexto.EmpresaSelecionada.EnderecoCep = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.EnderecoCep, false, false);
            contexto.EmpresaSelecionada.Telefone1 = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.Telefone1, false, false);
            contexto.EmpresaSelecionada.Telefone2 = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.Telefone2, false, false);

            contexto.EmpresaSelecionada.DadosSped.ContadorCpf = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.DadosSped.ContadorCpf, false, false);
            contexto.EmpresaSelecionada.DadosSped.ContadorCnpj = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.DadosSped.ContadorCnpj, false, false);
            contexto.EmpresaSelecionada.DadosSped.ContadorEndereco.Cep = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.DadosSped.ContadorEndereco.Cep, false, false);
            contexto.EmpresaSelecionada.DadosSped.ContadorTelefone = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.DadosSped.ContadorTelefone, false, false);
            contexto.EmpresaSelecionada.DadosSped.ContadorFax = Funcoes.OnlyNumber(contexto.EmpresaSelecionada.DadosSped.ContadorFax, false, false);
        }

        private void BtnCarregarLogotipoSistema_Click(object sender, RoutedEventArgs e)
        {
            // File.Exists is false for null, empty or missing paths, so a cancelled or invalid
            // choice leaves the current logo untouched.
            string selectedFilePath = FuncoesDesktop.SelecionarArquivo("Imagem", "png", "jpg", "jpeg", "bmp", "gif");

            if (!File.Exists(selectedFilePath))
                return;

            (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.LogotipoSistema = File.ReadAllBytes(selectedFilePath);
        }
        /// <summary>
        /// Setting null clears the system logo; no file or dialog is involved.
        /// </summary>
        private void BtnRemoverLogotipoSistema_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.LogotipoSistema = null;
        }

        private void BtnCarregarLogotipoRelatorio_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the system logo: the whole image file is read into bytes and stored
            // on the model.
            string selectedFilePath = FuncoesDesktop.SelecionarArquivo("Imagem", "png", "jpg", "jpeg", "bmp", "gif");

            if (!File.Exists(selectedFilePath))
                return;

            (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.LogotipoRelatorio = File.ReadAllBytes(selectedFilePath);
        }
        /// <summary>
        /// Clears only the report logo; the other two logos are kept.
        /// </summary>
        private void BtnRemoverLogotipoRelatorio_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.LogotipoRelatorio = null;
        }

        /// <summary>
        /// Loads the logo used for thermal-printer reports with the same file filter as the other
        /// logos.
        /// </summary>
        private void BtnCarregarLogotipoRelatorioTermica_Click(object sender, RoutedEventArgs e)
        {
            string selectedFilePath = FuncoesDesktop.SelecionarArquivo("Imagem", "png", "jpg", "jpeg", "bmp", "gif");

            if (!File.Exists(selectedFilePath))
                return;

            (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.LogotipoRelatorioTermica = File.ReadAllBytes(selectedFilePath);
        }
        /// <summary>
        /// Clears only the thermal-report logo.
        /// </summary>
        private void BtnRemoverLogotipoRelatorioTermica_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Empresa_ViewModel).EmpresaSelecionada.LogotipoRelatorioTermica = null;
        }

        private void BtnArquivoPfx_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as Empresa_ViewModel;
            // The .pfx file is stored as raw bytes; its password comes from TxtSenhaCertificado
            // and is copied into the model only when saving.
            string selectedFilePath = FuncoesDesktop.SelecionarArquivo("Certificado ditital (*.pfx)", "pfx");

            if (File.Exists(selectedFilePath))
                dataContext.EmpresaSelecionada.DadosCertificado.Arquivo = File.ReadAllBytes(selectedFilePath);
                
            // The refresh runs only when a Text binding exists on this control; otherwise the file
            // is stored without a visual refresh.
            var bindingContadorCidade = TxtSenhaCertificado.GetBindingExpression(TextBlock.TextProperty);
            if (bindingContadorCidade != null)
            {
                bindingContadorCidade.UpdateTarget();
            }
        }
        private void BtnSerial_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as Empresa_ViewModel;

            // Uses the current user's personal ("My") store, opened read-only because only the
            // serial number is read.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Shows the Windows certificate picker limited to one choice; the company's trade name
            // appears in the prompt.
            X509Certificate2Collection collection = X509Certificate2UI.SelectFromCollection(store.Certificates, "Certificado digital", $"Selecione o certificado digital para a empresa \"{dataContext.EmpresaSelecionada.NomeFantasia}\"", X509SelectionFlag.SingleSelection);

            if (collection == null || collection.Count == 0)
                return;

            // Only the serial number is kept; the certificate itself is not copied into the model.
            dataContext.EmpresaSelecionada.DadosCertificado.Serial = collection[0].SerialNumber;
        }

        private void TxtPessoa_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete clears the linked person and F3 opens the person lookup; other keys are left
            // alone.
            var dataContext = this.DataContext as Empresa_ViewModel;

            if (e.Key == Key.Delete)
                dataContext.EmpresaSelecionada.PessoaEmpresa = null;
            else if (e.Key == Key.F3)
                BtnPessoa_Click(sender, e);
        }
        private void BtnPessoa_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as Empresa_ViewModel;

            PessoaListagem_Window window = new PessoaListagem_Window();
            // The lookup lists only active people; a non-null Tag is taken as the chosen Pessoa.
            window.SomenteAtivos = true;
            window.ShowDialog();

            if (window.Tag != null)
                dataContext.EmpresaSelecionada.PessoaEmpresa = (Pessoa)window.Tag;
        }

        private void BtnObra_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as Empresa_ViewModel;

            // Unlike the person lookup, the construction-site (Obra) listing opens with no filter.
            ObraListagem_Window window = new ObraListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
                dataContext.EmpresaSelecionada.Obra = (Obra)window.Tag;
        }

        private void TxtObra_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 in the Obra box does the same as clicking its button.
            if (e.Key == Key.F3)
            {
                BtnObra_Click(sender, e);
            }
        }

        private void TxtDepositoPadrao_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 in the default-warehouse box opens the warehouse lookup.
            if (e.Key == Key.F3)
            {
                BtnDepositoPadrao_Click(sender, e);
            }
        }
        private void BtnDepositoPadrao_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = this.DataContext as Empresa_ViewModel;

            // A non-null Tag after the modal dialog closes becomes the company's default
            // warehouse; closing without a choice keeps the current one.
            DepositoListagem_Window window = new DepositoListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
                dataContext.EmpresaSelecionada.DepositoPadrao = (Deposito)window.Tag;
        }
    }
}

using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Tools;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
	/// <summary>
	/// Lógica interna para DfeCarregar_Window.xaml
	/// </summary>
	public partial class DfeCarregar_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
	{
		#region Construtor da classe
		public DfeCarregar_Window()
		{
			InitializeComponent();
		}
		#endregion
		#region Inicialização da classe
		public void OnInitialized(object sender, RoutedEventArgs e)
		{
			DataContext = Tag;
			// The caller passes a Dfe_ViewModel in Tag. Clearing it here leaves Tag free to carry
			// only the result, so a null Tag after closing means no document was confirmed.
			Tag = null;

			// If Tag held anything other than a Dfe_ViewModel, the cast yields null and this line
			// throws.
			if ((DataContext as Dfe_ViewModel).IsEmissaoPropria)
			{
				FuncoesDesktop.SetarFoco(TxtDestinatarioId);
			}
			else
			{
				FuncoesDesktop.SetarFoco(TxtEmitenteId);
			}

			CmbModelo.SelectedItem = DfeModelo.NFe;
			// Série and Número start at 0. Confirming with Número still 0 is refused.
			TxtSerie.Value = 0;
			TxtNumero.Value = 0;
		}
		private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.OnInitialized(sender, e);
		}
		#endregion
		#region Atalhos padrões de janelas
		/// <summary>
		/// Escape closes without setting Tag, so the caller sees no result.
		/// </summary>
		public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Close();
			}
		}
		#endregion
		#region Controles de chamada desta janela
		public string AbaUuid { get; set; }
		public List<string> AbasAguardando { get; set; }
		public void AoFecharUmaAba(object sender, EventArgs e)
		{

		}
		#endregion
		#region Eventos de interações com a parte visual da janela
		private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
		{
			var sb = new StringBuilder();

			FuncoesDesktop.ExecuteSafe(() =>
			{
				// Validando se o emitente ou o destinatário está preenchido
				if (TxtDestinatarioId.Tag != null && TxtEmitenteId.Tag == null)
				{
					if (Funcoes.IsNull(TxtDestinatarioId.Text) && Funcoes.IsNull(TxtDestinatarioRazao.Text))
					{
						sb.AppendLine("O destinatário não foi preenchido");
					}
				}
				else
				{
					if (Funcoes.IsNull(TxtEmitenteId.Text) && Funcoes.IsNull(TxtEmitenteRazao.Text))
					{
						sb.AppendLine("O emitente não foi preenchido");
					}
				}

				// Validando o número da nota
				if (TxtNumero.Value == 0)
				{
					sb.AppendLine("O número da DFe não pode ser igual a zero");
				}

				// Trim drops the trailing line break. Throwing leaves the lambda before Tag is set
				// and the window is closed.
				var erros = sb.ToString().Trim();
				if (Funcoes.IsNotNull(erros))
				{
					throw new ArgumentException(erros);
				}

				Dfe tag = new Dfe()
				{
					Destinatario = (Pessoa)TxtDestinatarioId.Tag,
					Emitente = (Pessoa)TxtEmitenteId.Tag,
					Modelo = (DfeModelo)CmbModelo.SelectedItem,
					Serie = (int)TxtSerie.Value.Value,
					Numero = (long)TxtNumero.Value.Value
				};

				Tag = tag;

				this.Close();

			});
		}
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{

			// Validando o campo emitente
			if (sender == TxtEmitenteId)
			{
				// Se o campo foi preenchido, realiza a busca
				if (Funcoes.IsNotNull(TxtEmitenteId.Text))
				{
					Pessoa emitente = null;

					// Realizando buscas no banco de dados
					using (var conexao = new Conexao())
					{
						// Busca pelo ID da pessoa
						if (Funcoes.OnlyNumber(TxtEmitenteId.Text) == TxtEmitenteId.Text.Trim())
						{
							emitente = new PessoaDal(conexao).Carregar(Funcoes.StrToLongDef(TxtEmitenteId.Text), Lorlaren.Core.Model.CargaBusca.Completa);
						}

						// Busca pelo CPF / CNPJ
						var cpfCnpj = Funcoes.OnlyNumber(TxtEmitenteId.Text);
						if (emitente == null)
						{
							if (cpfCnpj.Length == 11 || cpfCnpj.Length == 14)
							{
								emitente = new PessoaDal(conexao).Carregar(cpfCnpj, Lorlaren.Core.Model.CargaBusca.Completa);
							}
						}
					}

					// Se encontrou a pessoa vaia embora :D
					if (emitente != null)
					{
						// Verificando se a pessoa pode ser selecionada
						if (!emitente.IsAtivo)
						{
							// An inactive person is refused without touching the field, so any
							// earlier selection and its name stay.
							LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							return;
						}

						TxtEmitenteId.Tag = emitente;
						// The typed CPF/CNPJ is replaced by the person's code. A later focus loss
						// then finds the person by code.
						TxtEmitenteId.Text = emitente.Id.ToString();
						TxtEmitenteRazao.Text = emitente.RazaoSocial;
					}

					// Caso não tenha encontrado a pessoa, abre a pesquisa
					else
					{
						// Chama a pesquisa do F3 para o campo do emitente
						this.BtnDestinatario_Click(sender, e);

						// Caso a pessoa seja selecionada vaia embora
						if (TxtEmitenteId.Tag != null)
						{
							return;
						}
						// Caso a pessoa não selecionadno a pesquisa, retorna o foco para o campo pesquisado
						else
						{
							FuncoesDesktop.SetarFoco(TxtEmitenteId);
							return;
						}
					}

				}
				else
				{
					// Clearing the code also clears the selection, so confirming treats the issuer
					// as empty.
					TxtEmitenteId.Tag = null;
					TxtEmitenteRazao.Text = string.Empty;
					return;
				}
			}

			// Validando o campo destinatário
			else if (sender == TxtDestinatarioId)
			{
				// Se o campo foi preenchido, realiza a busca
				if (Funcoes.IsNotNull(TxtDestinatarioId.Text))
				{
					Pessoa destinatario = null;

					// Realizando buscas no banco de dados
					using (var conexao = new Conexao())
					{
						// Busca pelo ID da pessoa
						if (Funcoes.OnlyNumber(TxtDestinatarioId.Text) == TxtDestinatarioId.Text.Trim())
						{
							destinatario = new PessoaDal(conexao).Carregar(Funcoes.StrToLongDef(TxtDestinatarioId.Text), Lorlaren.Core.Model.CargaBusca.Completa);
						}

						// Busca pelo CPF / CNPJ
						var cpfCnpj = Funcoes.OnlyNumber(TxtDestinatarioId.Text);
						if (destinatario == null)
						{
							if (cpfCnpj.Length == 11 || cpfCnpj.Length == 14)
							{
								destinatario = new PessoaDal(conexao).Carregar(cpfCnpj, Lorlaren.Core.Model.CargaBusca.Completa);
							}
						}
					}

					// Se encontrou a pessoa vaia embora :D
					if (destinatario != null)
					{
						// Verificando se a pessoa pode ser selecionada
						if (!destinatario.IsAtivo)
						{
							LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							return;
						}

						TxtDestinatarioId.Tag = destinatario;
						TxtDestinatarioId.Text = destinatario.Id.ToString();
						TxtDestinatarioRazao.Text = destinatario.RazaoSocial;
					}

					// Caso não tenha encontrado a pessoa, abre a pesquisa
					else
					{
						// Chama a pesquisa do F3 para o campo do destinatário
						this.BtnDestinatario_Click(sender, e);

						// Caso a pessoa seja selecionada vaia embora
						if (TxtDestinatarioId.Tag != null)
						{
							return;
						}
						// Caso a pessoa não selecionadno a pesquisa, retorna o foco para o campo pesquisado
						else
						{
							FuncoesDesktop.SetarFoco(TxtDestinatarioId);
							return;
						}
					}

				}
				else
				{
					TxtDestinatarioId.Tag = null;
					TxtDestinatarioRazao.Text = string.Empty;
				}
			}
		}
		#endregion
		#region Eventos do teclado
		private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F3)
			{
				this.BtnDestinatario_Click(sender, e);
			}
		}
		#endregion
		#region Eventos em botões
		private void BtnDestinatario_Click(object sender, RoutedEventArgs e)
		{
			PessoaListagem_Window window = new PessoaListagem_Window();

			// BtnEmitente and TxtEmitenteId, including F3 pressed in it, fall to the issuer
			// branch.
			bool isDestinatario = sender == TxtDestinatarioId || sender == BtnDestinatario;

			window.TextoPesquisa = isDestinatario ? TxtDestinatarioId.Text : TxtEmitenteId.Text;

			window.ShowDialog();

			if (window.Tag != null)
			{
				Pessoa pessoa = (Pessoa)window.Tag;
				if (isDestinatario)
				{
					TxtDestinatarioId.Tag = pessoa;
					TxtDestinatarioId.Text = pessoa.Id.ToString();
					TxtDestinatarioRazao.Text = pessoa.RazaoSocial;
				}
				else
				{
					TxtEmitenteId.Tag = pessoa;
					TxtEmitenteId.Text = pessoa.Id.ToString();
					TxtEmitenteRazao.Text = pessoa.RazaoSocial;
				}
			}
		}
		#endregion
	}
}

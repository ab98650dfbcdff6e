/*
 * Holds a company's SPED settings and its accountant's contact data as a change-notifying model
 * built on ModelBase. Each property keeps a private field, and its setter returns early when the
 * incoming value equals the stored one, so Lorlaren_NotifyPropertyChanged is reached only on a
 * real change. Enum values are compared with ==, strings ordinally (case counts, and null differs
 * from empty), and the address through the static Equals. The constructor seeds every property
 * through these setters, so a new instance starts with empty strings, a fresh Endereco and fixed
 * enum values instead of nulls.
 */
namespace Lorlaren.Core.Model
{
	#region Usings

	using Newtonsoft.Json;

	using System;

	#endregion

	/// <summary>
	/// Classe de modelagem da tabela <cref>empresadadossped.</cref>
	/// </summary>
	public sealed class EmpresaDadosSped : ModelBase
	{
		#region Campos

		/// <summary>
		/// Key of the owning company. The constructor assigns 0, which matches the field's default,
		/// so that assignment returns early and raises no notification.
		/// </summary>
		private int idEmpresa;
		private SpedAtividade atividade;
		private SpedPerfil perfil;
		private SpedIncidencia incidenciaTributaria;
		private SpedApropriacaoCredito apropriacaoCredito;
		private SpedTipoContribuicao tipoContribuicao;
		private SpedRegime regimeTributario;
		/// <summary>
		/// The accountant fields below hold raw text. This class does not check the format of any
		/// CPF, CRC, CNPJ, phone or e-mail value.
		/// </summary>
		private string contadorNome;
		private string contadorCpf;
		private string contadorCrc;
		private string contadorCnpj;
		private Endereco contadorEndereco;
		private string contadorTelefone;
		private string contadorFax;
		private string contadorEmail;

		#endregion

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public int IdEmpresa
		{
			get
			{
				return this.idEmpresa;
			}

			set
			{
				// Because equal values return early, assigning 5 twice notifies only once.
				if (this.idEmpresa == value)
				{
					return;
				}

				this.idEmpresa = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IdEmpresa));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public SpedAtividade Atividade
		{
			get
			{
				return this.atividade;
			}

			set
			{
				if (this.atividade == value)
				{
					return;
				}

				this.atividade = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Atividade));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public SpedPerfil Perfil
		{
			get
			{
				return this.perfil;
			}

			set
			{
				if (this.perfil == value)
				{
					return;
				}

				this.perfil = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Perfil));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public SpedIncidencia IncidenciaTributaria
		{
			get
			{
				return this.incidenciaTributaria;
			}

			set
			{
				if (this.incidenciaTributaria == value)
				{
					return;
				}

				this.incidenciaTributaria = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IncidenciaTributaria));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public SpedApropriacaoCredito ApropriacaoCredito
		{
			get
			{
				return this.apropriacaoCredito;
			}

			set
			{
				if (this.apropriacaoCredito == value)
				{
					return;
				}

				this.apropriacaoCredito = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ApropriacaoCredito));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public SpedTipoContribuicao TipoContribuicao
		{
			get
			{
				return this.tipoContribuicao;
			}

			set
			{
				if (this.tipoContribuicao == value)
				{
					return;
				}

				this.tipoContribuicao = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.TipoContribuicao));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public SpedRegime RegimeTributario
		{
			get
			{
				return this.regimeTributario;
			}

			set
			{
				if (this.regimeTributario == value)
				{
					return;
				}

				this.regimeTributario = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.RegimeTributario));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string ContadorNome
		{
			get
			{
				return this.contadorNome;
			}

			set
			{
				// The comparison is ordinal. Changing "abc" to "ABC" counts as a change and
				// notifies, while null to null does not.
				if (string.Equals(this.contadorNome, value, StringComparison.Ordinal))
				{
					return;
				}

				this.contadorNome = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorNome));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string ContadorCpf
		{
			get
			{
				return this.contadorCpf;
			}

			set
			{
				if (string.Equals(this.contadorCpf, value, StringComparison.Ordinal))
				{
					return;
				}

				this.contadorCpf = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorCpf));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string ContadorCrc
		{
			get
			{
				return this.contadorCrc;
			}

			set
			{
				if (string.Equals(this.contadorCrc, value, StringComparison.Ordinal))
				{
					return;
				}

				this.contadorCrc = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorCrc));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string ContadorCnpj
		{
			get
			{
				return this.contadorCnpj;
			}

			set
			{
				if (string.Equals(this.contadorCnpj, value, StringComparison.Ordinal))
				{
					return;
				}

				this.contadorCnpj = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorCnpj));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public Endereco ContadorEndereco
		{
			get
			{
				return this.contadorEndereco;
			}

			set
			{
				// Static Equals returns true for the same reference or for two nulls, and
				// otherwise defers to Endereco's own Equals. Whether a different instance with the
				// same content notifies therefore depends on that method.
				if (Equals(this.contadorEndereco, value))
				{
					return;
				}

				this.contadorEndereco = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorEndereco));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string ContadorTelefone
		{
			get
			{
				return this.contadorTelefone;
			}

			set
			{
				if (string.Equals(this.contadorTelefone, value, StringComparison.Ordinal))
				{
					return;
				}

				this.contadorTelefone = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorTelefone));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string ContadorFax
		{
			get
			{
				return this.contadorFax;
			}

			set
			{
				if (string.Equals(this.contadorFax, value, StringComparison.Ordinal))
				{
					return;
				}

				this.contadorFax = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorFax));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string ContadorEmail
		{
			get
			{
				return this.contadorEmail;
			}

			set
			{
				if (string.Equals(this.contadorEmail, value, StringComparison.Ordinal))
				{
					return;
				}

				this.contadorEmail = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.ContadorEmail));
			}
		}

		/// <summary>
		/// <see cref="EmpresaDadosSped"/> construtor padrão.
		/// </summary>
		public EmpresaDadosSped()
		{
			this.IdEmpresa = 0;
			// The enum values are set explicitly, so the starting values don't depend on how the
			// enums are numbered.
			this.Atividade = SpedAtividade.Outros;
			this.Perfil = SpedPerfil.A;
			this.IncidenciaTributaria = SpedIncidencia.Cumulativo;
			this.ApropriacaoCredito = SpedApropriacaoCredito.ApropriacaoDireta;
			this.TipoContribuicao = SpedTipoContribuicao.AliquotaBasica;
			this.RegimeTributario = SpedRegime.RegimeCompetenciaDetalhado;
			// Assigning string.Empty over a null field passes the ordinal check, so each of these
			// setters stores the value and notifies. A fresh instance therefore exposes empty
			// strings, not null.
			this.ContadorNome = string.Empty;
			this.ContadorCpf = string.Empty;
			this.ContadorCrc = string.Empty;
			this.ContadorCnpj = string.Empty;
			// Each instance gets its own Endereco, and that constructor in turn creates its own
			// Cidade, so accountant addresses are not shared between records.
			this.ContadorEndereco = new Endereco();
			this.ContadorTelefone = string.Empty;
			this.ContadorFax = string.Empty;
			this.ContadorEmail = string.Empty;
		}
	}
}

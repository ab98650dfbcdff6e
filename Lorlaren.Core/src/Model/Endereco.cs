/*
 * Models a postal address whose setters skip unchanged values and report changes through
 * Lorlaren_NotifyPropertyChanged. Every setter whose field IsPreenchido reads also notifies
 * IsPreenchido first, so bound views re-evaluate whether any address data is present.
 * MostraNaVenda and CrmIdProxy lie outside that check and notify only themselves. IsPreenchido and
 * CrmIdProxy carry JsonIgnore, so Newtonsoft serialization leaves them out. The default
 * constructor fills the text fields with empty strings and creates a new Cidade, while the copy
 * constructor takes its field values from another instance.
 */
namespace Lorlaren.Core.Model
{
	#region Usings

	using Newtonsoft.Json;

	using Lorlaren.Tools;

	using System;

	#endregion

	/// <summary>
	/// Classe stereotype da entidade <cref>Endereco</cref>.
	/// </summary>
	public sealed class Endereco : ModelBase, IObjetoPreenchido
	{
		#region Campos

		private string logradouro;
		private string numero;
		private string complemento;
		private string pontoReferencia;
		private string cep;
		private string bairro;
		private Cidade cidade;
		private bool mostraNaVenda;
		private long? crmIdProxy;

		#endregion

		#region Propriedades

		/// <summary>
		/// Obtém/define valor do campo <para>Logradouro.</para>
		/// </summary>
		public string Logradouro
		{
			get
			{
				return this.logradouro;
			}

			set
			{
				if (string.Equals(this.logradouro, value, StringComparison.Ordinal))
				{
					return;
				}

				this.logradouro = value;
				// IsPreenchido has no setter, so its notification must be sent here by hand
				// whenever one of its inputs changes.
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Logradouro));
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>Numero.</para>
		/// </summary>
		public string Numero
		{
			get
			{
				return this.numero;
			}

			set
			{
				if (string.Equals(this.numero, value, StringComparison.Ordinal))
				{
					return;
				}

				this.numero = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Numero));
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>Complemento.</para>
		/// </summary>
		public string Complemento
		{
			get
			{
				return this.complemento;
			}

			set
			{
				if (string.Equals(this.complemento, value, StringComparison.Ordinal))
				{
					return;
				}

				this.complemento = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Complemento));
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>PontoReferencia.</para>
		/// </summary>
		public string PontoReferencia
		{
			get
			{
				return this.pontoReferencia;
			}

			set
			{
				if (string.Equals(this.pontoReferencia, value, StringComparison.Ordinal))
				{
					return;
				}

				this.pontoReferencia = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.PontoReferencia));
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>Cep.</para>
		/// </summary>
		public string Cep
		{
			get
			{
				return this.cep;
			}

			set
			{
				if (string.Equals(this.cep, value, StringComparison.Ordinal))
				{
					return;
				}

				this.cep = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Cep));
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>Bairro.</para>
		/// </summary>
		public string Bairro
		{
			get
			{
				return this.bairro;
			}

			set
			{
				if (string.Equals(this.bairro, value, StringComparison.Ordinal))
				{
					return;
				}

				this.bairro = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Bairro));
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>Cidade.</para>
		/// </summary>
		public Cidade Cidade
		{
			get
			{
				return this.cidade;
			}

			set
			{
				// Static Equals treats the same reference or two nulls as equal, and otherwise
				// uses Cidade's own Equals.
				if (Equals(this.cidade, value))
				{
					return;
				}

				this.cidade = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Cidade));
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>MostraNaVenda.</para>
		/// </summary>
		public bool MostraNaVenda
		{
			get
			{
				return this.mostraNaVenda;
			}

			set
			{
				if (this.mostraNaVenda == value)
				{
					return;
				}

				this.mostraNaVenda = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.MostraNaVenda));
			}
		}

		/// <summary>
		/// Se tem algum dado válido preenchido.
		/// </summary>
		[JsonIgnore]
		public bool IsPreenchido
		{
			get
			{
				// Returns true as soon as any text field passes Funcoes.IsNotNull or the city is
				// identified. Cidade?.Id > 0 yields false when Cidade is null, because a lifted
				// comparison with null is false. The Nome branch checks for null itself before
				// calling Funcoes.IsNotNull.
				if (Funcoes.IsNotNull(this.Logradouro)
					|| Funcoes.IsNotNull(this.Numero)
					|| Funcoes.IsNotNull(this.Complemento)
					|| Funcoes.IsNotNull(this.PontoReferencia)
					|| Funcoes.IsNotNull(this.Cep)
					|| Funcoes.IsNotNull(this.Bairro)
					|| this.Cidade?.Id > 0
					|| (this.Cidade?.Nome != null && Funcoes.IsNotNull(this.Cidade.Nome)))
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Obtém/define valor do campo <para>CrmIdProxy.</para>
		/// </summary>
		[JsonIgnore]
		public long? CrmIdProxy
		{
			get
			{
				return this.crmIdProxy;
			}

			set
			{
				// Nullable.Equals treats two nulls as equal and compares values otherwise, so null
				// to 5 notifies but 5 to 5 does not.
				if (Nullable.Equals(this.crmIdProxy, value))
				{
					return;
				}

				this.crmIdProxy = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.CrmIdProxy));
			}
		}


		#endregion

		#region Construtores

		/// <summary>
		/// <see cref="Endereco"/> construtor padrão.
		/// </summary>
		public Endereco()
		{
			this.Logradouro = string.Empty;
			this.Numero = string.Empty;
			this.Complemento = string.Empty;
			this.PontoReferencia = string.Empty;
			this.Cep = string.Empty;
			this.Bairro = string.Empty;
			// The address starts with a new Cidade rather than null, and MostraNaVenda starts as
			// true.
			this.Cidade = new Cidade();
			this.MostraNaVenda = true;
		}

		/// <summary>
		/// <see cref="Endereco"/> construtor de cópia.
		/// </summary>
		public Endereco(Endereco endereco)
		{
			// Throws NullReferenceException when endereco is null. Cidade is assigned by
			// reference, so both addresses point at the same Cidade object and changes to it show
			// through both. CrmIdProxy is not copied and stays null.
			this.Logradouro = endereco.Logradouro;
			this.Numero = endereco.Numero;
			this.Complemento = endereco.Complemento;
			this.PontoReferencia = endereco.PontoReferencia;
			this.Cep = endereco.Cep;
			this.Bairro = endereco.Bairro;
			this.Cidade = endereco.Cidade;
			this.MostraNaVenda = endereco.MostraNaVenda;
		}

		#endregion
	}
}

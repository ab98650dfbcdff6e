/*
 * Holds one company record (registration numbers, names, address, phones, e-mail, three logo
 * images, tax regime and several attached configuration and reference objects) as properties that
 * announce their own changes. Each property pairs a private field with a setter that calls the
 * inherited Lorlaren_NotifyPropertyChanged. The setter makes that call only when the incoming
 * value differs from the stored one. Two constructors fill the fields: one with blank defaults,
 * one from another Empresa. Neither constructor makes a full copy, because several nested objects
 * are replaced by fresh instances.
 */
using System;

namespace Lorlaren.Core.Model;

/// <summary>
/// Empresa
/// </summary>
public sealed class Empresa : ModelBase
{
	private int id;

	private bool isFilial;

	private AtivoInativo status;

	private string cnpj;

	private string inscricaoEstadual;

	private string razaoSocial;

	private string nomeFantasia;

	private string enderecoLogradouro;

	private string enderecoNumero;

	private string enderecoComplemento;

	private string enderecoCep;

	private string enderecoBairro;

	private Cidade enderecoCidade;

	private string telefone1;

	private string telefone2;

	private string email;

	private byte[] logotipoSistema;

	private byte[] logotipoRelatorio;

	private byte[] logotipoRelatorioTermica;

	private RegimeTributario regimeTributario;

	private EmailConfiguracao emailConfiguracao;

	private EmpresaDadosCertificado dadosCertificado;

	private EmpresaConfiguracaoDfe configuracaoDfe;

	private EmpresaDadosSped dadosSped;

	private Pessoa pessoaEmpresa;

	private Obra obra;

	private Deposito depositoPadrao;

	/// <summary>
	/// Every setter below follows this shape: compare, store, then notify with its own name.
	/// Assigning the value already held therefore raises no notification.
	/// </summary>
	public int Id
	{
		get
		{
			return id;
		}
		set
		{
			if (id != value)
			{
				id = value;
				Lorlaren_NotifyPropertyChanged(nameof(Id));
			}
		}
	}

	public bool IsFilial
	{
		get
		{
			return isFilial;
		}
		set
		{
			if (isFilial != value)
			{
				isFilial = value;
				Lorlaren_NotifyPropertyChanged(nameof(IsFilial));
			}
		}
	}

	public AtivoInativo Status
	{
		get
		{
			return status;
		}
		set
		{
			if (status != value)
			{
				status = value;
				Lorlaren_NotifyPropertyChanged(nameof(Status));
			}
		}
	}

	public string Cnpj
	{
		get
		{
			return cnpj;
		}
		set
		{
			// Ordinal comparison counts any char difference as a change, so "abc" to "ABC"
			// notifies. Null to string.Empty also notifies, because string.Equals treats them as
			// different.
			if (!string.Equals(cnpj, value, StringComparison.Ordinal))
			{
				cnpj = value;
				Lorlaren_NotifyPropertyChanged(nameof(Cnpj));
			}
		}
	}

	public string InscricaoEstadual
	{
		get
		{
			return inscricaoEstadual;
		}
		set
		{
			if (!string.Equals(inscricaoEstadual, value, StringComparison.Ordinal))
			{
				inscricaoEstadual = value;
				Lorlaren_NotifyPropertyChanged(nameof(InscricaoEstadual));
			}
		}
	}

	public string RazaoSocial
	{
		get
		{
			return razaoSocial;
		}
		set
		{
			if (!string.Equals(razaoSocial, value, StringComparison.Ordinal))
			{
				razaoSocial = value;
				Lorlaren_NotifyPropertyChanged(nameof(RazaoSocial));
			}
		}
	}

	public string NomeFantasia
	{
		get
		{
			return nomeFantasia;
		}
		set
		{
			if (!string.Equals(nomeFantasia, value, StringComparison.Ordinal))
			{
				nomeFantasia = value;
				Lorlaren_NotifyPropertyChanged(nameof(NomeFantasia));
			}
		}
	}

	public string EnderecoLogradouro
	{
		get
		{
			return enderecoLogradouro;
		}
		set
		{
			if (!string.Equals(enderecoLogradouro, value, StringComparison.Ordinal))
			{
				enderecoLogradouro = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoLogradouro));
			}
		}
	}

	public string EnderecoNumero
	{
		get
		{
			return enderecoNumero;
		}
		set
		{
			if (!string.Equals(enderecoNumero, value, StringComparison.Ordinal))
			{
				enderecoNumero = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoNumero));
			}
		}
	}

	public string EnderecoComplemento
	{
		get
		{
			return enderecoComplemento;
		}
		set
		{
			if (!string.Equals(enderecoComplemento, value, StringComparison.Ordinal))
			{
				enderecoComplemento = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoComplemento));
			}
		}
	}

	public string EnderecoCep
	{
		get
		{
			return enderecoCep;
		}
		set
		{
			if (!string.Equals(enderecoCep, value, StringComparison.Ordinal))
			{
				enderecoCep = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoCep));
			}
		}
	}

	public string EnderecoBairro
	{
		get
		{
			return enderecoBairro;
		}
		set
		{
			if (!string.Equals(enderecoBairro, value, StringComparison.Ordinal))
			{
				enderecoBairro = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoBairro));
			}
		}
	}

	public Cidade EnderecoCidade
	{
		get
		{
			return enderecoCidade;
		}
		set
		{
			// Reference-type properties use object.Equals. A different instance only counts as
			// unchanged if its type overrides Equals to say so.
			if (!object.Equals(enderecoCidade, value))
			{
				enderecoCidade = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoCidade));
			}
		}
	}

	public string Telefone1
	{
		get
		{
			return telefone1;
		}
		set
		{
			if (!string.Equals(telefone1, value, StringComparison.Ordinal))
			{
				telefone1 = value;
				Lorlaren_NotifyPropertyChanged(nameof(Telefone1));
			}
		}
	}

	public string Telefone2
	{
		get
		{
			return telefone2;
		}
		set
		{
			if (!string.Equals(telefone2, value, StringComparison.Ordinal))
			{
				telefone2 = value;
				Lorlaren_NotifyPropertyChanged(nameof(Telefone2));
			}
		}
	}

	public string Email
	{
		get
		{
			return email;
		}
		set
		{
			if (!string.Equals(email, value, StringComparison.Ordinal))
			{
				email = value;
				Lorlaren_NotifyPropertyChanged(nameof(Email));
			}
		}
	}

	public byte[] LogotipoSistema
	{
		get
		{
			return logotipoSistema;
		}
		set
		{
			// For byte arrays object.Equals is reference equality. Assigning a new array with
			// identical bytes still notifies, while editing bytes inside the held array never
			// notifies.
			if (!object.Equals(logotipoSistema, value))
			{
				logotipoSistema = value;
				Lorlaren_NotifyPropertyChanged(nameof(LogotipoSistema));
			}
		}
	}

	public byte[] LogotipoRelatorio
	{
		get
		{
			return logotipoRelatorio;
		}
		set
		{
			if (!object.Equals(logotipoRelatorio, value))
			{
				logotipoRelatorio = value;
				Lorlaren_NotifyPropertyChanged(nameof(LogotipoRelatorio));
			}
		}
	}

	public byte[] LogotipoRelatorioTermica
	{
		get
		{
			return logotipoRelatorioTermica;
		}
		set
		{
			if (!object.Equals(logotipoRelatorioTermica, value))
			{
				logotipoRelatorioTermica = value;
				Lorlaren_NotifyPropertyChanged(nameof(LogotipoRelatorioTermica));
			}
		}
	}

	public RegimeTributario RegimeTributario
	{
		get
		{
			return regimeTributario;
		}
		set
		{
			if (regimeTributario != value)
			{
				regimeTributario = value;
				Lorlaren_NotifyPropertyChanged(nameof(RegimeTributario));
			}
		}
	}

	public EmailConfiguracao EmailConfiguracao
	{
		get
		{
			return emailConfiguracao;
		}
		set
		{
			if (!object.Equals(emailConfiguracao, value))
			{
				emailConfiguracao = value;
				Lorlaren_NotifyPropertyChanged(nameof(EmailConfiguracao));
			}
		}
	}

	public EmpresaDadosCertificado DadosCertificado
	{
		get
		{
			return dadosCertificado;
		}
		set
		{
			if (!object.Equals(dadosCertificado, value))
			{
				dadosCertificado = value;
				Lorlaren_NotifyPropertyChanged(nameof(DadosCertificado));
			}
		}
	}

	public EmpresaConfiguracaoDfe ConfiguracaoDfe
	{
		get
		{
			return configuracaoDfe;
		}
		set
		{
			if (!object.Equals(configuracaoDfe, value))
			{
				configuracaoDfe = value;
				Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoDfe));
			}
		}
	}

	public EmpresaDadosSped DadosSped
	{
		get
		{
			return dadosSped;
		}
		set
		{
			if (!object.Equals(dadosSped, value))
			{
				dadosSped = value;
				Lorlaren_NotifyPropertyChanged(nameof(DadosSped));
			}
		}
	}

	public Pessoa PessoaEmpresa
	{
		get
		{
			return pessoaEmpresa;
		}
		set
		{
			if (!object.Equals(pessoaEmpresa, value))
			{
				pessoaEmpresa = value;
				Lorlaren_NotifyPropertyChanged(nameof(PessoaEmpresa));
			}
		}
	}

	public Obra Obra
	{
		get
		{
			return obra;
		}
		set
		{
			if (!object.Equals(obra, value))
			{
				obra = value;
				Lorlaren_NotifyPropertyChanged(nameof(Obra));
			}
		}
	}

	public Deposito DepositoPadrao
	{
		get
		{
			return depositoPadrao;
		}
		set
		{
			if (!object.Equals(depositoPadrao, value))
			{
				depositoPadrao = value;
				Lorlaren_NotifyPropertyChanged(nameof(DepositoPadrao));
			}
		}
	}

	/// <summary>
	/// Builds a blank record: empty strings, fresh default nested objects, and nulls for logos and
	/// optional references. IsFilial is not assigned and keeps false.
	/// </summary>
	public Empresa()
	{
		// The field already holds 0 here, so this assignment passes the setter's check and raises
		// nothing.
		Id = 0;
		Status = AtivoInativo.Ativo;
		Cnpj = string.Empty;
		InscricaoEstadual = string.Empty;
		RazaoSocial = string.Empty;
		NomeFantasia = string.Empty;
		EnderecoLogradouro = string.Empty;
		EnderecoNumero = string.Empty;
		EnderecoComplemento = string.Empty;
		EnderecoCep = string.Empty;
		EnderecoBairro = string.Empty;
		// The city and the four configuration objects are created rather than left null, so
		// callers can read their members right after construction.
		EnderecoCidade = new Cidade();
		Telefone1 = string.Empty;
		Telefone2 = string.Empty;
		Email = string.Empty;
		// A null logo means no image is set.
		LogotipoSistema = null;
		LogotipoRelatorio = null;
		LogotipoRelatorioTermica = null;
		// LucroPresumido is the starting regime until a caller assigns another.
		RegimeTributario = RegimeTributario.LucroPresumido;
		EmailConfiguracao = new EmailConfiguracao();
		DadosCertificado = new EmpresaDadosCertificado();
		ConfiguracaoDfe = new EmpresaConfiguracaoDfe();
		DadosSped = new EmpresaDadosSped();
		// These three references start null; code reading them must handle that case.
		PessoaEmpresa = null;
		Obra = null;
		DepositoPadrao = null;
	}

	/// <summary>
	/// Copies only the company's own scalar and string fields from the source; a null source throws
	/// on its first member access. The logo arrays are shared by reference with the source, not
	/// duplicated.
	/// </summary>
	public Empresa(Empresa empresa)
	{
		Id = empresa.Id;
		IsFilial = empresa.IsFilial;
		Status = empresa.Status;
		Cnpj = empresa.Cnpj;
		InscricaoEstadual = empresa.InscricaoEstadual;
		RazaoSocial = empresa.RazaoSocial;
		NomeFantasia = empresa.NomeFantasia;
		EnderecoLogradouro = empresa.EnderecoLogradouro;
		EnderecoNumero = empresa.EnderecoNumero;
		EnderecoComplemento = empresa.EnderecoComplemento;
		EnderecoCep = empresa.EnderecoCep;
		EnderecoBairro = empresa.EnderecoBairro;
		// The source's city is not carried over; the copy gets a new default Cidade.
		EnderecoCidade = new Cidade();
		Telefone1 = empresa.Telefone1;
		Telefone2 = empresa.Telefone2;
		Email = empresa.Email;
		// Both records now point at the same arrays, so changing bytes through one is visible
		// through the other.
		LogotipoSistema = empresa.LogotipoSistema;
		LogotipoRelatorio = empresa.LogotipoRelatorio;
		LogotipoRelatorioTermica = empresa.LogotipoRelatorioTermica;
		RegimeTributario = empresa.RegimeTributario;
		// These four configuration objects are reset to new defaults, not taken from the source.
		EmailConfiguracao = new EmailConfiguracao();
		DadosCertificado = new EmpresaDadosCertificado();
		ConfiguracaoDfe = new EmpresaConfiguracaoDfe();
		DadosSped = new EmpresaDadosSped();
		// Unlike the default constructor, which leaves this null, the copy gets a new empty
		// Pessoa.
		PessoaEmpresa = new Pessoa();
		// Obra and DepositoPadrao are never taken from the source and always end up null.
		Obra = null;
		DepositoPadrao = null;
	}
}

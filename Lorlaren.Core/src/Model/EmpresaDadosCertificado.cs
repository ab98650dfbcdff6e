/*
 * Holds one company's digital certificate settings: the type, a file as bytes, a serial and a
 * password. Several read-only flags are derived from the type and from whether a file is present.
 * The setters notify on change. When a setter changes a value that a derived flag reads, it also
 * notifies that flag, so anything bound to the flags refreshes.
 */
using System;

namespace Lorlaren.Core.Model;

/// <summary>
/// EmpresaDadosCertificado
/// </summary>
public sealed class EmpresaDadosCertificado : ModelBase
{
	private int idEmpresa;

	private TipoCertificadoDigital tipo;

	private byte[] arquivo;

	private string serial;

	private string senha;

	public int IdEmpresa
	{
		get
		{
			return idEmpresa;
		}
		set
		{
			if (idEmpresa != value)
			{
				idEmpresa = value;
				Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
			}
		}
	}

	public TipoCertificadoDigital Tipo
	{
		get
		{
			return tipo;
		}
		set
		{
			if (tipo != value)
			{
				tipo = value;
				// The four flags computed from Tipo are announced before Tipo itself, so each flag
				// reads the new value.
				Lorlaren_NotifyPropertyChanged(nameof(ExigeArquivo));
				Lorlaren_NotifyPropertyChanged(nameof(ExigeSerial));
				Lorlaren_NotifyPropertyChanged(nameof(IsA1));
				Lorlaren_NotifyPropertyChanged(nameof(IsA3));
				Lorlaren_NotifyPropertyChanged(nameof(Tipo));
			}
		}
	}

	public byte[] Arquivo
	{
		get
		{
			return arquivo;
		}
		set
		{
			if (!object.Equals(arquivo, value))
			{
				arquivo = value;
				// ArquivoPrenchidoStr depends only on whether Arquivo is null, so it is
				// re-announced whenever the array reference changes.
				Lorlaren_NotifyPropertyChanged(nameof(ArquivoPrenchidoStr));
				Lorlaren_NotifyPropertyChanged(nameof(Arquivo));
			}
		}
	}

	public string Serial
	{
		get
		{
			return serial;
		}
		set
		{
			if (!string.Equals(serial, value, StringComparison.Ordinal))
			{
				serial = value;
				Lorlaren_NotifyPropertyChanged(nameof(Serial));
			}
		}
	}

	public string Senha
	{
		get
		{
			return senha;
		}
		set
		{
			if (!string.Equals(senha, value, StringComparison.Ordinal))
			{
				senha = value;
				Lorlaren_NotifyPropertyChanged(nameof(Senha));
			}
		}
	}

	public bool ExigeArquivo => Tipo == TipoCertificadoDigital.A1ArrayBytes;

	public bool ExigeSerial => Tipo == TipoCertificadoDigital.A3;

	/// <summary>
	/// Always true, whatever the type.
	/// </summary>
	public bool ExigeSenha => true;

	public string ArquivoPrenchidoStr
	{
		get
		{
			if (Arquivo != null)
			{
				return "Arquivo Definido";
			}
			return "Nenhum arquivo selecionado";
		}
	}

	public bool IsA1 => Tipo == TipoCertificadoDigital.A1ArrayBytes;

	/// <summary>
	/// Any Tipo other than A1ArrayBytes makes IsA3 true. ExigeSerial, by contrast, is true only for
	/// A3 itself.
	/// </summary>
	public bool IsA3 => !IsA1;

	public EmpresaDadosCertificado()
	{
		IdEmpresa = 0;
		// Starts as A1ArrayBytes, so ExigeArquivo and IsA1 are true and ExigeSerial is false.
		Tipo = TipoCertificadoDigital.A1ArrayBytes;
		Arquivo = null;
		Serial = null;
		Senha = null;
	}
}

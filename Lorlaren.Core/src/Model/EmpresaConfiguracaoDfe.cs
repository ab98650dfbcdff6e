/*
 * Stores a set of DF-e settings as properties that notify on change: the coupon model, the CSC
 * identifier and token, the SAT activation code and signature key, and a tax-reform flag. Each
 * setter stores the value and calls Lorlaren_NotifyPropertyChanged with the property name only
 * when the new value differs.
 */
using System;

namespace Lorlaren.Core.Model;

/// <summary>
/// EmpresaConfiguracaoDfe
/// </summary>
public sealed class EmpresaConfiguracaoDfe : ModelBase
{
	/// <summary>
	/// A plain int that nothing here checks against an Empresa. Both Empresa constructors create
	/// this object without setting it.
	/// </summary>
	private int idEmpresa;

	private ModeloCupomFiscal modeloCupomFiscal;

	private string cscId;

	private string cscToken;

	private string satCodigoAtivacao;

	private string satChaveAssinatura;

	private bool aplicarReformaTributaria;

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

	public ModeloCupomFiscal ModeloCupomFiscal
	{
		get
		{
			return modeloCupomFiscal;
		}
		set
		{
			if (modeloCupomFiscal != value)
			{
				modeloCupomFiscal = value;
				Lorlaren_NotifyPropertyChanged(nameof(ModeloCupomFiscal));
			}
		}
	}

	public string CscId
	{
		get
		{
			return cscId;
		}
		set
		{
			// string.Equals accepts null on either side, so assigning to or from a null CscId
			// never throws.
			if (!string.Equals(cscId, value, StringComparison.Ordinal))
			{
				cscId = value;
				Lorlaren_NotifyPropertyChanged(nameof(CscId));
			}
		}
	}

	public string CscToken
	{
		get
		{
			return cscToken;
		}
		set
		{
			if (!string.Equals(cscToken, value, StringComparison.Ordinal))
			{
				cscToken = value;
				Lorlaren_NotifyPropertyChanged(nameof(CscToken));
			}
		}
	}

	public string SatCodigoAtivacao
	{
		get
		{
			return satCodigoAtivacao;
		}
		set
		{
			if (!string.Equals(satCodigoAtivacao, value, StringComparison.Ordinal))
			{
				satCodigoAtivacao = value;
				Lorlaren_NotifyPropertyChanged(nameof(SatCodigoAtivacao));
			}
		}
	}

	public string SatChaveAssinatura
	{
		get
		{
			return satChaveAssinatura;
		}
		set
		{
			if (!string.Equals(satChaveAssinatura, value, StringComparison.Ordinal))
			{
				satChaveAssinatura = value;
				Lorlaren_NotifyPropertyChanged(nameof(SatChaveAssinatura));
			}
		}
	}

	public bool AplicarReformaTributaria
	{
		get
		{
			return aplicarReformaTributaria;
		}
		set
		{
			if (aplicarReformaTributaria != value)
			{
				aplicarReformaTributaria = value;
				Lorlaren_NotifyPropertyChanged(nameof(AplicarReformaTributaria));
			}
		}
	}

	/// <summary>
	/// IdEmpresa is not set here and stays 0 until assigned.
	/// </summary>
	public EmpresaConfiguracaoDfe()
	{
		// The field already holds the enum's zero value, so this notifies only if Sat is not that
		// value.
		ModeloCupomFiscal = ModeloCupomFiscal.Sat;
		// The CSC and SAT fields start empty rather than null. Their setters compare ordinally, so
		// a value that differs only in letter case still counts as a change and notifies.
		CscId = string.Empty;
		CscToken = string.Empty;
		SatCodigoAtivacao = string.Empty;
		SatChaveAssinatura = string.Empty;
		// The field is already false at this point, so this assignment raises no notification.
		AplicarReformaTributaria = false;
	}
}

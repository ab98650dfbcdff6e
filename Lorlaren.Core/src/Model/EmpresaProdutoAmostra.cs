/*
 * Attaches an Empresa to a set of flags (em falta, livro, show room, amostra), a missing quantity
 * and two values named as proxies. Each is a notifying property: the setter stores the value and
 * calls Lorlaren_NotifyPropertyChanged only when it differs. The constructor gives every instance
 * its own fresh Empresa and false, zero or empty values.
 */
using System;

namespace Lorlaren.Core.Model;

/// <summary>
/// EmpresaProdutoAmostra
/// </summary>
public sealed class EmpresaProdutoAmostra : ModelBase
{
	private Empresa empresa;

	private bool isEmFalta;

	private decimal quantidadeFaltante;

	private string ultimaAlteracaoProxy;

	private bool isLivro;

	private bool isShowRoom;

	private bool isAmostra;

	private int totalPecasProxy;

	public Empresa Empresa
	{
		get
		{
			return empresa;
		}
		set
		{
			if (!object.Equals(empresa, value))
			{
				empresa = value;
				Lorlaren_NotifyPropertyChanged(nameof(Empresa));
			}
		}
	}

	public bool IsEmFalta
	{
		get
		{
			return isEmFalta;
		}
		set
		{
			if (isEmFalta != value)
			{
				isEmFalta = value;
				Lorlaren_NotifyPropertyChanged(nameof(IsEmFalta));
			}
		}
	}

	public decimal QuantidadeFaltante
	{
		get
		{
			return quantidadeFaltante;
		}
		set
		{
			// Decimal equality compares numeric value, not scale. Setting 1.00m when 1.0m is held
			// counts as unchanged and raises nothing, and the stored scale stays 1.0m.
			if (!object.Equals(quantidadeFaltante, value))
			{
				quantidadeFaltante = value;
				Lorlaren_NotifyPropertyChanged(nameof(QuantidadeFaltante));
			}
		}
	}

	public string UltimaAlteracaoProxy
	{
		get
		{
			return ultimaAlteracaoProxy;
		}
		set
		{
			// Ordinal comparison makes null to string.Empty a change, so the constructor's
			// empty-string assignment takes effect.
			if (!string.Equals(ultimaAlteracaoProxy, value, StringComparison.Ordinal))
			{
				ultimaAlteracaoProxy = value;
				Lorlaren_NotifyPropertyChanged(nameof(UltimaAlteracaoProxy));
			}
		}
	}

	public bool IsLivro
	{
		get
		{
			return isLivro;
		}
		set
		{
			if (isLivro != value)
			{
				isLivro = value;
				Lorlaren_NotifyPropertyChanged(nameof(IsLivro));
			}
		}
	}

	public bool IsShowRoom
	{
		get
		{
			return isShowRoom;
		}
		set
		{
			if (isShowRoom != value)
			{
				isShowRoom = value;
				Lorlaren_NotifyPropertyChanged(nameof(IsShowRoom));
			}
		}
	}

	public bool IsAmostra
	{
		get
		{
			return isAmostra;
		}
		set
		{
			if (isAmostra != value)
			{
				isAmostra = value;
				Lorlaren_NotifyPropertyChanged(nameof(IsAmostra));
			}
		}
	}

	public int TotalPecasProxy
	{
		get
		{
			return totalPecasProxy;
		}
		set
		{
			if (totalPecasProxy != value)
			{
				totalPecasProxy = value;
				Lorlaren_NotifyPropertyChanged(nameof(TotalPecasProxy));
			}
		}
	}

	public EmpresaProdutoAmostra()
	{
		// Each instance gets its own blank Empresa built by that class's default constructor, so
		// the reference is not null until replaced.
		Empresa = new Empresa();
		IsEmFalta = false;
		IsLivro = false;
		IsShowRoom = false;
		IsAmostra = false;
		// The quantity starts at zero, matching IsEmFalta being false; nothing here keeps the two
		// in step afterwards.
		QuantidadeFaltante = decimal.Zero;
		UltimaAlteracaoProxy = string.Empty;
		TotalPecasProxy = 0;
	}
}

/*
 * Ativo is 0 and so the default; Cancelado is 9, leaving a gap.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
	public enum AmostraStatus
	{
		[Description("Ativo")] Ativo = 0,
		[Description("Cancelado")] Cancelado = 9
	}

}

/*
 * Validation for payment conditions: a throwing check that requires a non-blank name, and a
 * wrapper that reports the same failure as false plus message.
 */
using System;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class CondicaoPagamentoBll
	{
		/// <summary>
		/// Any exception from the check becomes false with its message in resposta.
		/// </summary>
		public static bool Validar(this CondicaoPagamento condicao, ref string resposta)
		{
			try
			{
				Validar(condicao);
				return true;
			}
			catch (Exception ex)
			{
				resposta = ex.Message;
				return false;
			}
		}

		public static void Validar(this CondicaoPagamento condicao)
		{
			var resposta = new StringBuilder();

			if (Funcoes.IsNull(condicao.Nome))
				resposta.AppendLine("O nome não pode ficar em branco");

			var respostaStr = resposta.ToString().Trim();

			if (!Funcoes.IsNull(respostaStr))
				throw new ArgumentException(respostaStr);
		}
	}
}

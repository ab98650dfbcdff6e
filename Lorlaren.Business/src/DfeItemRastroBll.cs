using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class DfeItemRastroBll
	{
		/// <summary>
		/// Like DfeItemArmamentoBll.Validar, a failure is logged before its message goes to
		/// resposta and false is returned.
		/// </summary>
		public static bool Validar(DfeItemRastro dados, ref string resposta)
		{
			try
			{
				Validar(dados);
				return true;
			}
			catch (System.Exception ex)
			{
				Funcoes.GravarLog(ex);
				resposta = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// All missing fields are reported together in one ArgumentException.
		/// </summary>
		public static void Validar(DfeItemRastro dados)
		{
			StringBuilder sb = new StringBuilder();
			if (Funcoes.IsNull(dados.NumeroLote)) sb.AppendLine("[Rastro] O número do lote não foi preenchido");
			if (dados.QuantidadeLote <= 0) sb.AppendLine("[Rastro] A quantidade do lote deve ser maior que zero");
			if (!dados.DataFabricacao.HasValue) sb.AppendLine("[Rastro] A data de fabricação não foi preenchida");
			if (!dados.DataValidade.HasValue) sb.AppendLine("[Rastro] A data de validade não foi preenchida");
			if (Funcoes.IsNotNull(sb.ToString().Trim())) throw new System.ArgumentException(sb.ToString().Trim());
		}

		/// <summary>
		/// Stored rows no longer in Rastro are deleted, then each listed one is saved. A null list
		/// counts as empty and removes them all.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemRastroDal(conexao).Listar(item).Where(a => item.Rastro == null || !item.Rastro.Exists(d => d.NumeroLote == a.NumeroLote)))
				new DfeItemRastroDal(conexao).Excluir(item, dados.NumeroLote);

			if (item.Rastro != null)
			{
				foreach (var dados in item.Rastro)
				{
					dados.DfeItem = item;
					new DfeItemRastroDal(conexao).Salvar(dados);
				}
			}
		}

		public static void Excluir(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemRastroDal(conexao).Listar(item))
				new DfeItemRastroDal(conexao).Excluir(item, dados.NumeroLote);
		}
	}
}

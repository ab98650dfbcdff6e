using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class DfeItemExportacaoBll
	{
		/// <summary>
		/// Like DfeItemArmamentoBll.Validar, a failure is logged before its message goes to
		/// resposta and false is returned.
		/// </summary>
		public static bool Validar(DfeItemExportacao dados, ref string resposta)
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
		public static void Validar(DfeItemExportacao dados)
		{
			StringBuilder sb = new StringBuilder();
			if (Funcoes.IsNull(dados.NumeroDrawback)) sb.AppendLine("[Exportação] O número do drawback não foi preenchido");
			if (Funcoes.IsNotNull(sb.ToString().Trim())) throw new System.ArgumentException(sb.ToString().Trim());
		}

		/// <summary>
		/// Stored rows no longer in DadosExportacao are deleted, then each listed one is saved. A null list
		/// counts as empty and removes them all.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemExportacaoDal(conexao).Listar(item).Where(a => item.DadosExportacao == null || !item.DadosExportacao.Exists(d => d.NumeroDrawback == a.NumeroDrawback)))
				new DfeItemExportacaoDal(conexao).Excluir(item, dados.NumeroDrawback);

			if (item.DadosExportacao != null)
			{
				foreach (var dados in item.DadosExportacao)
				{
					dados.DfeItem = item;
					new DfeItemExportacaoDal(conexao).Salvar(dados);
				}
			}
		}

		public static void Excluir(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemExportacaoDal(conexao).Listar(item))
				new DfeItemExportacaoDal(conexao).Excluir(item, dados.NumeroDrawback);
		}
	}
}

using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class DfeItemImportacaoBll
	{
		/// <summary>
		/// Like DfeItemArmamentoBll.Validar, a failure is logged before its message goes to
		/// resposta and false is returned.
		/// </summary>
		public static bool Validar(DfeItemImportacao dados, ref string resposta)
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
		public static void Validar(DfeItemImportacao dados)
		{
			StringBuilder sb = new StringBuilder();
			if (Funcoes.IsNull(dados.NumeroDocumento)) sb.AppendLine("[Importação] O número do documento não foi preenchido");
			if (Funcoes.IsNotNull(sb.ToString().Trim())) throw new System.ArgumentException(sb.ToString().Trim());
		}

		/// <summary>
		/// Stored rows no longer in DadosImportacao are deleted, then each listed one is saved. A null list
		/// counts as empty and removes them all.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemImportacaoDal(conexao).Listar(item).Where(a => item.DadosImportacao == null || !item.DadosImportacao.Exists(d => d.NumeroDocumento == a.NumeroDocumento)))
				Excluir(item, dados, conexao);

			if (item.DadosImportacao != null)
			{
				foreach (var dados in item.DadosImportacao)
				{
					dados.DfeItem = item;
					new DfeItemImportacaoDal(conexao).Salvar(dados);
					// The additions of each document follow the same rule as the documents.
					foreach (var adicao in new DfeItemImportacaoAdicaoDal(conexao).Listar(dados).Where(a => dados.Adicoes == null || !dados.Adicoes.Exists(d => d.NumeroAdicao == a.NumeroAdicao)))
						new DfeItemImportacaoAdicaoDal(conexao).Excluir(dados, adicao.NumeroAdicao);
					if (dados.Adicoes != null)
						foreach (var adicao in dados.Adicoes)
						{
							adicao.DfeItemImportacao = dados;
							new DfeItemImportacaoAdicaoDal(conexao).Salvar(adicao);
						}
				}
			}
		}

		public static void Excluir(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemImportacaoDal(conexao).Listar(item))
				Excluir(item, dados, conexao);
		}

		/// <summary>
		/// The additions go first, since they refer to the document.
		/// </summary>
		private static void Excluir(DfeItem item, DfeItemImportacao dados, Conexao conexao)
		{
			foreach (var adicao in new DfeItemImportacaoAdicaoDal(conexao).Listar(dados))
				new DfeItemImportacaoAdicaoDal(conexao).Excluir(dados, adicao.NumeroAdicao);
			new DfeItemImportacaoDal(conexao).Excluir(item, dados.NumeroDocumento);
		}
	}
}

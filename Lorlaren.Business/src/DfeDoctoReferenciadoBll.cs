/*
 * Validates and stores the documents a Dfe references. Validation checks only the first kind the
 * document reports, in the order NFe, NotaFiscal, NotaProdutor, CTe and CupomFiscal. It gathers
 * all messages into one text and throws that text as an ArgumentException; the ref overload turns
 * this into a false result plus the message. Salvar makes storage match
 * dfe.DocumentosReferenciados by Id, and Excluir deletes every stored reference of the Dfe.
 */
using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class DfeDoctoReferenciadoBll
	{
		/// <summary>
		/// Any exception raised during validation, not only the ArgumentException below, becomes
		/// false with its message in resposta. On success, resposta is left unchanged.
		/// </summary>
		public static bool Validar(this DfeDoctoReferenciado docto, ref string resposta)
		{
			try
			{
				docto.Validar();
				return true;
			}
			catch (System.Exception ex)
			{
				resposta = ex.Message;
				return false;
			}
		}

		public static void Validar(this DfeDoctoReferenciado docto)
		{
			// Messages are gathered line by line so that all missing fields of one kind are
			// reported together.
			StringBuilder sb = new StringBuilder();
			if (docto.IsNFe)
			{
				// Non-digits are stripped before counting, so a key typed with spaces or
				// separators passes if it holds exactly 44 digits.
				if (Funcoes.IsNull(docto.ChaveNFe) || Funcoes.OnlyNumber(docto.ChaveNFe).Length != 44)
					sb.AppendLine("A chave da NFe deve ter 44 dígitos");
			}
			else if (docto.IsNotaFiscal)
			{
				if (docto.NotaFiscal == null)
					sb.AppendLine("Os dados da nota fiscal não foi preenchido");
				else
				{
					if (docto.NotaFiscal.Uf.IsNull()) sb.AppendLine("A UF da nota fiscal não foi preenchida");
					if (docto.NotaFiscal.AnoMes.IsNull()) sb.AppendLine("O Ano/Mês da nota fiscal não foi preenchido");
					if (docto.NotaFiscal.Cnpj.IsNull()) sb.AppendLine("O CNPJ do emitente da nota fiscal não foi preenchida");
					if (docto.NotaFiscal.Modelo.IsNull()) sb.AppendLine("O modelo da nota fiscal não foi preenchido");
					if (docto.NotaFiscal.Serie == null) sb.AppendLine("A série da nota fiscal não foi preenchida");
					// A zero number counts as missing, the same as null; Serie only has to be
					// non-null.
					if (docto.NotaFiscal.Numero == null || docto.NotaFiscal.Numero == 0) sb.AppendLine("O número da nota fiscal não foi preenchido");
				}
			}
			else if (docto.IsNotaProdutor)
			{
				if (docto.NotaProdutor == null)
					sb.AppendLine("Os dados da nota do produtor não foi preenchido");
				else
				{
					if (docto.NotaProdutor.Uf.IsNull()) sb.AppendLine("A UF da nota do produtor não foi preenchida");
					if (docto.NotaProdutor.AnoMes.IsNull()) sb.AppendLine("O Ano/Mês da nota do produtor não foi preenchido");
					if (docto.NotaProdutor.Cnpj.IsNull()) sb.AppendLine("O CNPJ do emitente da nota do produtor não foi preenchida");
					if (docto.NotaProdutor.Modelo.IsNull()) sb.AppendLine("O modelo da nota do produtor não foi preenchido");
					if (docto.NotaProdutor.Serie == null) sb.AppendLine("A série da nota do produtor não foi preenchida");
					if (docto.NotaProdutor.Numero == null || docto.NotaProdutor.Numero == 0) sb.AppendLine("O número da nota do produtor não foi preenchido");
				}
			}
			else if (docto.IsCTe)
			{
				if (Funcoes.IsNull(docto.ChaveCTe) || Funcoes.OnlyNumber(docto.ChaveCTe).Length != 44)
					sb.AppendLine("A chave do CTe deve ter 44 dígitos");
			}
			else if (docto.IsCupomFiscal)
			{
				// For ECF the checks are chained with else-if, so only the first missing field is
				// reported, unlike the note kinds above.
				if (docto.DadosEcf == null)
					sb.AppendLine("Os dados do ECF não foi preenchido");
				else if (Funcoes.IsNull(docto.DadosEcf.Modelo))
					sb.AppendLine("O modelo do ECF não foi preenchido");
				else if (docto.DadosEcf.NumeroEcf == null || docto.DadosEcf.NumeroEcf == 0)
					sb.AppendLine("O número do ECF não foi preenchido");
				else if (docto.DadosEcf.NumeroCoo == null || docto.DadosEcf.NumeroCoo == 0)
					sb.AppendLine("O número do COO não foi preenchido");
			}

			// A document that reports none of the kinds produces no message and passes.
			string resposta = sb.ToString().Trim();
			if (!Funcoes.IsNull(resposta)) throw new System.ArgumentException(resposta);
		}

		/// <summary>
		/// Salvar does not call Validar; it only syncs the rows.
		/// </summary>
		public static void Salvar(Dfe dfe, Conexao conexao)
		{
			// Both the delete pass and the save pass run on the caller's transaction.
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			// Excluir os que não foram informados manualmente (Os que forem vai salvar logo mais abaixo)
			foreach (var docto in new DfeDoctoReferenciadoDal(conexao).Listar(dfe).Where(a => !dfe.DocumentosReferenciados.Exists(d => d.Id == a.Id)))
				new DfeDoctoReferenciadoDal(conexao).Excluir(docto.Id);

			// Every incoming reference is saved after the stale ones are deleted, each linked back
			// to this Dfe. An empty incoming list leaves nothing stored.
			foreach (var docto in dfe.DocumentosReferenciados)
			{
				docto.Dfe = dfe;
				new DfeDoctoReferenciadoDal(conexao).Salvar(docto);
			}
		}

		public static void Excluir(Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão para salvar a conta deve estar aberta e transacionando");

			// Deletes one stored reference at a time by Id, using the list read at this point.
			foreach (var docto in new DfeDoctoReferenciadoDal(conexao).Listar(dfe))
				new DfeDoctoReferenciadoDal(conexao).Excluir(docto.Id);
		}
	}
}

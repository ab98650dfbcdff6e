/*
 * Computes the access key of an NFe or NFCe document by converting the issuer's state, the
 * document model and the emission type into the library's own types, passing them with the
 * emission date, issuer CNPJ, series, number and a numeric code derived from the number to
 * ChaveFiscal.ObterChave, and returning just the key string it builds.
 */
using System;
using System.Linq;
using NfeReferenciadaCollection = System.Collections.ObjectModel.ObservableCollection<NFe.Classes.NFeReferenciada>;
using DetalheCollection = System.Collections.ObjectModel.ObservableCollection<NFe.Classes.Informacoes.Detalhe.Det>;
using CobrancaCollection = System.Collections.ObjectModel.ObservableCollection<NFe.Classes.Informacoes.Cobranca.Duplicata>;
using DistribuicaoDfeDocZipCollection = System.Collections.ObjectModel.ObservableCollection<NFe.Classes.Servicos.DistribuicaoDFe.DocZip>;

using Lorlaren.Core;
using Lorlaren.Tools;
using LorlarenDfe = Lorlaren.Core.Model;
using LorlarenNfe = Lorlaren.DFe.Nfe;

using DFe.Classes.Entidades;
using NFe.Classes.Informacoes.Total;
using DFe.Utils;
using NFe.Classes.Informacoes.Transporte;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Cobranca;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Observacoes;
using NFe.Classes.Informacoes.Identificacao;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Informacoes.Emitente;
using NFe.Classes.Informacoes.Destinatario;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.IPI;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Transporte.Rodo;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.PIS;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.COFINS;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ISSQN;
using NFe.Classes.Informacoes.InformacoesSuplementares;

namespace Lorlaren.DFe
{
	public static partial class NfeHelper
	{
		/// <summary>
		/// Both arguments and emitente.EnderecoCidade must be non-null, since their members are
		/// read directly. The key reflects the date, series, number and emission type as they are
		/// at the time of the call, so a later change to any of them calls for a new key.
		/// </summary>
		public static string CalcularChaveNfe(LorlarenDfe.Dfe dfe, LorlarenDfe.Empresa emitente)
		{
			// Any model other than NFCe or NFe is rejected here with an ArgumentException naming
			// the model's description. This check runs before any conversion, so ToZeusModelo is
			// only ever reached with one of these two models.
			if(!new LorlarenDfe.DfeModelo[] { LorlarenDfe.DfeModelo.NFCe, LorlarenDfe.DfeModelo.NFe }.Contains(dfe.Modelo))
				throw new ArgumentException("Não é possível calcular a chave de acesso para documentos do modelo \"" + dfe.Modelo.GetEnumDescription() + "\"");

			// The last argument is the numeric code, the same as cNF: Numero plus 10000000, kept to
			// its last eight digits. For example, Numero 42 gives 10000042 and Numero 12345678 gives
			// 22345678, so the code always has eight digits and never equals Numero.
			return ChaveFiscal.ObterChave(
				ToZeusUf(emitente.EnderecoCidade.Uf),
				dfe.DataHoraEmissao,
				emitente.Cnpj,
				ToZeusModelo(dfe.Modelo),
				dfe.Serie,
				dfe.Numero,
				(int)ToZeusTipoEmissao(dfe.TipoEmissao),
				(int)((dfe.Numero + 10000000) % 100000000)
			).Chave;
		}
	}
}

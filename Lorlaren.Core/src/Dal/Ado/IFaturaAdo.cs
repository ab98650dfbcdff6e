/*
 * Persistence contract for Fatura: full save and delete by id, changes to single attributes by id,
 * load by id, and one broad filtered listing.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (Fatura) de Lançamento
    /// </summary>
    interface IFaturaAdo
    {
        void Salvar(Fatura fatura);
        void Excluir(long id);

        /// <summary>
        /// Each method from here to AlterarStatusBoleto changes one attribute of the invoice with
        /// the given id instead of a full Salvar; AlterarDadosBaixa differs by taking the whole
        /// Fatura.
        /// </summary>
        void AlterarStatus(long id, FaturaStatus status);
        void AlterarFormaCobranca(long id, FormaCobranca formaCobranca);
        void AlterarDiaVencimento(long id, DateTime data);
        void AlterarDadosBaixa(Fatura fatura);
        void EmitirBoleto(long id, bool isBoletoEmitido);
        void DescontarBoleto(long id, bool isDescontado);
        void DefinirFiscal(long id, bool isFiscal);
        void AlterarStatusBoleto(long id, BoletoStatus status);

        Fatura Carregar(long id);
        /// <summary>
        /// tipoFatura and isParceiro are non-nullable, so every call must supply them; the nullable
        /// filters let the caller pass null.
        /// </summary>
        List<Fatura> Listar(FaturaTipo tipoFatura, Empresa empresa, FaturaStatus? status, bool? isBaixado, FaturaFiltroData? filtroData
            , DateTimeOffset? datai, DateTimeOffset? dataf, Pessoa pessoa, GrupoPessoa grupopessoa, FormaCobranca formacobranca, string documento
            , PlanoConta plano, bool? isBoletoEmitido, bool? isFiscal, bool? isDescontado, Venda venda, Dfe dfe, ConhecimentoTransporte conhecimento
            , Pessoa vendedor, bool isParceiro, bool? isProtestado, Conta contaboleto, CargaBusca carga);
    }
}

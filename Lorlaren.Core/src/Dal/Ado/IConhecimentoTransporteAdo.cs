/*
 * Contract for ConhecimentoTransporte records keyed by long id, with a call linking one to a
 * Fatura and a list filterable by emitente, emission and service date bounds, serie, numero and
 * Fatura.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IConhecimentoTransporteAdo
    {
        void Salvar(ConhecimentoTransporte conhecimento);
        void LinkarFatura(ConhecimentoTransporte conhecimento, Fatura fatura);
        void Excluir(long id);
        ConhecimentoTransporte Carregar(long id);
        List<ConhecimentoTransporte> Listar(Empresa empresa, Pessoa emitente, DateTime? dataEmissaoI, DateTime? dataEmissaoF, DateTime? dataServicoI, DateTime? dataServicoF, string serie, string numero, Fatura fatura, CargaBusca carga);

    }
}

/*
 * Contract for Despesa records keyed by long id, listed per Empresa and GrupoDespesa within
 * nullable DateTime bounds on datadocto and datavcto.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDespesaAdo
    {
        void Salvar(Despesa despesa);
        void Excluir(long id);
        Despesa Carregar(long id);
        List<Despesa> Listar(Empresa empresa, GrupoDespesa grupo, DateTime? datadoctoi, DateTime? datadoctof, DateTime? datavctoi, DateTime? datavctof, CargaBusca carga);
    }
}

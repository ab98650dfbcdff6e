/*
 * Contract for Crm records keyed by long id, with a call that sets the cliente id and a list
 * filtered by arrays of CrmStatus and CrmTipo, a CrmFiltroData value alongside the date bounds,
 * and obra options.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ICrmAdo
    {
        void Salvar(Crm crm);
        void Excluir(long id);
        Crm Carregar(long id);
        void AlterarCliente(long id, long IdCliente);
        /// <summary>
        /// somenteComVenda is a plain bool that must be given, unlike the nullable sucesso and
        /// hasobra.
        /// </summary>
        List<Crm> Listar(Empresa empresa, CrmStatus[] status, CrmTipo[] tipo, CrmFiltroData tipodata, DateTime? datai, DateTime? dataf, Pessoa cliente, Pessoa responsavel, bool? sucesso, Obra obra, bool? hasobra, string numeroendereco, string cep, bool somenteComVenda, CargaBusca carga);
    }
}

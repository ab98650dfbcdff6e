/*
 * Contract for ContaPermissao records, keyed by a Conta and Usuario pair.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IContaPermissaoAdo
    {
        void Salvar(ContaPermissao permissao);
        void Excluir(Conta conta, Usuario usuario);
        ContaPermissao Carregar(Conta conta, Usuario usuario);
        /// <summary>
        /// Every parameter has a default, so Listar() with no arguments passes null conta, null
        /// usuario and CargaBusca.Grade.
        /// </summary>
        List<ContaPermissao> Listar(Conta conta = null, Usuario usuario = null, CargaBusca carga = CargaBusca.Grade);
    }
}

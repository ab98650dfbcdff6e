/*
 * Contract that saves and lists ConfiguracaoChaveValor entries as a whole list, with no id-based
 * calls.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IConfiguracaoAdo
    {
        void Salvar(List<ConfiguracaoChaveValor> valores);
        List<ConfiguracaoChaveValor> Listar();
    }
}

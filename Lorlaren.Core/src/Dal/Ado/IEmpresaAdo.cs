using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (Empresa) de Empresa de Lançamento
    /// </summary>
    interface IEmpresaAdo
    {
        void Salvar(Empresa empresa);
        void Excluir(int id);

        Empresa Carregar(int id);
        /// <summary>
        /// status is nullable, so it may be left unset. Companies are addressed by int ids.
        /// </summary>
        List<Empresa> Listar(AtivoInativo? status, CargaBusca carga);
    }
}

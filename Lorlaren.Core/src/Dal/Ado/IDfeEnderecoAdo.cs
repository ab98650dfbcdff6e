using System.Collections.Generic;

using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeEndereco) DfeEndereco
    /// </summary>
    interface IDfeEnderecoAdo
    {
        void Salvar(DfeEndereco endereco);
        /// <summary>
        /// A document holds its addresses by type, so delete and load need the Dfe and the
        /// DfeEnderecoTipo.
        /// </summary>
        void Excluir(Dfe dfe, DfeEnderecoTipo tipo);

        DfeEndereco Carregar(Dfe dfe, DfeEnderecoTipo tipo);
        List<DfeEndereco> Listar(Dfe dfe);
    }
}

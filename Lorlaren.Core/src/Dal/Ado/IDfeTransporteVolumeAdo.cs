using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeTransporteVolume) DFETransporteVolume
    /// </summary>
    interface IDfeTransporteVolumeAdo
    {
        void Salvar(DfeTransporteVolume volume);
        /// <summary>
        /// Volumes have their own id. Listar takes the parent DfeTransporte rather than the Dfe.
        /// </summary>
        void Excluir(long id);

        DfeTransporteVolume Carregar(long id);
        List<DfeTransporteVolume> Listar(DfeTransporte dfe);
    }
}

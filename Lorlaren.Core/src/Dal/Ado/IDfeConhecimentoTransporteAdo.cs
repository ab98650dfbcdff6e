using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeConhecimentoTransporte) DfeConhecimentoTransporte
    /// </summary>
    interface IDfeConhecimentoTransporteAdo
    {
        void Salvar(DfeConhecimentoTransporte dfeconhecimento);
        /// <summary>
        /// A row links a document to a transport bill. Delete and load need both, and Listar takes
        /// the same pair.
        /// </summary>
        void Excluir(Dfe dfe, ConhecimentoTransporte conhecimento);
        
        DfeConhecimentoTransporte Carregar(Dfe dfe, ConhecimentoTransporte conhecimento);
        List<DfeConhecimentoTransporte> Listar(Dfe dfe, ConhecimentoTransporte conhecimento);
    }
}

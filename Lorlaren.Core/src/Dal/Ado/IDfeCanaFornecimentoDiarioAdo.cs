using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeCanaFornecimentoDiario) DfeCanaFornecimentoDiario
    /// </summary>
    interface IDfeCanaFornecimentoDiarioAdo
    {
        /// <summary>
        /// A supply row is addressed by its document plus the day number. Listar returns every day
        /// of the document.
        /// </summary>
        void Salvar(DfeCanaFornecimentoDiario fornecimento);
        void Excluir(Dfe dfe, int dia);

        DfeCanaFornecimentoDiario Carregar(DfeCana dfe, int dia);
        List<DfeCanaFornecimentoDiario> Listar(DfeCana dfe);
    }
}

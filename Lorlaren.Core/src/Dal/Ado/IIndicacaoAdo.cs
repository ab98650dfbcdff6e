using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (Indicacao) de Indicacao de Lançamento
    /// </summary>
    interface IIndicacaoAdo
    {
        void Salvar(Indicacao indicacao);
        void Excluir(int id);

        Indicacao Carregar(int id);
        /// <summary>
        /// Referrals are addressed by int ids, and Listar searches by name only.
        /// </summary>
        List<Indicacao> Listar(string nome);
    }
}

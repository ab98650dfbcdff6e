using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (FormaCobranca) de FormaCobranca de Lançamento
    /// </summary>
    interface IFormaCobrancaAdo
    {
        void Salvar(FormaCobranca formaCobranca);
        void Excluir(int id);

        FormaCobranca Carregar(int id);
        /// <summary>
        /// status is nullable, so it may be left unset. Forms are addressed by int ids.
        /// </summary>
        List<FormaCobranca> Listar(string nome, AtivoInativo? status);
    }
}

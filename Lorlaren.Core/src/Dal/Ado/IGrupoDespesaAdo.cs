using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (GrupoDespesa) de GrupoDespesa de Lançamento
    /// </summary>
    interface IGrupoDespesaAdo
    {
        void Salvar(GrupoDespesa grupo);
        void Excluir(int id);

        GrupoDespesa Carregar(int id);
        /// <summary>
        /// tipoGrupo is nullable and may be left unset. Groups are addressed by int ids.
        /// </summary>
        List<GrupoDespesa> Listar(string nome, TipoGrupoDespesa? tipoGrupo);
    }
}

using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (FaturaComissao) de FaturaComissao de Lançamento
    /// </summary>
    interface IFaturaComissaoAdo
    {
        void Salvar(FaturaComissao comissao);
        /// <summary>
        /// A commission is keyed by invoice and person. Listar can also narrow by commissioned
        /// type.
        /// </summary>
        void Excluir(Fatura fatura, Pessoa pessoa);

        FaturaComissao Carregar(Fatura fatura, Pessoa pessoa);
        List<FaturaComissao> Listar(Fatura fatura, Pessoa pessoa, ComissionadoTipo? tipo, CargaBusca carga);
    }
}

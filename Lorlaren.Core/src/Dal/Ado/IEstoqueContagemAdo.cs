using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (EstoqueContagem) de EstoqueContagem de Lançamento
    /// </summary>
    public interface IEstoqueContagemAdo
    {
        void Salvar(EstoqueContagem contagem);
        void Excluir(long id);
        /// <summary>
        /// Status and the movement link are changed by the count's id, apart from Salvar.
        /// </summary>
        void AlterarStatus(long id, StatusContagem status);
        void LinkarMovimentacao(long id, EstoqueMovimentacao movimentacao);

        EstoqueContagem Carregar(long id);
        /// <summary>
        /// status is an array, so several statuses can be matched at once. The date bounds are
        /// nullable.
        /// </summary>
        List<EstoqueContagem> Listar(DateTimeOffset? datai, DateTimeOffset? dataf, StatusContagem[] status, EstoqueMovimentacao movimentacao
            , Produto produto, Deposito deposito, string lote, CargaBusca carga);
    }
}

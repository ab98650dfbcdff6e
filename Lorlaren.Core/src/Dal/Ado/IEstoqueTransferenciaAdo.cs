using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (EstoqueTransferencia) de EstoqueTransferencia de Lançamento
    /// </summary>
    interface IEstoqueTransferenciaAdo
    {
        void Salvar(EstoqueTransferencia trasferencia);
        void Excluir(long id);
        /// <summary>
        /// Status is changed by id without saving the whole transfer.
        /// </summary>
        void AlterarStatus(long id, TransferenciaStatus status);

        EstoqueTransferencia Carregar(long id);
        /// <summary>
        /// Both dates are required and status is nullable. Origin and destination are two separate
        /// deposit filters.
        /// </summary>
        List<EstoqueTransferencia> Listar(DateTimeOffset datai, DateTimeOffset dataf, TransferenciaStatus? status, Pessoa motorista
            , Deposito origem, Deposito destino, Produto produto, CargaBusca carga);
    }
}

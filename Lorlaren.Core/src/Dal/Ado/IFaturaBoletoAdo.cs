using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.DataBase;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (FaturaBoleto) de FaturaBoleto de Lançamento
    /// </summary>
    interface IFaturaBoletoAdo
    {
        void Salvar(FaturaBoleto boleto);
        void Excluir(Fatura fatura);

        /// <summary>
        /// One slip per invoice, so delete and load take the Fatura.
        /// </summary>
        FaturaBoleto Carregar(Fatura fatura);
        List<FaturaBoleto> Listar(ContaRemessa remessa, Conta contaApi, TipoFiltroDataFaturaBoleto tipofiltrodata, DateTimeOffset? datai, DateTimeOffset? dataf
            , String documento, bool? somenteEmAberto, bool? emitidoSemArquivo, bool somentefaturasAtivas, CargaBusca carga);
        /// <summary>
        /// The file and, below, the value are updated by invoice id, apart from Salvar.
        /// </summary>
        void SalvarArquivo(long idFatura, byte[] arquivo);
        void AlterarValor(long idFatura, decimal valor);
    }
}

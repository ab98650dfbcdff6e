/*
 * Contract for Cheque persistence keyed by long id. Besides save, delete and load, separate calls
 * change one field each: status, the baixa, devolucao and compensado timestamps, and the
 * localizacao Conta. The list call takes paired start and end bounds for several dates.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IChequeAdo
    {
        void Salvar(Cheque cheque);
        void AlterarStatus(long id, StatusCheque status);
        /// <summary>
        /// The timestamp is nullable, so null is a valid argument here and in the two calls below.
        /// </summary>
        void AlterarDataHoraBaixa(long id, DateTimeOffset? datahora);
        void AlterarDataHoraDevolucao(long id, DateTimeOffset? datahora);
        void AlterarDataHoraCompensado(long id, DateTimeOffset? datahora);
        void AlterarLocalizacao(long id, Conta destino);
        void Excluir(long id);
        Cheque Carregar(long id);
        /// <summary>
        /// The datacheque and vencimento bounds are DateTime, while the lancamento, baixa and
        /// compensado bounds are DateTimeOffset.
        /// </summary>
        List<Cheque> Listar(Empresa empresa, Pessoa pessoa, StatusCheque? status, PlanoConta plano, Conta caixalocalizacao, string titularNome, string titularCnpj, string banco, string agencia, string conta, string numeroCheque, string observacao, DateTimeOffset? lancamentoDataI, DateTimeOffset? lancamentoDataF, DateTime? datachequeDataI, DateTime? datachequeDataF, DateTime? vencimentoDataI, DateTime? vencimentoDataF, DateTimeOffset? datahorabaixaDataI, DateTimeOffset? datahorabaixaDataF, DateTimeOffset? datahoracompensadoDataI, DateTimeOffset? datahoracompensadoDataF, CargaBusca carga);
    }
}

using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeInutilizacao) DfeInutilizacao
    /// </summary>
    interface IDfeInutilizacaoAdo
    {
        void Salvar(DfeInutilizacao inutilizacao);

        DfeInutilizacao Carregar(long id);
        /// <summary>
        /// Model and both date bounds are nullable, so each may be left unset when listing for a
        /// company.
        /// </summary>
        List<DfeInutilizacao> Listar(Empresa empresa, DfeModelo? modelo, DateTimeOffset? datai, DateTimeOffset? dataf);
    }
}

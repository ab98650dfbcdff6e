using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeNfeNsu) DfeNFeNsu
    /// </summary>
    interface IDfeNfeNsuAdo
    {
        void Salvar(DfeNfeNsu dfensu);
        void IgnorarNsu(DfeNfeNsu dfensu);

        /// <summary>
        /// Situation and all four dates are nullable. datai/dataf and datanfei/datanfef are two
        /// separate date ranges.
        /// </summary>
        List<DfeNfeNsu> Listar(string chave, Empresa empresa, DfeNsuSituacao? situacao
            , DateTimeOffset? datai, DateTimeOffset? dataf, DateTimeOffset? datanfei, DateTimeOffset? datanfef);

        DfeNfeNsu Ultimo(Empresa empresa);
    }
}

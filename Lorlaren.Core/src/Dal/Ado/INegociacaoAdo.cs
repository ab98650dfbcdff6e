/*
 * Declares an internal contract for Negociacao records keyed by long ids; listing takes a nullable
 * FaturaTipo and two nullable DateTimeOffset bounds.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface INegociacaoAdo
    {
        void Salvar(Negociacao negociacao);
        void Excluir(long id);
        Negociacao Carregar(long id);
        List<Negociacao> Listar(FaturaTipo? tipo, DateTimeOffset? datai, DateTimeOffset? dataf);
    }
}

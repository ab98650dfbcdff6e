/*
 * Declares an internal contract for storing Log records and reading them back, either as a list or
 * as one record chosen by the same set of criteria.
 */
using System;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ILogAdo
    {
        void Salvar(Log log);
        List<Log> Listar(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Usuario usuario, string origem, TipoOperacaoLog? operacao, long? codigo, long? codigo2, string descricao, CargaBusca carga);
        /// <summary>
        /// Ultimo and Primeiro take the same criteria as Listar except CargaBusca.
        /// </summary>
        Log Ultimo(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Usuario usuario, string origem, TipoOperacaoLog? operacao, long? codigo, long? codigo2, string descricao);
        Log Primeiro(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Usuario usuario, string origem, TipoOperacaoLog? operacao, long? codigo, long? codigo2, string descricao);
    }
}

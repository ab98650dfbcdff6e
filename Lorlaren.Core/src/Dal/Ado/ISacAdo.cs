/*
 * Declares an internal contract for Sac records keyed by long ids, where Atender, Concluir and
 * Cancelar each act on an id with their own extra arguments instead of a full save.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ISacAdo
    {
        void Salvar(Sac sac);
        void Atender(long id, Deposito deposito);
        void Concluir(long id, SacFormaAtendimento forma);
        void Cancelar(long id);
        void Excluir(long id);
        Sac Carregar(long id);


        /// <summary>
        /// tipo, status and formaatendimento are nullable enum filters, and the date bounds are
        /// nullable DateTimeOffset values.
        /// </summary>
        List<Sac> Listar(Empresa empresa,
                DateTimeOffset? datai,
                DateTimeOffset? dataf,
                SacTipo? tipo,
                SacStatus? status,
                SacFormaAtendimento? formaatendimento,
                Pessoa pessoa,
                Deposito deposito,
                Produto produto,
                CargaBusca carga);

    }
}

/*
 * Contract for AmostraItemLocalizacao records, which besides long-id save, delete and load are
 * also addressed by a Guid uuid: one call moves a uuid to a destination Empresa, another loads the
 * current entry for a uuid, and others count units per Empresa or deactivate and reactivate units
 * per Amostra.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IAmostraItemLocalizacaoAdo
    {
        void Salvar(AmostraItemLocalizacao localizacao);
        void Excluir(long id);
        /// <summary>
        /// Takes the uuid, the destination Empresa, the Usuario, a timestamp and an observacao for
        /// the move.
        /// </summary>
        void Transferir(Guid uuid, Empresa destino, Usuario usuario, DateTimeOffset datahora, string observacao);
        AmostraItemLocalizacao Carregar(long id);
        AmostraItemLocalizacao CarregarAtual(Guid uuid);
        List<AmostraItemLocalizacao> Listar(AmostraItem item, Empresa empresa, Guid? uuid, bool? isAtual, Produto produto, Amostra amostra, CargaBusca carga);
        /// <summary>
        /// Each key pairs a produto id with an empresa id, for example (10, 2) mapped to 3.
        /// </summary>
        Dictionary<(long produtoId, int empresaId), int> ContarUnidadesAtuais(Empresa empresa);
        /// <summary>
        /// This call and ReativarUnidades both take only an Amostra.
        /// </summary>
        void DesativarUnidades(Amostra amostra);
        void ReativarUnidades(Amostra amostra);
    }
}

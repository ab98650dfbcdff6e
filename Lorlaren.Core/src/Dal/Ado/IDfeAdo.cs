/*
 * Contract for Dfe documents keyed by long id: a full save plus narrower calls that store the
 * chave, the status, the session number or a RomaneioEntrega link from the Dfe passed in.
 */
using System;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using Lorlaren.Core.Dal;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDfeAdo
    {
        void Salvar(Dfe dfe);
        void SalvarChave(Dfe dfe);
        void DefinirStatus(Dfe dfe);
        void LinkarRomaneio(Dfe dfe, RomaneioEntrega romaneio);
        void SalvarNumeroSessao(Dfe dfe);
        void Excluir(long id);
        Dfe Carregar(long id);
        /// <summary>
        /// The first argument, emissaoPropria, is a required bool, and modelos and status take
        /// arrays of values.
        /// </summary>
        List<Dfe> Listar(bool emissaoPropria, Empresa empresa, DfeAmbiente? ambiente, DfeTipo? tipo, string chave, DfeModelo[] modelos, DfeStatus[] status, int? serie, long? numero, DateTimeOffset? emissaoDataI, DateTimeOffset? emissaoDataF, DateTimeOffset? operacaoDataI, DateTimeOffset? operacaoDataF, Pessoa emitente, GrupoPessoa grupoemitente, Pessoa destinatario, GrupoPessoa grupodestinatario, NaturezaOperacao natureza, Produto produto, bool? isEntradaEstoque, RomaneioEntrega romaneio, CargaBusca carga);

    }
}

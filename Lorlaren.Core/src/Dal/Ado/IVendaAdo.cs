/*
 * Declares sale persistence: full save, load and delete, a multi-filter listing, lookups of the
 * latest sale for a comissionado or a cliente, and narrow updates that each touch one aspect of a
 * stored sale, such as status, retirada, justification, fiscal flag, address or obra.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IVendaAdo
    {
        void Salvar(Venda venda);
        /// <summary>
        /// AlterarStatus and Excluir take an Empresa object, while most of the other targeted
        /// updates take a plain int company id.
        /// </summary>
        void AlterarStatus(Empresa empresa, long id, StatusVenda status);
        void SalvarObservacaoRomaneio(Venda venda);
        void MarcarRetirado(int idEmpresa, long id);
        void MarcarJustificado(int idEmpresa, long id, string justificativa);
        void DefinirFiscal(int idEmpresa, long id, bool isFiscal);
        /// <summary>
        /// The address id comes first here, ahead of company and sale id; both ids are long, so
        /// swapping them still compiles.
        /// </summary>
        void AlterarClienteEnderecoNaVenda(long idEndereco, int idEmpresa, long id);
        void SalvarObra(int idEmpresa, long idVenda, long idObra);
        void Excluir(Empresa empresa, long id);
        Venda Carregar(Empresa empresa, long id, CargaBusca carga);
        List<Venda> Listar(Empresa empresa, TipoVenda? tipo, StatusVenda? status,
                            DateTimeOffset? datai, DateTimeOffset? dataf,
                            DateTime? previsaoI, DateTime? previsaoF,
                            DateTime? validadeI, DateTime? validadeF,
                            Pessoa cliente, GrupoPessoa grupoPessoa,
                            Produto produto, Pessoa comissionado,
                            StatusOrcamento? statusOrcamento,
                            Indicacao indicacao, Obra obra,
                            CargaBusca carga);
        Venda Ultima(Pessoa comissionado);
        Venda UltimaCliente(Pessoa cliente);
        /// <summary>
        /// Takes only the sale id, with no company argument, unlike DefinirFiscal.
        /// </summary>
        void AtualizarIsFiscal(long id, bool isfiscal);
    }
}

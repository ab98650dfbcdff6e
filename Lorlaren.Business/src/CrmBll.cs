/*
 * Validates and saves service records (Crm). Validar checks the type first and throws at once when
 * it is missing, because the rules that follow need Tipo.Id. It then collects field errors that
 * depend on Status and, only if none were found so far, checks the session user's permission for a
 * status change. After that it adds the work-site (obra) rules and throws every collected message
 * together. Salvar always validates before writing through CrmDal.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class CrmBll
    {
        /// <summary>
        /// Returns false and puts the message into resposta when Validar throws, including
        /// permission failures. On success resposta is left unchanged.
        /// </summary>
        public static bool Validar(this Crm crm, Conexao conexao, ref string resposta)
        {
            try
            {
                Validar(crm, conexao);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this Crm crm, Conexao conexao)
        {
            var erros = new System.Text.StringBuilder();

            if (crm.Tipo == null || crm.Tipo.Id == 0)
                throw new ArgumentException("O tipo do atendimento é obrigatório");

            // A record that is not pending always needs a responsible person and a client. A
            // pending record needs a client only when its stored type sets ExigeCliente.
            if (crm.Status != CrmStatus.Pendente)
            {
                if (crm.Responsavel == null || crm.Responsavel.Id == 0)
                    erros.AppendLine("Atendimentos que não estão pendentes exigem responsável");

                if (crm.Cliente == null || crm.Cliente.Id == 0)
                    erros.AppendLine("Atendimentos que não estão pendentes exigem cliente");
            }
            else
            {
                // The type is read from the database, so the ExigeCliente rule follows the stored
                // type and not the copy held in crm.Tipo.
                bool exigeCliente = new CrmTipoDal(conexao).Carregar(crm.Tipo.Id).ExigeCliente;
                if (exigeCliente)
                {
                    if (crm.Cliente == null || crm.Cliente.Id == 0)
                        erros.AppendLine("O tipo do atendimento exige cliente");
                }
            }

            if (crm.Descricao.IsNull())
                erros.AppendLine("A descrição é obrigatória");

            // Sucesso is nullable: a concluded record needs it set, and every other status must
            // leave it null.
            if (crm.Status == CrmStatus.Concluido)
            {
                if (crm.Sucesso == null)
                    erros.AppendLine("Atendimento concluído deve ter indicação de sucesso");
            }
            else
            {
                if (crm.Sucesso != null)
                    erros.AppendLine("Atendimento com status \"" + crm.Status.GetEnumDescription() + "\" NÃO deve ter indicação de sucesso");
            }

            // The permission check runs only when every earlier rule passed, and only when the
            // stored status differs from the new one. A new record, with Id 0, skips it.
            if (erros.Length == 0)
            {
                Crm crmAnterior = null;
                if (crm.Id > 0)
                    crmAnterior = new CrmDal(conexao).Carregar(crm.Id);
                if (crmAnterior != null && crmAnterior.Status != crm.Status)
                {
                    // Moving back to Pendente needs both NivCrmEstornar and NivCrmAtender. A
                    // change to any status other than Pendente, Concluido or Cancelado passes
                    // without a check.
                    if (crm.Status == CrmStatus.Pendente && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmEstornar) == false)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    if (crm.Status == CrmStatus.Pendente && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmAtender) == false)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    if (crm.Status == CrmStatus.Concluido && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmConcluir) == false)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    if (crm.Status == CrmStatus.Cancelado && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmCancelar) == false)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                }
            }

            
            // The obra rules run even after a permission check has passed, so the final throw can
            // still reject the record.
            if (crm.Obra == null || crm.Obra.Id == 0)
                erros.AppendLine("Atendimento deve ter uma obra relacionada");
            else
                if (crm.Obra.Pessoa?.Id != crm.Cliente?.Id)
                erros.AppendLine("O cliente da obra e do CRM devem ser o mesmo");

            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }

        public static void Salvar(Crm crm, Conexao conexao)
        {
            // A connection flagged NaoTransacionar is accepted without an open transaction; any
            // other connection needs one.
            if (conexao == null || (conexao.NaoTransacionar == false && !conexao.InTransaction))
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            Validar(crm, conexao);
            new CrmDal(conexao).Salvar(crm);
        }
    }
}

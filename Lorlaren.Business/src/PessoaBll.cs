/*
 * Validates person records and changes their status. Validar runs every check, collects each
 * failure as a line, and throws one ArgumentException carrying all of them; the overload with
 * resposta turns that exception into false plus the message. AlterarStatus requires a connection
 * in a transaction and writes only when the status actually changes.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class PessoaBll
    {
        /// <summary>
        /// Valida se os dados da pessoa estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="pessoa">Pessoa para ser validada.</param>
        /// <param name="resposta">Atributo onde será guardado o procedimento a ser efetuado em caso de erro.</param>
        public static bool Validar(this Pessoa pessoa, ref string resposta)
        {
            try
            {
                pessoa.Validar();
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Valida se os dados da pessoa estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="pessoa">Pessoa para ser validada.</param>
        public static void Validar(this Pessoa pessoa)
        {
            StringBuilder erros = new();

            // At least one role flag must be set; the next two rules require a Vendedor to also be
            // a Funcionario and forbid a Representante from being one.
            if (pessoa.IsCliente == false
                && pessoa.IsFuncionario == false
                && pessoa.IsVendedor == false
                && pessoa.IsFornecedor == false
                && pessoa.IsTransportadora == false
                && pessoa.IsRepresentante == false
                && pessoa.IsMotorista == false)
                erros.AppendLine("Selecione ao menos um \"tipo\" de pessoa");

            if (pessoa.IsVendedor && pessoa.IsFuncionario == false)
                erros.AppendLine("Um \"Vendedor\" deve ser também um funcionário");

            if (pessoa.IsRepresentante && pessoa.IsFuncionario)
                erros.AppendLine("Um \"Representante\" não pode ser funcionário");

            // Cnpj holds the document number for both kinds of person: an individual needs 11
            // characters and a company 14. The digit check below runs independently, so a number
            // with the wrong length can produce two messages.
            if (pessoa.TipoPessoa == TipoPessoa.Fisica && pessoa.Cnpj.Length != 11)
                erros.AppendLine("O cpf deve ter 11 dígitos");

            if (pessoa.TipoPessoa == TipoPessoa.Juridica && pessoa.Cnpj.Length != 14)
                erros.AppendLine("O cnpj deve ter 14 dígitos");

            if (pessoa.Cnpj.ValidarCpfCnpj() == false)
                erros.AppendLine((pessoa.TipoPessoa == TipoPessoa.Juridica ? "Cnpj" : "Cpf") + " inválido!");

            if (pessoa.RazaoSocial.IsNull())
                erros.AppendLine((pessoa.TipoPessoa == TipoPessoa.Juridica ? "A razão social" : "O nome completo") + " não pode ficar em branco");

            if (pessoa.NomeFantasia.IsNull())
                erros.AppendLine((pessoa.TipoPessoa == TipoPessoa.Juridica ? "O nome fantasia" : "O nome resumido") + " não pode ficar em branco");

            // A Contribuinte must have a state registration, and a company not marked as
            // Contribuinte must leave it empty; an individual who is not a Contribuinte may still
            // have one.
            if (pessoa.ContribuinteIcms == ContribuinteIcms.Contribuinte && pessoa.InscricaoEstadual.IsNull())
                erros.AppendLine("Pessoa foi maracada como Contribuinte de ICMS e não foi preenchida a inscrição estadual");

            if (pessoa.ContribuinteIcms != ContribuinteIcms.Contribuinte && pessoa.InscricaoEstadual.IsNotNull() && pessoa.TipoPessoa == TipoPessoa.Juridica)
                erros.AppendLine("Inscrição estadual foi preenchida e a pessoa foi marcada como " + pessoa.ContribuinteIcms.GetEnumDescription() + " de icms");

            if (pessoa.LimiteFinanceiro < 0)
                erros.AppendLine("O limite financeiro deve ser maior ou igual a zero");

            // Together with the next check this requires exactly one default address, with
            // different messages for none and for two or more.
            if (pessoa.Enderecos.Exists(e => e.Tipo == TipoEndereco.Padrao) == false)
                erros.AppendLine("Informe o endereço padrão");

            if (pessoa.Enderecos.FindAll(e => e.Tipo == TipoEndereco.Padrao).Count > 1)
                erros.AppendLine("Informe SOMENTE UM endereço padrão");

            if (pessoa.Telefones.Any() == false)
                erros.AppendLine("Informe ao menos um telefone");

            // An IdEmpresaComissao of 0 means no commission company, which is an error only for
            // representatives and salespeople.
            if (pessoa.IdEmpresaComissao == 0)
            {
                if (pessoa.IsRepresentante || pessoa.IsVendedor)
                    erros.AppendLine("Selecione a empresa de comissão");
            }

            if (pessoa.IsCliente)
            {
                if (pessoa.Indicacao == null || pessoa.Indicacao.Id == 0)
                    erros.AppendLine("Informe a indicação do cliente");
            }

            if (pessoa.IsCliente)
            {
                if (pessoa.Enderecos.Exists(e => e.Endereco.MostraNaVenda) == false)
                    erros.AppendLine("Um dos endereços deve estar marcado como 'Mostra na Venda'");
            }
            var emails = pessoa.Email.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (emails.Length == 0)
            {
                erros.AppendLine("Email é obrigatório");
            }
            else {

                for (int i=0;i< emails.Length;i++) { 

                    var email = emails[i].Trim();

                    if (email.ValidarEmailRegex() == false 
                        || email.Trim().ToLower() == "sem e-mail" && emails.Count() > 1)
                        erros.AppendLine("E-mail \"" + email + "\" inválido. Corrija ou insira apenas \"SEM E-MAIL\" caso não haja nenhum.");
                }
            }


            // Trimming removes the trailing newline left by AppendLine; an empty result means
            // every check passed.
            string e = erros.ToString().Trim();
            if (e.IsNotNull())
                throw new ArgumentException(e);
        }

        /// <summary>
        /// Altera status da pessoa
        /// </summary>
        /// <param name="id">Pessoa selecionada.</param>
        /// <param name="status">Novo status.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void AlterarStatus(long id, StatusPessoa status, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            Pessoa p = new PessoaDal(conexao).Carregar(id);

            // The stored status is compared first, and nothing is written when it already matches
            // the requested one.
            if (p.Status == status)
                return;

            new PessoaDal(conexao).AlterarStatus(p.Id, status);
        }
    }
}

/*
 * Validates and stores person commissions. Saving and deleting both need a connection that is open
 * and in a transaction, and both call CalcularSaldo for the commission's person at the
 * commission's date right after the row is written or removed. Validar checks every rule before it
 * stops, so all problems are reported together in one ArgumentException.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class PessoaComissaoBll
    {
        /// <summary>
        /// Non-throwing wrapper: it runs the throwing Validar and turns any exception into false,
        /// copying the message into resposta; on success resposta is left as it was.
        /// </summary>
        public static bool Validar(this PessoaComissao comissao, ref string resposta)
        {
            try
            {
                Validar(comissao);
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this PessoaComissao comissao)
        {
            // Each failed rule adds one line, so the user sees every problem at once; the trimmed
            // text is empty only when all rules pass.
            StringBuilder retorno = new StringBuilder();

            if (comissao.Pessoa is null || comissao.Pessoa.Id == 0)
            {
                retorno.AppendLine("A pessoa não foi preenchida");
            }

            if (Funcoes.IsNull(comissao.Origem))
            {
                retorno.AppendLine("A origem é obrigatória");
            }

            if (Funcoes.IsNull(comissao.Descricao))
            {
                retorno.AppendLine("A descrição é obrigatória");
            }

            // Only exactly zero is refused; negative values pass this check.
            if (comissao.Valor == 0)
            {
                retorno.AppendLine("O valor deve ser diferente de zero");
            }

            var resposta = retorno.ToString().Trim();
            if (!Funcoes.IsNull(resposta))
            {
                throw new ArgumentException(resposta);
            }
        }

        public static void Salvar(PessoaComissao comissao, Conexao conexao)
        {
            //
            //  Só pode salvar se a conexão estiver aberta e em transação
            //
            if (conexao is null || conexao.InTransaction == false)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            new PessoaComissaoDal(conexao).Salvar(comissao); 
            // CalcularSaldo runs after the save and takes the person and DataHora from the
            // commission that was just saved.
            new PessoaComissaoDal(conexao).CalcularSaldo(comissao.Pessoa, comissao.DataHora.DateTime);
        }


        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao is null || conexao.InTransaction == false)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            // The commission is loaded first because the delete overload needs its Pessoa and
            // DataHora for the balance call, not only its Id.
            Excluir(new PessoaComissaoDal(conexao).Carregar(id), conexao);
            return;
        }

        public static void Excluir(PessoaComissao comissao, Conexao conexao)
        {
            if (conexao is null || conexao.InTransaction == false)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            new PessoaComissaoDal(conexao).Excluir(comissao.Id);
            new PessoaComissaoDal(conexao).CalcularSaldo(comissao.Pessoa, comissao.DataHora.DateTime);
        }
    }
}

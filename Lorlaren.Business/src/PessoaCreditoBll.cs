/*
 * Validates and stores person credits together with their cost-centre split. Saving and deleting
 * both need a connection that is open and in a transaction, and both refuse any change that would
 * leave the person's balance for the credit's type below zero. Saving first removes stored
 * cost-centre links that are not in the incoming list, then requires the split to total 100, then
 * writes the credit before its cost-centre rows. Deleting removes the invoice settlements tied to
 * the credit first, then its cost-centre rows, and the credit last.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class PessoaCreditoBll
    {
        /// <summary>
        /// Returns false and puts the exception message in resposta instead of letting Validar
        /// throw.
        /// </summary>
        public static bool Validar(this PessoaCredito credito, ref string resposta)
        {
            try
            {
                Validar(credito);
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        public static void Validar(this PessoaCredito credito)
        {
            StringBuilder retorno = new StringBuilder();

            if (Funcoes.IsNull(credito.Descricao))
            {
                retorno.AppendLine("A descrição não pode ficar em branco");
            }

            // Only exactly zero fails here; negative values pass this check and are then limited
            // by the balance rule in Salvar.
            if (credito.Valor == 0)
            {
                retorno.AppendLine("O valor do crédito deve ser maior que zero");
            }

            var resposta = retorno.ToString().Trim();
            if (!Funcoes.IsNull(resposta))
            {
                throw new ArgumentException(resposta);
            }
        }

        public static void Salvar(PessoaCredito credito, Conexao conexao)
        {
            //
            //  Só pode salvar se a conexão estiver aberta e em transação
            //
            if (conexao is null || conexao.InTransaction == false)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            // Refuses any save that would leave this person's balance for the credit type below
            // zero, e.g. balance 50 plus a value of -80 gives -30. A stored credit's own value is
            // already in the balance, so it is taken out before the new value is added.
            var valorSalvo = credito.Id > 0 ? new PessoaCreditoDal(conexao).Carregar(credito.Id, CargaBusca.Simples)?.Valor ?? 0 : 0;
            if (new PessoaCreditoDal(conexao).Saldo(credito.Pessoa, credito.Tipo) - valorSalvo + credito.Valor < 0)
            {
                throw new ArgumentException("O saldo dos créditos deve ser igual ou maior que zero");
            }

            // Only a stored credit (Id above 0) is reloaded, so its current cost-centre links can
            // be compared with the incoming ones; a new credit skips this step.
            PessoaCredito old = null;
            if (credito.Id > 0)
            {
                old = new PessoaCreditoDal(conexao).Carregar(credito.Id, CargaBusca.Completa);
            }

            if (old != null)
            {
                old.CentrosCusto = new PessoaCreditoCentroCustoDal(conexao).Listar(old);
                // Deletes each stored link whose cost centre no longer appears in
                // credito.CentrosCusto; for example, stored A, B, C against incoming A, C deletes
                // only B. Centres still present are saved again below.
                foreach (var item in old.CentrosCusto.Where(a => !credito.CentrosCusto.Exists(d => d.CentroCusto.Id == a.CentroCusto.Id)))
                {
                    new PessoaCreditoCentroCustoDal(conexao).Excluir(item);
                }
            }

            if (credito.CentrosCusto.Any())
            {
                // The total is checked only when at least one centre exists, so an empty split is
                // accepted. For example, 60 + 40 passes and 60 + 30 is refused.
                if (credito.CentrosCusto.Sum(c => c.Porcentagem) != 100)
                {
                    throw new ArgumentException("A soma dos centros de custo deve ser 100%");
                }
            }

            new PessoaCreditoDal(conexao).Salvar(credito);
            foreach (var item in credito.CentrosCusto)
            {
                // Each item is pointed at the credit only after the credit has been saved, so the
                // rows refer to the credit as stored.
                item.Credito = credito;
                new PessoaCreditoCentroCustoDal(conexao).Salvar(item);
            }
        }
    
        /// <summary>
        /// Removes the credit and its cost-centre split. Refused when it would leave the person's
        /// balance for that credit type below zero.
        /// </summary>
        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao is null || conexao.InTransaction == false)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            var credito = new PessoaCreditoDal(conexao).Carregar(id, CargaBusca.Simples);
            // An unknown id is ignored and not treated as an error.
            if (credito == null)
                return;
            // For example, a balance of 100 and a credit of 120 gives -20, so the delete is
            // refused.
            if (new PessoaCreditoDal(conexao).Saldo(credito.Pessoa, credito.Tipo) - credito.Valor < 0)
            {
                throw new ArgumentException("O saldo dos créditos deve ser igual ou maior que zero");
            }

            // Settlements that reference this credit are removed one by one through
            // FaturaBaixaBll.Excluir before the credit's own rows are removed.
            foreach (var baixa in new FaturaBaixaDal(conexao).Listar(pessoaCredito: credito, carga: CargaBusca.Simples))
            {
                FaturaBaixaBll.Excluir(baixa.Id, conexao);
            }
            foreach (var item in new PessoaCreditoCentroCustoDal(conexao).Listar(credito))
            {
                new PessoaCreditoCentroCustoDal(conexao).Excluir(item);
            }
            new PessoaCreditoDal(conexao).Excluir(id);
        }
}
}

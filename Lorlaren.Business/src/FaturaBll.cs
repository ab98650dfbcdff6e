/*
 * Saves, validates and changes the status or discount flag of invoices (Fatura), and each method
 * that writes requires a Conexao already in a transaction. Salvar first loads the stored invoice.
 * It refuses changes to one that is settled or discounted, records a notification when the
 * discount or interest changes, and deletes cost centres and commissions dropped from the lists.
 * It then saves the invoice, works out the settled flag and date from the open balance, and saves
 * the remaining sub-items. Validar gathers every broken rule into one ArgumentException.
 * AlterarStatus and AlterarDescontado load the invoice, check which transition is allowed and then
 * write through FaturaDal.
 */
using System;
using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class FaturaBll
    {
        /// <summary>
        /// Set alterarSubItens to false to save only the invoice row and its settlement data. Cost
        /// centres and commissions are then neither deleted nor saved.
        /// </summary>
        public static void Salvar(Fatura fatura, Conexao conexao, Boolean alterarSubItens = true)
        {
            // Several separate DAL writes follow (notification, deletions, invoice, settlement,
            // sub-items), so all of them are required to run on one open transaction.
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            Fatura faturaOriginal = null;
            // An Id of 0 or less means a new invoice. It skips the checks, the notification and
            // the deletion pass, and faturaOriginal stays null.
            if (fatura.Id > 0)
            {
                // The full load is used because the stored CentrosCusto and Comissoes lists are
                // compared with the incoming ones below.
                faturaOriginal = new FaturaDal(conexao).Carregar(fatura.Id, CargaBusca.Completa);

                // When no stored invoice is found, the save continues as if the invoice were new,
                // including the settlement logic below.
                if (faturaOriginal != null)
                {
                    if (faturaOriginal.Baixado)
                    {
                        throw new ArgumentException("Não é possível alterar uma fatura já baixada");
                    }

                    if (faturaOriginal.IsDescontado)
                    {
                        throw new ArgumentException("Não é possível alterar uma fatura descontada");
                    }

                    // The notification is created only when the discount or the interest differs.
                    // Its text includes a sentence only for each value that changed. For example,
                    // if the discount goes from 10 to 15 and the interest is unchanged, only the
                    // discount sentence appears, followed by the current totals.
                    if (faturaOriginal.Desconto != fatura.Desconto || faturaOriginal.Juros != fatura.Juros)
                    {
                        Notificacao notificacao = new Notificacao
                        {
                            Empresa = Sessao.Current.Acesso.Empresa,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Tipo = NotificacaoTipo.Notificacao,
                            Permissao = 1001,
                            Status = StatusNotificacao.Pendente,

                            Origem = "Fatura",
                            Id1 = fatura.Id,
                            Titulo = "Fatura (" + fatura.Tipo.GetEnumDescription() + ") - Alteração de Juros/Desconto",
                            Descricao = string.Format("Fatura ({0}) #ID {1} da pessoa: {2}.{3}", fatura.Tipo.GetEnumDescription(), fatura.Id, fatura.Pessoa.RazaoSocial, Environment.NewLine)
                                + (faturaOriginal.Desconto != fatura.Desconto ? "O desconto anterior era de " + faturaOriginal.Desconto.ToString("C2") + " e agora é de " + fatura.Desconto.ToString("C2") + "." + Environment.NewLine : string.Empty)
                                + (faturaOriginal.Juros != fatura.Juros ? "O juros anterior era de " + faturaOriginal.Juros.ToString("C2") + " e agora é de " + fatura.Juros.ToString("C2") + "." + Environment.NewLine : string.Empty)
                                + "Estes são os valores atualizados da fatura:" + Environment.NewLine
                                + "Puro: " + fatura.Valor.ToString("C2")
                                + " Desconto: " + fatura.Desconto.ToString("C2")
                                + " Juros: " + fatura.Juros.ToString("C2")
                                + " Baixado: " + fatura.ValorBaixado.ToString("C2")
                                + " Saldo (aberto): " + fatura.ValorAberto.ToString("C2"),                            
                        }
                        ;
                        new NotificacaoDal(conexao).Salvar(notificacao);
                    }

                    // Stored items are matched to incoming ones by CentroCusto id or Pessoa id,
                    // not by their own record ids. Those missing from the new lists are deleted,
                    // and the ones kept are saved again further down.
                    if (alterarSubItens) //inclui itens e comissões
                    {
                        foreach (var centro in faturaOriginal.CentrosCusto)
                        {
                            if (!fatura.CentrosCusto.Exists(c => c.CentroCusto.Id == centro.CentroCusto.Id))
                            {
                                new FaturaCentroCustoDal(conexao).Excluir(centro);
                            }
                        }

                        foreach (var comissao in faturaOriginal.Comissoes)
                        {
                            if (!fatura.Comissoes.Exists(c => c.Pessoa.Id == comissao.Pessoa.Id))
                            {
                                new FaturaComissaoDal(conexao).Excluir(fatura, comissao.Pessoa);
                            }
                        }
                    }
                }
            }

            // The invoice is saved before Baixado is recalculated, so the settled flag and date
            // are written only through AlterarDadosBaixa, and only when the state flips.
            new FaturaDal(conexao).Salvar(fatura);

            /* verificar se o title esta baixado */
            fatura.Baixado = fatura.ValorAberto <= decimal.Zero;
            // An invoice counts as settled when ValorAberto is zero or less. For a new invoice
            // saved with ValorAberto 0, faturaOriginal is null, so it is settled at once and
            // stamped with the current time. If the invoice was already settled and still is,
            // Baixa is left untouched.
            if ((faturaOriginal == null || !faturaOriginal.Baixado) && fatura.Baixado)
            {
                /* caso o título foi baixado recentemente salva a data da baixa */
                fatura.Baixa = DateTimeOffset.Now;
                new FaturaDal(conexao).AlterarDadosBaixa(fatura);
            }
            else if (faturaOriginal != null && faturaOriginal.Baixado && !fatura.Baixado)
            {
                /* se o título foi estornado de baixado para não baixado */
                fatura.Baixa = null;
                new FaturaDal(conexao).AlterarDadosBaixa(fatura);
            }

            // Each sub-item is pointed back at this invoice before saving, so it is saved with
            // this fatura even when the invoice has just been created.
            if (alterarSubItens) //inclui itens e comissões
            {
                foreach (var centro in fatura.CentrosCusto)
                {
                    centro.Fatura = fatura;
                    new FaturaCentroCustoDal(conexao).Salvar(centro);
                }

                foreach (var comissao in fatura.Comissoes)
                {
                    comissao.Fatura = fatura;
                    new FaturaComissaoDal(conexao).Salvar(comissao);
                }
            }
        }

        /// <summary>
        /// This non-throwing form returns false and puts the message in resposta instead of
        /// throwing, logging the exception first.
        /// </summary>
        public static Boolean Validar(this Fatura fatura, ref string resposta)
        {
            try
            {
                fatura.Validar();
                return true;
            }
            catch (Exception e)
            {
                e.GravarLog();
                resposta = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Every failed rule adds one line, so a single ArgumentException reports all problems at
        /// once. A Valor of exactly 0 passes.
        /// </summary>
        public static void Validar(this Fatura fatura)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                if (fatura.Pessoa == null || fatura.Pessoa.Id == 0)
                {
                    sb.AppendLine("A pessoa não foi selecionada");
                }

                if (fatura.FormaCobranca == null || fatura.FormaCobranca.Id == 0)
                {
                    sb.AppendLine("A forma de cobrança não foi selecionada");
                }

                if (fatura.PlanoConta == null || fatura.PlanoConta.Id == 0)
                {
                    sb.AppendLine("O plano de contas não foi selecionado");
                }

                if (Funcoes.IsNull(fatura.Documento))
                {
                    sb.AppendLine("O documento não foi preenchido");
                }

                if (fatura.Parcela <= 0)
                {
                    sb.AppendLine("A parcela deve ser maior que zero");
                }

                if (fatura.Valor < 0)
                {
                    sb.AppendLine("O valor deve ser maior que zero");
                }

                if (fatura.Desconto < 0)
                {
                    sb.AppendLine("O desconto deve ser maior ou igual a zero");
                }

                if (fatura.Juros < 0)
                {
                    sb.AppendLine("O juros deve ser maior ou igual a zero");
                }

                if (fatura.ValorLiquido < 0)
                {
                    sb.AppendLine("O valor líquido (valor - desconto + juros) deve ser maior ou igual a zero");
                }

                // An empty cost-centre list is allowed. Once any entry exists, the percentages
                // must add up to exactly 100. For example, 60 + 40 passes, and 60 + 30 fails.
                if (fatura.CentrosCusto.Any())
                {
                    if (fatura.CentrosCusto.Sum(c => c.Porcentagem) != 100)
                    {
                        sb.AppendLine("A soma das porcentagens do centro de custo deve ser 100");
                    }
                }

                // The Trim drops the trailing newline left by AppendLine. An empty result means
                // every rule passed.
                var resultado = sb.ToString().Trim();
                if (!Funcoes.IsNull(resultado))
                {
                    throw new ArgumentException(resultado);
                }

            }
            catch (Exception ex)
            {
                ex.GravarLog();
                // The bare throw rethrows the same exception with its stack trace after logging
                // it.
                throw;
            }

        }

        /// <summary>
        /// Altera o status da fatura.
        /// </summary>
        public static void AlterarStatus(Int64 id, FaturaStatus status, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            // The record is loaded without a CargaBusca argument; only Status, Baixado and
            // IsDescontado are read from it.
            var fatura = new FaturaDal(conexao).Carregar(id);

            // Asking for the current status returns silently before any rule is checked. This
            // holds even for a negotiated invoice.
            if (fatura.Status == status)
            {
                return;
            }

            // Negociado can never be left. Cancelado can move to any status except Negociado.
            // Ativo can change only while it is neither settled nor discounted. Any other current
            // status is not checked.
            if (fatura.Status == FaturaStatus.Negociado)
            {
                throw new ArgumentException("Não é possível alterar o status de uma fatura já negociada");
            }
            else if (fatura.Status == FaturaStatus.Cancelado)
            {
                if (status == FaturaStatus.Negociado)
                {
                    throw new ArgumentException("Não é possível alterar o status de cancelado para negociado");
                }
            }
            else if (fatura.Status == FaturaStatus.Ativo)
            {
                if (fatura.Baixado)
                {
                    throw new ArgumentException("Não é possível negociar/cancelar um título baixado");
                }

                if (fatura.IsDescontado)
                {
                    throw new ArgumentException("Não é possível negociar/cancelar um título descontado");
                }
            }

            new FaturaDal(conexao).AlterarStatus(id, status);
        }

        /// <summary>
        /// Desconta o boleto e lança a comissão do tipo desconto boleto.
        /// </summary>
        public static void AlterarDescontado(Int64 id, Boolean isDescontado, Conexao conexao)
        {
            // The commission entries and the discount flag are written separately, so both are
            // required to run inside the caller's transaction.
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberDescontar))
            {
                throw new Exception("Usuário sem permissão para descontar boletos");
            }

            var fatura = new FaturaDal(conexao).Carregar(id);
            // The person is loaded again because RazaoSocial is used in each commission
            // description below.
            fatura.Pessoa = new PessoaDal(conexao).Carregar(fatura.Pessoa.Id); //recarrega a pessoa por completo

            if (!fatura.IsAtivo)
            {
                throw new ArgumentException(String.Format("A fatura deve estar ATIVA para ser descontada. Fatura Id.: {0}", fatura.Id));
            }

            // This check runs before the same-state check, so marking a settled invoice as
            // discounted does nothing, even if it is already discounted.
            if (isDescontado && fatura.Baixado)
            {
                return; //se está marcando um título como descontado, mas ele já está baixado não é preciso fazer nada
            }

            if (isDescontado && fatura.ValorBaixado > decimal.Zero)
            {
                throw new ArgumentException(String.Format("A fatura não pode ter baixa parcial associada a ela para ser descontada. Fatura Id.: {0}", fatura.Id));
            }

            // Unlike AlterarStatus, asking for the state the invoice already has is an error here,
            // not a silent return.
            if (fatura.IsDescontado == isDescontado)
            {
                throw new ArgumentException(String.Format("A fatura {0} descontada. Fatura Id.: {1}", isDescontado ? "já está" : "não está", fatura.Id));
            }

            if (!isDescontado && fatura.IsDescontado && fatura.ValorBaixado > decimal.Zero)
            {
                throw new ArgumentException(String.Format("A fatura não pode ter o atributo \"descontado\" removido quando existe baixas associadas. Fatura Id.: {0}", fatura.Id));
            }

            // One commission entry is posted for each commission person on the invoice. If there
            // are none, only the flag changes.
            var faturaComissoes = new FaturaComissaoDal(conexao).Listar(fatura);
            foreach (var f in faturaComissoes)
            {
                // The value is based on fatura.Valor, not on ValorLiquido. For example, a
                // participation of 50%, a commission of 10% and a Valor of 1000 give 0.5 × 0.1 ×
                // 1000 = 50.00. When the flag is removed, the entry is negated to −50.00 and its
                // Origem begins with "Estorno - ".
                PessoaComissaoBll.Salvar(new PessoaComissao
                {
                    Pessoa = f.Pessoa,
                    Fatura = fatura,
                    Origem = ((isDescontado ? String.Empty : "Estorno - ") + "Desconto de Fatura").Trim(),
                    Descricao = String.Format("Cliente: {0} (Id.: {1}) Documento: {2}", fatura.Pessoa.RazaoSocial, fatura.Pessoa.Id, fatura.Documento),
                    Valor = (f.ParticipacaoPorcentagem / 100 * (f.ComissaoPorcentagem / 100) * fatura.Valor).Arredondar(2) * (isDescontado ? 1 : -1)
                }, conexao);
            }

            // The flag is written only after every commission entry has been saved.
            new FaturaDal(conexao).DescontarBoleto(id, isDescontado);
        }
    }
}

/*
 * Moves boleto remittance and return files between disk, the bank format and the database.
 * GerarRemessa builds a remittance for a set of invoices inside the caller's transaction, stores
 * it, advances the account sequence and saves one slip per invoice. GerarArquivos writes a
 * remittance's bytes to a folder under a name that depends on the bank number. TratarRetorno
 * processes return files one at a time, each in its own transaction: it saves the settlements, the
 * fees and the file itself, and deletes each file only after its commit.
 */
using BancosIntegracao.API.Core;
using BancosIntegracao.API.Core.Enums;
using BoletoNetCore;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lorlaren.Boleto {
    public static class BoletoBll {
        /// <summary>
        /// Requires an existing folder. Bank numbers 748, 237 and 422 replace the default name
        /// remessa.rem. The method returns the remittance's slips, not the file path.
        /// </summary>
        public static List<FaturaBoleto> GerarArquivos(ContaRemessa remessa, string pasta) {
            if (!Directory.Exists(pasta))
                throw new ArgumentException("Caminho não encontrado para gerar os arquivos da remessa");

            string nomeArq = "remessa.rem";
            if (remessa.Conta.BancoNumero == 748) {
                int arquivosRemessaDia = 0;
                using (Conexao conexao = new Conexao()) {
                    // Counts the remittances listed for this account from midnight to 23.999 hours
                    // later; the count picks the file suffix.
                    arquivosRemessaDia = new ContaRemessaDal(conexao).Listar(remessa.Conta, DateTime.Today, DateTime.Today.AddHours(23.999)).Count();
                }
                // The name is the cedente as a five-digit number, the month-table character at
                // index month minus one, and the two-digit day. For cedente 123 on day 5 that
                // gives 00123, the month character, then 05; a non-numeric cedente gives 00000. A
                // count of zero ends the name in .CRM, counts one to nine give .RM1 to .RM9, and
                // ten or more throws.
                if (arquivosRemessaDia == 0)
                    nomeArq = string.Format("{0}{1}{2}.CRM", Funcoes.StrToIntDef(remessa.Conta.Cedente, 0).ToString("00000"), "123456789OND"[DateTime.Today.Month - 1], DateTime.Today.Day.ToString("00"));
                else if (arquivosRemessaDia >= 10)
                    throw new ArgumentException("Não é possível gerar mais de 10 remessa em um dia para o banco Sicredi");
                else
                    nomeArq = string.Format("{0}{1}{2}.RM{3}", Funcoes.StrToIntDef(remessa.Conta.Cedente, 0).ToString("00000"), "123456789OND"[DateTime.Today.Month - 1], DateTime.Today.Day.ToString("00"), arquivosRemessaDia);
            }
            // These banks put the remittance sequence in the name, so sequence 42 gives
            // remessa42.rem.
            if (remessa.Conta.BancoNumero == 237 || remessa.Conta.BancoNumero == 422)
                nomeArq = string.Format("remessa{0}.rem", remessa.Sequencia);

            // Overwrites any existing file of the same name in the folder.
            File.WriteAllBytes(Path.Combine(pasta, nomeArq), remessa.Arquivo);
            return remessa.Boletos;
        }

        /// <summary>
        /// Generates and persists a remittance inside the caller's transaction and marks each
        /// invoice's slip as emitted. Any throw leaves the rollback to the caller. It rejects an
        /// empty list and any invoice already emitted or discounted as reloaded from the database,
        /// so a slip is not issued twice.
        /// </summary>
        public static ContaRemessa GerarRemessa(Conta conta, List<Fatura> faturas, Conexao conexao) {
            if (conexao is null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            if (!faturas.Any())
                throw new ArgumentException("Nenhuma fatura informada para geração da remessa");

            ContaRemessa contaRemessa = null;

            // Reloads the full account so IsContaBancaria, the bank number and the sequence come
            // from the database and not from the caller's copy.
            conta = new ContaDal(conexao).Carregar(conta.Id, CargaBusca.Completa);
            if (!conta.IsContaBancaria)
                throw new ArgumentException("Só é possível gerar remessa para conta bancária");

            // Replaces each list entry in place with the stored invoice, its person and its
            // addresses. The caller's list ends up holding the reloaded objects, and the emitted
            // and discounted check below sees database state.
            for (int itemIndex = 0; itemIndex < faturas.Count; itemIndex++) {
                faturas[itemIndex] = new FaturaDal(conexao).Carregar(faturas[itemIndex].Id);
                faturas[itemIndex].Pessoa = new PessoaDal(conexao).Carregar(faturas[itemIndex].Pessoa.Id);
                faturas[itemIndex].Pessoa.Enderecos = new PessoaEnderecoDal(conexao).Listar(faturas[itemIndex].Pessoa);
            }

            if (faturas.Exists(b => b.BoletoEmitido || b.IsDescontado))
                throw new ArgumentException("Existem faturas com boleto já emitido entre os selecionados para a nova emissão. Desmarque a emissão manualmente para que possa fazer novamente");

            Boleto boleto = new Boleto(conta);

            // Sequencia takes the current value before the increment below, so the remittance
            // stores the number in use and the account moves on to the next one.
            contaRemessa = new ContaRemessa {
                Conta = conta,
                Sequencia = conta.Sequencial,
                Arquivo = boleto.GerarRemessa(faturas)
            };

            new ContaRemessaDal(conexao).Salvar(contaRemessa);

            conta.Sequencial += 1;
            new ContaDal(conexao).Salvar(conta);

            foreach (Fatura fatura in faturas) {
                string nossoNumero = fatura.Id.ToString();
                // For bank 748 the document keeps only the last five digits of the invoice id, so
                // id 1234567 becomes 34567.
                if (conta.BancoNumero == 748 && nossoNumero.Length > 5) nossoNumero = nossoNumero.Substring(nossoNumero.Length - 5);

                FaturaBoleto fatBoleto = new FaturaBoleto {
                    Fatura = fatura,
                    ContaRemessa = contaRemessa,
                    Documento = nossoNumero,
                    Sacado = fatura.Pessoa.RazaoSocial,
                    Vencimento = fatura.Vencimento,
                    Valor = fatura.ValorAberto,
                    Arquivo = boleto.GerarBoleto(fatura)
                };

                new FaturaBoletoDal(conexao).Salvar(fatBoleto);

                // Marks the invoice as emitted, so a later call that includes it is rejected.
                new FaturaDal(conexao).EmitirBoleto(fatura.Id, true);

                contaRemessa.Boletos.Add(fatBoleto);
            }

            return contaRemessa;
        }

        /// <summary>
        /// Each file gets its own connection and transaction, so a failure affects only that file.
        /// Its message is appended to resposta, nothing is committed for it, and the loop moves on.
        /// </summary>
        public static List<ContaRetorno> TratarRetorno(Conta conta, string[] arquivos, ref string resposta) {
            List<ContaRetorno> baixas = new List<ContaRetorno>();
            resposta = string.Empty;

            foreach (var arquivo in arquivos) {
                var fileInfo = new FileInfo(arquivo);
                try {

                    using (Conexao conexao = new Conexao()) {

                        conexao.StartTransaction();

                        string relatorio = string.Empty;
                        List<ContaMovimentacao> tarifasNaoPerceptuidas = new List<ContaMovimentacao>();
                        List<ContaMovimentacao> outrasTarifas = new List<ContaMovimentacao>();
                        List<FaturaBaixa> baixasFatura = new List<FaturaBaixa>();

                        // Boleto.TratarRetorno fills the settlement, fee and report outputs, which
                        // are then saved on the same connection.
                        new Boleto(conta).TratarRetorno(arquivo, conexao, ref baixasFatura, ref tarifasNaoPerceptuidas, ref outrasTarifas, ref relatorio);

                        foreach (FaturaBaixa baixa in baixasFatura) {
                            // Each settlement's account movement is saved before the settlement
                            // itself.
                            Business.ContaMovimentacaoBll.Salvar(baixa.ContaMovimentacao, conexao);
                            Business.FaturaBaixaBll.Salvar(baixa, conexao);
                        }

                        foreach (ContaMovimentacao tarifa in tarifasNaoPerceptuidas) {
                            Business.ContaMovimentacaoBll.Salvar(tarifa, conexao);
                        }

                        foreach (ContaMovimentacao tarifa in outrasTarifas) {
                            Business.ContaMovimentacaoBll.Salvar(tarifa, conexao);
                        }

                        ContaRetorno contaRetorno = new ContaRetorno() {
                            Conta = conta,
                            Relatorio = relatorio,
                            Arquivo = File.ReadAllBytes(arquivo)
                        };
                        new ContaRetornoDal(conexao).Salvar(contaRetorno);

                        conexao.Commit();

                        resposta += $"{fileInfo.Name}: processado com sucesso" + Environment.NewLine;

                        baixas.Add(contaRetorno);

                        // Deletion comes after the commit, so a file whose processing failed stays
                        // on disk.
                        fileInfo.Delete();
                    }

                } catch (Exception ex) {
                    resposta += $"{fileInfo.Name}: {ex.Message}" + Environment.NewLine;
                }
            }

            // Trim drops the newline after the last message.
            resposta = resposta.Trim();
            return baixas;
        }


    }
}

/*
 * Manages cheques. It saves and deletes them, changes their status and location, sets the baixa,
 * devolução and compensação timestamps, and loads them with their related records. Each write
 * method calls StartTransaction, writes a Log row through LogDal unless the connection disables
 * logs, and commits only when InTransaction is set. Salvar reads the old row, writes, then logs.
 * The other write methods read the cheque, write the log quoting the old value, and only then
 * issue the ADO change. Reads can pull in Pessoa, PlanoConta and CaixaLocalizacao and, on single
 * loads, the CentrosCusto split.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
public sealed class ChequeDal : ClasseDal
{
    public const string TabelaOrigem = "Cheque";
    private Ado.IChequeAdo _IChequeAdo;
    public ChequeDal(Conexao conexao) : base(conexao)
    {

        // Only AdoPostgreSQL is supported; any other model throws NotSupportedException.
        switch (_Conexao.Configuracao.ModeloDatabase)
        {

            case ModeloDatabase.AdoPostgreSQL:
                _IChequeAdo = new Ado.Postgresql.ChequeAdoPg(_Conexao);
                break;

            default:
                throw new NotSupportedException();
        }


    }
    public void Salvar(Model.Cheque cheque)
    {
        _Conexao.StartTransaction();
        Model.Cheque chequeold = null;
        // Id 0 or disabled logs skip the lookup. A positive Id that the ADO cannot find is logged
        // as Inclusao; a found one is logged as Alteracao with [Antes] and [Depois] blocks.
        if (cheque.Id > 0 && !_Conexao.DesativarLogs)
            chequeold = _IChequeAdo.Carregar(cheque.Id);
        _IChequeAdo.Salvar(cheque);
        if (!_Conexao.DesativarLogs)
        {
            string logdescricao = string.Empty;
            if (chequeold == null)
                logdescricao = $"Inseriu o cheque ID {cheque.Id}.{Environment.NewLine}{LogString(cheque)}";
            else
                logdescricao = $"Alterou a cheque ID {chequeold.Id}." + Environment.NewLine + "[Antes]" + Environment.NewLine + LogString(chequeold) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(cheque);
            Model.Log log = new Model.Log
            {
                Origem = TabelaOrigem,
                Operacao = (chequeold == null) ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                Codigo = cheque.Id,
                Descricao = logdescricao
            };
            new LogDal(_Conexao).Salvar(log);
        }
        if (InTransaction) _Conexao.Commit();
    }
    public void AlterarStatus(long id, Model.StatusCheque status)
    {
        _Conexao.StartTransaction();
        // The log is written before the ADO change and quotes the status loaded from the database,
        // so it shows the old value. There is no same-status check: setting the current status
        // still writes a log whenever the cheque is found.
        if (!_Conexao.DesativarLogs)
        {
            Model.Cheque cheque = _IChequeAdo.Carregar(id);
            if (cheque != null)
            {
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.AlterarStatus,
                    Codigo = cheque.Id,
                    Descricao = $"Alterou o status do cheque Id: {cheque.Id} de \"{cheque.Status.GetEnumDescription()}\" para \"{status.GetEnumDescription()}\""
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        // Runs even when the cheque was not found for the log. With logs disabled, no read happens
        // at all before this call.
        _IChequeAdo.AlterarStatus(id, status);
        if (InTransaction) _Conexao.Commit();
    }
    public void AlterarDataHoraBaixa(long id, DateTimeOffset? datahora)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            Model.Cheque cheque = _IChequeAdo.Carregar(id);
            if (cheque != null)
            {
                // Dates use dd/MM/yyyy HH:mm. A null old or new value prints as an empty pair of
                // quotes, so clearing a baixa reads as de "old value" para "".
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.AlterarDataHoraBaixa,
                    Codigo = cheque.Id,
                    Descricao = $"Alterou a data e hora de baixa do cheque Id: {cheque.Id}" + " de \"" + (cheque.DataHoraBaixa.HasValue ? cheque.DataHoraBaixa.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty) + "\" para \"" + (datahora.HasValue ? datahora.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty) + "\""
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        // A null datahora is passed on to the ADO unchanged.
        _IChequeAdo.AlterarDataHoraBaixa(id, datahora);
        if (InTransaction) _Conexao.Commit();
    }
    public void AlterarDataHoraDevolucao(long id, DateTimeOffset? datahora)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            Model.Cheque cheque = _IChequeAdo.Carregar(id);
            if (cheque != null)
            {
                // Same shape as AlterarDataHoraBaixa, with the old value taken from
                // DataHoraDevolucao.
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.AlterarDataHoraDevolucao,
                    Codigo = cheque.Id,
                    Descricao = $"Alterou a data e hora da devolução do cheque Id: {cheque.Id}" + " de \"" + (cheque.DataHoraDevolucao.HasValue ? cheque.DataHoraDevolucao.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty) + "\" para \"" + (datahora.HasValue ? datahora.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty) + "\""
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _IChequeAdo.AlterarDataHoraDevolucao(id, datahora);
        if (InTransaction) _Conexao.Commit();
    }
    public void AlterarDataHoraCompensado(long id, DateTimeOffset? datahora)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            Model.Cheque cheque = _IChequeAdo.Carregar(id);
            if (cheque != null)
            {
                // Same pattern, with the old value taken from DataHoraCompensado and the operation
                // logged as AlterarDataHoraCompensacao.
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.AlterarDataHoraCompensacao,
                    Codigo = cheque.Id,
                    Descricao = $"Alterou a data e hora da compensação do cheque Id: {cheque.Id}" + " de \"" + (cheque.DataHoraCompensado.HasValue ? cheque.DataHoraCompensado.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty) + "\" para \"" + (datahora.HasValue ? datahora.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty) + "\""
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _IChequeAdo.AlterarDataHoraCompensado(id, datahora);
        if (InTransaction) _Conexao.Commit();
    }
    public void AlterarLocalizacao(long id, Model.Conta destino)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            Model.Cheque cheque = _IChequeAdo.Carregar(id);
            if (cheque != null)
            {
                // Reads cheque.CaixaLocalizacao.Id and destino.Id, so both must be non-null when
                // logs are on.
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.TransferirLocalizacao,
                    Codigo = cheque.Id,
                    Descricao = $"Alterou a localização do cheque Id: {cheque.Id}" + string.Format(" do caixa Id: {0}", cheque.CaixaLocalizacao.Id) + string.Format(" para caixa Id: {0}", destino.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _IChequeAdo.AlterarLocalizacao(id, destino);
        if (InTransaction) _Conexao.Commit();
    }
    public void Excluir(long id)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            // Loaded only for the log text; the ADO delete runs even when nothing was found.
            var cheque = _IChequeAdo.Carregar(id);
            if (cheque != null)
            {
                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Exclusao,
                    Codigo = cheque.Id,
                    Descricao = $"Excluiu o cheque Id: {cheque.Id}{Environment.NewLine}" + LogString(cheque),
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _IChequeAdo.Excluir(id);
        if (InTransaction) _Conexao.Commit();
    }
    public Model.Cheque Carregar(long id, Model.CargaBusca carga = Model.CargaBusca.Completa)
    {
        var cheque = _IChequeAdo.Carregar(id);
        if (cheque != null)
        {
            // Completa replaces Pessoa with a simple load, reloads PlanoConta, replaces
            // CaixaLocalizacao with a complete ContaDal load, and fills CentrosCusto through
            // ChequeCentroCustoDal with Grade. The ADO row must carry the Pessoa, PlanoConta and
            // CaixaLocalizacao Ids.
            if (carga == Model.CargaBusca.Completa)
            {
                cheque.Pessoa = new PessoaDal(_Conexao).Carregar(cheque.Pessoa.Id, Model.CargaBusca.Simples);
                cheque.PlanoConta = new PlanoContaDal(_Conexao).Carregar(cheque.PlanoConta.Id);
                cheque.CaixaLocalizacao = new ContaDal(_Conexao).Carregar(cheque.CaixaLocalizacao.Id, Model.CargaBusca.Completa);
                cheque.CentrosCusto = new ChequeCentroCustoDal(_Conexao).Listar(cheque, Model.CargaBusca.Grade);
            }
        }
        return cheque;
    }
    public List<Model.Cheque> Listar(Model.Empresa empresa = null, Model.Pessoa pessoa = null, Model.StatusCheque? status = null, Model.PlanoConta plano = null,
                                     Model.Conta caixalocalizacao = null, string titularNome = null, string titularCnpj = null, string banco = null, string agencia = null, string conta = null,
                                     string numeroCheque = null, string observacao = null,
                                     DateTimeOffset? lancamentoDataI = null, DateTimeOffset? lancamentoDataF = null, DateTime? datachequeDataI = null, DateTime? datachequeDataF = null,
                                     DateTime? vencimentoDataI = null, DateTime? vencimentoDataF = null, DateTimeOffset? datahorabaixaDataI = null, DateTimeOffset? datahorabaixaDataF = null,
                                     DateTimeOffset? datahoracompensadoDataI = null, DateTimeOffset? datahoracompensadoDataF = null, Model.CargaBusca carga = Model.CargaBusca.Grade)
    {
        var cheques = _IChequeAdo.Listar(empresa, pessoa, status, plano, caixalocalizacao, titularNome, titularCnpj, banco, agencia, conta, numeroCheque, observacao, lancamentoDataI, lancamentoDataF, datachequeDataI, datachequeDataF, vencimentoDataI, vencimentoDataF, datahorabaixaDataI, datahorabaixaDataF, datahoracompensadoDataI, datahoracompensadoDataF, carga);
        // The default carga is Grade, which skips enrichment. Completa adds three loads per cheque
        // but, unlike Carregar, does not attach CentrosCusto; for 20 cheques that means 60 extra
        // loads.
        if (carga == Model.CargaBusca.Completa)
        {
            foreach (Model.Cheque item in cheques)
            {
                item.Pessoa = new PessoaDal(_Conexao).Carregar(item.Pessoa.Id, Model.CargaBusca.Simples);
                item.PlanoConta = new PlanoContaDal(_Conexao).Carregar(item.PlanoConta.Id);
                item.CaixaLocalizacao = new ContaDal(_Conexao).Carregar(item.CaixaLocalizacao.Id, Model.CargaBusca.Completa);
            }
        }
        return cheques;
    }
    private string LogString(Model.Cheque cheque)
    {
        // Needs Pessoa, CaixaLocalizacao and PlanoConta on the cheque. Valor uses C2, the current
        // culture's currency format with two decimals. Lancamento prints with its time, while
        // DataCheque and Vencimento print as dates only. An empty nullable timestamp prints as
        // nothing.
        return $"Empresa: {cheque.IdEmpresa} Pessoa: {cheque.Pessoa.Id} Localização (Cxa.): {cheque.CaixaLocalizacao.Id} Lancamento: {cheque.Lancamento.ToString("dd/MM/yyyy HH:mm")} Data cheque:{cheque.DataCheque.ToString("dd/MM/yyyy")} Vencimento: {cheque.Vencimento.ToString("dd/MM/yyyy")}{Environment.NewLine}" +
                   $"Plano de Contas: {cheque.PlanoConta.Id} IsFiscal: {(cheque.IsFiscal ? "Sim" : "Não")}" + "Valor: " + cheque.Valor.ToString("C2") + " Banco: " + cheque.BancoNumero + " Agencia: " + cheque.Agencia + " N. Conta: " + cheque.NumeroConta + " Titular Nome: " + cheque.TitularNome + " Titular Cnpj: " + cheque.TitularCnpj + " N. Cheque" + cheque.Numero + Environment.NewLine +
                   $"Status: {cheque.Status.GetEnumDescription()} Data e Hora da baixa: {(cheque.DataHoraBaixa.HasValue ? cheque.DataHoraBaixa.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty)} Data e Hora da compensação: {(cheque.DataHoraCompensado.HasValue ? cheque.DataHoraCompensado.Value.ToString("dd/MM/yyyy HH:mm") : string.Empty)}{Environment.NewLine}" +
                   $"Observação: {cheque.Observacao}";
    }
}
}

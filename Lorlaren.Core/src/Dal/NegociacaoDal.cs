/*
 * Two audited Dals, one for Negociacao rows and one for the pairs that link a Negociacao to a
 * Fatura. NegociacaoDal saves and deletes negotiations with before-and-after log text. On a full
 * load it fills each negotiation's Faturas by asking NegociacaoFaturaDal for its pairs.
 * NegociacaoFaturaDal accepts only new pairs and logs both ids as Codigo and Codigo2. On a full
 * load it calls back into NegociacaoDal and FaturaDal to fill each pair's ends. Both classes start
 * a transaction on the shared Conexao at the start of each write and commit only when
 * InTransaction is true.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class NegociacaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Negociação";
        Dal.Ado.INegociacaoAdo _INegociacaoAdo;

        public NegociacaoDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _INegociacaoAdo = new Ado.Postgresql.NegociacaoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        public void Salvar(Negociacao negociacao)
        {
            _Conexao.StartTransaction();
            Negociacao negociacaoAntigo = null;

            // Only a positive Id with logs on triggers the snapshot read. A null snapshot makes
            // the log an Inclusao with the insert text.
            if (negociacao.Id > 0 && !_Conexao.DesativarLogs)
                negociacaoAntigo = _INegociacaoAdo.Carregar(negociacao.Id);

            _INegociacaoAdo.Salvar(negociacao);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // Insert text example for Id 12: "Inseriu a negociação ID 12." followed by a
                // newline and the LogString summary.
                if (negociacaoAntigo == null) descricao = $"Inseriu a negociação ID {negociacao.Id}.{Environment.NewLine}{LogString(negociacao)}";
                else descricao = string.Format("Alterou o negociação ID {0}.{1}", negociacaoAntigo.Id, Environment.NewLine) +
                                 "[Antes]" + Environment.NewLine + LogString(negociacaoAntigo) + Environment.NewLine +
                                 "[Depois]" + Environment.NewLine + LogString(negociacao);

                var log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = negociacaoAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = negociacao.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }


            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// The snapshot is taken and logged before deleting. With logs on, an unknown id writes
        /// no log entry, but the delete still runs.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Negociacao negociacaoAntigo = _INegociacaoAdo.Carregar(id);
                if (negociacaoAntigo != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = negociacaoAntigo.Id,
                        Descricao = string.Format("Excluiu a negociação ID: {0}{1}", negociacaoAntigo.Id, Environment.NewLine) + "[Antes]" + Environment.NewLine + LogString(negociacaoAntigo)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }


            _INegociacaoAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        public Negociacao Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Negociacao negociacao = _INegociacaoAdo.Carregar(id);
            // With a full load and a found row, Faturas is filled from NegociacaoFaturaDal
            // filtered by this negotiation only, with the Fatura and AntesDepois filters left
            // null.
            if (carga == CargaBusca.Completa)
            {
                if (negociacao != null)
                    negociacao.Faturas = new NegociacaoFaturaDal(_Conexao).Listar(negociacao, null, null, CargaBusca.Completa);
            }

            return negociacao;
        }

        public List<Negociacao> Listar(FaturaTipo? tipo, DateTimeOffset? datai, DateTimeOffset? dataf, CargaBusca carga = CargaBusca.Grade)
        {
            List<Negociacao> negociacoes = _INegociacaoAdo.Listar(tipo, datai, dataf);
            if (carga == CargaBusca.Completa)
            {
                // A new NegociacaoFaturaDal query runs per negotiation. Each pair then costs one
                // FaturaDal load, since the negotiation itself is passed in and reused.
                foreach (Negociacao negociacao in negociacoes)
                    negociacao.Faturas = new NegociacaoFaturaDal(_Conexao).Listar(negociacao, null, null, CargaBusca.Completa);
            }

            return negociacoes;
        }

        string LogString(Negociacao negociacao)
        {
            // Summary with Id, the FaturaTipo description, DataHora as day/month/year with 24-hour
            // time and seconds, and Descricao.
            return string.Format("Id: {0} Tipo: {1} Data e Hora: {2} Descrição: {3}", negociacao.Id, negociacao.FaturaTipo.GetEnumDescription(), negociacao.DataHora.ToString("dd/MM/yyyy HH:mm:ss"), negociacao.Descricao);
        }
    }

    public sealed class NegociacaoFaturaDal : ClasseDal
    {
        public const string TabelaOrigem = "Negociação-Fatura";
        Dal.Ado.INegociacaoFaturaAdo _INegociacaoFaturaAdo;

        /// <summary>
        /// Only AdoPostgreSQL is handled, and other models throw.
        /// </summary>
        public NegociacaoFaturaDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _INegociacaoFaturaAdo = new Ado.Postgresql.NegociacaoFaturaAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        public void Salvar(NegociacaoFatura negociacaoFatura)
        {
            _Conexao.StartTransaction();
            // The pair is looked up whatever DesativarLogs says, because it decides whether the
            // save may run at all. An existing pair throws before anything is written, so Salvar
            // only inserts and the logged Operacao is always Inclusao.
            NegociacaoFatura negociacaoFaturaAntigo = _INegociacaoFaturaAdo.Carregar(negociacaoFatura.Negociacao, negociacaoFatura.Fatura);
            string descricao = string.Empty;
            if (negociacaoFaturaAntigo == null) descricao = string.Format("Inseriu a fatura Id: {0} na negociação Id: {1} (Tipo: {2})", negociacaoFatura.Fatura.Id, negociacaoFatura.Negociacao.Id, negociacaoFatura.AntesDepois.GetEnumDescription());
            else throw new NotImplementedException("Não é possível alterar a relação fatura-negociação");

            // Here the log entry is written before the Ado save. Codigo and Codigo2 therefore come
            // from the ids already on the supplied Negociacao and Fatura.
            if (!_Conexao.DesativarLogs)
            {
                var log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = negociacaoFaturaAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = negociacaoFatura.Negociacao.Id,
                    Codigo2 = negociacaoFatura.Fatura.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _INegociacaoFaturaAdo.Salvar(negociacaoFatura);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// A pair is addressed by its two ends rather than by one id, and the log takes Codigo and
        /// Codigo2 from them.
        /// </summary>
        public void Excluir(Negociacao negociacao, Fatura fatura)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // AntesDepois for the description is read from the pair. A missing pair writes no
                // log entry, but the delete still runs.
                NegociacaoFatura negociacaoFaturaAntigo = _INegociacaoFaturaAdo.Carregar(negociacao, fatura);
                if (negociacaoFaturaAntigo != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = negociacao.Id,
                        Codigo2 = fatura.Id,
                        Descricao = string.Format("Excluiu a fatura Id: {0} da negociação Id: {1} (Tipo: {2})", fatura.Id, negociacao.Id, negociacaoFaturaAntigo.AntesDepois.GetEnumDescription())
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }


            _INegociacaoFaturaAdo.Excluir(negociacao, fatura);

            if (InTransaction) _Conexao.Commit();
        }

        public NegociacaoFatura Carregar(Negociacao negociacao, Fatura fatura)
        {
            return _INegociacaoFaturaAdo.Carregar(negociacao, fatura);
        }

        public List<NegociacaoFatura> Listar(Negociacao negociacao = null, Fatura fatura = null, AntesDepois? antesdepois = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<NegociacaoFatura> negociacaoFaturas = _INegociacaoFaturaAdo.Listar(negociacao, fatura, antesdepois);
            if (carga == CargaBusca.Completa)
            {
                foreach (NegociacaoFatura negociacaoFatura in negociacaoFaturas)
                {
                    // When the caller filtered by a Negociacao or a Fatura, that same object is
                    // reused for every pair instead of being loaded. Only unfiltered ends are
                    // loaded: the negotiation with NegociacaoDal's default full load, and the
                    // Fatura with a simple load. That full load lists the negotiation's own pairs
                    // with the negotiation passed in, so the calls stop one level down.
                    negociacaoFatura.Negociacao = negociacao ?? new NegociacaoDal(_Conexao).Carregar(negociacaoFatura.Negociacao.Id);
                    negociacaoFatura.Fatura = fatura ?? new FaturaDal(_Conexao).Carregar(negociacaoFatura.Fatura.Id, CargaBusca.Simples);
                }
            }

            return negociacaoFaturas;
        }
    }
}

/*
 * Stores and reads commissions through a PostgreSQL ADO object picked in the constructor. Salvar
 * and Excluir start a transaction on the shared Conexao and load the stored row for the log's
 * before values. They then write the change and save a Log through LogDal on the same connection
 * unless DesativarLogs is set, and commit when InTransaction is true. Carregar and a full-load
 * Listar swap the Pessoa, Fatura and Devolucao stubs for objects read by their own Dal classes.
 * GetSaldo, CalcularSaldo and Ultima hand their arguments to the ADO object unchanged.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Access to commissions. Saves and deletes are logged; the balance methods pass straight
    /// through without a transaction or a log entry.
    /// </summary>
    public sealed class PessoaComissaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Pessoa-Comissão";

        /// <summary>
        /// Chosen once by the constructor and used by every method.
        /// </summary>
        private IPessoaComissaoAdo _IPessoaComissaoAdo;

        public PessoaComissaoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaComissaoAdo = new PessoaComissaoAdoPg(_Conexao);
                    break;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// comissao.Pessoa must be non-null, because both Codigo2 and LogString read its Id. An Id
        /// of zero or less skips the prior read and is logged as Inclusao.
        /// </summary>
        public void Salvar(PessoaComissao comissao)
        {
            _Conexao.StartTransaction();

            PessoaComissao antiga = null;
            // Reads the stored row before saving so the log can show the before and after values.
            if (comissao.Id > 0 && !_Conexao.DesativarLogs)
            {
                antiga = _IPessoaComissaoAdo.Carregar(comissao.Id);
            }

            _IPessoaComissaoAdo.Salvar(comissao);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (antiga == null)
                {
                    // comissao.Id is read after the ADO save, so the message shows the Id the
                    // object holds at that point.
                    descricao = $"Inseriu a comissão Id: {comissao.Id}{Environment.NewLine}{LogString(comissao)}";
                }
                else
                {
                    descricao =
                        $"Alterou a comissão Id: {antiga.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(antiga)}" +
                        $"[Depois]{Environment.NewLine}{LogString(comissao)}";
                }

                // Codigo2 links the entry to the commissioned person; for example, commission 42
                // of person 7 is logged with Codigo 42 and Codigo2 7.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antiga == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = comissao.Id,
                    Codigo2 = comissao.Pessoa.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit is called here only when the inherited InTransaction flag is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Loaded before the delete so the log keeps the deleted values. A missing row
                // skips the log but not the delete.
                PessoaComissao antiga = _IPessoaComissaoAdo.Carregar(id);
                if (antiga != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = antiga.Id,
                        Descricao = $"Excluiu a comissão Id: {antiga.Id}{Environment.NewLine}[Antes]{LogString(antiga)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IPessoaComissaoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// The commission's own Id is not printed; the message header placed before this text
        /// carries it. Pessoa must be non-null.
        /// </summary>
        private string LogString(PessoaComissao comissao)
        {
            // C2 uses the current culture's currency format, for example 1234.5 becomes "R$
            // 1.234,50" under pt-BR.
            return $"Pessoa: {comissao.Pessoa.Id} Data e Hora: {comissao.DataHora.ToString("dd/MM/yyyy HH:mm:ss")} " +
                $"Valor:{comissao.Valor.ToString("C2")} Origem: {comissao.Origem}{Environment.NewLine}" +
                $"Descrição: {comissao.Descricao}";
        }

        /// <summary>
        /// Reads the balance for the person at the given moment straight from the ADO object.
        /// </summary>
        public decimal GetSaldo(Pessoa pessoa, DateTimeOffset datahora)
        {
            return _IPessoaComissaoAdo.GetSaldo(pessoa, datahora);
        }
        /// <summary>
        /// diaInicio is a DateTime, unlike the DateTimeOffset taken by GetSaldo, and is passed on
        /// unchanged.
        /// </summary>
        public void CalcularSaldo(Pessoa pessoa, DateTime diaInicio)
        {
            _IPessoaComissaoAdo.CalcularSaldo(pessoa, diaInicio);
        }

        /// <summary>
        /// When no row is found, the ADO result is returned as is. Fatura and Devolucao are
        /// resolved only when their stub Id is above zero, each with a simple load.
        /// </summary>
        public PessoaComissao Carregar(long id)
        {
            PessoaComissao comissao = _IPessoaComissaoAdo.Carregar(id);
            if(comissao != null)
            {
                // Pessoa is loaded unconditionally, so every stored commission must reference a
                // person.
                comissao.Pessoa = new PessoaDal(_Conexao).Carregar(comissao.Pessoa.Id, CargaBusca.Simples);

                if(comissao.Fatura?.Id > 0)
                {
                    comissao.Fatura = new FaturaDal(_Conexao).Carregar(comissao.Fatura.Id, CargaBusca.Simples);
                }

                if(comissao.Devolucao?.Id > 0)
                {
                    // A devolução is loaded by company Id plus its own Id, so both must be set on
                    // the stub.
                    comissao.Devolucao = new DevolucaoDal(_Conexao).Carregar(comissao.Devolucao.IdEmpresa, comissao.Devolucao.Id, CargaBusca.Simples);
                }
            }
            return comissao;
        }

        /// <summary>
        /// With the default Grade load, or any load other than Completa, the rows come back exactly
        /// as the ADO query built them.
        /// </summary>
        public List<PessoaComissao> Listar(Pessoa pessoa = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, Fatura fatura = null, Devolucao devolucao = null, string origem = null, string descricao = null, Empresa empresa = null, GrupoPessoa grupopessoa = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<PessoaComissao> comissoes = _IPessoaComissaoAdo.Listar(pessoa, datai, dataf, fatura, devolucao, origem, descricao, empresa, grupopessoa, carga);

            // A full load runs up to three extra queries for each row.
            if(carga == CargaBusca.Completa)
            {
                // For example, 50 rows with both references set mean 150 extra loads.
                foreach(PessoaComissao comissao in comissoes)
                {
                    comissao.Pessoa = new PessoaDal(_Conexao).Carregar(comissao.Pessoa.Id, CargaBusca.Simples);

                    if (comissao.Fatura?.Id > 0)
                    {
                        comissao.Fatura = new FaturaDal(_Conexao).Carregar(comissao.Fatura.Id, CargaBusca.Simples);
                    }

                    if (comissao.Devolucao?.Id > 0)
                    {
                        comissao.Devolucao = new DevolucaoDal(_Conexao).Carregar(comissao.Devolucao.IdEmpresa, comissao.Devolucao.Id, CargaBusca.Simples);
                    }
                }
            }

            return comissoes;
        }

        /// <summary>
        /// Returns whatever the ADO object finds for the given person, without loading references.
        /// </summary>
        public PessoaComissao Ultima(Pessoa comissionado)
        {
            return _IPessoaComissaoAdo.Ultima(comissionado);
        }
    }
}

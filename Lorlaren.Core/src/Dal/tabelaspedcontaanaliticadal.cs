/*
 * Maintains SPED analytic accounts, keyed by a string Codigo, through an
 * ITabelaSpedContaAnaliticaAdo picked from the connection's database model. Salvar and Excluir run
 * inside a transaction on the shared Conexao. Unless logs are disabled, they write an audit Log
 * through LogDal, with the account text built by LogString.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class TabelaSpedContaAnaliticaDal : ClasseDal
    {
        public const string TabelaOrigem = "Sped-ContaAnalitica";
        private ITabelaSpedContaAnaliticaAdo _ITabelaSpedContaAnaliticaAdo;

        public TabelaSpedContaAnaliticaDal(Conexao conexao) : base(conexao)
        {
            // Any model other than AdoPostgreSQL throws ArgumentException here.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaSpedContaAnaliticaAdo = new TabelaSpedContaAnaliticaAdoPg(_Conexao);
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }

        public void Salvar(TabelaSpedContaAnalitica conta)
        {
            _Conexao.StartTransaction();

            //Verificando se trata-se de uma inserção ou alteração;
            TabelaSpedContaAnalitica anterior = null;
            // With no numeric Id to test, every save with logs on looks up the Codigo first;
            // finding a row makes it an update, not finding one an insert.
            if (!_Conexao.DesativarLogs)
                anterior = _ITabelaSpedContaAnaliticaAdo.Carregar(conta.Codigo);

            //Salvando a conta analitica.
            _ITabelaSpedContaAnaliticaAdo.Salvar(conta);

            if (!_Conexao.DesativarLogs)
            {
                //Inserindo o log de operações
                string descricao = string.Empty;
                if (anterior == null)
                    descricao = $"Inseriu a conta analitica{Environment.NewLine}{LogString(conta) }";
                else
                    descricao = "Alterou a conta analitica" + Environment.NewLine +
                        $"[Antes]{Environment.NewLine}{LogString(anterior)}" +
                        $"[Depois]{Environment.NewLine}{LogString(conta)}";

                // Codigo is fixed at 0 because the account key is a string; the account's Codigo
                // appears only inside the description text.
                var log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = 0,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // If anything above throws, this Commit is not reached.
            if (InTransaction) _Conexao.Commit();
        }

        public void Excluir(string codigo)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Loaded before the delete so the removed account can be logged; when it is
                // missing, no log is written and the delete still runs.
                var anterior = _ITabelaSpedContaAnaliticaAdo.Carregar(codigo);
                if (anterior != null)
                {
                    var log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = 0,
                        Descricao = $"Excluiu a conta analitica.{Environment.NewLine}[Antes]{LogString(anterior)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ITabelaSpedContaAnaliticaAdo.Excluir(codigo);

            if (InTransaction) _Conexao.Commit();
        }

        public TabelaSpedContaAnalitica Carregar(string codigo)
        {
            return _ITabelaSpedContaAnaliticaAdo.Carregar(codigo);
        }

        /// <summary>
        /// Both filters default to null and are handed unchanged to the Ado layer.
        /// </summary>
        public List<TabelaSpedContaAnalitica> Listar(string codigo = null, string nome = null)
        {
            return _ITabelaSpedContaAnaliticaAdo.Listar(codigo, nome);
        }

        private object LogString(TabelaSpedContaAnalitica conta)
        {
            // Enum fields print their descriptions via GetEnumDescription, and the CFOPs are
            // joined with commas, so a list of 5102 and 5405 prints as 5102,5405; Cfops must not
            // be null.
            return $"Código: {conta.Codigo} Data: {conta.Data:HH:mm:yyyy} Natureza: {Funcoes.GetEnumDescription(conta.Natureza)}" +
                 $"Indicador: {Funcoes.GetEnumDescription(conta.Indicador)} Nível: {conta.Nivel} Nome: {conta.Nome} " +
                 $"Cfops: {string.Join(",", conta.Cfops)}";
        }
    }
}

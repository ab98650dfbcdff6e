/*
 * Manages CFOP rows, keyed by Numero rather than an Id, through an ITabelaCfopAdo chosen from the
 * connection's database model. Salvar and Excluir open a transaction on the shared Conexao and
 * capture the previous row when logging is on. They then apply the change and write an audit Log
 * via LogDal before committing. Carregar and Listar delegate directly.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class TabelaCfopDal : ClasseDal
    {
        public const string TabelaOrigem = "Tabela CFOP";
        private ITabelaCfopAdo _ITabelaCfopAdo;

        public TabelaCfopDal(Conexao conexao) : base(conexao)
        {
            // Any model other than AdoPostgreSQL throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaCfopAdo = new TabelaCfopAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(TabelaCfop cfop)
        {
            _Conexao.StartTransaction();
            // A Numero of 0 or below is treated as a new CFOP. A positive Numero with no stored
            // row also leaves this null and is logged as Inclusao.
            TabelaCfop anterior = null;

            //Busca a carregamento caso seja uma alteração e os logs estejam ativos
            if (cfop.Numero > 0 && !_Conexao.DesativarLogs)
                anterior = _ITabelaCfopAdo.Carregar(cfop.Numero);

            //Salva o cfop
            _ITabelaCfopAdo.Salvar(cfop);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                if (anterior == null)
                    descricao = $"Inseriu o CFOP Número: {cfop.Numero}{Environment.NewLine}{LogString(cfop)}";
                else
                    descricao = $"Alterou o CFOP Número: {anterior.Numero}{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine +
                        LogString(anterior) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine +
                        LogString(cfop);

                // Codigo holds the CFOP Numero, the key this table uses.
                var log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = cfop.Numero,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // Commit depends on InTransaction from ClasseDal; an exception thrown above leaves
            // this line unreached.
            if (InTransaction) _Conexao.Commit();
        }

        public void Excluir(int numero)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Loaded before the delete so the removed values can be logged; when the row is
                // absent nothing is logged and the delete still runs.
                var anterior = _ITabelaCfopAdo.Carregar(numero);
                if (anterior != null)
                {
                    var log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = anterior.Numero,
                        Descricao = $"Excluiu o CFOP Número: {anterior.Numero})" +
                            "[Antes]" + Environment.NewLine +
                            LogString(anterior)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ITabelaCfopAdo.Excluir(numero);

            if (InTransaction) _Conexao.Commit();
        }

        public TabelaCfop Carregar(int numero)
        {
            return _ITabelaCfopAdo.Carregar(numero);
        }

        /// <summary>
        /// Both filters default to null and are passed as given to the Ado layer.
        /// </summary>
        public List<TabelaCfop> Listar(int? numero = null, string nome = null)
        {
            return _ITabelaCfopAdo.Listar(numero, nome);
        }

        private string LogString(TabelaCfop cfop)
        {
            // The stock flag prints as Sim or Não instead of True or False.
            return $"Número: {cfop.Numero} Nome: {cfop.Nome} Descrição: {cfop.Descricao} Movimenta Estoque? : {(cfop.IsMovimentaEstoque ? "Sim" : "Não")}";
        }
    }
}

/*
 * Maintains SPED conversion rows identified by the pair of a SpedConversaoTipo and a nullable int
 * Original, through an ITabelaSpedConversaoAdo chosen from the connection's database model. Salvar
 * and Excluir open a transaction on the shared Conexao and look up the existing row when logging
 * is on. They then apply the change and record a Log via LogDal on the same connection before
 * committing.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class TabelaSpedConversaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Sped-Conversões";
        private ITabelaSpedConversaoAdo _ITabelaSpedConversaoAdo;

        public TabelaSpedConversaoDal(Conexao conexao) : base(conexao)
        {
            // Other models throw ArgumentException; only AdoPostgreSQL is implemented.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaSpedConversaoAdo = new TabelaSpedConversaoAdoPg(_Conexao);
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }

        public void Salvar(TabelaSpedConversao conversao)
        {
            _Conexao.StartTransaction();

            //Inserir ou alterar?
            TabelaSpedConversao anterior = null;
            // The row is looked up by Tipo and Original on every logged save; a hit marks the save
            // as Alteracao and a miss as Inclusao.
            if (!_Conexao.DesativarLogs)
                anterior = _ITabelaSpedConversaoAdo.Carregar(conversao.Tipo, conversao.Original);

            //Salvar a conversão.
            _ITabelaSpedConversaoAdo.Salvar(conversao);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (anterior == null)
                    descricao = $"Inseriu a conversão{Environment.NewLine}{LogString(conversao)}";
                else
                    descricao = "Alterou a conversão" + Environment.NewLine +
                        "[Antes]" + Environment.NewLine + LogString(anterior) +
                        "[Depois]" + Environment.NewLine + LogString(conversao);

                // The composite key is split across the log: Codigo gets the enum's underlying
                // number through Convert.ToInt32, and Codigo2 gets Original, which may be null.
                var log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = Convert.ToInt32(conversao.Tipo),
                    Codigo2 = conversao.Original,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction) _Conexao.Commit();
        }

        public void Excluir(SpedConversaoTipo tipo, int? original)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // Read before the delete so its state can be logged; a missing row means no log,
                // but the delete below still runs with the same pair.
                TabelaSpedConversao anterior = _ITabelaSpedConversaoAdo.Carregar(tipo, original);
                if (anterior != null)
                {
                    var log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = Convert.ToInt32(tipo),
                        Codigo2 = original,
                        Descricao = "Excluiu a conversão." + Environment.NewLine +
                            "[Antes]" + LogString(anterior)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            // Original may be null, and null is passed through to the Ado layer as part of the
            // key.
            _ITabelaSpedConversaoAdo.Excluir(tipo, original);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega as conversões para o sped.
        /// </summary>
        /// <param name="original">OriginalTipo.Codigo:number Código do item ou null</param>
        public TabelaSpedConversao Carregar(SpedConversaoTipo tipo, int? original)
        {
            return _ITabelaSpedConversaoAdo.Carregar(tipo, original);
        }

        public List<TabelaSpedConversao> Listar()
        {
            // Takes no filter and returns whatever the Ado layer lists.
            return _ITabelaSpedConversaoAdo.Listar();
        }

        private string LogString(TabelaSpedConversao conversao)
        {
            // Prints OriginalProxy and ResultadoProxy rather than the raw fields, with Tipo shown
            // through its enum description.
            return $"Tipo: {Funcoes.GetEnumDescription(conversao.Tipo)} original: {conversao.OriginalProxy} resultado: {conversao.ResultadoProxy}";
        }
    }
}

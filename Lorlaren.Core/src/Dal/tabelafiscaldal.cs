using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe que realiza as operações da tabela fiscal/ICMS
    /// </summary>
    public sealed class TabelaFiscalDal : ClasseDal
    {
        /// <summary>
        /// Written to each log entry as its Origem.
        /// </summary>
        public const string TabelaOrigem = "Tabela Fiscal";
        private ITabelaFiscalAdo _ITabelaFiscalAdo;

        public TabelaFiscalDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaFiscalAdo = new TabelaFiscalAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The log entry records only the table's Id and name, never its items.
        /// </summary>
        public void Salvar(TabelaFiscal tabela)
        {
            _Conexao.StartTransaction();
            TabelaFiscal anterior = null;

            //Busca a carregamento caso seja uma alteração e os logs estejam ativos
            if (tabela.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _ITabelaFiscalAdo.Carregar(tabela.Id);

            //Salva a tabela fiscal
            _ITabelaFiscalAdo.Salvar(tabela);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                // An insert logs Id and name. An update logs the old and new names under the old
                // Id.
                if (anterior == null)
                    descricao = $"Inseriu a tabela fiscal ID: {tabela.Id} Nome: {tabela.Nome}";
                else
                    descricao = $"Alterou a tabela fiscal \"{anterior.Nome}\" Cod.:{anterior.Id} para \"{tabela.Nome}\"";

                var log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = tabela.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction) _Conexao.Commit();
        }

        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            // Loaded before anything is deleted, so the log and the item loop below see the
            // state as it was.
            var anterior = Carregar(id);
            if (!_Conexao.DesativarLogs)
            {
                var log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = anterior.Id,
                    Descricao = $"Excluído tabela fiscal \"{anterior.Nome}\" ID: {anterior.Id}"
                };
                new LogDal(_Conexao).Salvar(log);
            }
            //Fazendo a exclusão de todos os itens.
            if (anterior != null && anterior.Itens != null)
            {
                foreach (var item in anterior.Itens)
                {
                    // The item DAL shares _Conexao, so the item deletions run on the same
                    // connection as the table deletion.
                    new TabelaFiscalItemDal(_Conexao).Excluir(item.Id);
                }
            }
            _ITabelaFiscalAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Busca uma tabela fiscal por completo, com todos os itens.
        /// </summary>
        /// <param name="id">id da tabela</param>
        /// <returns>null caso não encontre um tabela com o id informado</returns>
        public TabelaFiscal Carregar(int id)
        {
            var tabela = _ITabelaFiscalAdo.Carregar(id);
            if (tabela != null)
            {
                // Items are always filled in here, using the Grade load for each item.
                tabela.Itens = new TabelaFiscalItemDal(_Conexao).Listar(tabela, CargaBusca.Grade);
            }
            return tabela;
        }

        /// <summary>
        /// Faz a busca das tabelas fiscais
        /// </summary>
        /// <param name="nome">Parte do nome da tabela, ou null para desativar a busca</param>
        /// <param name="carga">Carga da busca; caso seja completa retorna a tabela fiscal com todos os itens</param>
        /// <returns>Lista das tabelas encontradas, caso não encontre retorna uma lista vazia</returns>
        public List<TabelaFiscal> Listar(string nome = null, CargaBusca carga = CargaBusca.Grade)
        {
            // With the Grade load only the table headers come back. Completa adds one item query
            // per table found.
            var retorno = _ITabelaFiscalAdo.Listar(nome);
            if (carga == CargaBusca.Completa)
            {
                foreach (var tabela in retorno)
                {
                    tabela.Itens = new TabelaFiscalItemDal(_Conexao).Listar(tabela, CargaBusca.Grade);
                }
            }
            return retorno;
        }
    }
}

namespace Lorlaren.Core.Dal
{
    using System.Collections.Generic;
    using Ado;
    using Model;

    /// <summary>
    /// Provê os métodos de acesso a dados do DfeItemEstoqueDal.
    /// </summary>
    public sealed class DfeItemEstoqueDal : ClasseDal
    {
        /// <summary>
        /// Tabela no banco de dados na qual a classe armazena suas informações.
        /// </summary>
        public const string TabelaOrigem = "Dfe Item - Estoque";

        /// <summary>
        /// Interface contendo os métodos de carregar, salvar e excluir do DfeItemEstoque.
        /// </summary>
        private IDfeItemEstoqueAdo _IDfeItemEstoqueAdo;

        /// <summary>
        /// Inicia o objeto de acesso a dados do DfeItemEstoque.
        /// </summary>
        /// <param name="conexao">Conexão para acesso a dados.</param>
        public DfeItemEstoqueDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an Ado implementation here. Any other database model fails when
            // the DAL is constructed, not on first use.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemEstoqueAdo = new Ado.Postgresql.DfeItemEstoqueAdoPg(conexao);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Salva os dados do DfeItemEstoque.
        /// </summary>
        /// <param name="itemestoque">DfeItemEstoque a ser salvo.</param>
        public void Salvar(DfeItemEstoque itemestoque)
        {
            // Everything below, including the audit log row, runs after StartTransaction, and the
            // Commit at the end is the only commit in this method.
            _Conexao.StartTransaction();
            DfeItemEstoque logAntes = null;
            // The before-image has to be read before the Ado save overwrites the row. An Id of
            // zero or less is treated as new, and so is an Id with no stored row; both are logged
            // as an insertion. With logs disabled nothing is loaded.
            if (itemestoque.Id > 0 && !_Conexao.DesativarLogs)
            {
                logAntes = _IDfeItemEstoqueAdo.Carregar(itemestoque.Id);
            }
            _IDfeItemEstoqueAdo.Salvar(itemestoque);
            if (!_Conexao.DesativarLogs)
            {
                string logDescricao = string.Empty;
                if (logAntes == null)
                {
                    // Id is read after the Ado save, so the insertion log carries whatever Id the
                    // object holds once saved.
                    logDescricao = $"Inseriu o Dfe-Item_estoque Id: {itemestoque.Id}{System.Environment.NewLine}{LogString(itemestoque)}";
                }
                else
                {
                    logDescricao = $"Alterou o Dfe-Item_estoque Id: {logAntes.Id}{System.Environment.NewLine}" +
                                   $"[Antes]{System.Environment.NewLine}{LogString(logAntes)}" +
                                   $"[Depois]{System.Environment.NewLine}{LogString(itemestoque)}";
                }
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = itemestoque.Id,
                    Descricao = logDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // Commits only when InTransaction, from ClasseDal, is true.
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui os dados do DfeItemEstoque.
        /// </summary>
        /// <param name="id">Código do DfeItemEstoque.</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            // The log is written before the delete because the row can no longer be loaded for the
            // before-image afterwards. An id with no stored row writes no log but is still passed
            // to Excluir.
            if (!_Conexao.DesativarLogs)
            {
                var itemestoque = _IDfeItemEstoqueAdo.Carregar(id);
                if (itemestoque != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = itemestoque.Id,
                        Descricao = $"Excluiu Dfe-Item_estoque Id: {itemestoque.Id}{System.Environment.NewLine}" +
                                    $"[Antes]{LogString(itemestoque)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IDfeItemEstoqueAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados do DfeItemEstoque, juntamento com a sua classe dependente.
        /// </summary>
        /// <param name="id">ID do DfeItemEstoque.</param>
        /// <param name="carga">Tipo de carga do DfeItemEstoque. Padrão: Completa.</param>
        /// <returns>Gera um objeto da classe DfeItemEstoque preenchido com os dados encontrados.</returns>
        public DfeItemEstoque Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            // The id must exist, because the result is dereferenced on the next lines with no null
            // check.
            var itemestoque = _IDfeItemEstoqueAdo.Carregar(id);
            // The Ado result holds references carrying only Ids. Here they are replaced with
            // loaded objects, and the item uses the Simples load.
            itemestoque.DfeItem = new DfeItemDal(_Conexao).Carregar(itemestoque.DfeItem.Id, CargaBusca.Simples, false);
            itemestoque.Deposito = new DepositoDal(_Conexao).Carregar(itemestoque.Deposito.Id);
            return itemestoque;
        }

        /// <summary>
        ///  Lista os dados do DfeItemEstoque, juntamento com as suas classes dependentes.
        /// </summary>
        /// <param name="item">Item do Dfe.</param>
        /// <param name="carga">Tipo de carga do DfeItemEstoque. Padrão: Simples.</param>
        /// <returns>Gera uma lista de objetos da classe DfeItemEstoque preenchida com os dados encontrados.</returns>
        public List<DfeItemEstoque> Listar(DfeItem item, CargaBusca carga = CargaBusca.Simples)
        {
            var itensestoque = _IDfeItemEstoqueAdo.Listar(item, carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (var itemestoque in itensestoque)
                {
                    // Every entry shares the caller's item instance instead of reloading it, so
                    // only Deposito costs a query, one per row. With Simples, the Ado result is
                    // returned untouched.
                    itemestoque.DfeItem = item;
                    itemestoque.Deposito = new DepositoDal(_Conexao).Carregar(itemestoque.Deposito.Id);
                }
            }
            return itensestoque;
        }

        /// <summary>
        /// Gera uma string com as propriedades do itemestoque.
        /// </summary>
        /// <param name="itemestoque">Objeto de DfeItemEstoque que terá os dados gravados no log.</param>
        private string LogString(DfeItemEstoque itemestoque)
        {
            // Quantidade is printed with six decimals in the current culture. For example, 12.5
            // prints as 12.500000, or 12,500000 under pt-BR.
            return $"Id: {itemestoque.Id} Dfe-Item: {itemestoque.DfeItem.Id} " +
                   $"Depósito:{itemestoque.Deposito.Id} Lote:{itemestoque.Lote} " +
                   $"Quantidade: {itemestoque.Quantidade:N6}";
        }
    }
}

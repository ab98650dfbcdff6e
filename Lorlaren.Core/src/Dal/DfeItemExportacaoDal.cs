namespace Lorlaren.Core.Dal
{
    using System.Collections.Generic;
    using Ado;
    using Model;

    /// <summary>
    /// Provê os métodos de acesso a dados do DfeItemExportacaoDal.
    /// </summary>
    public sealed class DfeItemExportacaoDal : ClasseDal
    {   
        /// <summary>
        /// Tabela no banco de dados na qual a classe armazena suas informações.
        /// </summary>
        public const string TabelaOrigem = "DFe Item Exportação";

        /// <summary>
        /// Interface contendo os métodos de carregar, salvar e excluir do DfeItemExportacao.
        /// </summary>
        private IDfeItemExportacaoAdo _IDfeItemExportacaoAdo;

        /// <summary>
        /// Inicia o objeto de acesso a dados do DfeItemExportacaoDal.
        /// </summary>
        /// <param name="conexao">Conexão para acesso a dados.</param>
        public DfeItemExportacaoDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an Ado implementation here. Any other database model fails at
            // construction.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemExportacaoAdo = new Ado.Postgresql.DfeItemExportacaoAdoPg(_Conexao);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Salva os dados do DfeItemExportacao.
        /// </summary>
        /// <param name="exportacao">DfeItemExportacao a ser salvo.</param>
        public void Salvar(DfeItemExportacao exportacao)
        {
            // Export rows are identified by the item together with NumeroDrawback. The same pair
            // finds the before-image, and the same pair is used to delete.
            _Conexao.StartTransaction();
            DfeItemExportacao logAntes = null;
            // The before-image must be read before the Ado save overwrites it. The guard checks
            // the item's Id, not an Id of the export row. An item Id of zero or less, or no row
            // for the pair, is logged as an insertion.
            if (exportacao.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                logAntes = _IDfeItemExportacaoAdo.Carregar(exportacao.DfeItem, exportacao.NumeroDrawback);
            }
            // The save runs between the before-image read and the log write. Moving it earlier
            // would make every change log show the new values as both Antes and Depois.
            _IDfeItemExportacaoAdo.Salvar(exportacao);
            if (!_Conexao.DesativarLogs)
            {
                string logDescricao = string.Empty;
                if (logAntes == null)
                {
                    logDescricao = $"Inseriu a exportação do item do DFe Id: {exportacao.DfeItem.Id}.{System.Environment.NewLine}{LogString(exportacao)}";
                }
                else
                {
                    logDescricao = $"Alterou a exportação do item do DFe Id: {logAntes.DfeItem.Id}.{System.Environment.NewLine}" +
                                   $"[Antes]{System.Environment.NewLine}{LogString(logAntes)}{System.Environment.NewLine}" +
                                   $"[Depois]{System.Environment.NewLine}{LogString(exportacao)}";
                }
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = exportacao.DfeItem.Id,
                    Descricao = logDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction) 
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui os dados do DfeItemExportacao.
        /// </summary>
        /// <param name="item">Item do DFe.</param>
        /// <param name="drawback">Número Drawback.</param>
        public void Excluir(DfeItem item, string drawback)
        {
            _Conexao.StartTransaction();
            // The log is written before the delete while the row can still be loaded. A pair with
            // no stored row writes no log but is still passed to Excluir.
            if (!_Conexao.DesativarLogs)
            {
                var exportacao = _IDfeItemExportacaoAdo.Carregar(item, drawback);
                if (exportacao != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = exportacao.DfeItem.Id,
                        Descricao = $"Excluiu a exportação do item do DFe Id: {exportacao.DfeItem.Id})" +
                                    $"[Antes]{System.Environment.NewLine}{LogString(exportacao)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            // The same item and drawback pair used for the before-image selects the row to delete.
            _IDfeItemExportacaoAdo.Excluir(item, drawback);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados do DfeItemExportacao, juntamento com a sua classe dependente.
        /// </summary>
        /// <param name="item">item do DFe.</param>
        /// <param name="drawback">Número do drawback.</param>
        /// <returns>Gera um objeto da classe DfeItemExportacao preenchido com os dados encontrados.</returns>
        public DfeItemExportacao Carregar(DfeItem item, string drawback)
        {
            // Lookup is by the item plus the drawback number. The result is passed on without
            // loading anything further.
            return _IDfeItemExportacaoAdo.Carregar(item, drawback);
        }

        /// <summary>
        ///  Lista os dados do DfeItemExportacao, juntamento com as suas classes dependentes.
        /// </summary>
        /// <param name="item">Item do DFe.</param>
        /// <returns>Gera uma lista de objetos da classe DfeItemExportacao preenchida com os dados encontrados.</returns>
        public List<DfeItemExportacao> Listar(DfeItem item)
        {
            // Returns every export row of the item as the Ado builds them, with no extra loading
            // here.
            return _IDfeItemExportacaoAdo.Listar(item);
        }

        /// <summary>
        /// Gera uma string com as propriedades da exportacao.
        /// </summary>
        /// <param name="exportacao">Objeto de DfeItemExportacao que terá os dados gravados no log.</param>
        private string LogString(DfeItemExportacao exportacao) => 
            "Número Drawback: " +exportacao.NumeroDrawback +
            " Número Registro: " +exportacao.NumeroRegistroExportacao +
            $"Chave Acesso Nfe Recebida: {exportacao.ChaveAcessoNFeRecebida} " +
            $"Quantidade Item Exportado: {exportacao.QuantidadeItemExportado:N4}";
            
    }
}

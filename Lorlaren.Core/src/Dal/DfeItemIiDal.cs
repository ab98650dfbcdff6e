namespace Lorlaren.Core.Dal
{
    using Ado;
    using Model;

    /// <summary>
    /// Provê os métodos de acesso a dados do DfeItemIiDal.
    /// </summary>
    public sealed class DfeItemIiDal : ClasseDal
    {   
        /// <summary>
        /// Tabela no banco de dados na qual a classe armazena suas informações.
        /// </summary>
        public const string TabelaOrigem = "DFe Item Ii";

        /// <summary>
        /// Interface contendo os métodos de carregar, salvar e excluir do DfeItemIi.
        /// </summary>
        private IDfeItemIiAdo _IDfeItemIiAdo;

        /// <summary>
        /// Inicia o objeto de acesso a dados do DfeItemIi.
        /// </summary>
        /// <param name="conexao">Conexão para acesso a dados.</param>
        public DfeItemIiDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an Ado implementation here. Any other database model fails at
            // construction.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemIiAdo = new Ado.Postgresql.DfeItemIiAdoPg(_Conexao);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Salva os dados do DfeItemIi.
        /// </summary>
        /// <param name="ii">DfeItemIi a ser salvo.</param>
        public void Salvar(DfeItemIi ii)
        {
            // There is one import tax row per DfeItem. Load, save and delete all key on the item
            // alone.
            _Conexao.StartTransaction();
            DfeItemIi logAntes = null;
            // The before-image must be read before the Ado save overwrites it. An item Id of zero
            // or less, or no stored row, makes the log an insertion. With logs disabled nothing is
            // loaded.
            if (ii.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                logAntes = _IDfeItemIiAdo.Carregar(ii.DfeItem);
            }
            // The save runs between the before-image read and the log. Saving first would make
            // both halves of the change log show the new values.
            _IDfeItemIiAdo.Salvar(ii);
            if (!_Conexao.DesativarLogs)
            {
                string logDescricao = string.Empty;
                if (logAntes == null)
                {
                    logDescricao = $"Inseriu a II do item do DFe Id: {ii.DfeItem.Id}.{System.Environment.NewLine}{LogString(ii)}";
                }
                else
                {
                    logDescricao = $"Alterou a II do item do DFe Id: {logAntes.DfeItem.Id}.{System.Environment.NewLine}" +
                                   $"[Antes]{System.Environment.NewLine}{LogString(logAntes)}{System.Environment.NewLine}" +
                                   $"[Depois]{System.Environment.NewLine}{LogString(ii)}";
                }
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = ii.DfeItem.Id,
                    Descricao = logDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui os dados do DfeItemIi.
        /// </summary>
        /// <param name="item">DfeItem.</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The log is written before the delete while the row can still be loaded. An item
                // with no stored row writes no log but is still passed to Excluir.
                var ii = _IDfeItemIiAdo.Carregar(item);
                if (ii != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = ii.DfeItem.Id,
                        Descricao = $"Excluiu a II do item do DFe Id: {ii.DfeItem.Id})" +
                                    $"[Antes]{System.Environment.NewLine}{LogString(ii)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IDfeItemIiAdo.Excluir(item);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados do DfeItemIi, juntamento com a sua classe dependente.
        /// </summary>
        /// <param name="item">DfeItem.</param>
        /// <returns>Gera um objeto da classe DfeItemIi preenchido com os dados encontrados.</returns>
        public DfeItemIi Carregar (DfeItem item)
        {
            // Lookup is by the item alone. The result is returned as the Ado builds it.
            return _IDfeItemIiAdo.Carregar(item);
        }

        /// <summary>
        /// Gera uma string com as propriedades do ii.
        /// </summary>
        /// <param name="ii">Objeto de DfeItemIi que terá os dados gravados no log.</param>
        private string LogString(DfeItemIi ii)
        {
            // Only Valor is printed as currency in the current culture. For example, 10 prints as
            // R$ 10,00 under pt-BR, while the other fields use default ToString.
            return $"Base Calculo: {ii.BaseCalculo} Valor: {ii.Valor:C2} IOF: {ii.Iof} Despesas Aduaneiras: {ii.DespesasAduaneiras}"; 
        }
    }
}

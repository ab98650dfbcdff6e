namespace Lorlaren.Core.Dal
{
    using Ado;
    using Model;

    /// <summary>
    /// Provê os métodos de acesso a dados do DfeItemIcmsUfDestDal.
    /// </summary>
    public sealed class DfeItemIcmsUfDestDal : ClasseDal
    {
        /// <summary>
        /// Tabela no banco de dados na qual a classe armazena suas informações.
        /// </summary>
        public const string TabelaOrigem = "DFe Item Icms Uf Destino";

        /// <summary>
        /// Interface contendo os métodos de carregar, salvar e excluir do DfeItemIcmsUfDest.
        /// </summary>
        private IDfeItemIcmsUfDestAdo _IDfeItemIcmsUfDestAdo;

        /// <summary>
        /// Inicia o objeto de acesso a dados do DfeItemIcmsUfDestAdoPg.
        /// </summary>
        /// <param name="conexao">Conexão para acesso a dados.</param>
        public DfeItemIcmsUfDestDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an Ado implementation here. Any other database model fails at
            // construction.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemIcmsUfDestAdo = new Ado.Postgresql.DfeItemIcmsUfDestAdoPg(_Conexao);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Salva os dados do DfeItemIcmsUfDest.
        /// </summary>
        /// <param name="icmsUfDest">DfeItemIcmsUfDest a ser salvo.</param>
        public void Salvar(DfeItemIcmsUfDest icmsUfDest)
        {
            // There is one destination-state ICMS row per DfeItem. Load, save and delete all key
            // on the item alone.
            _Conexao.StartTransaction();
            DfeItemIcmsUfDest logAntes = null;
            // The before-image must be read before the Ado save overwrites it. An item Id of zero
            // or less, or no stored row, makes the log an insertion. With logs disabled nothing is
            // loaded.
            if (icmsUfDest.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                logAntes = _IDfeItemIcmsUfDestAdo.Carregar(icmsUfDest.DfeItem);
            }
            // The save sits between the before-image read and the log. Moving it earlier would
            // make Antes and Depois identical.
            _IDfeItemIcmsUfDestAdo.Salvar(icmsUfDest);
            if (!_Conexao.DesativarLogs)
            {
                string logDescricao = string.Empty;
                if (logAntes == null)
                {
                    logDescricao = $"Inseriu a uf de destino do ICMS do item do DFe Id: {icmsUfDest.DfeItem.Id}.{System.Environment.NewLine}{LogString(icmsUfDest)}";
                }
                else
                {
                    logDescricao = $"Alterou a uf de destino do ICMS do item do DFe Id: {logAntes.DfeItem.Id}.{System.Environment.NewLine}" +
                                   $"[Antes]{System.Environment.NewLine}{LogString(logAntes)}{System.Environment.NewLine}" +
                                   $"[Depois]{System.Environment.NewLine}{LogString(icmsUfDest)}";
                }
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = icmsUfDest.DfeItem.Id,
                    Descricao = logDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui os dados do DfeItemIcmsUfDest.
        /// </summary>
        /// <param name="item">DfeItem.</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The log is written before the delete while the row can still be loaded. An item
                // with no stored row writes no log but is still passed to Excluir.
                var icmsUfDest = _IDfeItemIcmsUfDestAdo.Carregar(item);
                if (icmsUfDest != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = icmsUfDest.DfeItem.Id,
                        Descricao = $"Excluiu a uf de destino do ICMS do item do DFe Id: {icmsUfDest.DfeItem.Id})" +
                                    $"[Antes]{System.Environment.NewLine}{LogString(icmsUfDest)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IDfeItemIcmsUfDestAdo.Excluir(item);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados do DfeItemIcmsUfDest, juntamento com a sua classe dependente.
        /// </summary>
        /// <param name="item">DfeItem.</param>
        /// <returns>Gera um objeto da classe DfeItemIcmsUfDest preenchido com os dados encontrados.</returns>
        public DfeItemIcmsUfDest Carregar (DfeItem item)
        {
            // Lookup is by the item alone. The result is returned as the Ado builds it.
            return _IDfeItemIcmsUfDestAdo.Carregar(item);
        }

        /// <summary>
        /// Gera uma string com as propriedades do icmsUfDest.
        /// </summary>
        /// <param name="icmsUfDest">Objeto de DfeItemIcmsUfDest que terá os dados gravados no log.</param>
        private string LogString(DfeItemIcmsUfDest icmsUfDest)
        {
            // Every value here uses default ToString with no format. For example, an aliquota of 4
            // prints as 4, and amounts print without a currency symbol.
            return $"Aliquota Parilha: {icmsUfDest.AliquotaPartilha} Aliquota Interestadual: {icmsUfDest.AliquotaInterestadual} Uf Remetente Valor: {icmsUfDest.UfRemetValor}" +
                   $"Uf Destino Base Calculo: {icmsUfDest.UfDestinoBaseCalculo} Uf Destino Aliquota Interna: {icmsUfDest.UfDestinoAliquotaInterna} Uf Destino Valor: {icmsUfDest.UfDestValor}" +
                   $"Fcp Uf Destino Base Calculo: {icmsUfDest.FcpUfDestinoBaseCalculo} Fcp Uf Destino Aliquota: {icmsUfDest.FcpUfDestinoAliquota} Fcp Uf Destino Valor: {icmsUfDest.FcpUfDestinoValor}";
        }
    }
}

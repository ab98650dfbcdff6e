namespace Lorlaren.Core.Dal
{
    using Ado;
    using Model;
    /// <summary>
    /// Provê os métodos de acesso a dados do DfeItemIbsCbs
    /// </summary>
    public sealed class DfeItemIbsCbsDal : ClasseDal
    {
        /// <summary>
        /// Tabela no banco de dados na qual a classe armazena suas informações.
        /// </summary>
        public const string TabelaOrigem = "DFe Item IBSCBS";

        /// <summary>
        /// Interface contendo os métodos de carregar, salvar e excluir do DfeItemIbsCbs.
        /// </summary>
        private IDfeItemIbsCbsAdo _IDfeItemIbsCbsAdo;

        /// <summary>
        /// Inicia o objeto de acesso a dados do DfeItemIbsCbsDal.
        /// </summary>
        /// <param name="conexao">Conexão para acesso a dados.</param>
        public DfeItemIbsCbsDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an Ado implementation here. Any other database model fails at
            // construction.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemIbsCbsAdo = new Ado.Postgresql.DfeItemIbsCbsAdoPg(_Conexao);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }
        
        /// <summary>
        /// Salva os dados do DfeItemIbsCbs.
        /// </summary>
        /// <param name="ibscbs">DfeItemIbsCbs a ser salvo.</param>
        public void Salvar(DfeItemIbsCbs ibscbs)
        {
            // Unlike the other item DALs in this layer, the log is written before the Ado save.
            // The Depois text comes from the object passed in, not from what the save stores.
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // There is no Id > 0 guard here. With logs enabled, the stored row is always
                // looked up, by the item alone, so there is one IBS/CBS row per DfeItem. A missing
                // row makes the log an insertion.
                var ibscbsAntes = _IDfeItemIbsCbsAdo.Carregar(ibscbs.DfeItem);
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = ibscbsAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = ibscbs.DfeItem.Id,
                    Descricao = ibscbsAntes == null ?
                        $"Incluiu o IBSCBS do item do DFe Id: {ibscbs.DfeItem.Id})" +
                        $"[Depois]{System.Environment.NewLine}{LogString(ibscbs)}" :
                        $"Alterou o IBSCBS do item do DFe Id: {ibscbs.DfeItem.Id})" +
                        $"[Antes]{System.Environment.NewLine}{LogString(ibscbsAntes)}" +
                        $"[Depois]{System.Environment.NewLine}{LogString(ibscbs)}"
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // This save runs after the log row is already written. With logs disabled, it is the
            // only write in the method.
            _IDfeItemIbsCbsAdo.Salvar(ibscbs);
            if (InTransaction)
                _Conexao.Commit();
        }
        /// <summary>
        /// Exclui os dados do DfeItemIbsCbs.
        /// </summary>
        /// <param name="item">Item do DFe.</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The log is written before the delete while the row can still be loaded. An item
                // with no stored row writes no log but is still passed to Excluir.
                var ibscbs = _IDfeItemIbsCbsAdo.Carregar(item);
                if (ibscbs != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = ibscbs.DfeItem.Id,
                        Descricao = $"Excluiu o IBSCBS do item do DFe Id: {ibscbs.DfeItem.Id})" +
                                    $"[Antes]{System.Environment.NewLine}{LogString(ibscbs)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeItemIbsCbsAdo.Excluir(item);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados do DfeItemIbsCbs, juntamento com a sua classe dependente.
        /// </summary>
        /// <param name="item">item do DFe.</param>
        /// <returns>Gera um objeto da classe DfeItemIbsCbs preenchido com os dados encontrados.</returns>
        public DfeItemIbsCbs Carregar(DfeItem item)
        {
            // Lookup is by the item alone. The result is returned as the Ado builds it.
            return _IDfeItemIbsCbsAdo.Carregar(item);
        }
        
        /// <summary>
        /// Gera uma string com as propriedades da ibscbs.
        /// </summary>
        /// <param name="ibscbs">Objeto de DfeItemIbsCbs que terá os dados gravados no log.</param>
        public static string LogString(DfeItemIbsCbs ibscbs) => $@"CST: {ibscbs.Cst}
            ClassTrib: {ibscbs.ClassTrib}
            BaseCalculo: {ibscbs.BaseCalculo}
            IBS UF Aliquota: {ibscbs.IbsUfAliquota:N4}%
            IBS UF Valor: {ibscbs.IbsUfValor:C2}
            IBS UF Diferimento Aliquota: {ibscbs.IbsUfDiferimentoAliquota:N4}%
            IBS UF Diferimento Valor: {ibscbs.IbsUfDiferimentoValor:C2}
            IBS UF Reducao Aliquota: {ibscbs.IbsUfReducaoAliquota:N4}%
            IBS UF Efetiva Aliquota: {ibscbs.IbsUfEfetivaAliquota:N4}%
            IBS Mun Aliquota: {ibscbs.IbsMunAliquota:N4}%
            IBS Mun Valor: {ibscbs.IbsMunValor:C2}
            IBS Mun Diferimento Aliquota: {ibscbs.IbsMunDiferimentoAliquota:N4}%
            IBS Mun Diferimento Valor: {ibscbs.IbsMunDiferimentoValor:C2}
            IBS Mun Reducao Aliquota: {ibscbs.IbsMunReducaoAliquota:N4}%
            IBS Mun Efetiva Aliquota: {ibscbs.IbsMunEfetivaAliquota:N4}%
            CBS Aliquota: {ibscbs.CbsAliquota:N4}%
            CBS Valor: {ibscbs.CbsValor:C2}
            CBS Diferimento Aliquota: {ibscbs.CbsDiferimentoAliquota:N4}%
            CBS Diferimento Valor: {ibscbs.CbsDiferimentoValor:C2}
            CBS Reducao Aliquota: {ibscbs.CbsReducaoAliquota:N4}%
            CBS Efetiva Aliquota: {ibscbs.CbsEfetivaAliquota:N4}%
            Base Calculo Mono Quantidade: {ibscbs.BaseCalculoMonoQuantidade}
            IBS Mono AdRem: {ibscbs.IbsMonoAdRem:C2}
            IBS Mono Valor: {ibscbs.IbsMonoValor:C2}
            CBS Mono AdRem: {ibscbs.CbsMonoAdRem:C2}
            CBS Mono Valor: {ibscbs.CbsMonoValor:C2}
            Base Calculo Mono Ret Quantidade: {ibscbs.BaseCalculoMonoRetQuantidade}
            IBS Mono Ret AdRem: {ibscbs.IbsMonoRetAdRem:C2}
            IBS Mono Ret Valor: {ibscbs.IbsMonoRetValor:C2}
            CBS Mono Ret AdRem: {ibscbs.CbsMonoRetAdRem:C2}
            CBS Mono Ret Valor: {ibscbs.CbsMonoRetValor:C2}";
    }
}

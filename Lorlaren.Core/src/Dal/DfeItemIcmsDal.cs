namespace Lorlaren.Core.Dal
{
    using Ado;
    using Model;
    using Tools;

    /// <summary>
    /// Provê os métodos de acesso a dados do DfeItenIcmsDal.
    /// </summary>
    public sealed class DfeItemIcmsDal : ClasseDal
    {   
        /// <summary>
        /// Tabela no banco de dados na qual a classe armazena suas informações.
        /// </summary>
        public const string TabelaOrigem = "DFe Item Icms";

        /// <summary>
        /// Interface contendo os métodos de carregar, salvar e excluir do DfeItemIcms.
        /// </summary>
        private IDfeItemIcmsAdo _IDfeItemIcmsAdo;

        /// <summary>
        /// Inicia o objeto de acesso a dados do DfeItemIcmsAdoPg.
        /// </summary>
        /// <param name="conexao">Conexão para acesso a dados.</param>
        public DfeItemIcmsDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an Ado implementation here. Any other database model fails at
            // construction.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeItemIcmsAdo = new Ado.Postgresql.DfeItemIcmsAdoPg(_Conexao);
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Salva os dados do DfeItemIcms.
        /// </summary>
        /// <param name="icms">DfeItemIcms a ser salvo.</param>
        public void Salvar(DfeItemIcms icms)
        {
            // There is one ICMS row per DfeItem. The item is the only key used to load, save and
            // delete it.
            _Conexao.StartTransaction();
            DfeItemIcms logAntes = null;
            // The before-image must be read before the Ado save overwrites it. An item Id of zero
            // or less, or no stored row, makes the log an insertion. With logs disabled nothing is
            // loaded.
            if (icms.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                logAntes = _IDfeItemIcmsAdo.Carregar(icms.DfeItem);
            }
            // Saving after the before-image read keeps Antes as the stored state. Saving before it
            // would make both halves of the change log identical.
            _IDfeItemIcmsAdo.Salvar(icms);
            if (!_Conexao.DesativarLogs)
            {
                string logDescricao = string.Empty;
                if (logAntes == null)
                {
                    logDescricao = $"Inseriu o ICMS do item do DFe Id: {icms.DfeItem.Id}.{System.Environment.NewLine}{LogString(icms)}";
                }
                else
                {
                    logDescricao = $"Alterou o ICMS do item do DFe Id: {logAntes.DfeItem.Id}.{System.Environment.NewLine}" +
                                   $"[Antes]{System.Environment.NewLine}{LogString(logAntes)}{System.Environment.NewLine}" +
                                   $"[Depois]{System.Environment.NewLine}{LogString(icms)}";
                }
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = logAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = icms.DfeItem.Id,
                    Descricao = logDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction) 
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui os dados do DfeItemIcms.
        /// </summary>
        /// <param name="item">DfeItem.</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The log is written before the delete while the row can still be loaded. An item
                // with no stored row writes no log but is still passed to Excluir.
                var icms = _IDfeItemIcmsAdo.Carregar(item);
                if (icms != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = icms.DfeItem.Id,
                        Descricao = $"Excluiu o ICMS do item do DFe Id: {icms.DfeItem.Id})" +
                                    $"[Antes]{System.Environment.NewLine}{LogString(icms)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IDfeItemIcmsAdo.Excluir(item);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados do DfeItemIcms, juntamento com a sua classe dependente.
        /// </summary>
        /// <param name="item">DfeItem.</param>
        /// <returns>Gera um objeto da classe DfeItemIcms preenchido com os dados encontrados.</returns>
        public DfeItemIcms Carregar (DfeItem item)
        {
            // Lookup is by the item alone. The result is returned as the Ado builds it.
            return _IDfeItemIcmsAdo.Carregar(item);
        }

        /// <summary>
        /// Gera uma string com as propriedades do icms.
        /// </summary>
        /// <param name="icms">Objeto de DfeItemIcms que terá os dados gravados no log.</param>
        private string LogString(DfeItemIcms icms)
        {
            // The enum fields go through GetEnumDescription, so the log shows their descriptions,
            // not numbers. Only fields marked C2 are printed as currency in the current culture.
            // Rates and bases use default ToString, so an aliquota of 18 prints as 18, and 10 in
            // C2 prints as R$ 10,00 under pt-BR.
            return $"Origem Mercadoria: {Funcoes.GetEnumDescription(icms.OrigemMercadoria)}" +
                   $" Modalidade BC: {Funcoes.GetEnumDescription(icms.IcmsModalidadeBc)}" +
                   $"CstCsosn: {icms.IcmsCstCsonsn} Redução: {icms.IcmsReducao} Base Calculo: {icms.IcmsBaseCalculo} Aliquota: {icms.IcmsAliquota}" +
                   $"Valor: {icms.IcmsValor:C2} Crédito SN Aliquota: {icms.IcmsCreditoSnAliquota} Crédito SN Valor: {icms.IcmsCreditoSnValor:C2}" +
                   $"Diferimento Aliquota: {icms.IcmsDiferimentoAliquota} Diferimento Valor {icms.IcmsDiferimentoValor:C2} Motivo Desoneração: {Funcoes.GetEnumDescription(icms.MotivoDesoneracao)}" +
                   $"Valor Desonerado: {icms.IcmsValorDesonerado:C2} Substituido Valor: {icms.IcmsSubstituidoValor:C2} ST Modalidade BC: {icms.IcmsStModalidadeBc}" +
                   $"ST Iva: {icms.IcmsStIva} ST Redução: {icms.IcmsStReducao} ST Base Calculo: {icms.IcmsStBaseCalculo} ST Aliquota: {icms.IcmsStAliquota}" +
                   $"ST Valor: {icms.IcmsStValor:C2} ST Retido Base Calculo : {icms.IcmsStRetidoBaseCalculo} ST Retido Valor: {icms.IcmsStRetidoValor:C2}" +
                   $"Fcp Base Calculo: {icms.FcpBaseCalculo} Fcp Aliquota: {icms.FcpAliquota} Fcp Valor: {icms.FcpValor} Fcp ST Base Calculo: {icms.FcpStBaseCalculo} Fcp ST Aliquota: {icms.FcpStAliquota}" +
                   $"Fcp ST Valor: {icms.FcpStValor:C2} Pst: {icms.Pst} Fcp ST Retido Base Calculo: {icms.FcpStRetidoBaseCalculo} Fcp ST Retido Aliquota: {icms.FcpStRetidoAliquota} Fcp ST Retido Valor : {icms.FcpStRetidoValor:C2}"; 
        }
    }
}

namespace Lorlaren.Core.Dal
{
    using System;
    using Lorlaren.Core.Dal.Ado;
    using Lorlaren.Core.Dal.Ado.Postgresql;
    using Lorlaren.Core.Model;

    public sealed class VendaAnaliseDal : ClasseDal
    {
        /* A letra "ç" com cedilha tem o código 231. Para digitar este caractere, mantenha pressionada a tecla ALT e digite 231 no teclado numérico. */
        /// <summary>
        /// Origem da Tabela (Venda - Análise)
        /// </summary>
        public const string TabelaOrigem = "Venda-Analise";

        /// <summary>
        /// Chosen once in the constructor; only PostgreSQL is accepted.
        /// </summary>
        private readonly IVendaAnaliseAdo _IVendaAnaliseAdo;

        public VendaAnaliseDal(Conexao conexao) 
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IVendaAnaliseAdo = new VendaAnaliseAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar
        /// </summary>
        /// <param name="analise"></param>
        public void Salvar(VendaAnalise analise)
        {
            _Conexao.StartTransaction();

            //Carrega a analise se for uma alteracao e o banco de dados tiver logs
            VendaAnalise orig = null;
            // The earlier analysis is looked up by its sale, not by analise.Id. The lookup happens
            // only when Id is positive and logs are enabled.
            if (analise.Id > 0 && !_Conexao.DesativarLogs)
                orig = _IVendaAnaliseAdo.Carregar(analise.Venda);

            //Salva a análise
            _IVendaAnaliseAdo.Salvar(analise);

            //Salva os logs da análise
            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                if (orig == null)
                    descricao = String.Format("Inseriu a venda-análise Id: {0}{1}{2}", analise.Id, Environment.NewLine, LogString(analise));
                else
                    descricao = String.Format("Alterou a venda-análise Id: {0}{1}", orig.Id, Environment.NewLine) +
                                                                                      "[Antes]" + Environment.NewLine +
                                                                                      LogString(orig) + Environment.NewLine +
                                                                                      "[Depois]" + Environment.NewLine +
                                                                                      LogString(analise);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = orig == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = analise.Id,
                    Codigo2 = analise.Venda.Id,
                    Descricao = descricao
                };
                //Salva o log
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Excluir
        /// </summary>
        /// <param name="analise"></param>
        public void Excluir(VendaAnalise analise)
        {
            _Conexao.StartTransaction();

            //Se o banco de dados tiver logs salva o log da exclusão
            if (!_Conexao.DesativarLogs)
            {
                // Looked up by the sale of the analysis passed in. The log's Codigo and Codigo2
                // come from this stored copy.
                VendaAnalise anterior = _IVendaAnaliseAdo.Carregar(analise.Venda);

                // When nothing is found, no log entry is written, but the delete below still runs.
                if (anterior != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = anterior.Id,
                        Codigo2 = anterior.Venda.Id,
                        Descricao = String.Format("Excluiu a venda-análise Id: {0})", anterior.Id) +
                                    "[Antes]" + Environment.NewLine +
                                    LogString(anterior)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs whether logs are enabled or not.
            _IVendaAnaliseAdo.Excluir(analise);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carregar
        /// </summary>
        /// <param name="venda"></param>
        /// <param name="carga"></param>
        /// <returns></returns>
        public VendaAnalise Carregar(Venda venda, CargaBusca carga)
        {
            var analise = _IVendaAnaliseAdo.Carregar(venda);
            // Itens is filled only for a found analysis and a Completa load. Other loads leave it
            // as the Ado set it.
            if (analise != null && carga == CargaBusca.Completa)
            {
                analise.Itens = new VendaAnaliseItemDal(_Conexao).Listar(analise);
            }
            return analise;
        }

        /// <summary>
        /// Retorna os dados do objeto convertido para string
        /// </summary>
        /// <param name="analise"></param>
        /// <returns></returns>
        private string LogString(VendaAnalise analise)
        {
            // C2 uses the current culture's currency format with two decimals; under pt-BR, 1234.5
            // becomes "R$ 1.234,50".
            return $"Id: {analise.Id} Venda: {analise.Venda.Id} Valor Venda Provisório: {analise.ValorVendaProvisorio:C2} Média Margem Provisória: {analise.MediaMargemProvisoria:C2}";
        }
    }
}

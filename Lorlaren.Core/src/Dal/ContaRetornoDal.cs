using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe para acesso ao database na entidade ContaRetorno
    /// </summary>
    public class ContaRetornoDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem usada no Log do sistema
        /// </summary>
        public const string TabelaOrigem = "Retorno Bancário";

        /// <summary>
        /// Interface para acesso em ADO
        /// </summary>
        private Ado.IContaRetornoAdo _IContaRetornoAdo;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="conexao">Objeto de conexão com o database</param>
        public ContaRetornoDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an ADO implementation. Any other configured model
            // throws here, when the Dal is built, not on first use.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IContaRetornoAdo = new ContaRetornoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Este método salva ou altera um retorno bancário
        /// </summary>
        /// <param name="retorno">Objeto com as informações do retorno bancário, se a propriedade Id for
        /// igual a zero será efetuada uma inserção caso contrário um alteração</param>
        public void Salvar(ContaRetorno retorno)
        {
            _Conexao.StartTransaction();

            ContaRetorno retornoAntigo = null;

            // The stored row is read before the save so the log can show the values as they were.
            // With logs off nothing is read. An Id above zero with no stored row leaves
            // retornoAntigo null, so it is logged as an insertion.
            if (retorno.Id > 0 && !_Conexao.DesativarLogs)
            {
                retornoAntigo = _IContaRetornoAdo.Carregar(retorno.Id);
            }

            _IContaRetornoAdo.Salvar(retorno);

            // The log is built after the save, so the Id it records is the one the object holds
            // once saved, including on insert.
            if (!_Conexao.DesativarLogs)
            {
                String logString = String.Empty;

                if (retornoAntigo == null)
                {
                    logString = $"Inseriu o retorno bancário Id: {retorno.Id}.{Environment.NewLine}{LogString(retorno)}";
                }
                else
                {
                    logString = $"Alterou o retorno bancário Id: {retornoAntigo.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(retornoAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(retorno)}";
                }

                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = retornoAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = retorno.Id,
                    Descricao = logString
                };

                // The log goes through the same Conexao, inside the transaction started above, so
                // it shares that transaction with the change it describes.
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método exclui o retorno
        /// </summary>
        /// <param name="id">Código do retorno</param>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The row has to be read before the delete below, since afterwards there is
                // nothing left to load. A missing Id writes no log, but the delete still runs.
                ContaRetorno retorno = _IContaRetornoAdo.Carregar(id);
                if (retorno != null)
                {
                    Log log = new Log();
                    log.Origem = TabelaOrigem;
                    log.Operacao = TipoOperacaoLog.Exclusao;
                    log.Codigo = retorno.Id;
                    log.Descricao = $"Excluiu o retorno bancário Id: {retorno.Id}" + Environment.NewLine +
                         $"[Antes]{Environment.NewLine}{LogString(retorno)}";

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IContaRetornoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método carrega o retorno desejado
        /// </summary>
        /// <param name="id">Código do retorno</param>
        /// <param name="carga">Tipo da carga do relacionamento de chaves estrangeiras</param>
        /// <returns>Objeto contendo as informações do retorno caso ele não exista o retorno será null</returns>
        public ContaRetorno Carregar(int id, CargaBusca carga = CargaBusca.Completa)
        {
            ContaRetorno retorno = _IContaRetornoAdo.Carregar(id);

            if (retorno != null && carga == CargaBusca.Completa)
            {
                // Replaces the Conta reference with a simple load of that account. Conta must be
                // non-null here, or this throws.
                retorno.Conta = new ContaDal(_Conexao).Carregar(retorno.Conta.Id, CargaBusca.Simples);
            }

            return retorno;
        }

        /// <summary>
        /// Este método lista os retornos do filtro desejado
        /// </summary>
        /// <param name="conta">Objeto contendo as informações da conta</param>
        /// <param name="datai">Data de inicio do filtro</param>
        /// <param name="dataf">Data de fim do filtro</param>
        /// <param name="carga">Tipo d arga do relacionamento</param>
        /// <returns>Objeto contendo a lista do retorno</returns>
        public List<ContaRetorno> Listar(Conta conta = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, CargaBusca carga = CargaBusca.Simples)
        {
            List<ContaRetorno> retornos = _IContaRetornoAdo.Listar(conta, datai, dataf, carga);

            if (carga == CargaBusca.Completa)
            {
                // This is one ContaDal load per row, so a full list of 40 retornos costs 40 extra
                // queries.
                foreach (var retorno in retornos)
                {
                    retorno.Conta = new ContaDal(_Conexao).Carregar(retorno.Conta.Id, CargaBusca.Simples);
                }
            }

            return retornos;
        }

        /// <summary>
        /// Este método retorna uma string de log
        /// </summary>
        /// <param name="retorno">Objeto contendo as informações do retorno bancário </param>
        private String LogString(ContaRetorno retorno)
        {
            // DataHora.DateTime keeps the clock time and drops the offset. The '/' in the format
            // is replaced by the current culture's date separator. Conta must be non-null.
            return $"Id: {retorno.Id} Conta: {retorno.Conta.Id} Data e Hora: {retorno.DataHora.DateTime.ToString("dd/MM/yyyy HH:mm:ss")}{Environment.NewLine}" +
                $"Relatório: {retorno.Relatorio}";
        }
    }
}

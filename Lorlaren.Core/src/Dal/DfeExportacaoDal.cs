using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados da exportação de mercadoria para DFe.
    /// </summary>
    public sealed class DfeExportacaoDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeExportacaoAdo _IDfeExportacaoAdo;

        /// <summary>Constante com o nome de origem para a classe de log.</summary>
        public const string TabelaOrigem = "DFe Exportação";

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeExportacaoDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Other models throw in the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeExportacaoAdo = new DfeExportacaoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="exportacao">Dados da exportação para ser gravado.</param>
        public void Salvar(DfeExportacao exportacao)
        {
            // The lookup, the write and the log entry share this transaction.
            _Conexao.StartTransaction();

            //Carrega o registro anterior para o LOG
            DfeExportacao anterior = null;
            // The export is keyed by its DFe, so exportacao.Dfe must be non-null. A DFe Id of zero
            // or less skips the lookup, and the log reads as an insertion.
            if (exportacao.Dfe.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _IDfeExportacaoAdo.Carregar(exportacao.Dfe);

            _IDfeExportacaoAdo.Salvar(exportacao);

            //Salva o Log
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (anterior == null)
                    descricao = $"Inseriu a exportação do DFe Id: {exportacao.Dfe.Id}."
                        + $"{Environment.NewLine}{LogString(exportacao)}";
                else
                    descricao = $"Alterou a exportação do DFe Id: {anterior.Dfe.Id}."
                        + $"{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(anterior) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(exportacao);

                // Codigo uses the owning DFe's Id, the same key used to load and delete the
                // export.
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao
                        : TipoOperacaoLog.Alteracao,
                    Codigo = exportacao.Dfe.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui o registro da base de dados.
        /// </summary>
        /// <param name="dfe">DFe do registro a ser excluido.</param>
        public void Excluir(Dfe dfe)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // When the DFe has no export, nothing is logged, but the delete below still runs.
                DfeExportacao exportacao = _IDfeExportacaoAdo.Carregar(dfe);
                if (exportacao != null)
                {
                    Model.Log log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = exportacao.Dfe.Id,
                        Descricao = $"Excluiu a exportação do DFe Id: {exportacao.Dfe.Id})"
                            + "[Antes]" + Environment.NewLine + LogString(exportacao)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs regardless of logging.
            _IDfeExportacaoAdo.Excluir(dfe);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com o DFe passado.
        /// </summary>
        /// <param name="dfe">Objeto do DFe para carga do registro.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeExportacao Carregar(Dfe dfe)
        {
            return _IDfeExportacaoAdo.Carregar(dfe);
        }

        /// <summary>
        /// Monta e retorna a string para log conforme dados passados.
        /// </summary>
        /// <param name="exportacao">Exportação que será utilizada para a montagem da string.</param>
        /// <returns>Retorna a string montada.</returns>
        private string LogString(DfeExportacao exportacao)
        {
            // Only UfSaida, LocalEmbarque and LocalDespacho appear in the "[Antes]"/"[Depois]"
            // snapshots.
            return $"UF Saída: {exportacao.UfSaida} Local Embarque: {exportacao.LocalEmbarque} Local Despacho: {exportacao.LocalDespacho}";
        }
    }
}

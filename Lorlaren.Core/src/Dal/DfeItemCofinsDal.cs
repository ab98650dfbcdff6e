using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados do Cofins do item do DFe.
    /// </summary>
    public sealed class DfeItemCofinsDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeItemCofinsAdo _IDfeItemCofinsAdo;

        /// <summary>Constante com o nome de origem para a classe de log.</summary>
        public const string TabelaOrigem = "DFe Item Cofins";

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeItemCofinsDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Other models throw in the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeItemCofinsAdo = new DfeItemCofinsAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="cofins">Objeto modelo com os dados da persistência.</param>
        public void Salvar(DfeItemCofins cofins)
        {
            // The lookup, the write and the log entry share this transaction.
            _Conexao.StartTransaction();

            //Carrega o registro anterior para o LOG
            DfeItemCofins anterior = null;
            // COFINS data is keyed by its DfeItem, which must be non-null. An item Id of zero or
            // less skips the lookup, and the log reads as an insertion.
            if (cofins.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _IDfeItemCofinsAdo.Carregar(cofins.DfeItem);

            _IDfeItemCofinsAdo.Salvar(cofins);

            //Salva o Log
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (anterior == null)
                    descricao = $"Inseriu o cofins no item do DFe Id: {cofins.DfeItem.Id}.{Environment.NewLine}" +
                        LogString(cofins);
                else
                    descricao = $"Alterou o cofins no item do DFe Id: {anterior.DfeItem.Id}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(anterior)
                        + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(cofins);

                // Codigo is the item's Id, the same key used to load and delete.
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao
                        : TipoOperacaoLog.Alteracao,
                    Codigo = cofins.DfeItem.Id,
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
        /// <param name="item">DfeItem do registro a ser excluido.</param>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // When the item has no COFINS record, nothing is logged, but the delete below
                // still runs.
                DfeItemCofins imposto = _IDfeItemCofinsAdo.Carregar(item);
                if (imposto != null)
                {
                    Model.Log log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = imposto.DfeItem.Id,
                        Descricao = $"Excluiu o cofins no item do DFe Id: {imposto.DfeItem.Id})"
                            + "[Antes]" + Environment.NewLine + LogString(imposto)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs regardless of logging.
            _IDfeItemCofinsAdo.Excluir(item);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com o item passado.
        /// </summary>
        /// <param name="item">Item da carga do cofins do registro a ser buscado.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeItemCofins Carregar(DfeItem item)
        {
            return _IDfeItemCofinsAdo.Carregar(item);
        }

        /// <summary>
        /// Monta e retorna a string para log conforme dados passados.
        /// </summary>
        /// <param name="cofins">Cofins que será utilizado para a montagem da string.</param>
        /// <returns>Retorna a string montada.</returns>
        private string LogString(DfeItemCofins cofins)
        {
            // QuantidadeVendida uses N4, so 2.5 prints as "2.5000". AliquotaEmReais uses C2 in the
            // current culture's currency. Base, rate and value use default formatting.
            return $"Cst: {cofins.Cst} Base Cálculo: {cofins.BaseCalculo} Aliquota: {cofins.Aliquota} Valor: {cofins.Valor}"
                + $"Quantidade Vendida: {cofins.QuantidadeVendida:N4} Aliquota em Reais: {cofins.AliquotaEmReais:C2}";
        }
    }
}

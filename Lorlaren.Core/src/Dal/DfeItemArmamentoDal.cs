using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados dos armamentos do item do DFe.
    /// </summary>
    public sealed class DfeItemArmamentoDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeItemArmamentoAdo _IDfeItemArmamentoAdo;

        /// <summary>Constante com o nome de origem para a classe de log.</summary>
        public const string TabelaOrigem = "DFe Item Armamento";

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeItemArmamentoDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Other models throw in the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeItemArmamentoAdo = new DfeItemArmamentoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="armamento">Objeto modelo com os dados da persistência.</param>
        public void Salvar(DfeItemArmamento armamento)
        {
            //Carrega o registro anterior para o LOG
            DfeItemArmamento anterior = null;
            // An Id of zero or less is treated as new, so no lookup happens. This read occurs
            // before StartTransaction below.
            if (armamento.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _IDfeItemArmamentoAdo.Carregar(armamento.Id);

            // The transaction covers the write and the log entry.
            _Conexao.StartTransaction();
            _IDfeItemArmamentoAdo.Salvar(armamento);

            //Salva o Log
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (anterior == null)
                    descricao = $"Inseriu o armamento Id: {armamento.Id}{Environment.NewLine}" +
                        LogString(armamento);
                else
                    descricao = $"Alterou o armamento Id: {anterior.Id}{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(anterior)
                        + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(armamento);

                // Codigo takes armamento.Id as it stands after the save.
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao
                        : TipoOperacaoLog.Alteracao,
                    Codigo = armamento.Id,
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
        /// <param name="id">Id do registro a ser excluido.</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The record is loaded before the delete so its snapshot can be logged.
                DfeItemArmamento armamento = _IDfeItemArmamentoAdo.Carregar(id);
                if (armamento != null)
                {
                    Model.Log log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = armamento.Id,
                        Descricao = $"Excluiu o armamento Id: {armamento.Id})"
                            + "[Antes]" + Environment.NewLine + LogString(armamento)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs whether or not logging is enabled.
            _IDfeItemArmamentoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com o id passado.
        /// </summary>
        /// <param name="id">Id do registro a ser buscado.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeItemArmamento Carregar(long id)
        {
            return _IDfeItemArmamentoAdo.Carregar(id);
        }

        /// <summary>
        /// Lista os armamentos do item.
        /// </summary>
        /// <param name="item">DFe item para ser usado na consulta.</param>
        /// <returns>Retorna uma lista com os armamentos listado.</returns>
        public List<DfeItemArmamento> Listar(DfeItem item)
        {
            return _IDfeItemArmamentoAdo.Listar(item);
        }

        /// <summary>
        /// Monta e retorna a string para log conforme dados passados.
        /// </summary>
        /// <param name="armamento">Armamento que será utilizado para a montagem da string.</param>
        /// <returns>Retorna a string montada.</returns>
        private string LogString(DfeItemArmamento armamento)
        {
            // DfeItem is interpolated as an object, so it prints as that type's ToString result.
            return $"Id: {armamento.Id} DFeItem: {armamento.DfeItem} Tipo: {armamento.Tipo.GetEnumDescription()}"
                + "Número Série: " + armamento.NumeroSerie + " Numero Cano: " + armamento.NumeroCano
                + " Descrição: " + armamento.Descricao;
        }
    }
}

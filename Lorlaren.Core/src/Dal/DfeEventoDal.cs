using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados dos eventos realizados para o DFe.
    /// </summary>
    public sealed class DfeEventoDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através da Ado.</summary>
        private readonly IDfeEventoAdo _IDfeEventoAdo;

        /// <summary>Constante com o nome de origem para a classe de log.</summary>
        public const string TabelaOrigem = "DFe-Evento";

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeEventoDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Other models throw in the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeEventoAdo = new DfeEventoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="evento">Evento a ser inserido ou alterado na base de dados.</param>
        public void Salvar(DfeEvento evento)
        {
            // The previous-record read, the write and the log entry share this transaction.
            _Conexao.StartTransaction();

            //Carrega o registro anterior para o LOG
            DfeEvento anterior = null;
            // Events are keyed by the ChaveEvento string, so the lookup always runs when logging
            // is on. An unknown key yields null and insertion wording.
            if (!_Conexao.DesativarLogs)
                anterior = _IDfeEventoAdo.Carregar(evento.ChaveEvento);

            // Saving after the lookup keeps "[Antes]" equal to the stored values.
            _IDfeEventoAdo.Salvar(evento);

            //Salva o Log
            if (!_Conexao.DesativarLogs)
            {
                string descricao;
                if (anterior == null)
                {
                    descricao = "Inseriu o evento \"" + evento.ChaveEvento + "\"." + Environment.NewLine
                        + LogString(evento);
                }
                else
                {
                    descricao = "Alterou o evento \"" + evento.ChaveEvento + "\"."
                        + Environment.NewLine + "[Antes]" + Environment.NewLine
                        + LogString(anterior) + Environment.NewLine + "[Depois]" + Environment.NewLine
                        + LogString(evento);
                }

                // The event key is a string and cannot go into the numeric Codigo. The log stores
                // 0 and keeps the key only in Descricao.
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null
                        ? TipoOperacaoLog.Inclusao
                        : TipoOperacaoLog.Alteracao,
                    Codigo = 0,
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
        /// <param name="chaveevento">Chave do evento a ser excluído.</param>
        public void Excluir(string chaveevento)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The record is loaded before the delete so its snapshot can be logged. LogString
                // needs a non-null event.
                DfeEvento evento = _IDfeEventoAdo.Carregar(chaveevento);
                if (evento != null)
                {
                    Model.Log log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = 0,
                        Descricao = "Excluiu o evento \"" + evento.ChaveEvento + "\"." + Environment.NewLine
                            + LogString(evento)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs whether or not logging is enabled.
            _IDfeEventoAdo.Excluir(chaveevento);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Monta e retorna a string para log conforme dados passados.
        /// </summary>
        /// <param name="evento">Evento que será utilizado para a montagem da string.</param>
        /// <returns>Retorna a string montada.</returns>
        private string LogString(DfeEvento evento)
        {
            // DataHora is written with the fixed pattern dd/MM/yyyy HH:mm:ss (24-hour clock).
            // ChaveEvento and ChaveDfe are quoted.
            return "Chave: \"" + evento.ChaveEvento + "\" DFe: \"" + evento.ChaveDfe + "\""
                + Environment.NewLine
                + $"Tipo: {evento.TipoEvento} Data e Hora: {evento.DataHora:dd/MM/yyyy HH:mm:ss} Motivo: {evento.Motivo}";
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com a chave do evento passada.
        /// </summary>
        /// <param name="chaveevento">Chave do evento a ser buscado.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeEvento Carregar(string chaveevento)
        {
            return _IDfeEventoAdo.Carregar(chaveevento);
        }

        /// <summary>
        /// Lista todos os eventos para o DFe.
        /// </summary>
        /// <param name="chavedfe">Chave do DFe a ser buscado os eventos.</param>
        /// <returns>Retorna a lista de eventos.</returns>
        public List<DfeEvento> Listar(string chavedfe)
        {
            return _IDfeEventoAdo.Listar(chavedfe);
        }
    }
}

using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados da inutilização do DFe.
    /// </summary>
    public sealed class DfeInutilizacaoDal : ClasseDal
    {
        /// <summary>Constante com o nome de origem para a classe de log.</summary>
        public static string TabelaOrigem = "DFe-Inutilização";

        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeInutilizacaoAdo _IDfeInutilizacaoAdo;

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeInutilizacaoDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Other models throw in the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeInutilizacaoAdo = new DfeInutilizacaoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="inutilizacao">Inutilização a ser inserido ou alterado na base de dados.</param>
        public void Salvar(DfeInutilizacao inutilizacao)
        {
            // The lookup, the write and the log entry share this transaction.
            _Conexao.StartTransaction();

            //Carrega o registro anterior para o LOG
            DfeInutilizacao anterior = null;
            // An Id of zero or less is treated as a new range, so no lookup happens.
            if (inutilizacao.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _IDfeInutilizacaoAdo.Carregar(inutilizacao.Id);

            // Saving after the lookup keeps "[Antes]" equal to the stored values.
            _IDfeInutilizacaoAdo.Salvar(inutilizacao);

            //Salva o Log
            if (!_Conexao.DesativarLogs)
            {
                string descricao;
                if (anterior == null)
                    descricao = $"Inseriu a inutilização Id: {inutilizacao.Id}{Environment.NewLine}{LogString(inutilizacao)}";
                else
                    descricao = $"Alterou a inutilização Id: {anterior.Id}{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(anterior)
                        + "[Depois]" + Environment.NewLine + LogString(inutilizacao);

                // Codigo takes inutilizacao.Id as it stands after the save.
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao
                        : TipoOperacaoLog.Alteracao,
                    Codigo = inutilizacao.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com o id passado.
        /// </summary>
        /// <param name="id">Id da inutilização a ser buscada.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeInutilizacao Carregar(long id)
        {
            return _IDfeInutilizacaoAdo.Carregar(id);
        }

        /// <summary>
        /// Retorna a lista de inutilizações de acordo com os parâmetros passados.
        /// </summary>
        /// <param name="empresa">Parâmetro da empresa que será utilizado na busca.</param>
        /// <param name="modelo">Modelo que será utilizado como parâmetro na busca.</param>
        /// <param name="datai">Data inicial da busca.</param>
        /// <param name="dataf">Data final da busca.</param>
        /// <returns>Retorna a lista das inutilizações.</returns>
        public List<DfeInutilizacao> Listar(Empresa empresa = null, DfeModelo? modelo = null,
            DateTimeOffset? datai = null, DateTimeOffset? dataf = null)
        {
            return _IDfeInutilizacaoAdo.Listar(empresa, modelo, datai, dataf);
        }

        /// <summary>
        /// Monta e retorna a string para log conforme dados passados.
        /// </summary>
        /// <param name="inutilizacao">Inutilização que será utilizado para a montagem da string.</param>
        /// <returns>Retorna a string montada.</returns>
        private string LogString(DfeInutilizacao inutilizacao)
        {
            // For example, IdEmpresa 7 and Serie 1 print as "007" and "001" (D3). Id and the range
            // numbers use N0, so 12345 prints with the current culture's group separator, e.g.
            // "12,345".
            return $"Id: {inutilizacao.Id:N0} Empresa:{inutilizacao.IdEmpresa:D3} Data e Hora: {inutilizacao.DataHora:dd/MM/yyyy HH:mm:ss} Chave de Acesso: {inutilizacao.ChaveAcesso}{Environment.NewLine}" +
                   $"Ano: {inutilizacao.Ano} Modelo: {inutilizacao.Modelo.GetEnumDescription()} Série: {inutilizacao.Serie:D3} Número inicial: {inutilizacao.NumeroInicial:N0}" +
                   $"Número final: {inutilizacao.NumeroFinal:N0}{Environment.NewLine}Justificativa: \"{inutilizacao.Justificativa}\"";
        }
    }
}

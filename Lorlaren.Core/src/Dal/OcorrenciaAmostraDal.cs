/*
 * Wraps a PostgreSQL Ado implementation for sample occurrences and adds audit logging around its
 * writes. Salvar, Excluir and AlterarStatus each start a transaction on the shared Conexao, read
 * the current row when logs are on, call the Ado, write a Log through LogDal on the same
 * connection, and commit only when InTransaction is true. AlterarStatus also updates the shortage
 * flag through ProdutoAmostraEmpresaDal for shortage-type occurrences. Carregar and Listar return
 * Ado data as is, unless the load type is Completa; then CarregarDependencias replaces the
 * referenced objects with loaded ones.
 */
using System;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Tools;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class OcorrenciaAmostraDal : ClasseDal
    {
        #region Private fields

        /// <summary>
        /// Origem value written on every Log this class creates, in Salvar, Excluir and
        /// AlterarStatus alike.
        /// </summary>
        public const string TabelaOrigem = "Ocorrência-Amostra";

        /// <summary>
        /// Set once by the constructor and used by every public method.
        /// </summary>
        private IOcorrenciaAmostraAdo _IOcorrenciaAmostraAdo;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Construtor da classe OcorrenciaAmostraDal
        /// </summary>
        /// <param name="conexao">Conexão com o database</param>
        public OcorrenciaAmostraDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is handled; any other database model throws at construction, so
            // an instance never exists without an Ado.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IOcorrenciaAmostraAdo = new OcorrenciaAmostraAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Salva uma nova Ocorrência-Amostra ou atualiza os dados de uma Ocorrência-Amostra já registrada no database
        /// </summary>
        /// <param name="ocorrencia">Ocorrência-Amostra a ser salva ou atualizada</param>
        public void Salvar(OcorrenciaAmostra ocorrencia)
        {
            // The transaction is opened before the prior-state read, so the read, the write and
            // the log entry all run inside it.
            _Conexao.StartTransaction();

            OcorrenciaAmostra oldOcorrencia = null;
            // The old row is only loaded for an existing Id with logs on. An Id of 0 or a row that
            // is not found leaves oldOcorrencia null, and the entry is logged as an insertion.
            // Example: Id 0 gives Inclusao; Id 15 found in the database gives Alteracao with
            // [Antes] and [Depois] blocks.
            if (ocorrencia.Id > 0 && !_Conexao.DesativarLogs)
                oldOcorrencia = _IOcorrenciaAmostraAdo.Carregar(ocorrencia.Id);

            // The description is built after this call, so the Id that is logged for an insert is
            // whatever Id the Ado leaves on the object.
            _IOcorrenciaAmostraAdo.Salvar(ocorrencia);


            if (!_Conexao.DesativarLogs)
            {
                string description;
                if (oldOcorrencia == null)
                    description = string.Format("Inseriu a ocorrência de amostra ID {0}.{1}{2}", ocorrencia.Id, Environment.NewLine, LogString(ocorrencia));
                else
                    description = string.Format("Alterou a ocorrência de amostra ID {0}.{1}", oldOcorrencia.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + LogString(oldOcorrencia) + Environment.NewLine +
                                    "[Depois]" + Environment.NewLine + LogString(ocorrencia);

                // Codigo holds the occurrence Id and Codigo2 the sample product Id, so Amostra
                // must be non-null whenever logging is on.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = oldOcorrencia == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = ocorrencia.Id,
                    Codigo2 = ocorrencia.Amostra.Id,
                    Descricao = description
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The commit depends on the base class flag. There is no try/catch here, so an
            // exception from the Ado or from LogDal leaves the open transaction to the caller.
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Exclui uma Ocorrência-Amostra do database
        /// </summary>
        /// <param name="id">Id da Ocorrência-Amostra a ser excluída</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            // The row is read and logged before the delete, because nothing could be read once the
            // row is gone. If the Id is not found, nothing is logged, but the Ado delete still
            // runs.
            if (!_Conexao.DesativarLogs)
            {
                OcorrenciaAmostra ocorrencia = _IOcorrenciaAmostraAdo.Carregar(id);
                if (ocorrencia != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = ocorrencia.Id,
                        Codigo2 = ocorrencia.Amostra.Id,
                        Descricao = string.Format("Excluiu a ocorrência de amostra Id: {0}{1}{2}", ocorrencia.Id, Environment.NewLine, LogString(ocorrencia))
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IOcorrenciaAmostraAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Alterar o status da ocorrência
        /// </summary>
        /// <param name="id">Id da ocorrência</param>
        /// <param name="status">Novo status</param>
        /// <param name="usuario">Usuário que está alterando</param>
        public void AlterarStatus(long id, OcorrenciaAmostraStatus status, Usuario usuario)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The old status is read before the change, so the message can show both values,
                // as in de "Aberto" para "Resolvido".
                OcorrenciaAmostra ocorrencia = _IOcorrenciaAmostraAdo.Carregar(id);
                if (ocorrencia != null)
                {
                    string description = string.Format("Alterou o status da ocorrência de amostra Id: {0} de \"{1}\" para \"{2}\"", ocorrencia.Id, Funcoes.GetEnumDescription(ocorrencia.Status), Funcoes.GetEnumDescription(status));
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.AlterarStatus,
                        Codigo = ocorrencia.Id,
                        Codigo2 = ocorrencia.Amostra.Id,
                        Descricao = description
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IOcorrenciaAmostraAdo.AlterarStatus(id, status, usuario);

            //Atualiza o status das amostras com falta
            OcorrenciaAmostra ocorrenciaAmostra = _IOcorrenciaAmostraAdo.Carregar(id);
            // The row is reloaded after the change whether logs are on or off. Only Falta
            // occurrences touch the shortage flag. Resolvido clears it and Aberto marks it with
            // the occurrence Quantidade. Any other status leaves it unchanged.
            if (ocorrenciaAmostra != null && ocorrenciaAmostra.Tipo == OcorrenciaAmostraTipo.Falta)
            {
                ProdutoAmostraEmpresaDal produtoAmostraEmpresaDal = new ProdutoAmostraEmpresaDal(_Conexao);
                if (status == OcorrenciaAmostraStatus.Resolvido)
                    produtoAmostraEmpresaDal.LimparFalta(ocorrenciaAmostra.Amostra, ocorrenciaAmostra.Empresa);
                else if (status == OcorrenciaAmostraStatus.Aberto)
                    produtoAmostraEmpresaDal.MarcarFalta(ocorrenciaAmostra.Amostra, ocorrenciaAmostra.Empresa, ocorrenciaAmostra.Quantidade);
            }

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados de uma Ocorrência-Amostra
        /// </summary>
        /// <param name="id">Id da Ocorrência-Amostra a ser carregada</param>
        /// <param name="carga">Tipo de carregamento da Ocorrência-Amostra</param>
        /// <returns>Dados da Ocorrência-Amostra</returns>
        public OcorrenciaAmostra Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            // The default load type is Completa. Any other value returns the Ado object with its
            // references unresolved.
            OcorrenciaAmostra ocorrencia = _IOcorrenciaAmostraAdo.Carregar(id);
            if (ocorrencia != null && carga == CargaBusca.Completa)
            {
                CarregarDependencias(ocorrencia);
            }

            return ocorrencia;
        }

        /// <summary>
        /// Lista as Ocorrências-Amostra com base em seus parâmetros
        /// </summary>
        /// <param name="empresa">Empresa</param>
        /// <param name="datai">Data inicial</param>
        /// <param name="dataf">Data final</param>
        /// <param name="status">Status</param>
        /// <param name="tipo">Tipo</param>
        /// <param name="amostra">Produto</param>
        /// <param name="observacao">Observação</param>
        /// <param name="carga">Tipo de carregamento</param>
        /// <returns>Lista das Ocorrências-Amostra encontradas</returns>
        public List<OcorrenciaAmostra> Listar(Empresa empresa = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null,
                                          OcorrenciaAmostraStatus? status = null, OcorrenciaAmostraTipo? tipo = null,
                                          Produto amostra = null, string observacao = null, CargaBusca carga = CargaBusca.Grade)
        {
            // The default load type here is Grade. With Completa, each item costs two to four
            // extra loads, one each for Amostra and Empresa and one per user set.
            List<OcorrenciaAmostra> ocorrenciaAmostraList = _IOcorrenciaAmostraAdo.Listar(empresa, datai, dataf, status, tipo, amostra, observacao, carga);

            if (carga == CargaBusca.Completa)
            {
                foreach (OcorrenciaAmostra ocorrencia in ocorrenciaAmostraList)
                {
                    CarregarDependencias(ocorrencia);
                }
            }
            return ocorrenciaAmostraList;
        }

        /// <summary>
        /// Amostra and Empresa are always reloaded, so the Ado must fill their Ids. The users are
        /// reloaded only when their Id is above zero. A null user makes the ?. comparison false, so
        /// a null or 0-Id user is kept as it came.
        /// </summary>
        private void CarregarDependencias(OcorrenciaAmostra ocorrencia)
        {
            ocorrencia.Amostra = new ProdutoDal(_Conexao).Carregar(ocorrencia.Amostra.Id, CargaBusca.Simples);
            ocorrencia.Empresa = new EmpresaDal(_Conexao).Carregar(ocorrencia.Empresa.Id, CargaBusca.Simples);
            if (ocorrencia.Usuario?.Id > 0)
            {
                ocorrencia.Usuario = new UsuarioDal(_Conexao).Carregar(ocorrencia.Usuario.Id, CargaBusca.Simples);
            }
            if (ocorrencia.UsuarioConclusao?.Id > 0)
            {
                ocorrencia.UsuarioConclusao = new UsuarioDal(_Conexao).Carregar(ocorrencia.UsuarioConclusao.Id, CargaBusca.Simples);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Converte os dados de um OcorrenciaAmostra para exibição no log
        /// </summary>
        /// <param name="ocorrencia">OcorrenciaAmostra a ser convertido</param>
        /// <returns>Dados do OcorrenciaAmostra formatados para exibição no log</returns>
        private string LogString(OcorrenciaAmostra ocorrencia)
        {
            // Amostra and Empresa appear by Id only. Dates use the dd/MM/yyyy HH:mm:ss pattern. N0
            // rounds the quantity to a whole number and groups it by the current culture, so 1500
            // shows as 1,500 or 1.500. A missing conclusion date prints as "-".
            return string.Format("Id: {0} Amostra: {1} Empresa: {2}{3}", ocorrencia.Id, ocorrencia.Amostra.Id, ocorrencia.Empresa.Id, Environment.NewLine) +
                   string.Format("Data e Hora: {0:dd/MM/yyyy HH:mm:ss} Status: {1} Tipo: {2}{3}", ocorrencia.DataHora, Funcoes.GetEnumDescription(ocorrencia.Status), Funcoes.GetEnumDescription(ocorrencia.Tipo), Environment.NewLine) +
                   string.Format("Quantidade: {0:N0}{1}", ocorrencia.Quantidade, Environment.NewLine) +
                   "Conclusão: " + (ocorrencia.DataHoraConclusao.HasValue ? ocorrencia.DataHoraConclusao.Value.ToString("dd/MM/yyyy HH:mm:ss") : "-") + Environment.NewLine +
                   "Observação: " + ocorrencia.Observacao;
        }

        #endregion Private methods
    }
}

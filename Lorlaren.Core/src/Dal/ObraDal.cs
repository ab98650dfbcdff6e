using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for Obra records, their client, address city and phones. Each change writes an
    /// audit Log in the same transaction unless DesativarLogs is set, and the log's Codigo is
    /// always the Obra Id.
    /// </summary>
    public sealed class ObraDal : ClasseDal
    {
        #region Private fields

        public const string TabelaOrigem = "Obra";

        private readonly IObraAdo _IObraAdo;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Construtor de ObraDal
        /// </summary>
        /// <param name="conexao">Conexão com o database</param>
        public ObraDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL is implemented. Other database models throw as soon as the class is
            // constructed.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IObraAdo = new ObraAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Salva uma nova obra ou atualiza os dados de uma obra já registrada no database
        /// </summary>
        /// <param name="obra">obra a ser salva ou atualizada</param>
        public void Salvar(Obra obra)
        {
            _Conexao.StartTransaction();

            // The previous state is read before saving so the log can hold both [Antes] and
            // [Depois]. With Id 0 or logging disabled no read happens and the save is logged as an
            // insertion.
            Obra oldObra = null;
            if (obra.Id > 0 && !_Conexao.DesativarLogs)
                oldObra = _IObraAdo.Carregar(obra.Id);

            _IObraAdo.Salvar(obra);

            if (!_Conexao.DesativarLogs)
            {
                string description;
                // The insertion/change choice follows the lookup result: an Id above zero that no
                // longer exists in storage is logged as an insertion.
                if (oldObra == null)
                    description = string.Format("Inseriu a obra ID {0}.{1}{2}", obra.Id, Environment.NewLine, LogString(obra));
                else
                    description = string.Format("Alterou a obra Id: {0}{1}", oldObra.Id, Environment.NewLine) +
                                      "[Antes]" + Environment.NewLine + LogString(oldObra) + Environment.NewLine +
                                      "[Depois]" + Environment.NewLine + LogString(obra);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = oldObra == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = obra.Id,
                    Descricao = description
                };
                new LogDal(_Conexao).Salvar(log);
            }


            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Exclui uma Obra do database
        /// </summary>
        /// <param name="id">Id da Obra a ser excluída</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();


            // This is the full Carregar, and it runs even with logging off. It replaces Pessoa and
            // Endereco.Cidade through their own DAL loads, which LogString then reads. When no
            // Obra is found, no log is written but the delete still runs.
            Obra obra = Carregar(id);

            if (obra != null && !_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = obra.Id,
                    Descricao = string.Format("Excluiu a obra Id: {0}{1}", obra.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + LogString(obra)
                };
                new LogDal(_Conexao).Salvar(log);
            }


            _IObraAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Altera o cliente de uma Obra
        /// </summary>
        /// <param name="obra">Obra a ser alterada</param>
        public void AlterarPessoaObra(Obra obra)
        {
            _Conexao.StartTransaction();

            // The log is written before the client change and reads obra.Pessoa.Id, so Pessoa must
            // be set on the argument even when only the Obra Id is used by the change.
            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = obra.Id,
                    Descricao = string.Format("Alterou para o cliente Id: {0} a obra Id: {1}", obra.Pessoa.Id, obra.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IObraAdo.AlterarPessoaObra(obra);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Altera o cliente de todos os crms de uma Obra
        /// </summary>
        /// <param name="obra">Obra a ser alterada</param>
        public void AlterarPessoaObraCrm(Obra obra)
        {
            _Conexao.StartTransaction();

            // Same shape as AlterarPessoaObra. Only the description and the ADO call differ, and
            // the change here applies to every CRM linked to the Obra.
            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = obra.Id,
                    Descricao = string.Format("Alterou para o cliente Id: {0} todos os crms ligados a obra Id: {1}", obra.Pessoa.Id, obra.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IObraAdo.AlterarPessoaObraCrm(obra);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Marca uma Obra como encerrada
        /// </summary>
        /// <param name="obra">Obra a ser encerrada</param>
        public void Concluir(Obra obra)
        {
            _Conexao.StartTransaction();

            // The log entry precedes the ADO call, so both are committed together or not at all.
            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = obra.Id,
                    Descricao = string.Format("Marcou como concluído a obra Id: {0}", obra.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IObraAdo.Concluir(obra);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados de uma Obra
        /// </summary>
        /// <param name="id">Id da Obra a ser carregada</param>
        /// <returns>Dados da Obra</returns>
        public Obra Carregar(long id)
        {
            // Pessoa, Endereco and Endereco.Cidade from the ADO must each be non-null with an Id.
            // Each is then replaced by a separate query, and Telefones comes from ObraTelefoneDal.
            Obra obra = _IObraAdo.Carregar(id);
            if (obra != null)
            {
                obra.Pessoa = new PessoaDal(_Conexao).Carregar(obra.Pessoa.Id, CargaBusca.Completa);
                obra.Telefones = new ObraTelefoneDal(_Conexao).Listar(obra);
                obra.Endereco.Cidade = new CidadeDal(_Conexao).Carregar(obra.Endereco.Cidade.Id);
            }

            return obra;
        }

        /// <summary>
        /// Lista as Obras com base em seus parâmetros
        /// </summary>
        /// <param name="nome">Nome</param>
        /// <param name="pessoa">Pessoa</param>
        /// <param name="cidade">Cidade</param>
        /// <param name="empresa">Empresa</param>
        /// <param name="concluido">Concluído</param>
        /// <param name="carga">Tipo de carregamento</param>
        /// <returns>Lista das Obras encontradas</returns>
        public List<Obra> Listar(string nome = null, Pessoa pessoa = null, Cidade cidade = null, Empresa empresa = null,
                                 bool? concluido = null, CargaBusca carga = CargaBusca.Simples)
        {
            List<Obra> obras = _IObraAdo.Listar(nome, pessoa, cidade, empresa, concluido, carga);

            // Only Completa triggers per-item loads: three extra queries per Obra, so 50 obras
            // cost 150 more loads.
            if (obras != null && carga == CargaBusca.Completa)
            {
                foreach (Obra obra in obras)
                {
                    obra.Pessoa = new PessoaDal(_Conexao).Carregar(obra.Pessoa.Id, CargaBusca.Completa);
                    obra.Endereco.Cidade = new CidadeDal(_Conexao).Carregar(obra.Endereco.Cidade.Id);
                    obra.Telefones = new ObraTelefoneDal(_Conexao).Listar(obra);
                }
            }

            return obras;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Converte os dados de uma Obra para exibição no log
        /// </summary>
        /// <param name="obra">Obra a ser convertida</param>
        /// <returns>Dados da Obra formatados para exibição no log</returns>
        private string LogString(Obra obra)
        {
            // The city is logged by Id only. Pessoa.RazaoSocial is read from whatever Pessoa the
            // given Obra holds, so in Salvar it reflects the caller's object.
            return string.Format("Id: {0} Nome: {1} Pessoa: {2} Observação: {3}", obra.Id, obra.Nome, obra.Pessoa.RazaoSocial, obra.Observacao) +
                   "Logradouro: " + obra.Endereco.Logradouro + " Número: " + obra.Endereco.Numero + " Complemento: " + obra.Endereco.Complemento +
                   string.Format("Ponto Referencia: {0} Cep: {1} Bairro: {2} Cidade: {3}", obra.Endereco.PontoReferencia, obra.Endereco.Cep, obra.Endereco.Bairro, obra.Endereco.Cidade.Id);
        }

        #endregion Private methods
    }
}

/*
 * Reads and writes authorised persons through a PostgreSQL ADO object chosen in the constructor,
 * and records each insert, change and delete in the audit log. Salvar and Excluir take the same
 * steps in order. They open a transaction on the shared Conexao and load the stored row so its old
 * values can be logged. They then write through the ADO object, save a Log through a LogDal on the
 * same connection unless DesativarLogs is set, and commit when InTransaction holds. Carregar fills
 * the responsible Pessoa from PessoaDal, while Listar reuses the Pessoa the caller passed.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Access to people authorised to act for a customer, with every change written to the audit
    /// log.
    /// </summary>
    public sealed class PessoaAutorizadoDal : ClasseDal
    {
        public const string TabelaOrigem = "Pessoa-Autorizado";

        /// <summary>
        /// Set once by the constructor; every read and write in this class goes through it.
        /// </summary>
        private IPessoaAutorizadoAdo _IPessoaAutorizadoAdo;

        public PessoaAutorizadoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaAutorizadoAdo = new PessoaAutorizadoAdoPg(_Conexao);
                    break;
                // Any database model other than PostgreSQL throws NotSupportedException.
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// An Id of zero or less is treated as new and nothing is read first. With logs disabled
        /// the prior read is skipped as well, since antigo is only used to build the log text.
        /// </summary>
        public void Salvar(PessoaAutorizado pessoa)
        {
            _Conexao.StartTransaction();

            PessoaAutorizado antigo = null;
            // Reads the stored row before saving so the log can show the before and after values.
            if (pessoa.Id > 0 && !_Conexao.DesativarLogs)
            {
                antigo = _IPessoaAutorizadoAdo.Carregar(pessoa.Id);
            }

            _IPessoaAutorizadoAdo.Salvar(pessoa);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                // An Id above zero with no stored row also lands here and is logged as Inclusao.
                if (antigo == null)
                {
                    // pessoa.Id is read after the ADO save, so the log shows the Id the object
                    // holds once saved.
                    descricao = $"Inseriu a pessoa autorizado ID {pessoa.Id}.{Environment.NewLine}{LogString(pessoa)}";
                }
                else
                {
                    descricao = $"Alterou a pessoa autorizado ID {antigo.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(antigo)}{Environment.NewLine}" +
                        $"[Depois]{Environment.NewLine}{LogString(pessoa)}";
                }

                // Codigo is the authorised person's own Id; this entry sets no Codigo2.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = pessoa.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit is called here only when the inherited InTransaction flag is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The stored row is loaded before the delete so its contents can go into the log;
                // LogString reads autorizado.Pessoa.RazaoSocial.
                PessoaAutorizado autorizado = _IPessoaAutorizadoAdo.Carregar(id);

                if (autorizado != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = autorizado.Id,
                        Descricao = $"Excluiu a pessoa autorizado ID {autorizado.Id}.{Environment.NewLine}" +
                            $"[Antes]{Environment.NewLine}{LogString(autorizado)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IPessoaAutorizadoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// When no row matches, the ADO result is returned untouched; the Pessoa stub is replaced
        /// only when its Id is above zero.
        /// </summary>
        public PessoaAutorizado Carregar(long id)
        {
            PessoaAutorizado autorizado = _IPessoaAutorizadoAdo.Carregar(id);
            if(autorizado != null)
            {
                if (autorizado.Pessoa?.Id > 0)
                {
                    // Unlike the other loaders here, the responsible person is loaded in full
                    // (Completa).
                    autorizado.Pessoa = new PessoaDal(_Conexao).Carregar(autorizado.Pessoa.Id, CargaBusca.Completa);
                }
            }
            return autorizado;
        }

        /// <summary>
        /// pessoa serves both as the filter handed to the ADO query and as the value assigned to
        /// every returned row.
        /// </summary>
        public List<PessoaAutorizado> Listar(Pessoa pessoa, string nome = null)
        {
            List<PessoaAutorizado> autorizados = _IPessoaAutorizadoAdo.Listar(pessoa, nome);

            // Each row gets the same Pessoa instance the caller passed in; nothing is loaded from
            // the database.
            foreach (PessoaAutorizado autorizado in autorizados)
            {
                autorizado.Pessoa = pessoa;
            }

            return autorizados;
        }
        /// <summary>
        /// Inicio and Fim have no format string, so their text follows the current culture.
        /// autorizado.Pessoa must be non-null; in Salvar that is the caller's object, not one
        /// loaded here.
        /// </summary>
        private string LogString(PessoaAutorizado autorizado)
        {
            return $"Id: {autorizado.Id} Pessoa responsável: {autorizado.Pessoa.RazaoSocial} Pessoa Autorizada Nome: {autorizado.Nome} Cpf: {autorizado.Cpf}" +
                $"Inicio da Autorização: {autorizado.Inicio} Fim da Autorização: {autorizado.Fim} Telefone: {autorizado.Telefone} Observação: {autorizado.Observacao}";
        }
    }
}

/*
 * Reads and writes a person's contacts through a PostgreSQL ADO object chosen in the constructor.
 * Salvar and Excluir start a transaction on the shared Conexao and load the stored contact so its
 * prior values reach the log. They then write through the ADO object, save a Log via LogDal on the
 * same connection unless DesativarLogs is set, and commit when InTransaction is true. Carregar and
 * Listar return the ADO results as they are.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Access to customer contacts, with inserts, changes and deletes written to the audit log.
    /// </summary>
    public sealed class PessoaContatoDal : ClasseDal
    {
        public const string TabelaOrigem = "Pessoa-Contato";

        /// <summary>
        /// Set once by the constructor; every method here delegates to it.
        /// </summary>
        private IPessoaContatoAdo _IPessoaContatoAdo;

        public PessoaContatoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaContatoAdo = new PessoaContatoAdoPg(_Conexao);
                    break;
                // Any database model other than PostgreSQL throws NotSupportedException.
                default: throw new NotSupportedException();
            }
        }

        public void Salvar(PessoaContato contato)
        {
            _Conexao.StartTransaction();

            PessoaContato antigo = null;
            // An Id of zero or less means a new contact, so nothing is read; with logs disabled
            // the read is skipped too, as antigo only feeds the log.
            if (contato.Id > 0 && !_Conexao.DesativarLogs)
            {
                antigo = _IPessoaContatoAdo.Carregar(contato.Id);
            }

            _IPessoaContatoAdo.Salvar(contato);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                // A positive Id with no stored row is also logged as Inclusao.
                if (antigo == null)
                {
                    // contato.Id is read after the save, so the text carries the Id the object
                    // holds once saved.
                    descricao = $"Inseriu a pessoa-contato Id: {contato.Id}{Environment.NewLine}" +
                        $"{LogString(contato)}";
                }
                else
                {
                    descricao = $"Alterou a pessoa-contato Id: {antigo.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(antigo)}{Environment.NewLine}" +
                        $"[Depois]{Environment.NewLine}{LogString(contato)}";
                }

                // Codigo holds the contact's own Id; no Codigo2 is set.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = contato.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit is called only when the inherited InTransaction flag is true.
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
                // Loaded before the delete so its values go into the log.
                PessoaContato antigo = _IPessoaContatoAdo.Carregar(id);

                if (antigo != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = antigo.Id,
                        Descricao = $"Excluiu a pessoa-contato Id: {antigo.Id}{Environment.NewLine}" +
                            $"[Antes]{Environment.NewLine}{LogString(antigo)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IPessoaContatoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Passes through without loading references, so Parceiro is only what the stored row
        /// provides.
        /// </summary>
        public PessoaContato Carregar(long id)
        {
            return _IPessoaContatoAdo.Carregar(id);
        }

        /// <summary>
        /// Filters by the given person and returns the list as the ADO object builds it, with no
        /// extra loads.
        /// </summary>
        public List<PessoaContato> Listar(Pessoa pessoa)
        {
            return _IPessoaContatoAdo.Listar(pessoa);
        }

        /// <summary>
        /// The result is typed object but is only used inside string interpolation. Data is printed
        /// as day, month and year with no time part, and the Tipo text comes from
        /// GetEnumDescription.
        /// </summary>
        private object LogString(PessoaContato contato)
        {
            // Requires contato.Parceiro to be non-null, because its RazaoSocial is printed.
            return $"Id: {contato.Id} Pessoa: {contato.Parceiro.RazaoSocial} Tipo: {contato.Tipo.GetEnumDescription()}" +
                $"Has Brinde: {(contato.HasBrinde ? "Sim" : "Não")} Data: {contato.Data:dd/MM/yyyy} Observação: {contato.Observacao}";
        }
    }
}

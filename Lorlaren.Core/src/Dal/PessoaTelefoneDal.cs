using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de acesso a dados da tabela «Pessoa-Telefone»
    /// </summary>
    [Serializable]
    public sealed class PessoaTelefoneDal : ClasseDal
    {
        #region Atributos

        private IPessoaTelefoneAdo _IPessoaTelefoneAdo;

        /// <summary>
        /// Nome da tabela origem para efeito logs
        /// </summary>
        public const string TabelaOrigem = "Pessoa-Telefone";

        #endregion Atributos

        /// <summary>
        /// Construtor padrão
        /// </summary>
        /// <param name="conexao">Conexão com o banco de dados <see cref="Conexao"/></param>
        public PessoaTelefoneDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaTelefoneAdo = new PessoaTelefoneAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        #region Métodos públicos

        /// <summary>
        /// Salva o telefone da pessoa no banco de dados
        /// </summary>
        /// <param name="pessoa">Objeto <see cref="Model.Pessoa"/></param>
        /// <param name="fone">Objeto <see cref="Model.Telefone"/></param>
        public void Salvar(Pessoa pessoa, Telefone fone)
        {
            Telefone antes = null;

            // An Id of 0 or less means a new phone, and the entry is logged as an insert.
            if (fone.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _IPessoaTelefoneAdo.Carregar(fone.Id);
            }

            // The save comes before the log so that on insert fone.Id holds whatever the save left
            // on the object. pessoa supplies the owner for the save and for the log text.
            _IPessoaTelefoneAdo.Salvar(pessoa, fone);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (antes == null)
                {
                    descricao = $"Inseriu o telefone de {fone.Nome} (Id: {fone.Id}) de {pessoa.RazaoSocial} (Id: {pessoa.Id}){Environment.NewLine}" +
                                $"Nome: \"{fone.Nome} - Número: \"{fone.Numero}\" (Id: {fone.Id})";
                }
                else
                {
                    descricao = $"Alterou o telefone {antes.Nome} (Id: {antes.Id}) de {pessoa.RazaoSocial} (Id: {pessoa.Id}){Environment.NewLine}" +
                                $"[Antes]{Environment.NewLine}Nome: \"{antes.Nome} - Número: \"{antes.Numero}\" (Id: {antes.Id}){Environment.NewLine}" +
                                $"[Depois]{Environment.NewLine}Nome: \"{fone.Nome} - Número: \"{fone.Numero}\" (Id: {fone.Id})";
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = fone.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

        }

        /// <summary>
        /// Exclui o telefone da pessoa
        /// </summary>
        /// <param name="pessoa">Objeto <see cref="Model.Pessoa"/></param>
        /// <param name="id">Id do telefone</param>
        public void Excluir(Pessoa pessoa, long id)
        {
            if (!_Conexao.DesativarLogs)
            {
                // A missing phone writes no log entry, but the delete below still runs.
                Telefone telefone = _IPessoaTelefoneAdo.Carregar(id);

                if (telefone != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = telefone.Id,
                        Descricao = $"Excluiu o telefone {telefone.Nome} (Id: {telefone.Id}) de {pessoa.RazaoSocial} (Id: {pessoa.Id})",
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IPessoaTelefoneAdo.Excluir(id);
        }

        /// <summary>
        /// Carregar o telefone da pessoa
        /// </summary>
        /// <param name="id">Id do telefone</param>
        public Telefone Carregar(long id)
        {
            return _IPessoaTelefoneAdo.Carregar(id);
        }

        /// <summary>
        /// Lista todos os telefones de uma pessoa
        /// </summary>
        /// <param name="pessoa">Objeto <see cref="Model.Pessoa"/></param>
        public List<Telefone> Listar(Pessoa pessoa)
        {
            return _IPessoaTelefoneAdo.Listar(pessoa);
        }

        #endregion Métodos públicos
    }
}

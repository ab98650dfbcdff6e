using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de acesso a dados da tabela «Pessoa-Foto»
    /// </summary>
    [Serializable]
    public sealed class PessoaFotoDal : ClasseDal
    {
        #region Atributos

        private IPessoaFotoAdo _IPessoaFotoAdo;

        /// <summary>
        /// Nome da tabela origem para efeito logs
        /// </summary>
        public const string TabelaOrigem = "Pessoa-Foto";

        #endregion Atributos

        /// <summary>
        /// Construtor padrão
        /// </summary>
        /// <param name="conexao">Conexão com o banco de dados <see cref="Conexao"/></param>
        public PessoaFotoDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL is supported, and any other model throws NotImplementedException.
            _IPessoaFotoAdo = _Conexao.Configuracao.ModeloDatabase switch
            {
                ModeloDatabase.AdoPostgreSQL => new PessoaFotoAdoPg(_Conexao),
                _ => throw new NotImplementedException(),
            };
        }

        #region Métodos públicos

        /// <summary>
        /// Salva a foto da pessoa no banco de dados
        /// </summary>
        /// <param name="foto">Objeto <see cref="Model.PessoaFoto"/></param>
        public void Salvar(PessoaFoto foto)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Photos are keyed by the person's Id, one per person, so the lookup decides
                // between insert and alteration using PessoaId.
                PessoaFoto antes = _IPessoaFotoAdo.Carregar(foto.PessoaId);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = foto.PessoaId,
                    Descricao = antes == null ? $"Adicionou foto à pessoa {foto.PessoaId:N0}" : $"Alterou foto da pessoa {foto.PessoaId:N0}"
                };

                new LogDal(_Conexao).Salvar(log);
            }

            _IPessoaFotoAdo.Salvar(foto);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Exclui a foto da pessoa
        /// </summary>
        /// <param name="id">Id da pessoa</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // With logs on, a person without a photo returns here with no delete. With logs
                // off, the delete below runs regardless.
                if (_IPessoaFotoAdo.Carregar(id) == null)
                {
                    if (InTransaction)
                    {
                        _Conexao.Commit();
                    }

                    return;
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = id,
                    Descricao = $"Excluiu foto da pessoa {id:N0}",
                };

                new LogDal(_Conexao).Salvar(log);
            }

            _IPessoaFotoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Carrega a foto da pessoa
        /// </summary>
        /// <param name="id">Id da pessoa</param>
        public PessoaFoto Carregar(long id)
        {
            return _IPessoaFotoAdo.Carregar(id);
        }

        #endregion Métodos públicos
    }
}

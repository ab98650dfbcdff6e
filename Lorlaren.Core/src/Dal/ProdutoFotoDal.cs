/*
 * Wraps the Postgres photo Ado with logging. Salvar and Excluir each start a transaction on the
 * shared Conexao, read the stored photo to choose the Log row's Operacao and text, write that Log
 * through LogDal, then call the Ado and commit when InTransaction holds. Carregar and Listar pass
 * straight through to the Ado with no related objects loaded.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for product photos. The log row is written before the photo itself.
    /// </summary>
    public sealed class ProdutoFotoDal : ClasseDal
    {
        public const string TabelaOrigem = "Produto-Foto";

        IProdutoFotoAdo _IProdutoFotoAdo;
        /// <summary>
        /// Any ModeloDatabase other than AdoPostgreSQL throws NotImplementedException, so the
        /// object is never built without an Ado.
        /// </summary>
        public ProdutoFotoDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IProdutoFotoAdo = new ProdutoFotoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }
        public void Salvar(ProdutoFoto foto)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // Operacao is an insertion when no stored photo has foto.Id, and an update
                // otherwise.
                var fotoAtual = _IProdutoFotoAdo.Carregar(foto.Id);

                // Codigo2 takes foto.Id as it stands before the Ado save, not any Id the save may
                // assign. N0 writes ProdutoId with group separators, so 12345 shows as "12,345"
                // under en-US.
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (fotoAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
                    Codigo = foto.ProdutoId,
                    Codigo2 = foto.Id,
                    Descricao = fotoAtual == null
                        ? $"Adicionou uma foto ao produto {foto.ProdutoId:N0}"
                        : $"Alterou a foto #{fotoAtual.Id} do produto {fotoAtual.ProdutoId:N0}"
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // With logs off, the save runs without the prior read.
            _IProdutoFotoAdo.Salvar(foto);
            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // With logs enabled, a missing photo ends the call here and the Ado delete is not
                // reached.
                var fotoAtual = _IProdutoFotoAdo.Carregar(id);
                if (fotoAtual == null)
                {
                    // The early return commits the transaction started above, under the same check
                    // as the normal end of the method.
                    if (InTransaction)
                        _Conexao.Commit();
                    return;
                }

                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = fotoAtual.ProdutoId,
                    Codigo2 = id,
                    Descricao = $"Excluiu a foto #{fotoAtual.Id} do produto {fotoAtual.ProdutoId:N0}"
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // With logs off, the delete runs for the id without first checking that a photo
            // exists.
            _IProdutoFotoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }
        public ProdutoFoto Carregar(long id)
        {
            return _IProdutoFotoAdo.Carregar(id);
        }
        public List<ProdutoFoto> Listar(Produto produto)
        {
            return _IProdutoFotoAdo.Listar(produto);
        }
    }
}

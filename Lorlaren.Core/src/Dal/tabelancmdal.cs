/*
 * Thin pass-through over an ITabelaNcmAdo chosen from the connection's database model; unlike
 * SimilaridadeDal or TabelaCfopDal, it opens no transaction and writes no audit Log.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class TabelaNcmDal : ClasseDal
    {
        private ITabelaNcmAdo _ITabelaNcmAdo;

        public TabelaNcmDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is supported; other models throw NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaNcmAdo = new TabelaNcmAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(TabelaNcm tabela)
        {
            _ITabelaNcmAdo.Salvar(tabela);
        }

        /// <summary>
        /// Takes only a UnidadeFederativa, which is passed straight to the Ado layer.
        /// </summary>
        public void Excluir(UnidadeFederativa uf)
        {
            _ITabelaNcmAdo.Excluir(uf);
        }

        /// <summary>
        /// Rows are looked up by UF plus NCM number.
        /// </summary>
        public TabelaNcm Carregar(UnidadeFederativa uf, string numero)
        {
            return _ITabelaNcmAdo.Carregar(uf, numero);
        }

        public List<TabelaNcm> Listar(UnidadeFederativa uf, string nome)
        {
            return _ITabelaNcmAdo.Listar(uf, nome);
        }
    }
}

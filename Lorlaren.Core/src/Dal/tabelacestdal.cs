using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Read-only CEST lookups. This class never saves, deletes or writes logs.
    /// </summary>
    public sealed class TabelaCestDal : ClasseDal
    {
        private ITabelaCestAdo _ITabelaCestAdo;

        public TabelaCestDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaCestAdo = new TabelaCestAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public List<TabelaCest> ListarPeloCest(string cest)
        {
            return _ITabelaCestAdo.ListarPeloCest(cest);
        }

        /// <summary>
        /// Widens the NCM match step by step and returns the first non-empty result. Example: for
        /// "22021000" it tries "22021000", then "220210%", then "2202%". If all three find nothing,
        /// it returns an empty list, never null.
        /// </summary>
        public List<TabelaCest> BuscarPeloNcm(string ncm)
        {
            //Faz a primeira busca usando o ncm normal
            var retorno = _ITabelaCestAdo.ListarPeloNcm(ncm);
            if (retorno.Any()) return retorno;

            //Caso não ache nenhum corresponde busca usando até os 6 primeiros digitos.
            retorno = _ITabelaCestAdo.ListarPeloNcm(Funcoes.LimitarString(ncm, 6) + "%");
            if (retorno.Any()) return retorno;

            //Caso não ache nenhum corresponde busca usando até os 4 primeiros digitos.
            retorno = _ITabelaCestAdo.ListarPeloNcm(Funcoes.LimitarString(ncm, 4) + "%");
            if (retorno.Any()) return retorno;

            //Caso mesmo assim não encontre vai retornar uma lista vazia.
            return new List<TabelaCest>();
        }

        /// <summary>
        /// Exact lookup with no fallback, unlike BuscarPeloNcm.
        /// </summary>
        public List<TabelaCest> ListarPeloNcm(string ncm)
        {
            return _ITabelaCestAdo.ListarPeloNcm(ncm);
        }

        public List<TabelaCest> ListarPeloNome(string nome)
        {
            return _ITabelaCestAdo.ListarPeloNome(nome);
        }
    }
}

/*
 * Forwards catalogue, base, package and corante operations on SherwinWilliams records to an ADO
 * implementation chosen from the connection's database model. Unlike the other Dal classes, no
 * method here starts a transaction, commits or writes a log; each call goes straight to the ADO
 * object. The Str methods call the same ADO list as their object counterparts. They then copy one
 * property of each element into a string list, keeping the order the ADO returned.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class SherwinWilliamsDal : ClasseDal
    {
        #region Propriedades

        private ISherwinWilliamsAdo _ISherwinWilliamsAdo = null;

        #endregion Propriedades

        #region Construtor


        public SherwinWilliamsDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is handled; any other model throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ISherwinWilliamsAdo = new SherwinWilliamsAdoPg(_Conexao);
                    break;
                default: throw new NotImplementedException();
            }
        }

        #endregion Construtor

        #region Métodos

        public void Salvar(SherwinWilliams sherwin)
        {
            _ISherwinWilliamsAdo.Salvar(sherwin);
        }

        /// <summary>
        /// Passes marcaTinta to the ADO bulk delete, with no transaction or log around it.
        /// </summary>
        public void ExcluirTodos(MarcaTinta marcaTinta)
        {
            _ISherwinWilliamsAdo.ExcluirTodos(marcaTinta);
        }

        /// <summary>
        /// Every filter defaults to null and is forwarded unchanged; how a null filter is treated
        /// is decided in the ADO query.
        /// </summary>
        public List<SherwinWilliams> ListarCatalogo(string produto = null, string _base = null, string embalagem = null, string codcor = null, string nomecor = null, string colecao = null)
        {
            return _ISherwinWilliamsAdo.ListarCatalogo(produto, _base, embalagem, codcor, nomecor, colecao);
        }

        /// <summary>
        /// This overload filters by produto, _base, embalagem and codcor. The parameterless
        /// ListarCorantes below takes no filter.
        /// </summary>
        public List<SherwinWilliams> ListarCorantes(string produto, string _base, string embalagem, string codcor)
        {
            return _ISherwinWilliamsAdo.ListarCorantes(produto, _base, embalagem, codcor);
        }

        public List<SherwinWilliams> ListarProdutos()
        {
            return _ISherwinWilliamsAdo.ListarProdutos();
        }

        public List<SherwinWilliams> ListarBases()
        {
            return _ISherwinWilliamsAdo.ListarBases();
        }

        /// <summary>
        /// ForEach runs directly on the ADO result, so that list must not be null. An empty list
        /// gives an empty string list, and repeated or null Base values are kept as returned.
        /// </summary>
        public List<string> ListarBasesStr()
        {
            var bases = _ISherwinWilliamsAdo.ListarBases();
            List<string> strbases = new List<string>();
            bases.ForEach(x => { strbases.Add(x.Base); });
            return strbases;
        }

        public List<SherwinWilliams> ListarEmbalagens()
        {
            return _ISherwinWilliamsAdo.ListarEmbalagens();
        }

        /// <summary>
        /// Same projection as ListarBasesStr, over Embalagem.
        /// </summary>
        public List<string> ListarEmbalagensStr()
        {
            var embalagens = _ISherwinWilliamsAdo.ListarEmbalagens();
            List<string> strembalagens = new List<string>();
            embalagens.ForEach(x => { strembalagens.Add(x.Embalagem); });
            return strembalagens;
        }

        public List<SherwinWilliams> ListarCorantes()
        {
            return _ISherwinWilliamsAdo.ListarCorantes();
        }

        /// <summary>
        /// Same projection as ListarBasesStr, over Corante.
        /// </summary>
        public List<string> ListarCorantesStr()
        {
            var corantes = _ISherwinWilliamsAdo.ListarCorantes();
            List<string> strcorantes = new List<string>();
            corantes.ForEach(x => { strcorantes.Add(x.Corante); });
            return strcorantes;
        }

        #endregion Métodos
    }
}

/*
 * Stores product photos as binary data in produtofoto, each with a flag that marks it as the
 * cover. Salvar sends the bytes as bytea through sp_produtofoto and copies the _id output value
 * back onto the object. Carregar and Listar read rows with plain SQL and map them with
 * DataReaderToClass. The owning product is held as a bare ProdutoId rather than as a Produto
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ProdutoFotoAdoPg : ClasseAdoPg, IProdutoFotoAdo
    {
        #region Construtores

        public ProdutoFotoAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        #endregion

        #region Generic Implementation

        /// <summary>
        /// foto.ProdutoId must already hold the owning product's id, and IsCapa is sent as 1 or 0.
        /// </summary>
        public void Salvar(ProdutoFoto foto)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("sp_produtofoto"))
            {
                cmm.CommandType = System.Data.CommandType.StoredProcedure;
                cmm.Parameters.AddWithValue("_produtofoto_id", NpgsqlDbType.Bigint, foto.Id);
                cmm.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, foto.ProdutoId);
                cmm.Parameters.AddWithValue("_produtofoto_foto", NpgsqlDbType.Bytea, foto.Foto);
                cmm.Parameters.AddWithValue("_produtofoto_iscapa", NpgsqlDbType.Smallint, Convert.ToInt32(foto.IsCapa));
                cmm.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmm.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmm);
                // The output value is passed as text to StrToLongDef with the previous Id as its
                // second argument, and the result becomes foto.Id.
                foto.Id = cmm.Parameters["_id"].Value.ToString().StrToLongDef(foto.Id);
            }
        }

        /// <summary>
        /// Deletes one photo by its own id.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("delete from produtofoto where produtofoto_id = @produtofoto_id"))
            {
                cmm.Parameters.AddWithValue("produtofoto_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmm);
            }
        }

        public ProdutoFoto Carregar(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from produtofoto where produtofoto_id = @produtofoto_id"))
            {
                cmm.Parameters.AddWithValue("produtofoto_id", NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// There is no order by, so the list comes back in whatever order the database returns the
        /// rows. Every column is loaded for each photo, including the image bytes.
        /// </summary>
        public List<ProdutoFoto> Listar(Produto produto)
        {
            List<ProdutoFoto> lista = new List<ProdutoFoto>();
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from produtofoto where produto_id = @produto_id"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    while (reader.Read())
                    {
                        lista.Add(DataReaderToClass(reader));
                    }
                }
            }
            return lista;
        }

        #endregion

        #region Specialized Implementation

        /// <summary>
        /// The bytea column is cast straight to byte[], so a NULL photo would make the cast throw
        /// because the reader then holds DBNull. IsCapa is true only when the column text is "1".
        /// </summary>
        private ProdutoFoto DataReaderToClass(DbDataReader reader)
        {
            var model = new ProdutoFoto()
            {
                Id = long.Parse(reader["produtofoto_id"].ToString()),
                ProdutoId = long.Parse(reader["produto_id"].ToString()),
                Foto = (Byte[])reader["produtofoto_foto"],
                IsCapa = reader["produtofoto_iscapa"].ToString() == "1"
            };
            return model;
        }

        #endregion

    }
}

/*
 * Reads, writes and deletes a product's per-company sample settings in the produtoamostra_empresa
 * table, where a row is keyed by the pair of product id and company id. Carregar and Listar run
 * plain SQL through the shared _Conexao and hand each row to DataReaderToClass, which builds the
 * model from that table's columns. Listar then copies in the company's trade name from a join.
 * Salvar uses the sp_produtoamostra_empresa stored procedure instead of plain SQL and passes the
 * four flags as smallint 0 or 1, which is the encoding the mapper reads back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Inherits _Conexao from ClasseAdoPg, and every command in this class is created and run
    /// through that connection object.
    /// </summary>
    internal sealed class ProdutoAmostraEmpresaAdoPg : ClasseAdoPg, IProdutoAmostraEmpresaAdo
    {
        #region Construtores

        public ProdutoAmostraEmpresaAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        #endregion

        #region Generic Implementation

        /// <summary>
        /// Looks up one row by amostra.Id and empresa.Id and maps only the first row read. Both
        /// arguments must be non-null because their Id is read directly. When no row matches, null
        /// is returned, so callers must check for it.
        /// </summary>
        public EmpresaProdutoAmostra Carregar(Produto amostra, Empresa empresa)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from produtoamostra_empresa where produto_id = @produto_id and empresa_id = @empresa_id"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, amostra.Id);
                cmm.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Bigint, empresa.Id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    if (reader.Read())
                    {
                        // Returning inside the using blocks still disposes the reader first and
                        // then the command.
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The product id comes from the separate produto argument, not from empresaamostra. The
        /// company id comes from empresaamostra.Empresa, which must be set.
        /// </summary>
        public void Salvar(Produto produto, EmpresaProdutoAmostra empresaamostra)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("sp_produtoamostra_empresa"))
            {
                cmm.CommandType = System.Data.CommandType.StoredProcedure;
                cmm.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, produto.Id);
                cmm.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, empresaamostra.Empresa.Id);
                cmm.Parameters.AddWithValue("_produtoamostraempresa_quantidadefaltante", NpgsqlDbType.Numeric, empresaamostra.QuantidadeFaltante);
                // Each bool is sent as 1 for true and 0 for false, which matches DataReaderToClass
                // comparing the column text with "1".
                cmm.Parameters.AddWithValue("_produtoamostraempresa_isemfalta", NpgsqlDbType.Smallint, Convert.ToInt32(empresaamostra.IsEmFalta));
                cmm.Parameters.AddWithValue("_produtoamostraempresa_islivro", NpgsqlDbType.Smallint, Convert.ToInt32(empresaamostra.IsLivro));
                cmm.Parameters.AddWithValue("_produtoamostraempresa_isshowroom", NpgsqlDbType.Smallint, Convert.ToInt32(empresaamostra.IsShowRoom));
                cmm.Parameters.AddWithValue("_produtoamostraempresa_isamostra", NpgsqlDbType.Smallint, Convert.ToInt32(empresaamostra.IsAmostra));
                // _id is declared as an output parameter that the procedure fills when the command
                // runs.
                cmm.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmm.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(cmm);
            }
        }

        /// <summary>
        /// Deletes by the same composite key as Carregar. When no row matches, the SQL delete
        /// simply matches zero rows.
        /// </summary>
        public void Excluir(long idProduto, int idEmpresa)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("delete from produtoamostra_empresa where produto_id = @produto_id and empresa_id = @empresa_id"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, idProduto);
                cmm.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, idEmpresa);

                _Conexao.Execute(cmm);
            }
        }

        /// <summary>
        /// The inner join keeps only rows whose empresa_id exists in the empresa table, and the
        /// result is in ascending company id order. When the product has no rows, the method
        /// returns an empty list, not null.
        /// </summary>
        public List<EmpresaProdutoAmostra> Listar(Produto produto)
        {
            List<EmpresaProdutoAmostra> lista = new List<EmpresaProdutoAmostra>();
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select produtoamostra_empresa.*, empresa.empresa_nomefantasia from produtoamostra_empresa  inner join empresa on empresa.empresa_id = produtoamostra_empresa.empresa_id where produto_id = @produto_id order by empresa_id asc"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    while (reader.Read())
                    {
                        var pe = DataReaderToClass(reader);
                        // DataReaderToClass creates an Empresa holding only its Id, so the joined
                        // trade name is copied onto that object here. Carregar has no such join
                        // and leaves NomeFantasia unset.
                        pe.Empresa.NomeFantasia = reader["empresa_nomefantasia"].ToString();
                        lista.Add(pe);
                    }
                }
            }
            return lista;
        }

        #endregion

        #region Specialized Implementation

        /// <summary>
        /// Every value is read by column name and converted through its text. A flag is true only
        /// when the text is exactly "1". The parse calls throw if a column holds NULL.
        /// Decimal.Parse and the reader value's ToString both use the current culture, so the round
        /// trip through text stays consistent.
        /// </summary>
        private EmpresaProdutoAmostra DataReaderToClass(DbDataReader reader)
        {
            var model = new EmpresaProdutoAmostra()
            {
                Empresa = new Empresa() { Id = Int32.Parse(reader["empresa_id"].ToString()) },
                IsEmFalta = reader["produtoamostraempresa_isemfalta"].ToString() == "1",
                IsShowRoom = reader["produtoamostraempresa_isshowroom"].ToString() == "1",
                IsLivro = reader["produtoamostraempresa_islivro"].ToString() == "1",
                IsAmostra = reader["produtoamostraempresa_isamostra"].ToString() == "1",
                QuantidadeFaltante = Decimal.Parse(reader["produtoamostraempresa_quantidadefaltante"].ToString())
            };
            return model;
        }

        #endregion
    }
}

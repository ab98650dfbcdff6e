/*
 * Handles promotions in the promocao table, where each promotion is a named period with a start
 * date and an end date. Salvar goes through sp_promocao and reads the _id output parameter back as
 * an int. Carregar and Listar map rows with DataReaderToClass, which is internal so other classes
 * in the assembly can reuse it.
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
    internal sealed class PromocaoAdoPg : ClasseAdoPg, IPromocaoAdo
    {
        #region Construtores

        public PromocaoAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        #endregion

        #region Generic Implementation

        /// <summary>
        /// Inicio and Fim are bound as Date, so only the calendar day is sent. Promotion ids are
        /// bound as Integer, unlike the Bigint product ids.
        /// </summary>
        public void Salvar(Promocao promocao)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("sp_promocao"))
            {
                cmm.CommandType = System.Data.CommandType.StoredProcedure;
                cmm.Parameters.AddWithValue("_promocao_id", NpgsqlDbType.Integer, promocao.Id);
                cmm.Parameters.AddWithValue("_promocao_nome", NpgsqlDbType.Varchar, promocao.Nome);
                cmm.Parameters.AddWithValue("_promocao_inicio", NpgsqlDbType.Date, promocao.Inicio);
                cmm.Parameters.AddWithValue("_promocao_fim", NpgsqlDbType.Date, promocao.Fim);
                cmm.Parameters.Add("_id", NpgsqlDbType.Integer);
                cmm.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmm);
                // StrToIntDef receives the output value as text and the previous Id as its second
                // argument, and its result becomes promocao.Id.
                promocao.Id = cmm.Parameters["_id"].Value.ToString().StrToIntDef(promocao.Id);
            }
        }

        /// <summary>
        /// The long id is bound as an Integer parameter, matching how promocao_id is bound in
        /// Salvar and Carregar.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("delete from promocao where promocao_id = @promocao_id"))
            {
                cmm.Parameters.AddWithValue("promocao_id", NpgsqlDbType.Integer, id);
                _Conexao.Execute(cmm);
            }
        }

        public Promocao Carregar(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from promocao where promocao_id = @promocao_id"))
            {
                cmm.Parameters.AddWithValue("promocao_id", NpgsqlDbType.Integer, id);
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
        /// Returns every promotion ordered by name, with no date filter, so past and future
        /// promotions are both included.
        /// </summary>
        public List<Promocao> Listar()
        {
            List<Promocao> lista = new List<Promocao>();
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from promocao order by promocao_nome"))
            {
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
        /// The dates round-trip through text, and both the reader value's ToString and
        /// DateTime.Parse use the current culture.
        /// </summary>
        internal Promocao DataReaderToClass(DbDataReader reader)
        {
            var model = new Promocao()
            {
                Id = Int32.Parse(reader["promocao_id"].ToString()),
                Nome = reader["promocao_nome"].ToString(),
                Inicio = DateTime.Parse(reader["promocao_inicio"].ToString()),
                Fim = DateTime.Parse(reader["promocao_fim"].ToString())
            };
            return model;
        }

        #endregion

    }
}

/*
 * Stores and reads vehicles in PostgreSQL through the connection held by the base class. Saving
 * calls a stored procedure that hands back the row id. Deleting and loading one vehicle use
 * parameterized SQL, and listing builds its query from an optional plate filter and an active-only
 * flag. Both read paths map each row through DataReaderToClass, which rebuilds the Veiculo and,
 * when pessoa_id is set, an owner Pessoa with only its Id; Listar then copies the owner's name
 * from the joined pessoa column.
 */
using Npgsql;

using System;
using System.Collections.Generic;

using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// PostgreSQL Veiculo implementation
    /// </summary>
    /// <seealso 
    ///     cref="Lorlaren.Core.Dal.Ado.Postgresql.ClasseAdoPg" />
    /// <seealso 
    ///     cref="Lorlaren.Core.Dal.Ado.IVeiculoAdo" />
    internal sealed class VeiculoAdoPg : ClasseAdoPg, IVeiculoAdo
    {
        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="conexao">
        /// Conexao com o banco de dados.
        /// </param>
        public VeiculoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Salva o <paramref name="veiculo"/>.
        /// </summary>
        /// <param name="veiculo"></param>
        public void Salvar(Veiculo veiculo)
        {
            using NpgsqlCommand cmd = _Conexao.GetCommand("sp_veiculo");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_veiculo_id", NpgsqlTypes.NpgsqlDbType.Integer, veiculo.Id);
            // Enum and flag values are sent as integers via Convert.ToInt32, and DataReaderToClass
            // reads them back with short.Parse and a cast, so their numeric values must fit a
            // smallint.
            cmd.Parameters.AddWithValue("_veiculo_isativo", NpgsqlTypes.NpgsqlDbType.Smallint, 
                                                            Convert.ToInt32(veiculo.IsAtivo));
            // If Proprietario is null, the lifted comparison null > 0 is false, so the procedure
            // gets DBNull, as it also does for an owner Id of zero or less. For example, an owner
            // with Id 7 is sent as 7, and a missing owner is stored as no owner.
            cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint,
                                                        veiculo.Proprietario?.Id > 0 ? 
                                                        (object)veiculo.Proprietario.Id : DBNull.Value);
            cmd.Parameters.AddWithValue("_veiculo_placa", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.Placa);
            // The state is stored as the enum member's name, and DataReaderToClass turns that text
            // back into the enum with Enum.Parse.
            cmd.Parameters.AddWithValue("_veiculo_uf", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.Uf.ToString());
            cmd.Parameters.AddWithValue("_veiculo_renavam", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.Renavam);
            cmd.Parameters.AddWithValue("_veiculo_rodado", NpgsqlTypes.NpgsqlDbType.Smallint,
                                                           Convert.ToInt32(veiculo.TipoRodado));
            cmd.Parameters.AddWithValue("_veiculo_carroceria", NpgsqlTypes.NpgsqlDbType.Smallint,
                                                               Convert.ToInt32(veiculo.TipoCarroceria));
            // Output parameter that the procedure fills with the vehicle's id, read back after
            // Execute returns.
            cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
            cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

            _Conexao.Execute(cmd);
            // The current Id is passed to StrToIntDef as the fallback when the returned text is
            // not an integer, so an existing vehicle keeps its Id.
            veiculo.Id = Tools.Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), veiculo.Id);
        }

        /// <summary>
        /// Exclui o veiculo com o <paramref name="id"/>
        /// </summary>
        /// <param name="id"></param>
        public void Excluir(int id)
        {
            using NpgsqlCommand cmd = _Conexao.GetCommand("delete from veiculo where veiculo_id = @veiculo_id");
            cmd.Parameters.AddWithValue("veiculo_id", NpgsqlTypes.NpgsqlDbType.Integer, id);

            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Carrega o veiculo com o <paramref name="id"/>
        /// </summary>
        /// <param name="id"></param>
        /// <returns>
        /// Uma instancia de <c><see cref="Veiculo"/></c> ou null
        /// </returns>
        public Veiculo Carregar(int id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from veiculo where veiculo_id = @veiculo_id"))
            {
                cmd.Parameters.AddWithValue("veiculo_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    // Only the first matching row is mapped. With no row, control leaves the using
                    // blocks and the method returns null.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lista os veiculos com a <paramref name="placa"/>
        /// </summary>
        /// <param name="placa"></param>
        /// <param name="somenteAtivos"></param>
        /// <returns>
        /// Um <c>List&lt;<see cref="Veiculo"/>&gt;</c> contendo os veiculos.
        /// </returns>
        public List<Veiculo> Listar(string placa, bool somenteAtivos)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendLine("select veiculo.*, pessoa.pessoa_razaosocial from veiculo");
            builder.AppendLine("left join pessoa on pessoa.pessoa_id = veiculo.pessoa_id");
            // The always-true condition lets each optional filter be added as an "and" clause
            // without tracking which condition comes first.
            builder.AppendLine("where 1 = 1");
            if (Tools.Funcoes.IsNotNull(placa))
            {
                // ilike makes the match case-insensitive, and any % or _ in placa works as a
                // pattern wildcard; both sides go through the same f_unaccent call.
                builder.AppendLine("and f_unaccent(veiculo_placa) ilike f_unaccent(@veiculo_placa)");
            }
            if (somenteAtivos)
            {
                builder.AppendLine("and veiculo.veiculo_isativo = 1");
            }

            List<Veiculo> veiculos = new List<Veiculo>();
            using (NpgsqlCommand cmd = _Conexao.GetCommand(builder.ToString()))
            {
                // The parameter is added under the same IsNotNull test that added the clause
                // above, so the SQL text and the parameter list stay in step.
                if (Tools.Funcoes.IsNotNull(placa))
                {
                    cmd.Parameters.AddWithValue("veiculo_placa", NpgsqlTypes.NpgsqlDbType.Varchar, placa);
                }

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        Veiculo veiculo = DataReaderToClass(reader);
                        // Only rows with an owner get a name. Without one, the left join gives a
                        // null pessoa_razaosocial, and Proprietario is already null.
                        if (veiculo.Proprietario?.Id > 0)
                        {
                            veiculo.Proprietario.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                        }
                        veiculos.Add(veiculo);
                    }
                }
            }

            return veiculos;
        }

        /// <summary>
        /// Converte um <see cref="NpgsqlDataReader"/> em um <see cref="Veiculo"/>
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>
        /// Um <c><see cref="Veiculo"/></c>
        /// </returns>
        internal Veiculo DataReaderToClass(NpgsqlDataReader reader)
        {
            // The reader must supply every veiculo column and pessoa_id, as both select queries
            // here do. Only pessoa_id is checked for null, through its string form; when there is
            // an owner, the new Pessoa gets just its Id, and a vehicle loaded by Carregar, which
            // does no join, has no owner name.
            Veiculo veiculo = new Veiculo
            {
                Id = int.Parse(reader["veiculo_id"].ToString()),
                IsAtivo = (AtivoInativo)short.Parse(reader["veiculo_isativo"].ToString()),
                Proprietario = !Tools.Funcoes.IsNull(reader["pessoa_id"].ToString()) ?
                    new Pessoa
                    {
                        Id = long.Parse(reader["pessoa_id"].ToString()),
                    }
                    : null,
                Placa = reader["veiculo_placa"].ToString(),
                Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa),
                                                   reader["veiculo_uf"].ToString()),
                Renavam = reader["veiculo_renavam"].ToString(),
                TipoRodado = (VeiculoRodado)short.Parse(reader["veiculo_rodado"].ToString()),
                TipoCarroceria = (VeiculoCarroceria)short.Parse(reader["veiculo_carroceria"].ToString()),
            };

            return veiculo;
        }
    }
}

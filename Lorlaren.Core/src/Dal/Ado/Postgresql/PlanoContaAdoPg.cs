/*
 * Persists chart-of-accounts entries. Salvar sends the entry to a stored procedure, sending the
 * parent group as NULL when absent, and writes the returned id back. Entries can be loaded by
 * integer id or by their number string. Listar builds a query from optional name, movement and
 * group filters, ordered by number. DataReadar2Class maps a row and represents the parent group as
 * an id-only PlanoConta.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class PlanoContaAdoPg : ClasseAdoPg, IPlanoContaAdo
    {
        public PlanoContaAdoPg(Conexao conexao) : base(conexao) { }
        public void Salvar(PlanoConta plano)
        {
            using var cmd = _Conexao.GetCommand("sp_planoconta");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_planoconta_id", NpgsqlDbType.Integer, plano.Id);
            cmd.Parameters.AddWithValue("_planoconta_numero", NpgsqlDbType.Varchar, plano.Numero);
            cmd.Parameters.AddWithValue("_planoconta_nome", NpgsqlDbType.Varchar, plano.Nome);
            // A missing Grupo and one with Id 0 are both sent as NULL. For example, Grupo = new
            // PlanoConta { Id = 0 } stores no parent. The (object) cast lets both branches of the
            // conditional share one type.
            cmd.Parameters.AddWithValue("_planoconta_grupo", NpgsqlDbType.Integer, plano.Grupo == null || plano.Grupo.Id == 0 ? DBNull.Value : (object)plano.Grupo.Id);
            cmd.Parameters.AddWithValue("_planoconta_ismovimentacao", NpgsqlDbType.Smallint, plano.IsMovimentacao ? 1 : 0);
            cmd.Parameters.Add("_id", NpgsqlDbType.Integer);
            cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(cmd);
            // The output text is converted with StrToIntDef, with the current plano.Id as the
            // second argument.
            plano.Id = cmd.Parameters["_id"].Value.ToString().StrToIntDef(plano.Id);
        }
        public void Excluir(int id)
        {
            using var cmd = _Conexao.GetCommand("delete from planoconta where planoconta_id = @planoconta_id");
            cmd.Parameters.AddWithValue("planoconta_id", NpgsqlDbType.Integer, id);
            _Conexao.Execute(cmd);

        }
        public PlanoConta Carregar(int id)
        {
            using var cmd = _Conexao.GetCommand("select * from planoconta where planoconta_id = @planoconta_id");
            cmd.Parameters.AddWithValue("planoconta_id", NpgsqlDbType.Integer, id);

            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read())
                return DataReadar2Class(reader);
            return null;


        }
        /// <summary>
        /// Only the first row read is returned. The query has no order by, so if several rows share
        /// a number, which one comes back is not fixed.
        /// </summary>
        public PlanoConta Carregar(string numero)
        {
            using var cmd = _Conexao.GetCommand("select * from planoconta where planoconta_numero = @planoconta_numero");
            cmd.Parameters.AddWithValue("planoconta_numero", NpgsqlDbType.Varchar,numero);
            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read())
                return DataReadar2Class(reader);
            return null;


        }
        public List<PlanoConta> Listar(string nome, bool? isMovimentacao, PlanoConta grupo)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from planoconta");
            // The always-true condition lets every optional filter below begin with "and",
            // whichever ones are present.
            sql.AppendLine("where 1 = 1");
            if (!Funcoes.IsNull(nome))
                sql.AppendLine("and f_unaccent(planoconta_nome) ilike f_unaccent(@planoconta_nome)");
            if (isMovimentacao != null)
                sql.AppendLine("and planoconta_ismovimentacao = @planoconta_ismovimentacao");
            // A null group, or one with Id zero or less, applies no group filter.
            if ((grupo?.Id ?? 0) > 0)
                sql.AppendLine("and planoconta_grupo = @planoconta_grupo");

            sql.AppendLine("order by planoconta_numero");
            var lista = new List<PlanoConta>();
            using var cmd = _Conexao.GetCommand(sql.ToString());
            // Each parameter is bound under the same test as its clause above. Changing one test
            // without the other leaves a placeholder unbound or binds an unused parameter.
            if (!Funcoes.IsNull(nome))
                cmd.Parameters.AddWithValue("planoconta_nome", NpgsqlDbType.Varchar,nome);
            if (isMovimentacao != null)
                cmd.Parameters.AddWithValue("planoconta_ismovimentacao", NpgsqlDbType.Smallint, isMovimentacao.Value ? 1 : 0);
            if ((grupo?.Id ?? 0) > 0)
                cmd.Parameters.AddWithValue("planoconta_grupo", NpgsqlDbType.Integer, grupo.Id);

            using var reader = _Conexao.ExecuteReader(cmd);
            while (reader.Read())
                lista.Add(DataReadar2Class(reader));

            return lista;
        }
        /// <summary>
        /// An empty planoconta_grupo, which includes NULL, gives a null Grupo; otherwise Grupo is
        /// an id-only PlanoConta. IsMovimentacao is true only when the stored number parses to 1.
        /// </summary>
        private PlanoConta DataReadar2Class(DbDataReader reader)
        {
            return new PlanoConta
            {
                Id = int.Parse(reader["planoconta_id"].ToString()),
                Numero = reader["planoconta_numero"].ToString(),
                Nome = reader["planoconta_nome"].ToString(),
                Grupo = Funcoes.IsNull(reader["planoconta_grupo"].ToString()) ? null : new PlanoConta { Id = int.Parse(reader["planoconta_grupo"].ToString()) },
                IsMovimentacao = int.Parse(reader["planoconta_ismovimentacao"].ToString()) == 1,
            };
        }
    }
}

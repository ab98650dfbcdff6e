/*
 * Persists the documents referenced by a Dfe in the dfe_docto_referenciado table, through the
 * connection held by the ClasseAdoPg base. Saving calls the sp_dfe_docto_referenciado procedure,
 * which returns the row id in an output parameter that is written back onto the object. Deleting
 * and loading by id, and listing by Dfe, use plain SQL with bound parameters. Each row carries one
 * kind of reference (NFe key, nota fiscal, producer note, CTe key or fiscal coupon), and the save
 * step fills only the columns of the active kind. Every read goes through DataReaderToClass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Keeps no state of its own beyond the connection passed to the base class, so each call
    /// builds and disposes its own command and reader.
    /// </summary>
    internal sealed class DfeDoctoReferenciadoAdoPg : ClasseAdoPg, IDfeDoctoReferenciadoAdo
    {
        #region Construtores
        public DfeDoctoReferenciadoAdoPg(Conexao conexao)
            : base(conexao)
        {
        }
        # endregion

        #region Membros de IDfeDoctoReferenciadoAdo
        /// <summary>
        /// Requires docto.Dfe to be set, since its Id is read without a check; NotaFiscal,
        /// NotaProdutor and DadosEcf are only dereferenced when their Is flag is true, so they may
        /// be null otherwise.
        /// </summary>
        public void Salvar(DfeDoctoReferenciado docto)
        {
            // Monta a consulta sql
            using (var cmd = _Conexao.GetCommand("sp_dfe_docto_referenciado"))
            {
                // Marks the text as a procedure name rather than SQL, so the parameters below are
                // passed as the procedure's arguments.
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_id", NpgsqlTypes.NpgsqlDbType.Bigint, docto.Id);
                cmd.Parameters.AddWithValue("_dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, docto.Dfe.Id);
                // The enum is sent as its integer value in a smallint column; for example a
                // ModeloReferenciado whose underlying value is 2 is stored as 2, and
                // DataReaderToClass casts it back.
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_modelo", NpgsqlTypes.NpgsqlDbType.Smallint,
                    Convert.ToInt32(docto.ModeloReferenciado));
                // The (object) cast gives both branches of the conditional a common type, since
                // string and DBNull have no conversion between them; when IsNFe is false the
                // column is stored as NULL even if ChaveNFe holds text.
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_chavenfe", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNFe ? (object)docto.ChaveNFe : DBNull.Value));
                // The six nfe_ columns come from NotaFiscal only when IsNotaFiscal is true; Uf is
                // turned into text for the varchar column.
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfe_uf", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaFiscal ? (object)docto.NotaFiscal.Uf.ToString() : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfe_anomes", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaFiscal ? (object)docto.NotaFiscal.AnoMes : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfe_cnpj", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaFiscal ? (object)docto.NotaFiscal.Cnpj : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfe_modelo", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaFiscal ? (object)docto.NotaFiscal.Modelo : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfe_serie", NpgsqlTypes.NpgsqlDbType.Integer,
                    (docto.IsNotaFiscal ? (object)docto.NotaFiscal.Serie : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfe_numero", NpgsqlTypes.NpgsqlDbType.Integer,
                    (docto.IsNotaFiscal ? (object)docto.NotaFiscal.Numero : DBNull.Value));
                // The producer note group has the same columns as the nota fiscal group plus Ie,
                // all filled only when IsNotaProdutor is true.
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfeprodutor_uf", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaProdutor ? (object)docto.NotaProdutor.Uf.ToString() : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfeprodutor_anomes", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaProdutor ? (object)docto.NotaProdutor.AnoMes : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfeprodutor_cnpj", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaProdutor ? (object)docto.NotaProdutor.Cnpj : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfeprodutor_ie", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaProdutor ? (object)docto.NotaProdutor.Ie : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfeprodutor_modelo", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsNotaProdutor ? (object)docto.NotaProdutor.Modelo : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfeprodutor_serie", NpgsqlTypes.NpgsqlDbType.Integer,
                    (docto.IsNotaProdutor ? (object)docto.NotaProdutor.Serie : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_nfeprodutor_numero", NpgsqlTypes.NpgsqlDbType.Integer,
                    (docto.IsNotaProdutor ? (object)docto.NotaProdutor.Numero : DBNull.Value));
                // The CTe key follows the same rule, guarded by IsCTe.
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_chavecte", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsCTe ? (object)docto.ChaveCTe : DBNull.Value));
                // The three ecf_ values are read from DadosEcf only when IsCupomFiscal is true;
                // NumeroEcf and NumeroCoo go to integer columns.
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_ecf_modelo", NpgsqlTypes.NpgsqlDbType.Varchar,
                    (docto.IsCupomFiscal ? (object)docto.DadosEcf.Modelo : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_ecf_numero", NpgsqlTypes.NpgsqlDbType.Integer,
                    (docto.IsCupomFiscal ? (object)docto.DadosEcf.NumeroEcf : DBNull.Value));
                cmd.Parameters.AddWithValue("_dfedoctoreferenciado_ecf_numerocoo", NpgsqlTypes.NpgsqlDbType.Integer,
                    (docto.IsCupomFiscal ? (object)docto.DadosEcf.NumeroCoo : DBNull.Value));

                // _id carries no value in; it must be declared as Output before the call so the
                // procedure's result can be read back after Execute.
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                // Execute a query
                _Conexao.Execute(cmd);
                // The output value is converted from its text form by StrToLongDef with the
                // current docto.Id as the second argument, and the result replaces docto.Id so the
                // caller sees the id of the saved row.
                docto.Id = Tools.Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), docto.Id);
            }
        }

        /// <summary>
        /// Deletes the single row whose id matches; an id with no row makes the delete affect zero
        /// rows.
        /// </summary>
        public void Excluir(long id)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" delete from dfe_docto_referenciado " +
                                    " where dfedoctoreferenciado_id = @dfedoctoreferenciado_id"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfedoctoreferenciado_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);

                // Executa a instrução sql
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Only the first row read is used; returning from inside the using blocks still disposes
        /// the reader and the command.
        /// </summary>
        public DfeDoctoReferenciado Carregar(long id)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" select * from dfe_docto_referenciado " +
                                    "  where dfedoctoreferenciado_id = @dfedoctoreferenciado_id"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfedoctoreferenciado_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);

                // Executa a instrução sql
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }
            // Reached when the reader had no row, so a missing id gives null rather than an
            // exception.
            return null;
        }

        /// <summary>
        /// Returns the references of one Dfe in ascending id order; a Dfe with no rows yields an
        /// empty list, never null. dfe must not be null, since dfe.Id is read.
        /// </summary>
        public List<DfeDoctoReferenciado> Listar(Dfe dfe)
        {
            // Cria uma lista de documentos referenciados que será o retorno da função
            var l_DfeDoctoReferenciadoCollection = new List<DfeDoctoReferenciado>();

            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" select * from dfe_docto_referenciado " +
                                    " where dfe_id = @dfe_id order by dfedoctoreferenciado_id"))
            {
                // The parameter name here has no leading underscore because it binds to @dfe_id in
                // the SQL text, not to a procedure argument.
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);

                // Executa a instrução sql
                using (var reader = _Conexao.ExecuteReader(cmd))
                    // Percorre os registros retornados
                    while (reader.Read())
                    {
                        // carrega o dfedoctoreferenciado da linha atual para dentro da coleção
                        l_DfeDoctoReferenciadoCollection.Add(DataReaderToClass(reader));
                    }
            }

            return l_DfeDoctoReferenciadoCollection;
        }
        # endregion

        #region Metodos de manipulação dos dados

        /// <summary>
        /// Builds an object from the reader's current row, so the caller must already have called
        /// Read and got true; this method does not move the reader.
        /// </summary>
        private DfeDoctoReferenciado DataReaderToClass(NpgsqlDataReader reader)
        {
            var docto = new DfeDoctoReferenciado();

            // Coloca os valores na classe
            docto.Id = long.Parse(reader["dfedoctoreferenciado_id"].ToString());
            // Only the Dfe id is in this table, so Dfe is a new object holding just that id, not a
            // loaded Dfe.
            docto.Dfe = new Dfe
            {
                Id = long.Parse(reader["dfe_id"].ToString())
            };
            // Reverses the conversion in Salvar: the smallint is read as text, parsed to int and
            // cast to DfeModeloDoctoReferenciado; the cast accepts any integer, including one that
            // matches no enum member.
            docto.ModeloReferenciado = (DfeModeloDoctoReferenciado)int.Parse(reader["dfedoctoreferenciado_modelo"]
                .ToString());
            // A NULL column comes through as DBNull, whose ToString gives an empty string, so a
            // row saved without an NFe key yields an empty ChaveNFe rather than null.
            docto.ChaveNFe = reader["dfedoctoreferenciado_chavenfe"].ToString();
            // This group, NotaProdutor and DadosEcf are created for every row whatever its model,
            // so their presence does not tell which kind the row holds. Serie and Numero stay null
            // when Funcoes.IsNull accepts the column text and are parsed with int.Parse otherwise.
            docto.NotaFiscal = new DfeDoctoReferenciadoNotaFiscal
            {
                Uf = reader["dfedoctoreferenciado_nfe_uf"].ToString(),
                AnoMes = reader["dfedoctoreferenciado_nfe_anomes"].ToString(),
                Cnpj = reader["dfedoctoreferenciado_nfe_cnpj"].ToString(),
                Modelo = reader["dfedoctoreferenciado_nfe_modelo"].ToString(),
                Serie = (Funcoes.IsNull(reader["dfedoctoreferenciado_nfe_serie"].ToString())
                    ? null
                    : (int?)int.Parse(reader["dfedoctoreferenciado_nfe_serie"].ToString())),
                Numero = (Funcoes.IsNull(reader["dfedoctoreferenciado_nfe_numero"].ToString())
                    ? null
                    : (int?)int.Parse(reader["dfedoctoreferenciado_nfe_numero"].ToString()))
            };
            // Same pattern as the nota fiscal group, with Ie read as text and Serie and Numero
            // guarded by the same null check.
            docto.NotaProdutor = new DfeDoctoReferenciadoNotaFiscalProdutor
            {
                Uf = reader["dfedoctoreferenciado_nfeprodutor_uf"].ToString(),
                AnoMes = reader["dfedoctoreferenciado_nfeprodutor_anomes"].ToString(),
                Cnpj = reader["dfedoctoreferenciado_nfeprodutor_cnpj"].ToString(),
                Ie = reader["dfedoctoreferenciado_nfeprodutor_ie"].ToString(),
                Modelo = reader["dfedoctoreferenciado_nfeprodutor_modelo"].ToString(),
                Serie = (Funcoes.IsNull(reader["dfedoctoreferenciado_nfeprodutor_serie"].ToString())
                    ? null
                    : (int?)int.Parse(reader["dfedoctoreferenciado_nfeprodutor_serie"].ToString())),
                Numero = (Funcoes.IsNull(reader["dfedoctoreferenciado_nfeprodutor_numero"].ToString())
                    ? null
                    : (int?)int.Parse(reader["dfedoctoreferenciado_nfeprodutor_numero"].ToString()))
            };
            // ChaveCTe follows the same NULL-to-empty-string rule as ChaveNFe.
            docto.ChaveCTe = reader["dfedoctoreferenciado_chavecte"].ToString();
            // NumeroEcf and NumeroCoo use the same null check as the note numbers before parsing;
            // Modelo is plain text.
            docto.DadosEcf = new DfeDoctoReferenciadoEcf
            {
                Modelo = reader["dfedoctoreferenciado_ecf_modelo"].ToString(),
                NumeroEcf = (Funcoes.IsNull(
                    reader["dfedoctoreferenciado_ecf_numero"].ToString())
                    ? null
                    : (int?)int.Parse(
                        reader["dfedoctoreferenciado_ecf_numero"].ToString())),
                NumeroCoo = (Funcoes.IsNull(
                    reader["dfedoctoreferenciado_ecf_numerocoo"].ToString())
                    ? null
                    : (int?)int.Parse(
                        reader["dfedoctoreferenciado_ecf_numerocoo"].ToString()))
            };
            // The Id set here is the one Salvar later sends back as _dfedoctoreferenciado_id.
            return docto;
        }

        #endregion
    }
}

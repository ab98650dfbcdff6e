/*
 * Stores and reads romaneioentrega_item rows, each linking a romaneio to a sale item with a
 * quantity. Saving uses a stored procedure that returns the id. Listar assembles its SQL from
 * optional filters. In Grade mode it also joins the sale item, product, sale, client and deposit,
 * and fills VendaItem through VendaItemAdoPg's mapper before adding display fields.
 * DataReaderToClass maps only the item's own columns.
 */
using System;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using System.Data.Common;
using System.Text;
using Lorlaren.Tools;
using System.Linq;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class RomaneioEntregaItemAdoPg : ClasseAdoPg, IRomaneioEntregaItemAdo
    {
        public RomaneioEntregaItemAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Romaneio and VendaItem are dereferenced here, so both must be set. The returned _id
        /// replaces item.Id, with the old Id passed to StrToLongDef as the fallback.
        /// </summary>
        public void Salvar(RomaneioEntregaItem item)
        {
            using (var cmd = _Conexao.GetCommand("sp_romaneioentrega_item"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_romaneioitem_id", NpgsqlDbType.Bigint, item.Id);
                cmd.Parameters.AddWithValue("_romaneio_id", NpgsqlDbType.Bigint, item.Romaneio.Id);
                cmd.Parameters.AddWithValue("_vendaitem_id", NpgsqlDbType.Bigint, item.VendaItem.Id);
                cmd.Parameters.AddWithValue("_romaneioitem_quantidade", NpgsqlDbType.Numeric, item.Quantidade);
                cmd.Parameters.AddWithValue("_romaneioitem_observacao", NpgsqlDbType.Varchar, item.Observacao);
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint).Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                item.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(item.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from romaneioentrega_item where romaneioitem_id = @romaneioitem_id"))
            {
                cmd.Parameters.AddWithValue("romaneioitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Sets romaneioitem_empresanota. Listar's hasEmpresaNota filter tests whether this column
        /// is null, and DataReaderToClass turns it into EmpresaNota.
        /// </summary>
        public void VincularEmpresaNota(long id, int IdEmpresa)
        {
            using (var cmd = _Conexao.GetCommand("update romaneioentrega_item set romaneioitem_empresanota = @romaneioitem_empresanota where romaneioitem_id = @romaneioitem_id"))
            {
                cmd.Parameters.AddWithValue("romaneioitem_empresanota", NpgsqlDbType.Integer, IdEmpresa);
                cmd.Parameters.AddWithValue("romaneioitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the first matching row mapped, or null when none is found.
        /// </summary>
        public RomaneioEntregaItem Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from romaneioentrega_item where romaneioitem_id = @romaneioitem_id"))
            {
                cmd.Parameters.AddWithValue("romaneioitem_id", NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }
            return null;
        }

        public List<RomaneioEntregaItem> Listar(RomaneioEntrega romaneio, VendaItem vendaitem, RomaneioStatus[] statusRomaneio, bool? hasEmpresaNota, CargaBusca carga)
        {
            var query = new StringBuilder();
            query.AppendLine("select romaneioentrega_item.* from romaneioentrega_item");
            // vendaitem.* is selected so VendaItemAdoPg's mapper finds its columns in the same
            // row. Deposito is left-joined so items with no deposit are still returned.
            if (carga == CargaBusca.Grade)
            {
                query.Clear();
                query.AppendLine("select romaneioentrega_item.*, vendaitem.*, produto.produto_nome, vendaitem.deposito_id, deposito.deposito_nome,");
                query.AppendLine("venda.venda_datahora, venda.venda_isfiscal, venda.pessoa_cliente, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia from romaneioentrega_item");
                query.AppendLine("inner join vendaitem on vendaitem.vendaitem_id = romaneioentrega_item.vendaitem_id");
                query.AppendLine("inner join produto   on produto.produto_id = vendaitem.produto_id");
                query.AppendLine("inner join venda     on venda.venda_id     = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
                query.AppendLine("inner join pessoa    on pessoa.pessoa_id   = venda.pessoa_cliente");
                query.AppendLine("left  join deposito  on deposito.deposito_id = vendaitem.deposito_id");
            }
            // romaneioentrega is joined only when a status filter is given, because the status
            // column lives there.
            if (statusRomaneio != null)
                query.AppendLine("inner join romaneioentrega on romaneioentrega.romaneio_id = romaneioentrega_item.romaneio_id");

            query.AppendLine("where 1 = 1");
            if ((romaneio?.Id ?? 0) > 0)
                query.AppendLine("and romaneioentrega_item.romaneio_id = @romaneio_id");
            if ((vendaitem?.Id ?? 0) > 0)
                query.AppendLine("and romaneioentrega_item.vendaitem_id = @vendaitem_id");
            if (statusRomaneio != null)
                query.AppendLine("and romaneioentrega.romaneio_status in (" + string.Join(", ", statusRomaneio.Cast<int>().ToArray()) + ")");
            if (hasEmpresaNota.HasValue)
                query.AppendLine("and romaneioentrega_item.romaneioitem_empresanota is " + (hasEmpresaNota.Value ? "not null" : "null") + " ");

            var retorno = new List<RomaneioEntregaItem>();
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                // For a null object the lifted comparison is false, so these tests match the ones
                // that wrote the placeholders.
                if (romaneio?.Id > 0)
                    cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, romaneio.Id);
                if (vendaitem?.Id > 0)
                    cmd.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, vendaitem.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    while (reader.Read())
                    {
                        var itemRomaneio = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            // The lines that follow write into Produto, Venda and Venda.Cliente of
                            // the mapped sale item. They therefore rely on that mapper returning
                            // those objects.
                            itemRomaneio.VendaItem = new VendaItemAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
                            itemRomaneio.VendaItem.Produto.Nome = reader["produto_nome"].ToString();
                            // The stored sale time is converted to local time before it is
                            // assigned.
                            itemRomaneio.VendaItem.Venda.DataHora = Convert.ToDateTime(reader["venda_datahora"]).ToLocalTime();
                            itemRomaneio.VendaItem.Venda.Cliente.Id = long.Parse(reader["pessoa_cliente"].ToString());
                            itemRomaneio.VendaItem.Venda.Cliente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            itemRomaneio.VendaItem.Venda.Cliente.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                            // Only a stored value of 1 counts as fiscal.
                            itemRomaneio.VendaItem.Venda.IsFiscal = Convert.ToInt32(reader["venda_isfiscal"].ToString()) == 1;
                            // deposito_id is empty when the left join found no deposit. In that
                            // case Deposito is left as the mapper set it.
                            if (reader["deposito_id"].ToString().IsNotNull())
                                itemRomaneio.VendaItem.Deposito = new Deposito { Id = int.Parse(reader["deposito_id"].ToString()), Nome = reader["deposito_nome"].ToString() };
                        }
                        retorno.Add(itemRomaneio);
                    }
            }
            return retorno;
        }

        /// <summary>
        /// Romaneio and VendaItem come back holding only their Id, and Listar's Grade mode replaces
        /// VendaItem afterwards. EmpresaNota is null when its column is null.
        /// </summary>
        internal RomaneioEntregaItem DataReaderToClass(DbDataReader reader)
        {
            return new RomaneioEntregaItem
            {
                Id = long.Parse(reader["romaneioitem_id"].ToString()),
                Romaneio = new RomaneioEntrega { Id = long.Parse(reader["romaneio_id"].ToString()) },
                VendaItem = new VendaItem { Id = long.Parse(reader["vendaitem_id"].ToString()) },
                Quantidade = decimal.Parse(reader["romaneioitem_quantidade"].ToString()),
                Observacao = reader["romaneioitem_observacao"].ToString(),
                EmpresaNota = reader["romaneioitem_empresanota"].ToString().IsNotNull() ? new Empresa { Id = int.Parse(reader["romaneioitem_empresanota"].ToString()) } : null,
            };
        }
    }
}

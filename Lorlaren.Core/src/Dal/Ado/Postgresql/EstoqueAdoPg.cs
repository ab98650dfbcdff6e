/*
 * Queries stock rows, each holding a quantity and a reserved amount per product, deposit and lot.
 * Every method builds its SQL in a StringBuilder and appends optional filters, adding the matching
 * parameters under the same conditions. Rows are mapped through DataReaderToClass, which gives
 * Deposito and Produto their ids only. The Grade load joins deposito and produto to add their
 * names, and ListarDepositos sums stock per deposit and builds each deposit from the same row
 * through DepositoAdoPg.
 */
using Npgsql;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class EstoqueAdoPg
      : ClasseAdoPg, IEstoqueAdo
  {
    public EstoqueAdoPg(Conexao conexao)
      : base(conexao) { }
    public Estoque Carregar(Produto produto, Deposito deposito, string lote)
    {
      StringBuilder __query = new StringBuilder();
      __query.AppendLine("select * from estoque");
      __query.AppendLine("where produto_id = @produto_id and deposito_id = @deposito_id");
      // The lot filter is added only for a lot that Funcoes.IsNull does not reject. Without it,
      // every lot of the product in that deposit matches, and limit 1 keeps the first row the
      // database returns.
      if (!Funcoes.IsNull(lote))
        __query.AppendLine("and estoque_lote = @estoque_lote");
      __query.AppendLine("limit 1");

      using (NpgsqlCommand __comando = _Conexao.GetCommand(__query.ToString()))
      {
        __comando.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
        __comando.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);
        // This condition must match the one that appended the clause, or the query would reference
        // a parameter that was never added.
        if (!Funcoes.IsNull(lote))
          __comando.Parameters.AddWithValue("estoque_lote", NpgsqlDbType.Varchar, lote);

        using (NpgsqlDataReader __reader = _Conexao.ExecuteReader(__comando))
          if (__reader.Read())
            return this.DataReaderToClass(__reader);
      }

      // When nothing matches, this method returns an empty Estoque rather than null, unlike the
      // loaders in the other classes.
      return new Estoque();
    }

    public List<Estoque> Listar(Produto produto, CargaBusca carga)
    {
      StringBuilder __query = new StringBuilder();
      __query.AppendLine("select * from estoque e");
      // For Grade the plain select is cleared and replaced by one that joins deposito and produto
      // to get their names. The alias e appears in both forms because the where and order by
      // clauses use it.
      if (carga == CargaBusca.Grade)
      {
        __query.Clear();
        __query.AppendLine("select e.*, d.deposito_nome, p.produto_nome from estoque e");

        __query.AppendLine("inner join deposito d on d.deposito_id = e.deposito_id");
        __query.AppendLine("inner join produto p on p.produto_id = e.produto_id");
      }
      __query.AppendLine("where e.produto_id = @produto_id");
      __query.AppendLine("order by e.deposito_id, e.estoque_lote");

      List<Estoque> __result = new List<Estoque>();
      using (NpgsqlCommand __comando = _Conexao.GetCommand(__query.ToString()))
      {
        __comando.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

        using (NpgsqlDataReader __reader = _Conexao.ExecuteReader(__comando))
          while (__reader.Read())
          {
            Estoque estoque = this.DataReaderToClass(__reader);
            // The name columns exist only in the Grade query, so they are read only then.
            // DataReaderToClass has already created the Deposito and Produto objects that receive
            // them.
            if (carga == CargaBusca.Grade)
            {
              estoque.Deposito.Nome = __reader["deposito_nome"].ToString();
              estoque.Produto.Nome = __reader["produto_nome"].ToString();
            }
            __result.Add(estoque);
          }
      }
      return __result;
    }

    public List<Estoque> Listar(Empresa empresa, Deposito deposito, CargaBusca carga)
    {
      StringBuilder __query = new StringBuilder();
      __query.AppendLine("select * from estoque");
      // Grade always joins deposito. Otherwise deposito is joined only when filtering by company,
      // because that filter reads deposito.empresa_id.
      if (carga == CargaBusca.Grade)
      {
        __query.Clear();
        __query.AppendLine("select estoque.*, produto.produto_nome, deposito.deposito_nome from estoque");
        __query.AppendLine("inner join deposito           on deposito.deposito_id = estoque.deposito_id");
        __query.AppendLine("inner join produto            on produto.produto_id = estoque.produto_id");
      }
      else
        if (empresa?.Id > 0)
        __query.AppendLine("inner join deposito on deposito.deposito_id = estoque.deposito_id");

      // where 1 = 1 lets each optional filter begin with and. With no deposit and no company
      // filter, every stock row is returned.
      __query.AppendLine("where 1 = 1");
      if (deposito?.Id > 0)
        __query.AppendLine("and estoque.deposito_id = @deposito_id");
      if (empresa?.Id > 0)
        __query.AppendLine("and deposito.empresa_id = @empresa_id");

      List<Estoque> __result = new List<Estoque>();
      using (NpgsqlCommand __comando = _Conexao.GetCommand(__query.ToString()))
      {
        // Parameters follow the same conditions as the clauses above, so a null object or an id of
        // 0 adds neither the clause nor the parameter.
        if (deposito?.Id > 0)
          __comando.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);
        if (empresa?.Id > 0)
          __comando.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

        using (NpgsqlDataReader __reader = _Conexao.ExecuteReader(__comando))
          while (__reader.Read())
          {
            Estoque estoque = this.DataReaderToClass(__reader);
            // Grade rows also carry the product name, the lot and the deposit name taken from the
            // joined query.
            if (carga == CargaBusca.Grade)
            {
              if (deposito != null)
                estoque.Deposito.Nome = __reader["deposito_nome"].ToString();
              estoque.Produto.Nome = __reader["produto_nome"].ToString();
              estoque.Lote = __reader["estoque_lote"].ToString();
              estoque.Deposito.Nome = __reader["deposito_nome"].ToString();
            }
            __result.Add(estoque);
          }
      }
      return __result;
    }

    public List<Estoque> ListarDepositos(Produto produto)
    {
      StringBuilder __query = new StringBuilder();
      // Starts from deposito and left joins the product's stock, so every deposit appears,
      // including those with no stock row for this product. null as produto_id and null as
      // estoque_lote fill the columns that DataReaderToClass reads.
      __query.AppendLine("select d.deposito_id, d.empresa_id, d.deposito_nome, d.deposito_iscentrodistribuicao, null as produto_id, null as estoque_lote,");
      // The sums run over all lots in a deposit, and coalesce turns the missing sum of a deposit
      // without rows into 0. For example, lots holding 5 and 3 give 8, and a deposit with no stock
      // gives 0.
      __query.AppendLine("coalesce(sum(e.estoque_quantidade), 0) as estoque_quantidade,");
      __query.AppendLine("coalesce(sum(e.estoque_reservado), 0) as estoque_reservado  from deposito d");
      __query.AppendLine("left join estoque e on e.deposito_id = d.deposito_id and e.produto_id = @produto_id");
      // group by 1 to 6 refers to the select list by position: the four deposit columns and the
      // two null constants. As a result, one row comes back per deposit.
      __query.AppendLine("group by 1, 2, 3, 4, 5, 6 order by d.deposito_nome;");

      List<Estoque> __result = new List<Estoque>();
      using (NpgsqlCommand __comando = _Conexao.GetCommand(__query.ToString()))
      {
        __comando.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

        using (NpgsqlDataReader __reader = _Conexao.ExecuteReader(__comando))
          while (__reader.Read())
          {
            Estoque estoque = this.DataReaderToClass(__reader);
            // The row carries no product id, so the Produto passed in replaces the one holding
            // only an id that DataReaderToClass built.
            estoque.Produto = produto;
            // The Deposito is rebuilt from the same reader row, which is why the query selects the
            // deposit's own columns.
            estoque.Deposito = new DepositoAdoPg(this._ConexaoOrigem).DataReaderToClass(__reader);
            __result.Add(estoque);
          }
      }

      return __result;
    }

    public List<Estoque> ListarLotes(Produto produto, Deposito deposito)
    {
      List<Estoque> __result = new List<Estoque>();
      StringBuilder __query = new StringBuilder();
      __query.AppendLine("select * from estoque");
      __query.AppendLine("where 1 = 1");
      // Both filters are optional; with neither, all stock rows come back ordered by lot.
      if (produto?.Id > 0)
        __query.AppendLine("and produto_id = @produto_id");
      if (deposito?.Id > 0)
        __query.AppendLine("and deposito_id = @deposito_id");
      __query.AppendLine("order by estoque_lote");

      using (NpgsqlCommand __comando = _Conexao.GetCommand(__query.ToString()))
      {
        if (produto?.Id > 0)
          __comando.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
        if (deposito?.Id > 0)
          __comando.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);

        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(__comando))
          while (reader.Read())
            __result.Add(this.DataReaderToClass(reader));
      }
      return __result;
    }

    /// <summary>
    /// Marked internal so other classes in the assembly can map stock rows. The ids are parsed with
    /// 0 passed as the default. Quantities are formatted by ToString and parsed by decimal.Parse
    /// under the same current culture, so the round trip agrees. A NULL quantity gives an empty
    /// string, which makes decimal.Parse throw.
    /// </summary>
    internal Estoque DataReaderToClass(DbDataReader reader)
    {
      return new Estoque()
      {
        Deposito = new Deposito()
        {
          Id = Funcoes.StrToIntDef(reader["deposito_id"].ToString(), 0),
        },
        Produto = new Produto()
        {
          Id = Funcoes.StrToLongDef(reader["produto_id"].ToString(), 0),
        },
        Lote = reader["estoque_lote"].ToString(),
        Quantidade = decimal.Parse(reader["estoque_quantidade"].ToString()),
        Reservado = decimal.Parse(reader["estoque_reservado"].ToString()),
      };
    }
  }
}

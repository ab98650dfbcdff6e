/*
 * Forwards each dashboard query to one ADO object, chosen in the constructor from the connection's
 * configured database model, and returns its dictionaries of Decimal values unchanged. That ADO
 * reference is the only state and all twelve query methods share it. Once construction succeeds,
 * the methods can be called in any order and in any number.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Read-only pass-through to the dashboard ADO. There is no transaction, no log, and no check
    /// on empresa or the dates, which reach the ADO exactly as given.
    /// </summary>
    public sealed class DashboardDal : ClasseDal
    {
        /// <summary>
        /// This is assigned only in the constructor, which throws for any unsupported model, so it
        /// is never null in a constructed instance.
        /// </summary>
        private IDashboardAdo _IDashboardAdo;

        /// <summary>
        /// The ADO receives the base class's _Conexao, so its queries run on that connection.
        /// </summary>
        public DashboardDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an ADO implementation. Any other configured model
            // throws here, at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDashboardAdo = new DashboardAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Week-day series are keyed by String, while day-of-month and hour series are keyed by
        /// Int32. Every method returns Decimal values.
        /// </summary>
        public Dictionary<String, Decimal> VendaLiquidoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            // The dictionary comes back exactly as the ADO built it. Nothing here copies, filters
            // or sorts it.
            return this._IDashboardAdo.VendaLiquidoDiaSemana(empresa, datai, dataf);
        }

        public Dictionary<String, Decimal> VendaLiquidoCustoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaLiquidoCustoDiaSemana(empresa, datai, dataf);
        }

        public Dictionary<Int32, Decimal> VendaLiquidoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaLiquidoDiaMes(empresa, datai, dataf);
        }

        public Dictionary<Int32, Decimal> VendaLiquidoCustoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaLiquidoCustoDiaMes(empresa, datai, dataf);
        }

        /// <summary>
        /// Hour series use Int32 keys, the same key type as the day-of-month series. The type alone
        /// does not show which kind of series a dictionary holds, so callers must track which
        /// method produced it.
        /// </summary>
        public Dictionary<Int32, Decimal> VendaLiquidoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaLiquidoHora(empresa, datai, dataf);
        }

        public Dictionary<Int32, Decimal> VendaLiquidoCustoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaLiquidoCustoHora(empresa, datai, dataf);
        }

        public Dictionary<String, Decimal> VendaBrutoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaBrutoDiaSemana(empresa, datai, dataf);
        }

        /// <summary>
        /// This series has the same String key type as the week-day series above it.
        /// </summary>
        public Dictionary<String, Decimal> DevolucaoBrutoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.DevolucaoBrutoDiaSemana(empresa, datai, dataf);
        }

        public Dictionary<Int32, Decimal> VendaBrutoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaBrutoDiaMes(empresa, datai, dataf);
        }

        /// <summary>
        /// Like VendaBrutoDiaMes, this series is keyed by Int32.
        /// </summary>
        public Dictionary<Int32, Decimal> DevolucaoBrutoMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.DevolucaoBrutoMes(empresa, datai, dataf);
        }

        public Dictionary<Int32, Decimal> VendaBrutoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            return this._IDashboardAdo.VendaBrutoHora(empresa, datai, dataf);
        }

        public Dictionary<Int32, Decimal> DevolucaoBrutoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            // This is the last forwarding method. Any new series added to the ADO needs its own
            // method here to be reachable through this class.
            return this._IDashboardAdo.DevolucaoBrutoHora(empresa, datai, dataf);
        }
    }
}

/*
 * Records and lists how an invoice is split across cost centres. Each save or delete opens a
 * transaction on the shared connection, writes its audit entry through LogDal on that same
 * connection, then runs the storage call and commits only when InTransaction holds. The
 * constructor chooses the storage implementation from the connection's database model; only
 * PostgreSQL has one, so any other model throws when the object is built. Listar passes the load
 * level down to storage and, for Completa, does one more cost-centre load per row.
 */
#region Includes
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using System.Collections.Generic;
using Lorlaren.Tools;
#endregion Includes

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for how an invoice is split across cost centres. Log entries are keyed by
    /// invoice (Codigo) and cost centre (Codigo2).
    /// </summary>
    public sealed class FaturaCentroCustoDal : ClasseDal
    {
        /// <summary>
        /// Stored as Origem on every entry this class writes, so entries from this class can be
        /// filtered by it.
        /// </summary>
        public const string TabelaOrigem = "Fatura-Centro de Custo";

        #region Membros da Classe
        /// <summary>
        /// Assigned once in the constructor and used by every method below.
        /// </summary>
        private IFaturaCentroCustoAdo _IFaturaCentroCustoAdo;
        #endregion Membros da Classe

        #region Construtor da classe
        public FaturaCentroCustoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    this._IFaturaCentroCustoAdo = new Ado.Postgresql.FaturaCentroCustoAdoPg(this._Conexao);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }
        #endregion #region Construtor da classe

        #region Métodos da Classe
        public void Salvar(FaturaCentroCusto faturacentro)
        {
            _Conexao.StartTransaction();

            // Unlike the other classes here, this one writes the entry before the save. The
            // previous row is looked up with the whole object.
            if (!_Conexao.DesativarLogs)
            {
                var faturacentroAntes = this._IFaturaCentroCustoAdo.Carregar(faturacentro);
                string LogDescricao = string.Empty;
                // A stored row means the save is logged as a change. The "[Antes]" percentage
                // comes from that stored row and the "[Depois]" one from the argument, so a save
                // with an unchanged percentage still logs two equal lines.
                if (faturacentroAntes != null)
                {
                    // "N4" prints four decimals with culture separators, so 12.5 becomes
                    // "12.5000%". CentroCusto and Fatura must not be null.
                    LogDescricao = string.Format("Alterou o centro de custo \"{0} - {1}\" da Fatura ({2}) {3}{4}",
                                        faturacentro.CentroCusto.Id, faturacentro.CentroCusto.Nome, faturacentro.Fatura.Tipo.GetEnumDescription(), faturacentro.Fatura.Id, System.Environment.NewLine) +
                                        "[Antes] Porcentagem: " + faturacentroAntes.Porcentagem.ToString("N4") + "%" + System.Environment.NewLine +
                                        "[Depois] Porcentagem: " + faturacentro.Porcentagem.ToString("N4") + "%" + System.Environment.NewLine;
                }
                else
                {
                    //Está inserindo
                    LogDescricao = string.Format("Incluiu o centro de custo \"{0} - {1}\" na Fatura ({2}) {3}{4}",
                                        faturacentro.CentroCusto.Id, faturacentro.CentroCusto.Nome, faturacentro.Fatura.Tipo.GetEnumDescription(), faturacentro.Fatura.Id, System.Environment.NewLine) +
                                        "Porcentagem: " + faturacentro.Porcentagem.ToString("N4") + "%" + System.Environment.NewLine;
                }

                // Operacao repeats the null test above, so the description text and the operation
                // type always agree.
                Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (faturacentroAntes == null) ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = faturacentro.Fatura.Id,
                    Codigo2 = faturacentro.CentroCusto.Id,
                    Descricao = LogDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // This runs whether or not logs are off. Since the lookup happened earlier,
            // faturacentroAntes reflects the row as it stood before this call.
            this._IFaturaCentroCustoAdo.Salvar(faturacentro);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// The removal is logged from the object passed in, with no read of the stored row first.
        /// </summary>
        public void Excluir(FaturaCentroCusto faturacentro)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Unlike Salvar, the text has no percentage and no trailing newline. When logs are
                // on, Fatura and CentroCusto must not be null.
                var log = new Model.Log() { Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = faturacentro.Fatura.Id,
                    Codigo2 = faturacentro.CentroCusto.Id,
                    Descricao = string.Format("Removeu o centro de custo \"{0} - {1}\" da Fatura ({2}) {3}", faturacentro.CentroCusto.Id, faturacentro.CentroCusto.Nome, faturacentro.Fatura.Tipo.GetEnumDescription(), faturacentro.Fatura.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The delete runs even when logs are off, and whether or not a matching row exists.
            this._IFaturaCentroCustoAdo.Excluir(faturacentro);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// With Completa, each CentroCusto is reloaded by its Id.
        /// </summary>
        public List<FaturaCentroCusto> Listar(Fatura fatura, CargaBusca carga = CargaBusca.Grade)
        {
            // The load level is passed to storage too, so Grade and Simples results come back
            // exactly as storage builds them.
            var faturacentros = this._IFaturaCentroCustoAdo.Listar(fatura, carga);
            if (carga == CargaBusca.Completa)
            {
                // Every row must carry a CentroCusto. Each reload builds a new CentroCustoDal and
                // passes no load level, so that method's own default applies.
                foreach (FaturaCentroCusto faturacentro in faturacentros)
                    faturacentro.CentroCusto = new CentroCustoDal(_Conexao).Carregar(faturacentro.CentroCusto.Id);
            };
            return faturacentros;
        }
        #endregion Métodos da Classe
    }
}

/*
 * Persists the items of a fiscal table through an ITabelaFiscalItemAdo chosen from the
 * connection's database model. Salvar and Excluir open a transaction on the shared Conexao and
 * read the current row when logging is enabled. They then apply the change and write an audit Log
 * through LogDal before committing. TabelaFiscalDal creates instances on its own Conexao to fill
 * TabelaFiscal.Itens and to delete each item before deleting the table, so those calls share that
 * connection.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe que realiza as operações da tabela fiscal/ICMS
    /// </summary>
    public sealed class TabelaFiscalItemDal : ClasseDal
    {
        /// <summary>
        /// Used as Log.Origem, kept separate from the parent table's origin string.
        /// </summary>
        public const string TabelaOrigem = "Tabela Fiscal - Item";
        private ITabelaFiscalItemAdo _ITabelaFiscalItemAdo;

        public TabelaFiscalItemDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is implemented; other models throw NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaFiscalItemAdo = new TabelaFiscalItemAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(TabelaFiscalItem item)
        {
            _Conexao.StartTransaction();

            TabelaFiscalItem anterior = null;
            // A non-positive Id means insert and skips the lookup. An unknown positive Id also
            // yields null and is logged as Inclusao.
            if (item.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _ITabelaFiscalItemAdo.Carregar(item.Id);

            // Must follow the lookup above, otherwise the [Antes] text would show the new values.
            _ITabelaFiscalItemAdo.Salvar(item);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                if (anterior == null)
                    descricao = $"Inseriu o item da tabela fiscal ID: {item.Id}.{Environment.NewLine}" +
                        LogString(item);
                else
                    descricao = $"Alterou o item da tabela fiscal ID: {anterior.Id}{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine +
                        LogString(anterior) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine +
                        LogString(item);

                var log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = item.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // No catch here: an exception from the save or from LogDal stops before Commit.
            if (InTransaction) _Conexao.Commit();
        }

        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Read before the delete; if no row exists no log is written, but the delete is
                // still issued.
                var anterior = _ITabelaFiscalItemAdo.Carregar(id);
                if (anterior != null)
                {
                    var log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = anterior.Id,
                        Descricao = $"Excluiu o item da tabela fiscal ID: {anterior.Id}{Environment.NewLine}" +
                            "[Antes]" + Environment.NewLine +
                            LogString(anterior)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ITabelaFiscalItemAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        public TabelaFiscalItem Carregar(int id)
        {
            return _ITabelaFiscalItemAdo.Carregar(id);
        }

        /// <summary>
        /// carga is passed through to the Ado layer; TabelaFiscalDal calls this with
        /// CargaBusca.Grade.
        /// </summary>
        public List<TabelaFiscalItem> Listar(TabelaFiscal tabela, CargaBusca carga = CargaBusca.Grade)
        {
            return _ITabelaFiscalItemAdo.Listar(tabela, carga);
        }

        /// <summary>
        /// Requires item.Tabela to be set, since Tabela.Nome and Tabela.Id are read directly. The
        /// nullable regime and ICMS contributor print an empty string when they have no value;
        /// other enums print via GetEnumDescription. Rates use N4, so an IcmsAliquota of 18 prints
        /// as 18.0000 or 18,0000 depending on the current culture, while IcmsAliquotaInterna uses
        /// N2.
        /// </summary>
        private string LogString(TabelaFiscalItem item)
        {
            return $"Id: {item.Id} Tabela:{item.Tabela.Nome} Cod.:{item.Tabela.Id} Empresa:{item.IdEmpresa}{Environment.NewLine}" +
                $"UF: {Funcoes.GetEnumDescription(item.Uf)} Regime tributário: {(item.RegimeTributario.HasValue ? Funcoes.GetEnumDescription(item.RegimeTributario.Value) : string.Empty)} Contribuinte Icms: {(item.ContribuinteIcms.HasValue ? Funcoes.GetEnumDescription(item.ContribuinteIcms.Value) : string.Empty)}{Environment.NewLine}" +
                $"Cfop: {item.Cfop}  Icms[Cst]: {item.IcmsCst} Icms[Redução]:{item.IcmsReducao:N4} Icms[Alíquota]:{item.IcmsAliquota:N4} " +
                $"Icms[Aliq. Interna]{item.IcmsAliquotaInterna:N2} Icms[Mot. Desoneração]{item.IcmsMotivoDesoneracao} " +
                $"Icms[Aliq. Diferimento]: {item.IcmsAliquotaDiferimento:N4} Icms[Crédito]: {item.IcmsCredito:N4}{Environment.NewLine}" +
                $"Icms ST[Iva]: {item.IcmsStIva:N4}  Icms ST[Redução] {item.IcmsStAliquota:N4} Icms ST[Alíquota] {item.IcmsStAliquota:N4}{Environment.NewLine}" +
                $"Fcp: {item.Fcp:N4} Fcp ST: {item.FcpSt:N4} Fcp Interno:{item.FcpInterno:N4} Fcp ST Interno: {item.FcpStInterno:N4}  PST: {item.PSt:N4}{Environment.NewLine}" +
                $"Icms Efetivo [Redução]: {item.IcmsEfetivoReducao:N4} Icms Efetivo [Alíquota]: {item.IcmsEfetivoReducao:N4}{Environment.NewLine}" +
                $"Pis [Cst]: {item.PisCst} Pis[Alíquota]: {item.PisAliquota:N4}  Cofins [Cst]: {item.CofinsCst} Cofins[Alíquota]: {item.CofinsAliquota:N4}";
        }
    }
}

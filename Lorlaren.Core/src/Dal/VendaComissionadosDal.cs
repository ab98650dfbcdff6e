/*
 * Saves, deletes and lists the comissionados of a venda, each identified by the pair of Venda and
 * Pessoa rather than by an Id of its own. When logs are on, Salvar and Excluir start a transaction
 * on the shared Conexao and look up the current row by that pair. They then write an audit Log
 * keyed by venda Id, with the pessoa Id added on save. They commit only when InTransaction is
 * true. Listar reloads each Pessoa at Simples level after the ADO query.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public class VendaComissionadosDal : ClasseDal
    {
        public const string TabelaOrigem = "Venda-Comissionado";
        private IVendaComissionadoAdo _IVendaComissionadoAdo;
        /// <summary>
        /// Only AdoPostgreSQL is supported; any other database model makes the constructor throw
        /// NotImplementedException.
        /// </summary>
        public VendaComissionadosDal(Conexao conexao)
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IVendaComissionadoAdo = new VendaComissionadoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(VendaComissionado comissionado)
        {
            _Conexao.StartTransaction();
            VendaComissionado cadastrado = null;
            // There is no Id check here: whether the save is logged as an insert or an update
            // depends only on whether Carregar finds a row for this Venda and Pessoa.
            if (!_Conexao.DesativarLogs)
                cadastrado = _IVendaComissionadoAdo.Carregar(comissionado.Venda, comissionado.Pessoa);
            _IVendaComissionadoAdo.Salvar(comissionado);
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // The insert text uses the new comissionado's values. The update text takes the
                // name and Id from the stored record and shows type and commission rate before and
                // after, with the rate formatted as N2 followed by " %". Ex: 5 becomes "5.00 %",
                // with the decimal separator set by the current culture.
                if (cadastrado == null)
                    descricao = string.Format("Inseriu o {0} \"{1}\" (Id: {2}) ",comissionado.Tipo.GetEnumDescription(), comissionado.Pessoa.NomeFantasia, comissionado.Pessoa.Id) + 
                        string.Format("na Venda {0} da Empresa {1}", comissionado.Venda.Id, comissionado.Venda.IdEmpresa);
                else
                    descricao = string.Format("Alterou o {0} \"{1}\" (Id: {2}) na Venda {3} da Empresa {4}{5}", comissionado.Tipo.GetEnumDescription(), cadastrado.Pessoa.NomeFantasia, cadastrado.Pessoa.Id, comissionado.Venda.Id, comissionado.Venda.IdEmpresa, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + "Tipo:" + cadastrado.Tipo.GetEnumDescription() + " Comissão (Aliq.): " + cadastrado.ComissaoAliquota.ToString("N2") + " %"
                        + Environment.NewLine + "[Depois]" + Environment.NewLine + "Tipo:" + comissionado.Tipo.GetEnumDescription() + " Comissão (Aliq.): " + comissionado.ComissaoAliquota.ToString("N2") + " %";
                Log log = new Log { Origem = TabelaOrigem, Operacao = cadastrado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = comissionado.Venda.Id,Codigo2 = comissionado.Pessoa.Id, Descricao = descricao };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        public void Excluir(Venda venda, Pessoa pessoa)
        {
            _Conexao.StartTransaction();
            VendaComissionado cadastrado = null;
            if (!_Conexao.DesativarLogs)
                cadastrado = _IVendaComissionadoAdo.Carregar(venda, pessoa);
            _IVendaComissionadoAdo.Excluir(venda, pessoa);
            if (cadastrado != null && !_Conexao.DesativarLogs)
            {
                // This log sets Codigo to the venda Id only; Codigo2 is left unset, unlike the one
                // written by Salvar.
                Log log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.Exclusao, Codigo = cadastrado.Venda.Id, Descricao = string.Format("Removeu o {0} \"{1}\" (Id: {2}){3} da venda {4} da Empresa {5}", cadastrado.Tipo.GetEnumDescription(), cadastrado.Pessoa.NomeFantasia, cadastrado.Pessoa.Id, Environment.NewLine, cadastrado.Venda.Id, cadastrado.Venda.IdEmpresa) };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        public List<VendaComissionado> Listar(Venda venda, CargaBusca carga = CargaBusca.Simples)
        {
            List<VendaComissionado> comissionados = _IVendaComissionadoAdo.Listar(venda, carga);
            // This makes one PessoaDal call per row, so the Pessoa returned by the ADO only needs
            // to carry its Id.
            foreach (var comissionado in comissionados)
                comissionado.Pessoa = new PessoaDal(_Conexao).Carregar(comissionado.Pessoa.Id, CargaBusca.Simples);
            return comissionados;
        }
    }
}

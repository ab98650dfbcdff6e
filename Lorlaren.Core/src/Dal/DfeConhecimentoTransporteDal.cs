/*
 * Keeps the link between a DFe and a transport document (conhecimento), together with its value,
 * and reads, saves and deletes it by that pair through a PostgreSQL ADO object. Writes start a
 * transaction on the shared connection and add an audit log row whose Codigo and Codigo2 hold the
 * two Ids. They commit only when InTransaction is set. With a Completa load, Listar fills each
 * row's DFe and conhecimento either from the filter objects passed in or by loading them row by
 * row.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeConhecimentoTransporteDal : ClasseDal
    {
        public const string TabelaOrigem = "Dfe-Conhecimento";

		private IDfeConhecimentoTransporteAdo _IDfeConhecimentoTransporteAdo;

        public DfeConhecimentoTransporteDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeConhecimentoTransporteAdo = new Ado.Postgresql.DfeConhecimentoTransporteAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(DfeConhecimentoTransporte dfeconhecimento)
        {
            _Conexao.StartTransaction();
            DfeConhecimentoTransporte dfeConhecimentoOld = null;
			// Unlike a single-key save, the previous row is looked up whenever logging is on, with
			// no Id check. Whether a row already exists for this pair decides whether the log says
			// insertion or change.
			if (!_Conexao.DesativarLogs)
            {
                dfeConhecimentoOld = _IDfeConhecimentoTransporteAdo.Carregar(dfeconhecimento.Dfe, dfeconhecimento.Conhecimento);
            }
            _IDfeConhecimentoTransporteAdo.Salvar(dfeconhecimento);
            //Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs)
			{
				string descricao = string.Empty;
                if (dfeConhecimentoOld == null)
                {
                    descricao = $"Inseriu a relação Dfe-Conhecimento. Dfe Id: {dfeconhecimento.Dfe.Id} Conhecimento Id: {dfeconhecimento.Conhecimento.Id} Valor: {dfeconhecimento.Valor:C2}";
                } else
                {
                    // Only Valor is compared in the change entry, formatted with C2, which is
                    // currency in the current culture.
                    descricao = $"Alterou a relação Dfe-Conhecimento. Dfe Id: {dfeconhecimento.Dfe.Id} Conhecimento Id: {dfeconhecimento.Conhecimento.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}Valor: {dfeConhecimentoOld.Valor:C2}" +
                        $"[Depois]{Environment.NewLine}Valor: {dfeconhecimento.Valor:C2}";
                }
				Log logBanco = new Log(){Origem = TabelaOrigem
					,Operacao = dfeConhecimentoOld == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao
					,Codigo = dfeconhecimento.Dfe.Id
					,Codigo2 = dfeconhecimento.Conhecimento.Id
					,Descricao = descricao};
				new LogDal(_Conexao).Salvar(logBanco);
			}
            //-----------------------------------------------------
            if (InTransaction) { _Conexao.Commit(); }
        }
        
        public void Excluir(Dfe dfe, ConhecimentoTransporte conhecimento)
        {
            _Conexao.StartTransaction();
			//Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs)
			{
                // Read before the delete so the removed value can be logged; a missing link writes
                // no log, but the delete still runs.
                var dfeConhecimentoOld = _IDfeConhecimentoTransporteAdo.Carregar(dfe, conhecimento);
				if (dfeConhecimentoOld != null)
				{
					Log logBanco = new Log(){Origem = TabelaOrigem
						,Operacao = TipoOperacaoLog.Exclusao
						,Codigo = dfe.Id
						,Codigo2 = conhecimento.Id
						,Descricao = $"Excluiu a relação Dfe-Conhecimento. Dfe Id: {dfe.Id} Conhecimento Id: {conhecimento.Id} Valor: {dfeConhecimentoOld.Valor:C2}"};
					new LogDal(_Conexao).Salvar(logBanco);
				}
			}
			//-----------------------------------------------------
			_IDfeConhecimentoTransporteAdo.Excluir(dfe, conhecimento);
            if (InTransaction) { _Conexao.Commit(); }
        }

		public DfeConhecimentoTransporte Carregar(Dfe dfe, ConhecimentoTransporte conhecimento)
		{
			var dfeConhecimentoTransporte =  _IDfeConhecimentoTransporteAdo.Carregar(dfe, conhecimento);
			if (dfeConhecimentoTransporte != null)
			{
				// The caller's Dfe and conhecimento instances replace whatever the ADO filled in,
				// so the result shares those objects with the caller.
				dfeConhecimentoTransporte.Dfe = dfe;
				dfeConhecimentoTransporte.Conhecimento = conhecimento;
			}
			return dfeConhecimentoTransporte;
		}

		public List<DfeConhecimentoTransporte> Listar(Dfe dfe = null, ConhecimentoTransporte conhecimento = null,
			CargaBusca carga = CargaBusca.Simples)
		{
			var dfeconhecimento = _IDfeConhecimentoTransporteAdo.Listar(dfe, conhecimento);
			// With Completa, a filter object passed in is reused for every row; a filter left null
			// makes each row load its own object with a Simples load, one extra load per row.
			// Example: Listar(dfe: x, carga: Completa) sets every c.Dfe to x and loads each
			// c.Conhecimento by its own Id.
			if (carga == CargaBusca.Completa)
			{
				foreach (var c in dfeconhecimento)
				{
                    c.Dfe = dfe ?? new DfeDal(_Conexao).Carregar(c.Dfe.Id, CargaBusca.Simples);
                    c.Conhecimento = conhecimento ?? new ConhecimentoTransporteDal(_Conexao).Carregar(c.Conhecimento.Id, CargaBusca.Simples);
				}
			}
			return dfeconhecimento;
		}
	}
}

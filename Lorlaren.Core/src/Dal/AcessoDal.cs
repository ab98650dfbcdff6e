/*
 * Wraps the PostgreSQL store for access records: saves go straight through, and a full load swaps
 * the record's company and user for copies loaded in simple form by their own DAL classes.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class AcessoDal : ClasseDal
    {
        public const string TabelaOrigem = "Acesso";

        IAcessoAdo _IAcessoAdo;

        public AcessoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IAcessoAdo = new AcessoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Acesso acesso)
        {
            _IAcessoAdo.Salvar(acesso);
        }

        public Acesso Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            var acesso = _IAcessoAdo.Carregar(id);
            if (acesso != null && carga == CargaBusca.Completa)
            {
                // Reads acesso.Empresa.Id and acesso.Usuario.Id from the stored record, so both
                // references must be set after the first load; both nested loads ask for Simples,
                // not Completa.
                acesso.Empresa = new EmpresaDal(_Conexao).Carregar(acesso.Empresa.Id, CargaBusca.Simples);
                acesso.Usuario = new UsuarioDal(_Conexao).Carregar(acesso.Usuario.Id, CargaBusca.Simples);
            }
            return acesso;
        }
    }
}

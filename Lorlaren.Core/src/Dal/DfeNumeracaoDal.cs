/*
 * Reads and writes the DFe numbering configuration per company and DFe model through a PostgreSQL
 * ADO chosen at construction. Every method delegates directly, with no transaction or audit log.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeNumeracaoDal : ClasseDal
    {
        private Dal.Ado.IDfeNumeracaoAdo _IDfeNumeracaoAdo;

        public DfeNumeracaoDal(Conexao conexao) : base(conexao)
        {
            // Any database model other than AdoPostgreSQL throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeNumeracaoAdo = new Dal.Ado.Postgresql.DfeNumeracaoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Model.DfeNumeracao numeracao)
        {
            _IDfeNumeracaoAdo.Salvar(numeracao);
        }

        public Model.DfeNumeracao Carregar(int idEmpresa, Model.DfeModelo modelo)
        {
            // Builds an Empresa with only Id set and delegates to the overload below, so the
            // lookup relies on nothing but that Id.
            return Carregar(new Model.Empresa() { Id = idEmpresa }, modelo);
        }

        public Model.DfeNumeracao Carregar(Model.Empresa empresa, Model.DfeModelo modelo)
        {
            return _IDfeNumeracaoAdo.Carregar(empresa, modelo);
        }

        public List<Model.DfeNumeracao> Listar(Model.Empresa empresa)
        {
            return _IDfeNumeracaoAdo.Listar(empresa);
        }
    }
}

using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados da relação de entrada de estoque com o DFe.
    /// </summary>
    public sealed class DfeEntradaEstoqueDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeEntradaEstoqueAdo _IDfeEntradaEstoqueAdo;

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeEntradaEstoqueDal(Conexao conexao)
            : base(conexao)
        {
            // Any database model other than PostgreSQL throws ArgumentException when the Dal is
            // built.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeEntradaEstoqueAdo = new DfeEntradaEstoqueAdoPg(_Conexao);
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="entrada">Objeto de persistência da entrada de estoque.</param>
        public void Salvar(DfeEntradaEstoque entrada)
        {
            // No transaction is started and no audit log is written. The save runs in whatever
            // transaction state the connection already has.
            _IDfeEntradaEstoqueAdo.Salvar(entrada);
        }

        /// <summary>
        /// Exclui o registro da base de dados.
        /// </summary>
        /// <param name="dfe">DFe para exclusão da persitência de entrada.</param>
        public void Excluir(Dfe dfe)
        {
            // Deletion is keyed by the DFe alone and, like Salvar, leaves no log entry.
            _IDfeEntradaEstoqueAdo.Excluir(dfe);
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com o DFe passado.
        /// </summary>
        /// <param name="dfe">DFe para carga do registro que será recuperado da base de dados.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeEntradaEstoque Carregar(Dfe dfe)
        {
            return _IDfeEntradaEstoqueAdo.Carregar(dfe);
        }
    }
}

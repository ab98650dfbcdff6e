using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados da fatura de uma NFe.
    /// </summary>
    public sealed class DfeFaturaDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeFaturaAdo _IDfeFaturaAdo;

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeFaturaDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Other models throw in the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeFaturaAdo = new DfeFaturaAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="dfe">Objeto DFe para ser usado na persistência.</param>
        /// <param name="fatura">Fatura que será persistida.</param>
        public void Salvar(Dfe dfe, Fatura fatura)
        {
            // The DFe–Fatura link is written with no transaction and no audit log.
            _IDfeFaturaAdo.Salvar(dfe, fatura);
        }

        /// <summary>
        /// Exclui o registro da base de dados.
        /// </summary>
        /// <param name="dfe">DFe a ser usado para a fatura.</param>
        /// <param name="fatura">Fatura a ser excluída.</param>
        public void Excluir(Dfe dfe, Fatura fatura)
        {
            _IDfeFaturaAdo.Excluir(dfe, fatura);
        }

        /// <summary>
        /// Retorna a lista das faturas do DFe.
        /// </summary>
        /// <param name="dfe">Parâmetro do DFe para ser consultado.</param>
        /// <returns>Retorna a lista das faturas.</returns>
        public List<Fatura> Listar(Dfe dfe, bool somenteAtivos = true)
        {
            List<Fatura> faturas = _IDfeFaturaAdo.Listar(dfe);
            // The Ado returns every linked Fatura. Filtering happens in memory and by default
            // drops every status except Ativo, so the result may be empty even when links exist.
            if (somenteAtivos)
                faturas.RemoveAll(f => f.Status != FaturaStatus.Ativo);

            return faturas;
        }

        /// <summary>
        /// Retorna todas as DFes da fatura.
        /// </summary>
        /// <param name="fatura">Parâmetro da fatura para ser consultado.</param>
        /// <returns>Retorna a lista de DFes.</returns>
        public List<Dfe> Listar(Fatura fatura)
        {
            // This overload applies no status filter.
            return _IDfeFaturaAdo.Listar(fatura);
        }
    }
}

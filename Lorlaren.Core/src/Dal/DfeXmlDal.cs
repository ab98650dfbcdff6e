using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe responsavel pelo acesso ao banco de dados das informações 
    /// do XML dos Documentos Fiscais Eletronicos.
    /// </summary>
    public sealed class DfeXmlDal : ClasseDal
    {
        readonly IDfeXmlAdo _IDfeXmlAdo;

        /// <summary>
        /// Construtor da classe do acesso ao banco das informações do Xml dos DFe
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeXmlDal(Conexao conexao) 
            : base(conexao)
        {
            // Only PostgreSQL has an Ado here; any other ModeloDatabase throws when the object is
            // built.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeXmlAdo = new DfeXmlAdoPg(_Conexao);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Salvar o XML do Dfe
        /// </summary>
        /// <param name="dfexml">Objeto do XML do Dfe</param>
        public void Salvar(DfeXml dfexml)
        {
            // Passed straight to the Ado. No transaction is started here and no audit entry is
            // written, unlike the save methods of the other Dal classes.
            _IDfeXmlAdo.Salvar(dfexml);
        }

        /// <summary>
        /// Carregar o objeto do xml de um Dfe informado
        /// </summary>
        /// <param name="id">Id do Dfe </param>
        public DfeXml Carregar(long id)
        {
            /* Informações não são alteradas, não aplicar criação de log.*/
            return _IDfeXmlAdo.Carregar(id);
        }

        /// <summary>
        /// Carregar o objeto de um XML de um Dfe com a chave de acesso informada
        /// </summary>
        /// <param name="chave">Chave de acesso</param>
        /// <returns>Retorna os dados do XML do Dfe</returns>
        public DfeXml Carregar(string chave)
        {
            /* Informações não são alteradas, não aplicar criação de log.*/
            return _IDfeXmlAdo.Carregar(chave);
        }

        /// <summary>
        /// Listar todos os xml de Dfe com as informações passadas como parâmetros
        /// </summary>
        /// <param name="chave">Chave de acesso do xml</param>
        /// <param name="datai">Data inicial ou Data de início  referente ao recibo do XML</param>
        /// <param name="dataf">Data final ou Data fim referente ao recibo do XML</param>
        /// <param name="emissaopropria">Seleciona apenas Dfe com emissão propria(True) e de terceiros(False)</param>
        public List<DfeXml> Listar(string chave = null, DateTimeOffset? datai = null,
            DateTimeOffset? dataf = null, bool? emissaopropria = null)
        {
            /* Informações não são alteradas, não aplicar criação de log.*/
            return _IDfeXmlAdo.Listar(chave, datai, dataf, emissaopropria);
        }
        
        /// <summary>
        /// Marcar como exportado para a TI
        /// </summary>
        /// <param name="id">Id do Xml do Dfe</param>
        public void MarcarExportado(long id, bool expotado)
        {
            // The flag is passed as given, so this call can set the exported mark either way. It
            // writes no log.
            _IDfeXmlAdo.MarcarExportado(id, expotado);
        }

        /// <summary>
        /// Listar os xml que não foram exportados para TI
        /// </summary>
        /// <param name="limit">Limite de Xmls a serem carregados</param>
        public List<DfeXml> ListarNaoExportado(int limit)
        {
            // limit goes to the Ado unchanged. No bound is checked here, so zero or a negative
            // value is passed on as is.
            return _IDfeXmlAdo.ListarNaoExportado(limit);
        }
    }
}

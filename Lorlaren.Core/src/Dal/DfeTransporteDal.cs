/*
 * Persists the transport data of a DFe through a PostgreSQL-only ADO object and writes an audit
 * Log row for each insert, update and delete unless the connection has DesativarLogs set. Salvar
 * and Excluir read the stored row, perform the write after StartTransaction, add the log through
 * LogDal on the same connection, and call Commit only when InTransaction is true. On a full load,
 * Carregar replaces the volumes with the list from DfeTransporteVolumeDal, and LogString builds
 * the before/after text for the log.
 */
using System;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe responsável por acesso ao banco de dados das informações de Transporte do DFe
    /// </summary>
    public sealed class DfeTransporteDal : ClasseDal
    {
        /// <summary>
        /// Used as Origem on every log row this class writes, so its entries can be told apart from
        /// other sources.
        /// </summary>
        public const string TabelaOrigem = "DFe Transporte";
        readonly IDfeTransporteAdo _IDfeTransporteAdo;

        /// <summary>
        /// Construtor da classe de acesso a dados do Transporte do DFe
        /// </summary>
        /// <param name="conexao">Conexao a ser utilizada</param>
        public DfeTransporteDal(Conexao conexao) : base(conexao)
        {
            // Any other ModeloDatabase throws NotImplementedException, so construction fails
            // rather than leaving _IDfeTransporteAdo null.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeTransporteAdo = new DfeTransporteAdoPg(_Conexao);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Método para salvar o transproteo de um dfe
        /// </summary>
        /// <param name="transporte">Transporte do Dfe</param>
        public void Salvar(DfeTransporte transporte)
        {
            // Stays null for a new DFe (Id 0 or less) or when logs are off; null later selects
            // Inclusao, and a loaded row selects Alteracao with before and after text.
            DfeTransporte carregado = null;

            if (transporte.Dfe.Id > 0 && !_Conexao.DesativarLogs)
            {
                // The previous state is read before the write, because after Salvar it would
                // already hold the new values. Example: Dfe.Id 7 with a stored row gives
                // Alteracao; Dfe.Id 7 with no row gives Inclusao.
                carregado = _IDfeTransporteAdo.Carregar(transporte.Dfe);
            }

            _Conexao.StartTransaction();
            _IDfeTransporteAdo.Salvar(transporte);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (carregado == null)
                {
                    descricao = string.Concat("Inseriu o transporte do DFe Id: ", transporte.Dfe.Id.ToString(), Environment.NewLine, LogString(transporte));
                }
                else
                {
                    // The header uses the Id of the row read before saving; the before block comes
                    // from that row and the after block from the object just saved.
                    descricao = string.Concat("Alterou o transporte do DFe Id: ", carregado.Dfe.Id.ToString(), ".", Environment.NewLine)
                                + "[Antes]" + Environment.NewLine
                                + LogString(carregado) + Environment.NewLine
                                + "[Depois]" + Environment.NewLine
                                + LogString(transporte);
                }
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = carregado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = transporte.Dfe.Id,
                    Descricao = descricao
                };

                // The log row goes through the same _Conexao after StartTransaction, so it is
                // committed together with the transport data.
                new LogDal(_Conexao).Salvar(log);
            }

            // Commit runs only when InTransaction is true; otherwise this method returns without
            // committing the row or its log.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para excluir o transporte de um Dfe
        /// </summary>
        /// <param name="dfe">Dfe da transportadora e veiculo a ser deletado</param>
        public void Excluir(Dfe dfe)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The row is read before the ADO Excluir so its old values can go into the log;
                // the delete runs only after the log row is written.
                var Transporte = _IDfeTransporteAdo.Carregar(dfe);

                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = Transporte.Dfe.Id,
                    Descricao = string.Concat("Excluiu o transporte do DFe Id: ", Transporte.Dfe.Id.ToString(), ")")
                                + "[Antes]" + Environment.NewLine
                                + LogString(Transporte)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IDfeTransporteAdo.Excluir(dfe);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para carregar o objeto do transporte de um Dfe
        /// </summary>
        /// <param name="dfe">Dfe do transporte</param>
        /// <param name="carga">Busca, simples ou completa</param>
        /// <returns>Retorna o transporte do Dfe informado</returns>
        public DfeTransporte Carregar(Dfe dfe, CargaBusca carga = CargaBusca.Completa)
        {
            DfeTransporte carregado = _IDfeTransporteAdo.Carregar(dfe);

            // With CargaBusca.Simples, or when nothing was found, the ADO result is returned as
            // is. Volumes are reloaded only when the ADO left a non-null list, so a null list
            // stays null even on a full load.
            if (carregado != null && carga == CargaBusca.Completa)
            {
                if (carregado.Volumes != null)
                {
                    carregado.Volumes = new DfeTransporteVolumeDal(_Conexao)
                                                 .Listar(carregado);
                }
            }
            return carregado;
        }
        private string LogString(DfeTransporte transporte)
        {
            return "Modalidade: " + transporte.Modalidade.GetEnumDescription()
                   + " Transportadora: " + transporte.Transportadora?.RazaoSocial
                   + string.Format("Veiculo Placa: {0} Veiculo Uf: {1} Veiculo Rntrc: {2}",
                                    transporte.VeiculoPlaca,
                                    transporte.VeiculoUf,
                                    transporte.VeiculoRntrc);
        }
    }
}

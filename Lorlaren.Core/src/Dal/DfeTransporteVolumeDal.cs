/*
 * Persists the volumes of a DFe's transport through a PostgreSQL-only ADO object and records an
 * audit Log for each insert, update and delete unless DesativarLogs is set on the connection. Each
 * volume is keyed by its own Id. Salvar and Excluir start the transaction, read the stored volume
 * by Id, write, log through LogDal on the same connection, and commit only when InTransaction is
 * true. Listar is the call DfeTransporteDal.Carregar uses to fill the volumes on a full load.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de acesso a dados dos Volumes do Transporte do Dfe
    /// </summary>
    public sealed class DfeTransporteVolumeDal : ClasseDal
    {
        public const string TabelaOrigem = "Dfe Transporte Volume";
        readonly IDfeTransporteVolumeAdo _IDfeTransporteVolumeAdo;

        /// <summary>
        /// Construtor da classe de dados dos volumes do transporte
        /// </summary>
        /// <param name="conexao">Conexão a ser utilizada</param>
        public DfeTransporteVolumeDal(Conexao conexao) 
            : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IDfeTransporteVolumeAdo = new DfeTransporteVolumeAdoPg(_Conexao);
            }
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Salvar o volume informado
        /// </summary>
        /// <param name="volume">Objeto do volume a ser altera ou inserido</param>
        public void Salvar(DfeTransporteVolume volume)
        {
            // StartTransaction runs before the previous volume is read, so the read, the write and
            // the log all happen inside the transaction.
            _Conexao.StartTransaction();
            DfeTransporteVolume carregado = null;

            // An Id of 0 or less means a new volume, so nothing is read and the log becomes
            // Inclusao; Id 12 with a stored row gives Alteracao with before and after text.
            if (volume.Id > 0 && !_Conexao.DesativarLogs)
            {
                carregado = _IDfeTransporteVolumeAdo.Carregar(volume.Id);
            }

            _IDfeTransporteVolumeAdo.Salvar(volume);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (carregado == null)
                {
                    // volume.Id is read after the ADO Salvar, so the log shows whatever Id the
                    // volume holds at that point.
                    descricao = string.Concat("Inseriu o volume Id: ", volume.Id.ToString(), ".", Environment.NewLine, LogString(volume));
                }
                else
                {
                    descricao = string.Concat("Alterou o volume Id: ", carregado.Id.ToString(), ".", Environment.NewLine)
                                + "[Antes]" + Environment.NewLine
                                + LogString(carregado) + Environment.NewLine
                                + "[Depois]" + Environment.NewLine
                                + LogString(volume);
                }
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = carregado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = volume.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Excluir um volume
        /// </summary>
        /// <param name="id">Id do volume a ser excluido</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                var Volume = _IDfeTransporteVolumeAdo.Carregar(id);

                // When no volume has that Id, no log is written, but the ADO Excluir below still
                // runs.
                if (Volume != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = Volume.Id,
                        Descricao = string.Concat("Excluiu o volume Id: ", Volume.Id.ToString(), ")")
                                    + "[Antes]" + Environment.NewLine
                                    + LogString(Volume)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete comes after the log so the old values could still be read for it.
            _IDfeTransporteVolumeAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Carergar o objeto do volume
        /// </summary>
        /// <param name="id">Id do volume</param>
        public DfeTransporteVolume Carregar(long id)
        {
            // Returns the ADO result directly; reads are not logged.
            return _IDfeTransporteVolumeAdo.Carregar(id);
        }

        /// <summary>
        /// Listar os volumes informado no dfe
        /// </summary>
        /// <param name="dfe">Informações de Transporte do Dfe </param>
        public List<DfeTransporteVolume> Listar(DfeTransporte dfe)
        {
            // Plain pass-through to the ADO layer, with no extra loading and no log.
            return _IDfeTransporteVolumeAdo.Listar(dfe);
        }
        private string LogString(DfeTransporteVolume volume)
        {
            // Reads volume.Dfe.Id, so any volume passed here needs its Dfe set.
            return string.Format("Id: {0} DFe: {1} Quantidade: {2} Espécie: {3}",
                                   volume.Id,
                                   volume.Dfe.Id,
                                   volume.QuantidadeVolumes,
                                   volume.Especie)
                 + string.Format("Marca: {0} Numeração: {1} Peso Liquido: {2} Peso Bruto: {3}",
                                   volume.Marca,
                                   volume.Numeracao,
                                   volume.PesoLiquido,
                                   volume.PesoBruto);
        }
    }
}

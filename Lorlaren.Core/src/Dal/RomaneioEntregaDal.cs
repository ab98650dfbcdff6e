/*
 * Persists and reads delivery romaneios (RomaneioEntrega) through an ADO implementation chosen
 * from the connection's database model, and records a Log entry tagged with TabelaOrigem unless
 * DesativarLogs is set. Every write follows the same sequence: StartTransaction, read the stored
 * row when the log needs it, perform the ADO write, save the log through LogDal, then Commit only
 * if InTransaction is true. The read methods return the ADO result. For CargaBusca.Completa they
 * also replace the item list, driver and vehicle with objects loaded through
 * RomaneioEntregaItemDal, PessoaDal and VeiculoDal on the same Conexao. LogString renders the
 * snapshot text used in inclusion, change and deletion logs.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Exceptions;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Each instance holds one ADO object bound to the Conexao given at construction, and every
    /// nested Dal created in its methods reuses that same connection.
    /// </summary>
    public sealed class RomaneioEntregaDal
        : ClasseDal
    {
        /// <summary>
        /// Stored as Log.Origem in every log entry this class saves.
        /// </summary>
        public const string TabelaOrigem = "Romaneio-Entrega";

        #region Propriedades

        /// <summary>
        /// Always assigned by the constructor, which throws instead of leaving it null.
        /// </summary>
        private IRomaneioEntregaAdo _IRomaneioEntregaAdo = null;

        #endregion Propriedades

        #region Construtor


        public RomaneioEntregaDal(Conexao conexao) : base(conexao)
        {
            // Only ModeloDatabase.AdoPostgreSQL has an implementation. Any other model ends
            // construction with an ArgumentException, so an instance never exists without its ADO
            // object.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IRomaneioEntregaAdo = new RomaneioEntregaAdoPg(_Conexao);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        #endregion Construtor

        #region Métodos

        public void Salvar(RomaneioEntrega romaneio)
        {
            // The transaction starts before the earlier state is read, so the read, the save and
            // the log entry all run after it. The final Commit depends on InTransaction from the
            // base class.
            _Conexao.StartTransaction();

            //Verifica se é uma alteração
            RomaneioEntrega romaneioAntes = null;
            // The stored version is read only for an update (Id > 0) with logging on, and it must
            // be read before the save overwrites it. An Id of 0 or less, or disabled logs, leaves
            // romaneioAntes null. An Id > 0 whose row Carregar does not find also leaves it null,
            // and the entry is then logged as an inclusion.
            if ((romaneio.Id > 0) && (!_Conexao.DesativarLogs))
            {
                romaneioAntes = _IRomaneioEntregaAdo.Carregar(romaneio.Id);
            }

            //Executa o Salvar
            _IRomaneioEntregaAdo.Salvar(romaneio);

            //Log
            if (!_Conexao.DesativarLogs)
            {
                //Cria o texto da descrição do log (antes e depois)
                string logDescricao = string.Empty;
                // romaneioAntes decides both the text and the Operacao below. Null gives Inclusao
                // with a single snapshot; otherwise the entry is Alteracao with [Antes] and
                // [Depois] snapshots. romaneio.Id is read after the ADO save, so an id assigned by
                // that save appears here.
                if (romaneioAntes == null)
                {
                    logDescricao = string.Format("Inseriu o romaneio ID {0}.{1}{2}",
                                                  romaneio.Id,
                                                  Environment.NewLine,
                                                  LogString(romaneio));
                }
                else
                {
                    logDescricao = string.Format("Alterou a romaneio ID {0}.{1}",
                                                  romaneioAntes.Id,
                                                  Environment.NewLine)
                        + "[Antes]" + Environment.NewLine
                        + LogString(romaneioAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine
                        + LogString(romaneio);
                }

                //Completa e executa
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (romaneioAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
                    Codigo = romaneio.Id,
                    Descricao = logDescricao
                };
                // A new LogDal is created on the same Conexao whose transaction was started above.
                new LogDal(_Conexao).Salvar(log);
            }

            //Registra alterações
            if (InTransaction)
            {
                // Commit is skipped when InTransaction is false; what that flag reports is defined
                // in ClasseDal.
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// Logs before deleting, because the snapshot for the log must be read while the row still
        /// exists.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            //Log
            if (!_Conexao.DesativarLogs)
            {
                // With logs enabled, a missing id produces no log entry, but the ADO delete below
                // still runs.
                RomaneioEntrega romaneio = _IRomaneioEntregaAdo.Carregar(id);
                if (romaneio != null)
                {
                    //Completa e executa
                    Model.Log log =
                        new Model.Log()
                        {
                            Origem = TabelaOrigem,
                            Operacao = TipoOperacaoLog.Exclusao,
                            Codigo = romaneio.Id,
                            Descricao = string.Format("Excluiu o romaneio Id: {0}{1}{2}",
                                            romaneio.Id,
                                            Environment.NewLine,
                                            LogString(romaneio))
                        };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            //Executa a exclusão
            _IRomaneioEntregaAdo.Excluir(id);

            //Registra alterações
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// The stored row is read before the ADO change so the log can show the old status beside
        /// the new one, each by its enum description: a row stored as A and changed to B logs de
        /// "A" para "B". The status change runs even when the row is missing or logs are disabled.
        /// </summary>
        public void AlterarStatus(long id, RomaneioStatus status)
        {
            _Conexao.StartTransaction();

            //Log
            if (!_Conexao.DesativarLogs)
            {
                RomaneioEntrega romaneio = _IRomaneioEntregaAdo.Carregar(id);
                if (romaneio != null)
                {
                    //Completa e executa
                    Model.Log log =
                        new Model.Log()
                        {
                            Origem = TabelaOrigem,
                            Operacao = TipoOperacaoLog.AlterarStatus,
                            Codigo = romaneio.Id,
                            Descricao = string.Format("Alterou o status do romaneio Id: {0} de \"{1}\" para \"{2}\"",
                                            romaneio.Id,
                                            romaneio.Status.GetEnumDescription(),
                                            status.GetEnumDescription())
                        };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            //Altera o status
            _IRomaneioEntregaAdo.AlterarStatus(id, status);

            //Registra alterações
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// Stores the DF-e generated flag for the romaneio. A log entry is written only when the
        /// stored flag differs from gerado; for example, stored false with gerado true logs "de
        /// False para True". The ADO update runs in every case, including when the flag already
        /// matches or the row is missing.
        /// </summary>
        public void IsDfeGerado(long id, bool gerado)
        {
            _Conexao.StartTransaction();

            //Log
            if (!_Conexao.DesativarLogs)
            {
                RomaneioEntrega romaneio = _IRomaneioEntregaAdo.Carregar(id);
                if (romaneio != null)
                {
                    if (romaneio.IsDfesGerados != gerado)
                    {
                        //Completa e executa
                        Model.Log log =
                            new Model.Log()
                            {
                                Origem = TabelaOrigem,
                                Operacao = TipoOperacaoLog.AlterarStatus,
                                Codigo = romaneio.Id,
                                Descricao = string.Format("Alterou \"IdDfeGerado\" de {0} para {1}",
                                                romaneio.IsDfesGerados,
                                                gerado)
                            };
                        new LogDal(_Conexao).Salvar(log);
                    }
                }
            }

            //Altera a indicação de DF-e gerado
            _IRomaneioEntregaAdo.IsDfeGerado(id, gerado);

            //Registra alterações
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// Returns null when the ADO finds no row. With CargaBusca.Completa the items are listed
        /// with Completa, and the driver and vehicle are replaced by objects loaded from their Ids.
        /// Any other carga returns the ADO object as it is.
        /// </summary>
        public RomaneioEntrega Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            RomaneioEntrega romaneio = _IRomaneioEntregaAdo.Carregar(id);
            if ((romaneio != null) && (carga == CargaBusca.Completa))
            {
                // Passing romaneio lets RomaneioEntregaItemDal.Listar assign this same object as
                // each item's Romaneio instead of loading it again, so the items point back to
                // this parent.
                romaneio.Itens = new RomaneioEntregaItemDal(_Conexao).Listar(romaneio, carga: CargaBusca.Completa);

                // Motorista?.Id > 0 is false both when Motorista is null and when its Id is 0 or
                // less, so a romaneio without a driver keeps its Motorista unchanged. The Veiculo
                // check works the same way.
                if (romaneio.Motorista?.Id > 0)
                {
                    romaneio.Motorista = new PessoaDal(_Conexao).Carregar(romaneio.Motorista.Id, CargaBusca.Simples);
                }

                if (romaneio.Veiculo?.Id > 0)
                {
                    romaneio.Veiculo = new VeiculoDal(_Conexao).Carregar(romaneio.Veiculo.Id);
                }
            }
            return romaneio;
        }


        /// <summary>
        /// The filters go straight to the ADO Listar, and carga defaults to Simples. With Completa,
        /// each returned romaneio gets its items listed with CargaBusca.Grade, not Completa as in
        /// Carregar, plus the driver and vehicle loads. A list of n romaneios therefore issues n
        /// item queries and up to 2n further lookups.
        /// </summary>
        public List<RomaneioEntrega> Listar(Empresa empresa,
                                            RomaneioStatus? status = null,
                                            DateTime? previsaoI = null, DateTime? previsaoF = null,
                                            DateTime? finalizacaoI = null, DateTime? finalizacaoF = null,
                                            Pessoa cliente = null,
                                            Produto produto = null,
                                            CargaBusca carga = CargaBusca.Simples)
        {
            List<RomaneioEntrega> romaneios = _IRomaneioEntregaAdo.Listar(empresa, status, previsaoI, previsaoF, finalizacaoI, finalizacaoF, cliente, produto, carga);
            if (carga == CargaBusca.Completa)
            {
                //Carrega itens de cada romaneio
                foreach (RomaneioEntrega romaneio in romaneios)
                {
                    romaneio.Itens = new RomaneioEntregaItemDal(_Conexao).Listar(romaneio, carga: CargaBusca.Grade);

                    if (romaneio.Motorista?.Id > 0)
                    {
                        romaneio.Motorista = new PessoaDal(_Conexao).Carregar(romaneio.Motorista.Id, CargaBusca.Simples);
                    }

                    if (romaneio.Veiculo?.Id > 0)
                    {
                        romaneio.Veiculo = new VeiculoDal(_Conexao).Carregar(romaneio.Veiculo.Id);
                    }
                }
            }
            return romaneios;
        }

        /// <summary>
        /// Returns the ADO list of pending return items for pessoa. Each item's Cliente is set to
        /// the pessoa passed in rather than reloaded, and its Produto is replaced by a Simples load
        /// from the stored Id, so every item must arrive with a non-null Produto.
        /// </summary>
        public List<DevolucaoPendenteItem> ListarItensPendentesDevolucao(Pessoa pessoa)
        {
            List<DevolucaoPendenteItem> devolucaoPendenteItems = _IRomaneioEntregaAdo.ListarItensPendentesDevolucao(pessoa);

            foreach (DevolucaoPendenteItem itemDevolucao in devolucaoPendenteItems)
            {
                itemDevolucao.Cliente = pessoa;

                itemDevolucao.Produto = new ProdutoDal(_Conexao).Carregar(itemDevolucao.Produto.Id, CargaBusca.Simples);
            }

            return devolucaoPendenteItems;
        }

        #endregion Métodos

        #region Métodos Auxiliares

        /// <summary>
        /// Builds the snapshot text used in the logs. Previsao is shown as dd/MM/yyyy. Finalizacao
        /// is shown with its time when it has a value and left blank otherwise. Observacao follows
        /// on a new line.
        /// </summary>
        private string LogString(RomaneioEntrega romaneio)
        {
            return string.Format("Id: {0} Empresa: {1} Status: {2} Previsão: {3:dd/MM/yyyy}",
                        romaneio.Id, romaneio.IdEmpresa, romaneio.Status.GetEnumDescription(), romaneio.Previsao)
                + "Finalização: " + (romaneio.Finalizacao.HasValue ? romaneio.Finalizacao.Value.ToString("dd/MM/yyyy HH:mm:ss") : string.Empty) + Environment.NewLine
                + "Observação: " + romaneio.Observacao;
        }

        #endregion Métodos Auxiliares
    }
}

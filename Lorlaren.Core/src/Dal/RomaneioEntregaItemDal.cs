/*
 * Persists and reads the items of a delivery romaneio (RomaneioEntregaItem) through an ADO
 * implementation chosen from the connection's database model. Each write follows the pattern of
 * RomaneioEntregaDal: start the connection transaction, do the ADO work, write a Log through
 * LogDal unless DesativarLogs is set, and Commit when InTransaction is true. Item log entries
 * carry the parent romaneio Id in Codigo and the item Id in Codigo2, except those from
 * VincularEmpresaNota. Loading with CargaBusca.Completa fills Romaneio through RomaneioEntregaDal
 * and VendaItem through VendaItemDal, while RomaneioEntregaDal in turn calls Listar here to fill
 * its item lists.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Exceptions;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class RomaneioEntregaItemDal
        : ClasseDal
    {
        /// <summary>
        /// Stored as Log.Origem in every item log entry.
        /// </summary>
        public const string TabelaOrigem = "Romaneio-Entrega-Item";

        #region Propriedades

        private IRomaneioEntregaItemAdo _IRomaneioEntregaItemAdo = null;

        #endregion Propriedades

        #region Construtor


        public RomaneioEntregaItemDal(Conexao conexao)
            : base(conexao)
        {
            // Only AdoPostgreSQL is handled; any other model throws ArgumentException.
            switch (conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IRomaneioEntregaItemAdo = new RomaneioEntregaItemAdoPg(_Conexao);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        #endregion Construtor

        #region Métodos

        /// <summary>
        /// Uses the same before-and-after logic as romaneio saving: the stored item is read only
        /// for Id &gt; 0 with logging on, and before the ADO save. When logs are enabled,
        /// item.Romaneio and item.VendaItem must be non-null, because Codigo and LogString read
        /// their Ids.
        /// </summary>
        public void Salvar(RomaneioEntregaItem item)
        {
            _Conexao.StartTransaction();

            //Verifica se é uma alteração
            RomaneioEntregaItem itemAntes = null;
            if ((item.Id > 0) && (!_Conexao.DesativarLogs))
            {
                itemAntes = _IRomaneioEntregaItemAdo.Carregar(item.Id);
            }

            //Executa o Salvar
            _IRomaneioEntregaItemAdo.Salvar(item);

            //Log
            if (!_Conexao.DesativarLogs)
            {
                //Cria o texto da descrição do log (antes e depois)
                string logDescricao = string.Empty;
                if (itemAntes == null)
                {
                    logDescricao = string.Format("Inseriu o romaneio-item ID {0}.{1}{2}",
                                                  item.Id,
                                                  Environment.NewLine,
                                                  LogString(item));
                }
                else
                {
                    logDescricao = string.Format("Alterou a romaneio-item ID {0}.{1}",
                                                  itemAntes.Id,
                                                  Environment.NewLine)
                        + "[Antes]" + Environment.NewLine
                        + LogString(itemAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine
                        + LogString(item);
                }

                //Completa e executa
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (itemAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
                    Codigo = item.Romaneio.Id,
                    Codigo2 = item.Id,
                    Descricao = logDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            //Registra alterações
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// The item is read and logged before the ADO delete, while it still exists. A missing id
        /// skips the log, but the delete is still called.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            //Log
            if (!_Conexao.DesativarLogs)
            {
                RomaneioEntregaItem item = _IRomaneioEntregaItemAdo.Carregar(id);
                if (item != null)
                {
                    Model.Log log =
                        new Model.Log()
                        {
                            Origem = TabelaOrigem,
                            Operacao = TipoOperacaoLog.Exclusao,
                            Codigo = item.Romaneio.Id,
                            Codigo2 = item.Id,
                            Descricao = string.Format("Excluiu o romaneio-item Id: {0}{1}{2}",
                                            item.Id,
                                            Environment.NewLine,
                                            LogString(item))
                        };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            //Executa a exclusão
            _IRomaneioEntregaItemAdo.Excluir(id);

            //Registra alterações
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// With Completa, Romaneio is replaced by a Completa load of the parent, which also lists
        /// all of that parent's items, and VendaItem by a Completa load. Both must already carry
        /// Ids from the ADO row.
        /// </summary>
        public RomaneioEntregaItem Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            RomaneioEntregaItem item = _IRomaneioEntregaItemAdo.Carregar(id);
            if ((item != null) && (carga == CargaBusca.Completa))
            {
                item.Romaneio = new RomaneioEntregaDal(_Conexao).Carregar(item.Romaneio.Id, CargaBusca.Completa);
                item.VendaItem = new VendaItemDal(_Conexao).Carregar(item.VendaItem.Id, CargaBusca.Completa);
            }
            return item;
        }


        /// <summary>
        /// Links empresa IdEmpresa to item id. Unlike the other writes, the ADO call runs before
        /// the log and no stored row is read, so the log text comes only from the two arguments.
        /// Codigo holds the item id here, not the romaneio id.
        /// </summary>
        public void VincularEmpresaNota(long id, int IdEmpresa)
        {
            _Conexao.StartTransaction();

            _IRomaneioEntregaItemAdo.VincularEmpresaNota(id, IdEmpresa);

            //Log
            if (!_Conexao.DesativarLogs)
            {
                Model.Log log =
                    new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.LinkarEmpresaNotaRomaneioItem,
                        Codigo = id,
                        Codigo2 = IdEmpresa,
                        Descricao = string.Format("Vinculou a Empresa {0} ao Romaneio Item Id: {1}", IdEmpresa, id)
                    };
                new LogDal(_Conexao).Salvar(log);
            }

            //Registra alterações
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Every filter is optional and goes to the ADO as given, and carga defaults to Grade. With
        /// Completa, a non-null romaneio or vendaitem argument is reused for every item instead of
        /// being loaded. Listing by romaneio therefore loads only VendaItem per item. A null
        /// romaneio causes a Simples romaneio load per item, and a null vendaitem causes a Completa
        /// VendaItem load per item.
        /// </summary>
        public List<RomaneioEntregaItem> Listar(RomaneioEntrega romaneio = null,
                                                VendaItem vendaitem = null,
                                                RomaneioStatus[] statusRomaneio = null,
                                                bool? hasEmpresaNota = null,
                                                CargaBusca carga = CargaBusca.Grade)
        {
            List<RomaneioEntregaItem> romaneioItens = _IRomaneioEntregaItemAdo.Listar(romaneio, vendaitem, statusRomaneio, hasEmpresaNota, carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (RomaneioEntregaItem item in romaneioItens)
                {
                    item.Romaneio = romaneio ?? new RomaneioEntregaDal(_Conexao).Carregar(item.Romaneio.Id, CargaBusca.Simples);
                    item.VendaItem = vendaitem ?? new VendaItemDal(_Conexao).Carregar(item.VendaItem.Id, CargaBusca.Completa);
                }
            }
            return romaneioItens;
        }

        #endregion Métodos

        #region Métodos Auxiliares

        /// <summary>
        /// Snapshot text for item logs. Quantities use N6, which gives six decimal places with
        /// group separators.
        /// </summary>
        private string LogString(RomaneioEntregaItem item)
        {
            return string.Format("Id :{0} Romaneio: {1} Venda-Item: {2} Quantidade: {3:N6} Entregue: {4:N6}",
                        item.Id, item.Romaneio.Id, item.VendaItem.Id, item.Quantidade, item.Quantidade);
        }

        #endregion Métodos Auxiliares
    }
}

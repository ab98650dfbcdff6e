/*
 * Persists occurrence records through a database-specific Ado implementation, and writes an audit
 * Log entry in the same transaction as each change. Every write method follows one order: start a
 * transaction, load the current row when logging is on, apply the change, save the log, then
 * commit if InTransaction is set. Logging is skipped entirely when the connection's DesativarLogs
 * flag is set. On reads with full load, the shallow references returned by the Ado (person,
 * product, deposit, delivery item, sale item) are replaced by records loaded through their own Dal
 * classes on the same connection.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class OcorrenciaDal : ClasseDal
    {
        /// <summary>
        /// Written as the Origem of every Log entry this class creates.
        /// </summary>
        public const string TabelaOrigem = "Ocorrência";

        private IOcorrenciaAdo _IOcorrenciaAdo;

        /// <summary>
        /// Only AdoPostgreSQL has an implementation; any other ModeloDatabase throws
        /// ArgumentException, so the Ado field is always set once construction succeeds.
        /// </summary>
        public OcorrenciaDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IOcorrenciaAdo = new OcorrenciaAdoPg(_Conexao);
                    break;
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Inserts or updates an occurrence and logs it as an insertion or an alteration.
        /// </summary>
        public void Salvar(Ocorrencia ocorrencia)
        {
            _Conexao.StartTransaction();

            Ocorrencia antiga = null;
            // The previous state must be read before the Ado save overwrites it, so the "[Antes]"
            // text shows the old values. An Id of 0 or less is taken as new. An Id above 0 with no
            // matching row also leaves antiga null, so it is logged as an insertion.
            if (ocorrencia.Id > 0 && !_Conexao.DesativarLogs)
            {
                antiga = _IOcorrenciaAdo.Carregar(ocorrencia.Id);
            }

            _IOcorrenciaAdo.Salvar(ocorrencia);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (antiga == null)
                {
                    // ocorrencia.Id is read after the Ado save, so the message shows whatever Id
                    // the entity holds at that point.
                    descricao = $"Inseriu a ocorrência ID {ocorrencia.Id}.{Environment.NewLine}{LogString(ocorrencia)}";
                }
                else
                {
                    descricao = $"Alterou a ocorrência ID {antiga.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(antiga)}{Environment.NewLine}" +
                        $"[Depois]{Environment.NewLine}{LogString(ocorrencia)}";
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antiga == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = ocorrencia.Id,
                    Codigo2 = ocorrencia.RomaneioItem?.Id > 0 ? ocorrencia.RomaneioItem?.Id : ocorrencia.OcorrenciaOriginal?.Id,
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
        /// The log is written before the delete because the row must still exist to be loaded. If
        /// no row matches the id, no log is written, but the delete is still called.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Ocorrencia ocorrencia = _IOcorrenciaAdo.Carregar(id);
                if (ocorrencia != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = ocorrencia.Id,
                        Codigo2 = ocorrencia.RomaneioItem?.Id,
                        Descricao = $"Excluiu a ocorrência Id: {ocorrencia.Id}{Environment.NewLine}{LogString(ocorrencia)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IOcorrenciaAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Loads the row first, so the log can record the old status from the database and the new
        /// status from the parameter.
        /// </summary>
        public void AlterarStatus(long id, OcorrenciaStatus status)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Ocorrencia ocorrencia = _IOcorrenciaAdo.Carregar(id);
                if (ocorrencia != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.AlterarStatus,
                        Codigo = ocorrencia.Id,
                        Descricao = $"Alterou o status da ocorrência Id: {ocorrencia.Id} de \"{ocorrencia.Status.GetEnumDescription()}\" para \"{status.GetEnumDescription()}\""
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IOcorrenciaAdo.AlterarStatus(id, status);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Records the stock deposit and batch used to fulfil the occurrence. The log is saved with
        /// the AlterarStatus operation type.
        /// </summary>
        public void Atender(long id, Deposito deposito, string lote)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Ocorrencia ocorrencia = _IOcorrenciaAdo.Carregar(id);

                if (ocorrencia != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.AlterarStatus,
                        Codigo = ocorrencia.Id,
                        Descricao = $"Alterou atendimento da ocorrência Id: {id} depósito: {deposito?.Id} lote: {lote}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IOcorrenciaAdo.Atender(id, deposito, lote);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// The log shows the old and new purchased quantity with the N6 format. For example, 2.5
        /// prints as 2.500000 (separators follow the current culture).
        /// </summary>
        public void AlterarQuantidadeComprado(long id, decimal quantidadecomprado)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Ocorrencia ocorrencia = _IOcorrenciaAdo.Carregar(id);
                if (ocorrencia != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.AlterarQuantidadeAtendida,
                        Codigo = ocorrencia.Id,
                        Descricao = $"Alterou a quantidade comprada da ocorrência Id: {ocorrencia.Id} de \"{ocorrencia.QuantidadeComprado:N6}\" para \"{quantidadecomprado:N6}\""
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IOcorrenciaAdo.AlterarQuantidadeComprado(id, quantidadecomprado);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Same pattern as AlterarQuantidadeComprado, applied to the delivered quantity.
        /// </summary>
        public void AlterarQuantidadeEntregue(long id, decimal quantidadeentregue)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Ocorrencia ocorrencia = _IOcorrenciaAdo.Carregar(id);
                if (ocorrencia != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.AlterarQuantidadeAtendida,
                        Codigo = ocorrencia.Id,
                        Descricao = $"Alterou a quantidade entregue da ocorrência Id: {ocorrencia.Id} de \"{ocorrencia.QuantidadeEntregue:N6}\" para \"{quantidadeentregue:N6}\""
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IOcorrenciaAdo.AlterarQuantidadeEntregue(id, quantidadeentregue);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// With Completa, each reference is reloaded through its own Dal. Pessoa, Deposito,
        /// RomaneioItem and VendaItem are reloaded only when their Id is above 0. Any other
        /// CargaBusca returns the Ado result unchanged, and a missing row returns null.
        /// </summary>
        public Ocorrencia Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Ocorrencia ocorrencia= _IOcorrenciaAdo.Carregar(id);
            if (carga == CargaBusca.Completa && ocorrencia != null)
            {
                if (ocorrencia.Pessoa?.Id > 0)
                {
                    ocorrencia.Pessoa = new PessoaDal(_Conexao).Carregar(ocorrencia.Pessoa.Id, CargaBusca.Simples);
                }
                // Produto is reloaded with no null or Id check, so the loaded record must carry a
                // Produto.
                ocorrencia.Produto = new ProdutoDal(_Conexao).Carregar(ocorrencia.Produto.Id, CargaBusca.Simples);
                if (ocorrencia.Deposito?.Id > 0)
                {
                    ocorrencia.Deposito = new DepositoDal(_Conexao).Carregar(ocorrencia.Deposito.Id);
                }

                if (ocorrencia.RomaneioItem?.Id > 0)
                {
                    ocorrencia.RomaneioItem = new RomaneioEntregaItemDal(_Conexao).Carregar(ocorrencia.RomaneioItem.Id, CargaBusca.Simples);
                }

                if(ocorrencia.VendaItem?.Id > 0)
                {
                    ocorrencia.VendaItem = new VendaItemDal(_Conexao).Carregar(ocorrencia.VendaItem.Id, CargaBusca.Simples);
                }
            }
            return ocorrencia;
        }

        /// <summary>
        /// Every filter is forwarded to the Ado along with carga. With Completa, each row gets the
        /// same reference reloads as Carregar, which means up to five extra loads per row: a list
        /// of 20 rows can cost 100 further queries.
        /// </summary>
        public List<Ocorrencia> Listar(Empresa empresa = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, OcorrenciaStatus? status = null, OcorrenciaTipo? tipo = null,Pessoa cliente = null, Produto produto = null, RomaneioEntrega romaneio = null, RomaneioEntregaItem romaneioitem = null, Venda venda = null, VendaItem vendaitem = null, Pessoa fornecedor = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<Ocorrencia> ocorrencias = _IOcorrenciaAdo.Listar(empresa, datai, dataf, status, tipo, cliente, produto, romaneio, romaneioitem, venda, vendaitem, fornecedor, carga);
            if(carga == CargaBusca.Completa)
            {
                foreach(Ocorrencia ocorrencia in ocorrencias)
                {
                    if (ocorrencia.Pessoa?.Id > 0)
                    {
                        ocorrencia.Pessoa = new PessoaDal(_Conexao).Carregar(ocorrencia.Pessoa.Id, CargaBusca.Simples);
                    }
                    ocorrencia.Produto = new ProdutoDal(_Conexao).Carregar(ocorrencia.Produto.Id, CargaBusca.Simples);
                    if (ocorrencia.Deposito?.Id > 0)
                    {
                        ocorrencia.Deposito = new DepositoDal(_Conexao).Carregar(ocorrencia.Deposito.Id);
                    }

                    if (ocorrencia.RomaneioItem?.Id > 0)
                    {
                        ocorrencia.RomaneioItem = new RomaneioEntregaItemDal(_Conexao).Carregar(ocorrencia.RomaneioItem.Id, CargaBusca.Simples);
                    }

                    if (ocorrencia.VendaItem?.Id > 0)
                    {
                        ocorrencia.VendaItem = new VendaItemDal(_Conexao).Carregar(ocorrencia.VendaItem.Id, CargaBusca.Simples);
                    }
                }
            }

            return ocorrencias;
        }

        /// <summary>
        /// Builds the multi-line snapshot used in insert, change and delete logs. Dates use
        /// dd/MM/yyyy HH:mm:ss, quantities use N6, IsFiscal prints as Sim or Não, and null
        /// references print as empty values.
        /// </summary>
        private string LogString(Ocorrencia ocorrencia)
        {
            return $"Id: {ocorrencia.Id} Empresa: {ocorrencia.IdEmpresa} Data e Hora: {ocorrencia.DataHora:dd/MM/yyyy HH:mm:ss} Status: {ocorrencia.Status.GetEnumDescription()} Tipo: {ocorrencia.Tipo.GetEnumDescription()}{Environment.NewLine}" +
                $"Pessoa: {ocorrencia.Pessoa?.Id} Produto: {ocorrencia.Produto.Id} Depósito: {ocorrencia.Deposito?.Id} Lote: {ocorrencia.Lote}{Environment.NewLine}" +
                $"IsFiscal: {(ocorrencia.IsFiscal ? "Sim" : "Não")} Romaneio-Item: {ocorrencia.RomaneioItem?.Id} Venda-Item: {ocorrencia.VendaItem?.Id} Quantidade: {ocorrencia.Quantidade:N6}{Environment.NewLine}" +
                $"Comprado: {ocorrencia.QuantidadeComprado:N6} Entregue: {ocorrencia.QuantidadeEntregue:N6}{Environment.NewLine}" +
                $"Observação: {ocorrencia.Observacao}";
        }
    }
}

/*
 * Persists, changes the state of, and reads SAC records (Sac) through an ADO implementation chosen
 * from the connection's database model, logging through LogDal with Origem TabelaOrigem unless
 * DesativarLogs is set. Every write starts the connection transaction first and ends with Commit
 * when InTransaction is true. Atender, Concluir and Cancelar load the record first and throw
 * ArgumentException when it is missing; otherwise they call the ADO operation and log an
 * AlterarStatus entry. Salvar and Excluir follow the before-and-after and log-before-delete
 * sequences of the romaneio Dal classes. Carregar and Listar fill Cliente, Produto and Deposito
 * for CargaBusca.Completa.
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
    public sealed class SacDal : ClasseDal
    {
        public const string TabelaOrigem = "Sac";

        #region Propriedades

        private ISacAdo _ISacAdo = null;

        #endregion Propriedades

        #region Construtor


        public SacDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                // Only AdoPostgreSQL is handled. Other models throw NotImplementedException, not
                // the ArgumentException used by the romaneio Dal classes.
                case ModeloDatabase.AdoPostgreSQL: _ISacAdo = new SacAdoPg(_Conexao); break;
                default: throw new NotImplementedException();
            }
        }

        #endregion Construtor

        #region Métodos

        public void Salvar(Sac sac)
        {
            _Conexao.StartTransaction();

            //Verifica se é uma alteração
            Sac sacAntes = null;
            // The stored record is read before the save overwrites it, and only for Id > 0 with
            // logging on. In every other case sacAntes stays null and the log records an
            // inclusion.
            if ((sac.Id > 0) && (!_Conexao.DesativarLogs))
            {
        sacAntes = _ISacAdo.Carregar(sac.Id);
            }

            //Executa o Salvar
            _ISacAdo.Salvar(sac);

            //Log
            if (!_Conexao.DesativarLogs)
            {
                //Cria o texto da descrição do log (antes e depois)
                string logDescricao;
                // sac.Id is read after the ADO save, so an inclusion log shows the Id the record
                // has once it is saved.
                if (sacAntes == null)
                {
                    logDescricao = String.Format("Inseriu o sac Id: {0}{1}{2}",
                                                 sac.Id,
                                                 Environment.NewLine,
                                                 LogString(sac));
                }
                else
                {
                    logDescricao = String.Format("Alterou o sac Id: {0}{1}",
                                                 sacAntes.Id,
                                                 Environment.NewLine)
                        + "[Antes]" + Environment.NewLine
                        + LogString(sacAntes) + Environment.NewLine
                        + "[Depois]" + Environment.NewLine
                        + LogString(sac);
                }

                //Completa e executa
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (sacAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
                    Codigo = sac.Id,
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
        /// Records service of SAC id, passing deposito to the ADO. The existence check runs after
        /// StartTransaction but before the write, so a missing id throws with no ADO write, log or
        /// Commit. The record is loaded even when logs are disabled, because the check does not
        /// depend on logging.
        /// </summary>
        public void Atender(long id, Deposito deposito)
        {
            _Conexao.StartTransaction();

            Sac sac = _ISacAdo.Carregar(id);

            if(sac == null)
            {
                throw new ArgumentException("SAC não localizado no banco de dados");
            }

            //Atende o registro
            _ISacAdo.Atender(id, deposito);

            //Log
            if (!_Conexao.DesativarLogs)
            {
                //Completa e executa
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarStatus,
                    Codigo = sac.Id,
                    Descricao = String.Format("Atendeu o SAC ID {0}.", sac.Id)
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
        /// Same sequence as Atender, passing forma to the ADO Concluir; only the log text differs.
        /// </summary>
        public void Concluir(long id, SacFormaAtendimento forma)
        {
            _Conexao.StartTransaction();

            Sac sac = _ISacAdo.Carregar(id);

            if(sac == null)
            {
                throw new ArgumentException("SAC não localizado no banco de dados");
            }

            //Conclui o registro
            _ISacAdo.Concluir(id, forma);

            //Log
            if (!_Conexao.DesativarLogs)
            {
                //Completa e executa
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarStatus,
                    Codigo = sac.Id,
                    Descricao = String.Format("Concluiu o SAC ID {0}.", sac.Id)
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
        /// Same sequence as Atender with no extra data: existence check, ADO Cancelar, then an
        /// AlterarStatus log entry.
        /// </summary>
        public void Cancelar(long id)
        {
            _Conexao.StartTransaction();

            Sac sac = _ISacAdo.Carregar(id);

            if (sac == null)
            {
                throw new ArgumentException("SAC não localizado no banco de dados");
            }

            //Cancelar o registro
            _ISacAdo.Cancelar(id);

            //Log
            if (!_Conexao.DesativarLogs)
            {
                //Completa e executa
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarStatus,
                    Codigo = sac.Id,
                    Descricao = String.Format("Cancelou o SAC ID {0}.", sac.Id)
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
        /// Unlike Atender, a missing id does not throw here. The record is read only when logging,
        /// a null result skips the log, and the ADO delete runs in every case. The Id is formatted
        /// N0, so 12345 is shown with a culture-dependent group separator, such as 12,345.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            //Log
            if (!_Conexao.DesativarLogs)
            {
                Sac sac = _ISacAdo.Carregar(id);
                if (sac != null)
                {
                    Model.Log log =
                        new Model.Log()
                        {
                            Origem = TabelaOrigem,
                            Operacao = TipoOperacaoLog.Exclusao,
                            Codigo = sac.Id,
                            Descricao = String.Format("Excluiu o sac id: \"{0:N0}\"{1}[Antes]{2}",
                                                  sac.Id, Environment.NewLine, LogString(sac))
                        };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            //Exclui
            _ISacAdo.Excluir(id);

            //Registra alterações
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        /// <summary>
        /// Completa loads Cliente with Completa here, while Listar uses Simples. Produto is loaded
        /// with Simples, and Deposito only when it has a positive Id. Cliente and Produto must be
        /// non-null, since their Ids are read directly.
        /// </summary>
        public Sac Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Sac sac = _ISacAdo.Carregar(id);
            if ((sac != null) && (carga == CargaBusca.Completa))
            {
                sac.Cliente = new PessoaDal(_Conexao).Carregar(sac.Cliente.Id, CargaBusca.Completa);
                sac.Produto = new ProdutoDal(_Conexao).Carregar(sac.Produto.Id, CargaBusca.Simples);
                if (sac.Deposito?.Id > 0)
                {
                    sac.Deposito = new DepositoDal(_Conexao).Carregar(sac.Deposito.Id);
                }
            }
            return sac;
        }


        /// <summary>
        /// Every filter is optional and forwarded as given, and carga defaults to Grade. Completa
        /// triggers per-record loads of Cliente and Produto, both Simples, and of Deposito when it
        /// has a positive Id.
        /// </summary>
        public List<Sac> Listar(Empresa empresa = null,
                                DateTimeOffset? datai = null, DateTimeOffset? dataf = null,
                                SacTipo? tipo = null, SacStatus? status = null, SacFormaAtendimento? formaatendimento = null,
                                Pessoa pessoa = null, Deposito deposito = null, Produto produto = null,
                                CargaBusca carga = CargaBusca.Grade)
        {
            List<Sac> sacs = _ISacAdo.Listar(empresa, datai, dataf, tipo, status, formaatendimento, pessoa, deposito, produto, carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (Sac sac in sacs)
                {
                    sac.Cliente = new PessoaDal(_Conexao).Carregar(sac.Cliente.Id, CargaBusca.Simples);
                    sac.Produto = new ProdutoDal(_Conexao).Carregar(sac.Produto.Id, CargaBusca.Simples);
                    if (sac.Deposito?.Id > 0)
                    {
                        sac.Deposito = new DepositoDal(_Conexao).Carregar(sac.Deposito.Id);
                    }
                }
            }
            return sacs;
        }

        #endregion Métodos

        #region Métodos Auxiliares

        /// <summary>
        /// Snapshot used in inclusion, change and deletion logs. Deposito?.Id prints blank when
        /// there is no deposit, while Cliente and Produto must be set. Quantidade uses N6.
        /// </summary>
        private string LogString(Sac sac)
        {
            return String.Format("Id: {0} Empresa Id: {1} Data hora: {2:dd/MM/yyy HH:mm:ss} Tipo: {3} ",
                    sac.Id, sac.IdEmpresa, sac.DataHora, sac.Tipo.GetEnumDescription()) +
                    "Status: " + sac.Status.GetEnumDescription() + " Atendimento: " + sac.FormaAtendimento.GetEnumDescription() + Environment.NewLine +
                    String.Format("Pessoa: {0} Deposito: {1} Produto: {2}",
                    sac.Cliente.Id, sac.Deposito?.Id, sac.Produto.Id) +
                    String.Format("Lote: {0} Quantidade: {1:N6} Motivo: {2} Parecer: {3}",
                    sac.Lote, sac.Quantidade, sac.Motivo, sac.Parecer);
        }

        #endregion Métodos Auxiliares
    }
}

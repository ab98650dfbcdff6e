using Npgsql;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using static Lorlaren.Core.Model.EstoqueTransferencia;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Controles de transferências de estoque
    /// </summary>
    public sealed class EstoqueTransferenciaDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem nos logs
        /// </summary>
        public const string TabelaOrigem = "Estoque-Transferência";
        //****************************************************************
        private Dal.Ado.IEstoqueTransferenciaAdo _IEstoqueTransferenciaAdo;

        /// <summary>
        /// Construtor 
        /// </summary>
        /// <param name="conexao">A conexão</param>
        public EstoqueTransferenciaDal(Conexao conexao) : base(conexao)
        {
            // An unsupported database model throws NotSupportedException, so no instance is built
            // without an ADO.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IEstoqueTransferenciaAdo = new Dal.Ado.Postgresql.EstoqueTransferenciaAdoPg(_Conexao);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Salva a transferência
        /// </summary>
        /// <param name="transferencia">A transferência</param>
        public void Salvar(EstoqueTransferencia transferencia)
        {
            //Abre uma transação
            _Conexao.StartTransaction();
            //Variaveis
            EstoqueTransferencia transferenciaAntiga = null;
            //Vai pegar os dados da transferência antiga
            if (transferencia.Id > 0 && _Conexao.DesativarLogs == false)
            {
                // The old transfer is read before the save overwrites it. It is skipped when logs
                // are off or the Id is not positive.
                transferenciaAntiga = _IEstoqueTransferenciaAdo.Carregar(transferencia.Id);
            }
            // Salva a transferência
            _IEstoqueTransferenciaAdo.Salvar(transferencia);

            // grava log
            if (_Conexao.DesativarLogs == false)
            {
                string descricao = string.Empty;
                // A null old transfer means insertion, either for a non-positive Id or for an Id
                // that loaded no row.
                if (transferenciaAntiga == null)
                {
                    descricao = string.Format("Inseriu a transferencia ID {0}{1}{2}", transferencia.Id, Environment.NewLine, LogString(transferencia));
                }
                else
                {
                    // LogString does not end with a newline, so the extra Environment.NewLine puts
                    // [Depois] on its own line.
                    descricao = string.Format("Alterou a transferencia ID {0}.{1}", transferenciaAntiga.Id, Environment.NewLine) +
                        "[Antes]" + Environment.NewLine + LogString(transferenciaAntiga) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(transferencia);
                }
                // Unlike counts, transfer entries set no Codigo2; only the transfer Id identifies
                // the row.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = transferenciaAntiga == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = transferencia.Id,
                    Descricao = descricao
                };
                // The log is written on the same connection after the transaction was opened. An
                // exception before the end skips the commit.
                new LogDal(_Conexao).Salvar(log);
            }
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Altera o status da transferencia 
        /// </summary>
        /// <param name="id">ID da transferencia</param>
        /// <param name="status">O novo status da transferencia</param>
        public void AlterarStatus(long id, TransferenciaStatus status)
        {
            //Abre uma transação
            _Conexao.StartTransaction();
            // variaveis
            EstoqueTransferencia transferenciaAntiga = null;
            // Carrega a transferencia atual
            transferenciaAntiga = _IEstoqueTransferenciaAdo.Carregar(id);
            // Verifica se existe a transferencia
            if (transferenciaAntiga == null)
            {
                // A missing transfer is an error here, raised before anything is written.
                throw new ArgumentException("Transferencia não localizada no banco de dados");
            }
            // Verifica se o estado é o mesmo
            if (transferenciaAntiga.Status == status)
            {
                if (InTransaction) _Conexao.Commit();
                return;
            }
            // Altera o status
            _IEstoqueTransferenciaAdo.AlterarStatus(id, status);
            // grava log
            if (_Conexao.DesativarLogs == false)
            {

                // The entry is built from the record loaded before the change, so "de" shows the
                // old status even though the update already ran.
                string descricao = string.Format("Alterou o status da transferência ID {0} de {1} para {2}",
                    transferenciaAntiga.Id,
                    transferenciaAntiga.Status.GetEnumDescription(),
                    status.GetEnumDescription());

                // Transfers log status changes as AlterarStatus, whereas counts use
                // AlterarConciliacao.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarStatus,
                    Codigo = transferenciaAntiga.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Exclui a transferencia de estoque
        /// </summary>
        /// <param name="id">ID da transferencia</param>
        public void Excluir(long id)
        {
            // Abre uma transação
            _Conexao.StartTransaction();
            // Grava log
            if (_Conexao.DesativarLogs == false)
            {
                // The transfer is read before deletion so the entry can hold its last state.
                EstoqueTransferencia transferenciaAntiga = _IEstoqueTransferenciaAdo.Carregar(id);
                // {0:N0} formats the Id with the current culture's group separator and no
                // decimals. For example, 12345 becomes "12,345" or "12.345".
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = transferenciaAntiga.Id,
                    Descricao = string.Format("Excluiu a transferencia id: \"{0:N0}\"{1}[Antes]{2}", transferenciaAntiga.Id, Environment.NewLine, LogString(transferenciaAntiga))
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // Exclui a transferencia
            _IEstoqueTransferenciaAdo.Excluir(id);
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega uma transferencia
        /// </summary>
        /// <param name="id">ID da transferencia</param>
        /// <param name="carga">O tipo de carga do objeto</param>
        /// <returns>A transferencia</returns>
        public EstoqueTransferencia Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            //Carrega a transferencia do banco de dados
            EstoqueTransferencia transferencia = _IEstoqueTransferenciaAdo.Carregar(id);
            //Vai carregar os dados dos objetos extras
            if (transferencia != null && carga == CargaBusca.Completa)
            {
                // The driver is optional. It is loaded only when its Id is above 0; a null driver,
                // or an Id of 0 or less, leaves Motorista null. Items are listed at Grade depth,
                // so their products are not filled by the item DAL.
                transferencia.Motorista = ((transferencia.Motorista?.Id > 0) ? new PessoaDal(_Conexao).Carregar(transferencia.Motorista.Id, CargaBusca.Simples) : null);
                transferencia.Origem = new DepositoDal(_Conexao).Carregar(transferencia.Origem.Id);
                transferencia.Destino = new DepositoDal(_Conexao).Carregar(transferencia.Destino.Id);
                transferencia.Itens = new EstoqueTransferenciaItemDal(_Conexao).Listar(transferencia, null, null, CargaBusca.Grade);
            }
            return transferencia;
        }

        /// <summary>
        /// Lista as transferências de estoque no período informado
        /// </summary>
        /// <param name="datai">Data inicial</param>
        /// <param name="dataf">Data final</param>
        /// <param name="status">Status a pesquisar</param>
        /// <param name="motorista">Motorista a pesquisar</param>
        /// <param name="origem">Origem a pesquisar</param>
        /// <param name="destino">Destino a pesquisar</param>
        /// <param name="produto">Produto a pesquisar</param>
        /// <param name="carga">Tipo de carga que o obejto vai conter</param>
        /// <returns>Lista de transferências no período informado</returns>
        public List<EstoqueTransferencia> Listar(DateTimeOffset datai, DateTimeOffset dataf, TransferenciaStatus? status = null, Pessoa motorista = null, Deposito origem = null, Deposito destino = null, Produto produto = null, CargaBusca carga = CargaBusca.Grade)
        {
            // Carrega os dados no Banco de dados
            List<EstoqueTransferencia> transferencias = _IEstoqueTransferenciaAdo.Listar(datai, dataf, status, motorista, origem, destino, produto, carga);
            // A full list load costs, per transfer, up to three record loads plus one item
            // listing. Long periods with Completa multiply these reads.
            if (carga == CargaBusca.Completa)
            {
                foreach (EstoqueTransferencia transferencia in transferencias)
                {
                    transferencia.Motorista = ((transferencia.Motorista?.Id > 0) ? new PessoaDal(_Conexao).Carregar(transferencia.Motorista.Id, CargaBusca.Simples) : null);
                    transferencia.Origem = new DepositoDal(_Conexao).Carregar(transferencia.Origem.Id);
                    transferencia.Destino = new DepositoDal(_Conexao).Carregar(transferencia.Destino.Id);
                    transferencia.Itens = new EstoqueTransferenciaItemDal(_Conexao).Listar(transferencia, null, null, CargaBusca.Grade);
                }
            }
            //Retona a lista
            return transferencias;
        }

        /// <summary>
        /// Gera string da transferencia
        /// </summary>
        /// <param name="transferencia">A Transferencia</param>
        /// <returns>A string</returns>
        private string LogString(EstoqueTransferencia transferencia)
        {
            //Retorna a string da transferencia
            return string.Format("Id: {0} Status: {1} Data e Hora: {2:dd/MM/yyyy HH:mm:ss}{3}", transferencia.Id, transferencia.Status.GetEnumDescription(), transferencia.DataHora, Environment.NewLine) +
            string.Format("Motorista: {0} Origem: {1} Destino: {2}", transferencia.Motorista?.Id, transferencia.Origem.Id, transferencia.Destino.Id);
        }

    }
}

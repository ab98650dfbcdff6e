using Npgsql;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Controles do Itens da transferência de estoque
    /// </summary>
    public sealed class EstoqueTransferenciaItemDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem nos logs
        /// </summary>
        public const string TabelaOrigem = "Estoque-Transferência-Item";
        //****************************************************************
        private Dal.Ado.IEstoqueTransferenciaItemAdo _IEstoqueTransferenciaItemAdo;

        /// <summary>
        /// Construtor 
        /// </summary>
        /// <param name="conexao">A conexão</param>
        public EstoqueTransferenciaItemDal(Conexao conexao) : base(conexao)
        {
            // An unsupported database model throws NotSupportedException, so no instance is built
            // without an ADO.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IEstoqueTransferenciaItemAdo = new Dal.Ado.Postgresql.EstoqueTransferenciaItemAdoPg(_Conexao);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Salva a transferencia Item 
        /// </summary>
        /// <param name="transferenciaItem">A transferencia</param>

        public void Salvar(EstoqueTransferenciaItem transferenciaItem)
        {
            //Abre uma transação
            _Conexao.StartTransaction();
            //Variaveis
            EstoqueTransferenciaItem transferenciaItemAntigo = null;
            //Vai pegar os dados do item antigo
            if (transferenciaItem.Id > 0 && _Conexao.DesativarLogs == false)
            {
                // The old item is read before the save overwrites it. It is only used for the log,
                // so it is skipped when logs are off or the Id is not positive.
                transferenciaItemAntigo = _IEstoqueTransferenciaItemAdo.Carregar(transferenciaItem.Id);
            }
            // Salva a Transferencia Item 
            _IEstoqueTransferenciaItemAdo.Salvar(transferenciaItem);

            // grava log
            if (_Conexao.DesativarLogs == false)
            {
                string descricao = string.Empty;
                // A null old item marks an insertion, whether the Id was not positive or no row
                // matched it.
                if (transferenciaItemAntigo == null)
                {
                    descricao = string.Format("Inseriu a transferencia Item ID {0}{1}{2}", transferenciaItem.Id, Environment.NewLine, LogString(transferenciaItem));
                }
                else
                {
                    // The extra Environment.NewLine after the old state puts [Depois] on its own
                    // line, since LogString has no trailing newline.
                    descricao = string.Format("Alterou a transferencia Item ID {0}.{1}", transferenciaItemAntigo.Id, Environment.NewLine) +
                        "[Antes]" + Environment.NewLine + LogString(transferenciaItemAntigo) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(transferenciaItem);
                }
                // Only the item Id is recorded as Codigo; the transfer Id appears in the
                // description text.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = transferenciaItemAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = transferenciaItem.Id,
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
        /// Excluir um item da transferência
        /// </summary>
        /// <param name="id">ID da transferencia item</param>
        public void Excluir(long id)
        {
            // Abre uma transação
            _Conexao.StartTransaction();
            // Grava log
            if (_Conexao.DesativarLogs == false)
            {
                // The item is read before deletion so the entry can show its last state, including
                // transfer, product, lot, quantity and unit value.
                EstoqueTransferenciaItem transferenciaItemAntiga = _IEstoqueTransferenciaItemAdo.Carregar(id);
                if (transferenciaItemAntiga != null)
                {
                    // {0:N0} prints the Id with group separators and no decimals, so 12345 becomes
                    // "12,345" under a culture using commas.
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = transferenciaItemAntiga.Id,
                        Descricao = string.Format("Excluiu a transferencia-item id: \"{0:N0}\"{1}[Antes]{2}", transferenciaItemAntiga.Id, Environment.NewLine, LogString(transferenciaItemAntiga))
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            // Exclui a transferencia-item
            _IEstoqueTransferenciaItemAdo.Excluir(id);
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega uma transferencia-Item
        /// </summary>
        /// <param name="id">ID do item a carregar</param>
        /// <param name="carga">O tipo de carga do objeto</param>
        /// <returns>O item</returns>
        public EstoqueTransferenciaItem Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            //Carrega os dados do banco
            EstoqueTransferenciaItem transferenciaItem = _IEstoqueTransferenciaItemAdo.Carregar(id);
            //Vai carregar os dados dos objetos extras
            if (transferenciaItem != null)
            {
                // The product is replaced with a Simples load whenever the item is found, one
                // extra read per call.
                transferenciaItem.Produto = new ProdutoDal(_Conexao).Carregar(transferenciaItem.Produto.Id, CargaBusca.Simples);
            }
            return transferenciaItem;
        }

        /// <summary>
        /// Lista os itens de transferência
        /// </summary>
        /// <param name="transferencia">Transferencia a pesquisar</param>
        /// <param name="produto">Produto que vai ser pesquisado</param>
        /// <param name="lote"> o Lote que vai ser pesquisado</param>
        /// <param name="carga">Tipo de carga que o obejto vai conter</param>
        /// <returns>Lista dos itens</returns>
        public List<EstoqueTransferenciaItem> Listar(EstoqueTransferencia transferencia = null, Produto produto = null, string lote = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<EstoqueTransferenciaItem> lista = _IEstoqueTransferenciaItemAdo.Listar(transferencia, produto, lote, carga);
            // Only a full load fills products, one load per item. The transfer DAL lists items at
            // Grade depth, so those items keep the product exactly as the ADO built it.
            if (carga == CargaBusca.Completa)
            {
                // Preenche o produto nos itens
                foreach (var item in lista)
                {
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                }
            }
            return lista;
        }

        /// <summary>
        /// Gera string da transferencia Item
        /// </summary>
        /// <param name="transferenciaItem">A Transferencia Item</param>
        /// <returns>A string</returns>
        private string LogString(EstoqueTransferenciaItem transferenciaItem)
        {
            //Retorna a string da transferencia item
            return string.Format("Id: {0} Transferencia Id:{1} Produto: {2} Lote: {3}{4}", transferenciaItem.Id, transferenciaItem.Transferencia.Id, transferenciaItem.Produto.Id, transferenciaItem.Lote, Environment.NewLine) +
            string.Format("Quantidade: {0} Valor Unitario: {1}", transferenciaItem.Quantidade, transferenciaItem.ValorUnitario);
        }

    }
}

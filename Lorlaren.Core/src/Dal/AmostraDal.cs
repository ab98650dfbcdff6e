/*
 * Persists sample intake entries (Amostra) with their items, and keeps each item's unit location
 * rows and the per product and store control counts consistent with them. Salvar, Excluir and
 * AlterarStatus each open a transaction and collect every affected (product, store) pair in a
 * HashSet while they change items and locations. They then resynchronise those pairs once through
 * SincronizarControleAmostras, write a history log unless logging is disabled, and commit only
 * when InTransaction is true. A unit counts as moved once its Uuid has more than one location row,
 * and such entries cannot have items removed or be deleted.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal
{
    public sealed class AmostraDal : ClasseDal
    {
        public const string TabelaOrigem = "Amostra";

        /// <summary>
        /// Storage backend chosen in the constructor; every database model currently resolves to
        /// the PostgreSQL implementation through the default branch.
        /// </summary>
        private readonly IAmostraAdo _IAmostraAdo;

        public AmostraDal(Conexao conexao)
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                default:
                    _IAmostraAdo = new AmostraAdoPg(_Conexao);
                    break;
            }
        }

        public void Salvar(Amostra amostra)
        {
            // A null Usuario makes the lifted comparison null, and null != true is true, so a
            // missing user and an Id of 0 or less both throw.
            if (amostra.Usuario?.Id > 0 != true)
                throw new ArgumentException("Informe o usuário responsável pela entrada de amostra");

            _Conexao.StartTransaction();

            Amostra original = null;
            // An Id above zero that the database no longer holds leaves original null, so the save
            // is then treated as an insertion and logged as one.
            if (amostra.Id > 0)
                original = _IAmostraAdo.Carregar(amostra.Id);

            // Cancelled entries are read only; AlterarStatus must reactivate them before any edit.
            if (original != null && original.Status == AmostraStatus.Cancelado)
                throw new ArgumentException("Esta entrada de amostra está cancelada e não pode ser alterada. " +
                    "Reative a entrada para continuar.");

            bool houveInsercao = original == null;

            // The header is written before the items, and each item is then saved with
            // item.Amostra pointing to this same object.
            _IAmostraAdo.Salvar(amostra);

            AmostraItemDal amostraItemDal = new AmostraItemDal(_Conexao);
            HashSet<(long produto, int empresa)> afetados = new HashSet<(long produto, int empresa)>();

            if (!houveInsercao)
            {
                // Items with Id 0 are new and cannot match stored rows, so only positive Ids mark
                // stored items to keep.
                List<long> idsNovos = amostra.Itens.Where(x => x.Id > 0).Select(x => x.Id).ToList();

                // Remoção de itens: bloqueada quando a unidade já circulou
                foreach (AmostraItem removido in amostraItemDal.Listar(amostra, null, CargaBusca.Simples))
                {
                    // A stored item is removed only if its Id is missing from the incoming list.
                    if (idsNovos.Contains(removido.Id))
                        continue;

                    if (TemUnidadeMovimentada(removido))
                        throw new ArgumentException($"O item {removido.Id} não pode ser removido porque já " +
                            "teve unidade transferida entre lojas.");

                    // The current stores are captured before the delete, because after Excluir the
                    // rows can no longer be listed to know which counts need resyncing.
                    foreach (AmostraItemLocalizacao localizacao in LocalizacoesAtuais(removido))
                        afetados.Add((removido.Produto.Id, localizacao.Empresa.Id));

                    amostraItemDal.Excluir(removido.Id);
                }

                // Se a entrada mudou de loja, as unidades em circulação migram para a nova loja
                if (original.Empresa.Id != amostra.Empresa.Id)
                {
                    foreach (AmostraItem item in amostra.Itens)
                        afetados.Add((item.Produto.Id, original.Empresa.Id));
                }
            }

            foreach (AmostraItem item in amostra.Itens)
            {
                item.Amostra = amostra;

                // Items are saved in list order, and GarantirUnidade runs after each save so it
                // can query locations by that item.
                amostraItemDal.Salvar(item);

                AmostraItemLocalizacao localizacao = GarantirUnidade(amostra, item);

                afetados.Add((item.Produto.Id, localizacao.Empresa.Id));
            }

            // Runs once after all item changes, so a pair touched by several items is recomputed
            // only once.
            SincronizarControleAmostras(afetados);

            // Histórico
            if (!_Conexao.DesativarLogs)
            {
                string descricao;

                if (original == null)
                    descricao = $"Inseriu a entrada de amostra ID {amostra.Id}.{Environment.NewLine}{LogString(amostra)}";
                else
                    descricao = $"Alterou a entrada de amostra ID {original.Id}.{Environment.NewLine}" +
                                "[Antes]" + Environment.NewLine + LogString(original) + Environment.NewLine +
                                "[Depois]" + Environment.NewLine + LogString(amostra);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = original == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = amostra.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            // A missing entry throws inside the opened transaction.
            Amostra amostra = _IAmostraAdo.Carregar(id);
            if (amostra == null)
                throw new ArgumentException("Entrada de amostra não localizada no banco de dados");

            HashSet<(long produto, int empresa)> afetados = new HashSet<(long produto, int empresa)>();

            foreach (AmostraItem item in new AmostraItemDal(_Conexao).Listar(amostra, null, CargaBusca.Simples))
            {
                // Any moved unit blocks deletion, and the check runs on every item before anything
                // is deleted, so a rejected delete changes nothing.
                if (TemUnidadeMovimentada(item))
                    throw new ArgumentException("Esta entrada não pode ser excluída porque já teve amostra transferida " +
                        "entre lojas. Cancele a entrada.");

                foreach (AmostraItemLocalizacao localizacao in LocalizacoesAtuais(item))
                    afetados.Add((item.Produto.Id, localizacao.Empresa.Id));
            }

            if (!_Conexao.DesativarLogs)
            {
                // The log is built from the loaded header before the rows are deleted.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = amostra.Id,
                    Descricao = $"Excluiu a entrada de amostra Id: {amostra.Id}{Environment.NewLine}{LogString(amostra)}"
                };

                new LogDal(_Conexao).Salvar(log);
            }

            _IAmostraAdo.Excluir(id);

            // Resync happens after the delete, so the counts reflect the removed units.
            SincronizarControleAmostras(afetados);

            if (InTransaction)
                _Conexao.Commit();
        }

        public void AlterarStatus(long id, AmostraStatus status)
        {
            // Loaded before the transaction; an unknown id throws and an unchanged status returns
            // without writing or logging.
            Amostra amostra = _IAmostraAdo.Carregar(id);
            if (amostra == null)
                throw new ArgumentException("Entrada de amostra não localizada no banco de dados");

            if (amostra.Status == status)
                return;

            _Conexao.StartTransaction();

            _IAmostraAdo.AlterarStatus(id, status);

            // Any status other than Cancelado puts the units back into circulation.
            bool emCirculacao = status != AmostraStatus.Cancelado;

            List<AmostraItem> itens = new AmostraItemDal(_Conexao).Listar(amostra, null, CargaBusca.Simples);

            // Cancelar devolve as peças; reativar volta elas para a última loja antes do cancelamento
            new AmostraItemLocalizacaoDal(_Conexao).AlterarCirculacao(amostra, emCirculacao);

            HashSet<(long produto, int empresa)> afetados = new HashSet<(long produto, int empresa)>();
            // All location rows are listed, not only current ones, so every store a unit has
            // passed through is resynced whichever row the status change left as current.
            foreach (AmostraItem item in itens)
            foreach (AmostraItemLocalizacao localizacao in new AmostraItemLocalizacaoDal(_Conexao).Listar(item, null, null,
                null, null, null, CargaBusca.Simples))
                afetados.Add((item.Produto.Id, localizacao.Empresa.Id));

            SincronizarControleAmostras(afetados);

            if (!_Conexao.DesativarLogs)
            {
                // amostra still holds the status read before the update, which gives the "from"
                // value of the message.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarStatus,
                    Codigo = amostra.Id,
                    Descricao = $"Alterou o status da entrada de amostra Id: {amostra.Id} " +
                        $"de \"{amostra.Status.GetEnumDescription()}\" para \"{status.GetEnumDescription()}\""
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        public Amostra Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Amostra amostra = _IAmostraAdo.Carregar(id);

            // Dependencies are loaded only for CargaBusca.Completa; other loads return the ADO
            // object as is.
            if (amostra != null && carga == CargaBusca.Completa)
                CarregarDependencias(amostra);

            return amostra;
        }

        public List<Amostra> Listar(Empresa empresa = null, Pessoa fornecedor = null, DateTimeOffset? datai = null,
            DateTimeOffset? dataf = null, AmostraStatus? status = null, string numeroNota = null,
            Produto produto = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<Amostra> amostras = _IAmostraAdo.Listar(empresa, fornecedor, datai, dataf, status, numeroNota, produto, carga);

            if (carga == CargaBusca.Completa)
            {
                foreach (Amostra amostra in amostras)
                    CarregarDependencias(amostra);
            }

            return amostras;
        }

        private void CarregarDependencias(Amostra amostra)
        {
            // Empresa and Fornecedor are assumed non-null with an Id, and are replaced by fully
            // loaded instances.
            amostra.Empresa = new EmpresaDal(_Conexao).Carregar(amostra.Empresa.Id, CargaBusca.Simples);
            amostra.Fornecedor = new PessoaDal(_Conexao).Carregar(amostra.Fornecedor.Id, CargaBusca.Simples);

            if (amostra.Usuario?.Id > 0)
                amostra.Usuario = new UsuarioDal(_Conexao).Carregar(amostra.Usuario.Id, CargaBusca.Simples);

            // Items come at Grade level, then each gets its back reference and its units through a
            // second AmostraItemDal instance.
            amostra.Itens = new AmostraItemDal(_Conexao).Listar(amostra, null, CargaBusca.Grade);

            AmostraItemDal amostraItemDal = new AmostraItemDal(_Conexao);
            foreach (AmostraItem item in amostra.Itens)
            {
                item.Amostra = amostra;
                amostraItemDal.CarregarUnidades(item);
            }
        }

        // Garante que o item tenha uma unidade atual, na loja da entrada
        private AmostraItemLocalizacao GarantirUnidade(Amostra amostra, AmostraItem item)
        {
            AmostraItemLocalizacaoDal localizacaoDal = new AmostraItemLocalizacaoDal(_Conexao);

            List<AmostraItemLocalizacao> localizacoes = localizacaoDal.Listar(item, null, null, null, null, null,
                CargaBusca.Simples);

            if (!localizacoes.Any())
            {
                AmostraItemLocalizacao nova = new AmostraItemLocalizacao
                {
                    Uuid = Guid.NewGuid(),
                    Item = item,
                    Empresa = amostra.Empresa,
                    Usuario = amostra.Usuario,
                    DataHora = amostra.DataEntrada,
                    IsAtual = true
                };

                localizacaoDal.Salvar(nova);

                return nova;
            }

            if (localizacoes.Count == 1)
            {
                AmostraItemLocalizacao unica = localizacoes[0];

                // Example: entry edited from store 3 to store 5 while its unit has only the one
                // original row; that row is rewritten to store 5.
                if (unica.Empresa.Id != amostra.Empresa.Id || unica.DataHora != amostra.DataEntrada)
                {
                    unica.Empresa = amostra.Empresa;
                    unica.DataHora = amostra.DataEntrada;

                    localizacaoDal.Salvar(unica);
                }

                return unica;
            }

            // SingleOrDefault throws InvalidOperationException if more than one row is flagged
            // current; no row flagged current leads to the ArgumentException below.
            AmostraItemLocalizacao atual = localizacoes.SingleOrDefault(x => x.IsAtual);

            if (atual == null)
                throw new ArgumentException($"O item {item.Id} não tem localização atual: cancele e reative a " +
                    "entrada para recolocar a peça na loja.");

            return atual;
        }

        private List<AmostraItemLocalizacao> LocalizacoesAtuais(AmostraItem item)
        {
            // The fourth argument is the isAtual filter, so only current rows are returned.
            return new AmostraItemLocalizacaoDal(_Conexao).Listar(item, null, null, true, null, null, CargaBusca.Simples);
        }

        private void SincronizarControleAmostras(HashSet<(long produto, int empresa)> afetados)
        {
            ProdutoAmostraEmpresaDal dal = new ProdutoAmostraEmpresaDal(_Conexao);

            foreach ((long produto, int empresa) in afetados)
            {
                // Stub objects carry only the Id, which is all that is filled in here for the sync
                // call.
                dal.SincronizarPelasUnidades(new Produto { Id = produto }, new Empresa { Id = empresa });
            }
        }

        // Uma mesma unidade com mais de uma linha de localização indica movimentação
        private bool TemUnidadeMovimentada(AmostraItem item)
        {
            return new AmostraItemLocalizacaoDal(_Conexao).Listar(item, null, null, null, null, null, CargaBusca.Simples)
                .GroupBy(x => x.Uuid)
                .Any(x => x.Count() > 1);
        }

        /// <summary>
        /// Summary text embedded in history logs; Empresa and Fornecedor must be non-null, and the
        /// date is formatted as dd/MM/yyyy.
        /// </summary>
        private string LogString(Amostra amostra)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"Id: {amostra.Id} Empresa: {amostra.Empresa.Id} Fornecedor: {amostra.Fornecedor.Id}");
            sb.AppendLine($"Nota: {amostra.NumeroNota} Data de Entrada: {amostra.DataEntrada:dd/MM/yyyy} Status: {amostra.Status.GetEnumDescription()}");
            sb.Append($"Observação: {amostra.Observacao}");

            return sb.ToString();
        }
    }
}

/*
 * Stores the location history of individual sample units, where each unit has a Uuid and one or
 * more location rows, one per store it has been in, and the row marked IsAtual is the one
 * currently in effect. Every write opens a transaction, calls the PostgreSQL ADO layer, logs
 * unless logs are disabled, and commits only when InTransaction is true. Transferir moves a unit
 * to another store and then resyncs the product's sample count in both stores. AlterarCirculacao
 * withdraws or restores every unit of an entry when AmostraDal cancels or reactivates it.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal
{
    public sealed class AmostraItemLocalizacaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Amostra-Localização";

        private readonly IAmostraItemLocalizacaoAdo _IAmostraItemLocalizacaoAdo;

        public AmostraItemLocalizacaoDal(Conexao conexao)
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                default:
                    _IAmostraItemLocalizacaoAdo = new AmostraItemLocalizacaoAdoPg(_Conexao);
                    break;
            }
        }

        public void Salvar(AmostraItemLocalizacao localizacao)
        {
            _Conexao.StartTransaction();

            AmostraItemLocalizacao original = null;
            // The previous row is only read when logging is on, so with logs disabled a save costs
            // a single write.
            if (localizacao.Id > 0 && !_Conexao.DesativarLogs)
                original = _IAmostraItemLocalizacaoAdo.Carregar(localizacao.Id);

            // Whether this call creates or updates depends only on the ADO layer, not on the
            // branch above.
            _IAmostraItemLocalizacaoAdo.Salvar(localizacao);

            if (!_Conexao.DesativarLogs)
            {
                string descricao;

                if (original == null)
                    descricao = $"Inseriu a localização de amostra ID {localizacao.Id}.{Environment.NewLine}{LogString(localizacao)}";
                else
                    descricao = $"Alterou a localização de amostra ID {original.Id}.{Environment.NewLine}" +
                                "[Antes]" + Environment.NewLine + LogString(original) + Environment.NewLine +
                                "[Depois]" + Environment.NewLine + LogString(localizacao);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = original == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = localizacao.Id,
                    Codigo2 = localizacao.Item.Id,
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

            if (!_Conexao.DesativarLogs)
            {
                // A missing row skips the log but Excluir is still called.
                AmostraItemLocalizacao original = _IAmostraItemLocalizacaoAdo.Carregar(id);
                if (original != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = original.Id,
                        Codigo2 = original.Item.Id,
                        Descricao = $"Excluiu a localização de amostra Id: {original.Id}{Environment.NewLine}{LogString(original)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IAmostraItemLocalizacaoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        // Transfere uma unidade de amostra de loja, guardando o histórico completo
        public void Transferir(Guid uuid, Empresa destino, Usuario usuario, string observacao = null)
        {
            // Same null-safe test as elsewhere: a null destination or an Id of 0 or less fails.
            if (destino?.Id > 0 != true)
                throw new ArgumentException("Informe a empresa de destino da transferência");

            if (usuario?.Id > 0 != true)
                throw new ArgumentException("Informe o usuário responsável pela transferência");

            _Conexao.StartTransaction();

            // The current row is read before the transfer so that origem keeps the previous store
            // for the resync and the log.
            AmostraItemLocalizacao origem = _IAmostraItemLocalizacaoAdo.CarregarAtual(uuid);
            if (origem == null)
                throw new ArgumentException($"Unidade de amostra {uuid} não localizada no banco de dados");

            // Transferring to the store where the unit already is would only add an empty history
            // step, so it is rejected.
            if (origem.Empresa.Id == destino.Id)
                throw new ArgumentException("A unidade de amostra já está na empresa de destino");

            // The transfer time is the local clock at the call, not a caller-supplied value.
            _IAmostraItemLocalizacaoAdo.Transferir(uuid, destino, usuario, DateTime.Now, observacao);

            AmostraItem item = new AmostraItemDal(_Conexao).Carregar(origem.Item.Id, CargaBusca.Simples);
            // Resync is skipped when the item or its product cannot be loaded; the transfer itself
            // has already been written.
            if (item?.Produto?.Id > 0)
            {
                ProdutoAmostraEmpresaDal produtoAmostraEmpresaDal = new ProdutoAmostraEmpresaDal(_Conexao);

                // Both stores are recomputed: the destination gains the unit and the origin loses
                // it.
                produtoAmostraEmpresaDal.SincronizarPelasUnidades(item.Produto, destino);
                produtoAmostraEmpresaDal.SincronizarPelasUnidades(item.Produto, origem.Empresa);
            }

            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = origem.Id,
                    Codigo2 = origem.Item.Id,
                    Descricao = $"Transferiu a unidade de amostra {uuid} da empresa {origem.Empresa.Id} " +
                        $"para a empresa {destino.Id}." +
                        (observacao.IsNotNull() ? Environment.NewLine + "Observação: " + observacao : string.Empty)
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        public AmostraItemLocalizacao Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            AmostraItemLocalizacao localizacao = _IAmostraItemLocalizacaoAdo.Carregar(id);

            // Completa only adds store and user details; the other load levels return the ADO
            // object untouched.
            if (localizacao != null && carga == CargaBusca.Completa)
                CarregarDependencias(localizacao);

            return localizacao;
        }

        public AmostraItemLocalizacao CarregarAtual(Guid uuid, CargaBusca carga = CargaBusca.Completa)
        {
            AmostraItemLocalizacao localizacao = _IAmostraItemLocalizacaoAdo.CarregarAtual(uuid);

            if (localizacao != null && carga == CargaBusca.Completa)
                CarregarDependencias(localizacao);

            return localizacao;
        }

        /// <summary>
        /// Every filter is optional and is passed straight through to the ADO layer; Completa then
        /// loads store and user details for each row.
        /// </summary>
        public List<AmostraItemLocalizacao> Listar(AmostraItem item = null, Empresa empresa = null, Guid? uuid = null,
            bool? isAtual = null, Produto produto = null, Amostra amostra = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<AmostraItemLocalizacao> localizacoes = _IAmostraItemLocalizacaoAdo.Listar(item, empresa, uuid, isAtual,
                produto, amostra, carga);

            if (carga == CargaBusca.Completa)
            {
                foreach (AmostraItemLocalizacao localizacao in localizacoes)
                    CarregarDependencias(localizacao);
            }

            return localizacoes;
        }

        // Quantidade de unidades de amostra de cada produto, em cada empresa
        public Dictionary<(long produto, int empresa), int> ContarUnidadesAtuais(Empresa empresa = null)
        {
            return _IAmostraItemLocalizacaoAdo.ContarUnidadesAtuais(empresa);
        }

        /// <summary>
        /// true runs ReativarUnidades and false runs DesativarUnidades over every unit of the
        /// entry; the count resync is left to the caller, as AmostraDal.AlterarStatus does.
        /// </summary>
        public void AlterarCirculacao(Amostra amostra, bool emCirculacao)
        {
            _Conexao.StartTransaction();

            if (emCirculacao)
                _IAmostraItemLocalizacaoAdo.ReativarUnidades(amostra);
            else
                _IAmostraItemLocalizacaoAdo.DesativarUnidades(amostra);

            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = amostra.Id,
                    Descricao = emCirculacao
                        ? $"Devolveu as peças da entrada de amostra {amostra.Id} para a última loja onde estiveram."
                        : $"Retirou as peças da entrada de amostra {amostra.Id} das lojas, por cancelamento da entrada."
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        private void CarregarDependencias(AmostraItemLocalizacao localizacao)
        {
            // Empresa is assumed present with an Id; Usuario is only reloaded when it has a
            // positive Id, and Item is left as loaded.
            localizacao.Empresa = new EmpresaDal(_Conexao).Carregar(localizacao.Empresa.Id, CargaBusca.Simples);

            if (localizacao.Usuario?.Id > 0)
                localizacao.Usuario = new UsuarioDal(_Conexao).Carregar(localizacao.Usuario.Id, CargaBusca.Simples);
        }

        /// <summary>
        /// Item and Empresa must be non-null; DataHora is written with seconds so transfers on the
        /// same day can be told apart.
        /// </summary>
        private string LogString(AmostraItemLocalizacao localizacao)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"Id: {localizacao.Id} Uuid: {localizacao.Uuid} Item: {localizacao.Item.Id} Empresa: {localizacao.Empresa.Id}");
            sb.AppendLine($"Data e Hora: {localizacao.DataHora:dd/MM/yyyy HH:mm:ss} Atual: {(localizacao.IsAtual ? "Sim" : "Não")}");
            sb.Append($"Observação: {localizacao.Observacao}");

            return sb.ToString();
        }
    }
}

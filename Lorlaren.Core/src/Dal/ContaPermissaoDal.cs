/*
 * Manages per-user permissions on an account (ContaPermissao). A permission is keyed by the Conta
 * and Usuario pair rather than by its own Id. Saves and deletes run inside a transaction on the
 * shared Conexao, write an audit Log entry that records both keys, and commit only when
 * InTransaction is true. Reads pass straight through to the IContaPermissaoAdo chosen by the
 * database model.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class ContaPermissaoDal : ClasseDal
    {
        private IContaPermissaoAdo _IContaPermissaoAdo;
        /// <summary>
        /// Written as Log.Origem on this class's audit entries.
        /// </summary>
        public const string TabelaOrigem = "Conta-Permissões";
        public ContaPermissaoDal(Conexao conexao) : base(conexao)
        {
            // PostgreSQL is the only mapped backend; any other model throws
            // NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IContaPermissaoAdo = new ContaPermissaoAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();

            }
        }

        public void Salvar(ContaPermissao permissao)
        {
            _Conexao.StartTransaction();
            // Loaded whatever DesativarLogs says, since the key is a pair with no Id to test. Its
            // result decides the insert or update wording and operation.
            ContaPermissao perm = _IContaPermissaoAdo.Carregar(permissao.Conta, permissao.Usuario);
            _IContaPermissaoAdo.Salvar(permissao);
            if (!_Conexao.DesativarLogs)
            {
                string txtLog = string.Empty;
                if (perm == null)
                {
                    txtLog = $"Inseriu permissão à conta/caixa {permissao.Conta.Id} ao usuário {permissao.Usuario.Id}.{Environment.NewLine}{LogString(permissao)}";
                }
                else
                {
                    txtLog = $"Alterou a permissão à conta/caixa {permissao.Conta.Id} do usuaário.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(perm) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(permissao);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = perm == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = permissao.Conta.Id,
                    Codigo2 = permissao.Usuario.Id,
                    Descricao = txtLog
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }
        public void Excluir(Conta conta, Usuario usuario)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The stored permission is read before deletion so its flags can be logged. When
                // it is missing, no log is written, but the ADO delete still runs.
                ContaPermissao perm = _IContaPermissaoAdo.Carregar(conta, usuario);
                if (perm != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = perm.Conta.Id,
                        Codigo2 = perm.Usuario.Id,
                        Descricao = $"Excluiu a permissão à conta/caixa {perm.Conta.Id} do usuário {perm.Usuario.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(perm)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IContaPermissaoAdo.Excluir(conta, usuario);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        private string LogString(ContaPermissao permissao)
        {
            // Renders the six boolean flags as Sim/Não in a fixed order, so before and after texts
            // line up field by field.
            return $"Listar: {(permissao.Listar ? "Sim" : "Não")}" +
                $" Cadastrar: {(permissao.Cadastrar ? "Sim" : "Não")}" +
                $" Alterar: {(permissao.Alterar ? "Sim" : "Não")}" +
                $" Excluir: {(permissao.Excluir ? "Sim" : "Não")}" +
                $" Transferir Valor: {(permissao.TransferirValor ? "Sim" : "Não")}" +
                $" Transferir Cheque: {(permissao.TransferirCheque ? "Sim" : "Não")}";
        }

        public ContaPermissao Carregar(Conta conta, Usuario usuario)
        {
            // Plain lookup by key with no log and no transaction.
            return _IContaPermissaoAdo.Carregar(conta, usuario);
        }
        public List<ContaPermissao> Listar(Conta conta = null, Usuario usuario = null, CargaBusca carga = CargaBusca.Grade)
        {
            // Null conta or usuario arguments are passed to the ADO layer as they are.
            return _IContaPermissaoAdo.Listar(conta, usuario, carga);
        }
    }
}

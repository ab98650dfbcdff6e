/*
 * Audited adding and removal of NivelAcesso entries for a Usuario through a PostgreSQL Ado. Each
 * write starts a transaction, writes an Inclusao or Exclusao log keyed by the user's Id, then
 * calls the Ado. It commits only when InTransaction is true. Listar returns a user's levels
 * straight from the Ado.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class NivelAcessoDal : ClasseDal
    {
        public const string TabelaOrigem = "Usuário-Nivel";
        IUsuarioNivelAcessoAdo _IUsuarioNivelAcessoAdo;

        public NivelAcessoDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IUsuarioNivelAcessoAdo = new Ado.Postgresql.UsuarioNivelAcessoAdoPg(_Conexao);
            else
                throw new NotFiniteNumberException();
        }

        public void Salvar(Usuario usuario, NivelAcesso nivel)
        {
            _Conexao.StartTransaction();


            if (!_Conexao.DesativarLogs)
            {
                // These checks run only with logs on, and they throw before any log or Ado call,
                // because the log text needs the level's Descricao and the user's Nome. With logs
                // off, values that IsNull would reject pass through.
                if (nivel.Descricao.IsNull()) throw new ArgumentException("O nível não teve sua descrição preenchida para o log");
                if (usuario.Nome.IsNull()) throw new ArgumentException("O usuário não teve seu nome preenchido para o log");

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Inclusao,
                    Codigo = usuario.Id,
                    Descricao = $"O nível ID: {nivel.Id} \"{nivel.Descricao}\" do módulo \"{nivel.Modulo.GetEnumDescription()}\" foi ADICIONADO ao usuário \"{usuario.Nome}\" ID: {usuario.Id}"
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The Ado call comes after the log entry, so an exception from LogDal.Salvar stops the
            // link from being written.
            _IUsuarioNivelAcessoAdo.Salvar(usuario, nivel);

            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(Usuario usuario, NivelAcesso nivel)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                if (nivel.Descricao.IsNull()) throw new ArgumentException("O nível não teve sua descrição preenchida para o log");
                if (usuario.Nome.IsNull()) throw new ArgumentException("O usuário não teve seu nome preenchido para o log");

                // Same text as in Salvar except for REMOVIDO. Codigo is the user's Id, so the
                // level appears only in the description.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = usuario.Id,
                    Descricao = $"O nível ID: {nivel.Id} \"{nivel.Descricao}\" do módulo \"{nivel.Modulo.GetEnumDescription()}\" foi REMOVIDO ao usuário \"{usuario.Nome}\" ID: {usuario.Id}"
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IUsuarioNivelAcessoAdo.Excluir(usuario, nivel);

            if (InTransaction)
                _Conexao.Commit();
        }

        public List<NivelAcesso> Listar(Usuario usuario) => _IUsuarioNivelAcessoAdo.Listar(usuario);
    }
}

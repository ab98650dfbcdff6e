/*
 * Audited data access for Marca. Saves and deletes run through a PostgreSQL Ado after
 * StartTransaction on the connection. Unless the connection disables logs, they also write a Log
 * entry through LogDal on the same Conexao. Salvar reads the stored copy first so it can tell an
 * insert from an update and log before-and-after text. Carregar and Listar pass straight through
 * to the Ado.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;

using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class MarcaDal : ClasseDal
    {
        public const string TabelaOrigem = "Marca";
        Dal.Ado.IMarcaAdo _IMarcaAdo;

        public MarcaDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IMarcaAdo = new Ado.Postgresql.MarcaAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        public void Salvar(Marca marca)
        {
            // The transaction is started before the snapshot read, so the read, the save and the
            // log entry all come after it. Commit at the end runs only when InTransaction is true.
            _Conexao.StartTransaction();
            Marca marcaAntigo = null;
            // An Id of 0 or below counts as new and skips the read. An Id whose row isn't found
            // also leaves marcaAntigo null, so it is logged as an insert.
            if (marca.Id > 0 && !_Conexao.DesativarLogs)
                marcaAntigo = _IMarcaAdo.Carregar(marca.Id);

            _IMarcaAdo.Salvar(marca);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // Example: updating Id 7 from Nome A to B gives "Alterou a marca Id: 7[Antes]",
                // then "Id: 7 Nome:A", "[Depois]" and "Id: 7 Nome:B" on separate lines.
                if (marcaAntigo == null) descricao = string.Format("Inseriu a marca Id: {0}{1}{2}", marca.Id, Environment.NewLine, LogString(marca));
                else descricao = string.Format("Alterou a marca Id: {0}", marcaAntigo.Id) + "[Antes]" + Environment.NewLine
                        + LogString(marcaAntigo) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(marca);

                // Codigo takes marca.Id as it stands after the Ado save has run.
                var log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (marcaAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
                    Codigo = marca.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// The snapshot is read and logged before the delete, because the row cannot be loaded
        /// afterwards. With logs on, an unknown id writes no log entry, but the delete still runs.
        /// </summary>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Marca marcaAntigo = _IMarcaAdo.Carregar(id);
                if (marcaAntigo != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = marcaAntigo.Id,
                        Descricao = string.Format("Excluiu a marca Id: {0}", marcaAntigo.Id) + "[Antes]" + Environment.NewLine + LogString(marcaAntigo)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IMarcaAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        public Marca Carregar(int id)
        {
            return _IMarcaAdo.Carregar(id);
        }

        public List<Marca> Listar(string nome)
        {
            return _IMarcaAdo.Listar(nome);
        }

        /// <summary>
        /// One-line summary used for both snapshots; for example, Id 7 and Nome B give "Id: 7
        /// Nome:B".
        /// </summary>
        string LogString(Marca marca)
        {
            return string.Format("Id: {0} Nome:{1}", marca.Id, marca.Nome);
        }
    }
}

/*
 * Stores and lists key/value configuration entries through the PostgreSQL ADO implementation
 * chosen from the connection's database model. It also records each save as a change log whose
 * text shows the entries before and after the change.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public class ConfiguracaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Configuracao";
        Core.Dal.Ado.IConfiguracaoAdo _IConfiguracaoAdo;
        public ConfiguracaoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IConfiguracaoAdo = new Core.Dal.Ado.Postgresql.ConfiguracaoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salva as configurações na base de dados
        /// </summary>
        /// <param name="valores">Configuração chave valor</param>
        public void Salvar(List<Model.ConfiguracaoChaveValor> valores)
        {
            // Read before saving so the log keeps the values being replaced.
            var ValoresAnteriores = Listar();
            Model.Log logCriarOuAlterar = new Model.Log()
            {
                Origem = TabelaOrigem,
                Operacao = Model.TipoOperacaoLog.Alteracao,
                Descricao = $"[Antes] {LogString(ValoresAnteriores)}{Environment.NewLine}[Depois] {LogString(valores)}"
            };
            // Written on every call, before the new values are stored; this method opens no
            // transaction and does not check DesativarLogs.
            new LogDal(_Conexao).Salvar(logCriarOuAlterar);
            _IConfiguracaoAdo.Salvar(valores);
        }
        /// <summary>
        /// Lista as configurações criadas no banco
        /// </summary>
        /// <returns></returns>
        public List<Model.ConfiguracaoChaveValor> Listar()
        {
            return _IConfiguracaoAdo.Listar();
        }

        /// <summary>
        /// Builds one line per entry, e.g. Chave "Porta" and Valor 5432 give "Porta": 5432 followed
        /// by a newline; an empty list gives an empty string.
        /// </summary>
        string LogString(List<Model.ConfiguracaoChaveValor> valores)
        {
            string retorno = string.Empty;
            foreach (var valor in valores)
            {
                retorno += $"\"{valor.Chave}\": {valor.Valor}{Environment.NewLine}";
            }
            return retorno;
        }
    }
}

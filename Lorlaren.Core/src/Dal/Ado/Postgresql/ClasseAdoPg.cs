/*
 * Base for the PostgreSQL data classes: it keeps the given Conexao and wraps it in the
 * ConexaoAdoPg that subclasses run commands on.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal abstract class ClasseAdoPg
    {
        protected Conexao _ConexaoOrigem { get; private set; }
        protected ConexaoAdoPg  _Conexao { get; private set; }

        public ClasseAdoPg(Conexao conexao)
        {
            _ConexaoOrigem = conexao;
            _Conexao = new ConexaoAdoPg(_ConexaoOrigem);
        }
    }
}

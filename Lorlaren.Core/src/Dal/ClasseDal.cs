using System;

namespace Lorlaren.Core.Dal
{
    public abstract class ClasseDal : IDisposable
    {
        protected Conexao _Conexao { get; private set; }
        private bool _inTransaction = false;
        /// <summary>
        /// True only for the DAL that found no open transaction when it was built. Nested DALs
        /// sharing the connection therefore never commit it or dispose it.
        /// </summary>
        protected bool InTransaction
        {
            get { return !_inTransaction && _Conexao.InTransaction; }
        }
        public ClasseDal(Conexao conexao)
        {
            _Conexao = conexao ?? throw new ArgumentNullException("Objeto conexão está nulo na construção da classe DAL");
            _inTransaction = _Conexao.InTransaction;
        }

        /// <summary>
        /// The finalizer leaves the connection alone: it runs on the collector's thread, where it
        /// would close a connection that another DAL is still using.
        /// </summary>
        ~ClasseDal()
        {
        }

        public void Dispose()
        {
            // Disposes the connection only when this instance opened the transaction and it is
            // still open.
            if (_Conexao != null && InTransaction)
            {
                _Conexao.Dispose();
            }
        }               
    }
}

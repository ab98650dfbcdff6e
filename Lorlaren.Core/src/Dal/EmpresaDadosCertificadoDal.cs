/*
 * Saves and loads a company's certificate data through a PostgreSQL-only ADO object, keyed by
 * IdEmpresa. Salvar follows a fixed order: start the transaction, read the stored data, write,
 * log, then commit when InTransaction is true. It writes a log only when the record is new or one
 * of the compared fields changed.
 */
using System;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class EmpresaDadosCertificadoDal : ClasseDal
    {
        readonly IEmpresaDadosCertificadoAdo _IEmpresaDadosCertificadoAdo;
        public string TabelaOrigem { get { return "Empresa-Dados do Certificado"; } }

        public EmpresaDadosCertificadoDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IEmpresaDadosCertificadoAdo = new EmpresaDadosCertificadoAdoPg(conexao);
            }
            else
                throw new NotImplementedException();
        }

        public void Salvar(EmpresaDadosCertificado dadoscertificado)
        {
            _Conexao.StartTransaction();
            EmpresaDadosCertificado carregado = null;

            if (!_Conexao.DesativarLogs)
            {
                // Previous values are read before the write so they can be compared with the new
                // ones afterwards.
                carregado = _IEmpresaDadosCertificadoAdo.Carregar(new Empresa() { Id = dadoscertificado.IdEmpresa });
            }

            _IEmpresaDadosCertificadoAdo.Salvar(dadoscertificado);

            if (!_Conexao.DesativarLogs)
            {
                // Logs on first insert or when Arquivo, Tipo, Senha or Serial differ from the
                // stored values. Saving identical values still runs the ADO write but adds no log
                // row, and other fields of the object are not compared.
                if (carregado == null || carregado.Arquivo != dadoscertificado.Arquivo ||
                   carregado.Tipo != dadoscertificado.Tipo ||
                   carregado.Senha != dadoscertificado.Senha ||
                   carregado.Serial != dadoscertificado.Serial)
                {
                    string descricao = string.Empty;

                    if (carregado == null)
                    {
                        // The description carries only the company Id; none of the certificate
                        // fields go into the log.
                        descricao = string.Format("Inseriu o certificado na empresa Id: {0}", dadoscertificado.IdEmpresa);
                    }
                    else
                    {
                        descricao = string.Format("Alterou os dados do certificado na empresa Id: {0}", dadoscertificado.IdEmpresa);
                    }
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = carregado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                        Codigo = dadoscertificado.IdEmpresa,
                        Descricao = descricao
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public EmpresaDadosCertificado Carregar(Empresa empresa)
        {
            return _IEmpresaDadosCertificadoAdo.Carregar(empresa);
        }
    }
}

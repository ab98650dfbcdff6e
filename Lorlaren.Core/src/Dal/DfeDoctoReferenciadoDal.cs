using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados da referência da NFe em uma NFe.
    /// </summary>
    public sealed class DfeDoctoReferenciadoDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeDoctoReferenciadoAdo _IDfeDoctoReferenciadoAdo;

        /// <summary>Constante com o nome de origem para a classe de log.</summary>
        public const string TabelaOrigem = "DFe Docto Referenciado";

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeDoctoReferenciadoDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL has an Ado implementation here. Any other database model fails in
            // the constructor, so an instance always has a backend.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeDoctoReferenciadoAdo = new DfeDoctoReferenciadoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="docto">Objeto modelo com os dados da persistência.</param>
        public void Salvar(DfeDoctoReferenciado docto)
        {
            // The transaction opens before the previous record is read, so the snapshot, the write
            // and the log entry all share it.
            _Conexao.StartTransaction();

            //Carrega o registro anterior para o LOG
            DfeDoctoReferenciado anterior = null;
            // An Id of zero or less is treated as a new record, so no lookup happens. With logs
            // disabled, the lookup is skipped entirely.
            if (docto.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _IDfeDoctoReferenciadoAdo.Carregar(docto.Id);

            // This write must follow the lookup. Reversing them would make the "[Antes]" snapshot
            // show the new values.
            _IDfeDoctoReferenciadoAdo.Salvar(docto);

            //Salva o Log
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // A null previous record selects the insertion text and Inclusao. That also
                // happens when Id > 0 but no row was found.
                if (anterior == null)
                    descricao = $"Inseriu o documento referenciado ID {docto.Id}.{Environment.NewLine}{LogString(docto)}";
                else
                    descricao = $"Alterou o documento referenciado ID {anterior.Id}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(anterior) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(docto);

                // The log is built after the save, so Codigo takes docto.Id as it stands after
                // Ado.Salvar.
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao
                        : TipoOperacaoLog.Alteracao,
                    Codigo = docto.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // Committing depends on the inherited InTransaction flag. No commit is issued here
            // when it is false.
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui o registro da base de dados.
        /// </summary>
        /// <param name="id">Id do registro a ser excluido.</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The snapshot is taken before the delete, because the row must still exist to be
                // loaded.
                DfeDoctoReferenciado docto = _IDfeDoctoReferenciadoAdo.Carregar(id);
                if (docto != null)
                {
                    Model.Log log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = docto.Id,
                        Descricao = $"Excluiu o documento referenciado Id: {docto.Id})"
                            + "[Antes]" + Environment.NewLine + LogString(docto)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            // The delete runs whether or not logging is enabled.
            _IDfeDoctoReferenciadoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com o parâmetro id passado.
        /// </summary>
        /// <param name="id">Id do registro a ser buscado.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeDoctoReferenciado Carregar(long id)
        {
            return _IDfeDoctoReferenciadoAdo.Carregar(id);
        }

        /// <summary>
        /// Retorna todos os documentos referenciados pela nota fiscal.
        /// </summary>
        /// <param name="dfe">Parâmetro do DFe para ser consultado.</param>
        /// <returns>Retorna a lista de documentos referenciados.</returns>
        public List<DfeDoctoReferenciado> Listar(Dfe dfe)
        {
            return _IDfeDoctoReferenciadoAdo.Listar(dfe);
        }

        /// <summary>
        /// Monta e retorna a string para log conforme dados passados.
        /// </summary>
        /// <param name="docto">Documento referenciado que será utilizado para a montagem da string.</param>
        /// <returns>Retorna a string montada.</returns>
        private string LogString(DfeDoctoReferenciado docto)
        {
            // Dfe, NotaFiscal, NotaProdutor and DadosEcf are all dereferenced, so they must be
            // non-null whenever logging is on.
            return $"Id: {docto.Id} DFe: {docto.Dfe.Id} Modelo Referenciado: {docto.ModeloReferenciado.GetEnumDescription()} Chave NFe: {docto.ChaveNFe}"
                + "NFE: Uf: " + docto.NotaFiscal.Uf.ToString() + " Ano/Mês: " + docto.NotaFiscal.AnoMes + " Cnpj: " + docto.NotaFiscal.Cnpj
                + $"Modelo: {docto.NotaFiscal.Modelo} Série: {docto.NotaFiscal.Serie} Número: {docto.NotaFiscal.Numero} "
                + "NFE Produtor: Uf: " + docto.NotaProdutor.Uf.ToString() + " Ano/Mês: " + docto.NotaProdutor.AnoMes + " Cnpj: " + docto.NotaProdutor.Cnpj
                + $"Ie: {docto.NotaProdutor.Ie} Modelo: {docto.NotaProdutor.Modelo} Série: {docto.NotaProdutor.Serie} Número: {docto.NotaProdutor.Numero}"
                + $"Chave CTe: {docto.ChaveCTe} ECF: Modelo: {docto.DadosEcf.Modelo} Número: {docto.DadosEcf.NumeroEcf} Número Coo: {docto.DadosEcf.NumeroCoo}";
        }
    }
}

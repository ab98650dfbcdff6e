/*
 * Persists and reads a person's addresses through an ADO implementation chosen from the
 * connection's database model, writing an audit entry to LogDal for each save and delete unless
 * the connection has logs disabled. Salvar and Excluir both call StartTransaction first, then do
 * the log write and the ADO change, and call Commit only when InTransaction holds. Carregar can
 * replace the address's city with a full record, and Listar hands its filters straight to the ADO.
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
    /// <summary>
    /// Classe de acesso a dados da tabela «Pessoa-Endereço»
    /// </summary>
    [Serializable]
    public sealed class PessoaEnderecoDal : ClasseDal
    {
        #region Atributos

        /// <summary>
        /// Set once in the constructor, and every public method goes through it.
        /// </summary>
        private IPessoaEnderecoAdo _IPessoaEnderecoAdo;

        /// <summary>
        /// Nome da tabela origem para efeito logs
        /// </summary>
        public const string TabelaOrigem = "Pessoa-Endereço";

        #endregion Atributos

        /// <summary>
        /// Construtor padrão
        /// </summary>
        /// <param name="conexao">Conexão com o banco de dados <see cref="Conexao"/></param>
        public PessoaEnderecoDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an implementation. Any other value makes construction
            // itself throw NotImplementedException, so no method can ever run against an unset
            // field.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaEnderecoAdo = new PessoaEnderecoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        #region Métodos públicos

        /// <summary>
        /// Salva o endereço da pessoa no banco de dados
        /// </summary>
        /// <param name="endereco">Odjeto <see cref="Model.PessoaEndereco"/></param>
        public void Salvar(PessoaEndereco endereco)
        {
            // Called before the lookup and the log write, so the earlier state, the log row and
            // the save all come after one StartTransaction and are ended by the one Commit below.
            _Conexao.StartTransaction();

            PessoaEndereco antes = null;

            // The stored state is fetched only for an existing record (Id above zero) and only
            // when logging is on. Id 0, or a lookup that returns null, takes the insert branch.
            if (endereco.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _IPessoaEnderecoAdo.Carregar(endereco.Id);
            }

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (antes == null)
                {
                    descricao = $"Inseriu o endereço {Funcoes.GetEnumDescription(endereco.Tipo)} " +
                                $"(Id: {endereco.Id}) da pessoa Id: {endereco.IdPessoa}){Environment.NewLine}" +
                                $"{LogString(endereco)}";
                }
                else
                {
                    // The alteration entry records the stored state from antes, not the incoming
                    // values.
                    descricao = $"Alterou o endereço {Funcoes.GetEnumDescription(antes.Tipo)} " +
                                $"(Id: {antes.Id}) da pessoa Id: {antes.IdPessoa}){Environment.NewLine}" +
                                LogString(antes);
                }

                // This log row is saved before the address itself, so Codigo and the description
                // use endereco.Id exactly as it was passed in.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = endereco.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            _IPessoaEnderecoAdo.Salvar(endereco);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Exclui o endereço da pessoa
        /// </summary>
        /// <param name="id">Id do endereço</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // A missing address writes no log entry, but the delete below still runs.
                PessoaEndereco endereco = _IPessoaEnderecoAdo.Carregar(id);

                if (endereco != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = endereco.Id,
                        Descricao = $"Excluiu o endereço {Funcoes.GetEnumDescription(endereco.Tipo)} (Id: {endereco.Id}) " +
                            $"da Pessoa (Id: {endereco.IdPessoa}){Environment.NewLine}" +
                            LogString(endereco)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs whether logging is on or off, and whether or not a record was found.
            _IPessoaEnderecoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        private string LogString(PessoaEndereco endereco)
        {
            StringBuilder texto = new StringBuilder();
            // Reads Endereco and Endereco.Cidade with no null checks, so both must be set on any
            // address passed here. Only the city's Id is written, not its name.
            texto.Append($"Tipo: {Funcoes.GetEnumDescription(endereco.Tipo)} Logradouro: {endereco.Endereco.Logradouro} Número: {endereco.Endereco.Numero}" + Environment.NewLine +
                         $" Complemento: {endereco.Endereco.Complemento}");
            texto.Append($"Ponto de referência:{endereco.Endereco.PontoReferencia} Bairro: {endereco.Endereco.Bairro} Cep: {endereco.Endereco.Cep} Cidade: {endereco.Endereco.Cidade.Id}");

            return texto.ToString();
        }

        /// <summary>
        /// Carregar o endereço da pessoa
        /// </summary>
        /// <param name="id">Id do endereço</param>
        /// <param name="carga">Indica o nível de carga do objeto <see cref="Model.CargaBusca"/></param>
        public PessoaEndereco Carregar(long id, CargaBusca carga = CargaBusca.Simples)
        {
            PessoaEndereco endereco = _IPessoaEnderecoAdo.Carregar(id);

            // Simples, the default, returns the ADO result unchanged. Completa replaces the city,
            // which must hold at least an Id after the ADO load, with the record loaded by
            // CidadeDal.
            if (endereco != null && carga == CargaBusca.Completa)
            {
                endereco.Endereco.Cidade = new CidadeDal(_Conexao).Carregar(endereco.Endereco.Cidade.Id);
            }

            return endereco;
        }

        /// <summary>
        /// Lista todos endereços de uma pessoa
        /// </summary>
        /// <param name="pessoa">Objeto <see cref="Model.Pessoa"/></param>
        public List<PessoaEndereco> Listar(Pessoa pessoa, bool? mostranavenda = null)
        {
            // mostranavenda is passed through unchanged, and its null default is left for the ADO
            // to interpret.
            return _IPessoaEnderecoAdo.Listar(pessoa, mostranavenda);
        }

        #endregion Métodos públicos
    }
}

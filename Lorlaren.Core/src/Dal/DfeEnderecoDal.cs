using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe Dal de dados dos endereços de fatura para DFe.
    /// </summary>
    public sealed class DfeEnderecoDal : ClasseDal
    {
        /// <summary>Variável de acesso a banco de dados do objeto principal através de Ado.</summary>
        private IDfeEnderecoAdo _IDfeEnderecoAdo;

        /// <summary>Constante com o nome de origem para a classe de log.</summary>
        public const string TabelaOrigem = "DFe Endereço";

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        /// <param name="conexao">Conexão de banco de dados que será usada pela classe Dal.</param>
        public DfeEnderecoDal(Conexao conexao)
            : base(conexao)
        {
            // Only PostgreSQL is supported. Other database models throw in the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _IDfeEnderecoAdo = new DfeEnderecoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Função que realiza a persistência dos dados na tabela, inserindo ou alterando o registro.
        /// </summary>
        /// <param name="endereco">Endereço para gravação.</param>
        public void Salvar(DfeEndereco endereco)
        {
            // The transaction spans the previous-record read, the write and the log entry.
            _Conexao.StartTransaction();

            //Carrega o registro anterior para o LOG
            DfeEndereco anterior = null;
            // Addresses are keyed by DFe and type, not by an Id, so the lookup always runs when
            // logging is on. A new address yields null.
            if (!_Conexao.DesativarLogs)
                anterior = _IDfeEnderecoAdo.Carregar(endereco.Dfe, endereco.Tipo);

            // The save must come after the lookup so that "[Antes]" holds the stored values.
            _IDfeEnderecoAdo.Salvar(endereco);

            //Salva o Log
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // A null previous record means insertion wording and Inclusao.
                if (anterior == null)
                    descricao = $"Inseriu o endereço \"{endereco.Tipo.GetEnumDescription()}\" do DFe Id: {endereco.Dfe.Id}."
                        + Environment.NewLine + LogString(endereco);
                else
                    descricao = $"Alterou o endereço \"{endereco.Tipo.GetEnumDescription()}\" do DFe Id: "
                        + $"{endereco.Dfe.Id}" + Environment.NewLine +
                        "[Antes]" + Environment.NewLine + LogString(anterior)
                        + Environment.NewLine + "[Depois]" + Environment.NewLine
                        + LogString(endereco);

                // The pair Codigo/Codigo2 mirrors the composite key. Codigo2 is the enum's integer
                // value and identifies which of the DFe's addresses was touched.
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao
                        : TipoOperacaoLog.Alteracao,
                    Codigo = endereco.Dfe.Id,
                    Codigo2 = Convert.ToInt32(endereco.Tipo),
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui o registro da base de dados.
        /// </summary>
        /// <param name="dfe">DFe do registro a ser excluido.</param>
        /// <param name="tipo">Tipo do registro a ser excluido.</param>
        public void Excluir(Dfe dfe, DfeEnderecoTipo tipo)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // If no address exists for this DFe and type, no log entry is written, but the
                // delete below still runs.
                DfeEndereco endereco = _IDfeEnderecoAdo.Carregar(dfe, tipo);
                if (endereco != null)
                {
                    Model.Log log = new Model.Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = dfe.Id,
                        Codigo2 = Convert.ToInt32(endereco.Tipo),
                        Descricao = $"Excluiu o endereço \"{endereco.Tipo.GetEnumDescription()}\" "
                            + $"do DFe Id: {dfe.Id}"
                            + "[Antes]" + Environment.NewLine + LogString(endereco)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs regardless of logging and of whether a row was found.
            _IDfeEnderecoAdo.Excluir(dfe, tipo);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os valores da base de dados de acordo com o DFe e o tipo passados.
        /// </summary>
        /// <param name="dfe">DFe do registro a ser buscado.</param>
        /// <param name="tipo">Tipo do registro a ser buscado.</param>
        /// <param name="carga">Carga da busca que irá trazer os objetos listados.</param>
        /// <returns>Retorna o resultado da busca.</returns>
        public DfeEndereco Carregar(Dfe dfe, DfeEnderecoTipo tipo, CargaBusca carga = CargaBusca.Completa)
        {
            // With Completa, Cidade is replaced by the record CidadeDal loads for its Id. Simples
            // returns Cidade as the Ado filled it.
            DfeEndereco endereco = _IDfeEnderecoAdo.Carregar(dfe, tipo);
            if (endereco != null && carga == CargaBusca.Completa)
                endereco.Endereco.Cidade = new CidadeDal(_Conexao).Carregar(endereco.Endereco.Cidade.Id);

            return endereco;
        }

        /// <summary>
        /// Retorna a lista de endereços de DFe de acordo com os parâmetros passados.
        /// </summary>
        /// <param name="dfe">Objeto de busca do DFe.</param>
        /// <param name="carga">Carga da busca que irá trazer os objetos listados.</param>
        /// <returns>Retorna a lista com os os endereços de DFe.</returns>
        public List<DfeEndereco> Listar(Dfe dfe, CargaBusca carga = CargaBusca.Simples)
        {
            List<DfeEndereco> enderecos = _IDfeEnderecoAdo.Listar(dfe);
            // Listar defaults to Simples, unlike Carregar. Completa costs one CidadeDal load per
            // address.
            if (carga == CargaBusca.Completa)
            {
                foreach (DfeEndereco endereco in enderecos)
                    endereco.Endereco.Cidade = new CidadeDal(_Conexao).Carregar(endereco.Endereco.Cidade.Id);
            }

            return enderecos;
        }

        /// <summary>
        /// Monta e retorna a string para log conforme dados passados.
        /// </summary>
        /// <param name="endereco">Endereço que será utilizado para a montagem da string.</param>
        /// <returns>Retorna a string montada.</returns>
        private string LogString(DfeEndereco endereco)
        {
            // Endereco and Cidade must be non-null. Snapshots read straight from the Ado carry
            // Cidade.Nome exactly as the Ado set it, without a CidadeDal load.
            return $"DFe: {endereco.Dfe.Id} Tipo: {endereco.Tipo.GetEnumDescription()} Logradouro: {endereco.Endereco.Logradouro}"
                + "Número: " + endereco.Endereco.Numero + " Complemento: " + endereco.Endereco.Complemento
                + " Referência: " + endereco.Endereco.PontoReferencia + "Cep: " + endereco.Endereco.Cep
                + " Bairro: " + endereco.Endereco.Bairro + " Cidade: " + endereco.Endereco.Cidade.Nome;
        }
    }
}

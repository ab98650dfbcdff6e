/*
 * Stores the new-vehicle details attached to a DFe item and records an audit entry for each
 * insert, update or delete unless the connection has logs disabled. There is at most one such
 * record per item, so Carregar and Excluir are keyed by the item alone. The constructor binds a
 * PostgreSQL ADO or throws. Salvar reads the previous state, writes, then logs a before/after
 * entry. Excluir logs a before-image and then deletes. Both start a transaction on the shared
 * connection and commit only when InTransaction is set.
 */
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeItemVeiculoNovoDal : ClasseDal
    {
        /// <summary>
        /// Used as Origem on every audit entry this class writes.
        /// </summary>
        public const string TabelaOrigem = "DFeItem Veiculo Novo";

        private Dal.Ado.IDfeItemVeiculoNovoAdo _IDfeItemVeiculoNovoAdo;

        public DfeItemVeiculoNovoDal(Conexao conexao) : base(conexao)
        {
            // Any model other than AdoPostgreSQL throws NotImplementedException, so construction
            // fails for an unsupported configuration.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeItemVeiculoNovoAdo = new Dal.Ado.Postgresql.DfeItemVeiculoNovoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Model.DfeItemVeiculoNovo veiculo)
        {
            _Conexao.StartTransaction();

            // Loaded before the save so the entry can show the previous values. A null result, or
            // a DfeItem.Id of 0 or less, makes the entry an Inclusao instead of an Alteracao.
            Model.DfeItemVeiculoNovo veiculoAntigo = null;
            if (veiculo.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                veiculoAntigo = _IDfeItemVeiculoNovoAdo.Carregar(veiculo.DfeItem);
            }

            _IDfeItemVeiculoNovoAdo.Salvar(veiculo);

            // The log goes out after the ADO save on the same connection, inside the transaction
            // opened above.
            if (!_Conexao.DesativarLogs)
            {
                var descricao = string.Empty;
                // The branch picks the text format: an insert prints only the new values, while an
                // update prints [Antes] and [Depois] blocks with the old and new values.
                if (veiculoAntigo == null)
                {
                    descricao = $"Inseriu o novo veículo no item do DFe Id: {veiculo.DfeItem.Id}.{Environment.NewLine}{LogString(veiculo)}";
                }
                else
                {
                    descricao = $"Alterou o novo veículo no item do DFe Id: {veiculoAntigo.DfeItem.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(veiculoAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(veiculo)}";
                }

                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = veiculoAntigo == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = veiculo.DfeItem.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The commit runs only when InTransaction is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(Model.DfeItem item)
        {
            _Conexao.StartTransaction();

            // The existing record is read before the delete, because it is the only source for the
            // [Antes] block. If none is found, nothing is logged, but Excluir is still called.
            if (!_Conexao.DesativarLogs)
            {
                var veiculodb = _IDfeItemVeiculoNovoAdo.Carregar(item);
                if (veiculodb != null)
                {
                    var log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = veiculodb.DfeItem.Id,
                        Descricao = $"Excluiu o novo veículo no item do DFe Id: {veiculodb.DfeItem.Id})"
                        + $"[Antes]{Environment.NewLine}{LogString(veiculodb)}",
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeItemVeiculoNovoAdo.Excluir(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Model.DfeItemVeiculoNovo Carregar(Model.DfeItem item)
        {
            return _IDfeItemVeiculoNovoAdo.Carregar(item);
        }

        /// <summary>
        /// Enum fields such as TipoOperacao, CondicaoVin, CondicaoVeiculo and TipoRestricao are
        /// rendered through Tools.Funcoes.GetEnumDescription. The other fields are interpolated as
        /// they are.
        /// </summary>
        private string LogString(Model.DfeItemVeiculoNovo veiculo)
        {
            return $"Tipo Operação: {Tools.Funcoes.GetEnumDescription(veiculo.TipoOperacao)} Chassi: {veiculo.Chassi} Código Cor: {veiculo.CodigoCor}" +
                $"Descrição Cor: {veiculo.DescricaoCor} Potência Motor CV: {veiculo.PotenciaMotorCv} Cilindradas: {veiculo.Cilidradas}" +
                $"Peso Bruto: {veiculo.PesoBruto} Peso Liquido: {veiculo.PesoLiquido} Número Série:{veiculo.NumeroSerie} Combustivel: {veiculo.TipoCombusivel}" +
                $"Número Motor: {veiculo.NumeroMotor} Cmt: {veiculo.Cmt} Distância Eixos: {veiculo.DistanciaEixos} Ano Modelo: {veiculo.AnoModelo}" +
                $"Ano Fabricação: {veiculo.AnoFabricacao} Tipo Pintura: {veiculo.TipoPintura} Tipo Veículo: {veiculo.TipoVeiculo} Espécie Veiculo: {veiculo.EspecieVeiculo}" +
                $"Condição Vin: {Tools.Funcoes.GetEnumDescription(veiculo.CondicaoVin)} Condição Veiculo: {Tools.Funcoes.GetEnumDescription(veiculo.CondicaoVeiculo)} Código Marca Modelo: {veiculo.CodigoMarcaModelo}" +
                $"Código Cor Denatram: {veiculo.CodigoCorDenatram} Capacidade Lotação: {veiculo.CapacidadeLotacao} Tipo Restrição: {Tools.Funcoes.GetEnumDescription(veiculo.TipoRestricao)}";
        }
    }
}

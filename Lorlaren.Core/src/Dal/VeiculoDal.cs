namespace Lorlaren.Core.Dal
{
    using System.Collections.Generic;
    using Lorlaren.Core.Dal.Ado;
    using Lorlaren.Core.Dal.Ado.Postgresql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    /// <summary>
    /// Rotinas para salvar e manipular o objeto Veículo na tabela do banco de dados.
    /// </summary>
    public sealed class VeiculoDal : ClasseDal
    {
        /* A letra "ç" com cedilha tem o código 231. Para digitar este caractere, mantenha pressionada a tecla ALT e digite 231 no teclado numérico. */
        /// <summary>
        /// Origem da Tabela
        /// </summary> 
        public const string TabelaOrigem = "Veículo";

        /// <summary>
        /// Chosen once in the constructor; only PostgreSQL is accepted.
        /// </summary>
        private readonly IVeiculoAdo _IVeiculoAdo;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="conexao">Conexão</param>
        public VeiculoDal(Conexao conexao) 
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IVeiculoAdo = new VeiculoAdoPg(_Conexao);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar
        /// </summary>
        /// <param name="veiculo">Veículo</param>
        public void Salvar(Veiculo veiculo)
        {
            _Conexao.StartTransaction();

            //Carrega o veiculo original em caso de edição
            Veiculo orig = null;
            // Only a positive Id counts as an edit. The stored vehicle is read before the save so
            // the log keeps its earlier data.
            if ((veiculo.Id > 0) && (!_Conexao.DesativarLogs))
                orig = _IVeiculoAdo.Carregar(veiculo.Id);

            //Grava o veiculo
            _IVeiculoAdo.Salvar(veiculo);

            //Grava o log caso o banco de dados aceite logs
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (orig == null)
                    descricao = $"Inseriu o veículo ID {veiculo.Id}.{System.Environment.NewLine}{LogString(veiculo)}";
                else
                    descricao = $"Alterou o veículo ID {orig.Id}.{System.Environment.NewLine}" +
                                $"[Antes]{System.Environment.NewLine}{LogString(orig)}{System.Environment.NewLine}" +
                                $"[Depois]{System.Environment.NewLine}{LogString(veiculo)}";

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = orig == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = veiculo.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Excluir
        /// </summary>
        /// <param name="id">Id</param>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Read before the delete so the log can hold the vehicle's data.
                Veiculo veiculo = _IVeiculoAdo.Carregar(id);

                if (veiculo != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = veiculo.Id,
                        Descricao = $"Excluiu o veículo Id: {veiculo.Id})" +
                                        $"[Antes]{System.Environment.NewLine}{LogString(veiculo)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            // The delete runs whether logs are enabled or not.
            _IVeiculoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carregar
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns></returns>
        public Veiculo Carregar(int id)
        {
            Veiculo veiculo = _IVeiculoAdo.Carregar(id);

            // The owner is replaced by a full load only when its Id is positive. A null owner
            // stays null, because null > 0 is false.
            if (veiculo.Proprietario?.Id > 0)
                veiculo.Proprietario = new PessoaDal(_Conexao).Carregar(veiculo.Proprietario.Id, CargaBusca.Completa);

            return veiculo;
        }

        /// <summary>
        /// Listar
        /// </summary>
        /// <param name="placa"></param>
        /// <param name="somenteAtivos"></param>
        /// <returns></returns>
        public List<Veiculo> Listar(string placa, bool somenteAtivos)
        {
            List<Veiculo> veiculos = _IVeiculoAdo.Listar(placa, somenteAtivos);
            // Each vehicle with an owner triggers its own full owner load, so 30 vehicles can mean
            // 30 extra loads.
            foreach (var veiculo in veiculos)
            {
                //Carrega as propriedades lentas
                if (veiculo.Proprietario?.Id > 0)
                    veiculo.Proprietario = new PessoaDal(_Conexao).Carregar(veiculo.Proprietario.Id, CargaBusca.Completa);
            }
            return veiculos;
        }

        /// <summary>
        /// Retorna os dados do veículo no formato string
        /// </summary>
        /// <param name="veiculo"></param>
        /// <returns></returns>
        public static string LogString(Veiculo veiculo)
        {
            // A null owner gives an empty Proprietário value instead of an exception.
            return $"Id: {veiculo.Id} Status: {veiculo.IsAtivo.GetEnumDescription()}" +
                    $"Proprietário: {veiculo.Proprietario?.RazaoSocial} " +
                    $"Placa: {veiculo.Placa} UF: {veiculo.Uf} Renavam: {veiculo.Renavam}" +
                    $"Tipo Rodado: {veiculo.TipoRodado.GetEnumDescription()} Carroceria: {veiculo.TipoCarroceria.GetEnumDescription()}";
        }
    }
}

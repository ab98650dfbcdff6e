using System;
using Lorlaren.Tools;
using PropertyChanged;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class NaturezaOperacao : ModelBase
    {
        #region Constructors

        /// <summary>
        /// Cria uma nova instância e define valores padrões para as propriedades.
        /// </summary>
        public NaturezaOperacao()
        {
            Id = 0;
            // New operation types default to Saida.
            EntradaSaida = EntradaSaida.Saida;
            Nome = String.Empty;
            // Defaults to false, so the company's automatic stock-entry setting applies unless
            // this is changed.
            IgnorarEntradaEstoque = false;
        }

        #endregion Constructors

        #region Properties

        public int Id { get; set; }
        public EntradaSaida EntradaSaida { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Informa se esta natureza de operação deverá ignorar a configuração da empresa
        /// para dar entrada automática no estoque caso a mesma esteja habilitada.
        /// <para>Exemplo: Configurado para dar entrada automática no estoque vindo das compras,
        /// porém a natureza de operação é de transferência de produtos entre centros, logo
        /// esta opção deverá ser habilitada para o valor FALSE.</para>
        /// </summary>
        public bool IgnorarEntradaEstoque { get; set; }

        #endregion Properties
    }
}

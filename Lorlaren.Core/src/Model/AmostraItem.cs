using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Qual o produto foi enviado na amostra com valor unitário no momento da criação.
    /// </summary>
    public sealed class AmostraItem : ModelBase
    {
        private Int64 id;

        private Amostra amostra;

        private Produto produto;

        private Decimal valorUnitario;

        private String observacao;

        private List<AmostraItemLocalizacao> unidade;

        /// <summary>
        /// Chave única gerada automaticamente pelo banco de dados.
        /// </summary>
        public Int64 Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;

                id = value;

                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Amostra em que o produto está registrado...
        /// </summary>
        public Amostra Amostra
        {
            get => amostra;
            set
            {
                if (Equals(amostra, value))
                    return;

                amostra = value;

                Lorlaren_NotifyPropertyChanged(nameof(Amostra));
            }
        }

        /// <summary>
        /// Produto enviado na amostra.
        /// </summary>
        public Produto Produto
        {
            get => produto;
            set
            {
                if (Equals(produto, value))
                    return;

                produto = value;

                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        /// <summary>
        /// Preço de venda do produto.
        /// </summary>
        public Decimal ValorUnitario
        {
            get => valorUnitario;
            set
            {
                if (Decimal.Equals(valorUnitario, value))
                    return;

                valorUnitario = value;

                // Total is computed from ValorUnitario.
                Lorlaren_NotifyPropertyChanged(nameof(Total));

                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
            }
        }

        /// <summary>
        /// Observação sobre o produto.
        /// </summary>
        public String Observacao
        {
            get => observacao;
            set
            {
                if (observacao == value)
                    return;

                observacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        /// <summary>
        /// Unidades do produto com suas localizações.
        /// </summary>
        public List<AmostraItemLocalizacao> Unidades
        {
            get => unidade;
            set
            {
                // Reference comparison only. Changing entries of the current list announces
                // nothing, including the proxies.
                if (Equals(unidade, value))
                    return;

                unidade = value;

                // UnidadeProxy and LocalizacaoProxy both read the first entry with IsAtual set, so
                // they change with the list. Without such an entry both are empty strings.
                Lorlaren_NotifyPropertyChanged(nameof(UnidadeProxy));
                Lorlaren_NotifyPropertyChanged(nameof(LocalizacaoProxy));

                Lorlaren_NotifyPropertyChanged(nameof(Unidades));
            }
        }
        
        /// <summary>
        /// ValorUnitario is passed to Funcoes.Arredondar with 2. The number of Unidades plays no
        /// part, so each item adds its unit value once to Amostra.Total.
        /// </summary>
        public Decimal Total => Funcoes.Arredondar(ValorUnitario, 2);

        /// <summary>
        /// Identificação curta da unidade atual.
        /// </summary>
        public String UnidadeProxy => Unidades?.FirstOrDefault(x => x.IsAtual)?.UuidCurtoProxy ?? string.Empty;

        /// <summary>
        /// Empresa onde está a unidade atual.
        /// </summary>
        public String LocalizacaoProxy => Unidades?.FirstOrDefault(x => x.IsAtual)?.Empresa?.NomeFantasia ?? string.Empty;

        /// <summary>
        /// Contrutor de um item da amostra.
        /// </summary>
        public AmostraItem()
        {
            Id = 0;
            Amostra = null;
            // Produto starts as a new empty instance rather than null, while Amostra starts null.
            Produto = new Produto();
            ValorUnitario = 0;
            Observacao = null;
            Unidades = new List<AmostraItemLocalizacao>();
        }

        /// <summary>
        /// Produto is rebuilt through the Produto copy constructor, but Amostra and the
        /// AmostraItemLocalizacao entries are shared with the source. Only the Unidades list itself
        /// is new. A null item throws NullReferenceException.
        /// </summary>
        public AmostraItem(AmostraItem item)
        {
            Id = item.Id;
            Amostra = item.Amostra;
            Produto = new Produto(item.Produto);
            ValorUnitario = item.ValorUnitario;
            Observacao = item.Observacao;
            Unidades = new List<AmostraItemLocalizacao>(item.Unidades);
        }
    }
}

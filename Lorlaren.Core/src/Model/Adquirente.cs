using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Adquirente de cartões e o layout do seu arquivo de crédito.
    /// </summary>
    public sealed class Adquirente : ModelBase
    {
        private Int32 id;

        /// <summary>
        /// Holds only the key of the owning company, not an Empresa object.
        /// </summary>
        private Int32 idEmpresa;

        private String nome;

        private String estabelecimento;

        private String numeroMaquina;

        /// <summary>
        /// These five values locate data in the imported credit file, as their summaries describe.
        /// They are plain integers, and nothing in this class checks their range.
        /// </summary>
        private Int32 layoutLinhaInicial;
        private Int32 layoutEstabelecimento;
        private Int32 layoutNumeroMaquina;
        private Int32 layoutNsu;
        private Int32 layoutParcela;

        private Pessoa pessoa;

        /// <summary>
        /// Chave única gerada automaticamente pelo banco de dados.
        /// </summary>
        public Int32 Id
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
        /// Identificação da empresa proprietária.
        /// </summary>
        public Int32 IdEmpresa
        {
            get => idEmpresa;
            set
            {
                if (idEmpresa == value)
                    return;

                idEmpresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        /// <summary>
        /// Nome da adquirente.
        /// </summary>
        public String Nome
        {
            get => nome;
            set
            {
                // String == is ordinal, case-sensitive and null-safe, so "ABC" and "abc" count as
                // different values.
                if (nome == value)
                    return;

                nome = value;

                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        /// <summary>
        /// Código do estabelecimento usado no arquivo de crédito.
        /// </summary>
        public String Estabelecimento
        {
            get => estabelecimento;
            set
            {
                if (estabelecimento == value)
                    return;

                estabelecimento = value;

                Lorlaren_NotifyPropertyChanged(nameof(Estabelecimento));
            }
        }

        /// <summary>
        /// Código da maquina usado no arquivo de crédito.
        /// </summary>
        public String NumeroMaquina
        {
            get => numeroMaquina;
            set
            {
                if (numeroMaquina == value)
                    return;

                numeroMaquina = value;

                Lorlaren_NotifyPropertyChanged(nameof(NumeroMaquina));
            }
        }

        /// <summary>
        /// Posição inicia da linha para leitura do arquivo importado.
        /// </summary>
        public Int32 LayoutLinhaInicial
        {
            get => layoutLinhaInicial;
            set
            {
                if (layoutLinhaInicial == value)
                    return;

                layoutLinhaInicial = value;

                Lorlaren_NotifyPropertyChanged(nameof(LayoutLinhaInicial));
            }
        }

        /// <summary>
        /// Posição inicio do campo para leitura do estabelecimento no arquivo de crédito.
        /// </summary>
        public Int32 LayoutEstabelecimento
        {
            get => layoutEstabelecimento;
            set
            {
                if (layoutEstabelecimento == value)
                    return;

                layoutEstabelecimento = value;

                Lorlaren_NotifyPropertyChanged(nameof(LayoutEstabelecimento));
            }
        }

        /// <summary>
        /// Posição inicio do campo para leitura do número da máquina no arquivo de crédito.
        /// </summary>
        public Int32 LayoutNumeroMaquina
        {
            get => layoutNumeroMaquina;
            set
            {
                if (layoutNumeroMaquina == value)
                    return;

                layoutNumeroMaquina = value;

                Lorlaren_NotifyPropertyChanged(nameof(LayoutNumeroMaquina));
            }
        }

        /// <summary>
        /// Posição inicio do campo para leitura do número da transação no arquivo de crédito.
        /// </summary>
        public Int32 LayoutNsu
        {
            get => layoutNsu;
            set
            {
                if (layoutNsu == value)
                    return;

                layoutNsu = value;

                Lorlaren_NotifyPropertyChanged(nameof(LayoutNsu));
            }
        }

        /// <summary>
        /// Posição inicio do campo para leitura do número de parcela de pagamentos no arquivo.
        /// </summary>
        public Int32 LayoutParcela
        {
            get => layoutParcela;
            set
            {
                if (layoutParcela == value)
                    return;

                layoutParcela = value;

                Lorlaren_NotifyPropertyChanged(nameof(LayoutParcela));
            }
        }

        /// <summary>
        /// Cliente que o valor será registrado...
        /// </summary>
        public Pessoa Pessoa
        {
            get => pessoa;
            set
            {
                // The static Equals accepts null on either side. Whether two distinct Pessoa
                // objects count as equal depends on Pessoa's own Equals.
                if (Equals(pessoa, value))
                    return;

                pessoa = value;

                Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
            }
        }

        /// <summary>
        /// Contrutor da adquirente.
        /// </summary>
        public Adquirente()
        {
            // Id 0 and IdEmpresa 0 equal the field defaults, so those two assignments raise no
            // notification.
            Id = 0;
            IdEmpresa = 0;
            Nome = String.Empty;
            Estabelecimento = String.Empty;
            NumeroMaquina = String.Empty;
            // Layout positions start at -1 rather than 0. -1 is never a valid string index, so it
            // marks a position as unset while 0 stays usable. Code reading the file has to test
            // for it before indexing.
            LayoutLinhaInicial = -1;
            LayoutEstabelecimento = -1;
            LayoutNumeroMaquina = -1;
            LayoutNsu = -1;
            LayoutParcela = -1;
            Pessoa = null;
        }
    } 
}

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Modela o grupo de despesas.
    /// </summary>
    public sealed class GrupoDespesa : ModelBase
    {
        private int _Id;
        /// <summary>
        /// Id do grupo de despesa.
        /// </summary>
        public int Id
        {
            get => _Id;
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private string _Nome;
        /// <summary>
        /// Nome do grupo de despesa
        /// </summary>
        public string Nome
        {
            get => _Nome;
            set
            {
                if (string.Equals(_Nome, value, System.StringComparison.Ordinal))
                    return;

                _Nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        private TipoGrupoDespesa _Tipo;
        /// <summary>
        /// Tipo do grupo de despesa.
        /// </summary>
        public TipoGrupoDespesa Tipo
        {
            get => _Tipo;
            set
            {
                if (_Tipo == value)
                    return;

                _Tipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        private TabelaDespesaSped? _TabelaSped;
        /// <summary>
        /// Tabela Sped utilizada.
        /// </summary>
        public TabelaDespesaSped? TabelaSped
        {
            get => _TabelaSped;
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty
                // TabelaSped raises nothing.
                if (System.Nullable.Equals(_TabelaSped, value))
                    return;

                _TabelaSped = value;
                Lorlaren_NotifyPropertyChanged(nameof(TabelaSped));
            }
        }

        /// <summary>
        /// Inicializará os dados da classe.
        /// </summary>
        public GrupoDespesa()
        {
            // Setting default values.
            Id = 0;
            Nome = string.Empty;
            // A new group defaults to Tipo Imposto with no SPED table. TabelaSped is optional, and
            // null means none is set.
            Tipo = TipoGrupoDespesa.Imposto;
            TabelaSped = null;
        }
    }
}

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Modela os grupos de pessoa do sistema.
    /// </summary>
    public sealed class GrupoPessoa : ModelBase
    {
        private int _Id;
        /// <summary>
        /// Id do grupo de pessoa.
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
        /// Nome do grupo de pessoa.
        /// </summary>
        public string Nome
        {
            get => _Nome;
            set
            {
                // The comparison is ordinal, so a change in case alone notifies.
                if (string.Equals(_Nome, value, System.StringComparison.Ordinal))
                    return;

                _Nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        /// <summary>
        /// Inicializará os valores da classe 'GrupoPessoa'.
        /// </summary>
        public GrupoPessoa()
        {
            Id = 0;
            // Nome starts empty rather than null, so this assignment notifies once.
            Nome = string.Empty;
        }
    }
}

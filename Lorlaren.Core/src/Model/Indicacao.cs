namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Modela os dados de indicação.
    /// </summary>
    public class Indicacao : ModelBase
    {
        /// <summary>
        /// Unlike the other models here, this class is not sealed and can be subclassed.
        /// </summary>
        private int _Id;
        /// <summary>
        /// Id do cadastro.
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
        /// Nome do cadastro.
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

        /// <summary>
        /// Inicializará os valores da class 'Indicacao'.
        /// </summary>
        public Indicacao()
        {
            Id = 0;
            // Nome starts empty rather than null, so this assignment notifies once.
            Nome = string.Empty;
        }
    }
}

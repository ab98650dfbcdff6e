/*
 * Represents one phone entry tied to an Obra. Its setters skip unchanged values and otherwise pass
 * the property name to Lorlaren_NotifyPropertyChanged.
 */
namespace Lorlaren.Core.Model
{   
    public sealed class ObraTelefone : ModelBase
    {
        private long _id;
        private Obra _obra;
        private string _nome;
        private string _numero;

        public long Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        public Obra Obra
        {
            get => _obra;
            set
            {
                if (Equals(_obra, value))
                    return;

                _obra = value;
                Lorlaren_NotifyPropertyChanged(nameof(Obra));
            }
        }

        public string Nome
        {
            get => _nome;
            set
            {
                if (_nome == value)
                    return;

                _nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        public string Numero
        {
            get => _numero;
            set
            {
                if (_numero == value)
                    return;

                _numero = value;
                Lorlaren_NotifyPropertyChanged(nameof(Numero));
            }
        }

        public ObraTelefone()
        {
            this.Id = 0;
            // Each new entry builds its own Obra, which in turn creates a Pessoa, an Endereco and
            // an empty phone list. Obra's constructor creates no ObraTelefone, so this does not
            // recurse.
            this.Obra = new Obra();
            this.Nome = string.Empty;
            this.Numero = string.Empty;
        }

        /// <summary>
        /// Copies Id, Nome and Numero from telefone onto this instance and returns this, so new
        /// ObraTelefone().Clonar(x) yields a copy of x. Obra is not copied, and a null telefone
        /// throws NullReferenceException.
        /// </summary>
        public ObraTelefone Clonar(ObraTelefone telefone)
        {
            this.Id = telefone.Id;
            this.Nome = telefone.Nome;
            this.Numero = telefone.Numero;

            return this;
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lorlaren.UI.Desktop.Shared
{
    /// <summary>
    /// A grid row that wraps one record (Content) with a check box state (Checado), so lists can
    /// mark rows without touching the records.
    /// </summary>
    public class ClasseSource : INotifyPropertyChanged
    {
        private bool _Checado;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Content { get; set; }

        public bool Checado
        {
            get => _Checado;
            set
            {
                if (_Checado == value) return;
                _Checado = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Checado)));
            }
        }

        /// <summary>Wraps each record, all with the same check state; a null list gives an empty one.</summary>
        public static List<ClasseSource> GetSource<T>(IEnumerable<T> lista, bool checado = false)
        {
            return (lista ?? Enumerable.Empty<T>()).Select(item => new ClasseSource { Content = item, Checado = checado }).ToList();
        }

        /// <summary>The records of the given rows, in their order; with apenasChecados, of the checked rows only.</summary>
        public static List<T> GetContent<T>(IEnumerable source, bool apenasChecados = false)
        {
            return source.OfType<ClasseSource>().Where(s => !apenasChecados || s.Checado).Select(s => s.Content).OfType<T>().ToList();
        }
    }
}

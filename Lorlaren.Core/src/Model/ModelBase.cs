/*
 * Base for the model classes, giving each one a PropertyChanged event, a last-log reference, and a
 * highlight flag with its negation.
 */
using System.ComponentModel;
using PropertyChanged;
using System.Runtime.CompilerServices;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, the event carries the calling member's name; with no subscribers
        /// it does nothing.
        /// </summary>
        public void Lorlaren_NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        public Log UltimoLogProxy { get; set; }
        public bool IsDestacadoProxy { get; set; }
        public bool IsNotDestacadoProxy { get { return !IsDestacadoProxy; } }

        #endregion Properties
    }
}

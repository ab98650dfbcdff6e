/*
 * Wraps one of three delegate shapes (no argument, one or two) as an ICommand. The constructor
 * used sets comParametro and fills one delegate field, and Execute chooses the delegate by that
 * flag. After a parameterized action runs, its arguments are kept in Parametro1 and Parametro2.
 */
using System;
using System.Windows.Input;

namespace Lorlaren.Tools
{
    public class CommandHandler : ICommand
    {
        private readonly Action _action;
        private readonly Action<object> _actionParameter;
        private readonly Action<object, object> _actionParameter2;
        /// <summary>
        /// True for both parameterized constructors; Execute then tests _actionParameter for null
        /// to tell the one-argument case from the two-argument one.
        /// </summary>
        private readonly bool comParametro;

        public object Parametro1 { get; private set; }
        public object Parametro2 { get; private set; }

        public CommandHandler(Action<object> action)
        {
            comParametro = true;
            _actionParameter = action;
        }

        public CommandHandler(Action<object, object> action)
        {
            comParametro = true;
            _actionParameter2 = action;
        }

        public CommandHandler(Action action)
        {
            comParametro = false;
            _action = action;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (comParametro)
            {
                if (_actionParameter != null) { _actionParameter.Invoke(parameter); }
                else { _actionParameter2.Invoke(parameter, null); }
                // Set only after the action returns, so an exception thrown by the action leaves
                // the previous value in place.
                this.Parametro1 = parameter;
            }
            else { _action.Invoke(); }
        }

        public bool CanExecute(object parameter, object parameter2)
        {
            return true;
        }

        /// <summary>
        /// Not part of ICommand, so bindings never call it; with comParametro true it needs the
        /// two-argument constructor.
        /// </summary>
        public void Execute(object parameter, object parameter2)
        {
            if (comParametro)
            {
                _actionParameter2.Invoke(parameter, parameter2);
                this.Parametro1 = parameter;
                this.Parametro2 = parameter2;
            }
            else { _action.Invoke(); }
        }
    }
}

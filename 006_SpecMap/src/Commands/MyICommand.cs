/*
 * Wraps a parameterless action, and optionally a predicate, as a WPF ICommand that ignores the
 * command parameter in both CanExecute and Execute.
 */
using System;
using System.Windows.Input;

namespace SpecMap.Commands
{
    public class MyICommand : ICommand
    {
        /// <summary>
        /// Starts with an empty handler, so RaiseCanExecuteChanged can invoke the event without a
        /// null check even when nothing is subscribed.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };

        private Action _targetExecuteMethod;
        private Func<bool> _targetCanExecuteMethod;

        public MyICommand(Action executeMethod)
        {
            _targetExecuteMethod = executeMethod;
        }

        public MyICommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _targetExecuteMethod = executeMethod;
            _targetCanExecuteMethod = canExecuteMethod;
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Without a predicate the command is enabled whenever an action exists; with neither
        /// delegate it reports false.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            if (_targetCanExecuteMethod != null)
            {
                return _targetCanExecuteMethod();
            }

            if (_targetExecuteMethod != null)
            {
                return true;
            }
            return false;
        }


        void ICommand.Execute(object parameter)
        {
            if (_targetExecuteMethod != null)
            {
                _targetExecuteMethod();
            }
        }
    } // class MyICommand
} // namespace SpecMap.Commands

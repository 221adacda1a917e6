using System;
using System.Windows.Input;

namespace AlveRo.Gui {

    /// <summary>
    /// Represents the associated commands for a Window. 
    /// </summary>
    public sealed class CommandHelper<T> : ICommand where T : class {
        private Action<T> _execute;
        private Func<T, bool> _canExecute;
        
        /// <summary>
        /// Initializes a new instance of CommandHelper.
        /// </summary>
        /// <param name="exe">The delegate execution method.</param>
        /// <param name="canExecute">The delegate specifies an execution condition.</param>
        public CommandHelper(Action<T> exe = null, Func<T, bool> canExecute = null) {
            _execute = exe;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Returns the delegate execution method of this command.
        /// </summary>
        public Action<T> ExecuteMethod { get { return _execute; } }

        /// <summary>
        /// Returns the condition method of this command.
        /// </summary>
        public Func<T, bool> CanExecuteMethod { get { return _canExecute; } }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        /// <returns>True if the command can be executed.</returns>
        bool ICommand.CanExecute(object parameter) {
            // A predicate that throws makes the command report disabled instead of passing the
            // exception on to the caller.
            if (_canExecute != null) {
                try {
                    // A parameter that is not a T arrives as null through the as cast, so the
                    // predicate must accept null.
                    return _canExecute(parameter as T);
                } catch {
                    return false; 
                }
            }
            return true;
        }

        /// <summary>
        /// Is raised when the CanExecute method changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        
        /// <summary>
        /// Raises the CanExecuteChanged event.
        /// </summary>
        public void OnCanExecuteChanged() {
            // Nothing here re-queries CanExecute automatically; call this after any state the
            // predicate reads has changed.
            if (CanExecuteChanged != null) {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Invokes the execute method.
        /// </summary>
        /// <param name="parameter">The parameter to pass to the method, typically a sender.</param>
        void ICommand.Execute(object parameter) {
            // Without an execute delegate the command does nothing, yet CanExecute can still
            // report true.
            if (_execute != null) {
                _execute(parameter as T);
            }
        }
    }
}

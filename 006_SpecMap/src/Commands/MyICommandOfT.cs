using System;
using System.Windows.Input;


namespace SpecMap.Commands
{
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates. 
    /// The default return value for the CanExecute method is 'true'.
    public class MyICommand<T> : ICommand
    {
        protected Action<T> _targetExecuteMethod;
        protected Func<T, bool> _targetCanExecuteMethod;

        #region Constructors

        public MyICommand(Action<T> exe = null, Func<T, bool> canExecute = null)
        {
            _targetExecuteMethod = exe;
            _targetCanExecuteMethod = canExecute;
        }

        #endregion

        #region Public Methods

        /// Property returning the method that will get executed when Execute is called on the Command.
        /// Initialized in the constructor.
        public Action<T> ExecuteMethod
        {
            get { return _targetExecuteMethod; }
        }

        /// Property returning the method that will get executed to determine 
        /// whether the Command can execute or not.
        /// Initialized in the constructor.
        public Func<T, bool> CanExecuteMethod
        {
            get { return _targetCanExecuteMethod; }
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// The parameter reaches the delegate as Execute passes it: a bool, int or double command
        /// parses another parameter from its text, and anything else unmatched gives default(T).
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            if (_targetCanExecuteMethod != null)
            {
                if (parameter is T param)
                    return _targetCanExecuteMethod(param);
                string text = parameter?.ToString();
                if (typeof(T) == typeof(bool) && bool.TryParse(text, out bool val))
                    return _targetCanExecuteMethod((T)(object)val);
                if (typeof(T) == typeof(int) && int.TryParse(text, out int intVal))
                    return _targetCanExecuteMethod((T)(object)intVal);
                if (typeof(T) == typeof(double) && double.TryParse(text, out double doubleVal))
                    return _targetCanExecuteMethod((T)(object)doubleVal);
                return _targetCanExecuteMethod(default(T));
            }

            if (_targetExecuteMethod != null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// No default handler here, so OnCanExecuteChanged must copy and check for null.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// For bool, int or double, a parameter of another type is parsed from its ToString, e.g.
        /// the XAML string "42" reaches an int command as 42.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            if (parameter is T)
            {
                T param = (T)parameter;

                if (_targetExecuteMethod != null)
                    _targetExecuteMethod(param);
            }
            else if (typeof(T) == typeof(bool) &&
                     parameter != null &&
                     parameter.ToString() != null &&
                     bool.TryParse(parameter.ToString(), out bool val))
            {
                if (_targetExecuteMethod != null)
                    _targetExecuteMethod((T)(object)val);
            }
            else if (typeof(T) == typeof(int) &&
                     parameter != null &&
                     parameter.ToString() != null &&
                     int.TryParse(parameter.ToString(), out int intVal))
            {
                if (_targetExecuteMethod != null)
                    _targetExecuteMethod((T)(object)intVal);
            }
            else if (typeof(T) == typeof(double) &&
                     parameter != null &&
                     parameter.ToString() != null &&
                     double.TryParse(parameter.ToString(), out double doubleVal))
            {
                if (_targetExecuteMethod != null)
                    _targetExecuteMethod((T)(object)doubleVal);
            }
            else
            {
                // Any unmatched or unparsable parameter runs the action with default(T), e.g. 0,
                // false or null, rather than skipping it.
                if (_targetExecuteMethod != null)
                    _targetExecuteMethod(default(T));
            }
        }

        #endregion
    } // class MyICommand
} // namespace SpecMap.Commands

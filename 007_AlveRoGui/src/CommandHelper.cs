/*
 * Adapts two optional delegates to WPF's ICommand for a reference-type parameter. A missing
 * execute delegate makes Execute do nothing, and a missing predicate means the command can always
 * run. Callers raise OnCanExecuteChanged themselves.
 */
using System;
using System.Windows.Input;

namespace AlveRo.Gui
{
	public sealed class CommandHelper<T> : ICommand where T : class
	{
		public CommandHelper(System.Action<T> exe = null, Func<T, bool> canExecute = null)
		{
			_execute = exe;
			_canExecute = canExecute;
		}

		Action<T> _execute;
		Func<T, bool> _canExecute;

		public System.Action<T> ExecuteMethod
		{
			get { return _execute; }
		}

		public Func<T, bool> CanExecuteMethod
		{
			get { return _canExecute; }
		}

		#region ICommand Members

		bool ICommand.CanExecute(object parameter)
		{
			if (_canExecute != null)
			{
				try
				{
					// A parameter of another type reaches the predicate as null. A predicate that
					// throws disables the command.
					return _canExecute(parameter as T);
				}
				catch
				{
					return false;
				}
			}
			else
				return true;
		}

		public event EventHandler CanExecuteChanged;

		public void OnCanExecuteChanged()
		{
			if (CanExecuteChanged != null)
			{
				CanExecuteChanged(this, EventArgs.Empty);
			}
		}

		void ICommand.Execute(object parameter)
		{
			if (_execute != null)
			{
				_execute(parameter as T);
			}
		}

		#endregion
	}
}

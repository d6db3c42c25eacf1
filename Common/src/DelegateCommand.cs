using System;
using System.Windows.Input;

namespace Common
{
	/// <summary>
	/// ICommand that forwards to the given delegates; without a predicate the command can always
	/// execute.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		#region Private fields.

		private readonly Predicate<object> _canExecute;
		private readonly Action<object> _execute;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateCommand" /> class.
		/// </summary>
		/// <param name="execute">
		/// The execute delegate.
		/// </param>
		public DelegateCommand(Action execute) : this(_ => execute(), null)
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateCommand" /> class.
		/// </summary>
		/// <param name="execute">
		/// The execute delegate.
		/// </param>
		public DelegateCommand(Action<object> execute) : this(execute, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegateCommand" /> class.
		/// </summary>
		/// <param name="execute">
		/// The execute delegate.
		/// </param>
		/// <param name="canExecute">
		/// The can execute delegate.
		/// </param>
		public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
		{
			// Execute invokes this delegate without a null check, so callers must pass one.
			_execute = execute;
			_canExecute = canExecute;
		}

		#region Interface members.

		/// <summary>
		/// Defines the method that determines whether the command can execute in its current state.
		/// </summary>
		/// <param name="parameter">
		/// Data used by the command.  If the command does not require data to be passed, this object can be set to null.
		/// </param>
		/// <returns>
		/// true if this command can be executed; otherwise, false.
		/// </returns>
		public bool CanExecute(object parameter)
		{
			// A command built without a predicate is enabled for any parameter.
			if (_canExecute == null)
			{
				return true;
			}

			return _canExecute(parameter);
		}

		/// <summary>
		/// Defines the method to be called when the command is invoked.
		/// </summary>
		/// <param name="parameter">
		/// Data used by the command.  If the command does not require data to be passed, this object can be set to null.
		/// </param>
		public void Execute(object parameter)
		{
			// The parameter is passed through as given; the parameterless-Action constructor wraps
			// the action so the parameter is ignored.
			_execute(parameter);
		}

		/// <summary>
		/// Raises the can execute changed event.
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			// This class raises the event only here, so callers must call this after any state the
			// predicate reads has changed.
			if (CanExecuteChanged != null)
			{
				CanExecuteChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Occurs when changes occur that affect whether or not the command should execute.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		#endregion
	}
}

namespace Agilent.AriaMx.Infrastructure
{
	using System;
	using System.Windows.Input;

	/// <summary>
	/// A simple command implementation which provides some extra configuration to solve a number of common cases.
	/// </summary>
	public class RelayCommand : ICommand
	{
		#region Members

		/// <summary>
		/// <see cref="Action"/> that will be executed when <see cref="RelayCommand"/> is invoked.
		/// </summary>
		private readonly Action<object> r_executeAction;

		/// <summary>
		/// <see cref="Predicate{T}"/> that determines whether <see cref="RelayCommand"/> may execute.
		/// </summary>
		private readonly Predicate<object> r_canExecutePredicate;
		#endregion // Members

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RelayCommand"/> class.
		/// </summary>
		/// <param name="execute">Reference to the method that will be executed when the instance of <see cref="RelayCommand"/> is invoked.</param>
		/// Note: Passing a null for the canExecute predicate produces a <see cref="RelayCommand"/> that can always be executed.
		/// 
		/// <exception cref="ArgumentNullException">
		/// Thrown when argument execute is null.
		/// </exception>
		public RelayCommand(Action<object> execute)
			: this(execute, null)
		{
			// pass-through constructor
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RelayCommand"/> class.
		/// </summary>
		/// <param name="execute">Reference to the method that will be executed when the instance of <see cref="RelayCommand"/> is invoked.</param>
		///	<param name="canExecute">Reference to method that determines whether the <see cref="RelayCommand"/> can execute given an <see cref="Object"/> argument.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when argument execute is null.
		/// </exception>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			// Fails at construction, so Execute can call the action without a null check.
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			r_executeAction = execute;
			r_canExecutePredicate = canExecute;
		}
		#endregion // Constructors

		#region ICommand implementation

		/// <summary>
		/// Defines the method that determines whether the command can execute in its current state.
		/// </summary>
		/// <param name="parameter">
		/// Data used by the command. If the command does not require data to be passed,
		/// this object can be set to a null reference.
		/// </param>
		/// <returns>true if this command can be executed; otherwise, false.</returns>
		public bool CanExecute(object parameter)
		{
			// A null predicate means the command is always enabled.
			return r_canExecutePredicate == null || r_canExecutePredicate(parameter);
		}

		/// <summary>
		/// Occurs when changes occur that affect whether or not the command should execute.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
				// Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
				// its own input events; subscribers are held only weakly, so a caller must keep
				// its own reference to the handler.
				CommandManager.RequerySuggested += value; // encapsulates ICommand.CanExecuteChanged handler into CommandManager.RequerySuggested
			}

			remove
			{
				CommandManager.RequerySuggested -= value; // encapsulates ICommand.CanExecuteChanged handler into CommandManager.RequerySuggested
			}
		}

		/// <summary>
		/// Defines the method to be called when the command is invoked.
		/// </summary>
		/// <param name="parameter">
		///  Data used by the command. If the command does not require data to be passed, 
		/// this object can be set to null.
		/// </param>
		public void Execute(object parameter)
		{
			r_executeAction(parameter);
		}
		#endregion // ICommand implementation
	}
}

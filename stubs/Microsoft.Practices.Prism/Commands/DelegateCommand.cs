// A stand-in for the Prism 4 delegate command, written for this project: only the members the code calls.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// A command that calls a delegate, with an optional delegate that tells whether it can run.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action m_executeMethod;
        private readonly Func<bool> m_canExecuteMethod;

        /// <summary>
        /// Makes a command that can always run.
        /// </summary>
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, null)
        {
        }

        /// <summary>
        /// Makes a command that can run when <paramref name="canExecuteMethod"/> returns true.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }
            m_executeMethod = executeMethod;
            m_canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Raised when the result of CanExecute may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Tells whether the command can run.
        /// </summary>
        public bool CanExecute()
        {
            return m_canExecuteMethod == null || m_canExecuteMethod();
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        public void Execute()
        {
            m_executeMethod();
        }

        /// <summary>
        /// Raises CanExecuteChanged.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }
}

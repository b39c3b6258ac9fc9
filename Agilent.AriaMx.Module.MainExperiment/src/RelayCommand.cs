using System;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// A command that runs an action with its typed parameter (the help commands pass a Pages value).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public RelayCommand(Action<T> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute((T)parameter);
        }
    }
}

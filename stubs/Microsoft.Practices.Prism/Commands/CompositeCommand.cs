// A stand-in for the Prism 4 composite command, written for this project: only the members the code calls.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// A command that runs all its registered commands; it can run when at least one takes part and
    /// every one that takes part can run.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> m_commands = new List<ICommand>();
        private readonly bool m_monitorCommandActivity;

        /// <summary>
        /// Makes a composite command in which every registered command takes part.
        /// </summary>
        public CompositeCommand()
            : this(false)
        {
        }

        /// <summary>
        /// Makes a composite command; with <paramref name="monitorCommandActivity"/> true, a registered
        /// <see cref="IActiveAware"/> command takes part only while it is active.
        /// </summary>
        public CompositeCommand(bool monitorCommandActivity)
        {
            m_monitorCommandActivity = monitorCommandActivity;
        }

        /// <summary>
        /// Raised when the result of CanExecute may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Adds a command.
        /// </summary>
        public virtual void RegisterCommand(ICommand command)
        {
            m_commands.Add(command);
            command.CanExecuteChanged += OnRegisteredCommandChanged;
            IActiveAware activeAware = command as IActiveAware;
            if (m_monitorCommandActivity && activeAware != null)
            {
                activeAware.IsActiveChanged += OnRegisteredCommandChanged;
            }
            OnRegisteredCommandChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes a command.
        /// </summary>
        public virtual void UnregisterCommand(ICommand command)
        {
            if (!m_commands.Remove(command))
            {
                return;
            }
            command.CanExecuteChanged -= OnRegisteredCommandChanged;
            IActiveAware activeAware = command as IActiveAware;
            if (activeAware != null)
            {
                activeAware.IsActiveChanged -= OnRegisteredCommandChanged;
            }
            OnRegisteredCommandChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// True when at least one command takes part and all that take part can run.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            bool any = false;
            foreach (ICommand command in m_commands.ToArray())
            {
                if (TakesPart(command))
                {
                    if (!command.CanExecute(parameter))
                    {
                        return false;
                    }
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// Runs every command that takes part.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in m_commands.ToArray())
            {
                if (TakesPart(command))
                {
                    command.Execute(parameter);
                }
            }
        }

        private bool TakesPart(ICommand command)
        {
            IActiveAware activeAware = command as IActiveAware;
            return !m_monitorCommandActivity || activeAware == null || activeAware.IsActive;
        }

        private void OnRegisteredCommandChanged(object sender, EventArgs e)
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

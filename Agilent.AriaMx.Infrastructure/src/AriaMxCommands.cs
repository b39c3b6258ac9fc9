/*
 * Holds four application-wide Prism composite commands that views bind to and that modules
 * register their own save and close handlers with.
 */
using Microsoft.Practices.Prism.Commands;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Command wrapper class
    /// </summary>
    public static class AriaMxCommands
    {
        /// <summary>
        /// Passing true turns on activity monitoring, so only registered child commands that are
        /// IActiveAware and currently active are executed and consulted for CanExecute.
        /// </summary>
        private static CompositeCommand saveCommand = new CompositeCommand(true);
        private static CompositeCommand closeCommand = new CompositeCommand(true);
        /// <summary>
        /// Without monitoring, executing this reaches every registered child command, active or
        /// not.
        /// </summary>
        private static CompositeCommand saveAllCommand = new CompositeCommand();
        private static CompositeCommand closeAllCommand = new CompositeCommand();

        /// <summary>
        /// Gets or sets SaveCommand
        /// </summary>
        public static CompositeCommand SaveCommand
        {
            get
            {
                return saveCommand;
            }

            // A new instance starts empty, so commands registered on the old one are not reached
            // through this property.
            set
            {
                saveCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets CloseCommand
        /// </summary>
        public static CompositeCommand CloseCommand
        {
            get
            {
                return closeCommand;
            }

            set
            {
                closeCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets SaveAllCommand
        /// </summary>
        public static CompositeCommand SaveAllCommand
        {
            get
            {
                return saveAllCommand;
            }

            set
            {
                saveAllCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets CloseAllCommand
        /// </summary>
        public static CompositeCommand CloseAllCommand
        {
            get
            {
                return closeAllCommand;
            }

            set
            {
                closeAllCommand = value;
            }
        }
    }
}

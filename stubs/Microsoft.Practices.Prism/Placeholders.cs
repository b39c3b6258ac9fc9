// A stand-in for Prism 4, written for this project: one type for each namespace that the code only imports.
using System;

namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// An object that can be active or not (a composite command made to monitor activity uses it).
    /// </summary>
    public interface IActiveAware
    {
        /// <summary>
        /// Whether the object is active.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Raised when <see cref="IsActive"/> changes.
        /// </summary>
        event EventHandler IsActiveChanged;
    }
}

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// A module that can be initialized (no module of the program implements it).
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Initializes the module.
        /// </summary>
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.Logging
{
    /// <summary>
    /// A log writer (nothing in the program uses it).
    /// </summary>
    public interface ILoggerFacade
    {
        /// <summary>
        /// Writes a message.
        /// </summary>
        void Log(string message);
    }
}

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    /// <summary>
    /// A request for the view to interact with the user (nothing in the program uses it).
    /// </summary>
    public interface IInteractionRequest
    {
        /// <summary>
        /// Raised when the interaction is requested.
        /// </summary>
        event EventHandler Raised;
    }
}

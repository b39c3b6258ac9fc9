// A stand-in for the common service locator (Microsoft.Practices.ServiceLocation), written for this project:
// only the members the code calls.
using System;
using System.Runtime.Serialization;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Finds service instances; the start sets one over the MEF container.
    /// </summary>
    public interface IServiceLocator
    {
        /// <summary>
        /// Returns an instance of <typeparamref name="TService"/>.
        /// </summary>
        /// <exception cref="ActivationException">No instance can be made.</exception>
        TService GetInstance<TService>();
    }

    /// <summary>
    /// Returns the current service locator.
    /// </summary>
    public delegate IServiceLocator ServiceLocatorProvider();

    /// <summary>
    /// Holds the program's current service locator.
    /// </summary>
    public static class ServiceLocator
    {
        private static ServiceLocatorProvider m_currentProvider;

        /// <summary>
        /// The current service locator.
        /// </summary>
        /// <exception cref="InvalidOperationException">SetLocatorProvider has not been called.</exception>
        public static IServiceLocator Current
        {
            get
            {
                ServiceLocatorProvider provider = m_currentProvider;
                if (provider == null)
                {
                    throw new InvalidOperationException("ServiceLocator.SetLocatorProvider has not been called.");
                }
                return provider();
            }
        }

        /// <summary>
        /// Sets the delegate that returns the current service locator.
        /// </summary>
        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            m_currentProvider = newProvider;
        }
    }

    /// <summary>
    /// Thrown when a service locator cannot make an instance.
    /// </summary>
    [Serializable]
    public class ActivationException : Exception
    {
        /// <summary>
        /// Makes the exception with no message.
        /// </summary>
        public ActivationException()
        {
        }

        /// <summary>
        /// Makes the exception with a message.
        /// </summary>
        public ActivationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Makes the exception with a message and the exception that caused it.
        /// </summary>
        public ActivationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores a serialized exception.
        /// </summary>
        protected ActivationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

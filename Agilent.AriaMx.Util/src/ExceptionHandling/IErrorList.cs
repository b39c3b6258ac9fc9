namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// A list of Application Errors
    /// </summary>
    public interface IErrorList
    {
        /// <summary>
        /// Gets a value indicating whether this instance is a valid.
        /// </summary>
        /// <value>
        ///	The valid flag.
        /// </value>
        bool HasErrors { get; }

        /// <summary>
        /// Contains the specified error param.
        /// </summary>
        /// <param name="errorParam">The error param.</param>
        /// <returns>
        ///  <c>true</c> if the specified instance has an error; otherwise, <c>false</c>.
        /// </returns>
        bool ContainsError(ErrorParam errorParam);

        /// <summary>
        /// Adds an error for the given error parameter.
        /// </summary>
        /// <param name="errorParam">The error param.</param>
        /// <param name="error">The error.</param>
        void Add(ErrorParam errorParam, IApplicationError error);
    }
}

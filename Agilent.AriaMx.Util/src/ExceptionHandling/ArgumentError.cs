namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// Error raised when a method receives an unusable argument; only the description is shown to
    /// the user.
    /// </summary>
    public class ArgumentError : IApplicationError
    {
        /// <summary>
        /// Error method
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Error argument 
        /// </summary>
        public string ArgumentName { get; set; }

        /// <summary>
        /// Error description
        /// </summary>
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="methodName">Error method</param>
        /// <param name="argumentName">Argument name</param>
        /// <param name="errorDescription">Error description</param>
        public ArgumentError(string methodName, string argumentName, string errorDescription)
        {
            MethodName = methodName;
            ArgumentName = argumentName;
            ErrorDescription = errorDescription;
        }

        /// <summary>
        ///  Returns the error description as text to be displayed
        /// </summary>
        public override string ToString()
        {
            // Only the description is returned, so the method and argument names never appear in
            // displayed text.
            return ErrorDescription;
        }
    }
}

namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// An application error.
    /// </summary>
    public interface IApplicationError
    {
        /// <summary>
        /// Converts this instance to a string.  This value should be a localized message
        /// that can be presented to the user.
        /// </summary>
        /// <returns>A localized message.</returns>
        string ToString();
    }
}

namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// Define an Analysis Error Handler
    /// </summary>
    public interface IAnalysisErrorHandler
    {
        /// <summary>
        /// To handle an Analysis Error.
        /// </summary>
        /// <param name="sender">The sender that threw
        /// the Analysis Error.</param>
        /// <param name="e">The  argument <see cref="AnalysisErrorEventArgs"/>
        /// that contains the event data.</param>
        void OnErrorOccured(object sender, AnalysisErrorEventArgs e);
    }
}

using System;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// Process-wide error reporting; the state is static, so one error context is shared by all
    /// callers.
    /// </summary>
    public static class ErrorManager
    {
        /// <summary>
        /// Analysis error handler
        /// </summary>
        private static IAnalysisErrorHandler s_handler;

        /// <summary>
        /// ErrorType
        /// </summary>
        private static ErrorType s_errorType;

        /// <summary>
        /// Parameters
        /// </summary>
        private static ErrorParam s_parameters;

        /// <summary>
        /// Error occured event handler
        /// </summary>
        private static event EventHandler<AnalysisErrorEventArgs> ErrorOccurred;

        /// <summary>
        /// Sets the error parameters that it will pass  
        /// </summary>
        /// <param name="currentErrorType">Error type</param>
        /// <param name="currentParameters">Parameters</param>
        public static void SetErrorParameters(ErrorType currentErrorType, ErrorParam currentParameters)
        {
            // These values are attached to every later report until changed or cleared by
            // StopLogging.
            s_errorType = currentErrorType;
            s_parameters = currentParameters;
        }

        /// <summary>
        /// Start logging and reporting errors
        /// </summary>
        /// <param name="handle">IAnalysisErrorHandler</param>
        public static void StartLogging(IAnalysisErrorHandler handle)
        {
            s_handler = handle;
            // Calling this twice with the same handler subscribes it twice, so each report then
            // reaches it twice.
            ErrorOccurred += s_handler.OnErrorOccured;
        }

        /// <summary>
        /// Stop logging and reporting eorrors 
        /// </summary>
        /// <param name="handle">IAnalysisErrorHandler</param>
        public static void StopLogging(IAnalysisErrorHandler handle)
        {
            if (handle != null)
            {
                // Only this handler is unsubscribed, but the shared handler reference and
                // parameters are cleared regardless.
                ErrorOccurred -= handle.OnErrorOccured;
            }

            // The error type is left as is; only the parameters and handler are reset.
            s_parameters = null;
            s_handler = null;
        }

        /// <summary>
        /// Report error
        /// </summary>
        /// <param name="error">IApplication error</param>
        public static void ReportError(IApplicationError error)
        {
            if (ErrorOccurred != null)
            {
                // The sender is the handler from the last StartLogging call, which is null after
                // StopLogging.
                ErrorOccurred(s_handler, new AnalysisErrorEventArgs(s_errorType, s_parameters, error));
            }

            // Exception errors are logged even when no handler is subscribed.
            if (error is ExceptionError)
            {
                var exceptionError = error as ExceptionError;
                Logger.Log(exceptionError.Exception);
            }
        }
    }
}

using System;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Evemt Argument for the AnalysisResultEvent.
    /// </summary>
    public class AnalysisResultEventArgs : EventArgs
    {
        /// <summary>
        /// When this constructor is used, HasErrors stays false and ErrorMessage stays null.
        /// </summary>
        public AnalysisResultEventArgs(AnalysisResultType analysisResultType)
        {
            AnalysisResultType = analysisResultType;
        }

        public AnalysisResultEventArgs(AnalysisResultType analysisResultType, bool hasErrors, string errorMessage) 
            : this(analysisResultType)
        {
            HasErrors = hasErrors;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Specifies if there were errors while performing data analysis.
        /// </summary>
        public bool HasErrors { get; set; }

        /// <summary>
        /// Error message that needs to be displayed.
        /// </summary>
        public string ErrorMessage { get; set; }

        public AnalysisResultType AnalysisResultType { get; set; }
    }
}

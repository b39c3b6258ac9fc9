/*
 * Analysis result event arguments for Tm product results; the three-argument constructor chains to
 * the one-argument one, then sets the error flag and message.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public class TmProductResultEventArgs : AnalysisResultEventArgs
    {
        public TmProductResultEventArgs(AnalysisResultType analysisResultType)
            : base(analysisResultType)
        {
            this.AnalysisResultType = analysisResultType;
        }


        public TmProductResultEventArgs(AnalysisResultType analysisResultType, bool hasErrors, string errorMessage)
            :this(analysisResultType)
        {
            HasErrors = hasErrors;
            ErrorMessage = errorMessage;
        }
    }
}

using System;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Describes the interface for the different Analysis Result. 
    /// This object is used by the UI to check what analysis data set is availble for
    /// the currently selected well.  The Charting is going to use the AnalysisData
    /// contained in this object to draw the analysis charts for the currently
    /// selected well.
    /// </summary>
    public interface IAnalysisResult
    {
        bool HasData { get; } // Returns whether we have anlaysis data
        AnalysisResultType AnalysisType { get; } // The type of data Analyzed
        event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged; // Analysis Changed

        void ComputeAnalysisResult();
        void ResetAnalysisResultData();
    }
}

using System;
using System.Collections.Generic;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Defines the interface for the Analysis results.
    /// The analysis engine will consume the data and create analysis results from it.
    /// </summary>
    public interface IPlateAnalysis : IDisposable
    {
        #region Public Properties
        /// <summary>
        /// Holds at most one result of each AnalysisResultType.
        /// </summary>
        IDictionary<AnalysisResultType, IAnalysisResult> AnalysisResults { get; }
        Dictionary<ErrorType, IErrorList> AnalysisErrors { get; }
        #endregion

        event EventHandler<PlateAnalysisEventArgs> AnalysisResultChanged;

        /// <summary>
        /// Adds the results that suit the given protocol type, or the results of a single group.
        /// </summary>
        void AddAnalysisResults(ProtocolType protocolType);
        void AddAnalysisResults(AnalysisResultsGroup analysisResultGroup);
        void RemoveAnalysisResults(AnalysisResultsGroup analysisResultGroup);
    }
}

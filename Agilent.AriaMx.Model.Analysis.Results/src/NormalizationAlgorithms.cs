namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// The normalization algorithms implemented in the app.
    /// </summary>
    public enum NormalizationAlgorithms
    {
        /// <summary>
        /// the MinMax normalization algorithm 
        /// </summary>
        MinMaxNormalization,
        /// <summary>
        /// the Endpoint normalization algorithm
        /// </summary>
        EndpointNormalization,
        /// <summary>
        /// No normalization algorithm
        /// </summary>
        None
    }
    
}

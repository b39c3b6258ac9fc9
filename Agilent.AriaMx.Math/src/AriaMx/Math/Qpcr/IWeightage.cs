namespace Agilent.AriaMx.Math.Qpcr
{
    /// <summary>
    /// Derivative Weightage types 
    /// </summary>
    public enum WeightageType
    {
        /// <summary>
        /// Gets the first derivative weightage.
        /// </summary>
        FirstDerivativeWeightage,
        /// <summary>
        /// Gets the second derivative weightage.
        /// </summary>
        SecondDerivativeWeightage,
        /// <summary>
        /// Gets the slope weightage.
        /// </summary>
        SlopeWeightage
    }

    /// <summary>
    /// Weightage computed from derivative or slope values.
    /// </summary>
    public interface IWeightage 
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        WeightageType Type { get; }

        /// <summary>
        /// Sets the derivative or slope values.
        /// </summary>
        DerivativeCollection Values { set; }

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="index">Index value</param>
        /// <returns>Weightage value</returns>
        double this[int index] { get; }

        /// <summary>
        /// Computes the derivative weightage.
        /// </summary>
        void Compute();
    }
}

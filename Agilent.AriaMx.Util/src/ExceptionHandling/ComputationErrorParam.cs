namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// Base key for error lists; each list casts to its own subtype and ignores the others.
    /// </summary>
    public class ErrorParam
    {
        /// <summary>
        /// PlateIndex
        /// </summary>
        public int PlateIndex { get; protected set; }

        public ErrorParam(int plateIndex)
        {
            PlateIndex = plateIndex;
        }
    }

    /// <summary>
    /// Error parameters
    /// </summary>
    public class ComputationErrorParam: ErrorParam
    {
        /// <summary>
        /// ErrorType
        /// </summary>
        public ErrorType ErrorType { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ComputationErrorParam(int plateIndex, ErrorType errorType) : base(plateIndex)
        {
            // Repeats the PlateIndex assignment already done by the base constructor, so both
            // paths leave the same state.
            SetParams(plateIndex, errorType);
        }

        /// <summary>
        /// Sets the params on the parameters
        /// </summary>
        /// <param name="plateIndex">Plate index</param>
        /// <param name="errorType">Error Type</param>
        public void SetParams(int plateIndex, ErrorType errorType)
        {
            // Instances can be reused by changing the key in place; a stored list does not keep a
            // copy of it.
            PlateIndex = plateIndex;
            ErrorType = errorType;
        }
    }
}

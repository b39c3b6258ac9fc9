using System.Collections.Generic;

namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// Nested as plate, then well, then optical path, holding one error per triple; the first error
    /// wins.
    /// </summary>
    public class WellPathErrorList : IErrorList
    {
        /// <summary>
        /// Dictionary to hold error list
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, Dictionary<int, IApplicationError>>> errorList;

        /// <summary>
        /// Constructor
        /// </summary>
        public WellPathErrorList()
        {
            errorList = new Dictionary<int, Dictionary<int, Dictionary<int, IApplicationError>>>();
        }

        /// <summary>
        /// Add a new dictionary entry
        /// </summary>
        /// <param name="errorParam">Error parameter</param>
        /// <param name="error">IApplicationError</param>
        public void Add(ErrorParam errorParam, IApplicationError error)
        {
            // Only WellPathErrorParam keys are accepted; anything else is ignored without notice.
            var param = errorParam as WellPathErrorParam;
            if (param != null)
            {
                Add(param.PlateIndex, param.WellIndex, param.OpticalPathIndex, error);
            }
        }

        /// <summary>
        /// Adds to the Dictionary
        /// </summary>
        /// <param name="plateIndex">Plate index</param>
        /// <param name="wellIndex">Well index</param>
        /// <param name="opticalPathIndex">Optical path index</param>
        /// <param name="error">IApplicationError</param>
        private void Add(int plateIndex, int wellIndex, int opticalPathIndex, IApplicationError error)
        {
            // Levels are created on demand, so an empty list has no plate entries at all.
            if (!errorList.ContainsKey(plateIndex))
            {
                errorList.Add(plateIndex, new Dictionary<int, Dictionary<int, IApplicationError>>());
            }

            if (!errorList[plateIndex].ContainsKey(wellIndex))
            {
                errorList[plateIndex].Add(wellIndex, new Dictionary<int, IApplicationError>());
            }

            // A repeated plate, well and path triple keeps its original error.
            if (!errorList[plateIndex][wellIndex].ContainsKey(opticalPathIndex))
            {
                errorList[plateIndex][wellIndex].Add(opticalPathIndex, error);
            }
        }

        /// <summary>
        /// Gets property HasErrors
        /// </summary>
        public bool HasErrors
        {
            // True once any error has been added for any plate.
            get { return errorList.Count > 0; }
        }

        /// <summary>
        /// Checks if error is present in error list
        /// </summary>
        /// <param name="errorParam">Error param to check for</param>
        /// <returns>true / false</returns>
        public bool ContainsError(ErrorParam errorParam)
        {
            var param = errorParam as WellPathErrorParam;
            // Short-circuits on each level, so unknown plates or wells give false without an
            // exception.
            return param != null && (errorList.ContainsKey(param.PlateIndex) && errorList[param.PlateIndex].ContainsKey(param.WellIndex) && errorList[param.PlateIndex][param.WellIndex].ContainsKey(param.OpticalPathIndex));
        }
    }

    /// <summary>
    /// Extends the plate key with a well and optical path index.
    /// </summary>
    public class WellPathErrorParam : ErrorParam
    {
        /// <summary>
        /// Well Index
        /// </summary>
        public int WellIndex { get; private set; }

        /// <summary>
        /// Optical path index
        /// </summary>
        public int OpticalPathIndex { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="plateIndex">Plate index</param>
        /// <param name="wellIndex">Well index</param>
        /// <param name="opticalPathIndex">Optical path index</param>
        public WellPathErrorParam(int plateIndex, int wellIndex, int opticalPathIndex) : base(plateIndex)
        {
            // The base constructor already set PlateIndex; SetParams sets it again along with the
            // other two indices.
            SetParams(plateIndex, wellIndex, opticalPathIndex);
        }

        /// <summary>
        /// Sets the parameter
        /// </summary>
        /// <param name="plateIndex">Plate index</param>
        /// <param name="wellIndex">Well</param>
        /// <param name="opticalPathIndex">Optical path index</param>
        public void SetParams(int plateIndex, int wellIndex, int opticalPathIndex)
        {
            PlateIndex = plateIndex;
            WellIndex = wellIndex;
            OpticalPathIndex = opticalPathIndex;
        }
    }
}

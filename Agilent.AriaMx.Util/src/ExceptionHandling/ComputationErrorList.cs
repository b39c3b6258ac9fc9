using System.Collections.Generic;

namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// Keeps at most one error per plate and error type; the first error reported for a pair wins.
    /// </summary>
    public class ComputationErrorList : IErrorList
    {
        /// <summary>
        /// Dictionary to hold error list 
        /// </summary>
        private readonly Dictionary<int, Dictionary<ErrorType, IApplicationError>> errorList;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComputationErrorList()
        {
            errorList = new Dictionary<int, Dictionary<ErrorType, IApplicationError>>();
        }

        /// <summary>
        /// Method to add to the Dictionary
        /// </summary>
        /// <param name="errorParam">ErrorParam</param>
        /// <param name="error">IApplicationErrorError</param>
        public void Add(ErrorParam errorParam, IApplicationError error)
        {
            // Parameters of any other ErrorParam subtype are silently ignored rather than
            // rejected.
            var param = errorParam as ComputationErrorParam;
            if (param != null)
            {
                Add(param.PlateIndex, param.ErrorType, error);
            }
        }

        /// <summary>
        /// Adds to the dictionary NOTE algoErrors should not be globally collected for all plates
        /// but should collect only for PlateIndex 
        /// </summary>
        /// <param name="plateIndex">Plate index</param>
        /// <param name="errorType">Error type</param>
        /// <param name="error">Application error</param>
        private void Add(int plateIndex, ErrorType errorType, IApplicationError error)
        {
            // The inner dictionary is created lazily, so a plate appears only once something has
            // been added for it.
            if (!errorList.ContainsKey(plateIndex))
            {
                errorList.Add(plateIndex, new Dictionary<ErrorType, IApplicationError>());
            }

            // A duplicate plate and error type pair is dropped, so later errors never replace the
            // first one.
            if (!errorList[plateIndex].ContainsKey(errorType))
            {
                errorList[plateIndex].Add(errorType, error);
            }
        }

        /// <summary>
        /// Gets property HasErrors
        /// </summary>
        public bool HasErrors
        {
            // True as soon as any plate has an entry, since inner dictionaries are only created on
            // a successful add.
            get { return errorList.Count > 0; }
        }

        /// <summary>
        /// Checks if error list has particular error type
        /// </summary>
        /// <param name="errorParam">ErrorType to check for</param>
        /// <returns>True/ False</returns>
        public bool ContainsError(ErrorParam errorParam)
        {
            var param = errorParam as ComputationErrorParam;
            // Returns false for a null or wrongly typed parameter instead of throwing.
            return param != null && (errorList.ContainsKey(param.PlateIndex) && errorList[param.PlateIndex].ContainsKey(param.ErrorType));
        }
    }
}

/*
 * Records errors keyed by plate index, analysis term, dye name and replicate index in four nested
 * dictionaries. Only ErrorBarErrorParam arguments are used; any other parameter type is ignored by
 * Add and reported as absent by ContainsError. Adding under an existing key replaces the stored
 * error, and nothing is ever removed.
 */
using System.Collections.Generic;
using Agilent.AriaMx.ExceptionHandling;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class ErrorBarErrorList : IErrorList
    {
        /// <summary>
        /// Inner dictionaries are created on demand by Add, so any present key has at least one
        /// error beneath it.
        /// </summary>
        private readonly Dictionary<int, Dictionary<AnalysisTerm, Dictionary<string, Dictionary<int, IApplicationError>>>>
            r_errors;

        public ErrorBarErrorList()
        {
            r_errors = new Dictionary<int, Dictionary<AnalysisTerm, Dictionary<string, Dictionary<int, IApplicationError>>>>();
        }

        #region IErrorList Members
        public bool HasErrors
        {
            // Once any error is added this stays true, since no entry is ever removed.
            get { return r_errors.Count > 0; }
        }

        /// <summary>
        /// Creates each missing level in turn and then stores the error, overwriting any earlier
        /// one for the same four keys. A null dyeName throws because Dictionary rejects null keys.
        /// </summary>
        private void Add(int plateIndex, AnalysisTerm term, string dyeName, int replicateIndex, IApplicationError error)
        {
            if (!r_errors.ContainsKey(plateIndex))
                r_errors.Add(plateIndex, new Dictionary<AnalysisTerm, Dictionary<string, Dictionary<int, IApplicationError>>>());
            if (!r_errors[plateIndex].ContainsKey(term))
                r_errors[plateIndex].Add(term, new Dictionary<string, Dictionary<int, IApplicationError>>());
            if (!r_errors[plateIndex][term].ContainsKey(dyeName))
                r_errors[plateIndex][term].Add(dyeName, new Dictionary<int, IApplicationError>());
            if (!r_errors[plateIndex][term][dyeName].ContainsKey(replicateIndex))
            {
                r_errors[plateIndex][term][dyeName].Add(replicateIndex, error);
            }
            else
            {
                r_errors[plateIndex][term][dyeName][replicateIndex] = error;
            }
        }

        /// <summary>
        /// Other ErrorParam types are dropped without any signal to the caller.
        /// </summary>
        public void Add(ErrorParam errorParam, IApplicationError error)
        {
            var param = errorParam as ErrorBarErrorParam;
            if (param != null)
            {
                Add(param.PlateIndex, param.AnalysisTerm, param.DyeName, param.ReplicateIndex, error);
            }
        }

        public bool ContainsError(ErrorParam errorParam)
        {
            var param = errorParam as ErrorBarErrorParam;
            if (param == null) return false;
            var plateIndex = param.PlateIndex;
            var term = param.AnalysisTerm;
            var dyeName = param.DyeName;
            var replicateIndex = param.ReplicateIndex;
            // The short-circuit chain checks each level before indexing it, so a missing key
            // returns false instead of throwing.
            return r_errors.ContainsKey(plateIndex)
                   && r_errors[plateIndex].ContainsKey(term)
                   && r_errors[plateIndex][term].ContainsKey(dyeName)
                   && r_errors[plateIndex][term][dyeName].ContainsKey(replicateIndex);
        }
        #endregion
    }
}

/*
 * Records application errors in a three-level lookup keyed by plate index, analysis term and dye
 * name, keeping one error per combination. The public Add and ContainsError accept only
 * threshold-fluorescence parameters; any other parameter is ignored on add and reported as absent
 * on lookup. HasErrors turns true after the first accepted add.
 */
using System.Collections.Generic;
using Agilent.AriaMx.ExceptionHandling;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class ThresholdFluroscenceErrorList : IErrorList
    {
        private readonly Dictionary<int, Dictionary<AnalysisTerm, Dictionary<string, IApplicationError>>> r_errors = null;

        public ThresholdFluroscenceErrorList()
        {
            r_errors = new Dictionary<int, Dictionary<AnalysisTerm, Dictionary<string, IApplicationError>>>();
        }

        public bool HasErrors
        {
            // Only plate entries are counted, which is enough because a plate entry is created
            // only on the way to storing an error.
            get { return r_errors.Count > 0; }
        }

        public void Add(ErrorParam errorParam, IApplicationError error)
        {
            var threshParam = errorParam as ThersholdFluroscenceErrorParam;

            if (threshParam != null)
            {
                Add(threshParam.PlateIndex, threshParam.RType, threshParam.Dye, error);
            }
        }

        private void Add(int plateIndex, AnalysisTerm rType, string dyeName, IApplicationError error)
        {
            // Each missing level is created on demand so the indexing below never looks up an
            // absent key.
            if (!r_errors.ContainsKey(plateIndex))
            {
                r_errors.Add(plateIndex, new Dictionary<AnalysisTerm, Dictionary<string, IApplicationError>>());
            }

            if (!r_errors[plateIndex].ContainsKey(rType))
            {
                r_errors[plateIndex].Add(rType, new Dictionary<string, IApplicationError>());
            }

            if (!r_errors[plateIndex][rType].ContainsKey(dyeName))
            {
                r_errors[plateIndex][rType].Add(dyeName, error);
            }
            else
            {
                // A repeat add for the same plate, term and dye replaces the earlier error, so the
                // count stays at one.
                r_errors[plateIndex][rType][dyeName] = error;
            }
        }

        public bool ContainsError(ErrorParam errorParam)
        {
            var threshParam = errorParam as ThersholdFluroscenceErrorParam;

            if (threshParam == null)
            {
                return false;
            }

            var plateIdx = threshParam.PlateIndex;
            var rType = threshParam.RType;
            var dyeName = threshParam.Dye;

            // The checks short-circuit level by level, so a missing plate or term returns false
            // before any deeper key is indexed.
            return r_errors.ContainsKey(plateIdx) && r_errors[plateIdx].ContainsKey(rType) && r_errors[plateIdx][rType].ContainsKey(dyeName);
        }
    }
}

using System.Collections.Generic;

namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// DyeWellPathErrorList
    /// </summary>
    public class DyeWellPathErrorList : IErrorList
    {
        /// <summary>
        /// Nested as dye, then well index, then optical path index, holding one error per triple.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, Dictionary<int, IApplicationError>>> errorList;

        public DyeWellPathErrorList()
        {
            errorList = new Dictionary<string, Dictionary<int, Dictionary<int, IApplicationError>>>();
        }

        /// <summary>
        /// Add the error
        /// </summary>
        /// <param name="errorParam">error parameters</param>
        /// <param name="error">application error</param>
        public void Add(ErrorParam errorParam, IApplicationError error)
        {
            var param = errorParam as DyeWellPathErrorParam;
            if (param != null)
            {
                // Other ErrorParam subtypes are ignored, so passing the wrong parameter type adds
                // nothing.
                Add(param.Dye, param.WellIndex, param.OpticalPathIndex, error);
            }
        }

        /// <summary>
        /// Add the error
        /// </summary>
        /// <param name="dye">Dye</param>
        /// <param name="wellIndex">well index</param>
        /// <param name="opticalPathIndex">Optical path index</param>
        /// <param name="error">application error</param>
        private void Add(string dye, int wellIndex, int opticalPathIndex, IApplicationError error)
        {
            // A null dye would throw here, since a Dictionary does not accept null keys.
            if (!errorList.ContainsKey(dye))
            {
                errorList.Add(dye, new Dictionary<int, Dictionary<int, IApplicationError>>());
            }

            if (!errorList[dye].ContainsKey(wellIndex))
            {
                errorList[dye].Add(wellIndex, new Dictionary<int, IApplicationError>());
            }

            // Only the first error for a dye, well and path triple is kept; later ones are
            // dropped.
            if (!errorList[dye][wellIndex].ContainsKey(opticalPathIndex))
            {
                errorList[dye][wellIndex].Add(opticalPathIndex, error);
            }
        }

        /// <summary>
        /// Check whether error has been found
        /// </summary>
        public bool HasErrors
        {
            // Any dye entry implies at least one stored error, because levels are only created on
            // the way to an add.
            get { return errorList.Count > 0; }
        }

        /// <summary>
        /// Checks if error is present in error list
        /// </summary>
        /// <param name="errorParam">error parameter to check for</param>
        /// <returns>true/ false</returns>
        public bool ContainsError(ErrorParam errorParam)
        {
            var param = errorParam as DyeWellPathErrorParam;
            // Every level is checked before indexing, so a missing key yields false rather than a
            // KeyNotFoundException.
            return param != null && (errorList.ContainsKey(param.Dye) && errorList[param.Dye].ContainsKey(param.WellIndex) && errorList[param.Dye][param.WellIndex].ContainsKey(param.OpticalPathIndex));
        }
    }

    /// <summary>
    /// Errors keyed by dye rather than plate, so the base PlateIndex is fixed at -1 and not used by
    /// its list.
    /// </summary>
    public class DyeWellPathErrorParam : ErrorParam
    {
        /// <summary>
        /// Dye
        /// </summary>
        public string Dye { get; private set; }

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
        public DyeWellPathErrorParam(string dye, int wellIndex, int opticalPathIndex) : base(-1)
        {
            Dye = dye;
            WellIndex = wellIndex;
            OpticalPathIndex = opticalPathIndex;
        }

        /// <summary>
        /// Set the object parameters
        /// </summary>
        /// <param name="dye">Dye</param>
        /// <param name="wellIndex">Well index</param>
        /// <param name="opticalPathIndex">Optical path index</param>
        public void SetParams(string dye, int wellIndex, int opticalPathIndex)
        {
            // Leaves PlateIndex at -1; only the dye, well and path change.
            Dye = dye;
            WellIndex = wellIndex;
            OpticalPathIndex = opticalPathIndex;
        }
    }
}

using System;
using System.Collections.Generic;


namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Data Structure that holds data for each plate and for each dye
    /// </summary>
    /// <typeparam name="T">Template</typeparam>
    public class PlateDyeDataSet<T> : Dictionary<int, Dictionary<string, T>>
    {
        #region Indexers

        /// <summary>
        /// Get Set data for the plate
        /// </summary>
        /// <param name="plateIndex">Index of the plate</param>
        /// <param name="dyeName">Name of the dye</param>
        /// <returns>Returns data for the plate</returns>
        public T this[int plateIndex, string dyeName]
        {
            get
            {
                // A missing plate or dye returns default(T) instead of throwing.
                if (!this.ContainsKey(plateIndex))
                {
                    return default(T);
                }
                Dictionary<string,T> dyeValues = this[plateIndex];
                if (!dyeValues.ContainsKey(dyeName))
                {
                    return default(T);
                }
                return dyeValues[dyeName];
            }
            set
            {
                Dictionary<string,T> dyeValues;
                if (this.ContainsKey(plateIndex))
                {
                    dyeValues = this[plateIndex];
                    
                    if (dyeValues.ContainsKey(dyeName))
                    {
                        dyeValues[dyeName] = value;
                    }
                    else
                    {
                        dyeValues.Add(dyeName, value);
                    }
                }
                else
                {
                    // The inner dictionary for a plate is created on its first write.
                    dyeValues=new Dictionary<string,T>();
                    dyeValues.Add(dyeName, value);

                    this.Add(plateIndex, dyeValues);
                }
                            }
        }
        #endregion
    }
}

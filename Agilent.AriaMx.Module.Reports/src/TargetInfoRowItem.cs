/*
 * Holds one target's text values for the target information table, which reads them by position in
 * the order Target, Dye, Threshold, RSq, Slope, Efficiency.
 */
using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Module.Reports  
{
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class TargetInfoRowItem
    {
        #region Constructor

        public TargetInfoRowItem() { }

        /// <summary>
        /// Only Target is set here; the other values stay null until assigned.
        /// </summary>
        public TargetInfoRowItem(string target)
        {
            this.Target = target;
        }

        #endregion

        #region Property

        public string Dye
        {
            get;set;
        }

        public string Target
        {
            get;set;
        }

        public string Threshold
        {
            get;set;
        }

        public string RSq
        {
            get;set;
        }

        public string Slope
        {
            get;set;
        }

        public string Efficiency
        {
            get;set;
        }

        #endregion

    }
}

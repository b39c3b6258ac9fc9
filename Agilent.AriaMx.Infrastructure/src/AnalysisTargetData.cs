/*
 * Keeps a collection of target information rows as a private property.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class AnalysisTargetData
    {
        #region Private Members

        private System.Collections.ObjectModel.ObservableCollection<ITargetInfoRowItem> TargetInfoRowCollection { get; set; }

        #endregion
    }
}

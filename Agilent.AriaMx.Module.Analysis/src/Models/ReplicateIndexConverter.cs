/*
 * Formats the replicate cell of a multi-binding: values[0] is the replicate number, values[1] is
 * fallback text, and an AnalysisCriteria held by an ObjectDataProvider parameter decides what
 * replaces an unassigned replicate, which is represented as -1.
 */
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Localization;
using System;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.Analysis.Models
{
    /// <summary>
    /// Converter returns "Replicate Index" or "Well Number"
    /// </summary>
    public class ReplicateIndexConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or empty values array is treated as replicate -1; otherwise values[0] is
            // converted to Int32 before it becomes text.
            string repVal = (values == null || values.Length <= 0) ? (-1).ToString() : System.Convert.ToInt32(values[0]).ToString();
            var objDataProvider = parameter as ObjectDataProvider;
            if (objDataProvider == null)
            {
                return repVal;
            }

            var data = objDataProvider.ObjectInstance as AnalysisCriteria;
            string wellValue = (values != null && values.Length >= 2) ? values[1].ToString() : string.Empty;
            if (data != null)
            {
                if (data.UseReplicates)
                {
                    // With replicates in use, an unassigned replicate shows the second bound
                    // value; for example, values {-1, "A1"} give "A1".
                    repVal = repVal == (-1).ToString() ? wellValue : repVal.ToString();
                }
                else
                {
                    // Without replicates, -1 is shown as the localized three-dash placeholder.
                    repVal = (repVal == (-1).ToString())
                        ? LocalizationManager.ThreeDash
                        : repVal;
                }
            }
            return repVal;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not supported");
        }

        #endregion
    }
}

/*
 * Carries one progress update: a value, optional text, and flags for showing progress and hiding
 * the percentage bar.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class ProgressData
    {
        /// <summary>
        /// ShowProgress defaults to true; only the constructors taking a bool can set it false.
        /// </summary>
        public ProgressData()
        {
            ShowProgress = true;
        }

        public ProgressData(double value):this()
        {
            Value = value;
        }

        public ProgressData(bool showProgress)
        {
            ShowProgress = showProgress;
        }

        public ProgressData(double value, bool showProgress)
        {
            Value = value;
            ShowProgress = showProgress;
        }

        public bool ShowProgress { get; set; }

        public string Text { get; set; }

        public double Value { get; set; }

        public bool HideProgressPercentageBar { get; set; }

    }
}

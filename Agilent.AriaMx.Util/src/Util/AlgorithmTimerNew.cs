using System.Diagnostics;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// Class for algorithm benchmarking.
    ///
    /// Preferred over AlgorithmTimer for smaller blocks
    /// with higher accuracy for executed time.  New code
    /// should use this version.  We will use Stopwatch.StartNew()
    /// as it is safe for multiple thread usage.
    /// </summary>
    public class AlgorithmTimerNew
    {
        /// <summary>
        /// Label for string version of timer output.
        /// </summary>
        private readonly string label;

        /// <summary>
        /// Stopwatch used for timing.
        /// </summary>
        private Stopwatch stopwatch;

        /// <summary>
        /// Construct with label = string.Empty.
        ///
        /// The stopwatch starts at construction.
        /// </summary>
        public AlgorithmTimerNew()
        {
            label = string.Empty;
            stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Construct with specified label.
        ///
        /// The stopwatch starts at construction.
        /// </summary>
        /// <param name="label">Text label for timer.</param>
        public AlgorithmTimerNew(string label)
        {
            this.label = label;
            stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Returns the milliseconds that have elapsed True milliseconds values are returned.
        /// </summary>
        /// <returns>Milliseconds since construction.</returns>
        public long GetExecutionTimeInMilliseconds()
        {
            // Whole milliseconds from the stopwatch started at construction; it is never stopped,
            // so repeated calls keep growing.
            return stopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Returns the seconds that have elapsed.  Seconds are returned as the
        /// fractional value of the milliseconds that have elapsed.
        /// </summary>
        /// <returns>Seconds since construction.</returns>
        public double GetExecutionTimeInSeconds()
        {
            // Seconds keep only millisecond resolution: 1234 ms gives 1.234.
            return GetExecutionTimeInMilliseconds() / 1000.0;
        }

        /// <summary>
        /// Returns a string representation of seconds.
        /// </summary>
        /// <returns>Seconds as a string.</returns>
        public string GetExecutionTimeInSecondsText()
        {
            double seconds = GetExecutionTimeInSeconds();
            // The label is prefixed without a separator, so a label "Fit:" gives "Fit:1.23
            // seconds".
            return label + seconds.ToString("0.00") + " seconds";
        }

        /// <summary>
        /// Returns a string representation of milliseconds.
        /// </summary>
        /// <returns>Milliseconds as a string.</returns>
        public string GetExecutionTimeInMilliSecondsText()
        {
            // Millisecond counts are whole numbers, so the two decimals are always ".00", as in
            // "1234.00 milliseconds".
            double milliseconds = GetExecutionTimeInMilliseconds();
            return label + milliseconds.ToString("0.00") + " milliseconds";
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;

using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.AuditTrail
{
    /// <summary>
    /// Helper class to format log message
    /// </summary>
    public class LogRecordFormatter
    {
        /// <summary>
        /// Records are cut at exactly this many characters, even in the middle of an entry or a
        /// delimiter.
        /// </summary>
        private const int DB_RECORD_SIZE = 512;

        /// <summary>
        /// The delimiter written after each entry; RemoveDelimitersFromLog splits on the same
        /// string.
        /// </summary>
        private static string s_logDelimiter = Environment.NewLine;

        /// <summary>
        /// Moved this logic to formatter class plugin which should be in module, not not in File Services(which is the main storage) 
        /// to create delimiter string each record to avoid chopping data in query expression.
        /// </summary>
        /// <param name="inputList"></param>
        public static List<string> CreateDelimitedLogRecord(List<string> inputList)
        {
            // Joins the records with the delimiter and splits the result into blocks of DB_RECORD_SIZE characters.

            var result = new List<string>();

            // Every entry is followed by the delimiter, including the last one, so an empty entry
            // still produces a delimiter.
            var tempString = new StringBuilder();

            foreach (var item in inputList)
            {
                tempString.Append(item);
                tempString.Append(s_logDelimiter);
            }

            // Number of Complete Text Blocks Each of size DB_RECORD_SIZE.
            var numOfRows = tempString.Length / DB_RECORD_SIZE;

            // Number of bytes remaining for which Text Block is not complete
            var remnants = tempString.Length % DB_RECORD_SIZE;
            // A partial final block counts as one more row; for example 1100 characters give 2
            // full rows of 512 and a third row of 76.
            numOfRows += remnants == 0 ? 0 : 1;

            int numBytes = 0;
            // An empty input list gives length 0 and therefore an empty result.
            for (var i = 0; i < numOfRows; i++)
            {
                numBytes = tempString.Length < DB_RECORD_SIZE ? tempString.Length : DB_RECORD_SIZE;
                result.Add(tempString.ToString(0, numBytes).ToString());
                // Removes the chunk from the front so that the next pass starts at index 0 again.
                tempString = tempString.Remove(0, numBytes);

            }

            return result;
        }

        /// <summary>
        /// Removes display delimiter from input list and returns the list of LogResult objects
        /// </summary>
        /// <param name="inputList">The input list which contains the audit trail information.</param>
        /// <returns>The output list of LogResult objects.</returns>
        public static List<LogResult> RemoveDelimitersFromLog(List<LogResult> inputList, HierarchicalDataInfo<ExperimentDataInfo> snapshot,
                                                            string userName, string fullUserName)
        {
            // Descriptions are joined in list order before splitting, so the records must arrive
            // in the order they were stored or entries cut across blocks will be rejoined wrongly.
            StringBuilder tempDescription = new StringBuilder();
            var result = new List<LogResult>();
            foreach (var item in inputList)
            {
                tempDescription.Append(item.Description);
            }

            // Split the descriptions using display delimiter
            string[] descriptions = tempDescription.ToString().Split(new string[] {s_logDelimiter}, StringSplitOptions.None);
            for (int i = 0; i < descriptions.Length; i++)
            {
                // Skips the empty piece left after the trailing delimiter and any empty entries.
                if (!string.IsNullOrEmpty(descriptions[i]))
                {
                    // Every entry gets the same timestamp and user as the snapshot, because
                    // per-entry times are not stored.
                    result.Add(new LogResult()
                    {
                        Description = descriptions[i],
                        Timestamp = snapshot.Data.ComplianceExperimentInfo.Date,
                        Username = userName,
                        UserFullName = fullUserName
                    });
                }
            }

            return result;
        }
    }
}

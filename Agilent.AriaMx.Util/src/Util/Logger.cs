using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Agilent.AriaMx.Util
{
    public static class Logger
    {
        /// <summary>
        /// Source
        /// </summary>
        private const string ARIA_MX = "AriaMx";

        /// <summary>
        /// Log
        /// </summary>
        private const string ARIA_MX_LOGS = "AriaMx Logs";

        /// <summary>
        /// Log file name
        /// </summary>
        private const string LOG_FILENAME = "Eventlog.txt";

        /// <summary>
        /// Max log size
        /// </summary>
        private const int LOG_MAX_SIZE = 1024*1024; //1 mb

        /// <summary>
        /// Sets up the eventlog with AriaMx source
        /// </summary>
        static Logger()
        {
            // Creating an event source needs administrative rights; without them the source is
            // left unregistered and the other Logger methods still load.
            try
            {
                if (!EventLog.SourceExists(ARIA_MX))
                {
                    EventLog.CreateEventSource(ARIA_MX, ARIA_MX_LOGS);
                    var aEventLog = new EventLog {Source = ARIA_MX};
                    // When the log is full, old entries are overwritten, keeping at least 7 days.
                    aEventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Logs an exception.  
        /// </summary>
        /// <param name="e">Exception to log.</param>
        public static void Log(Exception e)
        {
            // A null exception is ignored and nothing is written.
            if (e != null)
            {
                //Write to trace
                Trace.WriteLine(e.ToString());

                //Write to events; an unregistered source (see the static constructor) leaves only the trace
                try
                {
                    EventLog.WriteEntry(ARIA_MX, e.ToString(), EventLogEntryType.Error);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public static void Log(string message)
        {
            var formattedMessage = string.Format("{0} : {1}", "Information", message);
            Trace.WriteLine(formattedMessage);
            // Opens the log by name with the same source and closes it after each message.
            var aEventLog = new EventLog(ARIA_MX_LOGS) {Source = ARIA_MX};
            try
            {
                aEventLog.WriteEntry(formattedMessage, EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            aEventLog.Close();
        }

        /// <summary>
        /// Logs messages to a log file in the user's documents folder
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void LogToFile(string message)
        {
            var currentTime = DateTime.Now;
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LOG_FILENAME);

            //Use stream writer so we can write to a file with different sharing mode 
            using (var fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (TextWriter tw = new StreamWriter(fileStream))
                {
                    // Day, month and year are joined with no separators, so 3 Feb 2024 and 30 Jan
                    // 2024 are hard to tell apart. The last field is milliseconds, padded only to
                    // two digits.
                    tw.WriteLine(string.Format("{0}{1}{2} {3:00}:{4:00}:{5:00}:{6:00} - {7}", currentTime.Day,
                                          currentTime.Month, currentTime.Year,
                                          currentTime.Hour, currentTime.Minute, currentTime.Second,
                                          currentTime.Millisecond, message));
                    tw.Close();
                    tw.Dispose();
                }
                fileStream.Close();
                fileStream.Dispose();
            }
        }
        
        /// <summary>
        /// Write a log message to file
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="message">Message format</param>
        /// <param name="args">Arguments</param>
        private static void LogMessage(string filePath, string message, params object[] args)
        {
            //Use stream writer so we can write to a file with different sharing mode 
            using (var fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (TextWriter tw = new StreamWriter(fileStream))
                {
                    // Format placeholders are applied only when arguments are given, so a bare
                    // message may contain braces.
                    tw.WriteLine(args == null || args.Length == 0 ? message : string.Format(message, args));
                    tw.Close();
                    tw.Dispose();
                }
                fileStream.Close();
                fileStream.Dispose();
            }
        }

        /// <summary>
        /// Write a log message to the file according the log type
        /// </summary>
        /// <param name="category">Category</param>
        /// <param name="message">Message format</param>
        /// <param name="args">Arguments</param>
        private static void LogMessageByCategory(string category, string message, params object[] args)
        {
            try
            {
                // A message containing braces throws FormatException even with no arguments; the
                // catch below logs it to the event log.
                var logInfo = string.Format("{0}|{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffffff"), string.Format(message, args));
                string tempPath = Path.GetTempPath();
                string logPath = Path.Combine(tempPath, @"Agilent AriaMx", string.Format("{0}Log", category));
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }

                // One file per category per day, for example Debug-2024-05-01.txt under the
                // DebugLog folder.
                LogMessage(Path.Combine(logPath, string.Format("{0}-{1}.txt", category, DateTime.Now.ToString("yyyy-MM-dd"))), logInfo);
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }
        }

        /// <summary>
        /// Write a Debug log message to the file
        /// </summary>
        /// <param name="message">Message format</param>
        /// <param name="args">Arguments</param>
        public static void LogDebug(string message, params object[] args)
        {
            LogMessageByCategory("Debug", message, args);
        }

        /// <summary>
        /// Write a TCP log message to the file
        /// </summary>
        /// <param name="message">Message format</param>
        /// <param name="args">Arguments</param>
        public static void LogTcpTrace(string message, params object[] args)
        {
            LogMessageByCategory("TcpTrace", message, args);
        }
        
        /// <summary>
        /// Logs messages to a log file in TEMP
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void LogToTemp(string message)
        {
            try
            {
                var currentTime = DateTime.Now;
                // Relies on GetTempPath ending in a backslash, which it does on Windows.
                var directory = string.Format("{0}Agilent Aria\\TempLog\\", Path.GetTempPath());
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var dirInfo = new DirectoryInfo(directory);
                string oldestFile;

                // Make sure they write below the max allowed amount of files
                var fileArray = dirInfo.GetFiles();
                // Deletes files until fewer than 10 remain, so today's file or a rolled file can
                // be added. The loop does not end if deletion leaves the count unchanged.
                while (fileArray.Length >= 10)
                {
                    // Delete the oldest file
                    oldestFile = GetOldestFile(directory);
                    if (!string.IsNullOrEmpty(oldestFile))
                    {
                        File.Delete(oldestFile);
                    }

                    fileArray = dirInfo.GetFiles();
                }

                var time = currentTime.ToString("yyyy-MM-dd");
                var filePath = string.Format("{0}{1}.txt", directory, time);
                if (File.Exists(filePath))
                {
                    var fileInfo = new FileInfo(filePath);
                    // A file of 1 MB or more is renamed with the time of day, and a fresh file
                    // with the date name is started.
                    if (fileInfo.Length >= LOG_MAX_SIZE)
                    {
                        var newPath = string.Format("{0}{1}_{2}.txt", directory, time, currentTime.ToString("HH-mm-ss"));
                        File.Move(filePath, newPath);
                    }
                }

                //Use stream writer so we can write to a file with different sharing mode 
                using (var fileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (TextWriter tw = new StreamWriter(fileStream))
                    {
                        // Timestamps carry microseconds.
                        tw.WriteLine(string.Format("{0} - {1}", currentTime.ToString("yyyy-MM-dd HH:mm:ss.ffffff"), message));
                        tw.Close();
                        tw.Dispose();
                    }
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Failures go to the event log; the catch keeps file logging from throwing to
                // callers.
                Log(exc.ToString());
            }
        }

        /// <summary>
        /// Removes a string between two chars
        /// </summary>
        /// <param name="s">String</param>
        /// <param name="begin">First char</param>
        /// <param name="end">Second char</param>
        /// <returns>String</returns>
        public static string RemoveBetween(string s, char begin, char end)
        {
            // Both characters are escaped with a backslash, and the lazy match removes the
            // shortest span: "a(b)c(d)" with '(' and ')' gives "ac".
            var regex = new Regex(string.Format("\\{0}.*?\\{1}", begin, end));
            return regex.Replace(s, string.Empty);
        }

        /// <summary>
        /// Gets the oldest file within a directory
        /// </summary>
        /// <param name="directory">Directory</param>
        /// <returns>file path</returns>
        public static string GetOldestFile(string directory)
        {
            if (!Directory.Exists(directory))
            {
                // A missing directory throws here rather than returning null, unlike an empty
                // directory.
                throw new ArgumentException(string.Format("Unable to find {0}", directory));
            }

            var dirInfo = new DirectoryInfo(directory);
            var fileArray = dirInfo.GetFiles();
            if (fileArray == null || fileArray.Length == 0)
            {
                return null;
            }

            var oldest = fileArray[0];
            foreach (var file in fileArray)
            {
                // Oldest is judged by last write time, and the first file wins a tie.
                if (file.LastWriteTime < oldest.LastWriteTime)
                {
                    oldest = file;
                }
            }
            return oldest.FullName;
        }
    }
}

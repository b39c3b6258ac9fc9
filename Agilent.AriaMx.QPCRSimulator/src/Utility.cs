    /*
     * Routes simulator diagnostics to the Windows event log through Log and to a text file through
     * WriteToLogFile. The static constructor runs once before first use and chooses the event
     * source that Log writes under, creating one through CreateEventSource when needed. The file
     * writer does not depend on that choice.
     */
    using System;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Agilent.AriaMx.QPCRSimulator
{
   static internal class Utility
   {
      const string logSuffix = " Logs";
      /// <summary>
      /// Source name used by both Log overloads; it is set only by the static constructor.
      /// </summary>
      private static string eventLogName;

      /// <summary>
      /// Static constructor does nothing but initialize
      /// </summary>
      static Utility()
      {
         eventLogName = "QPCRSimulator";
         try
         {
            // When the source is missing, creation is tried in a separate log named with the '
            // Logs' suffix, then in Application; the source name switches to Application only if
            // both attempts fail.
            if ( !EventLog.SourceExists( eventLogName ) )
            {
               bool bCreated = CreateEventSource( eventLogName, eventLogName + logSuffix );

               if ( !bCreated )
               {
                  bCreated = CreateEventSource( eventLogName, "Application" );
                  if ( !bCreated )
                  {
                     eventLogName = "Application";
                  }
               }
            }
         }
         catch ( Exception )
         {
            // If the existence check throws, Application is used; an exception escaping this catch
            // would make every later use of Utility throw TypeInitializationException.
            eventLogName = "Application";
            EventLog.WriteEntry( eventLogName, "Failed to check existance of event source {0}, use Application event source", EventLogEntryType.Information );
         }
         return;
      }

      /// <summary>
      /// Writes to log file
      /// </summary>
      /// <param name="sMsg"></param>
      public static void WriteToLogFile( string sMsg )
      {
         DateTime dtCurTime = DateTime.Now;

         // Locking on the type serializes appends from threads in this process, and the file is
         // reopened in append mode and closed on every call.
         lock ( typeof( Utility ) )
         {
            TextWriter tw = new StreamWriter( @"C:\simulator_log.txt", true );
            StringBuilder sb = new StringBuilder();

            // Day 5 and month 3 give 0503 followed directly by the year, then
            // hour:minute:second:milliseconds, where a millisecond value of 7 prints as 07, then '
            // - ' and the message.
            sb.AppendFormat
            (
               "{0:00}{1:00}{2} {3:00}:{4:00}:{5:00}:{6:00} - {7}",
               dtCurTime.Day,
               dtCurTime.Month,
               dtCurTime.Year,
               dtCurTime.Hour,
               dtCurTime.Minute,
               dtCurTime.Second,
               dtCurTime.Millisecond,
               sMsg
            );

            tw.WriteLine( sb.ToString() );
            tw.Close();
            tw.Dispose();
            tw = null;
            sb = null;
         }//end of lock

      }

      /// <summary>
      /// Logs the exception to event
      /// </summary>
      /// <param name="e"></param>
      public static void Log( Exception e )
      {
         EventLog.WriteEntry( eventLogName, e.ToString(), EventLogEntryType.Error );
      }

      /// <summary>
      /// Logs the information to event
      /// </summary>
      /// <param name="msg"></param>
      public static void Log( string msg )
      {
         EventLog.WriteEntry( eventLogName, msg, EventLogEntryType.Information );
      }

      /// <summary>
      /// Creates the event source
      /// </summary>
      /// <param name="sourceName"></param>
      /// <param name="rootSourceDir"></param>
      /// <returns></returns>
      static bool CreateEventSource( string sourceName, string rootSourceDir )
      {
         try
         {
            // Any failure here is recorded under the Application source and returned as false, so
            // the constructor can try its next option.
            EventLog.CreateEventSource( sourceName, rootSourceDir );

            // Set the source name for writing log entries.
            var log = new EventLog();
            log.Source = sourceName;
            return true;
         }
         catch ( Exception e )
         {
            string str = string.Format( "Failed to create event source {0} in {1}. Details {2}", sourceName, rootSourceDir, e.ToString() );
            EventLog.WriteEntry( "Application", str, EventLogEntryType.Information );
            return false;
         }
      }
   }
}

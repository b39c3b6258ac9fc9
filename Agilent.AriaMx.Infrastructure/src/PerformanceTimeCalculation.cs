namespace Agilent.AriaMx.Infrastructure
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;

	/// <summary>
	/// Single place to calculate performance time
	/// </summary>
	public static class PerformanceTimeCalculation
	{
		#region Members
		private static Stopwatch m_stopWatch = new Stopwatch();

		private static string currentKey;
		private static List<long> allReadings = new List<long>();
		#endregion

		#region Properties
		/// <summary>
		/// Set/Get performance calculation mode
		/// </summary>
		public static bool InPerformanceCalMode { get; set; }

		/// <summary>
		/// Set/Get Result output path
		/// </summary>
		public static string FileName { get; set; }

		/// <summary>
		/// Set/Get Result output path
		/// </summary>
		public static string ResultPath { get; set; }

		/// <summary>
		/// Set/Get Performance test key which would be used to start/stop calculation
		/// </summary>
		public static string PerformanceTestKey { get; set; }
		#endregion

		#region Public Methods
		/// <summary>
		/// Start performance time calculation, only when the test key matches particular key which would start the calculation
		/// </summary>
		/// <param name="testKey">
		/// Unique key to identify every time calculation
		/// </param>
		public static void StartTimeCollection(string testKey)
		{
			// Only one timing runs at once: a start while the stopwatch is running is ignored.
			// PerformanceTestKey must be set when the mode is on, or Equals throws on null.
			if (InPerformanceCalMode == false ||
				m_stopWatch.IsRunning == true ||
				PerformanceTestKey.Equals(testKey) == false)
			{
				// no need to proceed
				return;
			}

			m_stopWatch.Reset();
			// The first key is kept until CalculateInterval clears it, so later stops must use
			// that same key.
			if (String.IsNullOrEmpty(currentKey))
			{
				// Remember key
				currentKey = testKey;
			}

			m_stopWatch.Start();
		}

		/// <summary>
		/// End performance time calculation, only when the test key matches particular key which would end the calculation
		/// </summary>
		/// <param name="testKey">
		/// Unique key to identify every time calculation
		/// </param>
		public static void StopTimeCollection(string testKey)
		{
			if (InPerformanceCalMode == false ||
				m_stopWatch.IsRunning == false ||
				String.IsNullOrEmpty(testKey) == true ||
				testKey.Equals(currentKey) == false)
			{
				// no need to proceed
				return;
			}

			m_stopWatch.Stop();
			allReadings.Add(m_stopWatch.ElapsedMilliseconds);

			// Write latest result
			// append to existing file
			string newPath = Path.Combine(ResultPath, DateTime.Now.ToString("yyyyMMdd"));
			if (Directory.Exists(newPath) == false)
			{
				// new directory
				Directory.CreateDirectory(newPath);
			}

			// FileName is overwritten with the combined path, so after the first stop it holds a
			// full path and later combines keep that path as it stands.
			var path = Path.Combine(newPath, FileName);
			FileName = path;
			using (var openStream = new FileStream(FileName, FileMode.Append, FileAccess.Write))
			{
				using (var sw = new StreamWriter(openStream))
				{
					sw.WriteLine(String.Format("Performance Time Reading (ms): {0}", m_stopWatch.ElapsedMilliseconds));
				}

				openStream.Close();
			}
		}

		/// <summary>
		/// Calculate average perforamance readings
		/// </summary>
		public static void CalculateInterval()
		{
			if (InPerformanceCalMode == false ||
				allReadings.Count == 0)
			{
				return;
			}

			long result = 0;
			foreach (var reading in allReadings)
			{
				// Add
				result += reading;
			}

			// Integer division truncates: readings 10, 11 and 12 give 33 / 3 = 11, and 10 and 11
			// give 10.
			result = result / allReadings.Count;
			allReadings.Clear();
			// Clearing the key lets the next start pick a new key for the next batch.
			currentKey = String.Empty;

			// Write latest result
			// append to existing file
			if (String.IsNullOrEmpty(FileName) == false)
			{
				using (var openStream = new FileStream(FileName, FileMode.Append, FileAccess.Write))
				{
					using (var sw = new StreamWriter(openStream))
					{
						sw.WriteLine(String.Format("Average Performance time (ms): {0}", result));
					}

					openStream.Close();
				}
			}
		}
		#endregion
	}
}

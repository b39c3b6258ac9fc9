namespace Agilent.AriaMx.Infrastructure
{
	using Agilent.AriaMx.Localization;

	/// <summary>
	/// Parse time spans in seconds up to days.
	/// </summary>
	public class TimeParser
	{
		#region Members
		public static string s_minute = LocalizationManager.GetLocalizedString("Minute");
		public static string s_second = LocalizationManager.GetLocalizedString("Second");
		public static string s_hour = LocalizationManager.GetLocalizedString("Hour");
		public static string s_hours = LocalizationManager.GetLocalizedString("Hours");

		#endregion

		/// <summary>
		/// Method to parse time, which is in seconds to hours and minutes.
		/// </summary>
		/// <param name="timeInSeconds">Time in seconds</param>
		/// <returns>Time in hours and minutes.</returns>
		public static string Parse(int timeInSeconds)
		{
			// Integer division splits the total, e.g. 3725 seconds gives 1 hour, 2 minutes and 5
			// seconds.
			int hours = timeInSeconds / 3600;
			timeInSeconds = timeInSeconds - (hours * 3600);
			int minutes = timeInSeconds / 60;
			timeInSeconds = timeInSeconds - (minutes * 60);

			string result;
			// Singular and plural exist only for hours; minutes and seconds always use the single
			// form.
			if (hours > 0)
			{
				// hours, minutes, and seconds are set
				result = hours == 1 ?
					string.Format("{0} {1} {2} {3} {4} {5}", hours, s_hour, minutes, s_minute, timeInSeconds, s_second) :
					string.Format("{0} {1} {2} {3} {4} {5}", hours, s_hours, minutes, s_minute, timeInSeconds, s_second);
			}
			else if (minutes > 0)
			{
				result = string.Format("{0} {1} {2} {3}", minutes, s_minute, timeInSeconds, s_second);
			}
			else
			{
				result = string.Format("{0} {1}", timeInSeconds, s_second);
			}

			return result;
		}
	}
}

namespace Agilent.AriaMx.Infrastructure
{
	/// <summary>
	/// Sent configuration
	/// </summary>
	public class SendConfigInfo
	{
		/// <summary>
		/// Instrument IP address
		/// </summary>
		public string InstrumentIPAddress { get; set; }

		/// <summary>
		/// Started send configuration to instrument
		/// </summary>
		public bool IsStartSendConfiguration { get; set; }

		/// <summary>
		/// Error sending configuration to instrument
		/// </summary>
		public bool ErrorSendConfiguration { get; set; }
	}
}

/*
 * Checks typed IPv4 text and returns a localized error message, or an empty string when it is
 * valid.
 */
using System.Net;
using System.Windows.Controls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Communication
{
	public static class IPAddressValidationRule
	{
		public static string Validate(string enteredText)
		{
			IPAddress address;

			var errorString = string.Empty;

			if (string.IsNullOrEmpty(enteredText))
				return LocalizationManager.GetLocalizedString("PleaseEnterIPAddress");

			var octets = enteredText.Split('.');
			if (octets.Length != 4)
				return LocalizationManager.GetLocalizedString("IPAddress_FourOctets");
            
			foreach (var octet in octets)
			{
				int result;
				// An empty octet, as in "10..0.1", fails parsing and gets the octet message.
				if (!int.TryParse(octet, out result))
				{
					return LocalizationManager.GetLocalizedString("IPAddress_numberoctets");
				}
				if (result < 0 || result > 255)
				{
					return LocalizationManager.GetLocalizedString("IPAddress_numberoctets");
				}
			}
			// A last parse by IPAddress catches any text the octet checks let through.
			if (!IPAddress.TryParse(enteredText, out address))
				return LocalizationManager.GetLocalizedString("IPAddress_FourOctets");

			return errorString;
		}
	}
}

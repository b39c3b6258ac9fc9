/*
 * Edits the discovery-port list held in user configuration. The constructor loads the stored
 * DiscoveryPortConfiguration, or builds a default with port 60710 in use. List exposes that
 * collection for adding and removing entries, and SavePortNumbers writes it back. While the
 * instrument socket reports a connection, saving first checks that each in-use port from
 * InstrumentPorts.GetInstrumentPorts() is still in use in List. It asks through ShowMessageBoxFunc
 * before one is dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Communication
{
	public class DiscoveryPortViewModel : NotificationObject, ICleanable
	{
		IUserConfigStorage m_userConfigManager;
		DiscoveryPortConfiguration m_discoveryPortConfiguration;

		public DiscoveryPortViewModel()
		{
			m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();

			m_discoveryPortConfiguration = m_userConfigManager.LoadConfig<DiscoveryPortConfiguration>();

			//Default
			if(m_discoveryPortConfiguration == null)
			{
				m_discoveryPortConfiguration = new DiscoveryPortConfiguration();
				m_discoveryPortConfiguration.DiscoveryPortList = new ObservableCollection<InstrumentPortPreference>();
				m_discoveryPortConfiguration.DiscoveryPortList.Add(new InstrumentPortPreference { Name = "DefaultPortNumber", DiscoveryPort = "60710", Use = true });
			}
		}

		public ObservableCollection<InstrumentPortPreference> List
		{
			get { return m_discoveryPortConfiguration.DiscoveryPortList; }
		}

		/// <summary>
		/// Must be set before saving while connected, because SavePortNumbers calls it to confirm
		/// dropping a port.
		/// </summary>
		public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

		public void CleanUp()
		{
		}

		public void AddPort()
		{
			// Candidate numbers start at 49152 plus the current entry count.
			var newDiscPort = GetNewPortNumber(List.Count);

			// The name is the current local time text, so each added entry gets a distinct label
			// unless two are added within the same second.
			string keystr = DateTime.Now.ToString();
			InstrumentPortPreference itemData = new InstrumentPortPreference{ Use = true, Name = keystr, DiscoveryPort = newDiscPort };
			List.Add(itemData);
		}

		public void DeletePort(int index)
		{
			List.RemoveAt(index);
		}

		/// <summary>
		/// Tries 49152+Count and steps up past numbers already in List. Example: with entries
		/// 60710, 49155 and 49156 and Count 3, 49155 and 49156 are taken, so 49157 is returned.
		/// Anything reaching 65535 returns "65535" without a duplicate check.
		/// </summary>
		string GetNewPortNumber(int Count)
		{
			if (Count + 49152 >= 65535)
				return "65535";
			var portNum = (Count + 49152).ToString() ;

			foreach (var item in List)
			{
				if (portNum == item.DiscoveryPort)
				{
					return GetNewPortNumber(Count + 1);
				}
			}

			return portNum;
		}

		public void SavePortNumbers()
		{
			// Search for used port number if Instrument is connected.
			InstrumentSocket instrumentService = InstrumentSocket.GetInstrumentSocket();
			if (instrumentService.Connected == InstrumentState.Yes)
			{
				// Each port of the saved configuration that is in use is looked for among the
				// edited ports in List.
				foreach (InstrumentPortPreference item in InstrumentPorts.GetInstrumentPorts())
				{
					// Ports are compared as integers, so Convert.ToInt32 throws on non-numeric
					// text, and "049152" matches 49152.
					int currNum = Convert.ToInt32(item.DiscoveryPort);
					if (item.Use)
					{
						bool inUse = false;
						foreach (InstrumentPortPreference portItem in List)
						{
							int comNum = Convert.ToInt32(portItem.DiscoveryPort);
							if (currNum == comNum && portItem.Use)
							{ 
								inUse = true;
								break;
							}
						}
						if (!inUse)
						{
							MessageBoxCustomResult msgRes = ShowMessageBoxFunc(LocalizationManager.UsedPortWarning, LocalizationManager.DiscoveryPort, MessageBoxCustomButton.YesNo,MessageBoxCustomIcon.Warning);
							// Any answer but No stops checking the remaining ports and saves; No
							// returns without saving.
							if (msgRes != MessageBoxCustomResult.No)
								break;
							else
								return;
						}

					}
				}
			}

			m_discoveryPortConfiguration.DiscoveryPortList = List;
			m_userConfigManager.SaveConfig(m_discoveryPortConfiguration);
		}
	}
}

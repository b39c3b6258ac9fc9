/*
 * Drives a dialog that adds an instrument by IP address. Initialize must run first: it supplies
 * the socket service, the current instrument list and a key, and builds AddCommand. AddInstrument
 * rejects the host's own IPv4 address, invalid addresses and addresses already in the list.
 * Otherwise it starts a timer and a connection attempt, and two paths then race. A
 * ConnectStatusChanged event reporting this address as connected closes the dialog through Close.
 * The timer callback, due after 5 seconds, shows "not found" unless the connected flag was set,
 * and re-enables input. DisposeViewModel unhooks the event, drops an unfinished connection and
 * disposes the timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Communication
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class AddInstrumentViewModel : NotificationObject, ICleanable
	{
		/// <summary>
		/// Port used both to connect to the instrument and to disconnect from it.
		/// </summary>
		private const ushort DEFAULT_TCP_PORT = 52604;
		private string m_ipAddress;
		private string m_message;
		private string m_instrumentName;
		private string m_defaultIPAddressWatermark;
		/// <summary>
		/// Reset at the start of each AddInstrument and set only by the status handler once the
		/// socket reports Yes for this address; the timer callback reads it to choose between
		/// silence and the not-found error.
		/// </summary>
		private bool m_isConnected;
		private bool m_isError;
		private bool m_isShowMessage;
		private bool m_isShowInstrumentExistsMessage;
		private bool m_isEnableAdd;
		private bool m_isIPAddressEditable;
		/// <summary>
		/// Created by each AddInstrument call that passes every check; disposed in
		/// Timer_CheckStatus, and disposed and cleared in DisposeViewModel.
		/// </summary>
		private Timer m_stateTimer;
		private ISocketService m_instrumentSocket;
		private ObservableCollection<InstrumentData> m_currentInstrumentList;

		/// <summary>
		/// Initializes a new instance of the AddInstrumentViewModel class.
		/// </summary>
		public AddInstrumentViewModel()
		{
			// Add starts enabled and the address editable; AddInstrument turns both off while
			// searching and the timer callback turns them back on.
			IsEnabledAddInstrument = true;
			IsIPAddressEditable = true;
			DefaultIPAddressWatermark = LocalizationManager.GetLocalizedString("IPAddress");
		}

		public string Key { get; private set; }

		/// <summary>
		/// Close calls this right after DisposeViewModel once the instrument connects, with no null
		/// check, so it must be set before a connection can succeed.
		/// </summary>
		public Func<string> CloseAddInstrumentDialog { get; set; }

		public ICommand AddCommand { get; private set; }

		/// <summary>
		/// Also serves as AddCommand's CanExecute, which is why the timer callback asks the command
		/// manager to requery after re-enabling it.
		/// </summary>
		public bool IsEnabledAddInstrument
		{
			get
			{
				return m_isEnableAdd;
			}
			set
			{
				if (m_isEnableAdd == value)
				{
					return;
				}
				m_isEnableAdd = value;

				RaisePropertyChanged(() => IsEnabledAddInstrument);
			}
		}

		public string IPAddress
		{
			get
			{
				return m_ipAddress;
			}
			set
			{
				if (m_ipAddress == value)
				{
					return;
				}
				m_ipAddress = value;

				RaisePropertyChanged(() => IPAddress);

				// Emptying the address box hides any error, duplicate or searching message.
				if (string.IsNullOrEmpty(m_ipAddress))
				{
					ResetMessage();
				}
			}
		}

		public string Message
		{
			get
			{
				return m_message;
			}
			set
			{
				if (m_message == value)
				{
					return;
				}
				m_message = value;

				RaisePropertyChanged(() => Message);
			}
		}

		public string InstrumentName
		{
			get
			{
				return m_instrumentName;
			}
			set
			{
				if (m_instrumentName == value)
				{
					return;
				}
				m_instrumentName = value;

				RaisePropertyChanged(() => InstrumentName);
			}
		}

		public bool IsError
		{
			get
			{
				return m_isError;
			}
			set
			{
				if (m_isError == value)
				{
					return;
				}
				m_isError = value;

				RaisePropertyChanged(() => IsError);
			}
		}

		public bool IsShowMessage
		{
			get
			{
				return m_isShowMessage;
			}
			set
			{
				if (m_isShowMessage == value)
				{
					return;
				}
				m_isShowMessage = value;

				RaisePropertyChanged(() => IsShowMessage);
			}
		}

		public bool IsShowInstrumentExistsMessage
		{
			get
			{
				return m_isShowInstrumentExistsMessage;
			}
			set
			{
				if (m_isShowInstrumentExistsMessage == value)
				{
					return;
				}
				m_isShowInstrumentExistsMessage = value;

				RaisePropertyChanged(() => IsShowInstrumentExistsMessage);
			}
		}

		public string DefaultIPAddressWatermark
		{
			get
			{
				return m_defaultIPAddressWatermark;
			}
			set
			{
				if (m_defaultIPAddressWatermark == value)
				{
					return;
				}
				m_defaultIPAddressWatermark = value;

				RaisePropertyChanged(() => DefaultIPAddressWatermark);
			}
		}

		public bool IsIPAddressEditable
		{
			get
			{
				return m_isIPAddressEditable;
			}
			set
			{
				if (m_isIPAddressEditable == value)
				{
					return;
				}
				m_isIPAddressEditable = value;

				RaisePropertyChanged(() => IsIPAddressEditable);
			}
		}

		/// <summary>
		/// Must run before AddCommand is used, since the command is created here; with a null
		/// socket service no event is hooked and ConnectToInstrument does nothing.
		/// </summary>
		public void Initialize(ISocketService instrumentSocketService, ObservableCollection<InstrumentData> instrumentList, string key)
		{
			Key = key;
			m_currentInstrumentList = instrumentList;
			m_instrumentSocket = instrumentSocketService;
			if (m_instrumentSocket != null)
			{
				m_instrumentSocket.ConnectStatusChanged += m_instrumentSocket_ConnectStatusChanged;
			}
			InitializeCommand();
		}

		public void AddInstrument()
		{
			m_isConnected = false;

			Message = string.Empty;
			IsShowInstrumentExistsMessage = false;

			//Check if the IP address is the host's, if so tell the user
			var host = Dns.GetHostEntry(Dns.GetHostName());
			var ipHost = "";
			foreach (var ipItem in host.AddressList)
			{
				if (ipItem.AddressFamily.ToString() == "InterNetwork")
				{
					ipHost = ipItem.ToString();
				}
			}
			if (ipHost.Equals(IPAddress))
			{
				IsShowMessage = true;
				IsError = true;
				Message = "IP address conflicting with host IP address";
				return;
			}

			// An empty result means the address is valid; anything else is the localized reason
			// shown to the user.
			var validationMessage = IPAddressValidationRule.Validate(IPAddress);

			if (!string.IsNullOrEmpty(validationMessage))
			{
				IsShowMessage = true;
				IsError = true;
				Message = validationMessage;
				return;
			}

			// A non-null name means the address is already listed, so the dedicated duplicate
			// message replaces the general one.
			InstrumentName = CheckInstrumentExistance();

            if (!string.IsNullOrEmpty(InstrumentName))
            {
                IsShowMessage = false;
                IsShowInstrumentExistsMessage = true;
                return;
            }

			TimerCallback timerCallBack = Timer_CheckStatus;
			// The state object is this, never null, so the callback's null guard passes; the
			// 5-second due time bounds how long the search is shown.
			m_stateTimer = new Timer(timerCallBack, this, 5000, 5000);

			ConnectToInstrument();

			IsError = false;
			IsShowMessage = true;
			IsEnabledAddInstrument = false;
			IsIPAddressEditable = false;
			Message = LocalizationManager.GetLocalizedString("SearchingInstrument");
		}

		public void DisposeViewModel()
		{
			if (m_instrumentSocket != null)
			{
				m_instrumentSocket.ConnectStatusChanged -= m_instrumentSocket_ConnectStatusChanged;
				// A connection not fully established is torn down, while one in state Yes is kept,
				// so closing after a successful add leaves the instrument connected.
				if (!string.IsNullOrEmpty(IPAddress) && m_instrumentSocket.IsConnected(IPAddress) != InstrumentState.Yes)
				{
					m_instrumentSocket.DisconnectFromSocket(IPAddress, DEFAULT_TCP_PORT, false, true);
				}

				m_instrumentSocket = null;
			}

			if (m_stateTimer != null)
			{
				m_stateTimer.Dispose();
				m_stateTimer = null;
			}
		}

		private void InitializeCommand()
		{
			AddCommand = new RelayCommand(n => AddInstrument(), n => IsEnabledAddInstrument);
		}

		private void ConnectToInstrument()
		{
			if (m_instrumentSocket == null)
			{
				return;
			}

			var connectState = m_instrumentSocket.IsConnected(IPAddress);

			// If the user sends a new request and this current module is already connecting, we don't need to request receiving status again.
			if (connectState != InstrumentState.Pending)
			{
				m_instrumentSocket.ConnectToSocket(IPAddress, DEFAULT_TCP_PORT, false);
			}
		}

		private string CheckInstrumentExistance()
		{
			string name = null;

			// Exact string comparison; the first matching entry's name is returned.
			foreach (InstrumentData data in m_currentInstrumentList)
			{
				if (data.IPAddress == IPAddress)
				{
					name = data.Name;
					break;
				}
			}

			return name;
		}

		/// <summary>
		/// Disposing first unhooks the status event and stops the timer before the dialog goes
		/// away.
		/// </summary>
		private void Close()
		{
			DisposeViewModel();
			CloseAddInstrumentDialog();
		}

		private void ResetMessage()
		{
			IsError = false;
			IsShowMessage = false;
			IsShowInstrumentExistsMessage = false;
			Message = string.Empty;
		}

		private void m_instrumentSocket_ConnectStatusChanged(object sender, ConnectStatusEventArgs e)
		{
			// The status event can arrive off the UI thread, so the work is posted to the
			// dispatcher; the null check covers DisposeViewModel running before the posted action.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (m_instrumentSocket == null)
				{
					return;
				}
				// Events for other addresses are ignored, and the state is queried again rather
				// than read from the event.
				if (e.ServerIPAddress == IPAddress)
				{
					var connectState = m_instrumentSocket.IsConnected(IPAddress);
					if (connectState == InstrumentState.Yes)
					{
						m_isConnected = true;
						Close();
					}
				}
			}));
		}

		private void Timer_CheckStatus(object e)
		{
			if (e == null)
			{
				return;
			}
			// Runs on a timer thread 5 seconds after the search started; without a confirmed
			// connection by then, the search is reported as failed.
			if (!m_isConnected)
			{
				IsShowMessage = true;
				IsError = true;
				Message = LocalizationManager.GetLocalizedString("UnableToFindInstrument");
			}

			// A local copy keeps a concurrent DisposeViewModel, which clears the field, from
			// nulling it between the check and Dispose.
			var stateTimer = m_stateTimer;
			if (stateTimer != null)
			{
				stateTimer.Dispose();
			}
			IsEnabledAddInstrument = true;
			IsIPAddressEditable = true;
			// The requery is posted to the UI thread so the Add button re-evaluates
			// IsEnabledAddInstrument.
			Application.Current.Dispatcher.BeginInvoke(new Action(() => CommandManager.InvalidateRequerySuggested()));
		}

		/// <summary>
		/// ICleanable entry point; it does the same teardown as DisposeViewModel.
		/// </summary>
		public void CleanUp()
		{
			DisposeViewModel();
		}
	}
}

using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication
{
    public class StatusConfirmationResponse : IStatusConfirmationResponse
    {
        #region Variable Declaration

        private string _serverIPAddress;
        private bool _release;
        private bool _success;

        #endregion Variable Declaration

        #region Pulic Members

        /// <summary>
        /// Holds the instrument's answer to a status confirmation request. All values are fixed at
        /// construction.
        /// </summary>
        public StatusConfirmationResponse(string serverIPAddress, bool release, bool success)
        {
            _serverIPAddress = serverIPAddress;
            _release = release;
            _success = success;
        }
        #endregion Pulic Members

        #region Interface Implementation

        /// <summary>
        /// Gets the server IP address.
        /// </summary>
        /// <value>
        /// The server IP address.
        /// </value>
        public string ServerIPAddress
        {
            get { return _serverIPAddress; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IStatusConfirmationResponse"/> is release.
        /// </summary>
        /// <value>
        ///   <c>true</c> if release; otherwise, <c>false</c>.
        /// </value>
        public bool Release
        {
            get { return _release; }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="IStatusConfirmationResponse"/> is success.
        /// </summary>
        /// <value>
        ///   <c>true</c> if success; otherwise, <c>false</c>.
        /// </value>
        public bool Success
        {
            get { return _success; }
        }
        #endregion Interface Implementation
    }
}

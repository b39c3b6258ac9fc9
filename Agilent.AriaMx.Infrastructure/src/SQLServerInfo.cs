namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Configuration information for SQL Server.
    /// </summary>
    public class SQLServerInfo
    {
        /// <summary>
        /// Name of the server.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// The instance name.
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// The combined <see cref="ServerName"/> and <see cref="InstanceName"/>.
        /// </summary>
        public string ServerInstance
        {
            // Without an instance name this is just the server, such as "LAB01"; otherwise it is
            // "LAB01\SQLEXPRESS".
            get
            {
                if (string.IsNullOrEmpty(InstanceName))
                {
                    return ServerName;
                }

                return ServerName + "\\" + InstanceName;
            }
        }

        /// <summary>
        /// Creates the <see cref="SQLServerInfo"/> from the specified serverInstance string.
        /// </summary>
        public static SQLServerInfo CreateSQLServerInfo(string serverInstance)
        {
            // Returns null for null or empty input instead of an empty object.
            if (string.IsNullOrEmpty(serverInstance))
            {
                return null;
            }

            string[] data = serverInstance.Split('\\');

            var info = new SQLServerInfo();

            if (data.Length > 0)
            {
                info.ServerName = data[0];
            }

            // The instance is read only when there is exactly one backslash. "A\B\C" keeps server
            // "A" with no instance, and "A\" gives an empty instance, which ServerInstance treats
            // the same as none.
            if (data.Length == 2)
            {
                info.InstanceName = data[1];
            }

            return info;
        }
    }
}

using System;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Marker interface denoting that this handles the User Config storage
    /// </summary>
    public interface IUserConfigStorage
    {  
        /// <summary>
        /// Saves the Configuration.
        /// </summary>
        void SaveConfig<T>(T Object);

        /// <summary>
        /// Loads the Configuration.
        /// </summary>
        T LoadConfig<T>();  
    }
}

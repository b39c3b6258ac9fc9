using System; 

namespace Agilent.AriaMx.Model.PlateRunData 
{
	/// <summary>
	/// Notification that the instrument data of an experiment is cleared.
	/// </summary>
	 public  class InstrumentDataClearNotification : EventArgs 
	{   
         /// <summary>
        /// Gets or sets the current experimen key.
        /// </summary>
        /// <value>
        /// The current experimen key.
        /// </value>
        public string CurrentExperimenKey { get; set; } 
    }
}

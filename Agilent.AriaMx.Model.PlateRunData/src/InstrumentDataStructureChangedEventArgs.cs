using System; 

namespace Agilent.AriaMx.Model.PlateRunData 
{
	/// <summary>
	/// Provides data for a change of the instrument data structure.
	/// </summary>
	public class InstrumentDataStructureChangedEventArgs : EventArgs 
	{   
        
    }
}

/*
 * Callback that receives one plate protocol well; the model's SetWells overloads accept it.
 */
namespace Agilent.AriaMx.ModelNew.PlateSetup
{
	public delegate void SetAction(IPlateProtocolWell well);
}

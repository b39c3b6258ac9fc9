/*
 * Declares the plate setup screen model, which exposes its plate protocol, a shallow plate
 * selection and the current screen mode.
 */
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.Plate;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public interface IPlateSetupScreenModel: IMajorScreenModel
    {
        IPlateProtocolModel PlateProtocol { get; }

        ShallowPlateSelectionModel ShallowPlateSelection { get; }

        ScreenMode CurrentScreenMode { get; set; }



    }

    /// <summary>
    /// Design, Edit, QpcrPlateSetup and View take the implicit values 3 through 6 after Wizard = 2.
    /// </summary>
    public enum ScreenMode { Classic = 0, QuickStart = 1, Wizard = 2, Design, Edit, QpcrPlateSetup, View }
}

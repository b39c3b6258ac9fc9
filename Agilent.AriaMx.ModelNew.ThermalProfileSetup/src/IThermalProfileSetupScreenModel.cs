using System;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    /// <summary>
    /// This interface is provided so that the ProtocolSetupImporter
    /// can create CompleteProtocolSetupModel without bringing in
    /// a reference to the CommercialModule project.
    /// </summary>
    public interface IThermalProfileSetupScreenModel : IMajorScreenModel, IDisposable
    {
        #region -- Properties --

        /// <summary>
        /// The root element for the thermal profile setup xml file.
        /// </summary>
        IThermalProfileProtocolModel ThermalProfileProtocol { get; }

        /// <summary>
        /// Specifies if a user-defined segment should be highlighted by the user.
        /// </summary>
        ShallowThermalProfileSelectionModel ShallowThermalProfileSelection { get; }
        
        #endregion
    }
}

using System.Linq;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Sets only the default dye channels for each plate and marks both current and original
    /// protocol info as UserDefined.
    /// </summary>
    public class UserDefinedModelGenerator : ModelGenerator
    {
        /// <summary>
        /// Kept from the constructor. InitializeProtocolInfo always uses UserDefined and does not
        /// read this field.
        /// </summary>
        protected readonly ProtocolType r_experimentType;


        /// <summary>
        /// Initializes a new instance of the <see cref="UserDefinedModelGenerator"/> class.
        /// </summary>
        /// <param name="protocolType">Type of the protocol.</param>
        public UserDefinedModelGenerator(ProtocolType protocolType)
        {
            r_experimentType = protocolType;
        }


        #region private

        /// <summary>
        /// Represent a contract that all sub classes have to initialize different screen's model.
        /// </summary>
        protected override void InitializePlateSetupScreenModel()
        {
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in GetModel())
            {
                // There is no null check, unlike the qualification generator, so a protocol that
                // is not a PlateProtocolModel throws here.
                PlateProtocolModel model = singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol as PlateProtocolModel;

                var dyes = model.AriaMxDyeConfiguration.OpticSet.ToList();

                // Channel i gets the i-th dye in OpticSet order. The false flag differs from the
                // true passed by the qualification generator.
                for (int i = 0; i < dyes.Count; i++)
                {
                    // By design of this class, we always assume the first row is always filled with dyes and by applying same
                    // the same dyes to other rows
                    model.SetDefaultOpticalPath(i, dyes[i], false);
                }
            }
        }


        protected override void InitializeThermalProfileScreenModel()
        {
            // The cast result is not used, so the thermal profile is left as it was.
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in GetModel())
            {
                ThermalProfileProtocolModel thermalProfileProtocolModel =
                    singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol as ThermalProfileProtocolModel;
            }
        }


        /// <summary>
        /// Represent a contract ...
        /// </summary>
        protected override void InitializeRunScreenModel()
        {

        }

        /// <summary>
        /// Represent a contract that the protocol info must be initialized correctly
        /// </summary>
        protected override void InitializeProtocolInfo()
        {
            // Current and original info are built as separate objects so they can change
            // independently.
            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in GetModel())
            {
                var protocolInfo = new ProtocolInfo
                {
                    CurrentProtocolType = ProtocolType.UserDefined,
                    SpecificWellType = SpecificWellType.Unknown
                };

                singlePlateRunScreenSetModel.CurrentProtocolInfo = protocolInfo;

                singlePlateRunScreenSetModel.OriginalProtocolInfo = new ProtocolInfo
                {
                    CurrentProtocolType = ProtocolType.UserDefined,
                    SpecificWellType = SpecificWellType.Unknown
                };
            }
        }

        #endregion
    }
}

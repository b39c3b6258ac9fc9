namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Holds no state and does nothing when constructed.
    /// </summary>
    public class MainExperimentModule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainExperimentModule" /> class.
        /// </summary>
        public MainExperimentModule()
        {
        }
    }
}

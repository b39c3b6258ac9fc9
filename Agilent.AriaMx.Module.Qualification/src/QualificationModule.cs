namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Qualification module
    /// </summary>
    public class QualificationModule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QualificationModule"/> class.
        /// </summary>
        public QualificationModule()
        {
        }
    }
}

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Interface IViewRegionRegistration
    /// </summary>
    public interface IViewRegionRegistration
    {
        /// <summary>
        /// Prism finds regions by this name string, so it must match exactly.
        /// </summary>
        string RegionName { get; }
    }
}

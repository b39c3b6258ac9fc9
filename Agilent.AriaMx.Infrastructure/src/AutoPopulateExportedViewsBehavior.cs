namespace Agilent.AriaMx.Infrastructure
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// Hands out the views exported with <see cref="ViewExportAttribute"/> by the name of the region
    /// they are meant for. It is not shared: each instance imports the views afresh, so a view whose
    /// part is not shared is made anew for each instance, while a shared view stays one instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutoPopulateExportedViewsBehavior
    {
        /// <summary>
        /// Gets or sets the exported views, each with the region it registers for.
        /// </summary>
        [ImportMany]
        public Lazy<object, IViewRegionRegistration>[] RegisteredViews { get; set; }

        /// <summary>
        /// Returns the view registered for a region.
        /// </summary>
        /// <param name="regionName">The region name.</param>
        /// <returns>the view, or null when no view registers for the region</returns>
        public object GetRegisteredView(string regionName)
        {
            Lazy<object, IViewRegionRegistration> view = RegisteredViews.FirstOrDefault(v => v.Metadata.RegionName == regionName);
            return view == null ? null : view.Value;
        }
    }
}

using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// For unit testing only, a chart control with a C1Chart derivative public-facing interface.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class DummyC1Chart
    {
        public DummyC1Chart()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Releases the wrapped chart control's setting and chart references.
        /// </summary>
        public void CleanUp()
        {
            chartControl.CleanUp();
        }
    }
}

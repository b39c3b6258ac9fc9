namespace Agilent.AriaMx.Module.Qualification
{
    public partial class CoverPage : Telerik.Reporting.Report
    {
        /// <summary>
        /// Builds the layout only; the title, software, overall result and table rows start empty
        /// and are filled by the caller.
        /// </summary>
        public CoverPage()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();
        }
    }
}

/*
 * Builds an A4 portrait result page from five full-width text boxes stacked in one detail section:
 * a bold result line, then a bold header and a plain content line for the directory checks, and
 * the same pair for the file checks. The boxes start with empty values, and the test sets their
 * text afterwards.
 */
using Telerik.Reporting;
using Telerik.Reporting.Drawing;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Result page of the software installation verification: the result, then the directory
    /// and the file verifications, stacked top to bottom on an A4 portrait page.
    /// </summary>
    public class SoftwareInstallationQualificationTestReport : Telerik.Reporting.Report
    {
        private Telerik.Reporting.DetailSection detail;
        /// <summary>
        /// These boxes are public so the test can set each Value; their tops are 0.1, 0.6, 0.8, 1.2
        /// and 1.4 inches, and each is 0.2 inches high inside the 1.8-inch section.
        /// </summary>
        public Telerik.Reporting.TextBox resultTextBox;
        public Telerik.Reporting.TextBox directoryVerificationHeaderTextBox;
        public Telerik.Reporting.TextBox directoryVerificationContentTextBox;
        public Telerik.Reporting.TextBox fileVerificationHeaderTextBox;
        public Telerik.Reporting.TextBox fileVerificationContentTextBox;

        /// <summary>
        /// The text boxes start empty and are filled by the test.
        /// </summary>
        public SoftwareInstallationQualificationTestReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lays out the page.
        /// </summary>
        private void InitializeComponent()
        {
            this.Style.Font.Name = "Arial Unicode MS";
            detail = new Telerik.Reporting.DetailSection();
            resultTextBox = CreateTextBox("resultTextBox", 0.1D, 12D, true);
            directoryVerificationHeaderTextBox = CreateTextBox("directoryVerificationHeaderTextBox", 0.6D, 10D, true);
            directoryVerificationContentTextBox = CreateTextBox("directoryVerificationContentTextBox", 0.8D, 8D, false);
            fileVerificationHeaderTextBox = CreateTextBox("fileVerificationHeaderTextBox", 1.2D, 10D, true);
            fileVerificationContentTextBox = CreateTextBox("fileVerificationContentTextBox", 1.4D, 8D, false);
            detail.Height = Unit.Inch(1.8D);
            detail.Name = "detail";
            detail.Items.AddRange(new ReportItemBase[] { resultTextBox, directoryVerificationHeaderTextBox, directoryVerificationContentTextBox, fileVerificationHeaderTextBox, fileVerificationContentTextBox });
            this.Items.AddRange(new ReportItemBase[] { detail });
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins.Bottom = Unit.Inch(0.5D);
            this.PageSettings.Margins.Left = Unit.Inch(0.5D);
            this.PageSettings.Margins.Right = Unit.Inch(0.5D);
            this.PageSettings.Margins.Top = Unit.Inch(0.5D);
            this.PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.Style.BackgroundColor = System.Drawing.Color.White;
            this.Width = Unit.Inch(7.267677307128906D);
        }

        /// <summary>
        /// Makes a full-width, empty text box at the given distance from the top.
        /// </summary>
        private static Telerik.Reporting.TextBox CreateTextBox(string name, double top, double fontSize, bool bold)
        {
            Telerik.Reporting.TextBox textBox = new Telerik.Reporting.TextBox();
            textBox.Name = name;
            textBox.Location = new PointU(Unit.Inch(0D), Unit.Inch(top));
            // The box is as wide as the report, so it spans the printable area: 7.27 inches plus
            // two 0.5-inch margins gives about 8.27 inches, the width of A4.
            textBox.Size = new SizeU(Unit.Inch(7.267677307128906D), Unit.Inch(0.2D));
            textBox.Style.Font.Size = Unit.Point(fontSize);
            textBox.Style.Font.Bold = bold;
            textBox.Value = string.Empty;
            return textBox;
        }
    }
}

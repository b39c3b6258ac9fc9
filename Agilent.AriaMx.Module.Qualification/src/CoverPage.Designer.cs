namespace Agilent.AriaMx.Module.Qualification
{
    partial class CoverPage
    {
        private Telerik.Reporting.DetailSection detail;
        public Telerik.Reporting.TextBox qualificationTextBox;
        public Telerik.Reporting.TextBox validationSummaryTextBox;
        public Telerik.Reporting.TextBox softwareDetailsContentTextBox;
        public Telerik.Reporting.TextBox instrumentInformationTextBox;
        public Telerik.Reporting.TextBox userDetailsContentTextBox;
        public Telerik.Reporting.TextBox softwareDetailsHeaderTextBox;
        public Telerik.Reporting.TextBox instrumentInformationHeaderTextBox;
        public Telerik.Reporting.TextBox userDetailsHeaderTextBox;
        public Telerik.Reporting.TextBox overallResultContentTextBox;
        public Telerik.Reporting.TextBox overallResultHeaderTextBox;
        private Telerik.Reporting.TextBox textBox4;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox textBox9;
        public Telerik.Reporting.TextBox qualificationNameTableColumnHeader;
        public Telerik.Reporting.TextBox qualificationDescriptionTableColumnHeader;
        public Telerik.Reporting.TextBox qualificationStatusTableColumnHeader;
        public Telerik.Reporting.Table qualificationTable;

        private void InitializeComponent()
        {
            this.Style.Font.Name = "Arial Unicode MS";
            Telerik.Reporting.TableGroup tableGroup1 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup2 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup3 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup4 = new Telerik.Reporting.TableGroup();
            this.detail = new Telerik.Reporting.DetailSection();
            this.qualificationTextBox = new Telerik.Reporting.TextBox();
            this.validationSummaryTextBox = new Telerik.Reporting.TextBox();
            this.softwareDetailsContentTextBox = new Telerik.Reporting.TextBox();
            this.instrumentInformationTextBox = new Telerik.Reporting.TextBox();
            this.userDetailsContentTextBox = new Telerik.Reporting.TextBox();
            this.softwareDetailsHeaderTextBox = new Telerik.Reporting.TextBox();
            this.instrumentInformationHeaderTextBox = new Telerik.Reporting.TextBox();
            this.userDetailsHeaderTextBox = new Telerik.Reporting.TextBox();
            this.overallResultContentTextBox = new Telerik.Reporting.TextBox();
            this.overallResultHeaderTextBox = new Telerik.Reporting.TextBox();
            this.qualificationTable = new Telerik.Reporting.Table();
            this.qualificationDescriptionTableColumnHeader = new Telerik.Reporting.TextBox();
            this.textBox4 = new Telerik.Reporting.TextBox();
            this.qualificationNameTableColumnHeader = new Telerik.Reporting.TextBox();
            this.textBox9 = new Telerik.Reporting.TextBox();
            this.textBox6 = new Telerik.Reporting.TextBox();
            this.qualificationStatusTableColumnHeader = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            //
            // detail
            //
            this.detail.Height = Telerik.Reporting.Drawing.Unit.Inch(8.100000381469727D);
            this.detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.qualificationTextBox,
            this.validationSummaryTextBox,
            this.softwareDetailsContentTextBox,
            this.instrumentInformationTextBox,
            this.userDetailsContentTextBox,
            this.softwareDetailsHeaderTextBox,
            this.instrumentInformationHeaderTextBox,
            this.userDetailsHeaderTextBox,
            this.overallResultContentTextBox,
            this.overallResultHeaderTextBox,
            this.qualificationTable});
            this.detail.Name = "detail";
            //
            // qualificationTextBox
            //
            this.qualificationTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985D));
            this.qualificationTextBox.Name = "qualificationTextBox";
            this.qualificationTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267637729644775D), Telerik.Reporting.Drawing.Unit.Inch(0.30000004172325134D));
            this.qualificationTextBox.Style.Font.Bold = true;
            this.qualificationTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(14D);
            this.qualificationTextBox.Style.Font.Underline = true;
            this.qualificationTextBox.Value = "";
            //
            // validationSummaryTextBox
            //
            this.validationSummaryTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9378803194267675E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.699999988079071D));
            this.validationSummaryTextBox.Name = "validationSummaryTextBox";
            this.validationSummaryTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267598628997803D), Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.validationSummaryTextBox.Style.Font.Bold = true;
            this.validationSummaryTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(12D);
            this.validationSummaryTextBox.Value = "Validation Summary";
            //
            // softwareDetailsContentTextBox
            //
            this.softwareDetailsContentTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9378803194267675E-05D), Telerik.Reporting.Drawing.Unit.Inch(1.3000000715255737D));
            this.softwareDetailsContentTextBox.Name = "softwareDetailsContentTextBox";
            this.softwareDetailsContentTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267638683319092D), Telerik.Reporting.Drawing.Unit.Inch(1.0000001192092896D));
            this.softwareDetailsContentTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.softwareDetailsContentTextBox.Value = "";
            //
            // instrumentInformationTextBox
            //
            this.instrumentInformationTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9378803194267675E-05D), Telerik.Reporting.Drawing.Unit.Inch(2.700000286102295D));
            this.instrumentInformationTextBox.Name = "instrumentInformationTextBox";
            this.instrumentInformationTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267638683319092D), Telerik.Reporting.Drawing.Unit.Inch(0.7999998927116394D));
            this.instrumentInformationTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.instrumentInformationTextBox.Value = "<Instrument Information TBD>";
            //
            // userDetailsContentTextBox
            //
            this.userDetailsContentTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9378803194267675E-05D), Telerik.Reporting.Drawing.Unit.Inch(3.9000000953674316D));
            this.userDetailsContentTextBox.Name = "userDetailsContentTextBox";
            this.userDetailsContentTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267598628997803D), Telerik.Reporting.Drawing.Unit.Inch(0.599999725818634D));
            this.userDetailsContentTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.userDetailsContentTextBox.Value = "User Details";
            //
            // softwareDetailsHeaderTextBox
            //
            this.softwareDetailsHeaderTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(1.100000023841858D));
            this.softwareDetailsHeaderTextBox.Name = "softwareDetailsHeaderTextBox";
            this.softwareDetailsHeaderTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267598628997803D), Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.softwareDetailsHeaderTextBox.Style.Font.Bold = true;
            this.softwareDetailsHeaderTextBox.Value = "Software Details";
            //
            // instrumentInformationHeaderTextBox
            //
            this.instrumentInformationHeaderTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(2.500000238418579D));
            this.instrumentInformationHeaderTextBox.Name = "instrumentInformationHeaderTextBox";
            this.instrumentInformationHeaderTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267598628997803D), Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.instrumentInformationHeaderTextBox.Style.Font.Bold = true;
            this.instrumentInformationHeaderTextBox.Value = "Instrument Infomation";
            //
            // userDetailsHeaderTextBox
            //
            this.userDetailsHeaderTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(3.700000047683716D));
            this.userDetailsHeaderTextBox.Name = "userDetailsHeaderTextBox";
            this.userDetailsHeaderTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267598628997803D), Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.userDetailsHeaderTextBox.Style.Font.Bold = true;
            this.userDetailsHeaderTextBox.Value = "User Details";
            //
            // overallResultContentTextBox
            //
            this.overallResultContentTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(4.900000095367432D));
            this.overallResultContentTextBox.Name = "overallResultContentTextBox";
            this.overallResultContentTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267638683319092D), Telerik.Reporting.Drawing.Unit.Inch(0.19999980926513672D));
            this.overallResultContentTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.overallResultContentTextBox.Value = "";
            //
            // overallResultHeaderTextBox
            //
            this.overallResultHeaderTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(4.700000286102295D));
            this.overallResultHeaderTextBox.Name = "overallResultHeaderTextBox";
            this.overallResultHeaderTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.267598628997803D), Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.overallResultHeaderTextBox.Style.Font.Bold = true;
            this.overallResultHeaderTextBox.Value = "Overall Result";
            //
            // qualificationTable
            //
            this.qualificationTable.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(2.5127997398376465D)));
            this.qualificationTable.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(3.1794629096984863D)));
            this.qualificationTable.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.5614094734191895D)));
            this.qualificationTable.Body.Rows.Add(new Telerik.Reporting.TableBodyRow(Telerik.Reporting.Drawing.Unit.Inch(0.20833344757556915D)));
            this.qualificationTable.Body.SetCellContent(0, 1, this.textBox4);
            this.qualificationTable.Body.SetCellContent(0, 2, this.textBox6);
            this.qualificationTable.Body.SetCellContent(0, 0, this.textBox9);
            tableGroup1.Name = "Group1";
            tableGroup1.ReportItem = this.qualificationNameTableColumnHeader;
            tableGroup2.ReportItem = this.qualificationDescriptionTableColumnHeader;
            tableGroup3.ReportItem = this.qualificationStatusTableColumnHeader;
            this.qualificationTable.ColumnGroups.Add(tableGroup1);
            this.qualificationTable.ColumnGroups.Add(tableGroup2);
            this.qualificationTable.ColumnGroups.Add(tableGroup3);
            this.qualificationTable.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.textBox4,
            this.textBox6,
            this.textBox9,
            this.qualificationNameTableColumnHeader,
            this.qualificationDescriptionTableColumnHeader,
            this.qualificationStatusTableColumnHeader});
            this.qualificationTable.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9378803194267675E-05D), Telerik.Reporting.Drawing.Unit.Inch(5.3000006675720215D));
            this.qualificationTable.Name = "qualificationTable";
            tableGroup4.Groupings.AddRange(new Telerik.Reporting.Data.Grouping[] {
            new Telerik.Reporting.Data.Grouping(null)});
            tableGroup4.Name = "DetailGroup";
            this.qualificationTable.RowGroups.Add(tableGroup4);
            this.qualificationTable.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.253672122955322D), Telerik.Reporting.Drawing.Unit.Inch(0.41319456696510315D));
            this.qualificationTable.Style.BorderColor.Default = System.Drawing.Color.Silver;
            this.qualificationTable.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            //
            // qualificationDescriptionTableColumnHeader
            //
            this.qualificationDescriptionTableColumnHeader.Name = "qualificationDescriptionTableColumnHeader";
            this.qualificationDescriptionTableColumnHeader.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(3.1794638633728027D), Telerik.Reporting.Drawing.Unit.Inch(0.2048611044883728D));
            this.qualificationDescriptionTableColumnHeader.Style.BorderColor.Default = System.Drawing.Color.Silver;
            this.qualificationDescriptionTableColumnHeader.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            this.qualificationDescriptionTableColumnHeader.Style.BorderWidth.Default = Telerik.Reporting.Drawing.Unit.Point(0.5D);
            this.qualificationDescriptionTableColumnHeader.Style.Font.Bold = true;
            this.qualificationDescriptionTableColumnHeader.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            //
            // textBox4
            //
            this.textBox4.Name = "textBox4";
            this.textBox4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(3.1794638633728027D), Telerik.Reporting.Drawing.Unit.Inch(0.20833344757556915D));
            this.textBox4.Style.BorderColor.Default = System.Drawing.Color.Silver;
            this.textBox4.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            this.textBox4.Style.BorderWidth.Default = Telerik.Reporting.Drawing.Unit.Point(0.5D);
            this.textBox4.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.textBox4.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.textBox4.Value = "=Description";
            //
            // qualificationNameTableColumnHeader
            //
            this.qualificationNameTableColumnHeader.Name = "qualificationNameTableColumnHeader";
            this.qualificationNameTableColumnHeader.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.5128002166748047D), Telerik.Reporting.Drawing.Unit.Inch(0.2048611044883728D));
            this.qualificationNameTableColumnHeader.Style.BorderColor.Default = System.Drawing.Color.Silver;
            this.qualificationNameTableColumnHeader.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            this.qualificationNameTableColumnHeader.Style.BorderWidth.Default = Telerik.Reporting.Drawing.Unit.Point(0.5D);
            this.qualificationNameTableColumnHeader.Style.Font.Bold = true;
            this.qualificationNameTableColumnHeader.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.qualificationNameTableColumnHeader.StyleName = "";
            //
            // textBox9
            //
            this.textBox9.Name = "textBox9";
            this.textBox9.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.5128002166748047D), Telerik.Reporting.Drawing.Unit.Inch(0.20833344757556915D));
            this.textBox9.Style.BorderColor.Default = System.Drawing.Color.Silver;
            this.textBox9.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            this.textBox9.Style.BorderWidth.Default = Telerik.Reporting.Drawing.Unit.Point(0.5D);
            this.textBox9.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.textBox9.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.textBox9.StyleName = "";
            this.textBox9.Value = "=Name";
            //
            // textBox6
            //
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.5614094734191895D), Telerik.Reporting.Drawing.Unit.Inch(0.20833344757556915D));
            this.textBox6.Style.BorderColor.Default = System.Drawing.Color.Silver;
            this.textBox6.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            this.textBox6.Style.BorderWidth.Default = Telerik.Reporting.Drawing.Unit.Point(0.5D);
            this.textBox6.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            this.textBox6.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.textBox6.Value = "=Status";
            //
            // qualificationStatusTableColumnHeader
            //
            this.qualificationStatusTableColumnHeader.Name = "qualificationStatusTableColumnHeader";
            this.qualificationStatusTableColumnHeader.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.5614094734191895D), Telerik.Reporting.Drawing.Unit.Inch(0.2048611044883728D));
            this.qualificationStatusTableColumnHeader.Style.BorderColor.Default = System.Drawing.Color.Silver;
            this.qualificationStatusTableColumnHeader.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            this.qualificationStatusTableColumnHeader.Style.BorderWidth.Default = Telerik.Reporting.Drawing.Unit.Point(0.5D);
            this.qualificationStatusTableColumnHeader.Style.Font.Bold = true;
            this.qualificationStatusTableColumnHeader.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            //
            // CoverPage
            //
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.detail});
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins.Bottom = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Left = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Right = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.Margins.Top = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.Style.BackgroundColor = System.Drawing.Color.White;
            this.Width = Telerik.Reporting.Drawing.Unit.Inch(7.267716884613037D);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
    }
}

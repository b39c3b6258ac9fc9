namespace Agilent.AriaMx.Module.UserManagement
{
    partial class UserSettingsPrintSchema
    {
        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
        private Telerik.Reporting.TextBox txtMainReport;
        private Telerik.Reporting.TextBox txtDate;
        private Telerik.Reporting.TextBox txtDatabase;
        private Telerik.Reporting.TextBox txtUserAccntSummaryLabel;
        private Telerik.Reporting.Table tblUsers;
        private Telerik.Reporting.TextBox textbox4;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox txtFullNameCol;
        private Telerik.Reporting.TextBox txtUserNameCol;
        private Telerik.Reporting.TextBox txtRoleCol;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox txtEnableCol;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.TextBox txtPgNo;

        private void InitializeComponent()
        {
            Telerik.Reporting.TableGroup tableGroup1 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup2 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup3 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup4 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup5 = new Telerik.Reporting.TableGroup();
            this.txtFullNameCol = new Telerik.Reporting.TextBox();
            this.txtUserNameCol = new Telerik.Reporting.TextBox();
            this.txtRoleCol = new Telerik.Reporting.TextBox();
            this.txtEnableCol = new Telerik.Reporting.TextBox();
            this.pageHeaderSection1 = new Telerik.Reporting.PageHeaderSection();
            this.txtMainReport = new Telerik.Reporting.TextBox();
            this.txtDate = new Telerik.Reporting.TextBox();
            this.txtDatabase = new Telerik.Reporting.TextBox();
            this.shape1 = new Telerik.Reporting.Shape();
            this.detail = new Telerik.Reporting.DetailSection();
            this.txtUserAccntSummaryLabel = new Telerik.Reporting.TextBox();
            this.tblUsers = new Telerik.Reporting.Table();
            this.textbox4 = new Telerik.Reporting.TextBox();
            this.textBox5 = new Telerik.Reporting.TextBox();
            this.textBox6 = new Telerik.Reporting.TextBox();
            this.textBox2 = new Telerik.Reporting.TextBox();
            this.pageFooterSection1 = new Telerik.Reporting.PageFooterSection();
            this.txtPgNo = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // txtFullNameCol
            // 
            this.txtFullNameCol.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0D));
            this.txtFullNameCol.Name = "txtFullNameCol";
            this.txtFullNameCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.79561448097229D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtFullNameCol.Style.Font.Underline = true;
            this.txtFullNameCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtFullNameCol.Value = "";
            // 
            // txtUserNameCol
            // 
            this.txtUserNameCol.Name = "txtUserNameCol";
            this.txtUserNameCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.0970776081085205D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtUserNameCol.Style.Font.Underline = true;
            this.txtUserNameCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtUserNameCol.Value = "";
            // 
            // txtRoleCol
            // 
            this.txtRoleCol.Name = "txtRoleCol";
            this.txtRoleCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.8720687627792358D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtRoleCol.Style.Font.Underline = true;
            this.txtRoleCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtRoleCol.Value = "";
            // 
            // txtEnableCol
            // 
            this.txtEnableCol.Name = "txtEnableCol";
            this.txtEnableCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.7352386713027954D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtEnableCol.Style.Font.Underline = true;
            this.txtEnableCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtEnableCol.StyleName = "";
            this.txtEnableCol.Value = "";
            // 
            // pageHeaderSection1
            // 
            this.pageHeaderSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(1.2000001668930054D);
            this.pageHeaderSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtMainReport,
            this.txtDate,
            this.txtDatabase,
            this.shape1});
            this.pageHeaderSection1.Name = "pageHeaderSection1";
            // 
            // txtMainReport
            // 
            this.txtMainReport.Anchoring = ((Telerik.Reporting.AnchoringStyles)((Telerik.Reporting.AnchoringStyles.Top | Telerik.Reporting.AnchoringStyles.Left)));
            this.txtMainReport.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), Telerik.Reporting.Drawing.Unit.Inch(3.933906555175781E-05D));
            this.txtMainReport.Name = "txtMainReport";
            this.txtMainReport.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(6.267637729644775D), Telerik.Reporting.Drawing.Unit.Inch(0.2999607026576996D));
            this.txtMainReport.Style.Font.Bold = true;
            this.txtMainReport.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(16D);
            this.txtMainReport.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtMainReport.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtMainReport.TextWrap = false;
            this.txtMainReport.Value = "";
            // 
            // txtDate
            // 
            this.txtDate.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.5D));
            this.txtDate.Name = "txtDate";
            this.txtDate.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(4.999960899353027D), Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985D));
            this.txtDate.Style.Font.Bold = true;
            this.txtDate.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(10D);
            this.txtDate.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDate.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDate.Value = "";
            // 
            // txtDatabase
            // 
            this.txtDatabase.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.7000786662101746D));
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(4.999960422515869D), Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985D));
            this.txtDatabase.Style.Font.Bold = true;
            this.txtDatabase.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(10D);
            this.txtDatabase.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDatabase.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDatabase.Value = "";
            // 
            // shape1
            // 
            this.shape1.Docking = Telerik.Reporting.DockingStyle.Bottom;
            this.shape1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(1.1000001430511475D));
            this.shape1.Name = "shape1";
            this.shape1.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            this.shape1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D));
            // 
            // detail
            // 
            this.detail.Height = Telerik.Reporting.Drawing.Unit.Inch(4.899999618530273D);
            this.detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtUserAccntSummaryLabel,
            this.tblUsers});
            this.detail.Name = "detail";
            // 
            // txtUserAccntSummaryLabel
            // 
            this.txtUserAccntSummaryLabel.Docking = Telerik.Reporting.DockingStyle.Top;
            this.txtUserAccntSummaryLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0D));
            this.txtUserAccntSummaryLabel.Name = "txtUserAccntSummaryLabel";
            this.txtUserAccntSummaryLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), Telerik.Reporting.Drawing.Unit.Inch(0.2999999225139618D));
            this.txtUserAccntSummaryLabel.Style.Font.Bold = true;
            this.txtUserAccntSummaryLabel.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtUserAccntSummaryLabel.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtUserAccntSummaryLabel.Value = "";
            // 
            // tblUsers
            // 
            this.tblUsers.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(2.79561448097229D)));
            this.tblUsers.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(2.0970776081085205D)));
            this.tblUsers.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(0.8720687031745911D)));
            this.tblUsers.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.7352386713027954D)));
            this.tblUsers.Body.Rows.Add(new Telerik.Reporting.TableBodyRow(Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D)));
            this.tblUsers.Body.SetCellContent(0, 0, this.textbox4);
            this.tblUsers.Body.SetCellContent(0, 1, this.textBox5);
            this.tblUsers.Body.SetCellContent(0, 2, this.textBox6);
            this.tblUsers.Body.SetCellContent(0, 3, this.textBox2);
            tableGroup1.ReportItem = this.txtFullNameCol;
            tableGroup2.ReportItem = this.txtUserNameCol;
            tableGroup3.ReportItem = this.txtRoleCol;
            tableGroup4.Name = "Group1";
            tableGroup4.ReportItem = this.txtEnableCol;
            this.tblUsers.ColumnGroups.Add(tableGroup1);
            this.tblUsers.ColumnGroups.Add(tableGroup2);
            this.tblUsers.ColumnGroups.Add(tableGroup3);
            this.tblUsers.ColumnGroups.Add(tableGroup4);
            this.tblUsers.ColumnHeadersPrintOnEveryPage = true;
            this.tblUsers.Docking = Telerik.Reporting.DockingStyle.Top;
            this.tblUsers.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.textbox4,
            this.textBox5,
            this.textBox6,
            this.textBox2,
            this.txtFullNameCol,
            this.txtUserNameCol,
            this.txtRoleCol,
            this.txtEnableCol});
            this.tblUsers.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.2999999225139618D));
            this.tblUsers.Name = "tblUsers";
            tableGroup5.Groupings.AddRange(new Telerik.Reporting.Data.Grouping[] {
            new Telerik.Reporting.Data.Grouping(null)});
            tableGroup5.Name = "DetailGroup";
            this.tblUsers.RowGroups.Add(tableGroup5);
            this.tblUsers.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), Telerik.Reporting.Drawing.Unit.Inch(0.446189284324646D));
            this.tblUsers.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.tblUsers.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.tblUsers.Style.Padding.Top = Telerik.Reporting.Drawing.Unit.Inch(0.019999999552965164D);
            // 
            // textbox4
            // 
            this.textbox4.Name = "textbox4";
            this.textbox4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.79561448097229D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textbox4.Value = "=FullName";
            // 
            // textBox5
            // 
            this.textBox5.Name = "textBox5";
            this.textBox5.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.0970776081085205D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox5.Style.Font.Underline = false;
            this.textBox5.Value = "=UserName";
            // 
            // textBox6
            // 
            this.textBox6.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.20000000298023224D));
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(0.8720687627792358D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox6.Style.Font.Underline = false;
            this.textBox6.Value = "=Role";
            // 
            // textBox2
            // 
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.7352386713027954D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox2.Style.Font.Underline = false;
            this.textBox2.StyleName = "";
            this.textBox2.Value = "=IsEnabled";
            // 
            // pageFooterSection1
            // 
            this.pageFooterSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.3000001907348633D);
            this.pageFooterSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtPgNo});
            this.pageFooterSection1.Name = "pageFooterSection1";
            // 
            // txtPgNo
            // 
            this.txtPgNo.Docking = Telerik.Reporting.DockingStyle.Bottom;
            this.txtPgNo.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.10000035911798477D));
            this.txtPgNo.Name = "txtPgNo";
            this.txtPgNo.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), Telerik.Reporting.Drawing.Unit.Inch(0.1999998241662979D));
            this.txtPgNo.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            this.txtPgNo.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.txtPgNo.Value = "= PageNumber";
            // 
            // UserSettingsPrintSchema
            // 
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.pageHeaderSection1,
            this.detail,
            this.pageFooterSection1});
            this.PageSettings.Landscape = false;
            this.PageSettings.Margins.Bottom = Telerik.Reporting.Drawing.Unit.Inch(0.30000001192092896D);
            this.PageSettings.Margins.Left = Telerik.Reporting.Drawing.Unit.Inch(0.30000001192092896D);
            this.PageSettings.Margins.Right = Telerik.Reporting.Drawing.Unit.Inch(0.30000001192092896D);
            this.PageSettings.Margins.Top = Telerik.Reporting.Drawing.Unit.Inch(0.30000001192092896D);
            this.PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.Style.BackgroundColor = System.Drawing.Color.White;
            this.Width = Telerik.Reporting.Drawing.Unit.Inch(7.5D);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
    }
}

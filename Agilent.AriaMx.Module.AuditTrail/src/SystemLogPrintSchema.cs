/*
 * Defines an A4 portrait Telerik report that prints system log entries as a four-column table. The
 * columns are full name, user name, time stamp and description, under a page header, with the page
 * number in the footer. The constructor builds the layout and then fills the column headings from
 * LocalizationManager. Callers set the header texts and bind the rows through the write-only
 * properties.
 */
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Printing;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Drawing.Shapes;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.AuditTrail
{
    public class SystemLogPrintSchema : Telerik.Reporting.Report
    {
        #region Schema Variables

        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
        private Telerik.Reporting.TextBox txtMainReport;
        private Telerik.Reporting.TextBox txtDate;
        private Telerik.Reporting.TextBox txtDatabase;
        private Telerik.Reporting.TextBox txtSystemLogSummaryLabel;
        private Telerik.Reporting.Table tblSystemLog;
        private Telerik.Reporting.TextBox textbox4;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox txtFullNameCol;
        private Telerik.Reporting.TextBox txtUserNameCol;
        private Telerik.Reporting.TextBox txtTimeStampCol;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox txtDescriptionCol;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.TextBox txtPgNo;

        #endregion

        public SystemLogPrintSchema()
        {
            InitializeComponent();

            // InitializeComponent leaves the headings empty, so these assignments must come after
            // it.
            txtFullNameCol.Value = LocalizationManager.UserFullNameHeader;
            txtUserNameCol.Value = LocalizationManager.UserNameHeader;            
            txtTimeStampCol.Value = LocalizationManager.TimeStamp;
            txtDescriptionCol.Value = LocalizationManager.Description;
        }

        #region Properties

        /// <summary>
        /// Like the other properties here, this one is write-only: the value goes straight into its
        /// text box and cannot be read back.
        /// </summary>
        public string MainHeader
        {           
            set
            {
                txtMainReport.Value = value;
            }
        }

        public string Date
        {           
            set
            {
                txtDate.Value = value;
                
            }
        }

        public string DatabaseDetail
        {           
            set
            {
                txtDatabase.Value = value;
            }
        }


        public string SystemLogSummaryHeader
        {
            set
            {
                txtSystemLogSummaryLabel.Value = value;
            }
        }
        /// <summary>
        /// The table cells use the expressions =FullName, =UserName, =TimeStamp and =Description.
        /// The DataTable therefore needs columns with those names for the rows to show values.
        /// </summary>
        public DataTable SystemLogDataTable
        {           
            set
            {
                tblSystemLog.DataSource = value;
            }
        }

        #endregion
        
        
        #region Report Designer generated code
        /// <summary>
        /// Required method for telerik Reporting designer support - 
        /// do not modify
        /// the contents of this method with the Reporting code editor.
        /// </summary>
        private void InitializeComponent()
        {

            Telerik.Reporting.TableGroup tableGroup1 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup2 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup3 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup4 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup detailTableGroup = new Telerik.Reporting.TableGroup();

            this.txtFullNameCol = new Telerik.Reporting.TextBox();
            this.txtUserNameCol = new Telerik.Reporting.TextBox();
            this.txtTimeStampCol = new Telerik.Reporting.TextBox();
            this.txtDescriptionCol = new Telerik.Reporting.TextBox();
            this.pageHeaderSection1 = new Telerik.Reporting.PageHeaderSection();
            this.txtMainReport = new Telerik.Reporting.TextBox();
            this.txtDate = new Telerik.Reporting.TextBox();
            this.txtDatabase = new Telerik.Reporting.TextBox();
            this.shape1 = new Telerik.Reporting.Shape();
            this.detail = new Telerik.Reporting.DetailSection();
            this.txtSystemLogSummaryLabel = new Telerik.Reporting.TextBox();
            this.tblSystemLog = new Telerik.Reporting.Table();
            this.textbox4 = new Telerik.Reporting.TextBox();
            this.textBox5 = new Telerik.Reporting.TextBox();
            this.textBox6 = new Telerik.Reporting.TextBox();
            this.textBox2 = new Telerik.Reporting.TextBox();
            this.pageFooterSection1 = new Telerik.Reporting.PageFooterSection();
            this.txtPgNo = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // txtFullNameCol
            // 
            this.txtFullNameCol.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0D));
            this.txtFullNameCol.Name = "txtFullNameCol";
            this.txtFullNameCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.7529207468032837D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtFullNameCol.Style.Font.Underline = true;
            this.txtFullNameCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtFullNameCol.Value = "";
            // 
            // txtUserNameCol
            // 
            this.txtUserNameCol.Name = "txtUserNameCol";
            this.txtUserNameCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.2650294303894043D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtUserNameCol.Style.Font.Underline = true;
            this.txtUserNameCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtUserNameCol.Value = "";
            // 
            // txtTimeStampCol
            // 
            this.txtTimeStampCol.Name = "txtRoleCol";
            this.txtTimeStampCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.556665301322937D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtTimeStampCol.Style.Font.Underline = true;
            this.txtTimeStampCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtTimeStampCol.Value = "";
            // 
            // txtDescriptionCol
            // 
            this.txtDescriptionCol.Name = "txtEnableCol";
            this.txtDescriptionCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.9148526191711426D), Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtDescriptionCol.Style.Font.Underline = true;
            this.txtDescriptionCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtDescriptionCol.StyleName = "";
            this.txtDescriptionCol.Value = "";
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
            this.txtMainReport.Anchoring = Telerik.Reporting.AnchoringStyles.Top | Telerik.Reporting.AnchoringStyles.Bottom;
            this.txtMainReport.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9418537198798732E-05D), Telerik.Reporting.Drawing.Unit.Inch(3.9339065551757812E-05D));
            this.txtMainReport.Name = "txtMainReport";
            this.txtMainReport.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(6.2676377296447754D), Telerik.Reporting.Drawing.Unit.Inch(0.2999607026576996D));
            this.txtMainReport.Style.Font.Bold = true;
            this.txtMainReport.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(16D);
            this.txtMainReport.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtMainReport.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtMainReport.TextWrap = false;
            this.txtMainReport.Value = "";
            // 
            // txtDate
            // 
            this.txtDate.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9418537198798732E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.5D));
            this.txtDate.Name = "txtDate";
            this.txtDate.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(4.9999608993530273D), Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985D));
            this.txtDate.Style.Font.Bold = true;
            this.txtDate.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(10D);
            this.txtDate.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDate.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDate.Value = "";
            // 
            // txtDatabase
            // 
            this.txtDatabase.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.9418537198798732E-05D), Telerik.Reporting.Drawing.Unit.Inch(0.70007866621017456D));
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(4.9999604225158691D), Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985D));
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
            this.detail.Height = Telerik.Reporting.Drawing.Unit.Inch(4.8999996185302734D);
            this.detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtSystemLogSummaryLabel,
            this.tblSystemLog});
            this.detail.Name = "detail";
            // 
            // txtSystemLogSummaryLabel
            // 
            this.txtSystemLogSummaryLabel.Docking = Telerik.Reporting.DockingStyle.Top;
            this.txtSystemLogSummaryLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0D));
            this.txtSystemLogSummaryLabel.Name = "txtUserAccntSummaryLabel";
            this.txtSystemLogSummaryLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), Telerik.Reporting.Drawing.Unit.Inch(0.29999992251396179D));
            this.txtSystemLogSummaryLabel.Style.Font.Bold = true;
            this.txtSystemLogSummaryLabel.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtSystemLogSummaryLabel.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtSystemLogSummaryLabel.Value = "";
            // 
            // tblSystemLog
            // 
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.7529207468032837D)));
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.2650294303894043D)));
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.556665301322937D)));
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(2.9148526191711426D)));
            this.tblSystemLog.Body.Rows.Add(new Telerik.Reporting.TableBodyRow(Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D)));
            this.tblSystemLog.Body.SetCellContent(0, 0, this.textbox4);
            this.tblSystemLog.Body.SetCellContent(0, 1, this.textBox5);
            this.tblSystemLog.Body.SetCellContent(0, 2, this.textBox6);
            this.tblSystemLog.Body.SetCellContent(0, 3, this.textBox2);
            tableGroup1.ReportItem = this.txtFullNameCol;
            tableGroup2.ReportItem = this.txtUserNameCol;
            tableGroup3.ReportItem = this.txtTimeStampCol;
            tableGroup4.Name = "Group1";
            tableGroup4.ReportItem = this.txtDescriptionCol;
            this.tblSystemLog.ColumnGroups.Add(tableGroup1);
            this.tblSystemLog.ColumnGroups.Add(tableGroup2);
            this.tblSystemLog.ColumnGroups.Add(tableGroup3);
            this.tblSystemLog.ColumnGroups.Add(tableGroup4);
            this.tblSystemLog.ColumnHeadersPrintOnEveryPage = true;
            this.tblSystemLog.Docking = Telerik.Reporting.DockingStyle.Top;
            this.tblSystemLog.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.textbox4,
            this.textBox5,
            this.textBox6,
            this.textBox2,
            this.txtFullNameCol,
            this.txtUserNameCol,
            this.txtTimeStampCol,
            this.txtDescriptionCol});
            this.tblSystemLog.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.2999999225139618D));
            this.tblSystemLog.Name = "tblUsers";
            detailTableGroup.Groupings.Add(new Telerik.Reporting.Data.Grouping(null));
            detailTableGroup.Name = "DetailGroup";
            this.tblSystemLog.RowGroups.Add(detailTableGroup);
            this.tblSystemLog.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), Telerik.Reporting.Drawing.Unit.Inch(0.446189284324646D));
            this.tblSystemLog.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.tblSystemLog.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.tblSystemLog.Style.Padding.Top = Telerik.Reporting.Drawing.Unit.Inch(0.019999999552965164D);
            
            // 
            // textbox4
            // 
            this.textbox4.Name = "textbox4";
            this.textbox4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.7529207468032837D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textbox4.Value = "=FullName";
            // 
            // textBox5
            // 
            this.textBox5.Name = "textBox5";
            this.textBox5.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.2650294303894043D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox5.Style.Font.Underline = false;
            this.textBox5.Value = "=UserName";
            // 
            // textBox6
            // 
            this.textBox6.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.20000000298023224D));
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.556665301322937D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox6.Style.Font.Underline = false;
            this.textBox6.Value = "=TimeStamp";
            // 
            // textBox2
            // 
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.9148526191711426D), Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox2.Style.Font.Underline = false;
            this.textBox2.StyleName = "";
            this.textBox2.Value = "=Description";
            // 
            // pageFooterSection1
            // 
            this.pageFooterSection1.Height = Telerik.Reporting.Drawing.Unit.Inch(0.30000019073486328D);
            this.pageFooterSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtPgNo});
            this.pageFooterSection1.Name = "pageFooterSection1";
            // 
            // txtPgNo
            // 
            this.txtPgNo.Docking = Telerik.Reporting.DockingStyle.Bottom;
            this.txtPgNo.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), Telerik.Reporting.Drawing.Unit.Inch(0.10000035911798477D));
            this.txtPgNo.Name = "txtPgNo";
            this.txtPgNo.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), Telerik.Reporting.Drawing.Unit.Inch(0.19999982416629791D));
            this.txtPgNo.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            this.txtPgNo.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.txtPgNo.Value = "= PageNumber";
            // 
            // SystemLogPrintSchema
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
        #endregion
    }
}

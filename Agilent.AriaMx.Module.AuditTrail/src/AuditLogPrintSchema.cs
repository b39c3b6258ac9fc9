/*
 * Builds a Telerik print report of audit trail entries. The page header holds a title, date and
 * database lines above a horizontal rule. The detail section holds a summary label, an experiment
 * name row, an optional snapshot row and a four-column table, and a footer shows the page number.
 * The constructor lays out every item through InitializeComponent, then fills the header and label
 * texts from LocalizationManager. Callers then push content in through write-only properties that
 * only store a value or data source on an item, and the table draws one row per data row,
 * repeating its headers on every page.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Agilent.AriaMx.Localization;
using System.Data;

namespace Agilent.AriaMx.Module.AuditTrail
{
    public class AuditLogPrintSchema : Telerik.Reporting.Report
    {
        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
       
        private Telerik.Reporting.TextBox txtMainReport;
        private Telerik.Reporting.TextBox txtDate;
        private Telerik.Reporting.TextBox txtDatabase;
        private Telerik.Reporting.TextBox txtAuditLogSummaryLabel;      
     
        /// <summary>
        /// Each header text box in this table has the same width as its body column, so a width
        /// change must be made in both places to keep headers aligned.
        /// </summary>
        private Telerik.Reporting.Table tblSystemLog;
        /// <summary>
        /// Body cells in column order are textbox4, textBox5, textBox6 and textBox2.
        /// </summary>
        private Telerik.Reporting.TextBox textbox4;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox txtFullNameCol;
        private Telerik.Reporting.TextBox txtUserNameCol;
        private Telerik.Reporting.TextBox txtTimeStampCol;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox txtDescriptionCol;      

        private Telerik.Reporting.Shape shape1;      
        /// <summary>
        /// Footer box whose PageNumber expression is evaluated separately for each printed page.
        /// </summary>
        private Telerik.Reporting.TextBox txtPgNo;    
        private Telerik.Reporting.Panel mainExperimentPanel;
        private Telerik.Reporting.TextBox txtExperimentNameLabel;
        private Telerik.Reporting.TextBox txtExperimentNameField;
        private Telerik.Reporting.Panel snapshotPanel;
        private Telerik.Reporting.TextBox txtDateTimeLabel;
        private Telerik.Reporting.TextBox txtSnapshotTimeField;
        private Telerik.Reporting.TextBox txtBaseExperimentLabel;
        private Telerik.Reporting.TextBox txtBaseExperimentField;    
      

        /// <summary>
        /// InitializeComponent must run first because it creates the text boxes assigned below;
        /// until then every item field is null.
        /// </summary>
        public AuditLogPrintSchema()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();


            #region Set column header values
            txtFullNameCol.Value = LocalizationManager.UserFullNameHeader; // "User's Full Name"
            txtUserNameCol.Value = LocalizationManager.UserNameHeader;      // "User Name"     
            txtTimeStampCol.Value = LocalizationManager.TimeStamp;       // "Time Stamp"
            txtDescriptionCol.Value = LocalizationManager.Description;             // "Description"       

            // this one is change for vessel/snapshot audit trail, set here instead of in xaml file
            this.txtExperimentNameLabel.Value = LocalizationManager.ExperimentNameColon;    // Experiment name; label as changed from User name
           
            // These localized values replace the English placeholder label texts written in
            // InitializeComponent.
            this.txtDateTimeLabel.Value = LocalizationManager.DateTimeWithColon;
            this.txtBaseExperimentLabel.Value = LocalizationManager.BaseExperimentWithColon;

            this.txtAuditLogSummaryLabel.Value = LocalizationManager.AuditTrailSummary;
            #endregion
        }
      

        #region Report Properties
        /// <summary>
        /// Title shown at the top of every page; the box has TextWrap turned off, so the title
        /// stays on one line.
        /// </summary>
        public string MainHeader
        {
            set
            {
                this.txtMainReport.Value = value;
            }
        }

        public string Date
        {
            set
            {
                this.txtDate.Value = value;
            }
        }

        public string DatabaseDetail
        {
            set
            {
                this.txtDatabase.Value = value;
            }
        }
        #endregion


        #region New Properties

        /// <summary>
        /// The table cells evaluate =FullName, =UserName, =TimeStamp and =Description against each
        /// row, so the DataTable needs columns with those names.
        /// </summary>
        public System.Data.DataTable AuditLogDataTable
        {
            set
            {
                this.tblSystemLog.DataSource = value;
            }
        }

        public string ExperimentNameField
        {
            set
            {
                this.txtExperimentNameField.Value = value;
            }
        }

        /// <summary>
        /// Value beside the Date/Time label inside the snapshot panel, so it prints only while that
        /// panel is visible.
        /// </summary>
        public string ExperimentDateField
        {
            set
            {
                txtSnapshotTimeField.Value = value;
            }
        }

        /// <summary>
        /// Value beside the Base Experiment label, also inside the snapshot panel and hidden with
        /// it.
        /// </summary>
        public string BaseExperimentDateField
        {
            set
            {
                txtBaseExperimentField.Value = value;
            }
        }

        /// <summary>
        /// Shows or hides the snapshot row with its date/time and base experiment lines; until this
        /// is set, the panel keeps its default visibility from InitializeComponent.
        /// </summary>
        public bool IsSnapshotPanelVisible
        {
            set
            {
                this.snapshotPanel.Visible = value;
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for telerik Reporting designer support - 
        /// do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Telerik.Reporting.TableGroup tableGroup1 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup2 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup3 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup4 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup5 = new Telerik.Reporting.TableGroup();
            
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
            this.txtAuditLogSummaryLabel = new Telerik.Reporting.TextBox();
      
            this.tblSystemLog = new Telerik.Reporting.Table();
            this.textbox4 = new Telerik.Reporting.TextBox();
            this.textBox5 = new Telerik.Reporting.TextBox();
            this.textBox6 = new Telerik.Reporting.TextBox();
            this.textBox2 = new Telerik.Reporting.TextBox();
            this.pageFooterSection1 = new Telerik.Reporting.PageFooterSection();
            this.txtPgNo = new Telerik.Reporting.TextBox();
            this.txtExperimentNameLabel = new Telerik.Reporting.TextBox();
            this.mainExperimentPanel = new Telerik.Reporting.Panel();
            this.txtExperimentNameField = new Telerik.Reporting.TextBox();
            this.snapshotPanel = new Telerik.Reporting.Panel();
            this.txtDateTimeLabel = new Telerik.Reporting.TextBox();
            this.txtSnapshotTimeField = new Telerik.Reporting.TextBox();
            this.txtBaseExperimentLabel = new Telerik.Reporting.TextBox();
            this.txtBaseExperimentField = new Telerik.Reporting.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // txtFullNameCol
            // 
            this.txtFullNameCol.Docking = Telerik.Reporting.DockingStyle.Top;
            this.txtFullNameCol.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(1D));
            this.txtFullNameCol.Name = "txtFullNameCol";
            this.txtFullNameCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.7529207468032837D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtFullNameCol.Style.Font.Underline = true;
            this.txtFullNameCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtFullNameCol.Value = "";
            // 
            // 
            // txtUserNameCol
            // 
            this.txtUserNameCol.Name = "txtUserNameCol";
            this.txtUserNameCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.2650294303894043D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtUserNameCol.Style.Font.Underline = true;
            this.txtUserNameCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtUserNameCol.Value = "";
            // 
            // txtTimeStampCol
            // 
            this.txtTimeStampCol.Name = "txtRoleCol";
            this.txtTimeStampCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.556665301322937D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
            this.txtTimeStampCol.Style.Font.Underline = true;
            this.txtTimeStampCol.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            this.txtTimeStampCol.Value = "";
            // 
            // txtDescriptionCol
            // 
            this.txtDescriptionCol.Name = "txtEnableCol";
            this.txtDescriptionCol.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.9148526191711426D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.21677830815315247D));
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
            this.txtMainReport.Anchoring = ((Telerik.Reporting.AnchoringStyles)((Telerik.Reporting.AnchoringStyles.Top | Telerik.Reporting.AnchoringStyles.Left)));
            this.txtMainReport.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), 
                Telerik.Reporting.Drawing.Unit.Inch(3.933906555175781E-05D));
            this.txtMainReport.Name = "txtMainReport";
            this.txtMainReport.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(6.267637729644775D), Telerik.Reporting.Drawing.Unit.Inch(0.2999607026576996D));
            this.txtMainReport.Style.Font.Bold = true;
            this.txtMainReport.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(16D);
            // Added 0.1" padding because Language text was being cut off at the top
            this.txtMainReport.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtMainReport.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtMainReport.TextWrap = false;
            this.txtMainReport.Value = "";
            // 
            // txtDate
            // 
            this.txtDate.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.5D));
            this.txtDate.Name = "txtDate";
            this.txtDate.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(4.999960899353027D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985D));
            this.txtDate.Style.Font.Bold = true;
            this.txtDate.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(10D);
            // 0.1" padding because we do not want [0], [1], [2] values squeezed so tightly to the edges
            this.txtDate.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDate.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDate.Value = "";
            // 
            // txtDatabase
            // 
            this.txtDatabase.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.7000786662101746D));
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(4.999960422515869D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.19999997317790985D));
            this.txtDatabase.Style.Font.Bold = true;
            this.txtDatabase.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(10D);
            // 0.1" padding because we do not want [0], [1], [2] values squeezed so tightly to the edges
            this.txtDatabase.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDatabase.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtDatabase.Value = "";
            // 
            // shape1
            // 
            this.shape1.Docking = Telerik.Reporting.DockingStyle.Bottom;
            this.shape1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(1.1000001430511475D));
            this.shape1.Name = "shape1";
            this.shape1.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            this.shape1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D));
      
            // 
            // detail
            // 
            this.detail.Height = Telerik.Reporting.Drawing.Unit.Inch(4.899999618530273D);
            this.detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtAuditLogSummaryLabel,
            this.tblSystemLog,
            this.mainExperimentPanel,
            this.snapshotPanel});
            this.detail.Name = "detail";         
            // 
            // txtAuditLogSummaryLabel
            // 
            this.txtAuditLogSummaryLabel.Docking = Telerik.Reporting.DockingStyle.Top;
            this.txtAuditLogSummaryLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(0D));
            this.txtAuditLogSummaryLabel.Name = "txtAuditLogSummaryLabel";
            this.txtAuditLogSummaryLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.2999999225139618D));
            this.txtAuditLogSummaryLabel.Style.Font.Bold = true;
            this.txtAuditLogSummaryLabel.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtAuditLogSummaryLabel.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtAuditLogSummaryLabel.Value = "";          
            // 
            // tblSystemLog
            // 
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.7529207468032837D)));
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.2650294303894043D)));
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(1.556665301322937D)));
            this.tblSystemLog.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Inch(2.9148528575897217D)));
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
            this.tblSystemLog.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.textbox4,
            this.textBox5,
            this.textBox6,
            this.textBox2,
            this.txtFullNameCol,
            this.txtUserNameCol,
            this.txtTimeStampCol,
            this.txtDescriptionCol});
            this.tblSystemLog.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0.010532264597713947D), Telerik.Reporting.Drawing.Unit.Inch(1.1999999284744263D));
            this.tblSystemLog.Name = "tblUsers";
            tableGroup5.Groupings.AddRange(new Telerik.Reporting.Data.Grouping[] {
            new Telerik.Reporting.Data.Grouping(null)});
            tableGroup5.Name = "DetailGroup";
            this.tblSystemLog.RowGroups.Add(tableGroup5);
            this.tblSystemLog.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.489468097686768D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.446189284324646D));
            this.tblSystemLog.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.tblSystemLog.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            // Row underscores were too close to the data indices, needed some padding
            this.tblSystemLog.Style.Padding.Top = Telerik.Reporting.Drawing.Unit.Inch(0.019999999552965164D);
            // 
            // textbox4
            // 
            this.textbox4.Name = "textbox4";
            this.textbox4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.7529207468032837D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textbox4.Value = "=FullName";
            // 
            // textBox5
            // 
            this.textBox5.Name = "textBox5";
            this.textBox5.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.2650294303894043D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox5.Style.Font.Underline = false;
            this.textBox5.Value = "=UserName";
            // 
            // textBox6
            // 
            this.textBox6.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20000000298023224D));
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.556665301322937D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox6.Style.Font.Underline = false;
            this.textBox6.Value = "=TimeStamp";            
            // 
            // textBox2
            // 
            this.textBox2.Docking = Telerik.Reporting.DockingStyle.Top;
            this.textBox2.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(1D));
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(2.9148526191711426D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.22941097617149353D));
            this.textBox2.Style.Font.Underline = false;
            this.textBox2.StyleName = "";
            this.textBox2.Value = "=Description";           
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
            this.txtPgNo.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.10000035911798477D));
            this.txtPgNo.Name = "txtPgNo";
            this.txtPgNo.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.1999998241662979D));
            this.txtPgNo.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            this.txtPgNo.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            this.txtPgNo.Value = "= PageNumber";

            // 
            // txtExperimentNameLabel
            // 
            this.txtExperimentNameLabel.Docking = Telerik.Reporting.DockingStyle.None;
            this.txtExperimentNameLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.09992135316133499D));
            this.txtExperimentNameLabel.Name = "txtExperimentNameLabel";
            this.txtExperimentNameLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.600000023841858D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            // was left padding of 0.5" but could not see labels in snapshot view, too long to be seen
            this.txtExperimentNameLabel.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtExperimentNameLabel.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Inch(0.10000000149011612D);
            this.txtExperimentNameLabel.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Top;
            this.txtExperimentNameLabel.Value = "Experiment Name:";     
         
            // 
            // mainExperimentPanel
            // 
            this.mainExperimentPanel.Docking = Telerik.Reporting.DockingStyle.Top;
            this.mainExperimentPanel.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtExperimentNameLabel,
            this.txtExperimentNameField});
            this.mainExperimentPanel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.2999999225139618D));
            this.mainExperimentPanel.Name = "mainExperimentPanel";
            this.mainExperimentPanel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.500000476837158D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.4000000059604645D));			         
            // 
            // txtExperimentNameField
            // 
            this.txtExperimentNameField.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.600078821182251D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.09992135316133499D));
            this.txtExperimentNameField.Name = "txtExperimentNameField";
            this.txtExperimentNameField.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(5.4999213218688965D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.txtExperimentNameField.Style.Font.Bold = true;
            this.txtExperimentNameField.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Top;
            this.txtExperimentNameField.Value = "";
      
            // 
            // snapshotPanel
            // 
            this.snapshotPanel.Docking = Telerik.Reporting.DockingStyle.Top;
            this.snapshotPanel.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.txtDateTimeLabel,
            this.txtSnapshotTimeField,
            this.txtBaseExperimentLabel,
            this.txtBaseExperimentField});
            this.snapshotPanel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(0D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.6999999284744263D));
            this.snapshotPanel.Name = "snapshotPanel";
            this.snapshotPanel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(7.5D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.5D));			
            // 
            // txtDateTimeLabel
            // 
            this.txtDateTimeLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), 
                Telerik.Reporting.Drawing.Unit.Inch(3.9373851905111223E-05D));
            this.txtDateTimeLabel.Name = "txtDateTimeLabel";
            this.txtDateTimeLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.4998819828033447D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.txtDateTimeLabel.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.txtDateTimeLabel.Value = "Date/Time:";
            // 
            // txtSnapshotTimeField
            // 
            this.txtSnapshotTimeField.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.500000238418579D), 
                Telerik.Reporting.Drawing.Unit.Inch(3.9373851905111223E-05D));
            this.txtSnapshotTimeField.Name = "txtSnapshotTimeField";
            this.txtSnapshotTimeField.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(5.599999904632568D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));      
            this.txtSnapshotTimeField.Value = "";  
            // 
            // txtBaseExperimentLabel
            // 
            this.txtBaseExperimentLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(3.941853719879873E-05D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20011816918849945D));
            this.txtBaseExperimentLabel.Name = "txtBaseExperimentLabel";
            this.txtBaseExperimentLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(1.8998819589614868D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20000004768371582D));
            this.txtBaseExperimentLabel.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Inch(0.5D);
            this.txtBaseExperimentLabel.Value = "Base Experiment:";
            // 
            // txtBaseExperimentField
            // 
            this.txtBaseExperimentField.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Inch(1.9000000953674316D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.20011864602565765D));
            this.txtBaseExperimentField.Name = "txtBaseExperimentField";
            this.txtBaseExperimentField.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Inch(5.199999809265137D), 
                Telerik.Reporting.Drawing.Unit.Inch(0.1999998837709427D));
            this.txtBaseExperimentField.Value = "";
      
            // 
            // AuditLogPrintSchema
            // 
            this.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            this.pageHeaderSection1,
            this.detail,
            this.pageFooterSection1});
            // Configured report specific page settings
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

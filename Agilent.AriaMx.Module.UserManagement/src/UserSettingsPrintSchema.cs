/*
 * Fills in the Telerik report laid out by InitializeComponent. Write-only properties copy caller
 * strings into the header and summary text boxes, and UserInformation binds a DataTable to the
 * users table and sets localized column headings. Every setter writes to controls the constructor
 * creates, so the constructor must run first.
 */
using System.Data;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.UserManagement
{
    /// <summary>
    /// Printable summary of the user accounts.
    /// </summary>
    public partial class UserSettingsPrintSchema : Telerik.Reporting.Report
    {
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

        public string DataBaseDetail
        {
            set
            {
                this.txtDatabase.Value = value;
            }
        }

        public string UserSummaryHeader
        {
            set
            {
                this.txtUserAccntSummaryLabel.Value = value;
            }
        }

        public DataTable UserInformation
        {
            set
            {
                tblUsers.DataSource = value;
                txtFullNameCol.Value = LocalizationManager.UserFullNameHeader;
                txtUserNameCol.Value = LocalizationManager.UserNameHeader;
                txtRoleCol.Value = LocalizationManager.UserRoleHeader;
                txtEnableCol.Value = LocalizationManager.Status;

                // Points the first data cell at the table's actual first column name instead of
                // FullName, while the other three cells still expect UserName, Role and IsEnabled.
                // A null or column-less table throws here, after DataSource is already set.
                textbox4.Value = "=[" + value.Columns[0].ColumnName + "]";
            }
        }

        public UserSettingsPrintSchema()
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();

            this.DocumentName = LocalizationManager.UserSettings;
        }
    }


}

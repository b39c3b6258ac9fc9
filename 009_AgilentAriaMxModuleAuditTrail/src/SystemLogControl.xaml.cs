using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.AuditTrail
{
    public partial class SystemLogControl : UserControl
    {
    }
}

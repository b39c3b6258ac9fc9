using System;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is used to send data to excel
    /// 1: full path file name,
    /// 2: whether the call is requested by export plot button
    /// 3: whether the call is requested by the export button on preview pdf dialog
    /// 4: Peer color choice: Black/White
    /// 5. whether to print the Plot by Target option
    /// </summary>
    /// <status>@Reviewed</status>
    public class SendToExcelEvent : CompositePresentationEvent<Tuple<string, bool, bool, string, bool>>
    {
    }
}

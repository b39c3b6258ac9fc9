using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when a filter panel loses focus: the experiment key, the page and whether the focus was lost.
    /// </summary>
    public class SetTargetPopupStayOpen : CompositePresentationEvent<KeyValuePair<string, KeyValuePair<Pages, bool>>>
    {
    }
}

/*
 * A Prism event whose payload pairs a string key with a tuple of a DyeInfo list and a bool.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Configuration;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class UpdateDyeSettingInfoEvent : CompositePresentationEvent<KeyValuePair<string,Tuple<IList<DyeInfo>,bool>>>
    {
    }
}

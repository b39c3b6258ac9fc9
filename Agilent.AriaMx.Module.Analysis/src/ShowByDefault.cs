/*
 * Attribute that can be repeated on one property. Each instance stores a screen name taken from
 * the enum name of a ResultDataDisplayMode or a Plots value, so a property can list several
 * screens.
 */
using System;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ShowByDefault : Attribute
    {
        public String ScreenName;

        public ShowByDefault(ResultDataDisplayMode displayMode)
        {
            ScreenName = displayMode.ToString();
        }

        public ShowByDefault(Plots activePlot)
        {
            ScreenName = activePlot.ToString();
        }
    }
}

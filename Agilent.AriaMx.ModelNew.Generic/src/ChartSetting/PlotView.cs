/*
 * Declares two enums, one naming the four chart sides and one naming the four axis range bounds,
 * each numbered 0 to 3.
 */
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    public enum AnchorStyles
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3
    }

    public enum AxesRange
    {
        XMin = 0,
        XMax = 1,
        YMin = 2,
        YMax = 3
    }
}

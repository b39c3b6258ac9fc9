namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    /// <summary>
    /// The axes of a chart; the value is the axis' index in <c>ChartSetting.AxisSettings</c>.
    /// </summary>
    public enum Axis
    {
        XAxis = 0,
        YAxis = 1
    }
}

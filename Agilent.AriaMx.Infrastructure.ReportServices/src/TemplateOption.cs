namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Layout of a PowerPoint slide or PDF page: the image and table arrangements, the page
    /// orientations, the header line choice and the numbered report layout templates.
    /// </summary>
    public enum TemplateOption
    {
        Image,
        Landscape,
        Narrow,
        OneBlankImageOneTable,
        WithHeaderLine,
        WithoutHeaderLine,
        TEMPLATE1,
        TEMPLATE2,
        TEMPLATE3,
        TEMPLATE4,
        TEMPLATE5,
        TEMPLATE6,
        TEMPLATE7,
        TEMPLATE8,
        TEMPLATE9,
        TEMPLATE10,
        TEMPLATE11,
        TEMPLATE12,
        TEMPLATE13,
    }

    /// <summary>
    /// Layout of exported plot data: one series per column block (vertical) or per row.
    /// </summary>
    public enum ExportFormat
    {
        Vertical,
        Horizontal,
    }
}

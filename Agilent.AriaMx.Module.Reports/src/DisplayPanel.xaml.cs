/*
 * Names twelve image layout templates, each identified by how many images it holds, from one to
 * eight, and how they are arranged in rows or triangles.
 */
namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// Defines the default image layout templates
    /// </summary>
    public enum DefaultTemplateOption
    {
        OneImage,
        TwoImagesHorizontal,
        TwoImagesVertical,
        ThreeImagesTriangle,
        ThreeImagesReverseTriangle,
        FourImages,
        FiveImagesTriangle,
        FiveImagesReverseTriangle,
        SixImagesTwoRows,
        SixImagesThreeRows,
        EightImagesTwoRows,
        EightImagesFourRows
    }
}

using System.Windows;
using System.Drawing;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Provide AddToPowerPoint method
    /// </summary>
    public interface IAddPowerPointSlide
    {
        /// <summary>
        /// To PowerPoint
        /// </summary>
        /// <param name="element">element</param>
        void AddToPowerPoint(FrameworkElement element);

        /// <summary>
        /// To power point
        /// </summary>
        /// <param name="imageIndex">Image index</param>
        /// <param name="element">element</param>
        void AddToPowerPoint(int imageIndex, FrameworkElement element);

        /// <summary>
        /// To PowerPoint
        /// </summary>
        /// <param name="image">image</param>
        void AddToPowerPoint(Image image);

        /// <summary>
        /// To power point
        /// </summary>
        /// <param name="imageIndex">Image index</param>
        /// <param name="image">image</param>
        void AddToPowerPoint(int imageIndex, Image image);
    }
}

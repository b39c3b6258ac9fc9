// A stand-in for the extended WPF toolkit (Microsoft.Windows.Controls), written for this project:
// only the members the code calls.
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// One named colour of a colour picker's palette.
    /// </summary>
    public class ColorItem
    {
        /// <summary>
        /// Makes an item of the given colour and display name.
        /// </summary>
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }

        /// <summary>
        /// The colour.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// The display name.
        /// </summary>
        public string Name { get; set; }
    }
}

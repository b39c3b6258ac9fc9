/*
 * Builds the color palettes shown by a color selector, along with a readable name for each entry.
 * When the type initializes, reflection over the WPF Colors class fills a map from property name
 * to color. The two palette builders then label each ColorItem by looking up a WPF color in that
 * map and splitting its property name at capital letters. The map has to be filled before either
 * palette is built, and the declaration order of the static fields makes sure of that. Both
 * palettes are public static collections, so every caller shares one instance of each.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Reflection;
using Microsoft.Windows.Controls;

namespace Agilent.AriaMx.Infrastructure
{
    public static class ColorScheme
    {
        /// <summary>
        /// Static field initializers run in textual order, so this map is ready before the two
        /// palette builders below call GetColorName. If it were declared beneath them, it would
        /// still be null while they ran, and the Where call in GetColorName would throw.
        /// </summary>
        public static readonly Dictionary<string, Color> r_knownColors = GetKnownColors();
        /// <summary>
        /// Holds sixty theme-style entries. The field is public and mutable, so an item added,
        /// removed or replaced through it is seen by every caller holding this collection.
        /// </summary>
        public static ObservableCollection<ColorItem> AvailableColors = GetAvailableColors();
        /// <summary>
        /// Holds ten plain WPF colors, as one shared collection in the same way as AvailableColors.
        /// </summary>
        public static ObservableCollection<ColorItem> StandardColors = GetStandardColors();

        /// <summary>
        /// Populate collection with colors for the color selector
        /// </summary>
        /// <returns>The colors</returns>
        private static ObservableCollection<ColorItem> GetAvailableColors()
        {
            // Six rows of ten: the first row holds ten base colors, and each later row repeats
            // them in the same order at a lighter or darker shade, so an item's column fixes its
            // base color. A label comes from the WPF named color passed to GetColorName, not from
            // the hex value, so "#1F497D" is labelled "Dark Blue, Text 2". Accent 3 uses the
            // literal "Olive Green" instead. The same hex value can appear twice with different
            // labels, as "#7F7F7F" does for "Text 1, Lighter 50%" and "Background 1, Darker 50%".
            return new ObservableCollection<ColorItem>{
				
				new ColorItem(Colors.White ,string.Format("{0}, Background 1",GetColorName(Colors.White))),
                new ColorItem(Colors.Black,string.Format("{0}, Text 1",GetColorName(Colors.Black))),
                new ColorItem(ShareResources.GetColor("#EEECE1"),string.Format("{0}, Background 2",GetColorName(Colors.Tan))),
                new ColorItem(ShareResources.GetColor("#1F497D"),string.Format("{0}, Text 2",GetColorName(Colors.DarkBlue))),
                new ColorItem(ShareResources.GetColor("#4F81BD"),string.Format("{0}, Accent 1",GetColorName(Colors.Blue))),
                new ColorItem(ShareResources.GetColor("#C0504D"),string.Format("{0}, Accent 2",GetColorName(Colors.Red))),
                new ColorItem(ShareResources.GetColor("#9BBB59"),string.Format("{0}, Accent 3","Olive Green")),
                new ColorItem(ShareResources.GetColor("#8064A2"),string.Format("{0}, Accent 4",GetColorName(Colors.Purple))),
                new ColorItem(ShareResources.GetColor("#4BACC6"),string.Format("{0}, Accent 5",GetColorName(Colors.Aqua))),
                new ColorItem(ShareResources.GetColor("#F79646"),string.Format("{0}, Accent 6",GetColorName(Colors.Orange))),
				
				new ColorItem(ShareResources.GetColor("#F2F2F2"),string.Format("{0}, Background 1, Darker 5%",GetColorName(Colors.White))),	
				new ColorItem(ShareResources.GetColor("#7F7F7F"),string.Format("{0}, Text 1, Lighter 50%",GetColorName(Colors.Black))),	
				new ColorItem(ShareResources.GetColor("#DDD9C3"),string.Format("{0}, Background 2, Darker 10%",GetColorName(Colors.Tan))),	
				new ColorItem(ShareResources.GetColor("#C6D9F0"),string.Format("{0}, Text 2, Lighter 80%",GetColorName(Colors.DarkBlue))),	
				new ColorItem(ShareResources.GetColor("#DBE5F1"),string.Format("{0}, Accent 1, Lighter 80%",GetColorName(Colors.Blue))),	
				new ColorItem(ShareResources.GetColor("#F2DCDB"),string.Format("{0}, Accent 2, Lighter 80%",GetColorName(Colors.Red))),	
				new ColorItem(ShareResources.GetColor("#EBF1DD"),string.Format("{0}, Accent 3, Lighter 80%","Olive Green")),	
				new ColorItem(ShareResources.GetColor("#E5E0EC"),string.Format("{0}, Accent 4, Lighter 80%",GetColorName(Colors.Purple))),	
				new ColorItem(ShareResources.GetColor("#DBEEF3"),string.Format("{0}, Accent 5, Lighter 80%",GetColorName(Colors.Aqua))),	
				new ColorItem(ShareResources.GetColor("#FDEADA"),string.Format("{0}, Accent 6, Lighter 80%",GetColorName(Colors.Orange))),	
				
				new ColorItem(ShareResources.GetColor("#D8D8D8"),string.Format("{0}, Background 1, Darker 15%",GetColorName(Colors.White))),	
				new ColorItem(ShareResources.GetColor("#595959"),string.Format("{0}, Text 1, Lighter 35%",GetColorName(Colors.Black))),	
				new ColorItem(ShareResources.GetColor("#C4BD97"),string.Format("{0}, Background 2, Darker 25%",GetColorName(Colors.Tan))),	
				new ColorItem(ShareResources.GetColor("#8DB3E2"),string.Format("{0}, Text 2, Lighter 60%",GetColorName(Colors.DarkBlue))),	
				new ColorItem(ShareResources.GetColor("#B8CCE4"),string.Format("{0}, Accent 1, Lighter 60%",GetColorName(Colors.Blue))),	
				new ColorItem(ShareResources.GetColor("#E5B9B7"),string.Format("{0}, Accent 2, Lighter 60%",GetColorName(Colors.Red))),	
				new ColorItem(ShareResources.GetColor("#D7E3BC"),string.Format("{0}, Accent 3, Lighter 60%","Olive Green")),	
				new ColorItem(ShareResources.GetColor("#CCC1D9"),string.Format("{0}, Accent 4, Lighter 60%",GetColorName(Colors.Purple))),	
				new ColorItem(ShareResources.GetColor("#B7DDE8"),string.Format("{0}, Accent 5, Lighter 60%",GetColorName(Colors.Aqua))),	
				new ColorItem(ShareResources.GetColor("#FBD5B5"),string.Format("{0}, Accent 6, Lighter 60%",GetColorName(Colors.Orange))),	

				new ColorItem(ShareResources.GetColor("#BFBFBF"),string.Format("{0}, Background 1, Darker 25%",GetColorName(Colors.White))),	
				new ColorItem(ShareResources.GetColor("#3F3F3F"),string.Format("{0}, Text 1, Lighter 25%",GetColorName(Colors.Black))),	
				new ColorItem(ShareResources.GetColor("#938953"),string.Format("{0}, Background 2, Darker 50%",GetColorName(Colors.Tan))),	
				new ColorItem(ShareResources.GetColor("#548DD4"),string.Format("{0}, Text 2, Lighter 40%",GetColorName(Colors.DarkBlue))),	
				new ColorItem(ShareResources.GetColor("#95B3D7"),string.Format("{0}, Accent 1, Lighter 40%",GetColorName(Colors.Blue))),	
				new ColorItem(ShareResources.GetColor("#D99694"),string.Format("{0}, Accent 2, Lighter 40%",GetColorName(Colors.Red))),	
				new ColorItem(ShareResources.GetColor("#C3D69B"),string.Format("{0}, Accent 3, Lighter 40%","Olive Green")),	
				new ColorItem(ShareResources.GetColor("#B2A2C7"),string.Format("{0}, Accent 4, Lighter 40%",GetColorName(Colors.Purple))),	
				new ColorItem(ShareResources.GetColor("#92CDDC"),string.Format("{0}, Accent 5, Lighter 40%",GetColorName(Colors.Aqua))),	
				new ColorItem(ShareResources.GetColor("#FAC08F"),string.Format("{0}, Accent 6, Lighter 40%",GetColorName(Colors.Orange))),

				new ColorItem(ShareResources.GetColor("#A5A5A5"),string.Format("{0}, Background 1, Darker 35%",GetColorName(Colors.White))),	
				new ColorItem(ShareResources.GetColor("#262626"),string.Format("{0}, Text 1, Lighter 15%",GetColorName(Colors.Black))),	
				new ColorItem(ShareResources.GetColor("#494429"),string.Format("{0}, Background 2, Darker 75%",GetColorName(Colors.Tan))),	
				new ColorItem(ShareResources.GetColor("#17365D"),string.Format("{0}, Text 2, Darker 25%",GetColorName(Colors.DarkBlue))),	
				new ColorItem(ShareResources.GetColor("#366092"),string.Format("{0}, Accent 1, Darker 25%",GetColorName(Colors.Blue))),	
				new ColorItem(ShareResources.GetColor("#953734"),string.Format("{0}, Accent 2, Darker 25%",GetColorName(Colors.Red))),	
				new ColorItem(ShareResources.GetColor("#76923C"),string.Format("{0}, Accent 3, Darker 25%","Olive Green")),	
				new ColorItem(ShareResources.GetColor("#5F497A"),string.Format("{0}, Accent 4, Darker 25%",GetColorName(Colors.Purple))),	
				new ColorItem(ShareResources.GetColor("#31859B"),string.Format("{0}, Accent 5, Darker 25%",GetColorName(Colors.Aqua))),	
				new ColorItem(ShareResources.GetColor("#E36C09"),string.Format("{0}, Accent 6, Darker 25%",GetColorName(Colors.Orange))),

				new ColorItem(ShareResources.GetColor("#7F7F7F"),string.Format("{0}, Background 1, Darker 50%",GetColorName(Colors.White))),	
				new ColorItem(ShareResources.GetColor("#0C0C0C"),string.Format("{0}, Text 1, Lighter 5%",GetColorName(Colors.Black))),	
				new ColorItem(ShareResources.GetColor("#1D1B10"),string.Format("{0}, Background 2, Darker 90%",GetColorName(Colors.Tan))),	
				new ColorItem(ShareResources.GetColor("#0F243E"),string.Format("{0}, Text 2, Darker 50%",GetColorName(Colors.DarkBlue))),	
				new ColorItem(ShareResources.GetColor("#244061"),string.Format("{0}, Accent 1, Darker 50%",GetColorName(Colors.Blue))),	
				new ColorItem(ShareResources.GetColor("#632423"),string.Format("{0}, Accent 2, Darker 50%",GetColorName(Colors.Red))),	
				new ColorItem(ShareResources.GetColor("#4F6128"),string.Format("{0}, Accent 3, Darker 50%","Olive Green")),	
				new ColorItem(ShareResources.GetColor("#3F3151"),string.Format("{0}, Accent 4, Darker 50%",GetColorName(Colors.Purple))),	
				new ColorItem(ShareResources.GetColor("#205867"),string.Format("{0}, Accent 5, Darker 50%",GetColorName(Colors.Aqua))),	
				new ColorItem(ShareResources.GetColor("#974806"),string.Format("{0}, Accent 6, Darker 50%",GetColorName(Colors.Orange)))
			};
        }

        /// <summary>
        /// Populate collection with colors for the color selector
        /// </summary>
        /// <returns>The colors</returns>
        private static ObservableCollection<ColorItem> GetStandardColors()
        {
            // Each entry is labelled from its own value, so the label is the split name of the
            // matching Colors property, for example "Dark Red" or "Light Green".
            return new ObservableCollection<ColorItem>{
				
				new ColorItem(Colors.DarkRed,GetColorName(Colors.DarkRed)),
                new ColorItem(Colors.Red,GetColorName(Colors.Red)),
                new ColorItem(Colors.Orange,GetColorName(Colors.Orange)),
                new ColorItem(Colors.Yellow,GetColorName(Colors.Yellow)),
                new ColorItem(Colors.LightGreen,GetColorName(Colors.LightGreen)),
                new ColorItem(Colors.Green,GetColorName(Colors.Green)),
                new ColorItem(Colors.LightBlue,GetColorName(Colors.LightBlue)),
                new ColorItem(Colors.Blue,GetColorName(Colors.Blue)),
                new ColorItem(Colors.DarkBlue,GetColorName(Colors.DarkBlue)),
                new ColorItem(Colors.Purple,GetColorName(Colors.Purple)),
			};
        }

        /// <summary>
        /// Creates a readable name from a color property of the WPF Colors class
        /// </summary>
        /// <param name="color">The color</param>
        /// <returns>The name</returns>
        public static string GetColorName(this Color color)
        {
            // take the first color name which matches this color and split it on camel case
            string colorName = r_knownColors.Where(c => c.Value == color).Select(c => c.Key).FirstOrDefault();

            // The method is an extension, so Colors.Red.GetColorName() also works, and each call
            // scans every known color. When several Colors properties share one value, the name
            // chosen is whichever one the dictionary enumerates first. A color that matches no
            // property leaves colorName null, and the foreach below then throws a
            // NullReferenceException.
            StringBuilder output = new StringBuilder();

            foreach (var character in colorName)
            {
                // A space goes before each capital except the first character, because output is
                // still empty at that point. So "LightGreen" becomes "Light Green", "DarkBlue"
                // becomes "Dark Blue", and "White" stays unchanged.
                if (char.IsUpper(character) && output.Length > 0)
                {
                    output.Append(' ');
                }
                output.Append(character);
            }
            // For a name with no capitals after the first letter, the result equals the property
            // name itself.
            return output.ToString();
        }

        /// <summary>
        /// Uses reflection to grab all of the color properties from the WPF Colors class
        /// </summary>
        /// <returns>All of the colors</returns>
        private static Dictionary<string, Color> GetKnownColors()
        {
            // Each public static property of Colors is read with a null target, since it is
            // static, and cast to Color. Property names are unique, so ToDictionary never meets a
            // duplicate key, even where two names map to the same color value.
            return typeof(Colors).GetProperties(BindingFlags.Static | BindingFlags.Public).ToDictionary(n => n.Name, n => (Color)n.GetValue(null, null));
        }
    }
}

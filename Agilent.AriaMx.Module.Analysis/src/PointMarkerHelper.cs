/*
 * Builds chart point-marker control templates by filling in XAML text and parsing it at run time.
 * Each Create method formats a square template of the given size. The shape is filled with a
 * diagonal gradient from white to the fill color and outlined with the stroke color, which falls
 * back to the fill color when none is given. Every method hands the text to LoadControl, which
 * parses it with namespace mappings so the templates need no xmlns declarations. Each call parses
 * a fresh template; nothing is cached.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.Analysis
{
    public class PointMarkerHelper
    {
        /// <summary>
        /// Create rectangle control template.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="fillColor"></param>
        /// <param name="strokeColor"></param>
        /// <returns></returns>
        public static ControlTemplate CreateRectangle(int size, Color fillColor, Color? strokeColor = null)
        {
            // In this text, {0} is the size used for both height and width, {1} is the gradient's
            // end color, and {2} is a complete Stroke setter. Any literal brace added here must be
            // doubled, or string.Format throws a FormatException. The white stop at offset -0.5
            // lies before the gradient line begins, so at offset 0 the color is already 0.5/1.5,
            // one third, of the way to the fill color.
            string xaml =
                       @"<ControlTemplate>
                    <Rectangle Height=""{0}"" Width=""{0}"">
                     
                      <Rectangle.Style>
                        <Style TargetType=""Rectangle"">
                          <Setter Property=""Visibility"" Value=""Visible""/>
                          <Setter Property=""Fill"" >
                            <Setter.Value>
                                <LinearGradientBrush EndPoint=""0,1"" StartPoint=""1,0"">
                                        <GradientStop Color=""White"" Offset=""-0.5""/>
                                        <GradientStop Color=""{1}"" Offset=""1.0""/>
                                </LinearGradientBrush>
                            </Setter.Value>
                          </Setter>
                          {2}
                        </Style>
                      </Rectangle.Style>
                    </Rectangle>
                  </ControlTemplate>";

            // A Color formats as its #AARRGGBB text, which the XAML parser reads back as a color.
            // A non-null strokeColor formats the same way through Nullable's ToString.
            xaml =
                 string.Format(xaml,
                               size,
                               fillColor,
                               strokeColor != null ?
                                 string.Format("<Setter Property=\"Stroke\" Value=\"{0}\"/>", strokeColor)
                                 : string.Format("<Setter Property=\"Stroke\" Value=\"{0}\"/>", fillColor));

            // Throws if the formatted text is not valid XAML or its root is not a ControlTemplate.
            return LoadControl<ControlTemplate>(xaml);
        }

        /// <summary>
        /// Create triangle control template.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="fillColor"></param>
        /// <param name="strokeColor"></param>
        /// <returns></returns>
        public static ControlTemplate CreateTriangle(int size, Color fillColor, Color? strokeColor = null)
        {
            // With Stretch Fill, the path geometry is stretched to exactly size by size, so its
            // own coordinates do not set the marker's size.
            string xaml =
                    @"<ControlTemplate>
                    <Path Data=""M119.75,95.5 L135.3125,95.4375 127.50025,111.75504 z"" 
                            Height=""{0}"" Width=""{0}"" Stretch=""Fill"" >
                        <Path.Fill>
                            <LinearGradientBrush StartPoint=""1,0"" EndPoint=""0,1"">
                                <GradientStop Color=""White"" Offset=""-0.5"" />
                                <GradientStop Color=""{1}"" Offset=""1.0"" />
                            </LinearGradientBrush>
                        </Path.Fill>
                        {2}
                    </Path>
                      
                  </ControlTemplate>";

            // Here the stroke is a Path.Stroke property element whose text content is converted to
            // a brush. The rectangle and ellipse use a style setter instead.
            xaml =
                 string.Format(xaml,
                               size,
                               fillColor,
                               strokeColor != null ?
                               string.Format("<Path.Stroke>{0}</Path.Stroke>", strokeColor) :
                               string.Format("<Path.Stroke>{0}</Path.Stroke>", fillColor));

            return LoadControl<ControlTemplate>(xaml);
        }

        /// <summary>
        /// Create diamond control template.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="fillColor"></param>
        /// <param name="strokeColor"></param>
        /// <returns></returns>
        public static ControlTemplate CreateDiamond(int size, Color fillColor, Color? strokeColor = null)
        {
            // Same layout as the triangle; only the path geometry differs, and it is likewise
            // stretched to size by size.
            string xaml =
                    @"<ControlTemplate>
                    <Path Data=""M119.4375,55.3125 L127.4995,63.438 135.56199,55.500512 127.49925,47.562523 z"" 
                            Height=""{0}"" Width=""{0}"" Stretch=""Fill"" >
                        <Path.Fill>
                            <LinearGradientBrush StartPoint=""1,0"" EndPoint=""0,1"">
                                <GradientStop Color=""White"" Offset=""-0.5"" />
                                <GradientStop Color=""{1}"" Offset=""1.0"" />
                            </LinearGradientBrush>
                        </Path.Fill>
                        {2}
                    </Path>
                  </ControlTemplate>";

            xaml =
                 string.Format(xaml,
                               size,
                               fillColor,
                               strokeColor != null ?
                               string.Format("<Path.Stroke>{0}</Path.Stroke>", strokeColor) :
                               string.Format("<Path.Stroke>{0}</Path.Stroke>", fillColor));

            return LoadControl<ControlTemplate>(xaml);
        }

        /// <summary>
        /// Create cross control template.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="fillColor"></param>
        /// <param name="strokeColor"></param>
        /// <returns></returns>
        public static ControlTemplate CreateCross(int size, Color fillColor, Color? strokeColor = null)
        {
            // The cross has no fill, so {1} does not appear and fillColor is never placed in the
            // text.
            string xaml =
                    @"<ControlTemplate>
                    <Path Data=""M0.5,0.5 L15,15 M0.5,15 L15,0.5"" 
                          Height=""{0}"" Width=""{0}"" Stretch=""Fill"" >
                        {2}
                    </Path>
                  </ControlTemplate>";

            // fillColor matters here only as the stroke fallback. A path with neither fill nor
            // stroke draws nothing, and the fallback always gives the cross a visible stroke.
            xaml =
                 string.Format(xaml,
                               size,
                               fillColor,
                               strokeColor != null ?
                               string.Format("<Path.Stroke>{0}</Path.Stroke>", strokeColor) :
                               string.Format("<Path.Stroke>{0}</Path.Stroke>", fillColor));

            return LoadControl<ControlTemplate>(xaml);
        }

        /// <summary>
        /// Create ellipse control template.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="fillColor"></param>
        /// <param name="strokeColor"></param>
        /// <returns></returns>
        public static ControlTemplate CreateEllipse(int size, Color fillColor, Color? strokeColor = null)
        {
            // Same structure as the rectangle template with an Ellipse in its place, so the marker
            // is a circle of diameter size.
            string xaml =
                  @"<ControlTemplate>
                    <Ellipse Height=""{0}"" Width=""{0}"" >
                      <Ellipse.Style>
                        <Style TargetType=""Ellipse"">
                          <Setter Property=""Visibility"" Value=""Visible""/>
                          <Setter Property=""Fill"" >
                            <Setter.Value>
                                <LinearGradientBrush EndPoint=""0,1"" StartPoint=""1,0"">
                                        <GradientStop Color=""White"" Offset=""-0.5""/>
                                        <GradientStop Color=""{1}"" Offset=""1.0""/>
                                </LinearGradientBrush>
                            </Setter.Value>
                          </Setter>
                          {2}
                        </Style>
                      </Ellipse.Style>
                    </Ellipse>
                  </ControlTemplate>";

            xaml =
                 string.Format(xaml,
                               size,
                               fillColor,
                               strokeColor != null ?
                                 string.Format("<Setter Property=\"Stroke\" Value=\"{0}\"/>", strokeColor)
                                 : string.Format("<Setter Property=\"Stroke\" Value=\"{0}\"/>", fillColor));

            return LoadControl<ControlTemplate>(xaml);
        }

        /// <summary>
        /// Load the control from the xaml string.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xaml"></param>
        /// <returns></returns>
        private static T LoadControl<T>(string xaml)
        {
            // ASCII encoding turns any non-ASCII character in the text into '?', so values outside
            // that range would be altered before parsing.
            using (MemoryStream xamlStream = new MemoryStream(Encoding.ASCII.GetBytes(xaml)))
            {
                var context = new ParserContext();
                // Mapping the empty prefix to the WPF presentation namespace lets ControlTemplate,
                // shapes and brushes resolve without an xmlns attribute in the template text.
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                // Mapping the x prefix makes x: attributes usable in the template text.
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

                // XamlReader.Load reads the stream during this call, so the using block can
                // dispose it on return. The cast throws InvalidCastException if the root element
                // is not a T.
                return (T)XamlReader.Load(xamlStream, context);
            }
        }

    }
}

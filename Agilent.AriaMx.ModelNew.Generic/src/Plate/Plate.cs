/*
 * A rectangular grid of wells with content of any type, adding standard plate dimensions and XML
 * wrapping to the base grid. The constants give the width, the height and the total optical path
 * count for 24-, 48-, 96- and 384-well plates, with six paths per well; the 96-well size is the
 * default. GetNewSelectedPlateBoundary turns a start position and a size into the inclusive index
 * rectangle that ShallowPlateSelectionModel uses for bounded selection.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;


namespace Agilent.AriaMx.ModelNew.Generic.Plate
{
    public class Plate<TWell> : ElementGrid<TWell>, IPlate<TWell>
    {
        #region Interface 

        #region Define many types of commonly well-known named constants

        public const int APP_DEFAULT_PLATE_24_WELLS_WIDTH = 6;
        public const int APP_DEFAULT_PLATE_24_WELLS_HEIGHT = 4;
        /// <summary>
        /// 6 times 4 wells times 6 paths gives 144; the same product gives 288, 576 and 2304 for
        /// the larger plates below.
        /// </summary>
        public const int APP_DEFAULT_PLATE_24_WELLS_OPTICAL_PATH_COUNT =
            APP_DEFAULT_PLATE_24_WELLS_WIDTH * APP_DEFAULT_PLATE_24_WELLS_HEIGHT * OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT;

        public const int APP_DEFAULT_PLATE_48_WELLS_WIDTH = 8;
        public const int APP_DEFAULT_PLATE_48_WELLS_HEIGHT = 6;
        public const int APP_DEFAULT_PLATE_48_WELLS_OPTICAL_PATH_COUNT =
            APP_DEFAULT_PLATE_48_WELLS_WIDTH * APP_DEFAULT_PLATE_48_WELLS_HEIGHT * OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT;

        public const int APP_DEFAULT_PLATE_96_WELLS_WIDTH = 12;
        public const int APP_DEFAULT_PLATE_96_WELLS_HEIGHT = 8;
        public const int APP_DEFAULT_PLATE_96_WELLS_OPTICAL_PATH_COUNT =
            APP_DEFAULT_PLATE_96_WELLS_WIDTH * APP_DEFAULT_PLATE_96_WELLS_HEIGHT * OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT;

        public const int APP_DEFAULT_PLATE_384_WELLS_WIDTH = 24;
        public const int APP_DEFAULT_PLATE_384_WELLS_HEIGHT = 16;
        public const int APP_DEFAULT_PLATE_384_WELLS_OPTICAL_PATH_COUNT =
            APP_DEFAULT_PLATE_384_WELLS_WIDTH * APP_DEFAULT_PLATE_384_WELLS_HEIGHT * OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT;

        public const string WELLS_PER_PLATE = "WellsPerPlate";

        #endregion Define many types of commonly well-known named constants

        #region IPlate implementation
        /// <summary>
        /// Counts grid elements, that is wells, not the optical paths inside them.
        /// </summary>
        public int WellCount
        {
            get { return this.ElementCount; }
        }

        /// <summary>
        /// Static members of a generic class are kept per closed type, so Plate&lt;bool&gt; and
        /// Plate&lt;OpticalPathList&lt;bool&gt;&gt; each hold their own LoadPlateWidth and
        /// LoadPlateHeight values.
        /// </summary>
        public static int LoadPlateWidth { get; set; }
        public static int LoadPlateHeight { get; set; }
        public static int DefaultPlateWidth { get { return APP_DEFAULT_PLATE_96_WELLS_WIDTH; } }
        public static int DefaultPlateHeight { get { return APP_DEFAULT_PLATE_96_WELLS_HEIGHT; } }

        /// <summary>
        /// 12 times 8 times 6 gives 576 for the default plate.
        /// </summary>
        public static int DefaultPlateTotalOpticalPathCount
        {
            get { return DefaultPlateWidth * DefaultPlateHeight * OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT; }
        }

        /// <summary>
        /// End indices are inclusive: start column 2 with width 3 gives columns 2 to 4, and a width
        /// or height of 0 gives an end index one below the start.
        /// </summary>
        public static ShallowPlateBoundary GetNewSelectedPlateBoundary(int startWidthIndex, int startHeightIndex, int width, int height)
        {
            ShallowPlateBoundary p = new ShallowPlateBoundary
            {
                StartColumnBoundIndex = startWidthIndex,
                EndColumnBoundIndex = startWidthIndex + width - 1,
                StartRowBoundIndex = startHeightIndex,
                EndRowBoundIndex = startHeightIndex + height - 1
            };

            return p;
        }

        #endregion IPlate IPlate implementation
        #endregion Interface

        #region IXmlSerializable interface implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads one node and hands off to the base reader only when that node is a Plate element,
        /// then reads one more node to step past the end; any other element leaves the grid
        /// unchanged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Advance the reader to the start element.
            reader.Read();

            // Call ReadXml for your custom fields.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Plate")
            {
                base.ReadXml(reader);
            }

            // Advance the reader just past the end element.
            reader.Read();
        }

        /// <summary>
        /// Wraps the base grid's output in a Plate element, matching the name that ReadXml checks
        /// for.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Write custom XML output.
            writer.WriteStartElement("Plate");

            // Call base class and allow it to add to the element.
            base.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion IXmlSerializable interface implementation
    }
}

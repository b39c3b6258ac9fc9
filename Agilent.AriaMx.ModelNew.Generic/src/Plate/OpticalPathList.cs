/*
 * A serializable list of per-optical-path values used as the payload of each plate well.
 * OpticalPathCount and SetOpticalPathCount are another name for the base list's element count. The
 * static delegates create a six-element, all-false boolean list, or set every element of a list to
 * true or false. The XML methods wrap the base list's content in an OpticalPathList element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;


namespace Agilent.AriaMx.ModelNew.Generic.Plate
{
    [Serializable()]
    public class OpticalPathList<TOpticalPath> : ElementList<TOpticalPath>, IOpticalPathList<TOpticalPath>
    {
        #region Interface 

        public int OpticalPathCount
        {
            get { return this.ElementCount; }
            set { SetOpticalPathCount(value); }
        }

        public void SetOpticalPathCount(int newCount)
        {
            SetElementCount(newCount);
        }

        #region Define commonly well-known named constants

        /// <summary>
        /// Number of optical paths per well in the default plate; Plate multiplies it by width and
        /// height to get the per-plate path totals.
        /// </summary>
        public const int APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT = 6;
        public const string OPTICAL_PATH_LIST = "OpticalPathList";

        #endregion Define commonly well-known named constants

        #region Define commonly used well-known static delegates

        public static readonly GenerateAction<OpticalPathList<bool>> GenerateBoolListAction =
            () =>
            {
                OpticalPathList<bool> platePayload = new OpticalPathList<bool>();

                // The element generator is supplied before the count is set, the same order that
                // DeepPlateSelectionModel.GenerateDefault uses.
                platePayload.InitializeDefault(() => false);

                platePayload.SetOpticalPathCount(APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT);

                return platePayload;
            }
        ;

        public static readonly ChangeAction<OpticalPathList<bool>> ChangeListElementsToFalse =
            (list) =>
            {
                // Loops up to ElementCount, so it covers whatever length the list has, not just
                // the default six.
                for (int index = 0; index < list.ElementCount; index++)
                {
                    list[index] = false;
                }
            }
        ;

        public static readonly ChangeAction<OpticalPathList<bool>> ChangeListElementsToTrue =
            (list) =>
            {
                for (int index = 0; index < list.ElementCount; index++)
                {
                    list[index] = true;
                }
            }
        ;

        #endregion Define commonly used well-known static delegates

        #endregion Interface

        #region IXmlSerializable interface implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the node after the current one. The base reader runs only if that node is an
        /// OpticalPathList element; otherwise the list keeps its current contents, and the trailing
        /// Read still consumes a node.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Advance the reader to the start element.
            reader.Read();

            // Call ReadXml for your custom fields.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == OPTICAL_PATH_LIST)
            {
                base.ReadXml(reader);
            }

            // Advance the reader just past the end element.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Write custom XML output.
            writer.WriteStartElement(OPTICAL_PATH_LIST);

            // Call base class and allow it to add to the element.
            base.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion IXmlSerializable interface implementation
    }
}

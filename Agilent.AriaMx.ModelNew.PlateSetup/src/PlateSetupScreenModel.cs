/*
 * Holds the plate setup screen's state: a plate protocol model, a shallow plate selection model
 * sized to the same grid, and the current screen mode. The main constructor sizes the selection to
 * the protocol's width and height, with bounds that cover the whole grid. It then listens to the
 * protocol's ElementChanged event, so a grid size change resizes the selection. WriteXml emits a
 * PlateSetup element carrying the screen mode and the protocol, followed by a ShallowSelection
 * element, and ReadXml walks them in the same order. ClearModel and Dispose detach that handler
 * before dropping the references.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    /// <summary>
    /// Root element name used when the model is serialized as a whole; WriteXml writes the
    /// PlateSetup and ShallowSelection elements inside it.
    /// </summary>
    [XmlRoot("ApplicationPlate")]
    public class PlateSetupScreenModel : MajorScreenModel, IPlateSetupScreenModel, IXmlSerializable
    {
        #region Members

        public const string PLATESETUP_FILENAME = "PlateSetup.xml";
        public const string TARGETS_FILENAME = "Targets.xml";

        #region IO Keys

        /// <summary>
        /// Element name shared by WriteXml and ReadXml for the protocol section; renaming it stops
        /// ReadXml from finding that section in files already written under this name.
        /// </summary>
        public const string PLATESETUP_KEY = "PlateSetup";

        #endregion
        
        /// <summary>
        /// Protocol being set up; null after ClearModel or Dispose.
        /// </summary>
        private IPlateProtocolModel m_plateProtocolModel;

        private ScreenMode m_currentScreenMode;

        /// <summary>
        /// Selection grid kept at the protocol's width and height; null after ClearModel or
        /// Dispose.
        /// </summary>
        private ShallowPlateSelectionModel m_shallowPlateSelectionModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <seealso cref="DefaultGenerateAction"/>
        public PlateSetupScreenModel() : this(PlateProtocolModel.DefaultGenerateAction()) { }

        public PlateSetupScreenModel(IPlateProtocolModel plateProtocolModel)
        {
            m_plateProtocolModel = plateProtocolModel;

            m_shallowPlateSelectionModel = ShallowPlateSelectionModel.DefaultGenerateAction();
            // The selection must take the protocol's size before the boundary is built, because
            // the end indexes below are read back from the selection's own Width and Height.
            m_shallowPlateSelectionModel.SetDimensions
                (
                  m_plateProtocolModel.Width,
                  m_plateProtocolModel.Height
                );
            // Bounds are inclusive and span the whole grid: for a 12 by 8 plate,
            // EndColumnBoundIndex is 11 and EndRowBoundIndex is 7.
            ShallowPlateBoundary shallowPlateBoundary = new ShallowPlateBoundary();
            shallowPlateBoundary.StartColumnBoundIndex = 0;
            shallowPlateBoundary.StartRowBoundIndex = 0;
            shallowPlateBoundary.EndColumnBoundIndex = m_shallowPlateSelectionModel.Width - 1;
            shallowPlateBoundary.EndRowBoundIndex = m_shallowPlateSelectionModel.Height - 1;
            m_shallowPlateSelectionModel.Boundaries = shallowPlateBoundary;

            // From here on the protocol holds a reference to this model through the handler until
            // ClearModel or Dispose removes it.
            plateProtocolModel.ElementChanged += ElementChangedHandler;
        }

        /// <summary>
        /// Uses both models as given: neither is resized or bounded, and no ElementChanged handler
        /// is attached, so grid size changes do not reach the selection for instances built this
        /// way.
        /// </summary>
        public PlateSetupScreenModel(PlateProtocolModel plateProtocolModel, ShallowPlateSelectionModel shallowPlateSelectionModel)
        {
            m_plateProtocolModel = plateProtocolModel;
            m_shallowPlateSelectionModel = shallowPlateSelectionModel;
        }

        #endregion

        #region Properties

        public IPlateProtocolModel PlateProtocol
        {
            get { return m_plateProtocolModel; }
        }

        /// <summary>
        /// Left out of automatic serialization; WriteXml writes the selection under
        /// ShallowSelection instead.
        /// </summary>
        [XmlIgnore()]
        public ShallowPlateSelectionModel ShallowPlateSelection
        {
            get { return m_shallowPlateSelectionModel; }
        }

        public ScreenMode CurrentScreenMode
        {
            get
            {
                return m_currentScreenMode;
            }
            set
            {
                m_currentScreenMode = value;
            }
        }

        #endregion

        #region Methods
        public string[] GetDisplayTargets()
        {
            return PlateProtocol.GetUniqueAssignedDyeNames().ToArray();
        }

        public string[] GetDisplayWells()
        {
            // Uses each well type's Abbreviation, so UNKNOWN shows as "Unknown" and NTC shows as
            // "NTC".
            return PlateProtocol.GetUniqueWellTypes().Select(a => a.Abbreviation).ToArray();
        }
        
        /// <summary>
        /// Performs all the clean up that needs to happen on removing the model from application
        /// </summary>
        public void ClearModel()
        {
            // Only detaches the handler and drops the references; unlike Dispose, it does not
            // dispose either model.
            if (m_plateProtocolModel != null)
            {
                m_plateProtocolModel.ElementChanged -= ElementChangedHandler;                
            }
            m_plateProtocolModel = null;

            m_shallowPlateSelectionModel = null;
        }

        #region IO Methods

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Steps past the start tag of the enclosing element, so MoveToContent can land on the
            // PlateSetup element.
            reader.Read();

            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == PLATESETUP_KEY)
            {
                // When the attribute is absent, the current screen mode is kept.
                if (reader["ScreenMode"] != null)
                {
                    // The property's type is ScreenMode, so the attribute text is parsed as a
                    // ScreenMode member name; Enum.Parse throws if the text names no member.
                    this.CurrentScreenMode = (ScreenMode)Enum.Parse(GetType().GetProperty("CurrentScreenMode").PropertyType, reader["ScreenMode"]);
                }

                m_plateProtocolModel.ReadXml(reader);
                reader.Read();
            }
            reader.Read();

            // ShallowSelection is optional; if it is not found here, the selection keeps its
            // current state.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ShallowSelection")
            {
                m_shallowPlateSelectionModel.ReadXml(reader);
            }
            reader.Read();

            // Wizard only settings are reset when the plate was not saved in wizard mode.
            if (this.CurrentScreenMode != ScreenMode.Wizard && m_plateProtocolModel.WizardSettings != null)
            {
                m_plateProtocolModel.WizardSettings.IsTemplateMode = false;
                m_plateProtocolModel.WizardSettings.UsingEntirePlate = false;
                m_plateProtocolModel.WizardSettings.IsSingleWellSample = false;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The order must match ReadXml: PlateSetup with its ScreenMode attribute first, then
            // ShallowSelection.
            writer.WriteStartElement(PLATESETUP_KEY);
            writer.WriteAttributeString("ScreenMode", this.CurrentScreenMode.ToString());
            m_plateProtocolModel.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("ShallowSelection");
            m_shallowPlateSelectionModel.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_plateProtocolModel != null)
                {
				    // The handler is detached before the protocol is disposed; both fields are
				    // then nulled, so a second call skips both blocks.
				    m_plateProtocolModel.ElementChanged -= ElementChangedHandler;
                    m_plateProtocolModel.Dispose();
                    m_plateProtocolModel = null;
                }
                if (m_shallowPlateSelectionModel != null)
                {
                    m_shallowPlateSelectionModel.Dispose();
                    m_shallowPlateSelectionModel = null;
                }
            }
        }
        #endregion

        #endregion

        #region Other Methods

        private void ElementChangedHandler(object sender, ElementChangedEventArgs e)
        {
            // Only grid size changes matter here, and the new size is read from the protocol
            // rather than from the event args.
            if (e is GridSizeChangedEventArgs)
            {
                int newWidth = m_plateProtocolModel.Width;
                int newHeight = m_plateProtocolModel.Height;

                m_shallowPlateSelectionModel.SetDimensions(newWidth, newHeight);
            }
        }

        #endregion
    }
}

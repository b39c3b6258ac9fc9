/*
 * Defines classes that XmlSerializer maps to and from elements in the RDML schema namespace. Order
 * fixes the sequence of child elements, and XmlAttribute puts each id on its element. Classes the
 * editor binds derive from RdmlNotifyingType and keep their values in private fields so each
 * setter can raise PropertyChanged; the others are plain auto-property holders. Optional
 * value-typed elements follow the serializer's Specified convention: the element is written only
 * when the matching flag is true, and reading a document sets the flag when the element is
 * present.
 */
namespace Agilent.AriaMx.Infrastructure
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Base of the RDML types whose changes the RDML editor watches.
    /// </summary>
    public abstract class RdmlNotifyingType : INotifyPropertyChanged
    {
        /// <summary>
        /// The field: target applies to the compiler-generated delegate field behind the event, so
        /// binary serialization skips the subscribers instead of trying to serialize them with the
        /// object.
        /// </summary>
        [field: System.NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is public so every derived setter can raise the event. With no subscribers it does
        /// nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate into a local first means a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// An experimenter (RDML experimenterType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class ExperimenterType
    {
        [XmlElement("firstName", Order = 0)]
        public string FirstName { get; set; }

        [XmlElement("lastName", Order = 1)]
        public string LastName { get; set; }

        [XmlElement("email", Order = 2)]
        public string Email { get; set; }

        [XmlElement("labName", Order = 3)]
        public string LabName { get; set; }

        [XmlElement("labAddress", Order = 4)]
        public string LabAddress { get; set; }

        /// <summary>
        /// Written as an id attribute of the experimenter element rather than as a child element.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// A documentation note (RDML documentationType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class DocumentationType : RdmlNotifyingType
    {
        private string m_text;

        private string m_id;

        [XmlElement("text", Order = 0)]
        public string Text
        {
            get { return m_text; }
            // PropertyChanged is raised only when the value actually differs. String != compares
            // contents, so assigning an equal string raises nothing.
            set { if (m_text != value) { m_text = value; OnPropertyChanged("Text"); } }
        }

        [XmlAttribute("id")]
        public string Id
        {
            get { return m_id; }
            set { if (m_id != value) { m_id = value; OnPropertyChanged("Id"); } }
        }
    }

    /// <summary>
    /// A dye (RDML dyeType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class DyeType
    {
        [XmlElement("description", Order = 0)]
        public string Description { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// An experiment with its runs (RDML experimentType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class ExperimentType
    {
        /// <summary>
        /// XmlElement on a list without XmlArray writes one documentation element per item directly
        /// inside the experiment, with no wrapper element. A null or empty list writes none.
        /// </summary>
        [XmlElement("documentation", Order = 0)]
        public List<IdReferencesType> Documentation { get; set; }

        [XmlElement("run", Order = 1)]
        public List<RunType> Run { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// The cDNA synthesis of a sample (RDML cdnaSynthesisMethodType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class CdnaSynthesisMethodType : RdmlNotifyingType
    {
        private string m_enzyme;

        private PrimingMethodType m_primingMethod;

        private bool m_primingMethodSpecified;

        private bool m_dnaseTreatment;

        private IdReferencesType m_thermalCyclingConditions;

        [XmlElement("enzyme", Order = 0)]
        public string Enzyme
        {
            get { return m_enzyme; }
            set { if (m_enzyme != value) { m_enzyme = value; OnPropertyChanged("Enzyme"); } }
        }

        [XmlElement("primingMethod", Order = 1)]
        public PrimingMethodType PrimingMethod
        {
            get { return m_primingMethod; }
            set { if (m_primingMethod != value) { m_primingMethod = value; OnPropertyChanged("PrimingMethod"); } }
        }

        /// <summary>
        /// XmlIgnore keeps this flag out of the XML. Under the Specified convention, primingMethod
        /// is written only when the flag is true, so setting PrimingMethod alone does not make the
        /// element appear.
        /// </summary>
        [XmlIgnore]
        public bool PrimingMethodSpecified
        {
            get { return m_primingMethodSpecified; }
            set { if (m_primingMethodSpecified != value) { m_primingMethodSpecified = value; OnPropertyChanged("PrimingMethodSpecified"); } }
        }

        /// <summary>
        /// There is no DnaseTreatmentSpecified flag, so dnaseTreatment is always written, including
        /// when it is false.
        /// </summary>
        [XmlElement("dnaseTreatment", Order = 2)]
        public bool DnaseTreatment
        {
            get { return m_dnaseTreatment; }
            set { if (m_dnaseTreatment != value) { m_dnaseTreatment = value; OnPropertyChanged("DnaseTreatment"); } }
        }

        /// <summary>
        /// The serializer omits a null reference here, so this element is optional without needing
        /// a Specified flag.
        /// </summary>
        [XmlElement("thermalCyclingConditions", Order = 3)]
        public IdReferencesType ThermalCyclingConditions
        {
            get { return m_thermalCyclingConditions; }
            set { if (m_thermalCyclingConditions != value) { m_thermalCyclingConditions = value; OnPropertyChanged("ThermalCyclingConditions"); } }
        }
    }

    /// <summary>
    /// A commercial assay of a target (RDML commercialAssayType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class CommercialAssayType : RdmlNotifyingType
    {
        private string m_company;

        private string m_orderNumber;

        [XmlElement("company", Order = 0)]
        public string Company
        {
            get { return m_company; }
            set { if (m_company != value) { m_company = value; OnPropertyChanged("Company"); } }
        }

        [XmlElement("orderNumber", Order = 1)]
        public string OrderNumber
        {
            get { return m_orderNumber; }
            set { if (m_orderNumber != value) { m_orderNumber = value; OnPropertyChanged("OrderNumber"); } }
        }
    }

    /// <summary>
    /// The software that collected the run (RDML dataCollectionSoftwareType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class DataCollectionSoftwareType
    {
        [XmlElement("name", Order = 0)]
        public string Name { get; set; }

        [XmlElement("version", Order = 1)]
        public string Version { get; set; }
    }

    /// <summary>
    /// The data of one target in a reaction (RDML dataType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class DataType
    {
        [XmlElement("tar", Order = 0)]
        public IdReferencesType Tar { get; set; }

        /// <summary>
        /// Cq is written only when CqSpecified is true. A Cq of 0 with the flag false produces the
        /// same output as no Cq.
        /// </summary>
        [XmlElement("cq", Order = 1)]
        public float Cq { get; set; }

        [XmlIgnore]
        public bool CqSpecified { get; set; }

        /// <summary>
        /// The adp and then the mdp points repeat directly under the data element, in list order,
        /// after tar and cq.
        /// </summary>
        [XmlElement("adp", Order = 2)]
        public List<DpAmpCurveType> Adp { get; set; }

        [XmlElement("mdp", Order = 3)]
        public List<DpMeltingCurveType> Mdp { get; set; }
    }

    /// <summary>
    /// An amplification data point (RDML dpAmpCurveType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class DpAmpCurveType
    {
        /// <summary>
        /// Cyc and Fluor have no Specified flag and are always written; only Tmp is optional.
        /// </summary>
        [XmlElement("cyc", Order = 0)]
        public float Cyc { get; set; }

        [XmlElement("tmp", Order = 1)]
        public float Tmp { get; set; }

        [XmlIgnore]
        public bool TmpSpecified { get; set; }

        [XmlElement("fluor", Order = 2)]
        public float Fluor { get; set; }
    }

    /// <summary>
    /// A melting curve data point (RDML dpMeltingCurveType).
    /// </summary>
    [XmlType(Namespace = "http://www.rdml.org")]
    public sealed class DpMeltingCurveType
    {
        /// <summary>
        /// Unlike an amplification point, a melting point has no optional field, so both values are
        /// always written.
        /// </summary>
        [XmlElement("tmp", Order = 0)]
        public float Tmp { get; set; }

        [XmlElement("fluor", Order = 1)]
        public float Fluor { get; set; }
    }
}

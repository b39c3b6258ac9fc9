/*
 * Defines the fixed set of qPCR well types as static instances, each with a name, an abbreviation
 * and a description, along with read-only lists of the types each experiment type allows.
 * GetExperimentWells maps a ProtocolType to one of those lists. GetWellType turns a stored string
 * back into an instance by matching either Name or Abbreviation, falling back to UNKNOWN for
 * unmatched text. The constructors are private, so the static fields are the whole set of
 * instances. Every list ends with the null entry NULL, so code that walks a list has to allow for
 * a null element, as GetWellType does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

using System.Collections.ObjectModel;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    /// <summary>
    /// Current supported Well Types used in Protocol.  This will be used in source code and saved in Xml, keep names constrained.
    /// </summary>
    [Serializable]
    public class QpcrWellType : IWellType
    {
        #region Standard Well Types...

        /// <summary>
        /// Built with the two-argument constructor, so Name and Abbreviation are both
        /// "&lt;Blank&gt;"; NAC and NTC are built the same way.
        /// </summary>
        public static QpcrWellType BLANK = new QpcrWellType("<Blank>", "Clear all well types");
        /// <summary>
        /// The three-argument form takes the name first and then the abbreviation, so Name is
        /// "UNKNOWN" and Abbreviation is "Unknown"; ToString returns "Unknown".
        /// </summary>
        public static QpcrWellType UNKNOWN = new QpcrWellType("UNKNOWN", "Unknown", "Contains a complete reaction mixture including a test template that contains an unknown amount of the specific target.");
        public static QpcrWellType BUFFER = new QpcrWellType("BUFFER", "Buffer", "Contains only bufer, used to monitor the background fluorescence attributable to the buffer.");
        public static QpcrWellType NAC = new QpcrWellType("NAC", "No amplification control; contains all reaction components except DNA polymerase.");
        public static QpcrWellType NTC = new QpcrWellType("NTC", "No template control; contains all reaction components except the template nucleic acid.");
        /// <summary>
        /// STANDARD appears in the QuantitativePCR, ComparativeQuantification, UserDefined and ALL
        /// lists, but not in AlleleDiscrimination, PlateRead or HRMCalibrationPlate.
        /// </summary>
        public static QpcrWellType STANDARD = new QpcrWellType("STANDARD", "Standard", "Contains a complete reaction mixture including a known concentration of target nucleic acid.  Used to generate a standard curve, which is then used to relate the threshold cycle (Ct) to initial template quantity in Unknown wells.");
        /// <summary>
        /// CALIBRATOR is offered only by ComparativeQuantification, UserDefined and ALL.
        /// </summary>
        public static QpcrWellType CALIBRATOR = new QpcrWellType("CALIBRATOR", "Calibrator", "Contains a complete reaction mixture including a characterized target. The level of a gene of interest in the Calibrator wells is set to 1.0 for comparison to the relative quantities in Unknown samples.");
        public static QpcrWellType NO_RT = new QpcrWellType("NO_RT", "No RT", "No reverse transcriptase control; contains all QRT-PCR reaction components except reverse transcriptase.");
        /// <summary>
        /// NOT_IN_USE is in ALL only, so GetExperimentWells offers it just through its default
        /// case.
        /// </summary>
        public static QpcrWellType NOT_IN_USE = new QpcrWellType("NOT_IN_USE", "Not in Use", "Optional designation for wells that are not in use.  It is not necessary to define any unused wells.  This well type is equivalent to an unassigned well.");
        
        /// <summary>
        /// The two allele controls share one description and differ only in Name and Abbreviation,
        /// which is what Equals and GetWellType compare.
        /// </summary>
        public static QpcrWellType ALLELE_A_POSITIVE_CONTROL = new QpcrWellType("ALLELE_A_POSITIVE_CONTROL", "Homo Allele A", "Contains all reaction components including template known to be positive for the target sequence that is detected with the specified dye.  Positive control well types available correspond to the dyes defined in Optics Configuration.  This well type assignment, which qualitatively designates a positive signal for the target without specifying the absolute amount, is rarely used in QPCR experiments.  (Most QPCR experiments will include Standard wells with knonw amounts of target.)");
        public static QpcrWellType ALLELE_B_POSITIVE_CONTROL = new QpcrWellType("ALLELE_B_POSITIVE_CONTROL", "Homo Allele B", "Contains all reaction components including template known to be positive for the target sequence that is detected with the specified dye.  Positive control well types available correspond to the dyes defined in Optics Configuration.  This well type assignment, which qualitatively designates a positive signal for the target without specifying the absolute amount, is rarely used in QPCR experiments.  (Most QPCR experiments will include Standard wells with knonw amounts of target.)");
        /// <summary>
        /// A plain null, not an instance; it is added to every list as an entry and has no
        /// properties to read.
        /// </summary>
        public static QpcrWellType NULL = null;
        /// <summary>
        /// Static fields initialize in textual order, so each instance must be declared above the
        /// lists that use it; moving a list above an instance would capture null in that instance's
        /// place.
        /// </summary>
        public static QpcrWellType MIXED_POSITIVE_CONTROL = new QpcrWellType("MIXED_POSITIVE_CONTROL", "Hetero", "Mixed AB (Heterozygous) Control");

        /// <summary>
        /// Default list of well types
        /// </summary>
        public static ReadOnlyCollection<QpcrWellType> ALL = new ReadOnlyCollection<QpcrWellType>(new List<QpcrWellType>(){BLANK,
                                                                                                                                      UNKNOWN,
                                                                                                                                      BUFFER,
                                                                                                                                      NAC,
                                                                                                                                      NTC,
                                                                                                                                      STANDARD,
                                                                                                                                      CALIBRATOR,
                                                                                                                                      NO_RT,
                                                                                                                                      NOT_IN_USE,
                                                                                                                                      ALLELE_A_POSITIVE_CONTROL,
                                                                                                                                      ALLELE_B_POSITIVE_CONTROL,
                                                                                                                                      MIXED_POSITIVE_CONTROL,
                                                                                                                                      NULL});

        /// <summary>
        /// Well types that can be used in Quantitative Experiments
        /// </summary>
        public static ReadOnlyCollection<QpcrWellType> QuantitativePCR = new ReadOnlyCollection<QpcrWellType>(new List<QpcrWellType>(){BLANK,
                                                                                                                                      UNKNOWN,
                                                                                                                                      BUFFER,
                                                                                                                                      NAC,
                                                                                                                                      NTC,
                                                                                                                                      STANDARD,
                                                                                                                                      NO_RT,
                                                                                                                                      NULL});
        /// <summary>
        /// Well types that can be used in Comparative Quantification Experiments
        /// </summary>
        public static ReadOnlyCollection<QpcrWellType> ComparativeQuantification = new ReadOnlyCollection<QpcrWellType>(new List<QpcrWellType>(){BLANK,
                                                                                                                                      UNKNOWN,
                                                                                                                                      CALIBRATOR,
                                                                                                                                      STANDARD,
                                                                                                                                      NTC,
                                                                                                                                      NO_RT,
                                                                                                                                      NAC,
                                                                                                                                      BUFFER,
                                                                                                                                      NULL});
        /// <summary>
        /// Well types that can be used in Allele Discrimination Experiments
        /// </summary>
        public static ReadOnlyCollection<QpcrWellType> AlleleDiscrimination = new ReadOnlyCollection<QpcrWellType>(new List<QpcrWellType>(){BLANK,
                                                                                                                                      UNKNOWN,
                                                                                                                                      NTC,
                                                                                                                                      ALLELE_A_POSITIVE_CONTROL,
                                                                                                                                      ALLELE_B_POSITIVE_CONTROL,
                                                                                                                                      MIXED_POSITIVE_CONTROL,
                                                                                                                                      NULL});
        /// <summary>
        /// Well types that can be used in Plate Read Experiments
        /// </summary>
        public static ReadOnlyCollection<QpcrWellType> PlateRead = new ReadOnlyCollection<QpcrWellType>(new List<QpcrWellType>(){BLANK,
                                                                                                                                      UNKNOWN,
                                                                                                                                      NTC,
                                                                                                                                      NAC,
                                                                                                                                      BUFFER,
                                                                                                                                      ALLELE_A_POSITIVE_CONTROL,
                                                                                                                                      ALLELE_B_POSITIVE_CONTROL,
                                                                                                                                      MIXED_POSITIVE_CONTROL,
                                                                                                                                      NULL});
        /// <summary>
        /// Well types that can be used in User defined Experiments
        /// </summary>
        public static ReadOnlyCollection<QpcrWellType> UserDefined = new ReadOnlyCollection<QpcrWellType>(new List<QpcrWellType>(){BLANK,
                                                                                                                                      UNKNOWN,
                                                                                                                                      BUFFER,
                                                                                                                                      NAC,
                                                                                                                                      NTC,
                                                                                                                                      STANDARD,
                                                                                                                                      CALIBRATOR,
                                                                                                                                      NO_RT,
                                                                                                                                      ALLELE_A_POSITIVE_CONTROL,
                                                                                                                                      ALLELE_B_POSITIVE_CONTROL,
                                                                                                                                      MIXED_POSITIVE_CONTROL,
                                                                                                                                      NULL});

        /// <summary>
        /// Well types that can be used in HRM calibration plates
        /// </summary>
        public static ReadOnlyCollection<QpcrWellType> HRMCalibrationPlate = new ReadOnlyCollection<QpcrWellType>(new List<QpcrWellType>(){  BLANK,
            UNKNOWN,
            BUFFER,
            NAC,
            NTC,
            NO_RT,
            NULL});

        #endregion

        #region Constants

        /// <summary>
        /// Keys accepted by GetColumnarDataForPropertyKey, matched there exactly and
        /// case-sensitively.
        /// </summary>
        public static string ABBREVIATION_KEY = "Well Type - Abbreviation";
        public static string NAME_KEY = "Well Type - Name";
        public static string DESCRIPTION_KEY = "Well Type - Description";

        #endregion

        #region Constructors

        /// <summary>
        /// Name is set to the abbreviation, so a lookup by either string finds the same type.
        /// </summary>
        private QpcrWellType(string abbreviation, string description)
            : this(abbreviation, abbreviation, description)
        {
        }

        /// <summary>
        /// Name comes before abbreviation here, which is the reverse of how the two-argument
        /// overload passes them on.
        /// </summary>
        private QpcrWellType(string name, string abbreviation, string description)
        {
            // Values are fixed at construction because the setters are private.
            Abbreviation = abbreviation;
            Name = name;
            Description = description;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A string which represents the well type abbreviation
        /// </summary>
        public string Abbreviation { get; private set; }

        /// <summary>
        /// A string which represents the complete well type name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A string which represents the description of the well type
        /// </summary>
        public string Description { get; private set;}
        #endregion

        #region Methods

        /// <summary>
        /// Retrieve a random well type
        /// </summary>
        /// <returns>a well type picked from the default list</returns>
        public static QpcrWellType GetRandom()
        {
            // The array handed over is ALL, which holds BLANK, NOT_IN_USE and the null entry as
            // well as the regular types.
            return ArrayOps.GetRandom<QpcrWellType>(ALL.ToArray());
        }

        /// <summary>
        /// Returns the well types that can be used in the specified experiment type
        /// </summary>
        /// <param name="experimentType">the experiment type</param>
        /// <returns>the well types allowed for the experiment type</returns>
        public static ReadOnlyCollection<QpcrWellType> GetExperimentWells(ProtocolType experimentType)
        {
            // Returns the shared read-only lists themselves, so callers cannot add or remove
            // entries.
            switch (experimentType)
            {
                // NULL (no protocol) gets the same list as QuantitativePCR.
                case ProtocolType.NULL:
                    return QuantitativePCR;
                case ProtocolType.QuantitativePCR:
                    return QuantitativePCR;
                case ProtocolType.AlleleDiscrimination:
                // Allele discrimination calibration shares the allele discrimination list.
                case ProtocolType.AlleleDiscriminationCalibration:
                    return AlleleDiscrimination;
                case ProtocolType.ComparativeQuantitation:
                    return ComparativeQuantification;
                case ProtocolType.PlateRead:
                    return PlateRead;
                case ProtocolType.UserDefined:
                    return UserDefined;
                case ProtocolType.HRMCalibrationPlate:
                    return HRMCalibrationPlate;
                default:
                    // Any protocol type not named above gets every type, the null entry included.
                    return ALL;
            }
        }
        
        /// <summary>
        /// Equality is decided by Abbreviation alone: Name and Description are ignored, and a null
        /// argument gives false. Because the argument is an IWellType, any implementation that has
        /// the same abbreviation counts as equal.
        /// </summary>
        public bool Equals(IWellType wellType)
        {
            if(wellType == null)
                return false;

            // String == is ordinal and case-sensitive, so "Unknown" matches UNKNOWN but "unknown"
            // does not.
            if(wellType.Abbreviation == Abbreviation)
                return true;
            
            return false;
        }

        /// <summary>
        /// Retrieves a QRT_WellType object based on its abbreviation string
        /// </summary>
        /// <param name="wellType">string representing well type abbreviation string</param>
        /// <returns>QRT_WellType object matching parameter well type abbreviation</returns>
        public static IWellType GetWellType(string wellType)
        {
            // Skips the null entry, then matches on either Abbreviation or Name:
            // GetWellType("STANDARD") matches by Name and GetWellType("Standard") by Abbreviation,
            // and both return STANDARD.
            var wells = ALL.Where<QpcrWellType>(x => x != null && (x.Abbreviation == wellType ||
                                                                   x.Name == wellType));
            // The deferred query is enumerated again by First, and the first match in ALL order
            // wins.
            if (wells.Count() > 0)
            {
                return wells.First();
            }

            // Non-empty text that matches nothing, such as "XYZ", maps to UNKNOWN instead of
            // failing, so unrecognised stored values still load.
            if(!String.IsNullOrEmpty(wellType)) // not empty but not found, return unknown well type.
            {
                return UNKNOWN;
            }

            // Null or empty input gives null, meaning no well type.
            return null;
        }

        /// <summary>
        /// Returns the abbreviation, a string that GetWellType accepts back.
        /// </summary>
        public override string ToString()
        {
            return Abbreviation;
        }

        #endregion

        #region IXmlSerializable Methods

        /// <summary>
        /// Maps the three key constants to the matching property. A null key throws
        /// NullReferenceException from key.Equals, and any other key throws DoesNotExecuteException
        /// with the key in its message.
        /// </summary>
        public object GetColumnarDataForPropertyKey(string key)
        {
            if (key.Equals(ABBREVIATION_KEY))
            {
                return this.Abbreviation;
            }
            if (key.Equals(NAME_KEY))
            {
                return this.Name;
            }
            if (key.Equals(DESCRIPTION_KEY))
            {
                return this.Description;
            }

            throw new DoesNotExecuteException("unknown key (key = " + key + ")");
        }

        /// <summary>
        /// No schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion
    }
}

/*
 * Holds the five analysis term choices (fluorescence, threshold, dissociation, allele plate read
 * and allele real-time) and keeps four of them consistent with one another. Each setter asserts
 * that the value is in its static allowed collection and then stores it. The fluorescence,
 * threshold, dissociation and allele real-time setters also call Synchronize, which rewrites the
 * other three terms from a fixed mapping, and m_isSynchronizing stops the nested setters from
 * cascading again. Every real change marks the experiment's "AnalysisSettings" undo/redo manager
 * as changed and raises PropertyChanged under the matching constant name. ReadXml and WriteXml
 * store the terms as enum names inside a TermSettings element, and ToDisplayList and
 * GetAnalysisTerm convert between terms and their display strings through TermsDescription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Util;
using System.Xml.Schema;
using System.Xml;
using Microsoft.Practices.Prism.Logging;
using System.Collections.ObjectModel;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Provides properties for the settings used by the analysis algorithms. 
    /// </summary>    
    public class AnalysisTermSettings : NotificationObject,IXmlSerializable
    {
        #region Constant Fields
        /// <summary>
        /// These strings serve three roles: PropertyChanged names, case labels in Synchronize, and
        /// XML element names in ReadXml and WriteXml, so renaming one also changes the stored file
        /// format.
        /// </summary>
        public const string ALLELE_PLATE_READ_TERM = "AllelePlateReadTerm";
        public const string FLUORESCENCE_TERM = "FluorescenceTerm";
        public const string THRESHOLD_TERM = "ThresholdTerm";
        public const string DISSOCIATION_TERM = "DissociationTerm";
        public const string ALLELE_REAL_TIME_TERM = "AlleleRealTimeTerm";
        #endregion Constant Fields

        #region Static Fields
        /// <summary>
        /// Available fluorescence terms
        /// </summary>
        public static ReadOnlyCollection<AnalysisTerm> FluorescenceTermsCollection = new ReadOnlyCollection<AnalysisTerm>(
            new List<AnalysisTerm> { AnalysisTerm.R, AnalysisTerm.Rn, AnalysisTerm.dR, AnalysisTerm.dRn });

        /// <summary>
        /// Available threshold terms
        /// </summary>
        public static ReadOnlyCollection<AnalysisTerm> ThresholdTermsCollection = new ReadOnlyCollection<AnalysisTerm>(
            new List<AnalysisTerm> { AnalysisTerm.dR, AnalysisTerm.dRn });

        /// <summary>
        /// Available allele discrimination plate read terms
        /// </summary>
        public static ReadOnlyCollection<AnalysisTerm> AlleleDiscriminationPlateReadCollection = new ReadOnlyCollection<AnalysisTerm>(
            new List<AnalysisTerm> { AnalysisTerm.RPre, AnalysisTerm.RPost, AnalysisTerm.RnPre, AnalysisTerm.RnPost, AnalysisTerm.RPostMinusRPre, AnalysisTerm.RnPostMinusRnPre, AnalysisTerm.RPostByRPre });

        /// <summary>
        /// Available allele discrimination real time terms
        /// </summary>
        public static ReadOnlyCollection<AnalysisTerm> AlleleDiscriminationRealTimeCollection = new ReadOnlyCollection<AnalysisTerm>(
            new List<AnalysisTerm> { AnalysisTerm.dR, AnalysisTerm.dRn, AnalysisTerm.RLastFluoroscence, AnalysisTerm.dRLastFluoroscence, AnalysisTerm.RnLastFluoroscence, AnalysisTerm.dRnLastFluoroscence, AnalysisTerm.RLastByRFirstFluoroscence });

        /// <summary>
        /// Available dissociation terms
        /// </summary>
        public static ReadOnlyCollection<AnalysisTerm> DissociationTermsCollection = new ReadOnlyCollection<AnalysisTerm>(
             new List<AnalysisTerm> { AnalysisTerm.R, AnalysisTerm.Rn, AnalysisTerm.MinusR, AnalysisTerm.MinusRn });
         
        /// <summary>
        /// Dictionary of terms and its descriptions
        /// </summary>
        public static readonly IDictionary<AnalysisTerm, string> TermsDescription = new Dictionary<AnalysisTerm, string>
        {
            //Fluorescence Terms
            {AnalysisTerm.R,"R"},
            {AnalysisTerm.Rn, "Rn"},
            {AnalysisTerm.dR, "∆R"},
            {AnalysisTerm.dRn, "∆Rn"},
            //Dissociation Terms
            {AnalysisTerm.MinusR, "-R'(T)"},
            {AnalysisTerm.MinusRn, "-Rn'(T)"},
            //Allele Discrimination Real Time Terms
            {AnalysisTerm.RLastFluoroscence, "R last"},
            {AnalysisTerm.dRLastFluoroscence, "∆R last"},
            {AnalysisTerm.RnLastFluoroscence, "Rn last"},
            {AnalysisTerm.dRnLastFluoroscence, "∆Rn last"},
            {AnalysisTerm.RLastByRFirstFluoroscence, "R last / R first"},
            //Allele Discrimination Plate Read Terms
            {AnalysisTerm.RPre, "Rpre"},
            {AnalysisTerm.RPost, "Rpost"},
            {AnalysisTerm.RnPre, "Rn,pre"},
            {AnalysisTerm.RnPost, "Rn,post"},
            {AnalysisTerm.RPostMinusRPre, "Rpost-Rpre"},
            {AnalysisTerm.RnPostMinusRnPre, "Rn,post-Rn,pre"},
            {AnalysisTerm.RPostByRPre, "Rpost/Rpre"}
        };
        #endregion Static Fields

        #region Private Fields
        /// <summary>
        /// Defaults for a new instance; m_fluorescenceTerm has no initializer and holds the enum's
        /// zero value until it is set or read from XML.
        /// </summary>
        private AnalysisTerm m_thresholdTerm = AnalysisTerm.dR;
        private AnalysisTerm m_dissociationTerm = AnalysisTerm.MinusR;
        private AnalysisTerm m_allelePlateReadTerm = AnalysisTerm.RPre;
        private AnalysisTerm m_alleleRealTimeTerm = AnalysisTerm.RLastFluoroscence;
        /// <summary>
        /// Resolved from the service locator on the first change and cached after that.
        /// </summary>
        private IExperimentService m_experimentService;
        private AnalysisTerm m_fluorescenceTerm;
        /// <summary>
        /// True only while Synchronize runs; the setters check it so that only the outermost
        /// assignment cascades to the other terms.
        /// </summary>
        private bool m_isSynchronizing;
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// When null or empty, UpdateUndoRedoIsChangeFlag falls back to the experiment service's
        /// selected experiment key.
        /// </summary>
        public string ExperimentKey { get; set; }

        /// <summary>
        /// Fluorescence term (R, Rn, dR or dRn)
        /// </summary>    
        public AnalysisTerm FluorescenceTerm
        {
            get { return m_fluorescenceTerm; }
            set
            {
                // The order of steps matters. The assertion runs first, then the equality check
                // makes a repeated value a no-op with no undo flag or notification, and the field
                // is stored before Synchronize so the cascade reads the new value. For example,
                // setting Rn sets ThresholdTerm to dRn, DissociationTerm to Rn and
                // AlleleRealTimeTerm to RnLastFluoroscence.
                Agilent.AriaMx.Util.AssertOps.IsTrue(FluorescenceTermsCollection.Contains(value));
                if (m_fluorescenceTerm == value)
                    return;
                m_fluorescenceTerm = value;

                if (!m_isSynchronizing)
                    Synchronize(FLUORESCENCE_TERM);

                UpdateUndoRedoIsChangeFlag();
                RaisePropertyChanged(FLUORESCENCE_TERM);

            }
        }

        /// <summary>
        /// Threshold term (dR or dRn)
        /// </summary>    
        public AnalysisTerm ThresholdTerm
        {
            get { return m_thresholdTerm; }
            set
            {
                // Setting dRn here sets FluorescenceTerm to dRn, DissociationTerm to MinusRn and
                // AlleleRealTimeTerm to dRnLastFluoroscence; each of those setters raises its own
                // notification but does not cascade further.
                Agilent.AriaMx.Util.AssertOps.IsTrue(ThresholdTermsCollection.Contains(value));
                if (m_thresholdTerm == value)
                    return;
                m_thresholdTerm = value;

                if (!m_isSynchronizing)
                    Synchronize(THRESHOLD_TERM);

                UpdateUndoRedoIsChangeFlag();
                RaisePropertyChanged(THRESHOLD_TERM);
            }
        }

        /// <summary>
        /// Dissociation term (R, Rn, -R'(T) or -Rn'(T) )
        /// </summary>
        public AnalysisTerm DissociationTerm
        {
            get { return m_dissociationTerm; }
            set
            {
                // For example, setting MinusR here sets FluorescenceTerm and ThresholdTerm to dR
                // and AlleleRealTimeTerm to dRLastFluoroscence.
                Agilent.AriaMx.Util.AssertOps.IsTrue(DissociationTermsCollection.Contains(value));
                if (m_dissociationTerm == value)
                    return;
                m_dissociationTerm = value;

                if (!m_isSynchronizing)
                    Synchronize(DISSOCIATION_TERM);

                UpdateUndoRedoIsChangeFlag();
                RaisePropertyChanged(DISSOCIATION_TERM);
            }
        }

        /// <summary>
        /// Allele Plate Read Term
        /// </summary>
        public AnalysisTerm AllelePlateReadTerm
        {
            get { return m_allelePlateReadTerm; }
            set
            {
                // This setter does not call Synchronize, and no Synchronize method assigns this
                // term, so a plate read choice neither changes nor is changed by the other terms.
                Agilent.AriaMx.Util.AssertOps.IsTrue(AlleleDiscriminationPlateReadCollection.Contains(value));
                if (m_allelePlateReadTerm == value)
                    return;
                m_allelePlateReadTerm = value;

                UpdateUndoRedoIsChangeFlag();
                RaisePropertyChanged(ALLELE_PLATE_READ_TERM);
            }
        }

        /// <summary>
        /// Allele Real-Time Term
        /// </summary>
        public AnalysisTerm AlleleRealTimeTerm
        {
            get { return m_alleleRealTimeTerm; }
            set
            {
                Agilent.AriaMx.Util.AssertOps.IsTrue(AlleleDiscriminationRealTimeCollection.Contains(value));
                if (m_alleleRealTimeTerm == value)
                    return;
                m_alleleRealTimeTerm = value;

                if (!m_isSynchronizing)
                    Synchronize(ALLELE_REAL_TIME_TERM);

                UpdateUndoRedoIsChangeFlag();
                RaisePropertyChanged(ALLELE_REAL_TIME_TERM);
            }
        }
        #endregion Public Properties

        #region Static Methods
        /// <summary>
        /// Get AnalysisTerm display list
        /// </summary>
        /// <param name="analysisTermCollection"></param>
        /// <returns></returns>
        public static List<string> ToDisplayList(ReadOnlyCollection<AnalysisTerm> analysisTermCollection)
        {
            // The result keeps the collection's order, so entry i is the display text of element
            // i. A term with no TermsDescription entry throws KeyNotFoundException, but every term
            // in the five static collections has an entry.
            List<string> displayList = new List<string>();
            foreach (AnalysisTerm term in analysisTermCollection)
            {
                displayList.Add(TermsDescription[term]);
            }
            return displayList;
        }

        /// <summary>
        /// Get the AnalysisTerm object based on the given display value.
        /// </summary>
        /// <param name="displayValue">The display value to get the AnalysisTerm for.</param>
        /// <returns>The AnalysisTerm associated with the given key/display value.</returns>
        public static AnalysisTerm GetAnalysisTerm(string displayValue)
        {
            // Null or empty input maps to R. Otherwise the trimmed text must equal a description
            // exactly, so " ∆Rn " becomes dRn. An unmatched string yields default(AnalysisTerm),
            // the enum's zero value, rather than an error.
            if (String.IsNullOrEmpty(displayValue))
                return AnalysisTerm.R;

            displayValue = displayValue.Trim();
            return TermsDescription.Where((a) => a.Value == displayValue).Select((a) => a.Key).FirstOrDefault();
        }
        #endregion Static Methods

        #region Private Methods
        /// <summary>
        /// If the service resolves to null, nothing is flagged. The key comes from ExperimentKey
        /// when it is set, so a settings object for an experiment that is not selected needs
        /// ExperimentKey assigned to flag the right undo/redo manager.
        /// </summary>
        private void UpdateUndoRedoIsChangeFlag()
        {
            if (m_experimentService == null)
                m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (m_experimentService != null)
            {
                string expkey = String.IsNullOrEmpty(ExperimentKey) ? m_experimentService.SelectedExperimentKey : ExperimentKey;
                m_experimentService.GetUndoRedoManager(expkey, "AnalysisSettings")
                .IsChanged = true;
            }

        }


        /// <summary>
        /// The finally block clears m_isSynchronizing even if a nested setter throws, so later
        /// changes still cascade. ALLELE_PLATE_READ_TERM and unknown names match no case and change
        /// nothing.
        /// </summary>
        private void Synchronize(string updatedTerm)
        {
            try
            {
                m_isSynchronizing = true;
            

                switch (updatedTerm)
                {
                    case FLUORESCENCE_TERM:
                        SynchronizeFluorescenceTerm();
                        break;
                    case THRESHOLD_TERM:
                        SynchronizeThresholdTerm();
                        break;
                    case DISSOCIATION_TERM:
                        SynchronizeDissociationTerm();
                        break;
                    case ALLELE_REAL_TIME_TERM:
                        SynchronizeAlleleRealTimeTerm();
                        break;
                }
            }
            finally
            {
                m_isSynchronizing = false;
            }
        }

        /// <summary>
        /// The seven allowed values fall into two families. R-based terms select the dR threshold
        /// and MinusR dissociation, and Rn-based terms select dRn and MinusRn. RLastFluoroscence
        /// and RLastByRFirstFluoroscence pick raw R fluorescence, and RnLastFluoroscence picks raw
        /// Rn.
        /// </summary>
        private void SynchronizeAlleleRealTimeTerm()
        {
            switch (AlleleRealTimeTerm)
            {
                case AnalysisTerm.dR:
                    FluorescenceTerm = AnalysisTerm.dR;
                    ThresholdTerm = AnalysisTerm.dR;
                    DissociationTerm = AnalysisTerm.MinusR;
                    break; 
                case AnalysisTerm.dRn:
                    FluorescenceTerm = AnalysisTerm.dRn;
                    ThresholdTerm = AnalysisTerm.dRn;
                    DissociationTerm = AnalysisTerm.MinusRn;
                    break;
                case AnalysisTerm.RLastFluoroscence:
                    FluorescenceTerm = AnalysisTerm.R;
                    ThresholdTerm = AnalysisTerm.dR;
                    DissociationTerm = AnalysisTerm.MinusR;
                    break;
                case AnalysisTerm.dRLastFluoroscence:
                    FluorescenceTerm = AnalysisTerm.dR;
                    ThresholdTerm = AnalysisTerm.dR;
                    DissociationTerm = AnalysisTerm.MinusR;
                    break;
                case AnalysisTerm.RnLastFluoroscence:
                    FluorescenceTerm = AnalysisTerm.Rn;
                    ThresholdTerm = AnalysisTerm.dRn;
                    DissociationTerm = AnalysisTerm.MinusRn;
                    break;
                case AnalysisTerm.dRnLastFluoroscence:
                    FluorescenceTerm = AnalysisTerm.dRn;
                    ThresholdTerm = AnalysisTerm.dRn;
                    DissociationTerm = AnalysisTerm.MinusRn;
                    break;
                case AnalysisTerm.RLastByRFirstFluoroscence:
                    FluorescenceTerm = AnalysisTerm.R;
                    ThresholdTerm = AnalysisTerm.dR;
                    DissociationTerm = AnalysisTerm.MinusR;
                    break;
            }
        }

        /// <summary>
        /// A raw R or Rn dissociation term selects raw fluorescence and the "last" allele term,
        /// while a derivative term selects the ∆ fluorescence and ∆ allele terms.
        /// </summary>
        private void SynchronizeDissociationTerm()
        {
            switch (DissociationTerm)
            {
                case AnalysisTerm.R:
                    FluorescenceTerm = AnalysisTerm.R;
                    ThresholdTerm = AnalysisTerm.dR;
                    AlleleRealTimeTerm = AnalysisTerm.RLastFluoroscence;
                    break;
                case AnalysisTerm.MinusR:
                    FluorescenceTerm = AnalysisTerm.dR;
                    ThresholdTerm = AnalysisTerm.dR;
                    AlleleRealTimeTerm = AnalysisTerm.dRLastFluoroscence;
                    break;
                case AnalysisTerm.Rn:
                    FluorescenceTerm = AnalysisTerm.Rn;
                    ThresholdTerm = AnalysisTerm.dRn;
                    AlleleRealTimeTerm = AnalysisTerm.RnLastFluoroscence;
                    break;
                case AnalysisTerm.MinusRn:
                    FluorescenceTerm = AnalysisTerm.dRn;
                    ThresholdTerm = AnalysisTerm.dRn;
                    AlleleRealTimeTerm = AnalysisTerm.dRnLastFluoroscence;
                    break;
            }
        }

        /// <summary>
        /// The allowed threshold values, dR and dRn, are also valid fluorescence terms, so the
        /// threshold is copied straight into FluorescenceTerm before the switch picks the matching
        /// dissociation and allele terms.
        /// </summary>
        private void SynchronizeThresholdTerm()
        {
            FluorescenceTerm = ThresholdTerm;
            switch (ThresholdTerm)
            {
                case AnalysisTerm.dR:
                    DissociationTerm = AnalysisTerm.MinusR;
                    AlleleRealTimeTerm = AnalysisTerm.dRLastFluoroscence;
                    break;
                case AnalysisTerm.dRn:
                    DissociationTerm = AnalysisTerm.MinusRn;
                    AlleleRealTimeTerm = AnalysisTerm.dRnLastFluoroscence;
                    break;
            }
        }

        /// <summary>
        /// In every case the threshold is the ∆ form of the chosen family. Raw R or Rn picks the
        /// raw dissociation term of the same name, and dR or dRn picks MinusR or MinusRn.
        /// </summary>
        private void SynchronizeFluorescenceTerm()
        {
            switch (FluorescenceTerm)
            {
                case AnalysisTerm.R:
                    ThresholdTerm = AnalysisTerm.dR;
                    DissociationTerm = AnalysisTerm.R;
                    AlleleRealTimeTerm = AnalysisTerm.RLastFluoroscence;
                    break;
                case AnalysisTerm.Rn:
                    ThresholdTerm = AnalysisTerm.dRn;
                    DissociationTerm = AnalysisTerm.Rn;
                    AlleleRealTimeTerm = AnalysisTerm.RnLastFluoroscence;
                    break;
                case AnalysisTerm.dR:
                    ThresholdTerm = AnalysisTerm.dR;
                    DissociationTerm = AnalysisTerm.MinusR;
                    AlleleRealTimeTerm = AnalysisTerm.dRLastFluoroscence;
                    break;
                case AnalysisTerm.dRn:
                    ThresholdTerm = AnalysisTerm.dRn;
                    DissociationTerm = AnalysisTerm.MinusRn;
                    AlleleRealTimeTerm = AnalysisTerm.dRnLastFluoroscence;
                    break;
            }
        }

        #endregion Private Methods

        #region Public Methods
        public AnalysisTerm ParseAnalysisTerm(string value)
        {
            // Parses an enum name case-sensitively, matching what WriteXml writes; an unknown or
            // null string throws, which aborts ReadXml.
            return (AnalysisTerm)Enum.Parse(typeof(AnalysisTerm), value, false);
        }
        #endregion Public Methods

        #region IXmlSerializable Implementation
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.Read();
            // Jump 'AnalysisSettings' node
            reader.Read();
            // Each pass consumes one element with ReadElementString, which also advances the
            // reader. The loop ends when the current node is named TermSettings, which is the
            // closing tag after the term elements that WriteXml produces.
            while (String.Compare(reader.Name, "TermSettings") != 0)
            {
                string nodeName = reader.Name;
                string nodeValue = reader.ReadElementString();

                // Fields are assigned directly, so loaded values skip the assertions,
                // synchronization, the undo flag and PropertyChanged. Element names not listed
                // here are read and ignored.
                switch (nodeName)
                {
                    case FLUORESCENCE_TERM:
                        m_fluorescenceTerm = ParseAnalysisTerm(nodeValue);
                        break;

                    case THRESHOLD_TERM:
                        m_thresholdTerm = ParseAnalysisTerm(nodeValue);
                        break;

                    case DISSOCIATION_TERM:
                        // RDash and RnDash are accepted as names for MinusR and MinusRn; any other
                        // value must be an AnalysisTerm name.
                        if (nodeValue == "RDash")
                        {
                            m_dissociationTerm = AnalysisTerm.MinusR;
                        }
                        else if (nodeValue == "RnDash")
                        {
                            m_dissociationTerm = AnalysisTerm.MinusRn;
                        }
                        else
                        {
                            m_dissociationTerm = ParseAnalysisTerm(nodeValue);
                        }
                        break;

                    case ALLELE_PLATE_READ_TERM:
                        m_allelePlateReadTerm = ParseAnalysisTerm(nodeValue);
                        break;

                    // A combined AlleleDiscriminationTerm value is routed by its value. The seven
                    // plate read terms go to m_allelePlateReadTerm and any other term goes to
                    // m_alleleRealTimeTerm, and an empty value changes neither. If a dedicated
                    // element for the same field also appears, the later one wins.
                    case "AlleleDiscriminationTerm":
                        if (!String.IsNullOrEmpty(nodeValue))
                        {
                            AnalysisTerm allelePlateReadTerm = ParseAnalysisTerm(nodeValue);

                            if (allelePlateReadTerm == AnalysisTerm.RPre ||
                                allelePlateReadTerm == AnalysisTerm.RPost ||
                                allelePlateReadTerm == AnalysisTerm.RnPre ||
                                allelePlateReadTerm == AnalysisTerm.RnPost ||
                                allelePlateReadTerm == AnalysisTerm.RPostMinusRPre ||
                                allelePlateReadTerm == AnalysisTerm.RnPostMinusRnPre ||
                                allelePlateReadTerm == AnalysisTerm.RPostByRPre)
                                m_allelePlateReadTerm = allelePlateReadTerm;
                            else
                                m_alleleRealTimeTerm = allelePlateReadTerm;
                        }
                        break;

                    case ALLELE_REAL_TIME_TERM:
                        m_alleleRealTimeTerm = ParseAnalysisTerm(nodeValue);
                        break;
                }
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // ReadXml dispatches by element name, so the order of the five children is not
            // significant, but the closing TermSettings tag is what ends its loop.
            writer.WriteStartElement("TermSettings");

            writer.WriteStartElement(FLUORESCENCE_TERM);
            writer.WriteValue(FluorescenceTerm.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(THRESHOLD_TERM);
            writer.WriteValue(ThresholdTerm.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(DISSOCIATION_TERM);
            writer.WriteValue(DissociationTerm.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(ALLELE_PLATE_READ_TERM);
            writer.WriteValue(AllelePlateReadTerm.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(ALLELE_REAL_TIME_TERM);
            writer.WriteValue(AlleleRealTimeTerm.ToString());
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion IXmlSerializable Implementation
    }
}

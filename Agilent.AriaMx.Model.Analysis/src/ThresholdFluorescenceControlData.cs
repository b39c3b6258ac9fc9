/*
 * Holds the threshold settings for one fluorescence term and target: a threshold value plus
 * enabled, selected, locked and lock-visible flags. Each setter raises PropertyChanged only when
 * its value really changes. The threshold setter drops changes smaller than 0.0001 and any change
 * while locked, whereas UpdateThresholdValue writes the field directly, raises no notification and
 * ignores the lock. CopyFrom unlocks before copying, so even a locked instance takes the source's
 * threshold. WriteXml stores everything as attributes of one ThresholdData element, which ReadXml
 * reads back.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.ViewModel;

using Agilent.AriaMx.Util;
using System.Globalization;

namespace Agilent.AriaMx.Model.Analysis
{
    public class ThresholdFluorescenceControlData : NotificationObject, IXmlSerializable
    {
        /// <summary>
        /// Smallest threshold difference that counts as a change: going from 2.0 to 2.00005 is
        /// ignored, while going from 2.0 to 2.001 is applied.
        /// </summary>
        private const double PRECISION_CHECK = 0.0001;
        /// <summary>
        /// Serves both as the PropertyChanged name and as the XML attribute name for the threshold.
        /// </summary>
        public const string THRESHOLD_VALUE = "ThresholdValue";

        private double m_thresholdValue;
        private string m_target;
        private bool m_isSelected;
        private bool m_isLocked;
        private bool m_enabled;
        private AnalysisTerm m_rType;
        private bool m_isLockVisible;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create the object before ReadXml; the
        /// fields keep their defaults, so the threshold starts at 0, not NaN.
        /// </summary>
        public ThresholdFluorescenceControlData()
        {
        }

        public ThresholdFluorescenceControlData(AnalysisTerm rType, string targetName)
        {
            m_rType = rType;
            m_target = targetName;
            // NaN marks that no threshold is set yet; writing NaN over the initial 0 passes
            // AllowThresholdChange because only one side is NaN.
            this.ThresholdValue = double.NaN;
            this.IsLocked = false;
            this.IsSelected = false;
            this.Enabled = false;
        }

        public double ThresholdValue
        {
            get
            {
                return m_thresholdValue;
            }

            set
            {
                // A rejected write raises nothing; to change a locked instance, clear IsLocked
                // first or use UpdateThresholdValue.
                if (
                    !AllowThresholdChange(m_thresholdValue, value) || 
                    this.IsLocked
                )
                {
                    return;
                }
                this.m_thresholdValue = value;
                this.RaisePropertyChanged(ThresholdFluorescenceControlData.THRESHOLD_VALUE);
            }
        }

        public bool LockVisible
        {
            get
            {
                return m_isLockVisible;
            }

            set
            {
                if(m_isLockVisible == value)
                {
                    return;
                }

                this.m_isLockVisible = value;
                this.RaisePropertyChanged("LockVisible");
            }
        }

        public string Target
        {
            get
            {
                return m_target;
            }

            set
            {
                if(this.m_target == value)
                {
                    return;
                }

                this.m_target = value;
                this.RaisePropertyChanged("Target");
            }
        }

        public bool IsLocked
        {
            get
            {
                return m_isLocked;
            }

            set
            {
                if (this.m_isLocked == value)
                {
                    return;
                }

                this.m_isLocked = value;
                this.RaisePropertyChanged("IsLocked");
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }

            set
            {
                if(this.m_isSelected == value)
                {
                    return;
                }

                this.m_isSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }

            set
            {
                if(this.m_enabled == value)
                {
                    return;
                }

                this.m_enabled = value;
                this.RaisePropertyChanged("Enabled");
                // Enabling also selects and disabling also deselects, each with its own
                // notification; setting Enabled to its current value returns early and leaves
                // IsSelected alone.
                this.IsSelected = value;
            }
        }

        public AnalysisTerm RType
        {
            get
            {
                return m_rType;
            }

            set
            {
                if(this.m_rType == value)
                {
                    return;
                }

                // Only terms in AnalysisTermSettings.FluorescenceTermsCollection are asserted
                // valid; the two-argument constructor sets m_rType directly and does not pass
                // through this check.
                AssertOps.IsTrue(AnalysisTermSettings.FluorescenceTermsCollection.Contains(value));
                this.m_rType = value;
                this.RaisePropertyChanged("RType");
            }
        }

        /// <summary>
        /// Stores the value without PropertyChanged and regardless of IsLocked; with precesionCheck
        /// true the setter's 0.0001 rule applies, and with false any value, NaN included, is
        /// stored.
        /// </summary>
        public void UpdateThresholdValue(double newThresholdValue, bool precesionCheck)
        {
            if (precesionCheck)
            {
                if (ThresholdFluorescenceControlData.AllowThresholdChange(this.m_thresholdValue, newThresholdValue))
                {
                    this.m_thresholdValue = newThresholdValue;
                }
            }

            else
            {
                this.m_thresholdValue = newThresholdValue;
            }
        }

        /// <summary>
        /// Examples: NaN to NaN gives false, 0 to NaN or NaN to 3.2 gives true, and 3.2 to 3.20005
        /// gives false.
        /// </summary>
        public static bool AllowThresholdChange(double oldValue, double newValue)
        {
            if (double.IsNaN(oldValue) && double.IsNaN(newValue))
            {
                return false;
            }

            if (double.IsNaN(oldValue) || double.IsNaN(newValue))
            {
                return true;
            }

            return System.Math.Abs(oldValue - newValue) >= PRECISION_CHECK;
        }

        public void CopyFrom(ThresholdFluorescenceControlData sourceThresholdFluorescenceData)
        {
            if (sourceThresholdFluorescenceData == null)
            {
                throw new ArgumentNullException("The sourceThresholdFluorescenceData cannot be null.");
            }

            // Enabled is copied first because its setter also sets IsSelected; copying IsSelected
            // next restores the source's own selection.
            this.Enabled = sourceThresholdFluorescenceData.Enabled;
            this.IsLocked = false;
            this.IsSelected = sourceThresholdFluorescenceData.IsSelected;
            this.RType = sourceThresholdFluorescenceData.RType;
            this.Target = sourceThresholdFluorescenceData.Target;
            // ThresholdValue is copied while unlocked, so neither lock blocks it, and the lock
            // is copied after it.
            this.ThresholdValue = sourceThresholdFluorescenceData.ThresholdValue;
            this.IsLocked = sourceThresholdFluorescenceData.IsLocked;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Only a ThresholdData element is read, and any other element leaves the object
            // unchanged; attributes are read in place, so the reader stays on the element.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "ThresholdData")
            {
                // A missing RType attribute gives null, which makes Enum.Parse throw
                // ArgumentNullException; the false argument makes matching case-sensitive.
                this.RType = (AnalysisTerm) Enum.Parse(typeof(AnalysisTerm), reader["RType"], false);
                this.Target = reader["Target"];
                // Convert.ToBoolean(null) returns false, so missing flags read as false; Enabled
                // comes before IsSelected so the stored selection wins.
                this.Enabled = Convert.ToBoolean(reader["Enabled"]);
                this.IsSelected = Convert.ToBoolean(reader["IsSelected"]);
                // A missing attribute reads as 0, and "NaN" parses back to NaN; the value is set
                // before IsLocked so the stored lock cannot block it, unless this instance was
                // already locked.
                this.ThresholdValue = Convert.ToDouble(reader[ThresholdFluorescenceControlData.THRESHOLD_VALUE], CultureInfo.InvariantCulture);
                this.IsLocked = Convert.ToBoolean(reader["IsLocked"]);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ThresholdData");
            // Booleans are written as True or False, which Convert.ToBoolean reads back.
            writer.WriteAttributeString("Enabled", this.Enabled.ToString());
            writer.WriteAttributeString("IsLocked", this.IsLocked.ToString());
            writer.WriteAttributeString("IsSelected", this.IsSelected.ToString());
            writer.WriteAttributeString("RType", this.RType.ToString());
            writer.WriteAttributeString("Target", this.Target);
            // Invariant formatting keeps the decimal point and writes NaN as "NaN", and ReadXml
            // parses both back.
            writer.WriteAttributeString(ThresholdFluorescenceControlData.THRESHOLD_VALUE, this.ThresholdValue.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        #endregion
    }
}

/*
 * Describes one experiment file for listing and XML serialization: its path, name, last write
 * time, user and protocol. Setting FullPath rechecks whether the file exists. Setting Protocol
 * rewrites the localized ExperimentType and ExperimentSubtype text, so assignment order matters
 * when both the protocol and the allele discrimination flag are set. Properties marked XmlIgnore
 * are left out of serialized output. ComplianceExperimentInfo adds database identifiers, status
 * and audit records, and has its own Copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Infrastructure
{
    [Serializable]
    public class ExperimentFileInfo
    {

        /// <summary>
        /// Not serialized. The constructors start it as an empty list, and Clone, which goes
        /// through the parameterless constructor, does not carry it over.
        /// </summary>
        [XmlIgnore]
        public List<string> ExcludePlotsList { get; set; }

        public ExperimentFileInfo()
        {
            ExcludePlotsList = new List<string>();
        }

        /// <summary>
        /// FullPath is assigned first so that IsFileExist is known before Date is read. A missing
        /// file gets the default DateTime instead of a last write time.
        /// </summary>
        public ExperimentFileInfo(string file)
        {
            FullPath = file;
            Filename = Path.GetFileNameWithoutExtension(file);
            Date = IsFileExist ? File.GetLastWriteTime(file) : default(DateTime);
            User = string.Empty;
            ExcludePlotsList = new List<string>();
        }

        private ProtocolType m_protocol;
        private string m_fullPath;
        private bool m_isAlleleDiscriminationFluorescenceProbe;

        public string FullPath
        {
            get => m_fullPath;
            // Existence is checked only when the path is assigned, so IsFileExist reflects the
            // file system at that moment.
            set
            {
                m_fullPath = value;
                IsFileExist = File.Exists(m_fullPath);
            }
        }
        
       [XmlIgnore]
        public bool IsFileExist { get; private set; }

        [XmlIgnore]
       public bool IsSaveCurrentExperiment { get; set; }

        /// <summary>
        /// Each assignment regenerates ExperimentType and ExperimentSubtype, overwriting any text
        /// that was set directly.
        /// </summary>
        public ProtocolType Protocol
        {
            get => m_protocol;
            set
            {
                m_protocol = value;
                GenerateExperimentTypeInfo();
            }
        }
        public string Filename { get; set; }

        [XmlIgnore]
        public string ExperimentType { get; set; }

        [XmlIgnore]
        public string ExperimentSubtype { get; set; }

        public DateTime Date { get; set; }

        public string User { get; set; }

        public bool ComplainceModeOperationsOnFileSystem { get; set; }

        public bool StopPostRunExperimentLoading { get; set; }

        public bool ComplianceShowPostRunLoadingMsg { get; set; }

        public bool IsAlleleDiscriminationFluorescenceProbe
        {
            get => m_isAlleleDiscriminationFluorescenceProbe;
            set
            {
                // Returns early when the value is unchanged, so ExperimentSubtype is rewritten
                // only on a real change, whatever the current Protocol is.
                if(m_isAlleleDiscriminationFluorescenceProbe == value) return;
                m_isAlleleDiscriminationFluorescenceProbe = value;
                ExperimentSubtype = value
                    ? LocalizationManager.GetLocalizedString("FluorescenceProbe")
                    : LocalizationManager.GetLocalizedString("RealTimeWithHRM");
            }
        }

        [XmlIgnore]
        public bool DontSaveCurrentExperiment { get; set; }

        /// <summary>
        /// Maps Protocol to localized type and subtype text. For the two allele discrimination
        /// protocols, the subtype follows IsAlleleDiscriminationFluorescenceProbe as it stands when
        /// Protocol is assigned. Protocols without a case leave both strings unchanged.
        /// </summary>
        private void GenerateExperimentTypeInfo()
        {
            switch (Protocol)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                    ExperimentType = LocalizationManager.GetLocalizedString("QuantitativePCR");
                    ExperimentSubtype = LocalizationManager.GetLocalizedString("DNABindingDye");
                    break;
                case ProtocolType.QPCRFluorescentProbe:
                    ExperimentType = LocalizationManager.GetLocalizedString("QuantitativePCR");
                    ExperimentSubtype = LocalizationManager.GetLocalizedString("FluorescenceProbe");
                    break;
                case ProtocolType.ComparativeQuantitation:
                    ExperimentType = LocalizationManager.GetLocalizedString("ComparativeQuantitation");
                    ExperimentSubtype = string.Empty;
                    break;
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscrimination:
                    ExperimentType = LocalizationManager.GetLocalizedString("AlleleDiscrimination");
                    ExperimentSubtype =  IsAlleleDiscriminationFluorescenceProbe
                        ? LocalizationManager.GetLocalizedString("FluorescenceProbe")
                        : LocalizationManager.GetLocalizedString("RealTimeWithHRM");
                    break;
                case ProtocolType.AlleleDiscriminationPlateRead:
                    ExperimentType = LocalizationManager.GetLocalizedString("AlleleDiscrimination");
                    ExperimentSubtype = LocalizationManager.GetLocalizedString("PlateRead");
                    break;
                case ProtocolType.UserDefined:
                    ExperimentType = LocalizationManager.GetLocalizedString("UserDefined");
                    ExperimentSubtype = string.Empty;
                    break;
                case ProtocolType.QualificationTestResults:
                    ExperimentType = LocalizationManager.GetLocalizedString("QualificationTest");
                    ExperimentSubtype = string.Empty;
                    break;
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    ExperimentType = LocalizationManager.GetLocalizedString("AlleleDiscrimination");
                    ExperimentSubtype = LocalizationManager.GetLocalizedString("FluorescenceProbe");
                    break;
                case ProtocolType.HRMCalibrationPlate:
                    ExperimentType = LocalizationManager.HRMCalibrationPlateExperimentType;
                    ExperimentSubtype = string.Empty;
                    break;
                default:
                    break;
            }
        }

       /// <summary>
       /// Joins path, protocol, probe flag, date and user with semicolons. The en-US culture keeps
       /// the date text independent of the current culture. Filename is not included.
       /// </summary>
       public override string ToString()
       {
           return string.Format(LocalizationManager.EnUSCulture, "{0};{1};{2};{3};{4}", m_fullPath,  m_protocol, m_isAlleleDiscriminationFluorescenceProbe, Date, User);
       }

       #region Clone Members

       /// <summary>
       /// The flag is assigned before Protocol so that the regenerated subtype matches.
       /// ExperimentType and ExperimentSubtype are then overwritten with the copied text.
       /// IsFileExist is likewise copied after the FullPath setter recomputes it. ExcludePlotsList
       /// and the compliance and loading flags keep their defaults.
       /// </summary>
       public ExperimentFileInfo Clone()
       {
           return new ExperimentFileInfo
           {
               Date = Date,
               FullPath = FullPath,
               IsAlleleDiscriminationFluorescenceProbe = IsAlleleDiscriminationFluorescenceProbe,
               Protocol = Protocol,
               User = User,
               Filename = Filename,
               IsFileExist = IsFileExist,
               ExperimentSubtype = ExperimentSubtype,
               ExperimentType = ExperimentType
           };
       }

       #endregion
    }

    public class ComplianceExperimentInfo : ExperimentFileInfo
    {
        public string TemplateId { get; set; }
        public string ExperimentId { get; set; }
        public string ExperimentDataId { get; set; }
        public string BaseExperimentDataId { get; set; }
        public ExperimentStatus Status { get; set; }
        public IList<string> AuditRecords { get; set; }
        public string ExperimentName { get; set; }
        public string DatabaseUserName { get; set; }
        public bool IsExperimentReadonly { get; set; }

        /// <summary>
        /// Copies the compliance fields plus date, protocol and probe flag, but not FullPath,
        /// Filename, User, IsFileExist or IsExperimentReadonly. AuditRecords refers to the same
        /// list instance as the source.
        /// </summary>
        public ComplianceExperimentInfo Copy()
        {
            return new ComplianceExperimentInfo
            {
                Date = Date,
                ExperimentName = ExperimentName,
                TemplateId = TemplateId,
                ExperimentId = ExperimentId,
                ExperimentDataId = ExperimentDataId,
                Status = Status,
                Protocol = Protocol,
                DatabaseUserName = DatabaseUserName,
                IsAlleleDiscriminationFluorescenceProbe = IsAlleleDiscriminationFluorescenceProbe,
                AuditRecords = AuditRecords,
                BaseExperimentDataId = BaseExperimentDataId

            };
        }
    }
}

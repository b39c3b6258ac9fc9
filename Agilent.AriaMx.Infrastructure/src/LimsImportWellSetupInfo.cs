/*
 * Holds the setup for one well: its linear index, name, type, sample, reference and normalizer
 * dyes, allele names, replicate and factor numbers, biological replicate ID and per-dye target
 * settings. WellRowIndex, WellColIndex and WellID are computed on every read from WellIndex. They
 * assume a 96-well plate of 8 rows by 12 columns, with indices running across each row. The other
 * setters store values only, skipping equal assignments and raising no change notification.
 */
using System.Collections.Generic;


namespace Agilent.AriaMx.Infrastructure
{
    public class LimsImportWellSetupInfo
    {
        /// <summary>
        /// Zero-based position on the plate; values outside 0 to 95 make the row and column
        /// properties report -1 and WellID report "&lt;Unknown&gt;".
        /// </summary>
        private int m_wellIndex;
        public int WellIndex
        {
            get
            {
                return m_wellIndex;
            }
            set
            {
                if (m_wellIndex == value) return;
                m_wellIndex = value;
            }
        }

        /// <summary>
        /// The row comes from integer division by the 12 columns: index 37 gives 37 / 12 = 3, the
        /// fourth row.
        /// </summary>
        public int WellRowIndex // 0 for Row "A"
        {
            get
            {
                if (m_wellIndex < 0) return -1;
                if (m_wellIndex >= 96) return -1; // not supported yet, implemented for 96 well plate only 
                return m_wellIndex / 12;
            }
        }

        /// <summary>
        /// The column is the remainder after dividing by 12: index 37 gives 37 % 12 = 1, the second
        /// column.
        /// </summary>
        public int WellColIndex // 0 for Col "1"
        {
            get
            {
                if (m_wellIndex < 0) return -1;
                if (m_wellIndex >= 96) return -1; // not supported yet, implemented for 96 well plate only.
                return m_wellIndex % 12;
            }
        }

        /// <summary>
        /// Combines a row letter ('A' plus the row index) with the one-based column number: index
        /// 37 gives 'A'+3 = 'D' and 1+1 = 2, so "D2"; index 95 gives "H12". The range check here
        /// matches the one in the row and column getters, so the letter arithmetic never sees -1.
        /// </summary>
        public string WellID
        {
            get
            {
                if (m_wellIndex < 0 || m_wellIndex >= 96) return "<Unknown>"; // not supported yet, implemented for 96 well plate only 
                return string.Format("{0}{1}", (char)('A' + WellRowIndex), WellColIndex + 1);
            }
        }

        private string m_wellName;
        public string WellName
        {
            get
            {
                return m_wellName;
            }
            set
            {
                if (m_wellName == value) return;
                m_wellName = value;
            }
        }

        private string m_wellType;
        public string WellType
        {
            get
            {
                return m_wellType;
            }
            set
            {
                if (m_wellType == value) return;
                m_wellType = value;
            }
        }

        private string m_sampleName;
        public string SampleName
        {
            get
            {
                return m_sampleName;
            }
            set
            {
                if (m_sampleName == value) return;
                m_sampleName = value;
            }
        }

        private string m_referenceDye;
        public string ReferenceDye
        {
            get
            {
                return m_referenceDye;
            }
            set
            {
                if (m_referenceDye == value) return;
                m_referenceDye = value;
            }
        }

        private string m_normalizerDye;
        public string NormalizerDye
        {
            get
            {
                return m_normalizerDye;
            }
            set
            {
                if (m_normalizerDye == value) return;
                m_normalizerDye = value;
            }
        }

        /// <summary>
        /// Keyed by dye name: LimsImportExperimentSetupInfo.GetAllDyeTagetNames reads each key as a
        /// dye and uses the key itself when the entry's TargetName is null or empty. The dictionary
        /// is created with the well and has no setter, so entries are added in place, and a dye can
        /// appear only once per well.
        /// </summary>
        private Dictionary<string, DyeTargetSettingInfo> m_dyeTargetSettingCollection = new Dictionary<string, DyeTargetSettingInfo>();
        public Dictionary<string, DyeTargetSettingInfo> DyeTargetSettingCollection
        {
            get
            {
                return m_dyeTargetSettingCollection;
            }
        }

        private List<string> m_normalizerDyes = new List<string>();
        public List<string> NormalizerDyes
        {
            get
            {
                return m_normalizerDyes;
            }
        }

        private string m_alleleA;
        public string AlleleA
        {
            get
            {
                return m_alleleA;
            }
            set
            {
                if (m_alleleA == value) return;
                m_alleleA = value;
            }
        }

        private string m_alleleB;
        public string AlleleB
        {
            get
            {
                return m_alleleB;
            }
            set
            {
                if (m_alleleB == value) return;
                m_alleleB = value;
            }
        }

        private int m_replicateNumber;  // if it has seen as the (top) MainReplicate 
        public int ReplicateNumber
        {
            get
            {
                return m_replicateNumber;
            }
            set
            {
                if (m_replicateNumber == value) return;
                m_replicateNumber = value;
            }
        }

        private int m_aFactorOf;   // if it has seen as  the sub WellSetup (related with a dilution factor
        public int AFactorOf
        {
            get
            {
                return m_aFactorOf;
            }
            set
            {
                if (m_aFactorOf == value) return;
                m_aFactorOf = value;
            }
        }

        // Biological Replicate ID
        private int m_bioReplicateID;
        public int BioReplicateID
        {
            get
            {
                return m_bioReplicateID;
            }
            set
            {
                if (m_bioReplicateID == value) return;
                m_bioReplicateID = value;
            }
        }
    }
}

/*
 * Holds the experiment-level setup values: name, protocol type, notes, plate-wide reference dye,
 * allele and quantity-unit settings. It also holds collections of well setups, thermal-profile
 * segments, threshold fluorescence settings and string lists. The scalar properties only store
 * values; their setters skip equal assignments and raise no change notification. The collections
 * are created with the object and have no setters, so code that fills in the setup adds to them in
 * place rather than replacing them. GetAllDyeTagetNames reads the well collection and each well's
 * per-dye settings to produce the distinct target names found on the plate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;


namespace Agilent.AriaMx.Infrastructure
{
    public class LimsImportExperimentSetupInfo
    {
        private string m_importTypeLabel;
        public string ImportTypeLabel
        {
            get
            {
                return m_importTypeLabel;
            }
            set
            {
                if (m_importTypeLabel == value) return;
                m_importTypeLabel = value;
            }
        }

        /// <summary>
        /// Until assigned, ExperimentType reads as ProtocolType.NULL.
        /// </summary>
        private ProtocolType m_experimentType = ProtocolType.NULL;
        public ProtocolType ExperimentType
        {
            get
            {
                return m_experimentType;
            }
            set
            {
                if (m_experimentType == value) return;
                m_experimentType = value;
            }
        }

        private string m_experimentName;
        public string ExperimentName
        {
            get
            {
                return m_experimentName;
            }
            set
            {
                if (m_experimentName == value) return;
                m_experimentName = value;
            }
        }

        private string m_experimentNotes;
        public string ExperimentNotes
        {
            get
            {
                return m_experimentNotes;
            }
            set
            {
                if (m_experimentNotes == value) return;
                m_experimentNotes = value;
            }
        }

        private string m_experimentUser;

        /// <summary>
        /// Plate Reference Dye
        /// </summary>          
        private string m_plateRefDyeName;
        public string PlateReferenceDyeName
        {
            get
            {
                return m_plateRefDyeName;
            }
            set
            {
                if (m_plateRefDyeName == value) return;
                m_plateRefDyeName = value;
            }
        }

        private string m_plateAlleleA;
        public string PlateAlleleA
        {
            get
            {
                return m_plateAlleleA;
            }
            set
            {
                if (m_plateAlleleA == value) return;
                m_plateAlleleA = value;
            }
        }

        private string m_plateAlleleB;
        public string PlateAlleleB
        {
            get
            {
                return m_plateAlleleB;
            }
            set
            {
                if (m_plateAlleleB == value) return;
                m_plateAlleleB = value;
            }
        }

        private string m_stdQuantityUnit;
        public string PlateDyeQuantityUnit
        {
            get
            {
                return m_stdQuantityUnit;
            }
            set
            {
                if (m_stdQuantityUnit == value) return;
                m_stdQuantityUnit = value;
            }
        }

        /// <summary>
        /// This list and the collections below have no setter: each instance is created with the
        /// object and kept for its lifetime, so callers clear or add to it in place, and any
        /// reference they hold stays current.
        /// </summary>
        private List<string> m_domPathDyeInfo = new List<string>();
        public List<string> DOMPathDyeInfo
        {
            get
            {
                return m_domPathDyeInfo;
            }
        }

        private ObservableCollection<LimsImportWellSetupInfo> m_plateSetupInfoCollection = new ObservableCollection<LimsImportWellSetupInfo>();
        public ObservableCollection<LimsImportWellSetupInfo> PlateSetupInfoCollection
        {
            get
            {
                return m_plateSetupInfoCollection;
            }
        }

        private ObservableCollection<LimsImportThermalProfileSetupInfo> m_thermalProfileSetupInfoCollection = new ObservableCollection<LimsImportThermalProfileSetupInfo>();
        public ObservableCollection<LimsImportThermalProfileSetupInfo> ThermalProfileSetupInfoCollection
        {
            get
            {
                return m_thermalProfileSetupInfoCollection;
            }
        }

        /// <summary>
        /// Each string key maps to its own list, so a key must first be added with a list before
        /// settings can be appended under it; indexing a key that is not present throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, List<ThresholdFluorescenceSettingInfo>> m_thresholdFluorescenceSetupCollection = new Dictionary<string, List<ThresholdFluorescenceSettingInfo>>();
        public Dictionary<string, List<ThresholdFluorescenceSettingInfo>> TFSetupInfoCollection
        {
            get
            {
                return m_thresholdFluorescenceSetupCollection;
            }
        }


        private List<string> m_DefaultOpticalModulesSetupInfo = new List<string>();
        public List<string> DOMSetupInfo
        {
            get
            {
                return m_DefaultOpticalModulesSetupInfo;
            }
        }

        /// <summary>
        /// Walks every well in PlateSetupInfoCollection and every dye key in its
        /// DyeTargetSettingCollection, taking one name per key and keeping each distinct name once,
        /// in first-seen order. A new list is built on each call, and no wells gives an empty list.
        /// Example: well A1 with FAM→"T1" and HEX→"", then well A2 with FAM→"T1", yields ["T1",
        /// "HEX"].
        /// </summary>
        public List<string> GetAllDyeTagetNames()
        {
            List<string> allTargetNames = new List<string>();
            if (m_plateSetupInfoCollection != null && m_plateSetupInfoCollection.Count > 0)
            {
                foreach (LimsImportWellSetupInfo wellData in m_plateSetupInfoCollection)
                {
                    foreach (string dyeName in wellData.DyeTargetSettingCollection.Keys)
                    {
                        string targetName = wellData.DyeTargetSettingCollection[dyeName].TargetName;
                        // A dye whose TargetName is null or empty is listed under its dye key
                        // instead, so every configured dye contributes a name.
                        if (string.IsNullOrEmpty(targetName)) targetName = dyeName;
                        // List.Contains uses ordinal, case-sensitive string equality, so "T1" and
                        // "t1" are both kept.
                        if (!allTargetNames.Contains(targetName))
                        {
                            allTargetNames.Add(targetName);
                        }
                    }
                }
            }
            return allTargetNames;
        }

    }
}

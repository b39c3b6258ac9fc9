/*
 * Reads an experiment's XML side files from a folder and gathers them into one
 * NewExperimentsSettingData. GetSettingsFromFiles calls the loaders in a fixed order. Instrument
 * data comes first because it stores the older-file run date that the experiment-info loader falls
 * back on. Plate setup, thermal profile, run time and errors follow, and the protocol file comes
 * last, with its values going into a new ExperimentFileInfo. The loaders share one data object and
 * two date fields on the instance, so each call returns the same object and adds to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Agilent.AriaMx.Module.NewExperiment.Models;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.NewExperiment.Service
{
    public class LoadNewExperimentsSettingService
    {
        public LoadNewExperimentsSettingService(string filename)
        {
            Filename = filename;
            m_newExperimentsSettingData = new NewExperimentsSettingData();
        }

        public string Filename { get; set; }

        public NewExperimentsSettingData GetSettingsFromFiles(string folder)
        {
            // Returns null without reading anything when the experiment filename is unset or not
            // on disk, or when the folder is null or empty.
            if (Filename == null || !File.Exists(Filename) || string.IsNullOrEmpty(folder))
                return null;

            LoadInstrumentDataSettings(Path.Combine(folder, INSTRUMENT_DATA_FILENAME));
            LoadPlateSetupFiltersetSettings(Path.Combine(folder, PLATESETUP_FILENAME));
            LoadThermalProfileSegmentSettings(Path.Combine(folder, THERMAL_PROFILE_FILENAME));
            LoadInstrumentsRunTimeAndErrors(Path.Combine(folder, EXPERIMENT_INFO_FILENAME));
            string protocolInfoFile = Path.Combine(folder, "ProtocolInfo.xml");
            ProtocolType protocol = LoadProtocol(protocolInfoFile);
            // FileInfo is assigned last, after the two date loaders above have settled the run
            // date.
            m_newExperimentsSettingData.FileInfo = new ExperimentFileInfo(Filename)
            {
                Date = m_experimentRunDate,
                IsAlleleDiscriminationFluorescenceProbe = LoadProtocolIsAlleleDiscriminationFluorescenceProbe(protocolInfoFile),
                Protocol = protocol
            };
            return m_newExperimentsSettingData;
        }

        private ProtocolType LoadProtocol(string file)
        {
            XDocument document = XDocument.Load(file);
            // Takes the ProtocolType attribute of the first ProtocolInfo element and parses it by
            // enum name, so the file needs at least one such element whose value matches a
            // ProtocolType member name.
            var protocolTypes = from element in document.Descendants("ProtocolInfo") select element.Attribute("ProtocolType").Value;
            string protocol = protocolTypes.First();
            return (ProtocolType)Enum.Parse(typeof(ProtocolType), protocol);
        }

        private bool LoadProtocolIsAlleleDiscriminationFluorescenceProbe(string file)
        {
            XDocument document = XDocument.Load(file);
            var probeFlags = from element in document.Descendants("ProtocolInfo") select element.Attribute("IsAlleleDiscriminationFluorescenceProbe").Value;
            string probeFlag = probeFlags.First();
            // Only the exact text "True" yields true; any other spelling, such as "true", yields
            // false.
            return (probeFlag == "True");
        }

        private void LoadPlateSetupFiltersetSettings(string file)
        {
            List<string> filtersets = new List<string>();
            XDocument document = XDocument.Load(file);

            // Collects the name attribute of each Filterset element in document order; every
            // Filterset must carry that attribute.
            var filtersetNames = from element in document.Descendants("Filterset") select element.Attribute("name").Value;
            foreach (string filterset in filtersetNames)
            {
                filtersets.Add(filterset);
            }
            m_newExperimentsSettingData.FiltersetList = filtersets;
        }

        private void LoadThermalProfileSegmentSettings(string file)
        {
            List<string> SegmentTypes = new List<string>();
            List<string> Resolutions = new List<string>();
            XDocument document = XDocument.Load(file);

            var segmentTypeValues = from element in document.Descendants("ThermalProfileSegment") select element.Attribute("SegmentType").Value;
            SegmentTypes = segmentTypeValues.ToList();

            // Only segments that carry a Resolution attribute are kept here, so this list can be
            // shorter than the segment list.
            var resolutionValues = from element in document.Descendants("ThermalProfileSegment") where (element.Attribute("Resolution") != null) select element.Attribute("Resolution").Value;
            Resolutions = resolutionValues.ToList();

            // a melt segment at the high resolution step is reported as HighResolutionMelt
            if (SegmentTypes.Count == Resolutions.Count)
            {
                // The loop runs only when the counts match, meaning every segment has a Resolution
                // and the positions line up; otherwise nothing is renamed. Example: segments Hold
                // and Melt with resolutions 1 and 0.2 give Hold and HighResolutionMelt, while a
                // Melt at 0.5 stays Melt.
                for (int i = 0; i < SegmentTypes.Count(); i++)
                {
                    if (SegmentTypes[i] == SegmentType.Melt.ToString())
                    {
                        // The comparison is on text, so the attribute must read exactly 0.2; a
                        // value of 0.20 does not match.
                        if (Resolutions[i] == 0.2.ToString(CultureInfo.InvariantCulture))
                            SegmentTypes[i] = "HighResolutionMelt";
                    }
                }
            }
            m_newExperimentsSettingData.SegmentList = SegmentTypes;
        }

        private void LoadInstrumentDataSettings(string file)
        {
            // A missing file leaves HasData and the older-file run date unchanged.
            if (!File.Exists(file))
                return;

            XDocument document = XDocument.Load(file);

            var plateaus = from element in document.Descendants("Plateau") select element;
            var ramps = from element in document.Descendants("Ramp") select element;

            // Any Plateau or Ramp element counts as recorded data.
            m_newExperimentsSettingData.HasData = (plateaus.Count() > 0 || ramps.Count() > 0);

            var runTimes = from element in document.Descendants("ExperimentRunTime") select element;
            if (runTimes != null && runTimes.Count() > 0)
            {
                m_experimentRunDateInOldFile = DateTime.MinValue;
                // Parses with the current culture; if parsing fails, the value is
                // DateTime.MinValue.
                DateTime.TryParse(runTimes.First().Value, out m_experimentRunDateInOldFile);
            }
        }

        private void LoadInstrumentsRunTimeAndErrors(string file)
        {
            if (!File.Exists(file))
            {
                // Without the experiment-info file, the run date comes only from the
                // instrument-data file read earlier.
                m_experimentRunDate = m_experimentRunDateInOldFile;
                return;
            }

            XDocument document = XDocument.Load(file);

            var startTimes = from element in document.Descendants("StartTime") select element;
            // With no StartTime element, the run date keeps its previous value.
            if (startTimes != null && startTimes.Count() > 0)
            {
                m_experimentRunDate = DateTime.MinValue;
                // Under the invariant culture, the text must be month/day/year followed by 12-hour
                // time and an AM/PM designator; the single-letter specifiers also accept
                // single-digit parts. If parsing fails, the older-file date is used.
                if (!DateTime.TryParseExact(startTimes.First().Value, "M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out m_experimentRunDate))
                {
                    m_experimentRunDate = m_experimentRunDateInOldFile;
                }
            }

            var errors = from element in document.Descendants("Error") select element;

            if (errors != null && errors.Count() > 0)
            {
                // Only the first Error element is read; its Code attribute must parse as an
                // integer, which is cast to the instrument error enum and turned into text.
                int errorCode = Convert.ToInt32(errors.ElementAt(0).Attributes("Code").First().Value);
                string instrumentError = InstrumentErrorHelper.GetDescription((global::Agilent.AriaMx.Communication.InstrumentError)errorCode);

                // The list is created on first use and then appended to, so errors from later
                // calls on the same service are added to it.
                if (m_newExperimentsSettingData.InstrumentErrors == null)
                {
                    m_newExperimentsSettingData.InstrumentErrors = new List<string>();
                }
                m_newExperimentsSettingData.InstrumentErrors.Add(instrumentError);
            }
        }

        string INSTRUMENT_DATA_FILENAME = "InstrumentData.xml";
        string PLATESETUP_FILENAME = "PlateSetup.xml";
        string THERMAL_PROFILE_FILENAME = "ThermalProfile.xml";
        string EXPERIMENT_INFO_FILENAME = "ExperimentInfo.xml";

        DateTime m_experimentRunDate;
        /// <summary>
        /// Run date from the instrument-data file, used as the fallback for m_experimentRunDate.
        /// </summary>
        DateTime m_experimentRunDateInOldFile;
        NewExperimentsSettingData m_newExperimentsSettingData;
    }
}

/*
 * Forms the root ExperimentInfo XML document for a run: format version, a unique ID, software and
 * firmware versions, storage source, and nested Experiment and Instrument records. The constructor
 * fills every nested object and collection with empty values, so a new instance serializes without
 * null members. XmlSerializer also runs this constructor before it reads, so the generated GUID
 * and the current software version stay only when the XML lacks those elements.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    [XmlRoot("ExperimentInfo")]
    public class ExperimentInfo
    {
        #region Constructor
        public ExperimentInfo()
        {
            this.Source = StorageSource.PC;
            this.Version = "1.3.00";
            // Each new instance gets a fresh GUID to identify this run record.
            this.GUID = Guid.NewGuid().ToString();
            // Taken from the entry assembly, so it reports the running application's version and
            // not this library's.
            this.SWVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            this.FWVersion = string.Empty;

            Experiment = new Experiment()
            {
                EndTime = "",
                ErrorList = new Collection<ErrorList>(),
                PrimedBy = "",
                SavedBy = "",
                StartTime = "",
                Status = new ExperimentStopStatus(),
                StopBy = "",
                TotalPauseTime = new PauseTime(),
                HotTop = "",
                IsMissingData = false,
                DoorOpen = ""
              
            };

            Instrument = new Instrument()
            {
                CartridgeList = new Collection<CartridgeList>(),
                IPAddress = "",
                Name = "",
                SerialNo = "",
                ThermalBlockSerialNo = "",
               
            };
        }
        #endregion

        #region Properties
        /// <summary>
        /// A const is static, so XmlSerializer does not write it with the record.
        /// </summary>
        public const string EXPERIMENTINFO_FILENAME = "ExperimentInfo.xml";
        public StorageSource Source { get; set; }

        public string Version { get; set; }
        public string GUID { get; set; }
        public Experiment Experiment { get; set; }
        public string SWVersion { get; set; }

        public string FWVersion { get; set; }

        public Instrument Instrument { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the Name value under the Ident key of HKEY_LOCAL_MACHINE. If that key does not
        /// exist, it returns an empty string.
        /// </summary>
        private string GetMachineName()
        {
            RegistryKey sys = Registry.LocalMachine;
            RegistryKey ident = sys.OpenSubKey("Ident", true);

            return ident == null ? string.Empty : ident.GetValue("Name").ToString();
        }
        #endregion
    }
}

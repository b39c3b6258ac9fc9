using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Agilent.AriaMx.Util;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Class to store the HRM Calibration Data
    /// </summary>
    [XmlRoot("HRMOffset")]
    public class HRMCalibrationPlateData
    {
        /// <summary>
        /// Melt calibration offsets and run details. TemperatureOffset is the serialised form, and
        /// TemperatureOffsetList is the parsed copy used in analysis.
        /// </summary>
        public const string HRM_CALIBRATION_DATA_FILENAME = "HCPOffset.xml";

        /// <summary>
        /// Path of the HRM calibration temperature file
        /// </summary>
        [XmlIgnore]
        public string HRMCalibrationTempFilePath { get; set; }

        /// <summary>
        /// HRM calibration database name
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// HRM calibration experiment name
        /// </summary>
        public string ExperimentName { get; set; }

        /// <summary>
        /// HRM calibration xml file name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Experiment start date and time
        /// </summary>
        public string DateTime { get; set; }

        /// <summary>
        /// Resolution
        /// </summary>
        public double Resolution { get; set; }

        /// <summary>
        /// Soak time
        /// </summary>
        public double SoakTime { get; set; }

        /// <summary>
        /// The HRM calibration instrument melt curve start temperature
        /// </summary>
        public double StartTemperature { get; set; }

        /// <summary>
        /// The HRM calibration instrument melt curve end temperature
        /// </summary>
        public double EndTemperature { get; set; }

        /// <summary>
        /// Serial number of the instrument
        /// </summary>
        public string InstrumentSerialNumber { get; set; }

        /// <summary>
        /// Name of the instrument
        /// </summary>
        public string InstrumentName { get; set; }

        /// <summary>
        /// The HRM calibration status (1 - pass)
        /// </summary>
        public int CalibrationStatus { get; set; }

        /// <summary>
        /// Boolean to indicate the HRM Calibration status (true - pass, false - fail)
        /// </summary>
        public bool IsCalibrationPass
        {
            get
            {
                // Only status 1 counts as a pass. Every other value counts as a fail.
                return CalibrationStatus == 1;
            }
        }

        /// <summary>
        /// Temperature difference between wells in a string
        /// </summary>
        private string m_temperatureOffsetInString;

        public String TemperatureOffset
        {
            get
            {
                return m_temperatureOffsetInString;
            }

            set
            {
                // When the same string is assigned again, it is not parsed a second time.
                if (m_temperatureOffsetInString == value)
                {
                    return;
                }

                m_temperatureOffsetInString = value;
                TemperatureOffsetList.Clear();
                if (!String.IsNullOrEmpty(TemperatureOffset))
                {
                    // Values are comma separated and read in the invariant culture. An unparsable
                    // item becomes 0.0, so positions stay aligned, for example "0.1,x,0.3" gives
                    // 0.1, 0, 0.3.
                    string[] temperatureOffsetListInStringFormat = TemperatureOffset.Split(',');
                    double tempValue = 0.0;
                    for (int i = 0; i < temperatureOffsetListInStringFormat.Length; i++)
                    {
                        if (!double.TryParse(temperatureOffsetListInStringFormat[i], NumberStyles.Any, CultureInfo.InvariantCulture, out tempValue))
                        {
                            tempValue = 0.0;
                        }
                        // The list is cleared before parsing, so it holds only the values of the
                        // string most recently assigned.
                        TemperatureOffsetList.Add(tempValue);
                    }
                }
                else
                {
                    // Assigning null or an empty string empties the parsed list.
                    TemperatureOffsetList.Clear();
                }
            }
        }

        /// <summary>
        /// Temperature difference between wells
        /// As it required only inside the analysis - so not writing it to the xml file
        /// </summary>
        [XmlIgnore]
        public List<double> TemperatureOffsetList
        {
            get;
            private set;
        }
        /// <summary>
        /// Warning list
        /// </summary>
        [XmlArray("Warning"), XmlArrayItem("WarningList")]
        public Collection<WarningList> WarningList { get; set; }

        /// <summary>
        /// Enable HRM feature
        /// </summary>
        [XmlIgnore]
        public bool EnableHRMFeature { get; set; }

        /// <summary>
        /// HRM Calibration Data Constructor
        /// </summary>
        public HRMCalibrationPlateData()
        {
            WarningList = new Collection<WarningList>();
            TemperatureOffsetList = new List<double>();
        }

        /// <summary>
        /// Method to reset the calibration data
        /// </summary>
        public void ResetCalibrationData()
        {
            ExperimentName = String.Empty;
            DateTime = String.Empty;
            Resolution = 0;
            SoakTime = 0;
            StartTemperature = 0;
            EndTemperature = 0;
            InstrumentSerialNumber = String.Empty;
            InstrumentName = String.Empty;
            CalibrationStatus = 0;
            TemperatureOffset = String.Empty;
            WarningList.Clear();
        }

        /// <summary>
        /// Method to check whether the calibration needs to be done
        /// </summary>
        /// <returns>Boolean indicates whether the calibration is required</returns>
        public bool IsEmptyHRMCalibrationData()
        {
            // Calibration data counts as missing if it has no name or no offsets, or if resolution
            // or soak time is zero.
            return String.IsNullOrEmpty(ExperimentName) || TemperatureOffsetList.Count == 0 || Resolution == 0 || SoakTime == 0;
        }
    }
}

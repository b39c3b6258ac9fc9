/*
 * Holds the record of one experiment run for XML serialization: start and end times, total pause,
 * who primed, stopped and saved it, hot-top and door data, stop status and errors. Times are kept
 * as text, and GetStartTime and GetEndTime parse them when asked. The missing-data flag is one
 * bool behind two properties: a string one that the serializer writes as the MissingData element,
 * and a bool one for code, which the serializer skips.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class Experiment
    {
        #region Properties
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public PauseTime TotalPauseTime { get; set; }
        public string HotTop { get; set; }
        public string PrimedBy { get; set; }
        public string StopBy { get; set; }
        public string SavedBy { get; set; }
        public ExperimentStopStatus Status { get; set; }

        /// <summary>
        /// Backs both MissingDataInString and IsMissingData, so setting either one changes what the
        /// other returns.
        /// </summary>
        private bool m_isMissingData = false;
        /// <summary>
        /// Serialized as MissingData, and the getter writes lowercase "true" or "false" through
        /// XmlConvert.
        /// </summary>
        [XmlElement(ElementName="MissingData")]

        public string MissingDataInString
        {
            get
            {
                return XmlConvert.ToString(m_isMissingData);
            }
            set
            {
                // bool.TryParse accepts "true" or "false" in any letter case, so text such as "1"
                // or an empty element fails and leaves the flag false.
                if (!bool.TryParse(value, out m_isMissingData))
                {
                    m_isMissingData = false;
                }
            }
        }
        public string DoorOpen { get; set; }

        [XmlArray("ErrorList"), XmlArrayItem("Error")]
        public Collection<ErrorList> ErrorList { get; set; }

        /// <summary>
        /// Not serialized, so the flag appears only once in the XML, under MissingData.
        /// </summary>
        [XmlIgnore]
        public bool IsMissingData
        {
            get { return m_isMissingData; }
            set { m_isMissingData = value; }
        }
        #endregion

        public DateTime GetStartTime()
        {
            DateTime startTime = DateTime.MinValue;
            // Expects month/day/year with a 12-hour time and an AM/PM marker, with one or two
            // digits per part. Any other text, including null, yields DateTime.MinValue.
            DateTime.TryParseExact(StartTime, "M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out startTime);

            return startTime;
        }

        public DateTime GetEndTime()
        {
            DateTime endTime = DateTime.MinValue;

            // Uses the same format and the same MinValue fallback as GetStartTime.
            DateTime.TryParseExact(EndTime, "M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out endTime);
            return endTime;
        }
    }
}

/*
 * Holds a forced stop's error type, code and message as Type, Code and Message XML attributes. All
 * three start empty, so a new instance writes each attribute instead of dropping it.
 */
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class ExperimentForceStop
    {
        [XmlAttribute(AttributeName = "Type")]
        public string StopErrorType { get; set; }

        [XmlAttribute(AttributeName = "Code")]
        public string StopErrorCode { get; set; }

        [XmlAttribute(AttributeName = "Message")]
        public string StopErrorMessage { get; set; }

        public ExperimentForceStop()
        {
            StopErrorType = string.Empty;
            StopErrorCode = string.Empty;
            StopErrorMessage = string.Empty;
        }
    }
}

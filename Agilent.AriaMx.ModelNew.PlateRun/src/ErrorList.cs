/*
 * Holds one error as Type, Code and Message XML attributes, and Experiment serializes a collection
 * of these as Error items. All three start empty, so a new instance writes every attribute.
 */
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class ErrorList
    {
        [XmlAttributeAttribute(AttributeName="Type")]
        public string ErrorType { get; set; }

        [XmlAttributeAttribute(AttributeName="Code")]
        public string ErrorCode { get; set; }

        [XmlAttributeAttribute(AttributeName="Message")]
        public string ErrorMessage { get; set; }

        public ErrorList()
        {
            ErrorType = string.Empty;
            ErrorCode = string.Empty;
            ErrorMessage = string.Empty;
        }
    }
}

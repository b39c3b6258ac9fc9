using System;
using System.IO;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// XML helpers built on XmlSerializer for whole objects.
    /// </summary>
    public class CustomSerializer
    {
        /// <summary>
        /// Serializes the object to a xml string
        /// </summary>
        /// <param name="obj">Object to serialize</param>
        /// <returns>Xml</returns>
        public static string XMLSerializer(object obj)
        {
            try
            {
                // The serializer is built from the runtime type, so derived instances serialize as
                // themselves.
                var serializer = new XmlSerializer(obj.GetType());
                using (var stringWriter = new StringWriter())
                {
                    serializer.Serialize(stringWriter, obj);
                    stringWriter.Flush();
                    // A StringWriter declares UTF-16 in the XML header.
                    return stringWriter.ToString();
                }
            }
            catch (Exception e)
            {
                //we have failed to serialize so return error reason
                return e.ToString();
            }
        }

        /// <summary>
        /// Deserializes the object from a xml string
        /// </summary>
        /// <param name="objType">Object type to convert</param>
        /// <param name="xmlString">xml string to deserialize</param>
        /// <returns>Object</returns>
        public static object XMLDeSerializer(Type objType, string xmlString)
        {
            try
            {
                var serializer = new XmlSerializer(objType);
                using (var stringWriter = new StringReader(xmlString))
                {
                    // The result must be cast by the caller to objType.
                    return serializer.Deserialize(stringWriter);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and null is returned, so callers cannot tell bad XML from a
                // null result.
                Logger.Log(e);
                return null;
            }
        }
    }
}

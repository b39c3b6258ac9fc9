/*
 * Builds one-line messages for XML read problems, each naming the calling source and the offending
 * node name or type, and writes them to Logger.LogToTemp. All four methods only log; none throws
 * or changes the reader, so the caller decides how to continue.
 */
namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// ReadXml Error
    /// </summary>
    public static class ReadXmlError
    {
        /// <summary>
        /// Log Unexpected node.
        /// </summary>
        public static void LogUnexpectedNode(string readXmlSource, string xmlNodeName)
        {
            string msg = string.Format(
                             "{0} - ReadXml(): Node not supported: <{1}>",
                             readXmlSource,
                             xmlNodeName);
            Logger.LogToTemp(msg);
        }

        /// <summary>
        /// Log Error parsing node.
        /// </summary>
        public static void LogParseError(string readXmlSource, string xmlNodeName)
        {
            string msg = string.Format(
                             "{0} - ReadXml(): Cannot read node: <{1}>",
                             readXmlSource,
                             xmlNodeName);
            Logger.LogToTemp(msg);
        }

        /// <summary>
        /// Log node was not expected.
        /// </summary>
        public static void LogUnexpectedNodeType(string readXmlSource, string xmlNodeType)
        {
            string msg = string.Format(
                             "{0} - ReadXml(): Wrong Node type: <{1}>",
                             readXmlSource,
                             xmlNodeType);
            Logger.LogToTemp(msg);
        }

        /// <summary>
        /// Log wrong XmlReader State.  Needed for debugging
        /// </summary>
        public static void LogWrongXmlReaderPosition(string readXmlSource, string xmlReaderNodeType, string xmlReaderNodeName)
        {
            // The node name is placeholder 1 and the node type placeholder 2, so the arguments are
            // passed name first even though the parameters list the type first.
            string msg = string.Format(
                             "{0} - ReadXml(): Wrong XmlReader position. Current position - Node name: <{1}>, XmlNodeType: {2}",
                             readXmlSource,
                             xmlReaderNodeName,
                             xmlReaderNodeType);
            Logger.LogToTemp(msg);
        }
    }
}

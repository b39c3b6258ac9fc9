using Agilent.AriaMx.Util;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Component for single-valued repository
    /// </summary>
    [Export(typeof(IUserConfigStorage))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserConfigurationManager : IUserConfigStorage
    {
        /// <summary>
        /// Every settings type shares this one XML file, each stored under an element named after
        /// its type.
        /// </summary>
        public const string USERCONFIGFILENAME = "UserConfiguration.xml";
        public const string USERCONFIGSTRINGFILENAME = "UserConfiguration.txt";

        private string m_userConfigFileFullPath;
        private string m_userConfigFullName;
        private string m_userConfigStringFullName;

        /// <summary>
        /// Creates an instance of UserConfigurationManager 
        /// </summary>
        public UserConfigurationManager()
        {
            CreateUserConfigFileFolder();
        }

        private void CreateUserConfigFileFolder()
        {
            // The folder is built under the user profile rather than taken from the local
            // application data special folder.
            m_userConfigFileFullPath = string.Format("{0}\\AppData\\Local\\Agilent\\Agilent AriaMx", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            m_userConfigStringFullName = Path.Combine(m_userConfigFileFullPath, USERCONFIGSTRINGFILENAME);
            m_userConfigFullName = Path.Combine(m_userConfigFileFullPath, USERCONFIGFILENAME);

            // The folder is created eagerly so that a later save can write the file without
            // checking first.
            if (!Directory.Exists(m_userConfigFileFullPath))
            {
                Directory.CreateDirectory(m_userConfigFileFullPath);
            }
        }

        public void SaveConfig<T>(T obj)
        {
            bool bConfigNodeExists = false;
            string strNodeText = null;
            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops loading from fetching external DTDs or entities.
            xDoc.XmlResolver = null;
            XmlElement root;

            if (File.Exists(m_userConfigFullName))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(m_userConfigFullName);

                    // The read-only flag is cleared first so that the save at the end can
                    // overwrite the file.
                    if (fileInfo.IsReadOnly)
                    {
                        fileInfo.IsReadOnly = false;
                        fileInfo.Refresh();
                    }

                    // Load the existing file
                    xDoc.Load(m_userConfigFullName);

                    // Get a reference to the root node
                    root = xDoc.DocumentElement;
                }
                catch
                {
                    // create new root element
                    root = xDoc.CreateElement("UserConfiguration");
                    // An unreadable or corrupt file is dropped and replaced by a fresh root, so
                    // the other sections it held are lost on save.
                    root.SetAttribute("version", "1.0");

                    // append root node to document
                    xDoc.AppendChild(root);
                }
            }
            else
            {
                // create new root element
                root = xDoc.CreateElement("UserConfiguration");
                root.SetAttribute("version", "1.0");

                // append root node to document
                xDoc.AppendChild(root);
            }

            // Check to see if node already exists in file
            try
            {
                // A missing element makes SelectSingleNode return null, and the dereference then
                // throws; the catch below treats that as not existing.
                strNodeText = root.SelectSingleNode(typeof(T).Name).InnerText;
                if (strNodeText != null)
                {
                    bConfigNodeExists = true;
                }
            }
            catch
            {
                bConfigNodeExists = false;
            }

            if (bConfigNodeExists)  // if it does exist replace it with the new node
            {
                ReplaceExistingNode<T>(obj, root, xDoc);
            }
            else                    // if it does not exist add as new node
            {
                CreateNewNode<T>(obj, root, xDoc);
            }

            // Save
            try
            {
                // Save failures are only logged, so the caller is never told that its settings
                // were not written.
                xDoc.Save(m_userConfigFullName);
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }

        // Create new node and append it to the document
        private void CreateNewNode<T>(T obj, XmlElement rootNode, XmlDocument xDoc)
        {
            //Get Class Properties in to XmlNode 
            XmlElement objXmlNode = xDoc.CreateElement(typeof(T).Name);
            string strNodeValue = null;
            using (MemoryStream Memory_Stream = new MemoryStream())
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                //Create our own namespaces for the output
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                //Add an empty namespace and empty value
                ns.Add("", "");

                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                // We don't want the xml header
                xmlWriterSettings.OmitXmlDeclaration = true;
                // Namespaces are suppressed so that the section holds bare element names, which
                // LoadConfig later deserializes from the inner XML.
                xmlWriterSettings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
                xmlWriterSettings.Encoding = Encoding.UTF8;
                xmlWriterSettings.NewLineHandling = NewLineHandling.Replace;

                //Create our own instance of XmlTextWriter with reference to the memory stream and our settings
                XmlWriter Writer = XmlWriter.Create(Memory_Stream, xmlWriterSettings);
                //Serialize using the xmltextwriter
                xmlSerializer.Serialize(Writer, obj, ns);
                // The serializer writes the type's own root element, so the section nests it, for
                // example UserPrefs inside UserPrefs.
                strNodeValue = UTF8ByteArrayToString(Memory_Stream.ToArray());
            }
            // Setting InnerXml parses the string, so it must be well-formed XML.
            objXmlNode.InnerXml = strNodeValue;
            
            // insert into existing document
            rootNode.AppendChild(objXmlNode);
        }

        // Replace existing node with updated class properties
        private void ReplaceExistingNode<T>(T obj, XmlElement rootNode, XmlDocument xDoc)
        {
            // THIS ONLY WORKS IF THE CHILD NODES OF 'SpectralData' ARE NOT NAMED 'SpectralData'
            // just have to make sure of that
            string strExpression = $"//{typeof(T).Name}";

            // Locate node with same name as class
            XmlNode xNode = xDoc.SelectSingleNode(strExpression);

            // if node already exists remove it so we can recreate it
            if (xNode != null)
            {
                // The descendant search finds the first element anywhere with this name, so a
                // serialized child with the type's name would be removed instead of the section.
                xNode.ParentNode.RemoveChild(xNode);
            }

            // Re-create new node
            CreateNewNode<T>(obj, rootNode, xDoc);
        }

        private string UTF8ByteArrayToString(byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();

            return encoding.GetString(characters);
        }

        /// <summary>
        /// Load configuration data from persistent data.
        /// </summary>
        /// <typeparam name="T">Type of the configuration data</typeparam>
        /// <returns>Configuration data</returns>
        public T LoadConfig<T>()
        {
            T obj = default(T);
            bool bConfigNodeExists = false;
            string xmlString;
            XmlDocument xTree = new XmlDocument();
            xTree.XmlResolver = null;

            if (File.Exists(m_userConfigFullName))
            {
                try
                {
                    xTree.Load(m_userConfigFullName);
                }
                catch
                {
                    // An unreadable file yields default(T), which is null for reference types, and
                    // no error is raised.
                    return obj;
                }
            }
            else
            {
                return obj;
            }

            // Get a reference to the root node
            XmlElement root = xTree.DocumentElement;
            // Check to see if node exists in file
            XmlNode xNode = root.SelectSingleNode(typeof(T).Name);
            // The null check above already decides this, so the nullable wrapper always has a
            // value.
            Nullable<bool> nbConfigNodeExists = xNode != null;
            if (nbConfigNodeExists.Value)
            { 
                xmlString = xNode.InnerText;
                if (xmlString != null)
                {
                    bConfigNodeExists = true;
                }
            }
            else
            {
                xmlString = null;
                bConfigNodeExists = false;
            }
                
            if (bConfigNodeExists)
            {
                // Get query Expression
                string strQueryExpr = $"//{typeof(T).Name}";
                // This searches all descendants, whereas the check above looked only at direct
                // children of the root.
                XmlNode configNode = xTree.SelectSingleNode(strQueryExpr);
                // The inner XML is the serializer's own root element, which Deserialize expects to
                // find.
                string strInnerXml = configNode.InnerXml;

                XmlSerializer xSerializer = new XmlSerializer(typeof(T));

                MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(strInnerXml));

                // This writer is never used; deserialization reads straight from the stream.
                XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
                try
                {
                    // Any deserialization failure is swallowed and default(T) is returned.
                    obj = (T)xSerializer.Deserialize(stream);
                }
                catch
                {
                }
            }

            return obj;
        }

        private byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();

            return encoding.GetBytes(pXmlString);
        }
    }
}

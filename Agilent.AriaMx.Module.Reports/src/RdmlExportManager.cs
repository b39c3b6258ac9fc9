using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// Manager Class for export the report in Rdml format
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRdml))]
    public class RdmlExportManager : IRdml
    {
        /// <summary>
        /// Inner file name to store the  xml which contains all the details that is filled for report
        /// </summary>
        private const string RDML_FILE_NAME = "Rdml_Data.xml";
        /// <summary>
        /// buffer size for copying stream to packages
        /// </summary>
        private const long BUFFER_SIZE = 4096;
        /// <summary>
        /// Created on first export and reused afterwards; the manager is exported as Shared, so one
        /// serializer serves every export.
        /// </summary>
        private System.Xml.Serialization.XmlSerializer serializer;
        /// <summary>
        ///The main method tat accepts the file to store and data to store and save it in Rdml format
        /// </summary>        /// <param name="rdmlData"></param>
        /// <param name="fileName"></param>
        public void ExportToRdml(Infrastructure.RdmlType rdmlData, string fileName)
        {
            if (this.serializer == null)
            {
                this.serializer = new System.Xml.Serialization.XmlSerializer(typeof(Infrastructure.RdmlType));
            }
            // OpenOrCreate keeps an existing package at the path, so only the data part below is
            // replaced and any other parts in that file stay.
            using (Package rdmlPackge = Package.Open(fileName, FileMode.OpenOrCreate))
            {
                string partName = ".\\" + System.IO.Path.GetFileName(RDML_FILE_NAME);
                Uri partUri = PackUriHelper.CreatePartUri(new System.Uri(partName, System.UriKind.Relative));

                using (Stream memoryStream = new MemoryStream())
                {
                    // The document is serialized to memory and validated first, so nothing is
                    // written to the part when validation fails.
                    this.serializer.Serialize(memoryStream, rdmlData);
                    var validationStatus = this.ValidateRdml(memoryStream);
                    if (!validationStatus.IsValid)
                    {
                        // Error-severity entries are thrown first. If there are only warnings, the
                        // first warning is thrown, so a warning alone also stops the export.
                        var errorList = validationStatus.ErrorContent as List<ValidationEventArgs>;
                        foreach (ValidationEventArgs args in errorList)
                        {
                            if (args.Severity == System.Xml.Schema.XmlSeverityType.Error)
                            {
                                throw new RdmlValidationFailedExeption(args.Message);
                            }
                        }

                        ValidationEventArgs errorEvent = errorList.FirstOrDefault();

                        if (errorEvent != null)
                        {
                            throw new RdmlValidationFailedExeption(errorEvent.Message);
                        }
                    }
                    // CreatePart throws if the part already exists, so an earlier data part is
                    // deleted before it is recreated, only once the new document is valid.
                    if (rdmlPackge.PartExists(partUri))
                    {
                        rdmlPackge.DeletePart(partUri);
                    }
                    PackagePart part = rdmlPackge.CreatePart(partUri, System.Net.Mime.MediaTypeNames.Text.Xml, CompressionOption.Normal);
                    using (Stream partStream = part.GetStream())
                    {
                        RdmlExportManager.CopyStream(memoryStream, partStream);
                    }
                    memoryStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Validate the rdml form filled datawith the rdml schema
        /// </summary>
        /// <param name="xmlFileStream"> streamoftthe rdmlform</param>
        /// <returns> validationsatus with resault</returns>
        public ValidationResult ValidateRdml(Stream xmlFileStream)
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // The schema is loaded from the resource on every call and added under the RDML
            // namespace. Add throws if that does not match the schema's target namespace.
            System.Windows.Resources.StreamResourceInfo resourceStream = System.Windows.Application.GetResourceStream(
               new System.Uri("pack://application:,,,/Agilent.AriaMx.Infrastructure.ReportServices;component/Rdml/RDML_v1_1_REC.xml"));
            using (Stream schemaFileStream = resourceStream.Stream)
            {
                XmlReader xmlReader = XmlReader.Create(schemaFileStream);
                schemaSet.Add("http://www.rdml.org", xmlReader);
                xmlReader.Close();
            }

            // The serializer leaves the stream at its end, so it must be rewound before loading.
            xmlFileStream.Seek(0, SeekOrigin.Begin);
            XDocument doc = XDocument.Load(xmlFileStream);
            bool isValid = true;
            List<ValidationEventArgs> errors = null;

            // The callback receives warnings as well as errors. The list is created only on the
            // first event, so a valid document returns null error content.
            doc.Validate(schemaSet, (o, e) =>
            {
                if (errors == null)
                {
                    errors = new List<ValidationEventArgs>();
                }

                isValid = false;
                errors.Add(e);
            });

            doc = null;

            ValidationResult validationStatus = new ValidationResult(isValid, errors);

            return validationStatus;
        }

        /// <summary>
        /// copies the stream datato the packages
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="outputStream"></param>
        private static void CopyStream(Stream inputStream, Stream outputStream)
        {
            // Validation read the stream to its end, so it is rewound again. The buffer is the
            // smaller of the length and 4096: a 1500-byte document gets a 1500-byte buffer, and
            // 10000 bytes are read as 4096, 4096 and 1808. An empty stream gives a zero-length
            // buffer, and the loop ends on the first read.
            inputStream.Seek(0, SeekOrigin.Begin);
            long bytesLength = inputStream.Length < BUFFER_SIZE ? inputStream.Length : BUFFER_SIZE;
            byte[] buffer = new byte[bytesLength];
            int bytesRead = 0;
            long bytesWritten = 0;
            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
                bytesWritten += bytesLength;
            }
            buffer = null;
        }
    }
}

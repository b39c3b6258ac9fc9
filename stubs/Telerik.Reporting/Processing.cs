// A stand-in for the report engine (Telerik.Reporting.Processing), written for this project from its callers: it
// prints nothing and renders every report to an empty document.
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace Telerik.Reporting.Processing
{
    /// <summary>
    /// Prints and renders reports; this stand-in draws nothing.
    /// </summary>
    public class ReportProcessor
    {
        /// <summary>
        /// Prints the report; the stand-in sends nothing to a printer.
        /// </summary>
        public void PrintReport(Report report, PrinterSettings printerSettings)
        {
        }

        /// <summary>
        /// Renders the book in the given format; the stand-in gives an empty document.
        /// </summary>
        public RenderingResult RenderReport(string format, ReportBook reportBook, Hashtable deviceInfo)
        {
            return new RenderingResult(new byte[0]);
        }
    }

    /// <summary>
    /// A rendered document.
    /// </summary>
    public class RenderingResult
    {
        /// <summary>
        /// Makes a result holding the given bytes.
        /// </summary>
        public RenderingResult(byte[] documentBytes)
        {
            DocumentBytes = documentBytes;
        }

        /// <summary>The bytes of the document.</summary>
        public byte[] DocumentBytes { get; private set; }
    }

    /// <summary>
    /// A text box of a processed report: paragraphs made of chunks of text.
    /// </summary>
    public class TextBox
    {
        /// <summary>
        /// Makes a text box with no paragraphs.
        /// </summary>
        public TextBox()
        {
            Paragraphs = new List<Paragraph>();
        }

        /// <summary>The paragraphs.</summary>
        public List<Paragraph> Paragraphs { get; private set; }

        /// <summary>
        /// A paragraph: a run of chunks.
        /// </summary>
        public class Paragraph
        {
            /// <summary>
            /// Makes a paragraph with no chunks.
            /// </summary>
            public Paragraph()
            {
                Chunks = new List<Chunk>();
            }

            /// <summary>The chunks.</summary>
            public List<Chunk> Chunks { get; private set; }
        }

        /// <summary>
        /// A piece of text with one format.
        /// </summary>
        public class Chunk
        {
            /// <summary>The value shown.</summary>
            public object Value { get; set; }
        }
    }
}

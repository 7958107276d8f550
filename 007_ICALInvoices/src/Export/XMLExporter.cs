using System;
using System.Text;
using System.IO;


namespace ICAL.Invoices.Export
{
    /// <summary>
    /// Writes the document's XML, built by the base class, to a file and keeps it on the document.
    /// </summary>
    public class XMLExporter : AbstractXMLExporter
    {
   
        #region Constructor

        /// <summary>Constructor.</summary>
        /// <param name="ctx">A valid instance of the ProjectContext class.</param>
        public XMLExporter(ProjectContext ctx) : 
            base(ctx, "%XML")
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Determines whether the output XML file should be generated
        /// or just the insert statements.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Output is off unless the OutputXMLFile setting is true.
                return Settings.GetBooleanSetting("EXP", "OutputXMLFile", false);
            }
        }
        
        /// <summary>
        /// Exports the data to the file.
        /// </summary>
        /// <param name="path">The path to which the data is exported.</param>
        /// <param name="doc">The document containing the data.</param>
        public override void Export(ExportDocument doc, string path)
        {
            // The path is checked first, since the full file name is built from it below.
            CheckPath(doc,ref path);

            string fileExtension = GetExtension("XMLFileType");
            string fileName = GetFilename(doc, "XMLFileName", fileExtension);
            string fullFileName = path + fileName;

            // The generated XML is stored on the document as well as written, so later steps can
            // use doc.XmlDoc.
            doc.XmlDoc = GenerateXMLObject(doc);

            if (doc.XmlDoc != null && !String.IsNullOrEmpty(fullFileName))
            {
                // The encoding comes from the base class's Encoding name; an unknown name makes
                // Encoding.GetEncoding throw before the file is written.
                using (TextWriter tw = new StreamWriter(fullFileName, false, System.Text.Encoding.GetEncoding(this.Encoding)))
                {
                    doc.XmlDoc.Save(tw);
                }
            }
        }

        #endregion
    }
}

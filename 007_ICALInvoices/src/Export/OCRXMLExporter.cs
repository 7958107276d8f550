/*
 * Turns the OCR data of an ExportDocument's workdoc into an XmlDocument and writes it to a file.
 * Export builds the file name from settings, calls GenerateXMLOCRObject, fixes the path with
 * CheckPath and saves the result. The XML has a Document root holding a Words list and a Fields
 * list; each field carries either its table cells or, when enabled, its candidates, and fields
 * whose names start with TMP are skipped. A configured user exit may change the finished XML
 * before it is returned. AddDeclaration and the file writer both call GetEncoding, so the declared
 * encoding and the bytes written agree while the OCRXMLHeader setting stays unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ICAL.ComponentAccess;
using ICAL.Framework.Util;


namespace ICAL.Invoices.Export
{
    /// <summary>
    /// Exports all the OCR data.  This is basically all the data in the words collection, and
    /// all the fields.
    /// </summary>
    public class OCRXMLExporter : DocumentExporter
    {

       /// <summary>Constructor.</summary>
        /// <param name="ctx">A valid instance of the ProjectContext class.</param>
        public OCRXMLExporter(ProjectContext ctx)
            : base(ctx, "%OCR")
        {
        }

        #region Public methods


        /// <summary>
        /// Determines whether the output XML file should be generated
        /// or just the insert statements.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Reads EXP/OutputOCRXMLFile with false as the default, so the export is off
                // unless the setting turns it on.
                return Settings.GetBooleanSetting("EXP", "OutputOCRXMLFile", false);
            }
        }

        /// <summary>
        /// Exports the data to the file.
        /// </summary>
        /// <param name="path">The path to which the data is exported.</param>
        /// <param name="doc">The document containing the data.</param>
        public override void Export(ExportDocument doc, string path)
        {
            // get info about output file
            string fileExtension = String.Empty;
            string fileName = String.Empty;
            string fullFileName = String.Empty;
            // The extension comes from the OCRXMLFileType setting and is handed to GetFilename, so
            // the name built from the OCRXMLFileKey setting carries it; the empty-string values
            // assigned above are always overwritten here.
            fileExtension = GetExtension("OCRXMLFileType");
            fileName = GetFilename(doc, "OCRXMLFileKey", fileExtension);

            // generate the XML output
            var xmlDoc = GenerateXMLOCRObject(doc);

            // CheckPath may replace path through ref before it is used. The concatenation below
            // adds no separator, so path must already end with one for the file to land inside
            // that folder.
            CheckPath(doc, ref path);
            fullFileName = path + fileName;

            // write output to file
            if (xmlDoc != null && !String.IsNullOrEmpty(fullFileName))
            {
                // Passing false as the append flag overwrites any existing file. The using block
                // disposes the writer, which flushes it, even if Save throws.
                using (TextWriter tw = new StreamWriter(fullFileName, false, this.GetEncoding()))
                {
                    // Writes the declaration added by AddDeclaration first, then the Document
                    // tree, in GetEncoding's encoding.
                    xmlDoc.Save(tw);
                }
            }
        }

        #endregion Public methods

        /// <summary>
        /// Generates the XML document object to which the data is appended.
        /// </summary>
        /// <param name="doc">The document from which the XML is generated.</param>
        /// <returns>The XML document instance.</returns>
        internal XmlDocument GenerateXMLOCRObject(ExportDocument doc)
        {

            // initialize xml object and root node
            var xmlDoc = new XmlDocument();

            // add the XML declaration to the .XML output file
            this.AddDeclaration(xmlDoc);

            // The declaration is appended before this root. XmlDocument requires the declaration
            // to be its first node, so this order must not be swapped.
            XmlNode docNode = xmlDoc.CreateElement("Document");
            xmlDoc.AppendChild(docNode);

            // output document-level OCR data (words, lines, fields, etc.)
            if (doc.Workdoc.WordCount > 0)
            {
                // Words is created only when the workdoc has at least one word, so a document
                // without words has no empty Words element.
                XmlNode wordsNode = xmlDoc.CreateElement("Words");
                docNode.AppendChild(wordsNode);

                // The bound WordCount - 1 inclusive visits the same indexes as i < WordCount.
                for (int i = 0; i <= doc.Workdoc.WordCount - 1; i++)
                {
                    XmlNode wordNode = xmlDoc.CreateElement("Word");
                    wordsNode.AppendChild(wordNode);

                    // attributes of word

                    XmlNode idNode = xmlDoc.CreateElement("ID");
                    // ID is the 1-based position in the workdoc's word list, not an ID stored on
                    // the word. The word at index 0 is written as "1".
                    string idNodeText = (i + 1).ToString(CultureInfo.InvariantCulture);
                    idNode.AppendChild(xmlDoc.CreateTextNode(idNodeText));
                    wordNode.AppendChild(idNode);

                    var textNode = xmlDoc.CreateElement("Text");
                    // Every OCR text value in this method is passed through
                    // StringUtils.CleanStringForXML before it becomes a text node.
                    string textNodeText = StringUtils.CleanStringForXML(doc.Workdoc.GetWord(i).Text);
                    textNode.AppendChild(xmlDoc.CreateTextNode(textNodeText));
                    wordNode.AppendChild(textNode);

                    XmlNode pageNrNode = xmlDoc.CreateElement("PageNr");
                    // PageIndex is 0-based and PageNr is 1-based. A word on page index 2 is
                    // written with PageNr "3".
                    string pageNrNodeText = (doc.Workdoc.GetWord(i).PageIndex + 1).ToString(CultureInfo.InvariantCulture);
                    pageNrNode.AppendChild(xmlDoc.CreateTextNode(pageNrNodeText));
                    wordNode.AppendChild(pageNrNode);

                    XmlNode topNode = xmlDoc.CreateElement("Top");
                    // Every number is formatted with CultureInfo.InvariantCulture, so the output
                    // is the same whatever the current culture of the machine is.
                    string topNodeText = doc.Workdoc.GetWord(i).Top.ToString(CultureInfo.InvariantCulture);
                    topNode.AppendChild(xmlDoc.CreateTextNode(topNodeText));
                    wordNode.AppendChild(topNode);

                    XmlNode leftNode = xmlDoc.CreateElement("Left");
                    string leftNodeText = doc.Workdoc.GetWord(i).Left.ToString(CultureInfo.InvariantCulture);
                    leftNode.AppendChild(xmlDoc.CreateTextNode(leftNodeText));
                    wordNode.AppendChild(leftNode);

                    XmlNode heightNode = xmlDoc.CreateElement("Height");
                    string heightNodeText = doc.Workdoc.GetWord(i).Height.ToString(CultureInfo.InvariantCulture);
                    heightNode.AppendChild(xmlDoc.CreateTextNode(heightNodeText));
                    wordNode.AppendChild(heightNode);

                    XmlNode widthNode = xmlDoc.CreateElement("Width");
                    string widthNodeText = doc.Workdoc.GetWord(i).Width.ToString(CultureInfo.InvariantCulture);
                    widthNode.AppendChild(xmlDoc.CreateTextNode(widthNodeText));
                    wordNode.AppendChild(widthNode);
                }
            }

            // output the fields
            if (doc.Workdoc.FieldCount > 0)
            {
                // Like Words, Fields is emitted only when the workdoc has at least one field.
                XmlNode fieldsNode = xmlDoc.CreateElement("Fields");
                docNode.AppendChild(fieldsNode);

                for (int fieldIndex = 0; fieldIndex <= doc.Workdoc.FieldCount - 1; fieldIndex++)
                {
                    // A field whose upper-cased name starts with TMP, such as "tmpTotal", is
                    // skipped with no element at all. Positions in the list are not renumbered
                    // because fields carry no ID element.
                    IField field = doc.Workdoc.GetField(fieldIndex);

                    // skip TMP fields
                    if (!field.Name.ToUpper().StartsWith("TMP"))
                    {
                        XmlNode fieldNode = xmlDoc.CreateElement("Field");
                        fieldsNode.AppendChild(fieldNode);

                        var nameNode = xmlDoc.CreateElement("Name");
                        string nameNodeText = field.Name;
                        nameNode.AppendChild(xmlDoc.CreateTextNode(nameNodeText));
                        fieldNode.AppendChild(nameNode);

                        var textNode = xmlDoc.CreateElement("Text");
                        string textNodeText = StringUtils.CleanStringForXML(field.Text);
                        textNode.AppendChild(xmlDoc.CreateTextNode(textNodeText));
                        fieldNode.AppendChild(textNode);

                        XmlNode validNode = xmlDoc.CreateElement("Valid");
                        string validNodeText = field.Valid.ToString(CultureInfo.InvariantCulture);
                        validNode.AppendChild(xmlDoc.CreateTextNode(validNodeText));
                        fieldNode.AppendChild(validNode);

                        XmlNode errorDescriptionNode = xmlDoc.CreateElement("ErrorDescription");
                        // The error description is cleaned like the text. An empty description
                        // still produces an ErrorDescription element.
                        string errorDescriptionNodeText = StringUtils.CleanStringForXML(field.ErrorDescription);
                        errorDescriptionNode.AppendChild(xmlDoc.CreateTextNode(errorDescriptionNodeText));
                        fieldNode.AppendChild(errorDescriptionNode);

                        XmlNode pageNrNode = xmlDoc.CreateElement("PageNr");
                        string pageNrNodeText = (field.PageIndex + 1).ToString(CultureInfo.InvariantCulture);
                        pageNrNode.AppendChild(xmlDoc.CreateTextNode(pageNrNodeText));
                        fieldNode.AppendChild(pageNrNode);

                        var topNode = xmlDoc.CreateElement("Top");
                        string topNodeText = field.Top.ToString(CultureInfo.InvariantCulture);
                        topNode.AppendChild(xmlDoc.CreateTextNode(topNodeText));
                        fieldNode.AppendChild(topNode);

                        var leftNode = xmlDoc.CreateElement("Left");
                        string leftNodeText = field.Left.ToString(CultureInfo.InvariantCulture);
                        leftNode.AppendChild(xmlDoc.CreateTextNode(leftNodeText));
                        fieldNode.AppendChild(leftNode);

                        XmlNode heightNode = xmlDoc.CreateElement("Height");
                        string heightNodeText = field.Height.ToString(CultureInfo.InvariantCulture);
                        heightNode.AppendChild(xmlDoc.CreateTextNode(heightNodeText));
                        fieldNode.AppendChild(heightNode);

                        XmlNode widthNode = xmlDoc.CreateElement("Width");
                        string widthNodeText = field.Width.ToString(CultureInfo.InvariantCulture);
                        widthNode.AppendChild(xmlDoc.CreateTextNode(widthNodeText));
                        fieldNode.AppendChild(widthNode);

                        // A field that has a table is written as rows and columns only. Its
                        // candidates are never written, even when IncludeCandidateInfo is on.
                        if (field.Table != null)
                        {
                            var table = field.Table;

                            // A table with zero rows or zero columns writes no Rows element, so
                            // the field looks like a plain field.
                            if (table.RowCount > 0 && table.ColumnCount > 0)
                            {
                                var rowsNode = xmlDoc.CreateElement("Rows");
                                fieldNode.AppendChild(rowsNode);

                                for (int i = 0; i <= table.RowCount - 1; i++)
                                {
                                    var rowNode = xmlDoc.CreateElement("Row");
                                    rowsNode.AppendChild(rowNode);

                                    // attributes of row object

                                    var rowIDNode = xmlDoc.CreateElement("ID");
                                    // Row IDs are 1-based like word IDs: the first row is written
                                    // as "1".
                                    string rowIDNodeText = (i + 1).ToString(CultureInfo.InvariantCulture);
                                    rowIDNode.AppendChild(xmlDoc.CreateTextNode(rowIDNodeText));
                                    rowNode.AppendChild(rowIDNode);

                                    XmlNode columnsNode = xmlDoc.CreateElement("Columns");
                                    rowNode.AppendChild(columnsNode);

                                    for (int j = 0; j <= table.ColumnCount - 1; j++)
                                    {
                                        var columnNode = xmlDoc.CreateElement("Column");
                                        columnsNode.AppendChild(columnNode);

                                        // attributes of column object

                                        var columnNameNode = xmlDoc.CreateElement("Name");
                                        // Each column's name is repeated inside every row, so a
                                        // 3-row, 4-column table writes 12 Column elements, each
                                        // carrying its name.
                                        string columnNameNodeText = table.GetColumnName(j);
                                        columnNameNode.AppendChild(xmlDoc.CreateTextNode(columnNameNodeText));
                                        columnNode.AppendChild(columnNameNode);

                                        var columnTextNode = xmlDoc.CreateElement("Text");
                                        // The table accessors take the column index first and the
                                        // row index second, so j comes before i in every cell
                                        // call.
                                        string columnTextNodeText = StringUtils.CleanStringForXML(table.GetCellText(j, i));
                                        columnTextNode.AppendChild(xmlDoc.CreateTextNode(columnTextNodeText));
                                        columnNode.AppendChild(columnTextNode);

                                        var columnValidNode = xmlDoc.CreateElement("Valid");
                                        string columnValidNodeText = table.GetCellValidState(j, i).ToString(CultureInfo.InvariantCulture);
                                        columnValidNode.AppendChild(xmlDoc.CreateTextNode(columnValidNodeText));
                                        columnNode.AppendChild(columnValidNode);

                                        var columnErrorDescriptionNode = xmlDoc.CreateElement("ErrorDescription");
                                        string columnErrorDescriptionNodeText = StringUtils.CleanStringForXML(table.GetCellErrorDescription(j, i));
                                        columnErrorDescriptionNode.AppendChild(xmlDoc.CreateTextNode(columnErrorDescriptionNodeText));
                                        columnNode.AppendChild(columnErrorDescriptionNode);

                                        var columnPageNrNode = xmlDoc.CreateElement("PageNr");
                                        // The page number comes from the row's location, not the
                                        // cell's, so every cell in a row gets the same PageNr.
                                        string columnPageNrNodeText = (table.GetRowLocation(i).PageIndex + 1).ToString(CultureInfo.InvariantCulture);
                                        columnPageNrNode.AppendChild(xmlDoc.CreateTextNode(columnPageNrNodeText));
                                        columnNode.AppendChild(columnPageNrNode);

                                        var columnTopNode = xmlDoc.CreateElement("Top");
                                        string columnTopNodeText = table.GetCellLocation(j, i).Top.ToString(CultureInfo.InvariantCulture);
                                        columnTopNode.AppendChild(xmlDoc.CreateTextNode(columnTopNodeText));
                                        columnNode.AppendChild(columnTopNode);

                                        var columnLeftNode = xmlDoc.CreateElement("Left");
                                        string columnLeftNodeText = table.GetCellLocation(j, i).Left.ToString(CultureInfo.InvariantCulture);
                                        columnLeftNode.AppendChild(xmlDoc.CreateTextNode(columnLeftNodeText));
                                        columnNode.AppendChild(columnLeftNode);

                                        var columnHeightNode = xmlDoc.CreateElement("Height");
                                        // Cell locations are stored as edges, so height is Bottom
                                        // minus Top. For example, Top 120 and Bottom 150 give
                                        // "30".
                                        string columnHeightNodeText = (table.GetCellLocation(j, i).Bottom - table.GetCellLocation(j, i).Top).ToString(CultureInfo.InvariantCulture);
                                        columnHeightNode.AppendChild(xmlDoc.CreateTextNode(columnHeightNodeText));
                                        columnNode.AppendChild(columnHeightNode);

                                        var columnWidthNode = xmlDoc.CreateElement("Width");
                                        // Width is derived the same way, as Right minus Left. For
                                        // example, Left 40 and Right 200 give "160".
                                        string columnWidthNodeText = (table.GetCellLocation(j, i).Right - table.GetCellLocation(j, i).Left).ToString(CultureInfo.InvariantCulture);
                                        columnWidthNode.AppendChild(xmlDoc.CreateTextNode(columnWidthNodeText));
                                        columnNode.AppendChild(columnWidthNode);
                                    }
                                }
                            }
                        }
                        else if (field.Candidates.Count > 0 && Settings.GetBooleanSetting("EXP", "IncludeCandidateInfo", false))
                        {
                            // Candidates are written only for a field without a table that has at
                            // least one candidate, and only when EXP/IncludeCandidateInfo is true.
                            // That setting is read again for each such field.
                            var candidatesNode = xmlDoc.CreateElement("Candidates");
                            fieldNode.AppendChild(candidatesNode);

                            for (int i = 0; i <= field.Candidates.Count - 1; i++)
                            {
                                ICandidate candidate = field.Candidates[i];

                                XmlNode candidateNode = xmlDoc.CreateElement("Candidate");
                                candidatesNode.AppendChild(candidateNode);

                                // attributes of candidate

                                var idNode = xmlDoc.CreateElement("ID");
                                // Candidate IDs are 0-based, unlike word and row IDs: the first
                                // candidate is written as "0".
                                string idNodeText = i.ToString(CultureInfo.InvariantCulture);
                                idNode.AppendChild(xmlDoc.CreateTextNode(idNodeText));
                                candidateNode.AppendChild(idNode);

                                var candidateTextNode = xmlDoc.CreateElement("Text");
                                string candidateTextNodeText = StringUtils.CleanStringForXML(candidate.Text);
                                candidateTextNode.AppendChild(xmlDoc.CreateTextNode(candidateTextNodeText));
                                candidateNode.AppendChild(candidateTextNode);

                                var weightNode = xmlDoc.CreateElement("Weight");
                                // The candidate's weight is written as its plain invariant-culture
                                // string, with no rounding or scaling here.
                                string weightNodeText = candidate.Weight.ToString(CultureInfo.InvariantCulture);
                                weightNode.AppendChild(xmlDoc.CreateTextNode(weightNodeText));
                                candidateNode.AppendChild(weightNode);

                                var candidatePageNrNode = xmlDoc.CreateElement("PageNr");
                                string candidatePageNrNodeText = (candidate.PageIndex + 1).ToString(CultureInfo.InvariantCulture);
                                candidatePageNrNode.AppendChild(xmlDoc.CreateTextNode(candidatePageNrNodeText));
                                candidateNode.AppendChild(candidatePageNrNode);

                                var candidateTopNode = xmlDoc.CreateElement("Top");
                                string candidateTopNodeText = candidate.Top.ToString(CultureInfo.InvariantCulture);
                                candidateTopNode.AppendChild(xmlDoc.CreateTextNode(candidateTopNodeText));
                                candidateNode.AppendChild(candidateTopNode);

                                var candidateLeftNode = xmlDoc.CreateElement("Left");
                                string candidateLeftNodeText = candidate.Left.ToString(CultureInfo.InvariantCulture);
                                candidateLeftNode.AppendChild(xmlDoc.CreateTextNode(candidateLeftNodeText));
                                candidateNode.AppendChild(candidateLeftNode);

                                var candidateHeightNode = xmlDoc.CreateElement("Height");
                                string candidateHeightNodeText = candidate.Height.ToString(CultureInfo.InvariantCulture);
                                candidateHeightNode.AppendChild(xmlDoc.CreateTextNode(candidateHeightNodeText));
                                candidateNode.AppendChild(candidateHeightNode);

                                var candidateWidthNode = xmlDoc.CreateElement("Width");
                                string candidateWidthNodeText = candidate.Width.ToString(CultureInfo.InvariantCulture);
                                candidateWidthNode.AppendChild(xmlDoc.CreateTextNode(candidateWidthNodeText));
                                candidateNode.AppendChild(candidateWidthNode);
                            }
                        }
                    }
                }
            }

            // execute the user exit, if it exists
            if (this.ctx.UserExits.OCRXMLOutput != null)
            {
                // The user exit receives the workdoc and the complete XmlDocument and may change
                // the XML before it is returned and saved. It runs even when neither Words nor
                // Fields was written.
                this.ctx.UserExits.OCRXMLOutput(doc.Workdoc, xmlDoc);
            }

            return xmlDoc;
        }

        /// <summary>
        /// Adds the XML declaration to the output 
        /// </summary>
        /// <param name="xmlDoc">The XML document to which the declaration is added.</param>
        private void AddDeclaration(XmlDocument xmlDoc)
        {
            // Declares XML 1.0 with the encoding's BodyName, for example "utf-8" for UTF8. Passing
            // null for standalone leaves that attribute out of the declaration.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", this.GetEncoding().BodyName, null);  // omit "standalone"
            xmlDoc.AppendChild(xmldecl);
        }

        /// <summary>
        /// Gets the encoding to use to generate the XML
        /// </summary>
        /// <returns>The encoding to use</returns>
        private Encoding GetEncoding()
        {
            // EN: Returns encoding set in the settings.  Defaults to UTF8 if not set or unsupported.
            // DE: Gibt die in den Einstellungen gesetzte Kodierung zurück. Als Rückgabewert wird UTF8 
            //     verwendet, wenn nichts anderes eingestellt oder diese Kodierung nicht unterstützt wird.

            Encoding ret = Encoding.UTF8;
            
            // OCRXMLHeader is used here only to find an encoding name. The rest of the header text
            // is not written anywhere by this class.
            string headerString = Settings.GetStringSetting("EXP", "OCRXMLHeader", null);
            if (String.IsNullOrEmpty(headerString))
            {
                // With no header set, UTF8 is used. Encoding.UTF8 has a byte order mark preamble,
                // which StreamWriter writes at the start of the file.
                return ret;
            }

            string encodingName = null;

            // The non-greedy group captures everything up to the next quote after the first
            // encoding=" in any letter case. A header of <?xml version="1.0"
            // encoding="ISO-8859-1"?> gives "ISO-8859-1".
            Regex encRegex = new Regex("encoding=\"(.*?)\"", RegexOptions.IgnoreCase);
            Match encMatch = encRegex.Match(headerString);

            // Match never returns null, so Success is the real test. A header without an encoding
            // attribute leaves UTF8 in place.
            if (encMatch != null && encMatch.Success)
            {
                encodingName = encMatch.Groups[1].Value;

                try
                {
                    // An encoding name that .NET does not recognise raises ArgumentException,
                    // which the catch below swallows, so ret stays UTF8.
                    ret = Encoding.GetEncoding(encodingName);
                }
                catch (ArgumentException)
                {
                    // an unsupported encoding falls back to UTF8
                }
            }

            // Returns either the encoding named in the header or UTF8. Every call repeats the
            // setting lookup and the regex match.
            return ret;
        }
    }
}

using ICAL.Framework;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using MatchingUtils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace ICAL.Invoices.Export
{
    /// <summary>
    /// Extensions to the base class for exporting data in Extensible Makup Language (XML) format.
    /// </summary>
    public abstract class AbstractXMLExporter : DocumentExporter
    {
	    #region Constants

	    /// <summary>
	    /// Default tag name for the root element of the skeleton XML file.
	    /// </summary>
	    protected const string DEFAULTXMLFILEHEADER = "Document";

	    /// <summary>
	    /// Default tag name for the invoice header of a skeleton XML file.
	    /// </summary>
	    protected const string DEFAULTXMLINVOICEHEADER = "InvHeader";

	    /// <summary>
	    /// Default tag name for the line items header of a skeleton XML file.
	    /// </summary>
	    protected const string DEFAULTXMLLINESHEADER = "InvLines";

	    /// <summary>
	    /// Default tag name for the GL accounting items header of a skeleton XML file.
	    /// </summary>
	    protected const string DEFAULTXMLGLHEADER = "GLLines";

	    /// <summary>
	    /// Default tag name for the tax items header of a skeleton XML file.
	    /// </summary>
	    protected const string DEFAULTXMLTAXHEADER = "TaxLines";

	    /// <summary>
	    /// Word defining document header in the exported XML file.
	    /// </summary>
	    protected const string XMLDOCHEADER = "DOCHEADER";

	    /// <summary>
	    /// Word defining invoice header in the exported XML file.
	    /// </summary>
	    protected const string XMLINVHEADER = "INVHEADER";

	    /// <summary>
	    /// Word defining list of line items header in the exported XML file.
	    /// </summary>
	    protected const string XMLLINEITEMS = "LINEITEMS";

	    /// <summary>
	    /// Word defining list of line items header in the exported XML file.
	    /// </summary>
	    protected const string XMLLINETAG = "LINE";

	    /// <summary>
	    /// Word defining GL account items header in the exported XML file.
	    /// </summary>
	    protected const string XMLGLITEMS = "GLITEMS";

	    /// <summary>
	    /// Word defining a GL account item in the exported XML file.
	    /// </summary>
	    protected const string XMLGLTAG = "GLLINE";

	    /// <summary>
	    /// Word defining a list of line items in the exported XML file.
	    /// </summary>
	    protected const string XMLTAXITEMS = "TAXITEMS";

	    /// <summary>
	    /// Word defining a tax item in the exported XML file.
	    /// </summary>
	    protected const string XMLTAXTAG = "TAXLINE";

	    #endregion

	    #region Properties

	    /// <summary>
	    /// Determines whether or not to output the Unit Price for Paired Lines. Defaults to false.
	    /// </summary>
	    public bool SkipUnitPriceForPairedLines { get; set; }

	    #endregion

	    #region Construction and destruction

	    /// <summary>
	    /// Initializes an exporter object.
	    /// </summary>
	    /// <param name="ctx">Environment context.</param>
	    /// <param name="exportType">Type of exporter.</param>
	    protected AbstractXMLExporter(ProjectContext ctx, string exportType)
		    : base(ctx, exportType)
	    {
	    }

	    #endregion

	    #region Protected properties

	    /// <summary>
	    /// Convert an IDictionary of the setting name and the ISettingSimple object to a simple Dictionary where the key is the name and the value is the processed value of the ISettingSimple.
	    /// This makes the rest of the code a little easier if all that is needed is to pull the processed values.
	    /// </summary>
	    /// <param name="settings">IDictionary of the raw settings.</param>
	    /// <returns>Dictionary with settings name as the key and processed value as the value.</returns>
	    private static IDictionary<string, string> ConvertMapping(IDictionary<string, ISettingSimple> settings)
        {
	        // A null settings dictionary yields an empty mapping rather than null. Callers
	        // therefore see Count 0, and the sections that test Count are skipped.
	        var convertedDict = new Dictionary<string, string>();
	        if (settings != null)
	        {
		        foreach (string tagName in settings.Keys)
		        {
			        string fieldName = settings[tagName].GetStringValue();
			        // The indexer overwrites, so a repeated key keeps its last value instead of
			        // throwing.
			        convertedDict[tagName] = fieldName;
		        }
	        }
		    return convertedDict;
	    }

	    /// <summary>
	    /// Fetch XML header tag mapping from the client settings file.
	    /// </summary>
        protected virtual IDictionary<string, string> HeaderTagMapping => ConvertMapping(Settings.GetDictionarySetting("EXPHEADER", "XMLTAG"));

		/// <summary>
		/// Fetch XML line items tag mapping from the client settings file.
		/// </summary>
		protected virtual IDictionary<string, string> LineItemsTagMapping => ConvertMapping(Settings.GetDictionarySetting("EXPLINES", "XMLTAG"));

		/// <summary>
		/// Fetch XML tax items tag mapping from the client settings file.
		/// </summary>
		protected virtual IDictionary<string, string> TaxInfoTagMapping => ConvertMapping(Settings.GetDictionarySetting("EXPTAX", "XMLTAG"));
		
		/// <summary>
		/// Fetch XML GL account items tag mapping from the client settings file.
		/// </summary>
		protected virtual IDictionary<string, string> GLAccountTagMapping => ConvertMapping(Settings.GetDictionarySetting("EXPGL", "XMLTAG"));

	    /// <summary>
	    /// Gets the tag name defining file header in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string FileHeaderTag => Settings.GetStringSetting("EXP", "XMLFileHeader", DEFAULTXMLFILEHEADER);

	    /// <summary>
	    /// Gets tag name defining invoice header in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string InvoiceHeaderTag => Settings.GetStringSetting("EXP", "XMLInvoiceHeader", DEFAULTXMLINVOICEHEADER);

	    /// <summary>
	    /// Gets tag name defining list of line items header in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string LineItemsHeaderTag => Settings.GetStringSetting("EXP", "XMLLineItemsHeader", DEFAULTXMLLINESHEADER);

	    /// <summary>
	    /// Gets tag name defining documents line item in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string LineItemsTag => Settings.GetStringSetting("EXP", "XMLLineItemsTag", XMLLINETAG);

	    /// <summary>
	    /// Gets tag name defining list of tax items header in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string TaxHeaderTag => Settings.GetStringSetting("EXP", "XMLTaxHeader", DEFAULTXMLTAXHEADER);

	    /// <summary>
	    /// Gets tag name defining documents tax item in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string TaxItemTag => Settings.GetStringSetting("EXP", "XMLTaxTag", XMLTAXTAG);

	    /// <summary>
	    /// Gets tag name defining list of GL account items header in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string GLLinesHeaderTag => Settings.GetStringSetting("EXP", "XMLGLLinesHeader", DEFAULTXMLGLHEADER);

	    /// <summary>
	    /// Gets tag name defining documents GL account item in the exported XML file from the client settings. If client settings do not include such setting, uses a default value. The tag can be set to {NONE}, in which case the property return null.
	    /// </summary>
        protected virtual string GLLineItemTag => Settings.GetStringSetting("EXP", "XMLGLLinesTag", XMLGLTAG);

	    #endregion

	    #region Protected methods

	    /// <summary>
	    /// Generate XML skeleton with the tags mapping.
	    /// If any of the sections (body, header/footer) need not to be included into the resume file, corresponding sections of the XML structure are excluded.
	    /// </summary>
	    /// <param name="exportdoc">Document exporting.</param>
	    /// <returns>Generated XML document containing exported data.</returns>
	    protected XmlDocument GenerateXMLObject(ExportDocument exportdoc)
        {
            var xmlDoc = new XmlDocument();

            // On an empty document DocumentElement is null. InsertBefore with a null reference
            // appends, so the declaration becomes the first child.
            AddEncodingHeader(xmlDoc);

            // The root must exist before any section is added, because every later node hangs from
            // it or from the invoice header.
            var rootNode = xmlDoc.CreateElement(FileHeaderTag);
            xmlDoc.AppendChild(rootNode);

            // Each mapping property re-reads settings and builds a new dictionary. The result is
            // kept in a local so both passes use the same keys.
            var headerMapping = HeaderTagMapping;
            if (headerMapping != null)
	        {
		        // Elements appear in the order the mapping's keys enumerate. That order, not the
		        // order of the cases, sets the output order.
		        foreach (var tagName in headerMapping.Keys)
		        {
					string fieldName = headerMapping[tagName];
                    // Matching is case-sensitive and exact. A key such as "Status" is written
                    // under the root; any other key goes to the invoice header pass below.
                    switch (tagName)
			        {
                        case "DocClass":
                            AddTextNode(xmlDoc, rootNode, fieldName, exportdoc.Workdoc.DocClassName);
                            break;
				        case "ClientID":
                            AddTextNode(xmlDoc, rootNode, fieldName, GetStorageFieldValue("ClientID", exportdoc));
					        break;
				        case "ClientName":
                            AddTextNode(xmlDoc, rootNode, fieldName, Settings.ClientData.ClientName);
					        break;
				        case "ScanDate":
                            AddTextNode(xmlDoc, rootNode, fieldName, FormatDateForExport(GetStorageFieldValue("ScanDate", exportdoc)));
					        break;
				        case "URN":
                            AddTextNode(xmlDoc, rootNode, fieldName, GetStorageFieldValue("URN", exportdoc));
					        break;
				        case "BatchName":
                            AddTextNode(xmlDoc, rootNode, fieldName, GetStorageFieldValue("BatchName", exportdoc));
					        break;
				        case "DocumentLink":
                            AddTextNode(xmlDoc, rootNode, fieldName, exportdoc.DocLink);
					        break;
				        case "Status":
                            // With no XMLStatusExported setting the value is null, and AddTextNode
                            // then writes an empty element.
                            AddTextNode(xmlDoc, rootNode, fieldName, Settings.GetStringSetting("EXP", "XMLStatusExported", null));
					        break;
			        }
		        }
	        }

            XmlNode invoiceHeaderNode;
            // With a null tag, header fields are appended straight under the root element.
            if (InvoiceHeaderTag != null)
            {
                //start invoice header node
                invoiceHeaderNode = xmlDoc.CreateElement(InvoiceHeaderTag);
                rootNode.AppendChild(invoiceHeaderNode);
            }
            else
	        {
                invoiceHeaderNode = rootNode;
            }

            if (headerMapping != null)
	        {
		        bool exported;
				foreach (var tagName in headerMapping.Keys)
				{
					// GetFieldValue receives the upper-cased name, while the output tag is still
					// looked up with the original key.
					string upTagName = tagName.ToUpper();
					
					// handling the doc class name, client id, client name, scan date, URN, batch name, document link here - skipping in the rest of code
					if (rootNodeElements.Contains(upTagName))
						continue;
					
					string fieldValue = GetFieldValue(upTagName, exportdoc, out exported);
					string mappedTagName = headerMapping[tagName];
					AddTextNode(xmlDoc, invoiceHeaderNode, mappedTagName, fieldValue);
				}
			}

	        if (exportdoc.LinesRequired)
	        {
		        var lineItemsTagMapping = LineItemsTagMapping;
		        // A null pairing result counts as 0 available lines.
		        int nPairingResult = exportdoc.LinePairingResult != null ? exportdoc.LinePairingResult.AvailableLines : 0;
				// The line section is written only when the mapping is non-empty, there is at
				// least one line, and AvailableLines is below the line count. For example, 4 lines
				// with AvailableLines 4 give no section, while 4 lines with AvailableLines 3 do.
				// With no pairing result the count is 0, so any non-empty line list qualifies.
				if (lineItemsTagMapping != null && exportdoc.LineData != null && exportdoc.LineData.Count > 0 && lineItemsTagMapping.Count > 0 && nPairingResult < exportdoc.LineData.Count)
				{
					var lineHeaderNode = xmlDoc.CreateElement(LineItemsHeaderTag);
					rootNode.AppendChild(lineHeaderNode);

					if (exportdoc.LineData != null && exportdoc.LineData.Count > 0)
					{
                        for (int li = 0; li < exportdoc.LineData.Count; li++)
                        {
                            // Lines whose PairingResultType is "A" get no element at all.
                            if (exportdoc.LineData[li].PairingResultType == "A")
                                continue;

                            var lineItemNode = xmlDoc.CreateElement(LineItemsTag);

                            foreach (var tagName in lineItemsTagMapping.Keys)
					        {
						        // This switch compares the key returned by GetLineDataKey, not the
						        // raw setting name. The header and GL switches compare the raw
						        // name. Names that match no case produce no element.
						        var fieldName = GetLineDataKey(tagName);
                                string mappedTagName = lineItemsTagMapping[tagName];

						        switch (fieldName)
						        {
								    case "PO":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].PONumber);
								        break;
                                    case "POLine":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].POItem);
								        break;
                                    case "Description":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].Description);
								        break;
                                    case "MaterialNo":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].MaterialNo);
								        break;
                                    case "MaterialGroup":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].MaterialGroup);
								        break;
								    case "Quantity":
									    // The format key is built from the raw setting name, so a
									    // tag "Quantity" gives "LineItems.Quantity". Renaming a
									    // mapping key changes which format is looked up.
									    AddTextNode(xmlDoc, lineItemNode, mappedTagName, FormatAmountForExport((double)exportdoc.LineData[li].Quantity, "LineItems." + tagName));
									    break;
								    case "UOM":
								    case "UOFM":
									    AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].POUnit);
									    break;
								    case "UnitPrice":
									    // Here continue applies to the foreach over tag names, not
									    // to the switch. The UnitPrice tag is therefore left out
									    // entirely for "P" lines, rather than written as an empty
									    // element.
									    if (SkipUnitPriceForPairedLines && exportdoc.LineData[li].PairingResultType == "P")
										    continue;
									    AddTextNode(xmlDoc, lineItemNode, mappedTagName, FormatAmountForExport((double)exportdoc.LineData[li].UnitPrice, "LineItems." + tagName));
									    break;
                                    case "PUOM":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].PO_PR_UOM);
								        break;
                                    case "QtyPUOM":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, FormatAmountForExport((double)exportdoc.LineData[li].PO_PR_QNT, "LineItems." + tagName));
								        break;
                                    case "Total":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, FormatAmountForExport((double)exportdoc.LineData[li].Item_Amount, "LineItems." + tagName));
								        break;
								    case "TaxCode":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].TaxCode);
								        break;
								    case "TaxJurCode":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].TaxJurCode);
								        break;
								    case "ConditionType":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].CondType);
								        break;
								    case "ConditionStepNo":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].CondStNo);
								        break;
								    case "ConditionCount":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].CondCount);
								        break;
                                    case "FreightVendor":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].FreightVen);
								        break;
								    case "GRDocNo":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].RefDoc);
								        break;
								    case "GRDocYear":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].RefDocYear);
								        break;
								    case "GRDocItem":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].RefDocIt);
								        break;
								    case "SheetNo":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].SheetNo);
								        break;
								    case "SheetItem":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].SheetItem);
								        break;
                                    case "SubDebIndicator":
                                        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].DE_CRE_IND);
								        break;
								    case "LineType":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].LineType);
								        break;
								    case "ChargeCode":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].ChargeCode);
								        break;
								    case "ChargeCodeID":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].ChargeCodeID);
								        break;
								    case "DistillerLine":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].DistillerLine);
								        break;
								    case "Plant":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].Plant);
								        break;
								    case "CompanyCode":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].CompanyCode);
								        break;
								    case "ERPPOType":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].POType);
								        break;
								    case "BusinessUnit":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].BusinessUnit);
								        break;
								    case "TaxRate":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].TaxRate);
								        break;
								    case "Category":
								        AddTextNode(xmlDoc, lineItemNode, mappedTagName, exportdoc.LineData[li].Category);
								        break;
                                }
						    }

                            lineHeaderNode.AppendChild(lineItemNode);
                        }
					}
				}
	        }

	        var glTagMapping = GLAccountTagMapping;
	        if (exportdoc.GLData != null && exportdoc.GLData.Count > 0
	            && glTagMapping != null && glTagMapping.Count > 0)
	        {
		        XmlNode glItemsNode = xmlDoc.CreateElement(GLLinesHeaderTag);
		        rootNode.AppendChild(glItemsNode);

                // One GL line element is written per GLData entry, in list order.
                for (int li = 0; li < exportdoc.GLData.Count; li++)
				{
					if (glTagMapping != null)
					{
                        XmlNode glItemNode = xmlDoc.CreateElement(GLLineItemTag);
					
                        foreach (var tagName in glTagMapping.Keys)
						{
                            string mappedTagName = glTagMapping[tagName];
					
                            switch (tagName)
							{
                                case "GLAccount":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].GLAccount);
									break;
                                case "CompanyCode":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].CompCode);
									break;
                                case "CostCenter":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].CostCenter);
									break;
                                case "InternalOrder":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].OrderID);
                                    break;
                                case "WBSElem":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].WBSElem);
									break;
                                case "Network":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].Network);
									break;
                                case "Activity":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].Activity);
									break;
                                case "ProfitCenter":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].Profit_Ctr);
                                    break;
                                case "SalesOrder":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].SDDoc);
                                    break;
                                case "SalesOrderItem":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].SDocItem);
                                    break;
                                case "BusinessArea":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].BusArea);
                                    break;
                                case "TaxCode":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].TaxCode);
                                    break;
                                case "TaxJurCode":
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].TaxJurCode);
                                    break;
                                case "Total":
                                    // GL totals use the fixed key "AMOUNTTOTAL", whatever the
                                    // mapped tag is called.
                                    AddTextNode(xmlDoc, glItemNode, mappedTagName, FormatAmountForExport((double)exportdoc.GLData[li].ItemAmount, "AMOUNTTOTAL"));
                                    break;
								case "Indicator":
									AddTextNode(xmlDoc, glItemNode, mappedTagName, exportdoc.GLData[li].DB_CR_IND);
									break;
                            }
						}
					
						glItemsNode.AppendChild(glItemNode);
					}
				}
	        }

            var taxInfoTagMapping = TaxInfoTagMapping;
	        // Only null is checked here, so an empty TaxData list still yields an empty tax header
	        // element. The GL section, by contrast, needs at least one GL line.
	        if (taxInfoTagMapping != null && exportdoc.TaxData != null
	            && taxInfoTagMapping.Count > 0)
            {
                XmlNode taxHeaderNode = xmlDoc.CreateElement(TaxHeaderTag);
                rootNode.AppendChild(taxHeaderNode);

		        if (exportdoc.TaxData != null)
                    for (int li = 0; li < exportdoc.TaxData.Count; li++)
                    {
                        // create new Tax header node and populate it with header information and collection of tax items
                        XmlNode taxItemNode = xmlDoc.CreateElement(TaxItemTag);

				        foreach (var tagName in taxInfoTagMapping.Keys)
                        {
							string mappedTagName = taxInfoTagMapping[tagName];
                            switch (tagName)
					        {
						        case "TaxableAmount":
							        AddTextNode(xmlDoc, taxItemNode, mappedTagName, FormatAmountForExport(exportdoc.TaxData[li].TaxBase, "AMOUNTTOTAL"));
							        break;

						        case "TaxAmount":
							        AddTextNode(xmlDoc, taxItemNode, mappedTagName, FormatAmountForExport(exportdoc.TaxData[li].TaxAmount, "AMOUNTTOTAL"));
							        break;

						        case "TaxRate":
							        AddTextNode(xmlDoc, taxItemNode, mappedTagName, FormatAmountForExport(exportdoc.TaxData[li].TaxRate, "AMOUNTTOTAL"));
							        break;

						        case "TaxCode":
							        AddTextNode(xmlDoc, taxItemNode, mappedTagName, exportdoc.TaxData[li].TaxCode);
							        break;
					        }
				        }

                        taxHeaderNode.AppendChild(taxItemNode);
			        }
	        }

	        // The hook runs after every section has been appended, so it sees the complete tree
	        // and can edit it in place. Null collections are passed as empty arrays rather than
	        // null. The accounting array comes from LinePairingResult.GLData, not from
	        // exportdoc.GLData, which fills the GL section above.
	        if (ctx.UserExits.XMLOutput != null)
	            ctx.UserExits.XMLOutput(exportdoc.Workdoc, (exportdoc.LineData != null ? exportdoc.LineData.ToArray() : new LineData[0]), (exportdoc.LinePairingResult != null ? exportdoc.LinePairingResult.GLData.ToArray() : new AccountingData[0]), (exportdoc.TaxData != null ? exportdoc.TaxData.ToArray() : new TaxData[0]), xmlDoc);

			// The same instance that was built, and possibly changed by the hook, is returned.
			// Nothing is copied, so the caller sees every change the hook made.
			return xmlDoc;
        }

        /// <summary>
		/// Add an XML element to the output document.
		/// </summary>
		/// <param name="xmlDoc">Instance of the XmlDocument currently being built.</param>
		/// <param name="parentNode">Instance of the XmlNode element to add the new node onto.</param>
		/// <param name="nodeName">Name of the new element.</param>
		/// <param name="nodeinnerText">Inner text value of the new element.</param>
		protected void AddTextNode(XmlDocument xmlDoc, XmlNode parentNode, string nodeName, string nodeinnerText = "")
        {
	        // The value is cleaned before the empty test. A value that cleans to empty still
	        // produces an element, with no text, so every mapped tag appears.
	        nodeinnerText = StringUtils.CleanStringForFlatFileOutput(nodeinnerText);
            // CreateElement throws XmlException when the mapped name is not a valid XML name, such
            // as one containing a space. Tag names from settings must follow XML naming rules.
            XmlNode node = xmlDoc.CreateElement(nodeName);
            if (!string.IsNullOrEmpty(nodeinnerText))
                node.AppendChild(xmlDoc.CreateTextNode(nodeinnerText));
            parentNode.AppendChild(node);
        }

		/// <summary>
		/// Add the ENCODING header to the start document for exporting XML file, using the Encoding, and XML version.
		/// </summary>
		/// <param name="xmlDoc">The output XML document.</param>
		protected void AddEncodingHeader(XmlDocument xmlDoc)
        {
	        XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration(XmlVersion, Encoding, null);
			xmlDoc.InsertBefore(xmlDeclaration, xmlDoc.DocumentElement);
		}

		/// <summary>
		/// Get the encoding to use when exporting the XML values.
		/// </summary>
		protected string Encoding
		{
			get
			{
				string ret = "UTF-8";
				string encodingXML = Settings.GetStringSetting("EXP", "XMLEncodingHeader", null);
				if (!string.IsNullOrEmpty(encodingXML))
				{
					// The setting holds declaration-style text. For example, <?xml version="1.0"
					// encoding="ISO-8859-1"?> gives "ISO-8859-1". The lazy match takes the first
					// quoted value. With no match, or no setting, UTF-8 is used.
					var encodeRegex = new Regex("encoding=\"(.*?)\"", RegexOptions.IgnoreCase);
					var encodeMatch = encodeRegex.Match(encodingXML);
					if (encodeMatch != null && encodeMatch.Success)
						ret = encodeMatch.Groups[1].Value;
				}
				return ret;
			}
		}

		/// <summary>
		/// Get the XML version to use when exporting the XML values.
		/// </summary>
		protected string XmlVersion
		{
			get
			{
				string ret = "1.0";
				string encodingXML = Settings.GetStringSetting("EXP", "XMLEncodingHeader", null);
				if (!string.IsNullOrEmpty(encodingXML))
				{
					// This reads the same setting as Encoding, so one declaration string sets both
					// values. CreateXmlDeclaration throws ArgumentException for any version other
					// than "1.0".
					var encodeRegex = new Regex("version=\"(.*?)\"", RegexOptions.IgnoreCase);
					var encodeMatch = encodeRegex.Match(encodingXML);
					if (encodeMatch != null && encodeMatch.Success)
						ret = encodeMatch.Groups[1].Value;
				}
				return ret;
			}
		}

		#endregion

		#region Private static properties

		/// <summary>
		/// Set of names of the root node elements for the export file. They are hard-coded, rather then configurable.
		/// </summary>
		private static HashSet<string> rootNodeElements = new HashSet<string>
		{
			"DOCCLASS",
			"STATUS",
			"SCANDATE",
			"BATCHNAME",
			"URN",
			"PRIORITYFLAG",
			"DOCUMENTLINK",
			"CLIENTID",
			"CLIENTNAME"
		};

	    #endregion
    }
}

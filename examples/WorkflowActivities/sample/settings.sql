-- Sample rows of the configuration database for the workflow activities example: client 1 (ACME,
-- profile 10, export profile 100, vendor and employee partition 1), its field settings and
-- messages, two vendors and an employee, a purchase order of four lines, and a few log rows. The
-- example adds the BRWSQL rows (1: this database, 2: the MarkView database).

INSERT INTO BRWGRL (ClientName, SQLCONNECTIONGROUP, ActivateVendorFiltering, ActivateEmployeeFiltering) VALUES ('Default client', 1, 1, 1);
INSERT INTO BRWIMP (ClientID, BATCHNAME, COMPANYCODE, SCANDATE, URN, DATEFORMAT, Separator) VALUES ('Component1', 'Component2', 'Component3', 'Component4', 'Component5', 'DDMMYYYY', '_');
INSERT INTO BRWCLIENT (ClientID, ProfileID, ExportProfileID, ClientName, InstructionsProfileID, VendorPartition, EmployeePartition) VALUES (1, 10, 100, 'ACME', 10, 1, 1);
INSERT INTO BRWINSTR (ProfileID, Instructions) VALUES (10, 'Check the vendor and the totals against the purchase order');
INSERT INTO BRWDAT (ProfileID, VerifierFormat) VALUES (10, 'MMDDYYYY');
INSERT INTO BRWVND (ProfileID, AlphNumSiteSeparator, CheckForAlternatePayees) VALUES (10, '-', 1);
INSERT INTO BRWTOL (IndexID, HeaderTolerance, TableRowTolerance, TaxTolerance) VALUES (1, 0.01, 0.02, 0.5);
INSERT INTO BRWCurrency (IndexID, ISOCode, Alias, Symbol, Country, ToleranceGroup) VALUES (1, 'EUR', 'EURO', '€', 'DE', 1);
INSERT INTO BRWCUR (ProfileID, ValidateFromDB, DBTableName, DBColumnName) VALUES (10, 1, 'BRWCurrency', 'ISOCode');
INSERT INTO BRWCompany (CompanyCode, Country, Currency) VALUES ('1000', 'DE', 'EUR');
INSERT INTO BRWCCO (ProfileID, ValidateFromDB, DBTableName, DBColumnName, DBCountry, DBCurrency, DBVatRegNos) VALUES (10, 1, 'BRWCompany', 'CompanyCode', 'Country', 'Currency', 'VATRegNos');

INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, VerifierLabel, FieldType, DecimalPlaces, FutureDays, NoDaysInPast) VALUES
    (10, 'INVOICES', 'DocumentType', 'Document type', 'Text', 0, 0, 0),
    (10, 'INVOICES', 'InvoiceNumber', 'Invoice number', 'Text', 0, 0, 0),
    (10, 'INVOICES', 'InvoiceDate', 'Invoice date', 'Date', 0, 30, -1),
    (10, 'INVOICES', 'VendorID', 'Vendor', 'Text', 0, 0, 0),
    (10, 'INVOICES', 'PONumber', 'PO number', 'Text', 0, 0, 0),
    (10, 'INVOICES', 'Currency', 'Currency', 'Text', 0, 0, 0),
    (10, 'INVOICES', 'AmountSubtotal', 'Net amount', 'Amount', 2, 0, 0),
    (10, 'INVOICES', 'AmountTax', 'Tax amount', 'Amount', 2, 0, 0),
    (10, 'INVOICES', 'AmountTotal', 'Total', 'Amount', 2, 0, 0),
    (10, 'INVOICES', 'LineItems', 'Line items', 'Table', 0, 0, 0);
-- The line items' columns; a line may leave its number, material, discount, tax amount and category empty.
INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, VerifierLabel, FieldType, DecimalPlaces, RequiredInRTS, RequiredInVerifier) VALUES
    (10, 'INVOICES', 'LineItems.PO', 'PO', 'Text', 0, 1, 1),
    (10, 'INVOICES', 'LineItems.Line', 'Line', 'Text', 0, 0, 0),
    (10, 'INVOICES', 'LineItems.MaterialNo', 'MaterialNo', 'Text', 0, 0, 0),
    (10, 'INVOICES', 'LineItems.Description', 'Description', 'Text', 0, 1, 1),
    (10, 'INVOICES', 'LineItems.Quantity', 'Quantity', 'Amount', 0, 1, 1),
    (10, 'INVOICES', 'LineItems.UOM', 'UOM', 'Text', 0, 1, 1),
    (10, 'INVOICES', 'LineItems.PriceUnit', 'PriceUnit', 'Amount', 0, 1, 1),
    (10, 'INVOICES', 'LineItems.UnitPrice', 'UnitPrice', 'Amount', 2, 1, 1),
    (10, 'INVOICES', 'LineItems.Discount', 'Discount', 'Amount', 2, 0, 0),
    (10, 'INVOICES', 'LineItems.VATRate', 'VATRate', 'Amount', 2, 1, 1),
    (10, 'INVOICES', 'LineItems.VATAmount', 'VATAmount', 'Amount', 2, 0, 0),
    (10, 'INVOICES', 'LineItems.Total', 'Total', 'Amount', 2, 1, 1),
    (10, 'INVOICES', 'LineItems.Category', 'Category', 'Text', 0, 0, 0);

INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, VerifierLabel, FieldType, RequiredInRTS, RequiredInVerifier) VALUES (10, 'INVOICES', 'AlternatePayee', 'Alternate payee', 'Text', 0, 0);
INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, VerifierLabel, FieldType, Active) VALUES (10, 'INVOICES', 'EmployeeID', 'Employee', 'Text', 0);

INSERT INTO BRWERR (MessageID, LanguageID, Message) VALUES
    (3, 'EN', 'Please enter a vendor'), (4, 'EN', 'Vendor not found'), (15, 'EN', 'Line items and tax do not add up to the total'), (53, 'EN', 'No tax code for invoice line'),
    (19, 'EN', '%FLD is not an amount'), (20, 'EN', 'Not a valid date'), (23, 'EN', 'Date too far in the future'), (26, 'EN', 'The vendor''s address is not on the document'),
    (90, 'EN', 'Export folder not found'), (99, 'EN', 'All PO lines are used or deleted'),
    (161, 'EN', 'Please check the document'), (162, 'EN', '%FLD is required'), (181, 'EN', 'The vendor requires you to enter an alternate payee'),
    (267, 'EN', 'Purchase order %PON not found'), (851, 'EN', 'The lines and the totals differ by %AMT'), (852, 'EN', 'An applied line has neither quantity nor amount'),
    (853, 'EN', 'The lines and the totals balance'), (854, 'EN', 'The document has no line pairing data');
INSERT INTO BRWINFType (MessageID, LanguageID, Message) VALUES
    (7, 'EN', 'The vendor [VEN] requires you to enter an alternate payee'), (10, 'EN', 'No alternate payee available'),
    (11, 'EN', 'Please answer the question'), (12, 'EN', 'Discard the changes?');
INSERT INTO BRWIVR (DEFAULTTEXT) VALUES ('NONE');
INSERT INTO BRWIVRType (IndexID, RuleID, VerifierDisplay, ExportCode) VALUES (1, 'SETVENDORTOVALID', 'UTILITY', 'U'), (2, 'ALLOWNONPOVENDOR', 'NONPO', 'N');
INSERT INTO BRWIVRTexts (MessageID, LanguageID, DisplayText) VALUES (0, 'EN', 'No invalid reason'), (1, 'EN', 'Utility vendor'), (2, 'EN', 'Vendor without purchase order');

INSERT INTO BRWVendorMaster (IndexID, PartitionID, ID, Name, Address1, City, Zip, Country, Currency, VatRegNo, PermittedPayee) VALUES
    ('1-100100', 1, '100100', 'Bolt & Nut GmbH', 'Hafenstrasse 12', 'Hamburg', '20457', 'DE', 'EUR', 'DE123456789', '200200'),
    ('1-200200', 1, '200200', 'Factoring Bank AG', 'Ringstrasse 3', 'Frankfurt', '60311', 'DE', 'EUR', 'DE987654321', NULL);
INSERT INTO BRWEmployeeMaster (IndexID, PartitionID, ID, Name, Address1, City, Zip, Country) VALUES ('1-E7', 1, 'E7', 'Erika Muster', 'Lindenweg 5', 'Hamburg', '20095', 'DE');
INSERT INTO BRWCompanyAddressMaster (CompanyCode, Name, Address) VALUES ('1000', 'ACME Deutschland', 'Industriestrasse 1, Bremen');

INSERT INTO BRWTAB (ProfileID, ExtractLineItems) VALUES (10, 1);
INSERT INTO BRWPON (ProfileID, ValidateFromDB, DBTableName, DBPO, DBVENDORID, DBCOMPANYCODE, DBCURRENCY, DBSTATUS, DBDocType) VALUES (10, 1, 'BRWPOHeader', 'PONumber', 'VendorID', 'CompanyCode', 'Currency', 'Status', 'DocType');
INSERT INTO BRWPOHeader (PONumber, VendorID, CompanyCode, Currency, Status) VALUES ('4500001', '100100', '1000', 'EUR', 'OPEN');
INSERT INTO BRWPOLines (PONumber, LineNo, Description, MaterialNo, Quantity, UnitPrice, UOM, PriceUnit, Total, QuantityDelivered, ValueDelivered, QuantityInvoiced, ValueInvoiced, CompanyCode, TaxCode) VALUES
    ('4500001', '10', 'STEEL BOLT M8', 'M-1', 10, 5, 'EA', 1, 50, 10, 50, 0, 0, '1000', 'V1'),
    ('4500001', '20', 'FLAT WASHER', 'M-2', 3, 7, 'EA', 1, 21, 3, 21, 0, 0, '1000', 'V1'),
    ('4500001', '30', 'HEX NUT ZINC PLATED M10', 'M-3', 4, 3, 'EA', 1, 12, 4, 12, 0, 0, '1000', 'V1'),
    ('4500001', '40', 'SPRING LOCK', 'M-4', 10, 10, 'EA', 1, 100, 10, 100, 0, 0, '1000', 'V1');
INSERT INTO BRWLPR (ProfileID, DoLinePairing, GetPOLinesFromDB, DBTableName, DBPO, DBLine, DBDescription, DBPOQuantity, DBMaterialNo, DBUnitPrice, DBUOM, DBPriceUnit, DBPOTotal, DBTotalQuantityDelivered, DBTotalValueDelivered, DBTotalQuantityInvoiced, DBTotalValueInvoiced, DBCompanyCode, DBTaxCode) VALUES
    (10, 1, 1, 'BRWPOLines', 'PONumber', 'LineNo', 'Description', 'Quantity', 'MaterialNo', 'UnitPrice', 'UOM', 'PriceUnit', 'Total', 'QuantityDelivered', 'ValueDelivered', 'QuantityInvoiced', 'ValueInvoiced', 'CompanyCode', 'TaxCode');
INSERT INTO BRWTAXCONFIG (ProfileID, ValidateFromDB, ActivateTaxDetermination, AlwaysUsePOTaxCode, DBTableName) VALUES (10, 1, 1, 1, 'BRWTaxDetermination');
INSERT INTO BRWTaxDetermination (Country, ShipFrom, Percentage, TaxCode) VALUES ('DE', 'DE', 19, 'V1');

INSERT INTO BRWEXP (EXPProfileID, OUTPUTCSVFILE, OutputXMLFile, OUTPUTPDF, OUTPUTTIFFFILE, TiffFormat, ExportToMarkview, MarkviewConnectionGroup) VALUES (100, 1, 1, 1, 0, 'G4FAX', 1, 2);
INSERT INTO BRWCSV (EXPProfileID, IndexID, OutputFile, FileType, Separator, FormatLine1, LineItem) VALUES (100, 1, 1, 'CSV', ',', '<%INO>,<%IDT>,<%VID>,<%PON>,<%TOT>,<%TAX>,<%CUR>', 'L,<%LNO>,<%LPL>,<%LMN>,<%LQT>,<%LTO>,<%LTC>');
INSERT INTO BRWEXPHeader (EXPProfileID, FieldName, XMLTag) VALUES (100, 'InvoiceNumber', 'InvoiceNumber'), (100, 'InvoiceDate', 'InvoiceDate'), (100, 'VendorID', 'VendorID'), (100, 'PONumber', 'PONumber'), (100, 'AmountTotal', 'Total');
INSERT INTO BRWEXPLines (EXPProfileID, FieldName, XMLTag) VALUES (100, 'POLine', 'POLine'), (100, 'Quantity', 'Quantity'), (100, 'Total', 'Total');
INSERT INTO BRWCUS (SettingKey, SettingType, SettingValue) VALUES ('ExportJson', 'Boolean', 'True');

INSERT INTO Log (Date, Thread, Level, Logger, Message) VALUES
    ('2026-03-12 08:00:01', '7', 'INFO', 'IPA', 'Export DOC0'),
    ('2026-03-12 08:00:02', '7', 'DEBUG', 'IPA', 'Create new client instance for client id 1'),
    ('2026-03-12 08:00:03', '9', 'ERROR', 'IPA', 'Export of document DOC0 failed: Export folder not found'),
    ('2026-03-12 08:00:04', '9', 'WARN', 'IPA', 'No field settings for AMOUNTTOTAL');

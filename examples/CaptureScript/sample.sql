-- Sample rows for examples/CaptureScript, run after config.sql: one client (1, ACME Ltd, profile
-- 10, vendor partition 7; the document's ClientID, also the second part of its file name), the
-- vendor search's partition filter, subfields and zones, and the settings of the client's profile.
INSERT INTO BRWGRL (ClientName, ActivateVendorFiltering, VendorFilterColumn) VALUES ('ACME Ltd', 1, 'PartitionID');
INSERT INTO BRWIMP (ClientID) VALUES ('Component2');
INSERT INTO BRWCLIENT (ClientID, ProfileID, ClientName, VendorPartition) VALUES (1, 10, 'ACME Ltd', 7);
INSERT INTO BRWSRC (NAME, ADDRESS1, CITY, ZIP, COUNTRY, CURRENCY, VATREGNO, PARTITIONID, EXTERNALVENDORID) VALUES ('Name', 'Address1', 'City', 'Zip', 'Country', 'Currency', 'VATRegNo', 'PartitionID', 'ExternalVendorID');
INSERT INTO BRWASE (IndexID, Class, FieldName, FirstPageOnly, PageZoneATop, PageZoneALeft, PageZoneAWidth, PageZoneAHeight, PageZoneBTop, PageZoneBLeft, PageZoneBWidth, PageZoneBHeight)
    VALUES (1, 'Invoices', 'DB_Vendor', 'True', 0, 0, 100, 40, 80, 0, 100, 20);
INSERT INTO BRWVND (ProfileID, DefaultCountry, UseBillToBasedVendorExtraction) VALUES (10, 'DE', 1);
INSERT INTO BRWCurrency (IndexID, ISOCode, Alias, AmountPrefix, Symbol, Country, ToleranceGroup) VALUES (1, 'EUR', 'EURO', 'EUR', '€', 'DE', 1);
INSERT INTO BRWTOL (IndexID, HeaderTolerance, TableRowTolerance, TaxTolerance, NoDecimalPlaces) VALUES (1, 0.01, 0.02, 0.5, 0);
INSERT INTO BRWTAXCONFIG (ProfileID, PrimaryRates) VALUES (10, '19,7');
INSERT INTO BRWITY (ProfileID, DEFAULTVALUE) VALUES (10, 'NPO');

-- Sample rows of the MarkView database for the workflow activities example: the vendor sites,
-- employees and companies that the MarkView imports bring into the configuration database.

INSERT INTO MV_VENDOR_SITE (VENDORID, VENDORSITEID, NAME, ADDRESSLINE1, CITY, POSTALCODE, COUNTRY, INVOICECURRENCYCODE, VATREGNUM, ERPORGID, VENDORNUMBER) VALUES
    ('100100', 'HH', 'Bolt & Nut GmbH', 'Hafenstrasse 12', 'Hamburg', '20457', 'DE', 'EUR', 'DE123456789', '1000', '100100'),
    ('300300', 'MUC', 'Isar Tools KG', 'Marienplatz 8', 'Munich', '80331', 'DE', 'EUR', 'DE111222333', '1000', '300300');
INSERT INTO MV_EMPLOYEE (EMPLOYEEID, NAME, ADDRESSLINE1, CITY, POSTALCODE, COUNTRY) VALUES ('E7', 'Erika Muster', 'Lindenweg 5', 'Hamburg', '20095', 'DE');
INSERT INTO MV_COMPANY (ERPORGID, NAME, ADDRESSLINE1, CITY, POSTALCODE, COUNTRY) VALUES ('1000', 'ACME Deutschland', 'Industriestrasse 1', 'Bremen', '28195', 'DE');

-- Configuration database of the invoice solution: the settings that ProjectSettingStore loads
-- (table names are the prefix BRW plus the section's table id) and the master data that the
-- components look up. Only the tables and columns the code reads or writes. Plain CREATE TABLE
-- statements for SQL Server and the SQLite stand-in (stubs/SqlServer). A one-row settings table
-- gives one setting per column; an indexed one gives one dictionary per column, keyed by IndexID.
-- Flags and numbers have the code's defaults, since an empty value can't be read as one.

-- Settings read without a client: one row each, every column a setting.

CREATE TABLE BRWGRL (
    ActivateEmployeeFiltering BIT DEFAULT 0,
    ActivateVendorFiltering BIT DEFAULT 0,
    BufferClientSettings BIT DEFAULT 0,
    ClientName NVARCHAR(255),
    EmployeeFilterColumn NVARCHAR(255),
    ReadSettingsFromDB BIT DEFAULT 1,
    SQLCONNECTIONGROUP INT DEFAULT 1,
    VendorFilterColumn NVARCHAR(255)
);

CREATE TABLE BRWIMP (
    BATCHNAME NVARCHAR(255),
    ClientID NVARCHAR(255),
    COMPANYCODE NVARCHAR(255),
    DATEFORMAT NVARCHAR(255),
    DESTINATIONARCHIVE NVARCHAR(255),
    INVOICETYPE NVARCHAR(255),
    LANGUAGEID NVARCHAR(255),
    PRIORITYFLAGYES NVARCHAR(255),
    SCANDATE NVARCHAR(255),
    Separator NVARCHAR(255),
    URN NVARCHAR(255)
);

CREATE TABLE BRWREP (
    ArchiveURL NVARCHAR(255),
    StorageDirectory NVARCHAR(255)
);

CREATE TABLE BRWCTR (
    DBCountry NVARCHAR(255),
    DBCurrency NVARCHAR(255),
    DBEUMember NVARCHAR(255),
    DBName NVARCHAR(255),
    DBTableName NVARCHAR(255),
    SQLConnectionGroup NVARCHAR(255),
    ValidateFromDB BIT DEFAULT 0
);

CREATE TABLE BRWINF (
    DisableCurrencyPopup BIT DEFAULT 0
);

CREATE TABLE BRWIVR (
    DefaultExportCode NVARCHAR(255),
    DEFAULTTETXT NVARCHAR(255),
    DEFAULTTEXT NVARCHAR(255)
);

CREATE TABLE BRWSRC (
    ADDRESS1 NVARCHAR(255),
    ADDRESS2 NVARCHAR(255),
    ALTERNATEPAYEE NVARCHAR(255),
    BANKDETAILS NVARCHAR(255),
    CITY NVARCHAR(255),
    COMPANYCODES NVARCHAR(255),
    COUNTRY NVARCHAR(255),
    CURRENCY NVARCHAR(255),
    CUSTOM1 NVARCHAR(255),
    CUSTOM2 NVARCHAR(255),
    CUSTOM3 NVARCHAR(255),
    CUSTOM4 NVARCHAR(255),
    CUSTOM5 NVARCHAR(255),
    EUMEMBER NVARCHAR(255),
    EUMemberAlias NVARCHAR(255),
    EXTERNALSITEID NVARCHAR(255),
    EXTERNALVENDORID NVARCHAR(255),
    IBAN NVARCHAR(255),
    INVOICETYPE NVARCHAR(255),
    NAME NVARCHAR(255),
    PARTITIONID NVARCHAR(255),
    PAYMENTMETHODS NVARCHAR(255),
    PERMITTEDPAYEE NVARCHAR(255),
    POBOX NVARCHAR(255),
    POBOXZIP NVARCHAR(255),
    PORSubscriberNo NVARCHAR(255),
    SIRETID NVARCHAR(255),
    SITEID NVARCHAR(255),
    STATE NVARCHAR(255),
    TAXID1 NVARCHAR(255),
    TAXID2 NVARCHAR(255),
    TAXJURCODE NVARCHAR(255),
    TELNO NVARCHAR(255),
    UTILITYFLAG NVARCHAR(255),
    VATREGNO NVARCHAR(255),
    VENDORACCOUNTGROUP NVARCHAR(255),
    VENDORIDENTIFIER NVARCHAR(255),
    WithholdingTaxDetails NVARCHAR(255),
    ZIP NVARCHAR(255)
);

-- Indexed settings: the first column numbers the rows.

CREATE TABLE BRWSQL (
    IndexID INT,
    ConnectionString NVARCHAR(255),
    EncryptedPassword NVARCHAR(255)
);

CREATE TABLE BRWASE (
    IndexID INT,
    Class NVARCHAR(255),
    FieldName NVARCHAR(255),
    PageZoneATop INT DEFAULT 0,
    PageZoneALeft INT DEFAULT 0,
    PageZoneAWidth INT DEFAULT 0,
    PageZoneAHeight INT DEFAULT 0,
    PageZoneBTop INT DEFAULT 0,
    PageZoneBLeft INT DEFAULT 0,
    PageZoneBWidth INT DEFAULT 0,
    PageZoneBHeight INT DEFAULT 0,
    FirstPageOnly NVARCHAR(255)
);

CREATE TABLE BRWCurrency (
    IndexID INT,
    ISOCode NVARCHAR(255),
    Alias NVARCHAR(255),
    AmountPrefix NVARCHAR(255),
    Symbol NVARCHAR(255),
    Country NVARCHAR(255),
    ToleranceGroup INT
);

CREATE TABLE BRWDTYFormats (
    IndexID INT,
    Format NVARCHAR(255),
    IgnoreCharacters NVARCHAR(255)
);

CREATE TABLE BRWIVRType (
    IndexID INT,
    RuleID NVARCHAR(255),
    VerifierDisplay NVARCHAR(255),
    ExportCode NVARCHAR(255)
);

CREATE TABLE BRWSPC (
    IndexID INT,
    ParameterName NVARCHAR(255),
    ParameterType NVARCHAR(255),
    ParameterSize NVARCHAR(255),
    ParameterValue NVARCHAR(255),
    ParameterDirection NVARCHAR(255)
);

CREATE TABLE BRWSubstitution (
    IndexID INT,
    Original NVARCHAR(255),
    Replace NVARCHAR(255)
);

CREATE TABLE BRWTOL (
    IndexID INT,
    HeaderTolerance FLOAT,
    TableRowTolerance FLOAT,
    TaxTolerance FLOAT,
    NoDecimalPlaces BIT DEFAULT 0
);

CREATE TABLE BRWCUS (
    SettingKey NVARCHAR(255),
    SettingType NVARCHAR(255),
    SettingValue NVARCHAR(255)
);

-- Messages: number and language make the key, e.g. EN007.

CREATE TABLE BRWERR (
    MessageID INT,
    LanguageID NVARCHAR(2),
    Message NVARCHAR(1000)
);

CREATE TABLE BRWSYSERR (
    MessageID INT,
    LanguageID NVARCHAR(2),
    Message NVARCHAR(1000)
);

CREATE TABLE BRWINFType (
    MessageID INT,
    LanguageID NVARCHAR(2),
    Message NVARCHAR(1000)
);

CREATE TABLE BRWIVRTexts (
    MessageID INT,
    LanguageID NVARCHAR(2),
    DisplayText NVARCHAR(1000)
);

CREATE TABLE BRWUSER (
    UserID NVARCHAR(255),
    ClientGroup NVARCHAR(255),
    RequiresReview BIT DEFAULT 0,
    LanguageID NVARCHAR(2)
);

CREATE TABLE BRWCLIENT (
    ClientID INT,
    ProfileID INT DEFAULT 0,
    ExportProfileID INT DEFAULT 0,
    ClientName NVARCHAR(255),
    InstructionsProfileID INT DEFAULT 0,
    ForceVerify BIT DEFAULT 0,
    BypassValidation BIT DEFAULT 0,
    ClientGroup INT DEFAULT 0,
    VendorPartition INT DEFAULT 0,
    EmployeePartition INT DEFAULT 0,
    POPartition INT DEFAULT 0,
    TaxPartition INT DEFAULT 0
);

-- Settings of a client's profile: one row per profile.

CREATE TABLE BRWAMT (
    ProfileID INT,
    DeactivateCrossValidation BIT DEFAULT 0,
    ExportDecimalSeparator NVARCHAR(255),
    ExportThousandSeparator NVARCHAR(255),
    Format NVARCHAR(255),
    IgnoreCharacters NVARCHAR(255)
);

CREATE TABLE BRWBTO (
    ProfileID INT,
    Distance FLOAT
);

CREATE TABLE BRWCCO (
    ProfileID INT,
    DBColumnName NVARCHAR(255),
    DBCountry NVARCHAR(255),
    DBCurrency NVARCHAR(255),
    DBPartitionID NVARCHAR(255),
    DBTableName NVARCHAR(255),
    DBVatRegNos NVARCHAR(255),
    SQLConnectionGroup NVARCHAR(255),
    UsePOPartition BIT DEFAULT 0,
    ValidateFromDB BIT DEFAULT 0,
    ValidateFromSAP BIT DEFAULT 0
);

CREATE TABLE BRWCUR (
    ProfileID INT,
    ActivateExtendedValidation BIT DEFAULT 0,
    DBColumnName NVARCHAR(255),
    DBTableName NVARCHAR(255),
    DefaultVendorCurrency BIT DEFAULT 1,
    GlobalCurrencies NVARCHAR(255),
    SQLConnectionGroup NVARCHAR(255),
    ValidateFromDB BIT DEFAULT 0,
    ValidateFromSAP BIT DEFAULT 0
);

CREATE TABLE BRWDAT (
    ProfileID INT,
    DeliveryDateIncludesShipDate BIT DEFAULT 0,
    EXPORTFORMAT NVARCHAR(255),
    EXPORTSEPARATOR NVARCHAR(255),
    MMDDCountries NVARCHAR(255),
    VerifierFormat NVARCHAR(255),
    YYMMDDCountries NVARCHAR(255)
);

CREATE TABLE BRWDTY (
    ProfileID INT,
    Distance FLOAT,
    IgnoreNegativeTotal BIT DEFAULT 0,
    StopAllCredits BIT DEFAULT 0
);

CREATE TABLE BRWINSTR (
    ProfileID INT,
    Instructions NVARCHAR(255)
);

CREATE TABLE BRWITY (
    ProfileID INT,
    DEFAULTVALUE NVARCHAR(255),
    NPOVALUE NVARCHAR(255),
    POVALUE NVARCHAR(255),
    SetByVendor BIT DEFAULT 0,
    SetByVendorCCExceptions NVARCHAR(255),
    SetToPOIfPOPopulated BIT DEFAULT 0
);

CREATE TABLE BRWLPR (
    ProfileID INT,
    ActivateLog BIT DEFAULT 0,
    CheckForMultiplePOs BIT DEFAULT 0,
    ConvertQuantityFromDB BIT DEFAULT 0,
    ConvertQuantityFromSAP BIT DEFAULT 0,
    DBBusinessUnit NVARCHAR(255),
    DBChargeCode NVARCHAR(255),
    DBChargeCodeID NVARCHAR(255),
    DBCompanyCode NVARCHAR(255),
    DBDescription NVARCHAR(255),
    DBERPPOType NVARCHAR(255),
    DBERS NVARCHAR(255),
    DBGRDeliveryNoteNumber NVARCHAR(255),
    DBGRDocItem NVARCHAR(255),
    DBGRDocNo NVARCHAR(255),
    DBGRDocYear NVARCHAR(255),
    DBGRInvoicingStatus NVARCHAR(255),
    DBGRInvoicingStatusValue NVARCHAR(255),
    DBGRIVFlag NVARCHAR(255),
    DBGRIVIndicator NVARCHAR(255),
    DBGRLinesTableName NVARCHAR(255),
    DBGRPartition NVARCHAR(255),
    DBGRPO NVARCHAR(255),
    DBGRPOLine NVARCHAR(255),
    DBGRQuantity NVARCHAR(255),
    DBGRQuantityInvoiced NVARCHAR(255),
    DBGRStoredProcedureName NVARCHAR(255),
    DBGRStoredProcedureParameters NVARCHAR(255),
    DBGRTotal NVARCHAR(255),
    DBGRTotalInvoiced NVARCHAR(255),
    DBItemCategory NVARCHAR(255),
    DBLine NVARCHAR(255),
    DBMaterialGroup NVARCHAR(255),
    DBMaterialNo NVARCHAR(255),
    DBPartitionID NVARCHAR(255),
    DBPlant NVARCHAR(255),
    DBPO NVARCHAR(255),
    DBPOQuantity NVARCHAR(255),
    DBPOTotal NVARCHAR(255),
    DBPriceUnit NVARCHAR(255),
    DBPUOM NVARCHAR(255),
    DBTableName NVARCHAR(255),
    DBTaxCode NVARCHAR(255),
    DBTaxJurCode NVARCHAR(255),
    DBTotalQuantityDelivered NVARCHAR(255),
    DBTotalQuantityInvoiced NVARCHAR(255),
    DBTotalValueDelivered NVARCHAR(255),
    DBTotalValueInvoiced NVARCHAR(255),
    DBUnitPrice NVARCHAR(255),
    DBUOM NVARCHAR(255),
    DoLinePairing BIT DEFAULT 0,
    DoLinePairingForService BIT DEFAULT 0,
    EnableIntegrityCheck BIT DEFAULT 0,
    EnforceLineLevelPairing BIT DEFAULT 0,
    ExcludeFreightFromMIRAProcess BIT DEFAULT 0,
    FindGRWithDeliveryNumber BIT DEFAULT 0,
    FindSESWithInvoiceNumber BIT DEFAULT 0,
    GETPOLINESFROMDB BIT DEFAULT 0,
    GETPOLINESFROMSAP BIT DEFAULT 0,
    IgnoreCompletedPOLines BIT DEFAULT 0,
    LimitsDescDistance INT DEFAULT 10,
    LimitsDescThreshold INT DEFAULT 50,
    LimitsDescTolerance INT DEFAULT 10,
    MultiPairingToSinglePOLine BIT DEFAULT 0,
    OnlyUseDeliveryNumberToFindGR BIT DEFAULT 0,
    OnlyUseInvoiceNumberToFindSES BIT DEFAULT 0,
    PairToSingleGR BIT DEFAULT 0,
    ParkIfSESValueLessThanInvValue BIT DEFAULT 0,
    PUOMCheck BIT DEFAULT 0,
    PUOMTolerance NVARCHAR(255),
    ReadPOLinesViaUserExit BIT DEFAULT 0,
    RequirePODetailsForMultiMatrl BIT DEFAULT 0,
    SQLConnectionGroup NVARCHAR(255),
    StoredProcedureName NVARCHAR(255),
    StoredProcedureParameters NVARCHAR(255),
    UOMCheck BIT DEFAULT 0,
    UseStoredProcedure BIT DEFAULT 0
);

CREATE TABLE BRWMSC (
    ProfileID INT,
    BlockCode NVARCHAR(255),
    BlockIfOverThreshold BIT DEFAULT 0,
    DBTableName NVARCHAR(255),
    ExcludeFreightFromMIRAProcess BIT DEFAULT 0,
    HandleMiscChargesForServices BIT DEFAULT 0,
    ReadSAPPOConditions BIT DEFAULT 0,
    SQLConnectionGroup NVARCHAR(255),
    ThirdPartyFreightCode NVARCHAR(255),
    UnplannedThreshold INT DEFAULT -99999,
    ValidateFromDB BIT DEFAULT 0
);

CREATE TABLE BRWNUM (
    ProfileID INT,
    AcceptTwoCharacters BIT DEFAULT 0,
    CheckSequencing BIT DEFAULT 1,
    CorrectOCRMisreads BIT DEFAULT 0,
    CREDITALIAS NVARCHAR(255),
    DBTableName NVARCHAR(255),
    DocumentType NVARCHAR(255),
    ExtractDeliveryNotesIntoTable BIT DEFAULT 0,
    INVOICEALIAS NVARCHAR(255),
    InvoiceNumber NVARCHAR(255),
    InvoiceNumberConfidence FLOAT,
    MaxRecords INT DEFAULT 20,
    NoOfHits INT DEFAULT 2,
    PartitionID NVARCHAR(255),
    RecID NVARCHAR(255),
    RemoveInvNoForKorean BIT DEFAULT 0,
    SequencingLimit FLOAT,
    SkipForUtilityVendor BIT DEFAULT 0,
    SQLConnectionGroup NVARCHAR(255),
    UpdateDBAtExport BIT DEFAULT 0,
    UseVendorPartition BIT DEFAULT 0,
    UTILITYALIAS NVARCHAR(255),
    ValidateFromDB BIT DEFAULT 0,
    VendorID NVARCHAR(255)
);

CREATE TABLE BRWPMT (
    ProfileID INT,
    AccountCurrencyNotRequired BIT DEFAULT 0,
    BankMethods NVARCHAR(255)
);

CREATE TABLE BRWPON (
    ProfileID INT,
    ConnectToSAP BIT DEFAULT 0,
    DBBUSINESSUNIT NVARCHAR(255),
    DBCOMPANYCODE NVARCHAR(255),
    DBCURRENCY NVARCHAR(255),
    DBDocType NVARCHAR(255),
    DBPartitionID NVARCHAR(255),
    DBPO NVARCHAR(255),
    DBSITEID NVARCHAR(255),
    DBSTATUS NVARCHAR(255),
    DBTableName NVARCHAR(255),
    DBVENDORID NVARCHAR(255),
    JDEPO BIT DEFAULT 0,
    JDEPOTypes NVARCHAR(255),
    KeepCaseSensitive BIT DEFAULT 0,
    LengthForLeadingZeros INT DEFAULT -1,
    MAXWORDCOUNT INT DEFAULT 4,
    PeoplesoftBusinessUnits NVARCHAR(255),
    PeoplesoftPO BIT DEFAULT 0,
    POKeyIncludesCompanyCode BIT DEFAULT 0,
    ReadPOHeaderViaUserExit BIT DEFAULT 0,
    SkipDuplicatePOCheck BIT DEFAULT 0,
    SQLConnectionGroup NVARCHAR(255),
    StoredProcedureName NVARCHAR(255),
    StoredProcedureParameters NVARCHAR(255),
    UsePOPartition BIT DEFAULT 0,
    UseStoredProcedure BIT DEFAULT 0,
    ValidateFromDB BIT DEFAULT 0,
    ValidateFromSAP BIT DEFAULT 0
);

CREATE TABLE BRWProfile (
    ProfileID INT
);

CREATE TABLE BRWSAP (
    ProfileID INT,
    ActivateSAPArchivingUserExit BIT DEFAULT 0,
    ActivateSAPFailureUserExit BIT DEFAULT 0,
    AlwaysParkFI BIT DEFAULT 0,
    AlwaysParkInvoice BIT DEFAULT 0,
    AlwaysSendWithholdingTax BIT DEFAULT 0,
    ApplicationServer NVARCHAR(255),
    ArchiveAsPDF BIT DEFAULT 0,
    ARCHIVETOURL BIT DEFAULT 0,
    ArchiveViaSAP BIT DEFAULT 0,
    BreakOutMMAndFIForReporting BIT DEFAULT 0,
    Client NVARCHAR(255),
    CompanyLookUp NVARCHAR(255),
    ConnectToSAP BIT DEFAULT 0,
    ConvertWBSElements BIT DEFAULT 0,
    CreateLinkToExternalArchive BIT DEFAULT 0,
    CreateSAPDocuments BIT DEFAULT 0,
    DestinationArchive NVARCHAR(255),
    EncryptedPassword NVARCHAR(255),
    EntrySheetLookup NVARCHAR(255),
    FB60InvoicePark NVARCHAR(255),
    FICreditDocType NVARCHAR(255),
    FICREDITOBJECT NVARCHAR(255),
    FIInvoiceDocType NVARCHAR(255),
    FIINVOICEOBJECT NVARCHAR(255),
    GroupName NVARCHAR(255),
    InvoicePark NVARCHAR(255),
    InvoicePost NVARCHAR(255),
    Language NVARCHAR(255),
    LogSAPExport BIT DEFAULT 0,
    MessageServer NVARCHAR(255),
    MMCreditDocType NVARCHAR(255),
    MMCREDITOBJECT NVARCHAR(255),
    MMInvoiceDocType NVARCHAR(255),
    MMINVOICEOBJECT NVARCHAR(255),
    ParkFIToFB60 BIT DEFAULT 0,
    ParkInvoice BIT DEFAULT 0,
    ParkMMIfDownpayment BIT DEFAULT 0,
    ParkWithLines BIT DEFAULT 0,
    Password NVARCHAR(255),
    POLOOKUP NVARCHAR(255),
    ReadEntrySheet BIT DEFAULT 0,
    RFCReadTableFunction NVARCHAR(255),
    SAPArchivingFunction NVARCHAR(255),
    SystemName NVARCHAR(255),
    SystemNumber NVARCHAR(255),
    UserID NVARCHAR(255),
    ValidFiscalMarkupConditions NVARCHAR(255)
);

CREATE TABLE BRWTAB (
    ProfileID INT,
    DBUOMColumnName NVARCHAR(255),
    DBUOMTableName NVARCHAR(255),
    ExtractLineItems BIT DEFAULT 1,
    LineTotalOnlyForService BIT DEFAULT 1,
    NeverValidateLineItems BIT DEFAULT 0,
    SKIPFORCREDIT BIT DEFAULT 0,
    SkipForInvalidPO BIT DEFAULT 0,
    SkipForInvalidVendor BIT DEFAULT 0,
    SKIPFORMIRA BIT DEFAULT 0,
    SkipForMultiLineLimits BIT DEFAULT 1,
    SKIPFORNOPO BIT DEFAULT 0,
    SKIPFORSERVICE BIT DEFAULT 0,
    SkipForUnreleasedPO BIT DEFAULT 0,
    SkipForUtilityVendor BIT DEFAULT 1,
    UOMSqlConnectionGroup NVARCHAR(255),
    ValidateUOMFromDB BIT DEFAULT 0,
    ValidateUOMFromMarkView BIT DEFAULT 0
);

CREATE TABLE BRWTAXCONFIG (
    ProfileID INT,
    ActivateTaxDetermination BIT DEFAULT 0,
    ActivateVATComplianceCheck BIT DEFAULT 0,
    AlwaysUseCalculateTaxFlag BIT DEFAULT 0,
    AlwaysUsePOTaxCode BIT DEFAULT 0,
    BreakOutHSTForCanada BIT DEFAULT 0,
    CheckForICMSTax BIT DEFAULT 1,
    CheckVATCrossBorder BIT DEFAULT 0,
    CNPasswordSpecials NVARCHAR(255),
    CNPasswordValidLengths NVARCHAR(255),
    CrossBorderCoCodeExceptions NVARCHAR(255),
    DBPlant NVARCHAR(255),
    DBPlantCountry NVARCHAR(255),
    DBPlantPartitionID NVARCHAR(255),
    DBPlantState NVARCHAR(255),
    DBPlantTable NVARCHAR(255),
    DBPlantTaxJurCode NVARCHAR(255),
    DBTableName NVARCHAR(255),
    DeriveShipToFromCompanyCode BIT DEFAULT 0,
    ExtractTaxIntoVATTable BIT DEFAULT 0,
    PlantSQLConnectionGroup NVARCHAR(255),
    PrimaryRates NVARCHAR(255),
    ReadPlantFromDB BIT DEFAULT 1,
    ReadPlantFromSAP BIT DEFAULT 0,
    SecondaryRates NVARCHAR(255),
    SQLConnectionGroup NVARCHAR(255),
    TaxFlagExceptionCompanyCodes NVARCHAR(255),
    UseTaxPartition BIT DEFAULT 0,
    UseTaxPartitionPlant BIT DEFAULT 0,
    ValidateFromDB BIT DEFAULT 0,
    ValidateTaxAmount BIT DEFAULT 0,
    VATCheckCompanyCodeExceptions NVARCHAR(255),
    VendorVATCheckCoCodeExceptions NVARCHAR(255),
    VendorVATCheckOnly BIT DEFAULT 0
);

CREATE TABLE BRWUOM (
    ProfileID INT,
    DBBaseUOM NVARCHAR(255),
    DBDenominator NVARCHAR(255),
    DBExternalUOM NVARCHAR(255),
    DBMaterialNo NVARCHAR(255),
    DBNumerator NVARCHAR(255),
    DBTableName NVARCHAR(255),
    PartitionID NVARCHAR(255),
    UsePOPartition BIT DEFAULT 0
);

CREATE TABLE BRWVND (
    ProfileID INT,
    AlphNumSiteSeparator NVARCHAR(255),
    CheckConditionVendors BIT DEFAULT 0,
    CheckForAlternatePayees BIT DEFAULT 0,
    CheckNameForNOPO BIT DEFAULT 0,
    DefaultCountry NVARCHAR(255),
    IGNOREPOVENDOR BIT DEFAULT 0,
    RefineVendorExtraction BIT DEFAULT 1,
    UseBillToBasedVendorExtraction BIT DEFAULT 0,
    VALIDATEFROMASSA BIT DEFAULT 1
);

CREATE TABLE BRWEXP (
    EXPProfileID INT,
    APAProcess NVARCHAR(255),
    CUSTOMEXPORT BIT DEFAULT 0,
    DBGLItemsKey NVARCHAR(255),
    DBGLItemsTable NVARCHAR(255),
    DBHeaderKey NVARCHAR(255),
    DBHeaderOperation NVARCHAR(255),
    DBHEADERTABLE NVARCHAR(255),
    DBKey NVARCHAR(255),
    DBLineItemsKey NVARCHAR(255),
    DBLineItemsTable NVARCHAR(255),
    DBStatusExported NVARCHAR(255),
    DBTaxKey NVARCHAR(255),
    DBTaxTable NVARCHAR(255),
    DEFAULTEXPORTPATH NVARCHAR(255),
    ExportToDB BIT DEFAULT 0,
    ExportToMarkview BIT DEFAULT 0,
    GenericMappingID NVARCHAR(255),
    GenericPDFunction NVARCHAR(255),
    IncludeCandidateInfo BIT DEFAULT 0,
    LateArchiveViaPD BIT DEFAULT 0,
    MarkviewConnectionGroup INT DEFAULT -1,
    OCRXMLFileKey NVARCHAR(255),
    OCRXMLFileType NVARCHAR(255),
    OCRXMLHeader NVARCHAR(255),
    OUTPUTCSVFILE BIT DEFAULT 0,
    OutputOCRXMLFile BIT DEFAULT 0,
    OUTPUTPDF BIT DEFAULT 0,
    OUTPUTTIFFFILE BIT DEFAULT 0,
    OutputXMLFile BIT DEFAULT 0,
    PDFTempDirectory NVARCHAR(255),
    PDLateArchiveAsPDF BIT DEFAULT 0,
    ProcessDirectorFunction NVARCHAR(255),
    RedoAllExports BIT DEFAULT 0,
    SendToAPA BIT DEFAULT 0,
    SendToProcessDirector BIT DEFAULT 0,
    SQLConnectionGroup NVARCHAR(255),
    TiffDPI INT DEFAULT 0,
    TiffFormat NVARCHAR(255),
    UseGenericPDFunction BIT DEFAULT 0,
    XMLEncodingHeader NVARCHAR(255),
    XMLFileHeader NVARCHAR(255),
    XMLFileName NVARCHAR(255),
    XMLFileType NVARCHAR(255),
    XMLGLLinesHeader NVARCHAR(255),
    XMLGLLinesTag NVARCHAR(255),
    XMLInvoiceHeader NVARCHAR(255),
    XMLLineItemsHeader NVARCHAR(255),
    XMLLineItemsTag NVARCHAR(255),
    XMLStatusExported NVARCHAR(255),
    XMLTaxHeader NVARCHAR(255),
    XMLTaxTag NVARCHAR(255)
);

-- Indexed settings of a client's profile.

CREATE TABLE BRWBTOFormats (
    ProfileID INT,
    IndexID INT,
    Format NVARCHAR(255),
    IgnoreCharacters NVARCHAR(255)
);

CREATE TABLE BRWMAT (
    ProfileID INT,
    IndexID INT,
    Format NVARCHAR(255),
    IgnoreCharacters NVARCHAR(255)
);

CREATE TABLE BRWMSCCategory (
    ProfileID INT,
    IndexID INT,
    Code NVARCHAR(255),
    Type NVARCHAR(255),
    HeaderField NVARCHAR(255),
    Alias NVARCHAR(255),
    LineType NVARCHAR(255),
    AlwaysBookToUnplanned BIT DEFAULT 0,
    AlwaysBookToPlanned BIT DEFAULT 0,
    ValidConditions NVARCHAR(255),
    AlwaysBookToGLAccount BIT DEFAULT 0,
    BookToUnplannedIfNoPlanned BIT DEFAULT 0,
    BookToGLAccountIfNoPlanned BIT DEFAULT 0,
    GLAccount NVARCHAR(255),
    GetCostObjectFromPOLine BIT DEFAULT 0,
    DefaultCostCenter NVARCHAR(255),
    DefaultProfitCenter NVARCHAR(255),
    DefaultTaxCode NVARCHAR(255)
);

CREATE TABLE BRWPONFormats (
    ProfileID INT,
    IndexID INT,
    Format NVARCHAR(255),
    IgnoreCharacters NVARCHAR(255)
);

CREATE TABLE BRWTXJCodes (
    ProfileID INT,
    IndexID INT,
    TaxCode NVARCHAR(255),
    Country NVARCHAR(255),
    IfTax NVARCHAR(255),
    IfNoTax NVARCHAR(255),
    VendorState NVARCHAR(255),
    ShipToState NVARCHAR(255),
    IfTaxState NVARCHAR(255),
    IfNoTaxState NVARCHAR(255),
    PayTaxAsBilled BIT DEFAULT 0,
    ShortPayIfTax BIT DEFAULT 0,
    AccountAssignmentCategories NVARCHAR(255)
);

CREATE TABLE BRWUOMType (
    ProfileID INT,
    IndexID INT,
    Alias NVARCHAR(255),
    ISOCode NVARCHAR(255)
);

CREATE TABLE BRWCSV (
    EXPProfileID INT,
    IndexID INT,
    OutputFile BIT DEFAULT 0,
    OutputImage BIT DEFAULT 0,
    CombinedFilePerBatch BIT DEFAULT 0,
    InvoiceType NVARCHAR(255),
    FilePrefix NVARCHAR(255),
    FileName NVARCHAR(255),
    FileType NVARCHAR(255),
    FilePath NVARCHAR(255),
    FormatLine1 NVARCHAR(255),
    FormatLine2 NVARCHAR(255),
    FormatLine3 NVARCHAR(255),
    FormatLine4 NVARCHAR(255),
    FormatLine5 NVARCHAR(255),
    LineItem NVARCHAR(255),
    Separator NVARCHAR(255),
    DateFormat NVARCHAR(255),
    DateSeparator NVARCHAR(255)
);

CREATE TABLE BRWEXPGL (
    EXPProfileID INT,
    FieldName NVARCHAR(255),
    DBColumnName NVARCHAR(255),
    XMLTag NVARCHAR(255)
);

CREATE TABLE BRWEXPHeader (
    EXPProfileID INT,
    FieldName NVARCHAR(255),
    DBColumnName NVARCHAR(255),
    ProcessITTag NVARCHAR(255),
    XMLTag NVARCHAR(255)
);

CREATE TABLE BRWEXPLines (
    EXPProfileID INT,
    FieldName NVARCHAR(255),
    DBColumnName NVARCHAR(255),
    ProcessITTag NVARCHAR(255),
    XMLTag NVARCHAR(255)
);

CREATE TABLE BRWEXPTax (
    EXPProfileID INT,
    FieldName NVARCHAR(255),
    DBColumnName NVARCHAR(255),
    ProcessITTag NVARCHAR(255),
    XMLTag NVARCHAR(255)
);

-- Field settings per profile and document class, and the extraction profiles they name.

CREATE TABLE BRWFLD (
    ProfileID INT,
    ClassName NVARCHAR(255),
    FieldName NVARCHAR(255),
    VerifierLabel NVARCHAR(255),
    FieldType NVARCHAR(255),
    Active BIT DEFAULT 1,
    RequiredInRTS BIT DEFAULT 1,
    RequiredInVerifier BIT DEFAULT 1,
    ForceVerify BIT DEFAULT 0,
    DefaultValue NVARCHAR(255),
    DefaultIfNothingExtr NVARCHAR(255),
    CountryFilter NVARCHAR(255),
    MinLength INT DEFAULT 0,
    MaxLength INT DEFAULT 0,
    RightJustify BIT DEFAULT 0,
    PadChar NVARCHAR(255),
    RemoveAllSpecials BIT DEFAULT 0,
    RemoveBlanks BIT DEFAULT 0,
    KeepCertainSpecials NVARCHAR(255),
    RemoveStartEnd BIT DEFAULT 0,
    SubstringStartPos INT DEFAULT 0,
    SubstringLength INT DEFAULT 0,
    RemoveLeadingZeros BIT DEFAULT 0,
    DecimalPlaces INT DEFAULT 0,
    NegativeType INT DEFAULT 0,
    OutputForZero NVARCHAR(255),
    SubstituteValueIfOver0 NVARCHAR(255),
    FutureDays INT DEFAULT 0,
    NoDaysInPast INT DEFAULT 0,
    DateOnlyInCurrentMonth BIT DEFAULT 0,
    FieldMask NVARCHAR(255),
    SubRule INT DEFAULT 0,
    ExtractionProfileID INT DEFAULT 0
);

CREATE TABLE BRWExtractionProfile (
    ExtractionProfileID INT,
    Description NVARCHAR(255),
    AnalysisProfileID INT DEFAULT 0,
    EvaluationProfileID INT DEFAULT 0,
    BaseWeighting FLOAT,
    EvaluationDistance FLOAT,
    Distance FLOAT,
    OverwriteWithSearchString BIT DEFAULT 0,
    RemoveNoNumberCandidates BIT DEFAULT 0,
    MaxWordCount INT DEFAULT 0,
    MaxWordGap INT DEFAULT 0,
    MaxWordLen INT DEFAULT 0,
    CaseSensitive BIT DEFAULT 0,
    KeepSpaces BIT DEFAULT 0,
    UseRegions BIT DEFAULT 0,
    UseFirstPage BIT DEFAULT 0,
    FirstTop INT DEFAULT 0,
    FirstBottom INT DEFAULT 0,
    FirstLeft INT DEFAULT 0,
    FirstRight INT DEFAULT 0,
    UseSubseqPage BIT DEFAULT 0,
    SubsequentTop INT DEFAULT 0,
    SubsequentBottom INT DEFAULT 0,
    SubsequentLeft INT DEFAULT 0,
    SubsequentRight INT DEFAULT 0,
    UseLastPage BIT DEFAULT 0,
    LastTop INT DEFAULT 0,
    LastBottom INT DEFAULT 0,
    LastLeft INT DEFAULT 0,
    LastRight INT DEFAULT 0
);

CREATE TABLE BRWAnalysisProfile (
    AnalysisProfileID INT,
    FormatNo INT,
    CompareType NVARCHAR(255),
    Format NVARCHAR(255),
    IgnoreCharacters NVARCHAR(255)
);

CREATE TABLE BRWEvaluationProfile (
    EvaluationProfileID INT,
    FormatNo INT,
    Context NVARCHAR(255),
    IgnoreCharacters NVARCHAR(255),
    Strong BIT DEFAULT 0
);

-- Master data. The settings name these tables and their columns (e.g. CTR.DBTableName and
-- CTR.DBCountry); the names below are the ones the examples and tests configure.

CREATE TABLE BRWCountry (
    Country NVARCHAR(3),
    Name NVARCHAR(255),
    Currency NVARCHAR(3),
    EUMember NVARCHAR(1)
);

CREATE TABLE BRWCompany (
    CompanyCode NVARCHAR(50),
    Country NVARCHAR(3),
    Currency NVARCHAR(3),
    VATRegNos NVARCHAR(255),
    PartitionID INT
);

CREATE TABLE BRWPlant (
    Plant NVARCHAR(50),
    Country NVARCHAR(3),
    State NVARCHAR(50),
    TaxJurCode NVARCHAR(50),
    PartitionID INT
);

CREATE TABLE BRWTaxDetermination (
    Country NVARCHAR(3),
    VendorID NVARCHAR(50),
    ShipTo NVARCHAR(50),
    ShipFrom NVARCHAR(50),
    Service NVARCHAR(1),
    MaterialNo NVARCHAR(50),
    MaterialGroup NVARCHAR(50),
    Percentage FLOAT,
    TaxCode NVARCHAR(50),
    PartitionID INT
);

CREATE TABLE BRWMiscAccounts (
    CompanyCode NVARCHAR(50),
    Category NVARCHAR(50),
    Plant NVARCHAR(50),
    LineType NVARCHAR(50),
    CostCenter NVARCHAR(50),
    GLAccount NVARCHAR(50),
    ProfitCenter NVARCHAR(50),
    TaxCode NVARCHAR(50),
    POPartition INT
);

CREATE TABLE BRWUOMConversion (
    MaterialNo NVARCHAR(50),
    ExternalUOM NVARCHAR(50),
    BaseUOM NVARCHAR(50),
    Numerator FLOAT,
    Denominator FLOAT,
    PartitionID INT
);

CREATE TABLE BRWInvoiceNumbers (
    RecID INT IDENTITY(1,1),
    VendorID NVARCHAR(50),
    DocumentType NVARCHAR(50),
    InvoiceNumber NVARCHAR(50),
    PartitionID INT
);

CREATE TABLE BRWPOHeader (
    PONumber NVARCHAR(50),
    VendorID NVARCHAR(50),
    SiteID NVARCHAR(50),
    CompanyCode NVARCHAR(50),
    Currency NVARCHAR(3),
    Status NVARCHAR(50),
    DocType NVARCHAR(50),
    BusinessUnit NVARCHAR(50),
    PartitionID NVARCHAR(50)
);

CREATE TABLE BRWPOLines (
    PONumber NVARCHAR(50),
    LineNo NVARCHAR(50),
    Description NVARCHAR(255),
    MaterialNo NVARCHAR(50),
    MaterialGroup NVARCHAR(50),
    Plant NVARCHAR(50),
    Quantity FLOAT,
    UnitPrice FLOAT,
    UOM NVARCHAR(50),
    PUOM NVARCHAR(50),
    PriceUnit FLOAT,
    Total FLOAT,
    TaxCode NVARCHAR(50),
    TaxJurCode NVARCHAR(50),
    ItemCategory NVARCHAR(50),
    QuantityDelivered FLOAT,
    QuantityInvoiced FLOAT,
    ValueDelivered FLOAT,
    ValueInvoiced FLOAT,
    CompanyCode NVARCHAR(50),
    POType NVARCHAR(50),
    BusinessUnit NVARCHAR(50),
    ChargeCode NVARCHAR(50),
    ChargeCodeID NVARCHAR(50),
    ERS NVARCHAR(50),
    GRIV NVARCHAR(50),
    PartitionID NVARCHAR(50)
);

CREATE TABLE BRWGRLines (
    PONumber NVARCHAR(50),
    LineNo NVARCHAR(50),
    DocNo NVARCHAR(50),
    DocItem NVARCHAR(50),
    DocYear NVARCHAR(50),
    DeliveryNote NVARCHAR(50),
    Quantity FLOAT,
    Total FLOAT,
    QuantityInvoiced FLOAT,
    TotalInvoiced FLOAT,
    PartitionID NVARCHAR(50)
);

-- Address master data that the MarkView imports of ICAL.Invoices.KTA.MarkView write (vendors and
-- employees per partition, keyed by IndexID "<partition>-<id>") and the address search and the
-- address table dump read.

CREATE TABLE BRWVendorMaster (
    IndexID NVARCHAR(255),
    PartitionID INT,
    ID NVARCHAR(255),
    SiteID NVARCHAR(255),
    Name NVARCHAR(255),
    Address1 NVARCHAR(255),
    Address2 NVARCHAR(255),
    City NVARCHAR(255),
    Zip NVARCHAR(255),
    State NVARCHAR(255),
    Country NVARCHAR(255),
    POBox NVARCHAR(255),
    POBoxZip NVARCHAR(255),
    EUMember NVARCHAR(255),
    Currency NVARCHAR(255),
    TaxID1 NVARCHAR(255),
    TaxID2 NVARCHAR(255),
    VatRegNo NVARCHAR(255),
    TaxJurCode NVARCHAR(255),
    TelNo NVARCHAR(255),
    InvoiceType NVARCHAR(255),
    PaymentMethods NVARCHAR(255),
    BankDetails NVARCHAR(255),
    WithholdingTaxDetails NVARCHAR(255),
    CompanyCodes NVARCHAR(255),
    UtilityFlag NVARCHAR(255),
    PORSubscriberNo NVARCHAR(255),
    ExternalVendorID NVARCHAR(255),
    ExternalSiteID NVARCHAR(255),
    VendorAccountGroup NVARCHAR(255),
    AlternatePayee NVARCHAR(255),
    PermittedPayee NVARCHAR(255),
    SiretID NVARCHAR(255),
    VendorIdentifier NVARCHAR(255),
    InterCompany BIT DEFAULT 0
);

CREATE TABLE BRWEmployeeMaster (
    IndexID NVARCHAR(255),
    PartitionID INT,
    ID NVARCHAR(255),
    Name NVARCHAR(255),
    Address1 NVARCHAR(255),
    Address2 NVARCHAR(255),
    City NVARCHAR(255),
    Zip NVARCHAR(255),
    State NVARCHAR(255),
    Country NVARCHAR(255),
    TelNo NVARCHAR(255),
    TaxID1 NVARCHAR(255),
    TaxID2 NVARCHAR(255)
);

CREATE TABLE BRWCompanyAddressMaster (
    CompanyCode NVARCHAR(255),
    Name NVARCHAR(255),
    Address NVARCHAR(1000)
);

-- Written by DBExporter: the tables that EXP.DBHEADERTABLE, DBLineItemsTable, DBTaxTable and
-- DBGLItemsTable name (upper-cased by the exporter), keyed by EXP.DBHeaderKey and numbered by the
-- line, tax and GL keys; the other columns are those BRWEXPHeader, BRWEXPLines, BRWEXPTax and
-- BRWEXPGL map their fields to.

CREATE TABLE EXPORTHEADER (
    DocKey NVARCHAR(255),
    DocumentType NVARCHAR(50),
    InvoiceType NVARCHAR(50),
    InvoiceNumber NVARCHAR(50),
    InvoiceDate NVARCHAR(50),
    VendorID NVARCHAR(50),
    CompanyCode NVARCHAR(50),
    PONumber NVARCHAR(50),
    Currency NVARCHAR(3),
    AmountTotal NVARCHAR(50),
    AmountTax NVARCHAR(50),
    DocumentLink NVARCHAR(255),
    Status NVARCHAR(50)
);

CREATE TABLE EXPORTLINES (
    DocKey NVARCHAR(255),
    LineNo NVARCHAR(50),
    PONumber NVARCHAR(50),
    POLine NVARCHAR(50),
    MaterialNo NVARCHAR(50),
    Description NVARCHAR(100),
    Quantity NVARCHAR(50),
    UOM NVARCHAR(50),
    UnitPrice NVARCHAR(50),
    Total NVARCHAR(50),
    TaxCode NVARCHAR(50)
);

CREATE TABLE EXPORTTAX (
    DocKey NVARCHAR(255),
    TaxLine NVARCHAR(50),
    TaxCode NVARCHAR(50),
    TaxRate NVARCHAR(50),
    TaxableAmount NVARCHAR(50),
    TaxAmount NVARCHAR(50)
);

CREATE TABLE EXPORTGL (
    DocKey NVARCHAR(255),
    GLLine NVARCHAR(50),
    GLAccount NVARCHAR(50),
    CompanyCode NVARCHAR(50),
    CostCenter NVARCHAR(50),
    TaxCode NVARCHAR(50),
    Total NVARCHAR(50)
);

-- Written by the database logger of ICAL.Framework.Log4net, paged and purged by the log activities
-- of ICAL.Invoices.KTA; Id numbers the rows.

CREATE TABLE Log (
    Id INT IDENTITY(1,1),
    Date DATETIME,
    Thread NVARCHAR(255),
    Level NVARCHAR(50),
    Logger NVARCHAR(255),
    Message NVARCHAR(4000),
    Exception NVARCHAR(4000)
);
